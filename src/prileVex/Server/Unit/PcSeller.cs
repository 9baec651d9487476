/*
 * Carries out the PC client's seller operations on Unit rows, each limited to one corporation.
 * Page and View write corpId into the caller's filter dictionary under "CorpID=" and turn the
 * dictionaries into SQL text through ParshHelper. Page then calls procUnit_Seller_Page, while View
 * runs a parameterised select on [Unit]. Edit, Add, Delete and Annul parse a JSON record and bind
 * its fields to procUnit_Seller_* procedures, each on its own connection. Page lets SQL errors
 * escape as exceptions; the others turn exceptions raised inside their try blocks into the
 * response's statusCode and message.
 */
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace prileVex.Unit
{
    /// <summary>
    /// Overrides Seller's protected operations; Annul is a separate public static entry point.
    /// </summary>
    class PcSeller:Seller
    {
        
        /// <summary>
        /// pageIndex and pageSize reach the procedure unchanged, including zero or negative values.
        /// The procedure reports a total row count and a column count through output parameters.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response= new prileVex.Helper.PageResponse();
            //计算开始序号
            int rowStart = pageSize * (pageIndex - 1) + 1;
            if(pageIndex<=0)
            {
                rowStart = 1;
            }

            ///默认加工的必然条件
           
            //where
            whereDic["CorpID="] = corpId;
            // corpId was just written into the caller's own dictionary under the key "CorpID=",
            // with the operator part of the key. It replaces any value the caller gave there and
            // stays in the dictionary after Page returns. This overload returns text only, and
            // that text is the only filter input the procedure gets.
            string strWhere = prileVex.Helper.ParshHelper.CreateWhereText(whereDic);

            //order
            string strOreder = prileVex.Helper.ParshHelper.CreateOrderText(orderDic);
            // With no sort given, rows come back by UnitID from highest to lowest, so ids 4, 12
            // and 9 arrive as 12, 9, 4.
            if(strOreder == string.Empty)
            {
                strOreder = "order by UnitID DESC";
            }
            string sp = "procUnit_Seller_Page";
            // Indexes 5 and 6 are the two outputs read below, so inserting or reordering entries
            // shifts those lookups. A literal 0 as a value would bind to the SqlDbType constructor
            // overload, while 1 binds as a value.
            SqlParameter[] spsIn ={
                                  new SqlParameter("@pageIndex",pageIndex),
                                  new SqlParameter("@pageSize",pageSize),
                                   new SqlParameter("@strWhere",strWhere),
                                    new SqlParameter("@StrOrder",strOreder),
                                     new SqlParameter("@pdClient",1),
                                  new SqlParameter("@rowCount",SqlDbType.BigInt),
                                      new SqlParameter("@columnCount",SqlDbType.BigInt)
              };
            spsIn[5].Direction = ParameterDirection.Output;
            spsIn[6].Direction = ParameterDirection.Output;
            try
            {
                // The output values are read from these same SqlParameter objects after the call
                // returns.
                DataTable dt = prileVex.Helper.DbHelper.ExecuteDataTable(Global.ConnStr, CommandType.StoredProcedure, sp, spsIn);

                // DataTableConverter writes a JSON array with one object per row, keyed by column
                // name, for example [{"UnitID":12,...}].
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());

                response.message = "";
                response.statusCode = "ok";
                // Convert.ToInt32 throws OverflowException above 2,147,483,647 and cannot convert
                // a DBNull. Neither is a SqlException, so both leave Page uncaught.
                response.rowCount = System.Convert.ToInt32(spsIn[5].Value);
                response.columnCount = System.Convert.ToInt32(spsIn[6].Value);
            }
            catch (SqlException e)
            {

                response.message = e.ToString();
                // SQL failures reach the caller as a plain Exception that keeps only the original
                // message text, without the SqlException type or its stack trace.
                throw new Exception(e.Message);

            }
            return response;
        }

        /// <summary>
        /// Returns at most one Unit row matching the filter, serialized the same way as Page's
        /// data. Every exception, not only SqlException, becomes statusCode "error" with empty
        /// data.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new prileVex.Helper.ViewResponse();
            try
            {
                //where
                whereDic["CorpID="] = corpId;
                // corpId is forced into the filter as in Page. This overload also returns
                // SqlParameters, which are bound to the query below together with the text.
                string strWhere = prileVex.Helper.ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                // strWhere follows the table name directly, so it must be empty or start with its
                // own WHERE. Without ORDER BY, if several units match, which one TOP(1) returns is
                // not defined.
                string strSql = string.Format("select top(1) * from [Unit] {0} ", strWhere);
                DataTable dt= prileVex.Helper.DbHelper.ExecuteDataTable(Global.ConnStr,strSql, whereParas);
                // An empty result serializes as "[]", so a unit that does not exist still gives
                // statusCode "ok".
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                
            }
            catch(Exception e)
            {
                response.message = e.ToString();
                response.data = "";
                response.statusCode = "error";
            }
            return response;
        }



        /// <summary>
        /// Updates one seller through procUnit_Seller_Update. Every field bound below must be a key
        /// in the JSON, or the indexer throws and the catch returns an error response.
        /// </summary>
        protected override EditResponse Edit(string recordJson,  int corpId)
        {
            EditResponse response = new prileVex.Helper.EditResponse();
            // Parsed before the try, so a parse exception leaves Edit.
            Dictionary<string, object> record = prileVex.Helper.ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "procUnit_Seller_Update";
                        cmd.Connection = conn;

                        //主表
                        SqlParameter sqlparam = cmd.Parameters.Add("@UnitId", SqlDbType.Int);
                        sqlparam.Direction = ParameterDirection.Input;
                        // A missing UnitID key or non-numeric text throws here, and the catch
                        // below turns it into an error response.
                        sqlparam.Value = Convert.ToInt32(record["UnitID"]); ;
                        sqlparam = cmd.Parameters.Add("@SellerName", SqlDbType.NVarChar, 50);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["SellerName"];
                        sqlparam = cmd.Parameters.Add("@SellerOwner", SqlDbType.NVarChar, 50);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["SellerOwner"];
                        sqlparam = cmd.Parameters.Add("@SellerLinker", SqlDbType.NVarChar, 50);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["SellerLinker"];
                        sqlparam = cmd.Parameters.Add("@SellerTel", SqlDbType.NVarChar, 50);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["SellerTel"];
                        sqlparam = cmd.Parameters.Add("@SellerFax", SqlDbType.NVarChar, 50);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["SellerFax"];
                        // With no size set, SqlClient takes the length from the value, so this
                        // field and the other unsized ones are not cut on the client side.
                        sqlparam = cmd.Parameters.Add("@SellerItem", SqlDbType.NVarChar);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["SellerItem"] ;
                        sqlparam = cmd.Parameters.Add("@FactoryAddress", SqlDbType.NVarChar);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["FactoryAddress"];
                        // Up to 500 characters are sent, and anything longer is cut to that
                        // length.
                        sqlparam = cmd.Parameters.Add("@FactoryContact", SqlDbType.NVarChar, 500);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["FactoryContact"];
                        sqlparam = cmd.Parameters.Add("@OfficeAddress", SqlDbType.NVarChar);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["OfficeAddress"];
                        sqlparam = cmd.Parameters.Add("@OfficeContact", SqlDbType.NVarChar, 500);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["OfficeContact"];
                        sqlparam = cmd.Parameters.Add("@UnitRank", SqlDbType.NVarChar, 50);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["UnitRank"];
                        sqlparam = cmd.Parameters.Add("@SellerCredit", SqlDbType.Money);
                        sqlparam.Direction = ParameterDirection.Input;
                        // Passed as the raw object and converted to Money when the command runs;
                        // bad text fails at execution and is caught.
                        sqlparam.Value = record["SellerCredit"] ;
                        sqlparam = cmd.Parameters.Add("@Note", SqlDbType.NVarChar);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["Note"];
                        sqlparam = cmd.Parameters.Add("@CorpId", SqlDbType.Int);
                        sqlparam.Direction = ParameterDirection.Input;
                        // The corporation comes from the argument, never from the JSON.
                        sqlparam.Value = corpId;
                        sqlparam = cmd.Parameters.Add("@pdClient", SqlDbType.Int);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = 1;
                        // Zero affected rows, or -1 under SET NOCOUNT ON, is reported as an error.
                        if (cmd.ExecuteNonQuery() >= 1)
                        {
                            response.message = "";
                            response.statusCode = "ok";
                        }
                        else
                        {
                            response.message = "没有任何行受影响！";
                            response.statusCode = "error";

                        }
                    }
                }
            }
            catch (Exception e)
            {
                response.message = "更新异常 :  " + e.ToString();
                response.statusCode = "error"; ;
            }



            return response;
        }

        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse response = new prileVex.Helper.EditResponse();
            Dictionary<string, object> record = prileVex.Helper.ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "procUnit_Seller_Add";
                        cmd.Connection = conn;
                        //主表
                        SqlParameter sqlparam ;
                        sqlparam = cmd.Parameters.Add("@SellerName", SqlDbType.NVarChar, 50);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["SellerName"];
                        sqlparam = cmd.Parameters.Add("@UserAdd", SqlDbType.NVarChar, 50);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["UserAdd"];
                        sqlparam = cmd.Parameters.Add("@SellerOwner", SqlDbType.NVarChar, 50);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["SellerOwner"];
                        sqlparam = cmd.Parameters.Add("@SellerLinker", SqlDbType.NVarChar, 50);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["SellerLinker"];
                        sqlparam = cmd.Parameters.Add("@SellerTel", SqlDbType.NVarChar, 50);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["SellerTel"];
                        sqlparam = cmd.Parameters.Add("@SellerFax", SqlDbType.NVarChar, 50);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["SellerFax"];
                        sqlparam = cmd.Parameters.Add("@SellerItem", SqlDbType.NVarChar);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["SellerItem"];
                        sqlparam = cmd.Parameters.Add("@FactoryAddress", SqlDbType.NVarChar);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["FactoryAddress"];
                        sqlparam = cmd.Parameters.Add("@FactoryContact", SqlDbType.NVarChar, 500);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["FactoryContact"];
                        sqlparam = cmd.Parameters.Add("@OfficeAddress", SqlDbType.NVarChar);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["OfficeAddress"];
                        sqlparam = cmd.Parameters.Add("@OfficeContact", SqlDbType.NVarChar, 500);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["OfficeContact"];
                        sqlparam = cmd.Parameters.Add("@UnitRank", SqlDbType.NVarChar, 50);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["UnitRank"];
                        sqlparam = cmd.Parameters.Add("@SellerCredit", SqlDbType.Money);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["SellerCredit"];
                        sqlparam = cmd.Parameters.Add("@Note", SqlDbType.NVarChar);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["Note"];
                        sqlparam = cmd.Parameters.Add("@CorpId", SqlDbType.Int);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = corpId;
                        sqlparam = cmd.Parameters.Add("@pdClient", SqlDbType.Int);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = 1;

                        // Output-only, up to 200 characters, and read only when no row is
                        // affected.
                        sqlparam = cmd.Parameters.Add("@Msg", SqlDbType.NVarChar, 200);
                        sqlparam.Direction = ParameterDirection.Output;
                        sqlparam.Value = "";
                        if (cmd.ExecuteNonQuery() >= 1)
                        {
                            response.message = "";
                            response.statusCode = "ok";
                        }
                        else
                        {
                            // A NULL @Msg comes back as DBNull, whose ToString() is empty, so the
                            // default message below takes over.
                            response.message = cmd.Parameters["@Msg"].Value.ToString();
                            if (response.message == string.Empty)
                            {
                                response.message = "没有任何行受影响";
                            }
                            response.statusCode = "error";

                        }
                    }
                }
            }
            catch (Exception e)
            {
                response.message = "更新异常 :  " + e.ToString();
                response.statusCode = "error"; ;
            }



            return response;
        }

        /// <summary>
        /// Deletes by UnitID through procUnit_Seller_Delete; only UnitID is taken from the JSON.
        /// </summary>
        protected override EditResponse Delete(string recordJson,  int corpId)
        {
             EditResponse response = new prileVex.Helper.EditResponse();
            Dictionary<string, object> record = prileVex.Helper.ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "procUnit_Seller_Delete";
                        cmd.Connection = conn;
                        SqlParameter sqlparam;

                        object op = null;
                        sqlparam = cmd.Parameters.Add("@UnitId", SqlDbType.Int);
                        sqlparam.Direction = ParameterDirection.Input;
                        // A missing key throws and is caught. A present null sends -1 rather than
                        // the 0 that Convert.ToInt32(null) would return.
                        op = record["UnitID"];
                        if (op == null)
                        {
                            sqlparam.Value = -1;
                        }
                        else
                        {
                            sqlparam.Value = Convert.ToInt32(op);
                        }
                        sqlparam = cmd.Parameters.Add("@CorpId", SqlDbType.Int);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = corpId;
                        sqlparam = cmd.Parameters.Add("@pdClient", SqlDbType.Int);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = 1;

                        if (cmd.ExecuteNonQuery() >= 1)
                        {
                            response.message = "";
                            response.statusCode = "ok";
                        }

                    }
                }
            }
            catch (Exception e)
            {
                response.message = "更新异常 :  " + e.ToString();
                response.statusCode = "error"; ;
            }



            return response;
        }

        /// <summary>
        /// Public and static, unlike the overrides, and returns a DefaultResponse. It passes UnitID
        /// to procUnit_Seller_Annul and treats zero affected rows as an error.
        /// </summary>
        public static DefaultResponse Annul(string recordJson, int corpId)
        {
            DefaultResponse response = new prileVex.Helper.DefaultResponse();
            Dictionary<string, object> record = prileVex.Helper.ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "procUnit_Seller_Annul";
                        cmd.Connection = conn;
                        // Stored procedure parameters are matched by name, so binding CorpId
                        // before UnitId has no effect on the call.
                        SqlParameter sqlparam = cmd.Parameters.Add("@CorpId", SqlDbType.Int);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = corpId;
                        sqlparam = cmd.Parameters.Add("@UnitId", SqlDbType.Int);
                        sqlparam.Direction = ParameterDirection.Input;
                        // The raw value is bound without Convert.ToInt32, so text like "abc" only
                        // fails when the command runs, where the catch below handles it.
                        sqlparam.Value = record["UnitID"];
                        sqlparam = cmd.Parameters.Add("@pdClient", SqlDbType.Int);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = 1;


                        // Zero affected rows, or -1 under SET NOCOUNT ON, gives statusCode
                        // "error".
                        if (cmd.ExecuteNonQuery() >= 1)
                        {
                            response.message = "";
                            response.statusCode = "ok";
                        }
                        else
                        {
                            response.message = "没有任何行受影响！";
                            response.statusCode = "error";

                        }



                    }
                }
            }
            catch (Exception e)
            {
                response.message = e.ToString();
                response.statusCode = "error";
                // Besides filling the response, the failure is written through
                // FileHelper.WriteFile as a fixed prefix followed by the full exception text. An
                // exception thrown by WriteFile itself would leave Annul.
                prileVex.Helper.FileHelper.WriteFile("请求失败啦！"+e.ToString());
            }
            return response;
        }
    }
}
