namespace AldeRel
{
    // One WAlreRoServers/Server entry of AndroidImportConfig.xml (shared with the config tool).
    public class WAlreRoServer
    {
        public string ID = "";
        public string Server = "";
        public string Login = "";
        public string Pwd = "";
        public string CodEmpresa = "";
        public string Vendedor = "";
    }
}
