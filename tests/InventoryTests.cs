/*
 * Covers the inventory export and count import and the Vendedores export and sync, partly over
 * f.Client and partly by calling private members of AldeRel.AldeRel through Behind. Exports return
 * a SQLite database as Base64, which f.Lite queries. Imports sent over the client end in refusals,
 * so the reflected calls are what reach the steps after the licence check. The last test rewrites
 * PDA_Servico and puts its earlier rows back in a finally block.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Tests
{
    // The inventory jobs (seller V2) and the Vendedores app's jobs (seller V3), data in data/erp.vet.sql.
    [Collection("service")]
    public class InventoryTests
    {
        private readonly ServiceFixture f;
        public InventoryTests(ServiceFixture f) { this.f = f; }

        /// <summary>
        /// Points MainMod's private static m_FilePath at the fixture folder before every call. It
        /// then finds the named non-public method, instance or static, and invokes it on a new
        /// AldeRel.AldeRel; a static target ignores that instance, and exceptions from the target
        /// arrive wrapped in TargetInvocationException.
        /// </summary>
        private object Behind(string name, params object[] args)
        {
            typeof(AldeRel.MainMod).GetField("m_FilePath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, f.FilePath);
            return typeof(AldeRel.AldeRel).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(new AldeRel.AldeRel(), args);
        }

        private string Inventory()
        {
            // Exports seller V2's inventory with empty first and third arguments; an exp_ reply
            // fails the check and is shown as its message.
            string b64 = f.Client.SQLToDeviceInv("", "V2", "", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password);
            Assert.False(b64.StartsWith("exp_"), b64);
            return b64;
        }

        [Fact]
        public void SQLToDeviceInv_returns_the_inventory_lists_as_Base64()
        {
            string b64 = Inventory();
            // Two products ordered by Produto come back, and the second has the description Sal.
            var rows = f.Lite(b64, "Select Produto, ProdutoDescricao, Localizacao from ProdutosInventario order by Produto");
            Assert.Equal(2, rows.Rows.Count);
            Assert.Equal("Sal", rows.Rows[1]["ProdutoDescricao"]);
            Assert.Equal("Azul", f.Lite(b64, "Select Descricao from ProdutosInventarioTabelas where Tabela='Cor' and Codigo='AZ'").Rows[0][0]);
        }

        [Fact]
        public void DeviceToSQLInv_refuses_without_pp_and_ends_in_the_licence_refusal()
        {
            byte[] data = Convert.FromBase64String(Inventory());
            // Code 0 is refused as exp_Unauthorized, while the two other codes get past that and
            // stop at the licence refusal; none of the three leaves the uploaded file in the
            // folder.
            Assert.Equal("exp_Unauthorized", f.Client.DeviceToSQLInv(0, "V2", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password, "inv_up.db3", data, null, null, null));
            Assert.Equal("exp_Unsupported application!", f.Client.DeviceToSQLInv(451263, "V2", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password, "inv_up.db3", data, null, null, null));
            Assert.Equal("exp_Unsupported application!", f.Client.DeviceToSQLInv(784512, "V2", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password, "inv_up.db3", data, null, null, null));
            Assert.False(File.Exists(Path.Combine(f.FilePath, "inv_up.db3")));
        }

        [Fact]
        public void The_count_import_behind_the_licence_check_keeps_only_counted_rows_and_refuses_a_name_outside_the_folder()
        {
            // Builds a device file from the exported inventory and adds a Quantidade column set
            // only for VI2, so the import sees one counted row and one uncounted row.
            string file = Path.Combine(f.Work, "invdevice.db3");
            File.WriteAllBytes(file, Convert.FromBase64String(Inventory()));
            using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + file))
            {
                c.Open();
                new System.Data.SQLite.SQLiteCommand("Alter table ProdutosInventario add Quantidade real null; Update ProdutosInventario set Quantidade=7.5 where Produto='VI2'", c).ExecuteNonQuery();
            }
            byte[] data = File.ReadAllBytes(file);
            // ImportaContagemInv answers 0 on success.
            Assert.Equal("0", Behind("ImportaContagemInv", "V2", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password, "invdevice.db3", data));
            // Only VI2 arrives, with location L2, Fornece F1, quantity read back as decimal 7.5
            // and Processado N.
            var rows = f.Query("Select Produto, Armazem, Localizacao, Fornece, Quantidade, Processado from PDA_ProdutosInventarioContagem where Vendedor='V2'");
            Assert.Single(rows.Rows);
            Assert.Equal("VI2", rows.Rows[0]["Produto"]);
            Assert.Equal("L2", rows.Rows[0]["Localizacao"]);
            Assert.Equal("F1", rows.Rows[0]["Fornece"]);
            Assert.Equal(7.5m, rows.Rows[0]["Quantidade"]);
            Assert.Equal("N", rows.Rows[0]["Processado"]);
            // The uploaded file is removed from the folder after the import.
            Assert.False(File.Exists(Path.Combine(f.FilePath, "invdevice.db3")));
            // A name that climbs out of the folder gets the same refusal text as the file calls.
            Assert.Equal("exp_Invalid file name", Behind("ImportaContagemInv", "V2", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password, "..\\invout.db3", data));
        }

        [Fact]
        public void VendedoresSQLToDevice_returns_the_sellers_Config_as_Base64()
        {
            string b64 = f.Client.VendedoresSQLToDevice("", "V3", "", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password);
            Assert.False(b64.StartsWith("exp_"), b64);
            Assert.Equal("V03", f.Lite(b64, "Select Armazem from Config").Rows[0][0]);
            // After the export, no tempdb object named after erpvendedorV3 remains, so the
            // seller's lock has been released.
            Assert.Equal(0, f.Query("Select count(*) from tempdb..sysobjects where name like '%erpvendedorV3%'").Rows[0][0]);
        }

        [Fact]
        public void VendedoresDeviceToSQL_ends_in_the_licence_refusal_and_behind_it_only_a_newer_Comando_replaces_PDA_Servico()
        {
            string b64 = f.Client.VendedoresSQLToDevice("", "V3", "", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password);
            Assert.Equal("exp_Unsupported application!", f.Client.VendedoresDeviceToSQL(451263, "V3", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password, "vend_up.db3", Convert.FromBase64String(b64)));
            // Keeps the current PDA_Servico rows so that the finally block can restore them.
            var before = f.Query("Select Comando from PDA_Servico");
            string file = Path.Combine(f.Work, "venddevice.db3");
            File.WriteAllBytes(file, Convert.FromBase64String(b64));
            try
            {
                // Seeds a single row; the loop then offers the first Comando, which is expected to
                // leave that row unchanged, and the second, which is expected to replace it.
                f.Query("Delete from PDA_Servico; Insert into PDA_Servico (Comando) Values ('2026-01-01;srv')");
                foreach (string comando in new[] { "2025-12-31;old", "2026-02-01;new" })
                {
                    using (var lite = new System.Data.SQLite.SQLiteConnection("Data Source=" + file))
                    using (var sql = new System.Data.SqlClient.SqlConnection(string.Format("Data Source={0};Initial Catalog=erp;User ID=sa;password=secret", f.SqlServer)))
                    {
                        lite.Open();
                        sql.Open();
                        new System.Data.SQLite.SQLiteCommand("Update Config set Comando='" + comando + "'", lite).ExecuteNonQuery();
                        // SincronizaPDAServico is given open SQLite and SQL Server connections and
                        // the name of the SQLite table that holds Comando.
                        Behind("SincronizaPDAServico", lite, sql, "Config");
                    }
                    Assert.Equal(comando == "2026-02-01;new" ? comando : "2026-01-01;srv", f.Query("Select Comando from PDA_Servico").Rows[0][0]);
                }
            }
            finally
            {
                f.Query("Delete from PDA_Servico");
                // Reinserts the saved rows with single quotes doubled, so the text stays a single
                // SQL literal.
                foreach (System.Data.DataRow r in before.Rows) f.Query("Insert into PDA_Servico (Comando) Values ('" + r[0].ToString().Replace("'", "''") + "')");
            }
        }
    }
}
