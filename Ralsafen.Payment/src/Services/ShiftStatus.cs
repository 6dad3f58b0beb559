namespace Ralsafen.Payment.Services;

/// <summary>
/// Shift totals split by payment method, with counters read from the fiscal device.
/// </summary>
public class ShiftStatus
{
    /// <summary>
    /// Внесение наличных
    /// </summary>
    public decimal Cash { get; set; }

    /// <summary>
    /// Внесение картой
    /// </summary>
    public decimal Card { get; set; }

    /// <summary>
    /// Номер последнего чека
    /// </summary>
    public int LastReceiptNumber { get; set; }

    /// <summary>
    /// Номер смены
    /// </summary>
    public int ShiftNumber { get; set; }

    /// <summary>
    /// Время открытия смены
    /// </summary>
    public DateTimeOffset? OpenedAt { get; set; }
}
