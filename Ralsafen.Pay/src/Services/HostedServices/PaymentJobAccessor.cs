using Ralsafen.Pay.Services.HostedServices;
using Ralsafen.Payment.Core.Models;
using System.Collections.Concurrent;
using System.Linq;

namespace Ralsafen.Pay.Services.HostedServices;

/// <summary>
/// Class PaymentJobAccessor.
/// Class for accessing singleton objects PaymentJobProcessors.
/// One instance of PaymentJobProcessors per device.
/// </summary>
public class PaymentJobAccessor : IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Static, so every accessor instance shares one map and one processor per device. A new
    /// descriptor is built on each call, so lookups depend on DeviceDescriptor equality, not on
    /// reference.
    /// </summary>
    private static readonly ConcurrentDictionary<DeviceDescriptor, PaymentJobProcessors> _pairs = new();

    /// <summary>
    /// Determines whether the specified item contains a key.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns><c>true</c> if the specified item contains a key; otherwise, <c>false</c>.</returns>
    public bool Exists(PaymentJobItem item)
    {
        return Exists(item.Device);
    }

    /// <summary>
    /// Determines whether the specified device contains a key.
    /// </summary>
    /// <param name="device">The device.</param>
    /// <returns><c>true</c> if the specified device contains a key; otherwise, <c>false</c>.</returns>
    public bool Exists(Payment.Data.Entities.Device device)
    {
        var key = new DeviceDescriptor(device);
        return _pairs.ContainsKey(key);
    }

    /// <summary>
    /// Gets the existing instance for the device.
    /// </summary>
    /// <param name="device">The device.</param>
    /// <returns>Ralsafen.Pay.Services.HostedServices.PaymentJobProcessors, or null if none exists.</returns>
    public PaymentJobProcessors? Get(Payment.Data.Entities.Device device)
    {
        var key = new DeviceDescriptor(device);
        if (_pairs.TryGetValue(key, out var value))
            return value;
        return null;
    }

    /// <summary>
    /// Gets the or create.
    /// </summary>
    /// <param name="item">The device.</param>
    /// <param name="name">The name.</param>
    /// <returns>Ralsafen.Pay.Services.HostedServices.PaymentJobProcessors.</returns>
    public PaymentJobProcessors GetOrCreate(Payment.Data.Entities.Device item, string name)
    {
        var key = new DeviceDescriptor(item);
        // The name is used only when the entry is created; later calls with another cashier get
        // the existing processor. Under concurrent calls the factory may run more than once, but
        // only one instance is stored and returned to every caller.
        return _pairs.GetOrAdd(key, (k) => new PaymentJobProcessors(item, name));
    }

    /// <summary>
    /// Gets the or create.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>PaymentJobProcessors.</returns>
    public PaymentJobProcessors GetOrCreate(PaymentJobItem item)
    {
        return GetOrCreate(item.Device, item.CurrentCashier);
    }

    /// <summary>
    /// Removes the specified item.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>Instance of the PaymentJobProcessors.</returns>
    public PaymentJobProcessors? Remove(PaymentJobItem item)
    {
        var key = new DeviceDescriptor(item.Device);
        return Remove(key);
    }

    /// <summary>
    /// Removes the specified KEY.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>PaymentJobProcessors.</returns>
    private PaymentJobProcessors? Remove(DeviceDescriptor key)
    {
        // Returns null when the key is absent.
        _pairs.TryRemove(key, out var result);
        return result;
    }

    /// <summary>
    /// Perform application-defined tasks associated with freeing, releasing, or
    /// resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
        // Because the map is static, disposing any accessor empties it for all of them.
        GC.SuppressFinalize(this);

        // The key snapshot lets entries be removed while looping. A key already removed by another
        // thread gives null and is skipped.
        foreach (var key in _pairs.Keys.ToList())
        {
            Remove(key)?.Dispose();
        }
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or
    /// resetting unmanaged resources.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        GC.SuppressFinalize(this);
        foreach (var key in _pairs.Keys.ToList())
        {
            // Each entry is taken out of the map before it is disposed, so a later call finds
            // nothing left to dispose.
            if (Remove(key) is IAsyncDisposable instance)
                await instance.DisposeAsync();
        }
    }
}
