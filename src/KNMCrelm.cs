/*
 * Exposes a remote service to COM callers by forwarding each call through a channel that
 * Set_Appserver creates, so Set_Appserver must run before the other members. Variant arguments are
 * turned into object arrays before being sent; in some methods DBNull becomes a one-element array
 * holding an empty string. Service faults, communication errors and timeouts are reported to the
 * caller as COMException. Several methods recover from a broken connection by rebuilding the
 * channel, replaying the login input that ProgramLogin stored, and calling the service once more.
 * Dispose closes the channel, or aborts it when it is faulted.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.ServiceModel;
using KNMCrelmBD.ServiceReference;

namespace KNMCrelmBD
{
    /// <summary>
    /// Registered for COM with an automatically generated dual class interface, so both the
    /// provider methods and the IKNMCrelm members can be reached by late-bound and early-bound COM
    /// clients.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("91EF522F-407E-42A9-A859-7C6204A18410")]
    [ProgId("KNMCrelmBD.KNMCrelm")]

    public class KNMCrelm : IKNMCrelm, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Inactivity message placed after the exception type name when a communication or timeout
        /// error is reported to the caller instead of being retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Service channel; it is null until Set_Appserver runs, so calling a forwarding method
        /// first fails inside its try block and reaches the caller as a COMException naming
        /// NullReferenceException.
        /// </summary>
        IKNMCrelmWCF com = null;
        #region "Local Combo Variables"

        /// <summary>
        /// Last login input, kept so InicializaServer can replay the same login after rebuilding
        /// the channel; it is null until ProgramLogin has been called.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of a replayed login; nothing in this class reads it afterwards.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from a replayed login, used as the COMException message when that login
        /// reports failure.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Server and service from the last Set_Appserver call, kept so the channel can be rebuilt
        /// after a connection error.
        /// </summary>
        private string g_servidor;
        private string g_servicio;
        #endregion
        #region "Constructor"
        /// <summary>
        /// Public parameterless constructor needed for COM activation; it leaves the channel unset.
        /// </summary>
        public KNMCrelm()
        {

        }

        /// <summary>
        /// Rebuilds the channel from the stored server and service, then repeats ProgramLogin with
        /// the stored input so that the session is logged in again before the caller's request is
        /// retried.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_servicio);
            // This call also overwrites g_data_out and g_Txterror. Because ProgramLogin returns 1
            // on communication or timeout errors instead of throwing, an unreachable service
            // surfaces here as the exception below rather than as a retry loop.
            int mLngStatus = this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            // Only status 1 counts as failure; any other value lets the caller's retry go ahead.
            if (mLngStatus == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        #endregion

        


        #region "Appserver Implementation"

        /// <summary>
        /// Sends a delta of changes to the named provider and returns the service result. On a
        /// communication error or timeout it reconnects and calls once more; an exception from that
        /// second call leaves the method unconverted.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.GC.Collect")]
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var resultado = default(object);
            try
            {
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors,  out ErrorCount,  ref OwnerData);
                if (resultado == null)
                {
                    resultado = System.DBNull.Value;
                }
                return resultado;
            }
            catch (FaultException localException)
            {

                // Service faults pass their own message through; the other failures prefix the
                // exception type name.
                throw new COMException(localException.Message);
            }
            catch (CommunicationException )
            {
                InicializaServer();
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                {
                    resultado = System.DBNull.Value;
                }
                return resultado;
            }
            catch (TimeoutException )
            {
                InicializaServer();
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                {
                    resultado = System.DBNull.Value;
                }
                return resultado;

            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }



        [SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.GC.Collect")]
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service contract takes object[], so parameters are normalized: DBNull becomes ""
            // and any value that is not already an object array is wrapped in a one-element array.
            // For example, 5 is sent as {5}, DBNull as {""}, and null as {null}.
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is System.DBNull)
            {
                Params = "";
            }
            object[] parametro;
            if (Params != null && Params is object[])
            {
                parametro = (object[])Params;
            }
            else
            {
                parametro = new object[1];
                parametro[0] = Params;
            }
            object resultado = null;
            try
            {
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options,  CommandText, ref parametro, ref OwnerData);
                // The parameter array that the service returns by reference is discarded, and the
                // caller's Params is set to an empty string.
                Params = "";
                return resultado;

            }
            catch (FaultException localException)
            {

                throw new COMException(localException.Message);
            }
            catch (CommunicationException )
            {
                // The retry sends the same wrapped parameters after the channel has been rebuilt
                // and the login replayed.
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options,  CommandText, ref parametro, ref OwnerData);
                Params = "";
                return resultado;

            }
            catch (TimeoutException)
            {
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametro, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }




        /// <summary>
        /// Forwards a provider data request. Communication errors get one reconnect and retry;
        /// timeouts are reported with the inactivity message and are not retried.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.GC.Collect")]
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parametro;

            if (Data is System.DBNull)
            {
                parametro = new object[1];
                parametro[0] = "";
            }
            else
            {
                // This cast runs before the try block, so a value that is neither DBNull nor an
                // object array raises InvalidCastException directly rather than a COMException;
                // null passes the cast and is sent as null.
                parametro = (object[])Data;
            }
            

            try
            {
                return com.AS_DataRequest(ProviderName, parametro);
            }
            catch (FaultException localException)
            {

                throw new COMException(localException.Message);
            }
            catch (CommunicationException )
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parametro);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }





        /// <summary>
        /// Returns the service's provider names, following the same pattern: one reconnect and
        /// retry on a communication error, and the inactivity message on a timeout.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.GC.Collect")]
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException localException)
            {
                throw new COMException(localException.Message);
            }
            catch (CommunicationException )
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }




        /// <summary>
        /// OwnerData is passed by reference to the service, so the value sent back in the reply
        /// replaces the caller's.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.GC.Collect")]
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException localException)
            {

                throw new COMException(localException.Message);
            }
            catch (CommunicationException )
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName,ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }






        /// <summary>
        /// Forwards a row request with its type code. As with AS_GetParams, OwnerData is
        /// round-tripped by reference, communication errors are retried once and timeouts are
        /// reported.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.GC.Collect")]
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException localException)
            {
                throw new COMException(localException.Message);
            }
            catch (CommunicationException )
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName,  Row, RequestType,  ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }





        /// <summary>
        /// Unlike the other provider methods, a communication error is not retried here: its
        /// message is returned to the caller as a COMException without reconnecting.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.GC.Collect")]
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName,  CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException localException)
            {

                throw new COMException(localException.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }



        #endregion

        #region "Metodos España"
        /// <summary>
        /// Logs in on the current channel and returns the service status, output array and error
        /// text.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            int result = 1;

            try
            {
                // Stored before the cast and the call, so InicializaServer can replay exactly this
                // input later, even if the call itself fails.
                g_data_in = p_data_in;
                // The input must be an object array; the cast runs inside the try, so any other
                // type ends as a COMException carrying only the cast message.
                object[] EntradaDatos = (object[])p_data_in;
                object[] matriz;
                result = com.ProgramLogin(EntradaDatos, out matriz,out p_txtError);
                p_data_out = matriz;
                return result;
            }
            catch (FaultException localException)
            {

            throw new COMException(localException.Message);
            }
            catch (CommunicationException e)
            {
                // Communication errors and timeouts are not thrown. They return status 1 with the
                // output set to the integer 0 and the error text set to the exception message,
                // which is what InicializaServer tests for.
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

             throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// Forwards a generic request and returns the service status and output array. Connection
        /// failures are reported with the inactivity message and are not retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] localpDataIN;
            // DBNull is sent as {""}. The cast for other values runs before the try, so an input
            // that is not an array raises InvalidCastException directly.
            if (pDataIN is System.DBNull)
            {
                localpDataIN = new object[1];
                localpDataIN[0] = "";
            }
            else
            {
                localpDataIN = (object[])pDataIN;
            }
            int result = 1;
            try
            {
                
                object[] matriz;
                result = com.Generic(localpDataIN,out matriz);
                pDataOUT = matriz;
                return result;
            }
            catch (FaultException localException)
            {

                throw new COMException(localException.Message);
            }
            catch (CommunicationException e)
            {

               throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion


        /// <summary>
        /// Returns the service's date and time. Errors other than faults are reported as the type
        /// name, two spaces, and then either the inactivity message or the exception message; for a
        /// timeout the text starts "System.TimeoutException  ". No reconnect is tried.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException localException)
            {
               
                throw new COMException(localException.Message);
            }
            catch (CommunicationException e)
            {
                
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
               
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
               
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        /// <summary>
        /// Forwards a program code and returns nothing. Errors are reported in the same two-space
        /// format as BuscarFechaServidor, without reconnecting.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
           
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException localException)
            {

                throw new COMException(localException.Message);
            }
            catch (CommunicationException e)
            {
                
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {

                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends the program array together with the parameter, user type and user code strings,
        /// and hands back the service's output array as an object. The cast is inside the try, so
        /// an argument that is not an array ends as a COMException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
           
            try
            {
                object[] EntradaDatos = (object[])pArrPrograma;
                object[] matriz;
                com.BuscarPathProgramaArreglo(EntradaDatos, pStParams, pStTipUsua, pStCodUsua,out matriz);
                pDataOUT = matriz;
            }
            catch (FaultException localException)
            {
                throw new COMException(localException.Message);
            }
            catch (CommunicationException e)
            {
                
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
               
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer status unchanged; connection errors are reported, not
        /// retried.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            
            try
            {
                object[] localpDataIN = (object[])pDataIN;
                return com.GenerarRMT(localpDataIN);
            }
            catch (FaultException localException)
            {

                throw new COMException(localException.Message);


            }
            catch (CommunicationException e)
            {
                
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Forwards an object array with no result. Errors are reported in the two-space format,
        /// and no reconnect is tried.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            
            try
            {
                object[] localpDataIN = (object[])pDataIN;
                com.AsignaEmpresa(localpDataIN);
            }
            catch (FaultException localException)
            {
                throw new COMException(localException.Message);


            }
            catch (CommunicationException e)
            {
                
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends the input array and returns the service status, output array and error text.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
          
            try
            {
                object[] EntradaDatos = (object[])pDataIN;
                object[] matriz;
                int result = com.EjecutarSQL(EntradaDatos, out matriz, out pStError);
                pDataOUT = matriz;
                return result;
            }

            catch (FaultException localException)
            {

                throw new COMException(localException.Message);


            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] EntradaDatos = (object[])pDataIN;
                object[] matriz;
                int result = com.EjecutarSQL(EntradaDatos, out matriz, out pStError);
                pDataOUT = matriz;
                return result;

            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] EntradaDatos = (object[])pDataIN;
                object[] matriz;
                int result = com.EjecutarSQL(EntradaDatos, out matriz, out pStError);
                pDataOUT = matriz;
                return result;
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + "  " + e.Message);

            }

        }

        /// <summary>
        /// Forwards processing input and returns the status, output array and error text.
        /// Connection errors are reported with the inactivity message, not retried.
        /// </summary>
        public int procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            
            try
            {
                object[] localpDataIN = (object[])pDataIn;
                object[] matriz;
                int result = com.procesar(localpDataIN, out matriz, out pStError);
                pDataOut = matriz;
                return result;
            }
            catch (FaultException localException)
            {
                throw new COMException(localException.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same shape as procesar: the input is cast to an object array, the service result is
        /// passed through, and errors become COMException without reconnecting.
        /// </summary>
        public int progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] localpDataIN = (object[])pDataIn;
                object[] matriz;
                int result = com.progreso(localpDataIN, out matriz, out pStError);
                pDataOut = matriz;
                return result;
            }
            catch (FaultException localException)
            {
                throw new COMException(localException.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }
        #region IDisposable Members
        /// <summary><para>Releases resources used by the Component.</para></summary>
        public void Dispose()
        {
            // Only a channel created by Set_Appserver is released. A faulted channel is aborted
            // because closing one in the Faulted state throws; otherwise Close ends the session
            // normally.
            if (com != null)
            {
                IClientChannel canal = (IClientChannel)com;
                if (canal.State == CommunicationState.Faulted)
                {
                    canal.Abort();
                }
                else
                {
                    canal.Close();
                }
            }
        }
        #endregion

        #region "Set appserver"
        /// <summary>
        /// Stores the server and service so InicializaServer can rebuild the channel later, then
        /// takes a new channel from the discovery wrapper. Calling it again replaces the channel
        /// that the forwarding methods use.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStServicio)
        {
            g_servidor = pStServidor;
            g_servicio = pStServicio;
            KactusDiscovery.ServiceWrapper<IKNMCrelmWCF> _svc = new KactusDiscovery.ServiceWrapper<IKNMCrelmWCF>(pStServidor, pStServicio);
            com = _svc.Channel;
            
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }
        #endregion
    }

}
