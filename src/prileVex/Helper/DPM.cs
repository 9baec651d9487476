/*
 * Runs database work against Global.ConnStr and logs command text through FileHelper.WriteFile.
 * getList, getPage and getView call a stored procedure whose name the caller passes in as mark,
 * fill a DataSet table named result_table and return it as JSON inside a response object. getList
 * and getPage also return the procedure's @rowCount and @columnCount output values. GetDataReader,
 * GetDataScalar and GetNonQuery run parameterized text SQL and rethrow any SqlException as a plain
 * Exception that keeps only the message. Each method opens its own connection, so the calls need
 * no set-up order between them.
 */
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;


namespace prileVex.Helper
{
    class DPM
    {
        /// <param name="pdClient">客户端类型</param>
        /// <param name="mark">执行的存储过程</param>
        /// <param name="rowStart">开始行</param>
        /// <param name="rowEnd">结束行</param>
        /// <param name="filter">filter条件</param>
        /// <param name="sortBy">排序</param>
        public static ListResponse getList(string pdClient, string mark, int rowStart, int rowEnd, int corpId, string filter = "", string sortBy = "")
        {
            // The response is created before the try block. If anything fails, the caller still
            // gets this object with only the fields set so far, and statusCode stays unset instead
            // of "ok".
            ListResponse result = new ListResponse();
            FileHelper.WriteFile("当前客户端类型：" + pdClient);
            try
            {

                using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // The caller supplies the stored procedure name, so this one method serves
                        // every paged list. The procedure must accept the parameter names added
                        // below.
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = mark;
                        cmd.Connection = conn;

                        SqlParameter sql_rowStart = cmd.Parameters.Add("@rowStart", SqlDbType.Int);
                        sql_rowStart.Direction = ParameterDirection.Input;
                        sql_rowStart.Value = rowStart;

                        SqlParameter sql_CorpId = cmd.Parameters.Add("@CorpId", SqlDbType.Int);
                        sql_CorpId.Direction = ParameterDirection.Input;
                        sql_CorpId.Value = corpId;

                        SqlParameter sql_rowEnd = cmd.Parameters.Add("@rowEnd", SqlDbType.Int);
                        sql_rowEnd.Direction = ParameterDirection.Input;
                        sql_rowEnd.Value = rowEnd;

                        // @Condition is declared as VarChar with size 20, so ADO.NET cuts a longer
                        // filter string to 20 characters when it sends it.
                        SqlParameter sql_filter = cmd.Parameters.Add("@Condition", SqlDbType.VarChar, 20);
                        sql_filter.Direction = ParameterDirection.Input;
                        sql_filter.Value = filter;

                        SqlParameter sql_orderBy = cmd.Parameters.Add("@SortBy", SqlDbType.VarChar, 20);
                        sql_orderBy.Direction = ParameterDirection.Input;
                        sql_orderBy.Value = sortBy;

                        SqlParameter sql_pdClient = cmd.Parameters.Add("@pdClient", SqlDbType.Int);
                        sql_pdClient.Direction = ParameterDirection.Input;
                        sql_pdClient.Value = pdClient;

                        // @rowCount and @columnCount are output parameters. Their 0 values act
                        // only as placeholders until the procedure sets them.
                        SqlParameter sql_rowCount = cmd.Parameters.Add("@rowCount", SqlDbType.Int);
                        sql_rowCount.Direction = ParameterDirection.Output;
                        sql_rowCount.Value = 0;

                        SqlParameter sql_columnCount = cmd.Parameters.Add("@columnCount", SqlDbType.Int);
                        sql_columnCount.Direction = ParameterDirection.Output;
                        sql_columnCount.Value = 0;

                        using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                        {
                            FileHelper.WriteFile("SQL:" + cmd);
                            using (DataSet ds = new DataSet())
                            {

                                // Fill reads the whole result set and closes the data reader. SQL
                                // Server sends output parameter values only after that, so they
                                // can be read only after this call.
                                sda.Fill(ds, "result_table");
                                DataTable datatable = ds.Tables["result_table"];

                                // Convert.ToInt32 turns a DBNull output into an exception, which
                                // the catch below logs. The procedure is therefore expected to set
                                // both counts.
                                result.rowCount = Convert.ToInt32(cmd.Parameters["@rowCount"].Value);
                                result.columnCount = Convert.ToInt32(cmd.Parameters["@columnCount"].Value);
                                // Newtonsoft's DataTableConverter writes the table as a JSON array
                                // with one object per row, keyed by column name.
                                result.data = JsonConvert.SerializeObject(datatable, new DataTableConverter());
                                result.message = "";
                                result.statusCode = "ok";
                            }
                        }

                    }
                }

            }
            catch (Exception e)
            {
                // The exception is only logged and not rethrown. Callers must check statusCode to
                // tell a failure apart from a successful response.
                FileHelper.WriteFile("List请求失败啦！" + e);
            }
            return result;
        }


        protected static PageResponse getPage(string pdClient, string mark, int pageIndex, int pageSize, int corpId, string filter = "", string sortBy = "")
        {
            PageResponse result = new PageResponse();
            FileHelper.WriteFile("当前客户端类型：" + pdClient);
            try
            {

                using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = mark;
                        cmd.Connection = conn;

                        // The local variable names are taken from getList; this one carries the
                        // page index.
                        SqlParameter sql_rowStart = cmd.Parameters.Add("@pageIndex", SqlDbType.Int);
                        sql_rowStart.Direction = ParameterDirection.Input;
                        sql_rowStart.Value = pageIndex;

                        SqlParameter sql_CorpId = cmd.Parameters.Add("@CorpId", SqlDbType.Int);
                        sql_CorpId.Direction = ParameterDirection.Input;
                        sql_CorpId.Value = corpId;

                        SqlParameter sql_rowEnd = cmd.Parameters.Add("@pageSize", SqlDbType.Int);
                        sql_rowEnd.Direction = ParameterDirection.Input;
                        sql_rowEnd.Value = pageSize;

                        // @Condition is declared here as VarChar with size 28. A longer filter is
                        // cut to 28 characters.
                        SqlParameter sql_filter = cmd.Parameters.Add("@Condition", SqlDbType.VarChar, 28);
                        sql_filter.Direction = ParameterDirection.Input;
                        sql_filter.Value = filter;

                        SqlParameter sql_orderBy = cmd.Parameters.Add("@SortBy", SqlDbType.VarChar, 20);
                        sql_orderBy.Direction = ParameterDirection.Input;
                        sql_orderBy.Value = sortBy;

                        SqlParameter sql_pdClient = cmd.Parameters.Add("@pdClient", SqlDbType.Int);
                        sql_pdClient.Direction = ParameterDirection.Input;
                        sql_pdClient.Value = pdClient;

                        SqlParameter sql_rowCount = cmd.Parameters.Add("@rowCount", SqlDbType.Int);
                        sql_rowCount.Direction = ParameterDirection.Output;
                        sql_rowCount.Value = 0;

                        SqlParameter sql_columnCount = cmd.Parameters.Add("@columnCount", SqlDbType.Int);
                        sql_columnCount.Direction = ParameterDirection.Output;
                        sql_columnCount.Value = 0;

                        using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                        {
                            FileHelper.WriteFile("SQL:" + cmd);
                            using (DataSet ds = new DataSet())
                            {

                                sda.Fill(ds, "result_table");
                                DataTable datatable = ds.Tables["result_table"];

                                // The output counts are read only after Fill has consumed the
                                // result set, for the same reason as in getList.
                                result.rowCount = Convert.ToInt32(cmd.Parameters["@rowCount"].Value);
                                result.columnCount = Convert.ToInt32(cmd.Parameters["@columnCount"].Value);
                                result.data = JsonConvert.SerializeObject(datatable, new DataTableConverter());
                                result.message = "";
                                result.statusCode = "ok";
                            }
                        }

                    }
                }






            }
            catch (Exception e)
            {
                // As in getList, a failure is only logged and the partly filled response is
                // returned.
                FileHelper.WriteFile("Page请求失败啦！" + e);
            }
            return result;
        }



        /// <summary>
        /// Fetches one record's data through a stored procedure, selected by a single condition
        /// string. Unlike getList and getPage, it returns no row or column counts.
        /// </summary>
        protected static ViewResponse getView(string pdClient, string mark, string factor, int corpId)
        {
            ViewResponse result = new ViewResponse();

            try
            {

                using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = mark;
                        cmd.Connection = conn;

                        // The condition is sent as NVarChar with size 50, so non-ASCII text keeps
                        // its characters. Anything past 50 characters is cut off.
                        SqlParameter sql_factor = cmd.Parameters.Add("@Condition", SqlDbType.NVarChar, 50);
                        sql_factor.Direction = ParameterDirection.Input;
                        sql_factor.Value = factor;

                        SqlParameter sql_corpId = cmd.Parameters.Add("@CorpId", SqlDbType.Int);
                        sql_corpId.Direction = ParameterDirection.Input;
                        sql_corpId.Value = corpId;

                        SqlParameter sql_pdClient = cmd.Parameters.Add("@pdClient", SqlDbType.Int);
                        sql_pdClient.Direction = ParameterDirection.Input;
                        sql_pdClient.Value = 1;



                        using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                        {
                            FileHelper.WriteFile("SQL:" + cmd);
                            using (DataSet ds = new DataSet())
                            {

                                sda.Fill(ds, "result_table");
                                DataTable datatable = ds.Tables["result_table"];
                                // Any rows become a JSON array. A procedure that returns no rows
                                // still produces an empty array, as long as it returns a result
                                // set.
                                result.data = JsonConvert.SerializeObject(datatable, new DataTableConverter());
                                result.message = "";
                                result.statusCode = "ok";
                            }
                        }

                    }
                }



            }
            catch (Exception e)
            {

                // On failure the full exception text goes into message, data is emptied and
                // statusCode becomes "error". No exception reaches the caller.
                result.message = "更新异常 :  " + e;
                result.data = "";
                result.statusCode = "error";
            }
            return result;

        }

        /// <summary>
        /// Returns an open reader that owns its connection. The caller must close or dispose the
        /// reader, because CommandBehavior.CloseConnection closes the connection only at that
        /// point.
        /// </summary>
        public static SqlDataReader GetDataReader(string sql, SqlParameter[] parames)
        {
            //创建数据库连接对象
            SqlConnection conn = new SqlConnection(Global.ConnStr);
            // The connection is deliberately not in a using block. Disposing it here would close
            // it before the caller could read from the returned reader.
            conn.Open();
            using (SqlCommand command = new SqlCommand())
            {
                FileHelper.WriteFile("SQL:" + sql);
                try
                {


                    command.CommandType = CommandType.Text;
                    command.CommandText = sql;
                    command.Connection = conn;
                    FileHelper.WriteFile("open 正确");
                    // The SqlParameter objects are attached to this command. They cannot be added
                    // to another command's collection while they still belong to this one.
                    command.Parameters.AddRange(parames);
                    SqlDataReader sdr = command.ExecuteReader(CommandBehavior.CloseConnection);
                    FileHelper.WriteFile("持续正常");
                    return sdr;
                }
                catch (SqlException ex)
                {
                    // When execution fails no reader takes ownership of the connection, so it is
                    // closed here before rethrowing.
                    conn.Close();
                    throw new Exception(ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs the SQL and returns the first column of the first row, as SqlCommand.ExecuteScalar
        /// does. The result is null when no row comes back and DBNull when the value is SQL NULL.
        /// </summary>
        public static Object GetDataScalar(string sql, SqlParameter[] parames)
        {
            //创建数据库连接对象
            using (SqlConnection conn = new SqlConnection(Global.ConnStr))
            {
                conn.Open();
                using (SqlCommand command = new SqlCommand(sql, conn))
                {
                    FileHelper.WriteFile("SQL:" + sql);

                    try
                    {
                        command.Parameters.AddRange(parames);
                        Object obj = command.ExecuteScalar();
                        // Clearing the collection detaches the caller's SqlParameter objects so
                        // the same array can be passed to another command afterwards.
                        command.Parameters.Clear();
                        return obj;
                    }
                    catch (SqlException ex)
                    {
                        throw new Exception(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Runs an insert, update or delete and returns the number of rows the statement affected.
        /// The connection and command are disposed when the method exits.
        /// </summary>
        public static int GetNonQuery(string sql, SqlParameter[] parames)
        {
            //创建数据库连接对象
            using (SqlConnection conn = new SqlConnection(Global.ConnStr))
            {
                conn.Open();
                using (SqlCommand command = new SqlCommand(sql, conn))
                {

                    FileHelper.WriteFile("SQL:" + sql);
                    try
                    {

                        command.Parameters.AddRange(parames);
                        return command.ExecuteNonQuery();
                    }
                    catch (SqlException ex)
                    {
                        throw new Exception(ex.Message);
                    }
                }
            }
        }


    }
}
