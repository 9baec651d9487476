/*
 * Provides paged listing, add, edit, delete and single-row view over the PuOrderDetail table for
 * detail rows that carry an inbound quantity in AmountIn, always restricted to one company id.
 * Page and View write the company id into the caller's filter dictionary and let ParshHelper turn
 * it into a WHERE clause with parameters. Edit and Delete first read the stored row to get its old
 * price, quantity, OrderID and UnitID, then write. Each write that reports success calls
 * PuState.statePuOrder with the price-times-quantity change as its fourth argument and 0 as its
 * third. Write failures come back as an "error" status holding the exception text, while Page
 * rethrows SQL errors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace prileVex.Pu
{
    /// <summary>
    /// Declared abstract, but every member it overrides is implemented here, which is why the empty
    /// subclasses built by the factory work unchanged.
    /// </summary>
    abstract class CgDetail:BaseService
    {

        /// <summary>
        /// Runs two queries: a count over the filtered rows, then a row_number window that returns
        /// only the rows of the requested page.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();
            // Overwrites any value already under this key, so the company filter cannot be
            // replaced by the caller; the caller's dictionary is changed as well.
            whereDic["CorpID="] = corpId;
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            // With no requested order, the newest rows come first, and the row numbers that pick
            // the page follow this order.
            if (orderText == string.Empty)
            {
                orderText = "order by  iDateAdd DESC";
            }
            //Sql文本调整
            string cmdText = string.Format("select count(0)  from [PuOrderDetail] {0}", whereText);
            int rowCount = 0;
            FileHelper.WriteFile("SQL:"+cmdText);
            // The count uses the same filter parameters as the page query, so rowCount is the
            // total of all matching rows, not the size of the page.
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, whereParas);
            // On zero matches, data stays unset and columnCount is 0, so the caller gets no column
            // layout for an empty result.
            if (rowCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 0;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }
            // Rows are numbered from 1: pageIndex 3 with pageSize 20 gives rowStart 41 and rowEnd
            // 60; pageIndex 1 gives 1 to 20.
            int rowStart = pageSize * (pageIndex - 1) + 1;
            // A page index of zero or below is treated as the first page, so the range is 1 to
            // pageSize.
            if (pageIndex <= 0)
            {
                rowStart = 1;
            }
            int rowEnd = rowStart + pageSize - 1;
            SqlParameter[] paras =
            {
            new SqlParameter("@RowStart",rowStart),
            new SqlParameter("@RowEnd",rowEnd)};
            // Returns seven columns in fixed order, the second a constant 0 with no column name,
            // and the client reads the values by position.
            cmdText = string.Format("select ItemID,0,DetailPrice,AmountIn,WhsIn,WhsOut,DetailID from (select row_number() over ({0}) as row_num,* from [PuOrderDetail] {1}  ) t where row_num  between @RowStart and  @RowEnd", orderText, whereText);

            try
            {
                // The range parameters come first, then the filter parameters, all in one array
                // for the single command.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, paras.Concat(whereParas).ToArray());
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = rowCount;
                response.columnCount = dt.Columns.Count;
            }
            catch (SqlException sqlE)
            {
                // Callers get a plain Exception carrying only the SQL message; any other exception
                // type passes through unchanged.
                throw new Exception(sqlE.Message);
            }
            return response;
        }

        /// <summary>
        /// Inserts a new detail row from the JSON fields UnitID, ItemID, OrderID, DetailPrice and
        /// AmountIn, then reports its value to the order.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            var items = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int UnitID = Convert.ToInt32(items["UnitID"]);
                int ItemID = Convert.ToInt32(items["ItemID"]);
                int OrderID = Convert.ToInt32(items["OrderID"]);
                double DetailPrice = Convert.ToDouble(items["DetailPrice"]);
                double AmountIn = Convert.ToDouble(items["AmountIn"]);
                // One clock read feeds both iDateAdd and iDateMod, so a new row starts with equal
                // add and change times.
                DateTime iDateAdd = System.DateTime.Now;
                // This zero is also used for WhsIn and WhsOut, so a new inbound row starts with no
                // outbound or warehouse quantities.
                int AmountOut = 0;

                SqlParameter[] paras = new SqlParameter[] {
                    new SqlParameter("@UnitID",UnitID),
                    new SqlParameter("@ItemID",ItemID),
                    new SqlParameter("@OrderID",OrderID),
                    new SqlParameter("@DetailPrice",DetailPrice),
                    new SqlParameter("@AmountIn",AmountIn),
                    new SqlParameter("@AmountOut",AmountOut),
                    new SqlParameter("@WhsIn",AmountOut),
                    new SqlParameter("@WhsOut",AmountOut),
                    new SqlParameter("@iDateAdd",iDateAdd),
                    new SqlParameter("@iDateMod",iDateAdd),
                    new SqlParameter("@CorpID",corpId)
                };
                string cmdText = "insert into [PuOrderDetail] (UnitID,ItemID,OrderID,DetailPrice,AmountIn,AmountOut,WhsIn,WhsOut,iDateAdd,iDateMod,CorpID)";
                cmdText += " values (@UnitID,@ItemID,@OrderID,@DetailPrice,@AmountIn,@AmountOut,@WhsIn,@WhsOut,@iDateAdd,@iDateMod,@CorpID)";
                int count = 0;
                count = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paras);
                if (count >= 1)
                {
                    // Called only after the insert reports a row; price 12.5 with AmountIn 4
                    // passes 50 as the fourth argument.
                    PuState.statePuOrder(OrderID, UnitID, 0, DetailPrice * AmountIn, corpId);
                    response.message = "";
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
                // Any failure, such as a missing field, a value that does not convert, or a
                // database error, is returned as an error response instead of being thrown.
                response.message = "新增异常 :  " + ex.ToString();
                response.statusCode = "error";
            }
            return response;
        }

        /// <summary>
        /// Updates price and AmountIn of one detail row and passes the change in its value to the
        /// order.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            var items = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int DetailID = Convert.ToInt32(items["DetailID"]);
                double DetailPrice = Convert.ToDouble(items["DetailPrice"]);
                double AmountIn = Convert.ToDouble(items["AmountIn"]);
                //需要的参数
                var strWhere = String.Format("select DetailPrice, AmountIn,OrderID,UnitID from [PuOrderDetail] where DetailID={0} and CorpID={1}",DetailID,corpId);
                // The old values must be read before the update, because the change passed to
                // statePuOrder needs the old price and quantity, and OrderID and UnitID are not in
                // the request.
                var dr = DbHelper.ExecuteDataRow(Global.ConnStr, strWhere);
                var DetailPriceO = Convert.ToDouble(dr["DetailPrice"].ToString());
                var AmountInO = Convert.ToDouble(dr["AmountIn"].ToString());
                var OrderID = Convert.ToInt32(dr["OrderID"].ToString());
                var UnitID = Convert.ToInt32(dr["UnitID"].ToString());

                DateTime iDateMod = System.DateTime.Now;


                SqlParameter[] paras = new SqlParameter[] {
                    new SqlParameter("@DetailID",DetailID),
                    new SqlParameter("@DetailPrice",DetailPrice),
                    new SqlParameter("@AmountIn",AmountIn),
                    new SqlParameter("@iDateMod",iDateMod),
                    new SqlParameter("@CorpID",corpId)
                };
                // OrderID and UnitID are not changed by the update, so the values read above still
                // describe the row afterwards.
                string cmdText = "update [PuOrderDetail]  set DetailPrice=@DetailPrice,AmountIn=@AmountIn,iDateMod=@iDateMod where  DetailID=@DetailID and CorpID=@CorpID ";
                int count = 0;
                count = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paras);
                
                if (count >= 1)
                {
                    // Passes the new total minus the old one: from 10×5=50 to 12×5=60 gives +10,
                    // and a drop from 60 to 50 gives -10.
                    PuState.statePuOrder(OrderID, UnitID, 0, DetailPrice * AmountIn - DetailPriceO * AmountInO, corpId);
                    response.message = "";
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
        /// Removes one detail row unless it is the only one left in its order, then passes the
        /// negative of its value to the order.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            var items = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int DetailID = Convert.ToInt32(items["DetailID"]);
                //OrderID
                string strWhere = String.Format("select OrderID,UnitID,AmountIn,DetailPrice from [PuOrderDetail] where DetailID={0} and CorpID={1}", DetailID, corpId);
                // The row is read first because OrderID, UnitID and the old value needed after the
                // delete exist only in the stored row.
                var dr = DbHelper.ExecuteDataRow(Global.ConnStr, strWhere);
                var OrderID = Convert.ToInt32(dr["OrderID"].ToString());
                var UnitID = Convert.ToInt32(dr["UnitID"].ToString());
                var DetailPrice = Convert.ToDouble(dr["DetailPrice"].ToString());
                var AmountIn = Convert.ToDouble(dr["AmountIn"].ToString());

                //1、如果是最后一个，则不删除！
                strWhere = String.Format("select COUNT(0) from [PuOrderDetail] where OrderID={0} and CorpID={1}", OrderID, corpId);
                // Counts every detail of the same order and company; with a count of 1 the delete
                // is refused, with 2 or more it goes ahead.
                var rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, strWhere, new SqlParameter());
                if (rowCount <= 1)
                {
                    response.message = "当前采购产品属于最后一个产品，不允许删除，如想继续删除，请删除此订单。";
                    response.statusCode = "error";
                    return response;
                }
                SqlParameter[] paras = new SqlParameter[] {
                    new SqlParameter("@DetailID",DetailID),
                    new SqlParameter("@CorpID",corpId)
                };
                //从采购单中删除
                strWhere = "delete  from [PuOrderDetail]   where DetailID=@DetailID and CorpID=@CorpID ";
                var count = DbHelper.ExecuteNonQuery(Global.ConnStr, strWhere, paras);
                if (count >= 0)
                {
                    // Passes minus quantity times price: AmountIn 3 at price 8 gives -24 as the
                    // fourth argument.
                    PuState.statePuOrder(OrderID, UnitID, 0, -1 * AmountIn * DetailPrice, corpId);
                    response.message = "已执行删除操作。";
                    response.statusCode = "ok";
                }
                else
                {
                    response.message = "删除操作错误。";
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
        /// Returns the first row that matches the filter within the company; with no ORDER BY,
        /// which row is returned among several matches is not fixed.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {
                // Like Page, this writes into the caller's dictionary and overrides any company
                // value it already held.
                whereDic["CorpID="] = corpId;
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string cmdText = String.Format("select top(1) * from [PuOrderDetail] {0} ", whereText);
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, whereParas);
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";

            }
            catch (Exception ex)
            {
                // On failure, data is set to empty text so the client never gets a partial table
                // along with the error.
                response.message = ex.ToString();
                response.data = "";
                response.statusCode = "error";
            }
            return response;
        }
    
    }
}
