/*
 * Brings up a database server, an update server and the service as separate mono processes, then
 * gives tests a SOAP client plus helpers to call the service object directly, query the database
 * and read returned SQLite files. The constructor's order matters: each server must be listening
 * before the next step, and the settings file must exist before the service starts. Every process
 * is tracked so Dispose, or a failed startup wait, can kill all of them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading;
using AldeRel;
using Xunit;

namespace Tests
{
    // Starts what a try of the jobs needs, as the program joins it: the SQL Server stand-in loaded with the
    // schema and the test data (data/DB.name.sql goes into database DB), the settings file, and the service
    // under mono-service; hands out a SOAP client of the contract.
    public sealed class ServiceFixture : IDisposable
    {
        public const string Db = "erp", Login = "sa", Password = "secret";
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Each fixture gets its own temp folder, named with the first 8 hex digits of a GUID, so
        /// logs, data and files of separate runs never mix.
        /// </summary>
        public readonly string Work = Path.Combine(Path.GetTempPath(), "alderel-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        public readonly int SqlPort = FreePort(), ServicePort = FreePort();
        /// <summary>
        /// The "host,port" form is how SqlClient's Data Source takes a port.
        /// </summary>
        public string SqlServer { get { return "127.0.0.1," + SqlPort; } }
        public string FilePath { get { return Path.Combine(Work, "files"); } }
        public readonly EN_IAndroidImport Client;
        private readonly List<Process> processes = new List<Process>();

        public ServiceFixture()
        {
            Directory.CreateDirectory(FilePath);
            Directory.CreateDirectory(Path.Combine(Work, "settings"));
            var args = new StringBuilder(string.Format("\"{0}\" --port {1} --data \"{2}\" --login {3}:{4}",
                Path.Combine(Bin, "SqlServer.exe"), SqlPort, Path.Combine(Work, "sql"), Login, Password));
            string dataDir = Path.Combine(Bin, "data");
            var data = (Directory.Exists(dataDir) ? Directory.GetFiles(dataDir, "*.sql") : new string[0]).OrderBy(f => f, StringComparer.Ordinal).ToList();
            // The database list is Db plus each data file's name up to its first dot, without
            // duplicates; for files erp.orders.sql and msdb.jobs.sql, erp gets schema.sql then
            // erp.orders.sql, and msdb gets only msdb.jobs.sql.
            foreach (string db in new[] { Db }.Concat(data.Select(f => Path.GetFileName(f).Split('.')[0])).Distinct())
            {
                // schema.sql is loaded before the data files so their rows have tables to go into;
                // msdb is the one database left without it.
                if (db != "msdb") args.AppendFormat(" --load {0}=\"{1}\"", db, Path.Combine(Bin, "sql", "schema.sql"));
                foreach (string f in data.Where(f => Path.GetFileName(f).Split('.')[0] == db)) args.AppendFormat(" --load {0}=\"{1}\"", db, f);
            }
            Start("mono", args.ToString(), "sqlserver.log");
            WaitForPort(SqlPort);
            // The update server is on fixed port 8099 because the settings below name that URL.
            Start("mono", string.Format("\"{0}\" --port 8099 --data \"{1}\" --files \"{2}\"", Path.Combine(Bin, "UpdateServer.exe"), Path.Combine(dataDir, "updates", "versions.xml"), Path.Combine(dataDir, "updates")), "updateserver.log");
            WaitForPort(8099);

            // The password is written as Base64 of its UTF-8 bytes, while Query and the server's
            // --login use it as plain text.
            File.WriteAllText(Path.Combine(Work, "settings", "AndroidImportConfig.xml"), string.Format(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><Config><HostName>127.0.0.1</HostName><portnumber>{0}</portnumber>" +
                "<FilePath>{1}</FilePath><JalridorURL>http://127.0.0.1:8099/</JalridorURL><WAlreRoServers><Server><ID>7</ID><SQLServer>{2}</SQLServer>" +
                "<SQLLogin>{3}</SQLLogin><SQLPwd>{4}</SQLPwd><CodEmpresa>01</CodEmpresa><Vendedor>01</Vendedor></Server></WAlreRoServers></Config>",
                ServicePort, FilePath, SqlServer, Login, Convert.ToBase64String(Encoding.UTF8.GetBytes(Password))));
            // The lock file sits in Work so runs with different folders do not share one lock.
            Start("mono-service", string.Format("--no-daemon -l:\"{0}\" -d:\"{1}\" AldeRel.exe", Path.Combine(Work, "svc.lock"), Bin), "service.log");
            WaitForPort(ServicePort);

            // Size quotas are raised to int.MaxValue and timeouts to five minutes so large replies
            // and slow jobs are not cut off by the binding's defaults.
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue, SendTimeout = TimeSpan.FromMinutes(5), ReceiveTimeout = TimeSpan.FromMinutes(5) };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            Client = new ChannelFactory<EN_IAndroidImport>(binding, new EndpointAddress(string.Format("http://127.0.0.1:{0}/", ServicePort))).CreateChannel();
        }

        // The service object itself, as the host creates it, waiting at most cmdTimeout seconds for an export job.
        public AldeRel.AldeRel Service(int cmdTimeout)
        {
            // m_FilePath is static, so setting it here changes it for every MainMod user in the
            // test process, not just this service object.
            typeof(MainMod).GetField("m_FilePath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, FilePath);
            var svc = new AldeRel.AldeRel();
            typeof(AldeRel.AldeRel).GetField("cmdTimeout", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(svc, cmdTimeout);
            return svc;
        }

        // The call's result, failing the test when it has not come back in a minute.
        public static string Within(Func<string> call)
        {
            var t = System.Threading.Tasks.Task.Run(call);
            Assert.True(t.Wait(TimeSpan.FromMinutes(1)), "no answer in a minute");
            return t.Result;
        }

        // Runs a query on the stand-in (as the service's code would) and returns its rows.
        public System.Data.DataTable Query(string sql, string db = Db)
        {
            var t = new System.Data.DataTable();
            using (var c = new System.Data.SqlClient.SqlConnection(string.Format("Data Source={0};Initial Catalog={1};User ID={2};password={3};Connect Timeout=15", SqlServer, db, Login, Password)))
            using (var a = new System.Data.SqlClient.SqlDataAdapter(sql, c)) a.Fill(t);
            return t;
        }

        // Reads a table of a SQLite file the service sent back as Base64.
        public System.Data.DataTable Lite(string base64, string sql)
        {
            string f = Path.Combine(Work, Guid.NewGuid().ToString("N") + ".db3");
            File.WriteAllBytes(f, Convert.FromBase64String(base64));
            var t = new System.Data.DataTable();
            using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + f))
            using (var a = new System.Data.SQLite.SQLiteDataAdapter(sql, c)) a.Fill(t);
            return t;
        }

        private void Start(string file, string arguments, string log)
        {
            // Both streams are redirected and read asynchronously so the child never blocks on a
            // full pipe.
            var psi = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Bin };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["ALDEREL_SETTINGS"] = Path.Combine(Work, "settings");
            var p = new Process { StartInfo = psi };
            // One synchronized writer serves both streams, whose events can arrive on different
            // threads; AutoFlush keeps the log complete even after Kill.
            var w = TextWriter.Synchronized(new StreamWriter(Path.Combine(Work, log)) { AutoFlush = true });
            p.OutputDataReceived += (s, e) => { if (e.Data != null) w.WriteLine(e.Data); };
            p.ErrorDataReceived += (s, e) => { if (e.Data != null) w.WriteLine(e.Data); };
            p.Start();
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            processes.Add(p);
        }

        private void WaitForPort(int port)
        {
            // Up to 600 tries with 100 ms sleeps after each refused connection gives about a
            // minute.
            for (int i = 0; i < 600; i++)
            {
                try { using (var c = new TcpClient("127.0.0.1", port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
                // Gives up early once any started process has exited, since it would never answer.
                if (processes.Any(p => p.HasExited)) break;
            }
            // Kills whatever already started before throwing, as a failing constructor is never
            // disposed by xUnit.
            Dispose();
            throw new Exception("nothing listens on port " + port + "; see the logs in " + Work);
        }

        internal static int FreePort()
        {
            // Port 0 makes the system pick a free loopback port, which is read back and released
            // for a server to bind.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            foreach (Process p in processes)
            {
                // Waits up to five seconds per process; InvalidOperationException, thrown when the
                // process is no longer there, is ignored so the rest still get killed.
                try { if (!p.HasExited) { p.Kill(); p.WaitForExit(5000); } } catch (InvalidOperationException) { }
            }
        }
    }

    /// <summary>
    /// Tests marked [Collection("service")] share one ServiceFixture, created before the first of
    /// them and disposed after the last.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture> { }
}
