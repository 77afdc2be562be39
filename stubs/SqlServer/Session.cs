// Part of the SQL Server stand-in (not the real thing): one session, either a client's TDS connection or a script/job step run inside.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStub
{
    internal sealed class Session
    {
        private sealed class Cancelled : Exception { }

        private static int lastSpid = 50;
        private static long lastTran;
        private static readonly Dictionary<string, int> globalOwners = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);   // ## table -> spid of the session that created it

        private readonly TcpClient client;
        private readonly NetworkStream net;       // null for a session inside the server
        private readonly int spid;
        private int packetSize = 4096;
        private string loginDb, db;
        private SQLiteConnection conn;
        private string tschema;                   // the schema name of tempdb on conn
        private byte[] tran;                      // descriptor of the open transaction
        private readonly List<string> globals = new List<string>();   // ## tables this session created
        private TdsWriter w = new TdsWriter();
        private bool attention, failed;
        private string source;                    // what a session inside the server is running, for its error lines

        public Session(TcpClient client)
        {
            this.client = client;
            client.NoDelay = true;
            net = client.GetStream();
            spid = Interlocked.Increment(ref lastSpid);
        }

        public Session(string db)
        {
            spid = Interlocked.Increment(ref lastSpid);
            loginDb = this.db = db;
            conn = Catalog.Open(db, out tschema);
        }

        // ---------------------------------------------------------------- the connection

        public void Run()
        {
            try
            {
                int type, status;
                byte[] msg = Tds.ReadMessage(net, out type, out status);
                if (msg != null && type == 0x12)
                {
                    Prelogin();
                    msg = Tds.ReadMessage(net, out type, out status);
                }
                if (msg == null || type != 0x10) return;
                bool ok = Login(msg);
                Flush();
                if (!ok) return;
                for (; ; )
                {
                    msg = Tds.ReadMessage(net, out type, out status);
                    if (msg == null) return;
                    attention = failed = false;
                    try
                    {
                        if (type == 6) throw new Cancelled();
                        if ((status & 0x08) != 0) Reset();
                        if (type == 3) Rpc(msg);
                        else
                        {
                            try
                            {
                                // Only SQL batches and transaction manager requests run here, with
                                // RPCs handled above; any other message type gets error 8009, bulk
                                // load included, which SQL Server accepts.
                                if (type == 1) Batch(msg);
                                else if (type == 14) TranRequest(msg);
                                else throw new TdsError(8009, "This server does not handle TDS message type " + type + ".");
                            }
                            catch (Exception e) when (IsError(e)) { SendError(AsError(e), 0xFD); }
                            w.Done(0xFD, failed ? 2 : 0, 0, 0);
                        }
                    }
                    catch (Cancelled)
                    {
                        w = new TdsWriter();
                        w.Done(0xFD, 0x20, 0, 0);
                    }
                    Flush();
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e) { Console.Error.WriteLine("session {0}: {1}", spid, e); }
            finally { Close(); }
        }

        private void Flush()
        {
            if (net != null) Tds.Send(net, 4, w.Ms.ToArray(), packetSize, spid);
            w = new TdsWriter();
        }

        private void Prelogin()
        {
            // VERSION, ENCRYPTION (2 = not supported), INSTOPT, MARS (off), terminator
            byte[] opts = { 0, 1, 2, 4 };
            // The reply is fixed and never offers encryption, while SQL Server reports its real
            // version and can encrypt.
            byte[][] data = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            int off = opts.Length * 5 + 1;
            for (int i = 0; i < opts.Length; i++)
            {
                w.Byte(opts[i]);
                w.Byte(off >> 8); w.Byte(off);
                w.Byte(0); w.Byte(data[i].Length);
                off += data[i].Length;
            }
            w.Byte(0xFF);
            foreach (byte[] d in data) w.Bytes(d);
            Flush();
        }

        private bool Login(byte[] m)
        {
            Func<int, string> str = o => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, o), BitConverter.ToUInt16(m, o + 2) * 2);
            int size = BitConverter.ToInt32(m, 8);
            string user = str(40), database = str(68);
            byte[] pw = new byte[BitConverter.ToUInt16(m, 46) * 2];
            for (int i = 0; i < pw.Length; i++)
            {
                int b = m[BitConverter.ToUInt16(m, 44) + i] ^ 0xA5;
                pw[i] = (byte)(((b << 4) | (b >> 4)) & 0xFF);
            }
            string expected;
            // Only SQL logins from Catalog.Logins are checked, with names matched
            // case-insensitively and passwords exactly; a Windows (integrated) login, which SQL
            // Server accepts, is not handled.
            if (!Catalog.Logins.TryGetValue(user, out expected) || expected != Encoding.Unicode.GetString(pw))
            {
                w.Error(0xAA, 18456, 14, string.Format("Login failed for user '{0}'.", user), "");
                w.Done(0xFD, 2, 0, 0);
                return false;
            }
            // With no database asked for, this stub always opens master, and that succeeds only if
            // a master.sqlite file sits in the data folder; SQL Server uses the login's default
            // database, and master always exists there.
            if (database.Length == 0) database = "master";
            if (!Catalog.Exists(database))
            {
                w.Error(0xAA, 4060, 11, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", database), "");
                w.Done(0xFD, 2, 0, 0);
                return false;
            }
            conn = Catalog.Open(database, out tschema);
            loginDb = db = database;
            if (size >= 512 && size <= 32767) packetSize = size;
            w.EnvChange(1, db, "master");
            w.EnvChange(7, Tds.Collation, new byte[0]);
            const string prog = "Microsoft SQL Server";
            w.Byte(0xAD);
            w.UShort(1 + 4 + 1 + prog.Length * 2 + 4);
            w.Byte(1);
            w.Bytes(new byte[] { 0x74, 0, 0, 4 });
            w.BVarChar(prog);
            w.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
            w.EnvChange(4, packetSize.ToString(), "4096");
            w.Done(0xFD, 0, 0, 0);
            return true;
        }

        // A pooled connection taken again: roll back, drop the temp tables, back to the login database.
        private void Reset()
        {
            EndSession();
            if (!Catalog.Is(db, loginDb)) Use(loginDb);
        }

        private void EndSession()
        {
            if (tran != null)
            {
                try { Catalog.Exec(conn, "ROLLBACK"); } catch (SQLiteException) { }
                tran = null;
            }
            List<string> drop = new List<string>();
            // A ## table is dropped as soon as the session that created it ends or is reset, even
            // while others use it; SQL Server drops it only after the other sessions stop
            // referencing it.
            lock (globalOwners)
                foreach (string g in globals)
                {
                    int owner;   // a ## table another session dropped and created again is that session's now
                    if (globalOwners.TryGetValue(g, out owner) && owner == spid)
                    {
                        globalOwners.Remove(g);
                        drop.Add(g);
                    }
                }
            globals.Clear();
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT name FROM " + tschema + ".sqlite_master WHERE type='table' AND substr(name, -@n) = @s", conn))
            {
                string suffix = "~" + spid;
                cmd.Parameters.AddWithValue("@n", (long)suffix.Length);
                cmd.Parameters.AddWithValue("@s", suffix);
                Retry(() => { using (SQLiteDataReader r = cmd.ExecuteReader()) while (r.Read()) drop.Add(r.GetString(0)); });
            }
            foreach (string t in drop)
            {
                try { Retry(() => Catalog.Exec(conn, "DROP TABLE IF EXISTS " + tschema + ".\"" + t.Replace("\"", "\"\"") + "\"")); }
                catch (Exception) { }
            }
        }

        public void Close()
        {
            try { if (conn != null) EndSession(); }
            catch (Exception) { }
            if (conn != null) conn.Dispose();
            conn = null;
            if (client != null) client.Close();
        }

        // A new message waiting while a request runs can only be an attention (cancel).
        private void CheckAttention()
        {
            if (net == null || !client.Client.Poll(0, SelectMode.SelectRead)) return;
            if (client.Available == 0) throw new IOException("connection closed");
            int type, status;
            byte[] m = Tds.ReadMessage(net, out type, out status);
            if (m == null) throw new IOException("connection closed");
            if (type == 6) attention = true;
            if (attention) throw new Cancelled();
        }

        // ---------------------------------------------------------------- requests

        private void Batch(byte[] m)
        {
            TdsReader r = new TdsReader(m);
            r.SkipAllHeaders();
            RunBatch(Encoding.Unicode.GetString(m, r.Pos, m.Length - r.Pos), new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), false);
        }

        // Runs a script batch or job step; errors go to stderr. Returns false when the batch failed.
        public bool RunQuiet(string sql, string what)
        {
            source = what;
            failed = false;
            try { RunBatch(sql, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), false); }
            catch (Exception e) when (IsError(e)) { SendError(AsError(e), 0xFD); }
            w = new TdsWriter();
            return !failed;
        }

        private void Rpc(byte[] m)
        {
            TdsReader r = new TdsReader(m);
            r.SkipAllHeaders();
            while (!r.End)
            {
                int nameLen = r.UShort();
                // Of the procedure ids SQL Server knows, only sp_executesql's is kept. Any other
                // id leaves the name empty, so the call fails as an unknown procedure, where SQL
                // Server would run sp_prepare, sp_execute and the like.
                string name = nameLen == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "") : r.Ucs2(nameLen);
                r.UShort();
                List<KeyValuePair<string, object>> args = new List<KeyValuePair<string, object>>();
                int status = 0;
                try
                {
                    while (!r.End && r.Buf[r.Pos] != 0x80 && r.Buf[r.Pos] != 0xFF)
                    {
                        string pn = r.BVarChar();
                        r.Byte();
                        args.Add(new KeyValuePair<string, object>(pn.Length == 0 ? null : pn, r.TypedValue()));
                    }
                    name = name.Substring(name.LastIndexOf('.') + 1).Trim('[', ']');
                    if (Catalog.Is(name, "sp_executesql"))
                    {
                        Dictionary<string, object> vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 2; i < args.Count; i++) vars[args[i].Key] = args[i].Value;
                        RunBatch(Convert.ToString(args[0].Value), vars, true);
                    }
                    else status = ExecProc(name, args);
                }
                catch (Exception e) when (IsError(e)) { SendError(AsError(e), 0xFF); }
                if (!r.End) r.Byte();
                // Only the return status goes back; unlike SQL Server, no values come back for
                // OUTPUT parameters.
                w.Byte(0x79);
                w.Int(status);
                w.Done(0xFE, (failed ? 2 : 0) | (r.End ? 0 : 1), 0xE0, 0);
            }
        }

        private void TranRequest(byte[] m)
        {
            TdsReader r = new TdsReader(m);
            r.SkipAllHeaders();
            int req = r.UShort();
            // Begin, commit and rollback are served; savepoint and distributed transaction
            // requests, which SQL Server handles, get error 8009.
            if (req == 5) Begin();
            else if (req == 7 || req == 8)
            {
                r.BVarChar();
                bool again = (r.Byte() & 1) != 0;
                if (req == 7) Commit(); else Rollback();
                if (again) Begin();
            }
            else throw new TdsError(8009, "This server does not handle transaction manager request " + req + ".");
        }

        // ---------------------------------------------------------------- statements

        private void SendError(TdsError e, int doneToken)
        {
            failed = true;
            if (net == null) Console.Error.WriteLine("{0} ({1}): error {2}: {3}", source, db, e.Number, e.Message);
            w.Error(0xAA, e.Number, e.Class, e.Message, "");
            w.Done(doneToken, 3, 0, 0);
        }

        // Runs a batch's statements; inProc: inside an RPC (DONEINPROC). Returns the RETURN status, or null when none ran or on error.
        private int? RunBatch(string sql, Dictionary<string, object> vars, bool inProc)
        {
            List<TSqlStatement> list;
            try { list = TSql.Parse(sql, MapName); }
            catch (TdsError) { throw; }
            catch (Exception e) { throw new TdsError(102, e.Message); }
            int done = inProc ? 0xFF : 0xFD;
            bool skip = false;
            foreach (TSqlStatement s in list)
            {
                CheckAttention();
                if (skip) { skip = false; continue; }
                try
                {
                    switch (s.Kind)
                    {
                        case "sql":
                            if (s.IsQuery) Query(s.Sql, vars, done); else NonQuery(s.Sql, vars, done);
                            break;
                        case "exec":
                            List<KeyValuePair<string, object>> args = new List<KeyValuePair<string, object>>();
                            if (s.Args != null && s.Args.Count > 0)
                            {
                                string[] exprs = new string[s.Args.Count];
                                for (int i = 0; i < exprs.Length; i++) exprs[i] = s.Args[i].Value;
                                object[] vals = Eval(string.Join(", ", exprs), vars);
                                for (int i = 0; i < exprs.Length; i++) args.Add(new KeyValuePair<string, object>(s.Args[i].Key, vals[i]));
                            }
                            int st = ExecProc(s.Name, args);
                            if (failed) return null;
                            w.Byte(0x79);
                            w.Int(st);
                            w.Done(done, 1, 0xE0, 0);
                            break;
                        case "createproc":
                            CreateProc(s);
                            w.Done(done, 1, 0, 0);
                            break;
                        case "begintran": Begin(); w.Done(done, 1, 0, 0); break;
                        case "commit": Commit(); w.Done(done, 1, 0, 0); break;
                        case "rollback": Rollback(); w.Done(done, 1, 0, 0); break;
                        case "use": Use(s.Sql); w.Done(done, 1, 0, 0); break;
                        case "if": skip = Convert.ToInt64(Eval("CASE WHEN " + s.Sql + " THEN 1 ELSE 0 END", vars)[0]) == 0; break;
                        case "return":
                            if (s.Sql == null) return 0;
                            object rv = Tds.Convert(Eval(s.Sql, vars)[0], "int");
                            return rv is DBNull ? 0 : (int)(long)rv;
                    }
                }
                catch (Exception e) when (IsError(e)) { SendError(AsError(e), done); return null; }
            }
            return null;
        }

        // Errors that go back to the client; a cancel or a lost connection ends the request instead.
        private static bool IsError(Exception e)
        {
            return !(e is Cancelled) && !(e is IOException) && !(e is SocketException);
        }

        private static TdsError AsError(Exception e)
        {
            if (e is TdsError) return (TdsError)e;
            if (!(e is SQLiteException)) return new TdsError(50000, e.Message);
            string msg = e.Message;
            int nl = msg.LastIndexOf('\n');
            if (nl >= 0) msg = msg.Substring(nl + 1).Trim();
            if (msg.StartsWith("no such table: ")) return new TdsError(208, string.Format("Invalid object name '{0}'.", msg.Substring(15)));
            if (msg.StartsWith("no such column: ")) return new TdsError(207, string.Format("Invalid column name '{0}'.", msg.Substring(16)));
            if (msg.StartsWith("table ") && msg.EndsWith(" already exists"))
                return new TdsError(2714, string.Format("There is already an object named '{0}' in the database.", msg.Substring(6, msg.Length - 21).Trim('"')));
            // Errors outside these few mapped SQLite messages come back as number 50000 with the
            // underlying text, not the number SQL Server would give.
            return new TdsError(50000, msg);
        }

        // The SQLite table name for a table name as the T-SQL wrote it (see TSql.Parse).
        private string MapName(string name)
        {
            string l = name.ToLowerInvariant();
            // sysobjects here lists tables only, each with xtype 'U', so the procedures, views and
            // other objects that SQL Server lists there are missing.
            if (l == "sysobjects") return Catalog.Is(db, "tempdb") ? "tempdb_sysobjects" : "sysobjects";
            if (l.StartsWith("tempdb..") || l.StartsWith("tempdb.dbo."))
            {
                name = name.Substring(name.LastIndexOf('.') + 1);
                if (name.ToLowerInvariant() == "sysobjects") return "tempdb_sysobjects";
                if (!name.StartsWith("#")) return tschema + ".\"" + name.Replace("\"", "\"\"") + "\"";
            }
            else if (l.StartsWith("msdb..") || l.StartsWith("msdb.dbo.")) return name.Substring(name.LastIndexOf('.') + 1);
            if (name.StartsWith("##")) return tschema + ".\"" + name.Replace("\"", "\"\"") + "\"";
            if (name.StartsWith("#")) return tschema + ".\"" + name.Replace("\"", "\"\"") + "~" + spid + "\"";
            return name;
        }

        // A command with the variables the SQL text uses bound by name (case-insensitively).
        private SQLiteCommand Command(string sql, Dictionary<string, object> vars)
        {
            SQLiteCommand cmd = new SQLiteCommand(sql, conn);
            HashSet<string> seen = new HashSet<string>();
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'' || c == '"')
                {
                    int j = sql.IndexOf(c, i + 1);
                    i = j < 0 ? sql.Length : j;
                }
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    int j = sql.IndexOf('\n', i);
                    i = j < 0 ? sql.Length : j;
                }
                else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    int j = sql.IndexOf("*/", i + 2);
                    i = j < 0 ? sql.Length : j + 1;
                }
                else if (c == '@')
                {
                    int j = i + 1;
                    bool sys = j < sql.Length && sql[j] == '@';
                    while (j < sql.Length && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_' || sql[j] == '@' || sql[j] == '#' || sql[j] == '$')) j++;
                    string name = sql.Substring(i, j - i);
                    i = j - 1;
                    if (sys || !seen.Add(name)) continue;
                    object v;
                    if (!vars.TryGetValue(name, out v)) throw new TdsError(137, string.Format("Must declare the scalar variable \"{0}\".", name), 15);
                    cmd.Parameters.AddWithValue(name, Tds.ToSqlite(v));
                }
            }
            return cmd;
        }

        // Runs a, waiting while another session holds the database (SQLite busy/locked) until the client cancels.
        private void Retry(Action a)
        {
            DateTime start = DateTime.UtcNow;
            for (; ; )
            {
                try { a(); return; }
                catch (SQLiteException e)
                {
                    int code = (int)e.ResultCode & 0xFF;
                    if (code != 5 && code != 6) throw;
                    CheckAttention();
                    // This stub gives up after 600 seconds with error 1222; SQL Server, with its
                    // default LOCK_TIMEOUT of -1, waits for a lock as long as it takes.
                    if ((DateTime.UtcNow - start).TotalSeconds > 600) throw new TdsError(1222, "Lock request time out period exceeded.");
                    Thread.Sleep(20);
                }
            }
        }

        private object[] Eval(string exprs, Dictionary<string, object> vars)
        {
            object[] vals = null;
            using (SQLiteCommand cmd = Command("SELECT " + exprs, vars))
                Retry(() =>
                {
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        r.Read();
                        vals = new object[r.FieldCount];
                        for (int i = 0; i < vals.Length; i++) vals[i] = Raw(r, i);
                    }
                });
            return vals;
        }

        private static object Raw(SQLiteDataReader r, int i)
        {
            switch (r.GetFieldAffinity(i))
            {
                case TypeAffinity.Int64: return r.GetInt64(i);
                case TypeAffinity.Double: return r.GetDouble(i);
                case TypeAffinity.Text: return r.GetString(i);
                case TypeAffinity.Blob:
                    byte[] b = new byte[r.GetBytes(i, 0, null, 0, 0)];
                    if (b.Length > 0) r.GetBytes(i, 0, b, 0, b.Length);
                    return b;
                default: return DBNull.Value;
            }
        }

        private void Query(string sql, Dictionary<string, object> vars, int done)
        {
            List<object[]> rows = new List<object[]>();
            string[] names = null;
            ColType[] types = null;
            using (SQLiteCommand cmd = Command(sql, vars))
                Retry(() =>
                {
                    rows.Clear();
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        names = new string[r.FieldCount];
                        types = new ColType[r.FieldCount];
                        for (int i = 0; i < names.Length; i++)
                        {
                            names[i] = r.GetName(i);
                            types[i] = ColType.FromDeclared(r.GetDataTypeName(i));
                        }
                        while (r.Read())
                        {
                            object[] row = new object[names.Length];
                            for (int i = 0; i < row.Length; i++) row[i] = Raw(r, i);
                            rows.Add(row);
                            if ((rows.Count & 1023) == 0) CheckAttention();
                        }
                    }
                });
            w.Byte(0x81);
            w.UShort(names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                if (types[i] == null) types[i] = ColType.FromValues(rows, i);
                types[i].Fit(rows, i);
                w.Int(0);
                w.UShort(0x09);
                types[i].WriteInfo(w);
                w.BVarChar(IsName(names[i]) ? names[i] : "");
            }
            foreach (object[] row in rows)
            {
                w.Byte(0xD1);
                for (int i = 0; i < row.Length; i++) types[i].WriteValue(w, row[i]);
            }
            w.Done(done, 0x11, 0xC1, rows.Count);
        }

        // SQLite names an unnamed expression by its text (count(*), '', 1); SQL Server leaves it unnamed.
        private static bool IsName(string n)
        {
            if (n.Length == 0 || char.IsDigit(n[0])) return false;
            foreach (char c in n) if (!char.IsLetterOrDigit(c) && c != '_' && c != '#' && c != '@' && c != '$' && c != ' ') return false;
            return true;
        }

        private void NonQuery(string sql, Dictionary<string, object> vars, int done)
        {
            int n = 0;
            using (SQLiteCommand cmd = Command(sql, vars)) Retry(() => n = cmd.ExecuteNonQuery());
            string t = sql.TrimStart();
            string kw = t.Split(' ', '\t', '\r', '\n', '(')[0].ToLowerInvariant();
            int curCmd = kw == "insert" || kw == "replace" ? 0xC3 : kw == "update" ? 0xC5 : kw == "delete" ? 0xC4 : 0;
            if (kw == "create" && t.IndexOf(tschema + ".\"##", StringComparison.OrdinalIgnoreCase) > 0)
            {
                int a = t.IndexOf(tschema + ".\"##", StringComparison.OrdinalIgnoreCase) + tschema.Length + 2;
                globals.Add(t.Substring(a, t.IndexOf('"', a) - a));
                lock (globalOwners) globalOwners[globals[globals.Count - 1]] = spid;
            }
            w.Done(done, curCmd != 0 ? 0x11 : 1, curCmd, curCmd != 0 ? n : 0);
        }

        // ---------------------------------------------------------------- transactions, databases, procedures

        private void Begin()
        {
            // Nesting is refused here, while SQL Server allows a BEGIN TRANSACTION inside another
            // and only raises @@TRANCOUNT.
            if (tran != null) throw new TdsError(3988, "New transaction is not allowed because there is already a transaction in the session.");
            Retry(() => Catalog.Exec(conn, "BEGIN"));
            tran = BitConverter.GetBytes(Interlocked.Increment(ref lastTran));
            w.EnvChange(8, tran, new byte[0]);
        }

        private void Commit()
        {
            if (tran == null) throw new TdsError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            Retry(() => Catalog.Exec(conn, "COMMIT"));
            w.EnvChange(9, new byte[0], tran);
            tran = null;
        }

        private void Rollback()
        {
            if (tran == null) throw new TdsError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            Retry(() => Catalog.Exec(conn, "ROLLBACK"));
            w.EnvChange(10, new byte[0], tran);
            tran = null;
        }

        private void Use(string name)
        {
            if (!Catalog.Exists(name)) throw new TdsError(911, string.Format("Database '{0}' does not exist. Make sure that the name is entered correctly.", name));
            // SQL Server lets USE run inside a transaction; this stub refuses, because switching
            // closes the SQLite connection that holds the transaction.
            if (tran != null) throw new TdsError(3988, "USE is not allowed inside a transaction here.");
            conn.Dispose();
            conn = Catalog.Open(name, out tschema);
            w.EnvChange(1, name, db);
            db = name;
        }

        // CREATE PROCEDURE: kept in the database's __procs table (params one "@name type" a line).
        private void CreateProc(TSqlStatement s)
        {
            StringBuilder ps = new StringBuilder();
            if (s.ProcParams != null) foreach (KeyValuePair<string, string> p in s.ProcParams) ps.Append(p.Key).Append(' ').Append(p.Value).Append('\n');
            Retry(() => Catalog.Exec(conn, "CREATE TABLE IF NOT EXISTS __procs (name TEXT PRIMARY KEY COLLATE NOCASE, params TEXT, body TEXT)"));
            using (SQLiteCommand cmd = new SQLiteCommand("INSERT INTO __procs (name, params, body) VALUES (@n, @p, @b)", conn))
            {
                cmd.Parameters.AddWithValue("@n", s.Name);
                cmd.Parameters.AddWithValue("@p", ps.ToString());
                cmd.Parameters.AddWithValue("@b", s.Body);
                try { Retry(() => cmd.ExecuteNonQuery()); }
                catch (SQLiteException e) when (((int)e.ResultCode & 0xFF) == 19)
                {
                    throw new TdsError(2714, string.Format("There is already an object named '{0}' in the database.", s.Name));
                }
            }
        }

        // Runs a stored procedure (or sp_start_job) with named or positional (null name) arguments; returns its RETURN status.
        private int ExecProc(string name, List<KeyValuePair<string, object>> args)
        {
            if (Catalog.Is(name, "sp_start_job"))
            {
                object job = null;
                // Only @job_name or the first positional argument names the job. An @job_id
                // argument, which SQL Server also accepts, is ignored, and the call then fails
                // because job '' does not exist.
                foreach (KeyValuePair<string, object> a in args) if (a.Key == null || Catalog.Is(a.Key, "@job_name")) { job = a.Value; break; }
                Catalog.StartJob(Convert.ToString(job));
                return 0;
            }
            string ps = null, body = null;
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT params, body FROM __procs WHERE name = @n", conn))
            {
                cmd.Parameters.AddWithValue("@n", name);
                try
                {
                    Retry(() =>
                    {
                        using (SQLiteDataReader r = cmd.ExecuteReader())
                            if (r.Read()) { ps = r.GetString(0); body = r.GetString(1); }
                    });
                }
                catch (SQLiteException) { }
            }
            if (body == null) throw new TdsError(2812, string.Format("Could not find stored procedure '{0}'.", name));
            List<string> declared = new List<string>();
            Dictionary<string, object> vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in ps.Split('\n'))
            {
                if (line.Length == 0) continue;
                string p = line.Split(' ')[0];
                declared.Add(p);
                // Parameters left out stay NULL and no default values are applied, whereas SQL
                // Server raises error 201 for a missing parameter that has no default.
                vars[p] = DBNull.Value;
            }
            for (int i = 0; i < args.Count; i++)
            {
                string p = args[i].Key;
                if (p == null)
                {
                    if (i >= declared.Count) throw new TdsError(8144, string.Format("Procedure or function {0} has too many arguments specified.", name));
                    p = declared[i];
                }
                else if (!vars.ContainsKey(p)) throw new TdsError(8145, string.Format("{0} is not a parameter for procedure {1}.", p, name));
                vars[p] = args[i].Value;
            }
            int? status = RunBatch(body, vars, true);
            return status ?? 0;
        }
    }
}
