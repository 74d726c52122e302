// Stand-in for SQL Server (see README): the T-SQL engine. It keeps the data in one SQLite file and
// runs the T-SQL this project sends by translating each statement to SQLite SQL (EngineSql.cs);
// SQLite does the data work. Columns keep their SQL Server type names in SQLite, so results come
// back typed as SQL Server types them. Stored procedures are kept as text in __procedures and
// interpreted on call.
// What it runs: SELECT/INSERT/UPDATE/DELETE (TOP n, also in subqueries; UPDATE ... FROM with the
// updated table first in FROM), several statements in a batch, IF [NOT] EXISTS / IF ... ELSE,
// WHILE, BEGIN...END, BEGIN TRY/CATCH, BEGIN TRAN/COMMIT/ROLLBACK, DECLARE, SET @v = ...,
// SELECT @v = ..., EXEC proc args [OUTPUT], RETURN n, RAISERROR, CREATE/ALTER/DROP PROCEDURE,
// CREATE/DROP TABLE, CREATE INDEX, SET options (no-ops), @@ROWCOUNT, @@IDENTITY, SCOPE_IDENTITY(),
// ERROR_MESSAGE(), sys.tables, OBJECT_ID(), and the functions ISNULL, GETDATE, CONVERT, CAST,
// FLOOR, CEILING, DATEADD, DATEDIFF, DATEPART, YEAR/MONTH/DAY, LEN, CHARINDEX, LEFT, RIGHT and
// what SQLite itself has (COUNT, MAX, SUBSTRING, UPPER, LTRIM, REPLACE, ABS, ROUND, COALESCE ...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public partial class Engine
    {
        internal readonly object Gate = new object();
        internal readonly SqliteConnection Db;
        internal Dictionary<string, List<Column>> Catalog;
        readonly Dictionary<string, Proc> procs = new Dictionary<string, Proc>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Opens or creates the SQLite file; a new file gets the tables and procedures of
        /// the schema file, an existing one the schema file's procedures as they are now.</summary>
        public Engine(string sqlitePath, string schemaFile)
        {
            bool isNew = !File.Exists(sqlitePath) || new FileInfo(sqlitePath).Length == 0;
            Db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = sqlitePath, Pooling = false }.ToString());
            Db.Open();
            RegisterFunctions();
            Run("CREATE TABLE IF NOT EXISTS __procedures (name TEXT PRIMARY KEY COLLATE NOCASE, body TEXT)");
            LoadCatalog();
            if (!isNew) { RunFile(schemaFile, true); return; }
            try { RunFile(schemaFile); }
            catch { Db.Close(); File.Delete(sqlitePath); throw; }
        }

        public ISession OpenSession() => new Session(this);

        /// <summary>Runs a T-SQL file whose batches are separated by lines "GO" (the schema,
        /// sample rows); with proceduresOnly only its CREATE PROCEDURE batches, replacing.</summary>
        public void RunFile(string path, bool proceduresOnly = false)
        {
            var session = new Session(this) { Replace = proceduresOnly };
            string[] batches = Regex.Split(File.ReadAllText(path), @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            foreach (string batch in batches)
            {
                try
                {
                    var t = Tr.Lex(batch);
                    if (proceduresOnly && !(t.Count > 1 && t[0].Is("CREATE") && (t[1].Is("PROC") || t[1].Is("PROCEDURE")))) continue;
                    session.ExecuteBatch(batch, null);
                }
                catch (SqlError e)
                {
                    string first = batch.Trim().Split('\n')[0].Trim();
                    throw new SqlError(Path.GetFileName(path) + ": " + e.Message + " (batch \"" + first + "\")", e.Number);
                }
            }
        }

        internal int Run(string sql, Dictionary<string, object> p = null)
        {
            using (var cmd = Cmd(sql, p))
                try { return cmd.ExecuteNonQuery(); }
                catch (SqliteException e) { throw Tr.MapError(e); }
        }

        internal SqliteCommand Cmd(string sql, Dictionary<string, object> p)
        {
            var cmd = Db.CreateCommand();
            cmd.CommandText = sql;
            if (p != null) foreach (var kv in p) cmd.Parameters.AddWithValue("@" + kv.Key, kv.Value ?? DBNull.Value);
            return cmd;
        }

        internal object Scalar(string sql, Dictionary<string, object> p = null)
        {
            using (var cmd = Cmd(sql, p))
                try { object v = cmd.ExecuteScalar(); return v is DBNull ? null : v; }
                catch (SqliteException e) { throw Tr.MapError(e); }
        }

        /// <summary>Table name -> columns with their SQL Server types, read from SQLite's declared types.</summary>
        internal void LoadCatalog()
        {
            var cat = new Dictionary<string, List<Column>>(StringComparer.OrdinalIgnoreCase);
            var names = new List<string>();
            using (var cmd = Cmd("SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite%' AND name NOT LIKE '\\_\\_%' ESCAPE '\\'", null))
            using (var r = cmd.ExecuteReader()) while (r.Read()) names.Add(r.GetString(0));
            foreach (string n in names)
            {
                var cols = new List<Column>();
                using (var cmd = Cmd("PRAGMA table_info(" + Tr.Quote(n) + ")", null))
                using (var r = cmd.ExecuteReader())
                    while (r.Read()) cols.Add(new Column { Name = r.GetString(1), Type = Tr.MapType(r.GetString(2)) ?? SqlType.NVarChar });
                cat[n] = cols;
            }
            Catalog = cat;
        }

        internal Proc GetProc(string name)
        {
            if (procs.TryGetValue(name, out Proc p)) return p;
            string text = Scalar("SELECT body FROM __procedures WHERE name = @n", new Dictionary<string, object> { ["n"] = name }) as string;
            if (text == null) return null;
            return procs[name] = Proc.Parse(text);
        }

        internal void DropProcCache(string name) => procs.Remove(name);
    }

    /// <summary>A stored procedure: its parameters and its parsed body.</summary>
    class Proc
    {
        public string Name;
        public List<(string Name, SqlType Type, bool HasDefault, object Default, bool Out)> Params = new List<(string, SqlType, bool, object, bool)>();
        public List<Stmt> Body;

        public static Proc Parse(string text)
        {
            var t = Tr.Lex(text);
            int i = 0;
            while (!t[i].Is("PROC") && !t[i].Is("PROCEDURE")) i++;
            var p = new Proc();
            for (i++; i < t.Count && !t[i].Is("AS") && (t[i].K == 'i' || t[i].Op(".")); i++) if (t[i].K == 'i') p.Name = t[i].S;
            bool paren = i < t.Count && t[i].Op("(");
            if (paren) i++;
            while (i < t.Count && t[i].K == 'v')
            {
                string name = t[i++].S;
                if (t[i].Is("AS")) i++;
                SqlType type = Tr.MapType(t[i++].S) ?? SqlType.NVarChar;
                // The length or precision in parentheses is skipped and not kept, because a
                // parameter holds only its SqlType.
                if (t[i].Op("(")) i = Tr.Match(t, i) + 1;
                bool hasDefault = false, output = false; object def = null;
                if (t[i].Op("="))
                {
                    hasDefault = true; i++;
                    bool neg = t[i].Op("-"); if (neg) i++;
                    def = t[i].K == 's' ? t[i].S : t[i].K == 'n' ? Tr.Number((neg ? "-" : "") + t[i].S) : null;
                    i++;
                }
                if (t[i].Is("OUT") || t[i].Is("OUTPUT")) { output = true; i++; }
                if (t[i].Is("READONLY")) i++;
                p.Params.Add((name, type, hasDefault, def, output));
                if (t[i].Op(",")) i++;
            }
            if (paren && t[i].Op(")")) i++;
            while (i < t.Count && !t[i].Is("AS")) i++;
            p.Body = new Parser(t, i + 1).All();
            return p;
        }
    }

    /// <summary>A parsed statement: Kind is BLOCK, IF, WHILE, TRY, BEGINTRAN or the statement's
    /// first keyword; T holds its tokens (the condition for IF/WHILE).</summary>
    class Stmt
    {
        public string Kind;
        public List<Tok> T;
        public Stmt A, B;
        public List<Stmt> Body;
    }

    /// <summary>Splits T-SQL tokens into statements (T-SQL needs no ';' between them).</summary>
    class Parser
    {
        static readonly HashSet<string> Starts = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "SELECT", "INSERT", "UPDATE", "DELETE", "EXEC", "EXECUTE", "IF", "ELSE", "BEGIN", "END", "DECLARE", "SET",
            "RETURN", "WHILE", "CREATE", "DROP", "ALTER", "PRINT", "RAISERROR", "TRUNCATE", "COMMIT",
            "ROLLBACK", "BREAK", "CONTINUE", "USE" };
        readonly List<Tok> t;
        int p;

        public Parser(List<Tok> tokens, int start = 0) { t = tokens; p = start; }

        public List<Stmt> All()
        {
            var l = new List<Stmt>();
            while (Skip()) l.Add(One());
            return l;
        }

        bool Skip() { while (p < t.Count && t[p].Op(";")) p++; return p < t.Count; }
        bool At(int i, string w) => i < t.Count && t[i].Is(w);
        Exception Syntax() => new SqlError("Incorrect syntax near '" + (p < t.Count ? t[p].S : "end of batch") + "'.", 102);

        Stmt One()
        {
            if (!Skip()) throw Syntax();
            Tok k = t[p];
            if (k.Is("BEGIN"))
            {
                if (At(p + 1, "TRAN") || At(p + 1, "TRANSACTION")) { p += 2; return new Stmt { Kind = "BEGINTRAN" }; }
                if (At(p + 1, "TRY"))
                {
                    p += 2;
                    var s = new Stmt { Kind = "TRY", A = new Stmt { Kind = "BLOCK", Body = Until("TRY") } };
                    if (!At(p, "BEGIN") || !At(p + 1, "CATCH")) throw Syntax();
                    p += 2;
                    s.B = new Stmt { Kind = "BLOCK", Body = Until("CATCH") };
                    return s;
                }
                p++;
                return new Stmt { Kind = "BLOCK", Body = Until(null) };
            }
            if (k.Is("IF") || k.Is("WHILE"))
            {
                p++;
                var s = new Stmt { Kind = k.S.ToUpperInvariant(), T = Scan(p, null) };
                s.A = One();
                int q = p;
                while (q < t.Count && t[q].Op(";")) q++;
                if (s.Kind == "IF" && At(q, "ELSE")) { p = q + 1; s.B = One(); }
                return s;
            }
            if ((k.Is("CREATE") || k.Is("ALTER")) && (At(p + 1, "PROC") || At(p + 1, "PROCEDURE")))
            {
                var s = new Stmt { Kind = k.S.ToUpperInvariant(), T = t.GetRange(p, t.Count - p) };
                p = t.Count;
                return s;
            }
            if (k.Is("COMMIT") || k.Is("ROLLBACK"))
            {
                p++;
                if (At(p, "TRAN") || At(p, "TRANSACTION") || At(p, "WORK")) p++;
                return new Stmt { Kind = k.S.ToUpperInvariant() };
            }
            if (k.K != 'i' || !Starts.Contains(k.S) || k.Is("ELSE") || k.Is("END")) throw Syntax();
            return new Stmt { Kind = k.S.ToUpperInvariant(), T = Scan(p + 1, k.S.ToUpperInvariant()) };
        }

        List<Stmt> Until(string second)
        {
            var l = new List<Stmt>();
            while (true)
            {
                if (!Skip()) throw Syntax();
                if (t[p].Is("END") && (second == null || At(p + 1, second))) { p += second == null ? 1 : 2; return l; }
                l.Add(One());
            }
        }

        /// <summary>Tokens from p up to where the next statement starts (from i on).</summary>
        List<Tok> Scan(int i, string kind)
        {
            int depth = 0, cases = 0;
            bool ownSelect = kind == "INSERT", ownSet = kind == "UPDATE";
            for (; i < t.Count; i++)
            {
                Tok k = t[i];
                if (k.Op("(")) depth++;
                else if (k.Op(")")) depth--;
                if (depth != 0) continue;
                if (k.Op(";")) break;
                if (k.Is("VALUES")) ownSelect = false;
                if (k.Is("CASE")) cases++;
                else if (k.Is("END") && cases > 0) cases--;
                else if (cases == 0 && k.K == 'i' && !k.Q && Starts.Contains(k.S))
                {
                    Tok prev = t[i - 1];
                    if (k.Is("SELECT") && (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT"))) continue;
                    if (k.Is("SELECT") && ownSelect) { ownSelect = false; continue; }
                    if (k.Is("SET") && ownSet) { ownSet = false; continue; }
                    break;
                }
            }
            var r = t.GetRange(p, i - p);
            p = i;
            return r;
        }
    }

    class Var
    {
        public SqlType T;
        public object V;
    }

    /// <summary>One batch or procedure call: its variables, results and return value.</summary>
    class Ctx
    {
        public Dictionary<string, Var> V = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
        public List<StatementResult> Out;
        public int? Ret;
        public string Src;
        public int Depth;
        public Var Find(string name) => V.TryGetValue(name, out Var v) ? v : null;
    }

    enum Flow { Next, Return, Break, Continue }

    partial class Session : ISession
    {
        internal readonly Engine E;
        internal bool NoCount, Replace;
        internal object Identity;
        internal long RowCount;
        internal string ErrMsg;
        internal int ErrNum, Tran;

        public Session(Engine engine) { E = engine; }

        public List<StatementResult> ExecuteBatch(string sql, List<Parameter> parameters)
        {
            lock (E.Gate)
            {
                var c = new Ctx { Out = new List<StatementResult>(), Src = sql };
                if (parameters != null)
                    foreach (var p in parameters) c.V[p.Name] = new Var { T = p.Type, V = Tr.Conv(Tr.ToDb(p.Value), p.Type) };
                Guard(() => { foreach (var s in new Parser(Tr.Lex(sql)).All()) if (Exec(s, c) == Flow.Return) break; });
                if (parameters != null)
                    foreach (var p in parameters) if (p.IsOutput) p.Value = Tr.Conv(Tr.ToDb(c.V[p.Name].V), p.Type);
                return c.Out;
            }
        }

        public List<StatementResult> ExecuteProcedure(string name, List<Parameter> parameters, out int returnStatus)
        {
            lock (E.Gate)
            {
                var results = new List<StatementResult>();
                int ret = 0;
                Guard(() => ret = CallProc(name, parameters ?? new List<Parameter>(), results, 0));
                returnStatus = ret;
                return results;
            }
        }

        /// <summary>A transaction left open by a call ends with it: committed, or rolled back on
        /// error. Every error reaches the client as a SqlError.</summary>
        void Guard(Action a)
        {
            try { a(); }
            catch (Exception e)
            {
                // An error that leaves the call rolls back any open transaction here, and a call
                // that ends normally commits it at the end of Guard. SQL Server instead keeps an
                // open transaction on the connection across batches. By default it also leaves the
                // transaction open after most statement errors.
                if (Tran > 0) { Tran = 0; E.Run("ROLLBACK"); }
                if (e is SqlError) throw;
                throw new SqlError("Incorrect or unsupported T-SQL (" + e.Message + ").", 102);
            }
            if (Tran > 0) { Tran = 0; E.Run("COMMIT"); }
        }

        internal int CallProc(string name, List<Parameter> ps, List<StatementResult> outList, int depth)
        {
            name = name.Split('.').Last().Trim().Trim('[', ']');
            if (depth > 32) throw new SqlError("Maximum stored procedure nesting level exceeded (limit 32).", 217);
            Proc pr = E.GetProc(name) ?? throw new SqlError("Could not find stored procedure '" + name + "'.", 2812);
            var c = new Ctx { Out = outList, Depth = depth + 1 };
            var bound = new Parameter[pr.Params.Count];
            foreach (var p in ps.Where(p => p.Name != null))
                if (!pr.Params.Any(d => string.Equals(d.Name, p.Name, StringComparison.OrdinalIgnoreCase)))
                    throw new SqlError(p.Name + " is not a parameter for procedure " + pr.Name + ".", 8145);
            for (int i = 0; i < pr.Params.Count; i++)
            {
                var d = pr.Params[i];
                bound[i] = ps.FirstOrDefault(p => string.Equals(p.Name, d.Name, StringComparison.OrdinalIgnoreCase))
                           ?? (i < ps.Count && ps[i].Name == null ? ps[i] : null);
                if (bound[i] == null && !d.HasDefault)
                    throw new SqlError("Procedure or function '" + pr.Name + "' expects parameter '" + d.Name + "', which was not supplied.", 201);
                c.V[d.Name] = new Var { T = d.Type, V = Tr.Conv(Tr.ToDb(bound[i] != null ? bound[i].Value : d.Default), d.Type) };
            }
            bool noCount = NoCount;
            try { foreach (var s in pr.Body) if (Exec(s, c) == Flow.Return) break; }
            finally { NoCount = noCount; }
            for (int i = 0; i < pr.Params.Count; i++)
                if (pr.Params[i].Out && bound[i] != null && bound[i].IsOutput)
                    bound[i].Value = Tr.Conv(Tr.ToDb(c.V[pr.Params[i].Name].V), bound[i].Type);
            return c.Ret ?? 0;
        }

        Flow Exec(Stmt s, Ctx c)
        {
            switch (s.Kind)
            {
                case "BLOCK":
                    foreach (var x in s.Body) { Flow f = Exec(x, c); if (f != Flow.Next) return f; }
                    return Flow.Next;
                case "IF":
                    return Cond(s.T, c) ? Exec(s.A, c) : s.B != null ? Exec(s.B, c) : Flow.Next;
                case "WHILE":
                    while (Cond(s.T, c))
                    {
                        Flow f = Exec(s.A, c);
                        if (f == Flow.Break) break;
                        if (f == Flow.Return) return f;
                    }
                    return Flow.Next;
                case "TRY":
                    try { return Exec(s.A, c); }
                    catch (SqlError e) { ErrMsg = e.Message; ErrNum = e.Number; return Exec(s.B, c); }
                case "BEGINTRAN":
                    if (Tran++ == 0) E.Run("BEGIN");
                    return Flow.Next;
                case "COMMIT":
                    // A COMMIT with no open transaction does nothing here, where SQL Server raises
                    // error 3902. Nested BEGIN TRAN only raises the count, so the work is
                    // committed just when the count returns to 0.
                    if (Tran > 0 && --Tran == 0) E.Run("COMMIT");
                    return Flow.Next;
                case "ROLLBACK":
                    // A ROLLBACK with no open transaction does nothing here, where SQL Server
                    // raises error 3903. One ROLLBACK drops every nesting level at once, as in SQL
                    // Server.
                    if (Tran > 0) { Tran = 0; E.Run("ROLLBACK"); }
                    return Flow.Next;
                case "SELECT": Select(s.T, c); return Flow.Next;
                case "INSERT": case "UPDATE": case "DELETE": case "TRUNCATE": Dml(s.T, c); return Flow.Next;
                case "SET": SetStmt(s.T, c); return Flow.Next;
                case "DECLARE": Declare(s.T, c); return Flow.Next;
                case "EXEC": case "EXECUTE": ExecStmt(s.T, c); return Flow.Next;
                case "RETURN":
                    c.Ret = s.T.Count > 1 ? (int)Tr.Long(Eval(s.T, 1, s.T.Count, c) ?? 0L) : 0;
                    return Flow.Return;
                case "BREAK": return Flow.Break;
                case "CONTINUE": return Flow.Continue;
                case "CREATE": case "ALTER": case "DROP": Ddl(s, c); return Flow.Next;
                case "RAISERROR": Raise(s.T, c); return Flow.Next;
                default: return Flow.Next; // PRINT, USE
            }
        }

        bool Cond(List<Tok> t, Ctx c)
        {
            var tr = new Tr(this, c);
            string sql = "SELECT CASE WHEN " + tr.Sql(t, 0, t.Count) + " THEN 1 ELSE 0 END";
            return Tr.Long(E.Scalar(sql, tr.P) ?? 0L) == 1;
        }

        object Eval(List<Tok> t, int a, int b, Ctx c)
        {
            var tr = new Tr(this, c);
            string sql = "SELECT " + tr.Sql(t, a, b);
            return E.Scalar(sql, tr.P);
        }

        void Assign(Ctx c, string name, object raw)
        {
            Var v = c.Find(name) ?? throw new SqlError("Must declare the scalar variable \"" + name + "\".", 137);
            v.V = Tr.Conv(raw, v.T);
        }

        void Select(List<Tok> t, Ctx c)
        {
            var items = Tr.Items(t, 0, out int end);
            if (items.Count > 0 && t[items[0].A].K == 'v' && items[0].B > items[0].A + 1 && t[items[0].A + 1].Op("="))
            {
                // SELECT @a = x, @b = y FROM ...: the last row's values go to the variables.
                var q = t.GetRange(0, items[0].A);
                for (int i = 0; i < items.Count; i++)
                {
                    if (i > 0) q.Add(new Tok { K = 'o', S = "," });
                    q.AddRange(t.GetRange(items[i].A + 2, items[i].B - items[i].A - 2));
                }
                q.AddRange(t.GetRange(end, t.Count - end));
                var res = Query(q, c);
                if (res.Rows.Count > 0)
                    for (int i = 0; i < items.Count; i++) Assign(c, t[items[i].A].S, Tr.ToDb(res.Rows[res.Rows.Count - 1][i]));
                RowCount = res.Rows.Count;
                return;
            }
            var r = Query(t, c);
            RowCount = r.Rows.Count;
            c.Out.Add(r);
        }

        StatementResult Query(List<Tok> t, Ctx c)
        {
            var tr = new Tr(this, c);
            string sql = tr.Sql(t, 0, t.Count);
            List<(string Name, SqlType? Type)> shape = null;
            try { shape = tr.Shape(t, 0); } catch (Exception) { }
            using (var cmd = E.Cmd(sql, tr.P))
            {
                try
                {
                    using (var r = cmd.ExecuteReader())
                    {
                        int n = r.FieldCount;
                        bool known = shape != null && shape.Count == n;
                        var res = new StatementResult { Columns = new List<Column>(), Rows = new List<object[]>() };
                        var types = new SqlType?[n];
                        for (int i = 0; i < n; i++)
                        {
                            res.Columns.Add(new Column { Name = known ? shape[i].Name : r.GetName(i) });
                            types[i] = known ? shape[i].Type : null;
                            if (types[i] == null) try { types[i] = Tr.MapType(r.GetDataTypeName(i)); } catch (Exception) { }
                        }
                        while (r.Read())
                        {
                            var row = new object[n];
                            for (int i = 0; i < n; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                            res.Rows.Add(row);
                        }
                        for (int i = 0; i < n; i++)
                        {
                            SqlType ty = types[i] ?? Tr.RuntimeType(res.Rows, i);
                            res.Columns[i].Type = ty;
                            foreach (var row in res.Rows) row[i] = Tr.Conv(row[i], ty);
                        }
                        return res;
                    }
                }
                catch (SqliteException e) { throw Tr.MapError(e); }
            }
        }

        void Dml(List<Tok> t, Ctx c)
        {
            t = Tr.Rewrite(t);
            var tr = new Tr(this, c);
            int n = E.Run(tr.Sql(t, 0, t.Count), tr.P);
            RowCount = n;
            if (t[0].Is("INSERT") && n > 0) Identity = E.Scalar("SELECT last_insert_rowid()");
            if (!NoCount) c.Out.Add(new StatementResult { RowCount = n });
        }

        void SetStmt(List<Tok> t, Ctx c)
        {
            if (t.Count > 2 && t[1].K == 'v') Assign(c, t[1].S, Eval(t, 3, t.Count, c));
            else if (t.Count > 2 && t[1].Is("NOCOUNT")) NoCount = t[2].Is("ON");
        }

        void Declare(List<Tok> t, Ctx c)
        {
            int i = 1;
            while (i < t.Count)
            {
                string name = t[i++].S;
                if (t[i].Is("AS")) i++;
                // Table variables are refused with error 102 here, though SQL Server supports
                // DECLARE @t TABLE.
                if (t[i].Is("TABLE")) throw new SqlError("Table variables are not supported by this stand-in.", 102);
                var v = new Var { T = Tr.MapType(t[i++].S) ?? SqlType.NVarChar };
                // The declared length or precision is skipped and not kept, because Var holds only
                // its SqlType. So a string longer than an NVARCHAR(n) variable keeps all its
                // characters, where SQL Server truncates it to n.
                if (i < t.Count && t[i].Op("(")) i = Tr.Match(t, i) + 1;
                c.V[name] = v;
                if (i < t.Count && t[i].Op("="))
                {
                    int e = Tr.NextComma(t, i + 1, t.Count);
                    v.V = Tr.Conv(Eval(t, i + 1, e, c), v.T);
                    i = e;
                }
                if (i < t.Count && t[i].Op(",")) i++;
            }
        }

        void ExecStmt(List<Tok> t, Ctx c)
        {
            int i = 1;
            string retVar = null;
            if (t[i].K == 'v' && t[i + 1].Op("=")) { retVar = t[i].S; i += 2; }
            string name = t[i++].S;
            while (i + 1 < t.Count && t[i].Op(".")) { name = t[i + 1].S; i += 2; }
            var ps = new List<Parameter>();
            var outVars = new List<(Parameter P, string Var)>();
            while (i < t.Count)
            {
                int e = Tr.NextComma(t, i, t.Count), a = i;
                i = e + 1;
                string pname = null;
                if (t[a].K == 'v' && a + 1 < e && t[a + 1].Op("=")) { pname = t[a].S; a += 2; }
                bool output = e - 1 > a && (t[e - 1].Is("OUTPUT") || t[e - 1].Is("OUT"));
                if (output) e--;
                if (t[a].Is("DEFAULT")) continue;
                var p = new Parameter { Name = pname, IsOutput = output };
                Var v = e - a == 1 && t[a].K == 'v' ? c.Find(t[a].S) : null;
                if (v != null) { p.Type = v.T; p.Value = v.V; }
                else { object raw = Eval(t, a, e, c); p.Type = Tr.RuntimeType(new List<object[]> { new[] { raw } }, 0); p.Value = Tr.Conv(raw, p.Type); }
                ps.Add(p);
                if (output && v != null) outVars.Add((p, t[a].S));
            }
            int ret = CallProc(name, ps, c.Out, c.Depth);
            foreach (var o in outVars) Assign(c, o.Var, Tr.ToDb(o.P.Value));
            if (retVar != null) Assign(c, retVar, (long)ret);
        }

        void Raise(List<Tok> t, Ctx c)
        {
            int a = t[1].Op("(") ? 2 : 1, e = Tr.NextComma(t, a, t.Count);
            string msg = Convert.ToString(Eval(t, a, e, c));
            int e3 = Tr.NextComma(t, e + 1, t.Count);
            long severity = e + 1 < t.Count ? Tr.Long(Eval(t, e + 1, e3, c)) : 16;
            // A severity of 10 or less does nothing here, where SQL Server sends the text as an
            // informational message. Above 10, the error always gets number 50000. Only the first
            // argument is used as the message, so printf-style placeholders such as %s or %d are
            // not filled from the later arguments, as SQL Server would fill them.
            if (severity > 10) throw new SqlError(msg, 50000);
        }

        void Ddl(Stmt s, Ctx c)
        {
            var t = s.T;
            bool create = t[0].Is("CREATE"), alter = t[0].Is("ALTER");
            if (t[1].Is("PROC") || t[1].Is("PROCEDURE"))
            {
                if (!create && !alter)
                {
                    for (int i = 2; i < t.Count; i++)
                    {
                        if (t[i].K != 'i' || t[i].Is("dbo") || (i + 1 < t.Count && t[i + 1].Op("."))) continue;
                        if (E.Run("DELETE FROM __procedures WHERE name = @n", new Dictionary<string, object> { ["n"] = t[i].S }) == 0)
                            throw new SqlError("Cannot drop the procedure '" + t[i].S + "', because it does not exist or you do not have permission.", 3701);
                        E.DropProcCache(t[i].S);
                    }
                    return;
                }
                string text = c.Src.Substring(t[0].Pos);
                Proc p = Proc.Parse(text);
                var args = new Dictionary<string, object> { ["n"] = p.Name, ["b"] = text };
                if (create && !Replace && E.Scalar("SELECT 1 FROM __procedures WHERE name = @n", args) != null)
                    throw new SqlError("There is already an object named '" + p.Name + "' in the database.", 2714);
                E.Run("INSERT OR REPLACE INTO __procedures (name, body) VALUES (@n, @b)", args);
                E.DropProcCache(p.Name);
                return;
            }
            var tr = new Tr(this, c);
            // CLUSTERED and NONCLUSTERED are dropped because SQLite has no such kinds of index.
            // Every index built here is therefore an ordinary SQLite index, whatever the T-SQL
            // asked for.
            var f = t.Where(x => !x.Is("CLUSTERED") && !x.Is("NONCLUSTERED")).ToList();
            if (t[0].Is("DROP") && t[1].Is("INDEX")) f = f.TakeWhile(x => !x.Is("ON")).ToList(); // DROP INDEX name ON table
            string sql = create && t[1].Is("TABLE") ? tr.CreateTable(f) : tr.Sql(f, 0, f.Count);
            E.Run(sql, tr.P);
            E.LoadCatalog();
        }
    }
}
