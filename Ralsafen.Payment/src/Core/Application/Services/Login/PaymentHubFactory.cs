using Microsoft.AspNetCore.SignalR.Client;
using Ralsafen.Payment.Core.Application.Context;

namespace Ralsafen.Payment.Core.Application.Services.Login;

/// <summary>
/// Hub connections to the booking server at the configured host, as the signed-in user, reconnecting
/// by themselves.
/// </summary>
public class PaymentHubFactory(ApplicationContext context) : IPaymentHubFactory
{
    public HubConnection Create(Device device) => Build($"hubs/payment?device={device.UniqId}");

    public HubConnection CreatePosHost() => Build("hubs/pos-host");

    private HubConnection Build(string path) => new HubConnectionBuilder()
        .WithUrl(new Uri(context.Configuration!.Host!, path), o => o.AccessTokenProvider = () => Task.FromResult(context.User?.AccessToken))
        .WithAutomaticReconnect()
        .Build();
}
