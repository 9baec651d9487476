/*
 * Handles sales order detail lines in [SaOrderDetail], with one variant for the phone client and
 * one for the PC client. Each write parses a JSON record into a dictionary and runs SQL through
 * DbHelper, always scoped to the caller's corpId. After a write succeeds, it calls
 * SaState.stateSaOrder with the owning order and the signed change in that line's price × amount.
 * The adjustment depends on the old values, so delete and edit read the stored row before changing
 * it. Failed writes come back as error responses. Page lets SQL errors rise to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using prileVex.Helper;

namespace prileVex.Sa
{
    /// <summary>
    /// Base for both client variants. It holds the shared Delete, and each subclass provides its
    /// own Page, Add, Edit and View.
    /// </summary>
    abstract class XsDetail : BaseService
    {
        /// <summary>
        /// Reads the line's order, unit, price and amount, and counts the lines in that order. It
        /// refuses the delete when this is the only line; otherwise it deletes the line and takes
        /// the line's total off the order.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                // Update Order State
                int detailID = Convert.ToInt32(recordDic["DetailID"]);
                // DetailID must convert to an int; a missing key or non-numeric value throws, and
                // the outer catch turns that into an error response. Only ints are formatted into
                // this SQL.
                string cmdText = string.Format(
                    "select OrderID,UnitID,DetailPrice,AmountOut from [SaOrderDetail] where DetailID={0} and CorpID={1}",
                    detailID, corpId);
                // These values must be read before the delete, because once the row is gone the
                // order adjustment has nothing to compute from.
                DataRow dr = DbHelper.ExecuteDataRow(Global.ConnStr, cmdText);
                int orderID = Convert.ToInt32(dr["OrderID"].ToString());
                int unitID = Convert.ToInt32(dr["UnitID"].ToString());
                double detailPrice = Convert.ToDouble(dr["DetailPrice"].ToString());
                double amountOut = Convert.ToDouble(dr["AmountOut"].ToString());
                cmdText = string.Format("select COUNT(0) from [SaOrderDetail] where OrderID={0} and CorpID={1}",
                    orderID, corpId);
                // The count includes the line being deleted, so a result of 1 means it is the
                // order's last line. Example: an order with two lines gives 2 and the delete goes
                // ahead.
                if (DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, new SqlParameter()) <= 1)
                {
                    response.message = "当前销售产品属于最后一个产品，不允许删除，如想继续删除，请删除此订单。";
                    response.statusCode = "error";
                }
                else
                {
                    SqlParameter[] paras = new SqlParameter[2];
                    paras[0] = new SqlParameter("@DetailID", detailID);
                    paras[1] = new SqlParameter("@CorpID", corpId);
                    cmdText = "delete  from [SaOrderDetail]   where DetailID=@DetailID and CorpID=@CorpID ";
                    // Zero rows are affected when the DetailID does not exist for this corpId, and
                    // that case returns an error without touching the order.
                    int eff = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paras);

                    // Worked example: price 12.5 and amount 4 send -50 to stateSaOrder, reversing
                    // what Add contributed for this line.
                    if (eff >= 1)
                    {
                        //2.Update the order state
                        SaState.stateSaOrder(orderID, unitID, -(detailPrice * amountOut), 0, corpId);
                        response.message = "已执行删除操作。";
                        response.statusCode = "ok";
                    }
                    else
                    {
                        response.message = "删除操作错误。";
                        response.statusCode = "error";
                    }


                }
            }
            catch (Exception ex)
            {
                // Any exception, including conversion failures and missing dictionary keys, is
                // caught here and returned as "error" with the full exception text; Delete never
                // throws.
                response.message = "更新异常 :  " + ex.ToString();
                response.statusCode = "error";
            }
            return response;
        }
    }

    /// <summary>
    /// Phone client variant. Its paged list and single-row reads return a narrower column set, and
    /// Edit sends back the updated row.
    /// </summary>
    class PhoneXsDetail : XsDetail
    {
        /// <summary>
        /// Counts the filtered detail lines, then returns one page of them as JSON along with the
        /// total row count.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId,
            Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();

            // Assigning through the indexer replaces any "CorpID=" value the client sent, so
            // results are always limited to the caller's company.
            whereDic["CorpID="] = corpId;

            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            if (orderText == string.Empty)
            {
                // row_number() needs an order, so without a client sort the lines are numbered by
                // ascending DetailID.
                orderText = "order by  DetailID";
            }

            //根据查询条件，获取数据总数
            string cmdText = string.Format(
                "select count(0)  from [SaOrderDetail] {0}", whereText);
            int totalCount = 0;
            FileHelper.WriteFile("SQL:" + cmdText);
            totalCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, whereParas);
            // An empty result returns "ok" with zero rows and columns and no data, and skips the
            // page query.
            if (totalCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 0;
                response.message = string.Empty;
                response.statusCode = "ok";
                return response;
            }

            //分页逻辑
            int rowStart = (pageSize * (pageIndex - 1)) + 1;
            // Worked example: pageIndex 2 and pageSize 10 select rows 11 to 20; a pageIndex of 0
            // or less starts at row 1.
            if (pageIndex <= 0)
                rowStart = 1;
            int rowEnd = rowStart + pageSize - 1;

            SqlParameter[] paras = new SqlParameter[2];
            paras[0] = new SqlParameter("@RowStart", rowStart);
            paras[1] = new SqlParameter("@RowEnd", rowEnd);


            cmdText = string.Format(
                "select ItemID,DetailPrice,AmountOut,WhsIn,WhsOut,DetailID from " +
                " (select row_number() over ({0}) as row_num,* from [SaOrderDetail] {1}  )" +
                " t where row_num  between @RowStart and  @RowEnd",
                orderText, whereText);

            try
            {
                // The page bound parameters are joined with the filter parameters, because the
                // query text uses both.
                DataTable dt = prileVex.Helper.DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, paras.Concat(whereParas).ToArray());
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = string.Empty;
                response.statusCode = "ok";
                response.rowCount = totalCount;
                response.columnCount = dt.Columns.Count;
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught, and it is rethrown as a plain Exception holding
                // just its message, so Page can throw to its caller.
                throw new Exception(ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Inserts a new line with AmountIn, WhsIn and WhsOut set to 0 and both timestamps set to
        /// now, then adds price × amount to the order.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();

            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                //1.新增数据
                FileHelper.WriteFile("新增开始");
                int unitID = Convert.ToInt32(recordDic["UnitID"]);
                int itemID = Convert.ToInt32(recordDic["ItemID"]);
                int orderID = Convert.ToInt32(recordDic["OrderID"]);
                // Price and amount stay as strings and go to SQL as string parameters. They are
                // converted to double only for the order adjustment after the insert.
                string detailPrice = Convert.ToString(recordDic["DetailPrice"]);
                string amountOut = Convert.ToString(recordDic["AmountOut"]);

                DateTime currTime = DateTime.Now;
                int initNum = 0;
                SqlParameter[] paras = new SqlParameter[] 
                { 
                    new SqlParameter("@UnitID", unitID),
                    new SqlParameter("@ItemID", itemID),
                    new SqlParameter("@OrderID", orderID),
                    new SqlParameter("@DetailPrice", detailPrice),
                    new SqlParameter("@AmountIn", initNum),
                    new SqlParameter("@AmountOut", amountOut),
                    new SqlParameter("@WhsIn", initNum),
                    new SqlParameter("@WhsOut", initNum),
                    new SqlParameter("@iDateAdd", currTime),
                    new SqlParameter("@iDateMod",currTime),
                    new SqlParameter("@CorpID",corpId)
                };
                string cmdText = "insert into [SaOrderDetail] (UnitID,ItemID,OrderID,DetailPrice,AmountIn,AmountOut,WhsIn,WhsOut,iDateAdd,iDateMod,CorpID)";
                cmdText += " values (@UnitID,@ItemID,@OrderID,@DetailPrice,@AmountIn,@AmountOut,@WhsIn,@WhsOut,@iDateAdd,@iDateMod,@CorpID)";
                int i_effRows = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paras);
                FileHelper.WriteFile("新增完成=" + i_effRows);
                // The order is adjusted only when the insert actually wrote a row. Example: "12.5"
                // and "4" add 50.
                if (i_effRows >= 1)
                {
                    SaState.stateSaOrder(orderID, unitID, Convert.ToDouble(detailPrice) * Convert.ToDouble(amountOut), 0, corpId);
                    response.message = string.Empty;
                    response.statusCode = "ok";

                }
                else
                {
                    response.message = "新增失败，没有找到对应数据";
                    response.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                response.message = "新增异常 :  " + ex.ToString();
                response.statusCode = "error";
            }
            return response;
        }

        /// <summary>
        /// Reads the stored price, amount, order and unit, updates price and amount, passes the
        /// difference in line total to the order, then re-reads the line and returns it as JSON.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                // 1. Edit record
                int detailID = Convert.ToInt32(recordDic["DetailID"]);
                string detailPrice = Convert.ToString(recordDic["DetailPrice"]);
                string amountOut = Convert.ToString(recordDic["AmountOut"]);
                // This snapshot must be taken before the update; reading it afterwards would give
                // a difference of zero.
                DataRow dr = DbHelper.ExecuteDataRow(Global.ConnStr, string.Format("select DetailPrice,AmountOut,OrderID,UnitID from [SaOrderDetail] where DetailID={0} and CorpID={1}", detailID, corpId));

                DateTime currTime = DateTime.Now;
                SqlParameter[] paras = new SqlParameter[] 
                { 
                    new SqlParameter("@DetailID", detailID),
                    new SqlParameter("@DetailPrice", detailPrice),
                    new SqlParameter("@AmountOut", amountOut),
                    new SqlParameter("@iDateMod",currTime),
                    new SqlParameter("@CorpID",corpId)
                };
                string cmdText = "update [SaOrderDetail]  set DetailPrice=@DetailPrice,AmountOut=@AmountOut,iDateMod=@iDateMod where  DetailID=@DetailID and CorpID=@CorpID ";
                int i_effRows = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paras);
                FileHelper.WriteFile("更新完成=" + i_effRows);
                if (i_effRows >= 1)
                {   //执行更新
                    // Worked example: an old price of 10 and amount of 3 (30) edited to 12 and 3
                    // (36) sends +6. Lowering the amount to 2 (24) would send -6.
                    SaState.stateSaOrder(Convert.ToInt32(dr["OrderID"]), Convert.ToInt32(dr["UnitID"]), Convert.ToDouble(detailPrice) * Convert.ToDouble(amountOut) - Convert.ToDouble(dr["DetailPrice"]) * Convert.ToDouble(dr["AmountOut"]), 0, corpId);
                    paras = new SqlParameter[]
                    {
                        new SqlParameter("@DetailID", detailID),
                        new SqlParameter("@CorpID", corpId)
                    };
                    cmdText = string.Format(
                        "select      ItemID,DetailPrice,AmountOut,WhsIn,WhsOut,DetailID  from  [SaOrderDetail]  where DetailID=@DetailID and  CorpID=@CorpID");

                    // The response data carries the line as it is now stored, using the same
                    // columns as the phone page list.
                    DataTable dt = prileVex.Helper.DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, paras);
                    response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                    response.message = string.Empty;
                    response.statusCode = "ok";

                }
                else
                {
                    response.message = "更新失败，没有找到对应数据";
                    response.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                response.message = "更新异常 :  " + ex.ToString();
                response.statusCode = "error";
            }
            return response;
        }
        /// <summary>
        /// Returns the first detail row that matches the filter, always forced to the caller's
        /// company. Any failure gives "error", the exception text and empty data instead of
        /// throwing.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {
                //Add CorpID Condition
                whereDic["CorpID="] = corpId;
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string cmdText = string.Format("select top(1) * from [SaOrderDetail] {0} ", whereText);
                DataTable dt = prileVex.Helper.DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, whereParas);
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = string.Empty;
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                response.message = ex.ToString();
                response.data = string.Empty;
                response.statusCode = "error";

            }
            return response;
        }
    }

    /// <summary>
    /// PC client variant. It sorts newest first by default, adds a constant column to the page
    /// list, parses price and amount as numbers before writing, and returns no data from Edit.
    /// </summary>
    class PcXsDetail : XsDetail
    {
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId,
            Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();

            // Overwrites any client "CorpID=" entry so the page holds only the caller's company's
            // lines.
            whereDic["CorpID="] = corpId;

            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            if (orderText == string.Empty)
            {
                // With no client sort, lines are numbered newest first by insertion time, as
                // row_number() needs an order.
                orderText = "order by  iDateAdd DESC";
            }

            //根据查询条件，获取数据总数
            string cmdText = string.Format(
                "select count(0)  from [SaOrderDetail] {0}", whereText);
            int totalCount = 0;
            FileHelper.WriteFile("SQL:" + cmdText);
            totalCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, whereParas);
            if (totalCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 0;
                response.message = string.Empty;
                response.statusCode = "ok";
                return response;
            }

            //分页逻辑
            int rowStart = (pageSize * (pageIndex - 1)) + 1;
            if (pageIndex <= 0)
                rowStart = 1;
            int rowEnd = rowStart + pageSize - 1;

            SqlParameter[] paras = new SqlParameter[2];
            paras[0] = new SqlParameter("@RowStart", rowStart);
            paras[1] = new SqlParameter("@RowEnd", rowEnd);


            // The literal 0 gives the result an unnamed second column that is always zero. It
            // counts toward columnCount, so each page reports 7 columns.
            cmdText = string.Format(
                "select ItemID,0,DetailPrice,AmountOut,WhsIn,WhsOut,DetailID from " +
                " (select row_number() over ({0}) as row_num,* from [SaOrderDetail] {1}  )" +
                " t where row_num  between @RowStart and  @RowEnd",
                orderText, whereText);

            try
            {
                // The page bounds and filter parameters are sent together; an empty total has
                // already returned before this point.
                DataTable dt = prileVex.Helper.DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, paras.Concat(whereParas).ToArray());
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = string.Empty;
                response.statusCode = "ok";
                response.rowCount = totalCount;
                response.columnCount = dt.Columns.Count;
            }
            catch (SqlException ex)
            {
                // SqlException is rethrown as a plain Exception carrying only its message.
                throw new Exception(ex.Message);
            }

            return response;
        }

        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();

            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                //1.新增数据
                int unitID = Convert.ToInt32(recordDic["UnitID"]);
                int itemID = Convert.ToInt32(recordDic["ItemID"]);
                int orderID = Convert.ToInt32(recordDic["OrderID"]);
                // Price and amount are parsed as doubles before anything is written, so a
                // non-numeric value fails with no insert and no order change.
                double detailPrice = Convert.ToDouble(recordDic["DetailPrice"]);
                double amountOut = Convert.ToDouble(recordDic["AmountOut"]);

                DateTime currTime = DateTime.Now;
                int initNum = 0;
                SqlParameter[] paras = new SqlParameter[] 
                { 
                    new SqlParameter("@UnitID", unitID),
                    new SqlParameter("@ItemID", itemID),
                    new SqlParameter("@OrderID", orderID),
                    new SqlParameter("@DetailPrice", detailPrice),
                    new SqlParameter("@AmountIn", initNum),
                    new SqlParameter("@AmountOut", amountOut),
                    new SqlParameter("@WhsIn", initNum),
                    new SqlParameter("@WhsOut", initNum),
                    new SqlParameter("@iDateAdd", currTime),
                    new SqlParameter("@iDateMod",currTime),
                    new SqlParameter("@CorpID",corpId)
                };
                string cmdText = "insert into [SaOrderDetail] (UnitID,ItemID,OrderID,DetailPrice,AmountIn,AmountOut,WhsIn,WhsOut,iDateAdd,iDateMod,CorpID)";
                cmdText += " values (@UnitID,@ItemID,@OrderID,@DetailPrice,@AmountIn,@AmountOut,@WhsIn,@WhsOut,@iDateAdd,@iDateMod,@CorpID)";
                int i_effRows = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paras);
                FileHelper.WriteFile("新增完成=" + i_effRows);
                // The order gets price × amount only after the insert affects a row. Example: 12.5
                // × 4 adds 50.
                if (i_effRows >= 1)
                {   //执行更新
                    //2.Update the order state
                    SaState.stateSaOrder(orderID, unitID, (detailPrice * amountOut), 0, corpId);
                    response.message = string.Empty;
                    response.statusCode = "ok";

                }
                else
                {
                    response.message = "新增失败，没有找到对应数据";
                    response.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                response.message = "新增异常 :  " + ex.ToString();
                response.statusCode = "error";
            }
            return response;
        }

        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                // 1. Edit record
                int detailID = Convert.ToInt32(recordDic["DetailID"]);
                double detailPrice = Convert.ToDouble(recordDic["DetailPrice"]);
                double amountOut = Convert.ToDouble(recordDic["AmountOut"]);

                // The old price, amount, order and unit are read before the update so the order
                // can be adjusted by the difference.
                string cmdText = string.Format(
                    "select DetailPrice, AmountOut,OrderID,UnitID from [SaOrderDetail] where DetailID={0} and CorpID={1}",
                    detailID, corpId);
                DataRow dr = DbHelper.ExecuteDataRow(Global.ConnStr, cmdText);
                double priceBefore = Convert.ToDouble(dr["DetailPrice"].ToString());
                double amountOutBefore = Convert.ToDouble(dr["AmountOut"].ToString());

                int orderID = Convert.ToInt32(dr["OrderID"].ToString());
                int unitID = Convert.ToInt32(dr["UnitID"].ToString());


                DateTime currTime = DateTime.Now;
                SqlParameter[] paras = new SqlParameter[] 
                { 
                    new SqlParameter("@DetailID", detailID),
                    new SqlParameter("@DetailPrice", detailPrice),
                    new SqlParameter("@AmountOut", amountOut),
                    new SqlParameter("@iDateMod",currTime),
                    new SqlParameter("@CorpID",corpId)
                };
                cmdText = "update [SaOrderDetail]  set DetailPrice=@DetailPrice,AmountOut=@AmountOut,iDateMod=@iDateMod where  DetailID=@DetailID and CorpID=@CorpID ";
                int i_effRows = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paras);
                FileHelper.WriteFile("更新完成=" + i_effRows);
                if (i_effRows >= 1)
                {   //执行更新
                    //2.Update the order state
                    SaState.stateSaOrder(orderID, unitID, (detailPrice * amountOut - priceBefore * amountOutBefore), 0, corpId);

                    response.message = string.Empty;
                    response.statusCode = "ok";

                }
                else
                {
                    response.message = "更新失败，没有找到对应数据";
                    response.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing key or a bad number, becomes an "error"
                // response with the exception text.
                response.message = "更新异常 :  " + ex.ToString();
                response.statusCode = "error";
            }
            return response;
        }
        /// <summary>
        /// Returns the first matching detail row as JSON, scoped to the caller's company. Errors
        /// come back as "error" with empty data.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {
                //Add CorpID Condition
                whereDic["CorpID="] = corpId;
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string cmdText = string.Format("select top(1) * from [SaOrderDetail] {0} ", whereText);
                DataTable dt = prileVex.Helper.DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, whereParas);
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = string.Empty;
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                response.message = ex.ToString();
                response.data = string.Empty;
                response.statusCode = "error";

            }
            return response;
        }
    }
}
