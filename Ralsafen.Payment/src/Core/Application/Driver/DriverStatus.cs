/*
 * Lifecycle states a driver reports: Closed, Started or Openned.
 */
namespace Ralsafen.Payment.Core.Application.Driver
{
    public enum DriverStatus
    {
        Closed = 0,
        Started = 1,
        Openned = 2,
    }
}
