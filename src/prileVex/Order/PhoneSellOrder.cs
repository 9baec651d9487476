/*
 * Serves sell-order queries for the phone client and passes 2 as @pdClient. Page calls
 * procOrder_SellOrder_Page and returns a JSON page of rows, plus the row and column counts the
 * procedure writes to output parameters. View reads at most one row from [Orders]. Both write
 * corpId into the caller's dictionary under CorpID= before building the filter text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Collections.Generic;


using prileVex.Helper;

namespace prileVex.Order
{
    /// <summary>
    /// 订单手机端业务逻辑类PhoneSellOrder 的摘要说明
    /// </summary>
    class PhoneSellOrder:SellOrder
    {
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse pageResponse = new PageResponse();

            // A caller-supplied CorpID= entry is overwritten, and the dictionary keeps the new
            // value after the call.
            whereDic["CorpID="] = corpId;
            string strWhere = Helper.ParshHelper.CreateWhereText(whereDic);
            string strOrder = Helper.ParshHelper.CreateOrderText(orderDic);

            // An empty sort text falls back to the highest OrderID first.
            if (strOrder == string.Empty) { strOrder = "order by OrderID DESC"; }

            string strSql = "procOrder_SellOrder_Page";
            SqlParameter[] parameters ={  
					new SqlParameter("@pageIndex", pageIndex),
					new SqlParameter("@pageSize", pageSize),
					new SqlParameter("@strWhere", strWhere), 
					new SqlParameter("@StrOrder",strOrder),
					new SqlParameter("@pdClient",2),
					new SqlParameter("@rowCount",SqlDbType.BigInt),
					new SqlParameter("@columnCount",SqlDbType.BigInt)
			        };
            // These output values are available only after execution, so the array order must
            // match the reads of indexes 5 and 6.
            parameters[5].Direction = ParameterDirection.Output;
            parameters[6].Direction = ParameterDirection.Output;
            try
            {
                DataTable dataTable = DbHelper.ExecuteDataTable(Global.ConnStr, CommandType.StoredProcedure, strSql, parameters);

                pageResponse.data = Newtonsoft.Json.JsonConvert.SerializeObject(dataTable, new Newtonsoft.Json.Converters.DataTableConverter());
                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                pageResponse.rowCount = Convert.ToInt32(parameters[5].Value);
                pageResponse.columnCount = Convert.ToInt32(parameters[6].Value);
            }
            catch (SqlException e)
            {
                pageResponse.message = e.ToString();
                // A SqlException leaves as a plain Exception carrying only its message, so callers
                // get a throw, not an error response.
                throw new Exception(e.Message);
            }

            return pageResponse;
        }


        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse viewResponse = new ViewResponse();

            try
            {

                whereDic["CorpID="] = corpId;
                // Filter values come back as parameters sent alongside the query text.
                string strWhere = Helper.ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string strSql = string.Format("select top(1) * from [Orders] {0} ", strWhere);
                DataTable dataTable = DbHelper.ExecuteDataTable(Global.ConnStr, strSql, whereParas);
                viewResponse.data = Newtonsoft.Json.JsonConvert.SerializeObject(dataTable, new Newtonsoft.Json.Converters.DataTableConverter());
                viewResponse.message = "";
                viewResponse.statusCode = "ok";
            }
            catch (Exception e)
            {
                viewResponse.message = e.ToString();
                viewResponse.data = "";
                viewResponse.statusCode = "error";
            }

            return viewResponse;
        }
    }
}
