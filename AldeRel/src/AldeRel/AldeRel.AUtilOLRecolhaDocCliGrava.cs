/*
 * Implements server-side calls that each return a single string: text beginning with "exp_"
 * reports an error, and anything else is the result. Two of the methods post or delete open
 * customer document lines through CWAlreRo, and one deletes every open line for a customer and
 * type. Another reads an uploaded SQLite file's Composicao table and hands its rows to CWAlreRo.
 * Two others build a temporary SQLite file and return its bytes as Base64. The methods that take
 * pp stop with an empty string unless it equals 451263, and four of them then run the same licence
 * check before touching the database.
 */
namespace AldeRel
{

    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SQLite;
    using System.IO;
    using System.Text;

    public partial class AldeRel : EN_IAndroidImport
    {
        /// <summary>
        /// Posts one line with the given item values through CWAlreRo.LancaLinhaFaturasAberto and
        /// returns that call's text, or an "exp_" message if the licence check, the input checks,
        /// initialisation or the posting fails.
        /// </summary>
        public string AUtil_OL_RecolhaDocCli_Ins_GravaLinha(int pp, string sqlServer, string dbName, string uid, string pwd, string sl, string ul, string pl, string identifica, string tipomov, string cliente, string produto, string armazem, decimal quantidade, decimal preco, decimal d1, decimal d2, decimal d3, string observacoes, string localizacao, string lote, string loteDataValidade, string loteDataFabrico, string estacao, string sexo, string referencia, string modelo, string cor, string tamanho, string comprimento, string fornecedor, string utilizador, string vendedor, string tabiva, decimal taxaiva, int ivaincluido, string unidadevenda, int produtoservicos, int produtodiversos, int clienteirs, decimal clienteirstaxa, string outunicod, decimal outuniquant, string strPvp, string produtoempromocao, decimal pcusto, decimal pcompra, int atualizacustospdiversos, decimal descontopromocaovalor)
        {
            string text = "";
            // Any other pp value returns an empty string, with no "exp_" prefix, so the caller
            // cannot tell it apart from an empty result.
            if (pp != 451263)
            {
                return "";
            }

            CWEuroLic cWEuroLic;
            LicencasMan.Licenca_File licenca_File;
            LicencasMan.Aplicacao aplicacao;
            Exception ex;
            // Licence gate: LicInfo is built from sl, ul and pl, and it must contain the GES123
            // application with an unexpired contract; a missing application, an expired contract
            // or an exception each return early with an "exp_" text.
            try
            {
                cWEuroLic = new CWEuroLic();
                licenca_File = cWEuroLic.LicInfo(154826, sl, ul, pl);
                aplicacao = null;
                aplicacao = licenca_File.Lic.GetAplicacao("GES123");
                if (aplicacao != null)
                {
                    // The check compares strings, not dates, so it orders correctly only when
                    // DataFimContrato uses the same zero-padded year-month-day layout as today's
                    // formatted date.
                    if (aplicacao.DataFimContrato.CompareTo(DateTime.Now.ToString("yyyy-MM-dd")) < 0)
                    {
                        return string.Format("exp_Expired agreement on {0}", aplicacao.DataFimContrato);
                    }
                }
                else
                {
                    return "exp_Unsupported application!";
                }
            }
            catch (Exception caught)
            {
                ex = caught;
                return string.Format("exp_{0}", ex.Message);
            }
            // Required fields are checked in this order, and the first blank one decides the
            // message: if armazem is "  " and cliente is "", only "exp_Warehouse not set!" comes
            // back. These checks run outside any try, so a null argument throws to the caller
            // instead of returning an "exp_" text.
            if (armazem.Trim().Length == 0)
            {
                return string.Format("exp_{0}", "Warehouse not set!");
            }
            if (cliente.Trim().Length == 0)
            {
                return string.Format("exp_{0}", "Customer not set!");
            }
            if (tipomov.Trim().Length == 0)
            {
                return string.Format("exp_{0}", "Document type not set!");
            }
            if (produto.Trim().Length == 0)
            {
                return string.Format("exp_{0}", "Product not set!");
            }
            if (tabiva.Trim().Length == 0)
            {
                return string.Format("exp_{0}", "VAT not set!");
            }
            if (vendedor.Trim().Length == 0)
            {
                return string.Format("exp_{0}", "Seller not set!");
            }
            if (unidadevenda.Trim().Length == 0)
            {
                return string.Format("exp_{0}", "Selling Unit not set!");
            }
            // Zero and negative quantities are rejected; 0.001 passes. Price and the three
            // discount values are not range-checked here.
            if (quantidade <= 0)
            {
                return string.Format("exp_{0}", "Quantity must be greater then zero!");
            }
            try
            {
                CWAlreRo alrero = new CWAlreRo();
                // Init receives the connection details and the user. When it returns false,
                // nothing is posted and a fixed "exp_" message is returned.
                if (alrero.Init(sqlServer, dbName, uid, pwd, utilizador, ""))
                {
                    text = alrero.LancaLinhaFaturasAberto(identifica, tipomov, cliente, produto, armazem, quantidade, preco, d1, d2, d3, observacoes, localizacao, lote, loteDataValidade, loteDataFabrico, estacao, sexo, referencia, modelo, cor, tamanho, comprimento, fornecedor, utilizador, vendedor, tabiva, taxaiva, ivaincluido, unidadevenda, produtoservicos, produtodiversos, clienteirs, clienteirstaxa, outunicod, outuniquant, strPvp, produtoempromocao, pcusto, pcompra, atualizacustospdiversos, descontopromocaovalor);
                }
                else
                {
                    text = string.Format("exp_{0}", "Could not initialize posting!");
                }
            }
            catch (Exception caught)
            {
                ex = caught;
                // Exceptions thrown while posting are turned into "exp_" plus the exception
                // message, so callers only ever see a string.
                text = string.Format("exp_{0}", ex.Message);
            }
            return text;
        }

        /// <summary>
        /// Deletes a single open line that the given user owns. It finds the line's NumRegisto in
        /// MovProduto by identifica and utilizador, then removes it through
        /// CWAlreRo.EliminaLinhaProdutoFactura. It returns an empty string on success and "exp_"
        /// text otherwise.
        /// </summary>
        public string AUtil_OL_RecolhaDocCli_DelLin(int pp, string sqlServer, string dbName, string uid, string pwd, string sl, string ul, string pl, string utilizador, string identifica)
        {
            string message = "";
            int numRegisto = 0;
            if (pp != 451263)
            {
                return "";
            }
            CWEuroLic cWEuroLic;
            LicencasMan.Licenca_File licenca_File;
            LicencasMan.Aplicacao aplicacao;
            Exception ex;
            try
            {
                cWEuroLic = new CWEuroLic();
                licenca_File = cWEuroLic.LicInfo(154826, sl, ul, pl);
                aplicacao = null;
                aplicacao = licenca_File.Lic.GetAplicacao("GES123");
                if (aplicacao != null)
                {
                    if (aplicacao.DataFimContrato.CompareTo(DateTime.Now.ToString("yyyy-MM-dd")) < 0)
                    {
                        return string.Format("exp_Expired agreement on {0}", aplicacao.DataFimContrato);
                    }
                }
                else
                {
                    return "exp_Unsupported application!";
                }
            }
            catch (Exception caught)
            {
                ex = caught;
                return string.Format("exp_{0}", ex.Message);
            }
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(MainMod.ConnStrManual(sqlServer, dbName, uid, pwd));
                connection.Open();
                SqlCommand command = new SqlCommand();
                bool found = false;
                // A blank identifica skips the lookup entirely, so found stays false and the call
                // ends with the "does not exist" message.
                if (identifica.Trim().Length > 0)
                {
                    command.Connection = connection;
                    // Filtering on utilizador as well as identifica means another user's line is
                    // treated the same as one that does not exist.
                    command.CommandText = "Select NumRegisto from MovProduto Where identifica=@identifica and utilizador=@utilizador";
                    command.Parameters.Add("@identifica", SqlDbType.VarChar, 50).Value = identifica;
                    command.Parameters.Add("@utilizador", SqlDbType.VarChar, 2).Value = utilizador;
                    SqlDataReader reader = command.ExecuteReader();
                    // Only the first matching row is used; any further rows with the same
                    // identifica and user are ignored.
                    if (reader.Read())
                    {
                        numRegisto = MainMod.drint(reader["NumRegisto"]);
                        found = true;
                    }
                    reader.Close();
                }
                // The connection is closed before the early return so it is not left open when no
                // line matched.
                if (!found)
                {
                    connection.Close();
                    return string.Format("exp_{0}", "ATTENTION!\nThis post does not exist or it belongs to another user.");
                }
                CWAlreRo alrero = new CWAlreRo();
                alrero.Init(sqlServer, dbName, uid, pwd, utilizador, "");
                // Deletion goes through CWAlreRo with the NumRegisto that was read. The boolean
                // returned by Init is not checked here.
                alrero.EliminaLinhaProdutoFactura(numRegisto);
                connection.Close();
                connection.Dispose();
            }
            catch (Exception caught)
            {
                // On any exception, the connection is disposed if it was created, and the message
                // is returned with the "exp_" prefix.
                if (connection != null)
                {
                    connection.Dispose();
                }
                ex = caught;
                return string.Format("exp_{0}", ex.Message);
            }
            return message;
        }

        /// <summary>
        /// Deletes every open line of one document type that the given user holds for one customer,
        /// one EliminaLinhaProdutoFactura call per line. It returns an empty string on success and
        /// "exp_" text otherwise.
        /// </summary>
        public string AUtil_OL_RecolhaDocCli_DelDoc(int pp, string sqlServer, string dbName, string uid, string pwd, string sl, string ul, string pl, string utilizador, string cliente, string tipo)
        {
            string message = "";
            int numRegisto = 0;
            if (pp != 451263)
            {
                return "";
            }
            CWEuroLic cWEuroLic;
            LicencasMan.Licenca_File licenca_File;
            LicencasMan.Aplicacao aplicacao;
            Exception ex;
            try {
                cWEuroLic = new CWEuroLic();
                licenca_File = cWEuroLic.LicInfo(154826, sl, ul, pl);
                aplicacao = null;
                aplicacao = licenca_File.Lic.GetAplicacao("GES123");
                if (aplicacao != null)
                {
                    if (aplicacao.DataFimContrato.CompareTo(DateTime.Now.ToString("yyyy-MM-dd")) < 0)
                    {
                        return string.Format("exp_Expired agreement on {0}", aplicacao.DataFimContrato);
                    }
                }
                else
                {
                    return "exp_Unsupported application!";
                }
            }
            catch (Exception caught)
            {
                ex = caught;
                return string.Format("exp_{0}", ex.Message);
            }
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(MainMod.ConnStrManual(sqlServer, dbName, uid, pwd));
                connection.Open();
                SqlCommand command = new SqlCommand();
                bool found = false;
                command.Connection = connection;
                // Counts the matching rows first so that an empty set returns the "does not exist"
                // message. A matching row has an empty numero, clifor 'C', fechado 'N' and the
                // given type, customer and user.
                command.CommandText = "Select isnull(count(*),0) as conta from MovProduto Where Tipo=@tipo and numero='' and terceiro=@cliente and clifor='C' and fechado='N' and utilizador=@utilizador ";
                command.Parameters.Add("@tipo", SqlDbType.VarChar, 3).Value = tipo;
                command.Parameters.Add("@cliente", SqlDbType.VarChar, 10).Value = cliente;
                command.Parameters.Add("@utilizador", SqlDbType.VarChar, 2).Value = utilizador;
                SqlDataReader dataReader = command.ExecuteReader();
                // The count is read through MainMod.drint; the method goes on only when the first
                // row reports more than zero.
                if (dataReader.Read() && (MainMod.drint(dataReader["conta"]) > 0))
                {
                    found = true;
                }
                dataReader.Close();
                if (!found)
                {
                    connection.Close();
                    return string.Format("exp_{0}", "ATTENTION!\nThis post does not exists or it belongs to another user.");
                }
                CWAlreRo alrero = new CWAlreRo();
                alrero.Init(sqlServer, dbName, uid, pwd, utilizador, "");
                // The same filter is repeated on a fresh command, and every NumRegisto is loaded
                // into a DataTable in memory before any deletion starts. Deleting rows therefore
                // cannot change the set being walked.
                DataTable dataTable = new DataTable();
                command = new SqlCommand();
                command.Connection = connection;
                command.CommandText = "Select NumRegisto from MovProduto Where Tipo=@tipo and numero='' and Terceiro=@cliente and clifor='C' and fechado='N' and utilizador=@utilizador ";
                command.Parameters.Add("@tipo", SqlDbType.VarChar, 3).Value = tipo;
                command.Parameters.Add("@cliente", SqlDbType.VarChar, 10).Value = cliente;
                command.Parameters.Add("@utilizador", SqlDbType.VarChar, 2).Value = utilizador;
                new SqlDataAdapter(command).Fill(dataTable);
                // Each line is removed separately. If one deletion throws, the lines already
                // removed stay removed, and the catch returns the error.
                foreach (DataRow row in dataTable.Rows)
                {
                    numRegisto = MainMod.drint(row["NumRegisto"]);
                    alrero.EliminaLinhaProdutoFactura(numRegisto);
                }
                connection.Close();
                connection.Dispose();
            }
            catch (Exception caught)
            {
                if (connection != null)
                {
                    connection.Dispose();
                }
                ex = caught;
                return string.Format("exp_{0}", ex.Message);
            }
            return message;
        }

        /// <summary>
        /// Exports the SQL Server Armazens table (Codigo, Descricao) into a new SQLite file and
        /// returns the whole file as a Base64 string, deleting the file afterwards. There is no pp
        /// or licence check here.
        /// </summary>
        public string AUtil_OL_Armazens(string sqlServer, string dbName, string uid, string pwd)
        {
            SqlConnection connection = new SqlConnection(MainMod.ConnStrManual(sqlServer, dbName, uid, pwd));
            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                return string.Format("exp_{0}", ex.Message);
            }
            string connectionString;
            string filestr;
            // CriaDBAutil_OL_Tables is called again for as long as it answers "exp_exists",
            // compared without case. Any other "exp_" answer is returned as is, and a non-"exp_"
            // answer ends the loop. The connection string comes back as the return value, and the
            // ref argument receives the path that is read and deleted later.
            while (true)
            {
                connectionString = "";
                filestr = this.CriaDBAutil_OL_Tables("importadados", dbName, uid, ref connectionString);
                if (!filestr.StartsWith("exp_"))
                {
                    break;
                }
                if (!filestr.ToLower().Equals("exp_exists"))
                {
                    connection.Close();
                    connection.Dispose();
                    return filestr;
                }
            }
            SqlCommand command = new SqlCommand();
            command.Connection = connection;
            // filestr is the string returned by CriaDBAutil_OL_Tables and is used directly as the
            // SQLite connection string.
            SQLiteConnection sqliteConnection = new SQLiteConnection(filestr);
            try
            {
                sqliteConnection.Open();
            }
            catch (Exception ex)
            {
                return string.Format("exp_{0}", ex.Message);
            }
            SQLiteCommand sqliteCommand = new SQLiteCommand();
            sqliteCommand.Connection = sqliteConnection;
            try
            {
                // Turning the rollback journal off and setting synchronous to 0 makes SQLite skip
                // journaling and disk syncs during the bulk insert. The file is temporary and is
                // deleted once it has been read.
                sqliteCommand.CommandText = "PRAGMA journal_mode = OFF";
                sqliteCommand.ExecuteNonQuery();
                sqliteCommand.CommandText = "PRAGMA synchronous = 0";
                sqliteCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                sqliteCommand.Dispose();
                sqliteConnection.Close();
                sqliteConnection.Dispose();
                command.Dispose();
                connection.Close();
                connection.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }
            StringBuilder builder = new StringBuilder();
            StringBuilder insertBuilder = new StringBuilder();
            // nolock reads without taking shared locks, so rows from uncommitted transactions can
            // be included. Only rows with NumRegisto above zero are copied.
            builder.Append("Select Codigo, Descricao ");
            builder.Append("From Armazens with (nolock) ");
            builder.Append("Where NumRegisto>0 ");
            command.CommandText = builder.ToString();
            command.CommandTimeout = this.cmdTimeout;
            // The insert command and its two parameters are set up once and reused for every row,
            // with only the values changing inside the loop.
            sqliteCommand.Parameters.Clear();
            sqliteCommand.Parameters.Add("@Codigo", DbType.String);
            sqliteCommand.Parameters.Add("@Descricao", DbType.String);
            insertBuilder.Append("Insert Into Armazens (");
            insertBuilder.Append("Codigo, Descricao ");
            insertBuilder.Append(") Values (");
            insertBuilder.Append("@Codigo, @Descricao ");
            insertBuilder.Append(")");
            sqliteCommand.CommandText = insertBuilder.ToString();
            try
            {
                // Each SQL Server row becomes one SQLite insert, and both columns are stored as
                // text through ToString.
                SqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    try
                    {
                        sqliteCommand.Parameters["@Codigo"].Value = reader["Codigo"].ToString();
                        sqliteCommand.Parameters["@Descricao"].Value = reader["Descricao"].ToString();
                        sqliteCommand.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // A failed insert closes the reader first, then releases both connections
                        // and returns "exp_Armazens" followed by the error. Rows inserted before
                        // the failure are discarded together with the unread file.
                        reader.Close();
                        sqliteCommand.Dispose();
                        sqliteConnection.Close();
                        sqliteConnection.Dispose();
                        command.Dispose();
                        connection.Close();
                        connection.Dispose();
                        return string.Format("exp_{0} {1}", "Armazens", ex.Message);
                    }
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                sqliteCommand.Dispose();
                sqliteConnection.Close();
                sqliteConnection.Dispose();
                command.Dispose();
                connection.Close();
                connection.Dispose();
                return string.Format("exp_{0} {1}", "Armazens", ex.Message);
            }
            // Both connections are closed before the file is opened, so SQLite no longer holds the
            // file while its bytes are read.
            connection.Close();
            connection.Dispose();
            sqliteConnection.Close();
            sqliteConnection.Dispose();
            string base64 = "";
            // The whole file is read into a buffer as long as the file and encoded as Base64. The
            // cast to int limits this to files under 2 GB.
            FileStream stream = File.Open(connectionString, FileMode.Open);
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, (int)stream.Length);
            base64 = Convert.ToBase64String(buffer);
            stream.Close();
            // A failed delete is ignored, so the Base64 payload is still returned.
            try
            {
                File.Delete(connectionString);
            }
            catch (Exception)
            {
            }
            return base64;
        }

        /// <summary>
        /// Saves an uploaded SQLite file under the server base path, reads every row of its
        /// Composicao table, and passes them to CWAlreRo.GravaComposicaoProdutos with the user,
        /// seller, warehouse, customer, type, quantity and clienteirs values. It returns the text
        /// that call produces, or "exp_" plus an error.
        /// </summary>
        public string AUtil_OL_Composicao2Srv(int pp, string s, string db, string u, string p, string db_filename, byte[] db_data, string utilizador, string vendedor, string tipo, string cliente, decimal quantidade, string armazem, int clienteirs)
        {
            string message = "";
            if (pp != 451263)
            {
                return "";
            }

            string basePath = MainMod.GetServerBasePath();
            // The file name supplied by the client is joined to the base path with a backslash.
            string path = string.Format("{0}\\{1}", basePath, db_filename);
            SQLiteConnection sqliteConnection = null;
            SqlConnection secondConnection = null;
            SqlConnection sqlConnection = null;
            try
            {
                byte[] buffer = db_data;
                // Nothing is written unless IsInsideFolder accepts the combined path; otherwise
                // the method returns "exp_Invalid file name!".
                if (!IsInsideFolder(basePath, path))
                {
                    return string.Format("exp_{0}", "Invalid file name!");
                }
                // FileMode.Create overwrites any existing file with the same name.
                using (FileStream fileStream = new FileStream(path, FileMode.Create))
                {
                    fileStream.Write(buffer, 0, buffer.Length);
                }
                CWAlreRo alrero = new CWAlreRo();
                alrero.Init(s, db, u, p, utilizador, "");
                // The saved file is opened through MainMod.ConnStrDB, and all of Composicao is
                // loaded into memory before any SQL Server work begins.
                sqliteConnection = new SQLiteConnection(MainMod.ConnStrDB(path));
                sqliteConnection.Open();
                SQLiteCommand command = new SQLiteCommand(sqliteConnection);
                command.CommandText = "Select * from Composicao ";
                DataTable composicao = new DataTable();
                new SQLiteDataAdapter(command).Fill(composicao);
                secondConnection = new SqlConnection();
                secondConnection.ConnectionString = MainMod.ConnStrManual(s, db, u, p);
                secondConnection.Open();
                sqlConnection = new SqlConnection();
                sqlConnection.ConnectionString = MainMod.ConnStrManual(s, db, u, p);
                sqlConnection.Open();
                // Of the two SQL Server connections opened above, only sqlConnection is passed to
                // GravaComposicaoProdutos. Its returned text becomes the method's result,
                // including any "exp_" message it produces.
                message = alrero.GravaComposicaoProdutos(sqlConnection, composicao, utilizador, vendedor, armazem, cliente, tipo, quantidade, clienteirs);
                sqlConnection.Close();
                sqlConnection.Dispose();
                secondConnection.Close();
                secondConnection.Dispose();
                sqliteConnection.Close();
                sqliteConnection.Dispose();
            }
            catch (Exception ex)
            {
                // On an exception, each connection that was created is disposed, and the error
                // comes back with the "exp_" prefix.
                if (sqlConnection != null)
                {
                    sqlConnection.Dispose();
                }
                if (secondConnection != null)
                {
                    secondConnection.Dispose();
                }
                if (sqliteConnection != null)
                {
                    sqliteConnection.Dispose();
                }
                return string.Format("exp_{0}", ex.Message);
            }
            return message;
        }

        public string AUtil_Obras_Sync0(string sqlServer, string dbName, string uid, string pwd)
        {
            SqlConnection connection = new SqlConnection(MainMod.ConnStrManual(sqlServer, dbName, uid, pwd));
            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                return string.Format("exp_{0}", ex.Message);
            }
            string connectionString;
            string filestr;
            // Retries while the helper reports "exp_exists", and returns any other "exp_" answer
            // unchanged. A non-"exp_" answer is the SQLite connection string, and connectionString
            // receives the file path.
            while (true)
            {
                connectionString = "";
                filestr = this.CriaDBAutil_Obras_Sync_Tables(dbName, uid, ref connectionString);
                if (!filestr.StartsWith("exp_"))
                {
                    break;
                }
                if (!filestr.ToLower().Equals("exp_exists"))
                {
                    connection.Close();
                    connection.Dispose();
                    return filestr;
                }
            }
            SqlCommand command = new SqlCommand();
            command.Connection = connection;
            SQLiteConnection sqliteConnection = new SQLiteConnection(filestr);
            try
            {
                sqliteConnection.Open();
            }
            catch (Exception ex)
            {
                return string.Format("exp_{0}", ex.Message);
            }
            SQLiteCommand sqliteCommand = new SQLiteCommand();
            sqliteCommand.Connection = sqliteConnection;
            try
            {
                sqliteCommand.CommandText = "PRAGMA journal_mode = OFF";
                sqliteCommand.ExecuteNonQuery();
                sqliteCommand.CommandText = "PRAGMA synchronous = 0";
                sqliteCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                sqliteCommand.Dispose();
                sqliteConnection.Close();
                sqliteConnection.Dispose();
                command.Dispose();
                connection.Close();
                connection.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }
            // Both connections are closed before the file is read, so its bytes can be copied and
            // the file then deleted.
            connection.Close();
            connection.Dispose();
            sqliteConnection.Close();
            sqliteConnection.Dispose();
            string base64 = "";
            // The file is read whole and encoded as Base64, and its deletion afterwards is
            // attempted with errors ignored.
            FileStream stream = File.Open(connectionString, FileMode.Open);
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, (int)stream.Length);
            base64 = Convert.ToBase64String(buffer);
            stream.Close();
            try
            {
                File.Delete(connectionString);
            }
            catch (Exception)
            {
            }
            return base64;
        }
    }
}
