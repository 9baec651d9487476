/*
 * Serves driver records for the PC client by sending requests to SQL Server. Paging runs a stored
 * procedure that returns row and column counts through output parameters, and single-record lookup
 * runs a top(1) select on the Unit table. Create, update, delete and annul each call their own
 * stored procedure, and each procedure call also sends @pdClient = 1. Every method limits its work
 * to the corpId it receives, and record JSON is turned into a dictionary before its fields are
 * copied into typed parameters. Calls share no state: each builds its own response and, for
 * writes, opens and disposes its own connection. Results carry statusCode "ok" or "error" with a
 * message, except that paging throws on SQL failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Data;
using Newtonsoft.Json.Linq;

namespace prileVex.Unit
{
    /// <summary>
    /// The methods never call one another, and each takes corpId as an argument rather than reading
    /// it from the record JSON.
    /// </summary>
    class PcDriver : Driver
    {
        /// <summary>
        /// Returns one page of driver rows as JSON plus the totals the procedure writes back;
        /// pageIndex and pageSize are passed through unchecked, so their base and limits are set by
        /// the procedure.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse pageResponse = new PageResponse();
            // Forces the company filter to corpId, replacing any value the caller put under the
            // same key; the caller's dictionary is changed in place.
            whereDic["CorpID="] = corpId;
            string strWhere = ParshHelper.CreateWhereText(whereDic);
            string strOrder = ParshHelper.CreateOrderText(orderDic);
            // With no sort requested, rows come newest UnitID first, so pages keep a fixed order.
            if (strOrder == string.Empty) strOrder = "order by UnitID DESC";

            string procName = ("procUnit_Driver_Page");
            // The two output parameters must stay last because they are read back by position:
            // with 7 entries, Length - 2 is index 5 (@rowCount) and Length - 1 is index 6
            // (@columnCount), so adding a parameter after them would read the wrong values.
            SqlParameter[] sqlParameters = new SqlParameter[]{
                new SqlParameter("@pageIndex",pageIndex ),            
                new SqlParameter("@pageSize",pageSize ),               
                new SqlParameter("@strWhere",strWhere),                
                new SqlParameter("@StrOrder", strOrder),               
                new SqlParameter("@pdClient",1),                      
                new SqlParameter("@rowCount", SqlDbType.BigInt),
                new SqlParameter("@columnCount",SqlDbType.BigInt)
            };
            sqlParameters[sqlParameters.Length - 2].Direction = ParameterDirection.Output;//@rowCount
            sqlParameters[sqlParameters.Length - 1].Direction = ParameterDirection.Output;//@ColumnCount

            try
            {
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, CommandType.StoredProcedure, procName, sqlParameters);
                // DataTableConverter writes the table as a JSON array of objects keyed by column
                // name, so an empty page becomes [].
                pageResponse.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                // Output values are filled only after the procedure runs, so these reads must
                // follow the execute; a BigInt above int range throws OverflowException and a
                // DBNull throws InvalidCastException, and the SqlException handler catches
                // neither.
                pageResponse.rowCount = System.Convert.ToInt32(sqlParameters[sqlParameters.Length - 2].Value);
                pageResponse.columnCount = System.Convert.ToInt32(sqlParameters[sqlParameters.Length - 1].Value);
            }
            catch (SqlException sqlEx)
            {
                pageResponse.message = sqlEx.ToString();
                // SQL failures do not become an error response: they leave as a plain Exception
                // that carries only the SQL message, without the SqlException type or error
                // number.
                throw new Exception(sqlEx.Message);
            }

            return pageResponse;
        }
        /// <summary>
        /// Looks up at most one Unit row for this company, running the WHERE text with the
        /// SqlParameters that CreateWhereText returns with it.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse viewResult = new ViewResponse();
            try
            {
                //追加公司ID筛选
                whereDic["CorpID="] = corpId;

                string strWhere = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                // With no ORDER BY, SQL Server decides which row top(1) returns when several
                // match.
                string sqlStr = string.Format(@"select top(1) * from [Unit] {0} ", strWhere);

                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sqlStr, whereParas);

                // No match still gives statusCode ok with data [], so callers have to check for an
                // empty array.
                viewResult.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                viewResult.message = "";
                viewResult.statusCode = "ok";
            }
            catch (Exception ex)
            {
                // Any exception while building or running the query becomes statusCode error with
                // empty data instead of being thrown.
                viewResult.message = ex.ToString();
                viewResult.data = "";
                viewResult.statusCode = "error";
            }
            return viewResult;
        }
        /// <summary>
        /// Updates the record named by UnitID. Every field below is read with the dictionary
        /// indexer, so a key missing from the JSON throws KeyNotFoundException inside the try and
        /// comes back as an error response.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse editResult = new EditResponse();

            //1、转对象
            Dictionary<string, Object> dic = ParshHelper.JObjectToDictionaty(recordJson);

            // The JSON was parsed above, outside this try, so a parse failure leaves the method as
            // an exception rather than an error response.
            try
            {
                using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "procUnit_Driver_Update";
                        cmd.Connection = conn;

                        //@UnitID int,
                        SqlParameter paramCode = cmd.Parameters.Add("@UnitId", SqlDbType.Int);
                        paramCode.Direction = ParameterDirection.Input;
                        // Convert.ToInt32 sends a null UnitID as 0 and throws FormatException on
                        // non-numeric text, which the catch below reports.
                        paramCode.Value = System.Convert.ToInt32(dic["UnitID"]);
                        //@DriverName
                        SqlParameter paramName = cmd.Parameters.Add("@DriverName", SqlDbType.NVarChar, 50);
                        paramName.Direction = ParameterDirection.Input;
                        // Field values go in as they came from the dictionary; the declared sizes
                        // set the maximum length sent, 50 here and 500 for the address.
                        paramName.Value = dic["DriverName"];

                        //@DriverLinker
                        SqlParameter paramLinker = cmd.Parameters.Add("@DriverLinker", SqlDbType.NVarChar, 50);
                        paramLinker.Direction = ParameterDirection.Input;
                        paramLinker.Value = dic["DriverLinker"];
                        //@DriverAddress
                        SqlParameter paramAddress = cmd.Parameters.Add("@DriverAddress", SqlDbType.NVarChar, 500);
                        paramAddress.Direction = ParameterDirection.Input;
                        paramAddress.Value = dic["DriverAddress"];
                        //@DriverTel
                        SqlParameter paramTel = cmd.Parameters.Add("@DriverTel", SqlDbType.NVarChar, 50);
                        paramTel.Direction = ParameterDirection.Input;
                        paramTel.Value = dic["DriverTel"];
                        //@DriverFax
                        SqlParameter paramFax = cmd.Parameters.Add("@DriverFax", SqlDbType.NVarChar, 50);
                        paramFax.Direction = ParameterDirection.Input;
                        paramFax.Value = dic["DriverFax"];
                        //@DriverItem
                        SqlParameter paramItem = cmd.Parameters.Add("@DriverItem", SqlDbType.NVarChar);
                        // With no size given, the length of @DriverItem and @Note is taken from
                        // each value.
                        paramItem.Direction = ParameterDirection.Input;
                        paramItem.Value = dic["DriverItem"];
                        //@Note
                        SqlParameter paramDept = cmd.Parameters.Add("@Note", SqlDbType.NVarChar);
                        paramDept.Direction = ParameterDirection.Input;
                        paramDept.Value = dic["Note"];

                        //@CorpId
                        SqlParameter paramCorpId = cmd.Parameters.Add("@CorpId", SqlDbType.Int);
                        paramCorpId.Direction = ParameterDirection.Input;
                        paramCorpId.Value = corpId;

                        //@pdClient
                        SqlParameter paramClient = cmd.Parameters.Add("@pdClient", SqlDbType.Int);
                        paramClient.Direction = ParameterDirection.Input;
                        paramClient.Value = 1;

                        // ExecuteNonQuery returns the row count the procedure reports; both 0 and
                        // -1 (which it returns when the procedure sets NOCOUNT ON) take the error
                        // branch.
                        if (cmd.ExecuteNonQuery() >= 1)
                        {
                            editResult.message = "";
                            editResult.statusCode = "ok";
                        }
                        else
                        {
                            editResult.message = "没有任何行受影响！";
                            editResult.statusCode = "error";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                editResult.message = "更新异常 :  " + ex.ToString();
                editResult.statusCode = "error";
            }
            return editResult;
        }
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse editResult = new EditResponse();
            //转对象
            Dictionary<string, Object> dic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "procUnit_Driver_Add";
                        cmd.Connection = conn;

                        //@DriverName
                        SqlParameter paramName = cmd.Parameters.Add("@DriverName", SqlDbType.NVarChar, 50);
                        paramName.Direction = ParameterDirection.Input;
                        paramName.Value = dic["DriverName"];

                        //@UserAdd
                        SqlParameter paramUser = cmd.Parameters.Add("@UserAdd", SqlDbType.NVarChar, 50);
                        paramUser.Direction = ParameterDirection.Input;
                        paramUser.Value = dic["UserAdd"];

                        //@DriverAddress
                        SqlParameter paramAddress = cmd.Parameters.Add("@DriverAddress", SqlDbType.NVarChar, 500);
                        paramAddress.Direction = ParameterDirection.Input;
                        paramAddress.Value = dic["DriverAddress"];
                        //@DriverLinker
                        SqlParameter paramLinker = cmd.Parameters.Add("@DriverLinker", SqlDbType.NVarChar, 50);
                        paramLinker.Direction = ParameterDirection.Input;
                        paramLinker.Value = dic["DriverLinker"];
                        //@DriverTel
                        SqlParameter paramTel = cmd.Parameters.Add("@DriverTel", SqlDbType.NVarChar, 50);
                        paramTel.Direction = ParameterDirection.Input;
                        paramTel.Value = dic["DriverTel"];
                        //@DriverFax
                        SqlParameter paramFax = cmd.Parameters.Add("@DriverFax", SqlDbType.NVarChar, 50);
                        paramFax.Direction = ParameterDirection.Input;
                        paramFax.Value = dic["DriverFax"];
                        //@DriverItem
                        SqlParameter paramItem = cmd.Parameters.Add("@DriverItem", SqlDbType.NVarChar);
                        paramItem.Direction = ParameterDirection.Input;
                        paramItem.Value = dic["DriverItem"];
                        //@Note
                        SqlParameter paramDept = cmd.Parameters.Add("@Note", SqlDbType.NVarChar);
                        paramDept.Direction = ParameterDirection.Input;
                        paramDept.Value = dic["Note"];

                        //@CorpId
                        SqlParameter paramCorpId = cmd.Parameters.Add("@CorpId", SqlDbType.Int);
                        paramCorpId.Direction = ParameterDirection.Input;
                        paramCorpId.Value = corpId;

                        //@pdClient
                        SqlParameter paramClient = cmd.Parameters.Add("@pdClient", SqlDbType.Int);
                        paramClient.Direction = ParameterDirection.Input;
                        paramClient.Value = 1;

                        //outValue
                        SqlParameter paramOut = cmd.Parameters.Add("@Msg", SqlDbType.NVarChar, 200);
                        // An output NVarChar needs its size declared, 200 here; the value is read
                        // only when no row was affected.
                        paramOut.Direction = ParameterDirection.Output;
                        paramOut.Value = "";


                        if (cmd.ExecuteNonQuery() >= 1)
                        {
                            editResult.message = "";
                            editResult.statusCode = "ok";
                        }
                        else
                        {
                            // A DBNull output prints as an empty string. For example, if the
                            // procedure inserts nothing and sets no message, the fallback text
                            // below is used.
                            editResult.message = cmd.Parameters["@Msg"].Value.ToString();
                            if (editResult.message == string.Empty) editResult.message = "没有任何行受影响";
                            editResult.statusCode = "error";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                editResult.message = "更新异常 :  " + ex.ToString();
                editResult.statusCode = "error";
            }
            return editResult;
        }
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse editResult = new EditResponse();
            //转对象
            Dictionary<string, Object> dic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = ("procUnit_Driver_Delete");
                        cmd.Connection = conn;
                        object val = null;

                        //@Unitid
                        SqlParameter paramId = cmd.Parameters.Add("@UnitId", SqlDbType.Int);
                        paramId.Direction = ParameterDirection.Input;
                        val = dic["UnitID"];
                        // Null becomes -1; any other value goes through Convert.ToInt32, so "12"
                        // is sent as 12, and "abc" throws FormatException, which the catch below
                        // reports.
                        if (val == null) paramId.Value = -1;
                        else paramId.Value = System.Convert.ToInt32(val);

                        //@CorpId
                        paramId = cmd.Parameters.Add("@CorpId", SqlDbType.Int);
                        // paramId now refers to the newly added @CorpId parameter; the @UnitId
                        // parameter added before it keeps its value.
                        paramId.Direction = ParameterDirection.Input;
                        paramId.Value = corpId;

                        //@pdClient
                        paramId = cmd.Parameters.Add("@pdClient", SqlDbType.Int);
                        paramId.Direction = ParameterDirection.Input;
                        paramId.Value = 1;

                        // Only a count of one or more sets message and statusCode here; otherwise
                        // both keep whatever EditResponse starts with.
                        if (cmd.ExecuteNonQuery() >= 1)
                        {
                            editResult.message = "";
                            editResult.statusCode = "ok";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                editResult.message = "更新异常 :  " + ex.ToString();
                editResult.statusCode = "error";
            }
            return editResult;
        }
        /// <summary>
        /// Static, so it can run without a PcDriver instance. UnitID goes in unconverted, so
        /// converting it to Int happens at ExecuteNonQuery, where a failure is caught like any
        /// other.
        /// </summary>
        public static DefaultResponse Annul(string recordJson, int corpId)
        {
            DefaultResponse re = new DefaultResponse();

            //1、转对象
            Dictionary<string, Object> dic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "procUnit_Driver_Annul";
                        cmd.Connection = conn;

                        //@CorpID
                        SqlParameter paramId = cmd.Parameters.Add("@CorpId", SqlDbType.Int);
                        paramId.Direction = ParameterDirection.Input;
                        paramId.Value = corpId;

                        //@UnitId
                        SqlParameter paramCode = cmd.Parameters.Add("@UnitId", SqlDbType.Int);
                        paramCode.Direction = ParameterDirection.Input;
                        paramCode.Value = dic["UnitID"];

                        //@pdClient
                        SqlParameter paramClient = cmd.Parameters.Add("@pdClient", SqlDbType.Int);
                        paramClient.Direction = ParameterDirection.Input;
                        paramClient.Value = 1;

                        if (cmd.ExecuteNonQuery() >= 1)
                        {
                            re.message = "";
                            re.statusCode = "ok";
                        }
                        else
                        {
                            re.message = "没有任何行受影响！";
                            re.statusCode = "error";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                re.message = e.ToString();
                re.statusCode = "error";
                // Besides being returned, the failure is also written out through FileHelper.
                FileHelper.WriteFile("请求失败啦！" + e.ToString());
            }
            return re;
        }
    }
}
