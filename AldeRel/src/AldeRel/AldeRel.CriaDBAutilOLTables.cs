/*
 * Builds a new, empty SQLite database on the server and creates in it the set of tables chosen by
 * an option string, so that data can be written into a fresh database for that option. One method
 * does all the work. It derives a name unique to the second, reports the path through a ref
 * parameter, opens a connection and turns off journaling and synchronous writes. It then runs the
 * CREATE TABLE and CREATE INDEX statements of whichever branch matches the option. The string
 * result doubles as status: a connection string on success, or a value beginning with "exp_" on
 * failure.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Text;
using System.ServiceModel;
using System.Data.SQLite;
using System.Data.Common;

namespace AldeRel {
    public partial class AldeRel : EN_IAndroidImport {
        #region Eventos Componentes

        #region CriaDBAutil_OL_Tables

        /// <summary>
        /// Creates the database and schema for one option and returns either the connection string
        /// for the new database or an error marker. opcao picks the schema by exact, case-sensitive
        /// match. Any other non-null value, including an empty string, yields a database with no
        /// tables and still returns the connection string. db and uid only shape the name.
        /// filecreated receives the full path once that name is known to be free, and keeps it even
        /// when a later statement fails, so a caller can find a partly built database.
        /// </summary>
        private string CriaDBAutil_OL_Tables(string opcao, string db, string uid, ref string filecreated) {
            // The base folder is whatever MainMod.GetServerBasePath returns. It is joined below
            // with a literal backslash rather than Path.Combine, so a base that already ends in a
            // separator ends up with two of them.
            var servidor_data_path = MainMod.GetServerBasePath();
            // Name pattern: <base>\<db>_<uid>_<yyyy_MM_dd_HH_mm_ss>.db3, built from local time.
            // The timestamp stops at whole seconds, so two calls with the same db and uid in the
            // same second produce the same name. The second of those calls takes the exists branch
            // below and creates nothing.
            var nomeficheiro = string.Format("{0}\\{1}_{2}_{3}.db3", servidor_data_path, db, uid, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));

            // An existing database at this name is never reused or extended; the method gives up
            // instead.
            if (File.Exists(nomeficheiro)) {
                // MainMod.Espera is called with 1000 before the early return. filecreated is left
                // exactly as the caller passed it, so on this path it does not name anything this
                // call produced.
                MainMod.Espera(1000);
                // Returned before any connection is opened, so this path has nothing to release.
                // The "exp_" prefix is the same one the catch blocks below use, so callers see
                // this as one more error result.
                return "exp_exists";
            }

            // Assigned before CreateFile, so if CreateFile or any later step throws, the caller
            // already holds the path of whatever may now exist on disk.
            filecreated = nomeficheiro;

            String SourceSQLite, stExecutar;
            // Minimal System.Data.SQLite connection string. This exact text is also the success
            // result returned at the end of the method.
            SourceSQLite = string.Format("Data Source={0};", nomeficheiro);

            // CreateFile makes the empty database file that the connection below opens. Only the
            // File.Exists check above stops an existing database from being reached here.
            SQLiteConnection.CreateFile(nomeficheiro);
            SQLiteConnection conn = new SQLiteConnection(SourceSQLite);

            conn.Open();
            // One command object serves every statement; only CommandText changes. No transaction
            // is started, so each ExecuteNonQuery commits on its own. Every table and index that
            // succeeds is already stored when a later statement fails.
            SQLiteCommand cmd = new SQLiteCommand(conn);
            cmd.CommandText = "PRAGMA journal_mode = OFF";
            cmd.ExecuteNonQuery();

            // synchronous = 0 means OFF: SQLite hands data to the operating system without waiting
            // for it to reach disk. Together with the setting above, this speeds up the run of
            // schema statements that follows.
            cmd.CommandText = "PRAGMA synchronous = 0";
            cmd.ExecuteNonQuery();

            // Holds the SQL of one statement at a time. Each table below starts from a new
            // builder, so text from the previous statement is never carried into the next one.
            System.Text.StringBuilder str_probs = new System.Text.StringBuilder();
            #region Recolha_Obras_OL

            //BEGIN Tabelas recolha obras inicio
            if (opcao.Equals("recolha_obras_ol")) {
                str_probs = new System.Text.StringBuilder();
                // The Obras table. Every column except the key is nullable text, because none of
                // them declares NOT NULL.
                str_probs.Append("Create Table Obras (");

                // INTEGER PRIMARY KEY makes NumRegisto an alias for the rowid. AUTOINCREMENT means
                // a value is never reused: if rows 1 to 3 are inserted and row 3 is deleted, the
                // next insert gets 4, not 3. SQLite records the high mark in sqlite_sequence,
                // which it creates along with the first table of this kind.
                str_probs.Append("NumRegisto integer primary key autoincrement");
                // COLLATE NOCASE folds only ASCII letters. Comparisons, sorting and indexes on
                // these columns treat "ab12" and "AB12" as equal, but treat "é" and "É" as
                // different.
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                str_probs.Append(", Cliente text null COLLATE NOCASE");
                str_probs.Append(", DescCliente text null COLLATE NOCASE");
                // Dates are stored as text and compared as NOCASE text. Ordering by this column is
                // chronological only when the stored format sorts lexically, such as year first,
                // then month, then day.
                str_probs.Append(", DataInicio text null COLLATE NOCASE");
                str_probs.Append(", DataPrevista text null COLLATE NOCASE");
                str_probs.Append(", Vendedor text null COLLATE NOCASE");
                str_probs.Append(", VendedorDesc text null COLLATE NOCASE");
                str_probs.Append(", TipoObra text null COLLATE NOCASE");
                str_probs.Append(", TipoObraDesc text null COLLATE NOCASE");
                str_probs.Append(", Maquina text null COLLATE NOCASE");
                str_probs.Append(", MaquinaDesc text null COLLATE NOCASE");
                str_probs.Append(", MaquinaAno text null COLLATE NOCASE");
                str_probs.Append(", Observacoes text null COLLATE NOCASE");

                str_probs.Append(")");

                // If this statement fails, the catch frees the command and connection and returns
                // the SQLite message with an "exp_" prefix. This method does not delete the
                // database in that case.
                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    // A message "X" comes back as "exp_X". The early exists case uses the same
                    // prefix, so the prefix alone does not tell a caller which kind of failure
                    // happened.
                    return string.Format("exp_{0}", e.Message);
                }

            }
            //END Tabelas recolha obras inicio

            //BEGIN Tabelas recolha obras movimentos
            if (opcao.Equals("recolha_obras_ol1")) {
                // Branch "recolha_obras_ol1". This MovObras has no Descricao, UnidadeVenda or
                // identifica column, unlike the MovObras created for "recolha_obras_mov_ins_ol".
                // Code reading a database from this option must not expect those three columns.
                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table MovObras (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", id text null COLLATE NOCASE");
                str_probs.Append(", Obra text null COLLATE NOCASE");
                str_probs.Append(", Armazem text null COLLATE NOCASE");
                str_probs.Append(", Localizacao text null COLLATE NOCASE");
                str_probs.Append(", TipoLancamento text null COLLATE NOCASE");
                str_probs.Append(", Data text null COLLATE NOCASE");
                str_probs.Append(", Produto text null COLLATE NOCASE");
                str_probs.Append(", Lote text null COLLATE NOCASE");
                str_probs.Append(", Estacao text null COLLATE NOCASE");
                str_probs.Append(", Sexo text null COLLATE NOCASE");
                str_probs.Append(", Referencia text null COLLATE NOCASE");
                str_probs.Append(", Modelo text null COLLATE NOCASE");
                str_probs.Append(", Cor text null COLLATE NOCASE");
                str_probs.Append(", Tamanho text null COLLATE NOCASE");
                str_probs.Append(", Comprimento text null COLLATE NOCASE");
                str_probs.Append(", Fornecedor text null COLLATE NOCASE");
                // REAL affinity: an integer such as 5 written here reads back as 5.0. Text that
                // looks numeric, such as "2.5", is converted to the number 2.5.
                str_probs.Append(", Quantidade real null ");
                str_probs.Append(", Fase text null COLLATE NOCASE");
                str_probs.Append(", Auto text null COLLATE NOCASE");
                str_probs.Append(", Seccao text null COLLATE NOCASE");
                str_probs.Append(", Observacoes text null COLLATE NOCASE");
                // Declared without the null keyword, but also without NOT NULL, so it accepts NULL
                // just like the columns marked null. INTEGER affinity turns a written "1" into the
                // number 1.
                str_probs.Append(", AutoFechado integer ");
                str_probs.Append(", Vendedor text null COLLATE NOCASE");
                str_probs.Append(", Utilizador text null COLLATE NOCASE");
                str_probs.Append(", SyncStatus text null COLLATE NOCASE");
                // recid, like pbase_recid below, is text, so comparisons and sorting follow NOCASE
                // text rules, not numeric ones. For example, "10" sorts before "9".
                str_probs.Append(", recid text null COLLATE NOCASE");
                str_probs.Append(", RComposicao integer ");
                str_probs.Append(", TipoPrecoAplicar text null COLLATE NOCASE");
                str_probs.Append(", Preco real null "); //precos
                str_probs.Append(", OutUniCod text null COLLATE NOCASE");
                str_probs.Append(", OutUniQuant real null ");
                str_probs.Append(", UPCompra real null ");
                str_probs.Append(", UPCusto real null ");
                str_probs.Append(", PVendaDiv real null ");
                str_probs.Append(", ActualizaCustosDiversos integer ");
                str_probs.Append(", PDiversos integer ");
                str_probs.Append(", PRequisitado integer ");
                str_probs.Append(", POutUni integer ");
                str_probs.Append(", Enviado integer ");
                str_probs.Append(", pbase_recid text null COLLATE NOCASE");
                str_probs.Append(", RegistoLocal integer ");

                str_probs.Append(")");

                // The table and its index share one try block. If the index fails, the table
                // already exists in the database, because each statement has committed on its own.
                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();

                    // In SQLite, index names share one namespace with table names across the whole
                    // database. Other branches can reuse the name MovObras1 only because each call
                    // creates a fresh database and runs a single branch.
                    cmd.CommandText = "CREATE UNIQUE INDEX MovObras1 ON MovObras (NumRegisto)";
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

            }
            //END Tabelas recolha obras movimentos

            #endregion
            #region frmRecolhaObras_Adicionar_OL0

            //BEGIN Tabela frmRecolhaObras_Adicionar
            if (opcao.Equals("frmRecolhaObras_Adicionar_OL0")) {
                // Branch "frmRecolhaObras_Adicionar_OL0". It creates a lookup table indexed by
                // Tabela, then the TabTipoObra and TabMaquinas tables.
                str_probs = new System.Text.StringBuilder();
                str_probs.Append("create table ProdutosInventarioTabelas (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(",Tabela text null COLLATE NOCASE");
                str_probs.Append(",Codigo text null COLLATE NOCASE");
                str_probs.Append(",Descricao text null COLLATE NOCASE");
                str_probs.Append(")");

                // Unlike the other branches, an SQLiteException from this CREATE TABLE and from
                // the two index statements after it is caught and dropped. Execution always goes
                // on to TabTipoObra. A failure in the two later tables still ends the method with
                // an "exp_" result.
                cmd.CommandText = str_probs.ToString();
                try {
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {

                }


                str_probs = new System.Text.StringBuilder();
                // Composite index on (Tabela, Codigo). It serves lookups that fix Tabela and then
                // match or sort by Codigo. A query on Codigo alone can't use it, because Codigo is
                // not the leading column.
                str_probs.Append("CREATE INDEX idx_ProdutosInventarioTabelas0 ON ProdutosInventarioTabelas (Tabela, Codigo)");

                cmd.CommandText = str_probs.ToString();
                try {
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {

                }

                str_probs = new System.Text.StringBuilder();
                // The column is spelled descricao here. SQLite column names are case-insensitive,
                // so it refers to Descricao. The index takes on that column's NOCASE collation.
                str_probs.Append("CREATE INDEX idx_ProdutosInventarioTabelas1 ON ProdutosInventarioTabelas (Tabela,descricao)");

                cmd.CommandText = str_probs.ToString();
                try {
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {

                }

                str_probs = new System.Text.StringBuilder();
                // TabTipoObra: all columns after the key are nullable NOCASE text, and only
                // NumRegisto gets an index.
                str_probs.Append("Create Table TabTipoObra (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                str_probs.Append(", Precario text null COLLATE NOCASE");
                str_probs.Append(", TipoSaida text null COLLATE NOCASE");
                str_probs.Append(", TipoDev text null COLLATE NOCASE");
                str_probs.Append(", TipoPrevisto text null COLLATE NOCASE");

                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "CREATE UNIQUE INDEX TabTipoObra1 ON TabTipoObra (NumRegisto)";
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }


                str_probs = new System.Text.StringBuilder();
                // TabMaquinas keeps Ano, Peso and Cilindrada as text, so any comparison on them is
                // textual. For example, "900" sorts after "1200" because '9' comes after '1'.
                str_probs.Append("Create Table TabMaquinas (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                str_probs.Append(", Ano text null COLLATE NOCASE");
                str_probs.Append(", Motor text null COLLATE NOCASE");
                str_probs.Append(", Carrocaria text null COLLATE NOCASE");
                str_probs.Append(", Peso text null COLLATE NOCASE");
                str_probs.Append(", Pneumaticos text null COLLATE NOCASE");
                str_probs.Append(", Cilindrada text null COLLATE NOCASE");
                str_probs.Append(", Marca text null COLLATE NOCASE");
                str_probs.Append(", Modelo text null COLLATE NOCASE");
                str_probs.Append(", Cor text null COLLATE NOCASE");
                str_probs.Append(", Situacao text null COLLATE NOCASE");
                str_probs.Append(", SituacaoObserva text null COLLATE NOCASE");
                str_probs.Append(", TipoMaquina text null COLLATE NOCASE");

                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "CREATE UNIQUE INDEX TabMaquinas1 ON TabMaquinas (NumRegisto)";
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }
            }
            //END Tabela frmRecolhaObras_Adicionar
            #endregion
            #region recolha_obras_mov_ol

            //BEGIN Tabelas recolha obras movimentos
            if (opcao.Equals("recolha_obras_mov_ol")) {
                // Branch "recolha_obras_mov_ol". It creates MovObra (singular), a separate table
                // from MovObras. MovObra has Descricao, UnidadeVenda and Identifica, but none of
                // the pricing or sync columns, and no index besides the rowid.
                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table MovObra (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Obra text null COLLATE NOCASE");
                str_probs.Append(", Utilizador text null COLLATE NOCASE");
                str_probs.Append(", TipoLancamento text null COLLATE NOCASE");
                str_probs.Append(", Data text null COLLATE NOCASE");
                str_probs.Append(", Armazem text null COLLATE NOCASE");
                str_probs.Append(", Localizacao text null COLLATE NOCASE");
                str_probs.Append(", Produto text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                // Quantidade comes right after Descricao here, but after Fornecedor in MovObras.
                // Code that reads columns by position must follow each table's own column order.
                str_probs.Append(", Quantidade real null ");
                str_probs.Append(", Lote text null COLLATE NOCASE");
                str_probs.Append(", Estacao text null COLLATE NOCASE");
                str_probs.Append(", Sexo text null COLLATE NOCASE");
                str_probs.Append(", Referencia text null COLLATE NOCASE");
                str_probs.Append(", Modelo text null COLLATE NOCASE");
                str_probs.Append(", Cor text null COLLATE NOCASE");
                str_probs.Append(", Tamanho text null COLLATE NOCASE");
                str_probs.Append(", Comprimento text null COLLATE NOCASE");
                str_probs.Append(", Fornecedor text null COLLATE NOCASE");
                str_probs.Append(", Seccao text null COLLATE NOCASE");
                str_probs.Append(", Fase text null COLLATE NOCASE");
                str_probs.Append(", Auto text null COLLATE NOCASE");
                str_probs.Append(", Observacoes text null COLLATE NOCASE");
                str_probs.Append(", UnidadeVenda text null COLLATE NOCASE");
                // RComposicao is marked null here and left unmarked in MovObras. In SQLite both
                // forms accept NULL, since neither declares NOT NULL.
                str_probs.Append(", RComposicao integer null ");
                str_probs.Append(", Identifica text null COLLATE NOCASE");
                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }
            }
            //END Tabelas recolha obras movimentos
            #endregion
            #region recolha_obras_mov_ins

            //BEGIN Tabelas da opcao recolha_obras_mov_ins
            if (opcao.Equals("recolha_obras_mov_ins_ol")) {
                #region ParamGeral

                // The matched string is "recolha_obras_mov_ins_ol", with the _ol suffix that the
                // region label leaves out. The branch creates seven tables in a fixed order. A
                // failure stops at that table and returns "exp_", leaving the tables before it in
                // the database.
                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table ParamGeral (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                // These integer columns omit the null keyword but still accept NULL, since no NOT
                // NULL is declared. Text such as "2" written to them is stored as the number 2.
                str_probs.Append(", ZerarProduto integer");
                str_probs.Append(", CasaDec integer");
                str_probs.Append(", CasaDecPreco integer");
                str_probs.Append(", CasaDecQuant integer");
                str_probs.Append(", NomeEmpresa text null COLLATE NOCASE");
                str_probs.Append(", ContribuinteEmpresa text null COLLATE NOCASE");
                str_probs.Append(", NomeEstacao text null COLLATE NOCASE");
                str_probs.Append(", NomeSexo text null COLLATE NOCASE");
                str_probs.Append(", NomeReferencia text null COLLATE NOCASE");
                str_probs.Append(", NomeModelo text null COLLATE NOCASE");
                str_probs.Append(", NomeCor text null COLLATE NOCASE");
                str_probs.Append(", NomeTamanho text null COLLATE NOCASE");
                str_probs.Append(", NomeComprimento text null COLLATE NOCASE");
                str_probs.Append(", Comando text null COLLATE NOCASE");
                str_probs.Append(", MaquinaObrigatorio integer");
                str_probs.Append(", SeccaoObrigatorio integer");
                str_probs.Append(", ControlaDevol integer");
                str_probs.Append(", ProdutoDiversos1 text null COLLATE NOCASE");
                str_probs.Append(", ProdutoDiversos2 text null COLLATE NOCASE");
                str_probs.Append(", ProdutoRequisitado1 text null COLLATE NOCASE");
                str_probs.Append(", ProdutoRequisitado2 text null COLLATE NOCASE");

                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "CREATE UNIQUE INDEX ParamGeral0 ON ParamGeral (NumRegisto)";
                    cmd.ExecuteNonQuery();

                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
                #region utilConfGeral

                str_probs = new System.Text.StringBuilder();
                // UtilConfGeral; the unique index created below on Utilizador allows at most one
                // row for each non-null Utilizador value.
                str_probs.Append("Create Table UtilConfGeral (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Utilizador text null COLLATE NOCASE");
                str_probs.Append(", Login text null COLLATE NOCASE");
                str_probs.Append(", Password text null COLLATE NOCASE");
                str_probs.Append(", AltArmazem integer null ");
                str_probs.Append(", ArmazemOrigem text null COLLATE NOCASE");
                str_probs.Append(", ArmazemDestino text null COLLATE NOCASE");
                str_probs.Append(", Vendedor text null COLLATE NOCASE");
                str_probs.Append(", LastArmazemOrigem text null COLLATE NOCASE");
                str_probs.Append(", LastArmazemDestino text null COLLATE NOCASE");
                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();

                    // The unique index uses the column's NOCASE collation, so inserting "ANA"
                    // after "ana" fails with a constraint error. Several rows with a NULL
                    // Utilizador are still allowed, because SQLite treats NULLs as distinct in a
                    // unique index.
                    cmd.CommandText = "CREATE UNIQUE INDEX UtilConfGeral0 ON UtilConfGeral (Utilizador)";
                    cmd.ExecuteNonQuery();

                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
                #region Armazens

                str_probs = new System.Text.StringBuilder();
                // This Armazens has a unique Codigo and a plain index on Descricao. The Armazens
                // tables of "importadados" and "recolhadoccli_ins_0" have no indexes, and only the
                // "importadados" one has Identifica.
                str_probs.Append("Create Table Armazens (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();

                    // Uniqueness on Codigo ignores ASCII case, so "a1" and "A1" can't both be
                    // stored; the second insert raises a constraint error.
                    cmd.CommandText = "CREATE UNIQUE INDEX Armazens0 ON Armazens (Codigo)";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "CREATE INDEX Armazens1 ON Armazens (Descricao)";
                    cmd.ExecuteNonQuery();

                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
                #region Tabelas Recolha Obras Movimentos

                //BEGIN Tabelas da opcao recolha de obras movimentos
                #region TabFasesObra

                str_probs = new System.Text.StringBuilder();
                // TabFasesObra, TabAutos and TabSeccoesObra share the same Codigo/Descricao shape
                // and a unique index on NumRegisto. Only TabSeccoesObra adds a column.
                str_probs.Append("Create Table TabFasesObra (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "CREATE UNIQUE INDEX TabFasesObra1 ON TabFasesObra (NumRegisto)";
                    cmd.ExecuteNonQuery();

                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
                #region TabAutos

                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table TabAutos (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "CREATE UNIQUE INDEX TabAutos1 ON TabAutos (NumRegisto)";
                    cmd.ExecuteNonQuery();

                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
                #region TabSeccoesObra

                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table TabSeccoesObra (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                // Facturavel is declared as text, not integer, so values written to it are kept
                // and compared as NOCASE text.
                str_probs.Append(", Facturavel text null COLLATE NOCASE");
                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "CREATE UNIQUE INDEX TabSeccoesObra1 ON TabSeccoesObra (NumRegisto)";
                    cmd.ExecuteNonQuery();

                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
                #region MovObras

                // The widest MovObras variant. It adds Descricao and UnidadeVenda after Produto,
                // and identifica before RegistoLocal. Column positions from Descricao onward
                // therefore differ from the other two MovObras definitions.
                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table MovObras (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", id text null COLLATE NOCASE");
                str_probs.Append(", Obra text null COLLATE NOCASE");
                str_probs.Append(", Armazem text null COLLATE NOCASE");
                str_probs.Append(", Localizacao text null COLLATE NOCASE");
                str_probs.Append(", TipoLancamento text null COLLATE NOCASE");
                str_probs.Append(", Data text null COLLATE NOCASE");
                str_probs.Append(", Produto text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                str_probs.Append(", UnidadeVenda text null COLLATE NOCASE"); //precos
                str_probs.Append(", Lote text null COLLATE NOCASE");
                str_probs.Append(", Estacao text null COLLATE NOCASE");
                str_probs.Append(", Sexo text null COLLATE NOCASE");
                str_probs.Append(", Referencia text null COLLATE NOCASE");
                str_probs.Append(", Modelo text null COLLATE NOCASE");
                str_probs.Append(", Cor text null COLLATE NOCASE");
                str_probs.Append(", Tamanho text null COLLATE NOCASE");
                str_probs.Append(", Comprimento text null COLLATE NOCASE");
                str_probs.Append(", Fornecedor text null COLLATE NOCASE");
                str_probs.Append(", Quantidade real null ");
                str_probs.Append(", Fase text null COLLATE NOCASE");
                str_probs.Append(", Auto text null COLLATE NOCASE");
                str_probs.Append(", Seccao text null COLLATE NOCASE");
                str_probs.Append(", Observacoes text null COLLATE NOCASE");
                str_probs.Append(", AutoFechado integer ");
                str_probs.Append(", Vendedor text null COLLATE NOCASE");
                str_probs.Append(", Utilizador text null COLLATE NOCASE");
                str_probs.Append(", SyncStatus text null COLLATE NOCASE");
                str_probs.Append(", recid text null COLLATE NOCASE");
                str_probs.Append(", RComposicao integer ");
                str_probs.Append(", TipoPrecoAplicar text null COLLATE NOCASE");
                str_probs.Append(", Preco real null "); //precos
                str_probs.Append(", OutUniCod text null COLLATE NOCASE");
                str_probs.Append(", OutUniQuant real null ");
                str_probs.Append(", UPCompra real null ");
                str_probs.Append(", UPCusto real null ");
                str_probs.Append(", PVendaDiv real null ");
                str_probs.Append(", ActualizaCustosDiversos integer ");
                str_probs.Append(", PDiversos integer ");
                str_probs.Append(", PRequisitado integer ");
                str_probs.Append(", POutUni integer ");
                str_probs.Append(", Enviado integer ");
                str_probs.Append(", pbase_recid text null COLLATE NOCASE");
                // identifica has no type name, so it gets BLOB (none) affinity: values are stored
                // exactly as written, with no text or numeric conversion. NOCASE still applies
                // when two text values in it are compared.
                str_probs.Append(", identifica null COLLATE NOCASE");
                str_probs.Append(", RegistoLocal integer ");

                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();

                    // Same index name as in the "recolha_obras_ol1" branch. The names don't clash
                    // because only one branch runs against each new database.
                    cmd.CommandText = "CREATE UNIQUE INDEX MovObras1 ON MovObras (NumRegisto)";
                    cmd.ExecuteNonQuery();

                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
                //END Tabelas da opcao recolha de obras movimentos
                #endregion
            }
            //END Tabelas da opcao recolha_obras_mov_ins
            #endregion
            #region recolha_obras_mov_ins1

            //BEGIN Tabelas da opcao recolha_obras_mov_ins1_ol
            if (opcao.Equals("recolha_obras_mov_ins1_ol")) {
                #region ProdutosInventario

                // Branch "recolha_obras_mov_ins1_ol". It creates six tables in order:
                // ProdutosInventario, Produtos, Composicao, TabLotes, MovObras and OutUnidades.
                // Each one is committed as soon as its statement runs.
                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table ProdutosInventario (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", CodigoBarras text null COLLATE NOCASE");
                str_probs.Append(", IvaTabVenda text null COLLATE NOCASE");
                str_probs.Append(", IvaTabCompra text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                str_probs.Append(", TipoProduto text null COLLATE NOCASE");
                str_probs.Append(", Grupo text null COLLATE NOCASE");
                str_probs.Append(", Familia text null COLLATE NOCASE");
                str_probs.Append(", Subfamilia text null COLLATE NOCASE");
                str_probs.Append(", Armazem text null COLLATE NOCASE");
                str_probs.Append(", Localizacao text null COLLATE NOCASE");
                str_probs.Append(", Lote text null COLLATE NOCASE");
                str_probs.Append(", Estacao text null COLLATE NOCASE");
                str_probs.Append(", Sexo text null COLLATE NOCASE");
                str_probs.Append(", Referencia text null COLLATE NOCASE");
                str_probs.Append(", Modelo text null COLLATE NOCASE");
                str_probs.Append(", Cor text null COLLATE NOCASE");
                str_probs.Append(", Tamanho text null COLLATE NOCASE");
                str_probs.Append(", Comprimento text null COLLATE NOCASE");
                str_probs.Append(", Fornecedor text null COLLATE NOCASE");
                // Quantidade and Existencia are separate REAL columns. The schema does not tie one
                // to the other, so any relation between them is kept only by the code that writes
                // them.
                str_probs.Append(", Quantidade real null "); //precos
                str_probs.Append(", Existencia real null ");
                str_probs.Append(", Inventariado integer null ");
                str_probs.Append(", CtrlExist integer null ");
                str_probs.Append(", OutUnidades integer NULL");
                str_probs.Append(", OutUniCod text null COLLATE NOCASE");

                // Identifica and DataSys come after OutUniCod. DataSys is nullable NOCASE text,
                // like the other date columns.
                str_probs.Append(", Identifica text null COLLATE NOCASE");
                str_probs.Append(", DataSys text null COLLATE NOCASE");

                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();

                    // Five non-unique single-column indexes, one each for Codigo, Armazem, Grupo,
                    // Familia and Subfamilia. Codigo is not unique here, so the same code may
                    // appear on several rows.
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
                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
                #region Produtos

                str_probs = new System.Text.StringBuilder();
                // Produtos, unlike ProdutosInventario, has a unique index on Codigo. A second row
                // with the same code, ignoring ASCII case, fails with a constraint error.
                str_probs.Append("Create Table Produtos (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                str_probs.Append(", Situacao text null COLLATE NOCASE");
                str_probs.Append(", Grupo text null COLLATE NOCASE");
                str_probs.Append(", Familia text null COLLATE NOCASE");
                str_probs.Append(", SubFamilia text null COLLATE NOCASE");
                str_probs.Append(", UnidadeCompra text null COLLATE NOCASE");
                str_probs.Append(", UnidadeVenda text null COLLATE NOCASE");
                // PrecoVenda1 to PrecoVenda7 are seven separate nullable REAL columns, so a query
                // must pick the one it needs by name.
                str_probs.Append(", PrecoVenda1 real NULL");
                str_probs.Append(", PrecoVenda2 real NULL");
                str_probs.Append(", PrecoVenda3 real NULL");
                str_probs.Append(", PrecoVenda4 real NULL");
                str_probs.Append(", PrecoVenda5 real NULL");
                str_probs.Append(", PrecoVenda6 real NULL");
                str_probs.Append(", PrecoVenda7 real NULL");
                str_probs.Append(", IvaTaxaVenda real NULL");
                str_probs.Append(", IvaIncluido integer NULL");
                str_probs.Append(", FormulaLote integer NULL");
                str_probs.Append(", ControlaDataValidade_Fabrico integer NULL");

                str_probs.Append(", IvaTaxaCompra real NULL");

                // Lote and Referencia are INTEGER here but text in the movement tables. A value
                // such as "L01" still stays text under INTEGER affinity, because it can't be
                // converted to a number.
                str_probs.Append(", Lote integer NULL");
                str_probs.Append(", Referencia integer NULL");
                str_probs.Append(", Medic integer NULL");
                // Foto is a BLOB column with no collation, and binary data is stored unchanged.
                str_probs.Append(", Foto BLOB null  ");
                str_probs.Append(", ListaCtrlExistencia text null COLLATE NOCASE");
                str_probs.Append(", CodigoProForneceExterno text null COLLATE NOCASE");
                str_probs.Append(", CodigoProForneceLocal text null COLLATE NOCASE");
                str_probs.Append(", Observa text null COLLATE NOCASE");

                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "CREATE UNIQUE INDEX Produtos0 ON Produtos (Codigo)";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "CREATE INDEX Produtos1 ON Produtos (Descricao)";
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
                #region Composicao

                // This Composicao relates Produto to ProdutoComp. The Composicao made for
                // "recolhadoccli_ins_1_composicao" has a different column set, so code reading it
                // must know which option produced the database.
                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table Composicao (");
                str_probs.Append("  NumRegisto integer primary key autoincrement");
                str_probs.Append(", Produto text null COLLATE NOCASE");
                str_probs.Append(", ProdutoComp text null COLLATE NOCASE");
                str_probs.Append(", FormulaLote integer null ");
                str_probs.Append(", ControlaDataValidade_Fabrico integer null ");
                str_probs.Append(", Armazem text null COLLATE NOCASE");
                str_probs.Append(", Quantidade real null ");
                // Preco is NOCASE text here, while PrecoValor and ValorFinal are REAL. Numeric
                // ordering is only available on the REAL columns.
                str_probs.Append(", Preco text null COLLATE NOCASE");
                str_probs.Append(", PrecoValor real null ");
                str_probs.Append(", ValorFinal real null ");
                str_probs.Append(", Controla text null COLLATE NOCASE");
                str_probs.Append(", Observa text null COLLATE NOCASE");
                str_probs.Append(", PrecoVigora integer null ");
                str_probs.Append(", InibirMensagemAviso integer null ");
                str_probs.Append(", PrecoVigora_Comp integer null ");
                str_probs.Append(", ArmazensConsiderar text null COLLATE NOCASE");
                str_probs.Append(", DataInicial text null COLLATE NOCASE");
                str_probs.Append(", DataFinal text null COLLATE NOCASE");
                str_probs.Append(", QtyCtrl real null ");

                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();

                    // Unlike the other NumRegisto indexes in this method, this one is created
                    // without UNIQUE.
                    cmd.CommandText = "CREATE INDEX Composicao1 ON Composicao (NumRegisto)";
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
                #region TabLotes

                // TabLotes gets no index, so lookups by Codigo or Produto read the whole table.
                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table TabLotes (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                str_probs.Append(", DataValidade text null COLLATE NOCASE");
                str_probs.Append(", DataFabrico text null COLLATE NOCASE");
                str_probs.Append(", Observa text null COLLATE NOCASE");
                str_probs.Append(", Produto text null COLLATE NOCASE");

                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
                #region MovObras

                // This MovObras matches the "recolha_obras_ol1" definition column for column, in
                // the same order.
                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table MovObras (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", id text null COLLATE NOCASE");
                str_probs.Append(", Obra text null COLLATE NOCASE");
                str_probs.Append(", Armazem text null COLLATE NOCASE");
                str_probs.Append(", Localizacao text null COLLATE NOCASE");
                str_probs.Append(", TipoLancamento text null COLLATE NOCASE");
                str_probs.Append(", Data text null COLLATE NOCASE");
                str_probs.Append(", Produto text null COLLATE NOCASE");
                str_probs.Append(", Lote text null COLLATE NOCASE");
                str_probs.Append(", Estacao text null COLLATE NOCASE");
                str_probs.Append(", Sexo text null COLLATE NOCASE");
                str_probs.Append(", Referencia text null COLLATE NOCASE");
                str_probs.Append(", Modelo text null COLLATE NOCASE");
                str_probs.Append(", Cor text null COLLATE NOCASE");
                str_probs.Append(", Tamanho text null COLLATE NOCASE");
                str_probs.Append(", Comprimento text null COLLATE NOCASE");
                str_probs.Append(", Fornecedor text null COLLATE NOCASE");
                str_probs.Append(", Quantidade real null ");
                str_probs.Append(", Fase text null COLLATE NOCASE");
                str_probs.Append(", Auto text null COLLATE NOCASE");
                str_probs.Append(", Seccao text null COLLATE NOCASE");
                str_probs.Append(", Observacoes text null COLLATE NOCASE");
                str_probs.Append(", AutoFechado integer ");
                str_probs.Append(", Vendedor text null COLLATE NOCASE");
                str_probs.Append(", Utilizador text null COLLATE NOCASE");
                str_probs.Append(", SyncStatus text null COLLATE NOCASE");
                str_probs.Append(", recid text null COLLATE NOCASE");
                str_probs.Append(", RComposicao integer ");
                str_probs.Append(", TipoPrecoAplicar text null COLLATE NOCASE");
                str_probs.Append(", Preco real null "); //precos
                str_probs.Append(", OutUniCod text null COLLATE NOCASE");
                str_probs.Append(", OutUniQuant real null ");
                str_probs.Append(", UPCompra real null ");
                str_probs.Append(", UPCusto real null ");
                str_probs.Append(", PVendaDiv real null ");
                str_probs.Append(", ActualizaCustosDiversos integer ");
                str_probs.Append(", PDiversos integer ");
                str_probs.Append(", PRequisitado integer ");
                str_probs.Append(", POutUni integer ");
                str_probs.Append(", Enviado integer ");
                str_probs.Append(", pbase_recid text null COLLATE NOCASE");
                str_probs.Append(", RegistoLocal integer ");

                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "CREATE UNIQUE INDEX MovObras1 ON MovObras (NumRegisto)";
                    cmd.ExecuteNonQuery();

                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
                #region OutUnidades

                // OutUnidades is defined the same way here and in the "recolhadoccli_ins_1"
                // branch: key, Codigo, Descricao, and no index.
                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table OutUnidades (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();

                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
            }
            //END Tabelas da opcao recolha_obras_mov_ins1_ol
            #endregion
            #region pesq0
            //BEGIN Tabela pesq0
            if (opcao.Equals("pesq0")) {
                // Branch "pesq0". It creates AZ and AAZZ, each with a single nullable Letra text
                // column and no index.
                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table AZ (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Letra text null COLLATE NOCASE");
                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }


                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table AAZZ (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Letra text null COLLATE NOCASE");
                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }


            }
            //END Tabela pesq0
            #endregion
            #region pesq1
            //BEGIN Tabela pesq1
            if (opcao.Equals("pesq1")) {
                // Branch "pesq1". It creates Grupos, Familias and SubFamilias, all with the same
                // Codigo/Descricao shape and no indexes.
                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table Grupos (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }


                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table Familias (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }


                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table SubFamilias (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }
            }
            //END Tabela pesq1
            #endregion
            #region pesq2
            //BEGIN Tabela pesq2
            if (opcao.Equals("pesq2")) {
                // Branch "pesq2". It creates a single TabelaResult table, with Diversos and
                // Movimenta as nullable INTEGER columns.
                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table TabelaResult (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                str_probs.Append(", TipoCli text null COLLATE NOCASE");
                str_probs.Append(", Contribuinte text null COLLATE NOCASE");
                str_probs.Append(", Diversos integer null ");
                str_probs.Append(", Movimenta integer null ");

                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }
            }

            //END Tabela pesq2
            #endregion

            //-------------
            //NOVAS TABELAS
            //-------------
            #region recolhadoccli

            if (opcao.Equals("recolhadoccli")) {
                #region TabTipoMov

                // Branch "recolhadoccli". It creates TabTipoMov and DocAbertos. The same
                // TabTipoMov definition is repeated in "recolhadoccli_ins_0".
                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table TabTipoMov (");

                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                str_probs.Append(", Modulo text null COLLATE NOCASE");
                str_probs.Append(", AfectaCli text null COLLATE NOCASE");
                str_probs.Append(", AfectaFor text null COLLATE NOCASE");
                str_probs.Append(", AfectaStk text null COLLATE NOCASE");
                str_probs.Append(", GuiaTransp integer null ");
                str_probs.Append(", ControloHash integer null ");

                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
                #region DocAbertos

                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table DocAbertos (");

                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Tipo text null COLLATE NOCASE");
                str_probs.Append(", Cliente text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                // The totals are REAL, so arithmetic on them in SQL is floating point. For
                // example, 0.1 + 0.2 gives 0.30000000000000004, and results may need rounding for
                // display.
                str_probs.Append(", TotalMerc real null ");
                str_probs.Append(", TotalDesc real null ");
                str_probs.Append(", TotalIva real null ");
                str_probs.Append(", TotalDoc real null ");

                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
            }

            #endregion
            #region importadados

            // Branch "importadados". It creates only an Armazens table, with an extra Identifica
            // column and no indexes.
            if (opcao.Equals("importadados")) {
                #region Armazens

                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table Armazens (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                // Identifica has TEXT affinity but no collation, so it compares with BINARY rules:
                // "A" and "a" differ, unlike in the NOCASE columns around it.
                str_probs.Append(", Identifica text null ");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();

                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
            }

            #endregion
            #region recolhadoccli_editar

            // Branch "recolhadoccli_editar". It creates Linhas.
            if (opcao.Equals("recolhadoccli_editar")) {
                #region Linhas

                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table Linhas (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Identifica text null ");
                // NumRegistoMP is a plain nullable integer with no foreign-key constraint, so
                // nothing in the schema ties it to another table's NumRegisto.
                str_probs.Append(", NumRegistoMP integer null ");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                str_probs.Append(", IvaTabela text null COLLATE NOCASE");
                str_probs.Append(", IvaTaxa real null ");
                str_probs.Append(", IvaIncluido integer null ");
                str_probs.Append(", Armazem text null COLLATE NOCASE");
                str_probs.Append(", Localizacao text null COLLATE NOCASE");
                str_probs.Append(", Lote text null COLLATE NOCASE");
                str_probs.Append(", Estacao text null COLLATE NOCASE");
                str_probs.Append(", Sexo text null COLLATE NOCASE");
                str_probs.Append(", Referencia text null COLLATE NOCASE");
                str_probs.Append(", Modelo text null COLLATE NOCASE");
                str_probs.Append(", Cor text null COLLATE NOCASE");
                str_probs.Append(", Tamanho text null COLLATE NOCASE");
                str_probs.Append(", Comprimento text null COLLATE NOCASE");
                str_probs.Append(", Fornecedor text null COLLATE NOCASE");
                str_probs.Append(", Preco real null "); //precos
                str_probs.Append(", Quantidade real null ");
                str_probs.Append(", PVPAplicado text null COLLATE NOCASE");
                // Desconto1 to Desconto3 are separate REAL columns with no CHECK constraint, so
                // the schema accepts any number, including negatives or values above 100.
                str_probs.Append(", Desconto1 real null ");
                str_probs.Append(", Desconto2 real null ");
                str_probs.Append(", Desconto3 real null ");
                str_probs.Append(", UnidadeVenda text null COLLATE NOCASE");
                str_probs.Append(", Vendedor text null COLLATE NOCASE");
                str_probs.Append(", Observacoes text null COLLATE NOCASE");

                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
            }

            #endregion
            #region recolhadoccli_ins_0

            // Branch "recolhadoccli_ins_0". It creates Armazens, ParamGeral and TabTipoMov, in
            // that order.
            if (opcao.Equals("recolhadoccli_ins_0")) {
                #region Armazens

                // Without any index, this Armazens accepts duplicate Codigo values, unlike the
                // Armazens of "recolha_obras_mov_ins_ol".
                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table Armazens (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();

                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
                #region ParamGeral

                // This ParamGeral shares its first thirteen columns after NumRegisto with the
                // "recolha_obras_mov_ins_ol" version, then differs. It adds ArmazemDef, QuantDef,
                // AltArmazem and the Para... integer columns in place of Comando and the columns
                // after it. It also gets no index.
                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table ParamGeral (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", ZerarProduto integer");
                str_probs.Append(", CasaDec integer");
                str_probs.Append(", CasaDecPreco integer");
                str_probs.Append(", CasaDecQuant integer");
                str_probs.Append(", NomeEmpresa text null COLLATE NOCASE");
                str_probs.Append(", ContribuinteEmpresa text null COLLATE NOCASE");
                str_probs.Append(", NomeEstacao text null COLLATE NOCASE");
                str_probs.Append(", NomeSexo text null COLLATE NOCASE");
                str_probs.Append(", NomeReferencia text null COLLATE NOCASE");
                str_probs.Append(", NomeModelo text null COLLATE NOCASE");
                str_probs.Append(", NomeCor text null COLLATE NOCASE");
                str_probs.Append(", NomeTamanho text null COLLATE NOCASE");
                str_probs.Append(", NomeComprimento text null COLLATE NOCASE");
                str_probs.Append(", ArmazemDef text null COLLATE NOCASE");
                str_probs.Append(", QuantDef real null ");
                str_probs.Append(", AltArmazem integer");
                str_probs.Append(", ParaQuant integer");
                str_probs.Append(", ParaPreco integer");
                str_probs.Append(", ParaDesc1 integer");
                str_probs.Append(", ParaDesc2 integer");
                str_probs.Append(", ParaDesc3 integer");
                str_probs.Append(", ParaObsLin integer");

                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();

                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
                #region TabTipoMov

                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table TabTipoMov (");

                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                str_probs.Append(", Modulo text null COLLATE NOCASE");
                str_probs.Append(", AfectaCli text null COLLATE NOCASE");
                str_probs.Append(", AfectaFor text null COLLATE NOCASE");
                str_probs.Append(", AfectaStk text null COLLATE NOCASE");
                str_probs.Append(", GuiaTransp integer null ");
                str_probs.Append(", ControloHash integer null ");

                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
            }

            #endregion
            #region recolhadoccli_ins_1

            // Branch "recolhadoccli_ins_1". It creates Produto, RegistoLancado and OutUnidades, in
            // that order.
            if (opcao.Equals("recolhadoccli_ins_1")) {
                #region Produto

                str_probs = new System.Text.StringBuilder();
                // Produto (singular) is a separate table from Produtos. Prices, discounts and
                // stock fields are each kept in their own nullable column, and there is no index.
                str_probs.Append("Create Table Produto (");

                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");

                str_probs.Append(", IvaTabVenda text null COLLATE NOCASE");
                str_probs.Append(", IvaTaxaVenda real null ");
                str_probs.Append(", IvaIncluido integer null ");

                str_probs.Append(", TipoProduto text null COLLATE NOCASE");
                str_probs.Append(", Armazem text null COLLATE NOCASE");
                str_probs.Append(", Localizacao text null COLLATE NOCASE");
                str_probs.Append(", Lote text null COLLATE NOCASE");
                str_probs.Append(", Estacao text null COLLATE NOCASE");
                str_probs.Append(", Sexo text null COLLATE NOCASE");
                str_probs.Append(", Referencia text null COLLATE NOCASE");
                str_probs.Append(", Modelo text null COLLATE NOCASE");
                str_probs.Append(", Cor text null COLLATE NOCASE");
                str_probs.Append(", Tamanho text null COLLATE NOCASE");
                str_probs.Append(", Comprimento text null COLLATE NOCASE");
                str_probs.Append(", Fornecedor text null COLLATE NOCASE");
                // Existencia and the price columns after it are independent REAL columns. For
                // example, PrecoVenda and PrecoVendaSemIva are both stored as written, and the
                // schema does not derive one from the other.
                str_probs.Append(", Existencia real null "); //precos
                str_probs.Append(", PrecoVenda real null ");
                str_probs.Append(", PrecoVendaSemIva real null ");
                str_probs.Append(", PrecoVenda1 real null ");
                str_probs.Append(", PrecoVenda2 real null ");
                str_probs.Append(", PrecoVenda3 real null ");
                str_probs.Append(", PrecoVenda4 real null ");
                str_probs.Append(", PrecoVenda5 real null ");
                str_probs.Append(", PrecoVenda6 real null ");
                str_probs.Append(", PrecoVenda7 real null ");
                str_probs.Append(", PrecoLote real null ");
                // PrecoEmPromocao and DescontoEmPromocao are NOCASE text, while the amount columns
                // beside them are REAL.
                str_probs.Append(", PrecoEmPromocao text null COLLATE NOCASE");
                str_probs.Append(", Desconto1 real null ");
                str_probs.Append(", Desconto2 real null ");
                str_probs.Append(", Desconto3 real null ");
                str_probs.Append(", MaxDesconto1 real null ");
                str_probs.Append(", MaxDesconto2 real null ");
                str_probs.Append(", MaxDesconto3 real null ");
                str_probs.Append(", DescontoEmPromocao text null COLLATE NOCASE");
                str_probs.Append(", DescontoPromocaoValor real null ");
                str_probs.Append(", UnidadeVenda text null COLLATE NOCASE");
                str_probs.Append(", Vendedor text null COLLATE NOCASE");
                str_probs.Append(", CtrlExistencia integer null ");
                // LoteDataFabrico and LoteDataValidade have no collation, so they compare with
                // BINARY rules, unlike the NOCASE date columns elsewhere.
                str_probs.Append(", LoteDataFabrico text null ");
                str_probs.Append(", LoteDataValidade text null ");
                str_probs.Append(", ProdutoDiversos integer null ");
                str_probs.Append(", ProdutoOutUni integer null ");
                str_probs.Append(", OutUniDefault text null COLLATE NOCASE");
                str_probs.Append(", ProdutoServicos integer null ");
                str_probs.Append(", ClienteIRS integer null ");
                str_probs.Append(", ClienteIRSTaxa real null ");
                str_probs.Append(", PrecoCompra real null ");
                str_probs.Append(", PrecoCusto real null ");
                str_probs.Append(", ProdutoComposicao integer null ");
                str_probs.Append(", ProdutoPreco integer null ");
                str_probs.Append(", InibirMensagemAviso integer null ");
                str_probs.Append(", FormulaLote integer null ");
                str_probs.Append(", ControlaDataValidade_Fabrico integer null ");

                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
                #region RegistoLancado

                // RegistoLancado follows the Linhas layout of "recolhadoccli_editar" but has no
                // NumRegistoMP, Descricao or Quantidade. It uses IvaTabVenda and IvaTaxaVenda
                // where Linhas has IvaTabela and IvaTaxa.
                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table RegistoLancado (");

                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Identifica text null ");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", IvaTabVenda text null COLLATE NOCASE");
                str_probs.Append(", IvaTaxaVenda real null ");
                str_probs.Append(", IvaIncluido integer null ");
                str_probs.Append(", Armazem text null COLLATE NOCASE");
                str_probs.Append(", Localizacao text null COLLATE NOCASE");
                str_probs.Append(", Lote text null COLLATE NOCASE");
                str_probs.Append(", Estacao text null COLLATE NOCASE");
                str_probs.Append(", Sexo text null COLLATE NOCASE");
                str_probs.Append(", Referencia text null COLLATE NOCASE");
                str_probs.Append(", Modelo text null COLLATE NOCASE");
                str_probs.Append(", Cor text null COLLATE NOCASE");
                str_probs.Append(", Tamanho text null COLLATE NOCASE");
                str_probs.Append(", Comprimento text null COLLATE NOCASE");
                str_probs.Append(", Fornecedor text null COLLATE NOCASE");
                str_probs.Append(", Preco real null "); //precos
                str_probs.Append(", PVPAplicado text null COLLATE NOCASE");
                str_probs.Append(", Desconto1 real null ");
                str_probs.Append(", Desconto2 real null ");
                str_probs.Append(", Desconto3 real null ");
                str_probs.Append(", UnidadeVenda text null COLLATE NOCASE");
                str_probs.Append(", Vendedor text null COLLATE NOCASE");
                str_probs.Append(", Observacoes text null COLLATE NOCASE");


                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
                #region OutUnidades

                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table OutUnidades (");
                str_probs.Append("NumRegisto integer primary key autoincrement");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();

                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
            }

            #region opcao recolhadoccli_ins_1_composicao

            // Tested on its own, apart from "recolhadoccli_ins_1". Because Equals is exact, the
            // longer string never triggers the shorter branch, and this branch creates only
            // Composicao.
            if (opcao.Equals("recolhadoccli_ins_1_composicao")) {
                #region Composicao

                str_probs = new System.Text.StringBuilder();
                str_probs.Append("Create Table Composicao (");
                str_probs.Append("  NumRegisto integer primary key autoincrement");
                // NumRegistoMP links rows by value only. There is no foreign key, so deleting the
                // row it points at leaves these rows in place.
                str_probs.Append(", NumRegistoMP integer null ");
                str_probs.Append(", Codigo text null COLLATE NOCASE");
                str_probs.Append(", Descricao text null COLLATE NOCASE");
                str_probs.Append(", Quantidade real null ");
                str_probs.Append(", Preco real null ");
                str_probs.Append(", Armazem text null COLLATE NOCASE");
                str_probs.Append(", Localizacao text null COLLATE NOCASE");
                str_probs.Append(", Lote text null COLLATE NOCASE");
                str_probs.Append(", CtrlLote text null COLLATE NOCASE");
                str_probs.Append(", Existencia real null ");
                str_probs.Append(", DataFabrico text null COLLATE NOCASE");
                str_probs.Append(", DataValidade text null COLLATE NOCASE");

                str_probs.Append(")");

                try {
                    cmd.CommandText = str_probs.ToString();
                    cmd.ExecuteNonQuery();
                } catch (SQLiteException e) {
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }

                #endregion
            }

            #endregion

            #endregion

            // Reached after the matching branch finishes, or directly when no branch matched. The
            // connection is closed so this method holds no handle on the database when it returns.
            cmd.Dispose();
            conn.Close();
            conn.Dispose();

            // Success returns the connection string "Data Source=<path>;", not the bare path; the
            // path itself is in filecreated. For an unmatched option this is still returned,
            // pointing at a database with no tables at all, since sqlite_sequence appears only
            // with the first AUTOINCREMENT table.
            return SourceSQLite;
        }

        #endregion


        #endregion
    }
}
