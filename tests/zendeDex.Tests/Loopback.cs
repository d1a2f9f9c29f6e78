using System.Net;
using System.Net.Sockets;

namespace zendeDex.Tests;

internal static class Loopback
{
    /// <summary>A port on 127.0.0.1 that nothing listens on, for a stand-in server.</summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
