namespace Ralsafen.Payment.Data.Entities;

public enum PosTransactionType
{
    /// <summary>
    /// Numeric values are persisted; append new kinds instead of renumbering.
    /// </summary>
    Sale = 0,
    Refound = 1,
    Cancel = 2,
    ForceCancel = 3,
}
