/*
 * Deletes or saves a work on SQL Server through CWAlreRo, and exports open works or lookup tables
 * into a temporary SQLite file that is returned as Base64 text. Every failure comes back as a
 * string starting with "exp_", so callers must test that prefix rather than catch exceptions. The
 * delete and save methods first check the licence from CWEuroLic.LicInfo for the GES123
 * application and its contract end. They then probe the server by opening and closing two
 * connections, and reopen both for the real work. The export methods get a fresh SQLite database
 * and file path from CriaDBAutil_OL_Tables, fill it row by row from SQL Server readers, close
 * every connection, then read the file into memory and try to delete it.
 */
namespace AldeRel
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SQLite;
    using System.Text;

    public partial class AldeRel : EN_IAndroidImport
    {
        /// <summary>
        /// Deletes the work numobra inside a SQL Server transaction and returns an empty string on
        /// success or an "exp_"-prefixed message on failure. The licence check runs before the pp
        /// gate, so a licence problem is reported even when pp is wrong.
        /// </summary>
        public string AUTIL_Obras_OL_Del(string s, string db, string u, string p, string sl, string ul, string pl, int pp, string numobra, string utilizador)
        {
            string str = "";
            try
            {
                // Any exception while reading the licence, including a null file or Lic, is caught
                // below and returned as "exp_" plus its message.
                CWEuroLic lic = new CWEuroLic();
                LicencasMan.Licenca_File file = lic.LicInfo(0x25b59, sl, ul, pl);
                LicencasMan.Aplicacao aplicacao = null;
                aplicacao = file.Lic.GetAplicacao("GES123");
                if (aplicacao == null)
                {
                    str = "exp_Unsupported application!";
                    return str;
                }
                // Compares the contract end as a string with today's date formatted yyyy-MM-dd;
                // string order matches date order only while DataFimContrato uses the same
                // zero-padded year-month-day layout. Equal strings pass, so the contract still
                // counts as valid on its last day.
                if (aplicacao.DataFimContrato.CompareTo(DateTime.Now.ToString("yyyy-MM-dd")) < 0)
                {
                    str = string.Format("exp_Expired agreement at {0}", aplicacao.DataFimContrato);
                    return str;
                }
            }
            catch (Exception exception)
            {
                str = string.Format("exp_{0}", exception.Message);
                return str;
            }
            // When pp differs from the fixed value the method returns an empty string, the same
            // value a successful delete returns, and touches no database.
            if (pp != 0x6e20f)
            {
                return "";
            }
            // Opened and closed once only to surface connection errors as an "exp_" message before
            // any work starts; nothing is written on this first open.
            SqlConnection connection = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            try
            {
                connection.Open();
                connection.Close();
            }
            catch (Exception exception2)
            {
                str = string.Format("exp_{0}", exception2.Message);
                return str;
            }
            // A second connection to the same database is probed the same way; EliminarObra later
            // receives it alongside the transactional command.
            SqlConnection connection2 = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            try
            {
                connection2.Open();
                connection2.Close();
            }
            catch (Exception exception3)
            {
                str = string.Format("exp_{0}", exception3.Message);
                return str;
            }
            // Both connections are reopened for the delete: connection carries the transaction
            // through command, and connection2 is passed to EliminarObra separately.
            connection.Open();
            connection2.Open();
            // gest is set up with the same server credentials and the caller's utilizador before
            // it deletes.
            CWAlreRo gest = new CWAlreRo();
            gest.Init(s, db, u, p, utilizador, "");
            SqlCommand command = new SqlCommand();
            command.Connection = connection;
            // A SqlTransaction covers only commands run on the connection that began it, so it
            // applies to command; whatever EliminarObra runs through connection2 is not undone by
            // the Rollback below.
            SqlTransaction transaction = connection.BeginTransaction();
            command.Transaction = transaction;
            try
            {
                gest.EliminarObra(connection2, command, numobra);
                transaction.Commit();
            }
            catch (Exception exception4)
            {
                // The message is kept in str and the transaction is rolled back; the connections
                // are still closed below before str is returned.
                str = string.Format("exp_{0}", exception4.Message);
                transaction.Rollback();
            }
            // Reached after both a commit and a rollback, so str is "" after a commit or the
            // "exp_" text after a rollback.
            connection.Close();
            connection.Dispose();
            connection2.Close();
            connection2.Dispose();
            return str;
        }

        /// <summary>
        /// Exports every work whose datafim is empty from SQL Server into the Obras table of a new
        /// SQLite file and returns that file as Base64. One SQL Server connection is opened here
        /// and held for the whole copy.
        /// </summary>
        public string AUTIL_Obras_OL(string s, string db, string u, string p, string sl, string ul, string pl, string utilizador, string vendedor)
        {
            string str = "";
            SqlConnection connection = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            try
            {
                connection.Open();
            }
            catch (Exception exception)
            {
                // A failed open returns here before any SQLite file is created.
                return string.Format("exp_{0}", exception.Message);
            }
            // The loop repeats only when CriaDBAutil_OL_Tables answers "exp_exists", compared
            // case-insensitively; every other path through the body returns, so after a usable
            // answer the body runs once.
            while (true)
            {
                string src = "";
                string str3 = "";
                // On success the result is the SQLite connection string and src receives the path
                // of the database file, which is read and deleted at the end; any "exp_" result
                // other than exists is returned after closing the SQL Server connection.
                str3 = this.CriaDBAutil_OL_Tables("recolha_obras_ol", db, u, ref src);
                if (str3.StartsWith("exp_"))
                {
                    if (str3.ToLower() == "exp_exists")
                    {
                        continue;
                    }
                    connection.Close();
                    connection.Dispose();
                    return str3;
                }
                SqlCommand command = new SqlCommand();
                command.Connection = connection;
                // The SQLite file is filled through this connection; if opening it fails the
                // method returns at once with "exp_" and the message.
                SQLiteConnection connection2 = new SQLiteConnection(str3);
                try
                {
                    connection2.Open();
                }
                catch (Exception exception2)
                {
                    return string.Format("exp_{0}", exception2.Message);
                }
                SQLiteCommand command2 = new SQLiteCommand();
                command2.Connection = connection2;
                try
                {
                    // Turning off the rollback journal and synchronous writes removes per-insert
                    // journaling and flush waits during the row-by-row copy; a crash partway
                    // through can leave the file unreadable.
                    command2.CommandText = "PRAGMA journal_mode = OFF";
                    command2.ExecuteNonQuery();
                    command2.CommandText = "PRAGMA synchronous = 0";
                    command2.ExecuteNonQuery();
                }
                catch (Exception exception3)
                {
                    command2.Dispose();
                    connection2.Close();
                    connection2.Dispose();
                    command.Dispose();
                    connection.Close();
                    connection.Dispose();
                    return string.Format("exp_{0}", exception3.Message);
                }
                StringBuilder builder = new StringBuilder();
                StringBuilder builder2 = new StringBuilder();
                // The left outer joins keep works that have no matching type, seller or machine;
                // their TipoObraDesc, VendedorDesc or MaquinaDesc then come back null. Machines
                // are matched on both Codigo and Ano, so a machine code with rows for several
                // years joins only the row for the work's MaquinaAno.
                builder.Append("Select TabTipoObra.Descricao as TipoObraDesc, TabVendedor.Descricao as VendedorDesc, TabMaquinas.Descricao as MaquinaDesc, obras.* ");
                builder.Append(" from obras ");
                builder.Append(" Left outer Join TabTipoObra on TabTipoObra.Codigo=Obras.TipoObra");
                builder.Append(" Left outer Join TabVendedor on TabVendedor.Codigo=Obras.Vendedor");
                builder.Append(" Left outer Join TabMaquinas on TabMAquinas.Codigo=Obras.Maquina and TabMaquinas.Ano=Obras.MAquinaAno ");
                // Only works whose datafim equals the empty string are exported, newest
                // registration first; a null datafim does not equal '' and is excluded.
                builder.Append(" where Obras.datafim='' order by Obras.numregisto desc");
                command.CommandText = builder.ToString();
                command.CommandTimeout = this.cmdTimeout;
                // The 14 parameters are declared once and their values overwritten for each row,
                // so one insert command serves the whole result set.
                command2.Parameters.Clear();
                // Column names differ between the two sides in places: NumObra feeds Codigo,
                // DesCliente feeds DescCliente and Observa feeds Observacoes, as mapped in the
                // loop below.
                builder2.Append("Insert into Obras (Codigo,Descricao,Cliente,DescCliente,DataInicio,DataPrevista,Vendedor,VendedorDesc,TipoObra,TipoObraDesc,Maquina,MaquinaDesc,MaquinaAno,Observacoes) ");
                builder2.Append(" VALUES (");
                builder2.Append(" @Codigo,@Descricao,@Cliente,@DescCliente,@DataInicio,@DataPrevista, @Vendedor,@VendedorDesc,@TipoObra,@TipoObraDesc,@Maquina,@MaquinaDesc,@MaquinaAno,@Observacoes) ");
                command2.Parameters.Add("@Codigo", DbType.String);
                command2.Parameters.Add("@Descricao", DbType.String);
                command2.Parameters.Add("@Cliente", DbType.String);
                command2.Parameters.Add("@DescCliente", DbType.String);
                command2.Parameters.Add("@DataInicio", DbType.String);
                command2.Parameters.Add("@DataPrevista", DbType.String);
                command2.Parameters.Add("@Vendedor", DbType.String);
                command2.Parameters.Add("@VendedorDesc", DbType.String);
                command2.Parameters.Add("@TipoObra", DbType.String);
                command2.Parameters.Add("@TipoObraDesc", DbType.String);
                command2.Parameters.Add("@Maquina", DbType.String);
                command2.Parameters.Add("@MaquinaDesc", DbType.String);
                command2.Parameters.Add("@MaquinaAno", DbType.String);
                command2.Parameters.Add("@Observacoes", DbType.String);
                command2.CommandText = builder2.ToString();
                try
                {
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        try
                        {
                            // Reader values are assigned as read, so a database null is passed as
                            // DBNull and stored as NULL in SQLite rather than as an empty string.
                            command2.Parameters["@Codigo"].Value = reader["NumObra"];
                            command2.Parameters["@Descricao"].Value = reader["Descricao"];
                            command2.Parameters["@Cliente"].Value = reader["Cliente"];
                            command2.Parameters["@TipoObra"].Value = reader["TipoObra"];
                            command2.Parameters["@TipoObraDesc"].Value = reader["TipoObraDesc"];
                            command2.Parameters["@DescCliente"].Value = reader["DesCliente"];
                            command2.Parameters["@DataInicio"].Value = reader["DataInicio"];
                            command2.Parameters["@DataPrevista"].Value = reader["DataPrevista"];
                            command2.Parameters["@Vendedor"].Value = reader["Vendedor"];
                            command2.Parameters["@VendedorDesc"].Value = reader["VendedorDesc"];
                            command2.Parameters["@Maquina"].Value = reader["Maquina"];
                            command2.Parameters["@MaquinaDesc"].Value = reader["MaquinaDesc"];
                            command2.Parameters["@MaquinaAno"].Value = reader["MaquinaAno"];
                            command2.Parameters["@Observacoes"].Value = reader["Observa"];
                            command2.ExecuteNonQuery();
                        }
                        catch (Exception exception4)
                        {
                            // A failure on any row stops the export at that row, closes everything
                            // and returns "exp_Obras " followed by the message; no partial file is
                            // returned to the caller.
                            reader.Close();
                            command2.Dispose();
                            connection2.Close();
                            connection2.Dispose();
                            command.Dispose();
                            connection.Close();
                            connection.Dispose();
                            return string.Format("exp_{0} {1}", "Obras", exception4.Message);
                        }
                    }
                    reader.Close();
                }
                catch (Exception exception5)
                {
                    // Reached when the query itself or reading the next row fails; the message
                    // carries the same "Obras" tag as a row failure.
                    command2.Dispose();
                    connection2.Close();
                    connection2.Dispose();
                    command.Dispose();
                    connection.Close();
                    connection.Dispose();
                    return string.Format("exp_{0} {1}", "Obras", exception5.Message);
                }
                // Both connections are closed before the file is read so SQLite has finished
                // writing and released its handle, which lets File.Delete below succeed.
                connection.Close();
                connection.Dispose();
                connection2.Close();
                connection2.Dispose();
                string str5 = "";
                // The whole file is read into one buffer sized from its length, so the export is
                // held in memory at once; Base64 then grows it by a third, for example 3,000,000
                // bytes become 4,000,000 characters.
                System.IO.FileStream stream = System.IO.File.Open(src, System.IO.FileMode.Open);
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int) stream.Length);
                str5 = Convert.ToBase64String(buffer);
                stream.Close();
                try
                {
                    // A failed delete is swallowed so the export is still returned; the temporary
                    // file then stays at src.
                    System.IO.File.Delete(src);
                }
                catch (Exception exception6)
                {
                    string message = exception6.Message;
                }
                return str5;
            }
        }

        public string AUTIL_Obras_Mov_OL1(string s, string db, string u, string p, string sl, string ul, string pl, string utilizador, string vendedor)
        {
            string str = "";
            SqlConnection connection = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            try
            {
                connection.Open();
            }
            catch (Exception exception)
            {
                return string.Format("exp_{0}", exception.Message);
            }
            // Repeats only while CriaDBAutil_OL_Tables reports "exp_exists"; every other path
            // returns.
            while (true)
            {
                string src = "";
                string str3 = "";
                str3 = this.CriaDBAutil_OL_Tables("recolha_obras_ol1", db, u, ref src);
                if (str3.StartsWith("exp_"))
                {
                    if (str3.ToLower() == "exp_exists")
                    {
                        continue;
                    }
                    connection.Close();
                    connection.Dispose();
                    return str3;
                }
                SqlCommand command = new SqlCommand();
                command.Connection = connection;
                SQLiteConnection connection2 = new SQLiteConnection(str3);
                try
                {
                    connection2.Open();
                }
                catch (Exception exception2)
                {
                    return string.Format("exp_{0}", exception2.Message);
                }
                SQLiteCommand command2 = new SQLiteCommand();
                command2.Connection = connection2;
                try
                {
                    // Same journaling and sync settings as the other exports, applied here
                    // although no inserts follow.
                    command2.CommandText = "PRAGMA journal_mode = OFF";
                    command2.ExecuteNonQuery();
                    command2.CommandText = "PRAGMA synchronous = 0";
                    command2.ExecuteNonQuery();
                }
                catch (Exception exception3)
                {
                    command2.Dispose();
                    connection2.Close();
                    connection2.Dispose();
                    command.Dispose();
                    connection.Close();
                    connection.Dispose();
                    return string.Format("exp_{0}", exception3.Message);
                }
                // Closing both connections first lets SQLite finish with the file before it is
                // read back and deleted.
                connection.Close();
                connection.Dispose();
                connection2.Close();
                connection2.Dispose();
                string str5 = "";
                // Reads the complete file into memory and encodes it; a zero-length file yields an
                // empty string.
                System.IO.FileStream stream = System.IO.File.Open(src, System.IO.FileMode.Open);
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int) stream.Length);
                str5 = Convert.ToBase64String(buffer);
                stream.Close();
                try
                {
                    // Deletion errors are ignored; the Base64 text is returned either way.
                    System.IO.File.Delete(src);
                }
                catch (Exception exception4)
                {
                    string message = exception4.Message;
                }
                return str5;
            }
        }

        /// <summary>
        /// Copies sellers, work types and machines from SQL Server into a new SQLite file built for
        /// the "frmRecolhaObras_Adicionar_OL0" layout and returns it as Base64. The three copies
        /// run in sequence over the same two connections; a failure in any of them ends the method
        /// with an "exp_" message tagged with the target table, and the later copies never run.
        /// </summary>
        public string AUTIL_Obras_Adicionar_OL0(string s, string db, string u, string p, string sl, string ul, string pl, string utilizador, string vendedor)
        {
            string str = "";
            SqlConnection connection = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            try
            {
                connection.Open();
            }
            catch (Exception exception)
            {
                return string.Format("exp_{0}", exception.Message);
            }
            while (true)
            {
                string src = "";
                string str3 = "";
                // Each export asks for its own layout name; here the result is the connection
                // string of a fresh file whose path is returned in src.
                str3 = this.CriaDBAutil_OL_Tables("frmRecolhaObras_Adicionar_OL0", db, u, ref src);
                if (str3.StartsWith("exp_"))
                {
                    if (str3.ToLower() == "exp_exists")
                    {
                        continue;
                    }
                    connection.Close();
                    connection.Dispose();
                    return str3;
                }
                SqlCommand command = new SqlCommand();
                command.Connection = connection;
                SQLiteConnection connection2 = new SQLiteConnection(str3);
                try
                {
                    connection2.Open();
                }
                catch (Exception exception2)
                {
                    return string.Format("exp_{0}", exception2.Message);
                }
                SQLiteCommand command2 = new SQLiteCommand();
                command2.Connection = connection2;
                try
                {
                    command2.CommandText = "PRAGMA journal_mode = OFF";
                    command2.ExecuteNonQuery();
                    command2.CommandText = "PRAGMA synchronous = 0";
                    command2.ExecuteNonQuery();
                }
                catch (Exception exception3)
                {
                    command2.Dispose();
                    connection2.Close();
                    connection2.Dispose();
                    command.Dispose();
                    connection.Close();
                    connection.Dispose();
                    return string.Format("exp_{0}", exception3.Message);
                }
                StringBuilder builder = new StringBuilder();
                StringBuilder builder2 = new StringBuilder();
                // Sellers go into the generic ProdutosInventarioTabelas table with the constant
                // Tabela value 'Vendedores', so one SQLite table can hold code and description
                // lists told apart by that column; with (nolock) reads without waiting on locks
                // and may see uncommitted rows.
                builder.Append(" select 'Vendedores' as Tabela,codigo,descricao from TabVendedor with (nolock) ");
                command = new SqlCommand();
                command.Connection = connection;
                command.CommandTimeout = this.cmdTimeout;
                command.CommandText = builder.ToString();
                command2 = new SQLiteCommand();
                command2.Connection = connection2;
                command2.Parameters.Clear();
                command2.Parameters.Add("@Tabela", DbType.String);
                command2.Parameters.Add("@Codigo", DbType.String);
                command2.Parameters.Add("@Descricao", DbType.String);
                builder2.Append("Insert Into ProdutosInventarioTabelas (");
                builder2.Append(" Tabela, Codigo, Descricao ");
                builder2.Append(") Values (");
                builder2.Append(" @Tabela, @Codigo, @Descricao ");
                builder2.Append(")");
                command2.CommandText = builder2.ToString();
                // This section has no per-row handler, so a failing row and a failing query both
                // land in the catch below and are labelled "ProdutosInventarioTabelas".
                try
                {
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        // ToString turns a database null into an empty string, so these three
                        // columns never receive NULL in this table.
                        command2.Parameters["@Tabela"].Value = reader["Tabela"].ToString();
                        command2.Parameters["@Codigo"].Value = reader["Codigo"].ToString();
                        command2.Parameters["@Descricao"].Value = reader["Descricao"].ToString();
                        command2.ExecuteNonQuery();
                    }
                    reader.Close();
                    reader.Dispose();
                }
                catch (Exception exception4)
                {
                    command2.Dispose();
                    connection2.Close();
                    connection2.Dispose();
                    command.Dispose();
                    connection.Close();
                    connection.Dispose();
                    return string.Format("exp_{0} {1}", "ProdutosInventarioTabelas", exception4.Message);
                }
                // Second copy: the same command and command2 objects are reused with new text and
                // a new parameter set, which is why the parameters are cleared before being added
                // again.
                builder = new StringBuilder();
                builder2 = new StringBuilder();
                builder.Append("Select * ");
                builder.Append("From TabTipoObra with (nolock) ");
                // Rows with NumRegisto of zero or below are left out, as are rows where NumRegisto
                // is null.
                builder.Append("Where NumRegisto>0  ");
                command.CommandText = builder.ToString();
                command.CommandTimeout = this.cmdTimeout;
                command2.Parameters.Clear();
                command2.Parameters.Add("@Codigo", DbType.String);
                command2.Parameters.Add("@Descricao", DbType.String);
                command2.Parameters.Add("@Precario", DbType.String);
                command2.Parameters.Add("@TipoSaida", DbType.String);
                command2.Parameters.Add("@TipoDev", DbType.String);
                command2.Parameters.Add("@TipoPrevisto", DbType.String);
                builder2.Append("Insert Into TabTipoObra (");
                builder2.Append("Codigo, Descricao,Precario, TipoSaida, TipoDev, TipoPrevisto ");
                builder2.Append(") Values (");
                builder2.Append("@Codigo, @Descricao,@Precario, @TipoSaida, @TipoDev, @TipoPrevisto ");
                builder2.Append(")");
                command2.CommandText = builder2.ToString();
                try
                {
                    SqlDataReader reader2 = command.ExecuteReader();
                    while (reader2.Read())
                    {
                        try
                        {
                            command2.Parameters["@Codigo"].Value = reader2["Codigo"];
                            command2.Parameters["@Descricao"].Value = reader2["Descricao"];
                            command2.Parameters["@Precario"].Value = reader2["Precario"];
                            command2.Parameters["@TipoSaida"].Value = reader2["TipoSaida"];
                            command2.Parameters["@TipoDev"].Value = reader2["TipoDev"];
                            // Only TipoPrevisto is converted with ToString, so a null there is
                            // stored as an empty string while nulls in the other five columns stay
                            // NULL.
                            command2.Parameters["@TipoPrevisto"].Value = reader2["TipoPrevisto"].ToString();
                            command2.ExecuteNonQuery();
                        }
                        catch (Exception exception5)
                        {
                            // A failing row returns "exp_TabTipoObra " plus the message, and the
                            // machine copy never runs.
                            reader2.Close();
                            command2.Dispose();
                            connection2.Close();
                            connection2.Dispose();
                            command.Dispose();
                            connection.Close();
                            connection.Dispose();
                            return string.Format("exp_{0} {1}", "TabTipoObra", exception5.Message);
                        }
                    }
                    reader2.Close();
                }
                catch (Exception exception6)
                {
                    command2.Dispose();
                    connection2.Close();
                    connection2.Dispose();
                    command.Dispose();
                    connection.Close();
                    connection.Dispose();
                    return string.Format("exp_{0} {1}", "TabTipoObra", exception6.Message);
                }
                // Third copy, same reuse pattern, for machines with a positive NumRegisto; the
                // insert lists 14 columns and each is bound to the source column of the same name.
                builder = new StringBuilder();
                builder2 = new StringBuilder();
                builder.Append("Select * ");
                builder.Append("From TabMaquinas with (nolock) ");
                builder.Append("Where NumRegisto>0  ");
                command.CommandText = builder.ToString();
                command.CommandTimeout = this.cmdTimeout;
                command2.Parameters.Clear();
                command2.Parameters.Add("@Codigo", DbType.String);
                command2.Parameters.Add("@Descricao", DbType.String);
                command2.Parameters.Add("@Ano", DbType.String);
                command2.Parameters.Add("@Motor", DbType.String);
                command2.Parameters.Add("@Carrocaria", DbType.String);
                command2.Parameters.Add("@Peso", DbType.String);
                command2.Parameters.Add("@Pneumaticos", DbType.String);
                command2.Parameters.Add("@Cilindrada", DbType.String);
                command2.Parameters.Add("@Marca", DbType.String);
                command2.Parameters.Add("@Modelo", DbType.String);
                command2.Parameters.Add("@Cor", DbType.String);
                command2.Parameters.Add("@Situacao", DbType.String);
                command2.Parameters.Add("@SituacaoObserva", DbType.String);
                command2.Parameters.Add("@TipoMaquina", DbType.String);
                builder2.Append("Insert Into TabMaquinas (");
                builder2.Append("Codigo, Descricao,Ano, Motor, Carrocaria, Peso, Pneumaticos, Cilindrada, Marca, Modelo, Cor, Situacao, SituacaoObserva, TipoMaquina ");
                builder2.Append(") Values (");
                builder2.Append("@Codigo, @Descricao,@Ano, @Motor, @Carrocaria, @Peso, @Pneumaticos, @Cilindrada, @Marca, @Modelo, @Cor, @Situacao, @SituacaoObserva, @TipoMaquina ");
                builder2.Append(")");
                command2.CommandText = builder2.ToString();
                try
                {
                    SqlDataReader reader3 = command.ExecuteReader();
                    while (reader3.Read())
                    {
                        try
                        {
                            // Values are passed as read, so database nulls stay NULL in SQLite.
                            command2.Parameters["@Codigo"].Value = reader3["Codigo"];
                            command2.Parameters["@Descricao"].Value = reader3["Descricao"];
                            command2.Parameters["@Ano"].Value = reader3["Ano"];
                            command2.Parameters["@Motor"].Value = reader3["Motor"];
                            command2.Parameters["@Carrocaria"].Value = reader3["Carrocaria"];
                            command2.Parameters["@Peso"].Value = reader3["Peso"];
                            command2.Parameters["@Pneumaticos"].Value = reader3["Pneumaticos"];
                            command2.Parameters["@Cilindrada"].Value = reader3["Cilindrada"];
                            command2.Parameters["@Marca"].Value = reader3["Marca"];
                            command2.Parameters["@Modelo"].Value = reader3["Modelo"];
                            command2.Parameters["@Cor"].Value = reader3["Cor"];
                            command2.Parameters["@Situacao"].Value = reader3["Situacao"];
                            command2.Parameters["@SituacaoObserva"].Value = reader3["SituacaoObserva"];
                            command2.Parameters["@TipoMaquina"].Value = reader3["TipoMaquina"];
                            command2.ExecuteNonQuery();
                        }
                        catch (Exception exception7)
                        {
                            // A failing machine row returns "exp_TabMaquinas " plus the message;
                            // the rows already copied for sellers and work types are not returned,
                            // because the file is never read on this path.
                            reader3.Close();
                            command2.Dispose();
                            connection2.Close();
                            connection2.Dispose();
                            command.Dispose();
                            connection.Close();
                            connection.Dispose();
                            return string.Format("exp_{0} {1}", "TabMaquinas", exception7.Message);
                        }
                    }
                    reader3.Close();
                }
                catch (Exception exception8)
                {
                    command2.Dispose();
                    connection2.Close();
                    connection2.Dispose();
                    command.Dispose();
                    connection.Close();
                    connection.Dispose();
                    return string.Format("exp_{0} {1}", "TabMaquinas", exception8.Message);
                }
                // Reached only after all three copies succeed; closing both connections lets the
                // file be read completely and then deleted.
                connection.Close();
                connection.Dispose();
                connection2.Close();
                connection2.Dispose();
                string str5 = "";
                // Same read, encode and delete sequence as the other exports.
                System.IO.FileStream stream = System.IO.File.Open(src, System.IO.FileMode.Open);
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int) stream.Length);
                str5 = Convert.ToBase64String(buffer);
                stream.Close();
                try
                {
                    System.IO.File.Delete(src);
                }
                catch (Exception exception9)
                {
                    string message = exception9.Message;
                }
                return str5;
            }
        }

        /// <summary>
        /// Creates or updates one work and returns whatever CriaObra or UpdateObra returns, or an
        /// "exp_" message. The steps run in a fixed order: licence, required fields, connection
        /// probes, then the write. So a licence problem is reported before a blank field, and a
        /// blank field before a connection error.
        /// </summary>
        public string AUTIL_Obras_Adicionar_OL_Gravar(string s, string db, string u, string p, string sl, string ul, string pl, string modo, string numobra, string descricao, string datainicio, string dataprevista, string vendedor, string tipoobra, string maquina, string maquinaano, string observacoes, string cliente, string desccliente, string utilizador)
        {
            string str = "";
            try
            {
                CWEuroLic lic = new CWEuroLic();
                LicencasMan.Licenca_File file = lic.LicInfo(0x25b59, sl, ul, pl);
                LicencasMan.Aplicacao aplicacao = null;
                aplicacao = file.Lic.GetAplicacao("GES123");
                if (aplicacao == null)
                {
                    str = "exp_Unsupported application!";
                    return str;
                }
                // Same yyyy-MM-dd string comparison as in the delete; a contract ending today
                // still passes.
                if (aplicacao.DataFimContrato.CompareTo(DateTime.Now.ToString("yyyy-MM-dd")) < 0)
                {
                    str = string.Format("exp_Expired agreement on {0}", aplicacao.DataFimContrato);
                    return str;
                }
            }
            catch (Exception exception)
            {
                return string.Format("exp_{0}", exception.Message);
            }
            // Required fields are checked after trimming, so whitespace-only values count as
            // missing; these checks sit outside any try, so a null argument throws instead of
            // returning an "exp_" message.
            if (cliente.Trim().Length == 0)
            {
                str = string.Format("exp_{0}", "Customer not defined!");
                return str;
            }
            if (vendedor.Trim().Length == 0)
            {
                str = string.Format("exp_{0}", "Seller not defined!");
                return str;
            }
            if (descricao.Trim().Length == 0)
            {
                str = string.Format("exp_{0}", "Work description not defined!");
                return str;
            }
            if (datainicio.Trim().Length == 0)
            {
                str = string.Format("exp_{0}", "Work start date not defined!");
                return str;
            }
            if (descricao.Trim().Length == 0)
            {
                str = string.Format("exp_{0}", "Work description not defined!");
                return str;
            }
            // As in the delete, each connection is opened and closed once to report connection
            // failures before any write.
            SqlConnection connection = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            try
            {
                connection.Open();
                connection.Close();
            }
            catch (Exception exception3)
            {
                str = string.Format("exp_{0}", exception3.Message);
                return str;
            }
            SqlConnection connection2 = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            try
            {
                connection2.Open();
                connection2.Close();
            }
            catch (Exception exception4)
            {
                str = string.Format("exp_{0}", exception4.Message);
                return str;
            }
            connection.Open();
            connection2.Open();
            // The write runs without an explicit transaction here; CriaObra and UpdateObra get
            // connection2 and a command bound to connection.
            SqlCommand command = new SqlCommand();
            command.Connection = connection;
            try
            {
                CWAlreRo gest = new CWAlreRo();
                // Init signals failure by returning false, which is turned into an "exp_" message
                // instead of going on to the write.
                if (gest.Init(s, db, u, p, utilizador, ""))
                {
                    // Only the exact string "N" creates a new work; any other modo, including "n"
                    // or an empty string, updates the work numbered numobra.
                    if (modo.Equals("N"))
                    {
                        // numobra is not passed on the create path; the fixed "0000000000" is
                        // passed in its place.
                        str = gest.CriaObra(connection2, command, "0000000000", descricao, cliente, desccliente, datainicio, dataprevista, vendedor, tipoobra, maquina, maquinaano, observacoes);
                    }
                    else
                    {
                        str = gest.UpdateObra(connection2, command, numobra, descricao, cliente, desccliente, datainicio, dataprevista, vendedor, tipoobra, maquina, maquinaano, observacoes);
                    }
                }
                else
                {
                    str = string.Format("exp_{0}", "Could not initialize posting!");
                }
            }
            catch (Exception exception5)
            {
                // Exceptions from Init, CriaObra or UpdateObra are returned as "exp_" text, and
                // the connections below are closed in every case.
                str = string.Format("exp_{0}", exception5.Message);
            }
            connection.Close();
            connection.Dispose();
            connection2.Close();
            connection2.Dispose();
            return str;
        }
    }
}
