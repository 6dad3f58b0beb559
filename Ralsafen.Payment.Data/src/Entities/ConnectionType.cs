/*
 * Enumerates how a device connects: serial port, TCP or drivers.
 */
namespace Ralsafen.Payment.Data.Entities;

public enum ConnectionType
{
    Serial = 0,
    Tcp = 1,
    Drivers = 2
}
