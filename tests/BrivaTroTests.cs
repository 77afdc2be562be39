/*
 * Runs the BrivaTro_* calls with key S and the fixture's credentials. Results are checked in the
 * returned SQLite snapshot (f.Lite) or on the server through MovOcorrencias, TabPolos, MovProduto
 * and TabTipoMov. Requests are addressed by their NumRegisto, which Pedido looks up by technician
 * and optional intervention. Several calls change shared rows such as LastEquipamento, the step
 * dates and guide counters, so each expectation rests on the seeded data plus what its own test
 * writes.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
    // The technicians' app (BrivaTro_*): requests (MovOcorrencias) of technicians BT1..BT4, poles, stock guides (data/erp.brivatro.sql).
    [Collection("service")]
    public class BrivaTroTests
    {
        /// <summary>
        /// Passed as the first argument of every BrivaTro call here.
        /// </summary>
        private const string S = "142536";
        private readonly ServiceFixture f;
        private readonly string s, db = ServiceFixture.Db, u = ServiceFixture.Login, p = ServiceFixture.Password;
        public BrivaTroTests(ServiceFixture f) { this.f = f; s = f.SqlServer; }

        /// <summary>
        /// Takes the first matching request; a technician with several requests needs the
        /// intervention to pick one, and no match throws on Rows[0].
        /// </summary>
        private string Pedido(string tec, string interv = null)
        {
            return f.Query("Select NumRegisto from MovOcorrencias Where Tecnico='" + tec + "'" + (interv == null ? "" : " and Intervencao='" + interv + "'")).Rows[0][0].ToString();
        }

        /// <summary>
        /// Sorting by intervention makes the comparison independent of the order the service wrote
        /// the rows.
        /// </summary>
        private string[] Intervencoes(string base64)
        {
            return f.Lite(base64, "Select Intervencao from MovOcorrencias Order By Intervencao").Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray();
        }

        [Fact]
        public void UpdateGPSPolo_stores_the_pole_position()
        {
            // Coordinates go in and come back as text. BTP2 is checked as well, to prove that only
            // BTP1 changed.
            Assert.Equal("OK", f.Client.BrivaTro_UpdateGPSPolo(S, s, db, u, p, "BTP1", "38.7223", "-9.1393"));
            DataTable t = f.Query("Select Codigo, Latitude, Longitude from TabPolos Where Codigo like 'BTP%' Order By Codigo");
            Assert.Equal(new object[] { "BTP1", "38.7223", "-9.1393" }, t.Rows[0].ItemArray);
            Assert.Equal(new object[] { "BTP2", "41.1", "-8.6" }, t.Rows[1].ItemArray);
        }

        [Fact]
        public void CheckPedidoEliminado_counts_the_request_and_frees_one_moved_to_another_technician()
        {
            // BT1's own request I2 counts as present ("1") and stays held by EQ-BT1.
            Assert.Equal("1", f.Client.BrivaTro_CheckPedidoEliminado(S, s, db, u, p, Pedido("BT1", "I2"), "BT1"));
            Assert.Equal("EQ-BT1", f.Query("Select LastEquipamento from MovOcorrencias Where Intervencao='I2'").Rows[0][0]);
            // BT2's request asked for by BT1: gone for BT1, and no equipment holds it any more
            Assert.Equal("0", f.Client.BrivaTro_CheckPedidoEliminado(S, s, db, u, p, Pedido("BT2"), "BT1"));
            Assert.Equal("", f.Query("Select LastEquipamento from MovOcorrencias Where Tecnico='BT2'").Rows[0][0]);
            // A non-numeric request number is refused.
            Assert.StartsWith("exp_", f.Client.BrivaTro_CheckPedidoEliminado(S, s, db, u, p, "abc", "BT1"));
        }

        [Fact]
        public void PrepareDB_builds_the_technicians_requests_in_the_background()
        {
            // Returns a file name at once and builds the file in the background. CheckFile is
            // polled every 100 ms for up to 300 tries, about 30 s. The text after the first '|' is
            // parsed as the byte count, and the whole file is fetched in one chunk.
            string fn = f.Client.BrivaTro_PrepareDB(S, s, db, u, p, "BT1");
            Assert.DoesNotContain("exp_", fn);
            string r = "";
            for (int i = 0; i < 300 && r == ""; i++) { Thread.Sleep(100); r = f.Client.CheckFile(0, fn); }
            Assert.Contains("|", r);
            int size = int.Parse(r.Split('|')[1]);
            string b64 = f.Client.GetFileChunk(fn, 0, size);
            Assert.Equal(new[] { "I1", "I2", "I3" }, Intervencoes(b64));
            // A wrong password is refused at the call itself, before any file is named.
            Assert.StartsWith("exp_", f.Client.BrivaTro_PrepareDB(S, s, db, u, "wrong", "BT1"));
        }

        [Fact]
        public void CheckPedidos_sends_the_requests_this_equipment_has_not_read()
        {
            // I2 is left out because EQ-BT1 already holds it. With nothing to send, the reply is
            // "0".
            Assert.Equal(new[] { "I1", "I3" }, Intervencoes(f.Client.BrivaTro_CheckPedidos(S, s, db, u, p, "BT1", "EQ-BT1")));
            Assert.Equal("0", f.Client.BrivaTro_CheckPedidos(S, s, db, u, p, "BT9", "EQ-BT9"));
            Assert.StartsWith("exp_", f.Client.BrivaTro_CheckPedidos(S, s, db, u, "wrong", "BT1", "EQ-BT1"));
        }

        [Fact]
        public void SetPedidoRead_marks_the_request_read_by_the_equipment()
        {
            // I5 is pending until SetPedidoRead stores EQ-BT3 on it; after that the same check
            // sends nothing.
            Assert.Equal(new[] { "I5" }, Intervencoes(f.Client.BrivaTro_CheckPedidos(S, s, db, u, p, "BT3", "EQ-BT3")));
            Assert.Equal("0", f.Client.BrivaTro_SetPedidoRead(S, s, db, u, p, "BT3", "EQ-BT3", Pedido("BT3")));
            Assert.Equal("EQ-BT3", f.Query("Select LastEquipamento from MovOcorrencias Where Tecnico='BT3'").Rows[0][0]);
            Assert.Equal("0", f.Client.BrivaTro_CheckPedidos(S, s, db, u, p, "BT3", "EQ-BT3"));
        }

        [Fact]
        public void SetDatasPedido_writes_the_date_and_time_of_each_step()
        {
            // Step i gets day i+1 and time "1i:30", so i = 2 writes time "12:30" and intervention
            // "J2". The reply echoes both date and time as "D:<date>H:12:30".
            string n = Pedido("BT4");
            string[] campos = { "SaidaTecPolo", "ChegadaTecCli", "SaidaTecCli", "Conclusao" };
            for (int i = 0; i < campos.Length; i++)
            {
                Assert.Equal("D:2026-03-0" + (i + 1) + "H:1" + i + ":30", f.Client.BrivaTro_SetDatasPedido(S, s, db, u, p, campos[i], n, "2026-03-0" + (i + 1), "1" + i + ":30", "J" + i));
            }
            DataRow r = f.Query("Select * from MovOcorrencias Where Tecnico='BT4'").Rows[0];
            // Each call also overwrites Intervencao, so the last step's "J3" remains.
            Assert.Equal("J3", r["Intervencao"]);
            for (int i = 0; i < campos.Length; i++)
            {
                // Each step fills its own pair of columns, "Data" and "Hora" followed by the step
                // name.
                Assert.Equal("2026-03-0" + (i + 1), r["Data" + campos[i]]);
                Assert.Equal("1" + i + ":30", r["Hora" + campos[i]]);
            }
        }

        [Fact]
        public void SetDatasPedido_refuses_a_missing_date_time_or_step()
        {
            string n = Pedido("BT4");
            // The step name is given in lower case; only the missing value is reported.
            Assert.Equal("exp_EmptyDate", f.Client.BrivaTro_SetDatasPedido(S, s, db, u, p, "conclusao", n, "", "10:00", "X"));
            Assert.Equal("exp_EmptyTime", f.Client.BrivaTro_SetDatasPedido(S, s, db, u, p, "conclusao", n, "2026-03-09", "", "X"));
            Assert.StartsWith("exp_", f.Client.BrivaTro_SetDatasPedido(S, s, db, u, p, "partida", n, "2026-03-09", "10:00", "X"));
            // None of the three refused calls wrote its "X" intervention.
            Assert.NotEqual("X", f.Query("Select Intervencao from MovOcorrencias Where Tecnico='BT4'").Rows[0][0]);
        }

        [Fact]
        public void GeraGTR_posts_an_unsigned_guide_with_the_next_number()
        {
            // Lines are "code|quantity|warehouse" joined by ';'. The reply is the new eight-digit
            // number, and prices come from the products: 2.5 for BT-P1 and 4 for BT-P2. The
            // process code goes into each line's ObsLinha, and the type's counter is advanced to
            // the same number.
            string num = f.Client.BrivaTro_GeraGTR(S, s, db, u, p, "BTG", "0", "PROC-BT1", "BT-P1|2|BTA;BT-P2|1|BTA", "");
            Assert.Equal("00000005", num);
            DataTable t = f.Query("Select Codigo, QuantNormal, Preco, Armazem, AfectaStk, ObsLinha from MovProduto Where Tipo='BTG' and Numero='00000005' Order By Codigo");
            Assert.Equal(2, t.Rows.Count);
            Assert.Equal(new object[] { "BT-P1", 2m, 2.5m, "BTA", "S+", "PROC-BT1" }, t.Rows[0].ItemArray);
            Assert.Equal(4m, t.Rows[1]["Preco"]);
            Assert.Equal("00000005", f.Query("Select UltNumero from TabTipoMov Where Codigo='BTG'").Rows[0][0]);
            // semprec "S": a guide without prices
            Assert.Equal("00000006", f.Client.BrivaTro_GeraGTR(S, s, db, u, p, "BTG", "S", "PROC-BT5", "BT-P2|3|BTA", ""));
            Assert.Equal(0m, f.Query("Select Preco from MovProduto Where Tipo='BTG' and Numero='00000006'").Rows[0][0]);
        }

        [Fact]
        public void GeraGTR_rolls_back_when_the_guide_cannot_be_signed_or_a_product_is_unknown()
        {
            // the signature needs the hidden key: the signing fails, nothing stays
            string r = f.Client.BrivaTro_GeraGTR(S, s, db, u, p, "BTH", "1", "PROC-BT2", "BT-P1|1|BTA", "");
            // A signing failure rolls everything back: no lines remain and BTH's counter keeps
            // 00000010.
            Assert.StartsWith("exp_Não foi possível Gerar a Assinatura.", r);
            Assert.Equal(0, f.Query("Select * from MovProduto Where Tipo='BTH'").Rows.Count);
            Assert.Equal("00000010", f.Query("Select UltNumero from TabTipoMov Where Codigo='BTH'").Rows[0][0]);
            // An unknown product in the second line aborts the whole guide, so the valid first
            // line is not kept either.
            Assert.Equal("exp_Produto Inexistente BT-XX", f.Client.BrivaTro_GeraGTR(S, s, db, u, p, "BTG", "0", "PROC-BT3", "BT-P1|1|BTA;BT-XX|1|BTA", ""));
            Assert.Equal(0, f.Query("Select * from MovProduto Where ObsLinha='PROC-BT3'").Rows.Count);
            Assert.Equal("exp_Unknown document type BTZ", f.Client.BrivaTro_GeraGTR(S, s, db, u, p, "BTZ", "0", "PROC-BT4", "BT-P1|1|BTA", ""));
        }
    }
}
