/*
 * The two kinds of job item: a start request and a stop request.
 */
namespace Ralsafen.Pay.Services.HostedServices;

public enum JobItemType
{
    Start = 0,
    Stop = 1,
}
