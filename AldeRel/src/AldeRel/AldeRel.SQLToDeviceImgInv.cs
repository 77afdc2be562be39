/*
 * Builds a SQLite file on the server holding one Vendedor's product images or inventory lists, and
 * returns the file's bytes as base64. Each public method follows the same order. It takes a
 * per-Vendedor lock on its own SQL Server connection, then clears pda_config, then either starts
 * the SQL Agent export job or runs ExecuteJobSteps. It polls until the job writes a pda_config row
 * for the Vendedor, then copies rows from the PDA_ staging tables into the local SQLite tables.
 * Finally it encodes the file, releases the lock and deletes the file. Failures before the
 * encoding step return text prefixed with "exp_" instead of base64.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Microsoft.Win32;
using System.Diagnostics;
using System.Data.SQLite;

namespace AldeRel
{
    public partial class AldeRel : EN_IAndroidImport
    {
        /// <summary>
        /// Copies the rows of PDA_Produtos for Vendedor into the ImagensProdutos table of a fresh
        /// local SQLite file and returns that file as base64. The lock connection opened here stays
        /// open for the whole call, separate from the data connection, so the lock is held while
        /// the data connection is opened and closed. Most exits after a successful lock call
        /// LockVendedor with true to release it.
        /// </summary>
        public string SQLToDeviceImg(string pp, string Vendedor, string cecnVend, string s, string db, string u, string p)
        {
            bool Result = false;
            string Ret = "";

            // A failure to open this connection returns at once as "exp_" plus the message, before
            // any lock is taken.
            SqlConnection ConnectionSQLLock = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));

            try
            {
                ConnectionSQLLock.Open();
            }
            catch (Exception E)
            {
                return string.Format("exp_{0}", E.Message);
            }
            // A false result means the Vendedor is already locked, so the call closes the lock
            // connection and refuses without touching the local file or the job.
            if (!LockVendedor(ConnectionSQLLock, db, Vendedor, false))
            {
                ConnectionSQLLock.Close();
                ConnectionSQLLock.Dispose();
                return "exp_This seller is using the transfer service.\r\nCan't import";
            }

            DateTime Inicio = DateTime.Now;

            string LocalToConnectTo = "";
            

            // Returns the SQLite connection string and, through the ref argument, the path of the
            // file on disk that is later read back and deleted.
            string LocalDatabase = CriaDatabase_img(Vendedor, s, db, ref LocalToConnectTo);

            SqlConnection ConnectionSQL = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            SQLiteConnection cn = new SQLiteConnection(LocalDatabase);

            DateTime FimMakeFieldORM = DateTime.Now;
            ConnectionSQL.Open();
            cn.Open();

            #region Mudanças para optimizar tempos

            // Turning the journal off and synchronous to 0 makes SQLite skip rollback journaling
            // and disk syncs during the bulk inserts. The file is built and discarded within this
            // call, so its durability while it is being built is not needed.
            SQLiteCommand cmdOptimize = new SQLiteCommand(cn);
            cmdOptimize.CommandText = "PRAGMA journal_mode = OFF";
            cmdOptimize.ExecuteNonQuery();
            cmdOptimize.CommandText = "PRAGMA synchronous = 0";
            #endregion
            cmdOptimize.ExecuteNonQuery();
            #region Execução do job no MSSQL
            // This outer try runs from the job step through the image copy, and its catch below
            // handles any non-SQL exception from that whole span.
            try
            {
            try
            {
                SqlCommand cmdSQLJobs = new SqlCommand();
                cmdSQLJobs.Connection = ConnectionSQL;
                // Removing the Vendedor's pda_config rows first lets the polling loop below treat
                // a new row as the signal that the export has finished for this run.
                cmdSQLJobs.CommandText = "Delete from pda_config where vendedor=@v";
                cmdSQLJobs.Parameters.Add("@v", SqlDbType.NChar, 2).Value = Vendedor;
                cmdSQLJobs.ExecuteNonQuery();

                // Checks whether a user table named tabjobs exists. Only if it does is it asked
                // how many TabJobs rows belong to this Vendedor.
                cmdSQLJobs.CommandText = "Select COUNT(Name) from SysObjects Where xtype='u' and name='tabjobs'";
                int myResult = 0;

                // Errors here are swallowed and myResult keeps its last value. If the existence
                // query throws, it stays 0 and the Agent job is started. If only the TabJobs count
                // throws, it stays at the existence count, for example 1, and ExecuteJobSteps runs
                // instead.
                try
                {
                    myResult = MainMod.drint(cmdSQLJobs.ExecuteScalar());
                    if (myResult != 0)
                    {
                        cmdSQLJobs.CommandText = "Select Count(NumRegisto) from TabJobs Where Vendedor=@Vendedor";
                        cmdSQLJobs.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = Vendedor;
                        myResult = MainMod.drint(cmdSQLJobs.ExecuteScalar());
                    }
                }
                catch (Exception ErroInterno)
                {

                }

                cmdSQLJobs.Dispose();

                // With no tabjobs table or no TabJobs rows for this Vendedor, the named SQL Agent
                // job is started. For db "Loja" and Vendedor "01" the name is "Loja - Export to
                // PDA - (Vendedor 01)".
                if (myResult == 0)
                {
                    string JobName = string.Format("{0} - Export to PDA - (Vendedor {1})", db, Vendedor);
                    SqlConnection cnMSDB = new SqlConnection(MainMod.ConnStrManual(s, "msdb", u, p));
                    cnMSDB.Open();
                    SqlCommand cmdMSDB = new SqlCommand();
                    cmdMSDB.Connection = cnMSDB;
                    // sp_start_job runs against msdb on its own connection and returns once the
                    // job is started, not when it finishes, which is why the polling loop follows.
                    cmdMSDB.CommandText = "exec sp_start_job @job_name = @JobName";
                    cmdMSDB.Parameters.AddWithValue("@JobName", JobName);
                    cmdMSDB.ExecuteNonQuery();
                    cmdMSDB.Dispose();
                    cnMSDB.Close();
                    cnMSDB.Dispose();
                }
                else
                {
                    // A non-empty result from ExecuteJobSteps is an error text. It is returned as
                    // is, after the lock is released and both data connections are closed.
                    string JobResult = ExecuteJobSteps(s, db, u, p, Vendedor);
                    if (JobResult.Trim().Length != 0)
                    {
                        LockVendedor(ConnectionSQLLock, db, Vendedor, true);
                        ConnectionSQL.Close();
                        cn.Close();
                        ConnectionSQL.Dispose();
                        cn.Dispose();
                        return JobResult;
                    }
                }
            }
            catch (SqlException SQLError)
            {
                // A SQL error while clearing pda_config, starting the job or running the steps
                // releases the lock and returns "exp_" with the message.
                LockVendedor(ConnectionSQLLock, db, Vendedor, true);
                Ret = string.Format("exp_Exception found!\n{0}", SQLError.Message);
                ConnectionSQL.Close();
                cn.Close();
                ConnectionSQL.Dispose();
                cn.Dispose();
                return Ret;
            }

            SqlCommand cmdTmp;
            // Rechecks pda_config every MainMod.Espera(2000) until a row for the Vendedor appears.
            // After cmdTimeout seconds without one the job is taken as failed: the exception goes to
            // the outer catch, which returns the error and frees the Vendedor.
            DateTime limite = DateTime.Now.AddSeconds(cmdTimeout);
            while (true)
            {
                cmdTmp = new SqlCommand();
                cmdTmp.Connection = ConnectionSQL;
                cmdTmp.CommandText = "Select count(*) from pda_config with (nolock) where vendedor=@Vendedor";
                cmdTmp.Parameters.AddWithValue("@Vendedor", Vendedor);
                int Tmp = (int)cmdTmp.ExecuteScalar();
                cmdTmp.Dispose();
                if (Tmp != 0)
                    break;
                if (DateTime.Now > limite)
                    throw SemPdaConfig(Vendedor);
                MainMod.Espera(2000);
            }

            // Creates a global temporary table named from the upper-cased Vendedor and db.
            // Vendedor "a1" and db "Loja" give [##PDAA1LOJA] with constraint DF_A1LOJA_datasys, and
            // any "]" in either part is doubled so it stays inside the brackets (see TabelaPda).
            TabelaPda(cmdTmp, Vendedor, db);
            cmdTmp.ExecuteNonQuery();

            SqlCommand cmd;
            SQLiteCommand cmdWrite;
            SqlDataReader myReaderSQL;
            int tabel;

            long persContador;

            tabel = -1;
            cmd = new SqlCommand();
            SqlDataReader readerBD;
            string CaminhoBD = "";
            cmd.Connection = ConnectionSQL;
            // Only the first row of PDA_Servico is read. An empty table leaves CaminhoBD as an
            // empty string.
            cmd.CommandText = "Select Comando from PDA_Servico";
            readerBD = cmd.ExecuteReader();
            if (readerBD.Read())
            {
                CaminhoBD = readerBD["Comando"].ToString();
            }
            readerBD.Close();
            readerBD.Dispose();
            cmd.Dispose();
            #endregion
            #region Importação produtos.img
                tabel++;
                persContador = 0;
                cmd = new SqlCommand();
                // Rows are read ordered by Codigo and copied one by one in that order.
                cmd.CommandText = "Select NumRegisto,Codigo,Imagem from PDA_Produtos where vendedor=@Vendedor order by Codigo";
                cmd.Parameters.AddWithValue("@Vendedor", Vendedor);
                cmd.Connection = ConnectionSQL;
                cmdWrite = new SQLiteCommand();
                cmdWrite.Connection = cn;
                // Clears the local table first, so the copied rows are the only images in the
                // file.
                cmdWrite.CommandText = "Delete from ImagensProdutos";
                cmdWrite.ExecuteNonQuery();

                // The two parameters are created once and only their values change per row. Imagem
                // is passed as an object so the column's value goes through without conversion.
                cmdWrite.Parameters.Clear();
                cmdWrite.Parameters.Add("@Codigo", DbType.String);
                cmdWrite.Parameters.Add("@Imagem", DbType.Object);
                myReaderSQL = cmd.ExecuteReader();
                string ArtigoImg = "";
                    while (myReaderSQL.Read())
                    {
                        ArtigoImg = myReaderSQL["codigo"].ToString();
                        try
                        {
                            StringBuilder Final = new StringBuilder();
                            Final.Append("Insert into ImagensProdutos (Codigo,Imagem)");
                            Final.Append(" Values (");
                            Final.Append("@Codigo,@Imagem)");
                            cmdWrite.Parameters["@Codigo"].Value = ArtigoImg;
                            cmdWrite.Parameters["@Imagem"].Value = myReaderSQL["Imagem"];

                            // The insert text is rebuilt for every row but is always the same
                            // statement.
                            cmdWrite.CommandText = Final.ToString();
                        
                            cmdWrite.ExecuteNonQuery();
                            persContador++;
                        }
                        catch (Exception insertError)
                        {
                            // The first failed insert records the failing Codigo and ends the
                            // loop, and the rows inserted before it remain in the file.
                            Ret = string.Format("exp_Exception found.\nProdut image table({1})\n{0}", insertError.Message,ArtigoImg);
                            break;
                        }
                    }
                    myReaderSQL.Close();
                    ConnectionSQL.Close();
                    Result = true;
                }
                catch (Exception E)
                {
                    // Any other exception closes whichever connection is still open and stores an
                    // "exp_" message. Execution then continues to the shared cleanup below.
                    if (ConnectionSQL.State == ConnectionState.Open)
                        ConnectionSQL.Close();
                    if (cn.State == ConnectionState.Open)
                        cn.Close();
                    Ret = string.Format("exp_Exception found while importing.\n{0}", E.Message);
                }
            if (ConnectionSQL.State == ConnectionState.Open)
                ConnectionSQL.Close();
            if (cn.State == ConnectionState.Open)
            {
                // Synchronous is set back to 1 before closing, and only while the SQLite
                // connection is still open. On the error path above it is already closed, so this
                // step is skipped.
                cmdOptimize.CommandText = "PRAGMA synchronous = 1";
                cmdOptimize.ExecuteNonQuery();
                cn.Close();
            }
            ConnectionSQL.Dispose();
            cn.Dispose();
            #endregion
            // Reads the whole SQLite file into memory once both data connections are disposed, and
            // its base64 text becomes the return value.
            FileStream myOpenFileStream = File.Open(LocalToConnectTo, FileMode.Open);
            byte[] Bytes = new byte[myOpenFileStream.Length];
            myOpenFileStream.Read(Bytes, 0, (int)myOpenFileStream.Length);
            myOpenFileStream.Close();
            if (!Ret.StartsWith("exp_"))
                Ret = Convert.ToBase64String(Bytes);
            
            // The lock is released only after the file is encoded, so no second import for the
            // Vendedor can begin while this one is still building the file.
            LockVendedor(ConnectionSQLLock, db, Vendedor, true);
            ConnectionSQLLock.Close();
            ConnectionSQLLock.Dispose();
            
            try
            {
                // A failed delete is only written to the event log, because the payload is already
                // in memory and is still returned.
                File.Delete(LocalToConnectTo);
            }
            catch (Exception E)
            {
                this.WriteEventLog(E, "SQLToDevice_img", "DeleteFile", EventLogEntryType.Error);
            }
            
            DateTime Fim = DateTime.Now;
            TimeSpan Diferenca = Fim - Inicio;

            return Ret;
        }

        /// <summary>
        /// Builds a local SQLite file holding a Vendedor's inventory products and their lookup
        /// tables, using the same lock, job and polling sequence as SQLToDeviceImg, and returns the
        /// file as base64.
        /// </summary>
        public string SQLToDeviceInv(string pp, string Vendedor,string cecnVend , string s, string db, string u, string p)
        {
            bool Result = false;
            string Ret = "";

            SqlConnection ConnectionSQLLock = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));

            try
            {
                ConnectionSQLLock.Open();
            }
            catch (Exception E)
            {
                return string.Format("exp_{0}", E.Message);
            }
            // A false result means the Vendedor already holds the lock, so the call returns a
            // refusal without building the file.
            if (!LockVendedor(ConnectionSQLLock, db, Vendedor, false))
            {
                ConnectionSQLLock.Close();
                ConnectionSQLLock.Dispose();
                return "exp_This seller is currently using the import service.\r\nCan't import";
            }

            DateTime Inicio = DateTime.Now;

            string LocalToConnectTo = "";


            // Returns the SQLite connection string for the inventory file and sets
            // LocalToConnectTo to its path for the read and delete at the end.
            string LocalDatabase = CriaDatabaseInventario(Vendedor, s, db, ref LocalToConnectTo);

            SqlConnection ConnectionSQL = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            SQLiteConnection cn = new SQLiteConnection(LocalDatabase);

            DateTime FimMakeFieldORM = DateTime.Now;
            ConnectionSQL.Open();
            cn.Open();

            #region Mudanças para optimizar tempos
            
            SQLiteCommand cmdOptimize = new SQLiteCommand(cn);
            cmdOptimize.CommandText = "PRAGMA journal_mode = OFF";
            cmdOptimize.ExecuteNonQuery();
            cmdOptimize.CommandText = "PRAGMA synchronous = 0";
            cmdOptimize.ExecuteNonQuery();
            #endregion
            #region Execução do job no MSSQL
            // The outer try covers the job step and both table copies, and its catch stores an
            // "exp_" message and falls through to the shared cleanup.
            try
            {
            try
            {
                SqlCommand cmdSQLJobs = new SqlCommand();
                cmdSQLJobs.Connection = ConnectionSQL;
                cmdSQLJobs.CommandText = "Delete from pda_config where vendedor=@v";
                cmdSQLJobs.Parameters.Add("@v", SqlDbType.NChar, 2).Value = Vendedor;
                cmdSQLJobs.ExecuteNonQuery();

                cmdSQLJobs.CommandText = "Select COUNT(Name) from SysObjects Where xtype='u' and name='tabjobs'";
                int myResult = 0;

                try
                {
                    myResult = MainMod.drint(cmdSQLJobs.ExecuteScalar());
                    if (myResult != 0)
                    {
                        cmdSQLJobs.CommandText = "Select Count(NumRegisto) from TabJobs Where Vendedor=@Vendedor";
                        cmdSQLJobs.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = Vendedor;
                        myResult = MainMod.drint(cmdSQLJobs.ExecuteScalar());
                    }
                }
                catch (Exception ErroInterno)
                {

                }

                cmdSQLJobs.Dispose();

                // Starts the SQL Agent job named from db and Vendedor when no tabjobs table or no
                // TabJobs rows exist for this Vendedor. Otherwise ExecuteJobSteps runs, and its
                // non-empty result is returned as an error.
                if (myResult == 0)
                {
                    string JobName = string.Format("{0} - Export to PDA - (Vendedor {1})", db, Vendedor);
                    SqlConnection cnMSDB = new SqlConnection(MainMod.ConnStrManual(s, "msdb", u, p));
                    cnMSDB.Open();
                    SqlCommand cmdMSDB = new SqlCommand();
                    cmdMSDB.Connection = cnMSDB;
                    cmdMSDB.CommandText = "exec sp_start_job @job_name = @JobName";
                    cmdMSDB.Parameters.AddWithValue("@JobName", JobName);
                    cmdMSDB.ExecuteNonQuery();
                    cmdMSDB.Dispose();
                    cnMSDB.Close();
                    cnMSDB.Dispose();
                }
                else
                {
                    string JobResult = ExecuteJobSteps(s, db, u, p, Vendedor);
                    if (JobResult.Trim().Length != 0)
                    {
                        LockVendedor(ConnectionSQLLock, db, Vendedor, true);
                        ConnectionSQL.Close();
                        cn.Close();
                        ConnectionSQL.Dispose();
                        cn.Dispose();
                        return JobResult;
                    }
                }
            }
            catch (SqlException SQLError)
            {
                LockVendedor(ConnectionSQLLock, db, Vendedor, true);
                Ret = string.Format("exp_Eception found!\n{0}", SQLError.Message);
                ConnectionSQL.Close();
                cn.Close();
                ConnectionSQL.Dispose();
                cn.Dispose();
                return Ret;
            }

            // Waits for the export to write a pda_config row for this Vendedor, checking every
            // MainMod.Espera(2000), for at most cmdTimeout seconds as in SQLToDeviceImg.
            SqlCommand cmdTmp;
            DateTime limite = DateTime.Now.AddSeconds(cmdTimeout);
            while (true)
            {
                cmdTmp = new SqlCommand();
                cmdTmp.Connection = ConnectionSQL;
                cmdTmp.CommandText = "Select count(*) from pda_config with (nolock) where vendedor=@Vendedor";
                cmdTmp.Parameters.AddWithValue("@Vendedor", Vendedor);
                int Tmp = (int)cmdTmp.ExecuteScalar();
                cmdTmp.Dispose();
                if (Tmp != 0)
                    break;
                if (DateTime.Now > limite)
                    throw SemPdaConfig(Vendedor);
                MainMod.Espera(2000);
            }

            // Creates the ##PDA global temporary table from the upper-cased Vendedor and db names
            // with "]" doubled, the same as in SQLToDeviceImg.
            TabelaPda(cmdTmp, Vendedor, db);
            cmdTmp.ExecuteNonQuery();

            SqlCommand cmd;
            SQLiteCommand cmdWrite;
            SqlDataReader myReaderSQL;
            int tabel;

            long persContador;

            tabel = -1;
            #endregion
            #region Importação produtosinventario
                
                persContador = 0;
                cmd = new SqlCommand();
                // Every column is read with SELECT *, but only the seventeen columns named in the
                // insert below are copied, each by name, so each of them must exist in the staging
                // table.
                cmd.CommandText = "Select * from PDA_ProdutosInventario where vendedor=@Vendedor order by Produto";
                cmd.Parameters.AddWithValue("@Vendedor", Vendedor);
                cmd.Connection = ConnectionSQL;
                cmdWrite = new SQLiteCommand();
                cmdWrite.Connection = cn;
                // Emptying ProdutosInventario first means the file holds only this run's rows.
                cmdWrite.CommandText = "Delete from ProdutosInventario";
                cmdWrite.ExecuteNonQuery();

                myReaderSQL = cmd.ExecuteReader();
                                
                while (myReaderSQL.Read())
                {
                    try
                    {
                        // Parameters are cleared and recreated for every row, and each value goes
                        // in as it was read, so NULLs stay as DBNull.
                        cmdWrite.Parameters.Clear();
                        StringBuilder Final = new StringBuilder();
                        Final.Append("Insert into ProdutosInventario (grupo,familia,subfamilia,tipoproduto,produto,produtodescricao,armazem,localizacao,lote,estacao,sexo,referencia,modelo,cor,tamanho,comprimento,fornecedor)");
                        Final.Append(" Values (@grupo,@familia,@subfamilia,@tipoproduto,@produto,@produtodescricao,@armazem,@localizacao,@lote,@estacao,@sexo,@referencia,@modelo,@cor,@tamanho,@comprimento,@fornecedor)");
                        cmdWrite.CommandText = Final.ToString();




                        cmdWrite.Parameters.Add("@grupo", DbType.String).Value = myReaderSQL["grupo"];
                        cmdWrite.Parameters.Add("@familia", DbType.String).Value = myReaderSQL["familia"];
                        cmdWrite.Parameters.Add("@subfamilia", DbType.String).Value = myReaderSQL["subfamilia"];
                        cmdWrite.Parameters.Add("@tipoproduto", DbType.String).Value = myReaderSQL["tipoproduto"];
                        cmdWrite.Parameters.Add("@produto", DbType.String).Value = myReaderSQL["produto"];
                        cmdWrite.Parameters.Add("@produtodescricao", DbType.String).Value = myReaderSQL["produtodescricao"];
                        cmdWrite.Parameters.Add("@armazem", DbType.String).Value = myReaderSQL["armazem"];
                        cmdWrite.Parameters.Add("@localizacao", DbType.String).Value = myReaderSQL["localizacao"];
                        cmdWrite.Parameters.Add("@lote", DbType.String).Value = myReaderSQL["lote"];
                        cmdWrite.Parameters.Add("@estacao", DbType.String).Value = myReaderSQL["estacao"];
                        cmdWrite.Parameters.Add("@sexo", DbType.String).Value = myReaderSQL["sexo"];
                        cmdWrite.Parameters.Add("@referencia", DbType.String).Value = myReaderSQL["referencia"];
                        cmdWrite.Parameters.Add("@modelo", DbType.String).Value = myReaderSQL["modelo"];
                        cmdWrite.Parameters.Add("@cor", DbType.String).Value = myReaderSQL["cor"];
                        cmdWrite.Parameters.Add("@tamanho", DbType.String).Value = myReaderSQL["tamanho"];
                        cmdWrite.Parameters.Add("@comprimento", DbType.String).Value = myReaderSQL["comprimento"];
                        cmdWrite.Parameters.Add("@fornecedor", DbType.String).Value = myReaderSQL["fornecedor"];   
                       

                        cmdWrite.ExecuteNonQuery();
                    }
                    catch (Exception insertError)
                    {
                        // The first failed insert stops this table's copy. The lookup tables below
                        // are still copied.
                        Ret = string.Format("exp_Exception found.\nProducts Inventory\n{0}", insertError.Message);
                        break;
                    }
                }
                myReaderSQL.Close();
                #endregion
                #region Importação ProdutosInventarioTabelas
                persContador = 0;
                cmd = new SqlCommand();
                // Rows are ordered by Tabela, then Codigo, and the local table is emptied first as
                // before.
                cmd.CommandText = "Select * from PDA_ProdutosInventarioTabelas where vendedor=@Vendedor order by Tabela, Codigo";
                cmd.Parameters.AddWithValue("@Vendedor", Vendedor);
                cmd.Connection = ConnectionSQL;
                cmdWrite = new SQLiteCommand();
                cmdWrite.Connection = cn;
                cmdWrite.CommandText = "Delete from ProdutosInventarioTabelas";
                cmdWrite.ExecuteNonQuery();

                myReaderSQL = cmd.ExecuteReader();

                while (myReaderSQL.Read())
                {
                    try
                    {
                        cmdWrite.Parameters.Clear();
                        StringBuilder Final = new StringBuilder();
                        Final.Append("Insert into ProdutosInventarioTabelas (Tabela,Codigo,Descricao)");
                        Final.Append(" Values (@Tabela,@Codigo,@Descricao)");
                        cmdWrite.CommandText = Final.ToString();




                        // The three values are read by column name, tabela, codigo and Descricao,
                        // and copied into the matching parameters.
                        cmdWrite.Parameters.Add("@Tabela", DbType.String).Value = myReaderSQL["tabela"];
                        cmdWrite.Parameters.Add("@Codigo", DbType.String).Value = myReaderSQL["codigo"];
                        cmdWrite.Parameters.Add("@Descricao", DbType.String).Value = myReaderSQL["Descricao"];
                        cmdWrite.ExecuteNonQuery();
                    }
                    catch (Exception insertError)
                    {
                        Ret = string.Format("exp_Exception found.\nProducts Inventory Tables\n{0}", insertError.Message);
                        break;
                    }
                }
                myReaderSQL.Close();
                #endregion
                // The data connection is closed only after both readers are closed.
                ConnectionSQL.Close();
                Result = true;
            }
            catch (Exception E)
            {
                if (ConnectionSQL.State == ConnectionState.Open)
                    ConnectionSQL.Close();
                if (cn.State == ConnectionState.Open)
                    cn.Close();
                // A non-SQL failure anywhere in the job step or either copy lands here, after
                // which the shared cleanup closes what is still open.
                Ret = string.Format("exp_Não foi possível importar a informação porque ocorreu um erro.\n{0}", E.Message);
            }
            if (ConnectionSQL.State == ConnectionState.Open)
                ConnectionSQL.Close();
            if (cn.State == ConnectionState.Open)
            {
                // Synchronous is set back to 1 only if the SQLite connection survived. The catch
                // above closes it first, so that path skips this step.
                cmdOptimize.CommandText = "PRAGMA synchronous = 1";
                cmdOptimize.ExecuteNonQuery();
                cn.Close();
            }
            ConnectionSQL.Dispose();
            cn.Dispose();

            // The finished SQLite file is read fully into memory and, unless a stage failed, its base64 text replaces Ret.
            FileStream myOpenFileStream = File.Open(LocalToConnectTo, FileMode.Open);
            byte[] Bytes = new byte[myOpenFileStream.Length];
            myOpenFileStream.Read(Bytes, 0, (int)myOpenFileStream.Length);
            myOpenFileStream.Close();
            if (!Ret.StartsWith("exp_"))
                Ret = Convert.ToBase64String(Bytes);
            // The lock is released after encoding and before the temporary file is deleted.
            LockVendedor(ConnectionSQLLock, db, Vendedor, true);
            ConnectionSQLLock.Close();
            ConnectionSQLLock.Dispose();
            try
            {
                File.Delete(LocalToConnectTo);
            }
            catch (Exception E)
            {
                this.WriteEventLog(E, "SQLToDeviceInv", "DeleteFile", EventLogEntryType.Error);
            }
            DateTime Fim = DateTime.Now;
            TimeSpan Diferenca = Fim - Inicio;

            return Ret;
        }
    }
}
