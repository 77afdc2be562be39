/*
 * Two private methods each build a new, empty SQLite file on the server for the Android side and
 * return its connection string. The file name is made from the server base path, the db prefix,
 * the uid and a per-second timestamp. Both methods follow the same sequence: build the path, and
 * if it is taken return "exp_exists"; otherwise store the path in filecreated, create and open the
 * file, switch off journaling and synchronous writes, then run one CREATE per table. A
 * SQLiteException from any CREATE closes everything and returns "exp_" plus the message. Success
 * returns a string starting with "Data Source=".
 */
using System;
using System.Text;

namespace AldeRel {
    public partial class AldeRel : EN_IAndroidImport {
        /// <summary>
        /// Cria a db de transferencia entre armazens para o Android
        /// </summary>
        private string CriaDBAutilTempTransf(string db, string uid, ref string filecreated) {
            // Each table follows the same pattern: a fresh StringBuilder, then a try around
            // ExecuteNonQuery that cleans up and returns on error. A new table therefore needs its
            // own copy of that block, placed before the final Dispose/Close.
            string ServerBasePath = MainMod.GetServerBasePath(),
                   formatoFicheiroDB = "{0}\\{1}_{2}_{3}.db3",
                   db_full_path,
                   connString;
            System.Data.SQLite.SQLiteConnection connectdb;
            System.Data.SQLite.SQLiteCommand sql;
            System.Text.StringBuilder strbSQL;
            System.Data.SQLite.SQLiteException e;
            // The timestamp has the form yyyy_MM_dd_HH_mm_ss, so its smallest unit is one second.
            // For example, with base path P, db "transf" and uid "42", the path is
            // P\transf_42_<timestamp>.db3. Two calls with the same db and uid in the same second
            // compute the same path.
            db_full_path = string.Format(formatoFicheiroDB, ServerBasePath, db, uid, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));
            // A file with three underscores appended to the computed name also counts as taken.
            // This check is the only thing that stops two builds from sharing a name, because
            // CreateFile below would otherwise create over the same path.
            if (System.IO.File.Exists(db_full_path) || System.IO.File.Exists(db_full_path + "___")) {
                // The caller gets "exp_exists" and no file is touched. filecreated keeps whatever
                // value the caller passed in, because it is only assigned in the else branch.
                MainMod.Espera(1000);
                return "exp_exists";
            } else {
                // filecreated is assigned before anything is written. If an "exp_" error comes
                // back later in this method, it still names the partly built file, which is left
                // on disk.
                filecreated = db_full_path;
                connString = string.Format("Data Source={0};", db_full_path);
                System.Data.SQLite.SQLiteConnection.CreateFile(db_full_path);
                connectdb = new System.Data.SQLite.SQLiteConnection(connString);
                connectdb.Open();
                sql = new System.Data.SQLite.SQLiteCommand(connectdb);
                // With journal_mode OFF, SQLite writes no rollback journal. A failure part way
                // through a statement can therefore leave the file in an inconsistent state.
                sql.CommandText = "PRAGMA journal_mode = OFF";
                sql.ExecuteNonQuery();
                // synchronous = 0 is SQLite's OFF level. Writes are handed to the operating system
                // without waiting for them to reach disk, which speeds up the many CREATE
                // statements but gives no durability if power is lost.
                sql.CommandText = "PRAGMA synchronous = 0";
                sql.ExecuteNonQuery();
                // criar tabelas
                strbSQL = new System.Text.StringBuilder();
                // Configura holds only an autoincrement key and a case-insensitive text column
                // Comando.
                strbSQL.Append("create table Configura (");
                strbSQL.Append("NumRegisto integer primary key autoincrement");
                strbSQL.Append(",Comando text null COLLATE NOCASE");
                strbSQL.Append(")");
                // Only the CREATE is inside the try. Any error type other than SQLiteException is
                // not caught and skips the cleanup.
                try {
                    sql.CommandText = strbSQL.ToString();
                    sql.ExecuteNonQuery();
                } catch (System.Data.SQLite.SQLiteException ex) {
                    e = ex;
                    // The cleanup order is: dispose the command, then close and dispose the
                    // connection, then return. The file and any tables created before the failure
                    // remain.
                    sql.Dispose();
                    connectdb.Close();
                    connectdb.Dispose();
                    // The SQLite message follows the "exp_" prefix. For example, a duplicate table
                    // gives "exp_" followed by the library's text about the table already
                    // existing.
                    return string.Format("exp_{0}", e.Message);
                }
                strbSQL = new System.Text.StringBuilder();
                // TransferenciasArmazens has one row per product line of a transfer, with origin
                // and destination warehouse and location columns side by side.
                strbSQL.Append("create table TransferenciasArmazens (");
                strbSQL.Append("NumRegisto integer primary key autoincrement");
                // TipoOpcao is declared integer with COLLATE NOCASE. SQLite accepts the collation
                // on any column, and it only affects comparisons of text values.
                strbSQL.Append(",TipoOpcao integer null COLLATE NOCASE");
                strbSQL.Append(",Produto text null COLLATE NOCASE");
                strbSQL.Append(",IvaTabVenda text null COLLATE NOCASE");
                strbSQL.Append(",IvaTabCompra text null COLLATE NOCASE");
                strbSQL.Append(",ArmOri text null COLLATE NOCASE");
                strbSQL.Append(",ArmDest text null COLLATE NOCASE");
                strbSQL.Append(",Observacoes text null COLLATE NOCASE");
                strbSQL.Append(",Vendedor text null COLLATE NOCASE");
                strbSQL.Append(",LocalizacaoOrigem text null COLLATE NOCASE");
                strbSQL.Append(",LocalizacaoDestino text null COLLATE NOCASE");
                strbSQL.Append(",Lote text null COLLATE NOCASE");
                strbSQL.Append(",Estacao text null COLLATE NOCASE");
                strbSQL.Append(",Sexo text null COLLATE NOCASE");
                strbSQL.Append(",Referencia text null COLLATE NOCASE");
                strbSQL.Append(",Modelo text null COLLATE NOCASE");
                strbSQL.Append(",Cor text null COLLATE NOCASE");
                strbSQL.Append(",Tamanho text null COLLATE NOCASE");
                strbSQL.Append(",Comprimento text null COLLATE NOCASE");
                strbSQL.Append(",Fornecedor text null COLLATE NOCASE");
                // Quantidade is real and has no collation, so numeric comparisons and sums behave
                // as numbers.
                strbSQL.Append(",Quantidade real null ");
                strbSQL.Append(",DataSys text null COLLATE NOCASE");
                strbSQL.Append(",Utilizador text null COLLATE NOCASE");
                strbSQL.Append(",Identifica text null COLLATE NOCASE");
                // NumRegistoPI is a plain nullable integer. No foreign key or index ties it to
                // another table in this file.
                strbSQL.Append(",NumRegistoPI integer null ");
                strbSQL.Append(")");
                try {
                    sql.CommandText = strbSQL.ToString();
                    sql.ExecuteNonQuery();
                } catch (System.Data.SQLite.SQLiteException ex) {
                    e = ex;
                    sql.Dispose();
                    connectdb.Close();
                    connectdb.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }
                strbSQL = new System.Text.StringBuilder();
                // DocFor and DocCli have the same layout except for two columns. Here the third
                // column is Fornecedor and the last but one is Fornece; in DocCli they are Cliente
                // and Fornecedor.
                strbSQL.Append("Create Table DocFor (");
                strbSQL.Append("NumRegisto integer primary key autoincrement");
                strbSQL.Append(", Utilizador text null COLLATE NOCASE");
                strbSQL.Append(", Vendedor text null COLLATE NOCASE");
                strbSQL.Append(", Fornecedor text null COLLATE NOCASE");
                strbSQL.Append(", Tipo text null COLLATE NOCASE");
                strbSQL.Append(", Armazem text null COLLATE NOCASE");
                strbSQL.Append(", Localizacao text null COLLATE NOCASE");
                strbSQL.Append(", Produto text null COLLATE NOCASE");
                strbSQL.Append(", Descricao text null COLLATE NOCASE");
                // Quantidade is real, and its COLLATE NOCASE only matters if text values end up
                // stored in it.
                strbSQL.Append(", Quantidade real null COLLATE NOCASE");
                // Each attribute comes as a pair of columns ending in C and D, from LoteC/LoteD to
                // ComprimentoC/ComprimentoD. Code that fills these tables must supply both columns
                // of each pair.
                strbSQL.Append(", LoteC text null COLLATE NOCASE");
                strbSQL.Append(", LoteD text null COLLATE NOCASE");
                strbSQL.Append(", LoteDataFabrico text null COLLATE NOCASE");
                strbSQL.Append(", LoteDataValidade text null COLLATE NOCASE");
                strbSQL.Append(", EstacaoC text null COLLATE NOCASE");
                strbSQL.Append(", EstacaoD text null COLLATE NOCASE");
                strbSQL.Append(", SexoC text null COLLATE NOCASE");
                strbSQL.Append(", SexoD text null COLLATE NOCASE");
                strbSQL.Append(", ReferenciaC text null COLLATE NOCASE");
                strbSQL.Append(", ReferenciaD text null COLLATE NOCASE");
                strbSQL.Append(", ModeloC text null COLLATE NOCASE");
                strbSQL.Append(", ModeloD text null COLLATE NOCASE");
                strbSQL.Append(", CorC text null COLLATE NOCASE");
                strbSQL.Append(", CorD text null COLLATE NOCASE");
                strbSQL.Append(", TamanhoC text null COLLATE NOCASE");
                strbSQL.Append(", TamanhoD text null COLLATE NOCASE");
                strbSQL.Append(", ComprimentoC text null COLLATE NOCASE");
                strbSQL.Append(", ComprimentoD text null COLLATE NOCASE");
                strbSQL.Append(", Fornece text null COLLATE NOCASE");
                strbSQL.Append(", Identifica text null COLLATE NOCASE");
                strbSQL.Append(")");
                try {
                    sql.CommandText = strbSQL.ToString();
                    sql.ExecuteNonQuery();
                } catch (System.Data.SQLite.SQLiteException ex) {
                    e = ex;
                    sql.Dispose();
                    connectdb.Close();
                    connectdb.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }
                strbSQL = new System.Text.StringBuilder();
                // DocCli mirrors DocFor column for column, so a change to one layout usually needs
                // the same change in the other to keep them aligned.
                strbSQL.Append("Create Table DocCli (");
                strbSQL.Append("NumRegisto integer primary key autoincrement");
                strbSQL.Append(", Utilizador text null COLLATE NOCASE");
                strbSQL.Append(", Vendedor text null COLLATE NOCASE");
                strbSQL.Append(", Cliente text null COLLATE NOCASE");
                strbSQL.Append(", Tipo text null COLLATE NOCASE");
                strbSQL.Append(", Armazem text null COLLATE NOCASE");
                strbSQL.Append(", Localizacao text null COLLATE NOCASE");
                strbSQL.Append(", Produto text null COLLATE NOCASE");
                strbSQL.Append(", Descricao text null COLLATE NOCASE");
                strbSQL.Append(", Quantidade real null COLLATE NOCASE");
                strbSQL.Append(", LoteC text null COLLATE NOCASE");
                strbSQL.Append(", LoteD text null COLLATE NOCASE");
                strbSQL.Append(", LoteDataFabrico text null COLLATE NOCASE");
                strbSQL.Append(", LoteDataValidade text null COLLATE NOCASE");
                strbSQL.Append(", EstacaoC text null COLLATE NOCASE");
                strbSQL.Append(", EstacaoD text null COLLATE NOCASE");
                strbSQL.Append(", SexoC text null COLLATE NOCASE");
                strbSQL.Append(", SexoD text null COLLATE NOCASE");
                strbSQL.Append(", ReferenciaC text null COLLATE NOCASE");
                strbSQL.Append(", ReferenciaD text null COLLATE NOCASE");
                strbSQL.Append(", ModeloC text null COLLATE NOCASE");
                strbSQL.Append(", ModeloD text null COLLATE NOCASE");
                strbSQL.Append(", CorC text null COLLATE NOCASE");
                strbSQL.Append(", CorD text null COLLATE NOCASE");
                strbSQL.Append(", TamanhoC text null COLLATE NOCASE");
                strbSQL.Append(", TamanhoD text null COLLATE NOCASE");
                strbSQL.Append(", ComprimentoC text null COLLATE NOCASE");
                strbSQL.Append(", ComprimentoD text null COLLATE NOCASE");
                strbSQL.Append(", Fornecedor text null COLLATE NOCASE");
                strbSQL.Append(", Identifica text null COLLATE NOCASE");
                strbSQL.Append(")");
                try {
                    sql.CommandText = strbSQL.ToString();
                    sql.ExecuteNonQuery();
                } catch (System.Data.SQLite.SQLiteException ex) {
                    e = ex;
                    sql.Dispose();
                    connectdb.Close();
                    connectdb.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }
                strbSQL = new System.Text.StringBuilder();
                // ProdutosInventario has both Quantidade and Existencia as real values, plus
                // Inventariado as an integer flag column. No index is created on it or on any
                // other table in this method, so every lookup scans the table.
                strbSQL.Append("Create Table ProdutosInventario (");
                strbSQL.Append("NumRegisto integer primary key autoincrement");
                strbSQL.Append(", Codigo text null COLLATE NOCASE");
                strbSQL.Append(", CodigoBarras text null COLLATE NOCASE");
                strbSQL.Append(", IvaTabVenda text null COLLATE NOCASE");
                strbSQL.Append(", IvaTabCompra text null COLLATE NOCASE");
                strbSQL.Append(", Descricao text null COLLATE NOCASE");
                strbSQL.Append(", TipoProduto text null COLLATE NOCASE");
                strbSQL.Append(", Grupo text null COLLATE NOCASE");
                strbSQL.Append(", Familia text null COLLATE NOCASE");
                strbSQL.Append(", Subfamilia text null COLLATE NOCASE");
                strbSQL.Append(", Armazem text null COLLATE NOCASE");
                strbSQL.Append(", Localizacao text null COLLATE NOCASE");
                strbSQL.Append(", Lote text null COLLATE NOCASE");
                strbSQL.Append(", Estacao text null COLLATE NOCASE");
                strbSQL.Append(", Sexo text null COLLATE NOCASE");
                strbSQL.Append(", Referencia text null COLLATE NOCASE");
                strbSQL.Append(", Modelo text null COLLATE NOCASE");
                strbSQL.Append(", Cor text null COLLATE NOCASE");
                strbSQL.Append(", Tamanho text null COLLATE NOCASE");
                strbSQL.Append(", Comprimento text null COLLATE NOCASE");
                strbSQL.Append(", Fornecedor text null COLLATE NOCASE");
                strbSQL.Append(", Quantidade real null ");
                strbSQL.Append(", Existencia real null ");
                strbSQL.Append(", Inventariado integer null ");
                strbSQL.Append(", Identifica text null COLLATE NOCASE");
                strbSQL.Append(", DataSys text null COLLATE NOCASE");
                strbSQL.Append(")");
                try {
                    sql.CommandText = strbSQL.ToString();
                    sql.ExecuteNonQuery();
                } catch (System.Data.SQLite.SQLiteException ex) {
                    e = ex;
                    sql.Dispose();
                    connectdb.Close();
                    connectdb.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }
                // This normal exit disposes the command and the connection in the same order as
                // the error paths. Only this path reaches the return of connString.
                sql.Dispose();
                connectdb.Close();
                connectdb.Dispose();
            }
            // connString has the form "Data Source=<full path>;". It is returned only after every
            // CREATE has succeeded, so a value without the "exp_" prefix means all five tables
            // exist.
            return connString;
        }
        
        /// <summary>
        /// This method builds a separate file with product, warehouse, lot, reference and tax
        /// tables. Unlike the previous method, it also creates indexes, and it checks only the
        /// exact path, not the variant with "___" appended.
        /// </summary>
        private string CriaDBAUtilTransf(string db, string uid, ref string filecreated) {
            string ServerBasePath = MainMod.GetServerBasePath(),
                   formatoFicheiroDB = "{0}\\{1}_{2}_{3}.db3",
                   db_full_path,
                   connString;
            System.Data.SQLite.SQLiteConnection connectdb;
            System.Data.SQLite.SQLiteCommand sql;
            System.Text.StringBuilder strbSQL;
            System.Data.SQLite.SQLiteException e;
            // The name format and the per-second timestamp are the same as in the previous method.
            // A call that shares db and uid with the previous method in the same second therefore
            // computes the same path.
            db_full_path = string.Format(formatoFicheiroDB, ServerBasePath, db, uid, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));
            // Only the exact path is tested here. A file named with "___" appended does not block
            // creation.
            if (System.IO.File.Exists(db_full_path)) {
                MainMod.Espera(1000);
                return "exp_exists";
            } else {
                // As before, filecreated names the file even if a later CREATE fails and "exp_" is
                // returned.
                filecreated = db_full_path;
                connString = string.Format("Data Source={0};", db_full_path);
                System.Data.SQLite.SQLiteConnection.CreateFile(db_full_path);
                connectdb = new System.Data.SQLite.SQLiteConnection(connString);
                connectdb.Open();
                sql = new System.Data.SQLite.SQLiteCommand(connectdb);
                sql.CommandText = "PRAGMA journal_mode = OFF";
                sql.ExecuteNonQuery();
                sql.CommandText = "PRAGMA synchronous = 0";
                sql.ExecuteNonQuery();
                // criar tabelas
                strbSQL = new System.Text.StringBuilder();
                // In Produtos, Lote, Referencia and Medic are integer columns, while Referencia in
                // Produto below is text. Code copying between the two tables has to allow for that
                // difference.
                strbSQL.Append("Create Table Produtos (");
                strbSQL.Append("NumRegisto integer primary key autoincrement");
                strbSQL.Append(", Codigo text null COLLATE NOCASE");
                strbSQL.Append(", Descricao text null COLLATE NOCASE");
                strbSQL.Append(", Situacao text null COLLATE NOCASE");
                strbSQL.Append(", Grupo text null COLLATE NOCASE");
                strbSQL.Append(", Familia text null COLLATE NOCASE");
                strbSQL.Append(", SubFamilia text null COLLATE NOCASE");
                strbSQL.Append(", UnidadeCompra text null COLLATE NOCASE");
                strbSQL.Append(", UnidadeVenda text null COLLATE NOCASE");
                strbSQL.Append(", PrecoVenda1 real NULL");
                strbSQL.Append(", PrecoVenda2 real NULL");
                strbSQL.Append(", PrecoVenda3 real NULL");
                strbSQL.Append(", PrecoVenda4 real NULL");
                strbSQL.Append(", PrecoVenda5 real NULL");
                strbSQL.Append(", PrecoVenda6 real NULL");
                strbSQL.Append(", PrecoVenda7 real NULL");
                strbSQL.Append(", IvaTaxaVenda real NULL");
                strbSQL.Append(", IvaTaxaCompra real NULL");
                strbSQL.Append(", Lote integer NULL");
                strbSQL.Append(", Referencia integer NULL");
                strbSQL.Append(", Medic integer NULL");
                strbSQL.Append(", CodigoProForneceExterno text null COLLATE NOCASE");
                strbSQL.Append(", CodigoProForneceLocal text null COLLATE NOCASE");
                strbSQL.Append(")");
                try {
                    sql.CommandText = strbSQL.ToString();
                    sql.ExecuteNonQuery();
                    // The unique index on Codigo makes any insert with a repeated Codigo fail.
                    // Case is ignored through the NOCASE collation, so "a1" and "A1" count as the
                    // same code. SQLite still allows several rows with a NULL Codigo.
                    sql.CommandText = "CREATE UNIQUE INDEX Produtos0 ON Produtos (Codigo)";
                    sql.ExecuteNonQuery();
                    // Produtos1 is not unique, so many products may share a Descricao. It only
                    // speeds up searches and ordering by description.
                    sql.CommandText = "CREATE INDEX Produtos1 ON Produtos (Descricao)";
                    sql.ExecuteNonQuery();
                } catch (System.Data.SQLite.SQLiteException ex) {
                    e = ex;
                    sql.Dispose();
                    connectdb.Close();
                    connectdb.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }
                strbSQL = new System.Text.StringBuilder();
                // Produto repeats the seven price columns and adds lot-control flags, VAT fields
                // and a Foto BLOB for image bytes.
                strbSQL.Append("Create Table Produto (");
                strbSQL.Append("NumRegisto integer primary key autoincrement");
                strbSQL.Append(", Codigo text null COLLATE NOCASE");
                strbSQL.Append(", Descricao text null COLLATE NOCASE");
                strbSQL.Append(", PrecoVenda1 real null");
                strbSQL.Append(", PrecoVenda2 real null");
                strbSQL.Append(", PrecoVenda3 real null");
                strbSQL.Append(", PrecoVenda4 real null");
                strbSQL.Append(", PrecoVenda5 real null");
                strbSQL.Append(", PrecoVenda6 real null");
                strbSQL.Append(", PrecoVenda7 real null");
                strbSQL.Append(", UnidadeVenda text null COLLATE NOCASE");
                strbSQL.Append(", Lote integer null");
                strbSQL.Append(", FormulaLote integer null");
                strbSQL.Append(", ControlaDataValidade_Fabrico integer null");
                strbSQL.Append(", IvaIncluido integer null");
                strbSQL.Append(", TaxaIva real null");
                strbSQL.Append(", Referencia text null COLLATE NOCASE");
                strbSQL.Append(", Foto BLOB null  ");
                strbSQL.Append(", Observa text null COLLATE NOCASE");
                strbSQL.Append(")");
                try {
                    sql.CommandText = strbSQL.ToString();
                    sql.ExecuteNonQuery();
                    // NumRegisto is already the integer primary key, so the extra unique index
                    // adds no new constraint.
                    sql.CommandText = "CREATE UNIQUE INDEX Produto0 ON Produto (NumRegisto)";
                    sql.ExecuteNonQuery();
                } catch (System.Data.SQLite.SQLiteException ex) {
                    e = ex;
                    sql.Dispose();
                    connectdb.Close();
                    connectdb.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }
                strbSQL = new System.Text.StringBuilder();
                strbSQL.Append("Create Table Armazens (");
                // In Armazens, NumRegisto is a plain nullable integer, not an autoincrement key.
                // Inserts must supply it themselves.
                strbSQL.Append("NumRegisto integer null");
                strbSQL.Append(", Codigo text null COLLATE NOCASE");
                strbSQL.Append(", Descricao text null COLLATE NOCASE");
                strbSQL.Append(", Existencia real null");
                strbSQL.Append(")");
                try {
                    sql.CommandText = strbSQL.ToString();
                    sql.ExecuteNonQuery();
                    // The unique index forbids two warehouses with the same non-null NumRegisto.
                    // Rows whose NumRegisto is NULL are not blocked by it.
                    sql.CommandText = "CREATE UNIQUE INDEX Armazens0 ON Armazens (NumRegisto)";
                    sql.ExecuteNonQuery();
                } catch (System.Data.SQLite.SQLiteException ex) {
                    e = ex;
                    sql.Dispose();
                    connectdb.Close();
                    connectdb.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }
                strbSQL = new System.Text.StringBuilder();
                // Lotes stores lot number, manufacture and expiry dates as text, plus stock per
                // warehouse and location.
                strbSQL.Append("Create Table Lotes (");
                strbSQL.Append("NumRegisto integer primary key autoincrement");
                strbSQL.Append(", Armazem text null COLLATE NOCASE");
                strbSQL.Append(", Lote text null COLLATE NOCASE");
                strbSQL.Append(", DataFabrico text null COLLATE NOCASE");
                strbSQL.Append(", DataValidade text null COLLATE NOCASE");
                strbSQL.Append(", Localizacao text null COLLATE NOCASE");
                strbSQL.Append(", Existencia real null");
                strbSQL.Append(")");
                try {
                    sql.CommandText = strbSQL.ToString();
                    sql.ExecuteNonQuery();
                    // The index is on the NumRegisto key only. Lookups by Armazem or Lote scan the
                    // table.
                    sql.CommandText = "CREATE UNIQUE INDEX Lotes1 ON Lotes (NumRegisto)";
                    sql.ExecuteNonQuery();
                } catch (System.Data.SQLite.SQLiteException ex) {
                    e = ex;
                    sql.Dispose();
                    connectdb.Close();
                    connectdb.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }
                strbSQL = new System.Text.StringBuilder();
                // Referencias keeps stock per combination of season, sex, reference, model,
                // colour, size and length in a given warehouse and location.
                strbSQL.Append("Create Table Referencias (");
                strbSQL.Append("NumRegisto integer primary key autoincrement");
                strbSQL.Append(", Localizacao text null COLLATE NOCASE");
                strbSQL.Append(", Armazem text null COLLATE NOCASE");
                strbSQL.Append(", Estacao text null COLLATE NOCASE");
                strbSQL.Append(", Sexo text null COLLATE NOCASE");
                strbSQL.Append(", Referencia text null COLLATE NOCASE");
                strbSQL.Append(", Modelo text null COLLATE NOCASE");
                strbSQL.Append(", Cor text null COLLATE NOCASE");
                strbSQL.Append(", Tamanho text null COLLATE NOCASE");
                strbSQL.Append(", Comprimento text null COLLATE NOCASE");
                strbSQL.Append(", Fornece text null COLLATE NOCASE");
                strbSQL.Append(", Existencia real null");
                strbSQL.Append(")");
                try {
                    sql.CommandText = strbSQL.ToString();
                    sql.ExecuteNonQuery();
                    // As with Lotes, the only index is on NumRegisto. The attribute columns are
                    // not indexed.
                    sql.CommandText = "CREATE UNIQUE INDEX Referencias1 ON Referencias (NumRegisto)";
                    sql.ExecuteNonQuery();
                } catch (System.Data.SQLite.SQLiteException ex) {
                    e = ex;
                    sql.Dispose();
                    connectdb.Close();
                    connectdb.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }
                strbSQL = new System.Text.StringBuilder();
                strbSQL.Append("Create Table ProdutosImpostos (");
                // ProdutosImpostos holds tax rows keyed by the Produto code. It carries three
                // factors, incidence flags and seven ConvertePV values that line up with the seven
                // sale prices.
                strbSQL.Append("  NumRegisto integer primary key autoincrement");
                strbSQL.Append(",Produto text null COLLATE NOCASE ");
                strbSQL.Append(",Codigo text null COLLATE NOCASE ");
                strbSQL.Append(",ValorUnitario real null ");
                strbSQL.Append(",Factor1 real null ");
                strbSQL.Append(",Factor2 real null ");
                strbSQL.Append(",Factor3 real null ");
                strbSQL.Append(",Incid_Iliquido integer null ");
                strbSQL.Append(",Incid_Desconto integer null ");
                strbSQL.Append(",ValorResulSujeitoIVA integer null ");
                strbSQL.Append(",Utilizador text null COLLATE NOCASE ");
                // DataSys is declared datetime, which gives the column NUMERIC affinity in SQLite.
                // Text dates are kept as text unless they look like numbers.
                strbSQL.Append(",DataSys datetime null ");
                strbSQL.Append(",CalculaPrecoZero integer null ");
                strbSQL.Append(",ConvertePV1 real null ");
                strbSQL.Append(",ConvertePV2 real null ");
                strbSQL.Append(",ConvertePV3 real null ");
                strbSQL.Append(",ConvertePV4 real null ");
                strbSQL.Append(",ConvertePV5 real null ");
                strbSQL.Append(",ConvertePV6 real null ");
                strbSQL.Append(",ConvertePV7 real null ");
                strbSQL.Append(",MotivoIseIva text null COLLATE NOCASE ");
                strbSQL.Append(")");
                try {
                    sql.CommandText = strbSQL.ToString();
                    sql.ExecuteNonQuery();
                    // The index on Produto is not unique, so one product can have several tax
                    // rows, and lookups by product use the index.
                    sql.CommandText = "CREATE INDEX ProdutosImpostos1 ON ProdutosImpostos (Produto)";
                    sql.ExecuteNonQuery();
                } catch (System.Data.SQLite.SQLiteException ex) {
                    e = ex;
                    sql.Dispose();
                    connectdb.Close();
                    connectdb.Dispose();
                    return string.Format("exp_{0}", e.Message);
                }
                // This is the only successful exit. Every table and index has been created before
                // the command and connection are released.
                sql.Dispose();
                connectdb.Close();
                connectdb.Dispose();
            }
            // The result is either "exp_exists", "exp_" plus a SQLite message, or "Data
            // Source=<full path>;" for the newly built file.
            return connString;
        }
    }
}
