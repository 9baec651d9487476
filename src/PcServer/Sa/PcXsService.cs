/*
 * Serves paged lookups of sales orders from [SaOrder] for the PC client. The public SelectOrderNum
 * deserializes an XML PageRequest, converts its JSON filter and sort strings into dictionaries,
 * and passes them to the private overload. That overload forces the company filter, counts the
 * matching rows, then fetches one page through row_number() and returns it as JSON in a
 * PageResponse. XsOrderDetail hands order detail queries to the base Query with a select template
 * that takes the where and order text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using prileVex.Helper;

namespace prileVex.Sa
{
    class PcXs : Xs
    {
        public override prileVex.Helper.PageResponse SelectOrderNum(string requestXml)
        {
            PageRequest pageRequest = Serializer<PageRequest>.DeserializeFromXml(requestXml);
            int pageIndex = pageRequest.pageIndex;
            int pageSize = pageRequest.pageSize;
            int corpId = pageRequest.corpId;

            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(pageRequest.strWhere);
            Dictionary<string, object> orderDic = ParshHelper.JObjectToDictionaty(pageRequest.strOrder);

            return this.SelectOrderNum(pageIndex, pageSize, corpId, whereDic, orderDic);
        }

        private PageResponse SelectOrderNum(int pageIndex, int pageSize, int corpId,
            Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            FileHelper.WriteFile("SaOrder 销售、销退选择器 分页");
            PageResponse response = new PageResponse();
            //Add CorpID Condition
            whereDic.Remove("CorpID=");
            // Any client-supplied "CorpID=" entry is dropped first, so the server's corpId under
            // the bracketed key is the only company filter applied.
            whereDic["[CorpID]="] = corpId;

            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            // row_number() over (...) needs an ORDER BY clause, so a default of newest OrderID
            // first is used when the client sends none.
            if (orderText == string.Empty)
            {
                orderText = "order by OrderID DESC ";
            }

            string cmdText = string.Format(
                "select count(0)  from [SaOrder] {0}",
                whereText);

            //get the result total count
            int totalCount = 0;
            totalCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, whereParas);
            // With no matching rows the method returns at once with status "ok" and no data,
            // skipping the page query.
            if (totalCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 0;
                response.message = string.Empty;
                response.statusCode = "ok";
                return response;
            }

            //page logic
            int rowStart = (pageSize * (pageIndex - 1)) + 1;
            // Worked example: pageIndex 3 and pageSize 20 give rows 41 to 60; a pageIndex of 0 or
            // less falls back to rows 1 to pageSize.
            if (pageIndex <= 0)
                rowStart = 1;
            int rowEnd = rowStart + pageSize - 1;

            SqlParameter[] paras = new SqlParameter[2];
            paras[0] = new SqlParameter("@RowStart", rowStart);
            paras[1] = new SqlParameter("@RowEnd", rowEnd);

            cmdText = string.Format(
                "select  OrderDate,OrderNum,OrderIn,OrderOut,PayIn,PayOut,VatIn,VatOut,WhsIn,WhsOut,OrderChk,OrderID,UnitID  from " +
                " (select row_number() over ({0}) as row_num,* from [SaOrder] {1}  )" +
                " t where row_num  between @rowStart and  @rowEnd",
                orderText, whereText);

            FileHelper.WriteFile("cmdText=" + cmdText);
            try
            {
                // The page bounds and the filter parameters go into one array because the page
                // query uses both.
                DataTable dt = prileVex.Helper.DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, paras.Concat(whereParas).ToArray());
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = string.Empty;
                response.statusCode = "ok";
                response.rowCount = totalCount;
                response.columnCount = dt.Columns.Count;
            }
            catch (SqlException ex)
            {
                // SQL errors are rethrown as a plain Exception that carries only the message text.
                throw new Exception(ex.Message);
            }

            return response;
        }

        /// <summary>
        /// 订单明细
        /// </summary>
        protected override QueryResponse XsOrderDetail(int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            return Query("select * from [SaOrderDetail] {0} {1}", corpId, whereDic, orderDic);
        }
    }
}
