/*
 * Transaction kinds, where Refund and Return equal Refound and Void equals Cancel.
 */
namespace Ralsafen.Payment.Data.Entities;

public enum PosTransactionType
{
    Sale = 0,
    Refound = 1,
    Cancel = 2,
    ForceCancel = 3,
    Refund = Refound,
    Return = Refound,
    Void = Cancel,
    Authorize = 4,
}
