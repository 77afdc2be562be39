/*
 * Builds a SQLite database file holding one seller's data taken from SQL Server, and returns it as
 * Base64 text or as an error string that starts with exp_. SQLToDevice first takes the seller lock
 * through LockVendedor. It then has the server refill pda_config, either through a SQL Server
 * Agent job or through ExecuteJobSteps, and polls until that table has rows for the seller. After
 * that it copies each PDA_ source table into the matching local table, one stage after another,
 * over one SQL Server connection and one SQLite connection. The config stage must run first
 * because it stores decimal settings in MainMod that the products stage uses to round prices, and
 * each return statement after the lock is taken calls LockVendedor again with true.
 */
using System;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace AldeRel
{
    public partial class AldeRel : EN_IAndroidImport
    {
        /// <summary>
        /// The result is either the whole SQLite file as Base64 text or a message starting with
        /// exp_; the underscore is not in the Base64 alphabet, so a caller can tell the two apart
        /// by that prefix. s, db, u and p go to MainMod.ConnStrManual for every SQL Server
        /// connection, and Vendedor filters every source query. Three connections are used with
        /// separate lifetimes: one for LockVendedor only, one for reading source rows and one for
        /// writing the SQLite file.
        /// </summary>
        public string SQLToDevice(string pp, string Vendedor,string cecnVend, string s, string db, string u, string p)
        {
            bool b_Result = false;
            // Holds the text for the error returns; each copy stage also writes its failure
            // message here.
            string s_Resultado = "";
            // lockConnection is a SqlConnection used only for the LockVendedor calls; it stays
            // open until the very end so the closing LockVendedor call can run on it after the
            // data connections are gone.
            SqlConnection lockConnection = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            try
            {
                lockConnection.Open();
            }
            catch (Exception ex)
            {
                // A failed open returns before LockVendedor has been called, so there is nothing
                // to release on this path.
                return "exp_" + ex.Message;
            }
            // LockVendedor with false is the acquiring call; a false result means another run
            // holds this seller, and the method returns an exp_ message before deleting pda_config
            // rows or creating any file.
            if (LockVendedor(lockConnection, db, Vendedor, false) == false)
            {
                lockConnection.Close();
                lockConnection.Dispose();
                return "exp_This seller is currently using the transfer service.\r\nCan't import";
            }

            DateTime dt_InicioExportacao = DateTime.Now;

            string s_ppPath = "";
            // CriaDatabase returns the SQLite connection string and, through the ref argument, the
            // file path; that same path is read back as bytes and deleted at the end, so the two
            // must refer to the same file.
            string sqlCon = CriaDatabase(Vendedor, s, db, ref s_ppPath);

            // A second SQL Server connection carries all source commands and readers, apart from
            // the lock connection; each stage closes its reader before the next stage opens one,
            // which a SqlConnection needs unless multiple active result sets are enabled in its
            // connection string.
            SqlConnection mysqlConnection = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            SQLiteConnection liteConnection = new SQLiteConnection(sqlCon);
            DateTime dt;
            dt = System.DateTime.Now;
            mysqlConnection.Open();
            liteConnection.Open();
            SQLiteCommand sq_liteCommand = new SQLiteCommand(liteConnection);
            // journal_mode OFF drops SQLite's rollback journal and synchronous 0 stops waiting for
            // writes to reach disk, which speeds up the thousands of single-row inserts below;
            // without a journal a failed run cannot roll the file back and simply leaves whatever
            // rows were already written.
            sq_liteCommand.CommandText = "PRAGMA journal_mode = OFF";
            sq_liteCommand.ExecuteNonQuery();
            sq_liteCommand.CommandText = "PRAGMA synchronous = 0";
            sq_liteCommand.ExecuteNonQuery();

            try
            {
                SqlCommand q;
                try
                {
                    q =new SqlCommand();
                    q.Connection = mysqlConnection;
                    // Emptying this seller's pda_config rows is what the wait loop further down
                    // depends on: that loop ends only once fresh rows appear, so rows left by an
                    // earlier run cannot end it early.
                    q.CommandText = "Delete from pda_config where vendedor=@v";
                    // With a parameter size of 2, SqlClient sends at most the first two characters
                    // of Vendedor; every seller filter below uses the same size, so seller codes
                    // are expected to be one or two characters.
                    q.Parameters.Add("@v", SqlDbType.NChar, 2).Value = Vendedor;
                    q.ExecuteNonQuery();

                    // Checks that a user table named tabjobs exists before counting from it, so
                    // databases without that table keep iAux at 0 and take the agent-job path.
                    q.CommandText = "Select COUNT(Name) from SysObjects Where xtype='u' and name='tabjobs'";
                    int iAux = 0;
                    try
                    {
                        // When the table exists, iAux is replaced by the count of TabJobs rows for
                        // this seller. The empty catch keeps whatever iAux held, so if the
                        // existence check returns 1 and the count then fails, iAux stays 1 and the
                        // ExecuteJobSteps path is chosen.
                        iAux = MainMod.drint(q.ExecuteScalar());
                        if (iAux!=0)
                        {
                            // q still carries @v from the delete; SqlClient sends both parameters
                            // and this text only refers to @Vendedor.
                            q.CommandText = "Select Count(NumRegisto) from TabJobs Where Vendedor=@Vendedor";
                            q.Parameters.Add("@Vendedor",SqlDbType.VarChar,2).Value=Vendedor;
                            iAux = MainMod.drint(q.ExecuteScalar());
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    q.Dispose();

                    // Zero means the refill is handed to a SQL Server Agent job; any other count
                    // runs ExecuteJobSteps in this process instead.
                    if (iAux == 0)
                    {
                        // The job name is fixed by pattern: database Sales and seller 01 give
                        // "Sales - Export to PDA - (Vendedor 01)", so an agent job must exist
                        // under exactly that name for this path to work.
                        string s_nomeJob = string.Format("{0} - Export to PDA - (Vendedor {1})", db, Vendedor);
                        // sp_start_job lives in msdb, so a separate connection to that database is
                        // opened with the same server and credentials and closed right after the
                        // call.
                        SqlConnection con = new SqlConnection(MainMod.ConnStrManual(s, "msdb", u, p));
                        con.Open();
                        SqlCommand comm = new SqlCommand();
                        comm.Connection = con;

                        // sp_start_job only starts the job and returns without waiting for its
                        // steps to finish, which is why the polling loop below watches pda_config
                        // instead of treating the end of this call as the end of the refill.
                        comm.CommandText = "exec sp_start_job @job_name = @JobName";
                        comm.Parameters.Add("@JobName", SqlDbType.NVarChar, 128).Value = s_nomeJob;
                        comm.ExecuteNonQuery();
                        comm.Dispose();

                        con.Close();
                        con.Dispose();
                    }
                    else
                    {
                        // A non-blank string from ExecuteJobSteps is taken as an error message:
                        // the seller is released, the data connections are closed and that text is
                        // returned as it is, with no file. A blank or whitespace-only result means
                        // the steps ran and the method goes on to the wait loop.
                        string s_Result = ExecuteJobSteps(s, db, u, p, Vendedor);
                        if (s_Result.Trim().Length > 0)
                        {
                            LockVendedor(lockConnection, db, Vendedor, true);
                            mysqlConnection.Close();
                            liteConnection.Close();
                            mysqlConnection.Dispose();
                            liteConnection.Dispose();
                            return s_Result;
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // Only SqlException is caught here, and the seller is released before the
                    // message is returned; any other exception type from this block goes to the
                    // outer catch further down, which lets the method carry on to the file and
                    // lock steps.
                    LockVendedor(lockConnection, db, Vendedor, true);
                    s_Resultado = "exp_Ocorreu um erro!\n" + ex.Message;
                    mysqlConnection.Close();
                    liteConnection.Close();
                    mysqlConnection.Dispose();
                    liteConnection.Dispose();
                    return s_Resultado;
                }

                // Polls until this seller has at least one pda_config row, calling
                // MainMod.Espera(2000) between attempts; after cmdTimeout seconds without one the
                // job is taken as failed and the outer catch returns the error and frees the seller.
                // With nolock the count can see rows the job has not yet committed, so the copy
                // may start while the job is still writing.
                DateTime limite = DateTime.Now.AddSeconds(cmdTimeout);
                for (; ; )
                {
                    q = new SqlCommand();

                    q.Connection = mysqlConnection;

                    q.CommandText = "Select count(*) from pda_config with (nolock) where vendedor=@Vendedor";
                    q.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = Vendedor;
                    // COUNT(*) comes back from SQL Server as int, so the direct cast matches the
                    // scalar's type.
                    int i = (int)q.ExecuteScalar();
                    q.Dispose();
                    if (i != 0)
                        break;
                    if (DateTime.Now > limite)
                        throw SemPdaConfig(Vendedor);
                    MainMod.Espera(2000);
                }

                // Creates a global temporary table (the ## prefix) whose name joins the
                // upper-cased seller and database: seller ab in database Sales gives
                // [##PDAABSALES] with default constraint DF_ABSALES_datasys. Both parts pass through
                // EscapeBracketIdentifierPart so a ] in them stays inside the bracketed name; see
                // TabelaPda for a table of that name that an earlier export left.
                TabelaPda(q, Vendedor, db);

                q.ExecuteNonQuery();
                SqlCommand cmdSql = new SqlCommand();
                SQLiteCommand cmdLite = new  SQLiteCommand();

                int iStage = -1;
                Int64  rows=0;
                string s1 = "";
                SqlCommand sql = new SqlCommand();
                sql.Connection = mysqlConnection;
                // Only the first PDA_Servico row is read; its Comando text is copied into every
                // Config row and stays empty when the table has no rows. The query has no ORDER
                // BY, so with several rows the one used is whichever SQL Server returns first.
                sql.CommandText = "Select Comando from PDA_Servico";
                SqlDataReader rd_servico = sql.ExecuteReader();
                if (rd_servico.Read())
                {
                    s1 = rd_servico["Comando"].ToString();
                }
                rd_servico.Close();
                rd_servico.Dispose();
                sql.Dispose();

                rows = 0;
                iStage++;
                cmdSql = new SqlCommand();
                // This cmdSql command and its @Vendedor parameter are reused for the customers query,
                // so the parameter added here also filters PDA_Clientes.
                cmdSql.CommandText = "Select * from PDA_Config where vendedor=@Vendedor ";
                cmdSql.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = Vendedor;
                cmdSql.Connection = mysqlConnection;
                cmdLite = new SQLiteCommand();
                cmdLite.Connection = liteConnection;
                // Each local table is emptied before its stage inserts, so the file holds only
                // rows copied during this run.
                cmdLite.CommandText = "Delete from Config";
                cmdLite.ExecuteNonQuery();
                SqlDataReader rd_pda = cmdSql.ExecuteReader();
                // Inside every stage a failing row stores a message naming the table and ends that
                // table's copy, but the method still moves on to the next stage; a later failure
                // replaces an earlier message in s_Resultado.
                while (rd_pda.Read())
                {
                    try
                    {
                        // The parameters are cleared and added again for each row because the
                        // whole insert is rebuilt per row; the SQL text is the same every time.
                        cmdLite.Parameters.Clear();
                        StringBuilder sb = new StringBuilder();
                        sb.Append("Insert into Config (NomeEmpresa,Armazem,VendedorNome,TabDescontosMandaDataVazia,");
                        sb.Append("TipoPreco,Preco,TipoDesconto,Desconto1,Desconto2,Desconto3,DecimaisPreco,DecimaisQuantidade,DecimaisGeral,Fornecedor_Contribuinte,Fornecedor_CodigoECN,");
                        sb.Append("AlteraPrecos,AlteraDescontos,TipoRec,UltNumeroRec,TipoRec1,UltNumeroRec1,MovimentaClientesBloqueados,");
                        sb.Append("EmpresaCab1,EmpresaCab2,EmpresaCab3,EmpresaCab4,EmpresaCab5,EmpresaCab6,EmpresaCab7,EliminaRecibos,AlteraNumerosRecibos,UltimaImportacao,UltimaExportacao, Comando)");
                        sb.Append(" Values (@NomeEmpresa,@Armazem,");
                        sb.Append("@VendedorNome,@TabDescontosMandaDataVazia,@TipoPreco,@Preco,@TipoDesconto,@Desconto1,@Desconto2,@Desconto3,@DecimaisPreco,@DecimaisQuantidade,@DecimaisGeral,");
                        sb.Append("@Fornecedor_Contribuinte,@Fornecedor_CodigoECN,@AlteraPrecos,@AlteraDescontos,@TipoRec,@UltNumeroRec,@TipoRec1,@UltNumeroRec1,@MovimentaClientesBloqueados,");
                        sb.Append("@EmpresaCab1,@EmpresaCab2,@EmpresaCab3,@EmpresaCab4,@EmpresaCab5,@EmpresaCab6,@EmpresaCab7,@EliminaRecibos,@AlteraNumerosRecibos,@UltimaImportacao,@UltimaExportacao, @Comando)");
                        cmdLite.CommandText = sb.ToString();
                        // Values go in as the reader returns them, so a NULL source column arrives
                        // as DBNull and is stored as NULL in SQLite.
                        cmdLite.Parameters.Add("@NomeEmpresa", DbType.String).Value = rd_pda["NomeEmpresa"];
                        cmdLite.Parameters.Add("@Armazem", DbType.String).Value = rd_pda["armazem"];
                        cmdLite.Parameters.Add("@VendedorNome", DbType.String).Value = rd_pda["VendedorDescricao"];
                        cmdLite.Parameters.Add("@TabDescontosMandaDataVazia", DbType.String,1).Value = rd_pda["TabDescontosMandaDataVazia"];
                        cmdLite.Parameters.Add("@TipoPreco", DbType.String).Value = rd_pda["tipopreco"];
                        cmdLite.Parameters.Add("@Preco", DbType.String).Value = rd_pda["preco"];
                        cmdLite.Parameters.Add("@TipoDesconto", DbType.String).Value = rd_pda["tipodesconto"];
                        cmdLite.Parameters.Add("@Desconto1", DbType.String).Value = rd_pda["desconto1"];
                        cmdLite.Parameters.Add("@Desconto2", DbType.String).Value = rd_pda["desconto2"];
                        cmdLite.Parameters.Add("@Desconto3", DbType.String).Value = rd_pda["Desconto3"];
                        cmdLite.Parameters.Add("@DecimaisPreco", DbType.Int16).Value = rd_pda["DecimaisPreco"];
                        cmdLite.Parameters.Add("@DecimaisQuantidade", DbType.Int16).Value = rd_pda["DecimaisQuantidade"];
                        cmdLite.Parameters.Add("@DecimaisGeral", DbType.Int16).Value = rd_pda["DecimaisGeral"];
                        cmdLite.Parameters.Add("@Fornecedor_Contribuinte", DbType.String).Value = rd_pda["fornecedor_contribuinte"];
                        cmdLite.Parameters.Add("@Fornecedor_CodigoECN", DbType.String).Value = rd_pda["fornecedor_codigoecn"];
                        cmdLite.Parameters.Add("@AlteraPrecos", DbType.String).Value = rd_pda["AlteraPrecos"];
                        cmdLite.Parameters.Add("@AlteraDescontos", DbType.String).Value = rd_pda["AlteraDescontos"];
                        cmdLite.Parameters.Add("@TipoRec", DbType.String).Value = rd_pda["TipoRec"];
                        cmdLite.Parameters.Add("@UltNumeroRec", DbType.String).Value = rd_pda["UltNumeroRec"];
                        cmdLite.Parameters.Add("@TipoRec1", DbType.String).Value = rd_pda["TipoRec1"];
                        cmdLite.Parameters.Add("@UltNumeroRec1", DbType.String).Value = rd_pda["UltNumeroRec1"];
                        cmdLite.Parameters.Add("@MovimentaClientesBloqueados", DbType.String).Value = rd_pda["MovimentaClientesBloqueados"];
                        cmdLite.Parameters.Add("@EmpresaCab1", DbType.String).Value = rd_pda["Cabecalho1"];
                        cmdLite.Parameters.Add("@EmpresaCab2", DbType.String).Value = rd_pda["Cabecalho2"];
                        cmdLite.Parameters.Add("@EmpresaCab3", DbType.String).Value = rd_pda["Cabecalho3"];
                        cmdLite.Parameters.Add("@EmpresaCab4", DbType.String).Value = rd_pda["Cabecalho4"];
                        cmdLite.Parameters.Add("@EmpresaCab5", DbType.String).Value = rd_pda["Cabecalho5"];
                        cmdLite.Parameters.Add("@EmpresaCab6", DbType.String).Value = rd_pda["Cabecalho6"];
                        cmdLite.Parameters.Add("@EmpresaCab7", DbType.String).Value = rd_pda["Cabecalho7"];
                        cmdLite.Parameters.Add("@EliminaRecibos", DbType.String).Value = rd_pda["PermiteEliminarRecibos"];
                        cmdLite.Parameters.Add("@AlteraNumerosRecibos", DbType.String).Value = rd_pda["AlterarNumeroRecibo"];
                        // UltimaImportacao is stamped with the server's local time in 24-hour
                        // yyyy-MM-dd HH:mm:ss form, and UltimaExportacao starts as an empty
                        // string.
                        cmdLite.Parameters.Add("@UltimaImportacao", DbType.String).Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        cmdLite.Parameters.Add("@UltimaExportacao", DbType.String).Value = "";
                        cmdLite.Parameters.Add("@Comando", DbType.String).Value = s1;

                        // The three decimal settings are kept in MainMod for later stages: the
                        // products stage rounds its seven sale prices with Config_DecimaisPreco.
                        // With several config rows the last one read wins; with none, whatever
                        // values MainMod already held are used.
                        MainMod.Config_DecimaisPreco = MainMod.drint(rd_pda["DecimaisPreco"]);
                        MainMod.Config_DecimaisQuantidade = MainMod.drint(rd_pda["DecimaisQuantidade"]);
                        MainMod.Config_DecimaisGeral = MainMod.drint(rd_pda["DecimaisGeral"]);

                        cmdLite.ExecuteNonQuery();
                        
                        rows++;
                    }
                    catch (Exception ex)
                    {
                        s_Resultado = "exp_Exception found while exporting the Configurations Table.\n" + ex.Message;
                        break;
                    }
                }
                rd_pda.Close();

                rows = 0;
                // Only CommandText changes; cmdSql keeps the @Vendedor parameter it got for the config
                // query.
                cmdSql.CommandText = "Select * from PDA_Clientes where vendedor=@Vendedor order by Codigo";
                cmdSql.Connection = mysqlConnection;
                cmdLite.Connection = liteConnection;
                cmdLite.CommandText = "Delete from Clientes";
                cmdLite.ExecuteNonQuery();
                cmdLite.Parameters.Clear();

                // Here the parameters are declared once with their types and only their values
                // change per row, so each name looked up inside the loop must match a name added
                // here or the lookup throws.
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
                // Money and discount columns are typed as Currency, while the Dec and Arre columns
                // are typed Int16.
                cmdLite.Parameters.Add("@LimiteCredito", DbType.Currency);
                cmdLite.Parameters.Add("@Desconto1", DbType.Currency);
                cmdLite.Parameters.Add("@Desconto2", DbType.Currency);
                cmdLite.Parameters.Add("@Desconto3", DbType.Currency);
                cmdLite.Parameters.Add("@Precario", DbType.String);
                cmdLite.Parameters.Add("@Saldo", DbType.Currency);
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
                rd_pda = cmdSql.ExecuteReader();
                while (rd_pda.Read())
                {
                    // Code and description are read before the try so the catch can name the
                    // failing customer; ToString turns a database NULL into an empty string.
                    string s_Codigo = rd_pda["codigo"].ToString();
                    string s_Descricao = rd_pda["descricao"].ToString();
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("Insert into Clientes (Codigo,Descricao,Deferencia,Morada,Localidade,CodigoPostal,Grupo,Familia,SubFamilia,");
                        sb.Append("Contribuinte,Situacao,Telefone,Telemovel,Fax,Email,");
                        sb.Append("LimiteCredito,Desconto1,Desconto2,Desconto3,Precario,Saldo, ");
                        sb.Append("DecValor, DecDesc, DecIva, DecMerLin, DecDescLin, DecIvaLin, DecMerGeral, ");
                        sb.Append("DecDescGeral, DecIvaGeral, DecTotalGeral, ArreValor, ArreDesc, ArreIva, ");
                        sb.Append("ArreMerLin, ArreDescLin, ArreIvaLin, ArreMerGeral, ArreDescGeral, ArreIvaGeral, ");
                        sb.Append("ArreTotalGeral, FormulaIVA)");
                        sb.Append("Values (@Codigo,@Descricao,@Deferencia,@Morada,@Localidade,@CodigoPostal,@Grupo,@Familia,@SubFamilia,");
                        sb.Append("@Contribuinte,@Situacao,@Telefone,@Telemovel,@Fax,@Email,");
                        sb.Append("@LimiteCredito,@Desconto1,@Desconto2,@Desconto3,@Precario,@Saldo, ");
                        sb.Append("@DecValor, @DecDesc, @DecIva, @DecMerLin, @DecDescLin, @DecIvaLin, @DecMerGeral, ");
                        sb.Append("@DecDescGeral, @DecIvaGeral, @DecTotalGeral, @ArreValor, @ArreDesc, @ArreIva, ");
                        sb.Append("@ArreMerLin, @ArreDescLin, @ArreIvaLin, @ArreMerGeral, @ArreDescGeral, @ArreIvaGeral, ");
                        sb.Append("@ArreTotalGeral, @FormulaIVA)");
                        cmdLite.CommandText = sb.ToString();
                        cmdLite.Parameters["@Codigo"].Value = s_Codigo;
                        cmdLite.Parameters["@Descricao"].Value = s_Descricao;
                        cmdLite.Parameters["@Deferencia"].Value = rd_pda["Deferencia"];
                        cmdLite.Parameters["@Morada"].Value = rd_pda["Morada"];
                        cmdLite.Parameters["@Localidade"].Value = rd_pda["Localidade"];
                        cmdLite.Parameters["@CodigoPostal"].Value = rd_pda["CodigoPostal"];
                        cmdLite.Parameters["@Grupo"].Value = rd_pda["Grupo"];
                        cmdLite.Parameters["@Familia"].Value = rd_pda["Familia"];
                        cmdLite.Parameters["@SubFamilia"].Value = rd_pda["SubFamilia"];
                        cmdLite.Parameters["@Contribuinte"].Value = rd_pda["Contribuinte"];
                        cmdLite.Parameters["@Situacao"].Value = rd_pda["Situacao"];
                        cmdLite.Parameters["@Telefone"].Value = rd_pda["Telefone"];
                        cmdLite.Parameters["@Telemovel"].Value = rd_pda["Telemovel"];
                        cmdLite.Parameters["@Fax"].Value = rd_pda["Fax"];
                        cmdLite.Parameters["@Email"].Value = rd_pda["Email"];
                        cmdLite.Parameters["@LimiteCredito"].Value = rd_pda["LimiteCredito"];
                        cmdLite.Parameters["@Desconto1"].Value = rd_pda["Desconto1"];
                        cmdLite.Parameters["@Desconto2"].Value = rd_pda["Desconto2"];
                        cmdLite.Parameters["@Desconto3"].Value = rd_pda["Desconto3"];
                        cmdLite.Parameters["@Precario"].Value = rd_pda["Precario"];
                        cmdLite.Parameters["@Saldo"].Value = rd_pda["Saldo"];
                        cmdLite.Parameters["@DecValor"].Value = rd_pda["DecValor"];
                        cmdLite.Parameters["@DecDesc"].Value = rd_pda["DecDesc"];
                        cmdLite.Parameters["@DecIva"].Value = rd_pda["DecIva"];
                        cmdLite.Parameters["@DecMerLin"].Value = rd_pda["DecMerLin"];
                        cmdLite.Parameters["@DecDescLin"].Value = rd_pda["DecDescLin"];
                        cmdLite.Parameters["@DecIvaLin"].Value = rd_pda["DecIvaLin"];
                        cmdLite.Parameters["@DecMerGeral"].Value = rd_pda["DecMerGeral"];
                        cmdLite.Parameters["@DecDescGeral"].Value = rd_pda["DecDescGeral"];
                        cmdLite.Parameters["@DecIvaGeral"].Value = rd_pda["DecIvaGeral"];
                        cmdLite.Parameters["@DecTotalGeral"].Value = rd_pda["DecTotalGeral"];
                        cmdLite.Parameters["@ArreValor"].Value = rd_pda["ArreValor"];
                        cmdLite.Parameters["@ArreDesc"].Value = rd_pda["ArreDesc"];
                        cmdLite.Parameters["@ArreIva"].Value = rd_pda["ArreIva"];
                        cmdLite.Parameters["@ArreMerLin"].Value = rd_pda["ArreMerLin"];
                        cmdLite.Parameters["@ArreDescLin"].Value = rd_pda["ArreDescLin"];
                        cmdLite.Parameters["@ArreIvaLin"].Value = rd_pda["ArreIvaLin"];
                        cmdLite.Parameters["@ArreMerGeral"].Value = rd_pda["ArreMerGeral"];
                        cmdLite.Parameters["@ArreDescGeral"].Value = rd_pda["ArreDescGeral"];
                        cmdLite.Parameters["@ArreIvaGeral"].Value = rd_pda["ArreIvaGeral"];
                        cmdLite.Parameters["@ArreTotalGeral"].Value = rd_pda["ArreTotalGeral"];
                        cmdLite.Parameters["@FormulaIVA"].Value = rd_pda["FormulaIVA"];
                        cmdLite.ExecuteNonQuery();
                        rows++;
                    }
                    catch (Exception ex)
                    {
                        s_Resultado = "exp_Exception found while exporting the Customers Table.\n" + s_Codigo + "\n" + ex.Message;
                        break;
                    }
                }
                rd_pda.Close();

                rows = 0;
                // From here on each stage builds fresh cmdSql and cmdLite commands, so @Vendedor is added
                // again every time.
                cmdSql = new SqlCommand();
                cmdSql.CommandText = "Select * from PDA_Produtos where vendedor=@Vendedor order by Codigo";
                cmdSql.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = Vendedor;
                cmdSql.Connection = mysqlConnection;
                cmdLite = new SQLiteCommand();
                cmdLite.Connection = liteConnection;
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
                // TaxaIva is declared as Currency like the prices; it is also the rate used below
                // to strip tax from them.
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
                cmdLite.Parameters.Add("@ParaCriar", DbType.Int16);
                rd_pda = cmdSql.ExecuteReader();
                while (rd_pda.Read())
                {
                    // The product code read here is what the error message reports if this row's
                    // insert fails.
                    string s_Codigo = rd_pda["codigo"].ToString();
                    string s_Descricao = rd_pda["descricao"].ToString();
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("Insert into Produtos (Codigo,Descricao,Situacao,Unidade,IvaIncluido,TaxaIva,Grupo,Familia,Subfamilia,");
                        sb.Append("PrecoVenda1,PrecoVenda2,PrecoVenda3,PrecoVenda4,PrecoVenda5,PrecoVenda6,PrecoVenda7,Desconto1,Desconto2,Desconto3,");
                        sb.Append("Lote,Existencia,QtyConverteEtiquetas,UltPrecoCusto,UltPrecoCompra,PrecoMedioCusto,ValorImposto, ParaCriar)");

                        sb.Append(" Values (");
                        sb.Append("@Codigo,@Descricao,@Situacao,@Unidade,@IvaIncluido,@TaxaIva,@Grupo,@Familia,@SubFamilia,@PrecoVenda1,");
                        sb.Append("@PrecoVenda2,@PrecoVenda3,@PrecoVenda4,@PrecoVenda5,@PrecoVenda6,@PrecoVenda7,@Desconto1,@Desconto2,@Desconto3,");
                        sb.Append("@Lote,@Existencia,@QtyConverteEtiquetas,@UltPrecoCusto,@UltPrecoCompra,@PrecoMedioCusto,@ValorImposto, @ParaCriar)");

                        // The prices are converted with MainMod.drdecimal up front because they
                        // may be rescaled before they are stored.
                        decimal d_TaxaIva = MainMod.drdecimal(rd_pda["TaxaIva"]);
                        decimal d_PrecoVenda1 = MainMod.drdecimal(rd_pda["PrecoVenda1"]);
                        decimal d_PrecoVenda2 = MainMod.drdecimal(rd_pda["PrecoVenda2"]);
                        decimal d_PrecoVenda3 = MainMod.drdecimal(rd_pda["PrecoVenda3"]);
                        decimal d_PrecoVenda4 = MainMod.drdecimal(rd_pda["PrecoVenda4"]);
                        decimal d_PrecoVenda5 = MainMod.drdecimal(rd_pda["PrecoVenda5"]);
                        decimal d_PrecoVenda6 = MainMod.drdecimal(rd_pda["PrecoVenda6"]);
                        decimal d_PrecoVenda7 = MainMod.drdecimal(rd_pda["PrecoVenda7"]);
                        string s_IvaIncluido = rd_pda["IvaIncluido"].ToString();
                        // When IvaIncluido is exactly the string "1", the seven prices are treated
                        // as tax-inclusive and divided by 1 + TaxaIva/100. Example: PrecoVenda1 of
                        // 123 with TaxaIva 23 gives 123 / 1.23 = 100. Any other value, including
                        // the empty string from a NULL, leaves the prices as read, and a TaxaIva
                        // of 0 divides by 1.
                        if (s_IvaIncluido == "1")
                        {
                            d_PrecoVenda1 = d_PrecoVenda1 / (1 + d_TaxaIva / 100);
                            d_PrecoVenda2 = d_PrecoVenda2 / (1 + d_TaxaIva / 100);
                            d_PrecoVenda3 = d_PrecoVenda3 / (1 + d_TaxaIva / 100);
                            d_PrecoVenda4 = d_PrecoVenda4 / (1 + d_TaxaIva / 100);
                            d_PrecoVenda5 = d_PrecoVenda5 / (1 + d_TaxaIva / 100);
                            d_PrecoVenda6 = d_PrecoVenda6 / (1 + d_TaxaIva / 100);
                            d_PrecoVenda7 = d_PrecoVenda7 / (1 + d_TaxaIva / 100);
                        }

                        cmdLite.CommandText = sb.ToString();
                        cmdLite.Parameters["@Codigo"].Value = s_Codigo;
                        cmdLite.Parameters["@Descricao"].Value = s_Descricao;
                        cmdLite.Parameters["@Situacao"].Value = rd_pda["Situacao"];
                        cmdLite.Parameters["@Unidade"].Value = rd_pda["Unidade"];
                        cmdLite.Parameters["@IvaIncluido"].Value = rd_pda["IvaIncluido"];
                        cmdLite.Parameters["@Grupo"].Value = rd_pda["Grupo"];
                        cmdLite.Parameters["@Familia"].Value = rd_pda["Familia"];
                        cmdLite.Parameters["@SubFamilia"].Value = rd_pda["SubFamilia"];
                        // TaxaIva and the IvaIncluido flag are copied as read, not adjusted.
                        cmdLite.Parameters["@TaxaIva"].Value = rd_pda["TaxaIva"];
                        // Each price is rounded by MainMod.ArredondaVal with the decimals set
                        // during the config stage, so that stage must run before this one for the
                        // seller's own setting to apply.
                        cmdLite.Parameters["@PrecoVenda1"].Value = MainMod.ArredondaVal(d_PrecoVenda1, MainMod.Config_DecimaisPreco,1);
                        cmdLite.Parameters["@PrecoVenda2"].Value = MainMod.ArredondaVal(d_PrecoVenda2, MainMod.Config_DecimaisPreco, 1);
                        cmdLite.Parameters["@PrecoVenda3"].Value = MainMod.ArredondaVal(d_PrecoVenda3, MainMod.Config_DecimaisPreco, 1);
                        cmdLite.Parameters["@PrecoVenda4"].Value = MainMod.ArredondaVal(d_PrecoVenda4, MainMod.Config_DecimaisPreco,1);
                        cmdLite.Parameters["@PrecoVenda5"].Value = MainMod.ArredondaVal(d_PrecoVenda5, MainMod.Config_DecimaisPreco, 1);
                        cmdLite.Parameters["@PrecoVenda6"].Value = MainMod.ArredondaVal(d_PrecoVenda6, MainMod.Config_DecimaisPreco, 1);
                        cmdLite.Parameters["@PrecoVenda7"].Value = MainMod.ArredondaVal(d_PrecoVenda7, MainMod.Config_DecimaisPreco, 1);
                        // The three cost fields go through MainMod.drdecimal but are not divided
                        // by the tax rate.
                        cmdLite.Parameters["@UltPrecoCusto"].Value = MainMod.drdecimal(rd_pda["UltPrecoCusto"]);
                        cmdLite.Parameters["@UltPrecoCompra"].Value = MainMod.drdecimal(rd_pda["UltPrecoCompra"]);
                        cmdLite.Parameters["@PrecoMedioCusto"].Value = MainMod.drdecimal(rd_pda["PrecoMedioCusto"]);
                        cmdLite.Parameters["@Desconto1"].Value = rd_pda["Desconto1"];
                        cmdLite.Parameters["@Desconto2"].Value = rd_pda["Desconto2"];
                        cmdLite.Parameters["@Desconto3"].Value = rd_pda["Desconto3"];
                        cmdLite.Parameters["@Lote"].Value = rd_pda["Lote"];
                        cmdLite.Parameters["@Existencia"].Value = rd_pda["Existencia"];
                        cmdLite.Parameters["@QtyConverteEtiquetas"].Value = rd_pda["QtyConverteEtiquetas"];
                        cmdLite.Parameters["@ValorImposto"].Value = rd_pda["ValorImposto"];
                        // ParaCriar is always stored as 0 for products that come from the server.
                        cmdLite.Parameters["@ParaCriar"].Value = 0;
                        cmdLite.ExecuteNonQuery();
                        rows++;
                    }
                    catch (Exception ex)
                    {
                        s_Resultado = "exp_Exception found while exporting the Products Table.\n" + s_Codigo + "\n" + ex.Message;
                        break;
                    }
                }
                rd_pda.Close();

                rows = 0;
                cmdSql = new SqlCommand();
                // Stock rows come ordered by warehouse then product, one local row per source row.
                cmdSql.CommandText = "Select * from PDA_ArmazensExistencia where vendedor=@Vendedor order by Armazem,Produto";
                cmdSql.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = Vendedor;
                cmdSql.Connection = mysqlConnection;
                cmdLite = new SQLiteCommand();
                cmdLite.Connection = liteConnection;
                cmdLite.CommandText = "Delete from ArmazensExistencia";
                cmdLite.ExecuteNonQuery();
                rd_pda = cmdSql.ExecuteReader();
                while (rd_pda.Read())
                {
                    string s_Codigo = rd_pda["produto"].ToString();
                    // s_Descricao here holds the warehouse code; only the product code appears in
                    // the error message.
                    string s_Descricao = rd_pda["Armazem"].ToString();
                    try
                    {
                        // This stage and the ones after it that clear parameters per row rebuild
                        // the whole insert for every row.
                        cmdLite.Parameters.Clear();
                        StringBuilder sb = new StringBuilder();
                        sb.Append("Insert into ArmazensExistencia (Produto,Armazem,Existencia,lote,localizacao,datafabrico,datavalidade)");
                        sb.Append(" Values (@Produto,@Armazem,@Existencia,@Lote,@Localizacao,@DataFabrico,@DataValidade)");
                        cmdLite.CommandText = sb.ToString();
                        cmdLite.Parameters.Add("@Produto", DbType.String).Value = s_Codigo;
                        cmdLite.Parameters.Add("@Armazem", DbType.String).Value = s_Descricao;
                        cmdLite.Parameters.Add("@Lote", DbType.String).Value = rd_pda["lote"];
                        cmdLite.Parameters.Add("@Localizacao", DbType.String).Value = rd_pda["localizacao"];
                        cmdLite.Parameters.Add("@DataFabrico", DbType.String).Value = rd_pda["datafabrico"];
                        cmdLite.Parameters.Add("@DataValidade", DbType.String).Value = rd_pda["datavalidade"];
                        cmdLite.Parameters.Add("@Existencia", DbType.Currency).Value = rd_pda["Existencia"];
                        cmdLite.ExecuteNonQuery();
                        rows++;
                    }
                    catch (Exception ex)
                    {
                        s_Resultado = "exp_Exception found while exporting the Warehouse Table.\n" + s_Codigo + "\n" + ex.Message;
                        break;
                    }
                }
                rd_pda.Close();

                rows = 0;
                cmdSql = new SqlCommand();
                // Customer movements are read in customer and date order and copied one row at a
                // time.
                cmdSql.CommandText = "Select * from PDA_MovCliente where vendedor=@Vendedor order by cliente,data";
                cmdSql.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = Vendedor;
                cmdSql.Connection = mysqlConnection;
                cmdLite = new SQLiteCommand();
                cmdLite.Connection = liteConnection;
                cmdLite.CommandText = "Delete from MovCliente";
                cmdLite.ExecuteNonQuery();

                cmdLite.Parameters.Clear();
                cmdLite.Parameters.Add("@Cliente", DbType.String);
                cmdLite.Parameters.Add("@Data", DbType.String);
                cmdLite.Parameters.Add("@DataVenc", DbType.String);
                cmdLite.Parameters.Add("@Tipo", DbType.String);
                cmdLite.Parameters.Add("@Numero", DbType.String);
                cmdLite.Parameters.Add("@Afecta", DbType.String);
                cmdLite.Parameters.Add("@TotalDoc", DbType.Currency);
                cmdLite.Parameters.Add("@SaldoDoc", DbType.Currency);
                rd_pda = cmdSql.ExecuteReader();
                while (rd_pda.Read())
                {
                    string s_Cliente = rd_pda["Cliente"].ToString();
                    // Data is taken with ToString, so it is stored as text in the server culture's
                    // date format, or as an empty string for NULL, while DataVenc is passed as the
                    // raw value.
                    string s_Data = rd_pda["data"].ToString();
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("Insert into MovCliente (Cliente,Data,DataVenc,Tipo,Numero,Afecta,TotalDoc,SaldoDoc)");
                        sb.Append(" Values (@Cliente,@Data,@DataVenc,@Tipo,@Numero,@Afecta,@TotalDoc,@SaldoDoc)");
                        cmdLite.CommandText = sb.ToString();
                        cmdLite.Parameters["@Cliente"].Value = s_Cliente;
                        cmdLite.Parameters["@Data"].Value = s_Data;
                        cmdLite.Parameters["@DataVenc"].Value = rd_pda["datavenc"];
                        cmdLite.Parameters["@Tipo"].Value = rd_pda["tipo"];
                        cmdLite.Parameters["@Numero"].Value = rd_pda["numero"];
                        cmdLite.Parameters["@Afecta"].Value = rd_pda["afecta"];
                        cmdLite.Parameters["@TotalDoc"].Value = rd_pda["totaldoc"];
                        cmdLite.Parameters["@SaldoDoc"].Value = rd_pda["saldodoc"];
                        cmdLite.ExecuteNonQuery();
                        rows++;
                    }
                    catch (Exception ex)
                    {
                        s_Resultado = "exp_Exception found while exporting the Customer Movements Table.\n" + s_Cliente + "\n" + ex.Message;
                        break;
                    }
                }
                rd_pda.Close();

                rows = 0;
                cmdSql = new SqlCommand();
                // Product movements come ordered by customer, product and date; both keys are kept
                // for the error message.
                cmdSql.CommandText = "Select * from PDA_MovProduto where vendedor=@Vendedor order by cliente,produto,data";
                cmdSql.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = Vendedor;
                cmdSql.Connection = mysqlConnection;
                cmdLite = new SQLiteCommand();
                cmdLite.Connection = liteConnection;
                cmdLite.CommandText = "Delete from MovProduto";
                cmdLite.ExecuteNonQuery();

                cmdLite.Parameters.Clear();
                cmdLite.Parameters.Add("@Cliente", DbType.String);
                cmdLite.Parameters.Add("@Produto", DbType.String);
                cmdLite.Parameters.Add("@Data", DbType.String);
                cmdLite.Parameters.Add("@Tipo", DbType.String);
                cmdLite.Parameters.Add("@Numero", DbType.String);
                cmdLite.Parameters.Add("@AfectaStk", DbType.String);
                cmdLite.Parameters.Add("@AfectaCli", DbType.String);
                cmdLite.Parameters.Add("@Quantidade", DbType.Currency);
                cmdLite.Parameters.Add("@Preco", DbType.Currency);
                cmdLite.Parameters.Add("@Desconto1", DbType.Currency);
                cmdLite.Parameters.Add("@Desconto2", DbType.Currency);
                cmdLite.Parameters.Add("@Desconto3", DbType.Currency);
                cmdLite.Parameters.Add("@Bonus", DbType.String);
                rd_pda = cmdSql.ExecuteReader();
                while (rd_pda.Read())
                {
                    string s_Cliente = rd_pda["Cliente"].ToString();
                    string s_Produto = rd_pda["produto"].ToString();
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("Insert into MovProduto (Cliente,Produto,Data,Tipo,Numero,AfectaStk,AfectaCli,Quantidade,Preco,Desconto1,Desconto2,Desconto3,Bonus)");
                        sb.Append(" Values (@Cliente,@Produto,@Data,@Tipo,@Numero,@AfectaStk,@AfectaCli,@Quantidade,@Preco,@Desconto1,@Desconto2,@Desconto3,@Bonus)");
                        cmdLite.CommandText = sb.ToString();
                        cmdLite.Parameters["@Cliente"].Value = s_Cliente;
                        cmdLite.Parameters["@Produto"].Value = s_Produto;
                        cmdLite.Parameters["@Data"].Value = rd_pda["data"];
                        cmdLite.Parameters["@Tipo"].Value = rd_pda["tipo"];
                        cmdLite.Parameters["@Numero"].Value = rd_pda["numero"];
                        cmdLite.Parameters["@AfectaStk"].Value = rd_pda["afectastk"];
                        cmdLite.Parameters["@AfectaCli"].Value = rd_pda["afectacli"];
                        cmdLite.Parameters["@Quantidade"].Value = rd_pda["quantidade"];
                        cmdLite.Parameters["@Preco"].Value = rd_pda["preco"];
                        cmdLite.Parameters["@Desconto1"].Value = rd_pda["desconto1"];
                        cmdLite.Parameters["@Desconto2"].Value = rd_pda["desconto2"];
                        cmdLite.Parameters["@Desconto3"].Value = rd_pda["desconto3"];
                        cmdLite.Parameters["@Bonus"].Value = rd_pda["bonus"];

                        cmdLite.ExecuteNonQuery();
                        rows++;
                    }
                    catch (Exception ex)
                    {
                        s_Resultado = "exp_Exception found while exporting the Product entries table.\n" + s_Cliente + "," + s_Produto + "\n" + ex.Message;
                        break;
                    }
                }
                rd_pda.Close();

                //TRY PARA NÃO INTERROMPER A IMPORTAÇÃO PORQUE FALTOU A TABELA DE DESCONTOS
                try
                {
                    rows = 0;
                    // The discounts stage reads the source in pages of at most 1000 rows, keyed on
                    // numregisto, instead of one reader over the whole table.
                    cmdLite = new SQLiteCommand();
                    cmdLite.Connection = liteConnection;
                    cmdLite.CommandText = "Delete from TabDescontos";
                    cmdLite.ExecuteNonQuery();

                    int last = 0;
                    
                    for (;;)
                    {
                        bool works = false;
                        cmdSql = new SqlCommand();
                        // Each page asks for rows with numregisto above the last one seen, in
                        // numregisto order. Example: if a page ends at numregisto 1000, the next
                        // query starts above 1000 whatever gaps exist. last is an int taken from
                        // the row, so formatting it straight into the SQL text keeps the query
                        // valid.
                        cmdSql.CommandText = string.Format("Select top 1000 * from PDA_TabDescontos where vendedor=@Vendedor and numregisto>{0} order by numregisto ", last);
                        cmdSql.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = Vendedor;
                        cmdSql.Connection = mysqlConnection;
                        rd_pda = cmdSql.ExecuteReader();
                        while (rd_pda.Read())
                        {
                            works = true;
                            // last moves before the insert, so when an insert fails the inner
                            // break ends this page and the next query resumes just after the
                            // failing row: only that row is left out, and the unread rest of the
                            // page is fetched again.
                            last = MainMod.drint(rd_pda["numregisto"]);
                            string s_Cliente = rd_pda["Cliente"].ToString();
                            string s_Produto = rd_pda["produto"].ToString();
                            try
                            {
                                // A separate SQLiteCommand is made for every discount row and
                                // disposed right after its insert.
                                SQLiteCommand l = new SQLiteCommand();
                                l.Connection = liteConnection;
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Insert into TabDescontos (Cliente,Produto,Armazem,DataInicial,DataFinal,PrecoDesc,PrecoDigit,Desc1Digit,Desc2Digit,Desc3Digit,DescCli,DescPro,PrecoPro)");
                                sb.Append(" Values (@Cliente,@Produto,@Armazem,@DataInicial,@DataFinal,@PrecoDesc,@PrecoDigit,@Desc1Digit,@Desc2Digit,@Desc3Digit,@DescCli,@DescPro,@PrecoPro)");
                                l.CommandText = sb.ToString();
                                l.Parameters.Add("@Cliente", DbType.String).Value = s_Cliente;
                                l.Parameters.Add("@Produto", DbType.String).Value = s_Produto;
                                l.Parameters.Add("@Armazem", DbType.String).Value = rd_pda["armazem"];
                                l.Parameters.Add("@DataInicial", DbType.String).Value = rd_pda["datainicial"];
                                l.Parameters.Add("@DataFinal", DbType.String).Value = rd_pda["datafinal"];
                                l.Parameters.Add("@PrecoDesc", DbType.String).Value = rd_pda["precodesc"];
                                l.Parameters.Add("@PrecoDigit", DbType.Currency).Value = rd_pda["precodigit"];
                                l.Parameters.Add("@Desc1Digit", DbType.Currency).Value = rd_pda["desc1digit"];
                                l.Parameters.Add("@Desc2Digit", DbType.Currency).Value = rd_pda["desc2digit"];
                                l.Parameters.Add("@Desc3Digit", DbType.Currency).Value = rd_pda["desc3digit"];
                                l.Parameters.Add("@DescCli", DbType.String).Value = rd_pda["desccli"];
                                l.Parameters.Add("@DescPro", DbType.String).Value = rd_pda["descPro"];
                                l.Parameters.Add("@PrecoPro", DbType.String).Value = rd_pda["precopro"];
                                l.ExecuteNonQuery();
                                l.Dispose();
                                l = null;
                                sb = null;
                                rows++;
                            }
                            catch (Exception ex)
                            {
                                s_Resultado = "exp_Exception found while exporting the Discounts table.\n" + s_Cliente + "," + s_Produto + "\n" + ex.Message;
                                break;
                            }

                        }
                        rd_pda.Close();
                        rd_pda = null;
                        // works stays false only when a page returns no rows, which is the normal
                        // end of the paging loop.
                        if (!works)
                            break;
                    }
                }
                catch
                {
                }

                rows = 0;
                cmdSql = new SqlCommand();
                // Bonus rules come ordered by customer, product and date range, with parameters
                // declared once and values set per row.
                cmdSql.CommandText = "Select * from PDA_Bonus where vendedor=@Vendedor order by cliente,produto,DataInicial,DataFinal";
                cmdSql.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = Vendedor;
                cmdSql.Connection = mysqlConnection;
                cmdLite = new SQLiteCommand();
                cmdLite.Connection = liteConnection;
                cmdLite.CommandText = "Delete from Bonus";
                cmdLite.ExecuteNonQuery();
                cmdLite.Parameters.Clear();
                // Codigo links each bonus to its levels in BonusPatamares, copied in the next
                // stage.
                cmdLite.Parameters.Add("@Codigo", DbType.String);
                cmdLite.Parameters.Add("@Cliente", DbType.String);
                cmdLite.Parameters.Add("@Produto", DbType.String);
                cmdLite.Parameters.Add("@Armazem", DbType.String);
                cmdLite.Parameters.Add("@DataInicial", DbType.String);
                cmdLite.Parameters.Add("@DataFinal", DbType.String);
                cmdLite.Parameters.Add("@FormulaAcumulativa", DbType.String);
                cmdLite.Parameters.Add("@FormulaPatamar", DbType.String);
                rd_pda = cmdSql.ExecuteReader();
                while (rd_pda.Read())
                {
                    string s_Cliente = rd_pda["Cliente"].ToString();
                    string s_Produto = rd_pda["produto"].ToString();
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("Insert into Bonus (Codigo,Cliente,Produto,Armazem,DataInicial,DataFinal,FormulaAcumulativa,FormulaPatamar)");
                        sb.Append(" Values (@Codigo,@Cliente,@Produto,@Armazem,@DataInicial,@DataFinal,@FormulaAcumulativa,@FormulaPatamar)");
                        cmdLite.CommandText = sb.ToString();
                        cmdLite.Parameters["@Codigo"].Value = rd_pda["codigo"];
                        cmdLite.Parameters["@Cliente"].Value = s_Cliente;
                        cmdLite.Parameters["@Produto"].Value = s_Produto;
                        cmdLite.Parameters["@Armazem"].Value = rd_pda["armazem"];
                        cmdLite.Parameters["@DataInicial"].Value = rd_pda["datainicial"];
                        cmdLite.Parameters["@DataFinal"].Value = rd_pda["datafinal"];
                        cmdLite.Parameters["@FormulaAcumulativa"].Value = rd_pda["FormulaAcumulativa"];
                        cmdLite.Parameters["@FormulaPatamar"].Value = rd_pda["FormulaPatamar"];
                        cmdLite.ExecuteNonQuery();
                        rows++;
                    }
                    catch (Exception ex)
                    {
                        s_Resultado = "exp_Exception found while exporting the Bonuses table.\n" + s_Cliente + "," + s_Produto + "\n" + ex.Message;
                        break;
                    }
                }
                rd_pda.Close();


                rows = 0;
                cmdSql = new SqlCommand();
                // Bonus levels are copied per Codigo with their lower and upper limits and the
                // bonus quantity.
                cmdSql.CommandText = "Select * from PDA_BonusPatamares where vendedor=@Vendedor order by Codigo";
                cmdSql.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = Vendedor;
                cmdSql.Connection = mysqlConnection;
                cmdLite = new SQLiteCommand();
                cmdLite.Connection = liteConnection;
                cmdLite.CommandText = "Delete from BonusPatamares";
                cmdLite.ExecuteNonQuery();

                cmdLite.Parameters.Clear();
                cmdLite.Parameters.Add("@Codigo", DbType.String);
                cmdLite.Parameters.Add("@LimiteMinimo", DbType.Currency);
                cmdLite.Parameters.Add("@LimiteMaximo", DbType.Currency);
                cmdLite.Parameters.Add("@BonusQuantidade", DbType.Currency);
                rd_pda = cmdSql.ExecuteReader();
                while (rd_pda.Read())
                {
                    string s_Codigo = rd_pda["Codigo"].ToString();
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("Insert into BonusPatamares (Codigo,LimiteMinimo,LimiteMaximo,BonusQuantidade)");
                        sb.Append(" Values (@Codigo,@LimiteMinimo,@LimiteMaximo,@BonusQuantidade)");

                        cmdLite.CommandText = sb.ToString();
                        cmdLite.Parameters["@Codigo"].Value = rd_pda["codigo"];
                        cmdLite.Parameters["@LimiteMinimo"].Value = rd_pda["limiteminimo"];
                        cmdLite.Parameters["@LimiteMaximo"].Value = rd_pda["limitemaximo"];
                        cmdLite.Parameters["@BonusQuantidade"].Value = rd_pda["bonusquantidade"];
                        cmdLite.ExecuteNonQuery();
                        rows++;
                    }
                    catch (Exception ex)
                    {
                        s_Resultado = "exp_Exception found while exporting the Bonuses Levels Table.\n" + s_Codigo + "\n" + ex.Message;
                        break;
                    }
                }
                rd_pda.Close();


                rows = 0;
                cmdSql = new SqlCommand();
                // Sales targets come ordered by product; the product code is what the error
                // message reports.
                cmdSql.CommandText = "Select * from PDA_TabObjectivos where vendedor=@Vendedor order by produto";
                cmdSql.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = Vendedor;
                cmdSql.Connection = mysqlConnection;
                cmdLite = new SQLiteCommand();
                cmdLite.Connection = liteConnection;
                cmdLite.CommandText = "Delete from TabObjectivos";
                cmdLite.ExecuteNonQuery();
                rd_pda = cmdSql.ExecuteReader();
                while (rd_pda.Read())
                {
                    string s_Codigo = rd_pda["produto"].ToString();
                    try
                    {
                        cmdLite.Parameters.Clear();
                        StringBuilder sb = new StringBuilder();
                        sb.Append("Insert into TabObjectivos (DataInicial,DataFinal,Produto,Quantidade)");
                        sb.Append(" Values (@DataInicial,@DataFinal,@Produto,@Quantidade)");
                        cmdLite.CommandText = sb.ToString();
                        cmdLite.Parameters.Add("@DataInicial", DbType.String).Value = rd_pda["DataInicial"];
                        cmdLite.Parameters.Add("@DataFinal", DbType.String).Value = rd_pda["DataFinal"];
                        cmdLite.Parameters.Add("@Produto", DbType.String).Value = rd_pda["Produto"];
                        cmdLite.Parameters.Add("@Quantidade", DbType.Currency).Value = rd_pda["Quantidade"];
                        cmdLite.ExecuteNonQuery();
                        rows++;
                    }
                    catch (Exception ex)
                    {
                        s_Resultado = "exp_Exception found while exporting the Objectives Table.\n" + s_Codigo + "\n" + ex.Message;
                        break;
                    }
                }
                rd_pda.Close();


                rows = 0;
                cmdSql = new SqlCommand();
                // Payment methods are copied as code and description pairs only.
                cmdSql.CommandText = "Select * from PDA_PagaComo where vendedor=@Vendedor order by codigo";
                cmdSql.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = Vendedor;
                cmdSql.Connection = mysqlConnection;
                cmdLite = new SQLiteCommand();
                cmdLite.Connection = liteConnection;
                cmdLite.CommandText = "Delete from PagaComo";
                cmdLite.ExecuteNonQuery();
                rd_pda = cmdSql.ExecuteReader();
                while (rd_pda.Read())
                {
                    try
                    {
                        cmdLite.Parameters.Clear();
                        StringBuilder sb = new StringBuilder();
                        sb.Append("Insert into PagaComo (Codigo,Descricao)");
                        sb.Append(" Values (@codigo,@descricao)");
                        cmdLite.CommandText = sb.ToString();
                        cmdLite.Parameters.Add("@codigo", DbType.String).Value = rd_pda["codigo"];
                        cmdLite.Parameters.Add("@descricao", DbType.String).Value = rd_pda["descricao"];
                        cmdLite.ExecuteNonQuery();
                        rows++;
                    }
                    catch (Exception ex)
                    {
                        s_Resultado = "exp_Exception found while exporting the Payment Mechanisms Table.\n" + ex.Message;
                        break;
                    }
                }
                rd_pda.Close();
                rows = 0;
                cmdSql = new SqlCommand();
                // Links between customers and products are copied pair by pair.
                cmdSql.CommandText = "Select * from PDA_ClienteProdutos where vendedor=@Vendedor order by Cliente";
                cmdSql.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = Vendedor;
                cmdSql.Connection = mysqlConnection;
                cmdLite = new SQLiteCommand();
                cmdLite.Connection = liteConnection;
                cmdLite.CommandText = "Delete from ClienteProdutos";

                cmdLite.ExecuteNonQuery();
                rd_pda = cmdSql.ExecuteReader();
                while (rd_pda.Read())
                {
                    try
                    {
                        cmdLite.Parameters.Clear();
                        StringBuilder sb = new StringBuilder();
                        // SQLite matches table names without regard to case, so CLienteProdutos
                        // resolves to the ClienteProdutos table cleared above.
                        sb.Append("Insert into CLienteProdutos (Cliente,Produto)");
                        sb.Append(" Values (@cliente,@produto)");
                        cmdLite.CommandText = sb.ToString();
                        cmdLite.Parameters.Add("@cliente", DbType.String).Value = rd_pda["cliente"];
                        cmdLite.Parameters.Add("@produto", DbType.String).Value = rd_pda["produto"];
                        cmdLite.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        s_Resultado = "exp_Exception found while exporting the Customer Products Table.\n" + ex.Message;
                        break;
                    }
                }
                rd_pda.Close();

                rows = 0;
                cmdSql = new SqlCommand();
                // Inventory rows are copied column for column, with every field passed as a
                // string.
                cmdSql.CommandText = "Select * from PDA_ProdutosInventario where vendedor=@Vendedor order by Produto";
                cmdSql.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = Vendedor;
                cmdSql.Connection = mysqlConnection;
                cmdLite = new SQLiteCommand();
                cmdLite.Connection = liteConnection;
                cmdLite.CommandText = "Delete from ProdutosInventario";
                cmdLite.ExecuteNonQuery();
                rd_pda = cmdSql.ExecuteReader();
                while (rd_pda.Read())
                {
                    try
                    {
                        cmdLite.Parameters.Clear();
                        StringBuilder sb = new StringBuilder();
                        sb.Append("Insert into ProdutosInventario (grupo,familia,subfamilia,tipoproduto,produto,produtodescricao,armazem,localizacao,lote,estacao,sexo,referencia,modelo,cor,tamanho,comprimento,fornecedor)");
                        sb.Append(" Values (@grupo,@familia,@subfamilia,@tipoproduto,@produto,@produtodescricao,@armazem,@localizacao,@lote,@estacao,@sexo,@referencia,@modelo,@cor,@tamanho,@comprimento,@fornecedor)");
                        cmdLite.CommandText = sb.ToString();
                        cmdLite.Parameters.Add("@grupo", DbType.String).Value = rd_pda["grupo"];
                        cmdLite.Parameters.Add("@familia", DbType.String).Value = rd_pda["familia"];
                        cmdLite.Parameters.Add("@subfamilia", DbType.String).Value = rd_pda["subfamilia"];
                        cmdLite.Parameters.Add("@tipoproduto", DbType.String).Value = rd_pda["tipoproduto"];
                        cmdLite.Parameters.Add("@produto", DbType.String).Value = rd_pda["produto"];
                        cmdLite.Parameters.Add("@produtodescricao", DbType.String).Value = rd_pda["produtodescricao"];
                        cmdLite.Parameters.Add("@armazem", DbType.String).Value = rd_pda["armazem"];
                        cmdLite.Parameters.Add("@localizacao", DbType.String).Value = rd_pda["localizacao"];
                        cmdLite.Parameters.Add("@lote", DbType.String).Value = rd_pda["lote"];
                        cmdLite.Parameters.Add("@estacao", DbType.String).Value = rd_pda["estacao"];
                        cmdLite.Parameters.Add("@sexo", DbType.String).Value = rd_pda["sexo"];
                        cmdLite.Parameters.Add("@referencia", DbType.String).Value = rd_pda["referencia"];
                        cmdLite.Parameters.Add("@modelo", DbType.String).Value = rd_pda["modelo"];
                        cmdLite.Parameters.Add("@cor", DbType.String).Value = rd_pda["cor"];
                        cmdLite.Parameters.Add("@tamanho", DbType.String).Value = rd_pda["tamanho"];
                        cmdLite.Parameters.Add("@comprimento", DbType.String).Value = rd_pda["comprimento"];
                        cmdLite.Parameters.Add("@fornecedor", DbType.String).Value = rd_pda["fornecedor"];
                        cmdLite.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        s_Resultado = "exp_Exception found while exporting the Inventory Table.\n" + ex.Message;
                        break;
                    }
                }
                rd_pda.Close();

                rows = 0;
                cmdSql = new SqlCommand();
                cmdSql.CommandText = "Select * from PDA_ProdutosInventarioTabelas where vendedor=@Vendedor order by Tabela, Codigo";
                cmdSql.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = Vendedor;
                cmdSql.Connection = mysqlConnection;
                cmdLite = new SQLiteCommand();
                cmdLite.Connection = liteConnection;
                // ProdutosInventarioTabelas is emptied first, like every other local table, before
                // its rows are inserted.
                cmdLite.CommandText = "Delete from ProdutosInventarioTabelas";
                cmdLite.ExecuteNonQuery();
                rd_pda = cmdSql.ExecuteReader();
                while (rd_pda.Read())
                {
                    try
                    {
                        cmdLite.Parameters.Clear();
                        StringBuilder sb = new StringBuilder();
                        sb.Append("Insert into ProdutosInventarioTabelas (Tabela,Codigo,Descricao)");
                        sb.Append(" Values (@Tabela,@Codigo,@Descricao)");
                        cmdLite.CommandText = sb.ToString();
                        cmdLite.Parameters.Add("@Tabela", DbType.String).Value = rd_pda["tabela"];
                        cmdLite.Parameters.Add("@Codigo", DbType.String).Value = rd_pda["codigo"];
                        cmdLite.Parameters.Add("@Descricao", DbType.String).Value = rd_pda["Descricao"];
                        cmdLite.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        s_Resultado = "exp_Exception found while exporting the Inventory tables.\n" + ex.Message;
                        break;
                    }
                }
                rd_pda.Close();


                // The source connection closes once every stage has run; the SQLite connection
                // stays open so synchronous can be reset before it closes.
                mysqlConnection.Close();

                b_Result = true;
            }
            catch (Exception ex)
            {
                // Any exception not caught inside a stage, such as a failed local Delete, a failed
                // ExecuteReader or the temporary-table CREATE, lands here; both data connections
                // are closed, an exp_ message is recorded, and execution carries on to the file
                // and lock steps below.
                if (mysqlConnection.State == ConnectionState.Open)
                {
                    mysqlConnection.Close();
                }
                if (liteConnection.State == ConnectionState.Open)
                {
                    liteConnection.Close();
                }
                s_Resultado = "exp_Não foi possível importar a informação porque ocorreu um erro.\n" + ex.Message;
            }

            // These checks close whatever is still open on the success path and do nothing after
            // the catch has already closed both connections.
            if (mysqlConnection.State == ConnectionState.Open)
            {
                mysqlConnection.Close();
            }
            if (liteConnection.State == ConnectionState.Open)
            {
                // synchronous goes back to 1 before closing, which needs the SQLite connection
                // still open; when the catch has already closed it, this step is skipped.
                sq_liteCommand.CommandText = "PRAGMA synchronous = 1";
                sq_liteCommand.ExecuteNonQuery();
                liteConnection.Close();
            }

            mysqlConnection.Dispose();
            liteConnection.Dispose();
            
            // The whole SQLite file is read into one byte array sized from the stream length, and
            // the Int32 cast limits that to files under 2 GB.
            FileStream stream = File.Open(s_ppPath, FileMode.Open);
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, (Int32)stream.Length);
            stream.Close();
            // Base64 turns the binary file into text a string return can carry; every 3 bytes
            // become 4 characters, so a 3,000-byte file gives 4,000 characters.
            if (!s_Resultado.StartsWith("exp_"))
                s_Resultado = Convert.ToBase64String(buffer);

            // The seller is released through the lock connection only after the file has been
            // read, and that connection is then closed and disposed.
            LockVendedor(lockConnection, db, Vendedor, true);
            lockConnection.Close();
            lockConnection.Dispose();
            try
            {
                // Deleting the file is best-effort: a failure is written to the event log under
                // SQLToDevice and DeleteFile as an error, and the returned string is unchanged.
                File.Delete(s_ppPath);
            }
            catch (Exception ex)
            {
                WriteEventLog(ex, "SQLToDevice", "DeleteFile", System.Diagnostics.EventLogEntryType.Error);
            }
            DateTime dt_FimExportacao = DateTime.Now;
            TimeSpan tsTimeElapsed = dt_FimExportacao - dt_InicioExportacao;

            return s_Resultado;
        }

        /// <summary>
        /// Doubles every ] so the value can sit inside a [ ] delimited SQL Server identifier; A]B
        /// becomes A]]B, which SQL Server reads back as the name A]B. Other characters pass through
        /// unchanged, and a null value throws when Replace is called.
        /// </summary>
        private static string EscapeBracketIdentifierPart(string value)
        {
            return value.Replace("]", "]]");
        }

        // Sets cmd to create the export's global table [##PDA<seller><db>] (upper case). One of that name that another
        // session still holds (an idle pooled connection keeps it after an earlier export) is dropped first, and the
        // default constraint's name holds the database too, so the same seller in another database does not collide.
        private static void TabelaPda(SqlCommand cmd, string vendedor, string db)
        {
            cmd.Parameters.AddWithValue("@Tabela", "##PDA" + vendedor.ToUpper() + db.ToUpper());
            cmd.CommandText = string.Format(" if exists (select * from tempdb..sysobjects where name=@Tabela) drop table [##PDA{0}{1}] create table [##PDA{0}{1}] ( NumRegisto numeric(18,0) identity (1,1) not null,Datasys DateTime null CONSTRAINT [DF_{0}{1}_datasys]  DEFAULT (getdate()) )", EscapeBracketIdentifierPart(vendedor.ToUpper()), EscapeBracketIdentifierPart(db.ToUpper()));
        }

        // The error that ends an export whose job wrote no pda_config row for the seller within cmdTimeout seconds.
        private TimeoutException SemPdaConfig(string vendedor)
        {
            return new TimeoutException(string.Format("The export job wrote no pda_config row for seller {0} in {1} seconds.", vendedor, cmdTimeout));
        }
    }
}
