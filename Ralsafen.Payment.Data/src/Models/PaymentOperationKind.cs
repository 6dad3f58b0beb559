/*
 * Payment operation kinds with None as zero, where Refund, Void and Preauth alias Return, Cancel
 * and PreAuthentication.
 */
namespace Ralsafen.Payment.Data.Models;

public enum PaymentOperationKind
{
    None = 0,
    Sale = 1,
    Return = 2,
    Cancel = 3,
    Unknonw = 4,
    ForceCancel = 5,
    Refund = Return,
    Void = Cancel,
    PreAuthentication = 6,
    Preauth = PreAuthentication
}
