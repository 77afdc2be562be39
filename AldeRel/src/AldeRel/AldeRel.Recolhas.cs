/*
 * Connects handheld devices to the SQL Server database, in both directions. Device uploads are
 * written into the server's base folder and opened as SQLite files. Their rows are then copied
 * into PDA_ tables, and the device's Comando line can replace the server's. Downloads are built
 * the other way: a fresh SQLite file is filled from SQL Server and returned as base64, then
 * deleted. Most public methods first check a fixed pp value, the licence, or both. All of them
 * report through strings: "" or "0" for success, "exp_" plus a message for errors, and "inf_" for
 * counts. User and seller locks are temp tables held by open connections.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.Text;

namespace AldeRel
{
    public partial class AldeRel : EN_IAndroidImport
    {
        #region Auxiliares

        // LIC(app): "" when the application's agreement is in force, else the exp_ message.
        private static string VerificaLicencaApp(int chave, string app, string sl, string ul, string pl)
        {
            try
            {
                LicencasMan.Licenca_File f = new CWEuroLic().LicInfo(chave, sl, ul, pl);
                LicencasMan.Aplicacao a = null;
                // An empty app name leaves a null here, so the caller gets "Unsupported
                // application". Callers pass "" when pp matches none of their known values.
                if (app.Length > 0)
                {
                    a = f.Lic.GetAplicacao(app);
                }
                if (a == null)
                {
                    return "exp_Unsupported application!";
                }
                // This compares text in yyyy-MM-dd order, so it follows date order only if
                // DataFimContrato uses the same form. An agreement whose end date equals today
                // compares as 0 and is still valid.
                if (a.DataFimContrato.CompareTo(DateTime.Now.ToString("yyyy-MM-dd")) < 0)
                {
                    return string.Format("exp_Expired agreement on {0}", a.DataFimContrato);
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes an exp_ message, including one thrown by LicInfo or
                // GetAplicacao.
                return string.Format("exp_{0}", ex.Message);
            }
            return "";
        }

        // UPLOAD: writes the device's file into the base folder; "" or exp_.
        private static string GravaFicheiroRecebido(string db_filename, byte[] db_data, ref string ficheiro)
        {
            string basePath = MainMod.GetServerBasePath();
            // The path is the base folder, a backslash and the device's name. IsInsideFolder
            // decides whether that path stays under the base folder. If it does not, nothing is
            // written, but ficheiro already holds the rejected path.
            ficheiro = string.Format("{0}\\{1}", basePath, db_filename);
            if (!IsInsideFolder(basePath, ficheiro))
            {
                return "exp_Invalid file name";
            }
            try
            {
                // FileMode.Create overwrites an existing file with the same name. Every caller
                // except DeviceDBToSRV deletes the file after reading it.
                using (FileStream fs = new FileStream(ficheiro, FileMode.Create))
                {
                fs.Write(db_data, 0, db_data.Length);
                fs.Close();
                }
            }
            catch (Exception ex)
            {
                return string.Format("exp_{0}", ex.Message);
            }
            return "";
        }

        // The device's Comando replaces PDA_Servico when its first field is newer (as DeviceToSQL).
        private static void SincronizaPDAServico(SQLiteConnection lite, SqlConnection cn, string tabela)
        {
            SQLiteCommand cmdLite = new SQLiteCommand("Select Comando from " + tabela, lite);
            // Convert.ToString turns a null scalar into "", so an empty device table leaves local
            // blank and nothing is replaced.
            string local = Convert.ToString(cmdLite.ExecuteScalar());
            cmdLite.Dispose();
            SqlCommand cmd = new SqlCommand("Select Comando from PDA_Servico", cn);
            string remoto = Convert.ToString(cmd.ExecuteScalar());
            // Only the text before the first ';' is compared, as strings. For example, local "5;a"
            // against remote "4;b" gives "5" > "4", so the server row is replaced. An empty remote
            // splits to "", so any non-blank local first field wins.
            if (local.Trim().Length != 0 && local.Split(';')[0].CompareTo(remoto.Split(';')[0]) > 0)
            {
                cmd.CommandText = "Delete from PDA_Servico";
                cmd.ExecuteNonQuery();
                // The parameter is added only after the Delete has run, since the Delete does not
                // use it.
                cmd.Parameters.Add("@Comando", SqlDbType.Text).Value = local;
                cmd.CommandText = "Insert Into PDA_Servico (Comando) Values (@Comando)";
                cmd.ExecuteNonQuery();
            }
            cmd.Dispose();
        }

        private static void InsereLinha(SQLiteConnection lite, string tabela, string colunas, params object[] valores)
        {
            string[] cols = colunas.Split(',');
            SQLiteCommand cmd = new SQLiteCommand(string.Format("Insert into {0} ({1}) Values (@{2})", tabela, colunas, string.Join(",@", cols)), lite);
            for (int i = 0; i < cols.Length; i++)
            {
                cmd.Parameters.AddWithValue("@" + cols[i], valores[i]);
            }
            cmd.ExecuteNonQuery();
            cmd.Dispose();
        }

        // "1" when the count is above 0, else "0"; exp_ on error.
        private static string ExisteSQL(string s, string db, string u, string p, string sql, string nome, string valor)
        {
            try
            {
                // Opens a new connection for each call, which the using block closes even when an
                // exception is caught below.
                using (SqlConnection conn = new SqlConnection(MainMod.ConnStrManual(s, db, u, p)))
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand(sql, conn);
                    // The single parameter is typed VarChar(200). The caller's SQL must use
                    // exactly the name passed in nome.
                    cmd.Parameters.Add(nome, SqlDbType.VarChar, 200).Value = valor;
                    return MainMod.drint(cmd.ExecuteScalar()) > 0 ? "1" : "0";
                }
            }
            catch (Exception ex)
            {
                return string.Format("exp_{0}", ex.Message);
            }
        }

        // OLT(opcao): builds the CriaDBAutil_OL_Tables file, lets preenche fill it ("" or exp_), returns it as base64.
        private string FicheiroOLBase64(string opcao, string s, string db, string u, string p, Func<SqlConnection, SQLiteConnection, string> preenche)
        {
            // The server connection is opened first, so a connection failure returns before any
            // SQLite file is created.
            SqlConnection conn = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                return string.Format("exp_{0}", ex.Message);
            }
            string ficheiro = "";
            string connstr;
            // Repeats the call for as long as it answers exactly "exp_exists". Any other exp_
            // answer is returned below after the server connection is closed.
            do
            {
                connstr = CriaDBAutil_OL_Tables(opcao, db, u, ref ficheiro);
            } while (connstr.Equals("exp_exists"));
            if (connstr.StartsWith("exp_"))
            {
                conn.Close();
                conn.Dispose();
                return connstr;
            }
            string ret;
            SQLiteConnection lite = new SQLiteConnection(connstr);
            try
            {
                lite.Open();
                SQLiteCommand cmd = new SQLiteCommand(lite);
                // Journaling and synchronous writes are turned off for the bulk inserts. The file
                // is only read back once and then deleted here.
                cmd.CommandText = "PRAGMA journal_mode = OFF";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "PRAGMA synchronous = 0";
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                // preenche gets both open connections. Its "" means success, and any other string
                // is passed back as it is. An exception it does not catch becomes exp_ through the
                // catch below.
                ret = preenche(conn, lite);
            }
            catch (Exception ex)
            {
                ret = string.Format("exp_{0}", ex.Message);
            }
            // Both connections are closed before the file is read, so the SQLite file is complete
            // and no longer held.
            lite.Close();
            lite.Dispose();
            conn.Close();
            conn.Dispose();
            if (ret.Length == 0)
            {
                // The file is read only on success. It is deleted on every path after a file was
                // created, and a failed delete is ignored.
                ret = Convert.ToBase64String(File.ReadAllBytes(ficheiro));
            }
            try
            {
                File.Delete(ficheiro);
            }
            catch (Exception)
            {
            }
            return ret;
        }

        // Frame of AUtil_RecolhasDocFor: device rows keyed by Identifica go to tabelaPDA with Processado='N';
        // a row still 'N' is replaced, an 'S' one is skipped. colunas lists "PDA" or "PDA=device" names;
        // the first fixos.Length columns take the fixos values.
        private string RecolhaAUtilParaPDA(int pp, string s, string db, string u, string p, string db_filename, byte[] db_data, string sl, string ul, string pl, string selectDevice, string tabelaPDA, string colunas, params object[] fixos)
        {
            // Any other pp returns "" rather than an exp_ message, so callers see neither an error
            // nor a result.
            if (pp != 451263)
            {
                return "";
            }
            // The licence is checked only after the pp gate has passed. A failed check returns its
            // exp_ text unchanged.
            string result = VerificaLicencaApp(154826, "GES123", sl, ul, pl);
            if (result.Length > 0)
            {
                return result;
            }
            return ImportaRecolhaAUtil(s, db, u, p, db_filename, db_data, selectDevice, tabelaPDA, colunas, fixos);
        }

        // The frame's work behind the licence check.
        private string ImportaRecolhaAUtil(string s, string db, string u, string p, string db_filename, byte[] db_data, string selectDevice, string tabelaPDA, string colunas, object[] fixos)
        {
            string ficheiro = "";
            // The upload is saved before any row is read. A bad name or a write error ends the
            // import here with exp_.
            string result = GravaFicheiroRecebido(db_filename, db_data, ref ficheiro);
            if (result.Length > 0)
            {
                return result;
            }
            string[] cols = colunas.Split(',');
            string[] colsPDA = new string[cols.Length];
            for (int i = 0; i < cols.Length; i++)
            {
                // Keeps the part before '='. For example, "Fornece=Fornecedor" gives the PDA
                // column Fornece, and "Quantidade" stays Quantidade.
                colsPDA[i] = cols[i].Split('=')[0];
            }
            // The same column list serves as parameter names, and Processado is always the literal
            // 'N'. For "Utilizador,Vendedor" on PDA_X the statement is Insert into PDA_X
            // (Utilizador,Vendedor,Identifica,Processado) Values
            // (@Utilizador,@Vendedor,@identifica,'N').
            string insert = string.Format("Insert into {0} ({1},Identifica,Processado) Values (@{2},@identifica,'N')", tabelaPDA, string.Join(",", colsPDA), string.Join(",@", colsPDA));
            int iTotal = 0;
            int iTotalProcessados = 0;
            SQLiteConnection connecti = new SQLiteConnection(MainMod.ConnStrDB(ficheiro));
            // conn1 reads Processado outside the transaction with nolock. conn2 carries all
            // deletes and inserts in one transaction.
            SqlConnection conn1 = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            SqlConnection conn2 = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            try
            {
                connecti.Open();
                DataTable dt = new DataTable();
                // All device rows are loaded into memory before the server connections open.
                new SQLiteDataAdapter(selectDevice, connecti).Fill(dt);
                conn1.Open();
                conn2.Open();
                // Configura is synchronised before the transaction begins, so a later rollback
                // does not undo a replaced PDA_Servico row.
                SincronizaPDAServico(connecti, conn2, "Configura");
                SqlTransaction trans1 = conn2.BeginTransaction();
                SqlCommand cmdi = new SqlCommand();
                cmdi.Connection = conn2;
                cmdi.Transaction = trans1;
                try
                {
                    SqlCommand cmd1i = new SqlCommand(string.Format("Select Processado from {0} with (nolock) Where identifica=@identifica", tabelaPDA), conn1);
                    cmd1i.Parameters.Add("@identifica", SqlDbType.VarChar, 50);
                    foreach (DataRow rowi in dt.Rows)
                    {
                        // The device table must have an Identifica column. That value is the key
                        // matched against the PDA table.
                        string identifica = rowi["Identifica"].ToString();
                        cmd1i.Parameters["@identifica"].Value = identifica;
                        object processado = cmd1i.ExecuteScalar();
                        // Null means no row yet, so the row is inserted. "N" means the row is
                        // replaced. "S" is skipped and counted. Any other value is skipped without
                        // being counted.
                        if (processado != null && !Convert.ToString(processado).Equals("N"))
                        {
                            if (Convert.ToString(processado).Equals("S"))
                            {
                                iTotalProcessados = iTotalProcessados + 1;
                            }
                            continue;
                        }
                        cmdi.Parameters.Clear();
                        cmdi.Parameters.Add("@identifica", SqlDbType.VarChar, 50).Value = identifica;
                        if (processado != null)
                        {
                            // An unprocessed row is deleted and inserted again, so the device's
                            // latest values win. Both statements run inside the transaction.
                            cmdi.CommandText = string.Format("Delete from {0} where identifica=@identifica", tabelaPDA);
                            cmdi.ExecuteNonQuery();
                        }
                        for (int i = 0; i < cols.Length; i++)
                        {
                            // Values are positional. The first fixos.Length columns take the fixed
                            // values, and the rest come from the device column after '='. Without
                            // '=', IndexOf gives -1 and Substring(0) takes the whole name. For
                            // example, with one fixed value, column 0 Utilizador is fixed and
                            // Vendedor is read from the device row.
                            object v = i < fixos.Length ? fixos[i] : rowi[cols[i].Substring(cols[i].IndexOf('=') + 1)];
                            cmdi.Parameters.AddWithValue("@" + colsPDA[i], v);
                        }
                        cmdi.CommandText = insert;
                        cmdi.ExecuteNonQuery();
                        iTotal = iTotal + 1;
                    }
                    // Commits only after every row has been handled. Any failure rolls back all
                    // deletes and inserts and is rethrown to become exp_.
                    trans1.Commit();
                    // "0" stands only when nothing was inserted or skipped as "S". The counts
                    // below replace it otherwise.
                    result = "0";
                }
                catch (Exception)
                {
                    trans1.Rollback();
                    throw;
                }
            }
            catch (Exception ex)
            {
                result = string.Format("exp_{0}", ex.Message);
            }
            conn2.Close();
            conn2.Dispose();
            conn1.Close();
            conn1.Dispose();
            connecti.Close();
            connecti.Dispose();

            if (!result.StartsWith("exp_"))
            {
                // For example, 3 rows already at "S" and 7 inserted gives "inf_There are 3 ... The
                // remaining 7 ...". 3 and 0 gives the "ignored" message, and 0 and 7 gives the
                // "sent" message. iTotal also counts replaced rows.
                if (iTotalProcessados > 0 && iTotal > 0)
                {
                    result = String.Format("inf_There are {0} already processed products in the transfer which were ignored.\nThe remaining {1} were successfully processed.", iTotalProcessados, iTotal);
                }
                else if (iTotalProcessados > 0 && iTotal == 0)
                {
                    result = String.Format("inf_{0} Products ignored because they were already processed!", iTotalProcessados);
                }
                else if (iTotal > 0)
                {
                    result = String.Format("inf_{0} Products sent and successfully processed!", iTotal);
                }
            }
            return result;
        }

        #endregion

        #region Exportações e importações do dispositivo

        public string SQLToDevice1Img(int pp, string produto, string s, string db, string u, string p)
        {
            // Any pp other than the fixed value gets "" and no file is built.
            if (pp != 451263)
            {
                return "";
            }
            string Ret = "";
            string ficheiro = "";
            // No seller here: a fresh Guid keeps concurrent calls on separate files.
            string LocalDatabase = CriaDatabase_img(Guid.NewGuid().ToString("N"), s, db, ref ficheiro);
            SqlConnection ConnectionSQL = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            SQLiteConnection cn = new SQLiteConnection(LocalDatabase);
            try
            {
                ConnectionSQL.Open();
                cn.Open();
                // Matches one product code as VarChar(15), so at most the rows with that Codigo
                // are copied.
                SqlCommand cmd = new SqlCommand("Select Codigo,Foto from Produtos with (nolock) where Codigo=@produto", ConnectionSQL);
                cmd.Parameters.Add("@produto", SqlDbType.VarChar, 15).Value = produto;
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    // Reading from SQL Server and inserting into SQLite use different connections,
                    // so the open reader does not block the inserts.
                    InsereLinha(cn, "ImagensProdutos", "Codigo,Imagem", rdr["Codigo"], rdr["Foto"]);
                }
                rdr.Close();
            }
            catch (Exception E)
            {
                // {1} is the product code and {0} the exception text, even though the product is
                // printed first.
                Ret = string.Format("exp_Exception found.\nProdut image table({1})\n{0}", E.Message, produto);
            }
            ConnectionSQL.Close();
            ConnectionSQL.Dispose();
            cn.Close();
            cn.Dispose();
            if (Ret.Length == 0)
            {
                // The file is encoded only when no error occurred. It is deleted in either case.
                Ret = Convert.ToBase64String(File.ReadAllBytes(ficheiro));
            }
            try
            {
                File.Delete(ficheiro);
            }
            catch (Exception)
            {
            }
            return Ret;
        }

        // Return leg of SQLToDeviceInv: the device's counted ProdutosInventario rows go to PDA_ProdutosInventarioContagem.
        public string DeviceToSQLInv(int pp, string Vendedor, string s, string db, string u, string p, string db_filename, byte[] db_data, string licSrv, string licUid, string licPwd)
        {
            // Here only pp 0 is refused, with an exp_ message. Every other value goes on to the
            // licence check.
            if (pp == 0)
            {
                return "exp_Unauthorized";
            }
            // When db or the user is blank, s is used as a key into MainMod.walreroservers. The
            // database name is then "AlreRo" followed by the company code, and the stored password
            // is decrypted.
            if (db.Trim().Length == 0 || u.Trim().Length == 0)
            {
                WAlreRoServer wesrv = MainMod.walreroservers[s];
                s = wesrv.Server;
                db = string.Format("AlreRo{0}", wesrv.CodEmpresa);
                u = wesrv.Login;
                p = MainMod.DecryptData(wesrv.Pwd, MainMod.P.ToString());
            }
            // The app depends on pp: 451263 selects MOR123, 784512 selects ENC123, and anything
            // else gives "", which is unsupported. Null licence credentials fall back to the
            // resolved server ones, but empty strings are not replaced.
            string retorno = VerificaLicencaApp(154826, pp == 451263 ? "MOR123" : (pp == 784512 ? "ENC123" : ""), licSrv ?? s, licUid ?? u, licPwd ?? p);
            if (retorno.Length > 0)
            {
                return retorno;
            }
            return ImportaContagemInv(Vendedor, s, db, u, p, db_filename, db_data);
        }

        // The counted inventory's import behind the licence check.
        private string ImportaContagemInv(string Vendedor, string s, string db, string u, string p, string db_filename, byte[] db_data)
        {
            string retorno;
            string ficheiro = "";
            retorno = GravaFicheiroRecebido(db_filename, db_data, ref ficheiro);
            if (retorno.Length > 0)
            {
                return retorno;
            }
            // "0" is the success value. This import never returns inf_ counts.
            retorno = "0";
            SQLiteConnection cnsqlite = new SQLiteConnection(MainMod.ConnStrDB(ficheiro));
            SqlConnection cn = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            SqlTransaction transSql = null;
            try
            {
                cnsqlite.Open();
                cn.Open();
                // The counted quantity, as DeviceToSQL adds Produtos.ParaCriar: absent until the device counts.
                SQLiteCommand cmdsqlite = new SQLiteCommand("Alter table ProdutosInventario add Quantidade real null", cnsqlite);
                // Adding the column fails when the file already has it. That error is ignored so
                // files with or without the column are both read.
                try
                {
                    cmdsqlite.ExecuteNonQuery();
                }
                catch (Exception)
                {
                }
                cmdsqlite.Dispose();
                DataTable dttemp = new DataTable();
                // Only counted rows are sent. A file that just received the column has all nulls,
                // so nothing is inserted and the result stays "0".
                new SQLiteDataAdapter("Select * from ProdutosInventario Where Quantidade is not null", cnsqlite).Fill(dttemp);
                // The transaction starts after the device rows are read, so transSql is still null
                // if the SQLite steps fail.
                transSql = cn.BeginTransaction();
                SqlCommand cmdsql = new SqlCommand();
                cmdsql.Connection = cn;
                cmdsql.Transaction = transSql;
                cmdsql.CommandText = "Insert into PDA_ProdutosInventarioContagem (Vendedor,Produto,Armazem,Localizacao,Lote,Estacao,Sexo,Referencia,Modelo,Cor,Tamanho,Comprimento,Fornece,Quantidade,Processado) Values (@Vendedor,@Produto,@Armazem,@Localizacao,@Lote,@Estacao,@Sexo,@Referencia,@Modelo,@Cor,@Tamanho,@Comprimento,@Fornece,@Quantidade,'N')";
                foreach (DataRow dr in dttemp.Rows)
                {
                    cmdsql.Parameters.Clear();
                    cmdsql.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = Vendedor;
                    cmdsql.Parameters.Add("@Produto", SqlDbType.VarChar, 15).Value = dr["produto"].ToString();
                    cmdsql.Parameters.Add("@Armazem", SqlDbType.VarChar, 3).Value = dr["armazem"].ToString();
                    cmdsql.Parameters.Add("@Localizacao", SqlDbType.VarChar, 5).Value = dr["localizacao"].ToString();
                    cmdsql.Parameters.Add("@Lote", SqlDbType.VarChar, 30).Value = dr["lote"].ToString();
                    cmdsql.Parameters.Add("@Estacao", SqlDbType.VarChar, 1).Value = dr["estacao"].ToString();
                    cmdsql.Parameters.Add("@Sexo", SqlDbType.VarChar, 1).Value = dr["sexo"].ToString();
                    cmdsql.Parameters.Add("@Referencia", SqlDbType.VarChar, 20).Value = dr["referencia"].ToString();
                    cmdsql.Parameters.Add("@Modelo", SqlDbType.VarChar, 10).Value = dr["modelo"].ToString();
                    cmdsql.Parameters.Add("@Cor", SqlDbType.VarChar, 10).Value = dr["cor"].ToString();
                    cmdsql.Parameters.Add("@Tamanho", SqlDbType.VarChar, 5).Value = dr["tamanho"].ToString();
                    cmdsql.Parameters.Add("@Comprimento", SqlDbType.VarChar, 5).Value = dr["comprimento"].ToString();
                    // The device column fornecedor feeds the server column Fornece. Every other
                    // column keeps its name.
                    cmdsql.Parameters.Add("@Fornece", SqlDbType.VarChar, 10).Value = dr["fornecedor"].ToString();
                    // The quantity goes through MainMod.drdecimal and is sent as Money. Every row
                    // is inserted with Processado 'N'.
                    cmdsql.Parameters.Add("@Quantidade", SqlDbType.Money).Value = MainMod.drdecimal(dr["quantidade"]);
                    cmdsql.ExecuteNonQuery();
                }
                transSql.Commit();
            }
            catch (Exception ErrObj)
            {
                // The null check covers failures before BeginTransaction, where there is nothing
                // to roll back.
                if (transSql != null)
                {
                    transSql.Rollback();
                }
                retorno = string.Format("exp_{0}", ErrObj.Message);
            }
            cnsqlite.Close();
            cnsqlite.Dispose();
            cn.Close();
            cn.Dispose();
            try
            {
                // The uploaded file is removed on success and failure alike, and a failed delete
                // is ignored.
                File.Delete(ficheiro);
            }
            catch
            {
            }
            return retorno;
        }

        // SQLToDevice's lock -> job -> poll -> copy -> base64 flow over the CriaDatabaseVendedores file (Config only).
        public string VendedoresSQLToDevice(string pp, string Vendedor, string cecnVend, string s, string db, string u, string p)
        {
            // pp is a string here and is never checked.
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
            // The same open connection is later passed with true, at the end of the method. A
            // false result means another transfer holds this seller, and nothing is built.
            if (!LockVendedor(ConnectionSQLLock, db, Vendedor, false))
            {
                ConnectionSQLLock.Close();
                ConnectionSQLLock.Dispose();
                return "exp_This seller is using the transfer service.\r\nCan't import";
            }
            string ficheiro = "";
            SqlConnection ConnectionSQL = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            SQLiteConnection cn = null;
            try
            {
                // The file is created inside the try, so a failure there becomes exp_ while cn
                // stays null and is skipped at cleanup.
                cn = new SQLiteConnection(CriaDatabaseVendedores(Vendedor, s, db, ref ficheiro));
                ConnectionSQL.Open();
                cn.Open();
                // The seller's pda_config rows are cleared first, so the poll below waits for rows
                // written by this run.
                SqlCommand cmd = new SqlCommand("Delete from pda_config where vendedor=@Vendedor", ConnectionSQL);
                cmd.Parameters.Add("@Vendedor", SqlDbType.VarChar, 2).Value = Vendedor;
                cmd.ExecuteNonQuery();
                int jobs = 0;
                try
                {
                    // First checks whether TabJobs exists, then counts the seller's entries.
                    // Errors are ignored. If the second query fails, jobs keeps the first count
                    // and the job steps run.
                    cmd.CommandText = "Select COUNT(Name) from SysObjects Where xtype='u' and name='tabjobs'";
                    jobs = MainMod.drint(cmd.ExecuteScalar());
                    if (jobs != 0)
                    {
                        cmd.CommandText = "Select Count(NumRegisto) from TabJobs Where Vendedor=@Vendedor";
                        jobs = MainMod.drint(cmd.ExecuteScalar());
                    }
                }
                catch (Exception)
                {
                }
                // With no TabJobs entries, a SQL Agent job named "<db> - Export to PDA - (Vendedor
                // <seller>)" is started through msdb. sp_start_job returns once the job has
                // started, not when it has finished.
                if (jobs == 0)
                {
                    SqlConnection cnMSDB = new SqlConnection(MainMod.ConnStrManual(s, "msdb", u, p));
                    cnMSDB.Open();
                    SqlCommand cmdMSDB = new SqlCommand("exec sp_start_job @job_name = @JobName", cnMSDB);
                    cmdMSDB.Parameters.Add("@JobName", SqlDbType.NVarChar, 128).Value = string.Format("{0} - Export to PDA - (Vendedor {1})", db, Vendedor);
                    cmdMSDB.ExecuteNonQuery();
                    cnMSDB.Close();
                    cnMSDB.Dispose();
                }
                else
                {
                    // Otherwise the job steps run from here. Any non-blank text they return is
                    // used as the result, and the copy below is skipped.
                    Ret = ExecuteJobSteps(s, db, u, p, Vendedor).Trim();
                }
                if (Ret.Length == 0)
                {
                    cmd.CommandText = "Select count(*) from pda_config with (nolock) where vendedor=@Vendedor";
                    // Polls every 2000 ms until at least one pda_config row exists for the seller,
                    // whichever route produced it.
                    while (MainMod.drint(cmd.ExecuteScalar()) == 0)
                    {
                        MainMod.Espera(2000);
                    }
                    // A single PDA_Servico Comando is shared by every Config row written below.
                    cmd.CommandText = "Select Comando from PDA_Servico";
                    string comando = Convert.ToString(cmd.ExecuteScalar());
                    cmd.CommandText = "Select * from PDA_Config where vendedor=@Vendedor";
                    DataTable dt = new DataTable();
                    new SqlDataAdapter(cmd).Fill(dt);
                    foreach (DataRow r in dt.Rows)
                    {
                        // One Config row is written for each of the seller's PDA_Config rows, each
                        // with its warehouse and the shared Comando.
                        InsereLinha(cn, "Config", "Armazem,Comando", r["armazem"], comando);
                    }
                }
            }
            catch (Exception E)
            {
                Ret = string.Format("exp_{0}", E.Message);
            }
            ConnectionSQL.Close();
            ConnectionSQL.Dispose();
            if (cn != null)
            {
                cn.Close();
                cn.Dispose();
            }
            if (Ret.Length == 0)
            {
                // The file is read only after the SQLite connection is closed and only when Ret is
                // still blank.
                Ret = Convert.ToBase64String(File.ReadAllBytes(ficheiro));
            }
            // The lock is released on every path once it was taken, including errors. The result
            // of the release is not checked.
            LockVendedor(ConnectionSQLLock, db, Vendedor, true);
            ConnectionSQLLock.Close();
            ConnectionSQLLock.Dispose();
            try
            {
                File.Delete(ficheiro);
            }
            catch (Exception)
            {
            }
            return Ret;
        }

        // As MobVetDeviceToSQL; the Vendedores file carries only Config, so only its Comando comes back.
        public string VendedoresDeviceToSQL(int pp, string Vendedor, string s, string db, string u, string p, string db_filename, byte[] db_data)
        {
            // The server credentials double as licence credentials. Only pp 451263 names an app,
            // and anything else fails as unsupported.
            string ret = VerificaLicencaApp(154826, pp == 451263 ? "MOR123" : "", s, u, p);
            if (ret.Length > 0)
            {
                return ret;
            }
            string filename = "";
            ret = GravaFicheiroRecebido(db_filename, db_data, ref filename);
            if (ret.Length > 0)
            {
                return ret;
            }
            ret = "0";
            SqlConnection cn_sql = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            SQLiteConnection cn_sqlite = new SQLiteConnection(MainMod.ConnStrDB(filename));
            try
            {
                cn_sql.Open();
                cn_sqlite.Open();
                // Only the Comando line is carried back, through the same newer-first-field rule
                // as the other uploads.
                SincronizaPDAServico(cn_sqlite, cn_sql, "Config");
            }
            catch (Exception ex)
            {
                ret = string.Format("exp_{0}", ex.Message);
            }
            cn_sqlite.Close();
            cn_sqlite.Dispose();
            cn_sql.Close();
            cn_sql.Dispose();
            try
            {
                File.Delete(filename);
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// Any pp other than the fixed value gets "".
        /// </summary>
        public string DeviceDBToSRV(int pp, string s, string db, string u, string p, string db_filename, byte[] db_data)
        {
            if (pp != 451263)
            {
                return "";
            }
            string ficheiro = "";
            string ret = GravaFicheiroRecebido(db_filename, db_data, ref ficheiro);
            if (ret.Length > 0)
            {
                return ret;
            }
            // Unlike the other uploads, the file is kept. The answer is the device's file name, a
            // '|', and the result of GetFileLength for the stored path.
            return string.Format("{0}|{1}", db_filename, GetFileLength(ficheiro));
        }

        public string AUtil_Transferencias(int pp, string Data, string Utilizador, string AssemblyKeyp, string s, string db, string u, string p, string db_filename, byte[] db_data, string sl, string ul, string pl)
        {
            // Utilizador is the only fixed value and fills column 0. The other columns come from
            // the device rows, with Fornece read from Fornecedor.
            return RecolhaAUtilParaPDA(pp, s, db, u, p, db_filename, db_data, sl, ul, pl, "Select * from TransferenciasArmazens Order by NumRegisto", "PDA_TransferenciasArmazens",
                "Utilizador,Vendedor,TipoOpcao,Produto,ArmOri,ArmDest,LocalizacaoOrigem,LocalizacaoDestino,Lote,Estacao,Sexo,Referencia,Modelo,Cor,Tamanho,Comprimento,Fornece=Fornecedor,Quantidade,Observacoes", Utilizador);
        }

        public string AUtil_RecolhasInventario(int pp, string Utilizador, string Vendedor, string AssemblyKeyp, string s, string db, string u, string p, string db_filename, byte[] db_data, string sl, string ul, string pl)
        {
            // Two fixed values fill Utilizador and Vendedor. Produto is read from the device's
            // Codigo, and only rows with Inventariado=1 are sent.
            return RecolhaAUtilParaPDA(pp, s, db, u, p, db_filename, db_data, sl, ul, pl, "Select * from ProdutosInventario Where Inventariado=1 Order by NumRegisto", "PDA_ProdutosInventarioContagem",
                "Utilizador,Vendedor,Produto=Codigo,Armazem,Localizacao,Lote,Estacao,Sexo,Referencia,Modelo,Cor,Tamanho,Comprimento,Fornece=Fornecedor,Quantidade", Utilizador, Vendedor);
        }

        public string AUtil_RecolhasDocCli(int pp, string Data, string AssemblyKeyp, string s, string db, string u, string p, string db_filename, byte[] db_data, string sl, string ul, string pl)
        {
            // No fixed values are passed, so Utilizador and Vendedor are also read from each
            // device DocCli row.
            return RecolhaAUtilParaPDA(pp, s, db, u, p, db_filename, db_data, sl, ul, pl, "Select * from DocCli Order by Tipo,Cliente", "PDA_DocCli",
                "Utilizador,Vendedor,Cliente,Tipo,Armazem,Localizacao,Produto,Descricao,Quantidade,LoteC,LoteD,LoteDataFabrico,LoteDataValidade,EstacaoC,EstacaoD,SexoC,SexoD,ReferenciaC,ReferenciaD,ModeloC,ModeloD,CorC,CorD,TamanhoC,TamanhoD,ComprimentoC,ComprimentoD,Fornece=Fornecedor");
        }

        #endregion

        #region AUtil online

        public string AUtil_OL_RecolhaDocCli_Ins_1_Composicao(string sqlServer, string dbName, string uid, string pwd, string utilizador, string produto, decimal quantidade, string armazem, string cliente, string tipo)
        {
            return FicheiroOLBase64("recolhadoccli_ins_1_composicao", sqlServer, dbName, uid, pwd, delegate (SqlConnection conn, SQLiteConnection lite)
            {
                CWAlreRo cw = new CWAlreRo();
                // The CWAlreRo instance is initialised for this user before SaldoProduto_STR_PRC
                // is called for each component.
                cw.Init(sqlServer, dbName, uid, pwd, utilizador, "");
                SqlCommand cmd = new SqlCommand("Select Composicao.ProdutoComp, Composicao.Armazem, Composicao.Quantidade, Composicao.PrecoValor, Produtos.Descricao, Produtos.Lote From Composicao with (nolock) left outer join Produtos on Produtos.Codigo=Composicao.ProdutoComp Where Composicao.Produto=@produto", conn);
                cmd.Parameters.Add("@produto", SqlDbType.VarChar, 15).Value = produto;
                cmd.CommandTimeout = cmdTimeout;
                try
                {
                    DataTable dt = new DataTable();
                    new SqlDataAdapter(cmd).Fill(dt);
                    foreach (DataRow r in dt.Rows)
                    {
                        // A blank Composicao.Armazem falls back to the warehouse passed in.
                        string arm = r["Armazem"].ToString().Trim().Length > 0 ? r["Armazem"].ToString() : armazem;
                        decimal existencia = cw.SaldoProduto_STR_PRC(r["ProdutoComp"].ToString(), arm, "", "", "", "", "", "", "", "", "", "", "", "", true);
                        // Quantity is the component's quantity times the parent quantity; for
                        // example, 2 per unit for 3 units gives 6. CtrlLote takes Produtos.Lote.
                        // Localizacao, Lote and both dates are left empty.
                        InsereLinha(lite, "Composicao", "Codigo,Descricao,Quantidade,Preco,Armazem,Localizacao,Lote,CtrlLote,Existencia,DataFabrico,DataValidade",
                            r["ProdutoComp"], r["Descricao"], MainMod.drdecimal(r["Quantidade"]) * quantidade, r["PrecoValor"], arm, "", "", r["Lote"].ToString(), existencia, "", "");
                    }
                }
                catch (Exception ex)
                {
                    // The error names the table that was being filled, for example "exp_Composicao
                    // <message>".
                    return string.Format("exp_{0} {1}", "Composicao", ex.Message);
                }
                return "";
            });
        }

        public string AUtil_OL_RecolhaDocCli_Editar(string sqlServer, string dbName, string uid, string pwd, string tipo, string cliente, string utilizador)
        {
            return FicheiroOLBase64("recolhadoccli_editar", sqlServer, dbName, uid, pwd, delegate (SqlConnection conn, SQLiteConnection lite)
            {
                // Selects the user's open lines for this customer and type: no document number
                // yet, not closed, and customer side 'C'.
                SqlCommand cmd = new SqlCommand("Select * from MovProduto with (nolock) Where Tipo=@tipo and numero='' and terceiro=@cliente and clifor='C' and fechado='N' and utilizador=@utilizador Order by NumRegisto", conn);
                cmd.Parameters.Add("@tipo", SqlDbType.VarChar, 3).Value = tipo;
                cmd.Parameters.Add("@cliente", SqlDbType.VarChar, 10).Value = cliente;
                cmd.Parameters.Add("@utilizador", SqlDbType.VarChar, 2).Value = utilizador;
                cmd.CommandTimeout = cmdTimeout;
                try
                {
                    DataTable dt = new DataTable();
                    new SqlDataAdapter(cmd).Fill(dt);
                    foreach (DataRow r in dt.Rows)
                    {
                        // Preco is the line's net price, so IvaIncluido is 0 (the line is re-posted as it reads here).
                        InsereLinha(lite, "Linhas", "Identifica,NumRegistoMP,Codigo,Descricao,IvaTabela,IvaTaxa,IvaIncluido,Armazem,Localizacao,Lote,Estacao,Sexo,Referencia,Modelo,Cor,Tamanho,Comprimento,Fornecedor,Preco,Quantidade,PVPAplicado,Desconto1,Desconto2,Desconto3,UnidadeVenda,Vendedor,Observacoes",
                            r["Identifica"], r["NumRegisto"], r["Codigo"], r["Descricao"], r["IvaTabela"], r["IvaTaxa"], 0, r["Armazem"], r["Localizacao"], r["Lote"], r["Estacao"], r["Sexo"], r["Referencia"], r["Modelo"], r["Cor"], r["Tamanho"], r["Comprimento"], r["Fornece"],
                            r["Preco"], r["QuantNormal"], r["PVPAplicado"], r["DescontoPer1"], r["DescontoPer2"], r["DescontoPer3"], r["Unidade"], r["Vendedor"], r["ObsLinha"].ToString());
                    }
                }
                catch (Exception ex)
                {
                    // A failed read or insert returns "exp_Linhas <message>" so the caller knows
                    // which table stopped the build.
                    return string.Format("exp_{0} {1}", "Linhas", ex.Message);
                }
                return "";
            });
        }

        // Held user locks: one open connection per db|user, holding its # table (as LockVendedor).
        private static Dictionary<string, SqlConnection> autil_ol_utilizadores = new Dictionary<string, SqlConnection>();

        private static string UtilizadorLockName(string dbName, string utilizador)
        {
            // The name is bracket-quoted with any ']' doubled. For example, db Emp and user 01
            // give [#Emputilizador01].
            return "[" + string.Format("#{0}utilizador{1}", dbName, utilizador).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// SQL Server stores local temp table names in tempdb with padding and a suffix, so a LIKE
        /// with surrounding % is used to find them from any session.
        /// </summary>
        private const string UtilizadorLockSQL = "Select count(*) as Contagem from tempdb..sysobjects where name like @LockName";

        public string AUtil_OL_LockUser(string sqlServer, string dbName, string uid, string pwd, string utilizador)
        {
            // Serialises the check and the create within this process. Two servers can still race
            // at the database.
            lock (autil_ol_utilizadores)
            {
                SqlConnection conn = new SqlConnection(MainMod.ConnStrManual(sqlServer, dbName, uid, pwd));
                try
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand(UtilizadorLockSQL, conn);
                    // The search pattern uses the same db and user text as UtilizadorLockName. For
                    // example, db Emp and user 01 give %Emputilizador01%.
                    cmd.Parameters.Add("@LockName", SqlDbType.NVarChar).Value = string.Format("%{0}utilizador{1}%", dbName, utilizador);
                    if (MainMod.drint(cmd.ExecuteScalar()) > 0)
                    {
                        conn.Close();
                        return "exp_This user is already in use.";
                    }
                    cmd.Parameters.Clear();
                    cmd.CommandText = string.Format("Create Table {0} (NumRegisto numeric (18,0) identity (1,1) not null)", UtilizadorLockName(dbName, utilizador));
                    cmd.ExecuteNonQuery();
                    // The open connection is kept as the lock holder. Closing it would drop the
                    // temp table and free the user.
                    autil_ol_utilizadores[dbName + "|" + utilizador] = conn;
                }
                catch (Exception ex)
                {
                    conn.Close();
                    return string.Format("exp_{0}", ex.Message);
                }
            }
            return "0";
        }

        public string AUtil_OL_UnlockUser(string sqlServer, string dbName, string uid, string pwd, string utilizador)
        {
            lock (autil_ol_utilizadores)
            {
                SqlConnection conn;
                // Only a lock taken by this process can be released. For any other user the method
                // still returns "0".
                if (autil_ol_utilizadores.TryGetValue(dbName + "|" + utilizador, out conn))
                {
                    autil_ol_utilizadores.Remove(dbName + "|" + utilizador);
                    try
                    {
                        new SqlCommand(string.Format("drop table {0}", UtilizadorLockName(dbName, utilizador)), conn).ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                    }
                    // Closing the session also removes the temp table, so a failed drop is
                    // ignored.
                    conn.Close();
                    conn.Dispose();
                }
            }
            return "0";
        }

        // "1" when the user is locked (by any session), "0" when not.
        public string AUtil_OL_UserCheckIn(string sqlServer, string dbName, string uid, string pwd, string utilizador)
        {
            // This sees temp tables from every session, not just the ones held in
            // autil_ol_utilizadores.
            return ExisteSQL(sqlServer, dbName, uid, pwd, UtilizadorLockSQL, "@LockName", string.Format("%{0}utilizador{1}%", dbName, utilizador));
        }

        public string AUTIL_CheckCliente(string s, string db, string u, string p, string sl, string ul, string pl, string cliente)
        {
            string msg = "";
            SqlConnection conn = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            try
            {
                conn.Open();
                // With the left join, a customer whose Situacao has no TabSituacao row still comes
                // back, with a null Movimenta.
                SqlCommand cmd = new SqlCommand("Select Clientes.Codigo, TabSituacao.Movimenta from Clientes with (nolock) left outer join TabSituacao on TabSituacao.Codigo=Clientes.Situacao Where Clientes.Codigo=@cliente", conn);
                cmd.Parameters.Add("@cliente", SqlDbType.VarChar, 10).Value = cliente;
                DataTable dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                if (dt.Rows.Count == 0)
                {
                    msg = "exp_Customer not found!";
                }
                else if (MainMod.drint(dt.Rows[0]["Movimenta"]) != 1)
                {
                    msg = "exp_This customer is blocked!";
                }
                else
                {
                    // The overdue-document check writes any message into msg by reference. An
                    // empty msg means the customer may be used.
                    new CWAlreRo().Controlo_Doc_Vencidos_SoObras(conn, cliente, "OBRAS", true, ref msg);
                }
            }
            catch (Exception ex)
            {
                msg = string.Format("exp_{0}", ex.Message);
            }
            conn.Close();
            conn.Dispose();
            return msg;
        }

        #endregion

        #region Obras

        public string AUtil_Obras_IsEncerrada(string s, string db, string u, string p, string numobra)
        {
            // Returns "1" when the obra's DataFim is neither null nor empty, "0" otherwise, or
            // exp_ on error.
            return ExisteSQL(s, db, u, p, "Select count(*) from Obras with (nolock) Where NumObra=@numobra and isnull(DataFim,'')<>''", "@numobra", numobra);
        }

        public string AUtil_Obras_RegistoExistente(string s, string db, string u, string p, string identifica)
        {
            // Returns "1" when any MovProduto row already has this identifica.
            return ExisteSQL(s, db, u, p, "Select count(*) from MovProduto with (nolock) Where identifica=@identifica", "@identifica", identifica);
        }

        public string AUTIL_Obras_Mov_OL(string s, string db, string u, string p, string sl, string ul, string pl, string numobra, string utilizador, string vendedor)
        {
            return FicheiroOLBase64("recolha_obras_mov_ol", s, db, u, p, delegate (SqlConnection conn, SQLiteConnection lite)
            {
                StringBuilder sql = new StringBuilder();
                // When no MovProduto row matches, Localizacao becomes '0'.
                sql.Append("Select MovObra.*, Produtos.Referencia as refp , Produtos.Descricao, Produtos.UnidadeVenda, isnull(MovProduto.Localizacao,'0') as Localizacao ");
                sql.Append(" from MovObra ");
                sql.Append(" Left Outer Join MovProduto on MovProduto.identifica=MovObra.identifica");
                sql.Append(" Inner Join Produtos on Produtos.Codigo=MovObra.Produto");
                sql.Append(" where movobra.numobra=@numobra ");
                // Rows come newest first by NumRegisto.
                sql.Append(" Order by MovObra.NumRegisto Desc ");
                SqlCommand cmd = new SqlCommand(sql.ToString(), conn);
                cmd.Parameters.Add("@numobra", SqlDbType.VarChar, 10).Value = numobra;
                cmd.CommandTimeout = cmdTimeout;
                try
                {
                    SqlDataReader r = cmd.ExecuteReader();
                    while (r.Read())
                    {
                        InsereLinha(lite, "MovObra", "Obra,Utilizador,TipoLancamento,Data,Armazem,Localizacao,Produto,Descricao,Quantidade,Lote,Estacao,Sexo,Referencia,Modelo,Cor,Tamanho,Comprimento,Fornecedor,Seccao,Fase,Auto,Observacoes,UnidadeVenda,Identifica",
                            r["NumObra"], r["Utilizador"], MainMod.drint(r["Sinal"]) == 1 ? "S" : "D", r["Data"], r["Armazem"], r["Localizacao"], r["Produto"], r["Descricao"], r["Quantidade"], r["Lote"], r["Estacao"], r["Sexo"], r["Referencia"], r["Modelo"], r["Cor"], r["Tamanho"], r["Comprimento"],
                            r["refp"].ToString().Equals("1") ? r["Fornecedor"] : "", r["Seccao"], r["Fase"], r["Auto"], r["Observa"], r["UnidadeVenda"], r["Identifica"]);
                    }
                    r.Close();
                }
                catch (Exception ex)
                {
                    return string.Format("exp_{0} {1}", "MovObra", ex.Message);
                }
                return "";
            });
        }

        // As AUTIL_Obras_OL_Del (its licence key and pp), around CWAlreRo.EliminaLinhaObra.
        public string AUTIL_Obras_Mov_DelLin_OL(string s, string db, string u, string p, string sl, string ul, string pl, string numobra, string utilizador, string id, int pp)
        {
            // The licence is checked before the pp gate, so an unlicensed call returns exp_ even
            // when pp does not match.
            string str = VerificaLicencaApp(0x25b59, "GES123", sl, ul, pl);
            if (str.Length > 0)
            {
                return str;
            }
            if (pp != 0x6e20f)
            {
                return "";
            }
            SqlConnection connection = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            SqlConnection connection2 = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            try
            {
                connection.Open();
                connection2.Open();
            }
            catch (Exception exception)
            {
                // Both connections are closed even if only the first one opened.
                connection.Close();
                connection2.Close();
                return string.Format("exp_{0}", exception.Message);
            }
            CWAlreRo gest = new CWAlreRo();
            gest.Init(s, db, u, p, utilizador, "");
            SqlCommand command = new SqlCommand();
            command.Connection = connection;
            // The transaction is on the first connection. The second is also handed to
            // EliminaLinhaObra, outside the transaction.
            SqlTransaction transaction = connection.BeginTransaction();
            command.Transaction = transaction;
            try
            {
                // An empty answer commits. Any other answer rolls back and is returned with an
                // exp_ prefix added if it lacks one.
                str = gest.EliminaLinhaObra(connection2, command, numobra, id, true);
                if (str.Length == 0)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                    if (!str.StartsWith("exp_"))
                    {
                        str = string.Format("exp_{0}", str);
                    }
                }
            }
            catch (Exception exception2)
            {
                str = string.Format("exp_{0}", exception2.Message);
                transaction.Rollback();
            }
            connection.Close();
            connection.Dispose();
            connection2.Close();
            connection2.Dispose();
            return str;
        }

        #endregion

        // Thin: the seller may import when no transfer holds its lock (LockVendedor's check). "1" yes, "0" no.
        public string AVVendedor_PodeImportar(string s, string db, string u, string p, string vendedor, string deviceid)
        {
            // Searches tempdb with the same LIKE pattern as the user lock, built from db and
            // "vendedor".
            string ret = ExisteSQL(s, db, u, p, "Select count(*) as Contagem from tempdb..sysobjects where name like @LockName", "@LockName", string.Format("%{0}vendedor{1}%", db, vendedor));
            if (ret.StartsWith("exp_"))
            {
                return ret;
            }
            // The answer is inverted: a found lock ("1") gives "0", meaning no import, and no lock
            // ("0") gives "1".
            return ret.Equals("1") ? "0" : "1";
        }
    }
}
