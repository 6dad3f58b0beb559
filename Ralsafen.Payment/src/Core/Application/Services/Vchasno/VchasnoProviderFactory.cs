/*
 * Builds a private dependency container for one device, holding a Vchasno client aimed at the
 * device's IP address and port and configured with its token and name. Providers and the sync
 * service are resolved from that container, so all of them share the device's client. The factory
 * owns the container and disposes it, so anything resolved from it belongs to that lifetime.
 */
using Kasa.Vchasno.Client;
using Ralsafen.Payment.Core.Application.HttpClients;
using Ralsafen.Payment.Data;
using Ralsafen.Payment.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Ralsafen.Payment.Core.Application.Services.Vchasno;

public sealed class VchasnoProviderFactory : IVchasnoProviderFactory, IDisposable
{
    private readonly ServiceProvider _serviceProvider;
    private readonly int _deviceId;

    public VchasnoProviderFactory(Device device)
    {
        _deviceId = device.Id;
        _serviceProvider = new ServiceCollection()
                 .AddVchasnoIntegration(new Uri($"http://{device.IpAddress}:{device.Port}"), o =>
                 {
                     o.Token = device.Token;
                     o.Device = device.Name;
                     o.Source = "Ralsafen payment";
                 })
                 .Services
                 .AddTransient<IVchasnoProvider, VchasnoProvider>()
                 .BuildServiceProvider();
    }

    /// <summary>
    /// VchasnoProvider is registered as transient, so each Create call returns a new wrapper over
    /// the container's client.
    /// </summary>
    public IVchasnoProvider Create() => _serviceProvider.GetRequiredService<IVchasnoProvider>();

    /// <summary>
    /// The sync service gets the same per-device client, so it targets the same register and only
    /// that device's receipts.
    /// </summary>
    public IVchasnoSyncService CreateSyncService(IDbContextFactory<PaymentDatabaseContext> factory, GambitHttpClient gambitHttpClient) => 
        new VchasnoSyncService(factory, gambitHttpClient, _serviceProvider.GetRequiredService<IVchasnoHttpClient>(), _deviceId);
    public void Dispose()
    {
        // Disposing the container also disposes the disposable services it created, so clients and
        // providers obtained earlier should not be used afterwards.
        _serviceProvider.Dispose();
    }
}
