/*
 * Serves paged listing, single-record lookup, insert, update and delete for rows of the HrWage
 * table, each scoped to the caller's CorpID. Requests arrive either as a filter/order dictionary
 * or as a JSON record string. ParshHelper turns these into a WHERE clause with SqlParameters or
 * into a key/value dictionary, and DbHelper runs the SQL against Global.ConnStr. Results come back
 * as PageResponse, ViewResponse or EditResponse objects, with query data serialized from a
 * DataTable to JSON. The abstract Wage class holds all of this, and the two client-specific
 * subclasses inherit it unchanged.
 */
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace prileVex.Hr
{
    abstract class Wage : BaseService
    {
        /// <summary>
        /// Runs two queries that share one WHERE clause: a COUNT over all matching rows, then a
        /// ROW_NUMBER window that returns only the requested page. rowCount therefore reports the
        /// full match count, not the number of rows on the page.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse pageResponse = new PageResponse();
            // Rows are numbered from 1, so page 3 with pageSize 20 gives beginIndex 20*2+1 = 41
            // and endIndex 60. A pageIndex of 0 or below is treated as the first page.
            int beginIndex = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
            {
                beginIndex = 1;
            }
            int endIndex = beginIndex + pageSize - 1;
            // Writes the tenant filter into the caller's dictionary object itself, so the caller
            // sees this extra key afterwards. The key here is table-qualified, while View uses a
            // bare CorpID key.
            whereDic["[HrWage].CorpID="] = corpId;

            string strWhere = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string strOrder = ParshHelper.CreateOrderText(orderDic);

            // Without an explicit order, the newest pay periods come first. The order text also
            // drives ROW_NUMBER, so page boundaries depend on it.
            if (strOrder == string.Empty)
            {
                strOrder = "order by  iYear DESC,iMonth DESC";
            }
            string strSqlCount = string.Format(@"select count(0)  from [HrWage] {0}", strWhere);
            int totalCount = 0;
            // This count runs outside the try block, so a database error here reaches the caller
            // unchanged.
            totalCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSqlCount, whereParas);
            // When nothing matches, the method returns an ok response with zero counts and data
            // left unset, and the page query is skipped.
            if (totalCount <= 0)
            {
                pageResponse.rowCount = 0;
                pageResponse.columnCount = 0;
                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                return pageResponse;
            }
            //查询条件中添加上了分页参数
            SqlParameter[] para = new SqlParameter[2];
            para[0] = new SqlParameter("@RowStart", beginIndex);
            para[1] = new SqlParameter("@RowEnd", endIndex);
            // The inner query numbers every filtered row in the chosen order, and the outer query
            // keeps those whose RowIndex lies in the inclusive range. That inclusive range is why
            // endIndex is beginIndex + pageSize - 1.
            strSqlCount = string.Format(@"select WageID,iYear,iMonth,HrID,DeptID,WageDay,WageLateTime,WageLateNum,WageExtraOutHour,WageExtraOut,WageExtraInHour,WageExtraIn,WageAbsent,WageAttIn,WageAttOut,WageJobIn,WageJobOut,
	                                          WageOtherIn,WageOtherOut,WageCash,WageAgent,WageTotal,WagePaid
                                          from (select row_number() over ({0}) as RowIndex,[HrWage].iYear as iYear,[HrWage].iMonth as iMonth,HrID,
 DeptID,WageDay,WageLateTime,WageLateNum,WageExtraOutHour,WageExtraOut,WageExtraInHour,WageExtraIn,WageAbsent,WageAttIn,WageAttOut,WageJobIn,WageJobOut,
	           WageOtherIn,WageOtherOut,WageCash,WageAgent,WageTotal,WagePaid,WageID 
                       from [HrWage] 
                        {1}) as t where t.RowIndex between @RowStart and @RowEnd", strOrder, strWhere);
            try
            {
                // Paging parameters and WHERE parameters go into one command, so their names have
                // to be distinct.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, strSqlCount, para.Concat(whereParas).ToArray());
                pageResponse.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                // rowCount carries the total from the count query, so the client can work out the
                // number of pages.
                pageResponse.rowCount = totalCount;
                pageResponse.columnCount = dt.Columns.Count;
            }
            catch (SqlException ex)
            {
                // The rethrow discards this response; only the SQL error message travels up,
                // inside a plain Exception.
                pageResponse.message = ex.ToString();
                throw new Exception(ex.Message);
            }
            return pageResponse;
        }

        /// <summary>
        /// Returns at most one HrWage row that matches the filter within the caller's corporation.
        /// With no ORDER BY, which of several matches comes back is not fixed. An empty result
        /// still yields an ok status with a serialized empty table.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse viewResponse = new ViewResponse();
            try
            {
                whereDic["CorpID="] = corpId;
                string strWhere = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string sql = string.Format(@"select top(1) * from [HrWage] {0} ", strWhere);
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, whereParas);
                viewResponse.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                viewResponse.message = "";
                viewResponse.statusCode = "ok";
            }
            catch (Exception ex)
            {
                // Any failure, including a bad filter, is reported in the response instead of
                // thrown, with the full exception text as the message.
                viewResponse.message = ex.ToString();
                viewResponse.data = "";
                viewResponse.statusCode = "error";
            }
            return viewResponse;
        }

        /// <summary>
        /// Inserts one wage row from a JSON object. Each key read below must be present in the
        /// record, or the dictionary lookup throws and the catch turns it into an error response.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            { 
                SqlParameter[] para = new SqlParameter[15];                
                DateTime dateTime = DateTime.Now; 
                para[0] = new SqlParameter("@iYear", whereDic["iYear"]);
                para[1] = new SqlParameter("@iMonth", whereDic["iMonth"]);
                para[2] = new SqlParameter("@WageDay", whereDic["WageDay"]);
                para[3] = new SqlParameter("@WageBase", whereDic["WageBase"]);
                para[4] = new SqlParameter("@WagePiece", whereDic["WagePiece"]);
                para[5] = new SqlParameter("@WageOvertime",whereDic["WageOvertime"]);
                para[6] = new SqlParameter("@WageAgent", whereDic["WageAgent"]);
                para[7] = new SqlParameter("@WageAward", whereDic["WageAward"]);
                para[8] = new SqlParameter("@WagePunish", whereDic["WagePunish"]);
                para[9] = new SqlParameter("@WageTotal", whereDic["WageTotal"]);
                para[10] = new SqlParameter("@WagePaid", whereDic["WagePaid"]);
                // Creation and modification times start out equal, both taken from the single
                // DateTime.Now read above.
                para[11] = new SqlParameter("@iDateAdd", dateTime);
                para[12] = new SqlParameter("@iDateMod", dateTime);
                para[13] = new SqlParameter("@HrID", whereDic["HrID"]);
                // CorpID comes from the method argument rather than from the JSON record, so any
                // CorpID inside recordJson is ignored.
                para[14] = new SqlParameter("@CorpID", corpId);
                string strSql = @"insert into [HrWage] (iYear,iMonth,WageDay,WageBase,WagePiece,WageOvertime,WageAgent,WageAward,WagePunish,WageTotal,WagePaid,iDateAdd,iDateMod,HrID,CorpID)
                                                    values( @iYear,@iMonth,@WageDay,@WageBase,@WagePiece,@WageOvertime,@WageAgent,@WageAward,@WagePunish,@WageTotal,@WagePaid,@iDateAdd,@iDateMod,@HrId,@CorpId)";
                // A successful insert affects one row; zero affected rows is reported as an error.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, para) >= 1)
                {
                    editResponse.message = "";
                    editResponse.statusCode = "ok";
                }
                else
                {
                    editResponse.message = "新增失败，没有找到对应数据";
                    editResponse.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                editResponse.message = ex.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;
        }

        /// <summary>
        /// Overwrites the period and wage amounts of an existing row identified by WageID, leaving
        /// iDateAdd untouched. Because of the CorpID condition, a WageID that belongs to another
        /// corporation matches nothing and yields the not-found error.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                DateTime dateTime = DateTime.Now; 
                SqlParameter[] para = new SqlParameter[15];
                para[0] = new SqlParameter("@iYear", whereDic["iYear"]);
                para[1] = new SqlParameter("@iMonth", whereDic["iMonth"]);
                para[2] = new SqlParameter("@WageDay", whereDic["WageDay"]);
                para[3] = new SqlParameter("@WageBase", whereDic["WageBase"]);
                para[4] = new SqlParameter("@WagePiece", whereDic["WagePiece"]);
                para[5] = new SqlParameter("@WageOvertime", whereDic["WageOvertime"]);
                para[6] = new SqlParameter("@WageAgent", whereDic["WageAgent"]);
                para[7] = new SqlParameter("@WageAward", whereDic["WageAward"]);
                para[8] = new SqlParameter("@WagePunish", whereDic["WagePunish"]);
                para[9] = new SqlParameter("@WageTotal", whereDic["WageTotal"]);
                para[10] = new SqlParameter("@WagePaid", whereDic["WagePaid"]);
                para[11] = new SqlParameter("@WageID", whereDic["WageID"]); 
                para[12] = new SqlParameter("@iDateMod",DateTime.Now);
                para[13] = new SqlParameter("@HrID", whereDic["HrID"]);
                para[14] = new SqlParameter("@CorpID", corpId);
                string strSql = @"update[HrWage] set iYear=@iYear,iMonth=@iMonth,WageDay=@WageDay,WageBase=@WageBase,WagePiece=@WagePiece,WageOvertime=@WageOvertime,WageAgent=@WageAgent,WageAward=@WageAward,WagePunish=@WagePunish,WageTotal=@WageTotal,WagePaid=@WagePaid,iDateMod=@iDateMod where    WageID=@WageID and CorpID=@CorpID ";
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, para) >= 1)
                {
                    editResponse.message = "";
                    editResponse.statusCode = "ok";
                }
                else
                {
                    editResponse.message = "更新失败，没有找到对应数据";
                    editResponse.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                editResponse.message = ex.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;
        }

        /// <summary>
        /// Deletes by WageID, limited to the caller's corporation. Only the WageID key is read from
        /// the JSON; if it is missing, the lookup throws inside the try and comes back as an error.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                SqlParameter[] para = new SqlParameter[2];
                para[0] = new SqlParameter("@WageID", whereDic["WageID"]);
                para[1] = new SqlParameter("@CorpID", corpId);
                string strSql = @"delete [HrWage] where WageID=@WageID and CorpID=@CorpID ";
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, para) >= 1)
                {
                    editResponse.message = "";
                    editResponse.statusCode = "ok";
                }
                else
                {
                    editResponse.message = "删除失败，没有找到对应数据";
                    editResponse.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                editResponse.message = ex.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;
        }
    }


    /// <summary>
    /// Both subclasses are empty, so PC and phone clients get exactly the inherited Wage behavior.
    /// Since Wage is abstract, these are the types that get instantiated.
    /// </summary>
    class PhoneWage : Wage
    {
        
    }
    class PcWage : Wage
    { 

    }
}
