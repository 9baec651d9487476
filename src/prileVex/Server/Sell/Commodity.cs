/*
 * Handles sale items for one corporation. List, Page and View pass a fixed stored procedure name
 * and their arguments to the shared DPM helper and return its response. Edit, Add and Delete each
 * parse a JSON record into a dictionary, open their own connection and bind named fields to a
 * procSell_Item stored procedure. They report the outcome in an EditResponse, with statusCode "ok"
 * on success and "error" on failure. Parsing runs before each try block, so an exception from it
 * leaves the method, while later exceptions become error responses.
 */
using prileVex.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace prileVex.Sell
{
    class Commodity:DPM
    {
        /// <summary>
        /// rowStart, rowEnd, filter and sortBy go to DPM.getList unchanged; leaving out filter or
        /// sortBy sends empty strings.
        /// </summary>
        public static ListResponse List(string pdClient, int rowStart, int rowEnd, int corpId, string filter = "", string sortBy = "")
        {
            
            return prileVex.Helper.DPM.getList(pdClient, "procSell_Commodity_List", rowStart, rowEnd, corpId, filter, sortBy);
        }
        /// <summary>
        /// Takes a page number and size rather than a row range; any conversion between the two is
        /// left to DPM.getPage and procSell_Commodity_Page.
        /// </summary>
        public static PageResponse Page(string pdClient, int pageIndex, int pageSize, int corpId, string filter = "", string sortBy = "")
        {
            return prileVex.Helper.DPM.getPage(pdClient, "procSell_Commodity_Page",  pageIndex, pageSize,  corpId, filter, sortBy);
        }
        /// <summary>
        /// factor is forwarded as it is to procSell_Commodity_View through DPM.getView, with no
        /// parsing or checks here.
        /// </summary>
        public static ViewResponse View(string pdClient, string factor, int corpId)
        {
            return prileVex.Helper.DPM.getView(pdClient, "procSell_Commodity_View", factor, corpId);
        }
        /// <summary>
        /// Updates one item. The JSON must contain ItemID, ItemName, ItemCode, SellTagID,
        /// SellPrice, StockMinSell, StockMaxSell and StockTypeSell. A missing key makes the
        /// dictionary indexer throw inside the try, which produces statusCode "error" with the
        /// exception text.
        /// </summary>
        public static EditResponse Edit(string pdClient, string RecordJson, int CorpId)
        {
            EditResponse editResponse = new prileVex.Helper.EditResponse();
            // An exception raised while parsing escapes Edit, because the try begins below.
            Dictionary<string, object> record = prileVex.Helper.ParshHelper.JObjectToDictionaty(RecordJson);
            try
            {
                // A new connection for each call; the using blocks close it and dispose the
                // command even when binding or execution throws.
                using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "procSell_Item_Update";
                        cmd.Connection = conn;

                        SqlParameter sqlparam = cmd.Parameters.Add("@ItemId", SqlDbType.Int);
                        sqlparam.Direction = ParameterDirection.Input;
                        // Convert.ToInt32 throws on text such as "abc" and rounds fractions to the
                        // nearest even integer (2.5 becomes 2, 3.5 becomes 4).
                        sqlparam.Value = Convert.ToInt32(record["ItemID"]); ;
                        // Size 50 limits what is sent: a 60-character name reaches the procedure
                        // as its first 50 characters.
                        sqlparam = cmd.Parameters.Add("@ItemName", SqlDbType.NVarChar, 50);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["ItemName"]; ;
                        sqlparam = cmd.Parameters.Add("@ItemCode", SqlDbType.NVarChar, 50);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["ItemCode"]; ;
                        sqlparam = cmd.Parameters.Add("@SellTagID", SqlDbType.Int);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = Convert.ToInt32(record["SellTagID"]);
                        sqlparam = cmd.Parameters.Add("@SellPrice", SqlDbType.Money);
                        sqlparam.Direction = ParameterDirection.Input;
                        // The raw dictionary value is passed, and SqlClient converts it to Money
                        // when the command runs; non-numeric text fails there and is caught below.
                        sqlparam.Value = record["SellPrice"];
                        sqlparam = cmd.Parameters.Add("@StockMinSell", SqlDbType.Money);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["StockMinSell"];
                        sqlparam = cmd.Parameters.Add("@StockMaxSell", SqlDbType.Money);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["StockMaxSell"];
                        sqlparam = cmd.Parameters.Add("@StockTypeSell", SqlDbType.Money);
                        sqlparam.Direction = ParameterDirection.Input;
                        // The value is turned into an integer before binding, so 1.5 arrives as 2.
                        sqlparam.Value = Convert.ToInt32(record["StockTypeSell"]);
                        sqlparam = cmd.Parameters.Add("@CorpId", SqlDbType.Int);
                        sqlparam.Direction = ParameterDirection.Input;
                        // CorpId comes from the method argument, and a CorpId field inside the
                        // JSON is not read.
                        sqlparam.Value = CorpId;
                        sqlparam = cmd.Parameters.Add("@pdClient", SqlDbType.Int);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = 1;
                       
                        // ExecuteNonQuery returns the number of affected rows. Zero falls into the
                        // error branch, and so does -1, which a procedure running with SET NOCOUNT
                        // ON reports even when it did update.
                        if (cmd.ExecuteNonQuery() >= 1)
                        {
                            editResponse.message = "";
                            editResponse.statusCode = "ok";
                        }
                        else
                        {
                            editResponse.message = "没有任何行受影响！";
                            editResponse.statusCode = "error";

                        }
                    }
                }
            }
            catch (Exception e)
            {
                // e.ToString() carries the exception type, message and stack trace, so all of it
                // reaches the caller.
                editResponse.message = "更新异常 :  " + e.ToString();
                editResponse.statusCode = "error"; ;
            }
            return editResponse;
        }
        public static EditResponse Add(string pdClient, string RecordJson, int CorpId)
        {
            EditResponse editResponse = new prileVex.Helper.EditResponse();
            Dictionary<string, object> record = prileVex.Helper.ParshHelper.JObjectToDictionaty(RecordJson);
            try
            {
                using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "procSell_Item_Add";
                        cmd.Connection = conn;
                        //主表

                        SqlParameter sqlparam;
                       
                        sqlparam = cmd.Parameters.Add("@ItemName", SqlDbType.NVarChar, 50);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["ItemName"]; 
                        sqlparam = cmd.Parameters.Add("@ItemCode", SqlDbType.NVarChar, 50);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["ItemCode"]; 
                        sqlparam = cmd.Parameters.Add("@SellTagID", SqlDbType.Int);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = Convert.ToInt32(record["SellTagID"]);
                        sqlparam = cmd.Parameters.Add("@SellPrice", SqlDbType.Money);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["SellPrice"];
                        sqlparam = cmd.Parameters.Add("@StockMinSell", SqlDbType.Money);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["StockMinSell"];
                        sqlparam = cmd.Parameters.Add("@StockMaxSell", SqlDbType.Money);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["StockMaxSell"];
                        sqlparam = cmd.Parameters.Add("@StockStartSell", SqlDbType.Money);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["StockStartSell"];
                        sqlparam = cmd.Parameters.Add("@StockTypeSell", SqlDbType.Money);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = Convert.ToInt32(record["StockTypeSell"]);
                        sqlparam = cmd.Parameters.Add("@UserAdd", SqlDbType.NVarChar,50);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = record["UserAdd"];
                        sqlparam = cmd.Parameters.Add("@CorpId", SqlDbType.Int);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = CorpId;
                        sqlparam = cmd.Parameters.Add("@pdClient", SqlDbType.Int);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = 1;
                        // Output-only, up to 200 characters; its value is read only when no row is
                        // reported as affected.
                        sqlparam = cmd.Parameters.Add("@Msg", SqlDbType.NVarChar, 200);
                        sqlparam.Direction = ParameterDirection.Output;
                        sqlparam.Value = "";
                        if (cmd.ExecuteNonQuery() >= 1)
                        {
                            editResponse.message = "";
                            editResponse.statusCode = "ok";
                        }
                        else
                        {
                            // If the procedure leaves @Msg NULL, it comes back as DBNull, whose
                            // ToString() is empty, so the default text below applies. Non-empty
                            // text is returned as the error message.
                            editResponse.message = (cmd.Parameters["@Msg"].Value).ToString();
                            if (editResponse.message == string.Empty)
                            {
                                editResponse.message = "没有任何行受影响";
                            }
                            editResponse.statusCode = "error";

                        }
                    }
                }
            }
            catch (Exception e)
            {
                editResponse.message = "更新异常 :  " + e.ToString();
                editResponse.statusCode = "error"; ;
            }
            return editResponse;
        }
        /// <summary>
        /// Deletes by ItemID through procSell_Item_Delete; only ItemID is taken from the JSON.
        /// </summary>
        public static EditResponse Delete(string pdClient, string RecordJson, int CorpId)
        {
            EditResponse editResponse = new prileVex.Helper.EditResponse();
            Dictionary<string, object> record = prileVex.Helper.ParshHelper.JObjectToDictionaty(RecordJson);
            try
            {
                using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "procSell_Item_Delete";
                        cmd.Connection = conn;
                        SqlParameter sqlparam;

                        object op = null;
                        sqlparam = cmd.Parameters.Add("@ItemId", SqlDbType.Int);
                        sqlparam.Direction = ParameterDirection.Input;
                        // The key must exist, because a missing key throws and is caught below. A
                        // present but null value sends -1 rather than the 0 that
                        // Convert.ToInt32(null) would give.
                        op = record["ItemID"];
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
                        sqlparam.Value = CorpId;
                        sqlparam = cmd.Parameters.Add("@pdClient", SqlDbType.Int);
                        sqlparam.Direction = ParameterDirection.Input;
                        sqlparam.Value = 1;

                        if (cmd.ExecuteNonQuery() >= 1)
                        {
                            editResponse.message = "";
                            editResponse.statusCode = "ok";
                        }

                    }
                }
            }
            catch (Exception e)
            {
                editResponse.message = "更新异常 :  " + e.ToString();
                editResponse.statusCode = "error"; ;
            }
            return editResponse;
        }
    }
}
