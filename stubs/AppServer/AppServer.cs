// Stand-in for the remote application server, which is not rebuilt here. It hosts the contract
// IKBiDaltezaWCF over net.tcp with a session and computes each answer from its input; it prints a
// line per call and keeps those lines in Host.Calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KBiDaltezaBD.ServiceReference;
using KactusDiscovery;

namespace AppServer
{
    public static class Host
    {
        public static readonly List<string> Calls = new List<string>();
        // Milliseconds each call waits after it is logged, so that a client can time out on it.
        public static int Delay;
        private static ServiceHost host;

        public static void Start(int port)
        {
            host = new ServiceHost(typeof(Service));
            KnownTypesBehavior.AddTo(host.AddServiceEndpoint(typeof(IKBiDaltezaWCF),
                new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKBiDaltezaWCF"));
            host.Open();
        }

        public static void Stop()
        {
            host.Abort();
        }

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine("AppServer listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Service : IKBiDaltezaWCF
    {
        private static readonly Dictionary<string, List<object>> Providers = new Dictionary<string, List<object>>();
        private string user;
        private string company;

        private static string Show(object value)
        {
            if (value == null)
                return "null";
            if (value is string)
                return "\"" + value + "\"";
            if (value is object[])
                return "{ " + string.Join(", ", ((object[])value).Select(Show)) + " }";
            return value.ToString();
        }

        private void Received(string operation, params object[] values)
        {
            string line = operation + " " + string.Join(" ", values.Select(Show));
            Console.WriteLine(line);
            lock (Host.Calls)
                Host.Calls.Add(line);
            Thread.Sleep(Host.Delay);
            if (user == null && operation != "ProgramLogin")
                throw new FaultException("No user has logged in to this session");
        }

        private static List<object> Rows(string provider)
        {
            if (!Providers.ContainsKey(provider))
                Providers[provider] = new List<object>();
            return Providers[provider];
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Received("ProgramLogin", (object)pDataIN);
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "A user is needed to log in";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Received("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (Providers)
                Rows(ProviderName).AddRange(Delta as object[] ?? new[] { Delta });
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Received("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object[] records;
            lock (Providers)
                records = (Count == -1 ? Rows(ProviderName) : Rows(ProviderName).Take(Count)).ToArray();
            RecsOut = records.Length;
            return records;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Received("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Received("AS_GetProviderNames");
            lock (Providers)
                return string.Join(",", Providers.Where(p => p.Value.Count > 0).Select(p => p.Key));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Received("AS_GetParams", ProviderName, OwnerData);
            lock (Providers)
                return Rows(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Received("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            lock (Providers)
                return Rows(ProviderName)[Convert.ToInt32(Row)];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Received("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            lock (Providers)
                Rows(ProviderName).Add(CommandText);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Received("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Received("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Received("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Received("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(program => (object)(company + "/" + program)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Received("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Received("AsignaEmpresa", (object)pDataIN);
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Received("EjecutarSQL", (object)pDataIN);
            pDataOUT = null;
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "No SQL text was given";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
