// Stand-in for System.Data.SqlClient: SQL Server can't be had here, so these classes carry only the
// members the server calls and hand every call on to MariaDB (sql_mode=MSSQL) through MySqlConnector.
// They rewrite only the T-SQL that MariaDB refuses and the code sends, and raise MariaDB's errors as SqlException.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace System.Data.SqlClient
{
    public sealed class SqlException : DbException
    {
        public SqlException(string message, Exception inner) : base(message, inner) { }
        public int Number => (InnerException as MySqlException)?.Number ?? 0;
    }

    public sealed class SqlConnection : IDisposable
    {
        internal readonly MySqlConnection Inner;
        public SqlConnection(string connectionString) { Inner = new MySqlConnection(connectionString); }
        public ConnectionState State => Inner.State;
        public void Open() { SqlCommand.Wrap(() => { Inner.Open(); return 0; }); }
        public SqlTransaction BeginTransaction() => new SqlTransaction(SqlCommand.Wrap(() => Inner.BeginTransaction()));
        public void Close() => Inner.Close();
        public void Dispose() => Inner.Dispose();
    }

    public sealed class SqlTransaction : IDisposable
    {
        internal readonly MySqlTransaction Inner;
        internal SqlTransaction(MySqlTransaction transaction) { Inner = transaction; }
        public void Commit() => SqlCommand.Wrap(() => { Inner.Commit(); return 0; });
        public void Rollback() => SqlCommand.Wrap(() => { Inner.Rollback(); return 0; });
        public void Dispose() => Inner.Dispose();
    }

    public sealed class SqlParameter
    {
        public SqlParameter() { }
        public SqlParameter(string parameterName, object value) { ParameterName = parameterName; Value = value; }
        public SqlParameter(string parameterName, SqlDbType dbType) { ParameterName = parameterName; SqlDbType = dbType; }
        public SqlParameter(string parameterName, SqlDbType dbType, int size) : this(parameterName, dbType) { Size = size; }
        public string ParameterName { get; set; }
        public object Value { get; set; }
        public SqlDbType? SqlDbType { get; set; }
        public int Size { get; set; }
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        internal MySqlParameter ToMySql()
        {
            object value = Value;
            // a date the code passes on as text the way .NET prints one ("G"): SQL Server converts it, MariaDB stores a zero date
            if (value is string text && DateTime.TryParseExact(text, "G", Globalization.CultureInfo.CurrentCulture, Globalization.DateTimeStyles.None, out DateTime date)) value = date;
            // SQL Server converts the strings 'True'/'False' into a bit column; MariaDB would store 0
            if (value is string b && (b.Equals("True", StringComparison.OrdinalIgnoreCase) || b.Equals("False", StringComparison.OrdinalIgnoreCase)))
                value = b.Equals("True", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
            var p = new MySqlParameter(ParameterName, value ?? DBNull.Value) { Direction = Direction };
            if (SqlDbType == Data.SqlDbType.Int) p.MySqlDbType = MySqlDbType.Int32;
            else if (SqlDbType == Data.SqlDbType.BigInt) p.MySqlDbType = MySqlDbType.Int64;
            else if (SqlDbType == Data.SqlDbType.Money) p.MySqlDbType = MySqlDbType.Decimal;
            else if (SqlDbType != null) p.MySqlDbType = MySqlDbType.VarChar;
            return p;
        }
    }

    public sealed class SqlParameterCollection : IEnumerable<SqlParameter>
    {
        private readonly List<SqlParameter> list = new List<SqlParameter>();
        public int Count => list.Count;
        public SqlParameter this[int index] => list[index];
        public SqlParameter this[string name] => list.Find(p => string.Equals(p.ParameterName, name, StringComparison.OrdinalIgnoreCase));
        public SqlParameter Add(SqlParameter p) { list.Add(p); return p; }
        public SqlParameter Add(string name, SqlDbType type) => Add(new SqlParameter(name, type));
        public SqlParameter Add(string name, SqlDbType type, int size) => Add(new SqlParameter(name, type, size));
        public SqlParameter AddWithValue(string name, object value) => Add(new SqlParameter(name, value));
        public void AddRange(SqlParameter[] values) { if (values != null) list.AddRange(values); }
        public void Clear() => list.Clear();
        public IEnumerator<SqlParameter> GetEnumerator() => list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
    }

    public sealed class SqlCommand : IDisposable
    {
        public SqlCommand() { }
        public SqlCommand(string cmdText) { CommandText = cmdText; }
        public SqlCommand(string cmdText, SqlConnection connection) { CommandText = cmdText; Connection = connection; }
        public SqlCommand(string cmdText, SqlConnection connection, SqlTransaction transaction) : this(cmdText, connection) { Transaction = transaction; }
        public SqlTransaction Transaction { get; set; }
        public string CommandText { get; set; }
        public SqlConnection Connection { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public SqlParameterCollection Parameters { get; } = new SqlParameterCollection();

        public int ExecuteNonQuery() => Run(c => c.ExecuteNonQuery());
        public object ExecuteScalar() => Run(c => c.ExecuteScalar());
        public SqlDataReader ExecuteReader() => Run(c => new SqlDataReader(c.ExecuteReader()));
        public SqlDataReader ExecuteReader(CommandBehavior behavior) => Run(c => new SqlDataReader(c.ExecuteReader(behavior)));
        public void Dispose() { }

        internal T Run<T>(Func<MySqlCommand, T> action)
        {
            var pairs = new List<KeyValuePair<SqlParameter, MySqlParameter>>();
            var cmd = new MySqlCommand(CommandType == CommandType.StoredProcedure ? CommandText : Rewrite(CommandText), Connection.Inner, Transaction?.Inner)
            { CommandType = CommandType };
            foreach (SqlParameter p in Parameters)
            {
                MySqlParameter m = p.ToMySql();
                cmd.Parameters.Add(m);
                pairs.Add(new KeyValuePair<SqlParameter, MySqlParameter>(p, m));
            }
            try
            {
                return Wrap(() => action(cmd));
            }
            finally
            {
                foreach (var pair in pairs)
                    if (pair.Key.Direction != ParameterDirection.Input) pair.Key.Value = pair.Value.Value;
            }
        }

        internal static T Wrap<T>(Func<T> action)
        {
            try { return action(); }
            catch (MySqlException ex) { throw new SqlException(ex.Message, ex); }
        }

        private static readonly RegexOptions Opt = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        /// <summary>Rewrites the T-SQL that MariaDB does not take, statement by statement.</summary>
        internal static string Rewrite(string sql)
        {
            if (sql == null) return null;
            var parts = new List<string>();
            foreach (string statement in SplitStatements(sql))
                parts.Add(RewriteStatement(statement));
            return string.Join(";", parts);
        }

        private static IEnumerable<string> SplitStatements(string sql)
        {
            // T-SQL runs "insert ... values (...) select @@identity" as two statements without ';'
            sql = Regex.Replace(sql, @"\)\s*(select\s+@@identity)", ");$1", Opt);
            var result = new List<string>();
            bool quoted = false;
            int start = 0;
            for (int i = 0; i < sql.Length; i++)
            {
                if (sql[i] == '\'') quoted = !quoted;
                else if (sql[i] == ';' && !quoted) { result.Add(sql.Substring(start, i - start)); start = i + 1; }
            }
            string last = sql.Substring(start);
            if (last.Trim().Length > 0 || result.Count == 0) result.Add(last);
            return result;
        }

        private static string RewriteStatement(string s)
        {
            // select top(n) ... -> select ... limit n
            Match top = Regex.Match(s, @"\btop\s*\(?\s*(\d+)\s*\)?\s*", Opt);
            if (top.Success) s = s.Remove(top.Index, top.Length).Insert(top.Index, " ").TrimEnd() + " limit " + top.Groups[1].Value;
            // a+=b, a-=b
            s = Regex.Replace(s, @"((?:\[?\w+\]?\s*\.\s*)?\[?\w+\]?)\s*([+-])=", "$1=$1$2", Opt);
            // delete [T] ... -> delete from [T] ...
            s = Regex.Replace(s, @"^(\s*delete)\s+(?!from\b)(?=\[?\w+\]?(\s|$))", "$1 from ", Opt);
            // update X set A from Y join ... where W -> update Y join ... set A where W
            s = Regex.Replace(s, @"^\s*update\s+\S+\s+set\s+(.*?)\s+from\s+(.*?)\s+where\s+(.*)$", "update $2 set $1 where $3", Opt);
            // select x,* from T [alias] -> select x,T.* from T [alias]
            s = Regex.Replace(s, @",\s*\*\s*from\s+(\[?\w+\]?)(\s+(?:as\s+)?(\w+))?", m =>
            {
                string alias = m.Groups[3].Value;
                bool isAlias = alias.Length > 0 && !Regex.IsMatch(alias, @"^(where|order|group|inner|left|right|join|on|having|limit)$", RegexOptions.IgnoreCase);
                return "," + (isAlias ? alias : m.Groups[1].Value) + ".* from " + m.Groups[1].Value + m.Groups[2].Value;
            }, Opt);
            // update T set A output deleted.C where W -> keep each old C in a variable, then select the output
            Match output = Regex.Match(s, @"^\s*update\s+(\S+)\s+set\s+(.*?)\s+output\s+(.*?)\s+where\s+(.*)$", Opt);
            if (output.Success)
            {
                var columns = new List<string>();
                foreach (Match c in Regex.Matches(output.Groups[3].Value, @"\bdeleted\.(\w+)", Opt)) columns.Add(c.Groups[1].Value);
                string keep = string.Join("", columns.ConvertAll(c => c + "=(@deleted_" + c + ":=" + c + "),"));
                s = string.Join("", columns.ConvertAll(c => "set @deleted_" + c + ":=null;")) + "update " + output.Groups[1].Value + " set " + keep +
                    output.Groups[2].Value + " where " + output.Groups[4].Value + ";select " + Regex.Replace(output.Groups[3].Value, @"\bdeleted\.", "@deleted_", Opt);
            }
            // datediff(unit,a,b) -> timestampdiff(unit,a,b)
            s = Regex.Replace(s, @"\bdatediff\s*\(", "timestampdiff(", Opt);
            // isnull(a,b) -> ifnull(a,b)
            s = Regex.Replace(s, @"\bisnull\s*\(", "ifnull(", Opt);
            // @@identity -> last_insert_id()
            s = Regex.Replace(s, @"@@identity", "last_insert_id()", Opt);
            // information_schema.X -> this database's rows of it, as SQL Server's catalogue is
            s = Regex.Replace(s, @"\binformation_schema\.(\w+)(\s+(?!where\b|join\b|inner\b|left\b|order\b)(\w+))?", m => "(select * from information_schema." +
                m.Groups[1].Value + " where TABLE_SCHEMA=database()) [" + (m.Groups[3].Success ? m.Groups[3].Value : m.Groups[1].Value) + "]", Opt);
            return s;
        }
    }

    public sealed class SqlDataAdapter : IDisposable
    {
        public SqlDataAdapter(SqlCommand selectCommand) { SelectCommand = selectCommand; }
        public SqlDataAdapter(string selectCommandText, SqlConnection connection) { SelectCommand = new SqlCommand(selectCommandText, connection); }
        public SqlCommand SelectCommand { get; set; }
        public int Fill(DataSet dataSet) => Fill(dataSet, "Table");
        public int Fill(DataSet dataSet, string srcTable) => SelectCommand.Run(c => new MySqlDataAdapter(c).Fill(dataSet, srcTable));
        public int Fill(DataTable dataTable) => SelectCommand.Run(c => new MySqlDataAdapter(c).Fill(dataTable));
        public void Dispose() { }
    }

    public sealed class SqlDataReader : IDisposable
    {
        private readonly MySqlDataReader inner;
        internal SqlDataReader(MySqlDataReader reader) { inner = reader; }
        public object this[string name] => inner[name];
        public object this[int index] => inner[index];
        public bool HasRows => inner.HasRows;
        public bool Read() => SqlCommand.Wrap(() => inner.Read());
        public void Close() => inner.Close();
        public void Dispose() => inner.Dispose();
    }
}
