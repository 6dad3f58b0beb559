namespace Ralsafen.Payment.Services;

/// <summary>
/// Результат драйвера - друк чека оплати
/// </summary>
/// <param name="Task">Задача печати</param>
/// <param name="Result">Результат</param>
/// <param name="CheckId">Идентификатор чека</param>
/// <param name="VchasnoId">Идентификатор чека вчасно</param>
/// <param name="DalsanorReceiptNumber">Исходящий номер чека</param>
public record DriverPaymentResult(PaymentTask Task, DriverResult Result, int? CheckId = null, string? VchasnoId = null, string? DalsanorReceiptNumber = null)
{
    /// <summary>
    /// Задача печати
    /// </summary>
    public PaymentTask Task { get; init; } = Task;

    /// <summary>
    /// Результат драйвера
    /// </summary>
    public DriverResult Result { get; init; } = Result;

    /// <summary>
    /// Идентификатор чека оплаты в БД
    /// </summary>
    public int? CheckId { get; init; } = CheckId;

    /// <summary>
    /// Идентификатор чека в сервисе оплат
    /// </summary>
    public string? VchasnoId { get; init; } = VchasnoId;

    /// <summary>
    /// Исходящий номер чека
    /// </summary>
    public string? DalsanorReceiptNumber { get; init; } = DalsanorReceiptNumber;

    /// <summary>
    /// Код продавца
    /// </summary>
    public string? Tag { get; set; }

    /// <summary>
    /// Фискальний номер
    /// </summary>
    public string? FiscalNumber { get; set; }

    /// <summary>
    /// Адреса для перевірки чеку
    /// </summary>
    public string? CheckUrl { get; set; }

    /// <summary>
    /// Успех операции (дублер)
    /// </summary>
    public bool Success => Result.Success;
}
