/*
 * Exposes to COM clients a class that forwards each call to a remote service channel, converting
 * variant arguments into object arrays and service errors into COMException. Set_Appserver must
 * run first to build the channel from a host and port. ProgramLogin then keeps its input so that
 * InicializaServer can rebuild the channel and log in again when a call fails with a communication
 * error. Only some members retry this way, and each retries once; the rest report a fixed
 * inactivity text instead. Dispose closes the channel, or aborts it if it is faulted.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Midas;
using KNmFirreBD.ServiceReference;
using KactusDiscovery;

namespace KNmFirreBD
{     
    /// <summary>
    /// The GUID is the identity that registered COM clients bind to. Changing it, or reordering the
    /// members of this dual interface, breaks early-bound callers that were compiled against it.
    /// </summary>
    [ComVisible(true)]
    [Guid("43C6276E-CABB-4460-AF62-FF508DA57D06")]
    public interface IKNmFirre
    {
        void Set_Appserver(string host, string port);
        /// <summary>
        /// InicializaServer treats a return value of 1 as a rejected login and raises p_txtError as
        /// the exception text.
        /// </summary>
        Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        Int32 Generic(Object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        Int32 GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        Int32 EjecutarSQL(Object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual exposes the class members to both late-bound and vtable callers. The ProgId lets
    /// clients create the object by name, and the fixed GUID keeps registrations stable.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), ProgId("KNmFirreBD.KNmFirre"), Guid("29664C81-2021-4222-9976-774847ED4FBB")]
    public class KNmFirre:IKNmFirre, IDisposable, IAppServer
    {
        /// <summary>
        /// This is null until Set_Appserver runs. A member called before that fails on it, and its
        /// general catch reports the failure as a COMException.
        /// </summary>
        IBridgeContract com;
        /// <summary>
        /// Holds the most recent login input so that InicializaServer can replay the same login
        /// after it rebuilds the channel.
        /// </summary>
        Object g_data_in;
        /// <summary>
        /// Receives the output of a replayed login. g_Txterror becomes the COMException text when
        /// that replay returns 1.
        /// </summary>
        Object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Kept by Set_Appserver so that a reconnect can build a new channel to the same endpoint.
        /// </summary>
        string g_host;
        string g_port;
        /// <summary>
        /// Appended to the exception type name when a member reports a timeout or communication
        /// failure without retrying. The text tells the user that the inactivity time was exceeded
        /// and asks them to log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM activation needs a public parameterless constructor. The object cannot make calls
        /// until Set_Appserver has run.
        /// </summary>
        public KNmFirre() { }

        /// <summary>
        /// Reconnects by building a fresh channel and replaying the login stored in g_data_in, so
        /// Set_Appserver and ProgramLogin must both have run before. Only a result of 1 throws.
        /// ProgramLogin returns 0 on its own communication failure, so in that case the caller
        /// still goes on to its retry.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Every call builds a new channel. The reconnect path relies on this to replace a
            // channel that has failed.
            com = new ServiceWrapper<IBridgeContract>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region Members of IAppServer

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // The catch order matters. FaultException derives from CommunicationException, so it
            // must come first for server-side errors to be reported directly rather than trigger a
            // reconnect.
            try
            {
                object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is turned into DBNull.Value, which COM interop marshals as a Null
                // variant instead of an Empty one.
                if (Result == null)
                {
                    return DBNull.Value;
                }
                return Result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // On a communication failure the method reconnects and retries once. An exception
                // raised by the retry leaves this catch block unconverted.
                InicializaServer();
                object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Result == null)
                {
                    return DBNull.Value;
                }
                return Result;
            }
            catch (TimeoutException)
            {
                // Unlike most members, this one also reconnects and retries after a timeout.
                InicializaServer();
                object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Result == null)
                {
                    return DBNull.Value;
                }
                return Result;
            }
            catch (Exception e)
            {
                // The exception type name is joined directly to its message, with no separator.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Variant input is normalised before the call: null command text becomes "", and a
            // Null Params becomes "".
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] ParamsFilter = null;
            // Any non-array value is wrapped in a one-element array. For example, Params = 42
            // gives {42} and DBNull gives {""}, while an object[] passes through unchanged.
            if (Params is object[] && !(Params is DBNull))
                ParamsFilter = (object[])Params;
            else
            {
                ParamsFilter = new object[1];
                ParamsFilter[0] = Params;
            }
            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsFilter, ref OwnerData);
                // After a successful call the caller's Params is set to "". Whatever the service
                // wrote back into ParamsFilter stays local.
                Params = "";
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsFilter, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsFilter, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // DBNull becomes {""}. Any other value is cast to object[] before the try, so a
            // non-array throws InvalidCastException without being wrapped in a COMException.
            object[] DataFilter;
            if (!(Data is DBNull))
                DataFilter = (object[])Data;
            else
            {
                DataFilter = new object[1];
                DataFilter[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, DataFilter);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once after a communication failure.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, DataFilter);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Same single reconnect and retry as the other AS_ members.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once. OwnerData is passed by reference again on the
                // retry.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once. Row and RequestType are resent unchanged.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // This member never reconnects. Communication failures and timeouts are all
                // reported as COMException.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        #region Members of IKNmFirre

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, so even a failed login becomes the one a
                // later reconnect replays. InicializaServer also calls this method.
                g_data_in = p_data_in;
                // The cast runs inside the try, so a non-array input reaches the general catch and
                // becomes a COMException.
                object[] pDataIN = (object[])p_data_in;

                object[] pDataOUT;
                int intValor = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);

                p_data_out = pDataOUT;
                return intValor;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Communication failures and timeouts do not throw here. The method returns 0,
                // sets the output to a boxed 0 and puts the exception message in p_txtError.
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
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }
        #endregion

        #region Members of IKNmFirre

        public Int32 Generic(Object pDataIN, out object pDataOUT)
        {
            object[] pDataINFilter;
            // A Null variant becomes {""}. Any other value must be an object[], or the cast throws
            // outside the try.
            if (pDataIN is DBNull)
            {
                pDataINFilter = new object[1];
                pDataINFilter[0] = "";
            }
            else
                pDataINFilter = (object[])pDataIN;

            try
            {
                object[] pDataOUTFilter;
                Int32 intValor = com.Generic(pDataINFilter, out pDataOUTFilter);
                pDataOUT = pDataOUTFilter;
                return intValor;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Generic never reconnects. Communication failures and timeouts both produce the
                // inactivity text.
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // From here on the members join the type name and the text with two spaces.
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // ActualizarSalidas does not retry; any channel failure goes straight back to COM.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // The cast runs inside the try, so a non-array argument comes back as a
                // COMException whose text names InvalidCastException.
                object[] pArrProgramaFilter = (object[])pArrPrograma;

                object[] pDataOUTFilter;
                com.BuscarPathProgramaArreglo(pArrProgramaFilter, pStParams, pStTipUsua, pStCodUsua, out pDataOUTFilter);

                pDataOUT = pDataOUTFilter;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public Int32 GenerarRMT(Object pDataIN)
        {
            try
            {
                // Same cast-inside-try handling as the other array members; GenerarRMT never
                // reconnects.
                object[] pDataINFilter = (object[])pDataIN;

                return com.GenerarRMT(pDataINFilter);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                // AsignaEmpresa passes the converted array to the service and returns nothing;
                // failures are wrapped as in the other non-retrying members.
                object[] pDataINFilter = (object[])pDataIN;

                com.AsignaEmpresa(pDataINFilter);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public Int32 EjecutarSQL(Object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // The output array is copied into the variant only after the call succeeds.
                object[] pDataINFilter = (object[])pDataIN;

                object[] pDataOUTFilter;
                Int32 intValor = com.EjecutarSQL(pDataINFilter, out pDataOUTFilter, out pStError);
                pDataOUT = pDataOUTFilter;
                return intValor;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Communication failures reconnect and run the call again once, casting pDataIN
                // anew inside the catch block.
                InicializaServer();
                object[] pDataINFilter = (object[])pDataIN;

                object[] pDataOUTFilter;
                Int32 intValor = com.EjecutarSQL(pDataINFilter, out pDataOUTFilter, out pStError);
                pDataOUT = pDataOUTFilter;
                return intValor;
            }
            catch (TimeoutException)
            {
                // Timeouts take the same reconnect-and-retry path as communication failures.
                InicializaServer();
                Int32 intValor;
                object[] pDataINFilter = (object[])pDataIN;

                object[] pDataOUTFilter;
                intValor = com.EjecutarSQL(pDataINFilter, out pDataOUTFilter, out pStError);
                pDataOUT = pDataOUTFilter;
                return intValor;
            }
            catch (Exception e)
            {
                // Only errors that are neither a fault, a communication failure nor a timeout
                // reach this catch; they are wrapped with their type name.
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion



        public void Dispose()
        {
            // Skips the shutdown when Set_Appserver never ran and no channel exists.
            if (com != null)
            {
                // Closing a faulted WCF channel throws, so a faulted channel is aborted and any
                // other channel is closed normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
    }
}
