    /*
     * Builds a fresh SQLite database file on the server and returns the connection string that
     * opens it. CriaDatabase lays down the full relational schema (customers, products, movements,
     * receipts, discounts, bonus, stock and config tables), and CriaDatabase_img lays down a
     * single product-image table. Both follow the same path: CaminhoDatabase picks a file path,
     * the path goes out through the ref argument, the empty file is created and opened, journaling
     * and syncing are turned off, and each table is created and then indexed. Both close and
     * dispose the connection before returning, so the caller gets a file that nothing holds open.
     */
    using System;
    using System.Web;
    using System.Data.SQLite;
    using System.Text;
    using System.Runtime.InteropServices;
    using System.Web.SessionState;
    using System.Data.Common;

    namespace AldeRel
    {
        public partial class AldeRel : EN_IAndroidImport
        {
            // The file's name holds the time, a unique part, db and v, so two requests in the same second get two files.
            private static string CaminhoDatabase(string db, string v)
            {
                // The path is the server base path, a backslash, the timestamp, a hyphen, the Guid
                // in "N" format (32 hex digits, no dashes), then db and v joined by underscores,
                // ending in ".db3". Format arguments are numbered out of order, so {4} (the Guid)
                // sits before {2} and {3}. For example, with db "loja" and v "3" the name ends in
                // "-<32 hex digits>_loja_3.db3". The separator is hard-coded as a backslash rather
                // than taken from Path.Combine.
                return string.Format("{0}\\{1}-{4}_{2}_{3}.db3", MainMod.GetServerBasePath(), DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"), db, v, Guid.NewGuid().ToString("N"));
            }

            /// <summary>
            /// Creates the main database file and returns "Data Source=&lt;path&gt;;". Every CREATE
            /// TABLE runs on one command and one connection, in a fixed order. An error from any
            /// table statement propagates to the caller, while an error from an index batch is
            /// caught and the build carries on. The file path reaches the caller through
            /// filecreated even when the method throws.
            /// </summary>
            private string CriaDatabase(string v, string s, string db, ref string filecreated)
            {
                string path;
                string connectionString;

                SQLiteConnection myConnection;
                SQLiteCommand myCommand ;
                StringBuilder myBuilder;

                // Each call gets a new name because of the Guid, so repeated calls never reuse an
                // earlier file.
                path = CaminhoDatabase(db, v);
                // The ref argument is set before the file exists, so if CreateFile or any later
                // statement throws, the caller's variable already names the path that may have
                // been left on disk.
                filecreated = path;

                connectionString = string.Format("Data Source={0};", path);
                
                // CreateFile writes an empty file at the path, and the schema is then built into
                // it over a separate connection. Because the name is unique, this does not
                // overwrite an earlier export.
                SQLiteConnection.CreateFile(path);
                myConnection = new SQLiteConnection(connectionString);

                myConnection.Open();
                
                // This one command object is reused for every statement below by swapping
                // CommandText, and it is also handed to CriaTabelasInventario.
                myCommand = new SQLiteCommand(myConnection);

                myCommand.CommandText = "PRAGMA journal_mode = OFF";
                myCommand.ExecuteNonQuery();
                // synchronous = 0 lets SQLite hand writes to the operating system without waiting
                // for them to reach disk. This speeds up the many DDL statements, but a crash
                // during the build can leave the file unusable.
                myCommand.CommandText = "PRAGMA synchronous = 0";
                myCommand.ExecuteNonQuery();

                myBuilder = new StringBuilder();
                // The leading space in the text does no harm, because SQLite skips whitespace
                // before the statement keyword.
                myBuilder.Append(" create table Clientes ");
                myBuilder.Append("(");
                myBuilder.Append("NumRegisto integer primary key autoincrement,");
                // With COLLATE NOCASE, equality, ORDER BY and index lookups on this column ignore
                // ASCII letter case. The unique index on Codigo below therefore treats "ab12" and
                // "AB12" as the same code and rejects the second one.
                myBuilder.Append("Codigo text null COLLATE NOCASE ,");
                myBuilder.Append("Descricao text null COLLATE NOCASE ,");
                myBuilder.Append("Deferencia text null COLLATE NOCASE ,");
                myBuilder.Append("Morada text null COLLATE NOCASE ,");
                myBuilder.Append("Localidade text null COLLATE NOCASE,");
                myBuilder.Append("CodigoPostal text null COLLATE NOCASE,");
                myBuilder.Append("Grupo text null COLLATE NOCASE,");
                myBuilder.Append("Familia text null COLLATE NOCASE,");
                myBuilder.Append("SubFamilia text null COLLATE NOCASE,");
                myBuilder.Append("Contribuinte text null COLLATE NOCASE,");
                myBuilder.Append("Situacao text null COLLATE NOCASE,");
                myBuilder.Append("Telefone text null COLLATE NOCASE,");
                myBuilder.Append("Telemovel text null COLLATE NOCASE,");
                myBuilder.Append("Fax text null COLLATE NOCASE,");
                myBuilder.Append("Email text null COLLATE NOCASE,");
                // Real columns hold 8-byte floating-point values, so amounts such as credit limits
                // and discounts are stored in binary rather than as exact decimals.
                myBuilder.Append("LimiteCredito real null,");
                myBuilder.Append("Desconto1 real null,");
                myBuilder.Append("Desconto2 real null,");
                myBuilder.Append("Desconto3 real null,");
                myBuilder.Append("Precario text null COLLATE NOCASE,");
                myBuilder.Append("Saldo real null,");
                // The Dec* and Arre* groups are plain nullable integers with no default. A row
                // that is inserted without them stores NULL, not zero.
                myBuilder.Append("DecValor integer null,");
                myBuilder.Append("DecDesc integer null,");
                myBuilder.Append("DecIva integer null,");
                myBuilder.Append("DecMerLin integer null,");
                myBuilder.Append("DecDescLin integer null,");
                myBuilder.Append("DecIvaLin integer null,");
                myBuilder.Append("DecMerGeral integer null,");
                myBuilder.Append("DecDescGeral integer null,");
                myBuilder.Append("DecIvaGeral integer null,");
                myBuilder.Append("DecTotalGeral integer null,");
                myBuilder.Append("ArreValor integer null,");
                myBuilder.Append("ArreDesc integer null,");
                myBuilder.Append("ArreIva integer null,");
                myBuilder.Append("ArreMerLin integer null,");
                myBuilder.Append("ArreDescLin integer null,");
                myBuilder.Append("ArreIvaLin integer null,");
                myBuilder.Append("ArreMerGeral integer null,");
                myBuilder.Append("ArreDescGeral integer null,");
                myBuilder.Append("ArreIvaGeral integer null,");
                myBuilder.Append("ArreTotalGeral integer null,");
                // The last column has no trailing comma, and the closing ");" follows straight
                // after it. Adding a column means putting a comma back on the line above.
                myBuilder.Append("FormulaIva integer null");
                myBuilder.Append(");");

                // This table statement is not wrapped in a try, so any SQL error here stops the
                // method and leaves a partly built file at the path in filecreated.
                myCommand.CommandText = myBuilder.ToString();
                myCommand.ExecuteNonQuery();
                
                myBuilder = new StringBuilder();
                // NumRegisto is an INTEGER PRIMARY KEY, which makes it the rowid. This extra
                // unique index on it creates a second B-tree over the same values.
                myBuilder.Append("CREATE UNIQUE INDEX idx_clientes0 ON Clientes (NumRegisto);");
                // A unique index on a NOCASE column blocks duplicates that differ only in case. In
                // SQLite, NULLs in a unique index count as distinct, so many rows with a null
                // Codigo are still allowed.
                myBuilder.Append("CREATE UNIQUE INDEX idx_clientes1 ON Clientes (Codigo);");
                myBuilder.Append("CREATE INDEX idx_clientes2 ON Clientes (Descricao);");

                // Three statements share one CommandText. System.Data.SQLite runs them in
                // sequence, so if one fails, the statements after it in the same text may not have
                // run.
                myCommand.CommandText = myBuilder.ToString();

                // A SQLiteException from the index batch is swallowed, so the table stays usable
                // and the build moves on even when some indexes were not created. Other exception
                // types are not caught.
                try
                {
                    myCommand.ExecuteNonQuery();
                }
                catch (SQLiteException)
                {
                }
                
                myBuilder = new StringBuilder();
                // Produtos follows the same pattern as Clientes: an autoincrement rowid key,
                // NOCASE text columns, and real columns for prices and quantities, with a separate
                // index batch after it.
                myBuilder.Append("create table Produtos (");
                myBuilder.Append("NumRegisto integer primary key autoincrement,");
                myBuilder.Append("Codigo text null COLLATE NOCASE,");
                myBuilder.Append("Descricao text null COLLATE NOCASE,");
                myBuilder.Append("Situacao text null COLLATE NOCASE,");
                myBuilder.Append("Grupo text null COLLATE NOCASE,");
                myBuilder.Append("Familia text null COLLATE NOCASE,");
                myBuilder.Append("SubFamilia text null COLLATE NOCASE,");
                myBuilder.Append("Unidade text null COLLATE NOCASE,");
                myBuilder.Append("IvaIncluido text null COLLATE NOCASE,");
                myBuilder.Append("TaxaIva real null,");
                myBuilder.Append("PrecoVenda1 real null,");
                myBuilder.Append("PrecoVenda2 real null,");
                myBuilder.Append("PrecoVenda3 real null,");
                myBuilder.Append("PrecoVenda4 real null,");
                myBuilder.Append("PrecoVenda5 real null,");
                myBuilder.Append("PrecoVenda6 real null,");
                myBuilder.Append("PrecoVenda7 real null,");
                myBuilder.Append("UltPrecoCompra real null,");
                myBuilder.Append("UltPrecoCusto real null,");
                myBuilder.Append("PrecoMedioCusto real null,");
                myBuilder.Append("Desconto1 real null,");
                myBuilder.Append("Desconto2 real null,");
                myBuilder.Append("Desconto3 real null,");
                myBuilder.Append("Lote text null COLLATE NOCASE,");
                myBuilder.Append("QtyConverteEtiquetas real null,");
                myBuilder.Append("Existencia real null,");
                myBuilder.Append("ValorImposto real null,");
                // ParaCriar is a nullable integer. SQLite has no boolean type, so any flag stored
                // here is just a number.
                myBuilder.Append("ParaCriar integer null");
                myBuilder.Append(");");
                myCommand.CommandText = myBuilder.ToString();
                myCommand.ExecuteNonQuery();

                // The six product indexes run as one batch, so a failure partway through can leave
                // only the earlier ones in place.
                myBuilder = new StringBuilder();
                myBuilder.Append("CREATE UNIQUE INDEX idx_produtos0 ON Produtos (NumRegisto);");
                myBuilder.Append("CREATE UNIQUE INDEX idx_produtos1 ON Produtos (Codigo);");
                myBuilder.Append("CREATE INDEX idx_produtos2 ON Produtos (Descricao);");
                myBuilder.Append("CREATE INDEX idx_produtos3 ON Produtos (Grupo);");
                myBuilder.Append("CREATE INDEX idx_produtos4 ON Produtos (Familia);");
                // The index names the column "Subfamilia" while the table declares "SubFamilia".
                // This resolves because SQLite matches identifiers without regard to case.
                myBuilder.Append("CREATE INDEX idx_produtos5 ON Produtos (Subfamilia);");
                myCommand.CommandText = myBuilder.ToString();
                try
                {
                    myCommand.ExecuteNonQuery();
                }
                catch (SQLiteException)
                {
                }
                
                myBuilder = new StringBuilder();
                // For the rest of this method, every table follows the same pattern: its CREATE
                // TABLE runs unguarded, and then its index batch, if it has one, runs inside its
                // own try/catch.
                myBuilder.Append("create table Movimentos (");
                myBuilder.Append("NumRegisto integer primary key autoincrement,");
                myBuilder.Append("Proveniencia integer null,");
                myBuilder.Append("Cliente text null COLLATE NOCASE,");
                myBuilder.Append("Produto text null COLLATE NOCASE,");
                // Dates and times are stored as NOCASE text, so comparisons and index order on
                // them are string order. Ranges only line up with calendar order if the stored
                // text sorts that way.
                myBuilder.Append("Data text null COLLATE NOCASE,");
                myBuilder.Append("Hora text null COLLATE NOCASE,");
                myBuilder.Append("Quantidade real null,");
                myBuilder.Append("Preco real null,");
                myBuilder.Append("Desconto1 real null,");
                myBuilder.Append("Desconto2 real null,");
                myBuilder.Append("Desconto3 real null,");
                myBuilder.Append("Promo text null COLLATE NOCASE,");
                myBuilder.Append("Obs text null COLLATE NOCASE,");
                myBuilder.Append("ObsGeral text null COLLATE NOCASE,");
                myBuilder.Append("EnviadoECN text null COLLATE NOCASE,");
                myBuilder.Append("UnidadePos integer null,");
                myBuilder.Append("Unidade text null COLLATE NOCASE,");
                myBuilder.Append("DataEntrega text null COLLATE NOCASE,");
                myBuilder.Append("Promocao text null COLLATE NOCASE");
                myBuilder.Append(");");

                myCommand.CommandText = myBuilder.ToString();
                myCommand.ExecuteNonQuery();

                myBuilder = new StringBuilder();
                myBuilder.Append("CREATE UNIQUE INDEX idx_movimentos0 ON Movimentos (NumRegisto);");
                // This unique pair index allows at most one Movimentos row per Cliente and Produto
                // (ignoring case). A second insert for the same pair fails with a constraint error
                // unless it uses an OR REPLACE or OR IGNORE form. Rows where either column is NULL
                // are not held to this rule.
                myBuilder.Append("CREATE UNIQUE INDEX idx_movimentos1 ON Movimentos (Cliente, Produto);");

                myCommand.CommandText = myBuilder.ToString();
                try
                {
                    myCommand.ExecuteNonQuery();
                }
                catch (SQLiteException)
                {
                }
                
                myBuilder = new StringBuilder();
                // Receipt headers are stored here, and RecibosLin further down stores lines that
                // carry ReciboTipo and ReciboNum. No foreign key is declared, so nothing in the
                // schema enforces the link between them.
                myBuilder.Append("create table Recibos (");
                myBuilder.Append("NumRegisto integer primary key autoincrement,");
                myBuilder.Append("Cliente text null COLLATE NOCASE,");
                myBuilder.Append("Data text null COLLATE NOCASE,");
                myBuilder.Append("Hora text null COLLATE NOCASE,");
                myBuilder.Append("Tipo text null COLLATE NOCASE,");
                myBuilder.Append("Numero text null COLLATE NOCASE,");
                myBuilder.Append("Valor real null,");
                myBuilder.Append("PagaComo text null COLLATE NOCASE,");
                myBuilder.Append("EnviadoECN text null COLLATE NOCASE,");
                myBuilder.Append("EnviadoSQL text null COLLATE NOCASE,");
                myBuilder.Append("Observacoes text null COLLATE NOCASE");
                myBuilder.Append(");");
                myCommand.CommandText = myBuilder.ToString();
                myCommand.ExecuteNonQuery();

                myBuilder = new StringBuilder();
                // Only NumRegisto is unique here. The Cliente index is non-unique, so one customer
                // can have any number of receipts.
                myBuilder.Append("CREATE UNIQUE INDEX idx_recibos0 ON Recibos (NumRegisto);");
                myBuilder.Append("CREATE INDEX idx_recibos1 ON Recibos (Cliente);");

                myCommand.CommandText = myBuilder.ToString();
                try
                {
                    myCommand.ExecuteNonQuery();
                }
                catch (SQLiteException)
                {
                }
                
                myBuilder = new StringBuilder();
                myBuilder.Append("create table RecibosLin (");
                myBuilder.Append("NumRegisto integer primary key autoincrement,");
                myBuilder.Append("Cliente text null COLLATE NOCASE,");
                myBuilder.Append("ReciboTipo text null COLLATE NOCASE,");
                myBuilder.Append("ReciboNum text null COLLATE NOCASE,");
                myBuilder.Append("DocTipo text null COLLATE NOCASE,");
                myBuilder.Append("DocNum text null COLLATE NOCASE,");
                myBuilder.Append("DocData text null COLLATE NOCASE,");
                myBuilder.Append("DocValor real null,");
                myBuilder.Append("CreditoTipo text null COLLATE NOCASE,");
                myBuilder.Append("CreditoNum text null COLLATE NOCASE,");
                myBuilder.Append("CreditoData text null COLLATE NOCASE");
                myBuilder.Append(");");
                myCommand.CommandText = myBuilder.ToString();
                myCommand.ExecuteNonQuery();
                
                myBuilder = new StringBuilder();
                myBuilder.Append("CREATE UNIQUE INDEX idx_reciboslin0 ON RecibosLin (NumRegisto);");
                // The two-column index serves lookups by receipt type and number together, or by
                // ReciboTipo alone, because SQLite can use the leftmost columns of a composite
                // index.
                myBuilder.Append("CREATE INDEX idx_reciboslin1 ON RecibosLin (ReciboTipo,ReciboNum);");

                myCommand.CommandText = myBuilder.ToString();
                try
                {
                    myCommand.ExecuteNonQuery();
                }
                catch (SQLiteException)
                {
                }

                myBuilder = new StringBuilder();
                // Price and discount values typed in by hand (the *Digit columns) are real, while
                // the PrecoDesc, DescCli, DescPro and PrecoPro columns are NOCASE text.
                myBuilder.Append("create table TabDescontos (");
                myBuilder.Append("NumRegisto integer primary key autoincrement,");
                myBuilder.Append("Cliente text null COLLATE NOCASE,");
                myBuilder.Append("Produto text null COLLATE NOCASE,");
                myBuilder.Append("Armazem text null COLLATE NOCASE,");
                myBuilder.Append("DataInicial text null COLLATE NOCASE,");
                myBuilder.Append("DataFinal text null COLLATE NOCASE,");
                myBuilder.Append("PrecoDesc text null COLLATE NOCASE,");
                myBuilder.Append("PrecoDigit real null,");
                myBuilder.Append("Desc1Digit real null,");
                myBuilder.Append("Desc2Digit real null,");
                myBuilder.Append("Desc3Digit real null,");
                myBuilder.Append("DescCli text null COLLATE NOCASE,");
                myBuilder.Append("DescPro text null COLLATE NOCASE,");
                myBuilder.Append("PrecoPro text null COLLATE NOCASE");
                myBuilder.Append(");");
                myCommand.CommandText = myBuilder.ToString();
                myCommand.ExecuteNonQuery();
                
                myBuilder = new StringBuilder();
                myBuilder.Append("CREATE INDEX idx_tabdescontos0 ON TabDescontos (Cliente,Produto,Armazem);");
                // The second index starts with the date columns, so a query that filters on
                // DataInicial can use it even without a customer. The first index serves lookups
                // that start from Cliente.
                myBuilder.Append("CREATE INDEX idx_tabdescontos1 ON TabDescontos (DataInicial,DataFinal,Cliente,Produto,Armazem);");

                myCommand.CommandText = myBuilder.ToString();
                try
                {
                    myCommand.ExecuteNonQuery();
                }
                catch (SQLiteException)
                {
                }
                
                myBuilder = new StringBuilder();
                // Bonus rows reference BonusPatamares through the shared Codigo column. Neither
                // table declares that relationship.
                myBuilder.Append("create table Bonus (");
                myBuilder.Append("NumRegisto integer primary key autoincrement,");
                myBuilder.Append("Codigo text null COLLATE NOCASE,");
                myBuilder.Append("Cliente text null COLLATE NOCASE,");
                myBuilder.Append("Produto text null COLLATE NOCASE,");
                myBuilder.Append("Armazem text null COLLATE NOCASE,");
                myBuilder.Append("DataInicial text null COLLATE NOCASE,");
                myBuilder.Append("DataFinal text null COLLATE NOCASE,");
                myBuilder.Append("FormulaAcumulativa text null COLLATE NOCASE,");
                myBuilder.Append("FormulaPatamar text null COLLATE NOCASE");
                myBuilder.Append(");");
                myCommand.CommandText = myBuilder.ToString();
                myCommand.ExecuteNonQuery();
                
                myBuilder = new StringBuilder();
                // A single five-column index, with Cliente first, covers the customer, product,
                // warehouse and date-range lookups. A query that does not constrain Cliente cannot
                // seek on it.
                myBuilder.Append("CREATE INDEX idx_bonus0 ON Bonus (Cliente,Produto,Armazem,DataInicial,DataFinal);");

                myCommand.CommandText = myBuilder.ToString();
                try
                {
                    myCommand.ExecuteNonQuery();
                }
                catch (SQLiteException)
                {
                }
                
                myBuilder = new StringBuilder();
                // LimiteMinimo and LimiteMaximo are real bounds. Because the index below is
                // ordered Codigo, LimiteMinimo, LimiteMaximo, a search for the tier of one code
                // can seek on Codigo and range-scan on the minimum.
                myBuilder.Append("create table BonusPatamares (");
                myBuilder.Append("NumRegisto integer primary key autoincrement,");
                myBuilder.Append("Codigo text null COLLATE NOCASE,");
                myBuilder.Append("LimiteMinimo real null,");
                myBuilder.Append("LimiteMaximo real null,");
                myBuilder.Append("BonusQuantidade real null");
                myBuilder.Append(");");
                myCommand.CommandText = myBuilder.ToString();
                myCommand.ExecuteNonQuery();
                
                myBuilder = new StringBuilder();
                // This index is not unique, so tiers with the same code and the same bounds can be
                // inserted more than once.
                myBuilder.Append("CREATE INDEX idx_bonuspatamares0 ON BonusPatamares (Codigo,LimiteMinimo,LimiteMaximo);");

                myCommand.CommandText = myBuilder.ToString();
                try
                {
                    myCommand.ExecuteNonQuery();
                }
                catch (SQLiteException)
                {
                }

                myBuilder = new StringBuilder();
                // MovProduto stores quantities, a price, three discounts and Bonus as real, with
                // no unique constraint beyond the rowid.
                myBuilder.Append("create table MovProduto (");
                myBuilder.Append("NumRegisto integer primary key autoincrement,");
                myBuilder.Append("Cliente text null COLLATE NOCASE,");
                myBuilder.Append("Produto text null COLLATE NOCASE,");
                myBuilder.Append("Data text null COLLATE NOCASE,");
                myBuilder.Append("Tipo text null COLLATE NOCASE,");
                myBuilder.Append("Numero text null COLLATE NOCASE,");
                myBuilder.Append("AfectaStk text null COLLATE NOCASE,");
                myBuilder.Append("AfectaCli text null COLLATE NOCASE,");
                myBuilder.Append("Quantidade real null,");
                myBuilder.Append("Preco real null,");
                myBuilder.Append("Desconto1 real null,");
                myBuilder.Append("Desconto2 real null,");
                myBuilder.Append("Desconto3 real null,");
                myBuilder.Append("Bonus real null");
                myBuilder.Append(");");
                myCommand.CommandText = myBuilder.ToString();
                myCommand.ExecuteNonQuery();
                
                myBuilder = new StringBuilder();
                // Ordering by Cliente, Produto, Data lets one customer and product's movements be
                // read in date-string order straight from the index.
                myBuilder.Append("CREATE INDEX idx_movproduto0 ON MovProduto (Cliente,Produto,Data);");

                myCommand.CommandText = myBuilder.ToString();
                try
                {
                    myCommand.ExecuteNonQuery();
                }
                catch (SQLiteException)
                {
                }

                myBuilder = new StringBuilder();
                // TotalDoc and SaldoDoc are real, so two amounts that should match can differ by
                // floating-point rounding when compared.
                myBuilder.Append("create table MovCliente (");
                myBuilder.Append("NumRegisto integer primary key autoincrement,");
                myBuilder.Append("Cliente text null COLLATE NOCASE,");
                myBuilder.Append("Data text null COLLATE NOCASE,");
                myBuilder.Append("DataVenc text null COLLATE NOCASE,");
                myBuilder.Append("Tipo text null COLLATE NOCASE,");
                myBuilder.Append("Numero text null COLLATE NOCASE,");
                myBuilder.Append("Afecta text null COLLATE NOCASE,");
                myBuilder.Append("TotalDoc real null,");
                myBuilder.Append("SaldoDoc real null");
                myBuilder.Append(");");
                myCommand.CommandText = myBuilder.ToString();
                myCommand.ExecuteNonQuery();

                myBuilder = new StringBuilder();
                myBuilder.Append("CREATE INDEX idx_movcliente0 ON MovCliente (Cliente,Data);");
                // Both MovCliente indexes start with Cliente. A query on Data or Afecta without a
                // customer cannot seek on either one.
                myBuilder.Append("CREATE INDEX idx_movcliente1 ON MovCliente (Cliente,Afecta,Tipo);");

                myCommand.CommandText = myBuilder.ToString();
                try
                {
                    myCommand.ExecuteNonQuery();
                }
                catch (SQLiteException)
                {
                }

                myBuilder = new StringBuilder();
                // Stock is kept per product, warehouse, location and lot, and the same product and
                // warehouse can appear on several rows.
                myBuilder.Append("create table ArmazensExistencia (");
                myBuilder.Append("NumRegisto integer primary key autoincrement,");
                myBuilder.Append("Produto text null COLLATE NOCASE,");
                myBuilder.Append("Armazem text null COLLATE NOCASE,");
                myBuilder.Append("Localizacao text null COLLATE NOCASE,");
                myBuilder.Append("Lote text null COLLATE NOCASE,");
                myBuilder.Append("DataFabrico text null COLLATE NOCASE,");
                myBuilder.Append("DataValidade text null COLLATE NOCASE,");
                myBuilder.Append("Existencia real null");
                myBuilder.Append(");");
                myCommand.CommandText = myBuilder.ToString();
                myCommand.ExecuteNonQuery();
                
                myBuilder = new StringBuilder();
                // The index covers only Produto and Armazem, so lookups that also filter on Lote
                // or Localizacao scan within that product and warehouse pair.
                myBuilder.Append("CREATE INDEX idx_armazensexistencia0 ON ArmazensExistencia (Produto,Armazem);");

                myCommand.CommandText = myBuilder.ToString();
                try
                {
                    myCommand.ExecuteNonQuery();
                }
                catch (SQLiteException)
                {
                }

                myBuilder = new StringBuilder();
                // Config gets no index batch. Every setting, decimal places included, is either
                // NOCASE text or a nullable integer, and the schema does not limit it to one row.
                myBuilder.Append("create table Config (");
                myBuilder.Append("NumRegisto integer primary key autoincrement,");
                myBuilder.Append("NomeEmpresa text null COLLATE NOCASE,");
                myBuilder.Append("Armazem text null COLLATE NOCASE,");
                myBuilder.Append("VendedorNome text null COLLATE NOCASE,");
                myBuilder.Append("Fornecedor_Contribuinte text null COLLATE NOCASE,");
                myBuilder.Append("Fornecedor_CodigoECN text null COLLATE NOCASE,");
                myBuilder.Append("TabDescontosMandaDataVazia text null COLLATE NOCASE,");
                myBuilder.Append("TipoPreco text null COLLATE NOCASE,");
                myBuilder.Append("Preco text null COLLATE NOCASE,");
                myBuilder.Append("TipoDesconto text null COLLATE NOCASE,");
                myBuilder.Append("Desconto1 text null COLLATE NOCASE,");
                myBuilder.Append("Desconto2 text null COLLATE NOCASE,");
                myBuilder.Append("Desconto3 text null COLLATE NOCASE,");
                myBuilder.Append("DecimaisPreco integer null,");
                myBuilder.Append("DecimaisQuantidade integer null,");
                myBuilder.Append("DecimaisGeral integer null,");
                myBuilder.Append("AlteraPrecos text null COLLATE NOCASE,");
                myBuilder.Append("AlteraDescontos text null COLLATE NOCASE,");
                myBuilder.Append("TipoRec text null COLLATE NOCASE,");
                myBuilder.Append("TipoRec1 text null COLLATE NOCASE,");
                myBuilder.Append("UltNumeroRec text null COLLATE NOCASE,");
                myBuilder.Append("UltNumeroRec1 text null COLLATE NOCASE,");
                myBuilder.Append("MovimentaClientesBloqueados text null COLLATE NOCASE,");
                myBuilder.Append("EmpresaCab1 text null COLLATE NOCASE,");
                myBuilder.Append("EmpresaCab2 text null COLLATE NOCASE,");
                myBuilder.Append("EmpresaCab3 text null COLLATE NOCASE,");
                myBuilder.Append("EmpresaCab4 text null COLLATE NOCASE,");
                myBuilder.Append("EmpresaCab5 text null COLLATE NOCASE,");
                myBuilder.Append("EmpresaCab6 text null COLLATE NOCASE,");
                myBuilder.Append("EmpresaCab7 text null COLLATE NOCASE,");
                myBuilder.Append("EliminaRecibos text null COLLATE NOCASE,");
                myBuilder.Append("AlteraNumerosRecibos text null COLLATE NOCASE,");
                myBuilder.Append("UltimaImportacao text null COLLATE NOCASE,");
                myBuilder.Append("UltimaExportacao text null COLLATE NOCASE,");
                myBuilder.Append("UltimaImportacaoECN text null COLLATE NOCASE, ");
                // The column before this one ends with ", " followed by a space. This is harmless
                // because SQLite ignores the whitespace.
                myBuilder.Append("Comando text null COLLATE NOCASE");
                myBuilder.Append(");");
                myCommand.CommandText = myBuilder.ToString();
                myCommand.ExecuteNonQuery();

                // TabObjectivos and PagaComo get no index. Queries on them read the whole table,
                // apart from lookups by NumRegisto through the rowid.
                myBuilder = new StringBuilder();
                myBuilder.Append("create table TabObjectivos (");
                myBuilder.Append("NumRegisto integer primary key autoincrement,");
                myBuilder.Append("DataInicial text null COLLATE NOCASE,");
                myBuilder.Append("DataFinal text null COLLATE NOCASE,");
                myBuilder.Append("Produto text null COLLATE NOCASE,");
                myBuilder.Append("Quantidade real null");
                myBuilder.Append(");");
                myCommand.CommandText = myBuilder.ToString();
                myCommand.ExecuteNonQuery();

                myBuilder = new StringBuilder();
                myBuilder.Append("create table HistObjectivos (");
                myBuilder.Append("NumRegisto integer primary key autoincrement,");
                myBuilder.Append("Data text null COLLATE NOCASE,");
                myBuilder.Append("Produto text null COLLATE NOCASE,");
                myBuilder.Append("Quantidade real null");
                myBuilder.Append(");");
                myCommand.CommandText = myBuilder.ToString();
                myCommand.ExecuteNonQuery();

                myBuilder = new StringBuilder();
                // An index on Produto, Data serves history lookups for one product in date-string
                // order.
                myBuilder.Append("CREATE INDEX idx_histobjectivos0 ON HistObjectivos (Produto,Data);");

                myCommand.CommandText = myBuilder.ToString();
                try
                {
                    myCommand.ExecuteNonQuery();
                }
                catch (SQLiteException)
                {
                }
                
                myBuilder = new StringBuilder();
                // Observacoes is indexed on both Tipo and Obs, so listing the texts of one type
                // can be answered from the index alone.
                myBuilder.Append("create table Observacoes (");
                myBuilder.Append("NumRegisto integer primary key autoincrement,");
                myBuilder.Append("Tipo text null COLLATE NOCASE,");
                myBuilder.Append("Obs text null COLLATE NOCASE");
                myBuilder.Append(");");
                myCommand.CommandText = myBuilder.ToString();
                myCommand.ExecuteNonQuery();
                
                myBuilder = new StringBuilder();
                myBuilder.Append("CREATE INDEX idx_observacoes0 ON Observacoes (Tipo,Obs);");

                myCommand.CommandText = myBuilder.ToString();
                try
                {
                    myCommand.ExecuteNonQuery();
                }
                catch (SQLiteException)
                {
                }

                myBuilder = new StringBuilder();
                // PagaComo has Codigo and Descricao columns like a lookup list, but no unique
                // index, so duplicate codes can be inserted.
                myBuilder.Append("create table PagaComo (");
                myBuilder.Append("NumRegisto integer primary key autoincrement,");
                myBuilder.Append("Codigo text null COLLATE NOCASE,");
                myBuilder.Append("Descricao text null COLLATE NOCASE");
                myBuilder.Append(");");
                myCommand.CommandText = myBuilder.ToString();
                myCommand.ExecuteNonQuery();

                myBuilder = new StringBuilder();
                // Concorrencia has a guid column, and Visitas below has a Guid column. Neither is
                // indexed or unique in this schema.
                myBuilder.Append("create table Concorrencia (");
                myBuilder.Append("NumRegisto integer primary key autoincrement,");
                myBuilder.Append("Data text null COLLATE NOCASE,");
                myBuilder.Append("Produto text null COLLATE NOCASE,");
                myBuilder.Append("Concorrente text null COLLATE NOCASE,");
                myBuilder.Append("Preco real null,");
                myBuilder.Append("Observa text null COLLATE NOCASE,");
                myBuilder.Append("EnviadoECN text null COLLATE NOCASE,");
                myBuilder.Append("guid text null COLLATE NOCASE");
                myBuilder.Append(");");
                myCommand.CommandText = myBuilder.ToString();
                myCommand.ExecuteNonQuery();

                myBuilder = new StringBuilder();
                myBuilder.Append("create table ConcorrenciaObs (");
                myBuilder.Append("NumRegisto integer primary key autoincrement,");
                myBuilder.Append("Observa text null COLLATE NOCASE");
                myBuilder.Append(");");
                myCommand.CommandText = myBuilder.ToString();
                myCommand.ExecuteNonQuery();

                myBuilder = new StringBuilder();
                // A unique NOCASE index on Observa lets each remark appear only once regardless of
                // case. An insert that repeats one fails unless it uses OR IGNORE.
                myBuilder.Append("CREATE UNIQUE INDEX idx_concorrenciaobs0 ON ConcorrenciaObs (Observa);");

                myCommand.CommandText = myBuilder.ToString();
                try
                {
                    myCommand.ExecuteNonQuery();
                }
                catch (SQLiteException)
                {
                }

                myBuilder = new StringBuilder();
                myBuilder.Append("create table ConcorrenciaConc (");
                myBuilder.Append("NumRegisto integer primary key autoincrement,");
                myBuilder.Append("Concorrente text null COLLATE NOCASE");
                myBuilder.Append(");");
                myCommand.CommandText = myBuilder.ToString();
                myCommand.ExecuteNonQuery();

                myBuilder = new StringBuilder();
                // The same rule applies to competitor names: ConcorrenciaConc can hold each
                // Concorrente only once, ignoring case.
                myBuilder.Append("CREATE UNIQUE INDEX idx_concorrenciaconc0 ON ConcorrenciaConc (Concorrente);");

                myCommand.CommandText = myBuilder.ToString();
                try
                {
                    myCommand.ExecuteNonQuery();
                }
                catch (SQLiteException)
                {
                }

                myBuilder = new StringBuilder();
                myBuilder.Append("create table ClienteProdutos (");
                myBuilder.Append("NumRegisto integer primary key autoincrement,");
                myBuilder.Append("Cliente text null COLLATE NOCASE,");
                myBuilder.Append("Produto text null COLLATE NOCASE");
                myBuilder.Append(");");
                myCommand.CommandText = myBuilder.ToString();
                myCommand.ExecuteNonQuery();

                myBuilder = new StringBuilder();
                // Only Cliente is indexed, and not uniquely, so the same customer and product pair
                // can be stored more than once.
                myBuilder.Append("CREATE INDEX idx_clientesprodutos0 ON ClienteProdutos (Cliente);");

                myCommand.CommandText = myBuilder.ToString();
                try
                {
                    myCommand.ExecuteNonQuery();
                }
                catch (SQLiteException)
                {
                }
                
                myBuilder = new StringBuilder();
                // Visitas is the last table created inside this method. It gets no index batch.
                myBuilder.Append("create table Visitas (");
                myBuilder.Append("NumRegisto integer primary key autoincrement,");
                myBuilder.Append("Data text null COLLATE NOCASE,");
                myBuilder.Append("Hora text null COLLATE NOCASE,");
                myBuilder.Append("Vendedor text null COLLATE NOCASE,");
                myBuilder.Append("Cliente text null COLLATE NOCASE,");
                myBuilder.Append("Guid text null COLLATE NOCASE,");
                myBuilder.Append("EnviadoECN text null COLLATE NOCASE");
                myBuilder.Append(");");
                myCommand.CommandText = myBuilder.ToString();
                myCommand.ExecuteNonQuery();

                // The open command is passed on, so the extra tables are created on the same
                // connection, with journal_mode OFF and synchronous 0 still in effect, and before
                // the connection is closed.
                CriaTabelasInventario(myCommand);
                
                // The connection is closed and disposed only on the success path. When a statement
                // above throws, neither call here runs.
                myConnection.Close();
                myConnection.Dispose();

                return connectionString;

            }
            
            private string CriaDatabase_img(string v, string s, string db, ref string filecreated)
            {
                string path;
                string connectionString;

                SQLiteConnection myConnection;
                SQLiteCommand myCommand;
                StringBuilder myBuilder;

                // Given the same db and v, this file name has the same shape as the main
                // database's name, and the Guid is what keeps the two files apart.
                path = CaminhoDatabase(db, v);
                filecreated = path;

                connectionString = string.Format("Data Source={0};", path);
                
                // As in CriaDatabase, filecreated already holds this path before the file is
                // written. A failure after this point leaves the file on disk for the caller to
                // deal with.
                SQLiteConnection.CreateFile(path);
                myConnection = new SQLiteConnection(connectionString);

                myConnection.Open();
                
                myCommand = new SQLiteCommand(myConnection);

                myCommand.CommandText = "PRAGMA journal_mode = OFF";
                myCommand.ExecuteNonQuery();
                myCommand.CommandText = "PRAGMA synchronous = 0";
                myCommand.ExecuteNonQuery();

                myBuilder = new StringBuilder();
                myBuilder.Append(" create table ImagensProdutos ");
                myBuilder.Append("(");
                myBuilder.Append("NumRegisto integer primary key autoincrement,");
                myBuilder.Append("Codigo text null COLLATE NOCASE ,");
                // Imagem is a BLOB column. Its bytes are stored unchanged and it takes no
                // collation, unlike the NOCASE text columns.
                myBuilder.Append("Imagem BLOB null ");
                myBuilder.Append(");");

                myCommand.CommandText = myBuilder.ToString();
                myCommand.ExecuteNonQuery();

                myBuilder = new StringBuilder();
                myBuilder.Append("CREATE UNIQUE INDEX idx_ImagensProdutos1 ON ImagensProdutos (NumRegisto);");
                // The unique NOCASE index on Codigo allows at most one image per product code, so
                // "p1" and "P1" cannot both have an image.
                myBuilder.Append("CREATE UNIQUE INDEX idx_ImagensProdutos2 ON ImagensProdutos (Codigo);");

                myCommand.CommandText = myBuilder.ToString();
                // As with the main schema, a failed index batch is ignored and the file is still
                // returned, possibly without the uniqueness rule on Codigo.
                try
                {
                    myCommand.ExecuteNonQuery();
                }
                catch (SQLiteException)
                {
                }
                
                // Closing before the return releases the file, so the caller can open it or move
                // it at once.
                myConnection.Close();
                myConnection.Dispose();

                // The caller gets "Data Source=<path>;" for the image file, with the same path
                // that was already placed in filecreated.
                return connectionString;

            }

        }


    }
