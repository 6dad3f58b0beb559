/*
 * Copies a Device's connection settings into a read-only snapshot whose identity rests on the
 * device Id alone.
 */
using Ralsafen.Payment.Data.Entities;

namespace Ralsafen.Payment.Core.Models;

/// <summary>
/// Простые настройки устройства для инициализации в драйвере
/// </summary>
public class DeviceDescriptor : IEquatable<DeviceDescriptor>
{
    public DeviceDescriptor(Device device)
    {
        Id = device.Id;
        PrinterType = device.PrinterType;
        ConnectionType = device.ConnectionType;
        Port = device.Port;
        PortSpeed = device.PortSpeed;
        ComPortName = device.ComPortName;
        IpAddress = device.IpAddress;
        Uri = device.Uri;
        Password = device.Password;
        Login = device.Login;
    }
    public int Id { get; }
    public PrinterType PrinterType { get; }
    public ConnectionType ConnectionType { get; }
    public int Port { get; }
    public int PortSpeed { get; }
    public string? ComPortName { get; }
    public string? IpAddress { get; }
    public string? Uri { get; }
    public string? Login { get; }
    public string? Password { get; }


    /// <summary>
    /// A non-descriptor or null argument becomes null through the cast and compares unequal.
    /// </summary>
    public override bool Equals(object? obj) => Equals(obj as DeviceDescriptor);

    public bool Equals(DeviceDescriptor? other)
    {
        // Only Id is compared, so two descriptors of one device with different ports or
        // credentials are equal, and a set or dictionary will not see the settings change.
        return other is not null && Id == other.Id;
    }

    /// <summary>
    /// Hashes Id alone to stay consistent with Equals.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Id);
}
