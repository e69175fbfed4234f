/*
 * Exposes a remote session service to COM clients by forwarding its operations to a WCF channel
 * and turning failures into COMException. Set_Appserver must run first to build the channel, then
 * ProgramLogin. The login input is kept with the host and port so that InicializaServer can
 * rebuild the channel and log in again. Several operations catch CommunicationException or
 * TimeoutException, reconnect that way and retry the call once, while the others report the error
 * at once. A FaultException, which is an error reported by the server, is never retried. Dispose
 * closes the channel, or aborts it if it has faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;
using KNmLiptuBD.ServiceReference;

namespace KNmLiptuBD
{
    /// <summary>
    /// AutoDual gives COM clients a class interface with the public members for early and late
    /// binding, and the ProgId lets them create the object by name.
    /// </summary>
    [ComVisible(true), ClassInterfaceAttribute(ClassInterfaceType.AutoDual), GuidAttribute("49873DC8-B144-4293-B94C-94071D168D0D"), ProgId("KNmLiptuBD.KNmLiptu")]
    public class KNmLiptu : IKNmLiptu, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The WCF channel that every operation goes through; it stays null until Set_Appserver and
        /// is replaced on each reconnect.
        /// </summary>
        IKNmLiptuWCF com;
        /// <summary>
        /// Fixed text sent back after the exception type name when a call times out or loses the
        /// connection and no retry is made.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Leaves the channel unset, so Set_Appserver must be called before any operation;
        /// otherwise the call on com throws NullReferenceException, which the general handlers wrap
        /// in a COMException.
        /// </summary>
        public KNmLiptu()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the stored host and port and replays the last ProgramLogin
        /// input, so a new server session is logged in before the retry. Only a login result of 1
        /// counts as failure; ProgramLogin's own 0 on a communication or timeout error passes, and
        /// the retry then runs on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) { throw new System.Runtime.InteropServices.COMException(g_Txterror); }
        }

        #region IKNmLiptu Members

        /// <summary>
        /// A null result becomes DBNull.Value, so the COM caller gets a null variant rather than an
        /// empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // The FaultException handler must stay before CommunicationException because
            // FaultException derives from it; in the other order, server-reported errors would
            // trigger a reconnect and retry.
            try
            {
                object oTemp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (oTemp == null) { return DBNull.Value; }
                else { return oTemp; }
            }
            catch (System.ServiceModel.FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                //Primero reinicializa las propiedades
                InicializaServer();

                // One retry after reconnecting; an exception from it is thrown outside the try, so
                // it leaves unwrapped rather than as a COMException.
                object oTemp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (oTemp == null) { return DBNull.Value; }
                else { return oTemp; }
            }
            catch (System.TimeoutException) { InicializaServer(); object oTemp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData); if (oTemp == null) { return DBNull.Value; } else { return oTemp; } }
            catch (System.Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) { CommandText = ""; }
            // A DBNull Params is replaced by an empty string, which the next step then wraps as a
            // one-element array.
            if (Params is DBNull) { Params = ""; }

            object[] oLisParams;
            // The contract takes object[], so a non-array value is wrapped: Params = 5 is sent as
            // {5}, and DBNull as {""}.
            if (Params is object[] && !(Params is DBNull)) { oLisParams = (object[])Params; }
            else
            {
                oLisParams = new object[1];
                oLisParams[0] = Params;
            }

            try
            {
                object oTemp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oLisParams, ref OwnerData);
                // The caller's Params comes back as an empty string, not the array the server
                // returned through oLisParams.
                Params = "";
                return oTemp;
            }
            catch (System.ServiceModel.FaultException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                //Primero reinicializa las propiedades
                InicializaServer();

                object oTemp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oLisParams, ref OwnerData);
                Params = "";
                return oTemp;
            }
            catch (System.TimeoutException)
            {
                // As in AS_ApplyUpdates and EjecutarSQL, a timeout here reconnects and retries
                // once, where the other operations only report it.
                InicializaServer();
                object oTemp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oLisParams, ref OwnerData);
                Params = "";
                return oTemp;
            }
            catch (System.Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] oLisParams;
            // Any non-DBNull Data must be an object[]; another value fails this cast before the
            // try, so the InvalidCastException reaches the caller unwrapped, while null passes
            // through as a null array.
            if (!(Data is DBNull)) { oLisParams = (object[])Data; }
            else
            {
                oLisParams = new object[1];
                oLisParams[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, oLisParams);
            }
            catch (System.ServiceModel.FaultException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                //Primero reinicializa las propiedades
                InicializaServer();
                // Only a lost connection is retried here; a timeout is reported with the fixed
                // message.
                return com.AS_DataRequest(ProviderName, oLisParams);
            }
            catch (System.TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message); }
            catch (System.Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Same handling as AS_DataRequest: one reconnect and retry on a communication error, none
        /// on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                //Primero reinicializa las propiedades
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message); }
            catch (System.Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by ref, so the value the server sends back reaches the COM
                // caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                //Primero reinicializa las propiedades
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message); }
            catch (System.Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                //Primero reinicializa las propiedades
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message); }
            catch (System.Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// The only AS_ operation with no reconnect: a lost connection is reported at once with its
        /// own message rather than the fixed text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex)
            { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (System.TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message); }
            catch (System.Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        #region Grupo - Programa

        /// <summary>
        /// Last login input, kept so that InicializaServer can log in again on a new channel.
        /// </summary>
        private object g_data_in = null;
        /// <summary>
        /// This field and g_Txterror only receive InicializaServer's login output; g_Txterror
        /// becomes the COMException text when that login returns 1.
        /// </summary>
        private object g_data_out = null;
        private string g_Txterror = null;
        /// <summary>
        /// Host and port from the last Set_Appserver, reused on each reconnect.
        /// </summary>
        private string g_host = null;
        private string g_port = null;

        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // The contract requires a session, so replacing the channel starts a new server
            // session. Server-side state, including the login, must be set again through
            // ProgramLogin. The old channel is aborted once the new one is made, so its
            // connection and server session don't stay open.
            IKNmLiptuWCF old = com;
            // If building the wrapper throws, com keeps the old channel unaborted, while g_host
            // and g_port already hold the new values.
            com = new KactusDiscovery.ServiceWrapper<IKNmLiptuWCF>(host, port).Channel;
            if (old != null) { ((IClientChannel)old).Abort(); }

        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so a reconnect replays exactly what the caller passed.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException, which the general handler turns
                // into a COMException with the message only.
                object[] v_lis_datos_in = (object[])p_data_in;
                object[] v_lis_datos_out;
                int i_confirma = com.ProgramLogin(v_lis_datos_in, out v_lis_datos_out, out p_txtError);
                p_data_out = v_lis_datos_out;
                return i_confirma;
            }

            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Connection and timeout errors don't throw: the caller gets result 0, the error
                // text and a boxed 0 as output, and InicializaServer treats that 0 as success.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex) { p_data_out = 0; p_txtError = ex.Message; return 0; }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        #endregion

        #region Grupo - Generic

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] mLisParamGenerica;
            // DBNull is sent as a one-element array holding an empty string; any other non-array
            // fails the cast before the try and reaches the caller as an unwrapped
            // InvalidCastException.
            if (pDataIN is DBNull) { mLisParamGenerica = new object[1]; mLisParamGenerica[0] = ""; }
            else { mLisParamGenerica = (object[])pDataIN; }

            try
            {
                object[] mLisParamGenericaOUT;

                int iConfirma = com.Generic(mLisParamGenerica, out mLisParamGenericaOUT);
                pDataOUT = mLisParamGenericaOUT;
                return iConfirma;
            }

            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Like the operations below it except EjecutarSQL, Generic does not reconnect: a
                // lost connection or timeout becomes the exception type name followed by the fixed
                // message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message); }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // From this method on, the type name and the message are separated by two spaces.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // A non-array pArrPrograma throws InvalidCastException inside the try, so it comes
                // back as a COMException carrying the type name.
                object[] v_lis_datos_in = (object[])pArrPrograma;
                object[] v_lis_datos_out;

                com.BuscarPathProgramaArreglo(v_lis_datos_in, pStParams, pStTipUsua, pStCodUsua, out v_lis_datos_out);
                pDataOUT = v_lis_datos_out;
            }

            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's int result unchanged; a null pDataIN casts to a null array and is
        /// sent as one.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] mLisParamGenerica = (object[])pDataIN;

                return com.GenerarRMT(mLisParamGenerica);
            }

            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] mLisParamGenerica = (object[])pDataIN;

                com.AsignaEmpresa(mLisParamGenerica);
            }

            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] mLisParamGenerica = (object[])pDataIN;
                object[] mLisParamGenericaOUT;
                int iConfirma = com.EjecutarSQL(mLisParamGenerica, out mLisParamGenericaOUT, out pStError);
                pDataOUT = mLisParamGenericaOUT;
                return iConfirma;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //Primero reinicializa las propiedades
                InicializaServer();
                // The cast is repeated in each retry handler because locals declared in the try
                // are not in scope in its catch blocks.
                object[] mLisParamGenerica = (object[])pDataIN;
                object[] mLisParamGenericaOUT;
                int iConfirma = com.EjecutarSQL(mLisParamGenerica, out mLisParamGenericaOUT, out pStError);
                pDataOUT = mLisParamGenericaOUT;
                return iConfirma;
            }
            catch (TimeoutException)
            {
                //Primero reinicializa las propiedades
                InicializaServer();
                // A timeout also reconnects and retries once; a failure in the retry leaves
                // unwrapped.
                object[] mLisParamGenerica = (object[])pDataIN;
                object[] mLisParamGenericaOUT;
                int iConfirma = com.EjecutarSQL(mLisParamGenerica, out mLisParamGenericaOUT, out pStError);
                pDataOUT = mLisParamGenericaOUT;
                return iConfirma;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        #endregion

        #region IDisposable Members

        void OnChannelFaulted(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel is aborted because Close on a faulted channel throws; otherwise Close
        /// ends the session in an orderly way.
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
        #endregion
    }
}
