/*
 * Checks the AUtil offline jobs against the shared service fixture, using its web client for
 * public calls and reflection on AldeRel.AldeRel for the private import and copy routines.
 * Download fetches a whole server file in one chunk. Poll waits for background builds to finish.
 * DeviceFile gets the empty collection file from the service and fills it the way the device
 * would, and its bytes are then sent back to the import routines. Results are read from SQLite
 * files through f.Lite, which takes the file as base64, and from SQL Server through f.Query.
 * Because every class in the "service" collection shares one fixture, xUnit never runs these tests
 * in parallel with each other.
 */
using System;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Tests
{
    // The AUtil offline jobs: the catalogue build, the empty collection file, and the collections the device sends back.
    [Collection("service")]
    public class AUtilOfflineTests
    {
        /// <summary>
        /// Throughout these tests, PP is the pp the service accepts and "1" is a wrong pp. PPUp is
        /// the value after which every licence-bound job is expected to answer "exp_Unsupported
        /// application!", while DeviceDBToSRV accepts it.
        /// </summary>
        private const string PP = "142536";
        private const int PPUp = 451263;
        /// <summary>
        /// The shared fixture holds the client, the SQL Server name, the service's file folder, a
        /// local work folder and the query helpers.
        /// </summary>
        private readonly ServiceFixture f;
        public AUtilOfflineTests(ServiceFixture f) { this.f = f; }

        /// <summary>
        /// Asks for the whole file in a single chunk from offset 0, with size taken from the second
        /// field of the service's "name|size" answer. An answer starting "exp_" is an error text,
        /// and the assert fails with that text shown instead of a base64 decoding error.
        /// </summary>
        private byte[] Download(string fn, int size)
        {
            string b64 = f.Client.GetFileChunk(fn, 0, size);
            Assert.False(b64.StartsWith("exp_"), b64);
            return Convert.FromBase64String(b64);
        }

        // Polls CheckFile until the background build answers.
        private string Poll(string fn)
        {
            // Makes up to 600 tries, 100 ms apart, which is about 60 seconds. On timeout it
            // returns "", and the caller then fails on its split or assert.
            for (int i = 0; i < 600; i++)
            {
                // CheckFile answers "" while the build is still running. After that it answers
                // either an "exp_" error or "name|size".
                string r = f.Client.CheckFile(0, fn);
                if (r.Length > 0) return r;
                Thread.Sleep(100);
            }
            return "";
        }

        // The empty collection file the service hands out, filled as the device does.
        private byte[] DeviceFile(params string[] inserts)
        {
            // The answer has the form "name|size", and the name refers to a file in the service's
            // folder.
            string r = f.Client.SQLToSQLite_AUtilTempTransf(PP, f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password);
            string[] ns = r.Split('|');
            // A fresh GUID name keeps separate calls from writing over each other's local copies.
            string local = Path.Combine(f.Work, Guid.NewGuid().ToString("N") + ".db3");
            File.WriteAllBytes(local, Download(ns[0], int.Parse(ns[1])));
            // The connection is disposed before the file is read back, so the returned bytes come
            // from a closed database that already holds the inserts.
            using (var c = new SQLiteConnection("Data Source=" + local))
            {
                c.Open();
                foreach (string sql in inserts) new SQLiteCommand(sql, c).ExecuteNonQuery();
            }
            return File.ReadAllBytes(local);
        }

        // The service's own private pieces, called as the code behind the licence checks calls them.
        private object Call(string name, object[] args)
        {
            // The static m_FilePath is set before every call, so the private routines find and
            // write their files in the fixture's folder.
            typeof(AldeRel.MainMod).GetField("m_FilePath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, f.FilePath);
            // Each call uses a new AldeRel instance. An exception thrown inside the routine
            // reaches the test wrapped in TargetInvocationException.
            return typeof(AldeRel.AldeRel).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new AldeRel.AldeRel(), args);
        }

        /// <summary>
        /// Each import gets a fresh "AU_" file name. An entry such as "Produto=Codigo" stores the
        /// device's Codigo in the PDA column Produto. In these tests the fixed values fill the
        /// leading columns in order: "AU" becomes Utilizador, and "AU", "AV" become Utilizador and
        /// Vendedor.
        /// </summary>
        private string Importa(string tabelaPDA, string select, string colunas, byte[] data, params object[] fixos)
        {
            return (string)Call("ImportaRecolhaAUtil", new object[] { f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password,
                "AU_" + Guid.NewGuid().ToString("N") + ".db3", data, select, tabelaPDA, colunas, fixos });
        }

        [Fact]
        public void SQLToSQLite_AUtil_builds_the_catalogue_in_the_background()
        {
            // "AU1;AU2" is a semicolon-separated warehouse list. The call returns the file name at
            // once, while the catalogue is built in the background.
            string fn = f.Client.SQLToSQLite_AUtil(PP, f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password, 1, 1, 1, 1, 1, 1, 0, "AU1;AU2");
            Assert.False(fn.StartsWith("exp_"), fn);
            Assert.EndsWith(".db3", fn);
            string r = Poll(fn);
            Assert.False(r.StartsWith("exp_"), r);
            string b64 = Convert.ToBase64String(Download(fn, int.Parse(r.Split('|')[1])));
            Assert.Equal("Parafuso AU|Tinta AU|Camisa AU", string.Join("|", new[] { "AUP1", "AUP2", "AUP3" }.Select(c => f.Lite(b64, "Select Descricao from Produtos where Codigo='" + c + "'").Rows[0][0])));
            // Ordered by Codigo, row 0 carries stock 7, row 1 carries lot AUL1 of type L, and row
            // 2 carries colour AZ of type R in warehouse AU2.
            var inv = f.Lite(b64, "Select Codigo, Armazem, Lote, Cor, TipoProduto, Existencia from ProdutosInventario where Codigo like 'AU%' order by Codigo");
            Assert.Equal(3, inv.Rows.Count);
            Assert.Equal(7m, Convert.ToDecimal(inv.Rows[0]["Existencia"]));
            Assert.Equal("AUL1|L", inv.Rows[1]["Lote"] + "|" + inv.Rows[1]["TipoProduto"]);
            Assert.Equal("AZ|R|AU2", inv.Rows[2]["Cor"] + "|" + inv.Rows[2]["TipoProduto"] + "|" + inv.Rows[2]["Armazem"]);
            Assert.Equal("AU1", f.Lite(b64, "Select ArmazemOrigem from UtilConfGeral where Utilizador='AU'").Rows[0][0]);
            Assert.Equal(1L, f.Lite(b64, "Select count(*) from TabLotes where Codigo='AUL1'").Rows[0][0]);
        }

        [Fact]
        public void SQLToSQLite_AUtil_refuses_a_wrong_pp_or_login_and_hands_a_build_error_to_CheckFile_once_and_filters_warehouses()
        {
            // A wrong pp is answered "exp_invalid" without a background job. A wrong password
            // brings back SQL Server's own "Login failed" text directly.
            Assert.Equal("exp_invalid", f.Client.SQLToSQLite_AUtil("1", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password, 1, 1, 1, 1, 1, 1, 0, ""));
            Assert.Contains("Login failed", f.Client.SQLToSQLite_AUtil(PP, f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, "wrong", 1, 1, 1, 1, 1, 1, 0, ""));
            // no warehouse list: the worker fails, the device hears it once, and the file never becomes ready
            string fn = f.Client.SQLToSQLite_AUtil(PP, f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password, 1, 1, 1, 1, 1, 1, 0, null);
            Assert.StartsWith("exp_", Poll(fn));
            Assert.Equal("", f.Client.CheckFile(0, fn));
            // A path given as the file name is refused and is never treated as a file to look up.
            Assert.Equal("exp_Invalid file name", f.Client.CheckFile(0, "/etc/passwd"));
            // the warehouse list filters the stock rows
            fn = f.Client.SQLToSQLite_AUtil(PP, f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password, 1, 1, 1, 1, 1, 1, 0, "AU2;");
            string r = Poll(fn);
            Assert.False(r.StartsWith("exp_"), r);
            var inv = f.Lite(Convert.ToBase64String(Download(fn, int.Parse(r.Split('|')[1]))), "Select Codigo from ProdutosInventario where Codigo like 'AU%'");
            Assert.Equal("AUP3", string.Join("|", inv.Select().Select(x => x[0])));
        }

        [Fact]
        public void SQLToSQLite_AUtilTempTransf_hands_out_the_empty_collection_file()
        {
            Assert.Equal("exp_invalid", f.Client.SQLToSQLite_AUtilTempTransf("1", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password));
            string r = f.Client.SQLToSQLite_AUtilTempTransf(PP, f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password);
            string[] ns = r.Split('|');
            Assert.Equal(2, ns.Length);
            // The name begins with the database and login joined by underscores.
            Assert.StartsWith(ServiceFixture.Db + "_" + ServiceFixture.Login + "_", ns[0]);
            // The size field matches the file's length on disk, which is the length Download then
            // asks for.
            Assert.Equal(new FileInfo(Path.Combine(f.FilePath, ns[0])).Length.ToString(), ns[1]);
            string b64 = Convert.ToBase64String(Download(ns[0], int.Parse(ns[1])));
            foreach (string t in new[] { "Configura", "TransferenciasArmazens", "DocFor", "DocCli", "ProdutosInventario" })
            {
                Assert.Equal(0L, f.Lite(b64, "Select count(*) from " + t).Rows[0][0]);
            }
        }

        [Theory]
        [InlineData("AUtil_Transferencias")]
        [InlineData("AUtil_RecolhasInventario")]
        [InlineData("AUtil_RecolhasDocFor")]
        [InlineData("AUtil_RecolhasDocCli")]
        [InlineData("GetAUtilDadosProduto")]
        [InlineData("GetAUtilListaProdutos")]
        public void GES123_jobs_end_in_the_licence_refusal(string job)
        {
            string s = f.SqlServer, db = ServiceFixture.Db, u = ServiceFixture.Login, p = ServiceFixture.Password;
            byte[] data = new byte[] { 1 };
            // Each call takes the pp. The two GetAUtil calls take no pp and ignore it, so the
            // wrong-pp check below runs only for the AUtil_ jobs.
            Func<int, string> call;
            switch (job)
            {
                case "AUtil_Transferencias": call = pp => f.Client.AUtil_Transferencias(pp, "", "AU", "", s, db, u, p, "AU_t.db3", data, s, u, p); break;
                case "AUtil_RecolhasInventario": call = pp => f.Client.AUtil_RecolhasInventario(pp, "AU", "AU", "", s, db, u, p, "AU_i.db3", data, s, u, p); break;
                case "AUtil_RecolhasDocFor": call = pp => f.Client.AUtil_RecolhasDocFor(pp, "", "", s, db, u, p, "AU_f.db3", data, s, u, p); break;
                case "AUtil_RecolhasDocCli": call = pp => f.Client.AUtil_RecolhasDocCli(pp, "", "", s, db, u, p, "AU_c.db3", data, s, u, p); break;
                case "GetAUtilDadosProduto": call = pp => f.Client.GetAUtilDadosProduto(s, db, u, p, "AUP1", s, u, p); break;
                default: call = pp => f.Client.GetAUtilListaProdutos(s, db, u, p, "AUP", "", s, u, p); break;
            }
            // Every job, given PPUp, ends in the same licence refusal text.
            Assert.Equal("exp_Unsupported application!", call(PPUp));
            if (job.StartsWith("AUtil_"))
            {
                Assert.Equal("", call(1)); // a wrong pp is ignored before the licence is asked
                Assert.False(File.Exists(Path.Combine(f.FilePath, "AU_" + job.Substring(job.Length - 1) + ".db3")));
            }
        }

        [Fact]
        public void RecolhasDocCli_import_behind_the_licence_inserts_new_lines_and_skips_processed_ones()
        {
            // The placeholders fill in the product, the quantity and the Identifica that later
            // tells the lines apart.
            string docCli = "Insert into DocCli (Utilizador,Vendedor,Cliente,Tipo,Armazem,Produto,Descricao,Quantidade,LoteC,Fornecedor,Identifica) Values ('AU','AU','AUC1','AUD','AU1','{0}','x',{1},'','','{2}')";
            string select = "Select * from DocCli Order by Tipo,Cliente";
            string cols = "Utilizador,Vendedor,Cliente,Tipo,Armazem,Localizacao,Produto,Descricao,Quantidade,LoteC,LoteD,LoteDataFabrico,LoteDataValidade,EstacaoC,EstacaoD,SexoC,SexoD,ReferenciaC,ReferenciaD,ModeloC,ModeloD,CorC,CorD,TamanhoC,TamanhoD,ComprimentoC,ComprimentoD,Fornece=Fornecedor";
            byte[] data = DeviceFile(string.Format(docCli, "AUP1", 2, "AUDC1"), string.Format(docCli, "AUP2", 3.5, "AUDC2"));
            // The count in the message is the number of device rows imported.
            Assert.Equal("inf_2 Products sent and successfully processed!", Importa("PDA_DocCli", select, cols, data));
            var rows = f.Query("Select Produto, Quantidade, Processado from PDA_DocCli where Cliente='AUC1' order by Identifica");
            // Quantities are formatted with "0.##" in the invariant culture, so 3.5 reads "3.5"
            // and 2 reads "2". Newly imported lines carry Processado 'N'.
            Assert.Equal("AUP1|2|N AUP2|3.5|N", string.Join(" ", rows.Select().Select(r => r[0] + "|" + Convert.ToDecimal(r[1]).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "|" + r[2])));
            // Marking one line as processed makes the next import of the same file skip it.
            f.Query("Update PDA_DocCli set Processado='S' where Identifica='AUDC1'");
            // On the second import the message reports the skipped line separately from the line
            // that was imported again.
            Assert.Equal("inf_There are 1 already processed products in the transfer which were ignored.\nThe remaining 1 were successfully processed.", Importa("PDA_DocCli", select, cols, data));
            // The client still has two rows, so the reimport does not add a second copy of the
            // unprocessed line.
            Assert.Equal(2, f.Query("Select count(*) from PDA_DocCli where Cliente='AUC1'").Rows[0][0]);
            // A name that climbs out of the folder is refused before anything is imported.
            Assert.Equal("exp_Invalid file name", (string)Call("ImportaRecolhaAUtil", new object[] { f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password,
                "..\\AU_out.db3", data, select, "PDA_DocCli", cols, new object[0] }));
        }

        [Fact]
        public void Transferencias_and_Inventario_imports_behind_the_licence_write_their_PDA_tables()
        {
            // Only AUI1 has Inventariado=1, so the inventory import below selects just that row
            // and leaves AUI2 out.
            byte[] data = DeviceFile(
                "Insert into TransferenciasArmazens (TipoOpcao,Produto,ArmOri,ArmDest,Vendedor,Fornecedor,Quantidade,Observacoes,Identifica) Values (1,'AUP1','AU1','AU2','AU','',4,'AU obs','AUT1')",
                "Insert into ProdutosInventario (Codigo,Armazem,Lote,Fornecedor,Quantidade,Inventariado,Identifica) Values ('AUP2','AU1','AUL1','',6,1,'AUI1')",
                "Insert into ProdutosInventario (Codigo,Armazem,Lote,Fornecedor,Quantidade,Inventariado,Identifica) Values ('AUP1','AU1','','',9,0,'AUI2')");
            Assert.Equal("inf_1 Products sent and successfully processed!", Importa("PDA_TransferenciasArmazens", "Select * from TransferenciasArmazens Order by NumRegisto",
                "Utilizador,Vendedor,TipoOpcao,Produto,ArmOri,ArmDest,LocalizacaoOrigem,LocalizacaoDestino,Lote,Estacao,Sexo,Referencia,Modelo,Cor,Tamanho,Comprimento,Fornece=Fornecedor,Quantidade,Observacoes", data, "AU"));
            var t = f.Query("Select Utilizador, TipoOpcao, ArmOri, ArmDest, Quantidade, Processado from PDA_TransferenciasArmazens where Identifica='AUT1'");
            Assert.Equal("AU|1|AU1|AU2|4|N", string.Join("|", t.Rows[0]["Utilizador"], t.Rows[0]["TipoOpcao"], t.Rows[0]["ArmOri"], t.Rows[0]["ArmDest"], Convert.ToDecimal(t.Rows[0]["Quantidade"]).ToString("0"), t.Rows[0]["Processado"]));
            Assert.Equal("inf_1 Products sent and successfully processed!", Importa("PDA_ProdutosInventarioContagem", "Select * from ProdutosInventario Where Inventariado=1 Order by NumRegisto",
                "Utilizador,Vendedor,Produto=Codigo,Armazem,Localizacao,Lote,Estacao,Sexo,Referencia,Modelo,Cor,Tamanho,Comprimento,Fornece=Fornecedor,Quantidade", data, "AU", "AV"));
            var i = f.Query("Select Utilizador, Vendedor, Produto, Lote, Quantidade from PDA_ProdutosInventarioContagem where Identifica like 'AUI%'");
            // One row confirms that the Inventariado filter of the select was applied.
            Assert.Equal(1, i.Rows.Count);
            Assert.Equal("AU|AV|AUP2|AUL1|6", string.Join("|", i.Rows[0][0], i.Rows[0][1], i.Rows[0][2], i.Rows[0][3], Convert.ToDecimal(i.Rows[0][4]).ToString("0")));
        }

        [Fact]
        public void DeviceDBToSRV_stores_the_device_file_inside_the_folder_only()
        {
            byte[] data = DeviceFile();
            // With PPUp the device bytes are stored under the given name, and the answer is
            // "name|length".
            Assert.Equal("AU_device.db3|" + data.Length, f.Client.DeviceDBToSRV(PPUp, f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password, "AU_device.db3", data));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(f.FilePath, "AU_device.db3")));
            Assert.Equal("exp_Invalid file name", f.Client.DeviceDBToSRV(PPUp, f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password, "..\\AU_out.db3", data));
            // The refused name leaves no file in the parent folder.
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(f.FilePath), "AU_out.db3")));
            // A wrong pp gives an empty answer.
            Assert.Equal("", f.Client.DeviceDBToSRV(1, f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password, "AU_device2.db3", data));
        }

        [Fact]
        public void GetAUtilDadosProduto_copies_behind_the_licence_fill_the_product_file()
        {
            // a[2] starts empty and is read after the call as the created file's path, because
            // Invoke copies ref and out results back into the argument array.
            object[] a = { ServiceFixture.Db, "au", "" };
            // The returned string is used as a SQLite connection string, and an "exp_" prefix
            // marks failure.
            string lite = (string)Call("CriaDBAUtilTransf", a);
            Assert.False(lite.StartsWith("exp_"), lite);
            using (var sql = new SqlConnection(string.Format("Data Source={0};Initial Catalog={1};User ID={2};password={3}", f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password)))
            {
                sql.Open();
                // Each copy routine takes the open SQL Server connection, its own open SQLite
                // connection and a product code. An empty answer means the copy succeeded.
                foreach (string[] c in new[] { new[] { "CopiaProdutoAUtil", "AUP1" }, new[] { "CopiaArmazensAUtil", "AUP1" }, new[] { "CopiaLotesAUtil", "AUP2" }, new[] { "CopiaReferenciasAUtil", "AUP3" } })
                {
                    using (var cn = new SQLiteConnection(lite))
                    {
                        cn.Open();
                        Assert.Equal("", (string)Call(c[0], new object[] { sql, cn, c[1] }));
                    }
                }
            }
            string b64 = Convert.ToBase64String(File.ReadAllBytes((string)a[2]));
            var p = f.Lite(b64, "Select Descricao, TaxaIva, Observa from Produto");
            Assert.Equal("Parafuso AU|23|obs AUP1", p.Rows[0][0] + "|" + Convert.ToDecimal(p.Rows[0][1]).ToString("0") + "|" + p.Rows[0][2]);
            var arm = f.Lite(b64, "Select Codigo, Existencia from Armazens");
            Assert.Equal("AU1|7", arm.Rows[0][0] + "|" + Convert.ToDecimal(arm.Rows[0][1]).ToString("0"));
            // SQLite returns these numeric values as doubles, so they are formatted as whole
            // numbers before comparison.
            Assert.Equal("AUL1|5", string.Join("|", f.Lite(b64, "Select Lote, Existencia from Lotes").Rows[0].ItemArray.Select(v => v is double d ? d.ToString("0") : v.ToString())));
            Assert.Equal("AZ|M|4", string.Join("|", f.Lite(b64, "Select Cor, Tamanho, Existencia from Referencias").Rows[0].ItemArray.Select(v => v is double d ? d.ToString("0") : v.ToString())));
        }
    }
}
