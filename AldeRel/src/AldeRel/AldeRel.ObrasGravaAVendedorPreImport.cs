/*
 * Two public entry points move data between SQLite files and a SQL Server database. The first
 * saves an uploaded SQLite file under the server base path and reads its MovObras rows in
 * NumRegisto order. It hands each row to CWAlreRo.GravaLinhaObras over a shared read connection
 * and a shared write connection, and stops at the first non-empty result. The second builds a
 * fresh timestamped SQLite file through CriaDBAVVendedor_OL_Tables, fills its CodigosPostais table
 * from TabPostal, and returns the file as Base64 after deleting it. Caught failures come back as
 * text starting with "exp_", and IsPathInFolder keeps both file names inside the base folder.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AldeRel
{
    public partial class AldeRel : EN_IAndroidImport
    {
        // **************************************************************************
        // UPDATE IMPORT : CWAGV_OL.DLL
        // **************************************************************************
        // GRAVA MOVIMENTOS DE OBRAS NO EUROSTOQUES
        // **************************************************************************
        public string AUtil_Obras_Mov_Ins_OL_Grava(string server, string db, string uid, string pwd, string db_filename, byte[] db_data, string uid_server, string uid_login, string uid_pwd, string utilizador, string identifica)
        {
            // Holds the latest GravaLinhaObras result, and is returned only when that result is
            // non-empty or has been replaced by an exp_ message.
            string myRetorno = "";
            // db_filename is joined with a backslash, so a name such as "..\x.db3" would resolve
            // outside the base folder; the check below rejects it.
            string fileName = string.Format("{0}\\{1}", MainMod.GetServerBasePath(), db_filename);
            byte[] data = db_data;
            // The three connections are declared outside the try so that the catch can dispose
            // whichever of them were created before a failure.
            SQLiteConnection myConn_SQLite = null;
            SqlConnection myConnRead = null;
            SqlConnection myConnWrite = null;
            try
            {
                // A name that resolves outside the base folder, or to the folder itself, throws
                // here, and the catch turns it into "exp_Invalid file name: ...".
                if (!IsPathInFolder(MainMod.GetServerBasePath(), fileName))
                {
                    throw new UnauthorizedAccessException("Invalid file name: " + db_filename);
                }

                // gravar ficheiro; um erro ao guardar vai para o catch de fora
                using (FileStream newFile = new FileStream(fileName, FileMode.Create))
                {
                    // FileMode.Create overwrites any existing file of the same name, so uploading
                    // the same name again replaces the earlier copy.
                    newFile.Write(data, 0, data.Length);
                }

                CWAlreRo MyAlreRo = new CWAlreRo();
                // Init receives the same server credentials as the SQL connections and is called
                // before any GravaLinhaObras call.
                MyAlreRo.Init(server, db, uid, pwd, utilizador, "");

                // CONSTROI CONNECTION STRING
                string myConnStr_SQLite = MainMod.ConnStrDB(fileName);

                SQLiteCommand cmd_SQLite;
                // The using block above has already closed the written file, so SQLite opens a
                // complete copy.
                myConn_SQLite = new SQLiteConnection(myConnStr_SQLite);
                myConn_SQLite.Open();
                cmd_SQLite = new SQLiteCommand(myConn_SQLite);

                DateTime myDataHoraSistema = DateTime.Now;
                
                // Both SQL Server connections use the same credentials. Each is passed to
                // GravaLinhaObras for every row and stays open until all rows are done or the
                // first row reports a result.
                myConnRead = new SqlConnection();
                myConnRead.ConnectionString = MainMod.ConnStrManual(server, db, uid, pwd);
                myConnRead.Open();
                myConnWrite = new SqlConnection();
                myConnWrite.ConnectionString = MainMod.ConnStrManual(server, db, uid, pwd);
                myConnWrite.Open();

                SqlCommand cmdWriteSQL = new SqlCommand();
                cmdWriteSQL.Connection = myConnWrite;

                // IMPORTAR MOVOBRAS **************************************************
                cmd_SQLite = new SQLiteCommand(myConn_SQLite);
                // Rows are handed on in ascending NumRegisto order.
                cmd_SQLite.CommandText = "Select * from MovObras Order By NumRegisto";
                SQLiteDataAdapter dtaMovObras = new SQLiteDataAdapter(cmd_SQLite);
                DataTable dtbMovObras = new DataTable();
                // Fill loads every MovObras row into memory before any row is sent on.
                dtaMovObras.Fill(dtbMovObras);
                if (dtbMovObras.Rows.Count > 0)
                {
                    foreach (DataRow row in dtbMovObras.Rows)
                    {
                        // drint and drdecimal convert the column values; for the string fields,
                        // ToString on a DBNull gives an empty string.
                        int AO_NumRegisto = MainMod.drint(row["NumRegisto"]);
                        string AO_Id = row["id"].ToString().ToUpper();
                        // recid is upper-cased before it is passed on as the next-to-last
                        // argument.
                        string AO_recid = row["recid"].ToString().ToUpper();
                        string AO_Obra = row["obra"].ToString();
                        string AO_Stock = row["armazem"].ToString();
                        string AO_Localizacao = row["Localizacao"].ToString();
                        string AO_TipoLancamento = row["TipoLancamento"].ToString();
                        string AO_Dta_Documento = row["Data"].ToString();
                        string AO_Codigo = row["Produto"].ToString();
                        string AO_Lote = row["Lote"].ToString();
                        string AO_Estacao = row["Estacao"].ToString();
                        string AO_Sexo = row["Sexo"].ToString();
                        string AO_Referencia = row["Referencia"].ToString();
                        string AO_Modelo = row["Modelo"].ToString();
                        string AO_Cor = row["Cor"].ToString();
                        string AO_Tamanho1 = row["Tamanho"].ToString();
                        string AO_Comprimento = row["Comprimento"].ToString();
                        string AO_Entidade = row["Fornecedor"].ToString();
                        decimal AO_Quantidade = MainMod.drdecimal(row["Quantidade"]);
                        string AO_Fase = row["Fase"].ToString();
                        string AO_Auto = row["Auto"].ToString();
                        string AO_Seccao = row["Seccao"].ToString();
                        string AO_Observacoes = row["Observacoes"].ToString();
                        int AO_AutoFechado = MainMod.drint(row["AutoFechado"]);
                        string AO_Utilizador = row["Utilizador"].ToString();
                        string AO_Vendedor = row["Vendedor"].ToString();
                        int AO_RComposicao = MainMod.drint(row["Rcomposicao"]);
                        string AO_TipoPrecoAplicar = row["TipoPrecoAplicar"].ToString();
                        decimal AO_Preco = MainMod.drdecimal(row["preco"]);

                        string AO_OutUniCod = row["OutUniCod"].ToString();
                        decimal AO_OutUniQuant = MainMod.drdecimal(row["OutUniQuant"]);
                        decimal AO_UPCompra = MainMod.drdecimal(row["UPCompra"]);
                        decimal AO_UPCusto = MainMod.drdecimal(row["UPCusto"]);
                        decimal AO_PVendaDiv = MainMod.drdecimal(row["PVendaDiv"]);
                        int AO_ActualizaCustosDiversos = MainMod.drint(row["ActualizaCustosDiversos"]);

                        int AO_PDiversos = MainMod.drint(row["PDiversos"]);
                        int AO_PRequisitado = MainMod.drint(row["PRequisitado"]);
                        int AO_POutUni = MainMod.drint(row["POutUni"]);

                        // The arguments are positional and must match GravaLinhaObras' parameter
                        // order; identifica is passed last.
                        myRetorno = MyAlreRo.GravaLinhaObras(
                            myConnRead, myConnWrite, AO_Obra, AO_Dta_Documento, AO_Stock, AO_Localizacao, AO_TipoLancamento,
                            AO_Codigo, AO_Lote, AO_Estacao, AO_Sexo, AO_Referencia, AO_Modelo, AO_Cor, AO_Tamanho1,
                            AO_Comprimento, AO_Entidade, AO_Quantidade, AO_Fase, AO_Auto, AO_Seccao, AO_Observacoes, AO_Utilizador,
                            AO_Vendedor, AO_OutUniCod, AO_OutUniQuant, AO_UPCompra, AO_UPCusto, AO_PVendaDiv,
                            AO_ActualizaCustosDiversos, AO_PDiversos, AO_PRequisitado, AO_recid, identifica
                            );
                        // Any non-blank result ends the import at once: all three connections are
                        // closed and the text is returned unchanged, so later rows are not
                        // processed.
                        if (myRetorno.Trim().Length > 0)
                        {
                            myConnWrite.Close();
                            myConnWrite.Dispose();
                            myConnRead.Close();
                            myConnRead.Dispose();
                            myConn_SQLite.Close();
                            myConn_SQLite.Dispose();
                            return myRetorno;
                        }
                    }
                }

                // This is the normal end after all rows. The uploaded file stays on disk, because
                // the return below reads its name and length.
                myConnWrite.Close();
                myConnWrite.Dispose();
                myConnRead.Close();
                myConnRead.Dispose();
                myConn_SQLite.Close();
                myConn_SQLite.Dispose();
            }
            catch (Exception ex)
            {
                // The null checks matter because a failure can happen before any connection
                // exists, for example at the path check or the file write.
                if (myConnWrite != null) myConnWrite.Dispose();
                if (myConnRead != null) myConnRead.Dispose();
                if (myConn_SQLite != null) myConn_SQLite.Dispose();
                myRetorno = "exp_" + ex.Message;
                return myRetorno;
            }
            // Success returns the bare file name and its length joined by a pipe, e.g.
            // "upload.db3|20480".
            return string.Format("{0}|{1}", Path.GetFileName(fileName), GetFileLength(fileName));
        }

        // **************************************************************************
        // UPDATE IMPORT : EN_CWPDA_GetDB_OL.DLL - OK
        // **************************************************************************
        // CRIA BD SQLITE PARA PRE IMPORT DO CODIGO POSTAL
        // **************************************************************************
        public string SQLToSQLite_AVendedorPreImport(string sqlServer, string dbName, string uid, string pwd)
        {
            // The SQL Server source connection is opened once before the loop; if it fails,
            // nothing else is created.
            SqlConnection myConnReadSQL = new SqlConnection(MainMod.ConnStrManual(sqlServer, dbName, uid, pwd));
            try
            {
                myConnReadSQL.Open();
            }
            catch (Exception ex)
            {
                return "exp_" + ex.Message;
            }

            string myRetorno;
            
            // The loop repeats only when table creation answers "exp_exists" after waiting a
            // second, so a new timestamped name is tried; every other path breaks or returns.
            while (true)
            {
                string filecreated = "";
                // On success this returns the SQLite connection string and sets filecreated to the
                // path of the new file.
                myRetorno = CriaDBAVVendedor_OL_Tables("preimport", dbName, uid, ref filecreated);
                if (myRetorno.StartsWith("exp_"))
                {
                    // The comparison ignores case. Any other exp_ result closes the source
                    // connection and is returned as it stands.
                    if (myRetorno.ToLower() == "exp_exists") continue;
                    myConnReadSQL.Close();
                    myConnReadSQL.Dispose();
                    
                    return myRetorno;
                }

                SqlCommand cmdReadSQL = new SqlCommand();
                cmdReadSQL.Connection = myConnReadSQL;

                // CONSTROI CONNECTION STRING
                string myConnStr_SQLite = myRetorno;

                SQLiteConnection myConn_SQLite = new SQLiteConnection(myConnStr_SQLite);
                try
                {
                    myConn_SQLite.Open();
                }
                catch (Exception ex)
                {
                    myConn_SQLite.Dispose();
                    cmdReadSQL.Dispose();
                    myConnReadSQL.Close();
                    myConnReadSQL.Dispose();
                    myRetorno = "exp_" + ex.Message;
                    break;
                }

                SQLiteCommand cmdWriteSQLite = new SQLiteCommand();
                cmdWriteSQLite.Connection = myConn_SQLite;

                // OPTIMIZACOES
                try
                {
                    // Turning journaling off and setting synchronous to 0 speeds up the bulk
                    // inserts; the file is deleted once it has been read.
                    cmdWriteSQLite.CommandText = "PRAGMA journal_mode = OFF";
                    cmdWriteSQLite.ExecuteNonQuery();
                    cmdWriteSQLite.CommandText = "PRAGMA synchronous = 0";
                    cmdWriteSQLite.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    cmdWriteSQLite.Dispose();
                    myConn_SQLite.Close();
                    myConn_SQLite.Dispose();
                    cmdReadSQL.Dispose();
                    myConnReadSQL.Close();
                    myConnReadSQL.Dispose();
                    myRetorno = "exp_" + ex.Message;
                    break;
                }

                // Codigos Postais
                //
                StringBuilder CodigosPostaisSQL = new StringBuilder();
                // substring(codigo,1,2) keeps the first two characters, e.g. "4000-123" becomes
                // "40". DISTINCT then gives one row per prefix and district pair, sorted by
                // district and then by prefix.
                CodigosPostaisSQL.Append("Select distinct substring(codigo,1,2) as Codigo , Distrito ");
                CodigosPostaisSQL.Append("From TabPostal with (nolock) ");
                CodigosPostaisSQL.Append("Where NumRegisto>0 Order by Distrito,substring(Codigo,1,2) ");
                cmdReadSQL.CommandText = CodigosPostaisSQL.ToString();
                // cmdTimeout is a class-level value shared with other readers.
                cmdReadSQL.CommandTimeout = cmdTimeout;

                // The parameters are created once and reused for every insert; only their values
                // change per row.
                cmdWriteSQLite.Parameters.Clear();
                cmdWriteSQLite.Parameters.Add("@Codigo", DbType.String);
                cmdWriteSQLite.Parameters.Add("@Distrito", DbType.String);

                StringBuilder InsertCodigosPostaisSQLite = new StringBuilder();
                InsertCodigosPostaisSQLite.Append("Insert Into CodigosPostais (");
                InsertCodigosPostaisSQLite.Append("Codigo, Distrito ");
                InsertCodigosPostaisSQLite.Append(") Values (");
                InsertCodigosPostaisSQLite.Append("@Codigo, @Distrito ");
                InsertCodigosPostaisSQLite.Append(")");
                cmdWriteSQLite.CommandText = InsertCodigosPostaisSQLite.ToString();

                try
                {
                    SqlDataReader readerSQL2 = cmdReadSQL.ExecuteReader();
                    while (readerSQL2.Read())
                    {
                        try
                        {
                            // Both values are inserted as text, and a null column becomes an empty
                            // string.
                            cmdWriteSQLite.Parameters["@Codigo"].Value = readerSQL2["Codigo"].ToString();
                            cmdWriteSQLite.Parameters["@Distrito"].Value = readerSQL2["Distrito"].ToString();
                            cmdWriteSQLite.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            // A failed insert closes the reader and both connections and returns
                            // "exp_CodigosPostais <message>" straight away. The partly filled file
                            // is left on disk.
                            readerSQL2.Close();
                            cmdWriteSQLite.Dispose();
                            myConn_SQLite.Close();
                            myConn_SQLite.Dispose();
                            cmdReadSQL.Dispose();
                            myConnReadSQL.Close();
                            myConnReadSQL.Dispose();

                            myRetorno = string.Format("exp_{0} {1}", "CodigosPostais", ex.Message);
                            return myRetorno;
                        }
                    }

                    readerSQL2.Close();
                }
                catch (Exception ex)
                {
                    // Failures from ExecuteReader or Read land here, and break leads to the final
                    // return with the same message format. The file is not deleted on this path
                    // either.
                    cmdWriteSQLite.Dispose();
                    myConn_SQLite.Close();
                    myConn_SQLite.Dispose();
                    cmdReadSQL.Dispose();
                    myConnReadSQL.Close();
                    myConnReadSQL.Dispose();

                    myRetorno = string.Format("exp_{0} {1}", "CodigosPostais", ex.Message);
                    break;
                }

                // Fechar
                myConnReadSQL.Close();
                // Both connections are closed before the file is read, so SQLite has released its
                // handle.
                myConnReadSQL.Dispose();

                // FECHA LOCAL
                myConn_SQLite.Close();
                myConn_SQLite.Dispose();

                // LE O FICHEIRO E CONVERTE PARA BASE64
                string myRetorno2 = "";
                string fileName = filecreated;
            
                // The whole file is read in one call, with its length cast to int.
                FileStream myFile = File.Open(fileName, FileMode.Open);
                byte[] fileBytes = new byte[myFile.Length];
                myFile.Read(fileBytes, 0, (int)myFile.Length);

                // The caller receives the complete database file as one Base64 string.
                myRetorno2 = Convert.ToBase64String(fileBytes);

                myFile.Close();

                // apaga ficheiro no servidor . nao eh preciso guardar
                try 
	            {	        
		            // A failed delete is ignored, and the Base64 text is still returned.
		            File.Delete(filecreated);
	            }
	            catch (Exception)
	            {
	            }

                myRetorno = myRetorno2;
                // Breaking here ends the loop after a single successful pass.
                break;
            }

            return myRetorno;
        }

        #region Local

        // **************************************************************************
        // FUNÇÃO QUE CRIA OS FICHEIROS DE BD SQLITE PARA A CONFIGURAÇÃO A VENDEDOR
        // **************************************************************************
        /// <summary>
        /// Cria o ficheiro SQLite no servidor e as tabelas definidas pela opção.
        /// </summary>
        /// <param name="opcao">Define o que sera criado (preimport)</param>
        /// <param name="db">Nome da base de dados, usado no nome do ficheiro</param>
        /// <param name="uid">Nome do utilizador, usado no nome do ficheiro</param>
        /// <param name="filecreated">Nome do ficheiro criado</param>
        /// <returns>em caso de sucesso connection string; em caso de erro texto começado por exp_</returns>
        private string CriaDBAVVendedor_OL_Tables(string opcao, string db, string uid, ref string filecreated)
        {
            // The new file goes in the same base folder that IsPathInFolder checks against.
            string currentPath = MainMod.GetServerBasePath();

            // criar o nome do ficheiro a ser criado para associar como BD
            string myFile = string.Format("{0}\\{1}_{2}_{3}.db3",
                currentPath, db, uid, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));
            // A db or uid value containing path segments such as "..\" can move the file outside
            // the folder, and that returns an error string.
            if (!IsPathInFolder(currentPath, myFile))
            {
                return "exp_Invalid file name";
            }
            // A name collision waits 1000 ms and returns "exp_exists", so the caller's next
            // attempt gets a later timestamp.
            if (File.Exists(myFile))
            {
                // ja existe. criar novo ficheiro na proxima chamada da funcao
                MainMod.Espera(1000);
                return "exp_exists";
            }

            // registar o nome do ficheiro para posterior devolucao
            filecreated = myFile;

            // connection string do ficheiro
            string dataSource = string.Format("Data Source={0};", myFile);

            // cria o ficheiro
            SQLiteConnection.CreateFile(myFile);

            // fazer ligação e criar as tabelas
            SQLiteConnection myConn = new SQLiteConnection(dataSource);
            myConn.Open();
            SQLiteCommand cmdWriteSQLite = new SQLiteCommand(myConn);

            // OPTIMIZACOES
            cmdWriteSQLite.CommandText = "PRAGMA journal_mode = OFF";
            cmdWriteSQLite.ExecuteNonQuery();
            cmdWriteSQLite.CommandText = "PRAGMA synchronous = 0";
            cmdWriteSQLite.ExecuteNonQuery();

            // PRE
            if (opcao.Equals("preimport"))
            {
                // Códigos Postais
                StringBuilder SBCreateTabCodigosPostais = new StringBuilder();
                SBCreateTabCodigosPostais.Append("Create Table CodigosPostais (");
                // NumRegisto numbers the rows automatically, and NOCASE makes comparisons on
                // Codigo and Distrito ignore case.
                SBCreateTabCodigosPostais.Append("NumRegisto integer primary key autoincrement");
                SBCreateTabCodigosPostais.Append(", Codigo text null COLLATE NOCASE");
                SBCreateTabCodigosPostais.Append(", Distrito text null COLLATE NOCASE");
                SBCreateTabCodigosPostais.Append(")");
                try
                {
                    cmdWriteSQLite.CommandText = SBCreateTabCodigosPostais.ToString();
                    cmdWriteSQLite.ExecuteNonQuery();
                }
                catch (SQLiteException ex)
                {
                    cmdWriteSQLite.Dispose();
                    myConn.Close();
                    myConn.Dispose();
                    return "exp_" + ex.Message;
                }
            }

            // ************
            // terminar
            cmdWriteSQLite.Dispose();
            // Closing here leaves the file free for the caller to open with the returned "Data
            // Source=...;" string.
            myConn.Close();
            myConn.Dispose();

            // devolver
            return dataSource;
        }

        /// <summary>
        /// GetFullPath resolves ".." segments, so a base of "C:\srv" and a path of "C:\srv\..\a.db"
        /// give "C:\a.db", and the result is false. Invalid path characters throw inside the try
        /// and also give false.
        /// </summary>
        private static bool IsPathInFolder(string baseFolder, string path)
        {
            try
            {
                // The trailing backslash makes the prefix end at a folder boundary, so
                // "C:\srv2\a.db" is not treated as inside "C:\srv".
                string baseFull = Path.GetFullPath(string.Format("{0}\\", baseFolder));
                string full = Path.GetFullPath(path);
                // The strict length test rejects the base folder itself, and the prefix test
                // ignores case.
                return full.Length > baseFull.Length && full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion Local
    }
}
