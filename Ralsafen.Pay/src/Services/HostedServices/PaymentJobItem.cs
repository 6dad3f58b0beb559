using Ralsafen.Payment.Data.Entities;

namespace Ralsafen.Pay.Services.HostedServices
{
    /// <summary>
    /// Represents a job item for payment form (POS screen)
    /// </summary>
    /// <param name="Device"></param>
    /// <param name="JobItemType"></param>
    /// <param name="CurrentCashier"></param>
    public record PaymentJobItem(Device Device, JobItemType JobItemType, string CurrentCashier);
}
