/*
 * Job lifecycle states, where Running and Stop are aliases for Started and Finished.
 */
namespace Ralsafen.Pay.Services.HostedServices;

public enum PaymentJobStatus
{
    Created = 0,
    Started = 1,
    Finished = 2,
    Running = Started,
    Stop = Finished,
}
