/*
 * Drives the configuration window through a real frmConfigura over a temporary settings folder
 * named by ALDEREL_SETTINGS. The folder is seeded with an AndroidImportConfig.xml holding one
 * server. Private controls and click handlers are reached by reflection through Field and Call.
 * Handlers that open a dialog go through Modal, whose timer answers the dialog from inside its own
 * message loop. Until pumps the window's messages while waiting for a state. xUnit builds a new
 * instance for each test, so each test gets its own folder and form; Dispose closes the form and
 * clears the variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AldeRel;
using AldeRelConfig;
using Xunit;

namespace Tests
{
    // The config tool's jobs, driven through its own window and handlers (run under Xvfb).
    public class ConfigToolTests : IDisposable
    {
        /// <summary>
        /// An eight-character random suffix gives each test instance its own folder.
        /// </summary>
        private readonly string settings = Path.Combine(Path.GetTempPath(), "alderel-cfg-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        private readonly frmConfigura form;

        public ConfigToolTests()
        {
            Directory.CreateDirectory(settings);
            Environment.SetEnvironmentVariable("ALDEREL_SETTINGS", settings);
            // SQLPwd is stored as Base64 of UTF-8 text. The non-ASCII "é" checks that the form
            // decodes it with that encoding, as the first row in
            // Opens_showing_the_saved_settings_and_servers shows.
            File.WriteAllText(Path.Combine(settings, "AndroidImportConfig.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><Config><HostName>srv1</HostName><portnumber>8123</portnumber>" +
                "<FilePath>" + settings + "</FilePath><JalridorURL>http://127.0.0.1:8099/apk</JalridorURL><WAlreRoServers>" +
                "<Server><ID>3</ID><SQLServer>sqlA</SQLServer><SQLLogin>sa</SQLLogin><SQLPwd>" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("pw é")) +
                "</SQLPwd><CodEmpresa>01</CodEmpresa><Vendedor>05</Vendedor></Server></WAlreRoServers></Config>");
            // The file must exist before the form is built; Show plus DoEvents lets the form's
            // load events run.
            form = new frmConfigura();
            form.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            form.Dispose();
            // Only the variable is cleared; the temporary folder stays on disk.
            Environment.SetEnvironmentVariable("ALDEREL_SETTINGS", null);
        }

        private static T Field<T>(object o, string name)
        {
            // Looks up an instance field, public or not, by exact name; a wrong name fails with a
            // NullReferenceException on GetValue.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        private static void Call(object o, string handler)
        {
            // Invokes a non-public instance handler with a null sender and empty arguments, as a
            // click would.
            o.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, new object[] { null, EventArgs.Empty });
        }

        // Calls a handler that opens a modal window and answers that window from inside its loop.
        private static void Modal(object o, string handler, Action<Form> answer)
        {
            // A Windows Forms timer ticks on the UI thread, so it keeps firing while the handler
            // sits in the dialog's ShowDialog loop.
            var t = new Timer { Interval = 50 };
            t.Tick += (s, e) =>
            {
                Form m = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (m == null) return;
                // Stopping before answering makes the answer run once, even if the dialog stays
                // open for another tick.
                t.Stop();
                answer(m);
            };
            t.Start();
            Call(o, handler);
            // Stops the timer as well when the handler never opened a dialog.
            t.Stop();
        }

        private static void Ok(Form box)
        {
            // Sets the result the caller checks, as pressing OK would, and closes the dialog.
            box.DialogResult = DialogResult.OK;
            box.Close();
        }

        private ListView Rows { get { return Field<ListView>(form, "lvwEmpresas"); } }

        private string[] Row(int i)
        {
            // The first subitem is the item's own text, so the ID comes first in the array.
            return Rows.Items[i].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
        }

        // Runs the window's loop until the condition holds (the status refresh ticks every second).
        private static bool Until(Func<bool> condition, int seconds = 30)
        {
            // Pumps messages and checks every 100 ms; false on timeout lets the caller's assertion
            // message explain what never happened.
            for (DateTime end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; System.Threading.Thread.Sleep(100))
            {
                Application.DoEvents();
                if (condition()) return true;
            }
            return false;
        }

        [Fact]
        public void Start_and_Stop_start_and_stop_the_service()
        {
            int port = ServiceFixture.FreePort();
            // Loopback host and a free port; the client below targets that port, so the started
            // service must listen there.
            File.WriteAllText(Path.Combine(settings, "AndroidImportConfig.xml"), string.Format(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><Config><HostName>127.0.0.1</HostName><portnumber>{0}</portnumber>" +
                "<FilePath>{1}</FilePath><JalridorURL>http://127.0.0.1:8099/</JalridorURL><WAlreRoServers></WAlreRoServers></Config>", port, settings));
            var client = new System.ServiceModel.ChannelFactory<EN_IAndroidImport>(new System.ServiceModel.BasicHttpBinding(),
                new System.ServiceModel.EndpointAddress(string.Format("http://127.0.0.1:{0}/", port))).CreateChannel();
            // Any exception, such as no listener yet, counts as not answering.
            Func<bool> answers = () => { try { return client.Teste("up") == "up"; } catch (Exception) { return false; } };
            RadioButton start = Field<RadioButton>(form, "optServiceStart"), stop = Field<RadioButton>(form, "optServiceStop");
            try
            {
                // The radio buttons' enabled state shows the service status; clicking them starts
                // and stops it.
                Assert.True(Until(() => start.Enabled && !stop.Enabled), "the stopped service was never shown");
                start.Checked = true;
                Assert.True(Until(answers), "the service did not answer");
                Assert.True(Until(() => stop.Enabled && !start.Enabled), "the running service was never shown");
                stop.Checked = true;
                Assert.True(Until(() => !answers() && start.Enabled), "the service did not stop");
            }
            finally
            {
                // If a service process wrote its id to the lock file, it is killed and the file
                // removed, so a failed test leaves no service running. Any error there is ignored.
                string lockFile = Path.Combine(Path.GetTempPath(), "EN_EAndroidTransfer.lock");
                int pid;
                if (File.Exists(lockFile) && int.TryParse(File.ReadAllText(lockFile).Trim(), out pid))
                    try { System.Diagnostics.Process.GetProcessById(pid).Kill(); File.Delete(lockFile); } catch (Exception) { }
            }
        }

        [Fact]
        public void Opens_showing_the_saved_settings_and_servers()
        {
            Assert.Equal("srv1", Field<TextBox>(form, "txtHostName").Text);
            Assert.Equal("8123", Field<TextBox>(form, "txtPortNumber").Text);
            Assert.Equal("http://127.0.0.1:8099/apk", Field<TextBox>(form, "txtJalridorURL").Text);
            // The row shows the decoded password and keeps the saved ID 3.
            Assert.Equal(new[] { "3", "sqlA", "sa", "pw é", "01", "05" }, Row(0));
        }

        [Fact]
        public void Adds_edits_and_deletes_a_server_row()
        {
            // The new row gets ID 4, one above the existing 3, in the order ID, server, login,
            // password, company, seller.
            Modal(form, "butAdicionar_Click", d =>
            {
                d.Controls.Find("txtServer", true)[0].Text = "sqlB";
                d.Controls.Find("txtLogin", true)[0].Text = "u2";
                d.Controls.Find("txtPwd", true)[0].Text = "p2";
                d.Controls.Find("txtEmpresa", true)[0].Text = "02";
                d.Controls.Find("txtVendedor", true)[0].Text = "09";
                Call(d, "butOK_Click");
            });
            Assert.Equal(new[] { "4", "sqlB", "u2", "p2", "02", "09" }, Row(1));

            // DoEvents lets the selection events run before the edit handler reads the selected
            // row.
            Rows.Items[1].Selected = true;
            Application.DoEvents();
            Modal(form, "butAlterar_Click", d =>
            {
                Assert.Equal("sqlB", d.Controls.Find("txtServer", true)[0].Text);
                d.Controls.Find("txtLogin", true)[0].Text = "u3";
                Call(d, "butOK_Click");
            });
            Assert.Equal(new[] { "4", "sqlB", "u3", "p2", "02", "09" }, Row(1));

            Rows.Items[0].Selected = true;
            Application.DoEvents();
            // Deleting row 0 is confirmed with OK, leaving only the server with ID 4.
            Modal(form, "butEliminar_Click", Ok);
            Assert.Equal(1, Rows.Items.Count);
            Assert.Equal("4", Rows.Items[0].Text);
        }

        [Fact]
        public void Save_writes_the_file_the_service_reads()
        {
            Field<TextBox>(form, "txtHostName").Text = "127.0.0.1";
            Field<TextBox>(form, "txtPortNumber").Text = "8200";
            // A password holding XML special characters must survive the save and the read-back
            // unchanged.
            Rows.Items[0].SubItems[3].Text = "p3 x<&>";
            Call(form, "butGravar_Click");

            string dir, host, path, url;
            int port;
            Dictionary<string, WAlreRoServer> servers;
            // Reads the settings as the service does, from the ALDEREL_SETTINGS folder.
            Assert.True(MainMod.ReadConfig(out dir, out host, out port, out path, out url, out servers));
            Assert.Equal(settings, dir);
            Assert.Equal("127.0.0.1", host);
            Assert.Equal(8200, port);
            Assert.Equal(settings, path);
            WAlreRoServer s = servers["3"];
            Assert.Equal(new[] { "sqlA", "sa", "p3 x<&>", "01", "05" }, new[] { s.Server, s.Login, s.Pwd, s.CodEmpresa, s.Vendedor });
        }

        [Theory]
        [InlineData("txtHostName", " ", "O nome do anfitrião não pode ser vazio!")]
        [InlineData("txtPortNumber", "80a", "Porto inválido!")]
        [InlineData("txtFilePath", "/no/such/folder", "Directório de Envio / Recepção Inválido!")]
        public void Save_refuses_a_bad_setting_with_its_message(string field, string value, string message)
        {
            // The file is compared before and after, so a refused save must not write anything.
            string before = File.ReadAllText(Path.Combine(settings, "AndroidImportConfig.xml"));
            Field<TextBox>(form, field).Text = value;
            string shown = null;
            // The message box's text is read from its msgbox_text field before it is answered.
            Modal(form, "butGravar_Click", box => { shown = Field<string>(box, "msgbox_text"); Ok(box); });
            Assert.Equal(message, shown);
            Assert.Equal(before, File.ReadAllText(Path.Combine(settings, "AndroidImportConfig.xml")));
        }
    }
}
