using System;
using System.IO;
using System.Data;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.Diagnostics;
using System.Text;
using System.Security.Principal;

namespace AldeRel {
    public partial class AldeRel : EN_IAndroidImport
    {
        public string MobVetSQLToDevice(string pp, string Vendedor, string cecnVend, string s, string db, string u, string p) {
            string b = "";
            bool bulk = false;
            SqlConnection cnn = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            try {
                cnn.Open();
            } catch (Exception Ex) {
                return "exp_" + String.Format("{0}", Ex.Message); ;
            }
            if (LockVendedor(cnn, db, Vendedor, false) == false) {
                cnn.Close();
                cnn.Dispose();
                return "exp_This seller is using the transfer service.\r\nCan't import";
            }
            DateTime dtStart = DateTime.Now;
            string databaseName = "";
            string cDatabase = CriaDatabaseMobilVet(Vendedor, s, db, ref databaseName);
            SqlConnection cnnSql = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            SQLiteConnection cnnSq = new SQLiteConnection(cDatabase);
            DateTime dtQueryStart = DateTime.Now;
            cnnSql.Open();
            cnnSq.Open();
            //Optimização
            SQLiteCommand cmdOpt = new SQLiteCommand(cnnSq);
            cmdOpt.CommandText = "PRAGMA journal_mode = OFF";
            cmdOpt.ExecuteNonQuery();
            cmdOpt.CommandText = "PRAGMA synchronous = 0";
            cmdOpt.ExecuteNonQuery();

            try {
            try {
                //SqlConnection
                SqlCommand tmpCmd = new SqlCommand();
                tmpCmd.Connection = cnnSql;
                tmpCmd.CommandText = "Delete from pda_config where vendedor=@v";
                tmpCmd.Parameters.Add("@v", SqlDbType.NChar, 2).Value = Vendedor;
                tmpCmd.ExecuteNonQuery();

                tmpCmd.CommandText = "Select COUNT(Name) from SysObjects Where xtype='u' and name='tabjobs'";
                int record_Count = 0;
                try {
                    record_Count = MainMod.drint(tmpCmd.ExecuteScalar());
                    if (record_Count != 0) {
                        tmpCmd.CommandText = string.Format("Select Count(NumRegisto) from TabJobs Where Vendedor=@Vendedor");
                        tmpCmd.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = Vendedor;
                        record_Count = MainMod.drint(tmpCmd.ExecuteScalar());
                    }
                } catch (Exception Ex) { }
                tmpCmd.Dispose();
                if (record_Count == 0 /* O select não detectou o registo na tabela TabJobs */) {
                    string jobName = string.Format("{0} - Export to PDA - (Vendedor {1})", db, Vendedor);
                    SqlConnection st = new SqlConnection(MainMod.ConnStrManual(s, "MSDB", u, p));
                    st.Open();
                    SqlCommand cmdjob = new SqlCommand();
                    cmdjob.Connection = st;
                    cmdjob.CommandText = "sp_start_job @job_name = @jobName";
                    cmdjob.Parameters.Add("@jobName", SqlDbType.NVarChar, 128).Value = jobName;
                    cmdjob.ExecuteNonQuery();
                    cmdjob.Dispose();
                    st.Close();
                    st.Dispose();
                } else {
                    string retorno = ExecuteJobSteps(s, db, u, p, Vendedor);
                    if (retorno.Trim().Length != 0) {
                        LockVendedor(cnn, db, Vendedor, true);
                        cnnSql.Close();
                        cnnSq.Close();
                        cnnSql.Dispose();
                        cnnSq.Dispose();
                        return retorno;
                    }
                }
            } catch (SqlException Exs) {
                LockVendedor(cnn, db, Vendedor, true);
                b = String.Format("exp_Ocorreu um erro!\n{0}", Exs.Message);
                cnnSql.Close();
                cnnSq.Close();
                cnnSql.Dispose();
                cnnSq.Dispose();
                return b;
            }
            SqlCommand cmdConfigSql;
            while (true) {
                cmdConfigSql = new SqlCommand();
                cmdConfigSql.Connection = cnnSql;
                cmdConfigSql.CommandText = "Select count(*) from pda_config with (nolock) where vendedor=@Vendedor";
                cmdConfigSql.Parameters.Add("@Vendedor", SqlDbType.VarChar).Value = Vendedor;
                int nRecordsConfig = (int)cmdConfigSql.ExecuteScalar();
                cmdConfigSql.Dispose();
                if (nRecordsConfig != 0) break;
                MainMod.Espera(2000);
            }
            cmdConfigSql.Parameters.Clear();
            cmdConfigSql.CommandText = String.Format(" create table [##PDA{0}{1}] ( NumRegisto numeric(18,0) identity (1,1) not null" +
                ",Datasys DateTime null CONSTRAINT [DF_{0}_datasys]  DEFAULT (getdate()) )", Vendedor.ToUpper().Replace("]", "]]"), db.ToUpper().Replace("]", "]]"));//grava a tabela global
            cmdConfigSql.ExecuteNonQuery();

            //Executa Codigo dos Servicos da Machine
            SqlCommand cmdPdaSChannel = new SqlCommand();
            SQLiteCommand cmdSql = new SQLiteCommand();
            int Seq = -1;
            long nrRecords = 0;
            string NewHash = "";

            SqlCommand tmpSqlCmd = new SqlCommand();
            tmpSqlCmd.Connection = cnnSql;
            tmpSqlCmd.CommandText = "Select Comando from PDA_Servico";
            SqlDataReader tmprecordServicos = tmpSqlCmd.ExecuteReader();
            if (tmprecordServicos.Read()) {
                NewHash = tmprecordServicos["Comando"].ToString();
            }
            tmprecordServicos.Close();
            tmprecordServicos.Dispose();
            tmpSqlCmd.Dispose();

            //Dados do Config
            nrRecords = 0;
            Seq++;
            cmdPdaSChannel = new SqlCommand();
            cmdPdaSChannel.Parameters.Clear();
            cmdPdaSChannel.Parameters.Add("@Vendedor", SqlDbType.VarChar).Value = Vendedor;
            cmdPdaSChannel.CommandText = "Select * from PDA_Config where vendedor=@Vendedor ";
            cmdPdaSChannel.Connection = cnnSql;
            cmdSql = new SQLiteCommand();
            cmdSql.Connection = cnnSq;
            cmdSql.CommandText = "Delete from Config";
            cmdSql.ExecuteNonQuery();
            SqlDataReader recordConfig = cmdPdaSChannel.ExecuteReader();
            while (recordConfig.Read()) {
                try {
                    cmdSql.Parameters.Clear();
                    StringBuilder sbb = new StringBuilder();
                    sbb.Append("Insert into Config (");
                    sbb.Append("NomeEmpresa,Armazem, ArmazemDescricao, Utilizador,VendedorNome,");
                    sbb.Append("TabDescontosMandaDataVazia,TipoPreco,Preco,TipoDesconto,Desconto1,Desconto2,Desconto3,");
                    sbb.Append("DecimaisPreco,DecimaisQuantidade,DecimaisGeral,Fornecedor_Contribuinte,Fornecedor_CodigoECN,");
                    sbb.Append("AlteraPrecos,AlteraDescontos,TipoRec,UltNumeroRec,TipoRec1,UltNumeroRec1,");
                    sbb.Append("MovimentaClientesBloqueados,EmpresaCab1,EmpresaCab2,EmpresaCab3,EmpresaCab4,EmpresaCab5,EmpresaCab6,");
                    sbb.Append("EmpresaCab7,PodeLancarZero,FornecedorDefault,ProdutoDefault,SubCentro,UltimaImportacao,");
                    sbb.Append("UltimaExportacao, Comando)");
                    sbb.Append(" Values (");
                    sbb.Append("@NomeEmpresa,@Armazem,@ArmazemDescricao, @Utilizador,@VendedorNome,");
                    sbb.Append("@TabDescontosMandaDataVazia,@TipoPreco,@Preco,@TipoDesconto,@Desconto1,@Desconto2,@Desconto3,");
                    sbb.Append("@DecimaisPreco,@DecimaisQuantidade,@DecimaisGeral,@Fornecedor_Contribuinte,@Fornecedor_CodigoECN,");
                    sbb.Append("@AlteraPrecos,@AlteraDescontos,@TipoRec,@UltNumeroRec,@TipoRec1,@UltNumeroRec1,");
                    sbb.Append("@MovimentaClientesBloqueados,@EmpresaCab1,@EmpresaCab2,@EmpresaCab3,@EmpresaCab4,@EmpresaCab5,@EmpresaCab6,");
                    sbb.Append("@EmpresaCab7,@PodeLancarZero,@FornecedorDefault,@ProdutoDefault,@SubCentro,@UltimaImportacao,");
                    sbb.Append("@UltimaExportacao, @Comando)");
                    cmdSql.CommandText = sbb.ToString();
                    cmdSql.Parameters.Add("@NomeEmpresa", DbType.String).Value = recordConfig["NomeEmpresa"];
                    cmdSql.Parameters.Add("@Armazem", DbType.String).Value = recordConfig["armazem"];
                    cmdSql.Parameters.Add("@ArmazemDescricao", DbType.String).Value = recordConfig["armazemDescricao"];
                    cmdSql.Parameters.Add("@Utilizador", DbType.String).Value = recordConfig["Utilizador"];
                    cmdSql.Parameters.Add("@VendedorNome", DbType.String).Value = recordConfig["VendedorDescricao"];
                    cmdSql.Parameters.Add("@TabDescontosMandaDataVazia", DbType.String, 1).Value = recordConfig["TabDescontosMandaDataVazia"];
                    cmdSql.Parameters.Add("@TipoPreco", DbType.String).Value = recordConfig["tipopreco"];
                    cmdSql.Parameters.Add("@Preco", DbType.String).Value = recordConfig["preco"];
                    cmdSql.Parameters.Add("@TipoDesconto", DbType.String).Value = recordConfig["tipodesconto"];
                    cmdSql.Parameters.Add("@Desconto1", DbType.String).Value = recordConfig["desconto1"];
                    cmdSql.Parameters.Add("@Desconto2", DbType.String).Value = recordConfig["desconto2"];
                    cmdSql.Parameters.Add("@Desconto3", DbType.String).Value = recordConfig["Desconto3"];
                    cmdSql.Parameters.Add("@DecimaisPreco", DbType.Int16).Value = recordConfig["DecimaisPreco"];
                    cmdSql.Parameters.Add("@DecimaisQuantidade", DbType.Int16).Value = recordConfig["DecimaisQuantidade"];
                    cmdSql.Parameters.Add("@DecimaisGeral", DbType.Int16).Value = recordConfig["DecimaisGeral"];
                    cmdSql.Parameters.Add("@Fornecedor_Contribuinte", DbType.String).Value = recordConfig["fornecedor_contribuinte"];
                    cmdSql.Parameters.Add("@Fornecedor_CodigoECN", DbType.String).Value = recordConfig["fornecedor_codigoecn"];
                    cmdSql.Parameters.Add("@AlteraPrecos", DbType.String).Value = recordConfig["AlteraPrecos"];
                    cmdSql.Parameters.Add("@AlteraDescontos", DbType.String).Value = recordConfig["AlteraDescontos"];
                    cmdSql.Parameters.Add("@TipoRec", DbType.String).Value = recordConfig["TipoRec"];
                    cmdSql.Parameters.Add("@UltNumeroRec", DbType.String).Value = recordConfig["UltNumeroRec"];
                    cmdSql.Parameters.Add("@TipoRec1", DbType.String).Value = recordConfig["TipoRec1"];
                    cmdSql.Parameters.Add("@UltNumeroRec1", DbType.String).Value = recordConfig["UltNumeroRec1"];
                    cmdSql.Parameters.Add("@MovimentaClientesBloqueados", DbType.String).Value = recordConfig["MovimentaClientesBloqueados"];
                    cmdSql.Parameters.Add("@EmpresaCab1", DbType.String).Value = recordConfig["Cabecalho1"];
                    cmdSql.Parameters.Add("@EmpresaCab2", DbType.String).Value = recordConfig["Cabecalho2"];
                    cmdSql.Parameters.Add("@EmpresaCab3", DbType.String).Value = recordConfig["Cabecalho3"];
                    cmdSql.Parameters.Add("@EmpresaCab4", DbType.String).Value = recordConfig["Cabecalho4"];
                    cmdSql.Parameters.Add("@EmpresaCab5", DbType.String).Value = recordConfig["Cabecalho5"];
                    cmdSql.Parameters.Add("@EmpresaCab6", DbType.String).Value = recordConfig["Cabecalho6"];
                    cmdSql.Parameters.Add("@EmpresaCab7", DbType.String).Value = recordConfig["Cabecalho7"];
                    cmdSql.Parameters.Add("@PodeLancarZero", DbType.String).Value = recordConfig["PermiteMovimentarPrecoVendaZero"];
                    cmdSql.Parameters.Add("@FornecedorDefault", DbType.String).Value = recordConfig["FornecedorDefault"];
                    cmdSql.Parameters.Add("@ProdutoDefault", DbType.String).Value = recordConfig["ProdutoDefault"];
                    cmdSql.Parameters.Add("@SubCentro", DbType.String).Value = recordConfig["SubCentro"];
                    cmdSql.Parameters.Add("@UltimaImportacao", DbType.String).Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    cmdSql.Parameters.Add("@UltimaExportacao", DbType.String).Value = "";
                    cmdSql.Parameters.Add("@Comando", DbType.String).Value = NewHash;
                    cmdSql.ExecuteNonQuery();
                    nrRecords++;
                    MainMod.Config_DecimaisPreco = MainMod.drint(recordConfig["DecimaisPreco"]);
                    MainMod.Config_DecimaisQuantidade = MainMod.drint(recordConfig["DecimaisQuantidade"]);
                    MainMod.Config_DecimaisGeral = MainMod.drint(recordConfig["DecimaisGeral"]);
                } catch (Exception excp2) {
                    b = String.Format("exp_Exception found.\nSettings table\n{0}", excp2.Message);
                    break;
                }
            }
            recordConfig.Close();

            //Clientes
            nrRecords = 0;
            cmdPdaSChannel.Parameters.Clear();
            cmdPdaSChannel.Parameters.Add("@Vendedor", SqlDbType.VarChar).Value = Vendedor;
            cmdPdaSChannel.CommandText = "Select * from PDA_Clientes where vendedor=@Vendedor order by Codigo";
            cmdPdaSChannel.Connection = cnnSql;
            cmdSql.Connection = cnnSq;
            cmdSql.CommandText = "Delete from Clientes";
            cmdSql.ExecuteNonQuery();
            cmdSql.Parameters.Clear();
            cmdSql.Parameters.Add("@Codigo", DbType.String);
            cmdSql.Parameters.Add("@Descricao", DbType.String);
            cmdSql.Parameters.Add("@Deferencia", DbType.String);
            cmdSql.Parameters.Add("@Morada", DbType.String);
            cmdSql.Parameters.Add("@Localidade", DbType.String);
            cmdSql.Parameters.Add("@CodigoPostal", DbType.String);
            cmdSql.Parameters.Add("@Grupo", DbType.String);
            cmdSql.Parameters.Add("@Familia", DbType.String);
            cmdSql.Parameters.Add("@SubFamilia", DbType.String);
            cmdSql.Parameters.Add("@Contribuinte", DbType.String);
            cmdSql.Parameters.Add("@Situacao", DbType.String);
            cmdSql.Parameters.Add("@Telefone", DbType.String);
            cmdSql.Parameters.Add("@Telemovel", DbType.String);
            cmdSql.Parameters.Add("@Fax", DbType.String);
            cmdSql.Parameters.Add("@Email", DbType.String);
            cmdSql.Parameters.Add("@LimiteCredito", DbType.Currency);
            cmdSql.Parameters.Add("@Desconto1", DbType.Currency);
            cmdSql.Parameters.Add("@Desconto2", DbType.Currency);
            cmdSql.Parameters.Add("@Desconto3", DbType.Currency);
            cmdSql.Parameters.Add("@Precario", DbType.String);
            cmdSql.Parameters.Add("@Saldo", DbType.Currency);
            cmdSql.Parameters.Add("@NumSercla", DbType.String);
            cmdSql.Parameters.Add("@DecValor", DbType.Int16);
            cmdSql.Parameters.Add("@DecDesc", DbType.Int16);
            cmdSql.Parameters.Add("@DecIva", DbType.Int16);
            cmdSql.Parameters.Add("@DecMerLin", DbType.Int16);
            cmdSql.Parameters.Add("@DecDescLin", DbType.Int16);
            cmdSql.Parameters.Add("@DecIvaLin", DbType.Int16);
            cmdSql.Parameters.Add("@DecMerGeral", DbType.Int16);
            cmdSql.Parameters.Add("@DecDescGeral", DbType.Int16);
            cmdSql.Parameters.Add("@DecIvaGeral", DbType.Int16);
            cmdSql.Parameters.Add("@DecTotalGeral", DbType.Int16);
            cmdSql.Parameters.Add("@ArreValor", DbType.Int16);
            cmdSql.Parameters.Add("@ArreDesc", DbType.Int16);
            cmdSql.Parameters.Add("@ArreIva", DbType.Int16);
            cmdSql.Parameters.Add("@ArreMerLin", DbType.Int16);
            cmdSql.Parameters.Add("@ArreDescLin", DbType.Int16);
            cmdSql.Parameters.Add("@ArreIvaLin", DbType.Int16);
            cmdSql.Parameters.Add("@ArreMerGeral", DbType.Int16);
            cmdSql.Parameters.Add("@ArreDescGeral", DbType.Int16);
            cmdSql.Parameters.Add("@ArreIvaGeral", DbType.Int16);
            cmdSql.Parameters.Add("@ArreTotalGeral", DbType.Int16);
            cmdSql.Parameters.Add("@FormulaIVA", DbType.Int16);
            cmdSql.Parameters.Add("@Diversos", DbType.Int16);
            cmdSql.Parameters.Add("@CodigoPostal_Codigo", DbType.String);
            cmdSql.Parameters.Add("@CondPag", DbType.Int16);
            SqlDataReader recordClientes = cmdPdaSChannel.ExecuteReader();
            while (recordClientes.Read()) {
                string _codigo = recordClientes["codigo"].ToString();
                string _descricao = recordClientes["descricao"].ToString();
                try {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("Insert into Clientes (Codigo,Descricao,Deferencia,Morada,Localidade,CodigoPostal,Grupo,Familia,SubFamilia,");
                    sb.Append("Contribuinte,Situacao,Telefone,Telemovel,Fax,Email,");
                    sb.Append("LimiteCredito,Desconto1,Desconto2,Desconto3,Precario,Saldo,NumSercla, ");
                    sb.Append("DecValor, DecDesc, DecIva, DecMerLin, DecDescLin, DecIvaLin, DecMerGeral, ");
                    sb.Append("DecDescGeral, DecIvaGeral, DecTotalGeral, ArreValor, ArreDesc, ArreIva, ");
                    sb.Append("ArreMerLin, ArreDescLin, ArreIvaLin, ArreMerGeral, ArreDescGeral, ArreIvaGeral, ");
                    sb.Append("ArreTotalGeral, FormulaIVA, Diversos, CodigoPostal_Codigo, CondPag )");
                    sb.Append("Values (@Codigo,@Descricao,@Deferencia,@Morada,@Localidade,@CodigoPostal,@Grupo,@Familia,@SubFamilia,");
                    sb.Append("@Contribuinte,@Situacao,@Telefone,@Telemovel,@Fax,@Email,");
                    sb.Append("@LimiteCredito,@Desconto1,@Desconto2,@Desconto3,@Precario,@Saldo,@NumSercla, ");
                    sb.Append("@DecValor, @DecDesc, @DecIva, @DecMerLin, @DecDescLin, @DecIvaLin, @DecMerGeral, ");
                    sb.Append("@DecDescGeral, @DecIvaGeral, @DecTotalGeral, @ArreValor, @ArreDesc, @ArreIva, ");
                    sb.Append("@ArreMerLin, @ArreDescLin, @ArreIvaLin, @ArreMerGeral, @ArreDescGeral, @ArreIvaGeral, ");
                    sb.Append("@ArreTotalGeral, @FormulaIVA,@Diversos, @CodigoPostal_Codigo, @CondPag )");
                    cmdSql.CommandText = sb.ToString();
                    cmdSql.Parameters["@Codigo"].Value = _codigo;
                    cmdSql.Parameters["@Descricao"].Value = _descricao;
                    cmdSql.Parameters["@Deferencia"].Value = recordClientes["Deferencia"];
                    cmdSql.Parameters["@Morada"].Value = recordClientes["Morada"];
                    cmdSql.Parameters["@Localidade"].Value = recordClientes["Localidade"];
                    cmdSql.Parameters["@CodigoPostal"].Value = recordClientes["CodigoPostal"];
                    cmdSql.Parameters["@Grupo"].Value = recordClientes["Grupo"];
                    cmdSql.Parameters["@Familia"].Value = recordClientes["Familia"];
                    cmdSql.Parameters["@SubFamilia"].Value = recordClientes["SubFamilia"];
                    cmdSql.Parameters["@Contribuinte"].Value = recordClientes["Contribuinte"];
                    cmdSql.Parameters["@Situacao"].Value = recordClientes["Situacao"];
                    cmdSql.Parameters["@Telefone"].Value = recordClientes["Telefone"];
                    cmdSql.Parameters["@Telemovel"].Value = recordClientes["Telemovel"];
                    cmdSql.Parameters["@Fax"].Value = recordClientes["Fax"];
                    cmdSql.Parameters["@Email"].Value = recordClientes["Email"];
                    cmdSql.Parameters["@LimiteCredito"].Value = recordClientes["LimiteCredito"];
                    cmdSql.Parameters["@Desconto1"].Value = recordClientes["Desconto1"];
                    cmdSql.Parameters["@Desconto2"].Value = recordClientes["Desconto2"];
                    cmdSql.Parameters["@Desconto3"].Value = recordClientes["Desconto3"];
                    cmdSql.Parameters["@Precario"].Value = recordClientes["Precario"];
                    cmdSql.Parameters["@Saldo"].Value = recordClientes["Saldo"];
                    cmdSql.Parameters["@NumSercla"].Value = recordClientes["NumSercla"];
                    cmdSql.Parameters["@DecValor"].Value = recordClientes["DecValor"];
                    cmdSql.Parameters["@DecDesc"].Value = recordClientes["DecDesc"];
                    cmdSql.Parameters["@DecIva"].Value = recordClientes["DecIva"];
                    cmdSql.Parameters["@DecMerLin"].Value = recordClientes["DecMerLin"];
                    cmdSql.Parameters["@DecDescLin"].Value = recordClientes["DecDescLin"];
                    cmdSql.Parameters["@DecIvaLin"].Value = recordClientes["DecIvaLin"];
                    cmdSql.Parameters["@DecMerGeral"].Value = recordClientes["DecMerGeral"];
                    cmdSql.Parameters["@DecDescGeral"].Value = recordClientes["DecDescGeral"];
                    cmdSql.Parameters["@DecIvaGeral"].Value = recordClientes["DecIvaGeral"];
                    cmdSql.Parameters["@DecTotalGeral"].Value = recordClientes["DecTotalGeral"];
                    cmdSql.Parameters["@ArreValor"].Value = recordClientes["ArreValor"];
                    cmdSql.Parameters["@ArreDesc"].Value = recordClientes["ArreDesc"];
                    cmdSql.Parameters["@ArreIva"].Value = recordClientes["ArreIva"];
                    cmdSql.Parameters["@ArreMerLin"].Value = recordClientes["ArreMerLin"];
                    cmdSql.Parameters["@ArreDescLin"].Value = recordClientes["ArreDescLin"];
                    cmdSql.Parameters["@ArreIvaLin"].Value = recordClientes["ArreIvaLin"];
                    cmdSql.Parameters["@ArreMerGeral"].Value = recordClientes["ArreMerGeral"];
                    cmdSql.Parameters["@ArreDescGeral"].Value = recordClientes["ArreDescGeral"];
                    cmdSql.Parameters["@ArreIvaGeral"].Value = recordClientes["ArreIvaGeral"];
                    cmdSql.Parameters["@ArreTotalGeral"].Value = recordClientes["ArreTotalGeral"];
                    cmdSql.Parameters["@FormulaIVA"].Value = recordClientes["FormulaIVA"];
                    cmdSql.Parameters["@Diversos"].Value = recordClientes["Diversos"];
                    cmdSql.Parameters["@CodigoPostal_Codigo"].Value = recordClientes["CodigoPostal_Codigo"];
                    cmdSql.Parameters["@CondPag"].Value = recordClientes["CondPag"];
                    cmdSql.ExecuteNonQuery();
                    nrRecords++;
                } catch (Exception excp2) {
                    b = String.Format("exp_Exception found.\nCustomer table({0})\n{1}", _codigo, excp2.Message);
                    break;
                }
            }
            recordClientes.Close();

            //Produtos
            nrRecords = 0;
            cmdPdaSChannel = new SqlCommand();
            cmdPdaSChannel.Parameters.Clear();
            cmdPdaSChannel.Parameters.Add("@Vendedor", SqlDbType.VarChar).Value = Vendedor;
            cmdPdaSChannel.CommandText = "Select * from PDA_Produtos where vendedor=@Vendedor order by Codigo";
            cmdPdaSChannel.Connection = cnnSql;
            cmdSql = new SQLiteCommand();
            cmdSql.Connection = cnnSq;
            cmdSql.CommandText = "Delete from Produtos";
            cmdSql.ExecuteNonQuery();
            cmdSql.Parameters.Clear();
            cmdSql.Parameters.Add("@Codigo", DbType.String);
            cmdSql.Parameters.Add("@Descricao", DbType.String);
            cmdSql.Parameters.Add("@Situacao", DbType.String);
            cmdSql.Parameters.Add("@Unidade", DbType.String);
            cmdSql.Parameters.Add("@IvaIncluido", DbType.String);
            cmdSql.Parameters.Add("@Grupo", DbType.String);
            cmdSql.Parameters.Add("@Familia", DbType.String);
            cmdSql.Parameters.Add("@SubFamilia", DbType.String);
            cmdSql.Parameters.Add("@TaxaIva", DbType.Currency);
            cmdSql.Parameters.Add("@PrecoVenda1", DbType.Currency);
            cmdSql.Parameters.Add("@PrecoVenda2", DbType.Currency);
            cmdSql.Parameters.Add("@PrecoVenda3", DbType.Currency);
            cmdSql.Parameters.Add("@PrecoVenda4", DbType.Currency);
            cmdSql.Parameters.Add("@PrecoVenda5", DbType.Currency);
            cmdSql.Parameters.Add("@PrecoVenda6", DbType.Currency);
            cmdSql.Parameters.Add("@PrecoVenda7", DbType.Currency);
            cmdSql.Parameters.Add("@UltPrecoCusto", DbType.Currency);
            cmdSql.Parameters.Add("@UltPrecoCompra", DbType.Currency);
            cmdSql.Parameters.Add("@PrecoMedioCusto", DbType.Currency);
            cmdSql.Parameters.Add("@Desconto1", DbType.Currency);
            cmdSql.Parameters.Add("@Desconto2", DbType.Currency);
            cmdSql.Parameters.Add("@Desconto3", DbType.Currency);
            cmdSql.Parameters.Add("@Lote", DbType.String);
            cmdSql.Parameters.Add("@Existencia", DbType.Currency);
            cmdSql.Parameters.Add("@QtyConverteEtiquetas", DbType.Currency);
            cmdSql.Parameters.Add("@ValorImposto", DbType.Currency);
            cmdSql.Parameters.Add("@TabIva", DbType.String, 2);
            SqlDataReader recordProdutos = cmdPdaSChannel.ExecuteReader();
            while (recordProdutos.Read()) {
                string _codigo = recordProdutos["codigo"].ToString();
                string _descricao = recordProdutos["descricao"].ToString();
                try {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("Insert into Produtos (Codigo,Descricao,Situacao,Unidade,IvaIncluido, Grupo, Familia, SubFamilia, TaxaIva,");
                    sb.Append("PrecoVenda1,PrecoVenda2,PrecoVenda3,PrecoVenda4,PrecoVenda5,PrecoVenda6,PrecoVenda7,Desconto1,Desconto2,Desconto3,");
                    sb.Append("Lote,Existencia,QtyConverteEtiquetas,UltPrecoCusto,UltPrecoCompra,PrecoMedioCusto,ValorImposto, TabIva)");
                    sb.Append(" Values (");
                    sb.Append("@Codigo,@Descricao,@Situacao,@Unidade,@IvaIncluido, @Grupo, @Familia, @SubFamilia, @TaxaIva,@PrecoVenda1,");
                    sb.Append("@PrecoVenda2,@PrecoVenda3,@PrecoVenda4,@PrecoVenda5,@PrecoVenda6,@PrecoVenda7,@Desconto1,@Desconto2,@Desconto3,");
                    sb.Append("@Lote,@Existencia,@QtyConverteEtiquetas,@UltPrecoCusto,@UltPrecoCompra,@PrecoMedioCusto,@ValorImposto, @TabIva)");

                    decimal prcTaxa, prc1, prc2, prc3, prc4, prc5, prc6, prc7;
                    string ivaincl;
                    prcTaxa = MainMod.drdecimal(recordProdutos["TaxaIva"]);
                    prc1 = MainMod.drdecimal(recordProdutos["PrecoVenda1"]);
                    prc2 = MainMod.drdecimal(recordProdutos["PrecoVenda2"]);
                    prc3 = MainMod.drdecimal(recordProdutos["PrecoVenda3"]);
                    prc4 = MainMod.drdecimal(recordProdutos["PrecoVenda4"]);
                    prc5 = MainMod.drdecimal(recordProdutos["PrecoVenda5"]);
                    prc6 = MainMod.drdecimal(recordProdutos["PrecoVenda6"]);
                    prc7 = MainMod.drdecimal(recordProdutos["PrecoVenda7"]);
                    ivaincl = recordProdutos["IvaIncluido"].ToString();
                    if (ivaincl == "1") {
                        prc1 /= (1 + (prcTaxa / 100));
                        prc2 /= (1 + (prcTaxa / 100));
                        prc3 /= (1 + (prcTaxa / 100));
                        prc4 /= (1 + (prcTaxa / 100));
                        prc5 /= (1 + (prcTaxa / 100));
                        prc6 /= (1 + (prcTaxa / 100));
                        prc7 /= (1 + (prcTaxa / 100));
                    }
                    cmdSql.CommandText = sb.ToString();
                    cmdSql.Parameters["@Codigo"].Value = _codigo;
                    cmdSql.Parameters["@Descricao"].Value = _descricao;
                    cmdSql.Parameters["@Situacao"].Value = recordProdutos["Situacao"];
                    cmdSql.Parameters["@Unidade"].Value = recordProdutos["Unidade"];
                    cmdSql.Parameters["@IvaIncluido"].Value = recordProdutos["IvaIncluido"];
                    cmdSql.Parameters["@Grupo"].Value = recordProdutos["Grupo"];
                    cmdSql.Parameters["@Familia"].Value = recordProdutos["Familia"];
                    cmdSql.Parameters["@SubFamilia"].Value = recordProdutos["SubFamilia"];
                    cmdSql.Parameters["@TaxaIva"].Value = recordProdutos["TaxaIva"];
                    cmdSql.Parameters["@PrecoVenda1"].Value = MainMod.ArredondaVal(prc1, MainMod.Config_DecimaisPreco);
                    cmdSql.Parameters["@PrecoVenda2"].Value = MainMod.ArredondaVal(prc2, MainMod.Config_DecimaisPreco);
                    cmdSql.Parameters["@PrecoVenda3"].Value = MainMod.ArredondaVal(prc3, MainMod.Config_DecimaisPreco);
                    cmdSql.Parameters["@PrecoVenda4"].Value = MainMod.ArredondaVal(prc4, MainMod.Config_DecimaisPreco);
                    cmdSql.Parameters["@PrecoVenda5"].Value = MainMod.ArredondaVal(prc5, MainMod.Config_DecimaisPreco);
                    cmdSql.Parameters["@PrecoVenda6"].Value = MainMod.ArredondaVal(prc6, MainMod.Config_DecimaisPreco);
                    cmdSql.Parameters["@PrecoVenda7"].Value = MainMod.ArredondaVal(prc7, MainMod.Config_DecimaisPreco);
                    cmdSql.Parameters["@UltPrecoCusto"].Value = MainMod.drdecimal(recordProdutos["UltPrecoCusto"]);
                    cmdSql.Parameters["@UltPrecoCompra"].Value = MainMod.drdecimal(recordProdutos["UltPrecoCompra"]);
                    cmdSql.Parameters["@PrecoMedioCusto"].Value = MainMod.drdecimal(recordProdutos["PrecoMedioCusto"]);
                    cmdSql.Parameters["@Desconto1"].Value = recordProdutos["Desconto1"];
                    cmdSql.Parameters["@Desconto2"].Value = recordProdutos["Desconto2"];
                    cmdSql.Parameters["@Desconto3"].Value = recordProdutos["Desconto3"];
                    cmdSql.Parameters["@Lote"].Value = recordProdutos["Lote"];
                    cmdSql.Parameters["@Existencia"].Value = recordProdutos["Existencia"];
                    cmdSql.Parameters["@QtyConverteEtiquetas"].Value = recordProdutos["QtyConverteEtiquetas"];
                    cmdSql.Parameters["@ValorImposto"].Value = recordProdutos["ValorImposto"];
                    cmdSql.Parameters["@TabIva"].Value = recordProdutos["TabIva"];
                    cmdSql.ExecuteNonQuery();
                    nrRecords++;
                } catch (Exception excp2) {
                    b = String.Format("exp_Exception found.\nProducts Table({0})\n{1}", _codigo, excp2.Message);
                    break;
                }
            }
            recordProdutos.Close();

            //Animais
            nrRecords = 0;
            cmdPdaSChannel.Parameters.Clear();
            cmdPdaSChannel.Parameters.Add("@Vendedor", SqlDbType.VarChar).Value = Vendedor;
            cmdPdaSChannel.CommandText = "Select * from PDA_Vet_TabAnimais where vendedor=@Vendedor order by NumSanitario";
            cmdPdaSChannel.Connection = cnnSql;
            cmdSql.Connection = cnnSq;
            cmdSql.CommandText = "Delete from Animais";
            cmdSql.ExecuteNonQuery();
            cmdSql.Parameters.Clear();
            cmdSql.Parameters.Add("@NumSanitario", DbType.String);
            cmdSql.Parameters.Add("@Descricao", DbType.String);
            cmdSql.Parameters.Add("@Tipo", DbType.String);
            cmdSql.Parameters.Add("@Raca", DbType.String);
            cmdSql.Parameters.Add("@Activo", DbType.String);
            cmdSql.Parameters.Add("@DiasQuebraParto", DbType.Int16);
            cmdSql.Parameters.Add("@DiasGestacao", DbType.Int16);
            cmdSql.Parameters.Add("@ProprietarioActual", DbType.String);
            SqlDataReader recordAnimais = cmdPdaSChannel.ExecuteReader();
            while (recordAnimais.Read()) {
                string _numsanitario = recordAnimais["NumSanitario"].ToString();
                string _descricao = recordAnimais["descricao"].ToString();
                try {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("INSERT INTO animais (NumSanitario, Descricao, Tipo, Raca, Activo, ProprietarioActual,DiasQuebraParto, DiasGestacao) ");
                    sb.Append("VALUES (@NumSanitario, @Descricao, @Tipo, @Raca, @Activo, @ProprietarioActual,@DiasQuebraParto, @DiasGestacao ) ");
                    cmdSql.CommandText = sb.ToString();
                    cmdSql.Parameters["@NumSanitario"].Value = recordAnimais["NumSanitario"];
                    cmdSql.Parameters["@Descricao"].Value = recordAnimais["Descricao"];
                    cmdSql.Parameters["@Tipo"].Value = recordAnimais["Tipo"];
                    cmdSql.Parameters["@Raca"].Value = recordAnimais["Raca"];
                    cmdSql.Parameters["@Activo"].Value = recordAnimais["Activo"];
                    cmdSql.Parameters["@DiasQuebraParto"].Value = recordAnimais["DiasQuebraParto"];
                    cmdSql.Parameters["@DiasGestacao"].Value = recordAnimais["DiasGestacao"];
                    cmdSql.Parameters["@ProprietarioActual"].Value = recordAnimais["ProprietarioActual"];
                    cmdSql.ExecuteNonQuery();
                    nrRecords++;
                } catch (Exception excp2) {
                    b = String.Format("exp_Exception found.\nAnimals table({0})\n{1}", _numsanitario, excp2.Message);
                    break;
                }
            }
            recordAnimais.Close();

            //Semen
            nrRecords = 0;
            cmdPdaSChannel.Parameters.Clear();
            cmdPdaSChannel.Parameters.Add("@Vendedor", SqlDbType.VarChar).Value = Vendedor;
            cmdPdaSChannel.CommandText = "Select * from PDA_Vet_TabSemen where vendedor=@Vendedor order by NumSanitario";
            cmdPdaSChannel.Connection = cnnSql;
            cmdSql.Connection = cnnSq;
            cmdSql.CommandText = "Delete from Semen";
            cmdSql.ExecuteNonQuery();
            cmdSql.Parameters.Clear();
            cmdSql.Parameters.Add("@NumSanitario", DbType.String);
            cmdSql.Parameters.Add("@Descricao", DbType.String);
            cmdSql.Parameters.Add("@Tipo", DbType.String);
            cmdSql.Parameters.Add("@Raca", DbType.String);
            cmdSql.Parameters.Add("@Activo", DbType.String);
            cmdSql.Parameters.Add("@Fornecedor", DbType.String);
            cmdSql.Parameters.Add("@Produto", DbType.String);
            SqlDataReader recordSemen = cmdPdaSChannel.ExecuteReader();
            while (recordSemen.Read()) {
                string _numsanitario = recordSemen["NumSanitario"].ToString();
                string _descricao = recordSemen["descricao"].ToString();
                try {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("INSERT INTO Semen (NumSanitario, Descricao, Tipo, Raca, Activo, Fornecedor, Produto) ");
                    sb.Append("VALUES (@NumSanitario, @Descricao, @Tipo, @Raca, @Activo, @Fornecedor, @Produto) ");
                    cmdSql.CommandText = sb.ToString();
                    cmdSql.Parameters["@NumSanitario"].Value = recordSemen["NumSanitario"];
                    cmdSql.Parameters["@Descricao"].Value = recordSemen["Descricao"];
                    cmdSql.Parameters["@Tipo"].Value = recordSemen["Tipo"];
                    cmdSql.Parameters["@Raca"].Value = recordSemen["Raca"];
                    cmdSql.Parameters["@Activo"].Value = recordSemen["Activo"];
                    cmdSql.Parameters["@Fornecedor"].Value = recordSemen["Fornecedor"];
                    cmdSql.Parameters["@Produto"].Value = recordSemen["Produto"];
                    cmdSql.ExecuteNonQuery();
                    nrRecords++;
                } catch (Exception excp2) {
                    b = String.Format("exp_Exception found.\nSemen Table({0})\n{1}", _numsanitario, excp2.Message);
                    break;
                }
            }
            recordSemen.Close();

            //Vendedores
            nrRecords = 0;
            cmdPdaSChannel.CommandText = String.Format("Select * from PDA_Vet_Vendedores where vendedor=@Vendedor order by Codigo");
            cmdPdaSChannel.Connection = cnnSql;
            cmdSql.Connection = cnnSq;
            cmdSql.CommandText = "Delete from Vendedores";
            cmdSql.ExecuteNonQuery();
            cmdSql.Parameters.Clear();
            cmdSql.Parameters.Add("@Codigo", DbType.String);
            cmdSql.Parameters.Add("@Descricao", DbType.String);
            cmdSql.Parameters.Add("@ArmazemINS", DbType.String);
            cmdSql.Parameters.Add("@CodigoInseminador", DbType.String);
            SqlDataReader recordVendedores = cmdPdaSChannel.ExecuteReader();
            while (recordVendedores.Read()) {
                string _codigo = recordVendedores["codigo"].ToString();
                string _descricao = recordVendedores["descricao"].ToString();
                try {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("INSERT INTO Vendedores (Codigo, Descricao, ArmazemINS,CodigoInseminador) ");
                    sb.Append("VALUES (@Codigo, @Descricao, @ArmazemINS, @CodigoInseminador ) ");
                    cmdSql.CommandText = sb.ToString();
                    cmdSql.Parameters["@Codigo"].Value = recordVendedores["Codigo"];
                    cmdSql.Parameters["@Descricao"].Value = recordVendedores["Descricao"];
                    cmdSql.Parameters["@ArmazemINS"].Value = recordVendedores["ArmazemINS"];
                    cmdSql.Parameters["@CodigoInseminador"].Value = recordVendedores["CodigoInseminador"];
                    cmdSql.ExecuteNonQuery();
                    nrRecords++;
                } catch (Exception excp2) {
                    b = String.Format("exp_Exception found.\nSellers Table({0})\n{1}", _codigo, excp2.Message);
                    break;
                }
            }
            recordVendedores.Close();

            // Paga Como
            nrRecords = 0;
            cmdPdaSChannel = new SqlCommand();
            cmdPdaSChannel.Parameters.Clear();
            cmdPdaSChannel.Parameters.Add("@Vendedor", SqlDbType.VarChar).Value = Vendedor;
            cmdPdaSChannel.CommandText = "Select * from PDA_PagaComo where vendedor=@Vendedor order by codigo";
            cmdPdaSChannel.Connection = cnnSql;
            cmdSql = new SQLiteCommand();
            cmdSql.Connection = cnnSq;
            cmdSql.CommandText = "Delete from PagaComo";
            cmdSql.ExecuteNonQuery();
            SqlDataReader recordPagaComo = cmdPdaSChannel.ExecuteReader();
            while (recordPagaComo.Read()) {
                try {
                    cmdSql.Parameters.Clear();
                    StringBuilder sbb = new StringBuilder();
                    sbb.Append("Insert into PagaComo (Codigo,Descricao)");
                    sbb.Append(" Values (@codigo,@descricao)");
                    cmdSql.CommandText = sbb.ToString();
                    cmdSql.Parameters.Add("@codigo", DbType.String).Value = recordPagaComo["codigo"];
                    cmdSql.Parameters.Add("@descricao", DbType.String).Value = recordPagaComo["descricao"];
                    cmdSql.ExecuteNonQuery();
                    nrRecords++;
                } catch (Exception excp2) {
                    b = String.Format("exp_Exception found.\nPayment Mechanisms Table\n{0}", excp2.Message);
                    break;
                }
            }
            recordPagaComo.Close();

            // Tipos Movimento
            nrRecords = 0;
            cmdPdaSChannel.Parameters.Clear();
            cmdPdaSChannel.Parameters.Add("@Vendedor", SqlDbType.VarChar).Value = Vendedor;
            cmdPdaSChannel.CommandText = "Select * from PDA_Vet_TabTipoMov where vendedor=@Vendedor order by Tipo";
            cmdPdaSChannel.Connection = cnnSql;
            cmdSql.Connection = cnnSq;
            cmdSql.CommandText = "Delete from TipoMov";
            cmdSql.ExecuteNonQuery();
            cmdSql.Parameters.Clear();
            cmdSql.Parameters.Add("@Codigo", DbType.String);
            cmdSql.Parameters.Add("@Descricao", DbType.String);
            cmdSql.Parameters.Add("@AfectaCli", DbType.String);
            cmdSql.Parameters.Add("@AfectaStk", DbType.String);
            cmdSql.Parameters.Add("@UltNumero", DbType.String);
            cmdSql.Parameters.Add("@UltData", DbType.String);
            cmdSql.Parameters.Add("@UltHash", DbType.String);
            SqlDataReader recordTipoMov = cmdPdaSChannel.ExecuteReader();
            while (recordTipoMov.Read()) {
                string _codigo = recordTipoMov["Tipo"].ToString();
                string _descricao = recordTipoMov["descricao"].ToString();
                try {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("INSERT INTO TipoMov (Codigo, Descricao, AfectaCli, AfectaStk, UltNumero, UltData, UltHash) ");
                    sb.Append("VALUES (@Codigo, @Descricao, @AfectaCli, @AfectaStk, @UltNumero, @UltData, @UltHash ) ");
                    cmdSql.CommandText = sb.ToString();
                    cmdSql.Parameters["@Codigo"].Value = recordTipoMov["Tipo"];
                    cmdSql.Parameters["@Descricao"].Value = recordTipoMov["Descricao"];
                    cmdSql.Parameters["@AfectaCli"].Value = recordTipoMov["AfectaCli"];
                    cmdSql.Parameters["@AfectaStk"].Value = recordTipoMov["AfectaStk"];
                    cmdSql.Parameters["@UltNumero"].Value = recordTipoMov["UltNumero"];
                    cmdSql.Parameters["@UltData"].Value = recordTipoMov["UltData"];
                    cmdSql.Parameters["@UltHash"].Value = recordTipoMov["UltHash"];
                    cmdSql.ExecuteNonQuery();
                    nrRecords++;
                } catch (Exception excp2) {
                    b = String.Format("exp_Exception found.\nDocument types Table({0})\n{1}", _codigo, excp2.Message);
                    break;
                }
            }
            recordTipoMov.Close();

            //Produtos Comprados por Produto
            nrRecords = 0;
            cmdPdaSChannel.Parameters.Clear();
            cmdPdaSChannel.Parameters.Add("@Vendedor", SqlDbType.VarChar).Value = Vendedor;
            cmdPdaSChannel.CommandText = "Select * from PDA_Vet_MovProduto where vendedor=@Vendedor order by data";
            cmdPdaSChannel.Connection = cnnSql;
            cmdSql.Connection = cnnSq;
            cmdSql.CommandText = "Delete from MovProdutoHist";
            cmdSql.ExecuteNonQuery();
            cmdSql.Parameters.Clear();
            cmdSql.Parameters.Add("@Vendedor", DbType.String);
            cmdSql.Parameters.Add("@Data", DbType.String);
            cmdSql.Parameters.Add("@Cliente", DbType.String);
            cmdSql.Parameters.Add("@Movimento", DbType.String);
            cmdSql.Parameters.Add("@NumSanitario_ANIMAl", DbType.String);
            cmdSql.Parameters.Add("@NumSanitario_Semen", DbType.String);
            cmdSql.Parameters.Add("@Patologia", DbType.String);
            cmdSql.Parameters.Add("@Produto", DbType.String);
            cmdSql.Parameters.Add("@ProdutoDescricao", DbType.String);
            cmdSql.Parameters.Add("@Quantidade", DbType.Currency);
            cmdSql.Parameters.Add("@Preco", DbType.Currency);
            cmdSql.Parameters.Add("@DescontoPer1", DbType.Currency);
            cmdSql.Parameters.Add("@DescontoPer2", DbType.Currency);
            cmdSql.Parameters.Add("@DescontoPer3", DbType.Currency);
            cmdSql.Parameters.Add("@IvaTaxa", DbType.Currency);
            cmdSql.Parameters.Add("@ObsLinha", DbType.String);
            SqlDataReader recordProdutoMovHist = cmdPdaSChannel.ExecuteReader();
            while (recordProdutoMovHist.Read()) {
                string _produto = recordProdutoMovHist["produto"].ToString();
                string _produtodescricao = recordProdutoMovHist["produtodescricao"].ToString();
                try {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("INSERT INTO MovProdutoHist (Vendedor, Data, Cliente, Movimento, NumSanitario_ANIMAl, NumSanitario_Semen, Patologia, Produto, ProdutoDescricao, Quantidade, Preco, DescontoPer1, DescontoPer2, DescontoPer3, IvaTaxa, ObsLinha, NR_MovPro) ");
                    sb.Append("VALUES (@Vendedor, @Data, @Cliente, @Movimento, @NumSanitario_ANIMAl, @NumSanitario_Semen, @Patologia, @Produto, @ProdutoDescricao, @Quantidade, @Preco, @DescontoPer1, @DescontoPer2, @DescontoPer3, @IvaTaxa, @ObsLinha,0 ) ");
                    cmdSql.CommandText = sb.ToString();
                    cmdSql.Parameters["@Vendedor"].Value = recordProdutoMovHist["Vendedor"];
                    cmdSql.Parameters["@Data"].Value = recordProdutoMovHist["Data"];
                    cmdSql.Parameters["@Cliente"].Value = recordProdutoMovHist["Cliente"];
                    cmdSql.Parameters["@Movimento"].Value = recordProdutoMovHist["Movimento"];
                    cmdSql.Parameters["@NumSanitario_ANIMAl"].Value = recordProdutoMovHist["NumSanitario_ANIMAl"];
                    cmdSql.Parameters["@NumSanitario_Semen"].Value = recordProdutoMovHist["NumSanitario_Semen"];
                    cmdSql.Parameters["@Patologia"].Value = recordProdutoMovHist["Patologia"];
                    cmdSql.Parameters["@Produto"].Value = recordProdutoMovHist["Produto"];
                    cmdSql.Parameters["@ProdutoDescricao"].Value = recordProdutoMovHist["ProdutoDescricao"];
                    cmdSql.Parameters["@Quantidade"].Value = recordProdutoMovHist["Quantidade"];
                    cmdSql.Parameters["@Preco"].Value = recordProdutoMovHist["Preco"];
                    cmdSql.Parameters["@DescontoPer1"].Value = recordProdutoMovHist["DescontoPer1"];
                    cmdSql.Parameters["@DescontoPer2"].Value = recordProdutoMovHist["DescontoPer2"];
                    cmdSql.Parameters["@DescontoPer3"].Value = recordProdutoMovHist["DescontoPer3"];
                    cmdSql.Parameters["@IvaTaxa"].Value = recordProdutoMovHist["IvaTaxa"];
                    cmdSql.Parameters["@ObsLinha"].Value = recordProdutoMovHist["ObsLinha"];
                    cmdSql.ExecuteNonQuery();
                    nrRecords++;
                } catch (Exception excp2) {
                    b = String.Format("exp_Exception found.\nProducts history table({0})\n{1}", _produto, excp2.Message);
                    break;
                }
            }
            recordProdutoMovHist.Close();

            //Armazens existencias
            nrRecords = 0;
            cmdPdaSChannel = new SqlCommand();
            cmdPdaSChannel.CommandText = "Select distinct " +
                                         " Produto, Armazem, Sum(Existencia) as Existencia " +
                                         "from PDA_ArmazensExistencia " +
                                         "Where Vendedor=@Vendedor " +
                                         "Group By Produto, Armazem " +
                                         "Order By Produto, Armazem";
            cmdPdaSChannel.Parameters.Add("@Vendedor", SqlDbType.VarChar, 3).Value = Vendedor;
            cmdPdaSChannel.Connection = cnnSql;
            cmdSql = new SQLiteCommand();
            cmdSql.Connection = cnnSq;
            cmdSql.CommandText = "Delete from ArmazensExistencias";
            cmdSql.ExecuteNonQuery();
            SqlDataReader recordArmExistencias = cmdPdaSChannel.ExecuteReader();
            while (recordArmExistencias.Read()) {
                string _produto = recordArmExistencias["produto"].ToString();
                string _armazem = recordArmExistencias["Armazem"].ToString();
                try {
                    cmdSql.Parameters.Clear();
                    StringBuilder sb = new StringBuilder();
                    sb.Append("INSERT INTO ArmazensExistencias (Produto, Armazem, Existencia) ");
                    sb.Append("VALUES (@Produto, @Armazem, @Existencia) ");
                    cmdSql.CommandText = sb.ToString();
                    cmdSql.Parameters.Add("@Produto", DbType.String).Value = recordArmExistencias["Produto"];
                    cmdSql.Parameters.Add("@Armazem", DbType.String).Value = recordArmExistencias["Armazem"];
                    cmdSql.Parameters.Add("@Existencia", DbType.Currency).Value = recordArmExistencias["Existencia"];
                    cmdSql.ExecuteNonQuery();
                    nrRecords++;
                } catch (Exception excp2) {
                    b = String.Format("exp_Exception found.\nWarehouse Table({0})\n{1}", _produto, excp2.Message);
                    break;
                }
            }
            recordArmExistencias.Close();

            cnnSql.Close();
            bulk = true;
            } catch (Exception Ex) {
                if (cnnSql.State == System.Data.ConnectionState.Open) { cnnSql.Close(); }
                if(cnnSq.State == System.Data.ConnectionState.Open) { cnnSq.Close(); }
                b = String.Format("exp_Exception found! Can't import.\n{0}", Ex.Message);
            }

            if(cnnSql.State == System.Data.ConnectionState.Open) { cnnSql.Close(); }
            if (cnnSq.State == System.Data.ConnectionState.Open) {
                cmdOpt.CommandText = "PRAGMA synchronous = 1";
                cmdOpt.ExecuteNonQuery();
                cnnSq.Close();
            }
            cnnSql.Dispose();
            cnnSq.Dispose();
            
            #region CONVERT SQLITE DATABASE TO BASE 64 STRING
            if (b.Trim().Length == 0) {
                //Convert
                FileStream fsDatabase = System.IO.File.Open(databaseName, FileMode.Open);
                byte[] datas = new byte[fsDatabase.Length];
                fsDatabase.Read(datas, 0, (int)fsDatabase.Length);
                fsDatabase.Close();
                b = Convert.ToBase64String(datas);
                //Delete
                try {
                    System.IO.File.Delete(databaseName);
                } catch (Exception Ex) {
                    WriteEventLog(Ex, "SQLToDevice", "DeleteFile", System.Diagnostics.EventLogEntryType.Error);
                }
            }
            LockVendedor(cnn, db, Vendedor, true);
            cnn.Close();
            cnn.Dispose();
            #endregion
            DateTime dtEnd = DateTime.Now;
            TimeSpan ts = dtEnd - dtStart;
            return b;
        }
    }
}
