/*
 * Builds throwaway SQLite search files for a device from a SQL Server table and returns each file
 * as base64 text. Each public method opens SQL Server, asks CriaDBAutil_OL_Tables for a fresh
 * local file and its connection string, fills it from one or more SELECTs, closes both
 * connections, then reads, encodes and deletes the file. PesquisaInit yields the first letters and
 * letter pairs of descriptions, PesquisaFiltros the group and family lists, and PesquisaResult the
 * rows starting with a chosen prefix. Every failure comes back as a string starting with "exp_",
 * so callers tell errors from data by that prefix.
 */
#region Using Directives
using System;
using System.Web;
using System.Web.Services;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.Net.Sockets;
using System.Drawing.Imaging;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Web.Services.Protocols;
#endregion

namespace AldeRel
{
    public partial class AldeRel : EN_IAndroidImport
    {
        
        #region Actualiza Base de Dados Local

        /// <summary>
        /// Returns a base64 SQLite file whose AZ table holds the distinct uppercased first letters,
        /// and whose AAZZ table holds the first two letters, of every description that passes the
        /// filters. Filters are cod, desc and contrib (substring match), and gru, fam and sub
        /// (exact match). A blank or whitespace-only filter is ignored, and all filters must be
        /// non-null because each is trimmed. The result is meant to drive an A–Z index before
        /// PesquisaResult is called with one of these prefixes.
        /// </summary>
        public string AUtil_OL_PesquisaInit(string sqlServer, string dbName, string uid, string pwd, string tabela, string cod, string desc,
                string gru, string fam, string sub, string contrib)
        {
            // MainMod.ConnStrManual builds the SQL Server connection string from the four
            // caller-supplied values. The connection is opened before any local file is created,
            // so a bad server or login fails early and leaves no file behind.
            SqlConnection sqlConn = new SqlConnection(MainMod.ConnStrManual(sqlServer, dbName, uid, pwd));
            try
            {
                sqlConn.Open();
            }
            catch (Exception exc1)
            {
                // Errors are returned, not thrown, as "exp_" followed by the exception message.
                return string.Format("exp_{0}", exc1.Message);
            }

            // PathFile is filled by CriaDBAutil_OL_Tables through ref, and s holds the base64
            // payload once the file has been built.
            string PathFile = "";
            bool LocalFileOk = false;
            string s = "";

            // The loop repeats only when the file helper answers "exp_exists", and then it asks
            // again. The break at the end ends it after the first successful build, and any other
            // error returns at once.
            while (!LocalFileOk)
            {
                PathFile = "";
                // "pesq0" is passed to the helper for this search; the inserts below expect the
                // prepared file to contain AZ and AAZZ tables. Any result not starting with "exp_"
                // is used as a SQLite connection string.
                string ConnStr = CriaDBAutil_OL_Tables("pesq0", dbName, uid, ref PathFile);

                if (ConnStr.StartsWith("exp_"))
                {
                    // The comparison is case-insensitive, so "EXP_EXISTS" also retries, while any
                    // other "exp_" text is passed back to the caller unchanged.
                    if (ConnStr.ToLower() == "exp_exists")
                    {
                        continue;
                    }

                    // The SQL Server connection is released on this path because the method
                    // returns before the normal cleanup further down.
                    sqlConn.Close();
                    sqlConn.Dispose();
                    return ConnStr;
                }
                else
                {
                    LocalFileOk = true;
                    SqlCommand sqlCmd = new SqlCommand();
                    sqlCmd.Connection = sqlConn;

                    SQLiteConnection sqLiteConn = new SQLiteConnection(ConnStr);

                    try
                    {
                        sqLiteConn.Open();
                    }
                    catch (Exception exc1) { return string.Format("exp_{0}", exc1.Message); }

                    SQLiteCommand sqLiteCmd = new SQLiteCommand();
                    sqLiteCmd.Connection = sqLiteConn;

                    try
                    {
                        // The file is a single-use export that is written once and then deleted.
                        // Turning off the rollback journal and synchronous flushes therefore
                        // trades crash safety for faster bulk inserts.
                        sqLiteCmd.CommandText = "PRAGMA journal_mode = OFF";
                        sqLiteCmd.ExecuteNonQuery();
                        sqLiteCmd.CommandText = "PRAGMA synchronous = 0";
                        sqLiteCmd.ExecuteNonQuery();
                    }
                    catch (Exception exc1)
                    {
                        sqLiteCmd.Dispose();
                        sqLiteConn.Close();
                        sqLiteConn.Dispose();
                        sqlCmd.Dispose();
                        sqlConn.Close();
                        sqlConn.Dispose();
                        return string.Format("exp_{0}", exc1.Message);
                    }

                    // The SqlCommand is new at this point. The clear still leaves it empty before
                    // the optional filter parameters are added one by one.
                    sqlCmd.Parameters.Clear();

                    /* Letras da Descrição no array*/
                    sqLiteCmd.CommandText = "Insert into AZ (Letra) Values (@Letra)";
                    // One prepared insert is reused for every row; only the @Letra value changes
                    // in the read loop.
                    sqLiteCmd.Parameters.Add("@Letra", DbType.String);
                    StringBuilder stb1 = new StringBuilder();
                    // The "Where 1=1" base lets every optional filter be appended uniformly as "
                    // and ...". QuotedTableName brackets the caller's table name, because
                    // identifiers cannot be passed as parameters. The substring is taken before
                    // Upper, so "ana", "Alberto" and "bruno" produce "A" and "B".
                    stb1.AppendFormat("Select Distinct Upper(substring(descricao,1,1)) as Letra from {0} Where 1=1 ", QuotedTableName(tabela));
                    // Each filter adds both its SQL fragment and its parameter, so the text and
                    // the parameter list always match. Wildcards are wrapped around the value, not
                    // placed in the SQL, so cod "12" becomes "%12%" and matches "A120" or "0012".
                    if (cod.Trim().Length > 0)
                    {
                        stb1.Append(" and Codigo Like @Codigo ");
                        sqlCmd.Parameters.Add("@Codigo", SqlDbType.VarChar).Value = String.Format("%{0}%", cod);
                    }
                    if (desc.Trim().Length > 0)
                    {
                        stb1.Append(" and Descricao Like @Descricao ");
                        sqlCmd.Parameters.Add("@Descricao", SqlDbType.VarChar).Value = String.Format("%{0}%", desc);
                    }
                    if (gru.Trim().Length > 0)
                    {
                        stb1.Append(" and Grupo=@Grupo ");
                        sqlCmd.Parameters.Add("@Grupo", SqlDbType.VarChar).Value = gru;
                    }
                    if (fam.Trim().Length > 0)
                    {
                        stb1.Append(" and Familia=@Familia ");
                        sqlCmd.Parameters.Add("@Familia", SqlDbType.VarChar).Value = fam;
                    }
                    if (sub.Trim().Length > 0)
                    {
                        stb1.Append(" and SubFamilia=@SubFamilia ");
                        sqlCmd.Parameters.Add("@SubFamilia", SqlDbType.VarChar).Value = sub;
                    }
                    if (contrib.Trim().Length > 0)
                    {
                        stb1.Append(" and Contribuinte Like @Contribuinte ");
                        sqlCmd.Parameters.Add("@Contribuinte", SqlDbType.VarChar).Value = String.Format("%{0}%", contrib);
                    }
                    // Sorting by the same expression makes the letters arrive in order, so AZ is
                    // filled alphabetically.
                    stb1.Append(" Order By Upper(substring(descricao,1,1))");
                    sqlCmd.CommandText = stb1.ToString();

                    // The reader streams SQL Server rows straight into SQLite one at a time, and
                    // nothing is buffered in memory.
                    SqlDataReader dr = sqlCmd.ExecuteReader();
                    while (dr.Read())
                    {
                        // Passing the reader value through unchanged means a row with a null
                        // description inserts a null letter.
                        sqLiteCmd.Parameters["@Letra"].Value = dr["Letra"];
                        sqLiteCmd.ExecuteNonQuery();
                    }
                    dr.Close();

                    /*Apenas as primeiras 2 letras da Descrição para a pesquisa*/
                    sqLiteCmd.CommandText = "Insert into AAZZ (Letra) Values (@Letra)";
                    // The insert text now targets AAZZ; the @Letra parameter is bound again before
                    // the second pass.
                    sqLiteCmd.Parameters.Clear();
                    sqLiteCmd.Parameters.Add("@Letra", DbType.String);
                    // The same SqlCommand is reused for the second query. Clearing it drops the
                    // filter parameters of the first pass before the identical set is rebuilt for
                    // the new SQL.
                    sqlCmd.Parameters.Clear();
                    stb1 = new StringBuilder();
                    // This pass repeats the same filters but keeps two characters, so "Ana",
                    // "Alberto" and "Bruno" yield "AN", "AL" and "BR". A one-character description
                    // gives its single letter.
                    stb1.AppendFormat("Select Distinct Upper(substring(descricao,1,2)) as Letra from {0} Where 1=1 ", QuotedTableName(tabela));
                    if (cod.Trim().Length > 0)
                    {
                        stb1.Append(" and Codigo Like @Codigo ");
                        sqlCmd.Parameters.Add("@Codigo", SqlDbType.VarChar).Value = String.Format("%{0}%", cod);
                    }
                    if (desc.Trim().Length > 0)
                    {
                        stb1.Append(" and Descricao Like @Descricao ");
                        sqlCmd.Parameters.Add("@Descricao", SqlDbType.VarChar).Value = String.Format("%{0}%", desc);
                    }
                    if (gru.Trim().Length > 0)
                    {
                        stb1.Append(" and Grupo=@Grupo ");
                        sqlCmd.Parameters.Add("@Grupo", SqlDbType.VarChar).Value = gru;
                    }
                    if (fam.Trim().Length > 0)
                    {
                        stb1.Append(" and Familia=@Familia ");
                        sqlCmd.Parameters.Add("@Familia", SqlDbType.VarChar).Value = fam;
                    }
                    if (sub.Trim().Length > 0)
                    {
                        stb1.Append(" and SubFamilia=@SubFamilia ");
                        sqlCmd.Parameters.Add("@SubFamilia", SqlDbType.VarChar).Value = sub;
                    }
                    if (contrib.Trim().Length > 0)
                    {
                        stb1.Append(" and Contribuinte Like @Contribuinte ");
                        sqlCmd.Parameters.Add("@Contribuinte", SqlDbType.VarChar).Value = String.Format("%{0}%", contrib);
                    }
                    stb1.Append(" Order By Upper(substring(descricao,1,2))");
                    sqlCmd.CommandText = stb1.ToString();

                    // The first reader was closed above. That is required because one
                    // SqlConnection allows only one open reader here.
                    dr = sqlCmd.ExecuteReader();
                    while (dr.Read())
                    {
                        sqLiteCmd.Parameters["@Letra"].Value = dr["Letra"];
                        sqLiteCmd.ExecuteNonQuery();
                    }
                    dr.Close();

                    // Both connections are closed before the file is read. This releases SQLite's
                    // handle on PathFile so it can be opened and deleted.
                    sqlConn.Close();
                    sqlConn.Dispose();
                    sqLiteConn.Close();
                    sqLiteConn.Dispose();

                    /* Lê ficheiro e lança a resposta */
                    string sFileContents = "";
                    // The whole file is loaded into one byte array sized from its length. A single
                    // Read call fills it, and its size is cast to int.
                    FileStream fs = File.Open(PathFile, FileMode.Open);
                    byte[] btFile = new byte[fs.Length];
                    fs.Read(btFile, 0, (int)fs.Length);
                    // Base64 turns the binary SQLite file into text that fits the string return
                    // type. It grows the payload by about a third, so a 3,000-byte file becomes
                    // 4,000 characters.
                    sFileContents = Convert.ToBase64String(btFile);
                    fs.Close();
                    try
                    {
                        // The delete is best effort: if it fails, the exception is swallowed and
                        // the already-encoded response is still returned.
                        File.Delete(PathFile);
                    }
                    catch (Exception exc1) { }

                    s = sFileContents;
                }
                // This break is reached only after a successful build, because the retry path uses
                // continue and the error paths return.
                break;
            }
            return s;
        }

        /// <summary>
        /// Returns a base64 SQLite file with three lookup lists for the chosen table: Grupos,
        /// Familias and SubFamilias, each holding distinct codes with their descriptions. The table
        /// name selects a fixed query per list, so no filters apply here. Like the other methods,
        /// it reports failures as "exp_" strings and deletes its local file after encoding it.
        /// </summary>
        public string AUtil_OL_PesquisaFiltros(string sqlServer, string dbName, string uid, string pwd, string tabela)
        {
            SqlConnection sqlConn = new SqlConnection(MainMod.ConnStrManual(sqlServer, dbName, uid, pwd));
            try
            {
                sqlConn.Open();
            }
            catch (Exception exc1)
            {
                return string.Format("exp_{0}", exc1.Message);
            }

            string PathFile = "";
            bool LocalFileOk = false;
            string s = "";

            while (!LocalFileOk)
            {
                PathFile = "";
                // "pesq1" is passed to the helper for this file; the code below inserts into
                // Grupos, Familias and SubFamilias, so those tables must exist in it.
                string ConnStr = CriaDBAutil_OL_Tables("pesq1", dbName, uid, ref PathFile);

                if (ConnStr.StartsWith("exp_"))
                {
                    if (ConnStr.ToLower() == "exp_exists")
                    {
                        // As in PesquisaInit, "exp_exists" makes the loop ask the helper for
                        // another file, and PathFile is reset at the top of each pass.
                        continue;
                    }

                    sqlConn.Close();
                    sqlConn.Dispose();
                    return ConnStr;
                }
                else
                {
                    LocalFileOk = true;
                    SqlCommand sqlCmd = new SqlCommand();
                    sqlCmd.Connection = sqlConn;

                    SQLiteConnection sqLiteConn = new SQLiteConnection(ConnStr);

                    try
                    {
                        sqLiteConn.Open();
                    }
                    catch (Exception exc1) { return string.Format("exp_{0}", exc1.Message); }

                    SQLiteCommand sqLiteCmd = new SQLiteCommand();
                    sqLiteCmd.Connection = sqLiteConn;

                    try
                    {
                        sqLiteCmd.CommandText = "PRAGMA journal_mode = OFF";
                        sqLiteCmd.ExecuteNonQuery();
                        sqLiteCmd.CommandText = "PRAGMA synchronous = 0";
                        sqLiteCmd.ExecuteNonQuery();
                    }
                    catch (Exception exc1)
                    {
                        sqLiteCmd.Dispose();
                        sqLiteConn.Close();
                        sqLiteConn.Dispose();
                        sqlCmd.Dispose();
                        sqlConn.Close();
                        sqlConn.Dispose();
                        return string.Format("exp_{0}", exc1.Message);
                    }

                    /* Grupos */
                    sqLiteCmd.CommandText = "Insert into Grupos (Codigo,Descricao) Values (@Codigo,@Descricao)";
                    // Two parameters are bound for the code and description pair, and each loop
                    // reuses them by name.
                    sqLiteCmd.Parameters.Add("@Codigo", DbType.String);
                    sqLiteCmd.Parameters.Add("@Descricao", DbType.String);
                    // The choice of query is case-insensitive on tabela and covers "clientes",
                    // "fornece" and "produtos", each with its own lookup tables. The three
                    // sections below repeat this same choice for families and sub-families.
                    if (tabela.ToLower().Equals("clientes"))
                    {
                        // The inner join keeps only group codes that appear in the entity table
                        // and also exist in the lookup table. Distinct collapses repeats, so a
                        // hundred customers in group "G1" give one row. WITH(NOLOCK) reads without
                        // taking shared locks.
                        sqlCmd.CommandText = "select distinct clientes.Grupo as Codigo, TabGrupoCli.Descricao as Descricao from Clientes with(nolock) inner join TabGrupoCli with(nolock) on TabGrupoCli.Codigo=Clientes.Grupo Order by Clientes.Grupo";
                    }
                    else
                        if (tabela.ToLower().Equals("fornece"))
                        {
                            sqlCmd.CommandText = "select distinct Fornece.Grupo as Codigo, TabGrupoFor.Descricao as Descricao from Fornece with(nolock) inner join TabGrupoFor with(nolock) on TabGrupoFor.Codigo=Fornece.Grupo Order by Fornece.Grupo";
                        }
                        else
                            if (tabela.ToLower().Equals("produtos"))
                            {
                                sqlCmd.CommandText = "select distinct Produtos.Grupo as Codigo, TabGrupoPro.Descricao as Descricao from Produtos with(nolock) inner join TabGrupoPro with(nolock) on TabGrupoPro.Codigo=Produtos.Grupo Order by Produtos.Grupo";
                            }

                    // The rows go straight into the SQLite Grupos table, keeping the SQL Server
                    // order by code.
                    SqlDataReader dr = sqlCmd.ExecuteReader();
                    while (dr.Read())
                    {
                        sqLiteCmd.Parameters["@Codigo"].Value = dr["Codigo"];
                        sqLiteCmd.Parameters["@Descricao"].Value = dr["Descricao"];
                        sqLiteCmd.ExecuteNonQuery();
                    }
                    dr.Close();

                    /* Familias */
                    sqLiteCmd.CommandText = "Insert into Familias (Codigo,Descricao) Values (@Codigo,@Descricao)";
                    // The parameters are bound again for the Familias insert, which follows the
                    // same pattern as Grupos.
                    sqLiteCmd.Parameters.Clear();
                    sqLiteCmd.Parameters.Add("@Codigo", DbType.String);
                    sqLiteCmd.Parameters.Add("@Descricao", DbType.String);
                    // The same three-way choice as for Grupos is made, now joining each entity's
                    // family code to its family lookup table.
                    if (tabela.ToLower().Equals("clientes"))
                    {
                        sqlCmd.CommandText = "select distinct clientes.Familia as Codigo, TabFamCli.Descricao as Descricao from Clientes with(nolock) inner join TabFamCli with(nolock) on TabFamCli.Codigo=Clientes.Familia Order by Clientes.Familia";
                    }
                    else
                        if (tabela.ToLower().Equals("fornece"))
                        {
                            sqlCmd.CommandText = "select distinct Fornece.Familia as Codigo, TabFamFor.Descricao as Descricao from Fornece with(nolock) inner join TabFamFor with(nolock) on TabFamFor.Codigo=Fornece.Familia Order by Fornece.Familia";
                        }
                        else
                            if (tabela.ToLower().Equals("produtos"))
                            {
                                sqlCmd.CommandText = "select distinct Produtos.Familia as Codigo, TabFamPro.Descricao as Descricao from Produtos with(nolock) inner join TabFamPro with(nolock) on TabFamPro.Codigo=Produtos.Familia Order by Produtos.Familia";
                            }

                    // Reusing the SqlCommand needs no parameter reset, because these fixed queries
                    // take no parameters.
                    dr = sqlCmd.ExecuteReader();
                    while (dr.Read())
                    {
                        sqLiteCmd.Parameters["@Codigo"].Value = dr["Codigo"];
                        sqLiteCmd.Parameters["@Descricao"].Value = dr["Descricao"];
                        sqLiteCmd.ExecuteNonQuery();
                    }
                    dr.Close();

                    /* Sub-Familias */
                    sqLiteCmd.CommandText = "Insert into SubFamilias (Codigo,Descricao) Values (@Codigo,@Descricao)";
                    sqLiteCmd.Parameters.Clear();
                    sqLiteCmd.Parameters.Add("@Codigo", DbType.String);
                    sqLiteCmd.Parameters.Add("@Descricao", DbType.String);
                    // Sub-families follow the same pattern, with the same join and distinct rules
                    // applied to the SubFamilia column.
                    if (tabela.ToLower().Equals("clientes"))
                    {
                        sqlCmd.CommandText = "select distinct clientes.SubFamilia as Codigo, TabSubFamCli.Descricao as Descricao from Clientes with(nolock) inner join TabSubFamCli with(nolock) on TabSubFamCli.Codigo=Clientes.SubFamilia Order by Clientes.SubFamilia";
                    }
                    else
                        if (tabela.ToLower().Equals("fornece"))
                        {
                            sqlCmd.CommandText = "select distinct Fornece.SubFamilia as Codigo, TabSubFamFor.Descricao as Descricao from Fornece with(nolock) inner join TabSubFamFor with(nolock) on TabSubFamFor.Codigo=Fornece.SubFamilia Order by Fornece.SubFamilia";
                        }
                        else
                            if (tabela.ToLower().Equals("produtos"))
                            {
                                sqlCmd.CommandText = "select distinct Produtos.SubFamilia as Codigo, TabSubFamPro.Descricao as Descricao from Produtos with(nolock) inner join TabSubFamPro with(nolock) on TabSubFamPro.Codigo=Produtos.SubFamilia Order by Produtos.SubFamilia";
                            }

                    dr = sqlCmd.ExecuteReader();
                    while (dr.Read())
                    {
                        sqLiteCmd.Parameters["@Codigo"].Value = dr["Codigo"];
                        sqLiteCmd.Parameters["@Descricao"].Value = dr["Descricao"];
                        sqLiteCmd.ExecuteNonQuery();
                    }
                    dr.Close();

                    // The cleanup order matches PesquisaInit. SQLite must release the file before
                    // File.Open and File.Delete below.
                    sqlConn.Close();
                    sqlConn.Dispose();
                    sqLiteConn.Close();
                    sqLiteConn.Dispose();

                    /* Lê ficheiro e lança a resposta */
                    string sFileContents = "";
                    // As in PesquisaInit, the whole file is read, base64-encoded and then deleted
                    // on a best-effort basis.
                    FileStream fs = File.Open(PathFile, FileMode.Open);
                    byte[] btFile = new byte[fs.Length];
                    fs.Read(btFile, 0, (int)fs.Length);
                    sFileContents = Convert.ToBase64String(btFile);
                    fs.Close();
                    try
                    {
                        File.Delete(PathFile);
                    }
                    catch (Exception exc1) { }

                    s = sFileContents;
                }
                break;
            }
            return s;
        }

        /// <summary>
        /// Returns a base64 SQLite file whose TabelaResult holds the rows whose description starts
        /// with letra and passes the same optional filters as PesquisaInit. For "clientes", each
        /// row also carries TipoCli, Diversos, Contribuinte and the Movimenta flag of its
        /// situation. Other tables fill those columns with placeholders.
        /// </summary>
        public string AUtil_OL_PesquisaResult(string sqlServer, string dbName, string uid, string pwd, string tabela,
                string letra, string cod, string desc, string gru, string fam, string sub, string contrib)
        {
            SqlConnection sqlConn = new SqlConnection(MainMod.ConnStrManual(sqlServer, dbName, uid, pwd));
            try
            {
                sqlConn.Open();
            }
            catch (Exception exc1)
            {
                return string.Format("exp_{0}", exc1.Message);
            }

            string PathFile = "";
            bool LocalFileOk = false;
            string s = "";

            while (!LocalFileOk)
            {
                PathFile = "";
                // "pesq2" is passed to the helper here; the insert below expects a TabelaResult
                // table with six columns.
                string ConnStr = CriaDBAutil_OL_Tables("pesq2", dbName, uid, ref PathFile);

                if (ConnStr.StartsWith("exp_"))
                {
                    if (ConnStr.ToLower() == "exp_exists")
                    {
                        continue;
                    }

                    sqlConn.Close();
                    sqlConn.Dispose();
                    return ConnStr;
                }
                else
                {
                    LocalFileOk = true;
                    SqlCommand sqlCmd = new SqlCommand();
                    sqlCmd.Connection = sqlConn;

                    SQLiteConnection sqLiteConn = new SQLiteConnection(ConnStr);

                    try
                    {
                        sqLiteConn.Open();
                    }
                    catch (Exception exc1) { return string.Format("exp_{0}", exc1.Message); }

                    SQLiteCommand sqLiteCmd = new SQLiteCommand();
                    sqLiteCmd.Connection = sqLiteConn;

                    try
                    {
                        sqLiteCmd.CommandText = "PRAGMA journal_mode = OFF";
                        sqLiteCmd.ExecuteNonQuery();
                        sqLiteCmd.CommandText = "PRAGMA synchronous = 0";
                        sqLiteCmd.ExecuteNonQuery();
                    }
                    catch (Exception exc1)
                    {
                        sqLiteCmd.Dispose();
                        sqLiteConn.Close();
                        sqLiteConn.Dispose();
                        sqlCmd.Dispose();
                        sqlConn.Close();
                        sqlConn.Dispose();
                        return string.Format("exp_{0}", exc1.Message);
                    }

                    // One insert is prepared with all six columns, so both branches write the same
                    // row shape. Diversos and Movimenta are bound as Int32 and the rest as
                    // strings.
                    sqLiteCmd.CommandText = "Insert into TabelaResult (Codigo,Descricao,TipoCli,Diversos,Contribuinte,Movimenta) Values (@Codigo,@Descricao,@TipoCli,@Diversos,@Contribuinte,@Movimenta)";
                    sqLiteCmd.Parameters.Add("@Codigo", DbType.String);
                    sqLiteCmd.Parameters.Add("@Descricao", DbType.String);
                    sqLiteCmd.Parameters.Add("@TipoCli", DbType.String);
                    sqLiteCmd.Parameters.Add("@Diversos", DbType.Int32);
                    sqLiteCmd.Parameters.Add("@Contribuinte", DbType.String);
                    sqLiteCmd.Parameters.Add("@Movimenta", DbType.Int32);

                    // The prefix is always a parameter; only its length is placed into the SQL
                    // text.
                    sqlCmd.Parameters.Add("@letra", SqlDbType.VarChar).Value = letra;
                    StringBuilder stb1 = new StringBuilder();
                    if (tabela.ToUpper()=="CLIENTES")
                    {
                        // The substring length comes from the trimmed prefix, so letra "AB" gives
                        // substring(descricao,1,2)=@letra and matches "ABEL" but not "ALBA". The
                        // left outer join keeps customers with no matching TabSituacao row; for
                        // them Movimenta reads as null. The filter columns are qualified with
                        // Clientes because TabSituacao also has a codigo column.
                        stb1.AppendFormat("select Clientes.codigo,Clientes.descricao,Clientes.TipoCli,Clientes.Diversos,Clientes.Contribuinte, TabSituacao.Movimenta from {0} left outer join TabSituacao on TabSituacao.codigo=Clientes.Situacao Where substring(Clientes.descricao,1,{1})=@letra ", QuotedTableName(tabela),letra.Trim().Length);
                        if (cod.Trim().Length > 0)
                        {
                            stb1.Append(" and Clientes.Codigo Like @Codigo ");
                            sqlCmd.Parameters.Add("@Codigo", SqlDbType.VarChar).Value = String.Format("%{0}%", cod);
                        }
                        if (desc.Trim().Length > 0)
                        {
                            stb1.Append(" and Clientes.Descricao Like @Descricao ");
                            sqlCmd.Parameters.Add("@Descricao", SqlDbType.VarChar).Value = String.Format("%{0}%", desc);
                        }
                        if (gru.Trim().Length > 0)
                        {
                            stb1.Append(" and Clientes.Grupo=@Grupo ");
                            sqlCmd.Parameters.Add("@Grupo", SqlDbType.VarChar).Value = gru;
                        }
                        if (fam.Trim().Length > 0)
                        {
                            stb1.Append(" and Clientes.Familia=@Familia ");
                            sqlCmd.Parameters.Add("@Familia", SqlDbType.VarChar).Value = fam;
                        }
                        if (sub.Trim().Length > 0)
                        {
                            stb1.Append(" and Clientes.SubFamilia=@SubFamilia ");
                            sqlCmd.Parameters.Add("@SubFamilia", SqlDbType.VarChar).Value = sub;
                        }
                    }
                    else
                    {
                        // For tables other than Clientes, only code and description are selected,
                        // with the same prefix rule and unqualified filter columns.
                        stb1.AppendFormat("select codigo,descricao from {0} Where substring(descricao,1,{1})=@letra ", QuotedTableName(tabela), letra.Trim().Length);
                        if (cod.Trim().Length > 0)
                        {
                            stb1.Append(" and Codigo Like @Codigo ");
                            sqlCmd.Parameters.Add("@Codigo", SqlDbType.VarChar).Value = String.Format("%{0}%", cod);
                        }
                        if (desc.Trim().Length > 0)
                        {
                            stb1.Append(" and Descricao Like @Descricao ");
                            sqlCmd.Parameters.Add("@Descricao", SqlDbType.VarChar).Value = String.Format("%{0}%", desc);
                        }
                        if (gru.Trim().Length > 0)
                        {
                            stb1.Append(" and Grupo=@Grupo ");
                            sqlCmd.Parameters.Add("@Grupo", SqlDbType.VarChar).Value = gru;
                        }
                        if (fam.Trim().Length > 0)
                        {
                            stb1.Append(" and Familia=@Familia ");
                            sqlCmd.Parameters.Add("@Familia", SqlDbType.VarChar).Value = fam;
                        }
                        if (sub.Trim().Length > 0)
                        {
                            stb1.Append(" and SubFamilia=@SubFamilia ");
                            sqlCmd.Parameters.Add("@SubFamilia", SqlDbType.VarChar).Value = sub;
                        }
                    }

                    // The contributor filter is appended after either branch. Its unqualified
                    // Contribuinte column therefore applies to whichever table was queried.
                    if (contrib.Trim().Length > 0)
                    {
                        stb1.Append(" and Contribuinte Like @Contribuinte ");
                        sqlCmd.Parameters.Add("@Contribuinte", SqlDbType.VarChar).Value = String.Format("%{0}%", contrib);
                    }
                    // The sort column is qualified only for Clientes, where the join would
                    // otherwise make Codigo ambiguous.
                    if (tabela.ToUpper()=="CLIENTES")
                    {
                        stb1.Append(" Order By Clientes.Codigo ");
                    }
                    else
                    {
                        stb1.Append(" Order By Codigo ");
                    }
                    sqlCmd.CommandText = stb1.ToString();

                    SqlDataReader dr = sqlCmd.ExecuteReader();
                    while (dr.Read())
                    {
                        sqLiteCmd.Parameters["@Codigo"].Value = dr["Codigo"];
                        sqLiteCmd.Parameters["@Descricao"].Value = dr["Descricao"];
                        // The extra columns are read from the reader only for Clientes, because
                        // the other query does not select them.
                        if (tabela.ToUpper()=="CLIENTES")
                        {
                            sqLiteCmd.Parameters["@TipoCli"].Value = dr["TipoCli"];
                            sqLiteCmd.Parameters["@Diversos"].Value = dr["Diversos"];
                            sqLiteCmd.Parameters["@Contribuinte"].Value = dr["Contribuinte"];
                            sqLiteCmd.Parameters["@Movimenta"].Value = dr["Movimenta"];
                        }
                        else
                        {
                            // Non-customer rows get an empty TipoCli and Contribuinte and a
                            // Diversos of 0. @Movimenta is not reassigned in this branch.
                            sqLiteCmd.Parameters["@TipoCli"].Value = "";
                            sqLiteCmd.Parameters["@Diversos"].Value = 0;
                            sqLiteCmd.Parameters["@Contribuinte"].Value = "";
                        }
                        sqLiteCmd.ExecuteNonQuery();
                    }
                    dr.Close();

                    sqlConn.Close();
                    sqlConn.Dispose();
                    sqLiteConn.Close();
                    sqLiteConn.Dispose();

                    /* Lê ficheiro e lança a resposta */
                    string sFileContents = "";
                    // Encoding and deleting the file follow the same steps as in the other two
                    // methods.
                    FileStream fs = File.Open(PathFile, FileMode.Open);
                    byte[] btFile = new byte[fs.Length];
                    fs.Read(btFile, 0, (int)fs.Length);
                    sFileContents = Convert.ToBase64String(btFile);
                    fs.Close();
                    try
                    {
                        File.Delete(PathFile);
                    }
                    catch (Exception exc1) { }

                    s = sFileContents;
                }
                break;
            }
            return s;
        }

        /// <summary>
        /// Wraps each dot-separated part of a table name in square brackets so it can be placed
        /// into SQL text as an identifier. Null or empty input is returned as it is.
        /// </summary>
        private static string QuotedTableName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            // Splitting on dots keeps schema-qualified names working, so "dbo.Clientes" becomes
            // "[dbo].[Clientes]".
            string[] parts = name.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                // Any brackets the caller already added are removed first, so "[dbo].[Clientes]"
                // comes out unchanged rather than double-wrapped.
                string part = parts[i].Trim().TrimStart('[').TrimEnd(']');
                // A closing bracket inside a name is doubled, following the T-SQL escape rule, so
                // "my]tab" becomes "[my]]tab]" and cannot end the identifier early.
                parts[i] = "[" + part.Replace("]", "]]") + "]";
            }
            return string.Join(".", parts);
        }
        #endregion
    }
}
