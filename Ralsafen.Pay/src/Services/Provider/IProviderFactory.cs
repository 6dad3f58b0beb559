using Ralsafen.Payment.Core.Models;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Services;

using System.Threading.Tasks;

namespace Ralsafen.Pay.Services.Provider;

/// <summary>
/// Factory for device management.
/// </summary>
public interface IProviderFactory
{
    /// <summary>
    /// Retriew existed device driver
    /// </summary>
    /// <param name="device">Device description</param>
    /// <returns>Return driver from memory or null</returns>
    IDriver Get(Device device);

    /// <summary>
    /// Retriew existed device driver and start connection
    /// </summary>
    /// <param name="device">Device description</param>
    /// <param name="validateOnly">If true then don't allow real payment</param>
    /// <returns>Return driver from memory or null</returns>
    ValueTask<IDriver> GetAndStartDriver(Device device, bool validateOnly = false);

    /// <summary>
    /// Remove and destroy driver instance based on device instance.
    /// </summary>
    /// <param name="device">Device to destroy</param>
    void Remove(Device device);

    /// <summary>
    /// Remove and destroy driver instance based on device descriptor.
    /// </summary>
    /// <param name="key">Device to destroy</param>
    void Remove(DeviceDescriptor key);
}
