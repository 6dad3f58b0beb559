namespace Ralsafen.Payment.Data.Entities;

/// <summary>
/// Flags: a status can combine bits; LocalOperation equals 13, Fiscalled+Send+Synchronized.
/// </summary>
[Flags]
public enum ReceiptSyncStatus
{
    Created = 0,
    Fiscalled = 1,
    NotFiscalled = 2,
    Send = 4,
    Synchronized = 8,
    LocalOperation = ReceiptSyncStatus.Fiscalled | ReceiptSyncStatus.Send | ReceiptSyncStatus.Synchronized,
    New = Created,
    Print = Fiscalled,
    Error = NotFiscalled,
    /// <summary>
    /// The result was reported to the server.
    /// </summary>
    PrintReceipt = Send,
    /// <summary>
    /// The server acknowledged the result.
    /// </summary>
    Received = Synchronized,
    /// <summary>
    /// Reports, shift and cash operations: nothing to report.
    /// </summary>
    Processing = LocalOperation,
    HasError = NotFiscalled,
    PrintedNotNotified = Fiscalled,
    /// <summary>
    /// Already reported, so the resend pass leaves it.
    /// </summary>
    Abandoned = Send,
}
