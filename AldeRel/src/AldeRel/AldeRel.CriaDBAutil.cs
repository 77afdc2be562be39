/*
 * Builds a new SQLite database file in the server base folder for one db and uid pair, creates 26
 * tables with their indexes, and returns either a connection string for the file or an error text
 * that starts with "exp_". The method first makes a file name stamped with the current time and
 * stops if that name, or the same name ending in ".db3", is already on disk. It then creates the
 * file, opens one connection with journaling and synchronous writes turned off, and runs every
 * CREATE statement in turn through a single reused command object. For most tables a
 * SQLiteException closes the connection and returns the message at once. Four tables
 * (TransferenciasArmazens, ProdutosInventarioTabelas, Fornecedores, Clientes) instead ignore the
 * error and carry on. Once the existence check passes, the ref parameter holds the file path,
 * whatever happens after that.
 */
using System;
using System.Linq;
using System.Text;

namespace AldeRel
{
    public partial class AldeRel : EN_IAndroidImport
    {
        /// <summary>
        /// The result is the connection string on success or an "exp_"-prefixed message on failure,
        /// so callers can tell the two apart by testing for that prefix. filecreated is only
        /// written after the existence check, so on "exp_exists" it keeps the value the caller
        /// passed in.
        /// </summary>
        private string CriaDBAutil(string db, string uid, ref string filecreated)
        {
            // The base path becomes the folder part of the new file's name. No separator is
            // trimmed, so a base path that already ends in a backslash produces two backslashes in
            // a row.
            string inipath = MainMod.GetServerBasePath();
            // Placeholders are base folder, db, uid and timestamp, joined with a backslash and
            // underscores. The trailing "___" after ".db3" is part of the name the file is created
            // under.
            const string filepathname = @"{0}\{1}_{2}_{3}.db3___";
            // The timestamp only goes down to whole seconds. Example: base "C:\base", db "main",
            // uid "u1" gives "C:\base\main_u1_<yyyy_MM_dd_HH_mm_ss>.db3___". Two calls for the
            // same db and uid within the same second therefore build the same name, and the second
            // call stops at the check below.
            string createf = string.Format(filepathname, inipath, db, uid, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));

            // The second test drops the last three characters, turning "...db3___" into "...db3",
            // so a file under either form of the name blocks the build. The formatted name always
            // contains ".db3___", so it is longer than three characters and the Substring call has
            // enough to cut.
            if (System.IO.File.Exists(createf) || System.IO.File.Exists(createf.Substring(0, createf.Length - 3)))
            {
                MainMod.Espera(1000);
                // This value carries the same "exp_" prefix as the SQLite error results, so a
                // single prefix test on the caller's side covers this case too.
                return "exp_exists";
            }

            // Set before the file exists on disk. Any later "exp_" return, or an exception thrown
            // by CreateFile or Open, leaves the caller's variable naming this path, so the caller
            // can find a partly built file.
            filecreated = createf;

            const string strcon = @"Data Source={0};";
            // The path goes into the string unquoted. This same string is what the method returns
            // on success, so the caller reconnects with exactly the data source used here.
            string constr = string.Format(strcon, createf);
            // Creates the file empty at the path before any connection opens it. The tables below
            // are then written into this file.
            System.Data.SQLite.SQLiteConnection.CreateFile(createf);

            System.Data.SQLite.SQLiteConnection con = new System.Data.SQLite.SQLiteConnection(constr);
            con.Open();
            // This one command object runs every statement in the method. Only its CommandText is
            // replaced between steps, so a catch block needs to dispose only this command and the
            // connection.
            System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(con);
            // With no rollback journal, a statement that fails partway cannot be rolled back. This
            // setting belongs to this connection only, so a connection the caller opens later
            // starts with SQLite's default journal mode.
            cmd.CommandText = "PRAGMA journal_mode = OFF";
            cmd.ExecuteNonQuery();
            // Writes are handed to the operating system without waiting for them to reach disk,
            // which makes the many CREATE statements faster. A power loss or crash during the
            // build can leave the file unusable, and the caller still gets the path through
            // filecreated.
            cmd.CommandText = "PRAGMA synchronous = 0";
            cmd.ExecuteNonQuery();
            System.Text.StringBuilder strQuery = new System.Text.StringBuilder();

            //ParamGeral
            strQuery = new System.Text.StringBuilder();
            // First of the tables. Each table below is a separate CREATE statement built up column
            // by column in a fresh StringBuilder. A strict failure at any table leaves all earlier
            // tables in the file and skips all later ones.
            strQuery.Append("Create Table ParamGeral (");
            // Every table starts with this column. As INTEGER PRIMARY KEY it is the rowid itself,
            // and AUTOINCREMENT makes SQLite keep the highest id ever used in sqlite_sequence, so
            // ids freed by deleted rows are never handed out again. The first insert gets 1.
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(", ZerarProduto integer");
            strQuery.Append(", CasaDec integer");
            strQuery.Append(", CasaDecPreco integer");
            strQuery.Append(", CasaDecQuant integer");
            // NOCASE folds only ASCII letters when comparing, sorting and indexing. "loja" equals
            // "LOJA", but accented letters such as "É" and "é" still compare as different.
            strQuery.Append(", NomeEmpresa text null COLLATE NOCASE");
            strQuery.Append(", ContribuinteEmpresa text null COLLATE NOCASE");
            strQuery.Append(", NomeEstacao text null COLLATE NOCASE");
            strQuery.Append(", NomeSexo text null COLLATE NOCASE");
            strQuery.Append(", NomeReferencia text null COLLATE NOCASE");
            strQuery.Append(", NomeModelo text null COLLATE NOCASE");
            strQuery.Append(", NomeCor text null COLLATE NOCASE");
            strQuery.Append(", NomeTamanho text null COLLATE NOCASE");
            strQuery.Append(", NomeComprimento text null COLLATE NOCASE");
            strQuery.Append(", Comando text null COLLATE NOCASE");
            // Columns declared "integer" get INTEGER affinity. Text such as "1" written to them is
            // stored as the number 1, so comparisons against numbers behave as numeric.
            strQuery.Append(", MaquinaObrigatorio integer");
            strQuery.Append(", SeccaoObrigatorio integer");
            strQuery.Append(", ControlaDevol integer");
            strQuery.Append(", ProdutoDiversos1 text null COLLATE NOCASE");
            strQuery.Append(", ProdutoDiversos2 text null COLLATE NOCASE");
            strQuery.Append(", ProdutoRequisitado1 text null COLLATE NOCASE");
            strQuery.Append(", ProdutoRequisitado2 text null COLLATE NOCASE");
            strQuery.Append(")");
            // Strict pattern, used for 22 of the 26 tables: the CREATE TABLE and its index
            // statements share one try block. The first SQLiteException ends the whole method with
            // an "exp_" message.
            try
            {
                cmd.CommandText = strQuery.ToString();
                cmd.ExecuteNonQuery();
                // If this index fails after the table was created, the table stays in the file
                // even though the method returns an error, because the statements are not wrapped
                // in a transaction.
                cmd.CommandText = "CREATE UNIQUE INDEX ParamGeral0 ON ParamGeral (NumRegisto)";
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                // Cleanup order is command, then close, then dispose the connection. The file on
                // disk is neither deleted nor renamed, so it keeps whatever tables were created up
                // to this point.
                cmd.Dispose();
                con.Close();
                con.Dispose();
                // The caller receives "exp_" followed by SQLite's own message text, for example
                // "exp_" plus a note that a table already exists. No further tables are attempted.
                return string.Format("exp_{0}", ex.Message);
            }

            //UtilConfGeral
            strQuery = new System.Text.StringBuilder();
            // Per-user settings table. Most columns are text with NOCASE; AltArmazem is the only
            // integer column.
            strQuery.Append("Create Table UtilConfGeral (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(", Utilizador text null COLLATE NOCASE");
            strQuery.Append(", Login text null COLLATE NOCASE");
            strQuery.Append(", Password text null COLLATE NOCASE");
            // "integer null" here and "integer" elsewhere behave the same way: both allow NULL,
            // because only NOT NULL would forbid it.
            strQuery.Append(", AltArmazem integer null ");
            strQuery.Append(", ArmazemOrigem text null COLLATE NOCASE");
            strQuery.Append(", ArmazemDestino text null COLLATE NOCASE");
            strQuery.Append(", Vendedor text null COLLATE NOCASE");
            strQuery.Append(", LastArmazemOrigem text null COLLATE NOCASE");
            strQuery.Append(", LastArmazemDestino text null COLLATE NOCASE");
            strQuery.Append(")");
            try
            {
                cmd.CommandText = strQuery.ToString();
                cmd.ExecuteNonQuery();
                // The unique index takes the column's NOCASE collation, so inserting "ana" after
                // "Ana" fails with a constraint error. Several rows with a NULL Utilizador are
                // still allowed, because SQLite treats NULLs as distinct in unique indexes.
                cmd.CommandText = "CREATE UNIQUE INDEX UtilConfGeral0 ON UtilConfGeral (Utilizador)";
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                cmd.Dispose();
                con.Close();
                con.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }

            //DocFor
            strQuery = new System.Text.StringBuilder();
            // DocFor and DocCli have the same column list except that DocFor has Fornecedor and
            // Fornece where DocCli has Cliente and Fornecedor. Code that writes to both must
            // follow those names.
            strQuery.Append("Create Table DocFor (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(", Utilizador text null COLLATE NOCASE");
            strQuery.Append(", Vendedor text null COLLATE NOCASE");
            strQuery.Append(", Fornecedor text null COLLATE NOCASE");
            strQuery.Append(", Tipo text null COLLATE NOCASE");
            strQuery.Append(", Armazem text null COLLATE NOCASE");
            strQuery.Append(", Localizacao text null COLLATE NOCASE");
            strQuery.Append(", Produto text null COLLATE NOCASE");
            strQuery.Append(", Descricao text null COLLATE NOCASE");
            // The declared type "real" gives REAL affinity, so numeric text like "2.5" is stored
            // as a float. The NOCASE collation only comes into play for values that stay text.
            strQuery.Append(", Quantidade real null COLLATE NOCASE");
            strQuery.Append(", LoteC text null COLLATE NOCASE");
            strQuery.Append(", LoteD text null COLLATE NOCASE");
            // Lot dates are stored as text and compared character by character. Range checks or
            // ordering on them give date order only when every value uses the same fixed-width
            // year-first layout.
            strQuery.Append(", LoteDataFabrico text null COLLATE NOCASE");
            strQuery.Append(", LoteDataValidade text null COLLATE NOCASE");
            strQuery.Append(", EstacaoC text null COLLATE NOCASE");
            strQuery.Append(", EstacaoD text null COLLATE NOCASE");
            strQuery.Append(", SexoC text null COLLATE NOCASE");
            strQuery.Append(", SexoD text null COLLATE NOCASE");
            strQuery.Append(", ReferenciaC text null COLLATE NOCASE");
            strQuery.Append(", ReferenciaD text null COLLATE NOCASE");
            strQuery.Append(", ModeloC text null COLLATE NOCASE");
            strQuery.Append(", ModeloD text null COLLATE NOCASE");
            strQuery.Append(", CorC text null COLLATE NOCASE");
            strQuery.Append(", CorD text null COLLATE NOCASE");
            strQuery.Append(", TamanhoC text null COLLATE NOCASE");
            strQuery.Append(", TamanhoD text null COLLATE NOCASE");
            strQuery.Append(", ComprimentoC text null COLLATE NOCASE");
            strQuery.Append(", ComprimentoD text null COLLATE NOCASE");
            strQuery.Append(", Fornece text null COLLATE NOCASE");
            strQuery.Append(", Identifica text null COLLATE NOCASE");
            // Only integer column in this table. Like every column here it has no default value,
            // so it stays NULL unless the insert supplies it.
            strQuery.Append(", Enviado integer null");
            strQuery.Append(")");
            try
            {
                cmd.CommandText = strQuery.ToString();
                cmd.ExecuteNonQuery();
                // A non-unique composite index. It serves lookups on Tipo alone or on Tipo
                // together with Fornecedor. A search on Fornecedor alone cannot use it, because
                // Fornecedor is not the leading column.
                cmd.CommandText = "CREATE INDEX DocFor0 ON DocFor (Tipo,Fornecedor)";
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                cmd.Dispose();
                con.Close();
                con.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }

            //DocCli
            strQuery = new System.Text.StringBuilder();
            // Client counterpart of DocFor, built with the same strict error handling.
            strQuery.Append("Create Table DocCli (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(", Utilizador text null COLLATE NOCASE");
            strQuery.Append(", Vendedor text null COLLATE NOCASE");
            strQuery.Append(", Cliente text null COLLATE NOCASE");
            strQuery.Append(", Tipo text null COLLATE NOCASE");
            strQuery.Append(", Armazem text null COLLATE NOCASE");
            strQuery.Append(", Localizacao text null COLLATE NOCASE");
            strQuery.Append(", Produto text null COLLATE NOCASE");
            strQuery.Append(", Descricao text null COLLATE NOCASE");
            strQuery.Append(", Quantidade real null COLLATE NOCASE");
            strQuery.Append(", LoteC text null COLLATE NOCASE");
            strQuery.Append(", LoteD text null COLLATE NOCASE");
            strQuery.Append(", LoteDataFabrico text null COLLATE NOCASE");
            strQuery.Append(", LoteDataValidade text null COLLATE NOCASE");
            strQuery.Append(", EstacaoC text null COLLATE NOCASE");
            strQuery.Append(", EstacaoD text null COLLATE NOCASE");
            strQuery.Append(", SexoC text null COLLATE NOCASE");
            strQuery.Append(", SexoD text null COLLATE NOCASE");
            strQuery.Append(", ReferenciaC text null COLLATE NOCASE");
            strQuery.Append(", ReferenciaD text null COLLATE NOCASE");
            strQuery.Append(", ModeloC text null COLLATE NOCASE");
            strQuery.Append(", ModeloD text null COLLATE NOCASE");
            strQuery.Append(", CorC text null COLLATE NOCASE");
            strQuery.Append(", CorD text null COLLATE NOCASE");
            strQuery.Append(", TamanhoC text null COLLATE NOCASE");
            strQuery.Append(", TamanhoD text null COLLATE NOCASE");
            strQuery.Append(", ComprimentoC text null COLLATE NOCASE");
            strQuery.Append(", ComprimentoD text null COLLATE NOCASE");
            strQuery.Append(", Fornecedor text null COLLATE NOCASE");
            strQuery.Append(", Identifica text null COLLATE NOCASE");
            strQuery.Append(", Enviado integer null");
            strQuery.Append(")");
            try
            {
                cmd.CommandText = strQuery.ToString();
                cmd.ExecuteNonQuery();
                // Same leading-column rule as DocFor0, with Cliente in second place. Index names
                // must be unique across the whole database, not per table, which is why each
                // table's indexes carry the table name.
                cmd.CommandText = "CREATE INDEX DocCli0 ON DocCli (Tipo,Cliente)";
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                cmd.Dispose();
                con.Close();
                con.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }

            //TransferenciasArmazens
            strQuery = new System.Text.StringBuilder();
            // First lenient table: each statement has its own try with an empty catch. If the
            // CREATE TABLE fails, the index below fails too and that error is also ignored, and
            // the method still moves on to the next table.
            strQuery.Append("create table TransferenciasArmazens (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            // Declared "integer" so the column has INTEGER affinity; the NOCASE collation only
            // matters for values stored as text.
            strQuery.Append(",TipoOpcao integer null COLLATE NOCASE");
            strQuery.Append(",Produto text null COLLATE NOCASE");
            strQuery.Append(",IvaTabVenda text null COLLATE NOCASE");
            strQuery.Append(",IvaTabCompra text null COLLATE NOCASE");
            strQuery.Append(",ArmOri text null COLLATE NOCASE");
            strQuery.Append(",ArmDest text null COLLATE NOCASE");
            strQuery.Append(",Observacoes text null COLLATE NOCASE");
            strQuery.Append(",Vendedor text null COLLATE NOCASE");
            strQuery.Append(",LocalizacaoOrigem text null COLLATE NOCASE");
            strQuery.Append(",LocalizacaoDestino text null COLLATE NOCASE");
            strQuery.Append(",Lote text null COLLATE NOCASE");
            strQuery.Append(",Estacao text null COLLATE NOCASE");
            strQuery.Append(",Sexo text null COLLATE NOCASE");
            strQuery.Append(",Referencia text null COLLATE NOCASE");
            strQuery.Append(",Modelo text null COLLATE NOCASE");
            strQuery.Append(",Cor text null COLLATE NOCASE");
            strQuery.Append(",Tamanho text null COLLATE NOCASE");
            strQuery.Append(",Comprimento text null COLLATE NOCASE");
            strQuery.Append(",Fornecedor text null COLLATE NOCASE");
            strQuery.Append(",Quantidade real null ");
            strQuery.Append(",DataSys text null COLLATE NOCASE");
            strQuery.Append(",Utilizador text null COLLATE NOCASE");
            strQuery.Append(",Identifica text null COLLATE NOCASE");
            // Integer column placed after the text columns. It takes part in no index.
            strQuery.Append(",NumRegistoPI integer null ");
            strQuery.Append(")");
            // Here CommandText is set before the try, unlike in the strict blocks, so only
            // ExecuteNonQuery can raise the exception being caught.
            cmd.CommandText = strQuery.ToString();
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
            }

            strQuery = new System.Text.StringBuilder();
            // Three-column index following the leading-column rule: it serves TipoOpcao alone,
            // TipoOpcao with Produto, or all three together, but not Produto or ArmOri on their
            // own.
            strQuery.Append("CREATE INDEX idx_TransferenciasArmazens0 ON TransferenciasArmazens (TipoOpcao, Produto, ArmOri)");
            cmd.CommandText = strQuery.ToString();
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
            }

            //ProdutosInventarioTabelas
            strQuery = new System.Text.StringBuilder();
            // Lenient table with two indexes. Each of the three statements is tried on its own, so
            // a failure in one does not stop the others from being attempted.
            strQuery.Append("create table ProdutosInventarioTabelas (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(",Tabela text null COLLATE NOCASE");
            strQuery.Append(",Codigo text null COLLATE NOCASE");
            strQuery.Append(",Descricao text null COLLATE NOCASE");
            strQuery.Append(")");
            cmd.CommandText = strQuery.ToString();
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
            }

            strQuery = new System.Text.StringBuilder();
            // Lookups by Tabela alone, or by Tabela and Codigo, can use this index.
            strQuery.Append("CREATE INDEX idx_ProdutosInventarioTabelas0 ON ProdutosInventarioTabelas (Tabela, Codigo)");
            cmd.CommandText = strQuery.ToString();
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
            }

            strQuery = new System.Text.StringBuilder();
            // "descricao" is written in lower case but matches the Descricao column, because
            // SQLite identifiers are not case-sensitive. Together with
            // idx_ProdutosInventarioTabelas0, it covers both Tabela+Codigo and Tabela+Descricao
            // lookups.
            strQuery.Append("CREATE INDEX idx_ProdutosInventarioTabelas1 ON ProdutosInventarioTabelas (Tabela,descricao)");
            cmd.CommandText = strQuery.ToString();
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
            }

            //ProdutosCodigosBarras
            strQuery = new System.Text.StringBuilder();
            // Back to strict handling. A failure here returns an error even though the lenient
            // tables before it never do.
            strQuery.Append("Create Table ProdutosCodigosBarras (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(", ProdutoBase text null COLLATE NOCASE");
            strQuery.Append(", CodigoBarras text null COLLATE NOCASE");
            strQuery.Append(", Observacao text null COLLATE NOCASE");
            strQuery.Append(")");
            try
            {
                cmd.CommandText = strQuery.ToString();
                cmd.ExecuteNonQuery();
                // Non-unique, so the same CodigoBarras value may appear on several rows. Lookups
                // by that code use the index with NOCASE matching.
                cmd.CommandText = "CREATE INDEX ProdutosCodigosBarras0 ON ProdutosCodigosBarras (CodigoBarras)";
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                cmd.Dispose();
                con.Close();
                con.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }

            //TabTipoMov
            strQuery = new System.Text.StringBuilder();
            // Has no index of its own, so searches on Codigo or any other column read the whole
            // table. Only NumRegisto lookups use the primary key.
            strQuery.Append("Create Table TabTipoMov (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(", Codigo text null COLLATE NOCASE");
            strQuery.Append(", Descricao text null COLLATE NOCASE");
            strQuery.Append(", Modulo text null COLLATE NOCASE");
            strQuery.Append(", AfectaCli text null COLLATE NOCASE");
            strQuery.Append(", AfectaFor text null COLLATE NOCASE");
            strQuery.Append(", AfectaStk text null COLLATE NOCASE");
            strQuery.Append(", GuiaTransp integer null ");
            strQuery.Append(", ControloHash integer null ");
            strQuery.Append(")");
            try
            {
                // A single statement in this try, so a failure here can only come from the CREATE
                // TABLE itself.
                cmd.CommandText = strQuery.ToString();
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                cmd.Dispose();
                con.Close();
                con.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }

            //TabLotes
            strQuery = new System.Text.StringBuilder();
            // Like TabTipoMov, this table has no extra index, so filtering by Codigo or Produto
            // scans every row.
            strQuery.Append("Create Table TabLotes (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(", Codigo text null COLLATE NOCASE");
            strQuery.Append(", Descricao text null COLLATE NOCASE");
            strQuery.Append(", DataValidade text null COLLATE NOCASE");
            strQuery.Append(", DataFabrico text null COLLATE NOCASE");
            strQuery.Append(", Observa text null COLLATE NOCASE");
            strQuery.Append(", Produto text null COLLATE NOCASE");
            strQuery.Append(")");
            try
            {
                cmd.CommandText = strQuery.ToString();
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                cmd.Dispose();
                con.Close();
                con.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }

            //Localizacoes
            strQuery = new System.Text.StringBuilder();
            // Code and description pair with no index beyond the primary key.
            strQuery.Append("Create Table Localizacoes (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(", Codigo text null COLLATE NOCASE");
            strQuery.Append(", Descricao text null COLLATE NOCASE");
            strQuery.Append(")");
            try
            {
                cmd.CommandText = strQuery.ToString();
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                cmd.Dispose();
                con.Close();
                con.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }

            //ProdutosInventario
            strQuery = new System.Text.StringBuilder();
            // Widest product-side table, with five single-column indexes added below. Each of them
            // adds work to every insert and update on this table.
            strQuery.Append("Create Table ProdutosInventario (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(", Codigo text null COLLATE NOCASE");
            strQuery.Append(", CodigoBarras text null COLLATE NOCASE");
            strQuery.Append(", IvaTabVenda text null COLLATE NOCASE");
            strQuery.Append(", IvaTabCompra text null COLLATE NOCASE");
            strQuery.Append(", Descricao text null COLLATE NOCASE");
            strQuery.Append(", TipoProduto text null COLLATE NOCASE");
            strQuery.Append(", Grupo text null COLLATE NOCASE");
            strQuery.Append(", Familia text null COLLATE NOCASE");
            strQuery.Append(", Subfamilia text null COLLATE NOCASE");
            strQuery.Append(", Armazem text null COLLATE NOCASE");
            strQuery.Append(", Localizacao text null COLLATE NOCASE");
            strQuery.Append(", Lote text null COLLATE NOCASE");
            strQuery.Append(", Estacao text null COLLATE NOCASE");
            strQuery.Append(", Sexo text null COLLATE NOCASE");
            strQuery.Append(", Referencia text null COLLATE NOCASE");
            strQuery.Append(", Modelo text null COLLATE NOCASE");
            strQuery.Append(", Cor text null COLLATE NOCASE");
            strQuery.Append(", Tamanho text null COLLATE NOCASE");
            strQuery.Append(", Comprimento text null COLLATE NOCASE");
            strQuery.Append(", Fornecedor text null COLLATE NOCASE");
            // Quantidade and Existencia have REAL affinity, so numeric text is stored as floating
            // point and compared numerically.
            strQuery.Append(", Quantidade real null ");
            strQuery.Append(", Existencia real null ");
            // Inventariado, CtrlExist and OutUnidades have INTEGER affinity. The column
            // OutUnidades shares its name with the OutUnidades table created later, which SQLite
            // allows because table and column names live in separate namespaces.
            strQuery.Append(", Inventariado integer null ");
            strQuery.Append(", CtrlExist integer null ");
            strQuery.Append(", OutUnidades integer NULL");
            strQuery.Append(", OutUniCod text null COLLATE NOCASE");
            strQuery.Append(", Identifica text null COLLATE NOCASE");
            strQuery.Append(", DataSys text null COLLATE NOCASE");
            strQuery.Append(")");
            try
            {
                cmd.CommandText = strQuery.ToString();
                cmd.ExecuteNonQuery();
                // All five indexes run inside the same try. If, say, the third one fails, the
                // first two stay in place, the last two are never created, and the method returns
                // an "exp_" message.
                cmd.CommandText = "CREATE INDEX ProdutosInventario0 ON ProdutosInventario (Codigo)";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE INDEX ProdutosInventario1 ON ProdutosInventario (Armazem)";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE INDEX ProdutosInventario2 ON ProdutosInventario (Grupo)";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE INDEX ProdutosInventario3 ON ProdutosInventario (Familia)";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE INDEX ProdutosInventario4 ON ProdutosInventario (Subfamilia)";
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                cmd.Dispose();
                con.Close();
                con.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }

            //Fornecedores
            strQuery = new System.Text.StringBuilder();
            // Lenient table again: the create and both indexes each have their own try with an
            // empty catch.
            strQuery.Append("create table Fornecedores (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(",Codigo text null COLLATE NOCASE");
            strQuery.Append(",Descricao text null COLLATE NOCASE");
            strQuery.Append(",Grupo text null COLLATE NOCASE");
            strQuery.Append(",Familia text null COLLATE NOCASE");
            strQuery.Append(",SubFamilia text null COLLATE NOCASE");
            // Only integer column in this table; the rest are NOCASE text.
            strQuery.Append(",ParaCriar integer null");
            strQuery.Append(")");
            cmd.CommandText = strQuery.ToString();
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
            }

            // Unlike Produtos0 and Armazens0, this Codigo index is not unique, so two suppliers
            // with the same code can both be inserted.
            strQuery = new System.Text.StringBuilder();
            strQuery.Append("CREATE INDEX idx_Fornecedores0 ON Fornecedores (Codigo)");
            cmd.CommandText = strQuery.ToString();
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
            }

            strQuery = new System.Text.StringBuilder();
            strQuery.Append("CREATE INDEX idx_Fornecedores1 ON Fornecedores (Descricao)");
            cmd.CommandText = strQuery.ToString();
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
            }

            //Clientes
            strQuery = new System.Text.StringBuilder();
            // Lenient table: its first six columns after NumRegisto match Fornecedores, followed
            // by four more columns.
            strQuery.Append("create table Clientes (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(",Codigo text null COLLATE NOCASE");
            strQuery.Append(",Descricao text null COLLATE NOCASE");
            strQuery.Append(",Grupo text null COLLATE NOCASE");
            strQuery.Append(",Familia text null COLLATE NOCASE");
            strQuery.Append(",SubFamilia text null COLLATE NOCASE");
            strQuery.Append(",ParaCriar integer null");
            strQuery.Append(",Diversos integer null");
            strQuery.Append(",Movimenta integer null");
            strQuery.Append(",TipoCli text null COLLATE NOCASE");
            strQuery.Append(",Contribuinte text null COLLATE NOCASE");
            strQuery.Append(")");
            cmd.CommandText = strQuery.ToString();
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
            }

            strQuery = new System.Text.StringBuilder();
            // Non-unique, so repeated client codes are accepted, in the same way as in
            // Fornecedores.
            strQuery.Append("CREATE INDEX idx_Clientes0 ON Clientes (Codigo)");
            cmd.CommandText = strQuery.ToString();
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
            }

            strQuery = new System.Text.StringBuilder();
            strQuery.Append("CREATE INDEX idx_Clientes1 ON Clientes (Descricao)");
            cmd.CommandText = strQuery.ToString();
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
            }

            //Produtos
            strQuery = new System.Text.StringBuilder();
            // Strict table whose Codigo is made unique by the index created below.
            strQuery.Append("Create Table Produtos (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(", Codigo text null COLLATE NOCASE");
            strQuery.Append(", Descricao text null COLLATE NOCASE");
            strQuery.Append(", Situacao text null COLLATE NOCASE");
            strQuery.Append(", Grupo text null COLLATE NOCASE");
            strQuery.Append(", Familia text null COLLATE NOCASE");
            strQuery.Append(", SubFamilia text null COLLATE NOCASE");
            strQuery.Append(", UnidadeCompra text null COLLATE NOCASE");
            strQuery.Append(", UnidadeVenda text null COLLATE NOCASE");
            // Seven parallel price columns with REAL affinity. They hold floating-point numbers,
            // so stored values are not exact decimals.
            strQuery.Append(", PrecoVenda1 real NULL");
            strQuery.Append(", PrecoVenda2 real NULL");
            strQuery.Append(", PrecoVenda3 real NULL");
            strQuery.Append(", PrecoVenda4 real NULL");
            strQuery.Append(", PrecoVenda5 real NULL");
            strQuery.Append(", PrecoVenda6 real NULL");
            strQuery.Append(", PrecoVenda7 real NULL");
            strQuery.Append(", IvaTaxaVenda real NULL");
            strQuery.Append(", IvaIncluido integer NULL");
            strQuery.Append(", FormulaLote integer NULL");
            strQuery.Append(", ControlaDataValidade_Fabrico integer NULL");
            strQuery.Append(", IvaTaxaCompra real NULL");
            strQuery.Append(", Lote integer NULL");
            strQuery.Append(", Referencia integer NULL");
            strQuery.Append(", Medic integer NULL");
            // BLOB affinity stores whatever bytes are bound as they are, without converting them
            // to text or numbers.
            strQuery.Append(", Foto BLOB null  ");
            strQuery.Append(", ListaCtrlExistencia text null COLLATE NOCASE");
            strQuery.Append(", CodigoProForneceExterno text null COLLATE NOCASE");
            strQuery.Append(", CodigoProForneceLocal text null COLLATE NOCASE");
            strQuery.Append(", Observa text null COLLATE NOCASE");
            strQuery.Append(")");
            try
            {
                cmd.CommandText = strQuery.ToString();
                cmd.ExecuteNonQuery();
                // Uniqueness follows the column's NOCASE collation, so "ab1" is rejected once
                // "AB1" exists. Rows with a NULL Codigo are not limited. Inserts that reuse a code
                // fail with a constraint error.
                cmd.CommandText = "CREATE UNIQUE INDEX Produtos0 ON Produtos (Codigo)";
                cmd.ExecuteNonQuery();
                // Non-unique index for searches and sorting by Descricao.
                cmd.CommandText = "CREATE INDEX Produtos1 ON Produtos (Descricao)";
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                cmd.Dispose();
                con.Close();
                con.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }

            //Armazens      
            strQuery = new System.Text.StringBuilder();
            // Small strict table of codes and descriptions.
            strQuery.Append("Create Table Armazens (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(", Codigo text null COLLATE NOCASE");
            strQuery.Append(", Descricao text null COLLATE NOCASE");
            strQuery.Append(")");
            try
            {
                cmd.CommandText = strQuery.ToString();
                cmd.ExecuteNonQuery();
                // Same case-insensitive uniqueness rule on Codigo as Produtos0, with a separate
                // non-unique index on Descricao.
                cmd.CommandText = "CREATE UNIQUE INDEX Armazens0 ON Armazens (Codigo)";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE INDEX Armazens1 ON Armazens (Descricao)";
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                cmd.Dispose();
                con.Close();
                con.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }

            //Obras      
            strQuery = new System.Text.StringBuilder();
            // Besides NumRegisto, this table has its own lower-case "id" text column. The two are
            // unrelated as far as the schema goes: no constraint links them.
            strQuery.Append("Create Table Obras (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(", id text null COLLATE NOCASE");
            strQuery.Append(", Codigo text null COLLATE NOCASE");
            strQuery.Append(", NumeroDoc text null COLLATE NOCASE");
            strQuery.Append(", AnoDoc text null COLLATE NOCASE");
            strQuery.Append(", Descricao text null COLLATE NOCASE");
            strQuery.Append(", Cliente text null COLLATE NOCASE");
            strQuery.Append(", DesCliente text null COLLATE NOCASE");
            strQuery.Append(", DataInicio text null COLLATE NOCASE");
            strQuery.Append(", Vendedor text null COLLATE NOCASE");
            strQuery.Append(", TipoObra text null COLLATE NOCASE");
            strQuery.Append(", Maquina text null COLLATE NOCASE");
            strQuery.Append(", MaquinaAno text null COLLATE NOCASE");
            strQuery.Append(", Observacoes text null COLLATE NOCASE");
            strQuery.Append(", DataPrevista text null COLLATE NOCASE");
            strQuery.Append(", SyncStatus text null COLLATE NOCASE");
            strQuery.Append(")");
            try
            {
                cmd.CommandText = strQuery.ToString();
                cmd.ExecuteNonQuery();
                // Unique index on the rowid-alias column. NumRegisto values are already distinct
                // because it is the primary key.
                cmd.CommandText = "CREATE UNIQUE INDEX Obras1 ON Obras (NumRegisto)";
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                cmd.Dispose();
                con.Close();
                con.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }

            //MovOrcamentoProdutos      
            strQuery = new System.Text.StringBuilder();
            // Strict table; the rows share document-number and year columns with Obras but no
            // foreign key links the two.
            strQuery.Append("Create Table MovOrcamentoProdutos (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(", NumeroDoc text null COLLATE NOCASE");
            strQuery.Append(", AnoDoc text null COLLATE NOCASE");
            strQuery.Append(", Produto text null COLLATE NOCASE");
            // Declared "integer", so values get INTEGER affinity; the NOCASE collation here only
            // affects values that stay text.
            strQuery.Append(", Quantidade real null COLLATE NOCASE");
            strQuery.Append(", CtrlQty integer null COLLATE NOCASE");
            strQuery.Append(")");
            try
            {
                cmd.CommandText = strQuery.ToString();
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE UNIQUE INDEX MovOrcamentoProdutos1 ON MovOrcamentoProdutos (NumRegisto)";
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                cmd.Dispose();
                con.Close();
                con.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }

            //MovObras      
            strQuery = new System.Text.StringBuilder();
            // Widest table in the file. No column besides NumRegisto is indexed, so lookups by
            // Obra, Produto or recid read the whole table.
            strQuery.Append("Create Table MovObras (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(", id text null COLLATE NOCASE");
            strQuery.Append(", Obra text null COLLATE NOCASE");
            strQuery.Append(", Armazem text null COLLATE NOCASE");
            strQuery.Append(", Localizacao text null COLLATE NOCASE");
            strQuery.Append(", TipoLancamento text null COLLATE NOCASE");
            strQuery.Append(", Data text null COLLATE NOCASE");
            strQuery.Append(", Produto text null COLLATE NOCASE");
            strQuery.Append(", Lote text null COLLATE NOCASE");
            strQuery.Append(", Estacao text null COLLATE NOCASE");
            strQuery.Append(", Sexo text null COLLATE NOCASE");
            strQuery.Append(", Referencia text null COLLATE NOCASE");
            strQuery.Append(", Modelo text null COLLATE NOCASE");
            strQuery.Append(", Cor text null COLLATE NOCASE");
            strQuery.Append(", Tamanho text null COLLATE NOCASE");
            strQuery.Append(", Comprimento text null COLLATE NOCASE");
            strQuery.Append(", Fornecedor text null COLLATE NOCASE");
            // Quantidade, Preco, OutUniQuant, UPCompra, UPCusto and PVendaDiv all have REAL
            // affinity and are compared as numbers.
            strQuery.Append(", Quantidade real null ");
            strQuery.Append(", Fase text null COLLATE NOCASE");
            strQuery.Append(", Auto text null COLLATE NOCASE");
            strQuery.Append(", Seccao text null COLLATE NOCASE");
            strQuery.Append(", Observacoes text null COLLATE NOCASE");
            // The integer columns here declare no "null" but accept NULL all the same, because no
            // NOT NULL constraint is given.
            strQuery.Append(", AutoFechado integer ");
            strQuery.Append(", Vendedor text null COLLATE NOCASE");
            strQuery.Append(", Utilizador text null COLLATE NOCASE");
            strQuery.Append(", SyncStatus text null COLLATE NOCASE");
            strQuery.Append(", recid text null COLLATE NOCASE");
            strQuery.Append(", RComposicao integer ");
            strQuery.Append(", TipoPrecoAplicar text null COLLATE NOCASE");
            strQuery.Append(", Preco real null ");
            strQuery.Append(", OutUniCod text null COLLATE NOCASE");
            strQuery.Append(", OutUniQuant real null ");
            strQuery.Append(", UPCompra real null ");
            strQuery.Append(", UPCusto real null ");
            strQuery.Append(", PVendaDiv real null ");
            strQuery.Append(", ActualizaCustosDiversos integer ");
            strQuery.Append(", PDiversos integer ");
            strQuery.Append(", PRequisitado integer ");
            strQuery.Append(", POutUni integer ");
            strQuery.Append(", Enviado integer ");
            strQuery.Append(", pbase_recid text null COLLATE NOCASE");
            strQuery.Append(", RegistoLocal integer ");
            strQuery.Append(")");
            try
            {
                cmd.CommandText = strQuery.ToString();
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE UNIQUE INDEX MovObras1 ON MovObras (NumRegisto)";
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                cmd.Dispose();
                con.Close();
                con.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }

            //TabTipoObra      
            strQuery = new System.Text.StringBuilder();
            // Strict table with one unique index on NumRegisto.
            strQuery.Append("Create Table TabTipoObra (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(", Codigo text null COLLATE NOCASE");
            strQuery.Append(", Descricao text null COLLATE NOCASE");
            strQuery.Append(", Precario text null COLLATE NOCASE");
            strQuery.Append(", TipoSaida text null COLLATE NOCASE");
            strQuery.Append(", TipoDev text null COLLATE NOCASE");
            strQuery.Append(", TipoPrevisto text null COLLATE NOCASE");
            strQuery.Append(")");
            try
            {
                cmd.CommandText = strQuery.ToString();
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE UNIQUE INDEX TabTipoObra1 ON TabTipoObra (NumRegisto)";
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                cmd.Dispose();
                con.Close();
                con.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }

            //TabMaquinas      
            strQuery = new System.Text.StringBuilder();
            // Peso, Cilindrada and Ano are text columns, so they compare as strings: "900" sorts
            // after "1200", because '9' comes after '1'.
            strQuery.Append("Create Table TabMaquinas (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(", Codigo text null COLLATE NOCASE");
            strQuery.Append(", Descricao text null COLLATE NOCASE");
            strQuery.Append(", Ano text null COLLATE NOCASE");
            strQuery.Append(", Motor text null COLLATE NOCASE");
            strQuery.Append(", Carrocaria text null COLLATE NOCASE");
            strQuery.Append(", Peso text null COLLATE NOCASE");
            strQuery.Append(", Pneumaticos text null COLLATE NOCASE");
            strQuery.Append(", Cilindrada text null COLLATE NOCASE");
            strQuery.Append(", Marca text null COLLATE NOCASE");
            strQuery.Append(", Modelo text null COLLATE NOCASE");
            strQuery.Append(", Cor text null COLLATE NOCASE");
            strQuery.Append(", Situacao text null COLLATE NOCASE");
            strQuery.Append(", SituacaoObserva text null COLLATE NOCASE");
            strQuery.Append(", TipoMaquina text null COLLATE NOCASE");
            strQuery.Append(")");
            try
            {
                cmd.CommandText = strQuery.ToString();
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE UNIQUE INDEX TabMaquinas1 ON TabMaquinas (NumRegisto)";
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                cmd.Dispose();
                con.Close();
                con.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }

            //TabFasesObra      
            strQuery = new System.Text.StringBuilder();
            // Two-column strict table, built the same way as TabAutos below.
            strQuery.Append("Create Table TabFasesObra (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(", Codigo text null COLLATE NOCASE");
            strQuery.Append(", Descricao text null COLLATE NOCASE");
            strQuery.Append(")");
            try
            {
                cmd.CommandText = strQuery.ToString();
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE UNIQUE INDEX TabFasesObra1 ON TabFasesObra (NumRegisto)";
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                cmd.Dispose();
                con.Close();
                con.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }

            //TabAutos      
            strQuery = new System.Text.StringBuilder();
            // Same shape and handling as TabFasesObra.
            strQuery.Append("Create Table TabAutos (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(", Codigo text null COLLATE NOCASE");
            strQuery.Append(", Descricao text null COLLATE NOCASE");
            strQuery.Append(")");
            try
            {
                cmd.CommandText = strQuery.ToString();
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE UNIQUE INDEX TabAutos1 ON TabAutos (NumRegisto)";
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                cmd.Dispose();
                con.Close();
                con.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }

            //TabSeccoesObra      
            strQuery = new System.Text.StringBuilder();
            // Facturavel is a text column, not an integer flag. Comparisons on it therefore follow
            // NOCASE text rules.
            strQuery.Append("Create Table TabSeccoesObra (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(", Codigo text null COLLATE NOCASE");
            strQuery.Append(", Descricao text null COLLATE NOCASE");
            strQuery.Append(", Facturavel text null COLLATE NOCASE");
            strQuery.Append(")");
            try
            {
                cmd.CommandText = strQuery.ToString();
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE UNIQUE INDEX TabSeccoesObra1 ON TabSeccoesObra (NumRegisto)";
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                cmd.Dispose();
                con.Close();
                con.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }

            //Composicao      
            strQuery = new System.Text.StringBuilder();
            // The leading spaces before NumRegisto make no difference to the SQL.
            strQuery.Append("Create Table Composicao (");
            strQuery.Append("  NumRegisto integer primary key autoincrement");
            strQuery.Append(", Produto text null COLLATE NOCASE");
            strQuery.Append(", ProdutoComp text null COLLATE NOCASE");
            strQuery.Append(", FormulaLote integer null ");
            strQuery.Append(", ControlaDataValidade_Fabrico integer null ");
            strQuery.Append(", Armazem text null COLLATE NOCASE");
            strQuery.Append(", Quantidade real null ");
            // Preco is text while PrecoValor and ValorFinal are real. Arithmetic in SQL on Preco
            // converts the text as SQLite does for any text operand.
            strQuery.Append(", Preco text null COLLATE NOCASE");
            strQuery.Append(", PrecoValor real null ");
            strQuery.Append(", ValorFinal real null ");
            strQuery.Append(", Controla text null COLLATE NOCASE");
            strQuery.Append(", Observa text null COLLATE NOCASE");
            strQuery.Append(", PrecoVigora integer null ");
            strQuery.Append(", InibirMensagemAviso integer null ");
            strQuery.Append(", PrecoVigora_Comp integer null ");
            strQuery.Append(", ArmazensConsiderar text null COLLATE NOCASE");
            strQuery.Append(", DataInicial text null COLLATE NOCASE");
            strQuery.Append(", DataFinal text null COLLATE NOCASE");
            strQuery.Append(", QtyCtrl real null ");
            strQuery.Append(")");
            try
            {
                cmd.CommandText = strQuery.ToString();
                cmd.ExecuteNonQuery();
                // Declared without UNIQUE, unlike the NumRegisto indexes of the tables above. Its
                // values stay distinct anyway, because the primary key enforces that.
                cmd.CommandText = "CREATE INDEX Composicao1 ON Composicao (NumRegisto)";
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                cmd.Dispose();
                con.Close();
                con.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }

            //OutUnidades
            strQuery = new System.Text.StringBuilder();
            // Code and description table with no extra index.
            strQuery.Append("Create Table OutUnidades (");
            strQuery.Append("NumRegisto integer primary key autoincrement");
            strQuery.Append(", Codigo text null COLLATE NOCASE");
            strQuery.Append(", Descricao text null COLLATE NOCASE");
            strQuery.Append(")");
            try
            {
                cmd.CommandText = strQuery.ToString();
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                cmd.Dispose();
                con.Close();
                con.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }

            //ProdutosImpostos
            strQuery = new System.Text.StringBuilder();
            // Last table created. A failure here still returns an error, after all 25 earlier
            // tables have already been written to the file.
            strQuery.Append("Create Table ProdutosImpostos (");
            strQuery.Append("  NumRegisto integer primary key autoincrement");
            strQuery.Append(",Produto text null COLLATE NOCASE ");
            strQuery.Append(",Codigo text null COLLATE NOCASE ");
            strQuery.Append(",ValorUnitario real null ");
            strQuery.Append(",Factor1 real null ");
            strQuery.Append(",Factor2 real null ");
            strQuery.Append(",Factor3 real null ");
            strQuery.Append(",Incid_Iliquido integer null ");
            strQuery.Append(",Incid_Desconto integer null ");
            strQuery.Append(",ValorResulSujeitoIVA integer null ");
            strQuery.Append(",Utilizador text null COLLATE NOCASE ");
            // A declared type of "datetime" gives NUMERIC affinity under SQLite's rules, not the
            // TEXT affinity of the DataSys columns elsewhere. Text that looks like a number is
            // converted; other text stays text.
            strQuery.Append(",DataSys datetime null ");
            strQuery.Append(",CalculaPrecoZero integer null ");
            strQuery.Append(",ConvertePV1 real null ");
            strQuery.Append(",ConvertePV2 real null ");
            strQuery.Append(",ConvertePV3 real null ");
            strQuery.Append(",ConvertePV4 real null ");
            strQuery.Append(",ConvertePV5 real null ");
            strQuery.Append(",ConvertePV6 real null ");
            strQuery.Append(",ConvertePV7 real null ");
            strQuery.Append(",MotivoIseIva text null COLLATE NOCASE ");
            strQuery.Append(")");
            try
            {
                cmd.CommandText = strQuery.ToString();
                cmd.ExecuteNonQuery();
                // Non-unique, so one Produto can have several rows, one per Codigo.
                cmd.CommandText = "CREATE INDEX ProdutosImpostos1 ON ProdutosImpostos (Produto)";
                cmd.ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                cmd.Dispose();
                con.Close();
                con.Dispose();
                return string.Format("exp_{0}", ex.Message);
            }


            // Normal path. The connection is closed here, so the file is not held open when the
            // caller gets the connection string.
            cmd.Dispose();
            con.Close();
            con.Dispose();

            return constr;
        }
    }
}
