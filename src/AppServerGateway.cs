using System;
using System.Runtime.InteropServices;
using Kactus.Gateway.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;

namespace Kactus.Gateway
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KGnPmtabBD.KGnPmtab")]
    [Guid("613449E6-5AD5-45B9-804D-A210C1D05906")]
    public class AppServerGateway : IAppServerGateway, Midas.IAppServer, IDisposable
    {
        #region varibles globales
        /// <summary>
        /// Holds the WCF channel made by Set_Appserver; every call below goes through it, so any
        /// method called before Set_Appserver finds it null.
        /// </summary>
        IGatewayService com;//Variable global que tiene la llamada al los web methods del BO
        /// <summary>
        /// Kept by ProgramLogin so InicializaServer can log in again with the same input after the
        /// connection is lost.
        /// </summary>
        private object g_data_in;//variable que guarda el valor en caso de que se reinicie el server
        private object g_data_out;//variable qur guarda el out necesario en caso de que se reinicie el server
        private string g_Txterror;//variable qur guarda el out necesario en caso de que se reinicie el server
        private string g_host;
        private string g_port;
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #endregion
        public AppServerGateway()
        {

        }
        #region Servidor
        /// <summary>
        /// Función que inicializa los proveedores del serivivor y se logea.
        /// </summary>
        private void InicializaServer()
        {
            // Reconnection order matters: the channel is rebuilt from the saved endpoint values
            // first, and only then is the saved login replayed on the new channel, because the
            // service contract requires a session.
            Set_Appserver(g_host, g_port);
            // A login result of 1 means the server refused the replayed login; its error text
            // becomes the COM error and the interrupted call is not retried.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Aborts the previous channel and replaces it, and saves both values so InicializaServer
        /// can rebuild the same connection later.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IGatewayService>(host, port).Channel;
        }

        #endregion


        #region Midas

        /// <summary>
        /// Guarda los cambios contenidos en un Delta en el servidor de aplicaciones representado por un objeto, y devuelve los datos que no se hayan guardado (porque se haya producido un error o porque el usuario haya cancelado el proceso). 
        /// </summary>
        /// <param name="ProviderName">Nombre del proveedor.</param>
        /// <param name="Delta">Datos que contienen los cambios del paquete del proveedor.</param>
        /// <param name="MaxErrors">Número máximo de errores antes de anular los cambios.</param>
        /// <param name="ErrorCount">Variable que contiene el número de errores que se han producido.</param>
        /// <param name="OwnerData">Datos que desea pasar al selector de propietario de la aplicación.</param>
        /// <returns>Datos no guardados del paquete del proveedor, o DBNull si no hay resultado.</returns>
        public object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData)
        {
            // A fault from the server is passed on as a COM error without retrying, because the
            // server answered; only transport failures lead to a reconnect and one more attempt.
            // A timeout is not retried, since the server may already have applied the delta.
            try
            {
                Object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // COM callers get DBNull instead of null for an empty result, and each retry path
                // converts the result the same way.
                if (result == null)
                    return System.DBNull.Value;

                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs inside the catch block, so if the second attempt fails as well,
                // its exception goes straight to the caller without the COMException wrapping used
                // below.
                InicializaServer();
                Object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return System.DBNull.Value;

                return result;
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            //Usando el tipo Excepcion para manejo de cualquier excepcion nativa General
            catch (Exception ex)
            {
                // The type name is put in front of the message so the COM caller can tell what
                // kind of error this was; the two are joined with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Devuelve un conjunto de los registros solicitados al proveedor identificado en Providername
        /// </summary>
        /// <param name="ProviderName">nombre del proveedor</param>
        /// <param name="Count">Numero de registros que se solicitan</param>
        /// <param name="RecsOut">El valor que se pasa da la posicion relativa del ultimo regsitro enviado por la funcion, y al salir indica la posicion del proximo registro del paquete del proveedor.</param>
        /// <param name="Options">si es cero no se dan de baja los cambios</param>
        /// <param name="CommandText">la sentencia sql del proveedor</param>
        /// <param name="Params">los parametros requeridos por la sentencia SQL </param>
        /// <param name="OwnerData">Datos que se desean pasar al selector de propietario.</param>
        /// <returns>Conjunto de registros devuelto por el proveedor indicado</returns>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service is always sent a string, never null; a null command becomes an empty
            // string.
            if (CommandText == null)
                CommandText = "";


            // DBNull from COM is turned into an empty string, which the next check then wraps as a
            // one-element array.
            if (Params is System.DBNull)
                Params = "";

            object[] Parameters;
            // Array parameters are passed through unchanged; any other single value is wrapped as
            // a one-element array, because the contract only takes object[].
            if (Params is object[] && !(Params is System.DBNull))
            {
                Parameters = (object[])Params;
            }
            else
            {
                Parameters = new object[1];
                Parameters[0] = Params;
            }
            try
            {
                Object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parameters, ref OwnerData);
                // Params always comes back to the caller as an empty string and never as the
                // values returned in Parameters.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Because the same Parameters array is sent again on retry, any change the failed
                // first call made to it is carried into the second call.
                InicializaServer();
                Object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parameters, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                Object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parameters, ref OwnerData);
                Params = "";
                return result;
            }
            //Usando el tipo Excepcion para manejo de cualquier excepcion nativa General
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Envia peticiones al servidor indicando el nombre del proveedor y una matriz de variantes que contiene la información necesaria para realizar la operación.
        /// </summary>
        /// <param name="ProviderName">Nombre del proveedor (descargable) que realizará la operación.</param>
        /// <param name="Data">Información necesaria para procesar la operación representada en un vector  </param>
        /// <returns>Resultados de la operación.</returns>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parameters;

            // DBNull becomes a one-element array holding an empty string; any other value that is
            // not an object[] fails the cast here, outside the try, so the caller gets an
            // InvalidCastException rather than a COMException.
            if (Data is System.DBNull)
            {
                parameters = new object[1];
                parameters[0] = "";
            }
            else
                parameters = (object[])Data;


            try
            {
                return com.AS_DataRequest(ProviderName, parameters);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only a communication failure gets a reconnect; a timeout instead reports the
                // fixed inactivity message.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parameters);
            }
            catch (System.TimeoutException ex)
            {
                // The inactivity text replaces the exception message, so the details of the
                // timeout are not passed to the caller.
                throw new COMException(ex.GetType().FullName + Message);
            }
            //Usando el tipo Excepcion para manejo de cualquier excepcion nativa General
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }
        /// <summary>
        /// Devuelve la lista de proveedores presentes en el servidor de aplicaciones.
        /// </summary>
        /// <returns>Vector que contiene los proveedores presentes en el modulo de datos del servidor de aplicaciones.</returns>
        public object AS_GetProviderNames()
        {
            try
            {

                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            //Usando el tipo Excepcion para manejo de cualquier excepcion nativa General
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Devuelve los valores actuales para los parámetros de entrada de los proveedores identificados en el parámetro ProviderName
        /// </summary>
        /// <param name="ProviderName">nombre del proveedor</param>
        /// <param name="OwnerData">Datos que se desea pasar al selector de propietario de la aplicación</param>
        /// <returns>Nombre del parámetro, tipo, dirección y último valor asignado. Se usa en el objeto tDatSet para pasar o recuperar valores cuando ParamCount = 0.</returns>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            //Usando el tipo Excepcion para manejo de cualquier excepcion nativa General
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Devuelve los valores actuales de los parámetros para el registro del proveedor con el nombre ProviderName.
        /// </summary>
        /// <param name="ProviderName">nombre del proveedor</param>
        /// <param name="Row">contenido de una fila del conjunto de datos</param>
        /// <param name="RequestType">numero (Entero largo) con flags que representan el tipo de valores a devolver.</param>
        /// <param name="OwnerData">Datos que se desea pasar al selector de propietario de la aplicación.</param>
        /// <returns>valores actuales de los parametros del proveedor</returns>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            //Usando el tipo Excepcion para manejo de cualquier excepcion nativa General
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Ejecuta una sentencia SQL usando el proveedor identificado por ProviderName. 
        /// </summary>
        /// <param name="ProviderName">nombre del proveedor</param>
        /// <param name="CommandText">sentencia SQL a ejecutar</param>
        /// <param name="Params"> parametros necesario que usa la sentencia</param>
        /// <param name="OwnerData">Datos que se desea pasar al selector de propietario de la aplicación.</param>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Unlike the other provider calls, an execute is never retried after a reconnect;
                // a communication failure becomes a COM error right away.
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
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            //Usando el tipo Excepcion para manejo de cualquier excepcion nativa General
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Proceso de logeo y validacion del acceso de usuarios
        /// </summary>
        /// <param name="p_data_in">parametros de entrada</param>
        /// <param name="p_data_out">parametros de salida</param>
        /// <param name="p_txtError">mensaje de error</param>
        /// <returns>1 si se gener error y 0 si no se genero error</returns>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the call so a later reconnect can replay it even if
                // this login fails.
                g_data_in = p_data_in;
                // Input that is not an object[] causes an InvalidCastException here, which the
                // general handler below turns into a COM error.
                Object[] pDataOut;
                int result = com.ProgramLogin((Object[])p_data_in, out pDataOut, out p_txtError);
                p_data_out = pDataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A lost connection or a timeout is reported as 1 with the exception text in the
                // error output, so InicializaServer stops instead of retrying on a dead channel.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }

            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataINA;

            // DBNull is sent as a one-element array holding an empty string, the same as in
            // AS_DataRequest, and the cast outside the try follows the same rule.
            if (pDataIN is System.DBNull)
            {
                pDataINA = new Object[1];
                pDataINA[0] = "";
            }
            else
                pDataINA = (object[])pDataIN;

            try
            {
                Object[] pDataOUTA;
                int result = com.Generic(pDataINA, out pDataOUTA);
                pDataOUT = pDataOUTA;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Two spaces separate the type name from the text in this and the following
                // methods, while the methods above use no separator.
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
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
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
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
                Object[] pDataOUTA;
                com.BuscarPathProgramaArreglo((Object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUTA);
                pDataOUT = pDataOUTA;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((Object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
            
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((Object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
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
                Object[] pDataOUTA;
                int result = com.EjecutarSQL((Object[])pDataIN, out pDataOUTA, out pStError);
                pDataOUT = pDataOUTA;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Object[] pDataOUTA;
                int result = com.EjecutarSQL((Object[])pDataIN, out pDataOUTA, out pStError);
                pDataOUT = pDataOUTA;
                return result;
            }
            catch (System.TimeoutException ex)
            {
                // A timeout is not retried, since the server may already have run the statement.
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                Object[] pDataOUTA;
                int result = com.Procesar((Object[])pDataIn, out pDataOUTA, out pStError);
                pDataOut = pDataOUTA;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A transport failure or a timeout returns 0 and puts the exception text in
                // pStError; there is no retry and no exception.
                pDataOut = 0;
                pStError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                pDataOut = 0;
                pStError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarCount(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                Object[] pDataOutA;
                int result = com.GenerarCount((Object[])pDataIn, out pDataOutA, out pStError);
                pDataOut = pDataOutA;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }


        public void Dispose()
        {
            if (com != null)
            {
                // The channel created through ServiceWrapper can be cast to IClientChannel; Close
                // on a faulted channel would throw, so a faulted channel, or one whose Close fails,
                // is aborted instead.
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    try
                    {
                        channel.Close();
                    }
                    catch (CommunicationException)
                    {
                        channel.Abort();
                    }
                    catch (System.TimeoutException)
                    {
                        channel.Abort();
                    }
                }
            }
        }
    }
}
