/*
 * Declares the COM-visible contract that KNmCalac implements: choosing the server and service for
 * the remote channel, logging in, and further calls whose arguments travel as untyped objects and
 * are forwarded to the remote service.
 */
using System.Runtime.InteropServices;
namespace KNmCalacBD
{
    /// <summary>
    /// Interface IKNmCalac
    /// </summary>
    [Guid("4BC69066-6912-4B88-B9B8-F907AB3DB063")]
    [ComVisible(true)]
    public interface IKNmCalac
    {
        void Set_Appserver(string servidor, string servicio);
        /// <summary>
        /// Returns 1 on failure, with the reason in p_txtError; InicializaServer treats that value
        /// as a failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
