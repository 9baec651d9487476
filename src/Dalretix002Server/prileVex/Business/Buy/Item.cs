/*
 * Maps purchase item requests onto SQL Server stored procedures. List, Page and View hand their
 * arguments, with a fixed procedure name, to getList, getPage and getView inherited from DPM.
 * Edit, Add and Delete each parse the record JSON into a dictionary and open a new connection from
 * Global.ConnStr. They bind named fields from the dictionary as typed parameters, run the
 * procedure, and turn the affected row count or any exception into an EditResponse status and
 * message.
 */
using prileVex.Helper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace prileVex.Buy
{
  internal class Item : DPM
  {
    /// <summary>
    /// The row range, corporation id, filter and sort text reach getList unchanged; what the range
    /// means is settled there and in the procedure.
    /// </summary>
    public static ListResponse List(string pdClient, int rowStart, int rowEnd, int corpId, string filter = "", string sortBy = "")
    {
      return getList(pdClient, "procBuy_Item_List", rowStart, rowEnd, corpId, filter, sortBy);
    }

    /// <summary>
    /// pageIndex and pageSize go to getPage as given, so whether pages count from 0 or 1 is decided
    /// there.
    /// </summary>
    public static PageResponse Page(string pdClient, int pageIndex, int pageSize, int corpId, string filter = "", string sortBy = "")
    {
      return getPage(pdClient, "procBuy_Item_Page", pageIndex, pageSize, corpId, filter, sortBy);
    }

    /// <summary>
    /// The factor string and corporation id go to getView unchanged.
    /// </summary>
    public static ViewResponse View(string pdClient, string factor, int corpId)
    {
      return getView(pdClient, "procBuy_Item_View", factor, corpId);
    }

    /// <summary>
    /// Updates one item by id. The JSON must hold ItemID, ItemName, ItemCode, BuyTagID, BuyPrice,
    /// StockMinBuy, StockMaxBuy and StockTypeBuy. A missing key throws KeyNotFoundException inside
    /// the try, so the caller gets an error response rather than an exception.
    /// </summary>
    public static EditResponse Edit(string pdClient, string RecordJson, int CorpId)
    {
      EditResponse rsp = new EditResponse();

      // Parsing runs before the try, so if the helper throws on malformed JSON, that exception
      // reaches the caller instead of becoming an error response.
      Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(RecordJson);
      try
      {
        // The using blocks close the connection and dispose the command on every exit, including
        // when a conversion or the procedure throws.
        using (SqlConnection conn = new SqlConnection(Global.ConnStr))
        {
          conn.Open();
          using (SqlCommand cmd = new SqlCommand())
          {
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.CommandText = "procBuy_Item_Update";
            cmd.Connection = conn;

            SqlParameter sqlParam;
            sqlParam = cmd.Parameters.Add("@ItemId", System.Data.SqlDbType.Int);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            // Convert.ToInt32 turns a null value into 0 and throws FormatException for text that
            // is not a whole number: "12" gives 12, but "12.5" throws.
            sqlParam.Value = Convert.ToInt32(record["ItemID"]);

            sqlParam = cmd.Parameters.Add("@ItemName", System.Data.SqlDbType.NVarChar, 50);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            // String values are passed as they are, into a parameter declared as NVarChar of 50
            // characters.
            sqlParam.Value = record["ItemName"];

            sqlParam = cmd.Parameters.Add("@ItemCode", System.Data.SqlDbType.NVarChar, 50);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            sqlParam.Value = record["ItemCode"];

            sqlParam = cmd.Parameters.Add("@BuyTagID", System.Data.SqlDbType.Int);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            sqlParam.Value = Convert.ToInt32(record["BuyTagID"]);

            sqlParam = cmd.Parameters.Add("@BuyPrice", System.Data.SqlDbType.Money);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            // Money parameters take the raw dictionary value, and SqlClient converts it when the
            // command runs, so a value it cannot convert fails at ExecuteNonQuery, inside the try.
            sqlParam.Value = record["BuyPrice"];

            sqlParam = cmd.Parameters.Add("@StockMinBuy", System.Data.SqlDbType.Money);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            sqlParam.Value = record["StockMinBuy"];

            sqlParam = cmd.Parameters.Add("@StockMaxBuy", System.Data.SqlDbType.Money);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            sqlParam.Value = record["StockMaxBuy"];

            sqlParam = cmd.Parameters.Add("@StockTypeBuy", System.Data.SqlDbType.Money);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            sqlParam.Value = Convert.ToInt32(record["StockTypeBuy"]);

            sqlParam = cmd.Parameters.Add("@CorpId", System.Data.SqlDbType.Int);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            // The corporation id comes from the method argument, so any CorpId key in the JSON is
            // ignored.
            sqlParam.Value = CorpId;

            sqlParam = cmd.Parameters.Add("@pdClient", System.Data.SqlDbType.Int);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            sqlParam.Value = 1;

            // Success means the procedure reported at least one affected row. A result of 0, or -1
            // when no count is reported (for example under SET NOCOUNT ON), takes the error
            // branch.
            if (cmd.ExecuteNonQuery() >= 1)
            {
              rsp.message = "";
              rsp.statusCode = "ok";
            }
            else
            {
              rsp.message = "没有任何行受影响！";
              rsp.statusCode = "error";
            }

          }
        }
      }
      catch (Exception err)
      {
        // err.ToString() puts the exception type, message and stack trace into the response text.
        rsp.message = "更新异常 :  " + err.ToString();
        rsp.statusCode = "error";
      }
      return rsp;
    }

    /// <summary>
    /// Inserts a new item. The JSON needs the same keys as Edit except ItemID, plus StockStartBuy
    /// and UserAdd. No id of the new row is read back.
    /// </summary>
    public static EditResponse Add(string pdClient, string RecordJson, int CorpId)
    {
      EditResponse rsp = new EditResponse();

      Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(RecordJson);
      try
      {
        using (SqlConnection conn = new SqlConnection(Global.ConnStr))
        {
          conn.Open();
          using (SqlCommand cmd = new SqlCommand())
          {
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.CommandText = "procBuy_Item_Add";
            cmd.Connection = conn;

            SqlParameter sqlParam;

            sqlParam = cmd.Parameters.Add("@ItemName", System.Data.SqlDbType.NVarChar, 50);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            sqlParam.Value = record["ItemName"];

            sqlParam = cmd.Parameters.Add("@ItemCode", System.Data.SqlDbType.NVarChar, 50);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            sqlParam.Value = record["ItemCode"];

            sqlParam = cmd.Parameters.Add("@BuyTagID", System.Data.SqlDbType.Int);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            sqlParam.Value = Convert.ToInt32(record["BuyTagID"]);

            sqlParam = cmd.Parameters.Add("@BuyPrice", System.Data.SqlDbType.Money);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            sqlParam.Value = record["BuyPrice"];

            sqlParam = cmd.Parameters.Add("@StockMinBuy", System.Data.SqlDbType.Money);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            sqlParam.Value = record["StockMinBuy"];

            sqlParam = cmd.Parameters.Add("@StockMaxBuy", System.Data.SqlDbType.Money);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            sqlParam.Value = record["StockMaxBuy"];

            sqlParam = cmd.Parameters.Add("@StockStartBuy", System.Data.SqlDbType.Money);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            sqlParam.Value = record["StockStartBuy"];
            sqlParam = cmd.Parameters.Add("@StockTypeBuy", System.Data.SqlDbType.Money);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            sqlParam.Value = Convert.ToInt32(record["StockTypeBuy"]);

            sqlParam = cmd.Parameters.Add("@UserAdd", System.Data.SqlDbType.NVarChar, 50);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            sqlParam.Value = record["UserAdd"];


            sqlParam = cmd.Parameters.Add("@CorpId", System.Data.SqlDbType.Int);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            sqlParam.Value = CorpId;

            sqlParam = cmd.Parameters.Add("@pdClient", System.Data.SqlDbType.Int);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            sqlParam.Value = 1;


            // The procedure may fill this output parameter with a reason, and its value can only
            // be read after ExecuteNonQuery has returned.
            sqlParam = cmd.Parameters.Add("@Msg", System.Data.SqlDbType.NVarChar, 200);
            sqlParam.Direction = System.Data.ParameterDirection.Output;
            sqlParam.Value = "";

            if (cmd.ExecuteNonQuery() >= 1)
            {
              rsp.message = "";
              rsp.statusCode = "ok";
            }
            else
            {
              // If the procedure leaves @Msg as SQL NULL, Value is DBNull and ToString gives an
              // empty string, so the fallback text below is used instead.
              rsp.message = cmd.Parameters["@Msg"].Value.ToString();
              if (rsp.message == string.Empty)
              {
                rsp.message = "没有任何行受影响";
              }
              rsp.statusCode = "error";
            }
          }
        }
      }
      catch (Exception err)
      {
        rsp.message = "更新异常 :  " + err.ToString();
        rsp.statusCode = "error";
      }
      return rsp;
    }



    /// <summary>
    /// Deletes one item. Only ItemID is read from the JSON, but the dictionary must still contain
    /// that key or the indexer throws inside the try.
    /// </summary>
    public static EditResponse Delete(string pdClient, string RecordJson, int CorpId)
    {
      EditResponse rsp = new EditResponse();

      Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(RecordJson);
      try
      {
        using (SqlConnection conn = new SqlConnection(Global.ConnStr))
        {
          conn.Open();
          using (SqlCommand cmd = new SqlCommand())
          {
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.CommandText = "procBuy_Item_Delete";
            cmd.Connection = conn;

            object obj = null;
            SqlParameter sqlParam;

            sqlParam = cmd.Parameters.Add("@ItemId", System.Data.SqlDbType.Int);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            // A key that is present with a null value sends -1 rather than the 0 Convert.ToInt32
            // would give, so {"ItemID": null} deletes with id -1.
            obj = record["ItemID"];
            if (obj == null)
            {
              sqlParam.Value = -1;
            }
            else
            {
              sqlParam.Value = Convert.ToInt32(obj);
            }


            sqlParam = cmd.Parameters.Add("@CorpId", System.Data.SqlDbType.Int);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            sqlParam.Value = CorpId;

            sqlParam = cmd.Parameters.Add("@pdClient", System.Data.SqlDbType.Int);
            sqlParam.Direction = System.Data.ParameterDirection.Input;
            sqlParam.Value = 1;

            if (cmd.ExecuteNonQuery() >= 1)
            {
              rsp.message = "";
              rsp.statusCode = "ok";
            }
          }
        }
      }

      catch (Exception err)
      {
        rsp.message = "更新异常 :  " + err.ToString();
        rsp.statusCode = "error";
      }
      return rsp;
    }
  }
}
