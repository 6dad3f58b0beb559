using System.Net;
using System.Net.Sockets;

namespace Ralsafen.Tests;

public static class Ports
{
    /// <summary>
    /// A loopback port that was free a moment ago.
    /// </summary>
    public static int Free()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
