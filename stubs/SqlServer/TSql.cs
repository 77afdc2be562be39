// Stand-in for SQL Server's T-SQL dialect: splits a T-SQL batch into statements and rewrites each one to SQLite SQL
// (the subset the service sends), plus the SQLite functions the rewritten SQL calls.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStub
{
    internal sealed class TSqlStatement
    {
        public string Kind;   // "sql" | "exec" | "createproc" | "begintran" | "commit" | "rollback" | "return" | "use" | "if" | "noop"
        public string Sql;    // sql: SQLite text (params stay as @name); return: SQLite expression for the status, or null; use: the db name;
                              // if: the SQLite condition that decides whether the next statement runs
        public bool IsQuery;  // sql: true when it yields rows (a SELECT, incl. WITH/UNION)
        public string Name;   // exec / createproc: procedure name without schema/db prefix
        public List<KeyValuePair<string, string>> Args;       // exec: (parameter name with @, or null when positional; SQLite expression text of the value)
        public List<KeyValuePair<string, string>> ProcParams; // createproc: (@name, T-SQL type text) in order
        public string Body;   // createproc: the body's T-SQL text
    }

    internal static class TSql
    {
        // K: 'i' name, 'q' [quoted] name, 's' string, 'n' number, 'x' 0x literal, 'p' @param, 'o' operator, 'r' raw SQLite text, 'g' ( ) group G.
        sealed class N
        {
            public char K; public string T; public int Pos, End; public List<N> G;
            public string L { get { return K == 'i' ? T.ToLowerInvariant() : null; } }
        }

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly HashSet<string> Starts = new HashSet<string> { "select", "insert", "update", "delete", "create", "alter", "drop", "exec", "execute",
            "begin", "commit", "rollback", "return", "use", "set", "truncate", "declare", "print", "if", "while", "end", "grant", "merge", "with", "dbcc" };
        static readonly HashSet<string> Kw = new HashSet<string> { "select", "from", "where", "and", "or", "not", "as", "on", "join", "inner", "left", "right",
            "outer", "full", "cross", "group", "order", "by", "having", "union", "all", "distinct", "top", "set", "values", "into", "when", "then", "else",
            "end", "case", "like", "in", "is", "between", "exists", "asc", "desc", "with", "limit", "escape", "collate", "return", "except", "intersect" };
        static readonly HashSet<string> Hints = new HashSet<string> { "nolock", "readuncommitted", "rowlock", "updlock", "holdlock", "readpast",
            "tablock", "tablockx", "paglock", "xlock", "nowait", "readcommitted", "serializable", "repeatableread" };
        static readonly HashSet<string> TableCons = new HashSet<string> { "constraint", "primary", "unique", "foreign", "check", "index" };
        const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";

        static char At(string s, int i) { return i < s.Length ? s[i] : '\0'; }

        static List<N> Tokenize(string s)
        {
            var r = new List<N>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int b = i;
                char k = 'o';
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && At(s, i + 1) == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
                if (c == '/' && At(s, i + 1) == '*')
                {
                    int d = 0;
                    do
                    {
                        if (s[i] == '/' && At(s, i + 1) == '*') { d++; i += 2; }
                        else if (s[i] == '*' && At(s, i + 1) == '/') { d--; i += 2; }
                        else i++;
                    } while (d > 0 && i < s.Length);
                    continue;
                }
                string t;
                if (c == '\'' || ((c == 'N' || c == 'n') && At(s, i + 1) == '\''))
                {
                    if (c != '\'') b = ++i;
                    for (i++; i < s.Length && !(s[i] == '\'' && At(s, i + 1) != '\''); ) i += s[i] == '\'' ? 2 : 1;
                    i = Math.Min(i + 1, s.Length);
                    k = 's'; t = s.Substring(b, i - b);
                }
                else if (c == '[' || c == '"')
                {
                    char e = c == '[' ? ']' : '"';
                    var sb = new StringBuilder();
                    for (i++; i < s.Length; i++)
                    {
                        if (s[i] == e) { if (At(s, i + 1) != e) break; i++; }
                        sb.Append(s[i]);
                    }
                    i = Math.Min(i + 1, s.Length); k = 'q'; t = sb.ToString();
                }
                else if (c == '0' && (At(s, i + 1) == 'x' || At(s, i + 1) == 'X'))
                {
                    for (i += 2; i < s.Length && Uri.IsHexDigit(s[i]); ) i++;
                    k = 'x'; t = s.Substring(b + 2, i - b - 2);
                }
                else if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(s, i + 1))))
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if ((At(s, i) == 'e' || At(s, i) == 'E') && (char.IsDigit(At(s, i + 1)) || ((At(s, i + 1) == '-' || At(s, i + 1) == '+') && char.IsDigit(At(s, i + 2)))))
                        for (i += 2; i < s.Length && char.IsDigit(s[i]); ) i++;
                    k = 'n'; t = s.Substring(b, i - b);
                }
                else if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
                {
                    for (i++; i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$' || s[i] == '@'); ) i++;
                    k = c == '@' ? 'p' : 'i'; t = s.Substring(b, i - b);
                }
                else
                {
                    string two = s.Substring(i, Math.Min(2, s.Length - i));
                    i += two == "<>" || two == "<=" || two == ">=" || two == "!=" || two == "!<" || two == "!>" ? 2 : 1;
                    t = s.Substring(b, i - b);
                }
                r.Add(new N { K = k, T = t, Pos = b, End = i });
            }
            return r;
        }

        // Splits a T-SQL batch into statements and rewrites each to SQLite.
        public static List<TSqlStatement> Parse(string batch, Func<string, string> mapName)
        {
            var toks = Tokenize(batch);
            var res = new List<TSqlStatement>();
            int start = 0, depth = 0, cases = 0;
            for (int i = 0; i <= toks.Count; i++)
            {
                N t = i < toks.Count ? toks[i] : null;
                string l = t == null ? null : t.L;
                bool proc = i > start + 1 && (toks[start].L == "create" || toks[start].L == "alter") && (toks[start + 1].L == "proc" || toks[start + 1].L == "procedure");
                if (t != null && t.T == "(") depth++;
                else if (t != null && t.T == ")") depth--;
                else if (l == "case") cases++;
                else if (l == "end" && cases > 0) { cases--; l = null; }
                bool semi = t != null && t.T == ";" && depth == 0 && !proc;
                if (t == null || semi || (i > start && depth == 0 && !proc && l != null && Starts.Contains(l) && StartsHere(toks, start, i, l)))
                {
                    if (i > start) Statement(res, toks.GetRange(start, i - start), batch, mapName, start == 0);
                    start = semi ? i + 1 : i;
                }
            }
            return res;
        }

        static bool StartsHere(List<N> toks, int start, int i, string l)
        {
            string first = toks[start].L, prev = toks[i - 1].L;
            if (l == "with") return false;
            if (l == "select") return prev != "union" && prev != "all" && prev != "except" && prev != "intersect" && !(first == "insert" && !Has(toks, start, i, "values") && !Has(toks, start, i, "select"))
                && !((first == "with" || first == "create") && !Has(toks, start, i, "select"));
            if (l == "set") return !(first == "update" && !Has(toks, start, i, "set"));
            if (l == "drop") return first != "alter";
            return true;
        }

        static bool Has(List<N> toks, int start, int end, string word)
        {
            int d = 0;
            for (int i = start; i < end; i++)
            {
                if (toks[i].T == "(") d++;
                else if (toks[i].T == ")") d--;
                else if (d == 0 && toks[i].L == word) return true;
            }
            return false;
        }

        static void Statement(List<TSqlStatement> res, List<N> ts, string batch, Func<string, string> map, bool first)
        {
            string a = ts[0].L, b = ts.Count > 1 ? ts[1].L : null;
            // Besides these kinds, SET, PRINT, DBCC, GRANT and END become no-ops below, unlike SQL
            // Server, which applies the option, sends the message or runs the command.
            var st = new TSqlStatement { Kind = a == "commit" || a == "rollback" || a == "return" || a == "use" ? a : "sql" };
            if (a == "exec" || a == "execute" || (first && ts[0].K == 'q') || (first && a != null && !Starts.Contains(a)))
            {
                int i = ts[0].K == 'i' && (a == "exec" || a == "execute") ? 1 : 0;
                if (i + 1 < ts.Count && ts[i].K == 'p' && ts[i + 1].T == "=") i += 2;
                for (; i < ts.Count && (ts[i].K == 'i' || ts[i].K == 'q' || ts[i].T == "."); i++) if (ts[i].T != ".") st.Name = ts[i].T;
                st.Kind = "exec";
                st.Args = new List<KeyValuePair<string, string>>();
                if (i < ts.Count)
                    foreach (var it in Split(Tree(ts.Skip(i))))
                    {
                        bool named = it.Count > 2 && it[0].K == 'p' && it[1].T == "=";
                        var v = it.Skip(named ? 2 : 0).Where(n => n.L != "output" && n.L != "out").ToList();
                        st.Args.Add(new KeyValuePair<string, string>(named ? it[0].T : null, Emit(Rw(v, map))));
                    }
            }
            else if ((a == "create" || a == "alter") && (b == "proc" || b == "procedure"))
            {
                int i = 2;
                for (; i < ts.Count && (ts[i].K == 'i' || ts[i].K == 'q' || ts[i].T == "."); i++) if (ts[i].T != ".") st.Name = ts[i].T;
                st.Kind = "createproc";
                st.ProcParams = new List<KeyValuePair<string, string>>();
                for (int d = 0; i < ts.Count; i++)
                {
                    if (ts[i].T == "(") d++;
                    else if (ts[i].T == ")") d--;
                    else if (d <= 0 && ts[i].L == "as") break;
                    else if (ts[i].K == 'p' && i + 2 < ts.Count)
                    {
                        int k = ts[i + 1].L == "as" ? i + 2 : i + 1;
                        string type = ts[k].T;
                        if (k + 1 < ts.Count && ts[k + 1].T == "(")
                            for (k++; k < ts.Count; k++) { type += ts[k].T; if (ts[k].T == ")") break; }
                        st.ProcParams.Add(new KeyValuePair<string, string>(ts[i].T, type));
                        i = k;
                    }
                }
                int s = i + 1, e = ts.Count - 1;
                while (e > s && ts[e].T == ";") e--;
                if (s < e && ts[s].L == "begin" && ts[s + 1].L != "tran" && ts[s + 1].L != "transaction" && ts[e].L == "end") { s++; e--; }
                st.Body = s <= e ? batch.Substring(ts[s].Pos, ts[e].End - ts[s].Pos) : "";
            }
            else if (a == "begin") st.Kind = b == "tran" || b == "transaction" ? "begintran" : "noop";
            else if (a == "set" || a == "print" || a == "end" || a == "dbcc" || a == "grant") st.Kind = "noop";
            else if (a == "use") st.Sql = ts.Count > 1 ? ts[1].T : "";
            else if (a == "return") st.Sql = ts.Count > 1 ? Emit(Rw(Tree(ts.Skip(1)), map)) : null;
            else if (a == "if") { st.Kind = "if"; st.Sql = Emit(Rw(Tree(ts.Skip(1)), map)); }
            else if (st.Kind == "sql")
            {
                var xs = Tree(ts);
                int ai = xs.FindIndex(n => n.L == "add"), on = xs.FindIndex(n => n.L == "on");
                if (a == "alter" && b == "table" && ai > 0 && ai + 1 < xs.Count)
                {
                    // ADD of a constraint, key or index becomes a no-op, so unlike SQL Server the
                    // constraint is neither created nor checked.
                    if (TableCons.Contains(xs[ai + 1].L ?? "")) st.Kind = "noop";
                    else foreach (var it in Split(xs.Skip(ai + 1).ToList()))
                            res.Add(new TSqlStatement { Kind = "sql", Sql = Emit(Rw(xs.Take(ai).ToList(), map)) + " ADD COLUMN " + Emit(Rw(Column(it), map)) });
                    if (st.Kind == "sql") return;
                }
                else if (a == "create" && xs.Take(5).Any(n => n.L == "index") && on > 0)
                    st.Sql = Emit(xs.Take(on + 1).Where(n => n.L != "clustered" && n.L != "nonclustered").ToList()) + " " + Name(xs, on + 1, map)
                        + Emit(xs.Skip(on).Where(n => n.K == 'g').Take(1).ToList());
                else
                {
                    if (a == "create" && b == "table") xs = CreateTable(xs);
                    // DELETE leaves the AUTOINCREMENT counter as it is, unlike SQL Server's
                    // TRUNCATE TABLE, which resets an identity column to its seed.
                    if (a == "truncate") xs = new List<N> { Id("DELETE"), Id("FROM") }.Concat(xs.Skip(2)).ToList();
                    st.Sql = Emit(Rw(xs, map));
                    st.IsQuery = a == "select" || a == "with" || ts[0].T == "(";
                }
            }
            res.Add(st);
        }

        static List<N> Tree(IEnumerable<N> ts)
        {
            var stack = new Stack<List<N>>();
            var cur = new List<N>();
            foreach (N t in ts)
            {
                if (t.T == "(" && t.K == 'o') { stack.Push(cur); cur = new List<N>(); }
                else if (t.T == ")" && t.K == 'o' && stack.Count > 0) { var g = new N { K = 'g', G = cur }; cur = stack.Pop(); cur.Add(g); }
                else cur.Add(t);
            }
            while (stack.Count > 0) { var g = new N { K = 'g', G = cur }; cur = stack.Pop(); cur.Add(g); }
            return cur;
        }

        static List<List<N>> Split(List<N> xs)
        {
            var r = new List<List<N>> { new List<N>() };
            foreach (N x in xs)
                if (x.T == "," && x.K == 'o') r.Add(new List<N>()); else r[r.Count - 1].Add(x);
            return r;
        }

        static N Raw(string t) { return new N { K = 'r', T = t }; }
        static N Id(string t) { return new N { K = 'i', T = t }; }
        static N Comma() { return new N { K = 'o', T = "," }; }
        static N Grp(List<N> g) { return new N { K = 'g', G = g }; }

        static string Emit(List<N> xs)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < xs.Count; i++)
            {
                N x = xs[i];
                if (i > 0 && x.T != "." && x.T != "," && xs[i - 1].T != "." && !(x.K == 'g' && (xs[i - 1].K == 'r' || (xs[i - 1].K == 'i' && !Kw.Contains(xs[i - 1].L))))) sb.Append(' ');
                sb.Append(x.K == 'g' ? "(" + Emit(x.G) + ")" : x.K == 'q' ? Quote(x.T) : x.K == 'x' ? "X'" + (x.T.Length % 2 == 1 ? "0" : "") + x.T + "'" : x.T);
            }
            return sb.ToString();
        }

        static string Quote(string n) { return "\"" + n.Replace("\"", "\"\"") + "\""; }

        // Reads the (dotted) table name at xs[i] and answers mapName's SQLite text for it.
        static string Name(List<N> xs, int i, Func<string, string> map) { return Name(xs, ref i, map); }
        static string Name(List<N> xs, ref int j, Func<string, string> map)
        {
            var parts = new List<string>();
            while (true)
            {
                if (j < xs.Count && (xs[j].K == 'i' || xs[j].K == 'q')) parts.Add(xs[j++].T); else parts.Add("");
                if (j < xs.Count && xs[j].T == "." && xs[j].K == 'o') j++; else break;
            }
            string n = parts[parts.Count - 1], db = parts[0].ToLowerInvariant();
            return Mapped(parts.Count == 3 && (db == "tempdb" || db == "msdb") ? db + ".." + n : n, map);
        }

        // mapName's answer goes in verbatim; an unchanged name is quoted when it is not a plain identifier.
        static string Mapped(string n, Func<string, string> map)
        {
            string m = map(n);
            return m != n || (m.Length > 0 && m.All(ch => char.IsLetterOrDigit(ch) || ch == '_') && !char.IsDigit(m[0])) ? m : Quote(m);
        }

        // Generic rewrite of one level (recursing into groups).
        static List<N> Rw(List<N> xs, Func<string, string> map)
        {
            var r = new List<N>();
            for (int i = 0; i < xs.Count; i++)
            {
                N x = xs[i], nx = i + 1 < xs.Count ? xs[i + 1] : null;
                string l = x.L, nl = nx == null ? null : nx.L;
                bool call = nx != null && nx.K == 'g' && x.K == 'i';
                // Table hints such as NOLOCK, and WITH (option = value) clauses, are dropped
                // without effect, where SQL Server would apply the locking or option they name.
                if (l == "with" && nx != null && nx.K == 'g' && nx.G.Count > 0 && (Hints.Contains(nx.G[0].L ?? "") || nx.G.Any(n => n.T == "="))) { i++; continue; }
                if (x.K == 'g') { r.Add(Grp(Rw(x.G, map))); continue; }
                if ((x.K == 'i' || x.K == 'q') && x.T.StartsWith("#")) { r.Add(Raw(Mapped(x.T, map))); continue; }
                r.Add(x);
                if (nx != null && (nx.K == 'i' || nx.K == 'q') && (l == "from" || l == "join" || l == "into" || l == "update" || l == "table"
                    || ((l == "delete" || l == "insert") && nl != "from" && nl != "into")))
                {
                    i++;
                    r.Add(Raw(Name(xs, ref i, map)));
                    i--;
                }
                else if (call && (l == "isnull" || l == "substring" || l == "left" || l == "right"))
                    r[r.Count - 1] = Raw(l == "isnull" ? "ifnull" : l == "substring" ? "substr" : "tsql_" + l);
                else if (call && (l == "getdate" || l == "scope_identity")) { r[r.Count - 1] = Raw(l == "getdate" ? Now : "last_insert_rowid()"); i++; }
                else if (call && (l == "convert" || l == "cast"))
                {
                    var g = nx.G;
                    int c = l == "cast" ? g.FindLastIndex(n => n.L == "as") : g.FindIndex(n => n.T == ",");
                    if (c < 0) continue;
                    var type = l == "cast" ? g.Skip(c + 1) : g.Take(c);
                    var args = new List<N> { Raw("'" + string.Concat(type.Select(n => n.K == 'g' ? "(" + Emit(n.G).Replace(" ", "") + ")" : n.T)).ToLowerInvariant() + "'"), Comma() };
                    args.AddRange(l == "cast" ? g.Take(c) : g.Skip(c + 1));
                    r[r.Count - 1] = Raw("tsql_convert");
                    r.Add(Grp(Rw(args, map)));
                    i++;
                }
                else if (x.K == 'p' && (x.T.ToLowerInvariant() == "@@identity" || x.T.ToLowerInvariant() == "@@rowcount"))
                    r[r.Count - 1] = Raw(x.T.ToLowerInvariant() == "@@identity" ? "last_insert_rowid()" : "changes()");
            }
            Selects(r);
            Plus(r);
            Collate(r);
            return r;
        }

        // SELECT [DISTINCT] TOP n ... -> ... LIMIT n; "alias = expr" select-list items -> "expr AS alias".
        static void Selects(List<N> r)
        {
            for (int i = 0; i < r.Count; i++)
            {
                if (r[i].L != "select") continue;
                int j = i + 1;
                if (j < r.Count && (r[j].L == "distinct" || r[j].L == "all")) j++;
                N lim = null;
                if (j + 1 < r.Count && r[j].L == "top") { lim = r[j + 1]; r.RemoveRange(j, 2); }
                int end = j;
                while (end < r.Count && !(r[end].L == "from" || r[end].L == "into" || r[end].L == "where" || r[end].L == "group" || r[end].L == "order"
                    || r[end].L == "having" || r[end].L == "union" || r[end].L == "except" || r[end].L == "intersect")) end++;
                for (int k = end - 1, itemEnd = end; k >= j - 1; k--)
                {
                    if (k >= j && !(r[k].T == "," && r[k].K == 'o')) continue;
                    int s = k + 1;
                    if (itemEnd - s >= 3 && (r[s].K == 'q' || r[s].K == 's' || (r[s].K == 'i' && !Kw.Contains(r[s].L))) && r[s + 1].T == "=" && r[s + 1].K == 'o')
                    {
                        N alias = r[s].K == 's' ? new N { K = 'q', T = r[s].T.Substring(1, r[s].T.Length - 2).Replace("''", "'") } : r[s];
                        r.Insert(itemEnd, alias);
                        r.Insert(itemEnd, Id("AS"));
                        r.RemoveRange(s, 2);
                    }
                    itemEnd = k;
                }
                if (lim == null) continue;
                int e = r.FindIndex(i + 1, n => n.L == "union" || n.L == "except" || n.L == "intersect");
                if (e < 0) e = r.Count;
                r.InsertRange(e, new[] { Id("LIMIT"), lim });
            }
        }

        // a + b chains -> tsql_add(a, b) (string concatenation or numeric addition decided per value); * / % bind tighter.
        static bool Operand(N n) { return n.K != 'o' && !(n.K == 'i' && Kw.Contains(n.L)); }
        static bool Op(N n, string ops) { return n.K == 'o' && ops.Split(' ').Contains(n.T); }

        static int Term(List<N> r, int i)
        {
            while (true)
            {
                while (i < r.Count && Op(r[i], "- +")) i++;
                if (i >= r.Count || !Operand(r[i])) return -1;
                if (r[i].K == 'i' || r[i].K == 'q' || r[i].K == 'r')
                {
                    for (i++; i + 1 < r.Count && Op(r[i], "."); ) i += 2;
                    if (i < r.Count && r[i].K == 'g') i++;
                }
                else i++;
                if (i + 1 >= r.Count || !Op(r[i], "* / %") || Term(r, i + 1) < 0) return i;
                i++;
            }
        }

        static void Plus(List<N> r)
        {
            for (int i = 0; i < r.Count; i++)
            {
                int e = Term(r, i);
                if (e < 0) continue;
                var acc = r.GetRange(i, e - i);
                bool plus = false;
                while (e + 1 < r.Count && Op(r[e], "+ -"))
                {
                    int k = Term(r, e + 1);
                    if (k < 0) break;
                    var t = r.GetRange(e + 1, k - e - 1);
                    if (r[e].T == "+") { plus = true; acc = new List<N> { Raw("tsql_add"), Grp(acc.Concat(new[] { Comma() }).Concat(t).ToList()) }; }
                    else acc = new List<N> { Grp(acc.Concat(new[] { r[e] }).Concat(t).ToList()) };
                    e = k;
                }
                if (plus) { r.RemoveRange(i, e - i); r.InsertRange(i, acc); e = i + acc.Count; }
                i = e - 1;
            }
        }

        // A comparison where neither side is a column would use SQLite's BINARY collation: make it case-insensitive like SQL Server's.
        static bool IsName(N n) { return n.K == 'q' || (n.K == 'i' && !Kw.Contains(n.L)); }

        static void Collate(List<N> r)
        {
            for (int i = 1; i + 1 < r.Count; i++)
            {
                if (!Op(r[i], "= <> != < > <= >= !< !>") || IsName(r[i - 1])) continue;
                int e = Term(r, i + 1), k = i + 1;
                while (k < r.Count && IsName(r[k]) && k + 2 < r.Count && Op(r[k + 1], ".")) k += 2;
                if (e < 0 || (IsName(r[i + 1]) && e == k + 1)) continue;
                // NOCASE folds only ASCII letters, so unlike a case-insensitive SQL Server
                // collation, accented and other non-ASCII letters still compare by case.
                r.InsertRange(e, new[] { Id("COLLATE"), Id("NOCASE") });
            }
        }

        // CREATE TABLE: T-SQL types kept as declared types, identity -> INTEGER PRIMARY KEY AUTOINCREMENT, text columns COLLATE NOCASE,
        // CLUSTERED / ON [PRIMARY] / WITH (...) options dropped.
        static List<N> CreateTable(List<N> xs)
        {
            int gi = xs.FindIndex(n => n.K == 'g');
            if (gi < 0) return xs;
            var items = Split(xs[gi].G);
            bool identity = items.Any(it => it.Any(n => n.L == "identity"));
            var cols = new List<N>();
            foreach (var it in items)
            {
                if (it.Count == 0) continue;
                var c = !TableCons.Contains(it[0].L ?? "") ? Column(it) : it.Where(n => n.L != "clustered" && n.L != "nonclustered").ToList();
                int on = c.FindIndex(n => n.L == "on");
                if (on > 0 && on + 1 < c.Count && c[on + 1].K == 'q') c = c.Take(on).ToList();
                // When any column is an identity, every table-level PRIMARY KEY is dropped, so a
                // key over several columns is lost, unlike SQL Server, which keeps it.
                if (identity && TableCons.Contains(it[0].L ?? "") && it.Any(n => n.L == "primary")) continue;
                if (cols.Count > 0) cols.Add(Comma());
                cols.AddRange(c);
            }
            var r = xs.Take(gi).ToList();
            r.Add(Grp(cols));
            return r;
        }

        static List<N> Column(List<N> it)
        {
            var r = new List<N> { it[0] };
            var rest = new List<N>();
            string type = "";
            int i = 1;
            if (i < it.Count && (it[i].K == 'i' || it[i].K == 'q') && !(Kw.Contains(it[i].L ?? "") || it[i].L == "identity" || it[i].L == "null" || it[i].L == "constraint"))
            {
                type = it[i++].T.ToLowerInvariant();
                if (i < it.Count && it[i].K == 'g')
                {
                    string len = Emit(it[i++].G).Replace(" ", "");
                    if (len.ToLowerInvariant() != "max") type += "(" + len + ")";
                }
            }
            bool idn = false;
            for (; i < it.Count; i++)
            {
                string l = it[i].L;
                if (l == "identity") { idn = true; if (i + 1 < it.Count && it[i + 1].K == 'g') i++; }
                else if (l == "not" && i + 1 < it.Count && it[i + 1].L == "for") i += 2;
                else if (l == "collate") i++;
                else if (l == "clustered" || l == "nonclustered" || (idn && (l == "primary" || l == "key"))) { }
                else if (l == "default" && i + 2 < it.Count && it[i + 1].K == 'i' && it[i + 2].K == 'g') { rest.Add(it[i]); rest.Add(Grp(it.GetRange(i + 1, 2))); i += 2; }
                else rest.Add(it[i]);
            }
            string b = type.Split('(')[0];
            // The IDENTITY(seed, increment) group is skipped above and the declared type is
            // replaced by INTEGER, so numbering follows SQLite's rowid from 1 upward instead of
            // the declared seed and step.
            if (idn) r.Add(Raw("INTEGER PRIMARY KEY AUTOINCREMENT"));
            else if (type.Length > 0) r.Add(Raw(type + (b.EndsWith("char") || b.EndsWith("text") || b == "sysname" ? " COLLATE NOCASE" : "")));
            r.AddRange(rest);
            return r;
        }

        sealed class Fn : SQLiteFunction
        {
            readonly Func<object[], object> f;
            public Fn(Func<object[], object> f) { this.f = f; }
            public override object Invoke(object[] args) { return f(args); }
        }

        static void Bind(SQLiteConnection c, string name, int n, Func<object[], object> f)
        {
            c.BindFunction(new SQLiteFunctionAttribute(name, n, FunctionType.Scalar), new Fn(f));
        }

        // Registers on the connection the SQLite functions that rewritten SQL calls.
        public static void RegisterFunctions(SQLiteConnection conn)
        {
            Bind(conn, "tsql_add", 2, a => Add(a[0], a[1]));
            Bind(conn, "tsql_convert", -1, Conv);
            Bind(conn, "len", 1, a => Null(a[0]) ? a[0] : (long)Str(a[0]).TrimEnd(' ').Length);
            // A negative length is clamped to 0 and yields an empty string here, while SQL
            // Server's LEFT and RIGHT raise an invalid length error.
            Bind(conn, "tsql_left", 2, a => Null(a[0]) || Null(a[1]) ? DBNull.Value : (object)Str(a[0]).Substring(0, Clamp(a[1], Str(a[0]))));
            Bind(conn, "tsql_right", 2, a => Null(a[0]) || Null(a[1]) ? DBNull.Value : (object)Str(a[0]).Substring(Str(a[0]).Length - Clamp(a[1], Str(a[0]))));
            Bind(conn, "charindex", -1, a =>
            {
                if (Null(a[0]) || Null(a[1])) return DBNull.Value;
                string s = Str(a[1]), f = Str(a[0]);
                int st = a.Length > 2 ? Math.Max(Clamp(a[2], s + " ") - 1, 0) : 0;
                return f.Length == 0 ? 0L : (long)(s.IndexOf(f, st, StringComparison.OrdinalIgnoreCase) + 1);
            });
            Bind(conn, "upper", 1, a => Null(a[0]) ? a[0] : Str(a[0]).ToUpperInvariant());
            // A value that does not parse as a date gives NULL here, while SQL Server's YEAR,
            // MONTH and DAY raise a conversion error.
            Bind(conn, "year", 1, a => { DateTime d; return Date(a[0], -1, out d) ? (object)(long)d.Year : DBNull.Value; });
            Bind(conn, "month", 1, a => { DateTime d; return Date(a[0], -1, out d) ? (object)(long)d.Month : DBNull.Value; });
            Bind(conn, "day", 1, a => { DateTime d; return Date(a[0], -1, out d) ? (object)(long)d.Day : DBNull.Value; });
        }

        static bool Null(object o) { return o == null || o is DBNull; }
        static string Str(object o) { return o is double ? ((double)o).ToString("R", Inv) : System.Convert.ToString(o, Inv); }
        static int Clamp(object n, string s) { double d; return Num(n, out d) ? (int)Math.Max(0, Math.Min(d, s.Length)) : 0; }

        static bool Num(object o, out double d)
        {
            if (o is long || o is double) { d = System.Convert.ToDouble(o, Inv); return true; }
            return double.TryParse(Str(o), NumberStyles.Float, Inv, out d);
        }

        // T-SQL '+': both strings -> concatenation; otherwise numeric addition (a string side converted); NULL -> NULL.
        static object Add(object a, object b)
        {
            double x, y;
            if (Null(a) || Null(b)) return DBNull.Value;
            if (a is string && b is string) return (string)a + (string)b;
            // A non-numeric string added to a number is concatenated here, e.g. 'a' + 1 gives
            // 'a1', whereas SQL Server tries to convert 'a' to a number and raises a conversion
            // error.
            if (!Num(a, out x) || !Num(b, out y)) return Str(a) + Str(b);
            double s = x + y;
            return a is double || b is double || s != Math.Floor(s) ? (object)s : (long)s;
        }

        // CONVERT styles: 1xx (4-digit year) and 20/21/23/26.
        static readonly Dictionary<long, string> Styles = new Dictionary<long, string> { { 1, "MM/dd/yyyy" }, { 2, "yyyy.MM.dd" }, { 3, "dd/MM/yyyy" },
            { 4, "dd.MM.yyyy" }, { 5, "dd-MM-yyyy" }, { 8, "HH:mm:ss" }, { 11, "yyyy/MM/dd" }, { 12, "yyyyMMdd" }, { 20, "yyyy-MM-dd HH:mm:ss" },
            { 21, "yyyy-MM-dd HH:mm:ss.fff" }, { 23, "yyyy-MM-dd" }, { 26, "yyyy-MM-ddTHH:mm:ss.fff" } };
        /// <summary>
        /// Only style % 100 is looked up, so the two-digit-year styles also use a four-digit year:
        /// style 1 gives MM/dd/yyyy here, while SQL Server's style 1 is mm/dd/yy.
        /// </summary>
        static string Fmt(long style) { string f; return Styles.TryGetValue(style % 100, out f) ? f : null; }

        static bool Date(object v, long style, out DateTime d)
        {
            string s = Str(v).Trim(), f = Fmt(style);
            d = default(DateTime);
            return !Null(v) && ((f != null && DateTime.TryParseExact(s, new[] { f, f + " HH:mm:ss", f + " HH:mm:ss.fff", f + " HH:mm" }, Inv, DateTimeStyles.None, out d))
                || DateTime.TryParseExact(s, "yyyyMMdd", Inv, DateTimeStyles.None, out d) || DateTime.TryParse(s, Inv, DateTimeStyles.None, out d));
        }

        // tsql_convert('type', value [, style]): CONVERT / CAST.
        static object Conv(object[] a)
        {
            string t = Str(a[0]), b = t.Split('(')[0];
            object v = a[1];
            long style = a.Length > 2 && !Null(a[2]) ? System.Convert.ToInt64(a[2], Inv) : -1;
            DateTime d;
            double x;
            if (Null(v)) return DBNull.Value;
            if (b.EndsWith("char") || b.EndsWith("text"))
            {
                string s = style >= 0 && v is string && Fmt(style) != null && Date(v, -1, out d) ? d.ToString(Fmt(style), Inv) : Str(v);
                int n;
                if (!int.TryParse(t.Contains("(") ? t.Split('(', ')')[1] : "30", NumberStyles.None, Inv, out n)) n = int.MaxValue;
                return s.Length > n ? s.Substring(0, n) : s;
            }
            // A value that does not parse as a date gives NULL here, instead of SQL Server's
            // conversion error.
            if (b.Contains("date")) return Date(v, style, out d) ? d.ToString(b == "date" ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss.fff", Inv) : (object)DBNull.Value;
            // A non-numeric value converted to a numeric or bit type comes back unchanged, where
            // SQL Server raises a conversion error.
            if (!Num(v, out x)) return v;
            if (b == "bit") return x != 0 ? 1L : 0L;
            if (b.EndsWith("int")) return (long)Math.Truncate(x);
            // Precision and scale are ignored: CONVERT(decimal(5,2), 1.234) returns the double
            // 1.234 here, where SQL Server rounds it to 1.23.
            return b == "decimal" || b == "numeric" || b.EndsWith("money") || b == "float" || b == "real" ? (object)x : v;
        }
    }
}
