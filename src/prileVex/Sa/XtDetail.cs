/*
 * Serves paging, viewing, adding, editing and deleting rows of the SaOrderDetail table, each
 * scoped to one company through the CorpID column. Page and View build their filters with
 * ParshHelper from a caller-supplied dictionary, into which the company id is forced first. Add,
 * Edit and Delete each change one detail row and, only when the row count shows the change took
 * effect, pass the change in price times amount to SaState.stateSaOrder for the owning order and
 * unit. Edit and Delete read the stored row before writing, so they can work out that change from
 * the old values.
 */
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace prileVex.Sa
{
    /// <summary>
    /// 内部销售详细表接口
    /// </summary>
    abstract class XtDetail : BaseService
    {
        /// <summary>
        /// 获得分页数据
        /// </summary>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">一页多少行</param>
        /// <param name="whereDic">查询参数</param>
        /// <param name="orderDic">排序参数</param>
        /// <returns>返回Json结果,Result的Data属性记录为表格行数据</returns>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();
           
            // The company filter is written into the caller's dictionary, overwriting any CorpID=
            // entry it held, so the count and the page query are both limited to this company.
            whereDic["CorpID="] = corpId;
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);

            // With no sort columns supplied, rows come newest detail id first; row_number() over()
            // needs an order clause, so this default must not be removed.
            if (orderText == string.Empty)
            {
                orderText = "order by  DetailID DESC";
            }
            // The total row count uses the same where text and parameters as the page query, so
            // rowCount matches the rows that paging walks through.
            string sqlText = string.Format("select count(0)  from [SaOrderDetail] {0}", whereText);

            int rowCount = 0;
            FileHelper.WriteFile("SQL:"+sqlText);
            
            // This count runs outside the try below, so a SqlException here reaches the caller
            // unchanged rather than being rewrapped.
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlText, whereParas);
            
            // When nothing matches, the response says ok with zero rows and columns and its data
            // is left unset, and the page query is skipped.
            if (rowCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 0;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }
           
            // Pages are 1-based and row_num starts at 1: pageIndex 3 with pageSize 20 gives
            // rowStart 41 and rowEnd 60.
            int rowStart = pageSize * (pageIndex - 1) + 1;
            // A zero or negative pageIndex falls back to the first page; for pageSize 20 that is
            // rows 1 to 20.
            if (pageIndex <= 0)
            {
                rowStart = 1;
            }
            int rowEnd = rowStart + pageSize - 1;

            SqlParameter[] parameters = { 
                                        new SqlParameter("@RowStart", rowStart),
                                        new SqlParameter("@RowEnd", rowEnd) 
                                        };
            // The inner query numbers all matching rows in the chosen order and the outer query
            // keeps one inclusive range. Only seven columns are returned, one of them the constant
            // 0, so columnCount is 7 whenever the query succeeds.
            sqlText = string.Format(@"select ItemID,0,DetailPrice,AmountIn,WhsIn,WhsOut,DetailID from (select row_number() over ({0}) as row_num,* from [SaOrderDetail] {1} 
                                      ) t where row_num  between @RowStart and  @RowEnd",
                                  orderText, whereText);
            try
            {
                // The range parameters are put before the where parameters, and the where
                // parameters are used twice here, once in the count and once in this query.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sqlText, parameters.Concat(whereParas).ToArray());
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = rowCount;
                response.columnCount = dt.Columns.Count;
            }
            catch (SqlException ex)
            {
                // Only the message of the SQL error is kept; the rethrown exception is a plain
                // Exception without the original type or inner exception.
                throw new Exception(ex.Message);
            }
            return response;
        }

        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="recordJson">要保存的数据</param>
        /// <returns>相应</returns>
        override protected EditResponse Add(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();

            // Parsing happens before the try, so anything it throws is not turned into an error
            // response.
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
            
            try
            {
                FileHelper.WriteFile("新增开始");
               
                // Each of these five fields must be in the JSON; a missing key or a value that
                // will not convert throws, and the catch below returns it as an error.
                int UnitID = Convert.ToInt32(record["UnitID"]);
                int ItemID = Convert.ToInt32(record["ItemID"]);
                int OrderID = Convert.ToInt32(record["OrderID"]);
                double DetailPrice = Convert.ToDouble(record["DetailPrice"]);
                double AmountIn = Convert.ToDouble(record["AmountIn"]);
                
                DateTime now = DateTime.Now;

                int iNumber = 0;

                // A new detail row starts with zero AmountOut, WhsIn and WhsOut, and both the add
                // and modify times get the same timestamp.
                SqlParameter[] parameters = { 
                                                new SqlParameter("@UnitID", UnitID),
                                                new SqlParameter("@ItemID", ItemID),
                                                new SqlParameter("@OrderID", OrderID),
                                                new SqlParameter("@DetailPrice", DetailPrice),                                                
                                                new SqlParameter("@AmountIn", AmountIn),  
                                                new SqlParameter("@AmountOut", iNumber),  
                                                new SqlParameter("@WhsIn", iNumber), 
                                                new SqlParameter("@WhsOut", iNumber),  
                                                new SqlParameter("@iDateAdd", now),
                                                new SqlParameter("@iDateMod", now),
                                              new SqlParameter("@CorpID", corpId)                                                
                                            };

                string sql = "insert into [SaOrderDetail] (UnitID,ItemID,OrderID,DetailPrice,AmountIn,AmountOut,WhsIn,WhsOut,iDateAdd,iDateMod,CorpID)";
                sql = sql + "  values (@UnitID,@ItemID,@OrderID,@DetailPrice,@AmountIn,@AmountOut,@WhsIn,@WhsOut,@iDateAdd,@iDateMod,@CorpID)";
                int sqlResult = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters);
                FileHelper.WriteFile("新增完成=" + sqlResult);
                // The order state is only updated after the insert reports at least one row, and
                // the amount passed is the new line's total, for example price 12.5 times amount 4
                // gives 50.
                if (sqlResult >= 1)
                {
                    SaState.stateSaOrder(OrderID,UnitID , 0, DetailPrice * AmountIn, corpId);
               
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
                // The full exception text, stack trace included, goes back in the message.
                response.message = "新增异常 :  " + ex.ToString();
                response.statusCode = "error";
            }
            return response;
        }

        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="recordJson">要保存的数据</param>
        /// <returns>响应</returns>
        override protected EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();

            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                // Only DetailID, DetailPrice and AmountIn are read from the JSON; order and unit
                // come from the stored row, so they cannot be changed here.
                int DetailID = Convert.ToInt32(record["DetailID"]);
               double DetailPrice = Convert.ToDouble(record["DetailPrice"]);
               double AmountIn = Convert.ToDouble(record["AmountIn"]);

               // The old price and amount are read before the update, because the order adjustment
               // below needs the difference between old and new totals.
               string sql = "select DetailPrice, AmountIn,OrderID,UnitID from [SaOrderDetail] where DetailID=" + DetailID + " and CorpID=" + corpId + "";
               DataRow dr = DbHelper.ExecuteDataRow(Global.ConnStr, sql);

               double oldDetailPrice = Convert.ToDouble(dr["DetailPrice"].ToString());
               double oldAmountIn = Convert.ToDouble(dr["AmountIn"].ToString());


               int OrderID = Convert.ToInt32(dr["OrderID"].ToString());
               int UnitID = Convert.ToInt32(dr["UnitID"].ToString());




               DateTime now = DateTime.Now;

                SqlParameter[] parameters = { 
                                              new SqlParameter("@DetailID", DetailID),
                                              new SqlParameter("@DetailPrice", DetailPrice),                                             
                                              new SqlParameter("@AmountIn", AmountIn), 
                                              new SqlParameter("@iDateMod", now),
                                              new SqlParameter("@CorpID", corpId)                                             
                                            };

                // The update touches only price, amount and modify time, and it matches on both
                // DetailID and CorpID.
                sql = @"update [SaOrderDetail] 
                        set DetailPrice=@DetailPrice,AmountIn=@AmountIn,iDateMod=@iDateMod
                        where  DetailID=@DetailID and CorpID=@CorpID
                      ";


                int sqlResult = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters);
                FileHelper.WriteFile("更新完成=" + sqlResult);
                if (sqlResult >= 1)
                {
                    // The delta is new total minus old total: an old 10 × 3 = 30 and a new 12 × 3
                    // = 36 pass 6; lowering the price to 8 would pass -6.
                    SaState.stateSaOrder(OrderID, UnitID, 0, DetailPrice * AmountIn - oldDetailPrice * oldAmountIn, corpId);//更新总金额
                    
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
        /// 删除
        /// </summary>
        /// <param name="recordJson">要删除的数据</param>
        /// <returns>响应</returns>
        override protected EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();

            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                // The stored row is read first so its order, unit and total are known once it has
                // been deleted.
                int DetailID = Convert.ToInt32(record["DetailID"]);


                string sql = "select OrderID,UnitID,AmountIn,DetailPrice from [SaOrderDetail] where DetailID=" + DetailID+ " and CorpID=" + corpId + "";
                DataRow dr = DbHelper.ExecuteDataRow(Global.ConnStr, sql);

                int OrderID = Convert.ToInt32(dr["OrderID"].ToString());
                int UnitID = Convert.ToInt32(dr["UnitID"].ToString());
                double DetailPrice = Convert.ToDouble(dr["DetailPrice"].ToString());
                double AmountIn = Convert.ToDouble(dr["AmountIn"].ToString());


                // The count includes the row being deleted, so a result of 1 means it is the only
                // detail line left on its order.
                sql = "select COUNT(0) from [SaOrderDetail] where OrderID=" + OrderID + " and CorpID=" + corpId + "";
                int count = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, new SqlParameter());
                // The last detail of an order is never deleted here; the message asks the user to
                // delete the whole order instead.
                if (count <= 1)
                {
                    response.message = "当前销退产品属于最后一个产品，不允许删除，如想继续删除，请删除此订单。";
                    response.statusCode = "error";
                    return response;
                }

                SqlParameter[] parameters = { 
                                              new SqlParameter("@DetailID", DetailID),
                                              new SqlParameter("@CorpID", corpId)
                                            };

                sql = "delete  from [SaOrderDetail]   where DetailID=@DetailID and CorpID=@CorpID ";
                int sqlResult = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters);
               
                if (sqlResult >= 1)
                {
                    // The removed line's total is passed negated, for example price 5 times amount
                    // 6 sends -30.
                    SaState.stateSaOrder(OrderID, UnitID, 0, -(DetailPrice * AmountIn), corpId);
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
                // This branch reuses the same message prefix as the update path.
                response.message = "更新异常 :  " + ex.ToString();
                response.statusCode = "error";
            }

            return response;
        }

        /// <summary>
        /// 查看
        /// </summary>
        /// <param name="whereDic">查看参数</param>
        override protected ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {
                // As in Page, the company id is written into the caller's dictionary before the
                // where text is built.
                whereDic["CorpID="] = corpId;
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);


                // top(1) with no order by returns at most one matching row, and which row is not
                // fixed when several match.
                string sql = string.Format("select top(1) * from [SaOrderDetail] {0} ", whereText);

                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, whereParas);

                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                // On failure data is set to an empty string and the exception text is returned as
                // the message.
                response.message = ex.ToString();
                response.data = "";
                response.statusCode = "error";
            }
            return response;
        }

    }
}
