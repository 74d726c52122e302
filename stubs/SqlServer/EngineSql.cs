// Stand-in for SQL Server (see README): the T-SQL side of the engine: tokens, the translation of a
// T-SQL statement into SQLite SQL, the SQL Server type of each result column, value conversions
// and the T-SQL functions SQLite lacks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>A token: K is 'i' identifier (Q: was [bracketed] or "quoted"), 'v' @variable,
    /// 's' string, 'n' number, 'o' operator or punctuation.</summary>
    class Tok
    {
        public char K;
        public string S;
        public bool Q;
        public int Pos;
        public bool Is(string w) => K == 'i' && !Q && string.Equals(S, w, StringComparison.OrdinalIgnoreCase);
        public bool Op(string o) => K == 'o' && S == o;
        public override string ToString() => S;
    }

    /// <summary>Translates one statement's tokens to SQLite SQL; P collects the bound values of
    /// the variables it names.</summary>
    class Tr
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly HashSet<string> ItemEnd = Set("FROM", "INTO", "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "EXCEPT", "INTERSECT", "OPTION");
        static readonly HashSet<string> NotAlias = Set("ON", "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "OUTER", "CROSS", "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "EXCEPT", "INTERSECT", "OPTION", "WITH", "SET");
        static readonly HashSet<string> JoinWords = Set("JOIN", "INNER", "LEFT", "RIGHT", "FULL", "OUTER", "CROSS");
        public readonly Dictionary<string, object> P = new Dictionary<string, object>();
        readonly Session S;
        readonly Ctx C;

        public Tr(Session s, Ctx c) { S = s; C = c; }

        static HashSet<string> Set(params string[] w) => new HashSet<string>(w, StringComparer.OrdinalIgnoreCase);
        static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        static Tok Word(string s) => new Tok { K = 'i', S = s };
        static Tok Punct(string s) => new Tok { K = 'o', S = s };

        // ---- tokens ----

        public static List<Tok> Lex(string s)
        {
            var l = new List<Tok>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char ch = s[i];
                int st = i;
                if (char.IsWhiteSpace(ch)) { i++; continue; }
                if (ch == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (ch == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; continue; }
                if ((ch == 'N' || ch == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; ch = '\''; }
                if (ch == '\'' || ch == '[' || ch == '"')
                {
                    char close = ch == '[' ? ']' : ch;
                    var sb = new StringBuilder();
                    for (i++; ; i++)
                    {
                        if (i >= n) throw new SqlError("Unclosed quotation mark after the character string '" + sb + "'.", 105);
                        if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i++; continue; } i++; break; }
                        sb.Append(s[i]);
                    }
                    l.Add(new Tok { K = ch == '\'' ? 's' : 'i', Q = ch != '\'', S = sb.ToString(), Pos = st });
                    continue;
                }
                if (ch == '@' || ch == '_' || ch == '#' || char.IsLetter(ch))
                {
                    for (i++; i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$'); i++) { }
                    l.Add(new Tok { K = ch == '@' ? 'v' : 'i', S = s.Substring(st, i - st), Pos = st });
                    continue;
                }
                if (char.IsDigit(ch) || (ch == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == 'e' || s[i] == 'E')) { i++; if (i < n && (s[i] == '+' || s[i] == '-')) i++; while (i < n && char.IsDigit(s[i])) i++; }
                    l.Add(new Tok { K = 'n', S = s.Substring(st, i - st), Pos = st });
                    continue;
                }
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                bool isTwo = two == "<=" || two == ">=" || two == "<>" || two == "!=";
                l.Add(new Tok { K = 'o', S = isTwo ? two : ch.ToString(), Pos = st });
                i += isTwo ? 2 : 1;
            }
            return l;
        }

        public static int Match(List<Tok> t, int i)
        {
            for (int d = 0, k = i; k < t.Count; k++)
            {
                if (t[k].Op("(")) d++;
                else if (t[k].Op(")") && --d == 0) return k;
            }
            throw new SqlError("Incorrect syntax: missing ')'.", 102);
        }

        public static int NextComma(List<Tok> t, int a, int b)
        {
            for (int d = 0, k = a; k < b; k++)
            {
                if (t[k].Op("(")) d++;
                else if (t[k].Op(")")) d--;
                else if (d == 0 && t[k].Op(",")) return k;
            }
            return b;
        }

        static List<(int A, int B)> Split(List<Tok> t, int a, int b)
        {
            var l = new List<(int, int)>();
            for (int k = a; k < b; ) { int e = NextComma(t, k, b); l.Add((k, e)); k = e + 1; }
            return l;
        }

        /// <summary>The select items of the SELECT at s; e is where they end (FROM, INTO, ...).</summary>
        public static List<(int A, int B)> Items(List<Tok> t, int s, out int e)
        {
            int i = s + 1, n = t.Count, d = 0, st;
            if (i < n && (t[i].Is("DISTINCT") || t[i].Is("ALL"))) i++;
            if (i < n && t[i].Is("TOP")) { i = t[i + 1].Op("(") ? Match(t, i + 1) + 1 : i + 2; if (i < n && t[i].Is("PERCENT")) i++; }
            var l = new List<(int, int)>();
            for (st = i; i < n; i++)
            {
                Tok k = t[i];
                if (k.Op("(")) d++;
                else if (k.Op(")")) { if (d == 0) break; d--; }
                else if (d == 0 && k.Op(",")) { l.Add((st, i)); st = i + 1; }
                else if (d == 0 && (k.Op(";") || (k.K == 'i' && !k.Q && ItemEnd.Contains(k.S)))) break;
            }
            if (i > st) l.Add((st, i));
            e = i;
            return l;
        }

        // ---- statement rewrites ----

        /// <summary>INSERT without INTO, DELETE without FROM, TRUNCATE TABLE, and UPDATE ... FROM
        /// (T-SQL: UPDATE a SET a.x = .. FROM t a JOIN u b ON ..) in SQLite's form.</summary>
        public static List<Tok> Rewrite(List<Tok> t)
        {
            // TRUNCATE TABLE becomes a plain DELETE FROM, so an AUTOINCREMENT counter keeps its
            // value. In SQL Server, TRUNCATE TABLE resets an IDENTITY column to its seed.
            if (t[0].Is("TRUNCATE")) return new[] { Word("DELETE"), Word("FROM") }.Concat(t.Skip(2)).ToList();
            if ((t[0].Is("INSERT") && !t[1].Is("INTO")) || (t[0].Is("DELETE") && !t[1].Is("FROM")))
            {
                var l = new List<Tok>(t);
                l.Insert(1, Word(t[0].Is("INSERT") ? "INTO" : "FROM"));
                return l;
            }
            if (!t[0].Is("UPDATE")) return t;
            int set = -1, from = -1, where = t.Count;
            for (int k = 1, d = 0; k < t.Count; k++)
            {
                if (t[k].Op("(")) d++;
                else if (t[k].Op(")")) d--;
                else if (d == 0 && set < 0 && t[k].Is("SET")) set = k;
                else if (d == 0 && set >= 0 && from < 0 && t[k].Is("FROM")) from = k;
                else if (d == 0 && set >= 0 && t[k].Is("WHERE")) { where = k; break; }
            }
            string target = t[set - 1].S;
            int setEnd = from >= 0 ? from : where;
            var sets = new List<Tok>();
            for (int k = set + 1; k < setEnd; k++)
            {
                bool itemStart = k == set + 1 || t[k - 1].Op(",");
                if (itemStart && k + 3 < setEnd && t[k].K == 'i' && t[k + 1].Op(".") && t[k + 3].Op("=")) k += 2;
                sets.Add(t[k]);
            }
            var r = t.GetRange(0, set + 1);
            if (from < 0) { r.AddRange(sets); r.AddRange(t.Skip(where)); return r; }
            int i = from + 1;
            string table = t[i++].S;
            while (t[i].Op(".")) { table = t[i + 1].S; i += 2; }
            if (t[i].Is("AS")) i++;
            string alias = i < where && t[i].K == 'i' && !NotAlias.Contains(t[i].S) ? t[i++].S : table;
            // SQL Server accepts the updated table or its alias anywhere in the FROM list. This
            // stub rejects the statement unless that table is the first source after FROM.
            if (!Eq(alias, target) && !Eq(table, target))
                throw new SqlError("UPDATE ... FROM: the updated table must come first in FROM.", 102);
            r = new List<Tok> { Word("UPDATE"), new Tok { K = 'i', Q = true, S = table }, Word("AS"), new Tok { K = 'i', Q = true, S = alias }, Word("SET") };
            r.AddRange(sets);
            var cond = new List<Tok>();
            if (i < where)
            {
                r.Add(Word("FROM"));
                if (t[i].Op(",")) r.AddRange(t.GetRange(i + 1, where - i - 1));
                else
                {
                    while (!t[i].Is("JOIN")) i++;
                    int on = i + 1;
                    while (!t[on].Is("ON")) on++;
                    int ce = on + 1;
                    for (int d = 0; ce < where; ce++)
                    {
                        if (t[ce].Op("(")) d++;
                        else if (t[ce].Op(")")) d--;
                        else if (d == 0 && (t[ce].Op(",") || JoinWords.Contains(t[ce].S) && !t[ce].Q)) break;
                    }
                    r.AddRange(t.GetRange(i + 1, on - i - 1));
                    r.AddRange(t.GetRange(ce, where - ce));
                    cond.Add(Punct("("));
                    cond.AddRange(t.GetRange(on + 1, ce - on - 1));
                    cond.Add(Punct(")"));
                }
            }
            if (where < t.Count)
            {
                if (cond.Count > 0) cond.Add(Word("AND"));
                cond.Add(Punct("("));
                cond.AddRange(t.Skip(where + 1));
                cond.Add(Punct(")"));
            }
            if (cond.Count > 0) { r.Add(Word("WHERE")); r.AddRange(cond); }
            return r;
        }

        // ---- translation ----

        public string Sql(List<Tok> t, int a, int b)
        {
            var sb = new StringBuilder();
            var ins = new Dictionary<int, string>();
            for (int i = a; i < b; i++)
            {
                if (ins.TryGetValue(i, out string x)) sb.Append(x);
                Tok k = t[i], nx = i + 1 < b ? t[i + 1] : null;
                string w;
                if (k.K == 's') w = "'" + k.S.Replace("'", "''") + "'";
                else if (k.K == 'n') w = k.S;
                else if (k.K == 'v') w = VarRef(k.S);
                else if (k.K == 'o') w = k.S == "+" && IsConcat(t, i, a, b) ? "||" : k.S;
                else if (k.Q || k.S.StartsWith("#")) w = Quote(k.S);
                else
                {
                    string u = k.S.ToUpperInvariant();
                    w = k.S;
                    if (nx != null && nx.Op("."))
                    {
                        if (u == "DBO") { i++; continue; }
                        if (i + 2 < b && t[i + 2].Is("dbo")) { i += 3; continue; }
                        if (u == "SYS" && i + 2 < b) { w = SysView(t[i + 2].S); i += 2; }
                    }
                    else if (u == "SELECT")
                    {
                        int j = i + 1;
                        if (j < b && (t[j].Is("DISTINCT") || t[j].Is("ALL"))) w += " " + t[j++].S;
                        if (j < b && t[j].Is("TOP"))
                        {
                            string lim;
                            if (t[j + 1].Op("(")) { int m = Match(t, j + 1); lim = Sql(t, j + 2, m); j = m + 1; }
                            else { lim = Sql(t, j + 1, j + 2); j += 2; }
                            // PERCENT is skipped and the number becomes a row count, so TOP 10
                            // PERCENT turns into LIMIT 10. SQL Server instead returns ten percent
                            // of the rows.
                            if (j < b && t[j].Is("PERCENT")) j++;
                            int end = SelectEnd(t, j, b);
                            ins[end] = (ins.TryGetValue(end, out string pv) ? pv : "") + " LIMIT " + lim + " ";
                        }
                        i = j - 1;
                    }
                    else if (u == "WITH" && nx != null && nx.Op("(")) { i = Match(t, i + 1); continue; }
                    else if (nx != null && nx.Op("("))
                    {
                        int m = Match(t, i + 1);
                        string f = Func(u, t, i, m);
                        if (f != null) { w = f; i = m; }
                    }
                }
                if (sb.Length > 0 && w != "." && sb[sb.Length - 1] != '.') sb.Append(' ');
                sb.Append(w);
            }
            if (ins.TryGetValue(b, out string y)) sb.Append(y);
            return sb.ToString();
        }

        static int SelectEnd(List<Tok> t, int j, int b)
        {
            for (int d = 0, k = j; k < b; k++)
            {
                if (t[k].Op("(")) d++;
                else if (t[k].Op(")")) { if (d == 0) return k; d--; }
                else if (d == 0 && (t[k].Is("UNION") || t[k].Is("EXCEPT") || t[k].Is("INTERSECT") || t[k].Op(";"))) return k;
            }
            return b;
        }

        string Func(string u, List<Tok> t, int i, int m)
        {
            switch (u)
            {
                case "ISNULL": return "IFNULL(" + Sql(t, i + 2, m) + ")";
                case "GETDATE": return "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";
                case "GETUTCDATE": return "strftime('%Y-%m-%d %H:%M:%f','now')";
                case "SCOPE_IDENTITY": return VarRef("@@IDENTITY");
                case "ERROR_MESSAGE": return Bind("__errmsg", S.ErrMsg);
                case "ERROR_NUMBER": return Bind("__errnum", (long)S.ErrNum);
                case "LEFT": case "RIGHT": return "sqlsrv_" + u.ToLowerInvariant() + "(" + Sql(t, i + 2, m) + ")";
                case "DATEADD": case "DATEDIFF": case "DATEPART": return u + "('" + t[i + 2].S + "'" + Sql(t, i + 3, m) + ")";
                case "CONVERT":
                    {
                        int e = NextComma(t, i + 2, m);
                        // The third CONVERT argument (the style) is never read, so
                        // CONVERT(varchar, d, 103) formats as the plain cast would. SQL Server
                        // applies the style code.
                        return CastTo(Sql(t, e + 1, NextComma(t, e + 1, m)), t[i + 2].S);
                    }
                case "CAST":
                    {
                        int at = AsIndex(t, i + 2, m);
                        return CastTo(Sql(t, i + 2, at), t[at + 1].S);
                    }
                case "OBJECT_ID":
                    {
                        // Only the first argument is used, so a type argument such as 'U' is
                        // ignored, unlike SQL Server, which filters by it. The id is looked up
                        // once while translating, not when the statement runs.
                        Tok a = t[i + 2];
                        string name = a.K == 's' ? a.S : a.K == 'v' ? C.Find(a.S)?.V as string : null;
                        if (name == null) return "NULL";
                        name = name.Split('.').Last().Trim('[', ']');
                        var p = new Dictionary<string, object> { ["n"] = name };
                        object id = S.E.Scalar("SELECT rowid FROM sqlite_master WHERE type IN ('table','view') AND name = @n COLLATE NOCASE", p)
                                    ?? S.E.Scalar("SELECT rowid + 1000000 FROM __procedures WHERE name = @n", p);
                        return id == null ? "NULL" : Convert.ToString(id, Inv);
                    }
            }
            return null;
        }

        static int AsIndex(List<Tok> t, int a, int b)
        {
            int at = -1;
            for (int d = 0, k = a; k < b; k++)
            {
                if (t[k].Op("(")) d++;
                else if (t[k].Op(")")) d--;
                else if (d == 0 && t[k].Is("AS")) at = k;
            }
            return at;
        }

        static string CastTo(string e, string type)
        {
            switch (MapType(type))
            {
                case SqlType.DateTime: return "sqlsrv_dt(" + e + ")";
                case SqlType.Float: return "CAST(" + e + " AS REAL)";
                // Any length is dropped, so CAST('abcdef' AS varchar(3)) stays 'abcdef'. SQL
                // Server cuts the value to 'abc'.
                case SqlType.NVarChar: case null: return "CAST(" + e + " AS TEXT)";
                default: return "CAST(" + e + " AS INTEGER)";
            }
        }

        static string SysView(string name)
        {
            // Only sys.tables is known, with just name and object_id, and every other sys view
            // gives error 208. SQL Server offers many catalog views with far more columns.
            if (Eq(name, "tables"))
                return "(SELECT name AS name, rowid AS object_id FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' AND name NOT LIKE '\\_\\_%' ESCAPE '\\')";
            throw new SqlError("Invalid object name 'sys." + name + "'.", 208);
        }

        string VarRef(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "@@IDENTITY": return Bind("__identity", S.Identity);
                case "@@ROWCOUNT": return Bind("__rowcount", S.RowCount);
                // @@ERROR is always 0 here, even after a failed statement. SQL Server gives the
                // error number of the last statement.
                case "@@ERROR": return "0";
                case "@@TRANCOUNT": return S.Tran.ToString(Inv);
                case "@@VERSION": return "'SQL Server stand-in (SQLite " + S.E.Db.ServerVersion + ")'";
            }
            Var v = C.Find(name) ?? throw new SqlError("Must declare the scalar variable \"" + name + "\".", 137);
            return Bind(name.Substring(1).ToLowerInvariant(), ToDb(v.V));
        }

        string Bind(string n, object v) { P[n] = v; return "@" + n; }

        /// <summary>T-SQL '+' joins strings when one side is a string and neither is a number.</summary>
        bool IsConcat(List<Tok> t, int i, int a, int b)
        {
            if (i == a || i + 1 >= b) return false;
            int ls = i - 1;
            if (t[ls].Op(")"))
            {
                for (int d = 0; ls >= a; ls--) { if (t[ls].Op(")")) d++; else if (t[ls].Op("(") && --d == 0) break; }
                if (ls - 1 >= a && t[ls - 1].K == 'i') ls--;
            }
            else while (ls - 2 >= a && t[ls - 1].Op(".") && t[ls - 2].K == 'i') ls -= 2;
            if (ls < a) return false;
            int re = i + 1;
            if (t[re].Op("(")) re = Match(t, re) + 1;
            else if (t[re].K == 'i' && re + 1 < b && t[re + 1].Op("(")) re = Match(t, re + 1) + 1;
            else { while (re + 2 < b && t[re + 1].Op(".") && t[re + 2].K == 'i') re += 2; re++; }
            SqlType? l = TypeOf(t, ls, i, null), r = TypeOf(t, i + 1, Math.Min(re, b), null);
            return (l == SqlType.NVarChar || r == SqlType.NVarChar) && !(l < SqlType.NVarChar) && !(r < SqlType.NVarChar);
        }

        public static string Quote(string s) => "\"" + s.Replace("\"", "\"\"") + "\"";

        /// <summary>CREATE TABLE with SQL Server types kept as declared types (char types compare
        /// case-insensitively, as SQL Server's default collation does); IDENTITY becomes an
        /// AUTOINCREMENT rowid.</summary>
        public string CreateTable(List<Tok> t)
        {
            int i = 2;
            string name = t[i++].S;
            while (t[i].Op(".")) { name = t[i + 1].S; i += 2; }
            int m = Match(t, i);
            bool identity = t.Any(x => x.Is("IDENTITY"));
            var defs = new List<string>();
            foreach (var (a, b) in Split(t, i + 1, m))
            {
                Tok f = t[a];
                if (!f.Q && (f.Is("CONSTRAINT") || f.Is("PRIMARY") || f.Is("UNIQUE") || f.Is("FOREIGN") || f.Is("CHECK")))
                {
                    if (!identity || !t.GetRange(a, b - a).Any(x => x.Is("PRIMARY"))) defs.Add(Sql(t, a, b));
                    continue;
                }
                string type = t[a + 1].S.ToLowerInvariant(), args = "";
                int j = a + 2;
                if (j < b && t[j].Op("("))
                {
                    int mm = Match(t, j);
                    if (!t[j + 1].Is("max")) args = "(" + string.Join(",", t.GetRange(j + 1, mm - j - 1).Where(x => !x.Op(",")).Select(x => x.S)) + ")";
                    j = mm + 1;
                }
                // Seed and increment in IDENTITY(seed, increment) are ignored, so numbering
                // follows SQLite's AUTOINCREMENT from 1 upward. SQL Server starts at the seed and
                // steps by the increment.
                if (t.GetRange(j, b - j).Any(x => x.Is("IDENTITY"))) { defs.Add(Quote(f.S) + " INTEGER PRIMARY KEY AUTOINCREMENT"); continue; }
                string rest = Sql(t, j, b);
                int df = t.FindIndex(j, b - j, x => x.Is("DEFAULT"));
                if (df >= 0 && df + 1 < b && !t[df + 1].Op("("))
                {
                    int de = df + 1;
                    if (t[de].Op("-")) de++;
                    de = t[de].K == 'i' && de + 1 < b && t[de + 1].Op("(") ? Match(t, de + 1) + 1 : de + 1;
                    rest = Sql(t, j, df) + " DEFAULT (" + Sql(t, df + 1, de) + ") " + Sql(t, de, b);
                }
                defs.Add(Quote(f.S) + " " + type + args + (MapType(type) == SqlType.NVarChar ? " COLLATE NOCASE " : " ") + rest);
            }
            return "CREATE " + (name.StartsWith("#") ? "TEMP " : "") + "TABLE " + Quote(name) + " (" + string.Join(", ", defs) + ")";
        }

        // ---- result types ----

        class Src { public string Table, Alias; public List<Tok> T; public int S; }

        /// <summary>Name and SQL Server type of each column the SELECT at s returns (type null
        /// where it cannot be told from the text).</summary>
        public List<(string Name, SqlType? Type)> Shape(List<Tok> t, int s)
        {
            var items = Items(t, s, out int e);
            var scope = From(t, e);
            var res = new List<(string, SqlType?)>();
            foreach (var (a0, b) in items)
            {
                int a = a0, eb = b;
                if (t[b - 1].Op("*"))
                {
                    var srcs = b - a == 1 ? scope : scope.Where(x => Eq(x.Alias, t[a].S) || Eq(x.Table, t[a].S)).ToList();
                    foreach (var src in srcs) { var cs = Cols(src); if (cs == null) return null; res.AddRange(cs); }
                    continue;
                }
                string name = "";
                if (b - a >= 3 && t[b - 2].Is("AS")) { name = t[b - 1].S; eb = b - 2; }
                else if (b - a >= 2 && t[b - 1].K == 'i' && !t[b - 1].Is("END") && (t[b - 2].K != 'o' || t[b - 2].Op(")"))) { name = t[b - 1].S; eb = b - 1; }
                else if (b - a >= 3 && t[a].K == 'i' && t[a + 1].Op("=")) { name = t[a].S; a += 2; }
                else if (t[b - 1].K == 'i' && !t[b - 1].Is("NULL") && (b - a == 1 || t[b - 2].Op("."))) name = t[b - 1].S;
                res.Add((name, TypeOf(t, a, eb, scope)));
            }
            return res;
        }

        List<Src> From(List<Tok> t, int i)
        {
            var l = new List<Src>();
            int n = t.Count;
            if (i >= n || !t[i].Is("FROM")) return l;
            bool expect = true;
            for (i++; i < n; )
            {
                Tok k = t[i];
                if (k.Op(")") || k.Op(";") || (k.K == 'i' && !k.Q && ItemEnd.Contains(k.S))) break;
                if (expect)
                {
                    var src = new Src();
                    if (k.Op("(")) { int m = Match(t, i); if (t[i + 1].Is("SELECT")) { src.T = t; src.S = i + 1; } i = m + 1; }
                    else { src.Table = k.S; for (i++; i + 1 < n && t[i].Op("."); i += 2) src.Table = t[i + 1].S; }
                    if (i < n && t[i].Is("WITH") && i + 1 < n && t[i + 1].Op("(")) i = Match(t, i + 1) + 1;
                    if (i < n && t[i].Is("AS")) i++;
                    if (i < n && t[i].K == 'i' && (t[i].Q || !NotAlias.Contains(t[i].S))) src.Alias = t[i++].S;
                    l.Add(src);
                    expect = false;
                    continue;
                }
                if (k.Op(",") || k.Is("JOIN")) expect = true;
                else if (k.Op("(")) i = Match(t, i);
                i++;
            }
            return l;
        }

        List<(string, SqlType?)> Cols(Src s)
        {
            if (s.T != null) return Shape(s.T, s.S);
            if (s.Table != null && S.E.Catalog.TryGetValue(s.Table, out var cols)) return cols.Select(c => (c.Name, (SqlType?)c.Type)).ToList();
            return null;
        }

        SqlType? Col(string q, string name, List<Src> scope)
        {
            if (scope != null)
                foreach (var s in scope)
                {
                    if (q != null && !Eq(q, s.Alias) && !Eq(q, s.Table)) continue;
                    var cs = Cols(s);
                    if (cs != null) foreach (var c in cs) if (Eq(c.Item1, name)) return c.Item2;
                }
            foreach (var cols in S.E.Catalog.Values)
                foreach (var c in cols) if (Eq(c.Name, name)) return c.Type;
            return null;
        }

        SqlType? TypeOf(List<Tok> t, int a, int b, List<Src> scope)
        {
            if (a >= b) return null;
            if (t[a].Op("(") && Match(t, a) == b - 1)
                return t[a + 1].Is("SELECT") ? Shape(t, a + 1)?.FirstOrDefault().Type : TypeOf(t, a + 1, b - 1, scope);
            var parts = new List<SqlType?>();
            int st = a;
            for (int i = a, d = 0, cs = 0; i < b; i++)
            {
                Tok k = t[i];
                if (k.Op("(")) d++;
                else if (k.Op(")")) d--;
                else if (d == 0 && k.Is("CASE")) cs++;
                else if (d == 0 && k.Is("END")) cs--;
                else if (d == 0 && cs == 0 && i > st && k.K == 'o' && k.S.Length == 1 && "+-*/%".Contains(k.S)
                         && (t[i - 1].K != 'o' || t[i - 1].Op(")")))
                { parts.Add(TypeOf(t, st, i, scope)); st = i + 1; }
            }
            if (parts.Count > 0)
            {
                parts.Add(TypeOf(t, st, b, scope));
                var ks = parts.Where(p => p != null).Select(p => p.Value).ToList();
                if (ks.Count == 0) return null;
                if (ks.All(x => x == SqlType.NVarChar)) return SqlType.NVarChar;
                if (ks.Contains(SqlType.DateTime)) return SqlType.DateTime;
                SqlType mx = ks.Where(x => x != SqlType.NVarChar).Max();
                return mx == SqlType.Bit ? SqlType.Int : mx;
            }
            Tok f = t[a];
            if (f.Op("-") || f.Op("+")) return TypeOf(t, a + 1, b, scope);
            if (f.K == 's') return SqlType.NVarChar;
            if (f.K == 'n') return f.S.IndexOfAny(new[] { '.', 'e', 'E' }) >= 0 ? SqlType.Float : Math.Abs(decimal.Parse(f.S, Inv)) > int.MaxValue ? SqlType.BigInt : SqlType.Int;
            if (f.K == 'v') return Eq(f.S, "@@VERSION") ? SqlType.NVarChar : f.S.StartsWith("@@") ? SqlType.Int : C.Find(f.S)?.T;
            if (f.Is("CASE"))
            {
                for (int i = a + 1; i < b; i++)
                    if (t[i].Is("THEN") || t[i].Is("ELSE"))
                    {
                        int j = BranchEnd(t, i + 1, b);
                        var ty = TypeOf(t, i + 1, j, scope);
                        if (ty != null) return ty;
                        i = j - 1;
                    }
                    else if (t[i].Op("(")) i = Match(t, i);
                    else if (t[i].Is("CASE")) i = BranchEnd(t, i, b, true);
                return null;
            }
            if (f.K == 'i' && a + 1 < b && t[a + 1].Op("(")) return FuncType(f.S.ToUpperInvariant(), t, a + 1, Match(t, a + 1), scope);
            if (f.K != 'i' || f.Is("NULL")) return null;
            string q = null, nm = f.S;
            int z = a + 1;
            for (; z + 1 < b && t[z].Op("."); z += 2) { q = nm; nm = t[z + 1].S; }
            return z == b ? Col(q, nm, scope) : null;
        }

        /// <summary>End of a CASE branch (the next WHEN/ELSE/END of this CASE), or with
        /// wholeCase the END of the CASE at s.</summary>
        static int BranchEnd(List<Tok> t, int s, int b, bool wholeCase = false)
        {
            int nest = wholeCase ? -1 : 0;
            for (int k = s; k < b; k++)
            {
                if (t[k].Op("(")) { k = Match(t, k); continue; }
                if (t[k].Is("CASE")) nest++;
                else if (t[k].Is("END")) { if (nest == 0) return k; nest--; }
                else if (nest == 0 && !wholeCase && (t[k].Is("WHEN") || t[k].Is("ELSE"))) return k;
            }
            return b;
        }

        SqlType? FuncType(string u, List<Tok> t, int o, int m, List<Src> scope)
        {
            var args = Split(t, o + 1, m);
            switch (u)
            {
                case "COUNT": case "LEN": case "CHARINDEX": case "DATEDIFF": case "DATEPART": case "YEAR": case "MONTH": case "DAY":
                case "OBJECT_ID": case "ERROR_NUMBER": case "SCOPE_IDENTITY":
                    return SqlType.Int;
                case "COUNT_BIG": return SqlType.BigInt;
                case "GETDATE": case "GETUTCDATE": case "DATEADD": return SqlType.DateTime;
                case "ISNULL": case "IFNULL": case "COALESCE":
                    foreach (var (a, b) in args) { var ty = TypeOf(t, a, b, scope); if (ty != null) return ty; }
                    return null;
                case "MAX": case "MIN": case "SUM": case "AVG": case "ABS": case "FLOOR": case "CEILING": case "ROUND":
                    return args.Count > 0 ? TypeOf(t, args[0].A, args[0].B, scope) : null;
                case "CAST": { int at = AsIndex(t, o + 1, m); return at < 0 ? null : MapType(t[at + 1].S); }
                case "CONVERT": return MapType(t[o + 1].S);
                case "UPPER": case "LOWER": case "LTRIM": case "RTRIM": case "SUBSTRING": case "REPLACE": case "LEFT": case "RIGHT":
                case "ERROR_MESSAGE": case "STR":
                    return SqlType.NVarChar;
            }
            return null;
        }

        // ---- values ----

        public static SqlType? MapType(string s)
        {
            if (s == null) return null;
            string n = s.ToLowerInvariant();
            int p = n.IndexOf('(');
            // decimal, numeric, money and smallmoney all map to Float, so their values come back
            // as double. SQL Server keeps them as exact decimal values, so 0.1 + 0.2 may differ in
            // the last digits here.
            return (p >= 0 ? n.Substring(0, p) : n).Trim() switch
            {
                "bit" => SqlType.Bit, "tinyint" => SqlType.TinyInt, "smallint" => SqlType.SmallInt, "int" or "integer" => SqlType.Int,
                "bigint" => SqlType.BigInt, "float" or "real" or "decimal" or "numeric" or "money" or "smallmoney" => SqlType.Float,
                "datetime" or "smalldatetime" or "date" or "datetime2" => SqlType.DateTime,
                "nvarchar" or "varchar" or "nchar" or "char" or "text" or "ntext" or "sysname" => SqlType.NVarChar,
                _ => (SqlType?)null
            };
        }

        public static SqlType RuntimeType(List<object[]> rows, int i)
        {
            foreach (var row in rows)
            {
                object v = row[i];
                if (v == null || v is DBNull) continue;
                if (v is long l) return l > int.MaxValue || l < int.MinValue ? SqlType.BigInt : SqlType.Int;
                if (v is int) return SqlType.Int;
                if (v is short) return SqlType.SmallInt;
                if (v is byte) return SqlType.TinyInt;
                if (v is bool) return SqlType.Bit;
                if (v is double || v is float || v is decimal) return SqlType.Float;
                if (v is DateTime) return SqlType.DateTime;
                return SqlType.NVarChar;
            }
            return SqlType.Int;
        }

        public static object Number(string s) =>
            long.TryParse(s, NumberStyles.Integer, Inv, out long l) ? l : (object)double.Parse(s, NumberStyles.Float, Inv);

        public static string Fmt(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);

        /// <summary>A .NET value as SQLite stores it: integers, doubles, text (datetime as ISO text).</summary>
        public static object ToDb(object v)
        {
            switch (v)
            {
                case null: case DBNull _: return null;
                case bool b: return b ? 1L : 0L;
                case DateTime d: return Fmt(d);
                case string s: return s;
                case double _: case float _: case decimal _: return Convert.ToDouble(v, Inv);
                default: return v is IConvertible ? Convert.ToInt64(v, Inv) : (object)v.ToString();
            }
        }

        public static long Long(object v)
        {
            switch (v)
            {
                case double d: return (long)Math.Truncate(d);
                // A string such as '1.5' falls back to double parsing and is truncated to 1. SQL
                // Server raises a conversion error when such a string is converted to an integer
                // type.
                case string s: return long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out long l) ? l : (long)Math.Truncate(double.Parse(s.Trim(), NumberStyles.Float, Inv));
                default: return Convert.ToInt64(v, Inv);
            }
        }

        /// <summary>A stored value as the .NET value of a SQL Server type.</summary>
        public static object Conv(object v, SqlType t)
        {
            if (v == null || v is DBNull) return null;
            try
            {
                switch (t)
                {
                    case SqlType.Bit:
                        if (v is string s) return s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) || (!s.Trim().Equals("false", StringComparison.OrdinalIgnoreCase) && Long(s) != 0);
                        return v is bool b ? b : Convert.ToDouble(v, Inv) != 0;
                    case SqlType.TinyInt: return checked((byte)Long(v));
                    case SqlType.SmallInt: return checked((short)Long(v));
                    case SqlType.Int: return checked((int)Long(v));
                    case SqlType.BigInt: return Long(v);
                    case SqlType.Float: return v is string f ? double.Parse(f.Trim(), NumberStyles.Float, Inv) : Convert.ToDouble(v, Inv);
                    case SqlType.DateTime: return v is DateTime d ? d : DateTime.Parse(Convert.ToString(v, Inv), Inv);
                    default:
                        return v is string str ? str : v is bool bo ? (bo ? "1" : "0") : v is DateTime dt ? Fmt(dt) : Convert.ToString(v, Inv);
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                throw new SqlError("Conversion failed when converting the value '" + v + "' to data type " + t.ToString().ToLowerInvariant() + ".", 245);
            }
        }

        public static SqlError MapError(SqliteException e)
        {
            string m = e.Message;
            var mm = Regex.Match(m, @"^SQLite Error \d+: '(.*)'\.?$", RegexOptions.Singleline);
            if (mm.Success) m = mm.Groups[1].Value;
            Match x;
            if ((x = Regex.Match(m, @"no such table: (?:main\.)?(\S+)")).Success) return new SqlError("Invalid object name '" + x.Groups[1].Value + "'.", 208);
            if ((x = Regex.Match(m, @"no such column: (\S+)")).Success) return new SqlError("Invalid column name '" + x.Groups[1].Value.Split('.').Last() + "'.", 207);
            if ((x = Regex.Match(m, @"NOT NULL constraint failed: (\w+)\.(\w+)")).Success)
                return new SqlError("Cannot insert the value NULL into column '" + x.Groups[2].Value + "', table '" + x.Groups[1].Value + "'; column does not allow nulls.", 515);
            if ((x = Regex.Match(m, @"table (\S+) already exists")).Success) return new SqlError("There is already an object named '" + x.Groups[1].Value.Trim('"') + "' in the database.", 2714);
            if (m.Contains("UNIQUE constraint failed")) return new SqlError("Violation of PRIMARY KEY or UNIQUE constraint: cannot insert duplicate key (" + m + ").", 2627);
            if (m.Contains("FOREIGN KEY") || m.Contains("CHECK constraint")) return new SqlError("The statement conflicted with a constraint (" + m + ").", 547);
            if (m.Contains("syntax error") || m.Contains("incomplete input")) return new SqlError("Incorrect syntax (" + m + ").", 102);
            return new SqlError(m, 50000);
        }
    }

    public partial class Engine
    {
        static bool Nul(object v) => v == null || v is DBNull;

        static DateTime? Date(object v) =>
            v is string s && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? d : (DateTime?)null;

        static object Round(object v, Func<double, double> f) =>
            Nul(v) ? null : v is long ? v : (object)f(Convert.ToDouble(v, CultureInfo.InvariantCulture));

        static readonly Dictionary<string, string> Parts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            ["year"] = "yy", ["yy"] = "yy", ["yyyy"] = "yy", ["quarter"] = "qq", ["qq"] = "qq", ["q"] = "qq", ["month"] = "mm", ["mm"] = "mm",
            ["m"] = "mm", ["dayofyear"] = "dy", ["dy"] = "dy", ["y"] = "dy", ["day"] = "dd", ["dd"] = "dd", ["d"] = "dd", ["week"] = "wk",
            ["wk"] = "wk", ["ww"] = "wk", ["weekday"] = "dw", ["dw"] = "dw", ["w"] = "dw", ["hour"] = "hh", ["hh"] = "hh", ["minute"] = "mi",
            ["mi"] = "mi", ["n"] = "mi", ["second"] = "ss", ["ss"] = "ss", ["s"] = "ss", ["millisecond"] = "ms", ["ms"] = "ms" };

        static string Part(string p) =>
            Parts.TryGetValue(p, out string v) ? v : throw new SqlError("'" + p + "' is not a recognized datepart option.", 155);

        static DateTime Add(string p, long n, DateTime d) => Part(p) switch
        {
            "yy" => d.AddYears((int)n), "qq" => d.AddMonths(3 * (int)n), "mm" => d.AddMonths((int)n), "wk" => d.AddDays(7 * n),
            "hh" => d.AddHours(n), "mi" => d.AddMinutes(n), "ss" => d.AddSeconds(n), "ms" => d.AddMilliseconds(n), _ => d.AddDays(n)
        };

        /// <summary>DATEDIFF counts the boundaries crossed, as SQL Server does.</summary>
        static long Diff(string p, DateTime x, DateTime y) => Part(p) switch
        {
            "yy" => y.Year - x.Year,
            "qq" => (y.Year * 4 + (y.Month - 1) / 3) - (x.Year * 4 + (x.Month - 1) / 3),
            "mm" => (y.Year * 12 + y.Month) - (x.Year * 12 + x.Month),
            "wk" => (y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).Days / 7,
            "hh" => y.Ticks / TimeSpan.TicksPerHour - x.Ticks / TimeSpan.TicksPerHour,
            "mi" => y.Ticks / TimeSpan.TicksPerMinute - x.Ticks / TimeSpan.TicksPerMinute,
            "ss" => y.Ticks / TimeSpan.TicksPerSecond - x.Ticks / TimeSpan.TicksPerSecond,
            "ms" => y.Ticks / TimeSpan.TicksPerMillisecond - x.Ticks / TimeSpan.TicksPerMillisecond,
            _ => (y.Date - x.Date).Days
        };

        static long DatePart(string p, DateTime d) => Part(p) switch
        {
            "yy" => d.Year, "qq" => (d.Month - 1) / 3 + 1, "mm" => d.Month, "dy" => d.DayOfYear,
            "wk" => (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1, "dw" => (int)d.DayOfWeek + 1,
            "hh" => d.Hour, "mi" => d.Minute, "ss" => d.Second, "ms" => d.Millisecond, _ => d.Day
        };

        static string Str(object v) => Nul(v) ? null : Convert.ToString(v, CultureInfo.InvariantCulture);

        void RegisterFunctions()
        {
            Db.CreateFunction("FLOOR", (object v) => Round(v, Math.Floor));
            Db.CreateFunction("CEILING", (object v) => Round(v, Math.Ceiling));
            Db.CreateFunction("sqlsrv_dt", (object v) => Date(v) is DateTime d ? Tr.Fmt(d) : null);
            Db.CreateFunction("DATEADD", (string p, object n, object v) => Date(v) is DateTime d && !Nul(n) ? Tr.Fmt(Add(p, Tr.Long(n), d)) : null);
            Db.CreateFunction("DATEDIFF", (string p, object a, object b) => Date(a) is DateTime x && Date(b) is DateTime y ? Diff(p, x, y) : (object)null);
            Db.CreateFunction("DATEPART", (string p, object v) => Date(v) is DateTime d ? DatePart(p, d) : (object)null);
            Db.CreateFunction("YEAR", (object v) => Date(v) is DateTime d ? d.Year : (object)null);
            Db.CreateFunction("MONTH", (object v) => Date(v) is DateTime d ? d.Month : (object)null);
            Db.CreateFunction("DAY", (object v) => Date(v) is DateTime d ? d.Day : (object)null);
            Db.CreateFunction("LEN", (object v) => Nul(v) ? null : (object)(long)Str(v).TrimEnd(' ').Length);
            // Only the two-argument form is registered, so CHARINDEX with a start position fails
            // in SQLite. SQL Server accepts an optional third argument.
            Db.CreateFunction("CHARINDEX", (object f, object s) => Nul(f) || Nul(s) ? null : (object)(long)(Str(s).IndexOf(Str(f), StringComparison.OrdinalIgnoreCase) + 1));
            // A negative length is clamped to 0 and gives an empty string. SQL Server raises an
            // invalid length error for LEFT and RIGHT with a negative length.
            Db.CreateFunction("sqlsrv_left", (object s, object n) => Nul(s) || Nul(n) ? null : Str(s).Substring(0, (int)Math.Min(Math.Max(Tr.Long(n), 0), Str(s).Length)));
            Db.CreateFunction("sqlsrv_right", (object s, object n) => Nul(s) || Nul(n) ? null : Str(s).Substring(Str(s).Length - (int)Math.Min(Math.Max(Tr.Long(n), 0), Str(s).Length)));
        }
    }
}
