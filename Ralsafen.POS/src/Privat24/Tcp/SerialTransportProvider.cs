/*
 * Runs the JSON protocol over a serial port by exposing the open port's BaseStream as Stream.
 * StartAsync does a handshake of connect and ping, then reconnect and identify, then a final
 * reconnect. Each Close swaps in a new SerialPort with the same name and baud rate, so the next
 * Open works on a fresh object. A failed ping or identify leaves the port closed without an
 * exception, and any thrown error closes the port before it is rethrown.
 */
using System.IO.Ports;
using System.Threading;

namespace Ralsafen.POS.Privat24.Tcp;

internal class SerialTransportProvider : PrivatJsonTransportProvider, ITransportProvider, IDisposable
{
    private readonly string _comPortName;
    private readonly int _baudRate;
    private SerialPort _serialPort;
    protected Stream _innerStream;

    protected override Stream Stream => _innerStream;

    /// <summary>
    /// Requires an open port with at least one byte waiting.
    /// </summary>
    protected override bool DataAvailable => _serialPort is { IsOpen: true, BytesToRead: > 0 };

    protected override int BytesToRead
    {
        get
        {
            if (!DataAvailable)
            {
                return 0;
            }

            return _serialPort.BytesToRead;
        }
    }

    public bool IsConnected => _serialPort is { IsOpen: true };

    public SerialTransportProvider(string comPortName, int baudRate)
    {
        _comPortName = comPortName;
        _baudRate = baudRate;
        _serialPort = new SerialPort(comPortName, baudRate);
    }

    /// <summary>
    /// Reports only whether the port is open; nothing is sent to the device.
    /// </summary>
    public ValueTask<bool> CheckDeviceAsync()
    {
        return ValueTask.FromResult(_serialPort.IsOpen);
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (disposing)
        {
            _serialPort.Dispose();
        }
    }

    public async ValueTask StartAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            Close();
            await Connect();
            var result = await PingAsync(cancellationToken);
            // The port is closed here whatever the ping returned, so a failed or missing ping ends
            // StartAsync with the provider disconnected.
            Close();
            if (result is { Error: false })
            {
                await Connect();
                result = await GetIdentityAsync(cancellationToken);
            }
            else
            {
                return;
            }

            Close();
            // The port stays closed for 1 s before the final open, and the method waits another 2
            // s after it.
            await Task.Delay(1000);
            if (result is { Error: false })
            {
                await Connect();
            }

            await Task.Delay(2000);
        }
        catch (System.Exception)
        {
            Close();
            throw;
        }
    }

    private async Task Connect()
    {
        // Open throws when the port cannot be opened; StartAsync then closes and rethrows.
        _serialPort.Open();
        _innerStream = _serialPort.BaseStream;
        await ConnectAsync();
    }

    protected override void Close()
    {
        base.Close();
        // Disposing the old port closes its stream and ends the pipe loops' reads; _innerStream
        // keeps pointing at that stream until the next Connect.
        if (Interlocked.Exchange(ref _serialPort, new SerialPort(_comPortName, _baudRate)) is { } serialPort)
        {
            serialPort.Dispose();
        }
    }
}
