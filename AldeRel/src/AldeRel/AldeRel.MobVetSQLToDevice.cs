/*
 * Builds a seller's SQLite database from SQL Server PDA_ views and returns the whole file as a
 * Base64 string, or an exp_ message on failure. The seller is first checked with LockVendedor; a
 * false result stops the call. Next, the PDA data is refreshed, either by starting a SQL Agent job
 * or by running TabJobs steps through ExecuteJobSteps, and the method waits for the seller's
 * pda_config row. Config, customers, products, animals, semen, sellers, payment types, document
 * types, movement history and warehouse stock are then copied table by table, each by clearing the
 * SQLite table and inserting row by row. The price decimals read with Config drive the rounding of
 * product prices, so that order matters.
 */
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
        /// <summary>
        /// The string b is the single result channel. Any table failure leaves an exp_ message in
        /// it. When it is still empty at the end, it is replaced by the Base64 data of the file.
        /// </summary>
        public string MobVetSQLToDevice(string pp, string Vendedor, string cecnVend, string s, string db, string u, string p) {
            string b = "";
            bool bulk = false;
            // This connection is held for the whole call and is only used with LockVendedor, which
            // is called with false at the start and with true on the later exit paths.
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
            // CriaDatabaseMobilVet returns the SQLite connection string and writes the file path
            // into databaseName through ref. That path is read and deleted at the end.
            string cDatabase = CriaDatabaseMobilVet(Vendedor, s, db, ref databaseName);
            SqlConnection cnnSql = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            SQLiteConnection cnnLite = new SQLiteConnection(cDatabase);
            DateTime dtQueryStart = DateTime.Now;
            cnnSql.Open();
            cnnLite.Open();
            //Optimização
            SQLiteCommand cmdOpt = new SQLiteCommand(cnnLite);
            // Turning off the rollback journal and fsync speeds up the bulk inserts. In exchange,
            // the SQLite file can be left damaged if the process stops mid-write. Synchronous is
            // set back to 1 before the connection closes.
            cmdOpt.CommandText = "PRAGMA journal_mode = OFF";
            cmdOpt.ExecuteNonQuery();
            cmdOpt.CommandText = "PRAGMA synchronous = 0";
            cmdOpt.ExecuteNonQuery();

            try {
            try {
                //SqlConnection
                SqlCommand tmpCmd = new SqlCommand();
                tmpCmd.Connection = cnnSql;
                // Removes the seller's pda_config row so that the polling loop below only sees a
                // row created by this refresh.
                tmpCmd.CommandText = "Delete from pda_config where vendedor=@v";
                tmpCmd.Parameters.Add("@v", SqlDbType.NChar, 2).Value = Vendedor;
                tmpCmd.ExecuteNonQuery();

                // Checks in SysObjects whether a user table named tabjobs exists. Only then is
                // TabJobs queried for this seller's steps.
                tmpCmd.CommandText = "Select COUNT(Name) from SysObjects Where xtype='u' and name='tabjobs'";
                int record_Count = 0;
                try {
                    record_Count = MainMod.drint(tmpCmd.ExecuteScalar());
                    if (record_Count != 0) {
                        tmpCmd.CommandText = "Select Count(NumRegisto) from TabJobs Where Vendedor=@Vendedor";
                        tmpCmd.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = Vendedor;
                        record_Count = MainMod.drint(tmpCmd.ExecuteScalar());
                    }
                } catch (Exception Ex) { }
                tmpCmd.Dispose();
                // With no steps, the refresh is a SQL Agent job named after the database and
                // seller. For example, database Loja and seller 05 give "Loja - Export to PDA -
                // (Vendedor 05)".
                if (record_Count == 0 /* O select não detectou o registo na tabela TabJobs */) {
                    string jobName = string.Format("{0} - Export to PDA - (Vendedor {1})", db, Vendedor);
                    SqlConnection st = new SqlConnection(MainMod.ConnStrManual(s, "MSDB", u, p));
                    st.Open();
                    SqlCommand cmdjob = new SqlCommand();
                    cmdjob.Connection = st;
                    // sp_start_job in msdb only starts the job and returns. The job runs on its
                    // own, which is why the code below polls for pda_config.
                    cmdjob.CommandText = "sp_start_job @job_name = @jobName";
                    cmdjob.Parameters.Add("@jobName", SqlDbType.NVarChar, 128).Value = jobName;
                    cmdjob.ExecuteNonQuery();
                    cmdjob.Dispose();
                    st.Close();
                    st.Dispose();
                } else {
                    // With TabJobs steps, the refresh runs synchronously here. Any message it
                    // returns aborts the import after releasing the seller.
                    string retorno = ExecuteJobSteps(s, db, u, p, Vendedor);
                    if (retorno.Trim().Length != 0) {
                        LockVendedor(cnn, db, Vendedor, true);
                        cnnSql.Close();
                        cnnLite.Close();
                        cnnSql.Dispose();
                        cnnLite.Dispose();
                        return retorno;
                    }
                }
            } catch (SqlException Exs) {
                // SQL errors during the refresh release the seller and close both data connections
                // before returning. The SQLite file is left on disk.
                LockVendedor(cnn, db, Vendedor, true);
                b = String.Format("exp_Ocorreu um erro!\n{0}", Exs.Message);
                cnnSql.Close();
                cnnLite.Close();
                cnnSql.Dispose();
                cnnLite.Dispose();
                return b;
            }
            SqlCommand cmdConfigSql;
            // Deadline for the pda_config row: cmdTimeout seconds from now. For example, with
            // cmdTimeout 60, polling gives up about a minute later.
            DateTime limite = DateTime.Now.AddSeconds(cmdTimeout);
            while (true) {
                cmdConfigSql = new SqlCommand();
                cmdConfigSql.Connection = cnnSql;
                cmdConfigSql.CommandText = "Select count(*) from pda_config with (nolock) where vendedor=@Vendedor";
                cmdConfigSql.Parameters.Add("@Vendedor", SqlDbType.VarChar).Value = Vendedor;
                // The row is checked before the deadline, so at least one poll always runs. A row
                // that appears after the last check is missed.
                int nRecordsConfig = (int)cmdConfigSql.ExecuteScalar();
                cmdConfigSql.Dispose();
                if (nRecordsConfig != 0) break;
                // The exception from SemPdaConfig is caught by the outer catch below. That turns
                // it into an exp_ message and still releases the seller.
                if (DateTime.Now > limite) throw SemPdaConfig(Vendedor);
                MainMod.Espera(2000);
            }
            // The same command object is cleared and passed to TabelaPda. What TabelaPda leaves on
            // it is then executed on cnnSql.
            cmdConfigSql.Parameters.Clear();
            TabelaPda(cmdConfigSql, Vendedor, db);//grava a tabela global
            cmdConfigSql.ExecuteNonQuery();

            //Executa Codigo dos Servicos da Machine
            SqlCommand cmdPda = new SqlCommand();
            SQLiteCommand cmdLite = new SQLiteCommand();
            int Seq = -1;
            long nrRecords = 0;
            string NewHash = "";

            SqlCommand tmpSqlCmd = new SqlCommand();
            tmpSqlCmd.Connection = cnnSql;
            // Only the first PDA_Servico row is used. Its Comando is stored as NewHash and written
            // to every Config row. With no rows, NewHash stays empty.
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
            cmdPda = new SqlCommand();
            cmdPda.Parameters.Clear();
            cmdPda.Parameters.Add("@Vendedor", SqlDbType.VarChar).Value = Vendedor;
            cmdPda.CommandText = "Select * from PDA_Config where vendedor=@Vendedor ";
            cmdPda.Connection = cnnSql;
            cmdLite = new SQLiteCommand();
            cmdLite.Connection = cnnLite;
            // Every SQLite table is cleared before filling, so the device file holds only the data
            // of this import.
            cmdLite.CommandText = "Delete from Config";
            cmdLite.ExecuteNonQuery();
            SqlDataReader recordConfig = cmdPda.ExecuteReader();
            while (recordConfig.Read()) {
                try {
                    // Config rebuilds its parameter list for each row, unlike the tables below
                    // that declare parameters once and only change values.
                    cmdLite.Parameters.Clear();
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
                    cmdLite.CommandText = sbb.ToString();
                    cmdLite.Parameters.Add("@NomeEmpresa", DbType.String).Value = recordConfig["NomeEmpresa"];
                    cmdLite.Parameters.Add("@Armazem", DbType.String).Value = recordConfig["armazem"];
                    cmdLite.Parameters.Add("@ArmazemDescricao", DbType.String).Value = recordConfig["armazemDescricao"];
                    cmdLite.Parameters.Add("@Utilizador", DbType.String).Value = recordConfig["Utilizador"];
                    // The device column VendedorNome is filled from the SQL column
                    // VendedorDescricao. Further down, the EmpresaCab columns come from Cabecalho
                    // and PodeLancarZero comes from PermiteMovimentarPrecoVendaZero.
                    cmdLite.Parameters.Add("@VendedorNome", DbType.String).Value = recordConfig["VendedorDescricao"];
                    cmdLite.Parameters.Add("@TabDescontosMandaDataVazia", DbType.String, 1).Value = recordConfig["TabDescontosMandaDataVazia"];
                    cmdLite.Parameters.Add("@TipoPreco", DbType.String).Value = recordConfig["tipopreco"];
                    cmdLite.Parameters.Add("@Preco", DbType.String).Value = recordConfig["preco"];
                    cmdLite.Parameters.Add("@TipoDesconto", DbType.String).Value = recordConfig["tipodesconto"];
                    cmdLite.Parameters.Add("@Desconto1", DbType.String).Value = recordConfig["desconto1"];
                    cmdLite.Parameters.Add("@Desconto2", DbType.String).Value = recordConfig["desconto2"];
                    cmdLite.Parameters.Add("@Desconto3", DbType.String).Value = recordConfig["Desconto3"];
                    cmdLite.Parameters.Add("@DecimaisPreco", DbType.Int16).Value = recordConfig["DecimaisPreco"];
                    cmdLite.Parameters.Add("@DecimaisQuantidade", DbType.Int16).Value = recordConfig["DecimaisQuantidade"];
                    cmdLite.Parameters.Add("@DecimaisGeral", DbType.Int16).Value = recordConfig["DecimaisGeral"];
                    cmdLite.Parameters.Add("@Fornecedor_Contribuinte", DbType.String).Value = recordConfig["fornecedor_contribuinte"];
                    cmdLite.Parameters.Add("@Fornecedor_CodigoECN", DbType.String).Value = recordConfig["fornecedor_codigoecn"];
                    cmdLite.Parameters.Add("@AlteraPrecos", DbType.String).Value = recordConfig["AlteraPrecos"];
                    cmdLite.Parameters.Add("@AlteraDescontos", DbType.String).Value = recordConfig["AlteraDescontos"];
                    cmdLite.Parameters.Add("@TipoRec", DbType.String).Value = recordConfig["TipoRec"];
                    cmdLite.Parameters.Add("@UltNumeroRec", DbType.String).Value = recordConfig["UltNumeroRec"];
                    cmdLite.Parameters.Add("@TipoRec1", DbType.String).Value = recordConfig["TipoRec1"];
                    cmdLite.Parameters.Add("@UltNumeroRec1", DbType.String).Value = recordConfig["UltNumeroRec1"];
                    cmdLite.Parameters.Add("@MovimentaClientesBloqueados", DbType.String).Value = recordConfig["MovimentaClientesBloqueados"];
                    cmdLite.Parameters.Add("@EmpresaCab1", DbType.String).Value = recordConfig["Cabecalho1"];
                    cmdLite.Parameters.Add("@EmpresaCab2", DbType.String).Value = recordConfig["Cabecalho2"];
                    cmdLite.Parameters.Add("@EmpresaCab3", DbType.String).Value = recordConfig["Cabecalho3"];
                    cmdLite.Parameters.Add("@EmpresaCab4", DbType.String).Value = recordConfig["Cabecalho4"];
                    cmdLite.Parameters.Add("@EmpresaCab5", DbType.String).Value = recordConfig["Cabecalho5"];
                    cmdLite.Parameters.Add("@EmpresaCab6", DbType.String).Value = recordConfig["Cabecalho6"];
                    cmdLite.Parameters.Add("@EmpresaCab7", DbType.String).Value = recordConfig["Cabecalho7"];
                    cmdLite.Parameters.Add("@PodeLancarZero", DbType.String).Value = recordConfig["PermiteMovimentarPrecoVendaZero"];
                    cmdLite.Parameters.Add("@FornecedorDefault", DbType.String).Value = recordConfig["FornecedorDefault"];
                    cmdLite.Parameters.Add("@ProdutoDefault", DbType.String).Value = recordConfig["ProdutoDefault"];
                    cmdLite.Parameters.Add("@SubCentro", DbType.String).Value = recordConfig["SubCentro"];
                    // The import time is written in local time as yyyy-MM-dd HH:mm:ss. The export
                    // time starts empty.
                    cmdLite.Parameters.Add("@UltimaImportacao", DbType.String).Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    cmdLite.Parameters.Add("@UltimaExportacao", DbType.String).Value = "";
                    cmdLite.Parameters.Add("@Comando", DbType.String).Value = NewHash;
                    cmdLite.ExecuteNonQuery();
                    nrRecords++;
                    // These decimal settings are stored in MainMod and used for product price
                    // rounding further down, so Config must be copied before Produtos. With
                    // several config rows the last one wins. With none, the earlier values remain.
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
            // cmdPda is reused from the Config section, so its parameters are cleared before
            // @Vendedor is added again.
            cmdPda.Parameters.Clear();
            cmdPda.Parameters.Add("@Vendedor", SqlDbType.VarChar).Value = Vendedor;
            cmdPda.CommandText = "Select * from PDA_Clientes where vendedor=@Vendedor order by Codigo";
            cmdPda.Connection = cnnSql;
            cmdLite.Connection = cnnLite;
            cmdLite.CommandText = "Delete from Clientes";
            cmdLite.ExecuteNonQuery();
            cmdLite.Parameters.Clear();
            // Customer parameters are declared once with their types. The loop only assigns
            // values, so every name listed here must match the placeholders in the INSERT text.
            cmdLite.Parameters.Add("@Codigo", DbType.String);
            cmdLite.Parameters.Add("@Descricao", DbType.String);
            cmdLite.Parameters.Add("@Deferencia", DbType.String);
            cmdLite.Parameters.Add("@Morada", DbType.String);
            cmdLite.Parameters.Add("@Localidade", DbType.String);
            cmdLite.Parameters.Add("@CodigoPostal", DbType.String);
            cmdLite.Parameters.Add("@Grupo", DbType.String);
            cmdLite.Parameters.Add("@Familia", DbType.String);
            cmdLite.Parameters.Add("@SubFamilia", DbType.String);
            cmdLite.Parameters.Add("@Contribuinte", DbType.String);
            cmdLite.Parameters.Add("@Situacao", DbType.String);
            cmdLite.Parameters.Add("@Telefone", DbType.String);
            cmdLite.Parameters.Add("@Telemovel", DbType.String);
            cmdLite.Parameters.Add("@Fax", DbType.String);
            cmdLite.Parameters.Add("@Email", DbType.String);
            cmdLite.Parameters.Add("@LimiteCredito", DbType.Currency);
            cmdLite.Parameters.Add("@Desconto1", DbType.Currency);
            cmdLite.Parameters.Add("@Desconto2", DbType.Currency);
            cmdLite.Parameters.Add("@Desconto3", DbType.Currency);
            cmdLite.Parameters.Add("@Precario", DbType.String);
            cmdLite.Parameters.Add("@Saldo", DbType.Currency);
            cmdLite.Parameters.Add("@NumSercla", DbType.String);
            cmdLite.Parameters.Add("@DecValor", DbType.Int16);
            cmdLite.Parameters.Add("@DecDesc", DbType.Int16);
            cmdLite.Parameters.Add("@DecIva", DbType.Int16);
            cmdLite.Parameters.Add("@DecMerLin", DbType.Int16);
            cmdLite.Parameters.Add("@DecDescLin", DbType.Int16);
            cmdLite.Parameters.Add("@DecIvaLin", DbType.Int16);
            cmdLite.Parameters.Add("@DecMerGeral", DbType.Int16);
            cmdLite.Parameters.Add("@DecDescGeral", DbType.Int16);
            cmdLite.Parameters.Add("@DecIvaGeral", DbType.Int16);
            cmdLite.Parameters.Add("@DecTotalGeral", DbType.Int16);
            cmdLite.Parameters.Add("@ArreValor", DbType.Int16);
            cmdLite.Parameters.Add("@ArreDesc", DbType.Int16);
            cmdLite.Parameters.Add("@ArreIva", DbType.Int16);
            cmdLite.Parameters.Add("@ArreMerLin", DbType.Int16);
            cmdLite.Parameters.Add("@ArreDescLin", DbType.Int16);
            cmdLite.Parameters.Add("@ArreIvaLin", DbType.Int16);
            cmdLite.Parameters.Add("@ArreMerGeral", DbType.Int16);
            cmdLite.Parameters.Add("@ArreDescGeral", DbType.Int16);
            cmdLite.Parameters.Add("@ArreIvaGeral", DbType.Int16);
            cmdLite.Parameters.Add("@ArreTotalGeral", DbType.Int16);
            cmdLite.Parameters.Add("@FormulaIVA", DbType.Int16);
            cmdLite.Parameters.Add("@Diversos", DbType.Int16);
            cmdLite.Parameters.Add("@CodigoPostal_Codigo", DbType.String);
            cmdLite.Parameters.Add("@CondPag", DbType.Int16);
            SqlDataReader recordClientes = cmdPda.ExecuteReader();
            while (recordClientes.Read()) {
                // The code and description are read outside the try so the error message can name
                // the customer that failed.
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
                    cmdLite.CommandText = sb.ToString();
                    cmdLite.Parameters["@Codigo"].Value = _codigo;
                    cmdLite.Parameters["@Descricao"].Value = _descricao;
                    cmdLite.Parameters["@Deferencia"].Value = recordClientes["Deferencia"];
                    cmdLite.Parameters["@Morada"].Value = recordClientes["Morada"];
                    cmdLite.Parameters["@Localidade"].Value = recordClientes["Localidade"];
                    cmdLite.Parameters["@CodigoPostal"].Value = recordClientes["CodigoPostal"];
                    cmdLite.Parameters["@Grupo"].Value = recordClientes["Grupo"];
                    cmdLite.Parameters["@Familia"].Value = recordClientes["Familia"];
                    cmdLite.Parameters["@SubFamilia"].Value = recordClientes["SubFamilia"];
                    cmdLite.Parameters["@Contribuinte"].Value = recordClientes["Contribuinte"];
                    cmdLite.Parameters["@Situacao"].Value = recordClientes["Situacao"];
                    cmdLite.Parameters["@Telefone"].Value = recordClientes["Telefone"];
                    cmdLite.Parameters["@Telemovel"].Value = recordClientes["Telemovel"];
                    cmdLite.Parameters["@Fax"].Value = recordClientes["Fax"];
                    cmdLite.Parameters["@Email"].Value = recordClientes["Email"];
                    cmdLite.Parameters["@LimiteCredito"].Value = recordClientes["LimiteCredito"];
                    cmdLite.Parameters["@Desconto1"].Value = recordClientes["Desconto1"];
                    cmdLite.Parameters["@Desconto2"].Value = recordClientes["Desconto2"];
                    cmdLite.Parameters["@Desconto3"].Value = recordClientes["Desconto3"];
                    cmdLite.Parameters["@Precario"].Value = recordClientes["Precario"];
                    cmdLite.Parameters["@Saldo"].Value = recordClientes["Saldo"];
                    cmdLite.Parameters["@NumSercla"].Value = recordClientes["NumSercla"];
                    cmdLite.Parameters["@DecValor"].Value = recordClientes["DecValor"];
                    cmdLite.Parameters["@DecDesc"].Value = recordClientes["DecDesc"];
                    cmdLite.Parameters["@DecIva"].Value = recordClientes["DecIva"];
                    cmdLite.Parameters["@DecMerLin"].Value = recordClientes["DecMerLin"];
                    cmdLite.Parameters["@DecDescLin"].Value = recordClientes["DecDescLin"];
                    cmdLite.Parameters["@DecIvaLin"].Value = recordClientes["DecIvaLin"];
                    cmdLite.Parameters["@DecMerGeral"].Value = recordClientes["DecMerGeral"];
                    cmdLite.Parameters["@DecDescGeral"].Value = recordClientes["DecDescGeral"];
                    cmdLite.Parameters["@DecIvaGeral"].Value = recordClientes["DecIvaGeral"];
                    cmdLite.Parameters["@DecTotalGeral"].Value = recordClientes["DecTotalGeral"];
                    cmdLite.Parameters["@ArreValor"].Value = recordClientes["ArreValor"];
                    cmdLite.Parameters["@ArreDesc"].Value = recordClientes["ArreDesc"];
                    cmdLite.Parameters["@ArreIva"].Value = recordClientes["ArreIva"];
                    cmdLite.Parameters["@ArreMerLin"].Value = recordClientes["ArreMerLin"];
                    cmdLite.Parameters["@ArreDescLin"].Value = recordClientes["ArreDescLin"];
                    cmdLite.Parameters["@ArreIvaLin"].Value = recordClientes["ArreIvaLin"];
                    cmdLite.Parameters["@ArreMerGeral"].Value = recordClientes["ArreMerGeral"];
                    cmdLite.Parameters["@ArreDescGeral"].Value = recordClientes["ArreDescGeral"];
                    cmdLite.Parameters["@ArreIvaGeral"].Value = recordClientes["ArreIvaGeral"];
                    cmdLite.Parameters["@ArreTotalGeral"].Value = recordClientes["ArreTotalGeral"];
                    cmdLite.Parameters["@FormulaIVA"].Value = recordClientes["FormulaIVA"];
                    cmdLite.Parameters["@Diversos"].Value = recordClientes["Diversos"];
                    cmdLite.Parameters["@CodigoPostal_Codigo"].Value = recordClientes["CodigoPostal_Codigo"];
                    cmdLite.Parameters["@CondPag"].Value = recordClientes["CondPag"];
                    cmdLite.ExecuteNonQuery();
                    nrRecords++;
                } catch (Exception excp2) {
                    b = String.Format("exp_Exception found.\nCustomer table({0})\n{1}", _codigo, excp2.Message);
                    break;
                }
            }
            recordClientes.Close();

            //Produtos
            nrRecords = 0;
            // A new SqlCommand and SQLiteCommand are created here, so the product section starts
            // with empty parameter lists.
            cmdPda = new SqlCommand();
            cmdPda.Parameters.Clear();
            cmdPda.Parameters.Add("@Vendedor", SqlDbType.VarChar).Value = Vendedor;
            cmdPda.CommandText = "Select * from PDA_Produtos where vendedor=@Vendedor order by Codigo";
            cmdPda.Connection = cnnSql;
            cmdLite = new SQLiteCommand();
            cmdLite.Connection = cnnLite;
            cmdLite.CommandText = "Delete from Produtos";
            cmdLite.ExecuteNonQuery();
            cmdLite.Parameters.Clear();
            cmdLite.Parameters.Add("@Codigo", DbType.String);
            cmdLite.Parameters.Add("@Descricao", DbType.String);
            cmdLite.Parameters.Add("@Situacao", DbType.String);
            cmdLite.Parameters.Add("@Unidade", DbType.String);
            cmdLite.Parameters.Add("@IvaIncluido", DbType.String);
            cmdLite.Parameters.Add("@Grupo", DbType.String);
            cmdLite.Parameters.Add("@Familia", DbType.String);
            cmdLite.Parameters.Add("@SubFamilia", DbType.String);
            cmdLite.Parameters.Add("@TaxaIva", DbType.Currency);
            cmdLite.Parameters.Add("@PrecoVenda1", DbType.Currency);
            cmdLite.Parameters.Add("@PrecoVenda2", DbType.Currency);
            cmdLite.Parameters.Add("@PrecoVenda3", DbType.Currency);
            cmdLite.Parameters.Add("@PrecoVenda4", DbType.Currency);
            cmdLite.Parameters.Add("@PrecoVenda5", DbType.Currency);
            cmdLite.Parameters.Add("@PrecoVenda6", DbType.Currency);
            cmdLite.Parameters.Add("@PrecoVenda7", DbType.Currency);
            cmdLite.Parameters.Add("@UltPrecoCusto", DbType.Currency);
            cmdLite.Parameters.Add("@UltPrecoCompra", DbType.Currency);
            cmdLite.Parameters.Add("@PrecoMedioCusto", DbType.Currency);
            cmdLite.Parameters.Add("@Desconto1", DbType.Currency);
            cmdLite.Parameters.Add("@Desconto2", DbType.Currency);
            cmdLite.Parameters.Add("@Desconto3", DbType.Currency);
            cmdLite.Parameters.Add("@Lote", DbType.String);
            cmdLite.Parameters.Add("@Existencia", DbType.Currency);
            cmdLite.Parameters.Add("@QtyConverteEtiquetas", DbType.Currency);
            cmdLite.Parameters.Add("@ValorImposto", DbType.Currency);
            // Size 2 limits the TabIva value passed to SQLite to two characters.
            cmdLite.Parameters.Add("@TabIva", DbType.String, 2);
            SqlDataReader recordProdutos = cmdPda.ExecuteReader();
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

                    // The seven sale prices are read as decimals so they can be converted from
                    // gross to net before rounding.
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
                    // Only an IvaIncluido value of exactly "1" triggers the conversion. The flag
                    // itself is copied unchanged, so the device receives net prices together with
                    // the original flag.
                    if (ivaincl == "1") {
                        // Removes the VAT from a gross price. For example, 12.30 at TaxaIva 23
                        // becomes 12.30 / 1.23 = 10.00. A rate of 0 leaves the price unchanged.
                        prc1 /= (1 + (prcTaxa / 100));
                        prc2 /= (1 + (prcTaxa / 100));
                        prc3 /= (1 + (prcTaxa / 100));
                        prc4 /= (1 + (prcTaxa / 100));
                        prc5 /= (1 + (prcTaxa / 100));
                        prc6 /= (1 + (prcTaxa / 100));
                        prc7 /= (1 + (prcTaxa / 100));
                    }
                    cmdLite.CommandText = sb.ToString();
                    cmdLite.Parameters["@Codigo"].Value = _codigo;
                    cmdLite.Parameters["@Descricao"].Value = _descricao;
                    cmdLite.Parameters["@Situacao"].Value = recordProdutos["Situacao"];
                    cmdLite.Parameters["@Unidade"].Value = recordProdutos["Unidade"];
                    cmdLite.Parameters["@IvaIncluido"].Value = recordProdutos["IvaIncluido"];
                    cmdLite.Parameters["@Grupo"].Value = recordProdutos["Grupo"];
                    cmdLite.Parameters["@Familia"].Value = recordProdutos["Familia"];
                    cmdLite.Parameters["@SubFamilia"].Value = recordProdutos["SubFamilia"];
                    cmdLite.Parameters["@TaxaIva"].Value = recordProdutos["TaxaIva"];
                    // Sale prices are rounded with the Config price decimals read earlier. For
                    // example, with 2 decimals, a net 8.1301 is passed to ArredondaVal with 2.
                    cmdLite.Parameters["@PrecoVenda1"].Value = MainMod.ArredondaVal(prc1, MainMod.Config_DecimaisPreco);
                    cmdLite.Parameters["@PrecoVenda2"].Value = MainMod.ArredondaVal(prc2, MainMod.Config_DecimaisPreco);
                    cmdLite.Parameters["@PrecoVenda3"].Value = MainMod.ArredondaVal(prc3, MainMod.Config_DecimaisPreco);
                    cmdLite.Parameters["@PrecoVenda4"].Value = MainMod.ArredondaVal(prc4, MainMod.Config_DecimaisPreco);
                    cmdLite.Parameters["@PrecoVenda5"].Value = MainMod.ArredondaVal(prc5, MainMod.Config_DecimaisPreco);
                    cmdLite.Parameters["@PrecoVenda6"].Value = MainMod.ArredondaVal(prc6, MainMod.Config_DecimaisPreco);
                    cmdLite.Parameters["@PrecoVenda7"].Value = MainMod.ArredondaVal(prc7, MainMod.Config_DecimaisPreco);
                    // Cost and purchase prices go through drdecimal only. No VAT conversion or
                    // rounding is applied to them.
                    cmdLite.Parameters["@UltPrecoCusto"].Value = MainMod.drdecimal(recordProdutos["UltPrecoCusto"]);
                    cmdLite.Parameters["@UltPrecoCompra"].Value = MainMod.drdecimal(recordProdutos["UltPrecoCompra"]);
                    cmdLite.Parameters["@PrecoMedioCusto"].Value = MainMod.drdecimal(recordProdutos["PrecoMedioCusto"]);
                    cmdLite.Parameters["@Desconto1"].Value = recordProdutos["Desconto1"];
                    cmdLite.Parameters["@Desconto2"].Value = recordProdutos["Desconto2"];
                    cmdLite.Parameters["@Desconto3"].Value = recordProdutos["Desconto3"];
                    cmdLite.Parameters["@Lote"].Value = recordProdutos["Lote"];
                    cmdLite.Parameters["@Existencia"].Value = recordProdutos["Existencia"];
                    cmdLite.Parameters["@QtyConverteEtiquetas"].Value = recordProdutos["QtyConverteEtiquetas"];
                    cmdLite.Parameters["@ValorImposto"].Value = recordProdutos["ValorImposto"];
                    cmdLite.Parameters["@TabIva"].Value = recordProdutos["TabIva"];
                    cmdLite.ExecuteNonQuery();
                    nrRecords++;
                } catch (Exception excp2) {
                    b = String.Format("exp_Exception found.\nProducts Table({0})\n{1}", _codigo, excp2.Message);
                    break;
                }
            }
            recordProdutos.Close();

            //Animais
            nrRecords = 0;
            cmdPda.Parameters.Clear();
            cmdPda.Parameters.Add("@Vendedor", SqlDbType.VarChar).Value = Vendedor;
            // Animals are read for this seller ordered by NumSanitario. The command keeps its
            // Produtos parameter list, so @Vendedor is cleared and added again.
            cmdPda.CommandText = "Select * from PDA_Vet_TabAnimais where vendedor=@Vendedor order by NumSanitario";
            cmdPda.Connection = cnnSql;
            cmdLite.Connection = cnnLite;
            cmdLite.CommandText = "Delete from Animais";
            cmdLite.ExecuteNonQuery();
            cmdLite.Parameters.Clear();
            cmdLite.Parameters.Add("@NumSanitario", DbType.String);
            cmdLite.Parameters.Add("@Descricao", DbType.String);
            cmdLite.Parameters.Add("@Tipo", DbType.String);
            cmdLite.Parameters.Add("@Raca", DbType.String);
            cmdLite.Parameters.Add("@Activo", DbType.String);
            cmdLite.Parameters.Add("@DiasQuebraParto", DbType.Int16);
            cmdLite.Parameters.Add("@DiasGestacao", DbType.Int16);
            cmdLite.Parameters.Add("@ProprietarioActual", DbType.String);
            SqlDataReader recordAnimais = cmdPda.ExecuteReader();
            while (recordAnimais.Read()) {
                string _numsanitario = recordAnimais["NumSanitario"].ToString();
                string _descricao = recordAnimais["descricao"].ToString();
                try {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("INSERT INTO animais (NumSanitario, Descricao, Tipo, Raca, Activo, ProprietarioActual,DiasQuebraParto, DiasGestacao) ");
                    sb.Append("VALUES (@NumSanitario, @Descricao, @Tipo, @Raca, @Activo, @ProprietarioActual,@DiasQuebraParto, @DiasGestacao ) ");
                    cmdLite.CommandText = sb.ToString();
                    // The bound values come straight from the reader. The two strings read above
                    // are used only in the error message.
                    cmdLite.Parameters["@NumSanitario"].Value = recordAnimais["NumSanitario"];
                    cmdLite.Parameters["@Descricao"].Value = recordAnimais["Descricao"];
                    cmdLite.Parameters["@Tipo"].Value = recordAnimais["Tipo"];
                    cmdLite.Parameters["@Raca"].Value = recordAnimais["Raca"];
                    cmdLite.Parameters["@Activo"].Value = recordAnimais["Activo"];
                    cmdLite.Parameters["@DiasQuebraParto"].Value = recordAnimais["DiasQuebraParto"];
                    cmdLite.Parameters["@DiasGestacao"].Value = recordAnimais["DiasGestacao"];
                    cmdLite.Parameters["@ProprietarioActual"].Value = recordAnimais["ProprietarioActual"];
                    cmdLite.ExecuteNonQuery();
                    nrRecords++;
                } catch (Exception excp2) {
                    b = String.Format("exp_Exception found.\nAnimals table({0})\n{1}", _numsanitario, excp2.Message);
                    break;
                }
            }
            recordAnimais.Close();

            //Semen
            nrRecords = 0;
            cmdPda.Parameters.Clear();
            cmdPda.Parameters.Add("@Vendedor", SqlDbType.VarChar).Value = Vendedor;
            // Semen rows are keyed by NumSanitario, like animals, and carry the Fornecedor and
            // Produto values as given.
            cmdPda.CommandText = "Select * from PDA_Vet_TabSemen where vendedor=@Vendedor order by NumSanitario";
            cmdPda.Connection = cnnSql;
            cmdLite.Connection = cnnLite;
            cmdLite.CommandText = "Delete from Semen";
            cmdLite.ExecuteNonQuery();
            cmdLite.Parameters.Clear();
            cmdLite.Parameters.Add("@NumSanitario", DbType.String);
            cmdLite.Parameters.Add("@Descricao", DbType.String);
            cmdLite.Parameters.Add("@Tipo", DbType.String);
            cmdLite.Parameters.Add("@Raca", DbType.String);
            cmdLite.Parameters.Add("@Activo", DbType.String);
            cmdLite.Parameters.Add("@Fornecedor", DbType.String);
            cmdLite.Parameters.Add("@Produto", DbType.String);
            SqlDataReader recordSemen = cmdPda.ExecuteReader();
            while (recordSemen.Read()) {
                string _numsanitario = recordSemen["NumSanitario"].ToString();
                string _descricao = recordSemen["descricao"].ToString();
                try {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("INSERT INTO Semen (NumSanitario, Descricao, Tipo, Raca, Activo, Fornecedor, Produto) ");
                    sb.Append("VALUES (@NumSanitario, @Descricao, @Tipo, @Raca, @Activo, @Fornecedor, @Produto) ");
                    cmdLite.CommandText = sb.ToString();
                    cmdLite.Parameters["@NumSanitario"].Value = recordSemen["NumSanitario"];
                    cmdLite.Parameters["@Descricao"].Value = recordSemen["Descricao"];
                    cmdLite.Parameters["@Tipo"].Value = recordSemen["Tipo"];
                    cmdLite.Parameters["@Raca"].Value = recordSemen["Raca"];
                    cmdLite.Parameters["@Activo"].Value = recordSemen["Activo"];
                    cmdLite.Parameters["@Fornecedor"].Value = recordSemen["Fornecedor"];
                    cmdLite.Parameters["@Produto"].Value = recordSemen["Produto"];
                    cmdLite.ExecuteNonQuery();
                    nrRecords++;
                } catch (Exception excp2) {
                    b = String.Format("exp_Exception found.\nSemen Table({0})\n{1}", _numsanitario, excp2.Message);
                    break;
                }
            }
            recordSemen.Close();

            //Vendedores
            nrRecords = 0;
            // Parameters are not cleared here. The query relies on the @Vendedor parameter added
            // in the Semen section still being on cmdPda, so reordering or removing that section
            // changes this one.
            cmdPda.CommandText = String.Format("Select * from PDA_Vet_Vendedores where vendedor=@Vendedor order by Codigo");
            cmdPda.Connection = cnnSql;
            cmdLite.Connection = cnnLite;
            cmdLite.CommandText = "Delete from Vendedores";
            cmdLite.ExecuteNonQuery();
            cmdLite.Parameters.Clear();
            cmdLite.Parameters.Add("@Codigo", DbType.String);
            cmdLite.Parameters.Add("@Descricao", DbType.String);
            cmdLite.Parameters.Add("@ArmazemINS", DbType.String);
            cmdLite.Parameters.Add("@CodigoInseminador", DbType.String);
            SqlDataReader recordVendedores = cmdPda.ExecuteReader();
            while (recordVendedores.Read()) {
                string _codigo = recordVendedores["codigo"].ToString();
                string _descricao = recordVendedores["descricao"].ToString();
                try {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("INSERT INTO Vendedores (Codigo, Descricao, ArmazemINS,CodigoInseminador) ");
                    sb.Append("VALUES (@Codigo, @Descricao, @ArmazemINS, @CodigoInseminador ) ");
                    cmdLite.CommandText = sb.ToString();
                    cmdLite.Parameters["@Codigo"].Value = recordVendedores["Codigo"];
                    cmdLite.Parameters["@Descricao"].Value = recordVendedores["Descricao"];
                    cmdLite.Parameters["@ArmazemINS"].Value = recordVendedores["ArmazemINS"];
                    cmdLite.Parameters["@CodigoInseminador"].Value = recordVendedores["CodigoInseminador"];
                    cmdLite.ExecuteNonQuery();
                    nrRecords++;
                } catch (Exception excp2) {
                    b = String.Format("exp_Exception found.\nSellers Table({0})\n{1}", _codigo, excp2.Message);
                    break;
                }
            }
            recordVendedores.Close();

            // Paga Como
            nrRecords = 0;
            // Fresh commands again. Unlike the other sections, payment types clear and re-add
            // their two parameters for every row.
            cmdPda = new SqlCommand();
            cmdPda.Parameters.Clear();
            cmdPda.Parameters.Add("@Vendedor", SqlDbType.VarChar).Value = Vendedor;
            cmdPda.CommandText = "Select * from PDA_PagaComo where vendedor=@Vendedor order by codigo";
            cmdPda.Connection = cnnSql;
            cmdLite = new SQLiteCommand();
            cmdLite.Connection = cnnLite;
            cmdLite.CommandText = "Delete from PagaComo";
            cmdLite.ExecuteNonQuery();
            SqlDataReader recordPagaComo = cmdPda.ExecuteReader();
            while (recordPagaComo.Read()) {
                try {
                    cmdLite.Parameters.Clear();
                    StringBuilder sbb = new StringBuilder();
                    sbb.Append("Insert into PagaComo (Codigo,Descricao)");
                    sbb.Append(" Values (@codigo,@descricao)");
                    cmdLite.CommandText = sbb.ToString();
                    cmdLite.Parameters.Add("@codigo", DbType.String).Value = recordPagaComo["codigo"];
                    cmdLite.Parameters.Add("@descricao", DbType.String).Value = recordPagaComo["descricao"];
                    cmdLite.ExecuteNonQuery();
                    nrRecords++;
                } catch (Exception excp2) {
                    b = String.Format("exp_Exception found.\nPayment Mechanisms Table\n{0}", excp2.Message);
                    break;
                }
            }
            recordPagaComo.Close();

            // Tipos Movimento
            nrRecords = 0;
            cmdPda.Parameters.Clear();
            cmdPda.Parameters.Add("@Vendedor", SqlDbType.VarChar).Value = Vendedor;
            // Document types are ordered by Tipo. The SQL column Tipo becomes the device column
            // Codigo.
            cmdPda.CommandText = "Select * from PDA_Vet_TabTipoMov where vendedor=@Vendedor order by Tipo";
            cmdPda.Connection = cnnSql;
            cmdLite.Connection = cnnLite;
            cmdLite.CommandText = "Delete from TipoMov";
            cmdLite.ExecuteNonQuery();
            cmdLite.Parameters.Clear();
            cmdLite.Parameters.Add("@Codigo", DbType.String);
            cmdLite.Parameters.Add("@Descricao", DbType.String);
            cmdLite.Parameters.Add("@AfectaCli", DbType.String);
            cmdLite.Parameters.Add("@AfectaStk", DbType.String);
            cmdLite.Parameters.Add("@UltNumero", DbType.String);
            cmdLite.Parameters.Add("@UltData", DbType.String);
            cmdLite.Parameters.Add("@UltHash", DbType.String);
            SqlDataReader recordTipoMov = cmdPda.ExecuteReader();
            while (recordTipoMov.Read()) {
                string _codigo = recordTipoMov["Tipo"].ToString();
                string _descricao = recordTipoMov["descricao"].ToString();
                try {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("INSERT INTO TipoMov (Codigo, Descricao, AfectaCli, AfectaStk, UltNumero, UltData, UltHash) ");
                    sb.Append("VALUES (@Codigo, @Descricao, @AfectaCli, @AfectaStk, @UltNumero, @UltData, @UltHash ) ");
                    cmdLite.CommandText = sb.ToString();
                    cmdLite.Parameters["@Codigo"].Value = recordTipoMov["Tipo"];
                    cmdLite.Parameters["@Descricao"].Value = recordTipoMov["Descricao"];
                    cmdLite.Parameters["@AfectaCli"].Value = recordTipoMov["AfectaCli"];
                    cmdLite.Parameters["@AfectaStk"].Value = recordTipoMov["AfectaStk"];
                    // The last number, date and hash of each document type are carried to the
                    // device as stored on the server.
                    cmdLite.Parameters["@UltNumero"].Value = recordTipoMov["UltNumero"];
                    cmdLite.Parameters["@UltData"].Value = recordTipoMov["UltData"];
                    cmdLite.Parameters["@UltHash"].Value = recordTipoMov["UltHash"];
                    cmdLite.ExecuteNonQuery();
                    nrRecords++;
                } catch (Exception excp2) {
                    b = String.Format("exp_Exception found.\nDocument types Table({0})\n{1}", _codigo, excp2.Message);
                    break;
                }
            }
            recordTipoMov.Close();

            //Produtos Comprados por Produto
            nrRecords = 0;
            cmdPda.Parameters.Clear();
            cmdPda.Parameters.Add("@Vendedor", SqlDbType.VarChar).Value = Vendedor;
            // Movement history is read ordered by data and copied row for row, with no
            // aggregation.
            cmdPda.CommandText = "Select * from PDA_Vet_MovProduto where vendedor=@Vendedor order by data";
            cmdPda.Connection = cnnSql;
            cmdLite.Connection = cnnLite;
            cmdLite.CommandText = "Delete from MovProdutoHist";
            cmdLite.ExecuteNonQuery();
            cmdLite.Parameters.Clear();
            cmdLite.Parameters.Add("@Vendedor", DbType.String);
            cmdLite.Parameters.Add("@Data", DbType.String);
            cmdLite.Parameters.Add("@Cliente", DbType.String);
            cmdLite.Parameters.Add("@Movimento", DbType.String);
            cmdLite.Parameters.Add("@NumSanitario_ANIMAl", DbType.String);
            cmdLite.Parameters.Add("@NumSanitario_Semen", DbType.String);
            cmdLite.Parameters.Add("@Patologia", DbType.String);
            cmdLite.Parameters.Add("@Produto", DbType.String);
            cmdLite.Parameters.Add("@ProdutoDescricao", DbType.String);
            cmdLite.Parameters.Add("@Quantidade", DbType.Currency);
            cmdLite.Parameters.Add("@Preco", DbType.Currency);
            cmdLite.Parameters.Add("@DescontoPer1", DbType.Currency);
            cmdLite.Parameters.Add("@DescontoPer2", DbType.Currency);
            cmdLite.Parameters.Add("@DescontoPer3", DbType.Currency);
            cmdLite.Parameters.Add("@IvaTaxa", DbType.Currency);
            cmdLite.Parameters.Add("@ObsLinha", DbType.String);
            SqlDataReader recordProdutoMovHist = cmdPda.ExecuteReader();
            while (recordProdutoMovHist.Read()) {
                string _produto = recordProdutoMovHist["produto"].ToString();
                string _produtodescricao = recordProdutoMovHist["produtodescricao"].ToString();
                try {
                    StringBuilder sb = new StringBuilder();
                    // NR_MovPro is written as a literal 0 for every imported history row. It is
                    // not taken from the server.
                    sb.Append("INSERT INTO MovProdutoHist (Vendedor, Data, Cliente, Movimento, NumSanitario_ANIMAl, NumSanitario_Semen, Patologia, Produto, ProdutoDescricao, Quantidade, Preco, DescontoPer1, DescontoPer2, DescontoPer3, IvaTaxa, ObsLinha, NR_MovPro) ");
                    sb.Append("VALUES (@Vendedor, @Data, @Cliente, @Movimento, @NumSanitario_ANIMAl, @NumSanitario_Semen, @Patologia, @Produto, @ProdutoDescricao, @Quantidade, @Preco, @DescontoPer1, @DescontoPer2, @DescontoPer3, @IvaTaxa, @ObsLinha,0 ) ");
                    cmdLite.CommandText = sb.ToString();
                    cmdLite.Parameters["@Vendedor"].Value = recordProdutoMovHist["Vendedor"];
                    cmdLite.Parameters["@Data"].Value = recordProdutoMovHist["Data"];
                    cmdLite.Parameters["@Cliente"].Value = recordProdutoMovHist["Cliente"];
                    cmdLite.Parameters["@Movimento"].Value = recordProdutoMovHist["Movimento"];
                    cmdLite.Parameters["@NumSanitario_ANIMAl"].Value = recordProdutoMovHist["NumSanitario_ANIMAl"];
                    cmdLite.Parameters["@NumSanitario_Semen"].Value = recordProdutoMovHist["NumSanitario_Semen"];
                    cmdLite.Parameters["@Patologia"].Value = recordProdutoMovHist["Patologia"];
                    cmdLite.Parameters["@Produto"].Value = recordProdutoMovHist["Produto"];
                    cmdLite.Parameters["@ProdutoDescricao"].Value = recordProdutoMovHist["ProdutoDescricao"];
                    cmdLite.Parameters["@Quantidade"].Value = recordProdutoMovHist["Quantidade"];
                    cmdLite.Parameters["@Preco"].Value = recordProdutoMovHist["Preco"];
                    cmdLite.Parameters["@DescontoPer1"].Value = recordProdutoMovHist["DescontoPer1"];
                    cmdLite.Parameters["@DescontoPer2"].Value = recordProdutoMovHist["DescontoPer2"];
                    cmdLite.Parameters["@DescontoPer3"].Value = recordProdutoMovHist["DescontoPer3"];
                    cmdLite.Parameters["@IvaTaxa"].Value = recordProdutoMovHist["IvaTaxa"];
                    cmdLite.Parameters["@ObsLinha"].Value = recordProdutoMovHist["ObsLinha"];
                    cmdLite.ExecuteNonQuery();
                    nrRecords++;
                } catch (Exception excp2) {
                    b = String.Format("exp_Exception found.\nProducts history table({0})\n{1}", _produto, excp2.Message);
                    break;
                }
            }
            recordProdutoMovHist.Close();

            //Armazens existencias
            nrRecords = 0;
            cmdPda = new SqlCommand();
            // Stock is summed per product and warehouse. For example, rows (P1, A1, 5) and (P1,
            // A1, 3) become one row (P1, A1, 8).
            cmdPda.CommandText = "Select distinct " +
                                         " Produto, Armazem, Sum(Existencia) as Existencia " +
                                         "from PDA_ArmazensExistencia " +
                                         "Where Vendedor=@Vendedor " +
                                         "Group By Produto, Armazem " +
                                         "Order By Produto, Armazem";
            // Unlike the other sections, this parameter has size 3, so seller codes of up to three
            // characters reach the filter.
            cmdPda.Parameters.Add("@Vendedor", SqlDbType.VarChar, 3).Value = Vendedor;
            cmdPda.Connection = cnnSql;
            cmdLite = new SQLiteCommand();
            cmdLite.Connection = cnnLite;
            cmdLite.CommandText = "Delete from ArmazensExistencias";
            cmdLite.ExecuteNonQuery();
            SqlDataReader recordArmExistencias = cmdPda.ExecuteReader();
            while (recordArmExistencias.Read()) {
                string _produto = recordArmExistencias["produto"].ToString();
                string _armazem = recordArmExistencias["Armazem"].ToString();
                try {
                    cmdLite.Parameters.Clear();
                    StringBuilder sb = new StringBuilder();
                    sb.Append("INSERT INTO ArmazensExistencias (Produto, Armazem, Existencia) ");
                    sb.Append("VALUES (@Produto, @Armazem, @Existencia) ");
                    cmdLite.CommandText = sb.ToString();
                    cmdLite.Parameters.Add("@Produto", DbType.String).Value = recordArmExistencias["Produto"];
                    cmdLite.Parameters.Add("@Armazem", DbType.String).Value = recordArmExistencias["Armazem"];
                    cmdLite.Parameters.Add("@Existencia", DbType.Currency).Value = recordArmExistencias["Existencia"];
                    cmdLite.ExecuteNonQuery();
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
                if(cnnLite.State == System.Data.ConnectionState.Open) { cnnLite.Close(); }
                b = String.Format("exp_Exception found! Can't import.\n{0}", Ex.Message);
            }

            // Runs on success and on failure, so both data connections are closed and disposed
            // before the file is handled.
            if(cnnSql.State == System.Data.ConnectionState.Open) { cnnSql.Close(); }
            if (cnnLite.State == System.Data.ConnectionState.Open) {
                // Restores synchronous to 1 before closing. This happens only while the SQLite
                // connection is still open, so the outer catch path skips it.
                cmdOpt.CommandText = "PRAGMA synchronous = 1";
                cmdOpt.ExecuteNonQuery();
                cnnLite.Close();
            }
            cnnSql.Dispose();
            cnnLite.Dispose();
            
            #region CONVERT SQLITE DATABASE TO BASE 64 STRING
            // The file is read and encoded only when no step left a message in b. After any
            // failure it is neither read nor deleted.
            if (b.Trim().Length == 0) {
                //Convert
                FileStream fsDatabase = System.IO.File.Open(databaseName, FileMode.Open);
                // The whole SQLite file is loaded into one byte array sized to the file length.
                byte[] datas = new byte[fsDatabase.Length];
                fsDatabase.Read(datas, 0, (int)fsDatabase.Length);
                fsDatabase.Close();
                // The Base64 text of the file replaces the empty b and becomes the success result.
                b = Convert.ToBase64String(datas);
                //Delete
                try {
                    // Once encoded, the file is no longer needed. A failed delete is only logged,
                    // and the encoded data is still returned.
                    System.IO.File.Delete(databaseName);
                } catch (Exception Ex) {
                    WriteEventLog(Ex, "SQLToDevice", "DeleteFile", System.Diagnostics.EventLogEntryType.Error);
                }
            }
            // Releases the seller on both the success and the error paths that reach this point,
            // then closes the connection used for that call.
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
