/*
 * Runs the AUtil online service calls end to end against the seeded OL* rows. Most tests call a
 * method on f.Client with the fixture's server, database and credentials. The returned string is
 * opened as a SQLite database with f.Lite and its tables are queried. What a call wrote on the
 * server is read back with f.Query. Replies that start with "exp_" or "exx_" are refusals carried
 * in the reply text. The posting and line-deleting tests use a CWAlreRo initialised for user OL
 * instead, because the licensed service calls stop at the licence refusal.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using AldeRel;
using Xunit;

namespace Tests
{
    // The AUtil online jobs (search, open customer documents, warehouses, user locks) over SOAP,
    // against the data of data/erp.online.sql (codes OL*, user OL).
    [Collection("service")]
    public class AUtilOnlineTests
    {
        private readonly ServiceFixture f;
        /// <summary>
        /// Short aliases for the fixture's database, login and password, which every call repeats.
        /// </summary>
        private const string Db = ServiceFixture.Db, L = ServiceFixture.Login, P = ServiceFixture.Password;
        public AUtilOnlineTests(ServiceFixture f) { this.f = f; }

        /// <summary>
        /// Reads one column as strings in row order; a DBNull cell becomes an empty string through
        /// ToString.
        /// </summary>
        private static string[] Col(DataTable t, string c) { return t.Rows.Cast<DataRow>().Select(r => r[c].ToString()).ToArray(); }

        /// <summary>
        /// Passing the reply as the assertion message shows the service's error text when a call
        /// was refused.
        /// </summary>
        private static void Ok(string r) { Assert.False(r.StartsWith("exp_") || r.StartsWith("exx_"), r); }

        /// <summary>
        /// Initialises a CWAlreRo as user OL; asserting on Init stops the test before it posts
        /// through an object that failed to start.
        /// </summary>
        private CWAlreRo Gest()
        {
            var cw = new CWAlreRo();
            Assert.True(cw.Init(f.SqlServer, Db, L, P, "OL", ""));
            return cw;
        }

        [Fact]
        public void PesquisaInit_gives_first_letters_and_letter_pairs()
        {
            // Customers restricted to group OLG1: AZ holds the first letters in use and AAZZ the
            // first two letters, both in the order the service numbered them.
            string r = f.Client.AUtil_OL_PesquisaInit(f.SqlServer, Db, L, P, "Clientes", "", "", "OLG1", "", "", "");
            Ok(r);
            Assert.Equal(new[] { "O", "P" }, Col(f.Lite(r, "select Letra from AZ order by NumRegisto"), "Letra"));
            Assert.Equal(new[] { "OL", "PE" }, Col(f.Lite(r, "select Letra from AAZZ order by NumRegisto"), "Letra"));
        }

        [Fact]
        public void PesquisaFiltros_lists_groups_families_and_subfamilies_in_use()
        {
            // The table name is given in lower case here, while the other searches use "Clientes";
            // the call must still find the customer filters.
            string r = f.Client.AUtil_OL_PesquisaFiltros(f.SqlServer, Db, L, P, "clientes");
            Ok(r);
            // The 'OL%' filter keeps other data in the shared database out of the comparison.
            var g = f.Lite(r, "select Codigo, Descricao from Grupos where Codigo like 'OL%'");
            Assert.Equal(new[] { "OLG1" }, Col(g, "Codigo"));
            Assert.Equal("OL Grupo 1", g.Rows[0]["Descricao"]);
            // Joining code and description with SQLite's || compares both columns in one ordered
            // array.
            Assert.Equal(new[] { "OLF1|OL Familia 1", "OLF2|OL Familia 2" },
                f.Lite(r, "select Codigo || '|' || Descricao as x from Familias where Codigo like 'OL%' order by Codigo").Rows.Cast<DataRow>().Select(x => x[0].ToString()));
            Assert.Equal(new[] { "OL SubFamilia 1" }, Col(f.Lite(r, "select Descricao from SubFamilias where Codigo like 'OL%'"), "Descricao"));
        }

        [Fact]
        public void PesquisaResult_gives_customers_with_their_situation_and_other_tables_plainly()
        {
            // Search text "OLI" within group OLG1 returns OLC1 and OLC2; the flags below line up
            // with that row order.
            string r = f.Client.AUtil_OL_PesquisaResult(f.SqlServer, Db, L, P, "Clientes", "OLI", "", "", "OLG1", "", "", "");
            Ok(r);
            var t = f.Lite(r, "select * from TabelaResult order by NumRegisto");
            Assert.Equal(new[] { "OLC1", "OLC2" }, Col(t, "Codigo"));
            // OLC1 moves (1) and OLC2 does not (0), matching the blocked customer in CheckCliente
            // below.
            Assert.Equal(new[] { "1", "0" }, Col(t, "Movimenta"));
            Assert.Equal(new[] { "N", "E" }, Col(t, "TipoCli"));
            Assert.Equal(new[] { "0", "1" }, Col(t, "Diversos"));
            Assert.Equal("501000001", t.Rows[0]["Contribuinte"]);

            // The same call on Produtos, with a search text containing a space; customer-only
            // columns such as TipoCli come back empty.
            r = f.Client.AUtil_OL_PesquisaResult(f.SqlServer, Db, L, P, "Produtos", "OL P", "", "", "OLG1", "", "", "");
            Ok(r);
            t = f.Lite(r, "select * from TabelaResult order by NumRegisto");
            Assert.Equal(new[] { "OLP1", "OLP2" }, Col(t, "Codigo"));
            Assert.Equal(new[] { "", "" }, Col(t, "TipoCli"));
        }

        [Fact]
        public void RecolhaDocCli_lists_the_users_open_documents_with_their_totals()
        {
            string r = f.Client.AUtil_OL_RecolhaDocCli(f.SqlServer, Db, L, P, "OL");
            Ok(r);
            // TabTipoMov lists the document types the user may open; OLB and OLE must be filtered
            // out for the reasons given below.
            var tm = Col(f.Lite(r, "select Codigo from TabTipoMov"), "Codigo");
            Assert.Contains("OLF", tm);
            Assert.DoesNotContain("OLB", tm); // its situation does not move
            Assert.DoesNotContain("OLE", tm); // not a customer document
            var d = f.Lite(r, "select * from DocAbertos where Cliente like 'OL%'");
            Assert.DoesNotContain("OLC2", Col(d, "Cliente")); // only a closed line
            // Single requires exactly one open document for OLC1 of the user.
            DataRow doc = d.Rows.Cast<DataRow>().Single(x => x["Cliente"].ToString() == "OLC1");
            Assert.Equal("OLF", doc["Tipo"]);
            Assert.Equal("OLIVEIRA LDA", doc["Descricao"]);
            // OL-A1 + OL-A2 (the line of user OM is not counted)
            Assert.Equal(25m, Convert.ToDecimal(doc["TotalMerc"]));
            Assert.Equal(1m, Convert.ToDecimal(doc["TotalDesc"]));
            Assert.Equal(5.52m, Convert.ToDecimal(doc["TotalIva"]));
            Assert.Equal(29.52m, Convert.ToDecimal(doc["TotalDoc"]));
        }

        [Fact]
        public void RecolhaDocCli_Ins_0_merges_the_users_settings_and_refuses_a_user_without_them()
        {
            // ParamGeral comes back as exactly one row that merges general settings with the
            // user's own defaults.
            string r = f.Client.AUtil_OL_RecolhaDocCli_Ins_0(f.SqlServer, Db, L, P, "OL");
            Ok(r);
            DataRow p = f.Lite(r, "select * from ParamGeral").Rows.Cast<DataRow>().Single();
            Assert.Equal("OL1", p["ArmazemDef"]);
            Assert.Equal(3m, Convert.ToDecimal(p["QuantDef"]));
            Assert.Equal(1L, Convert.ToInt64(p["ParaDesc1"]));
            // CasaDecPreco must equal the server's general value, not a per-user one; "top 1" is
            // SQL Server syntax because f.Query runs on the server.
            Assert.Equal(Convert.ToInt64(f.Query("select top 1 CasaDecPreco from ParamGeral").Rows[0][0]), Convert.ToInt64(p["CasaDecPreco"]));
            Assert.Equal(new[] { "OL1", "OL2" }, Col(f.Lite(r, "select Codigo from Armazens where Codigo like 'OL%' order by Codigo"), "Codigo"));
            Assert.Contains("OLF", Col(f.Lite(r, "select Codigo from TabTipoMov"), "Codigo"));

            // An unknown user gets this exact refusal text rather than a database.
            Assert.Equal("exp_No settings found for user!", f.Client.AUtil_OL_RecolhaDocCli_Ins_0(f.SqlServer, Db, L, P, "OX"));
        }

        /// <summary>
        /// Calls Ins_1 for document type OLF, user OL and seller O3. The empty last argument means
        /// no existing line is being edited. It returns one Produto row per location, ordered by
        /// location code.
        /// </summary>
        private DataRow[] Produto(string cliente, string produto, string armazem)
        {
            string r = f.Client.AUtil_OL_RecolhaDocCli_Ins_1(f.SqlServer, Db, L, P, "OLF", cliente, produto, armazem, "OL", "O3", "");
            Ok(r);
            return f.Lite(r, "select * from Produto order by Localizacao").Rows.Cast<DataRow>().ToArray();
        }

        private static decimal Dec(DataRow r, string c) { return Convert.ToDecimal(r[c]); }

        [Fact]
        public void RecolhaDocCli_Ins_1_chooses_price_discounts_and_stock_of_the_line()
        {
            // OLP1 in warehouse OL1 has two locations, "0" and "A"; row "0" sorts first and
            // carries the main figures checked below.
            DataRow[] ps = Produto("OLC1", "OLP1", "OL1");
            Assert.Equal(new[] { "0", "A" }, ps.Select(x => x["Localizacao"].ToString()));
            Assert.Equal(1m, Dec(ps[1], "Existencia"));
            DataRow p = ps[0];
            Assert.Equal("OL Produto 1", p["Descricao"]);
            Assert.Equal(8m, Dec(p, "Existencia"));          // E+ 10 + S- 2 - S+ 3 - E- 1; NA ignored
            Assert.Equal(1L, Convert.ToInt64(p["CtrlExistencia"]));
            Assert.Equal(12.5m, Dec(p, "PrecoVenda"));       // the user's price list: PVP 2
            Assert.Equal(10m, Dec(p, "PrecoVenda1"));
            // All three discount levels and their maximums are compared as arrays, so a shifted
            // level fails the test.
            Assert.Equal(new[] { 5m, 2m, 0m }, new[] { Dec(p, "Desconto1"), Dec(p, "Desconto2"), Dec(p, "Desconto3") }); // the customer's
            Assert.Equal(new[] { 10m, 5m, 0m }, new[] { Dec(p, "MaxDesconto1"), Dec(p, "MaxDesconto2"), Dec(p, "MaxDesconto3") });
            Assert.Equal(23m, Dec(p, "IvaTaxaVenda"));
            Assert.Equal("O3", p["Vendedor"]);              // the device's seller wins
            Assert.Equal("N", p["PrecoEmPromocao"]);
        }

        [Fact]
        public void RecolhaDocCli_Ins_1_applies_surcharge_once_campaign_and_composition_price()
        {
            // With OLC3's 10 % surcharge, 10 becomes 11 and 12.5 becomes 13.75. Applying it twice
            // would give 12.1 and 15.125.
            DataRow[] ps = Produto("OLC3", "OLP1", "OL1");   // TaxaAgravamento 10 %, on each of the 2 rows once
            Assert.Equal(new[] { 11m, 11m }, ps.Select(x => Dec(x, "PrecoVenda1")));
            Assert.Equal(new[] { 13.75m, 13.75m }, ps.Select(x => Dec(x, "PrecoVenda")));

            // OLK is a composition product: its price is 14, and the 7 % campaign discount lands
            // in Desconto1 flagged "S".
            DataRow p = Produto("OLC1", "OLK", "OL1").Single();               // composition price, campaign discount 7 %
            Assert.Equal(14m, Dec(p, "PrecoVenda"));
            Assert.Equal(7m, Dec(p, "Desconto1"));
            Assert.Equal("S", p["DescontoEmPromocao"]);
            Assert.Equal(1L, Convert.ToInt64(p["ProdutoComposicao"]));
        }

        [Fact]
        public void RecolhaDocCli_Ins_1_stock_control_drops_a_sold_out_product_unless_the_warehouse_ignores_it()
        {
            // OLP2 is stock-controlled in OL1 and has nothing there, so no Produto row comes back.
            Assert.Empty(Produto("OLC1", "OLP2", "OL1"));    // controlled, stock 0
            // Recomputes OLP2's balance in OL2 with the same signs the service uses: E+ and S-
            // add, S+ and E- subtract, any other value adds 0.
            decimal saldo = Convert.ToDecimal(f.Query("select sum(case when AfectaStk in ('E+','S-') then QuantNormal when AfectaStk in ('S+','E-') then -QuantNormal else 0 end) from MovProduto where Codigo='OLP2' and Armazem='OL2'").Rows[0][0]);
            // Warehouse OL2 with no seller, editing line OL-A1; the reply then also carries that
            // line in RegistoLancado.
            string r = f.Client.AUtil_OL_RecolhaDocCli_Ins_1(f.SqlServer, Db, L, P, "OLF", "OLC1", "OLP2", "OL2", "OL", "", "OL-A1");
            Ok(r);
            DataRow p = f.Lite(r, "select * from Produto").Rows.Cast<DataRow>().Single();
            Assert.Equal(0L, Convert.ToInt64(p["CtrlExistencia"]));
            Assert.Equal(saldo + 2, Dec(p, "Existencia"));   // the edited line's own quantity counts back
            // The edited line is returned as it stands, with its 5 % discount.
            DataRow l = f.Lite(r, "select * from RegistoLancado").Rows.Cast<DataRow>().Single();
            Assert.Equal("OL-A1", l["Identifica"]);
            Assert.Equal(5m, Dec(l, "Desconto1"));
        }

        [Fact]
        public void RecolhaDocCli_Ins_1_Composicao_gives_the_components_times_the_quantity()
        {
            // Components of OLK for quantity 3: per unit OLP1 is 2 and OLP2 is 1, so 6 and 3 come
            // back. Each component keeps its own warehouse and price.
            string r = f.Client.AUtil_OL_RecolhaDocCli_Ins_1_Composicao(f.SqlServer, Db, L, P, "OL", "OLK", 3, "OL1", "OLC1", "OLF");
            Ok(r);
            var t = f.Lite(r, "select * from Composicao order by Codigo");
            Assert.Equal(new[] { "OLP1", "OLP2" }, Col(t, "Codigo"));
            Assert.Equal(new[] { 6m, 3m }, t.Rows.Cast<DataRow>().Select(x => Dec(x, "Quantidade")));
            Assert.Equal(new[] { "OL1", "OL2" }, Col(t, "Armazem"));
            Assert.Equal(new[] { 4m, 6m }, t.Rows.Cast<DataRow>().Select(x => Dec(x, "Preco")));
            Assert.Equal(9m, Dec(t.Rows[0], "Existencia"));  // every location
        }

        [Fact]
        public void Licensed_jobs_end_in_the_licence_refusal_and_ignore_a_wrong_pp()
        {
            string s = f.SqlServer;
            // With key 451263 every licensed call returns only the licence refusal.
            Assert.Equal("exp_Unsupported application!", f.Client.AUtil_OL_RecolhaDocCli_Ins_GravaLinha(451263, s, Db, L, P, s, L, P, "OL-G1", "OLF", "OLC3", "OLP2", "OL2", 1, 5, 0, 0, 0, "", "0", "", "", "", "", "", "", "", "", "", "", "", "OL", "O1", "OL", 23, 0, "UN", 0, 0, 0, 0, "", 0, "1", "N", 0, 0, 0, 0));
            Assert.Equal("exp_Unsupported application!", f.Client.AUtil_OL_RecolhaDocCli_DelLin(451263, s, Db, L, P, s, L, P, "OL", "OL-A1"));
            Assert.Equal("exp_Unsupported application!", f.Client.AUtil_OL_RecolhaDocCli_DelDoc(451263, s, Db, L, P, s, L, P, "OL", "OLC1", "OLF"));
            // Key 1 gives an empty reply, yet the two checks below show that neither DelDoc
            // removed OL-A1 or OL-A2, and GravaLinha wrote no OL-G1.
            Assert.Equal("", f.Client.AUtil_OL_RecolhaDocCli_DelDoc(1, s, Db, L, P, s, L, P, "OL", "OLC1", "OLF"));
            Assert.Equal(2, f.Query("select NumRegisto from MovProduto where Identifica in ('OL-A1','OL-A2')").Rows.Count);
            Assert.Equal(0, f.Query("select NumRegisto from MovProduto where Identifica='OL-G1'").Rows.Count);
        }

        // Behind the licence check: what GravaLinha calls after Init.
        [Fact]
        public void LancaLinhaFaturasAberto_posts_an_open_line_with_rounded_values_and_replaces_it_by_identifica()
        {
            CWAlreRo cw = Gest();
            // 12.30 with VAT included at 23 % is 10.00 net; 2 units, 10 % discount
            Assert.Equal("", cw.LancaLinhaFaturasAberto("OL-N1", "OLF", "OLC3", "OLP2", "OL2", 2, 12.30m, 10, 0, 0, "obs", "0", "", "", "", "", "", "", "", "", "", "", "", "OL", "O1", "OL", 23, 1, "UN", 0, 0, 0, 0, "", 0, "1", "N", 0, 0, 0, 0));
            DataRow l = f.Query("select * from MovProduto where Identifica='OL-N1'").Rows.Cast<DataRow>().Single();
            // The row is posted as an open line: no number, Fechado "N", customer side "C", stock
            // effect "S+".
            Assert.Equal(new object[] { "", "N", "C", "OLC3", "OLF", "OL", "S+" }, new[] { l["Numero"], l["Fechado"], l["CliFor"], l["Terceiro"], l["Tipo"], l["Utilizador"], l["AfectaStk"] });
            Assert.Equal(10m, Dec(l, "Preco"));
            Assert.Equal(20m, Dec(l, "ValorIliq"));
            Assert.Equal(2m, Dec(l, "TotalDesconto"));
            Assert.Equal(4.14m, Dec(l, "ValorIva"));

            // Posting the same Identifica again replaces the row, so Single still finds one row,
            // now with quantity 1.
            Assert.Equal("", cw.LancaLinhaFaturasAberto("OL-N1", "OLF", "OLC3", "OLP2", "OL2", 1, 12.30m, 10, 0, 0, "obs", "0", "", "", "", "", "", "", "", "", "", "", "", "OL", "O1", "OL", 23, 1, "UN", 0, 0, 0, 0, "", 0, "1", "N", 0, 0, 0, 0));
            l = f.Query("select * from MovProduto where Identifica='OL-N1'").Rows.Cast<DataRow>().Single();
            Assert.Equal(1m, Dec(l, "QuantNormal"));

            // the customer's extra tax is charged even when it stands first in its list
            Assert.Equal("", cw.LancaLinhaFaturasAberto("OL-N3", "OLF", "OLC4", "OLP2", "OL2", 1, 5, 0, 0, 0, "", "0", "", "", "", "", "", "", "", "", "", "", "", "OL", "O1", "OL", 23, 0, "UN", 0, 0, 0, 0, "", 0, "1", "N", 0, 0, 0, 0));
            Assert.Equal("OLI", f.Query("select CodigoImposto from ImpostosMovProduto where Identifica='OL-N3'").Rows.Cast<DataRow>().Single()[0]);

            // Unknown document type OLX is refused with an "exp_" reply.
            Assert.StartsWith("exp_", cw.LancaLinhaFaturasAberto("OL-N2", "OLX", "OLC3", "OLP2", "OL2", 1, 5, 0, 0, 0, "", "0", "", "", "", "", "", "", "", "", "", "", "", "OL", "O1", "OL", 23, 0, "UN", 0, 0, 0, 0, "", 0, "1", "N", 0, 0, 0, 0));
        }

        // Behind the licence check: what DelLin and DelDoc call for each line after Init.
        [Fact]
        public void EliminaLinhaProdutoFactura_deletes_the_line_its_taxes_and_logs_it()
        {
            // Deletion works by NumRegisto, so the seeded OL-D1 row's number is read first.
            int num = Convert.ToInt32(f.Query("select NumRegisto from MovProduto where Identifica='OL-D1'").Rows[0][0]);
            Gest().EliminaLinhaProdutoFactura(num);
            Assert.Equal(0, f.Query("select NumRegisto from MovProduto where Identifica='OL-D1'").Rows.Count);
            Assert.Equal(0, f.Query("select Produto from ImpostosMovProduto where Identifica='OL-D1'").Rows.Count);
            // Deletion leaves exactly one "E" entry in LogGeral for that product, customer and
            // type.
            Assert.Equal(1, f.Query("select Accao from LogGeral where Produto='OLP2' and Terceiro='OLC3' and Tipo='OLB' and Accao='E'").Rows.Count);
        }

        [Fact]
        public void Composicao2Srv_posts_the_device_components_and_refuses_a_name_outside_the_folder()
        {
            // Builds the device's SQLite file in the fixture's work folder. OLK has quantity 2 at
            // price 14 in OL1. OLP2 has quantity 1 at price 6 with no warehouse.
            string file = Path.Combine(f.Work, "OLcomp.db3");
            using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + file))
            {
                c.Open();
                new System.Data.SQLite.SQLiteCommand("create table Composicao (NumRegistoMP integer, Codigo text, Descricao text, Quantidade real, Preco real, Armazem text, Localizacao text, Lote text, CtrlLote text, Existencia real, DataFabrico text, DataValidade text);" +
                    "insert into Composicao values (0,'OLK','',2,14,'OL1','0','','0',0,'','');insert into Composicao values (0,'OLP2','',1,6,'','0','','0',0,'','')", c).ExecuteNonQuery();
            }
            // Clears the pooled SQLite connections so that no pooled connection still holds the
            // file when its bytes are read.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            byte[] data = File.ReadAllBytes(file);
            // OL2 is passed as the warehouse. OLK keeps OL1 from the file, while OLP2, which has
            // no warehouse, is posted in OL2, as checked below.
            Assert.Equal("", f.Client.AUtil_OL_Composicao2Srv(451263, f.SqlServer, Db, L, P, "OLcomp.db3", data, "OL", "O1", "OLF", "OLC3", 1, "OL2", 0));
            var k = f.Query("select * from MovProduto where Terceiro='OLC3' and Tipo='OLF' and Codigo='OLK'").Rows.Cast<DataRow>().Single();
            Assert.Equal(2m, Dec(k, "QuantNormal"));
            Assert.Equal("OL1", k["Armazem"]);
            Assert.Equal("N", k["Fechado"]);
            Assert.Equal(1, f.Query("select NumRegisto from MovProduto where Terceiro='OLC3' and Tipo='OLF' and Codigo='OLP2' and Armazem='OL2' and Preco=6").Rows.Count);

            // A name that climbs out of the folder with "..\\" is refused before anything is
            // posted.
            Assert.Equal("exp_Invalid file name!", f.Client.AUtil_OL_Composicao2Srv(451263, f.SqlServer, Db, L, P, "..\\OLcomp.db3", data, "OL", "O1", "OLF", "OLC3", 1, "OL2", 0));
        }

        [Fact]
        public void RecolhaDocCli_Editar_gives_the_users_open_lines_of_the_document()
        {
            string r = f.Client.AUtil_OL_RecolhaDocCli_Editar(f.SqlServer, Db, L, P, "OLF", "OLC1", "OL");
            Ok(r);
            var t = f.Lite(r, "select * from Linhas order by NumRegisto");
            Assert.Equal(new[] { "OL-A1", "OL-A2" }, Col(t, "Identifica"));
            Assert.Equal(new[] { 2m, 1m }, t.Rows.Cast<DataRow>().Select(x => Dec(x, "Quantidade")));
            Assert.Equal("primeira", t.Rows[0]["Observacoes"]);
            Assert.Equal(5m, Dec(t.Rows[0], "Desconto1"));
            // NumRegistoMP ties each returned line to its server MovProduto row.
            Assert.Equal(f.Query("select NumRegisto from MovProduto where Identifica='OL-A1'").Rows[0][0].ToString(), t.Rows[0]["NumRegistoMP"].ToString());
        }

        [Fact]
        public void Armazens_lists_the_warehouses()
        {
            string r = f.Client.AUtil_OL_Armazens(f.SqlServer, Db, L, P);
            Ok(r);
            var t = f.Lite(r, "select Codigo, Descricao from Armazens where Codigo like 'OL%' order by Codigo");
            Assert.Equal(new[] { "OL Armazem 1", "OL Armazem 2" }, Col(t, "Descricao"));
        }

        [Fact]
        public void LockUser_holds_the_user_until_UnlockUser_and_UserCheckIn_tells()
        {
            string s = f.SqlServer;
            // The sequence runs free, lock, held, second lock refused, another user OM unaffected,
            // unlock, free. It ends unlocked, so other tests see OL free.
            Assert.Equal("0", f.Client.AUtil_OL_UserCheckIn(s, Db, L, P, "OL"));
            Assert.Equal("0", f.Client.AUtil_OL_LockUser(s, Db, L, P, "OL"));
            Assert.Equal("1", f.Client.AUtil_OL_UserCheckIn(s, Db, L, P, "OL"));
            Assert.Equal("exp_This user is already in use.", f.Client.AUtil_OL_LockUser(s, Db, L, P, "OL"));
            Assert.Equal("0", f.Client.AUtil_OL_UserCheckIn(s, Db, L, P, "OM"));
            Assert.Equal("0", f.Client.AUtil_OL_UnlockUser(s, Db, L, P, "OL"));
            Assert.Equal("0", f.Client.AUtil_OL_UserCheckIn(s, Db, L, P, "OL"));
        }

        [Theory]
        [InlineData("OLC1", "")]
        [InlineData("OLC2", "exp_This customer is blocked!")]
        [InlineData("OLXX", "exp_Customer not found!")]
        public void CheckCliente_accepts_a_customer_that_moves_only(string cliente, string expected)
        {
            // The server and login are passed twice; an empty reply means the customer is
            // accepted.
            Assert.Equal(expected, f.Client.AUTIL_CheckCliente(f.SqlServer, Db, L, P, f.SqlServer, L, P, cliente));
        }
    }
}
