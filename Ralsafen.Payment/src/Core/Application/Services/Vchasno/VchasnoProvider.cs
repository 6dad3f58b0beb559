/*
 * Wraps IVchasnoHttpClient as IVchasnoProvider, with one method per fiscal-register action:
 * opening a shift, X and Z reports, status, sale and return receipts, cash service in and out, and
 * repeating a tagged request. Each call is forwarded directly and the library's Response wrapper
 * is returned unchanged, so errors the register reports reach the caller inside that wrapper. Only
 * VerifyConnectionAsync interprets a result.
 */
using Kasa.Vchasno.Client;
using Kasa.Vchasno.Client.Models;
using Kasa.Vchasno.Client.Models.Requests;
using Kasa.Vchasno.Client.Models.Responses;
using Receipt = Kasa.Vchasno.Client.Models.Requests.Receipt;

namespace Ralsafen.Payment.Core.Application.Services.Vchasno;

public class VchasnoProvider : IVchasnoProvider
{
    private readonly IVchasnoHttpClient _vchasnoHttpClient;

    public VchasnoProvider(IVchasnoHttpClient vchasnoHttpClient)
    {
        _vchasnoHttpClient = vchasnoHttpClient; 
    }
    /// <summary>
    /// Any non-null settings reply counts as a working connection; every exception, cancellation
    /// included, is swallowed and reported as false, so a timeout and a refused connection look the
    /// same to the caller.
    /// </summary>
    public async Task<bool> VerifyConnectionAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var settings = await _vchasnoHttpClient.GetSettingsAsync(cancellationToken);
            return settings != null;
        }
        catch (Exception) 
        {
            return false;
        }
    }
    /// <summary>
    /// Every call that takes a second string argument gets string.Empty for it.
    /// </summary>
    public async Task<Response<DefaultInfoResponse>> OpenShiftAsync(CancellationToken cancellationToken = default) => await _vchasnoHttpClient.OpenShiftAsync(string.Empty, cancellationToken);

    public async Task<Response<ReportResponse>> ZReportAsync(CancellationToken cancellationToken = default) => await _vchasnoHttpClient.ZReportAsync(string.Empty, cancellationToken);

    public async Task<Response<ReportResponse>> XReportAsync(CancellationToken cancellationToken = default) => await _vchasnoHttpClient.XReportAsync(string.Empty, cancellationToken);

    public async Task<Response<FiscalRegisterStatusResponse>> StatusAsync(CancellationToken cancellationToken = default) => await _vchasnoHttpClient.GetStatusAsync(cancellationToken);

    public async Task<Response<ReceiptResponse>> SaleAsync(Receipt receipt, CancellationToken cancellationToken = default) => await _vchasnoHttpClient.SaleAsync(receipt, string.Empty, cancellationToken);

    /// <summary>
    /// Repeat is asynchronous like the rest despite its name; TResponse must derive from
    /// BaseInfoResponse and decides how the repeated reply is read.
    /// </summary>
    public async Task<Response<TResponse>> Repeat<TResponse>(string tag, CancellationToken cancellationToken = default) where TResponse : BaseInfoResponse => await _vchasnoHttpClient.RepeatAsync<TResponse>(tag, cancellationToken);

    public async Task<Response<ReceiptResponse>> ReturnAsync(Receipt receipt, CancellationToken cancellationToken = default) => await _vchasnoHttpClient.ReturnAsync(receipt, string.Empty, cancellationToken);

    /// <summary>
    /// Service in and out always record the sum with the cash payment type; the sum is passed on
    /// without any check for sign or zero.
    /// </summary>
    public async Task<Response<DefaultInfoResponse>> ServiceInAsync(decimal sum, CancellationToken cancellationToken = default) => await _vchasnoHttpClient.ServiceInAsync(new ServiceCash(sum, PaymentTypes.Cash), string.Empty, cancellationToken);

    public async Task<Response<DefaultInfoResponse>> ServiceOutAsync(decimal sum, CancellationToken cancellationToken = default) => await _vchasnoHttpClient.ServiceOutAsync(new ServiceCash(sum, PaymentTypes.Cash), string.Empty, cancellationToken);
}
