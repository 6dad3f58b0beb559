namespace Ralsafen.POS;

/// <summary>
/// How a terminal is reached: a COM port and speed, or an IP address and port.
/// </summary>
public record TerminalOptions(string? ComPortName, int BaudRate, string? IpAddress, int Port)
{
    public bool IsTcp => IpAddress is not null;

    public static TerminalOptions CreateSerial(string? comPortName, int baudRate) => new(comPortName, baudRate, null, 0);

    public static TerminalOptions CreateTcp(string? ipAddress, int port) => new(null, 0, ipAddress ?? "", port);
}
