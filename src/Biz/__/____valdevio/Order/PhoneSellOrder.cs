/*
 * Serves paged lists and single-record lookups of sell orders for the phone client, always limited
 * to one corporation. Page turns the filter and sort dictionaries into text and calls a stored
 * procedure with the phone client value. It serializes the returned table to JSON and reads the
 * row and column counts from output parameters. View runs a parameterized top(1) select over
 * Orders and reports failures through the response instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace prileVex.Order
{
    class PhoneSellOrder : SellOrder
    {
        protected override Helper.PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            Helper.PageResponse pageResponse = new Helper.PageResponse();

            // Overwrites any "CorpID=" entry the caller supplied, so results stay within the given
            // corporation; the caller's dictionary is changed too.
            whereDic["CorpID="] = corpId;
            String strWhere = Helper.ParshHelper.CreateWhereText(whereDic);

            String strOrder = Helper.ParshHelper.CreateOrderText(orderDic);
            // With no sort entries, the newest orders come first by OrderID.
            if (strOrder == string.Empty)
            {
                strOrder = "order by OrderID DESC";
            }

            string ProName = "procOrder_SellOrder_Page";
            SqlParameter[] parameters = {
                    new SqlParameter("@pageIndex",pageIndex),                       
					new SqlParameter("@pageSize", pageSize),
                    new SqlParameter("@strWhere",strWhere),
                    new SqlParameter("@StrOrder",strOrder),
                    new SqlParameter("@pdClient",(int)Helper.PdClientEnum.Phone),
                    new SqlParameter("@rowCount",SqlDbType.BigInt),
                    new SqlParameter("@columnCount",SqlDbType.BigInt)
            };
            // Indexes 5 and 6 are @rowCount and @columnCount, which must be output parameters so
            // their values can be read once the call returns.
            parameters[5].Direction = ParameterDirection.Output;
            parameters[6].Direction = ParameterDirection.Output;

            try
            {
                DataTable resultDataTable = Helper.DbHelper.ExecuteDataTable(Global.ConnStr, CommandType.StoredProcedure, ProName, parameters);
                pageResponse.data = JsonConvert.SerializeObject(resultDataTable, new DataTableConverter());
                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                pageResponse.rowCount = Convert.ToInt32(parameters[5].Value);
                pageResponse.columnCount = Convert.ToInt32(parameters[6].Value);

            }
            catch (SqlException sqlExp)
            {
                pageResponse.message = sqlExp.ToString();
                // Callers get only the SQL error message as a plain Exception, not a response
                // object.
                throw new Exception(sqlExp.Message);
            }
            return pageResponse;

        }

        protected override Helper.ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            Helper.ViewResponse viewResponse = new Helper.ViewResponse();
            try
            {
                whereDic["CorpID="] = corpId;
                // This overload also returns the filter values as SqlParameters, so they are bound
                // instead of being written into the SQL text.
                String strWhere = Helper.ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);


                // top(1) returns at most one row; with no match the table is empty and serializes
                // as an empty JSON array.
                string sql = string.Format(@"select top(1) * from [Orders] {0} ", strWhere);

                DataTable tb = Helper.DbHelper.ExecuteDataTable(Global.ConnStr, sql, whereParas);

                viewResponse.data = JsonConvert.SerializeObject(tb, new DataTableConverter());
                viewResponse.message = "";
                viewResponse.statusCode = "ok";
            }
            catch (Exception ex)
            {
                // Unlike Page, every exception is caught and reported as statusCode "error" with
                // empty data.
                viewResponse.message = ex.ToString();
                viewResponse.data = "";
                viewResponse.statusCode = "error";
            }
            return viewResponse;
        }

        protected override Helper.EditResponse Add(string recordJson, int corpId)
        {
            throw new NotImplementedException();
        }

        protected override Helper.EditResponse Edit(string recordJson, int corpId)
        {
            throw new NotImplementedException();
        }


        protected override Helper.EditResponse Delete(string recordJson, int corpId)
        {
            throw new NotImplementedException();
        }
    }
}
