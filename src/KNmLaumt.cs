/*
 * Exposes a COM-visible object that forwards every call to a WCF channel of type IKNmLaumtWCF,
 * turning COM variants into object arrays on the way in and service errors into COMException on
 * the way out. Set_Appserver must run first to create the channel, and ProgramLogin saves its
 * input so InicializaServer can later rebuild the channel and log in again. After a
 * CommunicationException, some methods reconnect and retry the call once inside the handler; after
 * a TimeoutException, only AS_ApplyUpdates, AS_GetRecords and EjecutarSQL do so. The remaining
 * methods report those errors as COMException. Dispose closes the channel, or aborts it when it is
 * faulted.
 */
using System;
using System.Runtime.InteropServices;
using Midas;

using KactusDiscovery;
using KNmLaumtBD.ServiceReference;
using System.ServiceModel;
using System.ServiceModel.Channels;


namespace KNmLaumtBD
{
    /// <summary>
    /// COM contract for the login and utility calls; the fixed Guid keeps the interface identity
    /// stable for registered COM clients. Parameters typed object receive COM variants and are cast
    /// to object[] in KNmLaumt before being sent.
    /// </summary>
    [Guid("61FA6A0A-44CA-4257-8268-D2B731C445A4")]
    [ComVisible(true)]
    public interface IAppServerBridge
    {        
        /// <summary>
        /// Must be called before any other member, because it creates the channel that every other
        /// call uses.
        /// </summary>
        void Set_Appserver(string address, string serviceName);
        /// <summary>
        /// Returns the service's status code; a value of 1 is also produced locally when the
        /// channel cannot be reached, and InicializaServer treats 1 as a failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError);
  }
  
  /// <summary>
  /// AutoDual exposes the class's own members to COM clients as well as the interfaces, and the
  /// ProgId lets late-bound clients create it by name.
  /// </summary>
  [Guid("D19CE188-4840-4D0D-9E35-0D7B4DF5E379"), ClassInterface(ClassInterfaceType.AutoDual), ProgId("KNmLaumtBD.KNmLaumt")]
  [ComVisible(true)]
  public class KNmLaumt : IAppServerBridge, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy, null until Set_Appserver runs; Set_Appserver and Dispose cast it to
        /// IClientChannel to abort or close it.
        /// </summary>
        IKNmLaumtWCF com;
        /// <summary>
        /// User-facing text appended to the exception type name when a call fails with a
        /// communication or timeout error and is not retried.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Login input saved by ProgramLogin and replayed by InicializaServer on every reconnect.
        /// </summary>
        Object g_data_in;
        /// <summary>
        /// Receive the output and error text of a replayed login; the error text becomes the
        /// COMException message when the replay returns 1.
        /// </summary>
        Object g_data_out;
        String g_Txterror;
        /// <summary>
        /// Saved so InicializaServer can rebuild the channel with the same endpoint.
        /// </summary>
        String g_address;
        String g_serviceName;
        /// <summary>
        /// Leaves com null, so a call made before Set_Appserver fails with NullReferenceException,
        /// which the general catch blocks turn into a COMException.
        /// </summary>
        public KNmLaumt()
        {

        }

        #region AppServer

        /// <summary>
        /// This rebuilds the channel and replays the last login. It needs an earlier Set_Appserver
        /// and ProgramLogin, because it reuses g_address, g_serviceName and g_data_in. A result of 1
        /// from the login counts as failure, and its error text becomes the COMException message.
        /// </summary>
        private void InicializaServer()
        {
            // Passes the saved values back in, so the fields keep the same endpoint and the old
            // channel is aborted before the new one is built.
            Set_Appserver(g_address, g_serviceName);

            // Only a result of exactly 1 throws; any other code is taken as success and the caller
            // goes on to retry its request.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        public void Set_Appserver(String address, String serviceName)
        {
            g_address = address;
            g_serviceName = serviceName;
            // A new channel replaces the old one, which is aborted first.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The channel comes from ServiceWrapper built with the given address and service name,
            // and it replaces any earlier proxy held in com.
            com = new ServiceWrapper<IKNmLaumtWCF>(address, serviceName).Channel;
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Retries once after a communication or timeout error, and returns DBNull.Value in place
        /// of null so COM callers get an empty variant.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object value = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (value == null)
                    return DBNull.Value;
                else
                    return value;
            }
            catch (FaultException e)
            {

                // FaultException is caught before CommunicationException because it derives from
                // it, so a fault raised by the service is reported with its own message and never
                // triggers a reconnect.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // The reconnect and retry are not inside a try, so a COMException from
                // InicializaServer or any exception from the second call reaches the caller
                // unchanged.
                InicializaServer();
                object value = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (value == null)
                    return DBNull.Value;
                else
                    return value;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object value = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (value == null)
                    return DBNull.Value;
                else
                    return value;
            }
            catch (Exception e)
            {
                // Type name and message are joined with no separator, for example
                // "System.InvalidCastException" followed directly by the message text.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalises the COM arguments before the call, because the contract needs a non-null
        /// command text and Params as an object array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            // Example: a DBNull Params becomes "", is then wrapped into the one-element array
            // {""}; a scalar such as 5 becomes {5}; an existing array is passed through as it is.
            if (Params is DBNull)
                Params = "";

            object[] p;

            if (Params is Object[])
                p = (Object[])Params;
            else
            {
                p = new Object[1];
                p[0] = Params;
            }
            
            try
            {
                 object values = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                 // The caller's Params is set to "" after every successful call, so whatever the
                 // service writes back into p is not returned to the caller.
                 Params = "";

                return values;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object values = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                
                return values;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object values = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";

                return values;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The cast to object[] runs before the try, so a Data value that is neither DBNull nor an
        /// array raises InvalidCastException without conversion to COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] p;
            if (!(Data is DBNull))
                p = (Object[])Data;
            else
            {
                // DBNull is sent as the one-element array {""}, as in AS_GetRecords.
                p = new Object[1];
                p[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, p);  
            }
            catch (FaultException e)
            {


                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {

                // Reconnects and retries once on a communication error; a timeout is not retried
                // and is reported with the inactivity text instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, p);                  
                
            }
            catch (TimeoutException e)
            {
                // The exception's own message is dropped here; only its type name and the
                // inactivity text reach the caller.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same recovery as AS_DataRequest: retry after a communication error, inactivity message
        /// after a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();         
            }
            catch (FaultException e)
            {

                throw new System.Runtime.InteropServices.COMException(e.Message);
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
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Passes OwnerData by reference so the service's changes to it come back to the COM
        /// caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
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
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row is forwarded as received, with no DBNull or array conversion.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                   return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {

                throw new System.Runtime.InteropServices.COMException(e.Message);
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
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never reconnects: a communication error passes its own message through, while a timeout
        /// gets the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {                
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion


        #region interface IAppServerBridge

        /// <summary>
        /// Saves the input before calling the service, so whatever was last passed here, even if
        /// that login failed, is what later reconnects replay.
        /// </summary>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                Object[] p_dataOUT;
                // The cast is inside the try, so input that is not an array becomes a COMException
                // carrying only the exception message.
                Object[] data = (Object[])p_data_in;
                int err = com.ProgramLogin(data, out p_dataOUT, out p_txtError);
                p_data_out = p_dataOUT;
                return err;
            }
            catch (FaultException e)
            {

                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Communication and timeout errors do not throw here; they return 1 with output 0
                // and the error text, which is what InicializaServer checks.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException e)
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
        /// DBNull input is sent as {""}; any other value must be an object array, and that cast
        /// runs outside the try.
        /// </summary>
        public int Generic(object pDataIN, out Object pDataOUT)
        {
            object[] data;
            if (pDataIN is DBNull)
            {
                data = new Object[1];
                data[0] = "";
            }
            else
                data = (Object[])pDataIN;
            
            try
            {
                Object[] p_dataOUT;
                int err = com.Generic(data, out p_dataOUT);
                pDataOUT = p_dataOUT;
                return err;
            }
            catch (FaultException e)
            {

                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Generic never reconnects; both communication and timeout errors report the
                // inactivity text.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }        

        /// <summary>
        /// From here on, messages put two spaces between the exception type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {  
             try
            {
                return com.BuscarFechaServidor();
             }
            catch (FaultException e)
            {

                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Fire-and-forget call with no result; errors are still reported as COMException.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {

                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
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
                // The cast is inside the try, so a non-array argument becomes a COMException
                // naming InvalidCastException.
                Object[] data = (Object[])pArrPrograma;     
                object[] p_dataOUT;
                 com.BuscarPathProgramaArreglo(data, pStParams, pStTipUsua, pStCodUsua, out p_dataOUT);
                pDataOUT = p_dataOUT;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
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
                Object[] data = (Object[])pDataIN;                
                return com.GenerarRMT(data);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " +e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Same cast-and-forward pattern as GenerarRMT, with no return value.
                Object[] data = (Object[])pDataIN;
                 com.AsignaEmpresa(data);             
            }
            catch (FaultException e)
            {

                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " +Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Reconnects and retries once after either a communication or a timeout error, recasting
        /// pDataIN in each retry because the locals of the try block are out of scope in the
        /// handler.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError)
        {
            try
            {
                Object[] data = (Object[])pDataIN;
                Object[] p_DataOUT;
                int err = com.EjecutarSQL(data, out p_DataOUT, out pStError);
                pDataOUT = p_DataOUT;
                return err;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Object[] data = (Object[])pDataIN;
                Object[] p_DataOUT;
                int err = com.EjecutarSQL(data, out p_DataOUT, out pStError);
                pDataOUT = p_DataOUT;
                return err;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Object[] data = (Object[])pDataIN;
                Object[] p_DataOUT;
                int err = com.EjecutarSQL(data, out p_DataOUT, out pStError);
                pDataOUT = p_DataOUT;
                return err;
            }
            catch (Exception e)
            {                
                // Any other failure, including a non-array pDataIN, is reported with the type name
                // and message separated by two spaces.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion

        /// <summary>
        /// A faulted channel is aborted because closing it would throw; otherwise Close shuts it
        /// down gracefully. The com field keeps the closed proxy afterwards.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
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
