/*
 * Exposes a COM-visible object that forwards each call to a WCF session channel typed as
 * IKBiDaltezaWCF. It converts COM variant arguments (plain object, DBNull) into the object[]
 * shapes the contract expects, and turns most failures into a COMException. Set_Appserver must run
 * first, because it stores host and port and creates the channel that every other method uses.
 * ProgramLogin records its input so that InicializaServer can rebuild the channel and log in again
 * after a transport failure; some methods then replay the call once, while others only rethrow.
 * Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KBiDaltezaBD.ServiceReference;

namespace KBiDaltezaBD
{
    /// <summary>
    /// Fixed interface GUID, so COM clients that bind to this interface stay valid across rebuilds
    /// and re-registrations.
    /// </summary>
    [Guid("3BF1CDE8-4F5F-4855-BACD-B9A532A2B595")]
    [ComVisible(true)]
    public interface IKBiDalteza
    {
        /// <summary>
        /// Must be called before any other member; until then the channel field is null.
        /// </summary>
        void Set_Appserver(string host, string port);
        /// <summary>
        /// The return code comes from the server unchanged, except that communication and timeout
        /// failures return 0 with the exception message in p_txtError.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// The fixed class GUID and ProgId let COM clients create the object by name; AutoDual also
    /// exposes the class members through a dual interface.
    /// </summary>
    [Guid("A411A9E8-6CC6-43E2-8994-21398C8A87C9")]
    [ProgId("KBiDaltezaBD.KBiDalteza")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KBiDalteza : IKBiDalteza, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The single channel shared by every call; InicializaServer replaces it. It is also cast
        /// to IClientChannel for Abort, Close and State.
        /// </summary>
        private IKBiDaltezaWCF com;
        /// <summary>
        /// The last login payload, kept so that InicializaServer can replay it on a new session.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Text appended to the exception type name in COMException messages for timeouts and lost
        /// connections, so the COM user sees a readable reason.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        public KBiDalteza()
        {   }
        /// <summary>
        /// Host and port from the last Set_Appserver call; InicializaServer reuses them to rebuild
        /// the channel.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Rebuilds the channel from the last Set_Appserver values and replays the last login
        /// payload, because the service contract requires a session and a new channel starts
        /// without one. A return of 1 from ProgramLogin is treated as a failed login. ProgramLogin
        /// returns 0 on communication or timeout errors, so those do not throw here. The old
        /// channel is aborted first, so that its resources are released.
        /// </summary>
        private void InicializaServer()
        {
            ((IClientChannel)com).Abort();
            Set_Appserver(g_host, g_port);
            if ((this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1))
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Replays the call once after a reconnect on CommunicationException. A second failure in
        /// the replay is not caught here and reaches the COM caller unwrapped. A TimeoutException
        /// reconnects without a replay, because the server may already have applied the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply becomes DBNull.Value, which COM interop marshals as a null variant
                // instead of an empty one.
                return result ?? DBNull.Value;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return res ?? DBNull.Value;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            #region adaptacion

            // The contract takes a string, so a missing command text is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            // A DBNull Params becomes "" and is then wrapped below, so the server receives new
            // object[] { "" }.
            if (Params is DBNull)
                Params = "";

            object[] arrParams;

            // An array is passed through as is; any other value, for example the int 5, is wrapped
            // as new object[] { 5 }.
            if (Params is object[] && !((Params is DBNull)))
            {
                arrParams = ((object[])(Params));
            }
            else
            {
                arrParams = new object[] {
                    Params};            
            }
			#endregion

            try
            {
                object result= com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // The caller's ref Params is reset to "" after the call; any values the server
                // writes back into arrParams are not returned to the caller.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return res;

            }
            catch (TimeoutException ex)
            {
                // Unlike AS_ApplyUpdates, a timeout here reconnects and replays the read once, and
                // a second failure propagates unwrapped.
                InicializaServer();
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return res;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_DataRequest(string ProviderName, object Data)
        {
			#region adaptacion
            object[] arrData;
            // The cast runs outside the try, so a non-array, non-DBNull Data raises
            // InvalidCastException directly, not a COMException.
            if (!(Data is DBNull))
            {
                arrData =(object[]) Data;
            }
            else{
                // DBNull is sent as a one-element array holding "", the same shape that Generic
                // uses.
                arrData = new object[] { "" };
            }
			#endregion
            try
            {
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                // Replayed once on the new session; a timeout does not reconnect here.
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetProviderNames()
        {
            try
            {
                object result = com.AS_GetProviderNames();
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                // A second failure after the reconnect is not caught and reaches the COM caller
                // unwrapped.
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                object result = com.AS_GetParams(ProviderName, ref OwnerData);
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                object result = com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Unlike the other AS_ methods, a CommunicationException is not retried here; it becomes a
        /// COMException carrying only the exception message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public int ProgramLogin(object p_data_in, out object  p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so the payload is remembered even when the cast then
                // fails.
                g_data_in = p_data_in;
            object[] arrIN = (object[])p_data_in;
            object[] pDataOUT;
            // Rebinds the channel's object[] output into the COM out parameter; the error text is
            // passed through directly.
            int result = com.ProgramLogin(arrIN, out pDataOUT, out p_txtError);
            p_data_out = pDataOUT;
            return result;
        }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Failures are reported through the return value: p_data_out becomes the boxed int
                // 0. This lets InicializaServer call this method without a transport exception
                // escaping.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // An InvalidCastException from a non-array p_data_in ends up here, inside the try,
                // and is wrapped.
                throw new COMException(ex.Message);
            }
    }
        
        public int Generic(object pDataIN, out object pDataOUT)
        {
			#region adaptacion
            object[] arrIN;
            // DBNull maps to new object[] { "" }; any other value must already be an object[],
            // because the cast runs outside the try.
            if (pDataIN is DBNull)
            {
                arrIN = new object[] { "" };
            } else
            {
                arrIN =(object[]) pDataIN;
            }
			#endregion								   
            try
            {

                object[] arrPDataOut;
                int result = com.Generic(arrIN,out arrPDataOut);
                pDataOUT = arrPDataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No reconnect: a lost session surfaces as a COMException with the type name
                // followed by the inactivity message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// The server's date is returned as is; every failure becomes a COMException, with two
        /// spaces between the type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                DateTime dat_Resultado;
                dat_Resultado = com.BuscarFechaServidor();
                return dat_Resultado;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }

        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {             
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument is reported as a
                // COMException with an InvalidCastException prefix.
                object[] pArrProgram = (object[])pArrPrograma;
                object[] pDataOut;
                com.BuscarPathProgramaArreglo(pArrProgram, pStParams, pStTipUsua, pStCodUsua,out pDataOut);
                pDataOUT = pDataOut;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// The server's int result is returned unchanged; no reconnect happens on any failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pArrayDataIn = (object[])pDataIN;

                int result = com.GenerarRMT(pArrayDataIn);
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }
        }
        /// <summary>
        /// Same wrapping as GenerarRMT, with no result; casting errors and transport errors all
        /// become a COMException.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pArrayDataIn = (object[])pDataIN;

                com.AsignaEmpresa(pArrayDataIn);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }
        }
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pArrayDataIn = (object[])pDataIN;
                object[] arrPDataOut;
                int result = com.EjecutarSQL(pArrayDataIn, out arrPDataOut,out pStError);
                pDataOUT = arrPDataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                // The input is cast again because the locals of the try block are out of scope; a
                // failure in this replay is not caught.
                object[] pArrayDataIn = (object[])pDataIN;
                object[] arrPDataOut;
                int res = com.EjecutarSQL(pArrayDataIn, out arrPDataOut, out pStError);
                pDataOUT = arrPDataOut;
                return res;
            }
            catch (TimeoutException ex)
            {
                // Not replayed: the server may already have run the statement.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }
        }

        /// <summary>
        /// Every call replaces the channel without closing the previous one; only InicializaServer
        /// aborts the old channel before it calls this method.
        /// </summary>
        public void Set_Appserver(String host, String port)
        {
            g_host = host;
            g_port = port;
            // The proxy comes from ServiceWrapper's Channel property; the same host and port are
            // kept in fields for later reconnects.
            this.com = new ServiceWrapper<IKBiDaltezaWCF>(host, port).Channel;
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// The channel is not set to null afterwards, so a second Dispose calls Close or Abort
        /// again on the same channel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {               
                // A channel in the Faulted state cannot be closed gracefully, because WCF throws
                // on Close; Abort is used to release it instead.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
