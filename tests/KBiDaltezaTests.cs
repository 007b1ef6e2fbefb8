/*
 * Tests drive KBiDalteza through its own methods and through IAppServer against the in-process
 * AppServer host, which each test starts on one shared loopback port and stops in Dispose. Most
 * tests log in through LoggedIn, then assert on returned values and on how often a formatted line
 * reached Host.Calls, counted by Received. Restart and Stop stand for a lost session or a server
 * that is gone, and the expected COMException messages show how faults, timeouts and failed
 * connections are reported.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KBiDaltezaBD;
using Xunit;

// One class, so that its tests, which share the stand-in's state, don't run in parallel.
public class KBiDaltezaTests : IDisposable
{
    /// <summary>
    /// Text expected right after the exception type name in the COMException message when a call
    /// times out or the server is gone; the type and this text are joined with no space for some
    /// calls and with two spaces for others.
    /// </summary>
    private const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    /// <summary>
    /// Static, so it is chosen once and every start and restart in every test reuses the same port.
    /// </summary>
    private static readonly int Port = FreePort();
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh client that has no
    /// channel or login yet.
    /// </summary>
    private readonly KBiDalteza server = new KBiDalteza();
    private readonly Midas.IAppServer appServer;
    private object ownerData;
    private object dataOut;
    private string error;
    private int count;

    /// <summary>
    /// Calls is cleared first so that Received counts only this test's calls; Host.Calls is static
    /// and outlives each test.
    /// </summary>
    public KBiDaltezaTests()
    {
        appServer = server;
        lock (AppServer.Host.Calls)
            AppServer.Host.Calls.Clear();
        AppServer.Host.Start(Port);
    }

    /// <summary>
    /// Delay is static, so it is reset here, or a test that timed out would slow every later one.
    /// </summary>
    public void Dispose()
    {
        AppServer.Host.Delay = 0;
        AppServer.Host.Stop();
    }

    /// <summary>
    /// Binding to port 0 lets the OS pick a free port, which is read back and released for the host
    /// to take.
    /// </summary>
    private static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// With no login given it sends "ana", "secret"; the tests that count ProgramLogin lines rely
    /// on that formatted pair.
    /// </summary>
    private KBiDalteza LoggedIn(KBiDalteza client, params object[] login)
    {
        client.Set_Appserver("localhost", Port.ToString());
        Assert.Equal(0, client.ProgramLogin(login.Length > 0 ? login : new object[] { "ana", "secret" }, out dataOut, out error));
        return client;
    }

    /// <summary>
    /// The client keeps its old channel, and the new host has no session and so no logged-in user
    /// for it.
    /// </summary>
    private static void Restart()
    {
        AppServer.Host.Stop();
        AppServer.Host.Start(Port);
    }

    /// <summary>
    /// Matches whole lines as Service.Show formats them: strings quoted, arrays in braces, null as
    /// null.
    /// </summary>
    private int Received(string call)
    {
        lock (AppServer.Host.Calls)
            return AppServer.Host.Calls.Count(c => c == call);
    }

    [Fact]
    public void ConnectsAndLogsIn()
    {
        LoggedIn(server);
        Assert.Equal(new object[] { "ana" }, dataOut);

        Assert.Equal(1, server.ProgramLogin(new object[] { "", "secret" }, out dataOut, out error));
        Assert.Equal("A user is needed to log in", error);
    }

    [Fact]
    public void ForwardsTheMidasProviderCalls()
    {
        LoggedIn(server);
        Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("Clients", new object[] { "row 1", "row 2" }, 0, out count, ref ownerData));
        Assert.Equal(0, count);
        object parameters = new object[] { "p" };
        Assert.Equal(new object[] { "row 1", "row 2" }, appServer.AS_GetRecords("Clients", -1, out count, 0, "", ref parameters, ref ownerData));
        Assert.Equal(2, count);
        Assert.Equal("", parameters);
        // Contains, not Equal, because providers filled by other tests may also be listed.
        Assert.Contains("Clients", ((string)appServer.AS_GetProviderNames()).Split(','));
        Assert.Equal(2, appServer.AS_GetParams("Clients", ref ownerData));
        Assert.Equal("row 2", appServer.AS_RowRequest("Clients", 1, 0, ref ownerData));
        Assert.Equal(new object[] { "d" }, appServer.AS_DataRequest("Clients", new object[] { "d" }));
        appServer.AS_Execute("Clients", "DELETE", ref parameters, ref ownerData);
        Assert.Equal("DELETE", appServer.AS_RowRequest("Clients", 2, 0, ref ownerData));
    }

    [Fact]
    public void ForwardsTheServiceCalls()
    {
        LoggedIn(server);
        Assert.Equal(2, server.Generic(new object[] { "a", 1 }, out dataOut));
        Assert.Equal(new object[] { "a", 1 }, dataOut);
        Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        server.ActualizarSalidas("P01");
        Assert.Equal(1, Received("ActualizarSalidas \"P01\""));
        // The company is kept per session, so BuscarPathProgramaArreglo sees it only because both
        // calls share one session.
        server.AsignaEmpresa(new object[] { "ACME" });
        server.BuscarPathProgramaArreglo(new object[] { "P01", "P02" }, "", "A", "ana", out dataOut);
        Assert.Equal(new object[] { "ACME/P01", "ACME/P02" }, dataOut);
        Assert.Equal(3, server.GenerarRMT(new object[] { 1, 2, 3 }));

        Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
        Assert.Equal(new object[] { "SELECT 1" }, dataOut);
        Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out dataOut, out error));
        Assert.Equal("No SQL text was given", error);
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
        LoggedIn(server).Dispose();
        Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => server.Generic(new object[] { "" }, out dataOut)).Message);
    }

    /// <summary>
    /// The read succeeds even though the new host refuses unlogged calls, and a second identical
    /// login line appears, so the client must have replayed the login before the read.
    /// </summary>
    [Fact]
    public void ReconnectsAndReplaysTheLoginAfterALostSession()
    {
        LoggedIn(server);
        Restart();
        object parameters = DBNull.Value;
        Assert.Equal(new object[0], appServer.AS_GetRecords("Lost", -1, out count, 0, "", ref parameters, ref ownerData));
        Assert.Equal(2, Received("ProgramLogin { \"ana\", \"secret\" }"));
    }

    [Fact]
    public void TimedOutWritesAreNotSentAgain()
    {
        LoggedIn(server);
        FieldInfo channel = typeof(KBiDalteza).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance);
        // A 1000 ms delay against a 300 ms OperationTimeout makes the calls time out after the
        // host has already logged them. The private field com is read again before the second
        // call, so the timeout applies to whatever channel it holds then.
        AppServer.Host.Delay = 1000;
        ((IContextChannel)channel.GetValue(server)).OperationTimeout = TimeSpan.FromMilliseconds(300);
        Assert.Equal("System.TimeoutException" + Inactivity,
            Assert.Throws<COMException>(() => appServer.AS_ApplyUpdates("Timed", new object[] { "row" }, 0, out count, ref ownerData)).Message);
        ((IContextChannel)channel.GetValue(server)).OperationTimeout = TimeSpan.FromMilliseconds(300);
        Assert.Equal("System.TimeoutException  " + Inactivity,
            Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "INSERT" }, out dataOut, out error)).Message);
        AppServer.Host.Delay = 0;
        object parameters = DBNull.Value;
        // Each timed-out write arrived exactly once and its row was stored once, so it was not
        // sent again. The third login comes from two replays made by the client.
        Assert.Equal(new object[] { "row" }, appServer.AS_GetRecords("Timed", -1, out count, 0, "", ref parameters, ref ownerData));
        Assert.Equal(1, Received("AS_ApplyUpdates \"Timed\" { \"row\" } 0 null"));
        Assert.Equal(1, Received("EjecutarSQL { \"INSERT\" }"));
        Assert.Equal(3, Received("ProgramLogin { \"ana\", \"secret\" }"));
    }

    /// <summary>
    /// Blanking the user in the array after logging in makes the replayed login fail, which shows
    /// that the client replays the very array it was given.
    /// </summary>
    [Fact]
    public void RefusedReplayedLoginThrows()
    {
        object[] login = { "ana", "secret" };
        LoggedIn(server, login);
        login[0] = "";
        Restart();
        object parameters = DBNull.Value;
        Assert.Equal("A user is needed to log in",
            Assert.Throws<COMException>(() => appServer.AS_GetRecords("Lost", -1, out count, 0, "", ref parameters, ref ownerData)).Message);
    }

    [Fact]
    public void FaultBecomesComException()
    {
        server.Set_Appserver("localhost", Port.ToString());
        Assert.Equal("No user has logged in to this session",
            Assert.Throws<COMException>(() => server.Generic(new object[] { "" }, out dataOut)).Message);
    }

    /// <summary>
    /// With the host stopped, ProgramLogin is expected to return 0 and report the failure through
    /// error only. The regex accepts any System exception type.
    /// </summary>
    [Fact]
    public void ReportsAServerThatIsGone()
    {
        KBiDalteza client = LoggedIn(new KBiDalteza());
        AppServer.Host.Stop();
        Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
        Assert.NotEmpty(error);

        AppServer.Host.Start(Port);
        client = LoggedIn(new KBiDalteza());
        AppServer.Host.Stop();
        Assert.Matches("^System[.\\w]*Exception" + Inactivity + "$",
            Assert.Throws<COMException>(() => client.Generic(new object[] { "" }, out dataOut)).Message);

        AppServer.Host.Start(Port);
        client = LoggedIn(new KBiDalteza());
        AppServer.Host.Stop();
        Assert.Matches("^System[.\\w]*Exception  " + Inactivity + "$",
            Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
        client.Dispose();
    }

    /// <summary>
    /// Expected on the wire: a null CommandText sent as "", DBNull.Value Params or Data sent as {
    /// "" }, and a scalar Params wrapped as { 5 }.
    /// </summary>
    [Fact]
    public void NormalisesTheInput()
    {
        LoggedIn(server);
        object parameters = DBNull.Value;
        appServer.AS_GetRecords("Input", -1, out count, 0, null, ref parameters, ref ownerData);
        parameters = 5;
        appServer.AS_GetRecords("Input", -1, out count, 0, "x", ref parameters, ref ownerData);
        appServer.AS_DataRequest("Input", DBNull.Value);
        server.Generic(DBNull.Value, out dataOut);
        Assert.Equal(1, Received("AS_GetRecords \"Input\" -1 0 \"\" { \"\" } null"));
        Assert.Equal(1, Received("AS_GetRecords \"Input\" -1 0 \"x\" { 5 } null"));
        Assert.Equal(1, Received("AS_DataRequest \"Input\" { \"\" }"));
        Assert.Equal(1, Received("Generic { \"\" }"));
    }

    /// <summary>
    /// Set_Appserver was never called, so the message is expected to name a NullReferenceException.
    /// </summary>
    [Fact]
    public void CallBeforeSetAppserverThrows()
    {
        Assert.Contains("System.NullReferenceException",
            Assert.Throws<COMException>(() => server.Generic(new object[] { "" }, out dataOut)).Message);
    }
}
