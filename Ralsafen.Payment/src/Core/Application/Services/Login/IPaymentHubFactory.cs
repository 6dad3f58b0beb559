/*
 * Builds SignalR HubConnection objects, either for a Device or for the POS host.
 */
using Ralsafen.Payment.Data.Entities;
using Microsoft.AspNetCore.SignalR.Client;

namespace Ralsafen.Payment.Core.Application.Services.Login
{
    public interface IPaymentHubFactory
    {
        public HubConnection Create(Device device);
        public HubConnection CreatePosHost();
    }
}
