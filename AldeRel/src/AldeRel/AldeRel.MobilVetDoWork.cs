/*
 * Copies one seller's data from a SQL Server database into a SQLite file and then renames that
 * file, as the DoWork handler of a background worker. The seller is locked on the server first.
 * The server-side preparation is run, either as an Agent job or through ExecuteJobSteps, and the
 * code waits until pda_config has rows for the seller. Eleven server tables or views are then read
 * in a fixed order, and each one replaces the contents of a matching SQLite table. Errors go to
 * MainMod.AddPrepDbError, keyed by the file name without its last three characters, and the seller
 * is unlocked again on most exit paths.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Data.SQLite;
using System.IO;

/***
 * Importa dados de sqlServer para arquivos sqlite(PDA)
 ***/

namespace AldeRel
{
    public partial class AldeRel : EN_IAndroidImport
    {
        /// <summary>
        /// The worker argument must be a bgwArgs_MobVet_CriaDB, or the cast on the first line
        /// throws. The method reports problems through MainMod.AddPrepDbError rather than by
        /// throwing. It sets e.Result only when ExecuteJobSteps returns a message. It renames
        /// db_filename to the same name without its last three characters only when the outer try
        /// block completes.
        /// </summary>
        private void MobilVet_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // recupera parametros
            bgwArgs_MobVet_CriaDB myArg = (bgwArgs_MobVet_CriaDB)e.Argument;

            // The SQL Server connection string is built by MainMod.ConnStrManual from the s, db, u
            // and p fields of the argument. The same four values are reused later for the msdb
            // connection and for ExecuteJobSteps.
            SqlConnection con = new SqlConnection(MainMod.ConnStrManual(myArg.s, myArg.db, myArg.u, myArg.p));
            try
            {
                // If the open fails, nothing has been locked yet, so the handler only logs the
                // error and returns, with no unlock call.
                con.Open();
            }
            catch (Exception exp)
            {
                // db_filename.Substring(0, Length - 3) drops the last three characters, so a
                // 12-character name gives a 9-character key. Every error report in this method
                // uses that same key. A name shorter than three characters would make Substring
                // throw at this point.
                MainMod.AddPrepDbError(myArg.db_filename.Substring(0, myArg.db_filename.Length - 3), string.Format("exp_Exception Found!\n{0}", exp.Message));
                return;
            }

            // bloqueia vendedor
            if (!LockVendedor(con, myArg.db, myArg.vendedor,false))
            {
                // Locking failed, so the lock is not released here. The server connection is
                // closed and disposed before the message is logged.
                con.Close();
                con.Dispose();
                // The text says the seller is already using the transfer service, which is the
                // case LockVendedor reports by returning false.
                MainMod.AddPrepDbError(myArg.db_filename.Substring(0, myArg.db_filename.Length - 3), string.Format("exp_Exception found!\n{0}", "This seller is using the transfer service.\r\nCan't import"));
                return;
            }

            // abrir ligacao ao sqlLite
            SQLiteConnection sqliteConn = new SQLiteConnection(myArg.connstrLite);

            DateTime StartDate = DateTime.Now;

            SQLiteCommand sqliteCmd = new SQLiteCommand(sqliteConn);
            try
            {
                // From here on the seller is locked, so this catch block and every later exit path
                // call LockVendedor with true to release it.
                sqliteConn.Open();

                // SQLite journal_mode OFF removes the rollback journal, so the bulk deletes and
                // inserts below do not write one. Nothing later in the method sets the journal
                // mode back.
                sqliteCmd.CommandText  = "PRAGMA journal_mode = OFF";
                sqliteCmd.ExecuteNonQuery();
                // synchronous = 0 stops SQLite from waiting for disk syncs after each write. This
                // makes the many single-row inserts faster, and the setting is raised to 1 after
                // the copy.
                sqliteCmd.CommandText = "PRAGMA synchronous = 0";
                sqliteCmd.ExecuteNonQuery();
            }
            catch (Exception exp)
            {
                // The SQLite file could not be opened or prepared. The lock taken above is
                // released before the connections are disposed and the error is logged.
                LockVendedor(con, myArg.db, myArg.vendedor, true);
                con.Close();
                con.Dispose();
                sqliteCmd.Dispose();
                sqliteConn.Dispose();
                MainMod.AddPrepDbError(myArg.db_filename.Substring(0, myArg.db_filename.Length - 3), string.Format("exp_Exception found!\n{0}", exp.Message));
                return;
            }

            // This flag is set only by the outer catch block. Errors in a single table loop are
            // logged and end that loop, but they leave the flag false, so the file is still
            // renamed.
            bool importFailed = false;
            try
            {
                SqlCommand myCmd;
                // Only SqlException is caught at this level. Any other exception from this block
                // goes to the outer catch, which sets importFailed instead of returning.
                try
                {
                    // apaga dados vendedor do servidor
                    myCmd = new SqlCommand();
                    // Existing pda_config rows for the seller are deleted first. The polling loop
                    // further down then sees rows only after this run has produced them again.
                    myCmd.Connection = con;
                    myCmd.CommandText = "Delete from pda_config where vendedor=@v";
                    myCmd.Parameters.Add("@v", SqlDbType.NChar, 2).Value = myArg.vendedor;
                    // The seller code is sent as NChar of length 2. Later queries bind the same
                    // value as VarChar(2), VarChar(3) or an untyped AddWithValue parameter.
                    myCmd.ExecuteNonQuery();

                    // ###  importa dados servidor sql

                    // verifica se existe tabela TabJobs
                    myCmd.CommandText = "Select COUNT(Name) from SysObjects Where xtype='u' and name='tabjobs'";
                    // TabJobs first holds the number of user tables called tabjobs, either 0 or 1.
                    // It is then overwritten with the number of TabJobs rows for this seller. If
                    // either query throws, the empty catch keeps the last value assigned, and that
                    // can be 0.
                    int TabJobs = 0;
                    try
                    { 
                        // MainMod.drint turns the scalar result into an int, and the branch below
                        // only checks it against zero.
                        TabJobs = MainMod.drint(myCmd.ExecuteScalar());
                        if (TabJobs != 0)
                        { 
                        // The extra string.Format argument does not appear in the text, because
                        // the seller goes in through the @Vendedor parameter added on the next
                        // line. The earlier @v parameter is still attached to this command.
                        myCmd.CommandText = string.Format("Select Count(NumRegisto) from TabJobs Where Vendedor=@Vendedor", myArg.vendedor);
                        myCmd.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = myArg.vendedor;
                        TabJobs = MainMod.drint(myCmd.ExecuteScalar());

                        }
                    }
                    catch (Exception exp) { }

                    // myCmd is disposed here, but the variable is assigned again inside the
                    // polling loop before it is used.
                    myCmd.Dispose();

                    // If TabJobs is 0 (no tabjobs table, no rows for the seller, or an exception
                    // in the check), the server export is started as a SQL Server Agent job.
                    // Otherwise its steps are run directly through ExecuteJobSteps.
                    if (TabJobs == 0)
                    {
                        // The job name is built from the database and the seller. For database X
                        // and seller 07 it reads "X - Export to PDA - (Vendedor 07)", so a job
                        // with exactly that name has to exist on the server.
                        string jobToRun = string.Format("{0} - Export to PDA - (Vendedor {1})", myArg.db, myArg.vendedor);
                        // sp_start_job lives in msdb, so a separate connection to that database is
                        // opened with the same server and credentials.
                        SqlConnection conJobs = new SqlConnection(MainMod.ConnStrManual(myArg.s, "MSDB", myArg.u, myArg.p));
                        try
                        {
                            conJobs.Open();
                            SqlCommand myCmdJob = new SqlCommand();
                            myCmdJob.Connection = conJobs;
                            // sp_start_job only starts the job and returns without waiting for it
                            // to finish. That is why the loop below polls pda_config until the job
                            // has written the seller's rows.
                            myCmdJob.CommandText = "sp_start_job @job_name = @JobName";
                            myCmdJob.Parameters.AddWithValue("@JobName", jobToRun);
                            myCmdJob.ExecuteNonQuery();

                            myCmdJob.Dispose();
                            conJobs.Close();
                        }
                        finally
                        {
                            // The finally block disposes the msdb connection even when opening it
                            // or starting the job throws. That SqlException still reaches the
                            // catch below, which unlocks the seller and returns.
                            conJobs.Dispose();
                        }
                    }
                    else
                    {
                        // ExecuteJobSteps gets the same connection details and the seller. An
                        // empty or whitespace-only string means success, and any other text is
                        // treated as the error message.
                        string jobResult = ExecuteJobSteps(myArg.s, myArg.db, myArg.u, myArg.p, myArg.vendedor);
                        // For a result such as "  " the trimmed length is 0 and the copy goes on.
                        // Any visible text stops the import.
                        if (jobResult.Trim().Length > 0)
                        {
                            LockVendedor(con, myArg.db, myArg.vendedor, true);

                            con.Close();
                            sqliteConn.Close();

                            con.Dispose();
                            sqliteConn.Dispose();

                            MainMod.AddPrepDbError(myArg.db_filename.Substring(0, myArg.db_filename.Length - 3), jobResult);
                            // This is the only path in the method that sets e.Result. It passes
                            // the job message to the RunWorkerCompleted handler.
                            e.Result = jobResult;
                            return;
                        }
                    }
                }
                catch (SqlException exp)
                {
                    // Server errors from the delete, the job start or ExecuteJobSteps end up here.
                    // The seller is unlocked, the error is logged, and both connections are closed
                    // and disposed. The file is not renamed.
                    LockVendedor(con, myArg.db, myArg.vendedor, true);
                    MainMod.AddPrepDbError(myArg.db_filename.Substring(0, myArg.db_filename.Length - 3), string.Format("exp_Exception found!\n{0}", exp.Message));

                    con.Close();
                    sqliteConn.Close();

                    con.Dispose();
                    sqliteConn.Dispose();
                    return;
                }


                // The loop ends only when pda_config has at least one row for the seller. When the
                // time limit passes first, the exception thrown goes to the outer catch, which
                // marks the import as failed.
                bool error = true;
                // The deadline is cmdTimeout seconds from now. With cmdTimeout = 60 and a poll
                // every 2000 ms, about 30 checks are made before SemPdaConfig is thrown.
                DateTime limite = DateTime.Now.AddSeconds(cmdTimeout);
                do
                {
                    myCmd = new SqlCommand();
                    myCmd.Connection = con;
                    myCmd.CommandText = "Select count(*) from pda_config with (nolock) where vendedor=@Vendedor";
                    myCmd.Parameters.AddWithValue("@Vendedor", myArg.vendedor);
                    // WITH (NOLOCK) lets the count read rows that the export is still writing, so
                    // the wait does not block on its locks. COUNT(*) comes back as an int, which
                    // makes the direct cast valid.
                    int count = (int)myCmd.ExecuteScalar();
                    myCmd.Dispose();

                    // A count of zero before the deadline leads to a MainMod.Espera(2000) call and
                    // another query on a new command object.
                    if (count != 0) error = false;
                    else if (DateTime.Now > limite) throw SemPdaConfig(myArg.vendedor);
                    else MainMod.Espera(2000);
                }
                while (error);


                // TabelaPda receives the command object from the last poll together with the
                // seller and database. The command is executed right after that call, with
                // whatever text and parameters it holds at that point.
                TabelaPda(myCmd, myArg.vendedor, myArg.db);
                // This command runs on the server connection after pda_config is confirmed and
                // before any SQLite table is changed.
                myCmd.ExecuteNonQuery();

                SqlCommand cmd1 = new SqlCommand();
                SQLiteCommand cmd2 = new SQLiteCommand();
                SqlDataReader dr;
                int tableNumber = -1;
                long numrows = 0;

                String Comando = "";

                // Comando is read from the first row of PDA_Servico only. If the table has no rows
                // it stays an empty string, and it is copied into every Config row inserted below.
                SqlCommand ComandoCmd = new SqlCommand();
                ComandoCmd.Connection = con;
                ComandoCmd.CommandText = "Select Comando from PDA_Servico";
                SqlDataReader drComando = ComandoCmd.ExecuteReader();
                // Read is called only once, so any further PDA_Servico rows are skipped. The
                // reader is closed before the next reader opens on the same connection.
                if (drComando.Read())
                {
                    Comando = drComando["Comando"].ToString();
                }
                drComando.Close();
                drComando.Dispose();
                ComandoCmd.Dispose();

                numrows = 0;
                tableNumber++;

                // The same cmd1 is reused for the customer query below. The @Vendedor parameter
                // added here is still attached when the text changes to PDA_Clientes.
                cmd1 = new SqlCommand();
                cmd1.CommandText = "Select * from PDA_Config where vendedor=@Vendedor ";
                cmd1.Parameters.AddWithValue("@Vendedor", myArg.vendedor);
                cmd1.Connection = con;

                cmd2 = new SQLiteCommand();
                cmd2.Connection = sqliteConn;
                // Every SQLite table is emptied before it is filled. A table whose server query
                // returns no rows therefore ends up empty on the device.
                cmd2.CommandText = "Delete from Config";
                cmd2.ExecuteNonQuery();

                // Each table below follows the same pattern: delete the SQLite rows, read the
                // server rows, insert one SQLite row per server row, and on the first failing row
                // log it and break. A break ends only that table's loop, and the method moves on
                // to the next table.
                dr = cmd1.ExecuteReader();
                while (dr.Read())
                {
                    try
                    {
                        // In the Config loop the parameters are cleared and added again for every
                        // row, while later tables declare them once and only set values.
                        cmd2.Parameters.Clear();

                        StringBuilder sb = new StringBuilder();
                        sb.Append("Insert into Config (");
                        sb.Append("NomeEmpresa,Armazem, ArmazemDescricao, Utilizador,VendedorNome,");
                        sb.Append("TabDescontosMandaDataVazia,TipoPreco,Preco,TipoDesconto,Desconto1,Desconto2,Desconto3,");
                        sb.Append("DecimaisPreco,DecimaisQuantidade,DecimaisGeral,Fornecedor_Contribuinte,Fornecedor_CodigoECN,");
                        sb.Append("AlteraPrecos,AlteraDescontos,TipoRec,UltNumeroRec,TipoRec1,UltNumeroRec1,");
                        sb.Append("MovimentaClientesBloqueados,EmpresaCab1,EmpresaCab2,EmpresaCab3,EmpresaCab4,EmpresaCab5,EmpresaCab6,");
                        sb.Append("EmpresaCab7,PodeLancarZero,FornecedorDefault,ProdutoDefault,SubCentro,UltimaImportacao,");
                        sb.Append("UltimaExportacao, Comando, TextoPrintPDA)");
                        sb.Append(" Values (");
                        sb.Append("@NomeEmpresa,@Armazem,@ArmazemDescricao, @Utilizador,@VendedorNome,");
                        sb.Append("@TabDescontosMandaDataVazia,@TipoPreco,@Preco,@TipoDesconto,@Desconto1,@Desconto2,@Desconto3,");
                        sb.Append("@DecimaisPreco,@DecimaisQuantidade,@DecimaisGeral,@Fornecedor_Contribuinte,@Fornecedor_CodigoECN,");
                        sb.Append("@AlteraPrecos,@AlteraDescontos,@TipoRec,@UltNumeroRec,@TipoRec1,@UltNumeroRec1,");
                        sb.Append("@MovimentaClientesBloqueados,@EmpresaCab1,@EmpresaCab2,@EmpresaCab3,@EmpresaCab4,@EmpresaCab5,@EmpresaCab6,");
                        sb.Append("@EmpresaCab7,@PodeLancarZero,@FornecedorDefault,@ProdutoDefault,@SubCentro,@UltimaImportacao,");
                        sb.Append("@UltimaExportacao, @Comando, @TextoPrintPDA)");

                        cmd2.CommandText = sb.ToString();
                        cmd2.Parameters.Add("@NomeEmpresa", DbType.String).Value = dr["NomeEmpresa"];
                        cmd2.Parameters.Add("@Armazem", DbType.String).Value = dr["armazem"];
                        cmd2.Parameters.Add("@ArmazemDescricao", DbType.String).Value = dr["armazemDescricao"];
                        cmd2.Parameters.Add("@Utilizador", DbType.String).Value = dr["Utilizador"];
                        cmd2.Parameters.Add("@VendedorNome", DbType.String).Value = dr["VendedorDescricao"];
                        // Several SQLite column names differ from the server column names.
                        // VendedorNome comes from VendedorDescricao, EmpresaCab1 to EmpresaCab7
                        // come from Cabecalho1 to Cabecalho7, and PodeLancarZero comes from
                        // PermiteMovimentarPrecoVendaZero.
                        cmd2.Parameters.Add("@TabDescontosMandaDataVazia", DbType.String, 1).Value = dr["TabDescontosMandaDataVazia"];
                        cmd2.Parameters.Add("@TipoPreco", DbType.String).Value = dr["tipopreco"];
                        cmd2.Parameters.Add("@Preco", DbType.String).Value = dr["preco"];
                        cmd2.Parameters.Add("@TipoDesconto", DbType.String).Value = dr["tipodesconto"];
                        cmd2.Parameters.Add("@Desconto1", DbType.String).Value = dr["desconto1"];
                        cmd2.Parameters.Add("@Desconto2", DbType.String).Value = dr["desconto2"];
                        cmd2.Parameters.Add("@Desconto3", DbType.String).Value = dr["Desconto3"];
                        cmd2.Parameters.Add("@DecimaisPreco", DbType.Int16).Value = dr["DecimaisPreco"];
                        cmd2.Parameters.Add("@DecimaisQuantidade", DbType.Int16).Value = dr["DecimaisQuantidade"];
                        cmd2.Parameters.Add("@DecimaisGeral", DbType.Int16).Value = dr["DecimaisGeral"];
                        cmd2.Parameters.Add("@Fornecedor_Contribuinte", DbType.String).Value = dr["fornecedor_contribuinte"];
                        cmd2.Parameters.Add("@Fornecedor_CodigoECN", DbType.String).Value = dr["fornecedor_codigoecn"];
                        cmd2.Parameters.Add("@AlteraPrecos", DbType.String).Value = dr["AlteraPrecos"];
                        cmd2.Parameters.Add("@AlteraDescontos", DbType.String).Value = dr["AlteraDescontos"];
                        cmd2.Parameters.Add("@TipoRec", DbType.String).Value = dr["TipoRec"];
                        cmd2.Parameters.Add("@UltNumeroRec", DbType.String).Value = dr["UltNumeroRec"];
                        cmd2.Parameters.Add("@TipoRec1", DbType.String).Value = dr["TipoRec1"];
                        cmd2.Parameters.Add("@UltNumeroRec1", DbType.String).Value = dr["UltNumeroRec1"];
                        cmd2.Parameters.Add("@MovimentaClientesBloqueados", DbType.String).Value = dr["MovimentaClientesBloqueados"];
                        cmd2.Parameters.Add("@EmpresaCab1", DbType.String).Value = dr["Cabecalho1"];
                        cmd2.Parameters.Add("@EmpresaCab2", DbType.String).Value = dr["Cabecalho2"];
                        cmd2.Parameters.Add("@EmpresaCab3", DbType.String).Value = dr["Cabecalho3"];
                        cmd2.Parameters.Add("@EmpresaCab4", DbType.String).Value = dr["Cabecalho4"];
                        cmd2.Parameters.Add("@EmpresaCab5", DbType.String).Value = dr["Cabecalho5"];
                        cmd2.Parameters.Add("@EmpresaCab6", DbType.String).Value = dr["Cabecalho6"];
                        cmd2.Parameters.Add("@EmpresaCab7", DbType.String).Value = dr["Cabecalho7"];
                        cmd2.Parameters.Add("@PodeLancarZero", DbType.String).Value = dr["PermiteMovimentarPrecoVendaZero"];
                        cmd2.Parameters.Add("@FornecedorDefault", DbType.String).Value = dr["FornecedorDefault"];
                        cmd2.Parameters.Add("@ProdutoDefault", DbType.String).Value = dr["ProdutoDefault"];
                        cmd2.Parameters.Add("@SubCentro", DbType.String).Value = dr["SubCentro"];
                        // UltimaImportacao is stored as text in the yyyy-MM-dd HH:mm:ss form. It
                        // uses the local clock of this machine when the row is written, not a
                        // value from the server.
                        cmd2.Parameters.Add("@UltimaImportacao", DbType.String).Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        // UltimaExportacao starts out as an empty string for every imported Config
                        // row.
                        cmd2.Parameters.Add("@UltimaExportacao", DbType.String).Value = "";
                        cmd2.Parameters.Add("@Comando", DbType.String).Value = Comando;
                        cmd2.Parameters.Add("@TextoPrintPDA", DbType.String).Value = dr["TextoPrintPDA"];
                        cmd2.ExecuteNonQuery();
                        numrows++;

                        // The decimal settings of each Config row are copied into shared MainMod
                        // fields. If there are several rows, the last one wins. The product loop
                        // rounds prices with Config_DecimaisPreco, so Config has to be imported
                        // before Produtos.
                        MainMod.Config_DecimaisPreco = MainMod.drint(dr["DecimaisPreco"]);
                        MainMod.Config_DecimaisQuantidade = MainMod.drint(dr["DecimaisQuantidade"]);
                        MainMod.Config_DecimaisGeral = MainMod.drint(dr["DecimaisGeral"]);
                    }
                    catch (Exception exp)
                    {
                        // A failed Config insert stops the Config loop, but the import goes on.
                        // MainMod.Config_DecimaisPreco then keeps whatever value it already had.
                        MainMod.AddPrepDbError(myArg.db_filename.Substring(0, myArg.db_filename.Length - 3), string.Format("exp_Exception found.\nSettings table\n{0}" , exp.Message));
                        break;
                    }
                }
                // The reader has to be closed before cmd1 runs another query on the same server
                // connection.
                dr.Close();

                numrows = 0;

                // No new command is created here, so the @Vendedor parameter bound when the
                // command was set up for PDA_Config still supplies the seller.
                cmd1.CommandText = "Select * from PDA_Clientes where vendedor=@Vendedor order by Codigo";
                cmd1.Connection = con;

                cmd2.Connection = sqliteConn;
                // cmd2 is still the command used for Config, so its connection is reassigned and
                // its parameters are cleared and declared again below.
                cmd2.CommandText = "Delete from Clientes";
                cmd2.ExecuteNonQuery();

                // The customer parameters are declared once with fixed types. Inside the loop only
                // their values change, so the set of names here must match the placeholders in the
                // INSERT text.
                cmd2.Parameters.Clear();
                cmd2.Parameters.Add("@Codigo", DbType.String);
                cmd2.Parameters.Add("@Descricao", DbType.String);
                cmd2.Parameters.Add("@Deferencia", DbType.String);
                cmd2.Parameters.Add("@Morada", DbType.String);
                cmd2.Parameters.Add("@Localidade", DbType.String);
                cmd2.Parameters.Add("@CodigoPostal", DbType.String);
                cmd2.Parameters.Add("@Grupo", DbType.String);
                cmd2.Parameters.Add("@Familia", DbType.String);
                cmd2.Parameters.Add("@SubFamilia", DbType.String);
                cmd2.Parameters.Add("@Contribuinte", DbType.String);
                cmd2.Parameters.Add("@Situacao", DbType.String);
                cmd2.Parameters.Add("@Telefone", DbType.String);
                cmd2.Parameters.Add("@Telemovel", DbType.String);
                cmd2.Parameters.Add("@Fax", DbType.String);
                cmd2.Parameters.Add("@Email", DbType.String);
                // Credit limit, discounts and balance are declared as Currency. The many Dec and
                // Arre fields, FormulaIVA, Diversos and CondPag are declared as Int16.
                cmd2.Parameters.Add("@LimiteCredito", DbType.Currency);
                cmd2.Parameters.Add("@Desconto1", DbType.Currency);
                cmd2.Parameters.Add("@Desconto2", DbType.Currency);
                cmd2.Parameters.Add("@Desconto3", DbType.Currency);
                cmd2.Parameters.Add("@Precario", DbType.String);
                cmd2.Parameters.Add("@Saldo", DbType.Currency);
                cmd2.Parameters.Add("@NumSercla", DbType.String);
                cmd2.Parameters.Add("@DecValor", DbType.Int16);
                cmd2.Parameters.Add("@DecDesc", DbType.Int16);
                cmd2.Parameters.Add("@DecIva", DbType.Int16);
                cmd2.Parameters.Add("@DecMerLin", DbType.Int16);
                cmd2.Parameters.Add("@DecDescLin", DbType.Int16);
                cmd2.Parameters.Add("@DecIvaLin", DbType.Int16);
                cmd2.Parameters.Add("@DecMerGeral", DbType.Int16);
                cmd2.Parameters.Add("@DecDescGeral", DbType.Int16);
                cmd2.Parameters.Add("@DecIvaGeral", DbType.Int16);
                cmd2.Parameters.Add("@DecTotalGeral", DbType.Int16);
                cmd2.Parameters.Add("@ArreValor", DbType.Int16);
                cmd2.Parameters.Add("@ArreDesc", DbType.Int16);
                cmd2.Parameters.Add("@ArreIva", DbType.Int16);
                cmd2.Parameters.Add("@ArreMerLin", DbType.Int16);
                cmd2.Parameters.Add("@ArreDescLin", DbType.Int16);
                cmd2.Parameters.Add("@ArreIvaLin", DbType.Int16);
                cmd2.Parameters.Add("@ArreMerGeral", DbType.Int16);
                cmd2.Parameters.Add("@ArreDescGeral", DbType.Int16);
                cmd2.Parameters.Add("@ArreIvaGeral", DbType.Int16);
                cmd2.Parameters.Add("@ArreTotalGeral", DbType.Int16);
                cmd2.Parameters.Add("@FormulaIVA", DbType.Int16);
                cmd2.Parameters.Add("@Diversos", DbType.Int16);

                cmd2.Parameters.Add("@CodigoPostal_Codigo", DbType.String);
                cmd2.Parameters.Add("@CondPag", DbType.Int16);
                

                // Rows come in customer code order, so after a break the customers before the
                // failing code are already stored and those after it are not.
                dr = cmd1.ExecuteReader();
                while (dr.Read())
                {
                    // The code and description are read before the try block so the error message
                    // can name the customer that failed.
                    string codigo = dr["codigo"].ToString();
                    string descricao = dr["descricao"].ToString();

                    try
                    {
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

                        // The INSERT text is rebuilt on every row but is the same each time, and
                        // every parameter value is overwritten before the insert runs.
                        cmd2.CommandText = sb.ToString();
                        cmd2.Parameters["@Codigo"].Value = codigo;
                        cmd2.Parameters["@Descricao"].Value = descricao;
                        cmd2.Parameters["@Deferencia"].Value = dr["Deferencia"];
                        cmd2.Parameters["@Morada"].Value = dr["Morada"];
                        cmd2.Parameters["@Localidade"].Value = dr["Localidade"];
                        cmd2.Parameters["@CodigoPostal"].Value = dr["CodigoPostal"];
                        cmd2.Parameters["@Grupo"].Value = dr["Grupo"];
                        cmd2.Parameters["@Familia"].Value = dr["Familia"];
                        cmd2.Parameters["@SubFamilia"].Value = dr["SubFamilia"];
                        cmd2.Parameters["@Contribuinte"].Value = dr["Contribuinte"];
                        cmd2.Parameters["@Situacao"].Value = dr["Situacao"];
                        cmd2.Parameters["@Telefone"].Value = dr["Telefone"];
                        cmd2.Parameters["@Telemovel"].Value = dr["Telemovel"];
                        cmd2.Parameters["@Fax"].Value = dr["Fax"];
                        cmd2.Parameters["@Email"].Value = dr["Email"];
                        cmd2.Parameters["@LimiteCredito"].Value = dr["LimiteCredito"];
                        cmd2.Parameters["@Desconto1"].Value = dr["Desconto1"];
                        cmd2.Parameters["@Desconto2"].Value = dr["Desconto2"];
                        cmd2.Parameters["@Desconto3"].Value = dr["Desconto3"];
                        cmd2.Parameters["@Precario"].Value = dr["Precario"];
                        cmd2.Parameters["@Saldo"].Value = dr["Saldo"];
                        cmd2.Parameters["@NumSercla"].Value = dr["NumSercla"];
                        cmd2.Parameters["@DecValor"].Value = dr["DecValor"];
                        cmd2.Parameters["@DecDesc"].Value = dr["DecDesc"];
                        cmd2.Parameters["@DecIva"].Value = dr["DecIva"];
                        cmd2.Parameters["@DecMerLin"].Value = dr["DecMerLin"];
                        cmd2.Parameters["@DecDescLin"].Value = dr["DecDescLin"];
                        cmd2.Parameters["@DecIvaLin"].Value = dr["DecIvaLin"];
                        cmd2.Parameters["@DecMerGeral"].Value = dr["DecMerGeral"];
                        cmd2.Parameters["@DecDescGeral"].Value = dr["DecDescGeral"];
                        cmd2.Parameters["@DecIvaGeral"].Value = dr["DecIvaGeral"];
                        cmd2.Parameters["@DecTotalGeral"].Value = dr["DecTotalGeral"];
                        cmd2.Parameters["@ArreValor"].Value = dr["ArreValor"];
                        cmd2.Parameters["@ArreDesc"].Value = dr["ArreDesc"];
                        cmd2.Parameters["@ArreIva"].Value = dr["ArreIva"];
                        cmd2.Parameters["@ArreMerLin"].Value = dr["ArreMerLin"];
                        cmd2.Parameters["@ArreDescLin"].Value = dr["ArreDescLin"];
                        cmd2.Parameters["@ArreIvaLin"].Value = dr["ArreIvaLin"];
                        cmd2.Parameters["@ArreMerGeral"].Value = dr["ArreMerGeral"];
                        cmd2.Parameters["@ArreDescGeral"].Value = dr["ArreDescGeral"];
                        cmd2.Parameters["@ArreIvaGeral"].Value = dr["ArreIvaGeral"];
                        cmd2.Parameters["@ArreTotalGeral"].Value = dr["ArreTotalGeral"];
                        cmd2.Parameters["@FormulaIVA"].Value = dr["FormulaIVA"];
                        cmd2.Parameters["@Diversos"].Value = dr["Diversos"];
                        
                        cmd2.Parameters["@CodigoPostal_Codigo"].Value = dr["CodigoPostal_Codigo"];
                        cmd2.Parameters["@CondPag"].Value = dr["CondPag"];


                        cmd2.ExecuteNonQuery();
                        numrows++;
                       
                    }
                    catch (Exception exp)
                    {
                        // The message includes the customer code, and the break leaves the rest of
                        // the customers out of the SQLite file.
                        MainMod.AddPrepDbError(myArg.db_filename.Substring(0, myArg.db_filename.Length - 3), string.Format("exp_Exception found.\nCustomer Table({0})\n{1}",codigo,exp.Message));
                        break;
                    }
                }
                dr.Close();

                
                numrows = 0;

                // From here on each table gets new SqlCommand and SQLiteCommand objects, so no
                // parameters carry over from the customer section.
                cmd1 = new SqlCommand();
                cmd1.CommandText = "Select * from PDA_Produtos where vendedor=@Vendedor order by Codigo";
                cmd1.Parameters.AddWithValue("@Vendedor", myArg.vendedor);
                cmd1.Connection = con;

                // The SQLite command is created without parameters, so this Parameters.Clear call
                // finds nothing to remove.
                cmd2 = new SQLiteCommand();
                cmd2.Connection = sqliteConn;
                cmd2.CommandText = "Delete from Produtos";
                cmd2.ExecuteNonQuery();

                cmd2.Parameters.Clear();
                cmd2.Parameters.Add("@Codigo", DbType.String);
                cmd2.Parameters.Add("@Descricao", DbType.String);
                cmd2.Parameters.Add("@Situacao", DbType.String);
                cmd2.Parameters.Add("@Unidade", DbType.String);
                cmd2.Parameters.Add("@IvaIncluido", DbType.String);
                cmd2.Parameters.Add("@Grupo", DbType.String);
                cmd2.Parameters.Add("@Familia", DbType.String);
                cmd2.Parameters.Add("@SubFamilia", DbType.String);
                // TaxaIva, the seven sale prices, the cost prices, discounts, Existencia,
                // QtyConverteEtiquetas and ValorImposto are Currency. TabIva is a string limited
                // to 2 characters.
                cmd2.Parameters.Add("@TaxaIva", DbType.Currency);
                cmd2.Parameters.Add("@PrecoVenda1", DbType.Currency);
                cmd2.Parameters.Add("@PrecoVenda2", DbType.Currency);
                cmd2.Parameters.Add("@PrecoVenda3", DbType.Currency);
                cmd2.Parameters.Add("@PrecoVenda4", DbType.Currency);
                cmd2.Parameters.Add("@PrecoVenda5", DbType.Currency);
                cmd2.Parameters.Add("@PrecoVenda6", DbType.Currency);
                cmd2.Parameters.Add("@PrecoVenda7", DbType.Currency);
                cmd2.Parameters.Add("@UltPrecoCusto", DbType.Currency);
                cmd2.Parameters.Add("@UltPrecoCompra", DbType.Currency);
                cmd2.Parameters.Add("@PrecoMedioCusto", DbType.Currency);
                cmd2.Parameters.Add("@Desconto1", DbType.Currency);
                cmd2.Parameters.Add("@Desconto2", DbType.Currency);
                cmd2.Parameters.Add("@Desconto3", DbType.Currency);
                cmd2.Parameters.Add("@Lote", DbType.String);
                cmd2.Parameters.Add("@Existencia", DbType.Currency);
                cmd2.Parameters.Add("@QtyConverteEtiquetas", DbType.Currency);
                cmd2.Parameters.Add("@ValorImposto", DbType.Currency);
                cmd2.Parameters.Add("@TabIva", DbType.String, 2);

                dr = cmd1.ExecuteReader();
                while (dr.Read())
                {
                    string codigo = dr["codigo"].ToString();
                    string descricao = dr["descricao"].ToString();

                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("Insert into Produtos (Codigo,Descricao,Situacao,Unidade,IvaIncluido, Grupo, Familia, SubFamilia, TaxaIva,");
                        sb.Append("PrecoVenda1,PrecoVenda2,PrecoVenda3,PrecoVenda4,PrecoVenda5,PrecoVenda6,PrecoVenda7,Desconto1,Desconto2,Desconto3,");
                        sb.Append("Lote,Existencia,QtyConverteEtiquetas,UltPrecoCusto,UltPrecoCompra,PrecoMedioCusto,ValorImposto, TabIva)");
                        sb.Append(" Values (");
                        sb.Append("@Codigo,@Descricao,@Situacao,@Unidade,@IvaIncluido, @Grupo, @Familia, @SubFamilia, @TaxaIva,@PrecoVenda1,");
                        sb.Append("@PrecoVenda2,@PrecoVenda3,@PrecoVenda4,@PrecoVenda5,@PrecoVenda6,@PrecoVenda7,@Desconto1,@Desconto2,@Desconto3,");
                        sb.Append("@Lote,@Existencia,@QtyConverteEtiquetas,@UltPrecoCusto,@UltPrecoCompra,@PrecoMedioCusto,@ValorImposto, @TabIva)");

                        // calcular preço sem iva
                        decimal iva = MainMod.drdecimal(dr["TaxaIva"]);
                        // MainMod.drdecimal converts each server value to a decimal before the VAT
                        // division below.
                        decimal Preco1 = MainMod.drdecimal(dr["PrecoVenda1"]);
                        decimal Preco2 = MainMod.drdecimal(dr["PrecoVenda2"]);
                        decimal Preco3 = MainMod.drdecimal(dr["PrecoVenda3"]);
                        decimal Preco4 = MainMod.drdecimal(dr["PrecoVenda4"]);
                        decimal Preco5 = MainMod.drdecimal(dr["PrecoVenda5"]);
                        decimal Preco6 = MainMod.drdecimal(dr["PrecoVenda6"]);
                        decimal Preco7 = MainMod.drdecimal(dr["PrecoVenda7"]);
                        string tipoiva = dr["IvaIncluido"].ToString();
                        // When IvaIncluido is "1", the seven prices include VAT and are divided by
                        // (1 + rate/100) to give net prices. With TaxaIva 23 and PrecoVenda1 12.30
                        // the result is 12.30 / 1.23 = 10.00. Any other IvaIncluido value leaves
                        // the prices unchanged.
                        if (tipoiva == "1")
                        {
                            Preco1 = Preco1 / (1 + (iva / 100));
                            Preco2 = Preco2 / (1 + (iva / 100));
                            Preco3 = Preco3 / (1 + (iva / 100));
                            Preco4 = Preco4 / (1 + (iva / 100));
                            Preco5 = Preco5 / (1 + (iva / 100));
                            Preco6 = Preco6 / (1 + (iva / 100));
                            Preco7 = Preco7 / (1 + (iva / 100));
                        }

                        cmd2.CommandText = sb.ToString();
                        cmd2.Parameters["@Codigo"].Value = codigo;
                        cmd2.Parameters["@Descricao"].Value = descricao;
                        cmd2.Parameters["@Situacao"].Value = dr["Situacao"];
                        cmd2.Parameters["@Unidade"].Value = dr["Unidade"];
                        cmd2.Parameters["@IvaIncluido"].Value = dr["IvaIncluido"];
                        cmd2.Parameters["@Grupo"].Value = dr["Grupo"];
                        cmd2.Parameters["@Familia"].Value = dr["Familia"];
                        cmd2.Parameters["@SubFamilia"].Value = dr["SubFamilia"];
                        cmd2.Parameters["@TaxaIva"].Value = dr["TaxaIva"];

                        // Each net price is rounded by MainMod.ArredondaVal to the number of
                        // decimals from the imported Config row. The third argument is always 1
                        // here. The TaxaIva and IvaIncluido values are stored as read, so the flag
                        // still says VAT is included even though the stored prices are net.
                        cmd2.Parameters["@PrecoVenda1"].Value = MainMod.ArredondaVal(Preco1, MainMod.Config_DecimaisPreco, 1);
                        cmd2.Parameters["@PrecoVenda2"].Value = MainMod.ArredondaVal(Preco2, MainMod.Config_DecimaisPreco, 1);
                        cmd2.Parameters["@PrecoVenda3"].Value = MainMod.ArredondaVal(Preco3, MainMod.Config_DecimaisPreco, 1);
                        cmd2.Parameters["@PrecoVenda4"].Value = MainMod.ArredondaVal(Preco4, MainMod.Config_DecimaisPreco, 1);
                        cmd2.Parameters["@PrecoVenda5"].Value = MainMod.ArredondaVal(Preco5, MainMod.Config_DecimaisPreco, 1);
                        cmd2.Parameters["@PrecoVenda6"].Value = MainMod.ArredondaVal(Preco6, MainMod.Config_DecimaisPreco, 1);
                        cmd2.Parameters["@PrecoVenda7"].Value = MainMod.ArredondaVal(Preco7, MainMod.Config_DecimaisPreco, 1);

                        // The three cost prices go through drdecimal but are neither divided nor
                        // rounded. The remaining fields are copied straight from the reader.
                        cmd2.Parameters["@UltPrecoCusto"].Value = MainMod.drdecimal(dr["UltPrecoCusto"]);
                        cmd2.Parameters["@UltPrecoCompra"].Value = MainMod.drdecimal(dr["UltPrecoCompra"]);
                        cmd2.Parameters["@PrecoMedioCusto"].Value = MainMod.drdecimal(dr["PrecoMedioCusto"]);
                        cmd2.Parameters["@Desconto1"].Value = dr["Desconto1"];
                        cmd2.Parameters["@Desconto2"].Value = dr["Desconto2"];
                        cmd2.Parameters["@Desconto3"].Value = dr["Desconto3"];
                        cmd2.Parameters["@Lote"].Value = dr["Lote"];
                        cmd2.Parameters["@Existencia"].Value = dr["Existencia"];
                        cmd2.Parameters["@QtyConverteEtiquetas"].Value = dr["QtyConverteEtiquetas"];
                        cmd2.Parameters["@ValorImposto"].Value = dr["ValorImposto"];
                        cmd2.Parameters["@TabIva"].Value = dr["TabIva"];

                        cmd2.ExecuteNonQuery();
                        numrows++;
                    }
                    catch (Exception exp)
                    {
                        MainMod.AddPrepDbError(myArg.db_filename.Substring(0, myArg.db_filename.Length - 3), string.Format("exp_Exception found.\nProducts table({0})\n{1}",codigo,exp.Message));
                        break;
                    }
                }
                dr.Close();
                
               
                numrows = 0;

                cmd1 = new SqlCommand();
                // The animal rows are ordered by NumSanitario, which is also the identifier placed
                // in an error message.
                cmd1.CommandText = "Select * from PDA_Vet_TabAnimais where vendedor=@Vendedor order by NumSanitario";
                cmd1.Parameters.AddWithValue("@Vendedor", myArg.vendedor);
                cmd1.Connection = con;

                cmd2 = new SQLiteCommand();
                cmd2.Connection = sqliteConn;
                cmd2.CommandText = "Delete from Animais";
                cmd2.ExecuteNonQuery();

                cmd2.Parameters.Clear();
                cmd2.Parameters.Add("@NumSanitario", DbType.String);
                cmd2.Parameters.Add("@Descricao", DbType.String);
                cmd2.Parameters.Add("@Tipo", DbType.String);
                cmd2.Parameters.Add("@Raca", DbType.String);
                cmd2.Parameters.Add("@Activo", DbType.String);
                // DiasQuebraParto and DiasGestacao are the only Int16 parameters for animals, and
                // all the others are strings.
                cmd2.Parameters.Add("@DiasQuebraParto", DbType.Int16);
                cmd2.Parameters.Add("@DiasGestacao", DbType.Int16);
                cmd2.Parameters.Add("@ProprietarioActual", DbType.String);

                dr = cmd1.ExecuteReader();
                while (dr.Read())
                {
                    // codigo is used only for the error message, and the insert reads NumSanitario
                    // from the reader again.
                    string codigo = dr["NumSanitario"].ToString();
                    string descricao = dr["descricao"].ToString();

                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("INSERT INTO animais (NumSanitario, Descricao, Tipo, Raca, Activo, ProprietarioActual,DiasQuebraParto, DiasGestacao) ");
                        sb.Append("VALUES (@NumSanitario, @Descricao, @Tipo, @Raca, @Activo, @ProprietarioActual,@DiasQuebraParto, @DiasGestacao ) ");

                        cmd2.CommandText = sb.ToString();
                        cmd2.Parameters["@NumSanitario"].Value = dr["NumSanitario"];
                        cmd2.Parameters["@Descricao"].Value = dr["Descricao"];
                        cmd2.Parameters["@Tipo"].Value = dr["Tipo"];
                        cmd2.Parameters["@Raca"].Value = dr["Raca"];
                        cmd2.Parameters["@Activo"].Value = dr["Activo"];
                        cmd2.Parameters["@DiasQuebraParto"].Value = dr["DiasQuebraParto"];
                        cmd2.Parameters["@DiasGestacao"].Value = dr["DiasGestacao"];
                        cmd2.Parameters["@ProprietarioActual"].Value = dr["ProprietarioActual"];

                        cmd2.ExecuteNonQuery();
                        numrows++;
                    }
                    catch (Exception exp)
                    {
                        MainMod.AddPrepDbError(myArg.db_filename.Substring(0, myArg.db_filename.Length - 3), string.Format("exp_Exception found.\nAnimals table({0})\n{1}",codigo,exp.Message));
                        break;
                    }
                }
                dr.Close();


                numrows = 0;

                cmd1 = new SqlCommand();
                // Semen rows use the same NumSanitario ordering and the same error pattern as
                // animals, with Fornecedor and Produto columns in place of the animal fields.
                cmd1.CommandText = "Select * from PDA_Vet_TabSemen where vendedor=@Vendedor order by NumSanitario";
                cmd1.Parameters.AddWithValue("@Vendedor", myArg.vendedor);
                cmd1.Connection = con;

                cmd2 = new SQLiteCommand();
                cmd2.Connection = sqliteConn;
                cmd2.CommandText = "Delete from Semen";
                cmd2.ExecuteNonQuery();

                cmd2.Parameters.Clear();
                cmd2.Parameters.Add("@NumSanitario", DbType.String);
                cmd2.Parameters.Add("@Descricao", DbType.String);
                cmd2.Parameters.Add("@Tipo", DbType.String);
                cmd2.Parameters.Add("@Raca", DbType.String);
                cmd2.Parameters.Add("@Activo", DbType.String);
                cmd2.Parameters.Add("@Fornecedor", DbType.String);
                cmd2.Parameters.Add("@Produto", DbType.String);
                

                dr = cmd1.ExecuteReader();
                while (dr.Read())
                {
                    string codigo = dr["NumSanitario"].ToString();
                    string descricao = dr["descricao"].ToString();

                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("INSERT INTO Semen (NumSanitario, Descricao, Tipo, Raca, Activo, Fornecedor, Produto) ");
                        sb.Append("VALUES (@NumSanitario, @Descricao, @Tipo, @Raca, @Activo, @Fornecedor, @Produto) ");

                        cmd2.CommandText = sb.ToString();
                        cmd2.Parameters["@NumSanitario"].Value = dr["NumSanitario"];
                        cmd2.Parameters["@Descricao"].Value = dr["Descricao"];
                        cmd2.Parameters["@Tipo"].Value = dr["Tipo"];
                        cmd2.Parameters["@Raca"].Value = dr["Raca"];
                        cmd2.Parameters["@Activo"].Value = dr["Activo"];
                        cmd2.Parameters["@Fornecedor"].Value = dr["Fornecedor"];
                        cmd2.Parameters["@Produto"].Value = dr["Produto"];
                       
                        cmd2.ExecuteNonQuery();
                        numrows++;
                    }
                    catch (Exception exp)
                    {
                        MainMod.AddPrepDbError(myArg.db_filename.Substring(0, myArg.db_filename.Length - 3), string.Format("exp_Exception found.\nSemen Table({0})\n{1}",codigo, exp.Message));
                        break;
                    }
                }
                dr.Close();


                numrows = 0;

                cmd1 = new SqlCommand();
                // PDA_Vet_Vendedores is filtered by the same seller value. Its rows go into the
                // SQLite Vendedores table with the ArmazemINS and CodigoInseminador columns.
                cmd1.CommandText = "Select * from PDA_Vet_Vendedores where vendedor=@Vendedor order by Codigo";
                cmd1.Parameters.AddWithValue("@Vendedor", myArg.vendedor);
                cmd1.Connection = con;

                cmd2 = new SQLiteCommand();
                cmd2.Connection = sqliteConn;
                cmd2.CommandText = "Delete from Vendedores";
                cmd2.ExecuteNonQuery();

                cmd2.Parameters.Clear();
                cmd2.Parameters.Add("@Codigo", DbType.String);
                cmd2.Parameters.Add("@Descricao", DbType.String);
                cmd2.Parameters.Add("@ArmazemINS", DbType.String);
                cmd2.Parameters.Add("@CodigoInseminador", DbType.String);
                
                dr = cmd1.ExecuteReader();
                while (dr.Read())
                {
                    string codigo = dr["codigo"].ToString();
                    string descricao = dr["descricao"].ToString();

                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("INSERT INTO Vendedores (Codigo, Descricao, ArmazemINS,CodigoInseminador) ");
                        sb.Append("VALUES (@Codigo, @Descricao, @ArmazemINS, @CodigoInseminador ) ");

                        cmd2.CommandText = sb.ToString();
                        cmd2.Parameters["@Codigo"].Value = dr["Codigo"];
                        cmd2.Parameters["@Descricao"].Value = dr["Descricao"];
                        cmd2.Parameters["@ArmazemINS"].Value = dr["ArmazemINS"];
                        cmd2.Parameters["@CodigoInseminador"].Value = dr["CodigoInseminador"];
                        
                        cmd2.ExecuteNonQuery();
                        numrows++;
                    }
                    catch (Exception exp)
                    {
                        MainMod.AddPrepDbError(myArg.db_filename.Substring(0, myArg.db_filename.Length - 3), string.Format("exp_Exception found.\nSellers table({0})\n{1}",codigo,exp.Message));
                        break;
                    }
                }
                dr.Close();


                numrows = 0;

                cmd1 = new SqlCommand();
                // PagaComo copies only code and description, and like Config it adds its two
                // parameters again for each row.
                cmd1.CommandText = "Select * from PDA_PagaComo where vendedor=@Vendedor order by codigo";
                cmd1.Parameters.AddWithValue("@Vendedor", myArg.vendedor);
                cmd1.Connection = con;

                cmd2 = new SQLiteCommand();
                cmd2.Connection = sqliteConn;
                cmd2.CommandText = "Delete from PagaComo";
                cmd2.ExecuteNonQuery();

                dr = cmd1.ExecuteReader();
                while (dr.Read())
                {
                    try
                    {
                        // Clearing on every row is needed here, because the parameters are added
                        // rather than reused. Without the clear, the second row's insert would try
                        // to add @codigo a second time.
                        cmd2.Parameters.Clear();

                        StringBuilder sb = new StringBuilder();
                        sb.Append("Insert into PagaComo (Codigo,Descricao)");
                        sb.Append(" Values (@codigo,@descricao)");

                        cmd2.CommandText = sb.ToString();
                        cmd2.Parameters.Add("@codigo", DbType.String).Value = dr["codigo"];
                        cmd2.Parameters.Add("@descricao", DbType.String).Value = dr["descricao"];

                        cmd2.ExecuteNonQuery();
                        numrows++;
                    }
                    catch (Exception exp)
                    {
                        // Only this message and the Config message leave out the failing row's
                        // code.
                        MainMod.AddPrepDbError(myArg.db_filename.Substring(0, myArg.db_filename.Length - 3), string.Format("exp_Exception found.\nPayment Mechanisms Table\n{0}" ,exp.Message));
                        break;
                    }
                }
                dr.Close();

                numrows = 0;

                cmd1 = new SqlCommand();
                // The server column Tipo fills the SQLite column Codigo, so the ORDER BY Tipo is
                // also the order of the codes being inserted.
                cmd1.CommandText = "Select * from PDA_Vet_TabTipoMov where vendedor=@Vendedor order by Tipo";
                cmd1.Parameters.AddWithValue("@Vendedor", myArg.vendedor);
                cmd1.Connection = con;

                cmd2 = new SQLiteCommand();
                cmd2.Connection = sqliteConn;
                cmd2.CommandText = "Delete from TipoMov";
                cmd2.ExecuteNonQuery();

                cmd2.Parameters.Clear();
                cmd2.Parameters.Add("@Codigo", DbType.String);
                cmd2.Parameters.Add("@Descricao", DbType.String);
                cmd2.Parameters.Add("@AfectaCli", DbType.String);
                cmd2.Parameters.Add("@AfectaStk", DbType.String);
                cmd2.Parameters.Add("@UltNumero", DbType.String);
                cmd2.Parameters.Add("@UltData", DbType.String);
                cmd2.Parameters.Add("@UltHash", DbType.String);

                dr = cmd1.ExecuteReader();
                while (dr.Read())
                {
                    // For document types codigo is taken from Tipo, the same column that fills
                    // @Codigo below, so errors name the type code.
                    string codigo = dr["Tipo"].ToString();
                    string descricao = dr["descricao"].ToString();


                    try
                    {

                        StringBuilder sb = new StringBuilder();
                        sb.Append("INSERT INTO TipoMov (Codigo, Descricao, AfectaCli, AfectaStk, UltNumero, UltData, UltHash) ");
                        sb.Append("VALUES (@Codigo, @Descricao, @AfectaCli, @AfectaStk, @UltNumero, @UltData, @UltHash ) ");

                        cmd2.CommandText = sb.ToString();
                        // UltNumero, UltData and UltHash are copied as strings, so whatever text
                        // the server gives for them is what the device receives.
                        cmd2.Parameters["@Codigo"].Value = dr["Tipo"];
                        cmd2.Parameters["@Descricao"].Value = dr["Descricao"];
                        cmd2.Parameters["@AfectaCli"].Value = dr["AfectaCli"];
                        cmd2.Parameters["@AfectaStk"].Value = dr["AfectaStk"];
                        cmd2.Parameters["@UltNumero"].Value = dr["UltNumero"];
                        cmd2.Parameters["@UltData"].Value = dr["UltData"];
                        cmd2.Parameters["@UltHash"].Value = dr["UltHash"];
                        
                        cmd2.ExecuteNonQuery();
                        numrows++;
                    }
                    catch (Exception exp)
                    {
                        MainMod.AddPrepDbError(myArg.db_filename.Substring(0, myArg.db_filename.Length - 3), string.Format("exp_Exception found.\nDocument types Table({0})\n{1}",codigo, exp.Message));
                        break;
                    }
                }
                dr.Close();


                numrows = 0;

                cmd1 = new SqlCommand();
                // Movement history is ordered by date, and all of the parameters below are
                // declared with the fully qualified System.Data.DbType names.
                cmd1.CommandText = "Select * from PDA_Vet_MovProduto where vendedor=@Vendedor order by data";
                cmd1.Parameters.AddWithValue("@Vendedor", myArg.vendedor);
                cmd1.Connection = con;

                cmd2 = new SQLiteCommand();
                cmd2.Connection = sqliteConn;
                cmd2.CommandText = "Delete from MovProdutoHist";
                cmd2.ExecuteNonQuery();

                cmd2.Parameters.Clear();
                cmd2.Parameters.Add("@Vendedor", System.Data.DbType.String);
                cmd2.Parameters.Add("@Data", System.Data.DbType.String);
                cmd2.Parameters.Add("@Cliente", System.Data.DbType.String);
                cmd2.Parameters.Add("@Movimento", System.Data.DbType.String);
                cmd2.Parameters.Add("@NumSanitario_ANIMAl", System.Data.DbType.String);
                cmd2.Parameters.Add("@NumSanitario_Semen", System.Data.DbType.String);
                cmd2.Parameters.Add("@Patologia", System.Data.DbType.String);
                cmd2.Parameters.Add("@Produto", System.Data.DbType.String);
                cmd2.Parameters.Add("@ProdutoDescricao", System.Data.DbType.String);
                cmd2.Parameters.Add("@Quantidade", System.Data.DbType.Currency); 
                cmd2.Parameters.Add("@Preco", System.Data.DbType.Currency);
                cmd2.Parameters.Add("@DescontoPer1", System.Data.DbType.Currency);
                cmd2.Parameters.Add("@DescontoPer2", System.Data.DbType.Currency);
                cmd2.Parameters.Add("@DescontoPer3", System.Data.DbType.Currency); 
                cmd2.Parameters.Add("@IvaTaxa", System.Data.DbType.Currency);
                cmd2.Parameters.Add("@ObsLinha", System.Data.DbType.String);

                dr = cmd1.ExecuteReader();
                while (dr.Read())
                {
                    string codigo = dr["produto"].ToString();
                    string descricao = dr["produtodescricao"].ToString();

                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("INSERT INTO MovProdutoHist (Vendedor, Data, Cliente, Movimento, NumSanitario_ANIMAl, NumSanitario_Semen, Patologia, Produto, ProdutoDescricao, Quantidade, Preco, DescontoPer1, DescontoPer2, DescontoPer3, IvaTaxa, ObsLinha, NR_MovPro) ");
                        // NR_MovPro is set to the literal 0 for every imported history row instead
                        // of being bound from a parameter.
                        sb.Append("VALUES (@Vendedor, @Data, @Cliente, @Movimento, @NumSanitario_ANIMAl, @NumSanitario_Semen, @Patologia, @Produto, @ProdutoDescricao, @Quantidade, @Preco, @DescontoPer1, @DescontoPer2, @DescontoPer3, @IvaTaxa, @ObsLinha,0) ");

                        cmd2.CommandText = sb.ToString();
                        cmd2.Parameters["@Vendedor"].Value = dr["Vendedor"];
                        cmd2.Parameters["@Data"].Value = dr["Data"];
                        cmd2.Parameters["@Cliente"].Value = dr["Cliente"];
                        cmd2.Parameters["@Movimento"].Value = dr["Movimento"];
                        cmd2.Parameters["@NumSanitario_ANIMAl"].Value = dr["NumSanitario_ANIMAl"];
                        cmd2.Parameters["@NumSanitario_Semen"].Value = dr["NumSanitario_Semen"];
                        cmd2.Parameters["@Patologia"].Value = dr["Patologia"];
                        cmd2.Parameters["@Produto"].Value = dr["Produto"];
                        cmd2.Parameters["@ProdutoDescricao"].Value = dr["ProdutoDescricao"];
                        cmd2.Parameters["@Quantidade"].Value = dr["Quantidade"];
                        cmd2.Parameters["@Preco"].Value = dr["Preco"];
                        cmd2.Parameters["@DescontoPer1"].Value = dr["DescontoPer1"];
                        cmd2.Parameters["@DescontoPer2"].Value = dr["DescontoPer2"];
                        cmd2.Parameters["@DescontoPer3"].Value = dr["DescontoPer3"];
                        cmd2.Parameters["@IvaTaxa"].Value = dr["IvaTaxa"];
                        cmd2.Parameters["@ObsLinha"].Value = dr["ObsLinha"];
                        
                        cmd2.ExecuteNonQuery();
                        numrows++;
                    }
                    catch (Exception exp)
                    {
                        MainMod.AddPrepDbError(myArg.db_filename.Substring(0, myArg.db_filename.Length - 3), string.Format("exp_Exception found.\nProduct History Table({0})\n{1}",codigo,exp.Message));
                        break;
                    }
                }
                dr.Close();

                numrows = 0;

                cmd1 = new SqlCommand();
                // Stock is summed per product and warehouse. Two server rows for product A in
                // warehouse 1 with Existencia 3 and 4 become one SQLite row with 7.
                cmd1.CommandText = "Select distinct  Produto, Armazem, Sum(Existencia) as Existencia from PDA_ArmazensExistencia Where Vendedor=@Vendedor Group By Produto, Armazem Order By Produto, Armazem";
                // Here the seller is bound as VarChar of length 3, while the pda_config delete
                // used NChar of length 2.
                cmd1.Parameters.Add("@Vendedor", SqlDbType.VarChar, 3).Value = myArg.vendedor;
                cmd1.Connection = con;

                cmd2 = new SQLiteCommand();
                cmd2.Connection = sqliteConn;
                cmd2.CommandText = "Delete from ArmazensExistencias";
                cmd2.ExecuteNonQuery();




                dr = cmd1.ExecuteReader();
                while (dr.Read())
                {
                    string codigo = dr["produto"].ToString();
                    string descricao = dr["Armazem"].ToString();

                    try
                    {
                        // As with PagaComo, the parameters are added on each row, so they must be
                        // cleared first to avoid duplicate names.
                        cmd2.Parameters.Clear();

                        StringBuilder sb = new StringBuilder();
                        sb.Append("INSERT INTO ArmazensExistencias (Produto, Armazem, Existencia) ");
                        sb.Append("VALUES (@Produto, @Armazem, @Existencia) ");

                        cmd2.CommandText = sb.ToString();
                        cmd2.Parameters.Add("@Produto", DbType.String).Value = dr["Produto"];
                        cmd2.Parameters.Add("@Armazem", DbType.String).Value = dr["Armazem"];
                        // The summed stock is stored as Currency, the same type used for
                        // Existencia in Produtos.
                        cmd2.Parameters.Add("@Existencia", DbType.Currency).Value = dr["Existencia"];
                        cmd2.ExecuteNonQuery();

                        numrows++;
                    }
                    catch (Exception exp)
                    {
                        MainMod.AddPrepDbError(myArg.db_filename.Substring(0, myArg.db_filename.Length - 3), string.Format("exp_Exception found.\nWarehouse table({0})\n{1}",codigo,exp.Message));
                        break;
                    }
                }
                dr.Close();

            }
            catch (Exception exp)
            {
                // Any exception that escapes the copy lands here, including the SemPdaConfig
                // timeout and a failed Delete on a SQLite table. Both connections are closed if
                // they are still open before the error is logged.
                if (con.State == ConnectionState.Open) con.Close();

                if (sqliteConn.State == ConnectionState.Open) sqliteConn.Close();
                MainMod.AddPrepDbError(myArg.db_filename.Substring(0, myArg.db_filename.Length - 3), string.Format("exp_Exception found.\n{0}",exp.Message));
                // Setting this flag keeps the SQLite file under its original name at the end of
                // the method.
                importFailed = true;
            }

            // desbloqueia vendedor
            LockVendedor(con,myArg.db,myArg.vendedor,true);

            // The unlock call just above runs after both success and the outer catch. The server
            // connection is closed only if that catch did not already close it.
            if (con.State == ConnectionState.Open)
                con.Close();

            if (sqliteConn.State == ConnectionState.Open)
            {
                // tira syncrhonous
                sqliteCmd.CommandText = "PRAGMA synchronous = 1";
                // synchronous = 1 brings SQLite disk syncing back before the connection is closed.
                // journal_mode is left as it was set at the start.
                sqliteCmd.ExecuteNonQuery();

                sqliteConn.Close();


            }

            // Both connections are disposed before the rename, so the SQLite file is closed when
            // File.Move runs. File.Move throws if a file with the shortened name already exists,
            // and it is not inside any catch here.
            con.Dispose();
            sqliteConn.Dispose();

            // muda extensao para pda
           if (!importFailed)
               File.Move(myArg.db_filename, myArg.db_filename.Substring(0, myArg.db_filename.Length - 3));
        }



    }
}
