/*
 * Checks the update endpoints against the update data. GetListaActualizacoes is checked through
 * its <@>-separated reply: a leading 1 or 0 for whether the package may be installed, followed by
 * the versions it was judged on. RequestDownload must return the apk as base64 and keep a copy
 * under settings/TempApk in the fixture's work folder. When it finds an existing copy, it prunes
 * older versions of that application and refuses bad names.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
    // GetListaActualizacoes and RequestDownload against the update stand-in (stubs/UpdateServer, data in data/updates).
    [Collection("service")]
    public class UpdateTests
    {
        private readonly ServiceFixture f;
        public UpdateTests(ServiceFixture f) { this.f = f; }

        /// <summary>
        /// Fills in the fixture's server, database and login, and passes 1.0.0 as the last
        /// argument. The password defaults to the right one so that a test can swap in a wrong one.
        /// </summary>
        private string Lista(string package, string pwd = ServiceFixture.Password)
        {
            return f.Client.GetListaActualizacoes(f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, pwd, package, "1.0.0");
        }

        /// <summary>
        /// Fields in order: the allow flag, the trimmed lowercase package name, its version,
        /// AlreRo, the parent version it needs, the ERP version, a further version and the running
        /// service version.
        /// </summary>
        [Fact]
        public void GetListaActualizacoes_compares_the_package_with_the_ERP_and_service_versions()
        {
            // name in other case and with blanks; ERP Actualiza.Versao 000500030000 = 5.3.0 >= ParentVersion 5.2.0
            Assert.Equal("1<@>pt.brivatro.tecnico<@>2.4.1<@>AlreRo<@>5.2.0<@>5.3.0<@>1.0.0<@>" + f.Client.ServiceVersion(), Lista(" PT.Brivatro.Tecnico "));
        }

        [Fact]
        public void GetListaActualizacoes_needs_the_parent_version_and_a_new_enough_service()
        {
            // armazem needs parent version 6.0.0, which is above the ERP's 5.3.0, so the flag is
            // 0.
            Assert.StartsWith("0<@>pt.brivatro.armazem<@>3.0.0<@>AlreRo<@>6.0.0<@>5.3.0<@>", Lista("pt.brivatro.armazem"));
            // vendas passes the parent check (5.0.0 <= 5.3.0) but carries 9.0.0 where tecnico
            // carries 1.0.0, and is refused; the test name ties that to the service version.
            Assert.StartsWith("0<@>pt.brivatro.vendas<@>1.9.0<@>AlreRo<@>5.0.0<@>5.3.0<@>9.0.0<@>", Lista("pt.brivatro.vendas"));
            // versions compare by number: 5.3.0 is older than 5.10.0
            Assert.StartsWith("0<@>pt.brivatro.stock<@>1.0.0<@>AlreRo<@>5.10.0<@>5.3.0<@>", Lista("pt.brivatro.stock"));
            // An unknown package gives an exp_ message naming it, not a reply starting with 0.
            Assert.Equal("exp_Unknown package pt.brivatro.nada", Lista("pt.brivatro.nada"));
            // A wrong password also yields an exp_ string instead of a list.
            Assert.StartsWith("exp_", Lista("pt.brivatro.tecnico", "wrong"));
        }

        [Fact]
        public void RequestDownload_fetches_the_apk_and_keeps_it()
        {
            string apk = Path.Combine(ServiceFixture.Bin, "data", "updates", "BTTecnico.apk");
            string kept = Path.Combine(f.Work, "settings", "TempApk", "BTTecnico_2.4.1.apk");
            // The name "BT Tecnico", with its blank, is kept as BTTecnico_2.4.1.apk.
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(apk)), f.Client.RequestDownload("BT Tecnico", "2.4.1"));
            // The kept copy must match the source byte for byte.
            Assert.Equal(File.ReadAllBytes(apk), File.ReadAllBytes(kept));
        }

        [Fact]
        public void RequestDownload_serves_the_kept_copy_drops_older_ones_and_refuses_bad_names()
        {
            string dir = Path.Combine(f.Work, "settings", "TempApk");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "BTTecnico_2.3.0.apk"), "old");
            File.WriteAllText(Path.Combine(dir, "BTTecnico_2.5.0.apk"), "kept");
            File.WriteAllText(Path.Combine(dir, "BTTecnico_2.10.0.apk"), "newer");
            File.WriteAllText(Path.Combine(dir, "BTTecnico2_1.0.0.apk"), "other app");
            // The reply is the content of the existing BTTecnico_2.5.0.apk ("kept"), not the
            // served apk, so a kept copy is returned in place of a fresh download.
            Assert.Equal(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("kept")), f.Client.RequestDownload("BTTecnico", "2.5.0"));
            // 2.3.0 is older than the requested 2.5.0 and is deleted.
            Assert.False(File.Exists(Path.Combine(dir, "BTTecnico_2.3.0.apk")));
            // 2.10.0 survives because versions compare by number; as text it would sort before
            // 2.5.0.
            Assert.True(File.Exists(Path.Combine(dir, "BTTecnico_2.10.0.apk")));
            // BTTecnico2 shares the prefix but is another application, so its file is left alone.
            Assert.True(File.Exists(Path.Combine(dir, "BTTecnico2_1.0.0.apk")));
            // Carriage returns are stripped so the check holds whichever newline the service
            // writes.
            Assert.StartsWith("exp_It was not possible to download the update.\nPlease try again later.", f.Client.RequestDownload("BTNada", "1.0.0").Replace("\r", ""));
            // A version containing a relative path is refused with its own message.
            Assert.Equal("exp_It was not possible to download the update.\nInvalid application name or version.", f.Client.RequestDownload("BTTecnico", "../../x").Replace("\r", ""));
        }
    }
}
