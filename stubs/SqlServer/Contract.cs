// Stand-in for SQL Server (see README): the types that the TDS front end (Tds*.cs) and the
// T-SQL engine (Engine*.cs) share.
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
    /// <summary>The SQL Server types this project's schema and parameters use.</summary>
    public enum SqlType { Bit, TinyInt, SmallInt, Int, BigInt, Float, NVarChar, DateTime }

    public class Column
    {
        public string Name;
        public SqlType Type;
    }

    /// <summary>A parameter of an RPC call (stored procedure or sp_executesql). The engine writes
    /// the final value of an output parameter back into Value.</summary>
    public class Parameter
    {
        public string Name;          // with its leading '@'
        public SqlType Type;
        public object Value;         // null, bool, byte, short, int, long, double, string or DateTime
        public bool IsOutput;
    }

    /// <summary>What one statement gave back: a result set (Columns not null), a row count
    /// (RowCount >= 0), or neither.</summary>
    public class StatementResult
    {
        public List<Column> Columns;
        public List<object[]> Rows;
        public int RowCount = -1;
    }

    /// <summary>A T-SQL error; the front end sends it as an ERROR token.</summary>
    public class SqlError : Exception
    {
        public int Number;
        public SqlError(string message, int number = 50000) : base(message) { Number = number; }
    }

    /// <summary>What the TDS front end calls. One Session per client connection; the engine
    /// serialises work on the shared database.</summary>
    public interface ISession
    {
        /// <summary>A SQL batch, or sp_executesql's statement with its parameters.</summary>
        List<StatementResult> ExecuteBatch(string sql, List<Parameter> parameters);

        /// <summary>A stored procedure call; output parameters get their values, and the
        /// procedure's RETURN value (0 by default) is given back.</summary>
        List<StatementResult> ExecuteProcedure(string name, List<Parameter> parameters, out int returnStatus);
    }
}
