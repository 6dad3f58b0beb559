/*
 * Carries Privat24 JSON transactions over a single TCP connection, giving the
 * PrivatJsonTransportProvider base the stream and byte counts it reads through. StartAsync probes
 * first over short-lived connections: a ping request on one fresh socket, then an identity request
 * on another. Only when both return a result without Error does it open the lasting connection
 * with TCP keep-alive. Close swaps in a new TcpClient each time, so every ConnectAsync runs on an
 * unused client. CheckDeviceAsync combines an ICMP ping with a socket poll to notice a peer that
 * has dropped the connection.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;

namespace Ralsafen.POS.Privat24.Tcp;

internal partial class TcpTransportProvider : PrivatJsonTransportProvider, ITransportProvider
{
    /// <summary>
    /// IPAddress.Parse throws on a malformed address; no connection is opened here, StartAsync does
    /// that.
    /// </summary>
    public TcpTransportProvider(string ipAddress, int port, ILogger<TcpTransportProvider> logger)
    {
        _tcpClient = new TcpClient();
        _iPAddress =  IPAddress.Parse(ipAddress);
        _iPEndPoint = new IPEndPoint(_iPAddress, port);
        _logger = logger;
    }

    #region Platform inheritance

    protected override Stream Stream => _innerStream;

    /// <summary>
    /// False whenever no stream exists, that is, before connecting or after Close.
    /// </summary>
    protected override bool DataAvailable => _innerStream is {DataAvailable: true};

    /// <summary>
    /// Bytes received on the socket but not yet read, or 0 when there is no client.
    /// </summary>
    protected override int BytesToRead => _tcpClient?.Available ?? 0;

    #endregion

    #region Dispose operations

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing)
        {
            _tcpClient?.Dispose();
            _ping.Dispose();
            GC.SuppressFinalize(this);
        }
    }

    public async ValueTask<bool> CheckDeviceAsync()
    {
        if (IsConnected is false)
            return false;

        // Waits up to 2000 ms; a successful ICMP reply alone does not show that the TCP session is
        // still open, hence the poll that follows.
        var reply = await _ping.SendPingAsync(_iPAddress, 2000);

        if (reply.Status == IPStatus.Success)
        {
            // A socket that polls readable with no bytes waiting has been closed by the peer.
            var closed = _tcpClient.Client.Poll(1000, SelectMode.SelectRead) && _tcpClient.Available == 0;
            await Task.Delay(50);
            return !closed && IsConnected;
        }

        return false;
    }

    #endregion

    #region Connection realization

    public bool IsConnected => IsSocketConnected();

    private bool IsSocketConnected()
    {
        // Both the TcpClient and its socket must report Connected; these flags reflect the last
        // socket operation rather than a live check.
        if (_tcpClient?.Connected != true)
        {
            return false;
        }

        if (_tcpClient.Client == null || !_tcpClient.Client.Connected)
        {
            return false;
        }

        return true;
    }

    [LoggerMessage(1, LogLevel.Information, "Closed existing connection...")]
    private partial void LogClose();

    [LoggerMessage(2, LogLevel.Information, "Start connecting to the host -> {Ip}:{Port}")]
    private partial void LogBeginConnect(string ip, int port);

    [LoggerMessage(3, LogLevel.Information, "Ping response code is = {ResponseCode}")]
    private partial void LogPing(string responseCode);

    [LoggerMessage(4, LogLevel.Error, "Error while connecting to privat24 host")]
    private partial void LogConnectError(Exception ex);

    private TcpClient _tcpClient;
    private NetworkStream _innerStream;
    private readonly IPEndPoint _iPEndPoint;
    private readonly ILogger<TcpTransportProvider> _logger;
    private readonly Ping _ping = new();

    private readonly IPAddress _iPAddress;

    public async ValueTask StartAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Drops any earlier connection so the probe starts on a fresh TcpClient.
            Close();
            await ConnectAsync(false, cancellationToken);
            var result = await PingAsync(cancellationToken);
            LogPing(result?.Params?.ResponseCode);
            Close();

            // A null result, or one with Error set, ends StartAsync without an exception and
            // leaves the provider disconnected.
            if (result is not {Error: false})
            {
                return;
            }

            await ConnectAsync(false, cancellationToken);
            result = await GetIdentityAsync(cancellationToken);

            Close();
            await Task.Delay(1000);

            // If the identity request fails, no lasting connection is opened, again without
            // throwing.
            if (result is {Error: false})
            {
                await ConnectAsync(true, cancellationToken);
            }

            await Task.Delay(2000);
        }
        catch (Exception)
        {
            // Any failure closes the half-open connection before rethrowing, so no stale stream is
            // left behind.
            Close();
            throw;
        }
    }

    private async Task ConnectAsync(bool keepAlive, CancellationToken cancellationToken)
    {
        LogBeginConnect(_iPEndPoint.Address?.ToString(), _iPEndPoint.Port);

        try
        {
            if (keepAlive)
            {
                // Keep-alive settings: first probe after 15 seconds idle, then every 5 seconds,
                // and the connection is dropped after 2 unanswered probes.
                _tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                _tcpClient.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveTime, 15);
                _tcpClient.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveInterval, 5);
                _tcpClient.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveRetryCount, 2);
            }

            await _tcpClient.ConnectAsync(_iPEndPoint, cancellationToken).ConfigureAwait(false);
            await Task.Delay(100).ConfigureAwait(false);
            // The stream is assigned before the base connection step, so Stream is not null when
            // that step runs.
            _innerStream = _tcpClient.GetStream();
            await ConnectAsync();
        }
        catch (Exception ex)
        {
            LogConnectError(ex);
            throw;
        }
    }

    protected override void Close()
    {
        // Clearing the stream first makes DataAvailable false before the base class closes its own
        // state.
        _innerStream = null;
        base.Close();

        // Atomically replaces the client, so the next ConnectAsync gets an unused TcpClient; the
        // old one is disposed and the close is logged.
        var previousClient = Interlocked.Exchange(ref _tcpClient, new TcpClient());
        if (previousClient is not null)
        {
            previousClient.Dispose();
            LogClose();
        }
    }

    #endregion
}
