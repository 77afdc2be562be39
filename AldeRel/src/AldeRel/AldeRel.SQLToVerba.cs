/*
 * Builds a SQLite database for one supplier's salesperson and one customer tax number, fills it
 * from the supplier's SQL Server company database, and returns the whole file as base64 text.
 * SQLToVerba finds the server entry by SupplierID and reads the salesperson's settings into
 * paramsList. It then copies Config, Clientes, Produtos, TabDescontos, Bonus and BonusPatamares in
 * that order. Each section reads through one SqlDataReader and inserts row by row through a reused
 * parameterised SQLiteCommand. The Config section sets MainMod decimal fields, the warehouse code
 * and the calculation year that later sections depend on. Any failure returns "exp_" plus a
 * message, and once the file exists FechaLigacoes closes both connections and deletes it.
 */
using AldeRel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Xml.Serialization;

namespace AldeRel
{
    public partial class AldeRel : EN_IAndroidImport
    {
        /// <summary>
        /// Funcao para criar base de dados SQLite, com dados do Alrero ja inseridos.
        /// </summary>
        /// <param name="ContCli">Contribuinte da empresa</param>
        /// <param name="SupplierID">Identificador do servidor a usar</param>
        /// <returns>String em base 64 representativa da db. String de erro se houver.</returns>
        public string SQLToVerba(string pp, string ContCli, string SupplierID)
        {
            #region Variaveis
            string RetString = "0";

            // UserAssoc comes from the "utilizador" setting and picks the UtilConfGeral row.
            // strCodArmazem and strAnoCalculo are filled by the Config section and later feed the
            // discount, bonus and stock queries.
            string UserAssoc = "";
            string VendedorCod = "";
            string strCodArmazem = "";
            string strAnoCalculo = "";
            #endregion

            #region Login WGest Server
            // An unknown SupplierID returns at once, before any connection is opened, so nothing
            // needs closing on this path.
            if (!MainMod.GetWAlreRoServers().ContainsKey(SupplierID))
            {
                return "exp_The selected supplier is not available at this address. Check your settings";
            }

            // The server entry supplies the server name, company code, login, encrypted password
            // and salesperson code used for the rest of the call.
            WAlreRoServer wsconncli = MainMod.GetWAlreRoServers()[SupplierID];

            Dictionary<string, ConfigValues> paramsList = new Dictionary<string, ConfigValues>();

            // The database name is "AlreRo" followed by the entry's CodEmpresa; for example,
            // CodEmpresa "01" gives "AlreRo01". The stored password is decrypted with MainMod.P as
            // key text before the connection string is built.
            SqlConnection sqlconnLocal = new SqlConnection(MainMod.ConnStrManual(wsconncli.Server, "AlreRo" + wsconncli.CodEmpresa, wsconncli.Login, MainMod.DecryptData(wsconncli.Pwd, MainMod.P.ToString())));
            try
            {
                // If opening fails, nothing else has been created, so the method just returns
                // "exp_" plus the message.
                sqlconnLocal.Open();
            }
            catch (Exception exx)
            {
                return "exp_" + exx.Message;
            }
            try
            {
                SqlCommand sqlcmd = new SqlCommand();
                sqlcmd.Connection = sqlconnLocal;
                // This query loads every setting that the salesperson's code has stored for the
                // frmPDA_JOBS form. These keys drive the user lookup, the client and product
                // filters, and the choice of which sale prices are sent.
                sqlcmd.CommandText = "Select Chave, Conteudo, TipoConteudo from UtilConfig_Div Where NomeForm='frmPDA_JOBS' and Utilizador=@Vendedor";
                // A VarChar parameter with size 2 sends at most two characters of the salesperson
                // code.
                sqlcmd.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = wsconncli.Vendedor;

                SqlDataReader sqldr = sqlcmd.ExecuteReader();

                while (sqldr.Read())
                {
                    // The dictionary key is the lower-cased Chave, so lookups such as "utilizador"
                    // or "enviapvp1" match whatever case is stored. Two Chave values that differ
                    // only in case collide, Add throws, and the catch below returns the error.
                    paramsList.Add(sqldr["Chave"].ToString().ToLower(), new ConfigValues(sqldr["Chave"].ToString(),
                                                                                       sqldr["Conteudo"].ToString(),
                                                                                       sqldr["TipoConteudo"].ToString()));
                }
                // The reader is closed before the next command runs on this same SQL Server
                // connection.
                sqldr.Close();
                sqldr.Dispose();
            }
            catch (Exception exxx)
            {
                sqlconnLocal.Close();
                sqlconnLocal.Dispose();
                return "exp_" + exxx.Message;
            }

            // A missing "utilizador" setting leaves UserAssoc empty, which the check below turns
            // into an error.
            if (paramsList.ContainsKey("utilizador"))
            {
                UserAssoc = paramsList["utilizador"].Value.ToString();
            }
            VendedorCod = wsconncli.Vendedor;

            // Trim makes a blank or whitespace-only setting count as missing.
            if (UserAssoc.Trim().Length == 0)
            {
                sqlconnLocal.Close();
                sqlconnLocal.Dispose();
                return "exp_" + "This user is not created in WGest";
            }
            #endregion

            string path = "";
            // CriaDatabase returns the SQLite connection string and sets path through ref. That
            // path names the file that is read into the result at the end, or deleted by
            // FechaLigacoes on any later error.
            SQLiteConnection liteConn = new SQLiteConnection(CriaDatabase(VendedorCod, wsconncli.Server, "AlreRo" + wsconncli.CodEmpresa, ref path));
            try
            {
                liteConn.Open();
            }
            catch (Exception eee)
            {
                sqlconnLocal.Close();
                sqlconnLocal.Dispose();
                return "exp_" + eee.Message;
            }
            SQLiteCommand liteCmd = new SQLiteCommand(liteConn);

            // Turning off the rollback journal and disk syncs speeds up the bulk inserts. A run
            // that fails is discarded anyway, because its file is deleted. Synchronous is set back
            // to 1 before the file is closed at the end.
            liteCmd.CommandText = "PRAGMA journal_mode = OFF";
            liteCmd.ExecuteNonQuery();
            liteCmd.CommandText = "PRAGMA synchronous = 0";
            liteCmd.ExecuteNonQuery();

            #region Popula "Config"
            try
            {
                // foundUserConfig records whether the configuration join returned a row; without
                // one the copy stops with an error.
                bool foundUserConfig = false;

                SqlCommand SQLserv_cmd = new SqlCommand();
                SQLserv_cmd.Connection = sqlconnLocal;

                // UserAssoc selects the UtilConfGeral row, and VendedorCod selects the TabVendedor
                // row whose code and name go into Config. Both parameters send at most two
                // characters.
                SQLserv_cmd.Parameters.Add("@Utilizador", SqlDbType.VarChar, 2).Value = UserAssoc;
                SQLserv_cmd.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = VendedorCod;
                //Definir as configs
                StringBuilder SQLServerConfig = new StringBuilder();
                // The query joins the user's general settings with the warehouse in
                // UtilConfGeral.Armazem, which supplies the seven header lines. It also joins the
                // salesperson's TabVendedor row and the company-wide ParamGeral row that holds
                // decimals, company name and tax number.
                SQLServerConfig.Append("Select UtilConfGeral.Utilizador, UtilConfGeral.Armazem, UtilConfGeral.Precario as TipoPreco, ");         // utilconfgeral.precario de 1 char
                SQLServerConfig.AppendLine("UtilConfGeral.PVP as Preco, ");   // utilconfgeral.pvp
                SQLServerConfig.AppendLine("UtilConfGeral.Descontos as TipoDesconto, ");     // UtilConfGeral.Descontos                
                SQLServerConfig.AppendLine("UtilConfGeral.Desconto1, ");      // UtilConfGeral.desconto1
                SQLServerConfig.AppendLine("UtilConfGeral.Desconto2, ");      // UtilConfGeral.desconto2
                SQLServerConfig.AppendLine("UtilConfGeral.Desconto3 , ");      // UtilConfGeral.desconto3
                SQLServerConfig.AppendLine("ParamGeral.CasaDecPreco as DecimaisPreco ,");   // paramgeral.casadecpreco
                SQLServerConfig.AppendLine("ParamGeral.CasaDecQuant as DecimaisQuantidade, ");    // paramgeral.casadecquant
                SQLServerConfig.AppendLine("ParamGeral.CasaDec as DecimaisGeral, ");
                SQLServerConfig.AppendLine("ParamGeral.TabDescontosMandaDataVazia,");
                SQLServerConfig.AppendLine("ParamGeral.ZerarProduto, ");
                SQLServerConfig.AppendLine("ParamGeral.AnoCalculo, ");
                SQLServerConfig.AppendLine("Armazens.Descricao as ArmDesc, ");
                SQLServerConfig.AppendLine("Armazens.Linha1, ");               // armazens.linha1
                SQLServerConfig.AppendLine("Armazens.Linha2, ");               // armazens.linha2
                SQLServerConfig.AppendLine("Armazens.Linha3, ");               // armazens.linha3
                SQLServerConfig.AppendLine("Armazens.Linha4, ");               // armazens.linha4
                SQLServerConfig.AppendLine("Armazens.Linha5, ");               // armazens.linha5
                SQLServerConfig.AppendLine("Armazens.Linha6, ");               // armazens.linha6
                SQLServerConfig.AppendLine("Armazens.Linha7,");                // armazens.linha7
                SQLServerConfig.AppendLine("ParamGeral.NomeEmpresa, ParamGeral.ContribuinteEmpresa,");
                SQLServerConfig.AppendLine("TabVendedor.Codigo as Vendedor, TabVendedor.Descricao as VendedorDesc");
                SQLServerConfig.AppendLine("from UtilConfGeral");
                SQLServerConfig.AppendLine("Inner Join Armazens on Armazens.Codigo = UtilConfGeral.Armazem");
                SQLServerConfig.AppendLine("Inner Join TabVendedor on TabVendedor.Codigo = @Vendedor ");
                // ParamGeral is joined on NumRegisto > 0 rather than on a key, so each qualifying
                // ParamGeral row pairs with the user row. The WHERE on UtilConfGeral.Utilizador
                // then drops any rows without a user.
                SQLServerConfig.AppendLine("Full Outer Join ParamGeral on ParamGeral.NumRegisto > 0");
                SQLServerConfig.AppendLine("Where UtilConfGeral.Utilizador=@Utilizador");
                SQLserv_cmd.CommandText = SQLServerConfig.ToString();

                SqlDataReader SQLserv_dr = SQLserv_cmd.ExecuteReader();
                // Only the first returned row is used; any further rows from the joins are not
                // read.
                if (SQLserv_dr.Read())
                {
                    // The SqlDataReader indexer falls back to a case-insensitive name match, so
                    // "anocalculo" finds the AnoCalculo column.
                    strAnoCalculo = SQLserv_dr["anocalculo"].ToString();
                    foundUserConfig = true;
                    StringBuilder SQLConfig = new StringBuilder();
                    // The Config insert takes company, warehouse, salesperson, price and discount
                    // settings from the query. Receipt, import and export fields are set to fixed
                    // defaults.
                    SQLConfig.Append("Insert into Config (NomeEmpresa,Armazem,VendedorNome,TabDescontosMandaDataVazia,TipoPreco,Preco,TipoDesconto,Desconto1,Desconto2,Desconto3,DecimaisPreco,DecimaisQuantidade,DecimaisGeral,Fornecedor_Contribuinte,Fornecedor_CodigoECN,AlteraPrecos,AlteraDescontos,TipoRec,UltNumeroRec,TipoRec1,UltNumeroRec1,MovimentaClientesBloqueados,EmpresaCab1,EmpresaCab2,EmpresaCab3,EmpresaCab4,EmpresaCab5,EmpresaCab6,EmpresaCab7,EliminaRecibos,AlteraNumerosRecibos,UltimaImportacao,UltimaExportacao, Comando)");
                    SQLConfig.Append(" Values (@NomeEmpresa,@Armazem,@VendedorNome,@TabDescontosMandaDataVazia,@TipoPreco,@Preco,@TipoDesconto,@Desconto1,@Desconto2,@Desconto3,@DecimaisPreco,@DecimaisQuantidade,@DecimaisGeral,@Fornecedor_Contribuinte,@Fornecedor_CodigoECN,@AlteraPrecos,@AlteraDescontos,@TipoRec,@UltNumeroRec,@TipoRec1,@UltNumeroRec1,@MovimentaClientesBloqueados,@EmpresaCab1,@EmpresaCab2,@EmpresaCab3,@EmpresaCab4,@EmpresaCab5,@EmpresaCab6,@EmpresaCab7,@EliminaRecibos,@AlteraNumerosRecibos,@UltimaImportacao,@UltimaExportacao, @Comando)");

                    SQLiteCommand liteCmdConfig = new SQLiteCommand();
                    liteCmdConfig.Connection = liteConn;
                    liteCmdConfig.CommandText = SQLConfig.ToString();
                    liteCmdConfig.Parameters.Add("@NomeEmpresa", DbType.String).Value = SQLserv_dr["NomeEmpresa"].ToString();
                    liteCmdConfig.Parameters.Add("@Armazem", DbType.String).Value = SQLserv_dr["Armazem"].ToString();
                    liteCmdConfig.Parameters.Add("@VendedorNome", DbType.String).Value = SQLserv_dr["VendedorDesc"].ToString();
                    liteCmdConfig.Parameters.Add("@TabDescontosMandaDataVazia", DbType.String, 1).Value = SQLserv_dr["TabDescontosMandaDataVazia"].ToString();
                    liteCmdConfig.Parameters.Add("@TipoPreco", DbType.String).Value = SQLserv_dr["TipoPreco"].ToString();
                    liteCmdConfig.Parameters.Add("@Preco", DbType.String).Value = SQLserv_dr["Preco"].ToString();
                    liteCmdConfig.Parameters.Add("@TipoDesconto", DbType.String).Value = SQLserv_dr["TipoDesconto"].ToString();
                    liteCmdConfig.Parameters.Add("@Desconto1", DbType.String).Value = SQLserv_dr["Desconto1"].ToString();
                    liteCmdConfig.Parameters.Add("@Desconto2", DbType.String).Value = SQLserv_dr["Desconto2"].ToString();
                    liteCmdConfig.Parameters.Add("@Desconto3", DbType.String).Value = SQLserv_dr["Desconto3"].ToString();
                    liteCmdConfig.Parameters.Add("@DecimaisPreco", DbType.Int16).Value = MainMod.drint(SQLserv_dr["DecimaisPreco"]);
                    liteCmdConfig.Parameters.Add("@DecimaisQuantidade", DbType.Int16).Value = MainMod.drint(SQLserv_dr["DecimaisQuantidade"]);
                    liteCmdConfig.Parameters.Add("@DecimaisGeral", DbType.Int16).Value = MainMod.drint(SQLserv_dr["DecimaisGeral"]);
                    liteCmdConfig.Parameters.Add("@Fornecedor_Contribuinte", DbType.String).Value = SQLserv_dr["ContribuinteEmpresa"].ToString();
                    liteCmdConfig.Parameters.Add("@Fornecedor_CodigoECN", DbType.String).Value = "";
                    // Price and discount editing, blocked-client movement and receipt renumbering
                    // are always sent as "N". Receipt types, numbers and import/export markers are
                    // always sent empty.
                    liteCmdConfig.Parameters.Add("@AlteraPrecos", DbType.String).Value = "N";
                    liteCmdConfig.Parameters.Add("@AlteraDescontos", DbType.String).Value = "N";
                    liteCmdConfig.Parameters.Add("@TipoRec", DbType.String).Value = "";
                    liteCmdConfig.Parameters.Add("@UltNumeroRec", DbType.String).Value = "";
                    liteCmdConfig.Parameters.Add("@TipoRec1", DbType.String).Value = "";
                    liteCmdConfig.Parameters.Add("@UltNumeroRec1", DbType.String).Value = "";
                    liteCmdConfig.Parameters.Add("@MovimentaClientesBloqueados", DbType.String).Value = "N";
                    liteCmdConfig.Parameters.Add("@EmpresaCab1", DbType.String).Value = SQLserv_dr["Linha1"].ToString();
                    liteCmdConfig.Parameters.Add("@EmpresaCab2", DbType.String).Value = SQLserv_dr["Linha2"].ToString();
                    liteCmdConfig.Parameters.Add("@EmpresaCab3", DbType.String).Value = SQLserv_dr["Linha3"].ToString();
                    liteCmdConfig.Parameters.Add("@EmpresaCab4", DbType.String).Value = SQLserv_dr["Linha4"].ToString();
                    liteCmdConfig.Parameters.Add("@EmpresaCab5", DbType.String).Value = SQLserv_dr["Linha5"].ToString();
                    liteCmdConfig.Parameters.Add("@EmpresaCab6", DbType.String).Value = SQLserv_dr["Linha6"].ToString();
                    liteCmdConfig.Parameters.Add("@EmpresaCab7", DbType.String).Value = SQLserv_dr["Linha7"].ToString();
                    // EliminaRecibos is filled from ParamGeral.ZerarProduto, not from a column of
                    // the same name.
                    liteCmdConfig.Parameters.Add("@EliminaRecibos", DbType.String).Value = SQLserv_dr["ZerarProduto"].ToString();
                    liteCmdConfig.Parameters.Add("@AlteraNumerosRecibos", DbType.String).Value = "N";
                    liteCmdConfig.Parameters.Add("@UltimaImportacao", DbType.String).Value = "";
                    liteCmdConfig.Parameters.Add("@UltimaExportacao", DbType.String).Value = "";
                    // Comando carries the salesperson code read from the server entry.
                    liteCmdConfig.Parameters.Add("@Comando", DbType.String).Value = VendedorCod;
                    liteCmdConfig.ExecuteNonQuery();
                    // These decimal counts are written to MainMod fields rather than locals. The
                    // Produtos section rounds every price with Config_DecimaisPreco, so this
                    // section must run first.
                    MainMod.Config_DecimaisGeral = MainMod.drint(SQLserv_dr["DecimaisGeral"]);
                    MainMod.Config_DecimaisPreco = MainMod.drint(SQLserv_dr["DecimaisPreco"]);
                    MainMod.Config_DecimaisQuantidade = MainMod.drint(SQLserv_dr["DecimaisQuantidade"]);
                    // The warehouse code is kept for the TabDescontos and TabBonus queries further
                    // down.
                    strCodArmazem = SQLserv_dr["Armazem"].ToString();
                }
                SQLserv_dr.Close();
                SQLserv_dr.Dispose();
                // When the user has no configuration row, the partly built file is removed and the
                // caller gets an error instead of a database.
                if (!foundUserConfig)
                {
                    FechaLigacoes(sqlconnLocal, liteConn, path);
                    return "exp_" + "Associated user settings not found";
                }
            }
            catch (Exception exe)
            {
                FechaLigacoes(sqlconnLocal, liteConn, path);
                return "exp_" + exe.Message;
            }
            #endregion

            #region Popula "Clientes" - Filtro por "Grupos, Familias, SubFamilias, Situacao, UtilizadorCli"
            // Each builder collects one semicolon-terminated list of allowed codes. The five
            // client lists filter Clientes and the five product lists filter Produtos; an empty
            // list adds no filter.
            StringBuilder sbGrupos = new StringBuilder();
            StringBuilder sbFamilias = new StringBuilder();
            StringBuilder sbSubFamilias = new StringBuilder();
            StringBuilder sbUtilizadores = new StringBuilder();
            StringBuilder sbSituacoes = new StringBuilder();
            StringBuilder sbGruposPro = new StringBuilder();
            StringBuilder sbFamiliasPro = new StringBuilder();
            StringBuilder sbSubFamiliasPro = new StringBuilder();
            StringBuilder sbSituacoesPro = new StringBuilder();
            StringBuilder sbUtilizadoresPro = new StringBuilder();
            string strnomecli;
            // Each setting whose Key begins with one of the prefixes adds its value plus ";" to
            // the matching list. For example, grupocliente1 = "A1" and grupocliente2 = "B2" build
            // "A1;B2;". The else-if chain puts each setting into at most one list.
            // "subfamiliacliente" does not begin with "familiacliente", so the two never mix.
            foreach (ConfigValues cfgvalues in paramsList.Values)
            {
                strnomecli = cfgvalues.Key;

                if (strnomecli.StartsWith("grupocliente"))
                {
                    sbGrupos.AppendFormat("{0};", cfgvalues.Value.ToString());
                }
                else if (strnomecli.StartsWith("familiacliente"))
                {
                    sbFamilias.AppendFormat("{0};", cfgvalues.Value.ToString());
                }
                else if (strnomecli.StartsWith("subfamiliacliente"))
                {
                    sbSubFamilias.AppendFormat("{0};", cfgvalues.Value.ToString());
                }
                else if (strnomecli.StartsWith("situacaocliente"))
                {
                    sbSituacoes.AppendFormat("{0};", cfgvalues.Value.ToString());
                }
                else if (strnomecli.StartsWith("utilizadorcliente"))
                {
                    sbUtilizadores.AppendFormat("{0};", cfgvalues.Value.ToString());
                }
                else if (strnomecli.StartsWith("grupoproduto"))
                {
                    sbGruposPro.AppendFormat("{0};", cfgvalues.Value.ToString());
                }
                else if (strnomecli.StartsWith("familiaproduto"))
                {
                    sbFamiliasPro.AppendFormat("{0};", cfgvalues.Value.ToString());
                }
                else if (strnomecli.StartsWith("subfamiliaproduto"))
                {
                    sbSubFamiliasPro.AppendFormat("{0};", cfgvalues.Value.ToString());
                }
                else if (strnomecli.StartsWith("situacaoproduto"))
                {
                    sbSituacoesPro.AppendFormat("{0};", cfgvalues.Value.ToString());
                }
                else if (strnomecli.StartsWith("utilizadorproduto"))
                {
                    sbUtilizadoresPro.AppendFormat("{0};", cfgvalues.Value.ToString());
                }
            }

            // Both commands are declared once and replaced with new objects at the start of each
            // section.
            SqlCommand sqlserv_cmd2;

            SQLiteCommand liteCmdInsert;

            try
            {
                sqlserv_cmd2 = new SqlCommand();
                sqlserv_cmd2.Connection = sqlconnLocal;

                // Only clients whose Contribuinte equals ContCli are copied; the parameter sends
                // at most 15 characters.
                sqlserv_cmd2.Parameters.Add("@Contribuinte", SqlDbType.VarChar, 15).Value = ContCli;

                StringBuilder SQLServerConfig = new StringBuilder();
                // Group, family and subfamily are sent as "code description" text; for example,
                // code "01" with description "Retail" becomes "01 Retail". The postal code is
                // followed by the first matching TabPostal description.
                SQLServerConfig.Append("Select  CLIE.Codigo, CLIE.Descricao, Deferencia, Morada, Local as Localidade, ");
                // If no TabPostal row matches, the concatenation can come back as NULL. The reader
                // then yields DBNull, and ToString turns that into an empty string.
                SQLServerConfig.AppendLine("Codpost + ' ' + (Select Top 1 TabPostal.Descricao from TabPostal where TabPostal.Codigo=Clie.CodPost ) as CodigoPostal, ");
                SQLServerConfig.AppendLine("Contribuinte, TabSituacao.Movimenta as Situacao, Grupo + ' ' + TabGrupoCli.Descricao as Grupo,Familia + ' ' + TabFamCli.Descricao as Familia ,");
                SQLServerConfig.AppendLine("Subfamilia + ' ' + TabSubFamCli.Descricao as SubFamilia,Telefone,Telemovel, Fax,Email,PrecoStock,LimiteCredito, ");
                SQLServerConfig.AppendLine("Desconto1,Desconto2,Desconto3 ,CLIE.DecValor, CLIE.DecDesc,CLIE.DecIva,CLIE.DecMerLin, ");
                SQLServerConfig.AppendLine("CLIE.DecDescLin,CLIE.DecIvaLin,CLIE.DecMerGeral,CLIE.DecDescGeral,CLIE.DecIvaGeral,");
                SQLServerConfig.AppendLine("CLIE.DecTotalGeral,CLIE.ArreValor,CLIE.ArreDesc,CLIE.ArreIva,CLIE.ArreMerLin,");
                SQLServerConfig.AppendLine("CLIE.ArreDescLin,CLIE.ArreIvaLin,CLIE.ArreMerGeral,CLIE.ArreDescGeral,CLIE.ArreIvaGeral,");
                SQLServerConfig.AppendLine("CLIE.ArreTotalGeral,CLIE.FormulaIVA,CLIE.NumSercla,CLIE.Diversos,CLIE.CodPost,CLIE.CondPag ");
                SQLServerConfig.AppendLine("From Clientes as CLIE  ");
                SQLServerConfig.AppendLine("inner join TabSituacao on TabSituacao.Codigo=CLIE.Situacao ");
                SQLServerConfig.AppendLine("inner join TabGrupoCli on TabGrupoCli.Codigo=CLIE.Grupo ");
                SQLServerConfig.AppendLine("inner join TabFamCli on TabFamCli.Codigo=CLIE.Familia ");
                SQLServerConfig.AppendLine("inner join TabSubFamCli on TabSubFamCli.Codigo=CLIE.SubFamilia  ");
                // Only clients whose situation has Movimenta = 1 are copied, whatever the filter
                // lists contain.
                SQLServerConfig.AppendLine("Where TabSituacao.Movimenta=1 and CLIE.Contribuinte=@Contribuinte ");

                // Each non-empty list adds a CharIndex test that the client's code plus ";"
                // appears in the list. For example, Grupo "B2" becomes "B2;", which is found at
                // position 4 in "A1;B2;", so the row passes. 8000 is the largest size a non-max
                // VarChar parameter takes.
                if (sbGrupos.Length > 0)
                {
                    SQLServerConfig.AppendLine("and CharIndex(Clie.Grupo + ';', @ListaGrupos) > 0 ");
                    sqlserv_cmd2.Parameters.Add("@ListaGrupos", SqlDbType.VarChar, 8000).Value = sbGrupos.ToString();
                }
                if (sbFamilias.Length > 0)
                {
                    SQLServerConfig.AppendLine("and CharIndex(Clie.Familia + ';', @ListaFamilias) > 0 ");
                    sqlserv_cmd2.Parameters.Add("@ListaFamilias", SqlDbType.VarChar, 8000).Value = sbFamilias.ToString();
                }
                if (sbSubFamilias.Length > 0)
                {
                    SQLServerConfig.AppendLine("and CharIndex(Clie.SubFamilia + ';', @ListaSubFamilias) > 0 ");
                    sqlserv_cmd2.Parameters.Add("@ListaSubFamilias", SqlDbType.VarChar, 8000).Value = sbSubFamilias.ToString();
                }
                if (sbSituacoes.Length > 0)
                {
                    SQLServerConfig.AppendLine("and CharIndex(Clie.Situacao + ';', @ListaSituacao) > 0 ");
                    sqlserv_cmd2.Parameters.Add("@ListaSituacao", SqlDbType.VarChar, 8000).Value = sbSituacoes.ToString();
                }
                if (sbUtilizadores.Length > 0)
                {
                    SQLServerConfig.AppendLine("and CharIndex(Clie.Vendedor + ';', @ListaVendedor) > 0 ");
                    sqlserv_cmd2.Parameters.Add("@ListaVendedor", SqlDbType.VarChar, 8000).Value = sbUtilizadores.ToString();
                }
                sqlserv_cmd2.CommandText = SQLServerConfig.ToString();

                liteCmdInsert = new SQLiteCommand();
                liteCmdInsert.Connection = liteConn;

                // The parameters are declared once and only their values change per row, so the
                // same insert runs for every client read.
                liteCmdInsert.Parameters.Add("@Codigo", DbType.String);
                liteCmdInsert.Parameters.Add("@Descricao", DbType.String);
                liteCmdInsert.Parameters.Add("@Deferencia", DbType.String);
                liteCmdInsert.Parameters.Add("@Morada", DbType.String);
                liteCmdInsert.Parameters.Add("@Localidade", DbType.String);
                liteCmdInsert.Parameters.Add("@CodigoPostal", DbType.String);
                liteCmdInsert.Parameters.Add("@Grupo", DbType.String);
                liteCmdInsert.Parameters.Add("@Familia", DbType.String);
                liteCmdInsert.Parameters.Add("@SubFamilia", DbType.String);
                liteCmdInsert.Parameters.Add("@Contribuinte", DbType.String);
                liteCmdInsert.Parameters.Add("@Situacao", DbType.String);
                liteCmdInsert.Parameters.Add("@Telefone", DbType.String);
                liteCmdInsert.Parameters.Add("@Telemovel", DbType.String);
                liteCmdInsert.Parameters.Add("@Fax", DbType.String);
                liteCmdInsert.Parameters.Add("@Email", DbType.String);
                liteCmdInsert.Parameters.Add("@LimiteCredito", DbType.Currency);
                liteCmdInsert.Parameters.Add("@Desconto1", DbType.Currency);
                liteCmdInsert.Parameters.Add("@Desconto2", DbType.Currency);
                liteCmdInsert.Parameters.Add("@Desconto3", DbType.Currency);
                liteCmdInsert.Parameters.Add("@Precario", DbType.String);
                liteCmdInsert.Parameters.Add("@Saldo", DbType.Currency);
                liteCmdInsert.Parameters.Add("@DecValor", DbType.Int16);
                liteCmdInsert.Parameters.Add("@DecDesc", DbType.Int16);
                liteCmdInsert.Parameters.Add("@DecIva", DbType.Int16);
                liteCmdInsert.Parameters.Add("@DecMerLin", DbType.Int16);
                liteCmdInsert.Parameters.Add("@DecDescLin", DbType.Int16);
                liteCmdInsert.Parameters.Add("@DecIvaLin", DbType.Int16);
                liteCmdInsert.Parameters.Add("@DecMerGeral", DbType.Int16);
                liteCmdInsert.Parameters.Add("@DecDescGeral", DbType.Int16);
                liteCmdInsert.Parameters.Add("@DecIvaGeral", DbType.Int16);
                liteCmdInsert.Parameters.Add("@DecTotalGeral", DbType.Int16);
                liteCmdInsert.Parameters.Add("@ArreValor", DbType.Int16);
                liteCmdInsert.Parameters.Add("@ArreDesc", DbType.Int16);
                liteCmdInsert.Parameters.Add("@ArreIva", DbType.Int16);
                liteCmdInsert.Parameters.Add("@ArreMerLin", DbType.Int16);
                liteCmdInsert.Parameters.Add("@ArreDescLin", DbType.Int16);
                liteCmdInsert.Parameters.Add("@ArreIvaLin", DbType.Int16);
                liteCmdInsert.Parameters.Add("@ArreMerGeral", DbType.Int16);
                liteCmdInsert.Parameters.Add("@ArreDescGeral", DbType.Int16);
                liteCmdInsert.Parameters.Add("@ArreIvaGeral", DbType.Int16);
                liteCmdInsert.Parameters.Add("@ArreTotalGeral", DbType.Int16);
                liteCmdInsert.Parameters.Add("@FormulaIVA", DbType.Int16);

                StringBuilder sbInsert = new StringBuilder();
                sbInsert.Append("Insert into Clientes (Codigo,Descricao,Deferencia,Morada,Localidade,CodigoPostal,Grupo,Familia,SubFamilia,");
                sbInsert.Append("Contribuinte,Situacao,Telefone,Telemovel,Fax,Email,");
                sbInsert.Append("LimiteCredito,Desconto1,Desconto2,Desconto3,Precario,Saldo, ");
                sbInsert.Append("DecValor, DecDesc, DecIva, DecMerLin, DecDescLin, DecIvaLin, DecMerGeral, ");
                sbInsert.Append("DecDescGeral, DecIvaGeral, DecTotalGeral, ArreValor, ArreDesc, ArreIva, ");
                sbInsert.Append("ArreMerLin, ArreDescLin, ArreIvaLin, ArreMerGeral, ArreDescGeral, ArreIvaGeral, ");
                sbInsert.Append("ArreTotalGeral, FormulaIVA)");
                sbInsert.Append("Values (@Codigo,@Descricao,@Deferencia,@Morada,@Localidade,@CodigoPostal,@Grupo,@Familia,@SubFamilia,");
                sbInsert.Append("@Contribuinte,@Situacao,@Telefone,@Telemovel,@Fax,@Email,");
                sbInsert.Append("@LimiteCredito,@Desconto1,@Desconto2,@Desconto3,@Precario,@Saldo, ");
                sbInsert.Append("@DecValor, @DecDesc, @DecIva, @DecMerLin, @DecDescLin, @DecIvaLin, @DecMerGeral, ");
                sbInsert.Append("@DecDescGeral, @DecIvaGeral, @DecTotalGeral, @ArreValor, @ArreDesc, @ArreIva, ");
                sbInsert.Append("@ArreMerLin, @ArreDescLin, @ArreIvaLin, @ArreMerGeral, @ArreDescGeral, @ArreIvaGeral, ");
                sbInsert.Append("@ArreTotalGeral, @FormulaIVA)");
                liteCmdInsert.CommandText = sbInsert.ToString();

                // Clients are read and inserted one at a time. Any failure mid-way goes to the
                // catch, which discards the whole file.
                SqlDataReader sqldr = sqlserv_cmd2.ExecuteReader();

                while (sqldr.Read())
                {
                    liteCmdInsert.Parameters["@Codigo"].Value = sqldr["codigo"].ToString();
                    liteCmdInsert.Parameters["@Descricao"].Value = sqldr["descricao"].ToString();
                    liteCmdInsert.Parameters["@Deferencia"].Value = sqldr["Deferencia"].ToString();
                    liteCmdInsert.Parameters["@Morada"].Value = sqldr["Morada"].ToString();
                    liteCmdInsert.Parameters["@Localidade"].Value = sqldr["Localidade"].ToString();
                    liteCmdInsert.Parameters["@CodigoPostal"].Value = sqldr["CodigoPostal"].ToString();

                    liteCmdInsert.Parameters["@Grupo"].Value = sqldr["Grupo"].ToString();
                    liteCmdInsert.Parameters["@Familia"].Value = sqldr["Familia"].ToString();
                    liteCmdInsert.Parameters["@SubFamilia"].Value = sqldr["SubFamilia"].ToString();
                    liteCmdInsert.Parameters["@Contribuinte"].Value = sqldr["Contribuinte"].ToString();
                    liteCmdInsert.Parameters["@Situacao"].Value = sqldr["Situacao"].ToString();
                    liteCmdInsert.Parameters["@Telefone"].Value = sqldr["Telefone"].ToString();
                    liteCmdInsert.Parameters["@Telemovel"].Value = sqldr["Telemovel"].ToString();
                    liteCmdInsert.Parameters["@Fax"].Value = sqldr["Fax"].ToString();
                    liteCmdInsert.Parameters["@Email"].Value = sqldr["Email"].ToString();


                    liteCmdInsert.Parameters["@LimiteCredito"].Value = sqldr["LimiteCredito"].ToString();
                    // Discounts, decimal counts and rounding settings are converted through
                    // MainMod.drdecimal and MainMod.drint before insertion.
                    liteCmdInsert.Parameters["@Desconto1"].Value = MainMod.drdecimal(sqldr["Desconto1"]);
                    liteCmdInsert.Parameters["@Desconto2"].Value = MainMod.drdecimal(sqldr["Desconto2"]);
                    liteCmdInsert.Parameters["@Desconto3"].Value = MainMod.drdecimal(sqldr["Desconto3"]);

                    // The client's price list comes from PrecoStock. The balance is always sent as
                    // 0, because no account data is read.
                    liteCmdInsert.Parameters["@Precario"].Value = sqldr["PrecoStock"].ToString();
                    liteCmdInsert.Parameters["@Saldo"].Value = 0;

                    liteCmdInsert.Parameters["@DecValor"].Value = MainMod.drint(sqldr["DecValor"]);
                    liteCmdInsert.Parameters["@DecDesc"].Value = MainMod.drint(sqldr["DecDesc"]);
                    liteCmdInsert.Parameters["@DecIva"].Value = MainMod.drint(sqldr["DecIva"]);
                    liteCmdInsert.Parameters["@DecMerLin"].Value = MainMod.drint(sqldr["DecMerLin"]);
                    liteCmdInsert.Parameters["@DecDescLin"].Value = MainMod.drint(sqldr["DecDescLin"]);
                    liteCmdInsert.Parameters["@DecIvaLin"].Value = MainMod.drint(sqldr["DecIvaLin"]);
                    liteCmdInsert.Parameters["@DecMerGeral"].Value = MainMod.drint(sqldr["DecMerGeral"]);
                    liteCmdInsert.Parameters["@DecDescGeral"].Value = MainMod.drint(sqldr["DecDescGeral"]);
                    liteCmdInsert.Parameters["@DecIvaGeral"].Value = MainMod.drint(sqldr["DecIvaGeral"]);
                    liteCmdInsert.Parameters["@DecTotalGeral"].Value = MainMod.drint(sqldr["DecTotalGeral"]);
                    liteCmdInsert.Parameters["@ArreValor"].Value = MainMod.drint(sqldr["ArreValor"]);
                    liteCmdInsert.Parameters["@ArreDesc"].Value = MainMod.drint(sqldr["ArreDesc"]);
                    liteCmdInsert.Parameters["@ArreIva"].Value = MainMod.drint(sqldr["ArreIva"]);
                    liteCmdInsert.Parameters["@ArreMerLin"].Value = MainMod.drint(sqldr["ArreMerLin"]);
                    liteCmdInsert.Parameters["@ArreDescLin"].Value = MainMod.drint(sqldr["ArreDescLin"]);
                    liteCmdInsert.Parameters["@ArreIvaLin"].Value = MainMod.drint(sqldr["ArreIvaLin"]);
                    liteCmdInsert.Parameters["@ArreMerGeral"].Value = MainMod.drint(sqldr["ArreMerGeral"]);
                    liteCmdInsert.Parameters["@ArreDescGeral"].Value = MainMod.drint(sqldr["ArreDescGeral"]);
                    liteCmdInsert.Parameters["@ArreIvaGeral"].Value = MainMod.drint(sqldr["ArreIvaGeral"]);
                    liteCmdInsert.Parameters["@ArreTotalGeral"].Value = MainMod.drint(sqldr["ArreTotalGeral"]);
                    liteCmdInsert.Parameters["@FormulaIVA"].Value = MainMod.drint(sqldr["FormulaIVA"]);

                    liteCmdInsert.ExecuteNonQuery();
                }

                sqldr.Close();
                sqldr.Dispose();
            }
            catch (Exception exe)
            {
                FechaLigacoes(sqlconnLocal, liteConn, path);
                return "exp_" + exe.Message;
            }

            #endregion

            #region Popula "Produtos" - Filtro por "GrupoPro, FamiliaPro, SubFamiliaPro, SituacaoPro, UtilizadorPro"
            string codigopro, desPro, ivaincluido;
            decimal taxaiva, preco1, preco2, preco3, preco4, preco5, preco6, preco7;
            try
            {

                // A new command is needed here, because the client command carries different
                // parameters under the same list names.
                sqlserv_cmd2 = new SqlCommand();
                sqlserv_cmd2.Connection = sqlconnLocal;
                // @AnoCalculo comes from the Config row, so only stock movements from that year on
                // count towards Existencia.
                sqlserv_cmd2.Parameters.Add("@AnoCalculo", SqlDbType.VarChar, 4).Value = strAnoCalculo;

                StringBuilder SQLServerConfig = new StringBuilder();
                SQLServerConfig.Append("Select PRDT.Codigo, PRDT.Descricao, TabSituacao.Movimenta as Situacao, ");
                SQLServerConfig.AppendLine("Grupo + ' ' + TabGrupoPro.Descricao as Grupo,Familia + ' ' + TabFamPro.Descricao as Familia ,Subfamilia + ' ' + TabSubFamPro.Descricao as SubFamilia, ");
                SQLServerConfig.AppendLine("UnidadeVenda as Unidade, TabIva.Incluido as  IvaIncluido, ");
                SQLServerConfig.AppendLine("TabIva.Taxa as TaxaIva , ");
                SQLServerConfig.AppendLine("PrecoVenda1, PrecoVenda2 ,PrecoVenda3 ,PrecoVenda4 ,PrecoVenda5 ,PrecoVenda6 ,PrecoVenda7,");
                SQLServerConfig.AppendLine("DescontoVenda1,DescontoVenda2,DescontoVenda3, ");
                // UltPrecoCompra, UltPrecoCusto and PrecoMedioCusto are selected as the constant
                // 0, so those SQLite columns always receive 0.
                SQLServerConfig.AppendLine("PRDT.Lote, PRDT.QtyConverteEtiquetas, 0 as UltPrecoCompra ,0 as UltPrecoCusto ,0 as PrecoMedioCusto, ");
                // Existencia is the sum of E+ and S- quantities minus the sum of S+ and E-
                // quantities. For example, E+ 10 and S- 2 give 12, and with S+ 5 the stock is 12 -
                // 5 = 7. The NOLOCK hints read without shared locks, so the sums can include
                // uncommitted changes.
                SQLServerConfig.AppendLine("((Select IsNull(Sum(QuantNormal),0) from MovProduto With (NoLock) where MovProduto.Codigo=PRDT.Codigo ");
                SQLServerConfig.AppendLine("and (MovProduto.AfectaSTK='E+' or MovProduto.AfectaSTK='S-') and Ano>=@AnoCalculo )- ");
                SQLServerConfig.AppendLine("(Select IsNull(Sum(QuantNormal),0) from MovProduto With (NoLock) where MovProduto.Codigo=PRDT.Codigo ");
                SQLServerConfig.AppendLine("and (MovProduto.AfectaSTK='S+' or MovProduto.AfectaSTK='E-') ");
                SQLServerConfig.AppendLine("and Ano>=@AnoCalculo)) as Existencia ");
                // ValorImposto falls back to 0 when the product has none.
                SQLServerConfig.AppendLine(",ValorImposto=IsNull(PRDT.ValorImposto,0), ");
                SQLServerConfig.AppendLine("PRDT.IvaTabVenda, MImagem=0x ");
                SQLServerConfig.AppendLine("From Produtos as PRDT With (NoLock) ");
                SQLServerConfig.AppendLine("inner join TabSituacao on TabSituacao.Codigo=PRDT.Situacao ");
                SQLServerConfig.AppendLine("inner join TabIva on TabIva.Codigo=PRDT.IvaTabVenda ");
                SQLServerConfig.AppendLine("inner join TabGrupoPro on TabGrupoPro.Codigo=PRDT.Grupo ");
                SQLServerConfig.AppendLine("inner join TabFamPro on TabFamPro.Codigo=PRDT.Familia ");
                SQLServerConfig.AppendLine("inner join TabSubFamPro on TabSubFamPro.Codigo=PRDT.SubFamilia  ");
                // As with clients, only products whose situation has Movimenta = 1 are copied.
                SQLServerConfig.AppendLine("Where tabsituacao.Movimenta = 1");

                // These filters work like the client ones but use the product lists. The
                // salesperson list is matched against PRDT.VendedorHabitual.
                if (sbGruposPro.Length > 0)
                {
                    SQLServerConfig.AppendLine("and CharIndex(PRDT.Grupo + ';', @ListaGrupos) > 0 ");
                    sqlserv_cmd2.Parameters.Add("@ListaGrupos", SqlDbType.VarChar, 8000).Value = sbGruposPro.ToString();
                }
                if (sbFamiliasPro.Length > 0)
                {
                    SQLServerConfig.AppendLine("and CharIndex(PRDT.Familia + ';', @ListaFamilias) > 0 ");
                    sqlserv_cmd2.Parameters.Add("@ListaFamilias", SqlDbType.VarChar, 8000).Value = sbFamiliasPro.ToString();
                }
                if (sbSubFamiliasPro.Length > 0)
                {
                    SQLServerConfig.AppendLine("and CharIndex(PRDT.SubFamilia + ';', @ListaSubFamilias) > 0 ");
                    sqlserv_cmd2.Parameters.Add("@ListaSubFamilias", SqlDbType.VarChar, 8000).Value = sbSubFamiliasPro.ToString();
                }
                if (sbSituacoesPro.Length > 0)
                {
                    SQLServerConfig.AppendLine("and CharIndex(PRDT.Situacao + ';', @ListaSituacao) > 0 ");
                    sqlserv_cmd2.Parameters.Add("@ListaSituacao", SqlDbType.VarChar, 8000).Value = sbSituacoesPro.ToString();
                }
                if (sbUtilizadoresPro.Length > 0)
                {
                    SQLServerConfig.AppendLine("and CharIndex(PRDT.VendedorHabitual + ';', @ListaVendedor) > 0 ");
                    sqlserv_cmd2.Parameters.Add("@ListaVendedor", SqlDbType.VarChar, 8000).Value = sbUtilizadoresPro.ToString();
                }
                sqlserv_cmd2.CommandText = SQLServerConfig.ToString();

                liteCmdInsert = new SQLiteCommand();
                liteCmdInsert.Connection = liteConn;

                liteCmdInsert.Parameters.Add("@Codigo", DbType.String);
                liteCmdInsert.Parameters.Add("@Descricao", DbType.String);
                liteCmdInsert.Parameters.Add("@Situacao", DbType.String);
                liteCmdInsert.Parameters.Add("@Unidade", DbType.String);
                liteCmdInsert.Parameters.Add("@IvaIncluido", DbType.String);
                liteCmdInsert.Parameters.Add("@Grupo", DbType.String);
                liteCmdInsert.Parameters.Add("@Familia", DbType.String);
                liteCmdInsert.Parameters.Add("@SubFamilia", DbType.String);
                liteCmdInsert.Parameters.Add("@TaxaIva", DbType.Currency);
                liteCmdInsert.Parameters.Add("@PrecoVenda1", DbType.Currency);
                liteCmdInsert.Parameters.Add("@PrecoVenda2", DbType.Currency);
                liteCmdInsert.Parameters.Add("@PrecoVenda3", DbType.Currency);
                liteCmdInsert.Parameters.Add("@PrecoVenda4", DbType.Currency);
                liteCmdInsert.Parameters.Add("@PrecoVenda5", DbType.Currency);
                liteCmdInsert.Parameters.Add("@PrecoVenda6", DbType.Currency);
                liteCmdInsert.Parameters.Add("@PrecoVenda7", DbType.Currency);
                liteCmdInsert.Parameters.Add("@UltPrecoCusto", DbType.Currency);
                liteCmdInsert.Parameters.Add("@UltPrecoCompra", DbType.Currency);
                liteCmdInsert.Parameters.Add("@PrecoMedioCusto", DbType.Currency);
                liteCmdInsert.Parameters.Add("@Desconto1", DbType.Currency);
                liteCmdInsert.Parameters.Add("@Desconto2", DbType.Currency);
                liteCmdInsert.Parameters.Add("@Desconto3", DbType.Currency);
                liteCmdInsert.Parameters.Add("@Lote", DbType.String);
                liteCmdInsert.Parameters.Add("@Existencia", DbType.Currency);
                liteCmdInsert.Parameters.Add("@QtyConverteEtiquetas", DbType.Currency);
                liteCmdInsert.Parameters.Add("@ValorImposto", DbType.Currency);
                // ParaCriar is always 0 for products copied from the server.
                liteCmdInsert.Parameters.Add("@ParaCriar", DbType.Int16);

                StringBuilder sbInsert = new StringBuilder();
                sbInsert.Append("Insert into Produtos (Codigo,Descricao,Situacao,Unidade,IvaIncluido,TaxaIva,Grupo,Familia,Subfamilia,");
                sbInsert.Append("PrecoVenda1,PrecoVenda2,PrecoVenda3,PrecoVenda4,PrecoVenda5,PrecoVenda6,PrecoVenda7,Desconto1,Desconto2,Desconto3,");
                sbInsert.Append("Lote,Existencia,QtyConverteEtiquetas,UltPrecoCusto,UltPrecoCompra,PrecoMedioCusto,ValorImposto, ParaCriar)");
                sbInsert.Append(" Values (");
                sbInsert.Append("@Codigo,@Descricao,@Situacao,@Unidade,@IvaIncluido,@TaxaIva,@Grupo,@Familia,@SubFamilia,@PrecoVenda1,");
                sbInsert.Append("@PrecoVenda2,@PrecoVenda3,@PrecoVenda4,@PrecoVenda5,@PrecoVenda6,@PrecoVenda7,@Desconto1,@Desconto2,@Desconto3,");
                sbInsert.Append("@Lote,@Existencia,@QtyConverteEtiquetas,@UltPrecoCusto,@UltPrecoCompra,@PrecoMedioCusto,@ValorImposto, @ParaCriar)");

                liteCmdInsert.CommandText = sbInsert.ToString();

                SqlDataReader sqldr = sqlserv_cmd2.ExecuteReader();

                while (sqldr.Read())
                {
                    // The values are read into locals so the prices can be adjusted before
                    // binding.
                    codigopro = sqldr["codigo"].ToString();
                    desPro = sqldr["descricao"].ToString();

                    taxaiva = MainMod.drdecimal(sqldr["TaxaIva"]);
                    preco1 = MainMod.drdecimal(sqldr["PrecoVenda1"]);
                    preco2 = MainMod.drdecimal(sqldr["PrecoVenda2"]);
                    preco3 = MainMod.drdecimal(sqldr["PrecoVenda3"]);
                    preco4 = MainMod.drdecimal(sqldr["PrecoVenda4"]);
                    preco5 = MainMod.drdecimal(sqldr["PrecoVenda5"]);
                    preco6 = MainMod.drdecimal(sqldr["PrecoVenda6"]);
                    preco7 = MainMod.drdecimal(sqldr["PrecoVenda7"]);
                    ivaincluido = sqldr["IvaIncluido"].ToString();

                    // When VAT is included, each price is divided by (1 + rate/100) to remove it.
                    // For example, 12.30 at 23% gives 12.30 / 1.23 = 10.00.
                    if (ivaincluido == "1")
                    {
                        preco1 = preco1 / ((taxaiva / 100) + 1);
                        preco2 = preco2 / ((taxaiva / 100) + 1);
                        preco3 = preco3 / ((taxaiva / 100) + 1);
                        preco4 = preco4 / ((taxaiva / 100) + 1);
                        preco5 = preco5 / ((taxaiva / 100) + 1);
                        preco6 = preco6 / ((taxaiva / 100) + 1);
                        preco7 = preco7 / ((taxaiva / 100) + 1);
                    }

                    // A price level is kept only if its enviapvpN setting exists and equals 1;
                    // otherwise it is sent as 0. For example, enviapvp1 = 1 with no enviapvp2
                    // keeps preco1 and zeroes preco2. If the (int) cast fails, the catch ends the
                    // call with the error text.
                    if (paramsList.ContainsKey("enviapvp1"))
                    {
                        if ((int)paramsList["enviapvp1"].Value != 1)
                        {
                            preco1 = 0;
                        }
                    }
                    else
                    {
                        preco1 = 0;
                    }
                    if (paramsList.ContainsKey("enviapvp2"))
                    {
                        if ((int)paramsList["enviapvp2"].Value != 1)
                        {
                            preco2 = 0;
                        }
                    }
                    else
                    {
                        preco2 = 0;
                    }
                    if (paramsList.ContainsKey("enviapvp3"))
                    {
                        if ((int)paramsList["enviapvp3"].Value != 1)
                        {
                            preco3 = 0;
                        }
                    }
                    else
                    {
                        preco3 = 0;
                    }
                    if (paramsList.ContainsKey("enviapvp4"))
                    {
                        if ((int)paramsList["enviapvp4"].Value != 1)
                        {
                            preco4 = 0;
                        }
                    }
                    else
                    {
                        preco4 = 0;
                    }
                    if (paramsList.ContainsKey("enviapvp5"))
                    {
                        if ((int)paramsList["enviapvp5"].Value != 1)
                        {
                            preco5 = 0;
                        }
                    }
                    else
                    {
                        preco5 = 0;
                    }
                    if (paramsList.ContainsKey("enviapvp6"))
                    {
                        if ((int)paramsList["enviapvp6"].Value != 1)
                        {
                            preco6 = 0;
                        }
                    }
                    else
                    {
                        preco6 = 0;
                    }
                    if (paramsList.ContainsKey("enviapvp7"))
                    {
                        if ((int)paramsList["enviapvp7"].Value != 1)
                        {
                            preco7 = 0;
                        }
                    }
                    else
                    {
                        preco7 = 0;
                    }

                    liteCmdInsert.Parameters["@Codigo"].Value = codigopro;
                    liteCmdInsert.Parameters["@Descricao"].Value = desPro;
                    // Several columns are bound as raw reader values rather than strings, so a
                    // DBNull passes through to SQLite as NULL. TaxaIva is stored as read, not as a
                    // number adjusted by the code above.
                    liteCmdInsert.Parameters["@Situacao"].Value = sqldr["Situacao"];
                    liteCmdInsert.Parameters["@Unidade"].Value = sqldr["Unidade"];
                    liteCmdInsert.Parameters["@IvaIncluido"].Value = sqldr["IvaIncluido"];
                    liteCmdInsert.Parameters["@Grupo"].Value = sqldr["Grupo"];
                    liteCmdInsert.Parameters["@Familia"].Value = sqldr["Familia"];
                    liteCmdInsert.Parameters["@SubFamilia"].Value = sqldr["SubFamilia"];
                    liteCmdInsert.Parameters["@TaxaIva"].Value = sqldr["TaxaIva"];

                    // Each net price is rounded to the price decimals taken from Config.
                    liteCmdInsert.Parameters["@PrecoVenda1"].Value = MainMod.ArredondaVal(preco1, MainMod.Config_DecimaisPreco, 1);
                    liteCmdInsert.Parameters["@PrecoVenda2"].Value = MainMod.ArredondaVal(preco2, MainMod.Config_DecimaisPreco, 1);
                    liteCmdInsert.Parameters["@PrecoVenda3"].Value = MainMod.ArredondaVal(preco3, MainMod.Config_DecimaisPreco, 1);
                    liteCmdInsert.Parameters["@PrecoVenda4"].Value = MainMod.ArredondaVal(preco4, MainMod.Config_DecimaisPreco, 1);
                    liteCmdInsert.Parameters["@PrecoVenda5"].Value = MainMod.ArredondaVal(preco5, MainMod.Config_DecimaisPreco, 1);
                    liteCmdInsert.Parameters["@PrecoVenda6"].Value = MainMod.ArredondaVal(preco6, MainMod.Config_DecimaisPreco, 1);
                    liteCmdInsert.Parameters["@PrecoVenda7"].Value = MainMod.ArredondaVal(preco7, MainMod.Config_DecimaisPreco, 1);
                    liteCmdInsert.Parameters["@UltPrecoCusto"].Value = MainMod.drdecimal(sqldr["UltPrecoCusto"]);
                    liteCmdInsert.Parameters["@UltPrecoCompra"].Value = MainMod.drdecimal(sqldr["UltPrecoCompra"]);
                    liteCmdInsert.Parameters["@PrecoMedioCusto"].Value = MainMod.drdecimal(sqldr["PrecoMedioCusto"]);
                    liteCmdInsert.Parameters["@Desconto1"].Value = sqldr["DescontoVenda1"];
                    liteCmdInsert.Parameters["@Desconto2"].Value = sqldr["DescontoVenda2"];
                    liteCmdInsert.Parameters["@Desconto3"].Value = sqldr["DescontoVenda3"];
                    liteCmdInsert.Parameters["@Lote"].Value = sqldr["Lote"];
                    liteCmdInsert.Parameters["@Existencia"].Value = MainMod.drdecimal(sqldr["Existencia"]);
                    liteCmdInsert.Parameters["@QtyConverteEtiquetas"].Value = sqldr["QtyConverteEtiquetas"];
                    liteCmdInsert.Parameters["@ValorImposto"].Value = sqldr["ValorImposto"];
                    liteCmdInsert.Parameters["@ParaCriar"].Value = 0;
                    // Each product row becomes one insert; the same command and parameter objects
                    // are reused for the next row.
                    liteCmdInsert.ExecuteNonQuery();
                }

                sqldr.Close();
                sqldr.Dispose();

            }
            catch (Exception exe)
            {
                FechaLigacoes(sqlconnLocal, liteConn, path);
                return "exp_" + exe.Message;
            }
            #endregion

            #region Popula "TabDescontos" - 
            try
            {
                sqlserv_cmd2 = new SqlCommand();
                sqlserv_cmd2.Connection = sqlconnLocal;
                // @Armazem is "%code%", so LIKE accepts any TabDescontos.Armazem that contains the
                // user's warehouse code. An empty code gives "%%", which matches every row.
                sqlserv_cmd2.Parameters.Add("@Contribuinte", SqlDbType.VarChar, 15).Value = ContCli;
                sqlserv_cmd2.Parameters.Add("@Armazem", SqlDbType.Text).Value = string.Format("%{0}%", strCodArmazem);
                // @ArmSelect is returned as the Armazem column, so every copied discount row
                // carries the user's warehouse code (at most three characters), not the stored
                // value.
                sqlserv_cmd2.Parameters.Add("@ArmSelect", SqlDbType.VarChar, 3).Value = strCodArmazem;

                StringBuilder SQLserver = new StringBuilder();

                SQLserver.Append("Select Cliente,Produto,@ArmSelect as Armazem, DataInicial,DataFinal,PrecoDesc, ");
                SQLserver.AppendLine("PrecoDigit,Desc1Digit,Desc2Digit,Desc3Digit,DescCli,DescPro,PrecoPro  ");
                SQLserver.AppendLine("From TabDescontos ");
                SQLserver.AppendLine("Inner Join Produtos on (Produtos.Codigo=TabDescontos.Produto) ");
                // The Clientes join keeps only discounts for clients with the requested tax number
                // and products that exist in Produtos.
                SQLserver.AppendLine("Inner Join Clientes on (Clientes.Codigo = TabDescontos.Cliente and  Clientes.Contribuinte = @Contribuinte )  ");
                SQLserver.AppendLine("where TabDescontos.Armazem LIKE @armazem ");
                // Today's date is built as zero-padded "year-month-day" text; for example, month 3
                // becomes right('03',2) = "03". DataFinal is compared with it as text, so only
                // values in the same layout compare in date order.
                SQLserver.AppendLine("and DataFinal>=convert(varchar (4), year(getdate())) + '-' + right( '0'+ convert(varchar (2), month(getDate())),2) + '-' + right( '0'+ convert(varchar (2), day(getDate())),2) ");
                // The second branch adds entries with an empty start or end date. UNION drops rows
                // that appear in both branches.
                SQLserver.AppendLine("union ");
                SQLserver.AppendLine("Select Cliente,Produto, @ArmSelect as Armazem, DataInicial,DataFinal,PrecoDesc, ");
                SQLserver.AppendLine("PrecoDigit,Desc1Digit,Desc2Digit,Desc3Digit,DescCli,DescPro,PrecoPro  ");
                SQLserver.AppendLine("From TabDescontos ");
                SQLserver.AppendLine("Inner Join Produtos on (Produtos.Codigo=TabDescontos.Produto) ");
                SQLserver.AppendLine("Inner Join Clientes on (Clientes.Codigo = TabDescontos.Cliente and  Clientes.Contribuinte = @Contribuinte )  ");
                SQLserver.AppendLine("where TabDescontos.Armazem LIKE @armazem and (DataInicial='' or DataFinal='') ");

                sqlserv_cmd2.CommandText = SQLserver.ToString();

                liteCmdInsert = new SQLiteCommand();
                liteCmdInsert.Connection = liteConn;
                liteCmdInsert.Parameters.Add("@Cliente", DbType.String);
                liteCmdInsert.Parameters.Add("@Produto", DbType.String);
                liteCmdInsert.Parameters.Add("@Armazem", DbType.String);
                liteCmdInsert.Parameters.Add("@DataInicial", DbType.String);
                liteCmdInsert.Parameters.Add("@DataFinal", DbType.String);
                liteCmdInsert.Parameters.Add("@PrecoDesc", DbType.String);
                liteCmdInsert.Parameters.Add("@PrecoDigit", DbType.Currency);
                liteCmdInsert.Parameters.Add("@Desc1Digit", DbType.Currency);
                liteCmdInsert.Parameters.Add("@Desc2Digit", DbType.Currency);
                liteCmdInsert.Parameters.Add("@Desc3Digit", DbType.Currency);
                liteCmdInsert.Parameters.Add("@DescCli", DbType.String);
                liteCmdInsert.Parameters.Add("@DescPro", DbType.String);
                liteCmdInsert.Parameters.Add("@PrecoPro", DbType.String);


                StringBuilder sbInsert = new StringBuilder();
                // The SQLite row copies every selected column. PrecoDigit and the three Desc digit
                // values are converted with drdecimal, and the rest are sent as text.
                sbInsert.Append("Insert into TabDescontos (Cliente,Produto,Armazem,DataInicial,DataFinal,PrecoDesc,PrecoDigit,Desc1Digit,Desc2Digit,Desc3Digit,DescCli,DescPro,PrecoPro)");
                sbInsert.Append(" Values (@Cliente,@Produto,@Armazem,@DataInicial,@DataFinal,@PrecoDesc,@PrecoDigit,@Desc1Digit,@Desc2Digit,@Desc3Digit,@DescCli,@DescPro,@PrecoPro)");

                liteCmdInsert.CommandText = sbInsert.ToString();

                SqlDataReader sqldr = sqlserv_cmd2.ExecuteReader();
                while (sqldr.Read())
                {
                    liteCmdInsert.Parameters["@Cliente"].Value = sqldr["Cliente"].ToString();
                    liteCmdInsert.Parameters["@Produto"].Value = sqldr["Produto"].ToString();
                    liteCmdInsert.Parameters["@Armazem"].Value = sqldr["Armazem"].ToString();
                    liteCmdInsert.Parameters["@DataInicial"].Value = sqldr["DataInicial"].ToString();
                    liteCmdInsert.Parameters["@DataFinal"].Value = sqldr["DataFinal"].ToString();
                    liteCmdInsert.Parameters["@PrecoDesc"].Value = sqldr["PrecoDesc"].ToString();
                    liteCmdInsert.Parameters["@PrecoDigit"].Value = MainMod.drdecimal(sqldr["PrecoDigit"]);
                    liteCmdInsert.Parameters["@Desc1Digit"].Value = MainMod.drdecimal(sqldr["Desc1Digit"]);
                    liteCmdInsert.Parameters["@Desc2Digit"].Value = MainMod.drdecimal(sqldr["Desc2Digit"]);
                    liteCmdInsert.Parameters["@Desc3Digit"].Value = MainMod.drdecimal(sqldr["Desc3Digit"]);
                    liteCmdInsert.Parameters["@DescCli"].Value = sqldr["DescCli"].ToString();
                    liteCmdInsert.Parameters["@DescPro"].Value = sqldr["DescPro"].ToString();
                    liteCmdInsert.Parameters["@PrecoPro"].Value = sqldr["PrecoPro"].ToString();

                    liteCmdInsert.ExecuteNonQuery();
                }
                sqldr.Close();
                sqldr.Dispose();
            }
            catch (Exception exe)
            {
                FechaLigacoes(sqlconnLocal, liteConn, path);
                return "exp_" + exe.Message;
            }

            #endregion

            #region Popula "TabBonus"
            // Codes of the bonus rows actually copied are collected, so tiers are fetched only for
            // those bonuses.
            List<string> codigosBonus = new List<string>();
            try
            {
                sqlserv_cmd2 = new SqlCommand();
                sqlserv_cmd2.Connection = sqlconnLocal;
                sqlserv_cmd2.Parameters.Add("@Contribuinte", SqlDbType.VarChar, 15).Value = ContCli;
                sqlserv_cmd2.Parameters.Add("@Armazem", SqlDbType.VarChar, 3).Value = strCodArmazem;

                StringBuilder SQLserv = new StringBuilder();
                SQLserv.Append("Select TabBonus.Codigo,TabBonus.Armazem,TabBonus.DataInicial,TabBonus.DataFinal,TabBonus.Cliente,Produto, ");
                SQLserv.AppendLine("TabBonus.FormulaAcumulativa,TabBonus.FormulaPatamar ");
                SQLserv.AppendLine("From TabBonus   ");
                SQLserv.AppendLine("Inner Join Produtos on (Produtos.Codigo=TabBonus.Produto)  ");
                SQLserv.AppendLine("Inner Join Clientes on (Clientes.Codigo=TabBonus.Cliente )   ");
                // The first branch takes open-ended bonuses and the second takes bonuses still
                // valid today. Both accept a blank warehouse or the user's warehouse and require a
                // client with tax number ContCli.
                SQLserv.AppendLine("where (TabBonus.Armazem='' or TabBonus.Armazem=@Armazem) and (DataInicial='' or DataFinal='')  ");
                SQLserv.AppendLine("and  Clientes.Contribuinte=@Contribuinte");
                SQLserv.AppendLine("Union");
                SQLserv.AppendLine("Select TabBonus.Codigo,TabBonus.Armazem,TabBonus.DataInicial,TabBonus.DataFinal,");
                SQLserv.AppendLine("TabBonus.Cliente,Produto,TabBonus.FormulaAcumulativa,TabBonus.FormulaPatamar  ");
                SQLserv.AppendLine("From TabBonus  ");
                SQLserv.AppendLine("Inner Join Produtos on (Produtos.Codigo=TabBonus.Produto) ");
                SQLserv.AppendLine("Inner Join Clientes on (Clientes.Codigo=TabBonus.Cliente )  ");
                SQLserv.AppendLine("where (TabBonus.Armazem='' or TabBonus.Armazem=@Armazem ) ");
                SQLserv.AppendLine("and  Clientes.Contribuinte=@Contribuinte ");
                SQLserv.AppendLine("and DataFinal>=convert(varchar (4), year(getdate())) + '-' + right( '0'+ convert(varchar (2), month(getDate())),2) + '-' + right( '0'+ convert(varchar (2), day(getDate())),2) ");

                sqlserv_cmd2.CommandText = SQLserv.ToString();

                liteCmdInsert = new SQLiteCommand();
                liteCmdInsert.Connection = liteConn;

                liteCmdInsert.Parameters.Add("@Codigo", DbType.String);
                liteCmdInsert.Parameters.Add("@Cliente", DbType.String);
                liteCmdInsert.Parameters.Add("@Produto", DbType.String);
                liteCmdInsert.Parameters.Add("@Armazem", DbType.String);
                liteCmdInsert.Parameters.Add("@DataInicial", DbType.String);
                liteCmdInsert.Parameters.Add("@DataFinal", DbType.String);
                liteCmdInsert.Parameters.Add("@FormulaAcumulativa", DbType.String);
                liteCmdInsert.Parameters.Add("@FormulaPatamar", DbType.String);

                StringBuilder sbInsert = new StringBuilder();
                sbInsert.Append("Insert into Bonus (Codigo,Cliente,Produto,Armazem,DataInicial,DataFinal,FormulaAcumulativa,FormulaPatamar)");
                sbInsert.Append(" Values (@Codigo,@Cliente,@Produto,@Armazem,@DataInicial,@DataFinal,@FormulaAcumulativa,@FormulaPatamar)");
                liteCmdInsert.CommandText = sbInsert.ToString();

                SqlDataReader sqldr = sqlserv_cmd2.ExecuteReader();

                while (sqldr.Read())
                {
                    liteCmdInsert.Parameters["@Codigo"].Value = sqldr["codigo"].ToString();
                    liteCmdInsert.Parameters["@Cliente"].Value = sqldr["Cliente"].ToString();
                    liteCmdInsert.Parameters["@Produto"].Value = sqldr["produto"].ToString();
                    liteCmdInsert.Parameters["@Armazem"].Value = sqldr["armazem"].ToString();
                    liteCmdInsert.Parameters["@DataInicial"].Value = sqldr["datainicial"].ToString();
                    // DataFinal and both formulas are bound as raw reader values, so NULLs reach
                    // SQLite as NULL.
                    liteCmdInsert.Parameters["@DataFinal"].Value = sqldr["datafinal"];
                    liteCmdInsert.Parameters["@FormulaAcumulativa"].Value = sqldr["FormulaAcumulativa"];
                    liteCmdInsert.Parameters["@FormulaPatamar"].Value = sqldr["FormulaPatamar"];

                    liteCmdInsert.CommandText = sbInsert.ToString();
                    liteCmdInsert.ExecuteNonQuery();
                    // The code is added once per copied row, so a code shared by several client or
                    // product rows appears several times.
                    codigosBonus.Add(sqldr["codigo"].ToString());
                }

                sqldr.Close();
                sqldr.Dispose();

            }
            catch (Exception exe)
            {
                FechaLigacoes(sqlconnLocal, liteConn, path);
                return "exp_" + exe.Message;
            }

            //Popula "TabBonusPatamares"
            /*
             * Enviar apenas os bonus que foram inseridos em cima
             */
            foreach (string codigoBonus in codigosBonus)
            {
                try
                {

                    sqlserv_cmd2 = new SqlCommand();
                    sqlserv_cmd2.Connection = sqlconnLocal;
                    // The bonus code parameter sends at most 15 characters.
                    sqlserv_cmd2.Parameters.Add("@Codigo", SqlDbType.VarChar, 15).Value = codigoBonus;

                    StringBuilder SQLserv = new StringBuilder();
                    SQLserv.Append("Select TabBonusPatamares.Codigo,TabBonusPatamares.LimiteMinimo,TabBonusPatamares.LimiteMaximo,TabBonusPatamares.BonusQuantidade  ");
                    SQLserv.AppendLine("From TabBonusPatamares ");
                    SQLserv.AppendLine("Where Codigo=@Codigo");

                    sqlserv_cmd2.CommandText = SQLserv.ToString();

                    liteCmdInsert = new SQLiteCommand();
                    liteCmdInsert.Connection = liteConn;
                    liteCmdInsert.Parameters.Add("@Codigo", DbType.String);
                    liteCmdInsert.Parameters.Add("@LimiteMinimo", DbType.Currency);
                    liteCmdInsert.Parameters.Add("@LimiteMaximo", DbType.Currency);
                    liteCmdInsert.Parameters.Add("@BonusQuantidade", DbType.Currency);

                    StringBuilder sbInsert = new StringBuilder();
                    sbInsert.Append("Insert into BonusPatamares (Codigo,LimiteMinimo,LimiteMaximo,BonusQuantidade)");
                    sbInsert.Append(" Values (@Codigo,@LimiteMinimo,@LimiteMaximo,@BonusQuantidade)");

                    liteCmdInsert.CommandText = sbInsert.ToString();

                    SqlDataReader sqldr = sqlserv_cmd2.ExecuteReader();

                    while (sqldr.Read())
                    {
                        liteCmdInsert.Parameters["@Codigo"].Value = sqldr["codigo"].ToString();
                        // The tier limits and the bonus quantity are converted with drdecimal
                        // before insertion.
                        liteCmdInsert.Parameters["@LimiteMinimo"].Value = MainMod.drdecimal(sqldr["limiteminimo"]);
                        liteCmdInsert.Parameters["@LimiteMaximo"].Value = MainMod.drdecimal(sqldr["limitemaximo"]);
                        liteCmdInsert.Parameters["@BonusQuantidade"].Value = MainMod.drdecimal(sqldr["bonusquantidade"]);
                        liteCmdInsert.ExecuteNonQuery();
                    }
                    sqldr.Close();
                    sqldr.Dispose();
                }

                catch (Exception exe)
                {
                    FechaLigacoes(sqlconnLocal, liteConn, path);
                    return "exp_" + exe.Message;
                }
            }
            #endregion

            // The SQL Server connection is released first. The SQLite file is then set back to
            // synchronous 1 and closed, so it is complete on disk before being read.
            sqlconnLocal.Close();
            sqlconnLocal.Dispose();
            liteCmd.CommandText = "PRAGMA synchronous = 1";
            liteCmd.ExecuteNonQuery();
            liteConn.Close();
            liteConn.Dispose();

            #region File2String
            // The whole file is read into memory in one buffer. Base64 output grows by 4/3; for
            // example, a 3000-byte file becomes 4000 characters.
            FileStream dbFile = File.Open(path, FileMode.Open);
            byte[] bytes = new byte[dbFile.Length];
            dbFile.Read(bytes, 0, (int)dbFile.Length);
            dbFile.Close();
            RetString = Convert.ToBase64String(bytes);

            // The file is deleted once encoded, and a failed delete is ignored so the encoded
            // database is still returned.
            try
            {
                File.Delete(path);
            }
            catch
            {

            }

            return RetString;
            #endregion
        }

        /// <summary>
        /// Every error path after the SQLite file exists calls this to close and dispose both
        /// connections and remove the partial file. Delete failures are swallowed, so the caller
        /// can still return its own "exp_" message.
        /// </summary>
        private static void FechaLigacoes(SqlConnection sqlconn, SQLiteConnection liteconn, string path)
        {
            sqlconn.Close();
            sqlconn.Dispose();
            liteconn.Close();
            liteconn.Dispose();
            try
            {
                // Deletion runs after both Close calls, so the SQLite connection no longer holds
                // the file.
                File.Delete(path);
            }
            catch
            {
            }
        }
    }
}
