/*
 * Wraps ADO.NET calls against SQL Server. Each public method opens a new SqlConnection from the
 * given connection string, runs one command and disposes everything before it returns. The private
 * Execute holds the shared open, run and clean-up sequence, and the public methods differ only in
 * the delegate they pass: a row count, a scalar, or a filled DataTable. Because Execute detaches
 * the parameters again, callers can reuse one SqlParameter array across several calls.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace prileVex.Helper
{
    /// <summary>
    /// 数据库访问
    /// </summary>
    static class DbHelper
    {
        /// <summary>
        /// Parameters are cleared in finally, even when the action throws. A SqlParameter can
        /// belong to only one command's collection at a time, so without this step the caller's
        /// array could not be added to the next command.
        /// </summary>
        private static T Execute<T>(string connStr, CommandType commandType, string cmdText, SqlParameter[] parameters, Func<SqlCommand, T> action)
        {
            using (SqlConnection conn = new SqlConnection(connStr))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(cmdText, conn))
                {
                    cmd.CommandType = commandType;
                    cmd.Parameters.AddRange(parameters);
                    try { return action(cmd); }
                    finally { cmd.Parameters.Clear(); }
                }
            }
        }

        public static int ExecuteNonQuery(string connStr, string cmdText, params SqlParameter[] parameters)
        {
            return Execute(connStr, CommandType.Text, cmdText, parameters, cmd => cmd.ExecuteNonQuery());
        }

        /// <summary>
        /// 第一行第一列：无记录为null，值为NULL时为DBNull
        /// </summary>
        public static object ExecuteScalar(string connStr, string cmdText, params SqlParameter[] parameters)
        {
            return Execute(connStr, CommandType.Text, cmdText, parameters, cmd => cmd.ExecuteScalar());
        }

        /// <summary>
        /// 第一行第一列转为T：无记录为default(T)，值为NULL时抛出异常
        /// </summary>
        public static T ExecuteScalar<T>(string connStr, string cmdText, params SqlParameter[] parameters)
        {
            object obj = ExecuteScalar(connStr, cmdText, parameters);
            // Convert.ChangeType adapts the database type to T. An int count stays an int, a
            // bigint narrows to int when T is int, and a value too large for T throws
            // OverflowException.
            return obj == null ? default(T) : (T)Convert.ChangeType(obj, typeof(T));
        }

        public static DataTable ExecuteDataTable(string connStr, string cmdText, params SqlParameter[] parameters)
        {
            return ExecuteDataTable(connStr, CommandType.Text, cmdText, parameters);
        }

        public static DataTable ExecuteDataTable(string connStr, CommandType commandType, string cmdText, params SqlParameter[] parameters)
        {
            return Execute(connStr, commandType, cmdText, parameters, cmd =>
            {
                DataTable dt = new DataTable();
                using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                {
                    // Fill reads the first result set into the table, and the connection is still
                    // open from Execute at this point.
                    sda.Fill(dt);
                }
                return dt;
            });
        }

        public static DataRow ExecuteDataRow(string connStr, string cmdText, params SqlParameter[] parameters)
        {
            DataTable dt = ExecuteDataTable(connStr, cmdText, parameters);
            // Returns null when the query returns no rows. Rows after the first are discarded.
            return dt.Rows.Count > 0 ? dt.Rows[0] : null;
        }

        /// <summary>
        /// 表的主键列名
        /// </summary>
        public static string GetPrimaryKey(string connStr, string tableName)
        {
            string sql = "select k.COLUMN_NAME from INFORMATION_SCHEMA.KEY_COLUMN_USAGE k join INFORMATION_SCHEMA.TABLE_CONSTRAINTS t on k.CONSTRAINT_SCHEMA=t.CONSTRAINT_SCHEMA and k.CONSTRAINT_NAME=t.CONSTRAINT_NAME where t.CONSTRAINT_TYPE='PRIMARY KEY' and k.TABLE_NAME=@TableName order by k.ORDINAL_POSITION";
            // For a composite key, only the first column by ORDINAL_POSITION comes back, and a
            // table without a primary key yields null. A null tableName is sent as an empty string
            // because a SqlParameter whose Value is null counts as not supplied.
            return ExecuteScalar<string>(connStr, sql, new SqlParameter("@TableName", tableName ?? string.Empty));
        }
    }
}
