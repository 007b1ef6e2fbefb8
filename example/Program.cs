// Plays the Delphi client program's part: creates KBiDalteza and calls it as that program does.
// Usage: mono Example.exe HOST PORT USER PASSWORD
using System;
using KBiDaltezaBD;

public static class Program
{
    public static void Main(string[] args)
    {
        KBiDalteza server = new KBiDalteza();
        server.Set_Appserver(args[0], args[1]);
        object dataOut;
        string error;
        // The result code and error text are printed, not checked, so the calls below run even
        // when the login fails.
        int login = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
        Console.WriteLine("ProgramLogin: " + login + " \"" + error + "\"");

        // The Midas provider calls are only reachable through this interface, which KBiDalteza
        // implements.
        Midas.IAppServer appServer = server;
        object ownerData = null;
        int errorCount;
        object applied = appServer.AS_ApplyUpdates("Example", new object[] { "row sent by " + args[2] }, 0, out errorCount, ref ownerData);
        // GetType on the result needs it to be non-null; the tests expect DBNull.Value when the
        // server returns null.
        Console.WriteLine("AS_ApplyUpdates: " + applied.GetType().Name + ", ErrorCount " + errorCount);
        int recsOut;
        object parameters = DBNull.Value;
        object[] records = (object[])appServer.AS_GetRecords("Example", -1, out recsOut, 0, null, ref parameters, ref ownerData);
        Console.WriteLine("AS_GetRecords: " + recsOut + " rows: " + string.Join(", ", records));

        Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
        // After Dispose the tests expect any further call to throw a COMException naming
        // ObjectDisposedException.
        server.Dispose();
        Console.WriteLine("Dispose: done");
    }
}
