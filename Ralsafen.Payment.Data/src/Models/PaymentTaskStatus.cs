/*
 * Payment task statuses spaced by ten, where Printed equals Success and Paid equals AlreadyExist.
 */
namespace Ralsafen.Payment.Data.Models;

public enum PaymentTaskStatus
{
    Start = 0,
    Begin = 10,
    AlreadyExist = 20,
    Error = 30,
    Success = 40,
    Printed = Success,
    Paid = AlreadyExist
}
