using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Data.Common;
using System.Data.SQLite;
using System.Web.Services.Protocols;
using System.Web.Services;
using System.Web;
using System.Data.SqlClient;

using System.ServiceModel;
using System.Security.Policy;

namespace AldeRel
{
    public partial class AldeRel : EN_IAndroidImport
    {
        /// <summary>
        /// Returns the connection string of a newly created SQLite file holding the full schema
        /// and, through filecreated, that file's full path. Every statement runs on one open
        /// connection in a fixed order. Any SQLite exception propagates to the caller, and the
        /// partly built file is left at the reported path.
        /// </summary>
        private string CriaDatabaseMobilVet(string v, string s, string db, ref string filecreated)
        {
            // Both builders write into this same directory, so their files are told apart only by
            // the timestamp, db and v parts of the name.
            string strServer = MainMod.GetServerBasePath();
            // The placeholders are base path, timestamp, db and v, joined by underscores and
            // ending in .db3; with db "VET" and v "7" the name ends in "_VET_7.db3".
            string strDatasource = "{0}\\{1}_{2}_{3}.db3";
            // The timestamp uses 24-hour time down to the second with underscore separators, so
            // names sort chronologically as plain text and contain no characters that are invalid
            // in Windows file names.
            strDatasource = string.Format(strDatasource, strServer, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"), db, v);
            // This is assigned before the file exists, so the caller holds the path even if a
            // later statement throws.
            filecreated = strDatasource;
            string strConn = string.Format("Data Source={0};", strDatasource);

            // Create database
            System.Data.SQLite.SQLiteConnection.CreateFile(strDatasource);

            // Connect to database
            SQLiteConnection conn = new SQLiteConnection(strConn);
            // Opening the connection on the zero-byte file made by CreateFile is what turns it
            // into a SQLite database.
            conn.Open();

            // Instantiate SQLite command
            SQLiteCommand comm = new SQLiteCommand(conn);

            // Change some parameters to speed things up a bit
            comm.CommandText = "PRAGMA journal_mode = OFF";      // Turns off journaling
            // With journaling off, SQLite keeps no rollback journal, so a statement interrupted
            // part way cannot be rolled back and may leave the file inconsistent; the file is
            // brand new and receives only schema.
            comm.ExecuteNonQuery();
            comm.CommandText = "PRAGMA synchronous = 0";         // Turns off synchronize
            comm.ExecuteNonQuery();

            // Each table's DDL is assembled in a fresh StringBuilder and executed before that
            // table's indexes, because an index can only be created on a table that already
            // exists.
            StringBuilder sbString = new StringBuilder();
            sbString.Append("Create Table Movimentos (");
            // Declaring NumRegisto as INTEGER PRIMARY KEY makes it the rowid, and AUTOINCREMENT
            // keeps SQLite from reusing the numbers of deleted rows, using the internal
            // sqlite_sequence table to remember the highest one.
            sbString.Append("NumRegisto integer primary key autoincrement");
            // COLLATE NOCASE makes comparisons, sorting and index lookups on the column ignore
            // ASCII letter case, so "abc" equals "ABC"; letters outside ASCII are still compared
            // with case.
            sbString.Append(", Cliente text null COLLATE NOCASE");
            sbString.Append(", Animal text null COLLATE NOCASE");
            sbString.Append(", Data text null COLLATE NOCASE");
            sbString.Append(", Tipo text null COLLATE NOCASE");
            sbString.Append(", Semen text null COLLATE NOCASE");
            // Columns declared real get REAL affinity, so numeric text such as "3" is stored as
            // 3.0, while non-numeric text is kept as text.
            sbString.Append(", Quantidade real null");
            sbString.Append(", ArreQuantidade real null");
            sbString.Append(", Produto text null COLLATE NOCASE");
            sbString.Append(", Patologia text null COLLATE NOCASE");
            sbString.Append(", Observacao text null COLLATE NOCASE");
            sbString.Append(", Preco real null");
            // PVP here has text affinity and, unlike the text columns around it, the default
            // binary collation, so comparisons on it are case-sensitive.
            sbString.Append(", PVP text null");
            sbString.Append(", Armazem text null COLLATE NOCASE");
            sbString.Append(", Vendedor text null COLLATE NOCASE");
            sbString.Append(", Proforma integer null");
            sbString.Append(", GuiaRef text null COLLATE NOCASE");
            sbString.Append(")");
            // No transaction is opened, so each statement commits on its own as soon as
            // ExecuteNonQuery returns.
            comm.CommandText = sbString.ToString();
            comm.ExecuteNonQuery();

            comm.CommandText = "CREATE UNIQUE INDEX idx_movimentos0 ON Movimentos (NumRegisto)";
            comm.ExecuteNonQuery();

            // A non-unique index lets movements be looked up by Cliente without a full scan; it
            // uses the column's NOCASE collation.
            comm.CommandText = "CREATE INDEX idx_movimentos1 ON Movimentos (Cliente)";
            comm.ExecuteNonQuery();

            // Clientes follows the same pattern; its integer columns have INTEGER affinity, so
            // text that looks like a whole number is stored as an integer.
            sbString = new StringBuilder();
            sbString.Append("Create Table Clientes (");
            sbString.Append("NumRegisto integer primary key autoincrement");
            sbString.Append(", Codigo text null COLLATE NOCASE");
            sbString.Append(", Descricao text null COLLATE NOCASE");
            sbString.Append(", Deferencia text null COLLATE NOCASE");
            sbString.Append(", Morada text null COLLATE NOCASE");
            sbString.Append(", Localidade text null COLLATE NOCASE");
            sbString.Append(", CodigoPostal text null COLLATE NOCASE");
            sbString.Append(", Contribuinte text null COLLATE NOCASE");
            sbString.Append(", Grupo text null COLLATE NOCASE");
            sbString.Append(", Familia text null COLLATE NOCASE");
            sbString.Append(", SubFamilia text null COLLATE NOCASE");
            sbString.Append(", Situacao text null COLLATE NOCASE");
            sbString.Append(", Telefone text null COLLATE NOCASE");
            sbString.Append(", Telemovel text null COLLATE NOCASE");
            sbString.Append(", Fax text null COLLATE NOCASE");
            sbString.Append(", Email text null COLLATE NOCASE");
            sbString.Append(", LimiteCredito real null");
            sbString.Append(", Desconto1 real null");
            sbString.Append(", Desconto2 real null");
            sbString.Append(", Desconto3 real null");
            sbString.Append(", Precario text null COLLATE NOCASE");
            sbString.Append(", Saldo real null");
            sbString.Append(", NumSercla text null COLLATE NOCASE");
            sbString.Append(", DecValor integer null");
            sbString.Append(", DecDesc integer null");
            sbString.Append(", DecIva integer null");
            sbString.Append(", DecMerLin integer null");
            sbString.Append(", DecDescLin integer null");
            sbString.Append(", DecIvaLin integer null");
            sbString.Append(", DecMerGeral integer null");
            sbString.Append(", DecDescGeral integer null");
            sbString.Append(", DecIvaGeral integer null");
            sbString.Append(", DecTotalGeral integer null");
            sbString.Append(", ArreValor integer null");
            sbString.Append(", ArreDesc integer null");
            sbString.Append(", ArreIva integer null");
            sbString.Append(", ArreMerLin integer null");
            sbString.Append(", ArreDescLin integer null");
            sbString.Append(", ArreIvaLin integer null");
            sbString.Append(", ArreMerGeral integer null");
            sbString.Append(", ArreDescGeral integer null");
            sbString.Append(", ArreIvaGeral integer null");
            sbString.Append(", ArreTotalGeral integer null");
            sbString.Append(", FormulaIva integer null");
            sbString.Append(", Diversos integer null");
            sbString.Append(", CodigoPostal_Codigo text null COLLATE NOCASE");
            sbString.Append(", CondPag integer null");
            sbString.Append(")");

            comm.CommandText = sbString.ToString();
            comm.ExecuteNonQuery();

            comm.CommandText = "CREATE UNIQUE INDEX idx_clientes0 ON Clientes (NumRegisto)";
            comm.ExecuteNonQuery();

            // The index inherits the column's NOCASE collation, so inserting "c01" after "C01"
            // fails with a constraint error; rows whose Codigo is NULL never count as duplicates
            // of each other.
            comm.CommandText = "CREATE UNIQUE INDEX idx_clientes1 ON Clientes (Codigo)";
            comm.ExecuteNonQuery();

            // Descricao is indexed without uniqueness, so several clients may share a description.
            comm.CommandText = "CREATE INDEX idx_clientes2 ON Clientes (Descricao)";
            comm.ExecuteNonQuery();

            sbString = new StringBuilder();
            sbString.Append("Create Table Produtos (");
            sbString.Append("NumRegisto integer primary key autoincrement");
            sbString.Append(", Codigo text null COLLATE NOCASE");
            sbString.Append(", Descricao text null COLLATE NOCASE");
            sbString.Append(", Situacao text null COLLATE NOCASE");
            sbString.Append(", Unidade text null COLLATE NOCASE");
            sbString.Append(", IvaIncluido text null COLLATE NOCASE");
            sbString.Append(", Grupo text null COLLATE NOCASE");
            sbString.Append(", Familia text null COLLATE NOCASE");
            sbString.Append(", SubFamilia text null COLLATE NOCASE");
            sbString.Append(", TabIva text null COLLATE NOCASE");
            sbString.Append(", TaxaIva real null");
            sbString.Append(", PrecoVenda1 real null");
            sbString.Append(", PrecoVenda2 real null");
            sbString.Append(", PrecoVenda3 real null");
            sbString.Append(", PrecoVenda4 real null");
            sbString.Append(", PrecoVenda5 real null");
            sbString.Append(", PrecoVenda6 real null");
            sbString.Append(", PrecoVenda7 real null");
            sbString.Append(", UltPrecoCompra real null");
            sbString.Append(", UltPrecoCusto real null");
            sbString.Append(", PrecoMedioCusto real null");
            sbString.Append(", Desconto1 real null");
            sbString.Append(", Desconto2 real null");
            sbString.Append(", Desconto3 real null");
            sbString.Append(", Lote text null COLLATE NOCASE");
            sbString.Append(", QtyConverteEtiquetas real null");
            sbString.Append(", Existencia real null");
            sbString.Append(", ValorImposto real null");
            sbString.Append(")");
            comm.CommandText = sbString.ToString();
            comm.ExecuteNonQuery();

            comm.CommandText = "CREATE UNIQUE INDEX idx_produtos0 ON Produtos (NumRegisto)";
            comm.ExecuteNonQuery();

            // Product codes follow the same rule as client codes: they must be unique ignoring
            // case, with NULLs excepted.
            comm.CommandText = "CREATE UNIQUE INDEX idx_produtos1 ON Produtos (Codigo)";
            comm.ExecuteNonQuery();

            comm.CommandText = "CREATE INDEX idx_produtos2 ON Produtos (Descricao)";
            comm.ExecuteNonQuery();

            sbString = new StringBuilder();
            sbString.Append("Create Table MovProduto (");
            sbString.Append("NumRegisto integer primary key autoincrement");
            sbString.Append(", Tipo text null COLLATE NOCASE");
            sbString.Append(", Numero text null COLLATE NOCASE");
            sbString.Append(", Ano text null COLLATE NOCASE");
            sbString.Append(", Data text null COLLATE NOCASE");
            sbString.Append(", Cliente text null COLLATE NOCASE");
            sbString.Append(", Vendedor text null COLLATE NOCASE");
            sbString.Append(", Armazem text null COLLATE NOCASE");
            sbString.Append(", Movimento text null COLLATE NOCASE");
            sbString.Append(", NumSanitario_Animal text null COLLATE NOCASE");
            sbString.Append(", NumSanitario_Semen text null COLLATE NOCASE");
            sbString.Append(", Patologia text null COLLATE NOCASE");
            sbString.Append(", Produto text null COLLATE NOCASE");
            sbString.Append(", ProdutoDescricao text null COLLATE NOCASE");
            sbString.Append(", Quantidade real null");
            sbString.Append(", PVP text null COLLATE NOCASE");
            sbString.Append(", Preco real null");
            sbString.Append(", DescontoPer1 real null");
            sbString.Append(", DescontoPer2 real null");
            sbString.Append(", DescontoPer3 real null");
            sbString.Append(", DescontoVal1 real null");
            sbString.Append(", DescontoVal2 real null");
            sbString.Append(", DescontoVal3 real null");
            sbString.Append(", IvaTabela text null COLLATE NOCASE");
            sbString.Append(", IvaTaxa real null");
            sbString.Append(", Iliquido real null");
            sbString.Append(", Desconto real null");
            sbString.Append(", Iva real null");
            sbString.Append(", Total real null");
            sbString.Append(", ObsLinha text null COLLATE NOCASE");
            sbString.Append(", Integrado text null COLLATE NOCASE");
            sbString.Append(", Utilizador text null COLLATE NOCASE");
            sbString.Append(", Unidade text null COLLATE NOCASE");
            sbString.Append(", DataSys text null COLLATE NOCASE");
            sbString.Append(", GuiaRef text null COLLATE NOCASE");
            sbString.Append(")");
            comm.CommandText = sbString.ToString();
            comm.ExecuteNonQuery();

            comm.CommandText = "CREATE UNIQUE INDEX idx_movproduto0 ON MovProduto (NumRegisto)";
            comm.ExecuteNonQuery();

            // Index keys on text columns compare as text, so Numero "10" sorts before "9", and
            // Data only orders chronologically when it is stored in a fixed-width, year-first
            // form.
            comm.CommandText = "CREATE INDEX idx_movproduto1 ON MovProduto (Tipo, Numero, Data)";
            comm.ExecuteNonQuery();

            sbString = new StringBuilder();
            sbString.Append("Create Table MovCliente (");
            sbString.Append("NumRegisto integer primary key autoincrement");
            sbString.Append(", Tipo text null COLLATE NOCASE");
            sbString.Append(", Numero text null COLLATE NOCASE");
            sbString.Append(", Ano text null COLLATE NOCASE");
            sbString.Append(", Data text null COLLATE NOCASE");
            sbString.Append(", Cliente text null COLLATE NOCASE");
            sbString.Append(", ClienteDescricao text null COLLATE NOCASE");
            sbString.Append(", Contribuinte text null COLLATE NOCASE");
            sbString.Append(", Deferencia text null COLLATE NOCASE");
            sbString.Append(", Morada text null COLLATE NOCASE");
            sbString.Append(", Localidade text null COLLATE NOCASE");
            sbString.Append(", CodigoPostal text null COLLATE NOCASE");
            sbString.Append(", Vendedor text null COLLATE NOCASE");
            sbString.Append(", Armazem text null COLLATE NOCASE");
            sbString.Append(", TabIva1 text null COLLATE NOCASE");
            sbString.Append(", TabIva2 text null COLLATE NOCASE");
            sbString.Append(", TabIva3 text null COLLATE NOCASE");
            sbString.Append(", TabIva4 text null COLLATE NOCASE");
            sbString.Append(", TaxaIva1 real null");
            sbString.Append(", TaxaIva2 real null");
            sbString.Append(", TaxaIva3 real null");
            sbString.Append(", TaxaIva4 real null");
            sbString.Append(", Iliquido1 real null");
            sbString.Append(", Iliquido2 real null");
            sbString.Append(", Iliquido3 real null");
            sbString.Append(", Iliquido4 real null");
            sbString.Append(", Desconto1 real null");
            sbString.Append(", Desconto2 real null");
            sbString.Append(", Desconto3 real null");
            sbString.Append(", Desconto4 real null");
            sbString.Append(", Iva1 real null");
            sbString.Append(", Iva2 real null");
            sbString.Append(", Iva3 real null");
            sbString.Append(", Iva4 real null");
            sbString.Append(", TotalIliquido real null");
            sbString.Append(", TotalDesconto real null");
            sbString.Append(", TotalIva real null");
            sbString.Append(", TotalGeral real null");
            sbString.Append(", Hash text null COLLATE NOCASE");
            sbString.Append(", HashControl integer null");
            sbString.Append(", NotaCertificacao text null COLLATE NOCASE");
            sbString.Append(", CondPag integer null");
            sbString.Append(", PagaComo text null COLLATE NOCASE");
            sbString.Append(", Integrado text null COLLATE NOCASE");
            sbString.Append(", Utilizador text null COLLATE NOCASE");
            sbString.Append(", EnviadoECN text null COLLATE NOCASE");
            sbString.Append(", EnviadoSQL text null COLLATE NOCASE");
            sbString.Append(", DataSys text null COLLATE NOCASE");
            sbString.Append(")");
            comm.CommandText = sbString.ToString();
            comm.ExecuteNonQuery();

            comm.CommandText = "CREATE UNIQUE INDEX idx_movcliente0 ON MovCliente (NumRegisto)";
            comm.ExecuteNonQuery();

            // A document is identified by Tipo, Numero and Ano together. The same Numero may recur
            // under another Tipo or another Ano, but a second row whose three values are equal
            // ignoring case is rejected.
            comm.CommandText = "CREATE UNIQUE INDEX idx_movcliente1 ON MovCliente (Tipo, Numero, Ano)";
            comm.ExecuteNonQuery();

            // This index serves lookups by document type and number with the date as a further
            // key, matching the index on MovProduto.
            comm.CommandText = "CREATE INDEX idx_movcliente2 ON MovCliente (Tipo, Numero, Data)";
            comm.ExecuteNonQuery();

            sbString = new StringBuilder();
            sbString.Append("Create Table MovProdutoHist (");
            sbString.Append("NumRegisto integer primary key autoincrement");
            sbString.Append(", Vendedor text null COLLATE NOCASE");
            sbString.Append(", Data text null COLLATE NOCASE");
            sbString.Append(", Cliente text null COLLATE NOCASE");
            sbString.Append(", Movimento text null COLLATE NOCASE");
            sbString.Append(", NumSanitario_Animal text null COLLATE NOCASE");
            sbString.Append(", NumSanitario_Semen text null COLLATE NOCASE");
            sbString.Append(", Patologia text null COLLATE NOCASE");
            sbString.Append(", Produto text null COLLATE NOCASE");
            sbString.Append(", ProdutoDescricao text null COLLATE NOCASE");
            sbString.Append(", Quantidade real null");
            sbString.Append(", Preco real null");
            sbString.Append(", DescontoPer1 real null");
            sbString.Append(", DescontoPer2 real null");
            sbString.Append(", DescontoPer3 real null");
            sbString.Append(", IvaTaxa real null");
            sbString.Append(", DataSys text null COLLATE NOCASE");
            sbString.Append(", ObsLinha text null COLLATE NOCASE");
            sbString.Append(", NR_MovPro integer null");
            sbString.Append(")");
            comm.CommandText = sbString.ToString();
            comm.ExecuteNonQuery();

            comm.CommandText = "CREATE UNIQUE INDEX idx_movprodutohist ON MovProdutoHist (NumRegisto)";
            comm.ExecuteNonQuery();

            // Pairing the animal with NumRegisto lets the rows for one animal be read from the
            // index in insertion order.
            comm.CommandText = "CREATE INDEX idx_movprodutohist0 ON MovProdutoHist (NumSanitario_Animal,NumRegisto)";
            comm.ExecuteNonQuery();

            // The descending Data key lets a query that fixes Cliente, Movimento and the animal
            // read the most recent rows first, judged by the text order of Data.
            comm.CommandText = "CREATE INDEX idx_movprodutohist1 ON MovProdutoHist (Cliente, Movimento, NumSanitario_Animal, Data Desc)";
            comm.ExecuteNonQuery();

            sbString = new StringBuilder();
            sbString.Append("Create Table Animais (");
            sbString.Append("NumRegisto integer primary key autoincrement");
            sbString.Append(", NumSanitario text null COLLATE NOCASE");
            sbString.Append(", Descricao text null COLLATE NOCASE");
            sbString.Append(", Tipo text null COLLATE NOCASE");
            sbString.Append(", Raca text null COLLATE NOCASE");
            sbString.Append(", Activo text null COLLATE NOCASE");
            sbString.Append(", ProprietarioActual text null COLLATE NOCASE");
            sbString.Append(", DiasQuebraParto integer null");
            sbString.Append(", DiasGestacao integer null");
            sbString.Append(", ParaActualizar integer null");
            sbString.Append(", ParaCriar integer null");
            sbString.Append(")");
            comm.CommandText = sbString.ToString();
            comm.ExecuteNonQuery();

            comm.CommandText = "CREATE UNIQUE INDEX idx_animais ON Animais (NumRegisto)";
            comm.ExecuteNonQuery();

            // Each NumSanitario may appear only once among Animais, compared without case; NULL
            // values may repeat.
            comm.CommandText = "CREATE UNIQUE INDEX idx_animais0 ON Animais (NumSanitario)";
            comm.ExecuteNonQuery();

            comm.CommandText = "CREATE INDEX idx_animais1 ON Animais (Tipo)";
            comm.ExecuteNonQuery();

            comm.CommandText = "CREATE INDEX idx_animais2 ON Animais (Raca)";
            comm.ExecuteNonQuery();

            // The composite index serves filters on Tipo and Raca together, in that key order.
            comm.CommandText = "CREATE INDEX idx_animais3 ON Animais (Tipo, Raca)";
            comm.ExecuteNonQuery();

            sbString = new StringBuilder();
            sbString.Append("Create Table Semen (");
            sbString.Append("NumRegisto integer primary key autoincrement");
            sbString.Append(", NumSanitario text null COLLATE NOCASE");
            sbString.Append(", Descricao text null COLLATE NOCASE");
            sbString.Append(", Tipo text null COLLATE NOCASE");
            sbString.Append(", Raca text null COLLATE NOCASE");
            sbString.Append(", Activo text null COLLATE NOCASE");
            sbString.Append(", Fornecedor text null COLLATE NOCASE");
            sbString.Append(", Produto text null COLLATE NOCASE");
            sbString.Append(", ParaCriar integer null");
            sbString.Append(")");
            comm.CommandText = sbString.ToString();
            comm.ExecuteNonQuery();

            comm.CommandText = "CREATE UNIQUE INDEX idx_semen ON Semen (NumRegisto)";
            comm.ExecuteNonQuery();

            // Semen applies the same NumSanitario uniqueness rule, independently of the Animais
            // table.
            comm.CommandText = "CREATE UNIQUE INDEX idx_semen0 ON Semen (NumSanitario)";
            comm.ExecuteNonQuery();

            sbString = new StringBuilder();
            sbString.Append("Create Table Vendedores (");
            sbString.Append("NumRegisto integer primary key autoincrement");
            sbString.Append(", Codigo text null COLLATE NOCASE");
            sbString.Append(", Descricao text null COLLATE NOCASE");
            sbString.Append(", ArmazemINS text null COLLATE NOCASE");
            sbString.Append(", CodigoInseminador text null COLLATE NOCASE");
            sbString.Append(")");
            comm.CommandText = sbString.ToString();
            comm.ExecuteNonQuery();

            comm.CommandText = "CREATE UNIQUE INDEX idx_vendedores ON Vendedores (NumRegisto)";
            comm.ExecuteNonQuery();

            // Seller codes must be unique ignoring case, and NULL codes may repeat.
            comm.CommandText = "CREATE UNIQUE INDEX idx_vendedores0 ON Vendedores (Codigo)";
            comm.ExecuteNonQuery();

            sbString = new StringBuilder();
            sbString.Append("Create Table TipoMov (");
            sbString.Append("NumRegisto integer primary key autoincrement");
            sbString.Append(", Codigo text null COLLATE NOCASE");
            sbString.Append(", Descricao text null COLLATE NOCASE");
            sbString.Append(", UltNumero text null COLLATE NOCASE");
            sbString.Append(", AfectaCli text null COLLATE NOCASE");
            sbString.Append(", AfectaStk text null COLLATE NOCASE");
            sbString.Append(", UltData text null COLLATE NOCASE");
            sbString.Append(", UltHash text null COLLATE NOCASE");
            sbString.Append(")");
            comm.CommandText = sbString.ToString();
            comm.ExecuteNonQuery();

            comm.CommandText = "CREATE UNIQUE INDEX idx_tipomov ON TipoMov (NumRegisto)";
            comm.ExecuteNonQuery();

            // Movement type codes are unique ignoring case; UltNumero, UltData and UltHash are
            // plain nullable text with no constraints at the schema level.
            comm.CommandText = "CREATE UNIQUE INDEX idx_tipomov0 ON TipoMov (Codigo)";
            comm.ExecuteNonQuery();

            sbString = new StringBuilder();
            sbString.Append("Create Table PagaComo (");
            sbString.Append("NumRegisto integer primary key autoincrement");
            sbString.Append(", Codigo text null COLLATE NOCASE");
            sbString.Append(", Descricao text null COLLATE NOCASE");
            sbString.Append(")");
            comm.CommandText = sbString.ToString();
            comm.ExecuteNonQuery();

            comm.CommandText = "CREATE UNIQUE INDEX idx_pagacomo ON PagaComo (NumRegisto)";
            comm.ExecuteNonQuery();

            // Payment codes follow the same case-insensitive uniqueness rule.
            comm.CommandText = "CREATE UNIQUE INDEX idx_pagacomo0 ON PagaComo (Codigo)";
            comm.ExecuteNonQuery();

            sbString = new StringBuilder();
            // Every Config column is nullable. Desconto1 to Desconto3 are text here, unlike the
            // real columns with the same names in Clientes and Produtos, so they keep exactly the
            // text written to them.
            sbString.Append("Create Table Config (");
            sbString.Append("NumRegisto integer primary key autoincrement");
            sbString.Append(", NomeEmpresa text null COLLATE NOCASE");
            sbString.Append(", Utilizador text null COLLATE NOCASE");
            sbString.Append(", Armazem text null COLLATE NOCASE");            
            sbString.Append(", ArmazemDescricao text null COLLATE NOCASE");

            sbString.Append(", VendedorNome text null COLLATE NOCASE");
            sbString.Append(", Fornecedor_Contribuinte text null COLLATE NOCASE");
            sbString.Append(", Fornecedor_CodigoECN text null COLLATE NOCASE");
            sbString.Append(", TabDescontosMandaDataVazia text null COLLATE NOCASE");
            sbString.Append(", TipoPreco text null COLLATE NOCASE");
            sbString.Append(", Preco text null COLLATE NOCASE");
            sbString.Append(", TipoDesconto text null COLLATE NOCASE");
            sbString.Append(", Desconto1 text null COLLATE NOCASE");
            sbString.Append(", Desconto2 text null COLLATE NOCASE");
            sbString.Append(", Desconto3 text null COLLATE NOCASE");
            sbString.Append(", DecimaisPreco integer null");
            sbString.Append(", DecimaisQuantidade integer null");
            sbString.Append(", DecimaisGeral integer null");
            sbString.Append(", AlteraPrecos text null COLLATE NOCASE");
            sbString.Append(", AlteraDescontos text null COLLATE NOCASE");
            sbString.Append(", TipoRec text null COLLATE NOCASE");
            sbString.Append(", TipoRec1 text null COLLATE NOCASE");
            sbString.Append(", UltNumeroRec text null COLLATE NOCASE");
            sbString.Append(", UltNumeroRec1 text null COLLATE NOCASE");
            sbString.Append(", MovimentaClientesBloqueados text null COLLATE NOCASE");
            sbString.Append(", EmpresaCab1 text null COLLATE NOCASE");
            sbString.Append(", EmpresaCab2 text null COLLATE NOCASE");
            sbString.Append(", EmpresaCab3 text null COLLATE NOCASE");
            sbString.Append(", EmpresaCab4 text null COLLATE NOCASE");
            sbString.Append(", EmpresaCab5 text null COLLATE NOCASE");
            sbString.Append(", EmpresaCab6 text null COLLATE NOCASE");
            sbString.Append(", EmpresaCab7 text null COLLATE NOCASE");
            sbString.Append(", PodeLancarZero text null COLLATE NOCASE");
            sbString.Append(", FornecedorDefault text null COLLATE NOCASE");
            sbString.Append(", ProdutoDefault text null COLLATE NOCASE");
            sbString.Append(", SubCentro text null COLLATE NOCASE");
            sbString.Append(", UltimaImportacao text null COLLATE NOCASE");
            sbString.Append(", UltimaExportacao text null COLLATE NOCASE");
            sbString.Append(", UltimaImportacaoECN text null COLLATE NOCASE ");
            sbString.Append(", Comando text null COLLATE NOCASE");
            sbString.Append(", GuiaRef text null COLLATE NOCASE");
            sbString.Append(", VETGuiaRef text null COLLATE NOCASE");
            sbString.Append(", TextoPrintPDA text null COLLATE NOCASE");
            sbString.Append(")");
            comm.CommandText = sbString.ToString();
            comm.ExecuteNonQuery();

            // Config gets only this index on NumRegisto, so nothing in the schema limits how many
            // rows it holds.
            comm.CommandText = "CREATE UNIQUE INDEX idx_config ON Config (NumRegisto)";
            comm.ExecuteNonQuery();

            sbString = new StringBuilder();
            sbString.Append("Create Table ArmazensExistencias (");
            sbString.Append("NumRegisto integer primary key autoincrement");
            sbString.Append(", Produto text null COLLATE NOCASE");
            sbString.Append(", Armazem text null COLLATE NOCASE");
            // Existencia is text here, unlike the real Existencia in Produtos. A comparison with a
            // number therefore follows text rules unless the value is cast, so "10" counts as less
            // than 5.
            sbString.Append(", Existencia text null COLLATE NOCASE");
            sbString.Append(")");
            comm.CommandText = sbString.ToString();
            comm.ExecuteNonQuery();

            comm.CommandText = "CREATE UNIQUE INDEX idx_armazensexistencias ON ArmazensExistencias (NumRegisto)";
            comm.ExecuteNonQuery();

            // This composite index serves stock lookups for one product in one warehouse; it is
            // not unique, so the same pair may appear more than once.
            comm.CommandText = "CREATE INDEX idx_armazensexistencias0 ON ArmazensExistencias (Produto,Armazem)";
            comm.ExecuteNonQuery();

            // Clean up
            comm.Dispose();
            // The connection is closed and disposed before returning, so no handle stays open on
            // the file when the caller uses the returned string or path.
            conn.Close();
            conn.Dispose();
            return strConn;
        }

        private string CriaDatabaseVendedores(string v, string s, string db, ref string filecreated)
        {
            // The file lands in the same server directory as the larger database, so the db and v
            // values keep the two names apart within the same second.
            string strServer = MainMod.GetServerBasePath();
            string strDatasource = "{0}\\{1}_{2}_{3}.db3";
            strDatasource = string.Format(strDatasource, strServer, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"), db, v);
            // As in the larger builder, the path is reported before the file is created, so it is
            // set even when creation fails.
            filecreated = strDatasource;
            string strConn = string.Format("Data Source={0};", strDatasource);

            // Create database
            System.Data.SQLite.SQLiteConnection.CreateFile(strDatasource);

            // Connect to database
            SQLiteConnection conn = new SQLiteConnection(strConn);
            // Opening the connection initialises the empty file created just above as a SQLite
            // database.
            conn.Open();

            // Instantiate SQLite command
            SQLiteCommand comm = new SQLiteCommand(conn);

            // Change some parameters to speed things up a bit
            comm.CommandText = "PRAGMA journal_mode = OFF";      // Turns off journaling
            comm.ExecuteNonQuery();
            comm.CommandText = "PRAGMA synchronous = 0";         // Turns off synchronize
            comm.ExecuteNonQuery();

            // Settings copied from PDA_Config by VendedoresSQLToDevice; VendedoresDeviceToSQL reads Comando back
            comm.CommandText = "Create Table Config (NumRegisto integer primary key autoincrement, Armazem text null COLLATE NOCASE, Comando text null COLLATE NOCASE)";
            comm.ExecuteNonQuery();

            // The file is released before the connection string is returned, so the caller can
            // open it straight away.
            comm.Dispose();
            conn.Close();
            conn.Dispose();
            return strConn;
        }
    }
}
