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
}
