/*
 * Exposes to COM a class that forwards the remote data-provider calls (AS_*) and the IKNmCtres
 * methods to a WCF session channel, turning most failures into COMException. Set_Appserver must
 * run first: it saves the server and port and builds the channel. ProgramLogin saves its input
 * array, and InicializaServer replays the saved values to rebuild the channel and log in again.
 * AS_ApplyUpdates, AS_GetRecords and EjecutarSQL reconnect and repeat the call once after a
 * CommunicationException or TimeoutException. AS_DataRequest, AS_GetProviderNames, AS_GetParams
 * and AS_RowRequest do so only after a CommunicationException, and the other methods report the
 * failure instead. Dispose releases the channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Midas;
using KactusDiscovery;
using KNmCtresBD.ServiceReference;

namespace KNmCtresBD
{
    #region KnmBD
    /// <summary>
    /// AutoDual gives COM clients a dual interface over the class's public members, and the ProgId
    /// lets late-bound clients create the class by name.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("49842952-3DD8-4423-8A1C-20188D4E684D")]
    [ProgId("KNmCtresBD.KNmCtres")]
    public class KNmCtres : IKNmCtres, IAppServer, IDisposable
    {
        #region Servidors        
        /// <summary>
        /// Session channel to the remote service; it is null until Set_Appserver runs and is
        /// replaced on each reconnect. The contract requires a session, so a rebuilt channel is a
        /// new session, and InicializaServer logs in again on it.
        /// </summary>
        private KNmCtresBD.ServiceReference.IKNmCtresWCF com;
        /// <summary>
        /// Input of the last ProgramLogin call, saved before the remote call so that
        /// InicializaServer can resend it; it is null until ProgramLogin runs.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Written only by the relogin in InicializaServer; the returned data is not read anywhere
        /// else.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from the relogin, used as the COMException message when that login returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver call, reused by InicializaServer to rebuild
        /// the channel.
        /// </summary>
        private string g_servidor;
        private string g_puerto;

        /// <summary>
        /// Inactivity text appended to the exception type name when a timeout or dropped connection
        /// is reported instead of retried; it tells the user the idle time was exceeded and to log
        /// in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #endregion Servidors

        #region IApp
        /// <summary>
        /// Reconnects and repeats the update once after a CommunicationException or
        /// TimeoutException. An exception thrown by that retry inside a catch clause is not handled
        /// by the sibling clauses, so it leaves the method as it is, not wrapped in a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object Data;
            try
            {
                // A null result is returned as DBNull.Value, which COM interop marshals as a null
                // variant rather than an empty one.
                Data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData); return (Data == null) ? System.DBNull.Value : Data;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so its clause has to come
                // first. The server's fault message is passed on without the type name.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel and logs in again; if that login returns 1, a COMException
                // is thrown here and the update is not repeated.
                InicializaServer();
                Data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData); return (Data == null) ? System.DBNull.Value : Data;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData); return (Data == null) ? System.DBNull.Value : Data;
            }
            catch (Exception ex)
            {
                // Anything else is reported as the exception type name followed by its message,
                // for example a NullReferenceException when Set_Appserver was never called.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Converts COM input into the object[] the contract expects before forwarding. For
        /// example, a DBNull Params becomes "" and is sent as [""], a Params of 5 is sent as [5],
        /// and an object[] of two items is sent unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            object[] param_cnn;
            if (Params is object[] && !(Params is DBNull))
                param_cnn = (object[])Params;
            else
            {
                param_cnn = new object[1];
                param_cnn[0] = Params;
            }
            try
            {
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param_cnn, ref OwnerData);
                // After a successful call the caller's Params is set to an empty string; any
                // values the service wrote back into param_cnn are not copied to it.
                Params = "";
                return data;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Same single reconnect-and-retry as AS_ApplyUpdates, reusing the param_cnn
                // already built.
                InicializaServer();
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param_cnn, ref OwnerData);
                Params = "";
                return data;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param_cnn, ref OwnerData);
                Params = "";
                return data;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// A non-DBNull Data is cast directly to object[]. The cast is outside the try, so a value
        /// that is not an array raises InvalidCastException without COMException wrapping. DBNull
        /// is sent as a one-element array holding an empty string.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Params;
            if (!(Data is System.DBNull))
                Params = (object[])Data;
            else
            {
                Params = new object[1];
                Params[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, Params);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only a dropped connection is retried; a timeout is reported with the inactivity
                // message.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Params);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Retries once after a CommunicationException; a TimeoutException is reported with the
        /// inactivity message.
        /// </summary>
        public object AS_GetProviderNames()
        {            
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Same error handling as AS_GetProviderNames. OwnerData is a ref parameter in the
        /// contract, so the value the service sends back reaches the caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Same pattern: one retry after a dropped connection, and the inactivity message after a
        /// timeout.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Never reconnects. A dropped connection is reported with its own message, and a timeout
        /// with the inactivity message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion IApp

        #region IKNm
        /// <summary>
        /// Saves p_data_in before calling the service so that InicializaServer can repeat this
        /// login with the same data. The cast to object[] is inside the try, so a non-array input
        /// ends as a COMException that carries only the message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] Data_out;
                int lngValor = com.ProgramLogin((object[])p_data_in, out Data_out, out p_txtError);
                p_data_out = Data_out;
                return lngValor;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // A dropped connection or timeout is returned rather than thrown: the result is 0,
                // p_data_out is a boxed 0 and the error text is the exception message.
                // InicializaServer throws only on 1, so a relogin that fails this way lets the
                // caller's retry go ahead on the new channel.
                p_data_out = 0;
                p_txtError = e.Message;                
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;                
                return 0;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }
        /// <summary>
        /// DBNull input is sent as [""]. Other input is cast to object[] before the try, so a
        /// non-array raises InvalidCastException unwrapped. Connection failures are not retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] _param;
            if (pDataIN is System.DBNull)
            {
                _param = new object[1];
                _param[0] = "";
            }
            else
            {
                _param = (object[])pDataIN;
            }
            try
            {
                object[] Data_out;
                int lngValor = com.Generic(_param, out Data_out);
                pDataOUT = Data_out;
                return lngValor;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // A dropped connection and a timeout are both reported as the type name followed
                // directly by the inactivity message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Returns the server's date and time. Failures are reported with two spaces between the
        /// type name and the message, as in the methods that follow.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {            
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Forwards the program code without checks and does not reconnect on failure.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }
        /// <summary>
        /// The cast of pArrPrograma is inside the try, so a non-array value surfaces as a
        /// COMException naming InvalidCastException. The returned array is handed back boxed in
        /// pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] Data_out;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out Data_out);
                pDataOUT = Data_out;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Returns the service's integer result unchanged; pDataIN must be an object[].
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Same cast and error handling as GenerarRMT, with no result.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }
        /// <summary>
        /// Retries once after a dropped connection or timeout, casting pDataIN again for the retry.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] Data;
            int valor;
            try
            {
                valor = com.EjecutarSQL((object[])pDataIN, out Data, out pStError);
                pDataOUT = Data;
                return valor;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // If the relogin returns 1, its COMException leaves the method before the query is
                // repeated.
                InicializaServer();
                valor= com.EjecutarSQL((object[])pDataIN, out Data, out pStError);
                pDataOUT = Data;
                return valor;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                valor= com.EjecutarSQL((object[])pDataIN, out Data, out pStError);
                pDataOUT = Data;
                return valor;
            }
            catch (Exception ex)
            {
                // A non-array pDataIN fails the first cast and ends here as InvalidCastException
                // with its message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }        
        #endregion IKNm

        #region Inicializaciones        
        /// <summary>
        /// Leaves com null. A forwarding call made before Set_Appserver fails with a
        /// NullReferenceException, which the generic catch turns into a COMException.
        /// </summary>
        public KNmCtres()
        {            
        }
        /// <summary>
        /// Rebuilds the channel from the saved server and port, aborting the old one, then replays
        /// the saved login input. A result of 1 becomes a COMException with the returned error
        /// text. A dropped connection during this login comes back from ProgramLogin as 0 and is
        /// not thrown.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }            
        }        
        /// <summary>
        /// Stores the values for later reconnects before creating the channel; any previous channel
        /// is aborted before it is replaced.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The channel is cast to IClientChannel here and in Dispose, so the wrapper's Channel
            // must also implement that interface.
            com = new ServiceWrapper<IKNmCtresWCF>(servidor, puerto).Channel;
        }
        private void OnChannelFaulted(object sender, System.EventArgs e)
        {
        }
        #endregion Inicializaciones        
        public void Dispose()
        {

            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                // Calling Close on a faulted channel throws, so a faulted channel is aborted
                // instead; a channel in any other state is closed normally.
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
    }
    #endregion KnmBD

}
