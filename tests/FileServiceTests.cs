/*
 * Drives the service's file, version and licence calls through f.Client against the folder at
 * f.FilePath, and checks the results both in the replies and by reading that folder directly. Each
 * test uses its own w2f_ file name, so tests that share the folder touch different files. Error
 * replies start with exp_ throughout. One test polls CheckFile_New for the result of a background
 * build. Another reaches the seats held in AldeRel.AldeRel's private static welic_postos
 * dictionary through reflection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Tests
{
    // File transfer, service and licensing calls, over SOAP to the started service.
    [Collection("service")]
    public class FileServiceTests
    {
        /// <summary>
        /// Fixture shared across the "service" collection; it supplies the client, the file folder,
        /// the work folder, the SQL server name and the query helper used below.
        /// </summary>
        private readonly ServiceFixture f;
        public FileServiceTests(ServiceFixture f) { this.f = f; }

        /// <summary>
        /// Fills n bytes from a Random seeded with seed, so the same pair always yields the same
        /// data, and tests with different seeds write different contents.
        /// </summary>
        private static byte[] Bytes(int n, int seed)
        {
            byte[] b = new byte[n];
            new Random(seed).NextBytes(b);
            return b;
        }

        [Fact]
        public void SendFileChunk_writes_a_file_sent_in_several_chunks()
        {
            byte[] data = Bytes(2500, 1);
            for (int i = 0; i < data.Length; i += 1000)
            {
                // With 2500 bytes in steps of 1000, the chunks start at 0, 1000 and 2000 with
                // lengths 1000, 1000 and 500; Math.Min trims the last one to what remains.
                int n = Math.Min(1000, data.Length - i);
                Assert.Equal("0", f.Client.SendFileChunk("w2f_sent.db3", i, n, data.Skip(i).Take(n).ToArray()));
            }
            // Comparing the whole file shows that each chunk landed at its offset and that the
            // file was not padded beyond 2500 bytes.
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(f.FilePath, "w2f_sent.db3")));
            // Sending from the start again replaces the file.
            Assert.Equal("0", f.Client.SendFileChunk("w2f_sent.db3", 0, 3, new byte[] { 1, 2, 3 }));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(f.FilePath, "w2f_sent.db3")));
        }

        [Fact]
        public void GetFileChunk_and_GetFileChunk_New_fetch_a_file_in_several_chunks()
        {
            byte[] data = Bytes(2500, 2);
            File.WriteAllBytes(Path.Combine(f.FilePath, "w2f_get.db3"), data);
            var got = new List<byte>();
            for (int i = 0; i < data.Length; i += 1000)
            {
                // Only the chunk at offset 1000 goes through GetFileChunk_New, so both variants
                // must return Base64 of the same bytes for the joined result to match.
                string b64 = i == 1000 ? f.Client.GetFileChunk_New("w2f_get.db3", i, 1000) : f.Client.GetFileChunk("w2f_get.db3", i, 1000);
                got.AddRange(Convert.FromBase64String(b64));
            }
            Assert.Equal(data, got.ToArray());
            // Reading at offset 2500, which is exactly the file's length, gives an empty string
            // rather than an error; a missing file gives an exp_ reply.
            Assert.Equal("", f.Client.GetFileChunk("w2f_get.db3", 2500, 1000));
            Assert.StartsWith("exp_", f.Client.GetFileChunk("w2f_missing.db3", 0, 1000));
        }

        [Fact]
        public void GetFileSize_gives_the_length_of_a_file()
        {
            File.WriteAllBytes(Path.Combine(f.FilePath, "w2f_size.db3"), Bytes(1234, 3));
            // The size comes back as decimal text, 1234 for a 1234-byte file.
            Assert.Equal("1234", f.Client.GetFileSize("w2f_size.db3"));
            Assert.StartsWith("exp_", f.Client.GetFileSize("w2f_missing.db3"));
        }

        [Fact]
        public void KillFile_deletes_a_file_of_the_folder()
        {
            string path = Path.Combine(f.FilePath, "w2f_kill.db3");
            File.WriteAllBytes(path, Bytes(10, 4));
            // KillFile returns nothing, so its effect is checked only through the folder.
            f.Client.KillFile("w2f_kill.db3");
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void CheckFile_and_CheckFile_New_give_name_and_size_of_a_ready_file_and_nothing_while_absent()
        {
            // Before the file exists, CheckFile answers empty; after the send, both variants
            // answer in the form name|size.
            Assert.Equal("", f.Client.CheckFile(0, "w2f_check.db3"));
            Assert.Equal("0", f.Client.SendFileChunk("w2f_check.db3", 0, 4, new byte[] { 9, 8, 7, 6 }));
            Assert.Equal("w2f_check.db3|4", f.Client.CheckFile(0, "w2f_check.db3"));
            Assert.Equal("w2f_check.db3|4", f.Client.CheckFile_New(0, "w2f_check.db3"));
        }

        // A background build that fails (tempdb holds none of the ERP's tables): CheckFile hands its error over once.
        [Fact]
        public void CheckFile_hands_over_the_error_of_a_failed_background_build_once()
        {
            // Starts a background build against tempdb; the call returns at once with the .db3
            // name the build will use, not with an error.
            string fn = f.Client.SQLToSQLite_AUtil("142536", f.SqlServer, "tempdb", ServiceFixture.Login, ServiceFixture.Password, 1, 1, 1, 1, 1, 1, 0, "");
            Assert.False(fn.StartsWith("exp_"), fn);
            Assert.EndsWith(".db3", fn);
            string r = "";
            var sw = Stopwatch.StartNew();
            // Polls every 200 ms for up to 60 s until CheckFile_New answers non-empty; if time
            // runs out, r stays empty and the StartsWith check below fails.
            while (r == "" && sw.Elapsed < TimeSpan.FromSeconds(60))
            {
                Thread.Sleep(200);
                r = f.Client.CheckFile_New(0, fn);
            }
            Assert.StartsWith("exp_PDA_Servico Invalid object name", r);
            // Once the error has been read, a second check answers empty, so the error is handed
            // over only once.
            Assert.Equal("", f.Client.CheckFile(0, fn));
        }

        [Theory]
        [InlineData("..\\w2f_outside.txt")]
        [InlineData("../w2f_outside.txt")]
        [InlineData("files\\..\\..\\w2f_outside.txt")]
        public void A_name_outside_the_folder_is_refused(string rel)
        {
            string outside = Path.Combine(f.Work, "w2f_outside.txt");
            File.WriteAllText(outside, "keep");
            // Resolves the same target as an absolute path, with backslashes turned to slashes, so
            // each call is tried with the relative name and the rooted name; ..\\w2f_outside.txt
            // resolves one level above f.FilePath.
            string full = Path.GetFullPath(Path.Combine(f.FilePath, rel.Replace('\\', '/')));
            foreach (string name in new[] { rel, full })
            {
                Assert.Equal("exp_Invalid file name", f.Client.GetFileChunk(name, 0, 100));
                Assert.Equal("exp_Invalid file name", f.Client.GetFileChunk_New(name, 0, 100));
                Assert.Equal("exp_Invalid file name", f.Client.SendFileChunk(name, 0, 1, new byte[] { 1 }));
                Assert.Equal("exp_Invalid file name", f.Client.GetFileSize(name));
                Assert.Equal("exp_Invalid file name", f.Client.CheckFile(0, name));
                Assert.Equal("exp_Invalid file name", f.Client.CheckFile_New(0, name));
                // KillFile gives no reply, so its refusal shows only in the final check that the
                // outside file still reads keep.
                f.Client.KillFile(name);
            }
            Assert.Equal("keep", File.ReadAllText(outside));
        }

        [Fact]
        public void Multi_answers_after_waiting_the_milliseconds_asked()
        {
            var sw = Stopwatch.StartNew();
            string r = f.Client.Multi(300);
            // The stopwatch shows that the call blocked for at least the 300 ms asked for.
            Assert.True(sw.ElapsedMilliseconds >= 300);
            // Carriage returns are stripped so that splitting on \n gives exactly two lines, the
            // second beginning with a space.
            string[] lines = r.Replace("\r", "").Split('\n');
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("Request received at : ", lines[0]);
            Assert.StartsWith(" Request received at : ", lines[1]);
        }

        [Fact]
        public void ServiceVersion_is_a_dotted_version()
        {
            // Three groups of digits joined by dots, such as 1.2.3, with nothing before or after.
            Assert.Matches(@"^\d+\.\d+\.\d+$", f.Client.ServiceVersion());
        }

        [Fact]
        public void WEG_getPars_answers_nothing()
        {
            Assert.Equal("", f.Client.WEG_getPars("a", "b", "c"));
        }

        [Fact]
        public void WELIC_IsAlive_answers_True()
        {
            Assert.Equal("True", f.Client.WELIC_IsAlive("x"));
        }

        /// <summary>
        /// Counts the tempdb objects whose names start with #WELIC and contain the terminal;
        /// Contains matches the terminal anywhere in the name.
        /// </summary>
        private int Seats(string terminal)
        {
            return f.Query("select name from sysobjects where name like '#WELIC%'", "tempdb").Rows.Cast<System.Data.DataRow>()
                .Count(r => ((string)r["name"]).Contains(terminal));
        }

        // The licence stand-in refuses: no seat is taken, and checking in or logging off a terminal with no seat does nothing.
        [Fact]
        public void WELIC_Init_is_refused_and_WELIC_LicCheckIn_and_WELIC_LicLogoff_hold_no_seat()
        {
            // A refused WELIC_Init returns 0 here, and the seat count stays zero both before and
            // after check-in and logoff.
            Assert.Equal(0, f.Client.WELIC_Init(f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password, 1, "000123", "w2fterm"));
            Assert.Equal(0, Seats("w2fterm"));
            f.Client.WELIC_LicCheckIn("w2fterm");
            f.Client.WELIC_LicLogoff("w2fterm");
            Assert.Equal(0, Seats("w2fterm"));
        }

        // Behind the licence check: a seat held as WELIC_Init holds it (a #WELIC table on an open tempdb connection) is dropped by WELIC_LicLogoff.
        [Fact]
        public void WELIC_LicLogoff_drops_the_seat_held_for_the_terminal()
        {
            // Opens a separate tempdb connection and creates on it a #WELIC table whose name ends
            // in the terminal w2fseat; being a local temp table, it exists only while con stays
            // open.
            var con = new SqlConnection(string.Format("Data Source={0};Initial Catalog=tempdb;User ID={1};password={2}", f.SqlServer, ServiceFixture.Login, ServiceFixture.Password));
            con.Open();
            string nome = "[#WELIC000123" + DateTime.Now.ToString("yyyyMMddHHmmss") + "w2fseat]";
            new SqlCommand("Create Table " + nome + " ( NumRegisto numeric (18,0) identity (1,1) not null)", con).ExecuteNonQuery();
            // Places a drop command for that table, bound to con, under the terminal's key in the
            // private static welic_postos dictionary, and locks the dictionary around the write.
            var postos = (Dictionary<string, SqlCommand>)typeof(AldeRel.AldeRel).GetField("welic_postos", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            lock (postos) postos["w2fseat"] = new SqlCommand("drop table " + nome, con);
            Assert.Equal(1, Seats("w2fseat"));
            // Calls WELIC_LicLogoff on a new AldeRel.AldeRel in this process, which shares the
            // static dictionary that holds the entry placed above.
            new AldeRel.AldeRel().WELIC_LicLogoff("w2fseat");
            Assert.Equal(0, Seats("w2fseat"));
            // Logoff runs the drop and also closes the connection that the stored command holds.
            Assert.Equal(System.Data.ConnectionState.Closed, con.State);
        }

        [Fact]
        public void CheckReg_is_refused_by_the_licence_stand_in()
        {
            // CheckReg answers with the text False.
            Assert.Equal("False", f.Client.CheckReg(f.SqlServer, ServiceFixture.Login, ServiceFixture.Password, "356938035643809", "000123"));
        }
    }
}
