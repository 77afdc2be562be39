/*
 * Reads a company's tax number and name from the ParamGeral table of the AlreRo SQL Server
 * databases listed by MainMod.GetWAlreRoServers. Both methods build each connection string with a
 * database name of "AlreRo" plus the entry's CodEmpresa, and a password decrypted with MainMod.P.
 * Failures come back as data starting with exp_ rather than as thrown exceptions. One method
 * serves a single supplier, and the other lists every configured server.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace AldeRel
{
    public partial class AldeRel : EN_IAndroidImport
    {
        public String DadosEmpresaToVerba(string pp, string ContCli, string SupplierID)
        {
            string retData = "";
            // An unknown SupplierID returns the error text before any connection is attempted.
            if (!MainMod.GetWAlreRoServers().ContainsKey(SupplierID))
                return "exp_The supplier is not available! Check your settings.";
            
            var wegServer = MainMod.GetWAlreRoServers()[SupplierID];
            var connStr = MainMod.ConnStrManual(wegServer.Server, "AlreRo" + wegServer.CodEmpresa, wegServer.Login, MainMod.DecryptData(wegServer.Pwd, MainMod.P.ToString()));
            using (var con = new System.Data.SqlClient.SqlConnection(connStr))
            {
                try
                {
                    con.Open();
                }
                catch (Exception ex)
                {
                    return "exp_" + ex.Message;
                }

                var sb = new StringBuilder();
                sb.Append("Select ContribuinteEmpresa, NomeEmpresa from ParamGeral");
                var cmd = new System.Data.SqlClient.SqlCommand();
                cmd.Connection = con;
                cmd.CommandText = sb.ToString();
                try
                {
                    var dr = cmd.ExecuteReader();
                    // Only the first ParamGeral row is used. With no rows, retData stays empty and
                    // the caller receives "".
                    if (dr.Read())
                    {
                        // The three fields are joined with <@>, for example tax number 500 and
                        // name Alfa with seller 01 give "500<@>Alfa<@>01".
                        retData = dr["ContribuinteEmpresa"].ToString() + "<@>" + dr["NomeEmpresa"].ToString() + "<@>" + wegServer.Vendedor;
                    }
                    dr.Close();
                    dr.Dispose();
                }
                catch (Exception ex)
                {
                    con.Close();
                    con.Dispose();
                    return "exp_" + ex.Message;
                }

                con.Close();
                con.Dispose();
            }

            return retData;
        }
        public ListaEmpresas[] EmpresasWAlreRoToVerba()
        {
            var _wegServers = MainMod.GetWAlreRoServers();
            List<ListaEmpresas> _retList = new List<ListaEmpresas>();
            // Each server adds at most one entry, and a server with an empty ParamGeral adds none.
            // A failure adds an entry whose ID is "exp_" and whose name slot holds the exception
            // message, and the loop goes on to the next server.
            foreach (var _wegServer in _wegServers.Values)
            {
                var _wegconnStr = MainMod.ConnStrManual(_wegServer.Server, "AlreRo" + _wegServer.CodEmpresa, _wegServer.Login, MainMod.DecryptData(_wegServer.Pwd, MainMod.P.ToString()));
                System.Data.SqlClient.SqlConnection _wegcon = new System.Data.SqlClient.SqlConnection();
                _wegcon.ConnectionString = _wegconnStr;
                try
                {
                    _wegcon.Open();
                    System.Data.SqlClient.SqlCommand _wegcmd = new System.Data.SqlClient.SqlCommand();
                    _wegcmd.CommandText = "Select ParamGeral.NomeEmpresa, ParamGeral.ContribuinteEmpresa from ParamGeral";
                    _wegcmd.Connection = _wegcon;
                    var _wegdr = _wegcmd.ExecuteReader();
                    if (_wegdr.Read())
                    {
                        _retList.Add(new ListaEmpresas(_wegServer.ID, _wegdr["NomeEmpresa"].ToString(), _wegdr["ContribuinteEmpresa"].ToString()));
                    }
                    _wegdr.Close();
                    _wegdr.Dispose();
                    _wegcon.Close();
                }
                catch (Exception ex)
                {
                    _retList.Add(new ListaEmpresas("exp_", ex.Message, "An exception was found while reading the remote databases"));
                }
                // Dispose runs on both the success and the failure path.
                _wegcon.Dispose();
            }

            return _retList.ToArray();
        }
    }
}
