/*
 * Holds one active session's machine name and formatted login time, filled by
 * Licenca.ActualizaContagem.
 */
namespace LicencasMan
{
    public class MachineLogin
    {
        public string machinename;
        public string logintime;
    }
}
