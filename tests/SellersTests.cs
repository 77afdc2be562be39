using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Tests
{
    // The sales apps' jobs over SOAP: SQLToDevice (TabJobs steps and SQL Agent job), the image exports,
    // DeviceToSQL (licence refusal; its bonus rule from behind the check) and TemRecibosPorProcessar.
    [Collection("service")]
    public class SellersTests
    {
        private readonly ServiceFixture f;
        public SellersTests(ServiceFixture f) { this.f = f; }

        private string Rows(DataTable t)
        {
            return string.Join(";", t.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
        }

        private object Private(string name, params object[] args)
        {
            typeof(AldeRel.MainMod).GetField("m_FilePath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, f.FilePath);
            return typeof(AldeRel.AldeRel).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new AldeRel.AldeRel(), args);
        }

        [Fact]
        public void SQLToDevice_runs_the_sellers_TabJobs_steps_and_copies_its_PDA_tables()
        {
            string r = f.Client.SQLToDevice("", "S1", "", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password);
            Assert.False(r.StartsWith("exp_"), r);
            Assert.Equal("Sellers Lda|A1|Vendedor S1|2", Rows(f.Lite(r, "Select NomeEmpresa, Armazem, VendedorNome, DecimaisPreco from Config")));
            Assert.Equal("SC1|Cliente Um|Braga;SC2|Cliente Dois|Porto", Rows(f.Lite(r, "Select Codigo, Descricao, Localidade from Clientes Order By Codigo")));
            Assert.Equal("SP1|10|5;SP2|2.56|0", Rows(f.Lite(r, "Select Codigo, PrecoVenda1, Existencia from Produtos Order By Codigo")));
            Assert.Equal("N|Numerario", Rows(f.Lite(r, "Select Codigo, Descricao from PagaComo")));
            Assert.Equal("SP1|A1|L1|5", Rows(f.Lite(r, "Select Produto, Armazem, Lote, Existencia from ArmazensExistencia")));
            foreach (string t in new[] { "MovCliente", "MovProduto", "TabDescontos", "Bonus", "BonusPatamares", "TabObjectivos", "ClienteProdutos", "ProdutosInventario", "ProdutosInventarioTabelas" })
                Assert.Equal(t + "|1", t + "|" + f.Lite(r, "Select * from " + t).Rows.Count);
        }

        [Fact]
        public void SQLToDevice_starts_the_sellers_SQL_Agent_job_when_TabJobs_has_no_steps()
        {
            string r = f.Client.SQLToDevice("", "S2", "", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password);
            Assert.False(r.StartsWith("exp_"), r);
            Assert.Equal("Sellers Lda|Vendedor S2", Rows(f.Lite(r, "Select NomeEmpresa, VendedorNome from Config")));
            Assert.Equal("SC3", Rows(f.Lite(r, "Select Codigo from Clientes")));
        }

        [Fact]
        public void SQLToDevice_refuses_a_locked_seller_and_returns_a_failing_step_or_job()
        {
            using (var c = new System.Data.SqlClient.SqlConnection(string.Format("Data Source={0};Initial Catalog=erp;User ID=sa;password=secret", f.SqlServer)))
            {
                c.Open();
                new System.Data.SqlClient.SqlCommand("Create Table [#erpvendedorS5] (NumRegisto numeric (18,0) identity (1,1) not null)", c).ExecuteNonQuery();
                Assert.Equal("exp_This seller is currently using the transfer service.\nCan't import",
                    f.Client.SQLToDevice("", "S5", "", f.SqlServer, "erp", "sa", "secret"));
                Assert.Equal("exp_This seller is using the transfer service.\nCan't import",
                    f.Client.SQLToDeviceImg("", "S5", "", f.SqlServer, "erp", "sa", "secret"));
            }
            // A failing step comes back as it is and the seller is released: the second run fails the same way.
            for (int i = 0; i < 2; i++)
            {
                string r = f.Client.SQLToDevice("", "S4", "", f.SqlServer, "erp", "sa", "secret");
                Assert.StartsWith("exp_", r);
                Assert.Contains("Step1", r);
            }
            // No TabJobs step and no SQL Agent job of that name.
            string j = f.Client.SQLToDevice("", "S6", "", f.SqlServer, "erp", "sa", "secret");
            Assert.StartsWith("exp_Ocorreu um erro!", j);
            Assert.Contains("erp - Export to PDA - (Vendedor S6)", j);
        }

        [Fact]
        public void Exports_give_up_on_a_job_that_writes_no_pda_config_row_and_release_the_seller()
        {
            AldeRel.AldeRel svc = f.Service(2);
            var exports = new Func<string>[] {
                () => svc.SQLToDevice("", "S7", "", f.SqlServer, "erp", "sa", "secret"),
                () => svc.SQLToDeviceImg("", "S7", "", f.SqlServer, "erp", "sa", "secret"),
                () => svc.SQLToDeviceInv("", "S7", "", f.SqlServer, "erp", "sa", "secret") };
            foreach (Func<string> export in exports)
            {
                string r = ServiceFixture.Within(export);
                Assert.StartsWith("exp_", r);
                Assert.Contains("no pda_config row for seller S7 in 2 seconds", r);
            }
            Assert.Equal(0, f.Query("Select count(*) from tempdb..sysobjects where name like '%erpvendedorS7%'").Rows[0][0]);
        }

        [Fact]
        public void Exports_drop_the_PDA_table_another_session_left_for_the_seller()
        {
            AldeRel.AldeRel svc = f.Service(600);
            var exports = new[] {
                Tuple.Create("S1", new Func<string>(() => svc.SQLToDevice("", "S1", "", f.SqlServer, "erp", "sa", "secret"))),
                Tuple.Create("S3", new Func<string>(() => svc.SQLToDeviceImg("", "S3", "", f.SqlServer, "erp", "sa", "secret"))),
                Tuple.Create("V2", new Func<string>(() => svc.SQLToDeviceInv("", "V2", "", f.SqlServer, "erp", "sa", "secret"))),
                Tuple.Create("V1", new Func<string>(() => svc.MobVetSQLToDevice("", "V1", "", f.SqlServer, "erp", "sa", "secret"))),
                Tuple.Create("V1", new Func<string>(() =>
                {
                    string fn = svc.MobVetSQLToDevice_new("", "V1", "", f.SqlServer, "erp", "sa", "secret"), c;
                    while ((c = svc.CheckFile(0, fn)).Length == 0) System.Threading.Thread.Sleep(100);
                    return c;
                })) };
            foreach (var export in exports)
                using (var c = new System.Data.SqlClient.SqlConnection(string.Format("Data Source={0};Initial Catalog=erp;User ID=sa;password=secret", f.SqlServer)))
                {
                    // The export's table held by another session, as an idle pooled connection keeps it after an earlier export.
                    c.Open();
                    string t = "##PDA" + export.Item1 + "ERP";
                    new System.Data.SqlClient.SqlCommand("if not exists (select * from tempdb..sysobjects where name='" + t + "') Create Table [" + t + "] (NumRegisto int)", c).ExecuteNonQuery();
                    string r = ServiceFixture.Within(export.Item2);
                    Assert.False(r.StartsWith("exp_"), r);
                }
        }

        [Fact]
        public void SQLToDeviceImg_copies_the_sellers_product_images()
        {
            string r = f.Client.SQLToDeviceImg("", "S3", "", f.SqlServer, "erp", "sa", "secret");
            Assert.False(r.StartsWith("exp_"), r);
            DataTable t = f.Lite(r, "Select Codigo, Imagem from ImagensProdutos Order By Codigo");
            Assert.Equal(new[] { "SP1", "SP2" }, t.Rows.Cast<DataRow>().Select(x => x["Codigo"].ToString()));
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, (byte[])t.Rows[0]["Imagem"]);
            Assert.Equal(DBNull.Value, t.Rows[1]["Imagem"]);
        }

        [Fact]
        public void SQLToDevice1Img_sends_one_products_photo_and_nothing_to_another_app()
        {
            string r = f.Client.SQLToDevice1Img(451263, "SP1", f.SqlServer, "erp", "sa", "secret");
            Assert.False(r.StartsWith("exp_"), r);
            DataTable t = f.Lite(r, "Select Codigo, Imagem from ImagensProdutos");
            Assert.Equal(1, t.Rows.Count);
            Assert.Equal("SP1", t.Rows[0]["Codigo"]);
            Assert.Equal(new byte[] { 0x47, 0x49, 0x46, 0x38 }, (byte[])t.Rows[0]["Imagem"]);
            Assert.Equal("", f.Client.SQLToDevice1Img(784512, "SP1", f.SqlServer, "erp", "sa", "secret"));
        }

        [Theory]
        [InlineData(451263, "exp_Unsupported application!")]
        [InlineData(784512, "exp_Unsupported application!")]
        [InlineData(0, "exp_Unauthorized")]
        public void DeviceToSQL_ends_in_the_licence_refusal_and_imports_nothing(int pp, string expected)
        {
            object[] args = { "S1", f.SqlServer, "erp", "" };
            string con = (string)Private("CriaDatabase", args);
            using (var c = new SQLiteConnection(con))
            {
                c.Open();
                new SQLiteCommand("Insert into Clientes (Codigo, Descricao) Values ('SC1', 'Cliente Um'); Insert into Produtos (Codigo, Descricao) Values ('SP1', 'Produto Um'); " +
                    "Insert into Visitas (Cliente, Data, Hora) Values ('SC1', '2026-12-18', '10:00')", c).ExecuteNonQuery();
            }
            byte[] data = File.ReadAllBytes((string)args[3]);
            File.Delete((string)args[3]);
            Assert.Equal(expected, f.Client.DeviceToSQL(pp, "S1", f.SqlServer, "erp", "sa", "secret", 30, "sellers_S1.db3", data, null, null, null));
            Assert.Equal(0, f.Query("Select * from PDA_Visitas where Vendedor='S1'").Rows.Count);
            Assert.False(File.Exists(Path.Combine(f.FilePath, "sellers_S1.db3")));
        }

        // DeviceToSQL's bonus for each order line (GetBonus), tried from behind the licence check on a file in CriaDatabase's shape.
        [Fact]
        public void DeviceToSQL_order_bonus_follows_the_devices_Bonus_tiers()
        {
            object[] args = { "S7", f.SqlServer, "erp", "" };
            string con = (string)Private("CriaDatabase", args);
            using (var c = new SQLiteConnection(con))
            {
                c.Open();
                new SQLiteCommand("Insert into Bonus (Codigo, Cliente, Produto, Armazem, FormulaAcumulativa) Values ('B1', 'SC1', 'SP1', 'A1', 'S'); " +
                    "Insert into Bonus (Codigo, Cliente, Produto, DataFinal) Values ('B2', 'SC1', 'SP2', '2026-01-31'); " +
                    "Insert into BonusPatamares (Codigo, LimiteMinimo, LimiteMaximo, BonusQuantidade) Values ('B1', 10, 0, 1); " +
                    "Insert into BonusPatamares (Codigo, LimiteMinimo, LimiteMaximo, BonusQuantidade) Values ('B2', 5, 0, 2)", c).ExecuteNonQuery();
                Func<string, string, string, decimal, string> bonus = (pro, arm, data, qtd) =>
                {
                    object[] a = { c, "SC1", pro, arm, data, qtd, "" };
                    decimal b = (decimal)Private("GetBonus", a);
                    return b + "|" + a[6];
                };
                Assert.Equal("2|B1", bonus("SP1", "A1", "2026-12-18", 25));   // accumulative: 1 per 10
                Assert.Equal("0|", bonus("SP1", "A1", "2026-12-18", 9));      // below the tier
                Assert.Equal("0|", bonus("SP1", "A2", "2026-12-18", 25));     // another warehouse
                Assert.Equal("2|B2", bonus("SP2", "A1", "2026-01-31", 6));    // last day of the promotion
                Assert.Equal("0|", bonus("SP2", "A1", "2026-02-01", 6));      // after it
            }
            File.Delete((string)args[3]);
        }

        [Fact]
        public void TemRecibosPorProcessar_counts_the_sellers_pending_receipts_and_the_ECN_hubs_files()
        {
            Assert.Equal(2, f.Client.TemRecibosPorProcessar(f.SqlServer, "sa", "secret", "erp", "S1", "", "SF1"));
            Assert.Equal(-1, f.Client.TemRecibosPorProcessar(f.SqlServer, "sa", "wrong", "erp", "S1", "", "SF1"));
            f.Query(string.Format("Insert into elsifcomnet_config (Servidor, Login, Password) Values ('{0}', 'sa', 'secret')", f.SqlServer));
            try
            {
                Assert.Equal(4, f.Client.TemRecibosPorProcessar(f.SqlServer, "sa", "secret", "erp", "S1", "SE1", "SF1"));
            }
            finally
            {
                f.Query("Delete from elsifcomnet_config");
            }
        }
    }
}
