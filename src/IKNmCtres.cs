/*
 * Declares the COM-visible contract, under a fixed GUID, that KNmCtres implements by forwarding
 * each call to a remote service. Call Set_Appserver before the other members, because it creates
 * the channel they use. Array arguments are typed object, and the implementation casts them to
 * object[].
 */
using System;
using System.Runtime.InteropServices;

namespace KNmCtresBD
{
    [ComVisible(true)]
    [Guid("765F9479-25CF-464A-BA37-43BD79BA73BF")]
    public interface IKNmCtres
    {
        void Set_Appserver(string servidor, string puerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);                
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);        
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);        
    }
}
