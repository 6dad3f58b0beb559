/*
 * Carries one history entry as settable properties with no logic. Nullable members may be left
 * unset, while value-type members such as Id and CreatedAt fall back to zero and the minimum date
 * when not assigned.
 */
namespace Ralsafen.Payment.Core.Application.Modules.Reports;

/// <summary>
/// One stored receipt or report in the history list.
/// </summary>
public class ReportDto
{
    public int Id { get; set; }
    public int? BookingId { get; set; }
    public int CheckId { get; set; }
    public string? CheckUrl { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public string? CreatedBy { get; set; }
    public int CreatedById { get; set; }
    public int DeviceId { get; set; }
    public string? DeviceSerialNumber { get; set; }
    public string? Email { get; set; }
    public string? FiscalNumber { get; set; }
    public bool IsReturn { get; set; }
    public string? Name { get; set; }
    public int? PatientId { get; set; }
    public ReceiptPayment? Payment { get; set; }
    public ReceiptType ReceiptType { get; set; }
    public double? ServiceReceiptSum { get; set; }
    public string? Tag { get; set; }
    public string? VchasnoId { get; set; }
}
