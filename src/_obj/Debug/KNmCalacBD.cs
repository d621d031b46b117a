/*
 * Exposes to COM clients a class that forwards each Midas.IAppServer and IKNmCalac call to a
 * remote WCF channel, reshaping untyped object arguments into the object[] forms the service
 * contract expects. Set_Appserver must run first, since it builds the channel in com and saves the
 * server and service names. ProgramLogin then records its input, so that InicializaServer can
 * rebuild the channel and log in again. Several methods reconnect and retry once on a dropped
 * connection, and which failures lead to a retry differs per method. Service faults always become
 * COMExceptions carrying the fault's message, and Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
namespace KNmCalacBD
{
    /// <summary>
    /// Class KNmCalac
    /// </summary>
    [Guid("6CE06CA6-0F83-420D-AE20-253654249BE2")]
    [ProgId("KNmCalacBD.KNmCalac")]
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
    public class KNmCalac : Midas.IAppServer, IDisposable, IKNmCalac
    {

        /// <summary>
        /// Text appended to an exception type name when a dropped connection or a timeout is
        /// reported. It follows the type name directly in the AS_ methods and Generic, and after
        /// two spaces from BuscarFechaServidor on.
        /// </summary>
        private string Message =
        "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Channel to the remote service, built by Set_Appserver and rebuilt by InicializaServer.
        /// Until Set_Appserver runs it is null, so any remote call fails with a
        /// NullReferenceException that the general catch wraps in a COMException.
        /// </summary>
        private ServiceReference.IKNmCalacWCF com;
        /// <summary>
        /// Input of the latest ProgramLogin call, kept so that InicializaServer can log in again
        /// with the same data after the channel is rebuilt.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of the login that InicializaServer replays; nothing else in this
        /// class reads it.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Server and service names saved by Set_Appserver, so that a rebuilt channel targets the
        /// same endpoint.
        /// </summary>
        private string g_servidor;
        private string g_servicio;
        public KNmCalac()
        {
        }
        /// <summary>
        /// Rebuilds the channel and replays the last login. ProgramLogin returns 1 both for a
        /// refused login and when its own call hits a dropped connection or a timeout, so an
        /// unreachable service ends the reconnect here with a COMException instead of a retry.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor,g_servicio);
            if (ProgramLogin(g_data_in,out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }
        /// <summary>
        /// Saves the target for later reconnects, then takes a new channel from
        /// KactusDiscovery.ServiceWrapper; each call replaces com.
        /// </summary>
        public void Set_Appserver(string servidor,string servicio)
        {
            g_servidor = servidor;
            g_servicio = servicio;
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmCalacWCF>(servidor, servicio).Channel;
        }
        private void OnChannelFaulted(object sender, System.EventArgs e) {
        }
        /// <summary>
        /// Forwards a batch of updates. A null result is returned as DBNull.Value, which COM
        /// interop hands to the caller as a null variant rather than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData )
        {
            // FaultException is caught before CommunicationException because it derives from it.
            // In the other order, a service fault would be treated as a lost connection and the
            // updates resent.
            try
            {
                object varApp = com.AS_ApplyUpdates( ProviderName,  Delta,  MaxErrors, out ErrorCount, ref OwnerData);
                if (varApp == null)
                {
                    return System.DBNull.Value;
                }
                else {
                    return varApp;
                }

            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // A dropped connection leads to one reconnect and login, and then the same updates
                // are sent again. This retry runs outside the try, so a second failure reaches the
                // caller as the original exception type, not as a COMException.
                InicializaServer();
                object varApp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (varApp == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return varApp;
                }
            }
            catch (System.TimeoutException e)
            {
                // A timeout rebuilds the channel for the next call but does not resend the
                // updates; the caller gets the exception type name followed by the inactivity
                // text.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Normalises the COM arguments before forwarding: a null CommandText becomes an empty
        /// string, and Params is always sent as an object array.
        /// </summary>
        public object AS_GetRecords (string ProviderName,int Count,out int RecsOut,int Options,string CommandText,ref object Params,ref object OwnerData )
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull marks absent parameters; it becomes an empty string, so the service receives
            // {""} instead of a DBNull element.
            if (Params is System.DBNull)
            {
                Params = "";
            }
            object[] confgen;
            // An array is passed as it is, while a single value is wrapped, e.g. Params = 5 is
            // sent as {5} and a null Params as {null}.
            if (Params is object[])
            {
                confgen = (object[])Params;
            }
            else
            {
                confgen = new object[1];
                confgen[0] = Params;
            }

            try
            {
                object varRecords = com.AS_GetRecords( ProviderName,  Count, out RecsOut,  Options,  CommandText,  ref confgen,  ref OwnerData);
                // Params is reset to an empty string after the call, so whatever the service
                // writes back into confgen is not returned to the caller.
                Params = "";
                return varRecords;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object varRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref confgen, ref OwnerData);
                Params = "";
                return varRecords;
            }
            catch (System.TimeoutException)
            {
                // Unlike the other AS_ methods, a timeout here is handled like a dropped
                // connection: the channel is rebuilt and the request retried once.
                InicializaServer();
                object varRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref confgen, ref OwnerData);
                Params = "";
                return varRecords;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }
        public object AS_DataRequest(string ProviderName,object Data )
        {
            object[] confgen;
            // Any value other than DBNull must already be an object array. The cast runs before
            // the try, so another type throws InvalidCastException straight to the caller, not a
            // COMException.
            if (! (Data is System.DBNull))
            {
                confgen = (object[])Data;
            }
            else
            {
                // DBNull is sent as the one-element array {""}.
                confgen = new object[1];
                confgen[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, confgen);

            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // A dropped connection is retried once after reconnecting. A timeout is neither
                // retried nor followed by a channel rebuild, unlike AS_ApplyUpdates.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, confgen);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }


        }
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();

            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same recovery as AS_DataRequest: one reconnect and retry on a dropped
                // connection, and the inactivity text on a timeout.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData )
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // OwnerData is passed by reference again, so the retry sends whatever value the
                // failed call left in it.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }
        public object AS_RowRequest(string ProviderName,object Row,int RequestType,ref object OwnerData )
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The retry resends the same Row and RequestType over the rebuilt channel.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Never retries or reconnects. A dropped connection is reported with the communication
        /// error's own message rather than the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName,string CommandText,ref object Params,ref object OwnerData )
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params,ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Reports the login outcome as a return code. A dropped connection or a timeout does not
        /// throw: the method returns 1, with p_data_out set to the integer 0 and p_txtError holding
        /// the failure's message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call, so even a failed attempt becomes the input
                // InicializaServer replays. A non-array p_data_in makes the cast below throw, and
                // the general catch wraps that in a COMException.
                g_data_in = p_data_in;
                object[] DataOut;
                int retorno = com.ProgramLogin((object[])p_data_in, out DataOut, out p_txtError);
                // The typed local is needed because an out object parameter cannot receive an out
                // object[] argument directly.
                p_data_out = DataOut;
                return retorno;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // 1 is the value InicializaServer tests for, so an unreachable service turns into
                // a COMException there.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (System.TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }
			/// <summary>
			/// DBNull input is sent as {""}. Any other input must be an object array, and it is
			/// cast before the try, as in AS_DataRequest.
			/// </summary>
			public int Generic(object pDataIN,
			out object pDataOUT)
			{
				object[] confgen;
				if (pDataIN is System.DBNull)
				{
					confgen = new object[1];
					confgen[0] = "";
				}else{
					confgen = (object[]) pDataIN;
				}
				try {
					object[] DataOut;
					int retorno = com.Generic(confgen, out DataOut);
					pDataOUT = DataOut;
					return retorno;
				}
				catch (System.ServiceModel.FaultException e)
				{
					throw new System.Runtime.InteropServices.COMException(e.Message);
				}
				catch (System.ServiceModel.CommunicationException e)
				{
					// No reconnect here: a dropped connection and a timeout are both reported with
					// the exception type and the inactivity text.
					throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
				}
				catch (System.TimeoutException e)
				{
					throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
				}
				catch (Exception e)
				{
					throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
				}

			}
        /// <summary>
        /// Returns the server's date and time. Failures are not retried, and the type name and text
        /// are separated by two spaces.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName +"  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }

        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Passes the program code through unchanged; error handling is the same
                // non-retrying pattern as BuscarFechaServidor.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }     
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] DataOut;
                // The program array is cast inside the try, so a non-array argument surfaces as a
                // COMException naming InvalidCastException.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out DataOut);
                pDataOUT = DataOut;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Returns the service's integer result unchanged.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }

        }
			public void AsignaEmpresa(object pDataIN)
			{
				try
				{
					// As in GenerarRMT, a non-array argument fails inside the try and is reported
					// through the general catch.
					com.AsignaEmpresa((object[]) pDataIN);
				}
				catch (System.ServiceModel.FaultException e)
				{
					throw new System.Runtime.InteropServices.COMException(e.Message);
				}
				catch (System.ServiceModel.CommunicationException e)
				{
					throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
				}
				catch (System.TimeoutException e)
				{
					throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
				}
				catch (Exception e)
				{
					throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
				}

			}
			public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
			{
				try
				{
					object[] DataOut;
					// Like AS_ApplyUpdates, a dropped connection is retried once after
					// InicializaServer, while a timeout rebuilds the channel and throws without
					// resending.
					int retorno = com.EjecutarSQL((object[]) pDataIN, out DataOut, out pStError);
					pDataOUT = DataOut;
					return retorno;
				}
				catch (System.ServiceModel.FaultException e)
				{
					throw new System.Runtime.InteropServices.COMException(e.Message);
				}
				catch (System.ServiceModel.CommunicationException)
				{
                    // If the reconnect itself fails, its COMException reaches the caller and the
                    // statement is not sent again.
                    InicializaServer();
					object[] DataOut;
					int retorno = com.EjecutarSQL((object[]) pDataIN, out DataOut, out pStError);
					pDataOUT = DataOut;
					return retorno;
				}
				catch (System.TimeoutException e)
				{
                    InicializaServer();
					throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
				}
				catch (Exception e)
				{
					throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
				}
			}
        /// <summary>
        /// A faulted channel is aborted because Close on a faulted WCF channel throws; a channel in
        /// any other state gets an orderly Close.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)com;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted) {
                    channel.Abort();
                } else {
                    channel.Close();
                }
            }
        }
    }
}
