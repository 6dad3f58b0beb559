/*
 * Acts as a TCP server for the base transport. The constructor binds and starts listening
 * immediately with a backlog of one. StartAsync accepts a single terminal connection, and that
 * connection's NetworkStream becomes Stream. A repeated StartAsync first awaits
 * ProcessUnknownDataAsync on the old client, then disposes it and waits for a new connection.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsafen.POS.TransactionSystems.Tcp
{
    public class TcpTransportProvider : TransactionSystemTransportProvider, ITransportProvider
    {
        private readonly TcpListener _tcpListener;
        private TcpClient? _tcpClient;
        private NetworkStream? _innerStream;

        protected override Stream? Stream => _innerStream;
        protected override bool DataAvailable => _innerStream != null && _innerStream.DataAvailable;
        protected override int BytesToRead => _tcpClient != null ? _tcpClient.Available : 0;
        public bool IsConnected => _tcpClient?.Connected == true;

        public TcpTransportProvider(string ipAddress, int port)
        {
            // IPAddress.Parse throws on a malformed address, so an invalid address fails
            // construction before any listening starts.
            _tcpListener = new TcpListener(IPAddress.Parse(ipAddress), port);
            _tcpListener.Start(backlog: 1);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                _tcpListener.Stop();
                _tcpClient?.Dispose();
            }
        }

        public async ValueTask StartAsync(CancellationToken cancellationToken = default)
        {
            if (_tcpClient is { } prev)
            {
                await ProcessUnknownDataAsync(cancellationToken)
                    .ConfigureAwait(continueOnCapturedContext: false);

                prev.Dispose();
                // Clearing the stream makes DataAvailable false while the next accept is pending.
                _innerStream = null;
            }

            // Blocks until a terminal connects or the token is cancelled; until then Stream stays
            // null.
            var client = await _tcpListener.AcceptTcpClientAsync(cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);

            Interlocked.Exchange(ref _tcpClient, client);

            _innerStream = _tcpClient.GetStream();
        }
    }
}
