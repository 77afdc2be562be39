// STAND-IN for the licence server client CWEuroLic, which is not available here. It always
// refuses: the licence it hands back holds no application, so every Lic.GetAplicacao(id)
// answers null and the callers return their own "exp_Unsupported application!".
namespace AldeRel
{
    public class CWEuroLic
    {
        public CWEuroLic()
        {
        }

        public LicencasMan.Licenca_File LicInfo(int key, string server, string login, string pwd)
        {
            // An empty envelope: with nothing to open, Licenca ends up with no application.
            LicencasMan.Licenca_File file = new LicencasMan.Licenca_File();
            file.LoadBuffer("<Licenca><id></id><ver>0</ver><data></data></Licenca>", MainMod.ConnStrManual(server, "tempdb", login, pwd));
            return file;
        }
    }
}
