/*
 * Lists, views, inserts, updates and hard-deletes WhItemInventoryDetail rows, with every query
 * limited to the caller's corpId. Each method turns a filter dictionary or a JSON record into
 * parameterized SQL through ParshHelper and runs it with DbHelper against Global.ConnStr. The
 * outcome goes into a response object whose statusCode is "ok" or "error". Page joins each detail
 * row to its WhItem row, so the listing shows the item's current stock and price next to the
 * counted stock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace prileVex.Wh
{
    /// <summary>
    /// Abstract base for the phone and PC inventory-detail services. It overrides the BaseService
    /// operations, and the two subclasses below add nothing, so both behave the same.
    /// </summary>
    internal abstract class ItemInventoryDetail : BaseService
    {
        #region 重载基类方法
        /// <summary>
        /// Runs two queries: a count over the joined tables, then a ROW_NUMBER window that returns
        /// only the requested page. The caller's whereDic is changed in place.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse pageResponse = new PageResponse();

            // The column is qualified because WhItem also has a CorpID column, so a bare CorpID in
            // the join would be ambiguous. Assigning through the indexer overwrites any caller
            // value for this key.
            whereDic["[WhItemInventoryDetail].CorpID="] = corpId;
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            // ROW_NUMBER() OVER needs an ORDER BY, so by default the highest DetailID comes first.
            if (orderText == string.Empty)
            {
                orderText = "order by DetailID DESC";
            }
            string sql = string.Format("select count(0)  from  [WhItemInventoryDetail] inner join [WhItem] on [WhItemInventoryDetail].ItemID=[WhItem].ItemID  {0}", whereText);
            int count = 0;
            FileHelper.WriteFile("SQL:" + sql);
            count = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, whereParas);

            // An empty match returns early without running the page query. Data is left unset, and
            // columnCount is fixed at 8, the number of columns the page query projects.
            if (count <= 0)
            {
                pageResponse.rowCount = 0;
                pageResponse.columnCount = 8;
                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                return pageResponse;
            }

            // Rows are numbered from 1, so page N covers rows pageSize*(N-1)+1 through pageSize*N.
            // For example, pageIndex 3 with pageSize 20 gives rows 41 to 60. A pageIndex of 0 or
            // less falls back to rows 1 to 20.
            int Start = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
            {
                Start = 1;
            }

            int End = Start + pageSize - 1;

            SqlParameter[] paras = new SqlParameter[]{
                new SqlParameter("@RowStart",Start),
                new SqlParameter("@RowEnd",End)
            };

            // The window is computed in a derived table because ROW_NUMBER cannot be filtered in
            // the WHERE of the same SELECT. whereText sits inside that table, so numbering covers
            // only matching rows. The two literal 0 columns keep the result at eight positional
            // columns.
            sql = string.Format("select ItemID,isInventory,StockNow,InventoryStock,0,ItemPrice,0,DetailID  from " +
                "(select row_number() over ({0}) as row_num,[WhItemInventoryDetail].ItemID AS ItemID,[WhItem].StockNow as StockNow," +
                "[WhItemInventoryDetail].InventoryStock as InventoryStock,[WhItem].ItemPrice as ItemPrice,DetailID,isInventory from [WhItemInventoryDetail] inner join [WhItem] " +
                "on [WhItemInventoryDetail].ItemID=[WhItem].ItemID  {1}  ) t " +
                "where row_num  between @RowStart and  @RowEnd", orderText, whereText);

            try
            {
                DataTable dtResult = DbHelper.ExecuteDataTable(Global.ConnStr, sql, paras.Concat(whereParas).ToArray());
                // DataTableConverter gives a JSON array with one object per row, keyed by column
                // name.
                pageResponse.data = JsonConvert.SerializeObject(dtResult, new DataTableConverter());
                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                // rowCount is the total number of matching rows from the count query, not the
                // number of rows on this page.
                pageResponse.rowCount = count;
                pageResponse.columnCount = dtResult.Columns.Count;
            }
            catch (SqlException ex)
            {
                // Only the SqlException message is kept. The new plain Exception reaches the
                // caller, while the other methods here turn exceptions into an error response.
                throw new Exception(ex.Message);
            }

            return pageResponse;
        }

        /// <summary>
        /// Inserts one detail row from the JSON record, which must hold ItemID, InventoryID and
        /// InventoryStock keys. A missing key or a non-numeric ID throws inside the try and becomes
        /// an error response carrying the full exception text.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                FileHelper.WriteFile("新增开始");
                int ItemID = Convert.ToInt32(record["ItemID"]);
                int InventoryID = Convert.ToInt32(record["InventoryID"]);
                // InventoryStock is sent as a string parameter, so SQL Server converts it to the
                // column's type on insert.
                string InventoryStock = Convert.ToString(record["InventoryStock"]);

                SqlParameter[] paras = new SqlParameter[]{
                new SqlParameter("@ItemID",ItemID),
                new SqlParameter("@InventoryID",InventoryID),
                new SqlParameter("@InventoryStock",InventoryStock),
                new SqlParameter("@isInventory",true),
                new SqlParameter("@CorpID",corpId)

                };

                string sql = "insert into [WhItemInventoryDetail] (ItemID,InventoryID,InventoryStock,isInventory, CorpID)";
                sql += " values (@ItemID,@InventoryID,@InventoryStock,@isInventory, @CorpID)";
                int rsCount = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, paras);
                FileHelper.WriteFile("新增完成="+rsCount);
                if (rsCount >= 1)
                {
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
                response.message = "新增异常 :  " + ex.ToString();
                response.statusCode = "error";
            }

            return response;
        }

        /// <summary>
        /// Updates the stock of one detail row found by DetailID and sets isInventory to true. The
        /// CorpID condition means a DetailID owned by another corporation matches nothing and
        /// yields the not-found error.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int DetailID = Convert.ToInt32(record["DetailID"]);
                string InventoryStock = Convert.ToString(record["InventoryStock"]);

                SqlParameter[] paras = new SqlParameter[]{
                new SqlParameter("@InventoryStock",InventoryStock),
                new SqlParameter("@DetailID",DetailID),
                new SqlParameter("@isInventory",true),
                new SqlParameter("@CorpID",corpId)
                };

                string sql = "update [WhItemInventoryDetail]  set InventoryStock=@InventoryStock, isInventory=@isInventory "+
                    " where  DetailID=@DetailID and CorpID=@CorpID ";
                int rsCount = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, paras);
                FileHelper.WriteFile("更新完成="+rsCount);
                if (rsCount >= 1)
                {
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
        /// Deletes the detail row outright, only among the caller's rows. Because the test accepts
        /// a count of zero, the response is ok whenever the statement runs, whether or not a row
        /// matched.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                int DetailID = Convert.ToInt32(record["DetailID"]);

                SqlParameter[] paras = new SqlParameter[]{
                new SqlParameter("@DetailID",DetailID),
                 new SqlParameter("@CorpID",corpId)
                };

                 string sql = "delete  from [WhItemInventoryDetail]   " +
                     "where DetailID=@DetailID and CorpID=@CorpID ";

                 if (DbHelper.ExecuteNonQuery(Global.ConnStr, sql, paras) >= 0)
                 {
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
        /// Returns at most one detail row as a JSON array; when nothing matches, the result is an
        /// empty array with status ok. CorpID is unqualified here because only one table is
        /// queried.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse viewResponse = new ViewResponse();
            try
            {
                whereDic["CorpID="] = corpId;
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string sql = string.Format("select top(1) * from [WhItemInventoryDetail] {0} ", whereText);

                DataTable dtResult = DbHelper.ExecuteDataTable(Global.ConnStr, sql, whereParas);
                viewResponse.data = JsonConvert.SerializeObject(dtResult, new DataTableConverter());
                viewResponse.message = "";
                viewResponse.statusCode = "ok";
            }
            catch (Exception ex)
            {
                viewResponse.message = ex.ToString();
                viewResponse.data = "";
                viewResponse.statusCode = "error";
            }

            return viewResponse;
        }

        #endregion
    }


    /// <summary>
    /// 手机端对盘点明细
    /// </summary>
    class PhoneItemInventoryDetail : ItemInventoryDetail
    {
    }

    /// <summary>
    /// pc端对盘点明细
    /// </summary>
    class PcItemInventoryDetail : ItemInventoryDetail
    {
    }
}
