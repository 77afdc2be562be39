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

            string UserAssoc = "";
            string VendedorCod = "";
            string strCodArmazem = "";
            string strAnoCalculo = "";
            #endregion

            #region Login WGest Server
            if (!MainMod.GetWAlreRoServers().ContainsKey(SupplierID))
            {
                return "exp_The selected supplier is not available at this address. Check your settings";
            }

            WAlreRoServer wsconncli = MainMod.GetWAlreRoServers()[SupplierID];

            Dictionary<string, ConfigValues> paramsList = new Dictionary<string, ConfigValues>();

            SqlConnection sqlconnLocal = new SqlConnection(MainMod.ConnStrManual(wsconncli.Server, "AlreRo" + wsconncli.CodEmpresa, wsconncli.Login, MainMod.DecryptData(wsconncli.Pwd, MainMod.P.ToString())));
            try
            {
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
                sqlcmd.CommandText = "Select Chave, Conteudo, TipoConteudo from UtilConfig_Div Where NomeForm='frmPDA_JOBS' and Utilizador=@Vendedor";
                sqlcmd.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = wsconncli.Vendedor;

                SqlDataReader sqldr = sqlcmd.ExecuteReader();

                while (sqldr.Read())
                {
                    paramsList.Add(sqldr["Chave"].ToString().ToLower(), new ConfigValues(sqldr["Chave"].ToString(),
                                                                                       sqldr["Conteudo"].ToString(),
                                                                                       sqldr["TipoConteudo"].ToString()));
                }
                sqldr.Close();
                sqldr.Dispose();
            }
            catch (Exception exxx)
            {
                sqlconnLocal.Close();
                sqlconnLocal.Dispose();
                return "exp_" + exxx.Message;
            }

            if (paramsList.ContainsKey("utilizador"))
            {
                UserAssoc = paramsList["utilizador"].Value.ToString();
            }
            VendedorCod = wsconncli.Vendedor;

            if (UserAssoc.Trim().Length == 0)
            {
                sqlconnLocal.Close();
                sqlconnLocal.Dispose();
                return "exp_" + "This user is not created in WGest";
            }
            #endregion

            string path = "";
            SQLiteConnection SQLconn = new SQLiteConnection(CriaDatabase(VendedorCod, wsconncli.Server, "AlreRo" + wsconncli.CodEmpresa, ref path));
            try
            {
                SQLconn.Open();
            }
            catch (Exception eee)
            {
                sqlconnLocal.Close();
                sqlconnLocal.Dispose();
                return "exp_" + eee.Message;
            }
            SQLiteCommand SQLcmd = new SQLiteCommand(SQLconn);

            SQLcmd.CommandText = "PRAGMA journal_mode = OFF";
            SQLcmd.ExecuteNonQuery();
            SQLcmd.CommandText = "PRAGMA synchronous = 0";
            SQLcmd.ExecuteNonQuery();

            #region Popula "Config"
            try
            {
                bool foundUserConfig = false;

                SqlCommand SQLserv_cmd = new SqlCommand();
                SQLserv_cmd.Connection = sqlconnLocal;

                SQLserv_cmd.Parameters.Add("@Utilizador", SqlDbType.VarChar, 2).Value = UserAssoc;
                SQLserv_cmd.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = VendedorCod;
                //Definir as configs
                StringBuilder SQLServerConfig = new StringBuilder();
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
                SQLServerConfig.AppendLine("Full Outer Join ParamGeral on ParamGeral.NumRegisto > 0");
                SQLServerConfig.AppendLine("Where UtilConfGeral.Utilizador=@Utilizador");
                SQLserv_cmd.CommandText = SQLServerConfig.ToString();

                SqlDataReader SQLserv_dr = SQLserv_cmd.ExecuteReader();
                if (SQLserv_dr.Read())
                {
                    strAnoCalculo = SQLserv_dr["anocalculo"].ToString();
                    foundUserConfig = true;
                    StringBuilder SQLConfig = new StringBuilder();
                    SQLConfig.Append("Insert into Config (NomeEmpresa,Armazem,VendedorNome,TabDescontosMandaDataVazia,TipoPreco,Preco,TipoDesconto,Desconto1,Desconto2,Desconto3,DecimaisPreco,DecimaisQuantidade,DecimaisGeral,Fornecedor_Contribuinte,Fornecedor_CodigoECN,AlteraPrecos,AlteraDescontos,TipoRec,UltNumeroRec,TipoRec1,UltNumeroRec1,MovimentaClientesBloqueados,EmpresaCab1,EmpresaCab2,EmpresaCab3,EmpresaCab4,EmpresaCab5,EmpresaCab6,EmpresaCab7,EliminaRecibos,AlteraNumerosRecibos,UltimaImportacao,UltimaExportacao, Comando)");
                    SQLConfig.Append(" Values (@NomeEmpresa,@Armazem,@VendedorNome,@TabDescontosMandaDataVazia,@TipoPreco,@Preco,@TipoDesconto,@Desconto1,@Desconto2,@Desconto3,@DecimaisPreco,@DecimaisQuantidade,@DecimaisGeral,@Fornecedor_Contribuinte,@Fornecedor_CodigoECN,@AlteraPrecos,@AlteraDescontos,@TipoRec,@UltNumeroRec,@TipoRec1,@UltNumeroRec1,@MovimentaClientesBloqueados,@EmpresaCab1,@EmpresaCab2,@EmpresaCab3,@EmpresaCab4,@EmpresaCab5,@EmpresaCab6,@EmpresaCab7,@EliminaRecibos,@AlteraNumerosRecibos,@UltimaImportacao,@UltimaExportacao, @Comando)");

                    SQLiteCommand SQLliteconfig = new SQLiteCommand();
                    SQLliteconfig.Connection = SQLconn;
                    SQLliteconfig.CommandText = SQLConfig.ToString();
                    SQLliteconfig.Parameters.Add("@NomeEmpresa", DbType.String).Value = SQLserv_dr["NomeEmpresa"].ToString();
                    SQLliteconfig.Parameters.Add("@Armazem", DbType.String).Value = SQLserv_dr["Armazem"].ToString();
                    SQLliteconfig.Parameters.Add("@VendedorNome", DbType.String).Value = SQLserv_dr["VendedorDesc"].ToString();
                    SQLliteconfig.Parameters.Add("@TabDescontosMandaDataVazia", DbType.String, 1).Value = SQLserv_dr["TabDescontosMandaDataVazia"].ToString();
                    SQLliteconfig.Parameters.Add("@TipoPreco", DbType.String).Value = SQLserv_dr["TipoPreco"].ToString();
                    SQLliteconfig.Parameters.Add("@Preco", DbType.String).Value = SQLserv_dr["Preco"].ToString();
                    SQLliteconfig.Parameters.Add("@TipoDesconto", DbType.String).Value = SQLserv_dr["TipoDesconto"].ToString();
                    SQLliteconfig.Parameters.Add("@Desconto1", DbType.String).Value = SQLserv_dr["Desconto1"].ToString();
                    SQLliteconfig.Parameters.Add("@Desconto2", DbType.String).Value = SQLserv_dr["Desconto2"].ToString();
                    SQLliteconfig.Parameters.Add("@Desconto3", DbType.String).Value = SQLserv_dr["Desconto3"].ToString();
                    SQLliteconfig.Parameters.Add("@DecimaisPreco", DbType.Int16).Value = MainMod.drint(SQLserv_dr["DecimaisPreco"]);
                    SQLliteconfig.Parameters.Add("@DecimaisQuantidade", DbType.Int16).Value = MainMod.drint(SQLserv_dr["DecimaisQuantidade"]);
                    SQLliteconfig.Parameters.Add("@DecimaisGeral", DbType.Int16).Value = MainMod.drint(SQLserv_dr["DecimaisGeral"]);
                    SQLliteconfig.Parameters.Add("@Fornecedor_Contribuinte", DbType.String).Value = SQLserv_dr["ContribuinteEmpresa"].ToString();
                    SQLliteconfig.Parameters.Add("@Fornecedor_CodigoECN", DbType.String).Value = "";
                    SQLliteconfig.Parameters.Add("@AlteraPrecos", DbType.String).Value = "N";
                    SQLliteconfig.Parameters.Add("@AlteraDescontos", DbType.String).Value = "N";
                    SQLliteconfig.Parameters.Add("@TipoRec", DbType.String).Value = "";
                    SQLliteconfig.Parameters.Add("@UltNumeroRec", DbType.String).Value = "";
                    SQLliteconfig.Parameters.Add("@TipoRec1", DbType.String).Value = "";
                    SQLliteconfig.Parameters.Add("@UltNumeroRec1", DbType.String).Value = "";
                    SQLliteconfig.Parameters.Add("@MovimentaClientesBloqueados", DbType.String).Value = "N";
                    SQLliteconfig.Parameters.Add("@EmpresaCab1", DbType.String).Value = SQLserv_dr["Linha1"].ToString();
                    SQLliteconfig.Parameters.Add("@EmpresaCab2", DbType.String).Value = SQLserv_dr["Linha2"].ToString();
                    SQLliteconfig.Parameters.Add("@EmpresaCab3", DbType.String).Value = SQLserv_dr["Linha3"].ToString();
                    SQLliteconfig.Parameters.Add("@EmpresaCab4", DbType.String).Value = SQLserv_dr["Linha4"].ToString();
                    SQLliteconfig.Parameters.Add("@EmpresaCab5", DbType.String).Value = SQLserv_dr["Linha5"].ToString();
                    SQLliteconfig.Parameters.Add("@EmpresaCab6", DbType.String).Value = SQLserv_dr["Linha6"].ToString();
                    SQLliteconfig.Parameters.Add("@EmpresaCab7", DbType.String).Value = SQLserv_dr["Linha7"].ToString();
                    SQLliteconfig.Parameters.Add("@EliminaRecibos", DbType.String).Value = SQLserv_dr["ZerarProduto"].ToString();
                    SQLliteconfig.Parameters.Add("@AlteraNumerosRecibos", DbType.String).Value = "N";
                    SQLliteconfig.Parameters.Add("@UltimaImportacao", DbType.String).Value = "";
                    SQLliteconfig.Parameters.Add("@UltimaExportacao", DbType.String).Value = "";
                    SQLliteconfig.Parameters.Add("@Comando", DbType.String).Value = VendedorCod;
                    SQLliteconfig.ExecuteNonQuery();
                    MainMod.Config_DecimaisGeral = MainMod.drint(SQLserv_dr["DecimaisGeral"]);
                    MainMod.Config_DecimaisPreco = MainMod.drint(SQLserv_dr["DecimaisPreco"]);
                    MainMod.Config_DecimaisQuantidade = MainMod.drint(SQLserv_dr["DecimaisQuantidade"]);
                    strCodArmazem = SQLserv_dr["Armazem"].ToString();
                }
                SQLserv_dr.Close();
                SQLserv_dr.Dispose();
                if (!foundUserConfig)
                {
                    sqlconnLocal.Close();
                    sqlconnLocal.Dispose();

                    SQLconn.Close();
                    SQLconn.Dispose();

                    try
                    {
                        File.Delete(path);
                    }
                    catch
                    {

                    }

                    return "exp_" + "Associated user settings not found";
                }
            }
            catch (Exception exe)
            {
                FechaLigacoes(sqlconnLocal, SQLconn, path);
                return "exp_" + exe.Message;
            }
            #endregion

            #region Popula "Clientes" - Filtro por "Grupos, Familias, SubFamilias, Situacao, UtilizadorCli"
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

            SqlCommand sqlserv_cmd2;

            SQLiteCommand SQLlitecliente;

            try
            {
                sqlserv_cmd2 = new SqlCommand();
                sqlserv_cmd2.Connection = sqlconnLocal;

                sqlserv_cmd2.Parameters.Add("@Contribuinte", SqlDbType.VarChar, 15).Value = ContCli;

                StringBuilder SQLServerConfig = new StringBuilder();
                SQLServerConfig.Append("Select  CLIE.Codigo, CLIE.Descricao, Deferencia, Morada, Local as Localidade, ");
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
                SQLServerConfig.AppendLine("Where TabSituacao.Movimenta=1 and CLIE.Contribuinte=@Contribuinte ");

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

                SQLlitecliente = new SQLiteCommand();
                SQLlitecliente.Connection = SQLconn;

                SQLlitecliente.Parameters.Add("@Codigo", DbType.String);
                SQLlitecliente.Parameters.Add("@Descricao", DbType.String);
                SQLlitecliente.Parameters.Add("@Deferencia", DbType.String);
                SQLlitecliente.Parameters.Add("@Morada", DbType.String);
                SQLlitecliente.Parameters.Add("@Localidade", DbType.String);
                SQLlitecliente.Parameters.Add("@CodigoPostal", DbType.String);
                SQLlitecliente.Parameters.Add("@Grupo", DbType.String);
                SQLlitecliente.Parameters.Add("@Familia", DbType.String);
                SQLlitecliente.Parameters.Add("@SubFamilia", DbType.String);
                SQLlitecliente.Parameters.Add("@Contribuinte", DbType.String);
                SQLlitecliente.Parameters.Add("@Situacao", DbType.String);
                SQLlitecliente.Parameters.Add("@Telefone", DbType.String);
                SQLlitecliente.Parameters.Add("@Telemovel", DbType.String);
                SQLlitecliente.Parameters.Add("@Fax", DbType.String);
                SQLlitecliente.Parameters.Add("@Email", DbType.String);
                SQLlitecliente.Parameters.Add("@LimiteCredito", DbType.Currency);
                SQLlitecliente.Parameters.Add("@Desconto1", DbType.Currency);
                SQLlitecliente.Parameters.Add("@Desconto2", DbType.Currency);
                SQLlitecliente.Parameters.Add("@Desconto3", DbType.Currency);
                SQLlitecliente.Parameters.Add("@Precario", DbType.String);
                SQLlitecliente.Parameters.Add("@Saldo", DbType.Currency);
                SQLlitecliente.Parameters.Add("@DecValor", DbType.Int16);
                SQLlitecliente.Parameters.Add("@DecDesc", DbType.Int16);
                SQLlitecliente.Parameters.Add("@DecIva", DbType.Int16);
                SQLlitecliente.Parameters.Add("@DecMerLin", DbType.Int16);
                SQLlitecliente.Parameters.Add("@DecDescLin", DbType.Int16);
                SQLlitecliente.Parameters.Add("@DecIvaLin", DbType.Int16);
                SQLlitecliente.Parameters.Add("@DecMerGeral", DbType.Int16);
                SQLlitecliente.Parameters.Add("@DecDescGeral", DbType.Int16);
                SQLlitecliente.Parameters.Add("@DecIvaGeral", DbType.Int16);
                SQLlitecliente.Parameters.Add("@DecTotalGeral", DbType.Int16);
                SQLlitecliente.Parameters.Add("@ArreValor", DbType.Int16);
                SQLlitecliente.Parameters.Add("@ArreDesc", DbType.Int16);
                SQLlitecliente.Parameters.Add("@ArreIva", DbType.Int16);
                SQLlitecliente.Parameters.Add("@ArreMerLin", DbType.Int16);
                SQLlitecliente.Parameters.Add("@ArreDescLin", DbType.Int16);
                SQLlitecliente.Parameters.Add("@ArreIvaLin", DbType.Int16);
                SQLlitecliente.Parameters.Add("@ArreMerGeral", DbType.Int16);
                SQLlitecliente.Parameters.Add("@ArreDescGeral", DbType.Int16);
                SQLlitecliente.Parameters.Add("@ArreIvaGeral", DbType.Int16);
                SQLlitecliente.Parameters.Add("@ArreTotalGeral", DbType.Int16);
                SQLlitecliente.Parameters.Add("@FormulaIVA", DbType.Int16);

                StringBuilder SQLCommand = new StringBuilder();
                SQLCommand.Append("Insert into Clientes (Codigo,Descricao,Deferencia,Morada,Localidade,CodigoPostal,Grupo,Familia,SubFamilia,");
                SQLCommand.Append("Contribuinte,Situacao,Telefone,Telemovel,Fax,Email,");
                SQLCommand.Append("LimiteCredito,Desconto1,Desconto2,Desconto3,Precario,Saldo, ");
                SQLCommand.Append("DecValor, DecDesc, DecIva, DecMerLin, DecDescLin, DecIvaLin, DecMerGeral, ");
                SQLCommand.Append("DecDescGeral, DecIvaGeral, DecTotalGeral, ArreValor, ArreDesc, ArreIva, ");
                SQLCommand.Append("ArreMerLin, ArreDescLin, ArreIvaLin, ArreMerGeral, ArreDescGeral, ArreIvaGeral, ");
                SQLCommand.Append("ArreTotalGeral, FormulaIVA)");
                SQLCommand.Append("Values (@Codigo,@Descricao,@Deferencia,@Morada,@Localidade,@CodigoPostal,@Grupo,@Familia,@SubFamilia,");
                SQLCommand.Append("@Contribuinte,@Situacao,@Telefone,@Telemovel,@Fax,@Email,");
                SQLCommand.Append("@LimiteCredito,@Desconto1,@Desconto2,@Desconto3,@Precario,@Saldo, ");
                SQLCommand.Append("@DecValor, @DecDesc, @DecIva, @DecMerLin, @DecDescLin, @DecIvaLin, @DecMerGeral, ");
                SQLCommand.Append("@DecDescGeral, @DecIvaGeral, @DecTotalGeral, @ArreValor, @ArreDesc, @ArreIva, ");
                SQLCommand.Append("@ArreMerLin, @ArreDescLin, @ArreIvaLin, @ArreMerGeral, @ArreDescGeral, @ArreIvaGeral, ");
                SQLCommand.Append("@ArreTotalGeral, @FormulaIVA)");
                SQLlitecliente.CommandText = SQLCommand.ToString();

                SqlDataReader sqldr = sqlserv_cmd2.ExecuteReader();

                while (sqldr.Read())
                {
                    SQLlitecliente.Parameters["@Codigo"].Value = sqldr["codigo"].ToString();
                    SQLlitecliente.Parameters["@Descricao"].Value = sqldr["descricao"].ToString();
                    SQLlitecliente.Parameters["@Deferencia"].Value = sqldr["Deferencia"].ToString();
                    SQLlitecliente.Parameters["@Morada"].Value = sqldr["Morada"].ToString();
                    SQLlitecliente.Parameters["@Localidade"].Value = sqldr["Localidade"].ToString();
                    SQLlitecliente.Parameters["@CodigoPostal"].Value = sqldr["CodigoPostal"].ToString();

                    SQLlitecliente.Parameters["@Grupo"].Value = sqldr["Grupo"].ToString();
                    SQLlitecliente.Parameters["@Familia"].Value = sqldr["Familia"].ToString();
                    SQLlitecliente.Parameters["@SubFamilia"].Value = sqldr["SubFamilia"].ToString();
                    SQLlitecliente.Parameters["@Contribuinte"].Value = sqldr["Contribuinte"].ToString();
                    SQLlitecliente.Parameters["@Situacao"].Value = sqldr["Situacao"].ToString();
                    SQLlitecliente.Parameters["@Telefone"].Value = sqldr["Telefone"].ToString();
                    SQLlitecliente.Parameters["@Telemovel"].Value = sqldr["Telemovel"].ToString();
                    SQLlitecliente.Parameters["@Fax"].Value = sqldr["Fax"].ToString();
                    SQLlitecliente.Parameters["@Email"].Value = sqldr["Email"].ToString();


                    SQLlitecliente.Parameters["@LimiteCredito"].Value = sqldr["LimiteCredito"].ToString();
                    SQLlitecliente.Parameters["@Desconto1"].Value = MainMod.drdecimal(sqldr["Desconto1"]);
                    SQLlitecliente.Parameters["@Desconto2"].Value = MainMod.drdecimal(sqldr["Desconto2"]);
                    SQLlitecliente.Parameters["@Desconto3"].Value = MainMod.drdecimal(sqldr["Desconto3"]);

                    SQLlitecliente.Parameters["@Precario"].Value = sqldr["PrecoStock"].ToString();
                    SQLlitecliente.Parameters["@Saldo"].Value = 0;

                    SQLlitecliente.Parameters["@DecValor"].Value = MainMod.drint(sqldr["DecValor"]);
                    SQLlitecliente.Parameters["@DecDesc"].Value = MainMod.drint(sqldr["DecDesc"]);
                    SQLlitecliente.Parameters["@DecIva"].Value = MainMod.drint(sqldr["DecIva"]);
                    SQLlitecliente.Parameters["@DecMerLin"].Value = MainMod.drint(sqldr["DecMerLin"]);
                    SQLlitecliente.Parameters["@DecDescLin"].Value = MainMod.drint(sqldr["DecDescLin"]);
                    SQLlitecliente.Parameters["@DecIvaLin"].Value = MainMod.drint(sqldr["DecIvaLin"]);
                    SQLlitecliente.Parameters["@DecMerGeral"].Value = MainMod.drint(sqldr["DecMerGeral"]);
                    SQLlitecliente.Parameters["@DecDescGeral"].Value = MainMod.drint(sqldr["DecDescGeral"]);
                    SQLlitecliente.Parameters["@DecIvaGeral"].Value = MainMod.drint(sqldr["DecIvaGeral"]);
                    SQLlitecliente.Parameters["@DecTotalGeral"].Value = MainMod.drint(sqldr["DecTotalGeral"]);
                    SQLlitecliente.Parameters["@ArreValor"].Value = MainMod.drint(sqldr["ArreValor"]);
                    SQLlitecliente.Parameters["@ArreDesc"].Value = MainMod.drint(sqldr["ArreDesc"]);
                    SQLlitecliente.Parameters["@ArreIva"].Value = MainMod.drint(sqldr["ArreIva"]);
                    SQLlitecliente.Parameters["@ArreMerLin"].Value = MainMod.drint(sqldr["ArreMerLin"]);
                    SQLlitecliente.Parameters["@ArreDescLin"].Value = MainMod.drint(sqldr["ArreDescLin"]);
                    SQLlitecliente.Parameters["@ArreIvaLin"].Value = MainMod.drint(sqldr["ArreIvaLin"]);
                    SQLlitecliente.Parameters["@ArreMerGeral"].Value = MainMod.drint(sqldr["ArreMerGeral"]);
                    SQLlitecliente.Parameters["@ArreDescGeral"].Value = MainMod.drint(sqldr["ArreDescGeral"]);
                    SQLlitecliente.Parameters["@ArreIvaGeral"].Value = MainMod.drint(sqldr["ArreIvaGeral"]);
                    SQLlitecliente.Parameters["@ArreTotalGeral"].Value = MainMod.drint(sqldr["ArreTotalGeral"]);
                    SQLlitecliente.Parameters["@FormulaIVA"].Value = MainMod.drint(sqldr["FormulaIVA"]);

                    SQLlitecliente.ExecuteNonQuery();
                }

                sqldr.Close();
                sqldr.Dispose();
            }
            catch (Exception exe)
            {
                FechaLigacoes(sqlconnLocal, SQLconn, path);
                return "exp_" + exe.Message;
            }

            #endregion

            #region Popula "Produtos" - Filtro por "GrupoPro, FamiliaPro, SubFamiliaPro, SituacaoPro, UtilizadorPro"
            string codigopro, desPro, ivaincluido;
            decimal taxaiva, preco1, preco2, preco3, preco4, preco5, preco6, preco7;
            try
            {

                sqlserv_cmd2 = new SqlCommand();
                sqlserv_cmd2.Connection = sqlconnLocal;
                sqlserv_cmd2.Parameters.Add("@AnoCalculo", SqlDbType.VarChar, 4).Value = strAnoCalculo;

                StringBuilder SQLServerConfig = new StringBuilder();
                SQLServerConfig.Append("Select PRDT.Codigo, PRDT.Descricao, TabSituacao.Movimenta as Situacao, ");
                SQLServerConfig.AppendLine("Grupo + ' ' + TabGrupoPro.Descricao as Grupo,Familia + ' ' + TabFamPro.Descricao as Familia ,Subfamilia + ' ' + TabSubFamPro.Descricao as SubFamilia, ");
                SQLServerConfig.AppendLine("UnidadeVenda as Unidade, TabIva.Incluido as  IvaIncluido, ");
                SQLServerConfig.AppendLine("TabIva.Taxa as TaxaIva , ");
                SQLServerConfig.AppendLine("PrecoVenda1, PrecoVenda2 ,PrecoVenda3 ,PrecoVenda4 ,PrecoVenda5 ,PrecoVenda6 ,PrecoVenda7,");
                SQLServerConfig.AppendLine("DescontoVenda1,DescontoVenda2,DescontoVenda3, ");
                SQLServerConfig.AppendLine("PRDT.Lote, PRDT.QtyConverteEtiquetas, 0 as UltPrecoCompra ,0 as UltPrecoCusto ,0 as PrecoMedioCusto, ");
                SQLServerConfig.AppendLine("((Select IsNull(Sum(QuantNormal),0) from MovProduto With (NoLock) where MovProduto.Codigo=PRDT.Codigo ");
                SQLServerConfig.AppendLine("and (MovProduto.AfectaSTK='E+' or MovProduto.AfectaSTK='S-') and Ano>=@AnoCalculo )- ");
                SQLServerConfig.AppendLine("(Select IsNull(Sum(QuantNormal),0) from MovProduto With (NoLock) where MovProduto.Codigo=PRDT.Codigo ");
                SQLServerConfig.AppendLine("and (MovProduto.AfectaSTK='S+' or MovProduto.AfectaSTK='E-') ");
                SQLServerConfig.AppendLine("and Ano>=@AnoCalculo)) as Existencia ");
                SQLServerConfig.AppendLine(",ValorImposto=IsNull(PRDT.ValorImposto,0), ");
                SQLServerConfig.AppendLine("PRDT.IvaTabVenda, MImagem=0x ");
                SQLServerConfig.AppendLine("From Produtos as PRDT With (NoLock) ");
                SQLServerConfig.AppendLine("inner join TabSituacao on TabSituacao.Codigo=PRDT.Situacao ");
                SQLServerConfig.AppendLine("inner join TabIva on TabIva.Codigo=PRDT.IvaTabVenda ");
                SQLServerConfig.AppendLine("inner join TabGrupoPro on TabGrupoPro.Codigo=PRDT.Grupo ");
                SQLServerConfig.AppendLine("inner join TabFamPro on TabFamPro.Codigo=PRDT.Familia ");
                SQLServerConfig.AppendLine("inner join TabSubFamPro on TabSubFamPro.Codigo=PRDT.SubFamilia  ");
                SQLServerConfig.AppendLine("Where tabsituacao.Movimenta = 1");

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

                SQLlitecliente = new SQLiteCommand();
                SQLlitecliente.Connection = SQLconn;

                SQLlitecliente.Parameters.Add("@Codigo", DbType.String);
                SQLlitecliente.Parameters.Add("@Descricao", DbType.String);
                SQLlitecliente.Parameters.Add("@Situacao", DbType.String);
                SQLlitecliente.Parameters.Add("@Unidade", DbType.String);
                SQLlitecliente.Parameters.Add("@IvaIncluido", DbType.String);
                SQLlitecliente.Parameters.Add("@Grupo", DbType.String);
                SQLlitecliente.Parameters.Add("@Familia", DbType.String);
                SQLlitecliente.Parameters.Add("@SubFamilia", DbType.String);
                SQLlitecliente.Parameters.Add("@TaxaIva", DbType.Currency);
                SQLlitecliente.Parameters.Add("@PrecoVenda1", DbType.Currency);
                SQLlitecliente.Parameters.Add("@PrecoVenda2", DbType.Currency);
                SQLlitecliente.Parameters.Add("@PrecoVenda3", DbType.Currency);
                SQLlitecliente.Parameters.Add("@PrecoVenda4", DbType.Currency);
                SQLlitecliente.Parameters.Add("@PrecoVenda5", DbType.Currency);
                SQLlitecliente.Parameters.Add("@PrecoVenda6", DbType.Currency);
                SQLlitecliente.Parameters.Add("@PrecoVenda7", DbType.Currency);
                SQLlitecliente.Parameters.Add("@UltPrecoCusto", DbType.Currency);
                SQLlitecliente.Parameters.Add("@UltPrecoCompra", DbType.Currency);
                SQLlitecliente.Parameters.Add("@PrecoMedioCusto", DbType.Currency);
                SQLlitecliente.Parameters.Add("@Desconto1", DbType.Currency);
                SQLlitecliente.Parameters.Add("@Desconto2", DbType.Currency);
                SQLlitecliente.Parameters.Add("@Desconto3", DbType.Currency);
                SQLlitecliente.Parameters.Add("@Lote", DbType.String);
                SQLlitecliente.Parameters.Add("@Existencia", DbType.Currency);
                SQLlitecliente.Parameters.Add("@QtyConverteEtiquetas", DbType.Currency);
                SQLlitecliente.Parameters.Add("@ValorImposto", DbType.Currency);
                SQLlitecliente.Parameters.Add("@ParaCriar", DbType.Int16);

                StringBuilder SQLCommand = new StringBuilder();
                SQLCommand.Append("Insert into Produtos (Codigo,Descricao,Situacao,Unidade,IvaIncluido,TaxaIva,Grupo,Familia,Subfamilia,");
                SQLCommand.Append("PrecoVenda1,PrecoVenda2,PrecoVenda3,PrecoVenda4,PrecoVenda5,PrecoVenda6,PrecoVenda7,Desconto1,Desconto2,Desconto3,");
                SQLCommand.Append("Lote,Existencia,QtyConverteEtiquetas,UltPrecoCusto,UltPrecoCompra,PrecoMedioCusto,ValorImposto, ParaCriar)");
                SQLCommand.Append(" Values (");
                SQLCommand.Append("@Codigo,@Descricao,@Situacao,@Unidade,@IvaIncluido,@TaxaIva,@Grupo,@Familia,@SubFamilia,@PrecoVenda1,");
                SQLCommand.Append("@PrecoVenda2,@PrecoVenda3,@PrecoVenda4,@PrecoVenda5,@PrecoVenda6,@PrecoVenda7,@Desconto1,@Desconto2,@Desconto3,");
                SQLCommand.Append("@Lote,@Existencia,@QtyConverteEtiquetas,@UltPrecoCusto,@UltPrecoCompra,@PrecoMedioCusto,@ValorImposto, @ParaCriar)");

                SQLlitecliente.CommandText = SQLCommand.ToString();

                SqlDataReader sqldr = sqlserv_cmd2.ExecuteReader();

                while (sqldr.Read())
                {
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

                    SQLlitecliente.Parameters["@Codigo"].Value = codigopro;
                    SQLlitecliente.Parameters["@Descricao"].Value = desPro;
                    SQLlitecliente.Parameters["@Situacao"].Value = sqldr["Situacao"];
                    SQLlitecliente.Parameters["@Unidade"].Value = sqldr["Unidade"];
                    SQLlitecliente.Parameters["@IvaIncluido"].Value = sqldr["IvaIncluido"];
                    SQLlitecliente.Parameters["@Grupo"].Value = sqldr["Grupo"];
                    SQLlitecliente.Parameters["@Familia"].Value = sqldr["Familia"];
                    SQLlitecliente.Parameters["@SubFamilia"].Value = sqldr["SubFamilia"];
                    SQLlitecliente.Parameters["@TaxaIva"].Value = sqldr["TaxaIva"];

                    SQLlitecliente.Parameters["@PrecoVenda1"].Value = MainMod.ArredondaVal(preco1, MainMod.Config_DecimaisPreco, 1);
                    SQLlitecliente.Parameters["@PrecoVenda2"].Value = MainMod.ArredondaVal(preco2, MainMod.Config_DecimaisPreco, 1);
                    SQLlitecliente.Parameters["@PrecoVenda3"].Value = MainMod.ArredondaVal(preco3, MainMod.Config_DecimaisPreco, 1);
                    SQLlitecliente.Parameters["@PrecoVenda4"].Value = MainMod.ArredondaVal(preco4, MainMod.Config_DecimaisPreco, 1);
                    SQLlitecliente.Parameters["@PrecoVenda5"].Value = MainMod.ArredondaVal(preco5, MainMod.Config_DecimaisPreco, 1);
                    SQLlitecliente.Parameters["@PrecoVenda6"].Value = MainMod.ArredondaVal(preco6, MainMod.Config_DecimaisPreco, 1);
                    SQLlitecliente.Parameters["@PrecoVenda7"].Value = MainMod.ArredondaVal(preco7, MainMod.Config_DecimaisPreco, 1);
                    SQLlitecliente.Parameters["@UltPrecoCusto"].Value = MainMod.drdecimal(sqldr["UltPrecoCusto"]);
                    SQLlitecliente.Parameters["@UltPrecoCompra"].Value = MainMod.drdecimal(sqldr["UltPrecoCompra"]);
                    SQLlitecliente.Parameters["@PrecoMedioCusto"].Value = MainMod.drdecimal(sqldr["PrecoMedioCusto"]);
                    SQLlitecliente.Parameters["@Desconto1"].Value = sqldr["DescontoVenda1"];
                    SQLlitecliente.Parameters["@Desconto2"].Value = sqldr["DescontoVenda2"];
                    SQLlitecliente.Parameters["@Desconto3"].Value = sqldr["DescontoVenda3"];
                    SQLlitecliente.Parameters["@Lote"].Value = sqldr["Lote"];
                    SQLlitecliente.Parameters["@Existencia"].Value = MainMod.drdecimal(sqldr["Existencia"]);
                    SQLlitecliente.Parameters["@QtyConverteEtiquetas"].Value = sqldr["QtyConverteEtiquetas"];
                    SQLlitecliente.Parameters["@ValorImposto"].Value = sqldr["ValorImposto"];
                    SQLlitecliente.Parameters["@ParaCriar"].Value = 0;
                    SQLlitecliente.ExecuteNonQuery();
                }

                sqldr.Close();
                sqldr.Dispose();

            }
            catch (Exception exe)
            {
                FechaLigacoes(sqlconnLocal, SQLconn, path);
                return "exp_" + exe.Message;
            }
            #endregion

            #region Popula "TabDescontos" - 
            try
            {
                sqlserv_cmd2 = new SqlCommand();
                sqlserv_cmd2.Connection = sqlconnLocal;
                sqlserv_cmd2.Parameters.Add("@Contribuinte", SqlDbType.VarChar, 15).Value = ContCli;
                sqlserv_cmd2.Parameters.Add("@Armazem", SqlDbType.Text).Value = string.Format("%{0}%", strCodArmazem);
                sqlserv_cmd2.Parameters.Add("@ArmSelect", SqlDbType.VarChar, 3).Value = strCodArmazem;

                StringBuilder SQLserver = new StringBuilder();

                SQLserver.Append("Select Cliente,Produto,@ArmSelect as Armazem, DataInicial,DataFinal,PrecoDesc, ");
                SQLserver.AppendLine("PrecoDigit,Desc1Digit,Desc2Digit,Desc3Digit,DescCli,DescPro,PrecoPro  ");
                SQLserver.AppendLine("From TabDescontos ");
                SQLserver.AppendLine("Inner Join Produtos on (Produtos.Codigo=TabDescontos.Produto) ");
                SQLserver.AppendLine("Inner Join Clientes on (Clientes.Codigo = TabDescontos.Cliente and  Clientes.Contribuinte = @Contribuinte )  ");
                SQLserver.AppendLine("where TabDescontos.Armazem LIKE @armazem ");
                SQLserver.AppendLine("and DataFinal>=convert(varchar (4), year(getdate())) + '-' + right( '0'+ convert(varchar (2), month(getDate())),2) + '-' + right( '0'+ convert(varchar (2), day(getDate())),2) ");
                SQLserver.AppendLine("union ");
                SQLserver.AppendLine("Select Cliente,Produto, @ArmSelect as Armazem, DataInicial,DataFinal,PrecoDesc, ");
                SQLserver.AppendLine("PrecoDigit,Desc1Digit,Desc2Digit,Desc3Digit,DescCli,DescPro,PrecoPro  ");
                SQLserver.AppendLine("From TabDescontos ");
                SQLserver.AppendLine("Inner Join Produtos on (Produtos.Codigo=TabDescontos.Produto) ");
                SQLserver.AppendLine("Inner Join Clientes on (Clientes.Codigo = TabDescontos.Cliente and  Clientes.Contribuinte = @Contribuinte )  ");
                SQLserver.AppendLine("where TabDescontos.Armazem LIKE @armazem and (DataInicial='' or DataFinal='') ");

                sqlserv_cmd2.CommandText = SQLserver.ToString();

                SQLlitecliente = new SQLiteCommand();
                SQLlitecliente.Connection = SQLconn;
                SQLlitecliente.Parameters.Add("@Cliente", DbType.String);
                SQLlitecliente.Parameters.Add("@Produto", DbType.String);
                SQLlitecliente.Parameters.Add("@Armazem", DbType.String);
                SQLlitecliente.Parameters.Add("@DataInicial", DbType.String);
                SQLlitecliente.Parameters.Add("@DataFinal", DbType.String);
                SQLlitecliente.Parameters.Add("@PrecoDesc", DbType.String);
                SQLlitecliente.Parameters.Add("@PrecoDigit", DbType.Currency);
                SQLlitecliente.Parameters.Add("@Desc1Digit", DbType.Currency);
                SQLlitecliente.Parameters.Add("@Desc2Digit", DbType.Currency);
                SQLlitecliente.Parameters.Add("@Desc3Digit", DbType.Currency);
                SQLlitecliente.Parameters.Add("@DescCli", DbType.String);
                SQLlitecliente.Parameters.Add("@DescPro", DbType.String);
                SQLlitecliente.Parameters.Add("@PrecoPro", DbType.String);


                StringBuilder SQLCommand = new StringBuilder();
                SQLCommand.Append("Insert into TabDescontos (Cliente,Produto,Armazem,DataInicial,DataFinal,PrecoDesc,PrecoDigit,Desc1Digit,Desc2Digit,Desc3Digit,DescCli,DescPro,PrecoPro)");
                SQLCommand.Append(" Values (@Cliente,@Produto,@Armazem,@DataInicial,@DataFinal,@PrecoDesc,@PrecoDigit,@Desc1Digit,@Desc2Digit,@Desc3Digit,@DescCli,@DescPro,@PrecoPro)");

                SQLlitecliente.CommandText = SQLCommand.ToString();

                SqlDataReader sqldr = sqlserv_cmd2.ExecuteReader();
                while (sqldr.Read())
                {
                    SQLlitecliente.Parameters["@Cliente"].Value = sqldr["Cliente"].ToString();
                    SQLlitecliente.Parameters["@Produto"].Value = sqldr["Produto"].ToString();
                    SQLlitecliente.Parameters["@Armazem"].Value = sqldr["Armazem"].ToString();
                    SQLlitecliente.Parameters["@DataInicial"].Value = sqldr["DataInicial"].ToString();
                    SQLlitecliente.Parameters["@DataFinal"].Value = sqldr["DataFinal"].ToString();
                    SQLlitecliente.Parameters["@PrecoDesc"].Value = sqldr["PrecoDesc"].ToString();
                    SQLlitecliente.Parameters["@PrecoDigit"].Value = MainMod.drdecimal(sqldr["PrecoDigit"]);
                    SQLlitecliente.Parameters["@Desc1Digit"].Value = MainMod.drdecimal(sqldr["Desc1Digit"]);
                    SQLlitecliente.Parameters["@Desc2Digit"].Value = MainMod.drdecimal(sqldr["Desc2Digit"]);
                    SQLlitecliente.Parameters["@Desc3Digit"].Value = MainMod.drdecimal(sqldr["Desc3Digit"]);
                    SQLlitecliente.Parameters["@DescCli"].Value = sqldr["DescCli"].ToString();
                    SQLlitecliente.Parameters["@DescPro"].Value = sqldr["DescPro"].ToString();
                    SQLlitecliente.Parameters["@PrecoPro"].Value = sqldr["PrecoPro"].ToString();

                    SQLlitecliente.ExecuteNonQuery();
                }
                sqldr.Close();
                sqldr.Dispose();
            }
            catch (Exception exe)
            {
                FechaLigacoes(sqlconnLocal, SQLconn, path);
                return "exp_" + exe.Message;
            }

            #endregion

            #region Popula "TabBonus"
            List<string> LBoNU = new List<string>();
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

                SQLlitecliente = new SQLiteCommand();
                SQLlitecliente.Connection = SQLconn;

                SQLlitecliente.Parameters.Add("@Codigo", DbType.String);
                SQLlitecliente.Parameters.Add("@Cliente", DbType.String);
                SQLlitecliente.Parameters.Add("@Produto", DbType.String);
                SQLlitecliente.Parameters.Add("@Armazem", DbType.String);
                SQLlitecliente.Parameters.Add("@DataInicial", DbType.String);
                SQLlitecliente.Parameters.Add("@DataFinal", DbType.String);
                SQLlitecliente.Parameters.Add("@FormulaAcumulativa", DbType.String);
                SQLlitecliente.Parameters.Add("@FormulaPatamar", DbType.String);

                StringBuilder SQLCommand = new StringBuilder();
                SQLCommand.Append("Insert into Bonus (Codigo,Cliente,Produto,Armazem,DataInicial,DataFinal,FormulaAcumulativa,FormulaPatamar)");
                SQLCommand.Append(" Values (@Codigo,@Cliente,@Produto,@Armazem,@DataInicial,@DataFinal,@FormulaAcumulativa,@FormulaPatamar)");
                SQLlitecliente.CommandText = SQLCommand.ToString();

                SqlDataReader sqldr = sqlserv_cmd2.ExecuteReader();

                while (sqldr.Read())
                {
                    SQLlitecliente.Parameters["@Codigo"].Value = sqldr["codigo"].ToString();
                    SQLlitecliente.Parameters["@Cliente"].Value = sqldr["Cliente"].ToString();
                    SQLlitecliente.Parameters["@Produto"].Value = sqldr["produto"].ToString();
                    SQLlitecliente.Parameters["@Armazem"].Value = sqldr["armazem"].ToString();
                    SQLlitecliente.Parameters["@DataInicial"].Value = sqldr["datainicial"].ToString();
                    SQLlitecliente.Parameters["@DataFinal"].Value = sqldr["datafinal"];
                    SQLlitecliente.Parameters["@FormulaAcumulativa"].Value = sqldr["FormulaAcumulativa"];
                    SQLlitecliente.Parameters["@FormulaPatamar"].Value = sqldr["FormulaPatamar"];

                    SQLlitecliente.CommandText = SQLCommand.ToString();
                    SQLlitecliente.ExecuteNonQuery();
                    LBoNU.Add(sqldr["codigo"].ToString());
                }

                sqldr.Close();
                sqldr.Dispose();

            }
            catch (Exception exe)
            {
                FechaLigacoes(sqlconnLocal, SQLconn, path);
                return "exp_" + exe.Message;
            }

            //Popula "TabBonusPatamares"
            /*
             * Enviar apenas os bonus que foram inseridos em cima
             */
            foreach (string RBoNU in LBoNU)
            {
                string strCodigo = RBoNU;
                try
                {

                    sqlserv_cmd2 = new SqlCommand();
                    sqlserv_cmd2.Connection = sqlconnLocal;
                    sqlserv_cmd2.Parameters.Add("@Codigo", SqlDbType.VarChar, 15).Value = strCodigo;

                    StringBuilder SQLserv = new StringBuilder();
                    SQLserv.Append("Select TabBonusPatamares.Codigo,TabBonusPatamares.LimiteMinimo,TabBonusPatamares.LimiteMaximo,TabBonusPatamares.BonusQuantidade  ");
                    SQLserv.AppendLine("From TabBonusPatamares ");
                    SQLserv.AppendLine("Where Codigo=@Codigo");

                    sqlserv_cmd2.CommandText = SQLserv.ToString();

                    SQLlitecliente = new SQLiteCommand();
                    SQLlitecliente.Connection = SQLconn;
                    SQLlitecliente.Parameters.Add("@Codigo", DbType.String);
                    SQLlitecliente.Parameters.Add("@LimiteMinimo", DbType.Currency);
                    SQLlitecliente.Parameters.Add("@LimiteMaximo", DbType.Currency);
                    SQLlitecliente.Parameters.Add("@BonusQuantidade", DbType.Currency);

                    StringBuilder SQLCommand = new StringBuilder();
                    SQLCommand.Append("Insert into BonusPatamares (Codigo,LimiteMinimo,LimiteMaximo,BonusQuantidade)");
                    SQLCommand.Append(" Values (@Codigo,@LimiteMinimo,@LimiteMaximo,@BonusQuantidade)");

                    SQLlitecliente.CommandText = SQLCommand.ToString();

                    SqlDataReader sqldr = sqlserv_cmd2.ExecuteReader();

                    while (sqldr.Read())
                    {
                        SQLlitecliente.Parameters["@Codigo"].Value = sqldr["codigo"].ToString();
                        SQLlitecliente.Parameters["@LimiteMinimo"].Value = MainMod.drdecimal(sqldr["limiteminimo"]);
                        SQLlitecliente.Parameters["@LimiteMaximo"].Value = MainMod.drdecimal(sqldr["limitemaximo"]);
                        SQLlitecliente.Parameters["@BonusQuantidade"].Value = MainMod.drdecimal(sqldr["bonusquantidade"]);
                        SQLlitecliente.ExecuteNonQuery();
                    }
                    sqldr.Close();
                    sqldr.Dispose();
                }

                catch (Exception exe)
                {
                    FechaLigacoes(sqlconnLocal, SQLconn, path);
                    return "exp_" + exe.Message;
                }
            }
            #endregion

            sqlconnLocal.Close();
            sqlconnLocal.Dispose();
            SQLcmd.CommandText = "PRAGMA synchronous = 1";
            SQLcmd.ExecuteNonQuery();
            SQLconn.Close();
            SQLconn.Dispose();

            #region File2String
            FileStream dbFile = File.Open(path, FileMode.Open);
            byte[] bytes = new byte[dbFile.Length];
            dbFile.Read(bytes, 0, (int)dbFile.Length);
            dbFile.Close();
            RetString = Convert.ToBase64String(bytes);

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

        private static void FechaLigacoes(SqlConnection sqlconn, SQLiteConnection liteconn, string path)
        {
            sqlconn.Close();
            sqlconn.Dispose();
            liteconn.Close();
            liteconn.Dispose();
            try
            {
                File.Delete(path);
            }
            catch
            {
            }
        }
    }
}
