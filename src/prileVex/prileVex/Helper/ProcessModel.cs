/*
 * Answers a client's sync requests against the database at Global.ConnStr. GetSynTableList lists
 * the SynModule tables changed for a corporation after the client's time, SynTableToClient returns
 * one table's rows for that corporation, and GetTableStruct describes a table's columns with
 * primary-key flags. SynTableToClient filters rows on iDateMod, the column the Wh services stamp
 * with the current time on each add and edit. Failures inside each method's try block are logged
 * or reported through statusCode "error" rather than thrown.
 */
using System;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Globalization;
using System.Data.SqlClient;
namespace prileVex.Helper
{
    /// <summary>
    /// 数据模型层
    /// </summary>
    class ProcessModel:DPM
    {
        /// <summary>
        /// Holds one sync-list row; TableName and ServerTime match, by name, the two columns
        /// GetSynTableList selects from SynModule.
        /// </summary>
        public class synStudent
        {
            public string TableName { get; set; }
            public string ServerTime { get; set; }
        }
      
        /// <summary>
        /// 获取数据库满足客户端同步信息
        /// </summary>
        /// <param name="request">请求 包含企业ID和客户端时间</param>
        /// <returns></returns>
        public static string GetSynTableList(Request request)
        {
            Response response = new Response();
            
            // This runs before the try block, so request data that lacks clientTime, or holds it
            // as null, throws to the caller instead of producing an error response. An empty
            // string selects the full list below.
            string clientTime=ParshHelper.JObjectToDictionaty(request.data)["clientTime"].ToString();
            try
            {
                SqlParameter[] ParaArray = new SqlParameter[] { new SqlParameter("@CorpID", request.corpId), new SqlParameter("@ClientTime", clientTime ?? string.Empty) }; 
                string cmd_text = string.Empty;
                //如果客户端时间为空则查询全部 否则查询客户端时间之后的内容
                if (string.IsNullOrEmpty(clientTime))
                {
                    cmd_text = "select TableName,ServerTime from [SynModule] where CorpID=@CorpID";
                }
                else
                {
                    // DATEDIFF(second, ServerTime, @ClientTime) is negative only when ServerTime
                    // is strictly later. ServerTime 10:00:05 against a client time of 10:00:00
                    // gives -5, so the table is listed; equal seconds give 0, so it is not.
                    cmd_text = "select TableName,ServerTime from [SynModule] where CorpID=@CorpID and  datediff(second,ServerTime,@ClientTime)<0";
                }

                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmd_text, ParaArray);

                // data holds the table already serialized to JSON text, and the whole response is
                // serialized again on return. Clients therefore get the rows as a JSON string
                // inside the outer object and must parse it a second time.
                response.data = Newtonsoft.Json.JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                FileHelper.WriteFile(ex.ToString());
                response.statusCode = "error";
                response.message = "尝试同步时发生异常 异常信息:" + ex;

            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(response, new DataTableConverter());
        }
        /// <summary>
        /// 同步表数据到客户端
        /// </summary>
        /// <param name="request">表名字</param>
        /// <returns></returns>
        public static SynTableResponse SynTableToClient(SynTableRequest request)
        {
            
            FileHelper.WriteFile("正在同步表:" + request.tableName);

            // Returns the response object itself, leaving serialization to the caller; errors are
            // reported through statusCode.
            SynTableResponse response=new SynTableResponse();
            int corpID = request.corpId;
            response.tableName=request.tableName;
            string clientTime=request.clientTime;
            try
            {
                string cmd_text = string.Empty;
                if (string.IsNullOrEmpty(clientTime))
                {
                    // The table name is concatenated into the statement, with each ']' doubled so
                    // it stays inside the bracketed identifier. corpID is an int, so its quoted
                    // literal holds only digits and a sign: tableName WhItemBom with corpId 7
                    // gives select * from [WhItemBom] where CorpID='7'.
                    cmd_text = "select * from [" + request.tableName.Replace("]", "]]") + "] where CorpID='" + corpID + "'";
                }
                else
                {
                   // In incremental mode a row is sent only if its iDateMod is strictly later than
                   // the client time, the same rule as the SynModule query. A table without
                   // iDateMod fails here and comes back as an error.
                   cmd_text = "select * from [" + request.tableName.Replace("]", "]]") + "] where CorpID='" + corpID + "' And DATEDIFF(second,iDateMod,@ClientTime)<0" ;
                }
                SqlParameter[] ParaArray = new SqlParameter[] { new SqlParameter("@ClientTime", clientTime ?? string.Empty) };
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmd_text, ParaArray);
                response.data = Newtonsoft.Json.JsonConvert.SerializeObject(dt, new DataTableConverter());
                // message carries the server's current local time in invariant-culture form
                // (month/day/year, then 24-hour time).
                response.message = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                response.statusCode = "ok";
                response.tableName = request.tableName;
                // This runs after data is set, so if the primary-key lookup throws, the response
                // is marked an error while data still holds the rows.
                response.primaryKey = DbHelper.GetPrimaryKey(Global.ConnStr, request.tableName);
            }
            catch (Exception ex)
            {
                response.statusCode = "error";
                response.message = "尝试同步时发生异常 异常信息。";
                FileHelper.WriteFile("正在同步表:" + ex);
            }

            return response;

        }

        /// <summary>
        /// 获取表结构
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string GetTableStruct(StructRequest data)
        {
            FileHelper.WriteFile("正在发送表结构:" + data.tableName);
            DataAccessResponse response = new DataAccessResponse();

            try
            {
                DataTable dt = null;
                using (SqlConnection myCon = new SqlConnection(Global.ConnStr))
                {
                    // Filters on table name alone, so same-named tables in several schemas all add
                    // their columns, and an unknown name yields no rows rather than an exception.
                    string cmd_text = "select TABLE_NAME,COLUMN_NAME,IS_NULLABLE,DATA_TYPE,CHARACTER_MAXIMUM_LENGTH from information_schema.columns where table_name=@TableName";
                    myCon.Open();
                    SqlDataAdapter sda = new SqlDataAdapter(cmd_text, myCon);
                    sda.SelectCommand.Parameters.AddWithValue("@TableName", data.tableName ?? string.Empty);
                    DataSet ds = new DataSet();
                    sda.Fill(ds, "table");
                    dt = ds.Tables["table"];
                    dt.Columns.Add("PrimaryKey", Type.GetType("System.Boolean")).DefaultValue = false;

                    using (SqlCommand mycommand = new SqlCommand("select k.COLUMN_NAME FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE k JOIN INFORMATION_SCHEMA.TABLE_CONSTRAINTS c ON k.CONSTRAINT_NAME=c.CONSTRAINT_NAME AND k.CONSTRAINT_SCHEMA=c.CONSTRAINT_SCHEMA WHERE k.TABLE_NAME=@TableName AND c.CONSTRAINT_TYPE='PRIMARY KEY'", myCon))
                    {
                        mycommand.Parameters.AddWithValue("@TableName", data.tableName ?? string.Empty);
                        using (SqlDataReader mydr = mycommand.ExecuteReader())
                        {
                            while (mydr.Read())
                            {
                                string primarykey = mydr["COLUMN_NAME"].ToString();
                                // Flags the first row whose column name matches each key column; a
                                // two-column key marks two rows.
                                for (int i = 0; i < dt.Rows.Count; i++)
                                {
                                    if (dt.Rows[i]["COLUMN_NAME"].ToString() == primarykey)
                                    {
                                        dt.Rows[i]["PrimaryKey"] = true;
                                        break;
                                    }
                                }
                            }
                            mydr.Close();
                        }
                    }
                }

                response.data = XMLHelper.ToXML(dt);
                response.message = "表结构数据已成功返回";
                response.online = true;
                response.statusCode = "ok";
                response.tableName = data.tableName;
            }
            catch (Exception ex)
            {
                // Both branches set online to true and echo tableName; only statusCode and message
                // separate success from failure.
                response.data = "";
                response.message = "请求表结构时异常 异常信息如下:" + ex;
                response.online = true;
                response.statusCode = "error";
                response.tableName = data.tableName;
            }
            return Newtonsoft.Json.JsonConvert.SerializeObject(response, new DataTableConverter());
        }





    }
}
