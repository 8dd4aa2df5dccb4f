/*
 * Declares the COM contract clients use for this component. Set_Appserver chooses the service
 * address and name, ProgramLogin opens the session, and the other members carry requests to the
 * server. Arrays travel as plain object parameters so that COM callers can pass variant arrays.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel.Channels;

namespace KSoNivItBD
{
    [GuidAttribute("43CF9F8A-8453-406D-B0D7-112B90933539")]
    [ComVisible(true)]
    public interface IKSoNivIt
    {
        void Set_Appserver(string serverAddress, string serviceName);
        
        //Funciones del servidor.
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);

        //Funciones personalizadas
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
