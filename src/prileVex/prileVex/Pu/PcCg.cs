/*
 * Serves a PC-side picker over purchase orders and a detail query for them. The public
 * SelectOrderNum deserializes an XML PageRequest, turns its JSON filter and order strings into
 * dictionaries and passes them to a private overload. That overload counts the matching PuOrder
 * rows for the company and returns one row_number page of them. CgOrderDetail passes a
 * PuOrderDetail template to the inherited Query.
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
    class PcCg:Cg
    {
        /// <summary>
        /// Entry point that takes raw XML; page index, size and company id come from the request,
        /// not from the caller.
        /// </summary>
        public override PageResponse SelectOrderNum(string requestXml)
        {
            PageRequest pageRequest = Serializer<PageRequest>.DeserializeFromXml(requestXml);
            int pageIndex = pageRequest.pageIndex;
            int pageSize = pageRequest.pageSize;
            int corpId = pageRequest.corpId;
           var whereDic =  ParshHelper.JObjectToDictionaty(pageRequest.strWhere);
           var orderDic = ParshHelper.JObjectToDictionaty(pageRequest.strOrder);
           return this.SelectOrderNum(pageIndex, pageSize, corpId, whereDic, orderDic);
        }

        /// <summary>
        /// 采购单选择器
        /// </summary>
        private PageResponse SelectOrderNum(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            FileHelper.WriteFile("PuOrder 采购、采退选择器  分页");
            PageResponse response = new PageResponse();
            // Drops any "CorpID=" entry from the caller's filter and adds the bracketed key in its
            // place, so the company condition is the request's company id and a caller-supplied
            // company condition under that key is not applied.
            whereDic.Remove("CorpID=");
            whereDic["[CorpID]="] = corpId;
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            if (orderText == string.Empty)
            {
                // Without a requested order, orders are numbered newest id first, and this
                // numbering decides which rows land on each page.
                orderText = "order by OrderID DESC ";
            }
            //Sql文本调整
            string cmdText = string.Format("select count(0)  from [PuOrder] {0}", whereText);
            int rowCount = 0;
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, whereParas);
            if (rowCount <= 0)
            {
                response.rowCount = 0;
                // An empty result reports columnCount 2, although the page query returns thirteen
                // columns.
                response.columnCount = 2;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }
            // pageIndex 4 with pageSize 10 gives rows 31 to 40; an index of 0 or less becomes the
            // first page.
            int rowStart = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
            {
                rowStart = 1;
            }
            int rowEnd = rowStart + pageSize - 1;
            SqlParameter[] paras =
            {
            new SqlParameter("@RowStart",rowStart),
            new SqlParameter("@RowEnd",rowEnd)};
            // Returns thirteen PuOrder columns in fixed order, with OrderID and UnitID last.
            cmdText = string.Format(@"select  OrderDate,OrderNum,OrderIn,OrderOut,PayIn,PayOut,VatIn,VatOut,WhsIn,WhsOut,OrderChk,OrderID,UnitID from (select row_number() over ({0}) as row_num,* from [PuOrder] {1}  ) t where row_num  between @rowStart and  @rowEnd", orderText, whereText);
            FileHelper.WriteFile("cmdText="+cmdText);
            try
            {
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, paras.Concat(whereParas).ToArray());
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = rowCount;
                response.columnCount = dt.Columns.Count;
                
            }
            catch (SqlException sqlE)
            {
                // Only the SQL message is passed on; other exception types propagate as thrown.
                throw new Exception(sqlE.Message);
            }
            return response;
        }

        /// <summary>
        /// 订单明细
        /// </summary>
        protected override QueryResponse CgOrderDetail(int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            // The two placeholders in the template are passed to Query together with company id,
            // filter and order dictionaries.
            return Query("select * from [PuOrderDetail] {0} {1}", corpId, whereDic, orderDic);
        }
    }
}
