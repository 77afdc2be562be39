// Part of the SQL Server stand-in (not the real thing): the databases (one SQLite file each), logins, scripts and SQL Agent jobs.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Threading;

namespace SqlServerStub
{
    internal static class Catalog
    {
        public static string DataDir = "data";
        public static readonly Dictionary<string, string> Logins = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private const string TempdbUri = "file:tempdb?mode=memory&cache=shared";
        private static SQLiteConnection keepTempdb;

        // tempdb lives in memory as long as the server runs; msdb gets the SQL Agent tables.
        public static void Init()
        {
            Directory.CreateDirectory(DataDir);
            string ts;
            keepTempdb = Open("tempdb", out ts);
            using (SQLiteConnection c = Open("msdb", out ts))
            {
                Exec(c, "CREATE TABLE IF NOT EXISTS sysjobs (job_id varchar(40), name nvarchar(128) COLLATE NOCASE)");
                Exec(c, "CREATE TABLE IF NOT EXISTS sysjobsteps (job_id varchar(40), step_id int, database_name nvarchar(128), command ntext)");
            }
        }

        public static string PathOf(string db)
        {
            return Path.GetFullPath(Path.Combine(DataDir, db.ToLowerInvariant() + ".sqlite"));
        }

        public static bool Exists(string db)
        {
            return Is(db, "tempdb") || Is(db, "msdb") || File.Exists(PathOf(db));
        }

        public static bool Is(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        // Opens a session's connection to db (creating the file if needed): shared cache and read_uncommitted, so that reads see other
        // sessions' uncommitted rows without blocking (a writer waits in 1 s steps, see Session.Retry); tempdb attached (tschema
        // names its schema); views for sysobjects.
        public static SQLiteConnection Open(string db, out string tschema)
        {
            bool temp = Is(db, "tempdb");
            string uri = temp ? TempdbUri : "file:" + PathOf(db).Replace("%", "%25").Replace("?", "%3F").Replace("#", "%23") + "?cache=shared";
            SQLiteConnection c = new SQLiteConnection("FullUri=" + uri + ";Default Timeout=1;");
            c.Open();
            TSql.RegisterFunctions(c);
            tschema = temp ? "main" : "tempdb";
            Exec(c, "PRAGMA read_uncommitted=1");
            if (!temp) Exec(c, "ATTACH DATABASE '" + TempdbUri + "' AS tempdb");
            Exec(c, "CREATE TEMP VIEW sysobjects AS SELECT name COLLATE NOCASE AS name, 'U' COLLATE NOCASE AS xtype, rootpage AS id"
                + " FROM main.sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite!_%' ESCAPE '!' AND name NOT LIKE '!_!_%' ESCAPE '!'");
            // Temp tables are stored as "#x~<spid>"; they are listed under their own names.
            Exec(c, "CREATE TEMP VIEW tempdb_sysobjects AS SELECT (CASE WHEN instr(name, '~') > 0 THEN substr(name, 1, instr(name, '~') - 1) ELSE name END)"
                + " COLLATE NOCASE AS name, 'U' COLLATE NOCASE AS xtype, rootpage AS id FROM " + tschema + ".sqlite_master WHERE type='table'");
            return c;
        }

        public static void Exec(SQLiteConnection c, string sql)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(sql, c)) cmd.ExecuteNonQuery();
        }

        // Splits a script into batches on lines that are just GO.
        private static List<string> Batches(string text)
        {
            List<string> batches = new List<string>();
            StringBuilder sb = new StringBuilder();
            foreach (string line in text.Split('\n'))
            {
                if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase)) { batches.Add(sb.ToString()); sb.Length = 0; }
                else sb.Append(line).Append('\n');
            }
            batches.Add(sb.ToString());
            batches.RemoveAll(b => b.Trim().Length == 0);
            return batches;
        }

        // Runs a script into db (creating it if needed) when the server starts, or a job step's command; errors go to stderr.
        // Returns false when a batch failed (a script goes on with its next batch, a job step stops).
        public static bool Run(string db, string text, string what, bool stopOnError)
        {
            bool ok = true;
            Session s = new Session(db);
            try
            {
                foreach (string b in Batches(text))
                {
                    if (s.RunQuiet(b, what)) continue;
                    ok = false;
                    if (stopOnError) break;
                }
            }
            finally { s.Close(); }
            return ok;
        }

        // sp_start_job: runs the job's steps (msdb sysjobs/sysjobsteps) in step order on a background thread and returns at once.
        public static void StartJob(string name)
        {
            List<string[]> steps = new List<string[]>();
            bool found;
            string ts;
            using (SQLiteConnection c = Open("msdb", out ts))
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT count(*) FROM sysjobs WHERE name = @n", c))
            {
                cmd.Parameters.AddWithValue("@n", name);
                found = Convert.ToInt64(cmd.ExecuteScalar()) > 0;
                cmd.CommandText = "SELECT s.database_name, s.command FROM sysjobs j JOIN sysjobsteps s ON s.job_id = j.job_id WHERE j.name = @n ORDER BY s.step_id";
                using (SQLiteDataReader r = cmd.ExecuteReader())
                    while (r.Read()) steps.Add(new string[] { Convert.ToString(r.GetValue(0)), Convert.ToString(r.GetValue(1)) });
            }
            if (!found) throw new TdsError(14262, string.Format("The specified @job_name ('{0}') does not exist.", name));
            Thread t = new Thread(() =>
            {
                foreach (string[] step in steps)
                {
                    if (!Exists(step[0])) { Console.Error.WriteLine("job '{0}': database '{1}' does not exist", name, step[0]); return; }
                    if (!Run(step[0], step[1], "job '" + name + "'", true)) return;
                }
            });
            t.IsBackground = true;
            t.Start();
        }
    }
}
