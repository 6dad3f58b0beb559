/*
 * Keeps at most one driver per device in a concurrent dictionary keyed by a DeviceDescriptor built
 * from the Device. GetAndStartDriver returns the cached driver if there is one. Otherwise it
 * builds a driver for the device's ProviderType and either starts it or only validates its
 * connection. On success it fires DeviceConnected and caches the driver; on failure it fires an
 * error event carrying the driver's last result and disposes the driver. Remove takes a driver
 * out, fires DeviceDisconnected and disposes it, and Dispose does this for every cached entry.
 */
using System.Collections.Concurrent;
using Ralsafen.Pay.Services.Dalsanor;
using Ralsafen.Payment.Core.Application;
using Ralsafen.Payment.Core.Application.Driver;
using Ralsafen.Payment.Core.Application.Modules.NotificationHub;
using Ralsafen.Payment.Core.Application.PosProviders;
using Ralsafen.Payment.Core.Models;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Services;
using Microsoft.Extensions.Logging;

namespace Ralsafen.Pay.Services.Provider
{
    public sealed class ProviderFactory(ILoggerFactory loggerFactory, IArtsoftProviderFactory artsoftProviderFactory, INotificationHubProvider notificationHubProvider,
        IPosTerminalCommands posTerminalCommands, IHttpClientFactory httpClientFactory, IServiceProvider serviceProvider) : IProviderFactory, IDisposable
    {
        private readonly ConcurrentDictionary<DeviceDescriptor, IDriver> _providers = new();

        public void Dispose()
        {
            // The keys are copied to a list first, so entries can be removed while the loop runs.
            foreach (DeviceDescriptor key in _providers.Keys.ToList())
            {
                Remove(key);
            }
        }

        public IDriver? Get(Device device)
        {
            DeviceDescriptor key = new(device);
            if (_providers.TryGetValue(key, out IDriver? driver))
            {
                return driver;
            }
            return null;
        }

        /// <summary>
        /// A null device gives a null ProviderType and falls to the default arm, which passes the
        /// null on to DefaultDriver.
        /// </summary>
        private IDriver CreateDriver(Device? device)
            => device?.ProviderType switch
            {
                ProviderType.DalsanorProvider => new DalsanorProvider(httpClientFactory, device, loggerFactory),
                ProviderType.DalsanorEmulator => new DalsanorEmulatorProvider(device),
                ProviderType.Vchasno => new VchasnoDriver(device, serviceProvider),
                _ => new DefaultDriver(device!, artsoftProviderFactory, posTerminalCommands, loggerFactory),
            };

        public async ValueTask<IDriver?> GetAndStartDriver(Device device, bool validateOnly = false)
        {
            DeviceDescriptor key = new(device);
            // A cached driver is returned as it is, even when validateOnly is true; neither Start
            // nor ValidateConnection runs again.
            if (_providers.TryGetValue(key, out IDriver? cached))
            {
                return cached;
            }
            var provider = CreateDriver(device);
            bool success = validateOnly ? await provider.ValidateConnection() : await provider.Start();
            if (success)
            {
                notificationHubProvider.Fire(device.Id, new NotificationEvent(EventTrigger.DeviceConnected));
                // If another call cached a driver for the same key in the meantime, TryAdd leaves
                // that one in place and this call still returns its own instance.
                _ = _providers.TryAdd(key, provider);
                return provider;
            }
            DriverResult result = await provider.GetLastDriverResult();
            notificationHubProvider.Fire(device.Id, new NotificationEvent(EventTrigger.DeviceConnected, EventSeverity.Error, result));
            provider.Dispose();
            return null;
        }

        public void Remove(DeviceDescriptor key)
        {
            // The disconnect event fires and Dispose runs only when an entry was actually cached,
            // so removing an unknown device does nothing.
            if (_providers.TryRemove(key, out var driver))
            {
                notificationHubProvider.Fire(key.Id, new NotificationEvent(EventTrigger.DeviceDisconnected));
                driver.Dispose();
            }
        }

        public void Remove(Device device)
        {
            DeviceDescriptor key = new(device);
            Remove(key);
        }
    }
}
