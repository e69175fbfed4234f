/*
 * Declares the COM-visible contract, under a fixed interface GUID, that clients use to point the
 * component at a server, log in and run remote operations. Data crosses it as untyped object
 * values, which the implementation casts to arrays.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;

namespace KNmLiptuBD
{
    [Guid("BB2E263E-2383-4132-972D-3C8AE7AD0B29")]
    [ComVisible(true)]
    public interface IKNmLiptu
    {
        #region Grupo - Appserver
        void Set_Appserver(string host, string port);
        #endregion

        #region Grupo - Programa
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        #endregion

        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
