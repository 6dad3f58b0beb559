/*
 * Turns a stored Device into what a terminal factory needs and builds the terminal. CreateTerminal
 * passes the device's unique id, the protocol picked from its printer type, and serial or TCP
 * options picked from its connection type.
 */
using Ralsafen.Payment.Data.Entities;
using Ralsafen.POS;

namespace Ralsafen.Payment.Core.Extensions;

public static class DeviceExtensions
{
    /// <summary>
    /// Maps each terminal printer type to its terminal protocol; any other type throws
    /// NotImplementedException.
    /// </summary>
    public static TerminalProtocols GetTerminalProtocols(this Device device)
    {
        return device.PrinterType switch
        {
            PrinterType.PosTransactionSystem => TerminalProtocols.TransactionSystem,
            PrinterType.PrivatBankJson => TerminalProtocols.PrivatBankJson,
            PrinterType.ServusSystem990 => TerminalProtocols.ServusSystem990,
            PrinterType.BPOS1 => TerminalProtocols.BPOS1,
            _ => throw new NotImplementedException()
        };
    }

    public static TerminalOptions GetTerminalOptions(this Device device)
    {
        // Only Serial uses the COM port; if the stored speed matches no known port speed, the baud
        // rate falls back to 115200. Every other connection type goes to TCP with IpAddress and
        // Port.
        if (device.ConnectionType is ConnectionType.Serial) return TerminalOptions.CreateSerial(device.ComPortName, FiscalPrinterPortSpeed.Get(device.PortSpeed)?.BaudRate ?? 115200);
        return TerminalOptions.CreateTcp(device.IpAddress, device.Port);
    }

    public static ITerminal CreateTerminal(this Device device, ITerminalFactory factory)
    {
        // Protocols are resolved before options and before Create, so an unsupported printer type
        // throws without touching the factory.
        return factory.Create(device.UniqId, device.GetTerminalProtocols(), device.GetTerminalOptions());
    }
}
