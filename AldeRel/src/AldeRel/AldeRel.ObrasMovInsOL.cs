/*
 * Copies reference data from a SQL Server database into a freshly created SQLite file, and
 * optionally one work's movement rows as well, then returns that file as a Base64 string. Failures
 * come back as strings that start with "exp_" rather than as exceptions, except where a read of
 * PDA_Servico or ConfigObras fails, which rethrows. One server command and one SQLite command are
 * reused table after table. Each table block clears the SQLite parameters, sets new command text
 * and copies rows one at a time. Both connections are closed before the file is read and deleted.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Data.SQLite;

namespace AldeRel
{
    public partial class AldeRel : EN_IAndroidImport
    {
        /// <summary>
        /// Builds the SQLite snapshot for the server named by s, db, u and p. The movement rows for
        /// numobra and identifica are included only when identifica is not blank. It returns either
        /// the Base64 text of the SQLite file or an "exp_" string naming the failing step. The
        /// parameters sl, ul, pl, utilizador and vendedor are accepted but not read in this method.
        /// </summary>
        public string AUTIL_Obras_Mov_Ins_OL(String s,String db,String u,String p, string sl, String ul, string pl, string numobra, string utilizador, string vendedor, string identifica)
        {
            // Holds the final result: the Base64 payload on success, or the "exp_" text that
            // CriaDBAutil_OL_Tables returned for an error other than "exp_exists".
            string ret = "";

            // The connection string comes from MainMod.ConnStrManual, built from the server,
            // database, user and password arguments.
            SqlConnection cn1 = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));

            try
            {
                cn1.Open();
            }
            catch (Exception e)
            {
                // If the server cannot be opened, nothing else has been created yet, so the
                // message can be returned at once with the "exp_" prefix.
                return "exp_" + e.Message;
            }

            // The file path that CriaDBAutil_OL_Tables fills through its ref argument; later it is
            // opened and read as bytes, then deleted.
            string caminho = "";
            // The string returned by CriaDBAutil_OL_Tables; it is checked for an "exp_" prefix and
            // is otherwise used as the SQLite connection string.
            string caminho_completo = "";



            // verifica se já existe alguma ligação
            while (true)
            {
                caminho = "";
                caminho_completo = "";
                // Both variables are reset before each attempt, so a retry never reuses a path or
                // connection string from an earlier call.
                caminho_completo = CriaDBAutil_OL_Tables("recolha_obras_mov_ins_ol", db, u, ref caminho);



                // A result that begins with "exp_" marks an error rather than a connection string.
                if (caminho_completo.StartsWith("exp_"))
                {
                    // "exp_exists" is compared without regard to case, and it sends control back
                    // to the top of the loop to call CriaDBAutil_OL_Tables again. The loop is left
                    // only by the break at its end or by a return.
                    if (caminho_completo.ToLower() == "exp_exists")
                    {
                        continue;
                    }
                    // Any other "exp_" result closes the server connection and becomes the return
                    // value through the break after the else block.
                    cn1.Close();
                    cn1.Dispose();
                    ret = caminho_completo;
                }
                else
                {
                    // This command object is shared by every server-side query that follows. Each
                    // block replaces only its CommandText, and the MovObra block also adds
                    // parameters to it.
                    SqlCommand cmd_SERVER = new SqlCommand();
                    cmd_SERVER.Connection = cn1;

                    // The SQLite connection targets the file that was just created, and it stays
                    // open until every table has been filled.
                    SQLiteConnection conn = new SQLiteConnection(caminho_completo);

                    try
                    {
                        conn.Open();
                    }
                    catch (Exception sqlE)
                    {
                        // When the SQLite open fails, everything opened so far is disposed in
                        // reverse order before the message is returned.
                        conn.Dispose();

                        cmd_SERVER.Dispose();
                        cn1.Close();
                        cn1.Dispose();

                        return "exp_" + sqlE.Message;
                    }

                    SQLiteCommand cmd_SQLITE = new SQLiteCommand();
                    cmd_SQLITE.Connection = conn;

                    try
                    {
                        // Turning the rollback journal off and setting synchronous to 0 removes
                        // per-insert journalling and disk-sync waits during the row-by-row
                        // inserts. The file is only read after the connection is closed.
                        cmd_SQLITE.CommandText = "PRAGMA journal_mode = OFF";
                        cmd_SQLITE.ExecuteNonQuery();
                        cmd_SQLITE.CommandText = "PRAGMA synchronous = 0";
                        cmd_SQLITE.ExecuteNonQuery();
                    }
                    catch (Exception sqlExp)
                    {
                        cmd_SQLITE.Dispose();
                        conn.Close();
                        conn.Dispose();

                        cmd_SERVER.Dispose();
                        cn1.Close();
                        cn1.Dispose();

                        return "exp_" + sqlExp.Message;
                    }


                    // 20130619 - obter o comando a ser usado 
                    string comando = "";


                    // A separate command reads PDA_Servico, so cmd_SERVER keeps its state for the
                    // table copies. Only the first row's Comando is used; if the table is empty,
                    // comando stays "" and an empty string is written into ParamGeral.
                    SqlCommand server_cmd = new SqlCommand();
                    SqlDataReader reader;
                    try
                    {
                        server_cmd.Connection = cn1;
                        server_cmd.CommandText = "Select Comando from PDA_Servico";
                        reader = server_cmd.ExecuteReader();
                        // If more than one row exists, all rows after the first are ignored.
                        if (reader.Read())
                        {
                            comando = reader["Comando"].ToString();
                        }
                        reader.Close();
                        reader.Dispose();
                        server_cmd.Dispose();
                    }
                    catch (Exception)
                    {
                        // Unlike the table-copy blocks, this failure rethrows after cleanup, so
                        // the caller sees an exception instead of an "exp_" string.
                        server_cmd.Dispose();
                        cmd_SQLITE.Dispose();
                        conn.Close();
                        conn.Dispose();

                        cmd_SERVER.Dispose();
                        cn1.Close();
                        cn1.Dispose();
                        throw;
                    }


                    // 20130622 - obter os produtos requisitados
                    string prod1 = "";
                    // These defaults, "" for the products and 0 for the three flags, are what
                    // ParamGeral receives when ConfigObras has no rows.
                    string prod2 = "";
                    int maq = 0;
                    int secc = 0;
                    int cdev = 0;

                    server_cmd = new SqlCommand();
                    try
                    {
                        server_cmd.Connection = cn1;
                        // Only the first ConfigObras row is read. Its values must be loaded before
                        // the ParamGeral insert below, because they feed that insert's parameters.
                        server_cmd.CommandText = "Select * from ConfigObras ";
                        reader = server_cmd.ExecuteReader();
                        if (reader.Read())
                        {
                            prod1 = reader["produto1"].ToString();
                            prod2 = reader["produto2"].ToString();

                            // The three flag columns pass through MainMod.drint to get int values
                            // for the Int16 parameters.
                            maq = MainMod.drint(reader["MaquinaObrigatorio"]);
                            secc = MainMod.drint(reader["SeccaoObrigatoria"]);
                            cdev = MainMod.drint(reader["ControlaDevol"]);
                        }
                        reader.Close();
                        reader.Dispose();
                        server_cmd.Dispose();
                    }
                    catch (Exception)
                    {
                        // A failure here also rethrows after disposing both connections, the same
                        // as the PDA_Servico read.
                        server_cmd.Dispose();
                        cmd_SQLITE.Dispose();
                        conn.Close();
                        conn.Dispose();

                        cmd_SERVER.Dispose();
                        cn1.Close();
                        cn1.Dispose();
                        throw;
                    }






                    // parametros gerais
                    System.Text.StringBuilder strSQLQuery_SERVER = new System.Text.StringBuilder();
                    // Each table block rebuilds both builders, so one block's SQL text never
                    // carries over into the next.
                    System.Text.StringBuilder strSQLQuery_SQLITE = new System.Text.StringBuilder();


                    // The with (nolock) hint lets SQL Server read without taking shared locks, so
                    // rows not yet committed may be copied.
                    strSQLQuery_SERVER.Append("Select ParamGeral.ZerarProduto, ParamGeral.CasaDec, ParamGeral.CasaDecPreco, ParamGeral.CasaDecQuant, ParamGeral.NomeEmpresa, ");
                    strSQLQuery_SERVER.Append("ParamGeral.ContribuinteEmpresa ,  ParamGeral.NomeEstacao,ParamGeral.NomeSexo, ");
                    strSQLQuery_SERVER.Append("ParamGeral.NomeReferencia,ParamGeral.NomeModelo, ParamGeral.NomeCor,ParamGeral.NomeTamanho,ParamGeral.NomeComprimento, ");
                    strSQLQuery_SERVER.Append("ParamGeral.ProdDiversos,ParamGeral.ProdDiversos2 ");
                    strSQLQuery_SERVER.Append("From ParamGeral with (nolock) ");

                    cmd_SERVER.CommandText = strSQLQuery_SERVER.ToString();

                    SqlDataReader reader_SERVER;
                    try
                    {
                        // The outer catch covers failures while running or reading this query. The
                        // inner catch covers a failed SQLite insert.
                        reader_SERVER = cmd_SERVER.ExecuteReader();
                        // Only the first ParamGeral row is copied. If the server table is empty,
                        // no row is inserted and no error is raised.
                        if (reader_SERVER.Read())
                        {
                            // Parameters are cleared first because the SQLite command is reused
                            // from table to table and parameter names repeat between blocks.
                            cmd_SQLITE.Parameters.Clear();
                            // The numeric settings go through MainMod.drint, while the name
                            // columns go through ToString, under which a database null becomes an
                            // empty string.
                            cmd_SQLITE.Parameters.Add("@ZerarProduto", DbType.Int16).Value = MainMod.drint(reader_SERVER["ZerarProduto"]);
                            cmd_SQLITE.Parameters.Add("@CasaDec", DbType.Int16).Value = MainMod.drint(reader_SERVER["CasaDec"]);
                            cmd_SQLITE.Parameters.Add("@CasaDecPreco", DbType.Int16).Value = MainMod.drint(reader_SERVER["CasaDecPreco"]);
                            cmd_SQLITE.Parameters.Add("@CasaDecQuant", DbType.Int16).Value = MainMod.drint(reader_SERVER["CasaDecQuant"]);
                            cmd_SQLITE.Parameters.Add("@NomeEmpresa", DbType.String).Value = reader_SERVER["NomeEmpresa"].ToString();
                            cmd_SQLITE.Parameters.Add("@ContribuinteEmpresa", DbType.String).Value = reader_SERVER["ContribuinteEmpresa"].ToString();
                            cmd_SQLITE.Parameters.Add("@NomeEstacao", DbType.String).Value = reader_SERVER["NomeEstacao"].ToString();
                            cmd_SQLITE.Parameters.Add("@NomeSexo", DbType.String).Value = reader_SERVER["NomeSexo"].ToString();
                            cmd_SQLITE.Parameters.Add("@NomeReferencia", DbType.String).Value = reader_SERVER["NomeReferencia"].ToString();
                            cmd_SQLITE.Parameters.Add("@NomeModelo", DbType.String).Value = reader_SERVER["NomeModelo"].ToString();
                            cmd_SQLITE.Parameters.Add("@NomeCor", DbType.String).Value = reader_SERVER["NomeCor"].ToString();
                            cmd_SQLITE.Parameters.Add("@NomeTamanho", DbType.String).Value = reader_SERVER["NomeTamanho"].ToString();
                            cmd_SQLITE.Parameters.Add("@NomeComprimento", DbType.String).Value = reader_SERVER["NomeComprimento"].ToString();
                            // This parameter and the four after it carry the values read from
                            // PDA_Servico and ConfigObras, not from ParamGeral.
                            cmd_SQLITE.Parameters.Add("@Comando", DbType.String).Value = comando;
                            cmd_SQLITE.Parameters.Add("@MaquinaObrigatorio", DbType.Int16).Value = maq;
                            cmd_SQLITE.Parameters.Add("@SeccaoObrigatorio", DbType.Int16).Value = secc;
                            cmd_SQLITE.Parameters.Add("@ControlaDevol", DbType.Int16).Value = cdev;
                            // These two are passed as raw reader values without ToString, so a
                            // null column is stored as NULL rather than as an empty string.
                            cmd_SQLITE.Parameters.Add("@ProdDiversos", DbType.String).Value = reader_SERVER["ProdDiversos"];
                            cmd_SQLITE.Parameters.Add("@ProdDiversos2", DbType.String).Value = reader_SERVER["ProdDiversos2"];
                            cmd_SQLITE.Parameters.Add("@ProdutoRequisitado1", DbType.String).Value = prod1;
                            cmd_SQLITE.Parameters.Add("@ProdutoRequisitado2", DbType.String).Value = prod2;


                            // The SQLite column names differ from some parameter names.
                            // @ProdDiversos fills ProdutoDiversos1, @ProdDiversos2 fills
                            // ProdutoDiversos2, and @SeccaoObrigatorio fills SeccaoObrigatorio.
                            strSQLQuery_SQLITE.Append("Insert Into ParamGeral (");
                            strSQLQuery_SQLITE.Append("ProdutoRequisitado1, ProdutoRequisitado2, MaquinaObrigatorio,SeccaoObrigatorio, ZerarProduto, CasaDec, CasaDecPreco, CasaDecQuant, NomeEmpresa, ");
                            strSQLQuery_SQLITE.Append("ContribuinteEmpresa, NomeEstacao, NomeSexo, NomeReferencia, NomeModelo, NomeCor, NomeTamanho, NomeComprimento,Comando,ProdutoDiversos1, ProdutoDiversos2,ControlaDevol ");
                            strSQLQuery_SQLITE.Append(") values (");
                            strSQLQuery_SQLITE.Append("@ProdutoRequisitado1, @ProdutoRequisitado2, @MaquinaObrigatorio, @SeccaoObrigatorio, @ZerarProduto, @CasaDec, @CasaDecPreco, @CasaDecQuant, @NomeEmpresa, ");
                            strSQLQuery_SQLITE.Append("@ContribuinteEmpresa, @NomeEstacao, @NomeSexo, @NomeReferencia, @NomeModelo, @NomeCor, @NomeTamanho, @NomeComprimento,@Comando,@ProdDiversos, @ProdDiversos2, @ControlaDevol ");
                            strSQLQuery_SQLITE.Append(")");

                            cmd_SQLITE.CommandText = strSQLQuery_SQLITE.ToString();
                            try
                            {
                                // The single ParamGeral insert runs while the server reader is
                                // still open, so the error path closes that reader before it
                                // disposes the connections.
                                cmd_SQLITE.ExecuteNonQuery();
                            }
                            catch (Exception sqlEx)
                            {
                                reader_SERVER.Close();

                                cmd_SQLITE.Dispose();
                                conn.Close();
                                conn.Dispose();

                                cmd_SERVER.Dispose();
                                cn1.Close();
                                cn1.Dispose();

                                // Errors name the table involved. For example, a constraint
                                // failure here returns "exp_ParamGeral " followed by the SQLite
                                // message.
                                return "exp_" + "ParamGeral" + " " + sqlEx.Message;
                            }
                        }
                        // The reader must be closed before cmd_SERVER can run the next query on
                        // the same connection.
                        reader_SERVER.Close();
                    }
                    catch (Exception sqlExp)
                    {
                        cmd_SQLITE.Dispose();
                        conn.Close();
                        conn.Dispose();

                        cmd_SERVER.Dispose();
                        cn1.Close();
                        cn1.Dispose();

                        // This path catches failures of the server query itself, where the reader
                        // may never have been created, so only commands and connections are
                        // disposed.
                        return "exp_" + "ParamGeral" + " " + sqlExp.Message;
                    }


                    // Utiliazador, password logins, armazens, vendedor
                    strSQLQuery_SERVER = new System.Text.StringBuilder();
                    // Unlike ParamGeral, this block copies every UtilConfGeral row, one SQLite
                    // insert per row.
                    strSQLQuery_SQLITE = new System.Text.StringBuilder();

                    // IsNull turns a missing Login or Password into an empty string, which covers
                    // UtilConfGeral rows with no matching Utilizador row.
                    strSQLQuery_SERVER.Append("Select Utilizador,  IsNull(Utilizador.Login,'') as Login, IsNull(Utilizador.Password,'') as Password, ");
                    strSQLQuery_SERVER.Append("ArmazemVendedor as ArmazemOrigem, Armazem as ArmazemDestino, VendedorUtil as Vendedor, AltArmazem ");
                    strSQLQuery_SERVER.Append("From UtilConfGeral with (nolock) ");
                    // The left outer join keeps every UtilConfGeral row even when its Utilizador
                    // code has no entry in the Utilizador table.
                    strSQLQuery_SERVER.Append("Left Outer Join Utilizador on Utilizador.Codigo = UtilConfGeral.Utilizador ");
                    cmd_SERVER.CommandText = strSQLQuery_SERVER.ToString();
                    // The parameters are added once with no values. The loop below only assigns
                    // values, and the command text stays fixed for every row.
                    cmd_SQLITE.Parameters.Clear();
                    cmd_SQLITE.Parameters.Add("@Utilizador", DbType.String);
                    cmd_SQLITE.Parameters.Add("@Login", DbType.String);
                    cmd_SQLITE.Parameters.Add("@Password", DbType.String);
                    cmd_SQLITE.Parameters.Add("@Caixa", DbType.String);
                    cmd_SQLITE.Parameters.Add("@ArmazemOrigem", DbType.String);
                    cmd_SQLITE.Parameters.Add("@ArmazemDestino", DbType.String);
                    cmd_SQLITE.Parameters.Add("@Vendedor", DbType.String);
                    // AltArmazem is the only Int32 parameter here, and its reader value is passed
                    // as is.
                    cmd_SQLITE.Parameters.Add("@AltArmazem", DbType.Int32);

                    strSQLQuery_SQLITE.Append("Insert Into UtilConfGeral (");
                    strSQLQuery_SQLITE.Append("Utilizador,  Login, Password, ArmazemOrigem, ArmazemDestino, Vendedor, AltArmazem ");
                    strSQLQuery_SQLITE.Append(") Values (");
                    strSQLQuery_SQLITE.Append("@Utilizador,  @Login, @Password, @ArmazemOrigem, @ArmazemDestino, @Vendedor, @AltArmazem");
                    strSQLQuery_SQLITE.Append(")");
                    cmd_SQLITE.CommandText = strSQLQuery_SQLITE.ToString();
                    try
                    {
                        // The same cmd_SERVER runs the new SELECT, which is possible because the
                        // ParamGeral reader was closed above.
                        reader_SERVER = cmd_SERVER.ExecuteReader();
                        while (reader_SERVER.Read())
                        {
                            try
                            {
                                // These values go through ToString, so a null column, such as
                                // Vendedor, is stored as an empty string.
                                cmd_SQLITE.Parameters["@Utilizador"].Value = reader_SERVER["Utilizador"].ToString();
                                cmd_SQLITE.Parameters["@Login"].Value = reader_SERVER["Login"].ToString();
                                cmd_SQLITE.Parameters["@Password"].Value = reader_SERVER["Password"].ToString();
                                cmd_SQLITE.Parameters["@ArmazemOrigem"].Value = reader_SERVER["ArmazemOrigem"].ToString();
                                cmd_SQLITE.Parameters["@ArmazemDestino"].Value = reader_SERVER["ArmazemDestino"].ToString();
                                cmd_SQLITE.Parameters["@Vendedor"].Value = reader_SERVER["Vendedor"].ToString();
                                cmd_SQLITE.Parameters["@AltArmazem"].Value = reader_SERVER["AltArmazem"];
                                // Each row is inserted as soon as it is read, and no transaction
                                // is opened, so a failure partway through leaves the earlier rows
                                // in the file before the error is returned.
                                cmd_SQLITE.ExecuteNonQuery();
                            }
                            catch (Exception sqlEx)
                            {
                                reader_SERVER.Close();

                                cmd_SQLITE.Dispose();
                                conn.Close();
                                conn.Dispose();

                                cmd_SERVER.Dispose();
                                cn1.Close();
                                cn1.Dispose();

                                // An insert failure on any row stops the whole export and returns
                                // "exp_UtilConfGeral " followed by the message. No file is sent.
                                return "exp_" + "UtilConfGeral" + " " + sqlEx.Message;
                            }
                        }
                        reader_SERVER.Close();
                    }
                    catch (Exception sqlExp)
                    {
                        cmd_SQLITE.Dispose();
                        conn.Close();
                        conn.Dispose();

                        cmd_SERVER.Dispose();
                        cn1.Close();
                        cn1.Dispose();

                        // This covers the server query or the reader failing for UtilConfGeral.
                        return "exp_" + "UtilConfGeral" + " " + sqlExp.Message;
                    }

                    // armazens
                    strSQLQuery_SERVER = new System.Text.StringBuilder();
                    // The warehouse list is copied in full, except for rows whose NumRegisto is 0
                    // or less.
                    strSQLQuery_SQLITE = new System.Text.StringBuilder();

                    strSQLQuery_SERVER.Append("Select Codigo, Descricao ");
                    strSQLQuery_SERVER.Append("From Armazens with (nolock) ");
                    // NumRegisto>0 excludes rows with NumRegisto zero or below, so a row with
                    // NumRegisto 0 is not copied.
                    strSQLQuery_SERVER.Append("Where NumRegisto>0 ");
                    cmd_SERVER.CommandText = strSQLQuery_SERVER.ToString();
                    // cmdTimeout is first applied to cmd_SERVER here. The PDA_Servico,
                    // ConfigObras, ParamGeral and UtilConfGeral queries ran with the command's
                    // default timeout.
                    cmd_SERVER.CommandTimeout = cmdTimeout;
                    // @Codigo and @Descricao are cleared and added again in each of the next three
                    // blocks, even though the names repeat.
                    cmd_SQLITE.Parameters.Clear();
                    cmd_SQLITE.Parameters.Add("@Codigo", DbType.String);
                    cmd_SQLITE.Parameters.Add("@Descricao", DbType.String);
                    strSQLQuery_SQLITE.Append("Insert Into Armazens (");
                    strSQLQuery_SQLITE.Append("Codigo, Descricao ");
                    strSQLQuery_SQLITE.Append(") Values (");
                    strSQLQuery_SQLITE.Append("@Codigo, @Descricao ");
                    strSQLQuery_SQLITE.Append(")");
                    cmd_SQLITE.CommandText = strSQLQuery_SQLITE.ToString();
                    try
                    {
                        reader_SERVER = cmd_SERVER.ExecuteReader();
                        while (reader_SERVER.Read())
                        {
                            try
                            {
                                // Armazens values are converted with ToString, which turns null
                                // columns into empty strings; the next blocks pass raw values
                                // instead.
                                cmd_SQLITE.Parameters["@Codigo"].Value = reader_SERVER["Codigo"].ToString();
                                cmd_SQLITE.Parameters["@Descricao"].Value = reader_SERVER["Descricao"].ToString();

                                cmd_SQLITE.ExecuteNonQuery();
                            }
                            catch (Exception sqlEx)
                            {
                                reader_SERVER.Close();

                                cmd_SQLITE.Dispose();
                                conn.Close();
                                conn.Dispose();

                                cmd_SERVER.Dispose();
                                cn1.Close();
                                cn1.Dispose();

                                // A failed warehouse insert ends the export with "exp_Armazens "
                                // followed by the message.
                                return "exp_" + "Armazens" + " " + sqlEx.Message;
                            }
                        }
                        reader_SERVER.Close();
                    }
                    catch (Exception sqlExp)
                    {
                        cmd_SQLITE.Dispose();
                        conn.Close();
                        conn.Dispose();

                        cmd_SERVER.Dispose();
                        cn1.Close();
                        cn1.Dispose();

                        return "exp_" + "Armazens" + " " + sqlExp.Message;
                    }

                    // fases obras
                    strSQLQuery_SERVER = new System.Text.StringBuilder();
                    // Work phases follow the same pattern: only Codigo and Descricao are copied,
                    // for rows with NumRegisto greater than 0.
                    strSQLQuery_SQLITE = new System.Text.StringBuilder();

                    // Select * returns every column, but only Codigo and Descricao are read by the
                    // loop.
                    strSQLQuery_SERVER.Append("Select * ");
                    strSQLQuery_SERVER.Append("From TabFasesObra with (nolock) ");
                    strSQLQuery_SERVER.Append("Where NumRegisto>0  ");


                    cmd_SERVER.CommandText = strSQLQuery_SERVER.ToString();
                    // The timeout is set again even though cmd_SERVER still holds the same value
                    // from the Armazens block.
                    cmd_SERVER.CommandTimeout = cmdTimeout;
                    cmd_SQLITE.Parameters.Clear();
                    cmd_SQLITE.Parameters.Add("@Codigo", DbType.String);
                    cmd_SQLITE.Parameters.Add("@Descricao", DbType.String);
                    strSQLQuery_SQLITE.Append("Insert Into TabFasesObra (");
                    strSQLQuery_SQLITE.Append("Codigo, Descricao ");
                    strSQLQuery_SQLITE.Append(") Values (");
                    strSQLQuery_SQLITE.Append("@Codigo, @Descricao ");
                    strSQLQuery_SQLITE.Append(")");
                    cmd_SQLITE.CommandText = strSQLQuery_SQLITE.ToString();
                    try
                    {
                        reader_SERVER = cmd_SERVER.ExecuteReader();
                        while (reader_SERVER.Read())
                        {
                            try
                            {
                                // Raw reader values are bound here, so a null Codigo or Descricao
                                // reaches SQLite as NULL instead of an empty string.
                                cmd_SQLITE.Parameters["@Codigo"].Value = reader_SERVER["Codigo"];
                                cmd_SQLITE.Parameters["@Descricao"].Value = reader_SERVER["Descricao"];

                                cmd_SQLITE.ExecuteNonQuery();
                            }
                            catch (Exception sqlEx)
                            {
                                reader_SERVER.Close();

                                cmd_SQLITE.Dispose();
                                conn.Close();
                                conn.Dispose();

                                cmd_SERVER.Dispose();
                                cn1.Close();
                                cn1.Dispose();

                                // A phase insert failure returns "exp_TabFasesObra " followed by
                                // the message.
                                return "exp_" + "TabFasesObra" + " " + sqlEx.Message;
                            }
                        }
                        reader_SERVER.Close();
                    }
                    catch (Exception sqlExp)
                    {
                        cmd_SQLITE.Dispose();
                        conn.Close();
                        conn.Dispose();

                        cmd_SERVER.Dispose();
                        cn1.Close();
                        cn1.Dispose();

                        // This catches failures of the TabFasesObra query itself, before or during
                        // reading.
                        return "exp_" + "TabFasesObra" + " " + sqlExp.Message;
                    }


                    // Autos
                    strSQLQuery_SERVER = new System.Text.StringBuilder();
                    // TabAutos is copied the same way as TabFasesObra: two columns, raw values,
                    // rows with NumRegisto greater than 0.
                    strSQLQuery_SQLITE = new System.Text.StringBuilder();

                    strSQLQuery_SERVER.Append("Select * ");
                    strSQLQuery_SERVER.Append("From TabAutos with (nolock) ");
                    // The same NumRegisto>0 filter as the other lookup tables applies here.
                    strSQLQuery_SERVER.Append("Where NumRegisto>0  ");

                    cmd_SERVER.CommandText = strSQLQuery_SERVER.ToString();
                    cmd_SERVER.CommandTimeout = cmdTimeout;
                    cmd_SQLITE.Parameters.Clear();
                    cmd_SQLITE.Parameters.Add("@Codigo", DbType.String);
                    cmd_SQLITE.Parameters.Add("@Descricao", DbType.String);
                    strSQLQuery_SQLITE.Append("Insert Into TabAutos (");
                    strSQLQuery_SQLITE.Append("Codigo, Descricao ");
                    strSQLQuery_SQLITE.Append(") Values (");
                    strSQLQuery_SQLITE.Append("@Codigo, @Descricao ");
                    strSQLQuery_SQLITE.Append(")");
                    cmd_SQLITE.CommandText = strSQLQuery_SQLITE.ToString();
                    try
                    {
                        reader_SERVER = cmd_SERVER.ExecuteReader();
                        while (reader_SERVER.Read())
                        {
                            try
                            {
                                // Values are passed without ToString, so nulls remain nulls in the
                                // SQLite table.
                                cmd_SQLITE.Parameters["@Codigo"].Value = reader_SERVER["Codigo"];
                                cmd_SQLITE.Parameters["@Descricao"].Value = reader_SERVER["Descricao"];

                                cmd_SQLITE.ExecuteNonQuery();
                            }
                            catch (Exception sqlEx)
                            {
                                reader_SERVER.Close();

                                cmd_SQLITE.Dispose();
                                conn.Close();
                                conn.Dispose();

                                cmd_SERVER.Dispose();
                                cn1.Close();
                                cn1.Dispose();

                                // An insert failure returns "exp_TabAutos " followed by the
                                // message.
                                return "exp_" + "TabAutos" + " " + sqlEx.Message;
                            }
                        }
                        reader_SERVER.Close();
                    }
                    catch (Exception sqlExp)
                    {
                        cmd_SQLITE.Dispose();
                        conn.Close();
                        conn.Dispose();

                        cmd_SERVER.Dispose();
                        cn1.Close();
                        cn1.Dispose();

                        return "exp_" + "TabAutos" + " " + sqlExp.Message;
                    }


                    // Seccoes
                    strSQLQuery_SERVER = new System.Text.StringBuilder();
                    // Sections carry a third column, Facturavel, besides Codigo and Descricao.
                    strSQLQuery_SQLITE = new System.Text.StringBuilder();

                    strSQLQuery_SERVER.Append("Select * ");
                    strSQLQuery_SERVER.Append("From TabSeccoesObra with (nolock) ");
                    strSQLQuery_SERVER.Append("Where NumRegisto>0  ");

                    cmd_SERVER.CommandText = strSQLQuery_SERVER.ToString();
                    cmd_SERVER.CommandTimeout = cmdTimeout;
                    cmd_SQLITE.Parameters.Clear();
                    cmd_SQLITE.Parameters.Add("@Codigo", DbType.String);
                    cmd_SQLITE.Parameters.Add("@Descricao", DbType.String);
                    // Facturavel is declared as a string parameter and receives the raw reader
                    // value without conversion.
                    cmd_SQLITE.Parameters.Add("@Facturavel", DbType.String);
                    strSQLQuery_SQLITE.Append("Insert Into TabSeccoesObra (");
                    strSQLQuery_SQLITE.Append("Codigo, Descricao,Facturavel ");
                    strSQLQuery_SQLITE.Append(") Values (");
                    strSQLQuery_SQLITE.Append("@Codigo, @Descricao, @Facturavel ");
                    strSQLQuery_SQLITE.Append(")");
                    cmd_SQLITE.CommandText = strSQLQuery_SQLITE.ToString();
                    try
                    {
                        reader_SERVER = cmd_SERVER.ExecuteReader();
                        while (reader_SERVER.Read())
                        {
                            try
                            {
                                cmd_SQLITE.Parameters["@Codigo"].Value = reader_SERVER["Codigo"];
                                cmd_SQLITE.Parameters["@Descricao"].Value = reader_SERVER["Descricao"];
                                // A null Facturavel on the server is stored as NULL in SQLite.
                                cmd_SQLITE.Parameters["@Facturavel"].Value = reader_SERVER["Facturavel"];

                                cmd_SQLITE.ExecuteNonQuery();
                            }
                            catch (Exception sqlEx)
                            {
                                reader_SERVER.Close();

                                cmd_SQLITE.Dispose();
                                conn.Close();
                                conn.Dispose();

                                cmd_SERVER.Dispose();
                                cn1.Close();
                                cn1.Dispose();

                                // A section insert failure returns "exp_TabSeccoesObra " followed
                                // by the message.
                                return "exp_" + "TabSeccoesObra" + " " + sqlEx.Message;
                            }
                        }
                        reader_SERVER.Close();
                    }
                    catch (Exception sqlExp)
                    {
                        cmd_SQLITE.Dispose();
                        conn.Close();
                        conn.Dispose();

                        cmd_SERVER.Dispose();
                        cn1.Close();
                        cn1.Dispose();

                        return "exp_" + "TabSeccoesObra" + " " + sqlExp.Message;
                    }


                    // Movement rows are exported only when identifica has non-blank content. An
                    // empty or whitespace-only value produces a file with the lookup tables and no
                    // MovObras rows.
                    if (identifica.Trim().Length > 0)
                    {

                        // obras
                        strSQLQuery_SERVER = new System.Text.StringBuilder();
                        // This block is the only place where cmd_SERVER receives parameters, which
                        // is why no earlier block clears them.
                        strSQLQuery_SQLITE = new System.Text.StringBuilder();

                        // Localizacao comes from MovProduto, with '0' used when no MovProduto row
                        // matches the movement's identifica.
                        strSQLQuery_SERVER.Append("Select MovObra.*, Produtos.Referencia as refp , Produtos.Descricao, Produtos.UnidadeVenda, isnull(MovProduto.Localizacao,'0') as Localizacao ");
                        strSQLQuery_SERVER.Append(" from MovObra ");
                        // The left join keeps movements that have no MovProduto entry, and the
                        // isnull above gives those rows a Localizacao of '0'.
                        strSQLQuery_SERVER.Append(" Left Outer Join MovProduto on MovProduto.identifica=MovObra.identifica");
                        // The inner join drops any movement whose Produto has no row in Produtos.
                        strSQLQuery_SERVER.Append(" Inner Join Produtos on Produtos.Codigo=MovObra.Produto");
                        // Both filters are bound as parameters rather than joined into the SQL
                        // text.
                        strSQLQuery_SERVER.Append(" where movobra.numobra=@numobra and movobra.identifica=@identifica ");
                        // Rows arrive newest first by NumRegisto, so they are inserted into
                        // MovObras in that same descending order.
                        strSQLQuery_SERVER.Append(" Order by MovObra.NumRegisto Desc ");

                        // numobra is declared as VarChar 10 and identifica as VarChar 50.
                        cmd_SERVER.Parameters.Add("@numobra", SqlDbType.VarChar, 10).Value = numobra;
                        cmd_SERVER.Parameters.Add("@identifica", SqlDbType.VarChar, 50).Value = identifica;
                        cmd_SERVER.CommandText = strSQLQuery_SERVER.ToString();
                        cmd_SERVER.CommandTimeout = cmdTimeout;
                        // The SQLite parameters are cleared before the 24 MovObras parameters are
                        // declared. Their order matches the column list of the insert below.
                        cmd_SQLITE.Parameters.Clear();

                        // The local table is named MovObras, while the server table is MovObra.
                        // Observacoes is filled from the server column Observa.
                        strSQLQuery_SQLITE.Append("Insert into MovObras (Obra,Utilizador,TipoLancamento,Data,Armazem,Localizacao,Produto,Descricao,Quantidade,Lote,Estacao,Sexo,Referencia,Modelo,Cor,Tamanho,Comprimento,Fornecedor,Seccao,Fase,Auto,Observacoes,UnidadeVenda,Identifica) ");
                        strSQLQuery_SQLITE.Append(" VALUES (");
                        strSQLQuery_SQLITE.Append(" @Obra,@Utilizador,@TipoLancamento,@Data,@Armazem,@Localizacao,@Produto,@Descricao,@Quantidade,@Lote,@Estacao,@Sexo,@Referencia,@Modelo,@Cor,@Tamanho,@Comprimento,@Fornecedor,@Seccao,@Fase,@Auto,@Observacoes,@UnidadeVenda, @Identifica ) ");

                        cmd_SQLITE.Parameters.Add("@Obra", DbType.String);
                        cmd_SQLITE.Parameters.Add("@Utilizador", DbType.String);
                        cmd_SQLITE.Parameters.Add("@TipoLancamento", DbType.String);
                        cmd_SQLITE.Parameters.Add("@Data", DbType.String);
                        cmd_SQLITE.Parameters.Add("@Armazem", DbType.String);
                        cmd_SQLITE.Parameters.Add("@Localizacao", DbType.String);
                        cmd_SQLITE.Parameters.Add("@Produto", DbType.String);
                        cmd_SQLITE.Parameters.Add("@Descricao", DbType.String);
                        // Quantidade is the only Double parameter, and it is bound to the raw
                        // server value.
                        cmd_SQLITE.Parameters.Add("@Quantidade", DbType.Double);
                        cmd_SQLITE.Parameters.Add("@Lote", DbType.String);
                        cmd_SQLITE.Parameters.Add("@Estacao", DbType.String);
                        cmd_SQLITE.Parameters.Add("@Sexo", DbType.String);
                        cmd_SQLITE.Parameters.Add("@Referencia", DbType.String);
                        cmd_SQLITE.Parameters.Add("@Modelo", DbType.String);
                        cmd_SQLITE.Parameters.Add("@Cor", DbType.String);
                        cmd_SQLITE.Parameters.Add("@Tamanho", DbType.String);
                        cmd_SQLITE.Parameters.Add("@Comprimento", DbType.String);
                        cmd_SQLITE.Parameters.Add("@Fornecedor", DbType.String);
                        cmd_SQLITE.Parameters.Add("@Seccao", DbType.String);
                        cmd_SQLITE.Parameters.Add("@Fase", DbType.String);
                        cmd_SQLITE.Parameters.Add("@Auto", DbType.String);
                        cmd_SQLITE.Parameters.Add("@Observacoes", DbType.String);
                        cmd_SQLITE.Parameters.Add("@UnidadeVenda", DbType.String);
                        cmd_SQLITE.Parameters.Add("@Identifica", DbType.String);

                        cmd_SQLITE.CommandText = strSQLQuery_SQLITE.ToString();
                        try
                        {
                            reader_SERVER = cmd_SERVER.ExecuteReader();
                            while (reader_SERVER.Read())
                            {
                                try
                                {
                                    // The work number comes from the row's NumObra column rather
                                    // than from the numobra argument, although the WHERE clause
                                    // makes the two equal.
                                    cmd_SQLITE.Parameters["@Obra"].Value = reader_SERVER["NumObra"];
                                    cmd_SQLITE.Parameters["@Utilizador"].Value = reader_SERVER["Utilizador"];
                                    // Sinal is mapped to a one-letter movement type. A Sinal of 1
                                    // gives "S"; any other value, such as 0 or -1, gives "D".
                                    if (MainMod.drint(reader_SERVER["Sinal"]) == 1)
                                    {
                                        cmd_SQLITE.Parameters["@TipoLancamento"].Value = "S";
                                    }
                                    else
                                    {
                                        cmd_SQLITE.Parameters["@TipoLancamento"].Value = "D";
                                    }
                                    // Data is declared as a string parameter but receives the raw
                                    // server value, so the date's text form depends on how the
                                    // SQLite provider converts it.
                                    cmd_SQLITE.Parameters["@Data"].Value = reader_SERVER["Data"];
                                    cmd_SQLITE.Parameters["@Armazem"].Value = reader_SERVER["Armazem"];
                                    // This Localizacao is the MovProduto value, or '0' when there
                                    // was no match.
                                    cmd_SQLITE.Parameters["@Localizacao"].Value = reader_SERVER["Localizacao"];
                                    cmd_SQLITE.Parameters["@Produto"].Value = reader_SERVER["Produto"];

                                    //  2014-01-20 - não remover ultimo carater da descricao 
                                    cmd_SQLITE.Parameters["@Descricao"].Value = reader_SERVER["Descricao"];

                                    cmd_SQLITE.Parameters["@Quantidade"].Value = reader_SERVER["Quantidade"];
                                    cmd_SQLITE.Parameters["@Lote"].Value = reader_SERVER["Lote"];
                                    cmd_SQLITE.Parameters["@Estacao"].Value = reader_SERVER["Estacao"];
                                    cmd_SQLITE.Parameters["@Sexo"].Value = reader_SERVER["Sexo"];
                                    cmd_SQLITE.Parameters["@Referencia"].Value = reader_SERVER["Referencia"];
                                    cmd_SQLITE.Parameters["@Modelo"].Value = reader_SERVER["Modelo"];
                                    cmd_SQLITE.Parameters["@Cor"].Value = reader_SERVER["Cor"];
                                    cmd_SQLITE.Parameters["@Tamanho"].Value = reader_SERVER["Tamanho"];
                                    cmd_SQLITE.Parameters["@Comprimento"].Value = reader_SERVER["Comprimento"];
                                    // Fornecedor is copied only when the product's Referencia,
                                    // read as refp, is exactly "1". For example, refp "2" or an
                                    // empty refp stores "" instead.
                                    if (reader_SERVER["refp"].ToString().Equals("1"))
                                    {
                                        cmd_SQLITE.Parameters["@Fornecedor"].Value = reader_SERVER["Fornecedor"];
                                    }
                                    else
                                    {
                                        cmd_SQLITE.Parameters["@Fornecedor"].Value = "";
                                    }
                                    // Section, phase and auto codes are copied as stored on the
                                    // movement, with no check against the lookup tables copied
                                    // earlier.
                                    cmd_SQLITE.Parameters["@Seccao"].Value = reader_SERVER["Seccao"];
                                    cmd_SQLITE.Parameters["@Fase"].Value = reader_SERVER["Fase"];
                                    cmd_SQLITE.Parameters["@Auto"].Value = reader_SERVER["Auto"];
                                    cmd_SQLITE.Parameters["@Observacoes"].Value = reader_SERVER["Observa"];
                                    cmd_SQLITE.Parameters["@UnidadeVenda"].Value = reader_SERVER["UnidadeVenda"];
                                    cmd_SQLITE.Parameters["@Identifica"].Value = reader_SERVER["Identifica"];
                                    // Each movement row is inserted as soon as it is read, using
                                    // the same parameter set throughout the loop.
                                    cmd_SQLITE.ExecuteNonQuery();
                                }
                                catch (Exception sqlEx)
                                {
                                    reader_SERVER.Close();

                                    cmd_SQLITE.Dispose();
                                    conn.Close();
                                    conn.Dispose();

                                    cmd_SERVER.Dispose();
                                    cn1.Close();
                                    cn1.Dispose();

                                    // Movement errors are tagged with "MovObra", the server table
                                    // name, for example "exp_MovObra " followed by the message.
                                    return "exp_" + "MovObra" + " " + sqlEx.Message;
                                }
                            }
                            reader_SERVER.Close();
                        }
                        catch (Exception sqlExp)
                        {
                            cmd_SQLITE.Dispose();
                            conn.Close();
                            conn.Dispose();

                            cmd_SERVER.Dispose();
                            cn1.Close();
                            cn1.Dispose();

                            // This catches failures of the movement query itself.
                            return "exp_" + "MovObra" + " " + sqlExp.Message;
                        }

                    }



                    // On success both connections are closed before the file is touched.
                    cn1.Close();
                    cn1.Dispose();

                    // liberta a memoria e fecha a base de dados do pocket
                    conn.Close();
                    // The SQLite file must be closed before it is read and deleted, so that its
                    // content is complete and the file is not held open by the connection.
                    conn.Dispose();




                    // converte o ficheiro em string para enviar por SOAP
                    string strBase64 = "";
                    // The file is opened by its path in caminho, not through the connection
                    // string, and read whole into memory.
                    System.IO.FileStream fs = System.IO.File.Open(caminho, System.IO.FileMode.Open);
                    // The buffer length is the file length at open time, so the cast to int
                    // assumes the file is under 2 GB.
                    byte[] btFicheiro = new byte[fs.Length];
                    // A single Read call is made for the full length.
                    fs.Read(btFicheiro, 0, (int)fs.Length);
                    // Base64 turns every 3 bytes into 4 characters; a 3000-byte file, for example,
                    // becomes 4000 characters of text for the SOAP reply.
                    strBase64 = Convert.ToBase64String(btFicheiro);
                    // The stream is closed before the delete, since the file cannot be removed
                    // while it is still open.
                    fs.Close();

                    try
                    {
                        // A failed delete is caught and ignored, so the Base64 result is still
                        // returned and the file stays on disk.
                        System.IO.File.Delete(caminho);
                    }
                    catch (Exception Ex)
                    {
                    }

                    // The success result is the file content itself, which the caller can tell
                    // from errors because it does not start with "exp_".
                    ret = strBase64;

                }
                // Both the success path and the non-"exists" error path leave the loop here, so
                // the loop only repeats through the "exp_exists" continue.
                break;

            }
            // The value returned is either the Base64 file content or the error text that
            // CriaDBAutil_OL_Tables returned.
            return ret;
        }

    }
}
