/*
 * Covers two groups of jobs. The first group takes only 509999999 and a supplier id, and the
 * AVVendedor jobs take an explicit SQL Server login. File results come back as text that the tests
 * query with f.Lite, and failures come back as exp_ strings. The AVVendedor file is built in the
 * background: the test gets a name, polls CheckFile, then pulls the bytes with GetFileChunk. The
 * seller lock is exercised by holding a temporary table open on a separate connection.
 */
using System;
using System.Data;
using System.Linq;
using AldeRel;
using Xunit;

namespace Tests
{
    // The Verb@ jobs (through the WAlreRoServer the settings file holds) and the AVVendedor jobs, over SOAP.
    [Collection("service")]
    public class VerbaTests
    {
        private readonly ServiceFixture f;
        public VerbaTests(ServiceFixture f) { this.f = f; }

        [Fact]
        public void SQLToVerba_builds_the_customers_file_from_the_suppliers_database()
        {
            // The first argument is empty; supplier id 7 is the company that
            // EmpresasWAlreRoToVerba lists below.
            string r = f.Client.SQLToVerba("", "509999999", "7");
            // Passing r as the message shows the service's error text if the job failed.
            Assert.False(r.StartsWith("exp_"), r);
            DataTable cfg = f.Lite(r, "Select NomeEmpresa, Armazem, VendedorNome, Fornecedor_Contribuinte, DecimaisPreco, Comando from Config");
            Assert.Equal(1, cfg.Rows.Count);
            // Config holds exactly one row, pinned column by column in the order selected.
            Assert.Equal("Verba Fornecedor Lda|V01|Vendedor Verba|501234567|3|01", string.Join("|", cfg.Rows[0].ItemArray));
            DataTable cli = f.Lite(r, "Select Codigo, CodigoPostal, Grupo from Clientes Order By Codigo");
            Assert.Equal(new[] { "VC1", "VC2" }, cli.Rows.Cast<DataRow>().Select(x => x["Codigo"].ToString()));
            // The postal code column carries the code and the locality together.
            Assert.Equal("4700-001 Braga", cli.Rows[0]["CodigoPostal"]);
            DataTable pro = f.Lite(r, "Select Codigo, PrecoVenda1, PrecoVenda2, Existencia from Produtos Order By Codigo");
            // Only PrecoVenda1 is filled, VP2 has no stock, and the prices print as 10 and 2.5.
            Assert.Equal("VP1|10|0|7;VP2|2.5|0|0", string.Join(";", pro.Rows.Cast<DataRow>().Select(x => string.Join("|", x.ItemArray))));
            // One discount row links customer VC1, product VP1 and warehouse V01 at 9.5.
            Assert.Equal("VC1|VP1|V01|9.5", string.Join(";", f.Lite(r, "Select Cliente, Produto, Armazem, PrecoDigit from TabDescontos").Rows.Cast<DataRow>().Select(x => string.Join("|", x.ItemArray))));
            Assert.Equal("VB1|VC1|VP1", string.Join(";", f.Lite(r, "Select Codigo, Cliente, Produto from Bonus").Rows.Cast<DataRow>().Select(x => string.Join("|", x.ItemArray))));
            // Each tier gives a quantity range and its bonus; ordering by the lower limit makes
            // the string stable.
            Assert.Equal("10|19|1;20|99|3", string.Join(";", f.Lite(r, "Select LimiteMinimo, LimiteMaximo, BonusQuantidade from BonusPatamares Order By LimiteMinimo").Rows.Cast<DataRow>().Select(x => string.Join("|", x.ItemArray))));
        }

        [Fact]
        public void DadosEmpresaToVerba_and_EmpresasWAlreRoToVerba_read_the_saved_servers_company()
        {
            // The same three values that Config holds for the company, joined with <@>.
            Assert.Equal("501234567<@>Verba Fornecedor Lda<@>01", f.Client.DadosEmpresaToVerba("", "509999999", "7"));
            // Takes no arguments and lists exactly one company, id 7.
            ListaEmpresas[] l = f.Client.EmpresasWAlreRoToVerba();
            Assert.Equal("7|Verba Fornecedor Lda|501234567", string.Join(";", l.Select(e => e.Id + "|" + e.NomeEmpresa + "|" + e.Contribuinte)));
        }

        [Fact]
        public void SQLToSQLite_AVendedorPreImport_sends_each_postal_code_prefix_with_its_district_once()
        {
            // Unlike the jobs above, this one uses the login passed in.
            string r = f.Client.SQLToSQLite_AVendedorPreImport(f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password);
            Assert.False(r.StartsWith("exp_"), r);
            DataTable t = f.Lite(r, "Select Codigo, Distrito from CodigosPostais Where Distrito like 'Verba%' Order By NumRegisto");
            // Only the Verba districts are checked; ordering by NumRegisto puts 47 before 10, and
            // each prefix appears once.
            Assert.Equal("47|Verba Norte;10|Verba Sul", string.Join(";", t.Rows.Cast<DataRow>().Select(x => string.Join("|", x.ItemArray))));
        }

        /// <summary>
        /// With listcp 47, only customers and postal codes under 47 are kept; an empty list takes
        /// all of them, which adds VA2 and 1000-001.
        /// </summary>
        [Theory]
        [InlineData("47", "VA1|250")]
        [InlineData("", "VA1|250;VA2|100")]
        public void SQLToSQLite_AVVendedor_builds_the_file_in_the_background_for_the_chosen_postal_codes(string listcp, string clientes)
        {
            // The call returns a file name at once, not the file.
            string fn = f.Client.SQLToSQLite_AVVendedor("", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password, listcp, "01", "VDEV");
            Assert.False(fn.StartsWith("exp_"), fn);
            string ready = "";
            // Polls up to 600 times, 100 ms apart (about a minute), until CheckFile returns
            // non-empty text.
            for (int i = 0; i < 600 && ready.Length == 0; i++)
            {
                ready = f.Client.CheckFile(0, fn);
                if (ready.Length == 0) System.Threading.Thread.Sleep(100);
            }
            Assert.False(ready.StartsWith("exp_"), ready);
            // The ready reply carries the file size as its second |-separated field.
            int size = int.Parse(ready.Split('|')[1]);
            var bytes = new System.Collections.Generic.List<byte>();
            while (bytes.Count < size) bytes.AddRange(Convert.FromBase64String(f.Client.GetFileChunk(fn, bytes.Count, 65536)));
            string b64 = Convert.ToBase64String(bytes.ToArray());
            // Pins the schema at 66 tables, not counting sqlite_sequence; adding or dropping a
            // table breaks this.
            Assert.Equal(66, Convert.ToInt32(f.Lite(b64, "Select count(*) from sqlite_master Where type='table' and name<>'sqlite_sequence'").Rows[0][0]));
            DataTable cli = f.Lite(b64, "Select Codigo, LimiteCredito from Clientes Where Codigo like 'VA%' Order By Codigo");
            Assert.Equal(clientes, string.Join(";", cli.Rows.Cast<DataRow>().Select(x => string.Join("|", x.ItemArray))));
            DataTable cp = f.Lite(b64, "Select Codigo from TabPostal Where Distrito like 'Verba%' Order By Codigo");
            // 4700-001 and 4710-002 both start with 47; 1000-001 appears only with the empty list.
            Assert.Equal(listcp == "" ? "1000-001;4700-001;4710-002" : "4700-001;4710-002", string.Join(";", cp.Rows.Cast<DataRow>().Select(x => x[0])));
        }

        [Fact]
        public void AVVendedor_PodeImportar_says_no_while_a_transfer_holds_the_sellers_lock()
        {
            // 1 means import is allowed, since no lock exists for seller VV.
            Assert.Equal("1", f.Client.AVVendedor_PodeImportar(f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password, "VV", "VDEV"));
            using (var c = new System.Data.SqlClient.SqlConnection(string.Format("Data Source={0};Initial Catalog={1};User ID={2};password={3};Pooling=false", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password)))
            {
                c.Open();
                // The temporary table named after the seller is the lock. It lasts only as long as
                // this session, so Pooling=false makes disposing the connection really end it.
                new System.Data.SqlClient.SqlCommand("Create Table [#erpvendedorVV] (NumRegisto numeric (18,0) identity (1,1) not null)", c).ExecuteNonQuery();
                Assert.Equal("0", f.Client.AVVendedor_PodeImportar(f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password, "VV", "VDEV"));
            }
            // Once the connection has closed, the table is gone and the answer is 1 again.
            Assert.Equal("1", f.Client.AVVendedor_PodeImportar(f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password, "VV", "VDEV"));
        }

        [Fact]
        public void Verba_jobs_refuse_an_unknown_supplier_and_AVVendedor_jobs_a_wrong_login()
        {
            // Supplier id 8 is refused by both calls with fixed messages, before any file is
            // built.
            Assert.Equal("exp_The selected supplier is not available at this address. Check your settings", f.Client.SQLToVerba("", "509999999", "8"));
            Assert.Equal("exp_The supplier is not available! Check your settings.", f.Client.DadosEmpresaToVerba("", "509999999", "8"));
            // Each AVVendedor entry point reports the SQL Server login failure as exp_ text
            // instead of throwing.
            foreach (string r in new[] {
                f.Client.SQLToSQLite_AVVendedor("", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, "wrong", "47", "01", "VDEV"),
                f.Client.SQLToSQLite_AVendedorPreImport(f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, "wrong"),
                f.Client.AVVendedor_PodeImportar(f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, "wrong", "VV", "VDEV") })
            {
                Assert.StartsWith("exp_", r);
                Assert.Contains("Login failed", r);
            }
        }
    }
}
