/*
 * Builds one page of rows from the WhWhs table, limited to a single corporation, for a paged list
 * response. The factory picks the implementation from a client string, and the two implementations
 * share the base class's Delete, which throws NotImplementedException. Only PcPlanWhs.Page has a
 * body, and the other overrides throw NotImplementedException. Page first counts the matching
 * rows. When there are none it returns an empty "ok" response. Otherwise it numbers the rows with
 * row_number() in the chosen order, keeps one window of them and serializes that table to JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using Newtonsoft.Json;
using prileVex.Helper;

namespace prileVex.Pd
{ 
    class PlanWhsFactory
    {
        /// <summary>
        /// "Phone" gives PhonePlanWhs, and "PC" or any other value, null included, falls to
        /// PcPlanWhs.
        /// </summary>
        public static PlanWhs CreateInstance(string pdClient)
        {
            PlanWhs res = null;
            switch (pdClient)
            {
                case "PC":
                    res = new PcPlanWhs();
                    break;
                case "Phone":
                    res = new PhonePlanWhs();
                    break;
                default:
                    res = new PcPlanWhs();
                    break;
            } 

            return res;
        }
    }

    abstract class PlanWhs : BaseService
    { 
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            throw new NotImplementedException();
        }
    }

    class PhonePlanWhs : PlanWhs 
    {
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            throw new NotImplementedException();
        }

        protected override EditResponse Edit(string recordJson, int corpId)
        {
            throw new NotImplementedException();
        }

        protected override EditResponse Add(string recordJson, int corpId)
        {
            throw new NotImplementedException();
        }

        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            throw new NotImplementedException();
        }
    }

    class PcPlanWhs : PlanWhs
    { 
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse res = new PageResponse();
            // Writing the key into the caller's dictionary scopes both queries to the corporation
            // and replaces any value already stored under "CorpID=".
            whereDic["CorpID="] = corpId;
            string where = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderBy = ParshHelper.CreateOrderText(orderDic);
            // row_number() over needs an order clause, so an empty order text falls back to newest
            // WhsID first.
            if(orderBy == string.Empty)
            {
                orderBy = "order by WhsID DESC";
            }
            string sql = string.Format("select count(0) from [WhWhs] {0}", where);

            FileHelper.WriteFile("CMD_TEXT=" + sql);
            int count = 0;
            count = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, whereParas);
            // No page query runs when nothing matches, and columnCount 8 equals the eight columns
            // the page query selects.
            if (count <= 0)
            { 
                res.rowCount = 0;
                res.columnCount = 8;
                res.message = "";
                res.statusCode = "ok";
                return res;
            }
  

            // pageIndex is 1-based, so pageIndex 3 and pageSize 20 give rows 41 to 60. An index of
            // 0 or less is moved to row 1, the first page.
            int rowStart = pageSize  * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
            {
                rowStart = 1;
            }
            int rowEnd = rowStart + pageSize - 1;

            SqlParameter[] psPage = {
                                           new SqlParameter("@RowStart", rowStart),
                                           new SqlParameter("@RowEnd",rowEnd),
                                       };
            sql = string.Format("select WhsID,WhsNum,WhsDate,WhsType,WhsAbout,WhsChk,CashIn,CashOut   from (select row_number() over ({0}) as RowIndex,* from [WhWhs] {1} ) t where RowIndex  between @RowStart and  @RowEnd", 
                orderBy, where); 
            try
            {
                // The paging parameters and the where parameters are joined so that one command
                // binds @RowStart, @RowEnd and every filter value.
                DataTable table = DbHelper.ExecuteDataTable(Global.ConnStr, sql, psPage.Concat(whereParas).ToArray()); 
                res.data = JsonConvert.SerializeObject(table, new Newtonsoft.Json.Converters.DataTableConverter());
                res.message = "";
                res.statusCode = "ok";
                // rowCount carries the total number of matches from the count query, not the
                // number of rows on this page.
                res.rowCount = count;
                res.columnCount = table.Columns.Count;
            }
            catch (SqlException e)
            {
                // A SqlException is rethrown as a plain Exception that keeps only its message.
                throw new Exception(e.Message);
            } 
            return res;
        }
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            throw new NotImplementedException();
        }

        protected override EditResponse Add(string recordJson, int corpId)
        {
            throw new NotImplementedException();
        }

        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            throw new NotImplementedException();
        } 
    }
}
