using Kasa.Vchasno.Client;
using Kasa.Vchasno.Client.Models;
using Kasa.Vchasno.Client.Models.Requests;
using Kasa.Vchasno.Client.Models.Responses;
using Receipt = Kasa.Vchasno.Client.Models.Requests.Receipt;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsafen.Payment.Core.Application.Services.Vchasno
{
    /// <summary>
    /// Every operation returns the client's Response wrapper rather than throwing, except
    /// VerifyConnectionAsync, which reduces the outcome to a bool. Repeat takes a request tag, so a
    /// caller that lost a response after a timeout can fetch the register's answer again instead of
    /// re-sending a sale or refund. The type argument must match what the original request
    /// produced, for example ReceiptResponse for a sale and DefaultInfoResponse for opening a
    /// shift. XReportAsync and ZReportAsync share ReportResponse, so the caller has to keep track
    /// of which kind of report it asked for.
    /// </summary>
    public interface IVchasnoProvider
    {
        /// <summary>
        /// Відкриття зміни на сервері.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns>Задача, яка повертає відповідь про результат відкриття зміни.</returns>
        Task<Response<DefaultInfoResponse>> OpenShiftAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Повторення відповіді РРО за тегом запиту.
        /// </summary>
        /// <typeparam name="TResponse">Тип повернення від виконання запиту. Має успадковувати <see cref="BaseInfoResponse"/>.</typeparam>
        /// <param name="tag">Тег виконання запиту.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>Задача, яка повертає відповідь на запит із вказаним тегом.</returns>
        Task<Response<TResponse>> Repeat<TResponse>(string tag, CancellationToken cancellationToken = default) where TResponse : BaseInfoResponse;

        /// <summary>
        /// Повернення.
        /// </summary>
        /// <param name="receipt"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>Задача, яка повертає результат повернення платежу.</returns>
        Task<Response<ReceiptResponse>> ReturnAsync(Receipt receipt, CancellationToken cancellationToken = default);

        /// <summary>
        /// Продаж.
        /// </summary>
        /// <param name="receipt">Документ запиту продажу.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>Задача, яка повертає результат друку чеку продажу.</returns>
        Task<Response<ReceiptResponse>> SaleAsync(Receipt receipt, CancellationToken cancellationToken = default);

        /// <summary>
        /// Внесення готівки до каси.
        /// </summary>
        /// <param name="sum">Сума внесення.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>Задача, яка повертає результат внесення коштів у касу.</returns>
        Task<Response<DefaultInfoResponse>> ServiceInAsync(decimal sum, CancellationToken cancellationToken = default);

        /// <summary>
        /// Видача готівки з каси.
        /// </summary>
        /// <param name="sum">Сума видачі.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>Задача, яка повертає результат видачі коштів з каси.</returns>
        Task<Response<DefaultInfoResponse>> ServiceOutAsync(decimal sum, CancellationToken cancellationToken = default);

        /// <summary>
        /// Команда перевірки статусу каси.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns>Задача, яка повертає статус каси.</returns>
        Task<Response<FiscalRegisterStatusResponse>> StatusAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Перевірка з'єднання з касою.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns>Задача, яка повертає результат перевірки підключення РРО до мережі.</returns>
        Task<bool> VerifyConnectionAsync(CancellationToken cancellationToken = default);


        /// <summary>
        /// X–звіт (денний).
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns>Задача, яка повертає денний звіт або статус помилки.</returns>
        Task<Response<ReportResponse>> XReportAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Z-звіт (добовий).
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns>Задача, яка повертає добовий звіт або статус помилки.</returns>
        Task<Response<ReportResponse>> ZReportAsync(CancellationToken cancellationToken = default);
    }
}
