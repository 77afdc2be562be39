/*
 * Runs the MobilVet export both at once and in the background, checks the contents of the SQLite
 * file, and covers the failure paths. These are a seller held by another session, a failing step,
 * a job that writes no pda_config row, and uploads refused at the licence check. The background
 * helper polls CheckFile and then fetches the whole file in one GetFileChunk sized from the reply.
 * The lock is counted as released when tempdb lists no object named after erpvendedor and the
 * seller.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Tests
{
    // The MobilVet app's jobs (seller V1 in data/erp.vet.sql; V8 is held by another session, V9's TabJobs step fails).
    [Collection("service")]
    public class MobilVetTests
    {
        private readonly ServiceFixture f;
        public MobilVetTests(ServiceFixture f) { this.f = f; }

        private string Export(string vendedor)
        {
            return f.Client.MobVetSQLToDevice("", vendedor, "", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password);
        }

        /// <summary>
        /// Polls up to 300 times at 100 ms, about 30 s; an exp_ reply is returned as it is, while a
        /// reply of name|2048 fetches 2048 bytes from offset 0 in one call.
        /// </summary>
        private string Background(string vendedor)
        {
            string fn = f.Client.MobVetSQLToDevice_new("", vendedor, "", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password);
            Assert.DoesNotContain("exp_", fn);
            for (int i = 0; i < 300; i++)
            {
                string r = f.Client.CheckFile(0, fn);
                if (r.StartsWith("exp_")) return r;
                if (r.Length > 0) return f.Client.GetFileChunk(fn, 0, int.Parse(r.Split('|')[1]));
                Thread.Sleep(100);
            }
            // Gives up by throwing with the file name as the message.
            throw new TimeoutException(fn);
        }

        private void AssertVetFile(string b64)
        {
            Assert.False(b64.StartsWith("exp_"), b64);
            Assert.Equal("V01", f.Lite(b64, "Select Armazem from Config").Rows[0][0]);
            Assert.Equal("VG1", f.Lite(b64, "Select Grupo from Clientes where Codigo='VC1'").Rows[0][0]);
            Assert.Equal(2, f.Lite(b64, "Select * from Clientes").Rows.Count);
            Assert.Equal(2, f.Lite(b64, "Select * from Produtos").Rows.Count);
            Assert.Equal(2, f.Lite(b64, "Select * from Animais").Rows.Count);
            Assert.Equal("VS1", f.Lite(b64, "Select NumSanitario from Semen").Rows[0][0]);
            Assert.Equal("Inseminador", f.Lite(b64, "Select Descricao from Vendedores").Rows[0][0]); // only V1's, not V2's copy
            Assert.Single(f.Lite(b64, "Select * from PagaComo").Rows);
            Assert.Equal("VIN", f.Lite(b64, "Select Codigo from TipoMov").Rows[0][0]);
            Assert.Equal("VA1", f.Lite(b64, "Select NumSanitario_ANIMAl from MovProdutoHist").Rows[0][0]);
            Assert.Equal(10.0, Convert.ToDouble(f.Lite(b64, "Select Existencia from ArmazensExistencias where Produto='VP1'").Rows[0][0]));
        }

        [Fact]
        public void MobVetSQLToDevice_returns_the_sellers_tables_as_Base64()
        {
            AssertVetFile(Export("V1"));
        }

        [Fact]
        public void MobVetSQLToDevice_new_builds_in_background_then_CheckFile_and_GetFileChunk_fetch_it()
        {
            AssertVetFile(Background("V1"));
        }

        [Fact]
        public void Exports_refuse_a_locked_seller_and_report_a_failing_TabJobs_step()
        {
            using (var c = new SqlConnection(string.Format("Data Source={0};Initial Catalog=erp;User ID=sa;password=secret", f.SqlServer)))
            {
                c.Open();
                // Creating #erpvendedorV8 on this open connection makes V8 look busy to the three
                // exports; the temp table ends when c is disposed at the end of the using block.
                new SqlCommand("Create Table [#erpvendedorV8] (NumRegisto numeric (18,0) identity (1,1) not null)", c).ExecuteNonQuery();
                Assert.StartsWith("exp_This seller is using the transfer service.", Export("V8"));
                Assert.StartsWith("exp_This seller is using the transfer service.", f.Client.VendedoresSQLToDevice("", "V8", "", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password));
                // The inventory export refuses the same lock with different wording.
                Assert.StartsWith("exp_This seller is currently using the import service.", f.Client.SQLToDeviceInv("", "V8", "", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password));
            }
            // V9 fails with Broken step both at once and in the background, and its lock is
            // released afterwards.
            string r = Export("V9");
            Assert.StartsWith("exp_", r);
            Assert.Contains("Broken step", r);
            r = Background("V9");
            Assert.StartsWith("exp_", r);
            Assert.Contains("Broken step", r);
            Assert.Equal(0, f.Query("Select count(*) from tempdb..sysobjects where name like '%erpvendedorV9%'").Rows[0][0]); // lock released
        }

        [Fact]
        public void Exports_give_up_on_a_job_that_writes_no_pda_config_row_and_release_the_seller()
        {
            // A service instance in this process; the 2 passed here appears as the seconds in the
            // expected message.
            AldeRel.AldeRel svc = f.Service(2);
            string r = ServiceFixture.Within(() => svc.MobVetSQLToDevice("", "V5", "", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password));
            Assert.StartsWith("exp_", r);
            Assert.Contains("no pda_config row for seller V5 in 2 seconds", r);
            string fn = svc.MobVetSQLToDevice_new("", "V5", "", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password);
            r = ServiceFixture.Within(() =>
            {
                string c;
                while ((c = svc.CheckFile(0, fn)).Length == 0) Thread.Sleep(100);
                return c;
            });
            Assert.StartsWith("exp_", r);
            Assert.Contains("no pda_config row for seller V5 in 2 seconds", r);
            Assert.Equal(0, f.Query("Select count(*) from tempdb..sysobjects where name like '%erpvendedorV5%'").Rows[0][0]);
        }

        [Fact]
        public void MobVetDeviceToSQL_and_new_end_in_the_licence_refusal()
        {
            byte[] data = Convert.FromBase64String(Export("V1"));
            Assert.Equal("exp_Unsupported application!", f.Client.MobVetDeviceToSQL(451263, "V1", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password, "vet_up.db3", data));
            // Uploads the file in one chunk first, because the _new variant takes only a file
            // name; after the refusal that file is gone.
            Assert.Equal("0", f.Client.SendFileChunk("vet_new.db3", 0, data.Length, data));
            Assert.Equal("exp_Unsupported application!", f.Client.MobVetDeviceToSQL_new(451263, "V1", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password, "vet_new.db3"));
            Assert.False(File.Exists(Path.Combine(f.FilePath, "vet_new.db3")));
        }

        [Fact]
        public void MobVetTemDocumentosPorProcessar_counts_the_users_documents_not_integrated()
        {
            // V7 has two documents not yet integrated and V6 has none.
            Assert.Equal(2, f.Client.MobVetTemDocumentosPorProcessar("V7", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password));
            Assert.Equal(0, f.Client.MobVetTemDocumentosPorProcessar("V6", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password));
        }
    }
}
