using System;
using System.Net;
using System.Net.Sockets;
using KBiDaltezaBD;
using Xunit;

public class KBiDaltezaTests : IDisposable
{
    private static readonly string Port = FreePort();
    private readonly KBiDalteza server = new KBiDalteza();

    public KBiDaltezaTests()
    {
        AppServer.Host.Start(int.Parse(Port));
    }

    public void Dispose()
    {
        AppServer.Host.Stop();
    }

    private static string FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port.ToString();
    }

    [Fact]
    public void ConnectsAndLogsIn()
    {
        server.Set_Appserver("localhost", Port);
        object dataOut;
        string error;
        Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
        Assert.Equal(new object[] { "ana" }, dataOut);

        Assert.Equal(1, server.ProgramLogin(new object[] { "", "secret" }, out dataOut, out error));
        Assert.Equal("A user is needed to log in", error);
    }
}
