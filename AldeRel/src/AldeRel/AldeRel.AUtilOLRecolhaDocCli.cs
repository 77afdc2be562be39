using System;
using System.Text;
using System.IO;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data;

namespace AldeRel {
    public partial class AldeRel : EN_IAndroidImport {
        /// <summary>
        /// Fills TabTipoMov and DocAbertos in a new local file and returns it base64-encoded. On
        /// error it returns "exp_" plus a message, e.g. "exp_DocAbertos Timeout expired" when the
        /// open-documents step fails.
        /// </summary>
        public string AUtil_OL_RecolhaDocCli(string sqlServer, string dbName, string uid, string pwd, string utilizador) {

            // Main connection; it runs the source SELECTs and stays open for the whole method, so
            // each exit path has to close and dispose it.
            SqlConnection sqlConn = new SqlConnection(MainMod.ConnStrManual(sqlServer, dbName, uid, pwd));
            try {
                sqlConn.Open();
            }
            catch (Exception ex) {
                return "exp_" + ex.Message;
            }

            // Second connection to the same database; it is opened and closed at once so that bad
            // credentials or an unreachable server fail here, before any local file exists. It is
            // reopened later for the per-row totals.
            SqlConnection sqlSConn = new SqlConnection(MainMod.ConnStrManual(sqlServer, dbName, uid, pwd));
            try {
                sqlSConn.Open();
                sqlSConn.Close();
            }
            catch (Exception ex) {
                sqlSConn.Dispose();
                sqlConn.Close();
                sqlConn.Dispose();
                return "exp_" + ex.Message;
            }

            // Each pass ends in a return; the loop repeats only when file creation reports
            // "exp_exists", and then it simply asks for another file.
            while(true) {
                string FullFileName = "";
                string fileHash = "";

                // The "recolhadoccli" key selects which local file is built; FullFileName is
                // filled through ref and later used to read and delete the file, while the return
                // value is either an "exp_" error or the SQLite connection string.
                fileHash = CriaDBAutil_OL_Tables("recolhadoccli", dbName, uid, ref FullFileName);
                if (fileHash.StartsWith("exp_")) {
                    // Only this exact error (case-insensitive) triggers a retry; any other "exp_"
                    // text is passed straight back to the caller after the main connection is
                    // released.
                    if (fileHash.ToLower() == "exp_exists") {
                        continue;
                    }
                    sqlConn.Close();
                    sqlConn.Dispose();
                    return fileHash;
                }

                SqlCommand sqlCmd = new SqlCommand();
                sqlCmd.Connection = sqlConn;

                // fileHash at this point holds the connection string for the newly created file,
                // not a hash of its contents.
                SQLiteConnection sqliteConn = new SQLiteConnection(fileHash);
                try {
                    sqliteConn.Open();
                }
                catch (Exception exExec) {
                    sqliteConn.Dispose();
                    sqlCmd.Dispose();
                    sqlConn.Close();
                    sqlConn.Dispose();
                    sqlSConn.Dispose();
                    return "exp_" + exExec.Message;
                }
                SQLiteCommand sqliteCmd = new SQLiteCommand();
                sqliteCmd.Connection = sqliteConn;
                // Turning off the rollback journal and disk syncs makes the many single-row
                // inserts fast; a crash mid-write could leave the file damaged, which matters
                // little because the file is rebuilt on every call and deleted before returning.
                try {
                    sqliteCmd.CommandText = "PRAGMA journal_mode = OFF";
                    sqliteCmd.ExecuteNonQuery();
                    sqliteCmd.CommandText = "PRAGMA synchronous = 0";
                    sqliteCmd.ExecuteNonQuery();
                }
                catch (Exception exExec) {
                    sqliteCmd.Dispose();
                    sqliteConn.Close();
                    sqliteConn.Dispose();
                    sqlCmd.Dispose();
                    sqlConn.Close();
                    sqlConn.Dispose();
                    return "exp_" + exExec.Message;
                }

                // sqlBuilder holds the SQL Server query and sqliteBuild the matching local insert;
                // both are recreated before each table section so text never accumulates across
                // sections.
                StringBuilder sqlBuilder = new StringBuilder();
                StringBuilder sqliteBuild = new StringBuilder();

                // Document types in module 'FC' that are not original-copy types and whose status
                // row has Movimenta=1; the inner join drops any type with no matching TabSituacao
                // row. NOLOCK reads without taking shared locks, so uncommitted rows may be
                // copied.
                sqlBuilder.Append("Select TabTipoMov.Codigo,TabTipoMov.Descricao,TabTipoMov.Modulo,TabTipoMov.AfectaCli,TabTipoMov.AfectaFor,TabTipoMov.AfectaStk, TabTipoMov.ControloHash, TabTipoMov.GuiaTransp ");
                sqlBuilder.Append(" From TabTipoMov with (nolock) ");
                sqlBuilder.Append(" Inner Join TabSituacao on TabSituacao.Codigo=TabTipoMov.Situacao ");
                sqlBuilder.Append(" Where TabTipoMov.Modulo='FC' and TabTipoMov.CopiaDocumentoOriginal=0 and TabSituacao.Movimenta=1 ");
                sqlCmd.CommandText = sqlBuilder.ToString();
                sqlCmd.CommandTimeout = this.cmdTimeout;

                // The insert is prepared once with typed parameters and only their values change
                // per row; the parameter names must match the placeholders in the insert text
                // below.
                sqliteCmd.Parameters.Clear();
                sqliteCmd.Parameters.Add("@Codigo", DbType.String);
                sqliteCmd.Parameters.Add("@Descricao", DbType.String);
                sqliteCmd.Parameters.Add("@Modulo", DbType.String);
                sqliteCmd.Parameters.Add("@AfectaCli", DbType.String);
                sqliteCmd.Parameters.Add("@AfectaFor", DbType.String);
                sqliteCmd.Parameters.Add("@AfectaStk", DbType.String);
                sqliteCmd.Parameters.Add("@ControloHash", DbType.Int32);
                sqliteCmd.Parameters.Add("@GuiaTransp", DbType.Int32);
                sqliteBuild.Append("Insert Into TabTipoMov (");
                sqliteBuild.Append("Codigo, Descricao,Modulo, AfectaCli, AfectaFor, AfectaStk,ControloHash,GuiaTransp ");
                sqliteBuild.Append(") Values (");
                sqliteBuild.Append("@Codigo, @Descricao,@Modulo, @AfectaCli, @AfectaFor, @AfectaStk, @ControloHash, @GuiaTransp ");
                sqliteBuild.Append(")");
                sqliteCmd.CommandText = sqliteBuild.ToString();

                // Streams rows one at a time from SQL Server into SQLite, so memory use does not
                // grow with the number of document types.
                try {
                    SqlDataReader sqlReader = sqlCmd.ExecuteReader();
                    while (sqlReader.Read()) {
                        try {
                            // Raw reader values are passed through, so a NULL column reaches
                            // SQLite as DBNull instead of being turned into an empty string.
                            sqliteCmd.Parameters["@Codigo"].Value = sqlReader["Codigo"];
                            sqliteCmd.Parameters["@Descricao"].Value = sqlReader["Descricao"];
                            sqliteCmd.Parameters["@Modulo"].Value = sqlReader["Modulo"];
                            sqliteCmd.Parameters["@AfectaCli"].Value = sqlReader["AfectaCli"];
                            sqliteCmd.Parameters["@AfectaFor"].Value = sqlReader["AfectaFor"];
                            sqliteCmd.Parameters["@AfectaStk"].Value = sqlReader["AfectaStk"];
                            sqliteCmd.Parameters["@ControloHash"].Value = sqlReader["ControloHash"];
                            sqliteCmd.Parameters["@GuiaTransp"].Value = sqlReader["GuiaTransp"];
                            sqliteCmd.ExecuteNonQuery();
                        }
                        catch (Exception exInt) {
                            sqlReader.Close();
                            sqliteCmd.Dispose();
                            sqliteConn.Close();
                            sqliteConn.Dispose();
                            sqlCmd.Dispose();
                            sqlConn.Close();
                            sqlConn.Dispose();
                            return string.Format("exp_{0} {1}", "TabTipoMov", exInt.Message);
                        }
                    }
                    sqlReader.Close();
                }
                catch (Exception exSel) {
                    sqliteCmd.Dispose();
                    sqliteConn.Close();
                    sqliteConn.Dispose();
                    sqlCmd.Dispose();
                    sqlConn.Close();
                    sqlConn.Dispose();
                    return string.Format("exp_{0} {1}", "TabTipoMov", exSel.Message);
                }

                // The totals call inside the next loop needs its own connection, because sqlConn
                // is busy with an open data reader for as long as the loop runs.
                try {
                    sqlSConn.Open();
                }
                catch (Exception exExec) {
                    sqliteCmd.Dispose();
                    sqliteConn.Close();
                    sqliteConn.Dispose();
                    sqlCmd.Dispose();
                    sqlConn.Close();
                    sqlConn.Dispose();
                    sqlSConn.Dispose();
                    return "exp_" + exExec.Message;
                }

                sqlBuilder = new StringBuilder();
                sqliteBuild = new StringBuilder();

                // One row per distinct (type, client, client name) among this user's open client
                // lines with an empty Numero. For example, three open lines for client X under
                // type T and one under type U give two rows. Clients without a Clientes row are
                // dropped by the inner join.
                sqlBuilder.Append("select distinct MovProduto.Tipo,MovProduto.Terceiro, Clientes.Descricao ");
                sqlBuilder.Append(" from movproduto with (nolock) ");
                sqlBuilder.Append(" Inner Join Clientes on Clientes.Codigo=MovProduto.Terceiro ");
                sqlBuilder.Append(" where MovProduto.Clifor='C' and MovProduto.Fechado<>'S' and MovProduto.Numero=''");
                sqlBuilder.Append(" and MovProduto.Utilizador=@Utilizador ");
                sqlCmd.CommandText = sqlBuilder.ToString();
                sqlCmd.CommandTimeout = this.cmdTimeout;
                // sqlCmd carried no parameters until now; this one stays attached to it for the
                // rest of the method.
                sqlCmd.Parameters.Add("@Utilizador", SqlDbType.VarChar).Value = utilizador;

                sqliteCmd.Parameters.Clear();
                sqliteCmd.Parameters.Add("@Tipo", DbType.String);
                sqliteCmd.Parameters.Add("@Cliente", DbType.String);
                sqliteCmd.Parameters.Add("@Descricao", DbType.String);
                sqliteCmd.Parameters.Add("@TotalMerc", DbType.Decimal);
                sqliteCmd.Parameters.Add("@TotalDesc", DbType.Decimal);
                sqliteCmd.Parameters.Add("@TotalIva", DbType.Decimal);
                sqliteCmd.Parameters.Add("@TotalDoc", DbType.Decimal);
                sqliteBuild.Append("Insert Into DocAbertos (");
                sqliteBuild.Append("Tipo, Cliente,Descricao,TotalMerc,TotalDesc,TotalIva,TotalDoc ");
                sqliteBuild.Append(") Values (");
                sqliteBuild.Append("@Tipo, @Cliente,@Descricao,@TotalMerc,@TotalDesc,@TotalIva,@TotalDoc ");
                sqliteBuild.Append(")");
                sqliteCmd.CommandText = sqliteBuild.ToString();

                try {
                    // The totals helper is initialised once with the same credentials and user and
                    // then reused for every row.
                    CWAlreRo gest = new CWAlreRo();
                    gest.Init(sqlServer, dbName, uid, pwd, utilizador, "");

                    SqlDataReader sqlReader = sqlCmd.ExecuteReader();
                    while (sqlReader.Read()) {
                        try {
                            // Reset to zero for every row so that totals from the previous client
                            // never carry over into the next insert.
                            decimal ltotalmerc = 0;
                            decimal ltotaldesc = 0;
                            decimal ltotaliva = 0;
                            decimal ltotaldoc = 0;

                            // Runs on sqlSConn and writes the four totals back through ref for
                            // this client and document type, with "C" as the party kind to match
                            // the Clifor filter above.
                            gest.TotaisDocumentosAbertos(sqlSConn, "C", sqlReader["Terceiro"].ToString(), sqlReader["Tipo"].ToString(), utilizador, ref ltotalmerc, ref ltotaldesc, ref ltotaliva, ref ltotaldoc);

                            // ToString turns a database NULL into an empty string, so DocAbertos
                            // receives text here, unlike the raw values copied into TabTipoMov.
                            sqliteCmd.Parameters["@Tipo"].Value = sqlReader["Tipo"].ToString();
                            sqliteCmd.Parameters["@Cliente"].Value = sqlReader["Terceiro"].ToString();
                            sqliteCmd.Parameters["@Descricao"].Value = sqlReader["Descricao"].ToString();
                            sqliteCmd.Parameters["@TotalMerc"].Value = ltotalmerc;
                            sqliteCmd.Parameters["@TotalDesc"].Value = ltotaldesc;
                            sqliteCmd.Parameters["@TotalIva"].Value = ltotaliva;
                            sqliteCmd.Parameters["@TotalDoc"].Value = ltotaldoc;
                            sqliteCmd.ExecuteNonQuery();
                        }
                        catch (Exception exInt) {
                            sqlReader.Close();
                            sqliteCmd.Dispose();
                            sqliteConn.Close();
                            sqliteConn.Dispose();
                            sqlCmd.Dispose();
                            sqlConn.Close();
                            sqlConn.Dispose();
                            sqlSConn.Close();
                            sqlSConn.Dispose();
                            return string.Format("exp_{0} {1}", "DocAbertos", exInt.Message);
                        }
                    }
                    sqlReader.Close();
                }
                catch (Exception exSel) {
                    sqliteCmd.Dispose();
                    sqliteConn.Close();
                    sqliteConn.Dispose();
                    sqlCmd.Dispose();
                    sqlConn.Close();
                    sqlConn.Dispose();
                    sqlSConn.Close();
                    sqlSConn.Dispose();
                    return string.Format("exp_{0} {1}", "DocAbertos", exSel.Message);
                }

                // Every connection is closed before the file is read, so SQLite has released it
                // and all inserted rows are in the file.
                sqlSConn.Close();
                sqlSConn.Dispose();
                sqlConn.Close();
                sqlConn.Dispose();
                sqliteConn.Close();
                sqliteConn.Dispose();

                var sret = "";
                // Reads the whole file into one buffer sized to its length; the int cast assumes
                // the file is under 2 GB.
                FileStream fs = File.Open(FullFileName, FileMode.Open);
                byte[] b = new byte[fs.Length];
                fs.Read(b, 0, (int)fs.Length);
                // The base64 text is the whole result on success; a caller tells it apart from an
                // error only because it does not start with "exp_".
                sret = Convert.ToBase64String(b);
                fs.Close();
                // A failed delete is ignored so that the encoded data is still returned.
                try {
                    File.Delete(FullFileName);
                }
                catch (Exception) {
                }
                return sret;

            }
        }
        /// <summary>
        /// Builds the "recolhadoccli_ins_0" file with the general settings merged with the user's
        /// own settings, plus warehouses and document types, and returns it base64-encoded or as an
        /// "exp_" error. It needs no second connection because it makes no per-row calls while a
        /// reader is open.
        /// </summary>
        public string AUtil_OL_RecolhaDocCli_Ins_0(string sqlServer, string dbName, string uid, string pwd, string utilizador)
        {
            SqlConnection sqlConn = new SqlConnection(MainMod.ConnStrManual(sqlServer, dbName, uid, pwd));
            try {
                sqlConn.Open();
            }
            catch (Exception ex) {
                return "exp_" + ex.Message;
            }

            while(true) {
                string FullFileName = "";
                string fileHash = "";

                fileHash = CriaDBAutil_OL_Tables("recolhadoccli_ins_0", dbName, uid, ref FullFileName);
                if (fileHash.StartsWith("exp_")) {
                    if (fileHash.ToLower() == "exp_exists") {
                        continue;
                    }
                    sqlConn.Close();
                    sqlConn.Dispose();
                    return fileHash;
                }

                SqlCommand sqlCmd = new SqlCommand();
                sqlCmd.Connection = sqlConn;

                SQLiteConnection sqliteConn = new SQLiteConnection(fileHash);
                try {
                    sqliteConn.Open();
                }
                catch (Exception exExec) {
                    sqliteConn.Dispose();
                    sqlCmd.Dispose();
                    sqlConn.Close();
                    sqlConn.Dispose();
                    return "exp_" + exExec.Message;
                }
                SQLiteCommand sqliteCmd = new SQLiteCommand();
                sqliteCmd.Connection = sqliteConn;
                try {
                    sqliteCmd.CommandText = "PRAGMA journal_mode = OFF";
                    sqliteCmd.ExecuteNonQuery();
                    sqliteCmd.CommandText = "PRAGMA synchronous = 0";
                    sqliteCmd.ExecuteNonQuery();
                }
                catch (Exception exExec) {
                    sqliteCmd.Dispose();
                    sqliteConn.Close();
                    sqliteConn.Dispose();
                    sqlCmd.Dispose();
                    sqlConn.Close();
                    sqlConn.Dispose();
                    return "exp_" + exExec.Message;
                }

                // The user's own settings are loaded into a DataTable in full before anything
                // else, so they can be merged into the single ParamGeral row further down.
                DataTable dta = new DataTable();
                SqlCommand sqlcmdCG = new SqlCommand();
                sqlcmdCG.Connection = sqlConn;
                sqlcmdCG.CommandText = "Select  * from UtilConfGeral Where utilizador=@utilizador";
                // Declared as varchar of length 2, so a longer user code is sent cut to its first
                // two characters.
                sqlcmdCG.Parameters.Add("@utilizador", SqlDbType.VarChar, 2).Value = utilizador;
                SqlDataAdapter dtaCG = new SqlDataAdapter(sqlcmdCG);
                try {
                    dtaCG.Fill(dta);
                }
                catch (Exception exExec) {
                    dtaCG.Dispose();
                    sqlcmdCG.Dispose();
                    sqliteCmd.Dispose();
                    sqliteConn.Close();
                    sqliteConn.Dispose();
                    sqlCmd.Dispose();
                    sqlConn.Close();
                    sqlConn.Dispose();
                    return "exp_" + exExec.Message;
                }
                // With no settings row there is nothing to merge, so the method stops, and the
                // local file it created is not read or deleted.
                if (dta.Rows.Count == 0) {
                    sqliteCmd.Dispose();
                    sqliteConn.Close();
                    sqliteConn.Dispose();
                    sqlCmd.Dispose();
                    sqlConn.Close();
                    sqlConn.Dispose();
                    return "exp_No settings found for user!";
                }

                StringBuilder sqlBuilder = new StringBuilder();
                StringBuilder sqliteBuild = new StringBuilder();

                // General parameters; no WHERE clause, and only the first returned row is used.
                sqlBuilder.Append("Select ParamGeral.ZerarProduto, ParamGeral.CasaDec, ParamGeral.CasaDecPreco, ParamGeral.CasaDecQuant, ParamGeral.NomeEmpresa, ");
                sqlBuilder.Append("ParamGeral.ContribuinteEmpresa ,  ParamGeral.NomeEstacao,ParamGeral.NomeSexo, ");
                sqlBuilder.Append("ParamGeral.NomeReferencia,ParamGeral.NomeModelo, ParamGeral.NomeCor,ParamGeral.NomeTamanho,ParamGeral.NomeComprimento ");
                sqlBuilder.Append("From ParamGeral with (nolock) ");
                sqlCmd.CommandText = sqlBuilder.ToString();

                try {
                    SqlDataReader sqlReader = sqlCmd.ExecuteReader();
                    // If ParamGeral is empty, no row is inserted and the method carries on to
                    // warehouses with ParamGeral left blank in the file.
                    if (sqlReader.Read()) {
                        sqliteCmd.Parameters.Clear();
                        // Numeric settings pass through MainMod.drint while text settings use
                        // ToString, so a NULL text column becomes an empty string.
                        sqliteCmd.Parameters.Add("@ZerarProduto", DbType.Int16).Value = MainMod.drint(sqlReader["ZerarProduto"]);
                        sqliteCmd.Parameters.Add("@CasaDec", DbType.Int16).Value = MainMod.drint(sqlReader["CasaDec"]);
                        sqliteCmd.Parameters.Add("@CasaDecPreco", DbType.Int16).Value = MainMod.drint(sqlReader["CasaDecPreco"]);
                        sqliteCmd.Parameters.Add("@CasaDecQuant", DbType.Int16).Value = MainMod.drint(sqlReader["CasaDecQuant"]);
                        sqliteCmd.Parameters.Add("@NomeEmpresa", DbType.String).Value = sqlReader["NomeEmpresa"].ToString();
                        sqliteCmd.Parameters.Add("@ContribuinteEmpresa", DbType.String).Value = sqlReader["ContribuinteEmpresa"].ToString();
                        sqliteCmd.Parameters.Add("@NomeEstacao", DbType.String).Value = sqlReader["NomeEstacao"].ToString();
                        sqliteCmd.Parameters.Add("@NomeSexo", DbType.String).Value = sqlReader["NomeSexo"].ToString();
                        sqliteCmd.Parameters.Add("@NomeReferencia", DbType.String).Value = sqlReader["NomeReferencia"].ToString();
                        sqliteCmd.Parameters.Add("@NomeModelo", DbType.String).Value = sqlReader["NomeModelo"].ToString();
                        sqliteCmd.Parameters.Add("@NomeCor", DbType.String).Value = sqlReader["NomeCor"].ToString();
                        sqliteCmd.Parameters.Add("@NomeTamanho", DbType.String).Value = sqlReader["NomeTamanho"].ToString();
                        sqliteCmd.Parameters.Add("@NomeComprimento", DbType.String).Value = sqlReader["NomeComprimento"].ToString();
                        // The rest of the local ParamGeral row comes from the first UtilConfGeral
                        // row, so any further settings rows for the same user are ignored.
                        sqliteCmd.Parameters.Add("@ArmazemDef", DbType.String).Value = dta.Rows[0]["Armazem"];
                        sqliteCmd.Parameters.Add("@QuantDef", DbType.Decimal).Value = dta.Rows[0]["QuantDef"];
                        sqliteCmd.Parameters.Add("@AltArmazem", DbType.Int16).Value = dta.Rows[0]["AltArmazem"];
                        sqliteCmd.Parameters.Add("@ParaQuant", DbType.Int16).Value = dta.Rows[0]["ParaQuant"];
                        sqliteCmd.Parameters.Add("@ParaPreco", DbType.Int16).Value = dta.Rows[0]["ParaPreco"];
                        sqliteCmd.Parameters.Add("@ParaDesc1", DbType.Int16).Value = dta.Rows[0]["ParaDesc1"];
                        sqliteCmd.Parameters.Add("@ParaDesc2", DbType.Int16).Value = dta.Rows[0]["ParaDesc2"];
                        sqliteCmd.Parameters.Add("@ParaDesc3", DbType.Int16).Value = dta.Rows[0]["ParaDesc3"];
                        sqliteCmd.Parameters.Add("@ParaObsLin", DbType.Int16).Value = dta.Rows[0]["ParaObsLin"];
                        // Column list and placeholders must stay in the same order and count (22)
                        // as the parameters added above.
                        sqliteBuild.Append("Insert Into ParamGeral (");
                        sqliteBuild.Append("ZerarProduto, CasaDec, CasaDecPreco, CasaDecQuant, NomeEmpresa, ");
                        sqliteBuild.Append("ContribuinteEmpresa, NomeEstacao, NomeSexo, NomeReferencia, NomeModelo, NomeCor, NomeTamanho, NomeComprimento, ");
                        sqliteBuild.Append("ArmazemDef, QuantDef, AltArmazem, ParaQuant, ParaPreco, ParaDesc1, ParaDesc2, ParaDesc3, ParaObsLin ");
                        sqliteBuild.Append(") values (");
                        sqliteBuild.Append("@ZerarProduto, @CasaDec, @CasaDecPreco, @CasaDecQuant, @NomeEmpresa, ");
                        sqliteBuild.Append("@ContribuinteEmpresa, @NomeEstacao, @NomeSexo, @NomeReferencia, @NomeModelo, @NomeCor, @NomeTamanho, @NomeComprimento, ");
                        sqliteBuild.Append("@ArmazemDef, @QuantDef, @AltArmazem, @ParaQuant, @ParaPreco, @ParaDesc1, @ParaDesc2, @ParaDesc3, @ParaObsLin ");
                        sqliteBuild.Append(")");
                        sqliteCmd.CommandText = sqliteBuild.ToString();
                        try {
                            sqliteCmd.ExecuteNonQuery();
                        }
                        catch (Exception exInt) {
                            sqlReader.Close();
                            sqliteCmd.Dispose();
                            sqliteConn.Close();
                            sqliteConn.Dispose();
                            sqlCmd.Dispose();
                            sqlConn.Close();
                            sqlConn.Dispose();
                            return string.Format("exp_{0} {1}", "ParamGeral", exInt.Message);
                        }
                    }
                    sqlReader.Close();
                }
                catch (Exception exSel) {
                    sqliteCmd.Dispose();
                    sqliteConn.Close();
                    sqliteConn.Dispose();
                    sqlCmd.Dispose();
                    sqlConn.Close();
                    sqlConn.Dispose();
                    return string.Format("exp_{0} {1}", "ParamGeral", exSel.Message);
                }

                sqlBuilder = new StringBuilder();
                sqliteBuild = new StringBuilder();

                // Warehouses with NumRegisto greater than zero; from here on each query uses
                // this.cmdTimeout.
                sqlBuilder.Append("Select Codigo, Descricao ");
                sqlBuilder.Append("From Armazens with (nolock) ");
                sqlBuilder.Append("Where NumRegisto>0 ");
                sqlCmd.CommandText = sqlBuilder.ToString();
                sqlCmd.CommandTimeout = this.cmdTimeout;

                sqliteCmd.Parameters.Clear();
                sqliteCmd.Parameters.Add("@Codigo", DbType.String);
                sqliteCmd.Parameters.Add("@Descricao", DbType.String);
                sqliteBuild.Append("Insert Into Armazens (");
                sqliteBuild.Append("Codigo, Descricao ");
                sqliteBuild.Append(") Values (");
                sqliteBuild.Append("@Codigo, @Descricao ");
                sqliteBuild.Append(")");
                sqliteCmd.CommandText = sqliteBuild.ToString();

                try {
                    SqlDataReader sqlReader = sqlCmd.ExecuteReader();
                    while (sqlReader.Read()) {
                        try {
                            // Both values are stored as text, and a NULL becomes an empty string.
                            sqliteCmd.Parameters["@Codigo"].Value = sqlReader["Codigo"].ToString();
                            sqliteCmd.Parameters["@Descricao"].Value = sqlReader["Descricao"].ToString();
                            sqliteCmd.ExecuteNonQuery();
                        }
                        catch (Exception exInt) {
                            sqlReader.Close();
                            sqliteCmd.Dispose();
                            sqliteConn.Close();
                            sqliteConn.Dispose();
                            sqlCmd.Dispose();
                            sqlConn.Close();
                            sqlConn.Dispose();
                            return string.Format("exp_{0} {1}", "Armazens", exInt.Message);
                        }
                    }
                    sqlReader.Close();
                }
                catch (Exception exSel) {
                    sqliteCmd.Dispose();
                    sqliteConn.Close();
                    sqliteConn.Dispose();
                    sqlCmd.Dispose();
                    sqlConn.Close();
                    sqlConn.Dispose();
                    return string.Format("exp_{0} {1}", "Armazens", exSel.Message);
                }


                // Same document-type copy as in AUtil_OL_RecolhaDocCli, with the same filter and
                // parameter set, so any change to one should be made in the other as well.
                sqlBuilder = new StringBuilder();
                sqliteBuild = new StringBuilder();

                sqlBuilder.Append("Select TabTipoMov.Codigo,TabTipoMov.Descricao,TabTipoMov.Modulo,TabTipoMov.AfectaCli,TabTipoMov.AfectaFor,TabTipoMov.AfectaStk, TabTipoMov.ControloHash, TabTipoMov.GuiaTransp ");
                sqlBuilder.Append(" From TabTipoMov with (nolock) ");
                sqlBuilder.Append(" Inner Join TabSituacao on TabSituacao.Codigo=TabTipoMov.Situacao ");
                sqlBuilder.Append(" Where TabTipoMov.Modulo='FC' and TabTipoMov.CopiaDocumentoOriginal=0 and TabSituacao.Movimenta=1 ");
                sqlCmd.CommandText = sqlBuilder.ToString();
                sqlCmd.CommandTimeout = this.cmdTimeout;

                sqliteCmd.Parameters.Clear();
                sqliteCmd.Parameters.Add("@Codigo", DbType.String);
                sqliteCmd.Parameters.Add("@Descricao", DbType.String);
                sqliteCmd.Parameters.Add("@Modulo", DbType.String);
                sqliteCmd.Parameters.Add("@AfectaCli", DbType.String);
                sqliteCmd.Parameters.Add("@AfectaFor", DbType.String);
                sqliteCmd.Parameters.Add("@AfectaStk", DbType.String);
                sqliteCmd.Parameters.Add("@ControloHash", DbType.Int32);
                sqliteCmd.Parameters.Add("@GuiaTransp", DbType.Int32);
                sqliteBuild.Append("Insert Into TabTipoMov (");
                sqliteBuild.Append("Codigo, Descricao,Modulo, AfectaCli, AfectaFor, AfectaStk,ControloHash,GuiaTransp ");
                sqliteBuild.Append(") Values (");
                sqliteBuild.Append("@Codigo, @Descricao,@Modulo, @AfectaCli, @AfectaFor, @AfectaStk, @ControloHash, @GuiaTransp ");
                sqliteBuild.Append(")");
                sqliteCmd.CommandText = sqliteBuild.ToString();

                try {
                    SqlDataReader sqlReader = sqlCmd.ExecuteReader();
                    while (sqlReader.Read()) {
                        try {
                            sqliteCmd.Parameters["@Codigo"].Value = sqlReader["Codigo"];
                            sqliteCmd.Parameters["@Descricao"].Value = sqlReader["Descricao"];
                            sqliteCmd.Parameters["@Modulo"].Value = sqlReader["Modulo"];
                            sqliteCmd.Parameters["@AfectaCli"].Value = sqlReader["AfectaCli"];
                            sqliteCmd.Parameters["@AfectaFor"].Value = sqlReader["AfectaFor"];
                            sqliteCmd.Parameters["@AfectaStk"].Value = sqlReader["AfectaStk"];
                            sqliteCmd.Parameters["@ControloHash"].Value = sqlReader["ControloHash"];
                            sqliteCmd.Parameters["@GuiaTransp"].Value = sqlReader["GuiaTransp"];
                            sqliteCmd.ExecuteNonQuery();
                        }
                        catch (Exception exInt) {
                            sqlReader.Close();
                            sqliteCmd.Dispose();
                            sqliteConn.Close();
                            sqliteConn.Dispose();
                            sqlCmd.Dispose();
                            sqlConn.Close();
                            sqlConn.Dispose();
                            return string.Format("exp_{0} {1}", "TabTipoMov", exInt.Message);
                        }
                    }
                    sqlReader.Close();
                }
                catch (Exception exSel) {
                    sqliteCmd.Dispose();
                    sqliteConn.Close();
                    sqliteConn.Dispose();
                    sqlCmd.Dispose();
                    sqlConn.Close();
                    sqlConn.Dispose();
                    return string.Format("exp_{0} {1}", "TabTipoMov", exSel.Message);
                }

                // Both connections are closed before the file is read so that SQLite has released
                // it.
                sqlConn.Close();
                sqlConn.Dispose();
                sqliteConn.Close();
                sqliteConn.Dispose();


                var sret = "";
                // Reads, encodes and then deletes the file in the same way as the other method; a
                // delete failure is ignored so the data still reaches the caller.
                FileStream fs = File.Open(FullFileName, FileMode.Open);
                byte[] b = new byte[fs.Length];
                fs.Read(b, 0, (int)fs.Length);
                sret = Convert.ToBase64String(b);
                fs.Close();
                try {
                    File.Delete(FullFileName);
                }
                catch (Exception) {
                }
                return sret;
            }
        }
    }
}
