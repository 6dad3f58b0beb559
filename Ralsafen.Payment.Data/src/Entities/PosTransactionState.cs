/*
 * Transaction states, where Approved, Rejected and Fail are aliases of Success and Failed.
 */
namespace Ralsafen.Payment.Data.Entities;

public enum PosTransactionState
{
    Created = 0,
    Success = 1,
    Failed = 2,
    Approved = Success,
    Rejected = Failed,
    Fail = Failed
}
