/*
 * Declares the COM-visible contract through which callers set the remote endpoint, log in and
 * forward data, SQL and processing requests; array-shaped arguments travel as object so COM
 * variants can be passed in.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.ServiceModel;
using KNMCrelmBD.ServiceReference;

namespace KNMCrelmBD
{
    [ComVisible(true)]
    [Guid("C4552103-1F8D-48A7-A586-344AEEB9D7CB")]
    public interface IKNMCrelm
    {
        /// <summary>
        /// Must come first: the implementing class has no service channel until this runs.
        /// </summary>
        void Set_Appserver(string pStServidor, string pStServicio);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int procesar(object pDataIn, out object pDataOut, out string pStError);
        int progreso(object pDataIn, out object pDataOut, out string pStError);
    }
}
