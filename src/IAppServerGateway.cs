/*
 * COM-visible contract for the login and service calls that AppServerGateway forwards to its WCF
 * channel. Set_Appserver must be called before any other member, because it creates the channel
 * the others use.
 */
using System;
using System.Runtime.InteropServices;
namespace Kactus.Gateway
{
    [ComVisible(true)]
    [Guid("FD1764C1-8E28-4EE1-A772-A03FE9C3CC32")]
    public interface IAppServerGateway
    {
        void Set_Appserver(string host, string port);
        /// <summary>
        /// Returns 1 on failure, with the text in p_txtError. The input is kept so that a reconnect
        /// can log in again.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int Procesar(object pDataIn, out object pDataOut, out string pStError);
        int GenerarCount(object pDataIn, out object pDataOut, out string pStError);
    }
}
