/*
 * Supplies the base transport with a stream over a serial port opened with 8 data bits, no parity,
 * one stop bit and no handshake. Until StartAsync runs, Stream is null and no data is reported.
 * StartAsync may be called again: it first awaits ProcessUnknownDataAsync while the old port is
 * still open, then disposes that port and opens a new one.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsafen.POS.TransactionSystems.Serial
{
    public class SerialTransportProvider : TransactionSystemTransportProvider, ITransportProvider
    {
        private SerialPort? _serialPort;
        protected Stream? _innerStream;

        private readonly string _comPortName;
        private readonly int _baudRate;

        protected override Stream? Stream => _innerStream;
        /// <summary>
        /// Reports false when there is no port, the port is closed, or no bytes are waiting;
        /// BytesToRead then gives 0, so the null-forgiving access there is reached only with an
        /// open port.
        /// </summary>
        protected override bool DataAvailable => _serialPort is { IsOpen: true, BytesToRead: > 0 };
        protected override int BytesToRead => DataAvailable ? _serialPort!.BytesToRead : 0;
        public bool IsConnected => _serialPort?.IsOpen == true;

        public SerialTransportProvider(string comPortName, int baudRate)
        {
            _comPortName = comPortName;
            _baudRate = baudRate;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                _serialPort?.Dispose();
            }
        }

        public async ValueTask StartAsync(CancellationToken cancellationToken = default)
        {
            if (_serialPort is { } prev)
            {
                await ProcessUnknownDataAsync(cancellationToken);

                prev.Dispose();
            }

            var port = new SerialPort(_comPortName, _baudRate, Parity.None, 8, StopBits.One) { Handshake = Handshake.None };

            port.Open();

            // The new port is published before its BaseStream becomes Stream.
            Interlocked.Exchange(ref _serialPort, port);
            _innerStream = _serialPort.BaseStream;
        }
    }
}
