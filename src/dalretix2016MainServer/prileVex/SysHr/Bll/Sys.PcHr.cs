/*
 * Serves paged lists, single-record lookups, add, edit and delete for the HrStaff table, each
 * limited to the corpId the caller passes in. The read methods build a WHERE clause from a
 * dictionary through ParshHelper, force the CorpID condition into it, and hand the SQL text and
 * parameters to DbHelper. They return the rows serialized as JSON with DataTableConverter. The
 * write methods first parse the record JSON into a dictionary, bind every value as a SqlParameter,
 * and report success from the affected-row count. Add is an upsert keyed on hrNum within the corp,
 * Edit updates by hrNum, and Delete removes by HrID.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Linq;
using System.Web;


using prileVex.Helper;

namespace prileVex.Sys
{
    //人事信息--------------------------------------------------------------------------------------
    class PcHr : Hr
    {
        /// <summary>
        /// Returns one page of HrStaff rows plus the total matching count, with a 1-based
        /// pageIndex. It writes CorpID= and possibly Annul= into the caller's whereDic.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize,int corpId,Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse  response = new PageResponse();
            // Row numbers are 1-based and inclusive: pageIndex 3 with pageSize 20 gives startIndex
            // 41 and endIndex 60. A pageIndex of 0 or below is treated as the first page, giving
            // rows 1 to 20.
            int startIndex = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0) startIndex = 1;
            int endIndex = startIndex + pageSize -1;
            // The indexer assignment overwrites any CorpID= the caller sent, so results can't
            // leave the given corp. Each key carries its comparison operator, as in every key this
            // method adds.
            whereDic["CorpID="] = corpId;
            // Annul=0 is the default filter. A caller that supplies its own Annul= entry, such as
            // 1, keeps it.
            if (!whereDic.Keys.Contains("Annul="))
            {
                whereDic.Add("Annul=", 0);
            }
            string where = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string order = ParshHelper.CreateOrderText(orderDic);
            // ROW_NUMBER() OVER needs an ORDER BY, so an empty order text falls back to the
            // highest HrID first.
            if (order == string.Empty) order = "order by HrID DESC";
            string sqlRowCount = string.Format("select count(0)  from [HrStaff] {0}", where);
            int rowCount = 0;
            // The count runs outside the try below, so a failure here reaches the caller as
            // whatever DbHelper throws.
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlRowCount, whereParas);
            if (rowCount <= 0)
            {
                response.rowCount = 0;
                // 16 matches the paged select list, which has 15 named columns plus RowIndex. No
                // data is set on this path.
                response.columnCount = 16;
                response.message = "";
                response.statusCode = RouteHelper.ApiStatusCode.ok;
                return response;
            }
            SqlParameter[] parameters = new SqlParameter[2];
            parameters[0] = new SqlParameter("@RowStart", startIndex);
            parameters[1] = new SqlParameter("@RowEnd", endIndex);
            // Reuses the same WHERE text inside a derived table and filters on RowIndex. The page
            // bounds are bound as @RowStart and @RowEnd instead of being put into the SQL text.
            sqlRowCount = string.Format("select * from (select row_number() over ({0}) as RowIndex, hrNum,DeptID, HrDuty,HrName,HrSex ,HrMobile,HrAtt,ShiftID,HrAddress,HrPhoto,HrStart,HrFormat ,HrEnd,PstID,HrID  from [HrStaff]  {1}) as t where t.RowIndex between @RowStart and @RowEnd", order, where);
            try
            {
                // Both parameter sets go to one command: the two paging parameters followed by the
                // WHERE parameters. Every parameter name in a single command has to be distinct
                // from @RowStart and @RowEnd.
                DataTable dataTable = DbHelper.ExecuteDataTable(Global.ConnStr, sqlRowCount, parameters.Concat(whereParas).ToArray());
                response.data = JsonConvert.SerializeObject(dataTable, new DataTableConverter());
                response.message = "";
                response.statusCode = RouteHelper.ApiStatusCode.ok;
                response.rowCount = rowCount;
                // columnCount comes from the returned table here, so it includes RowIndex.
                response.columnCount = dataTable.Columns.Count;
            }
            catch (SqlException  ex)
            {
                // Only SqlException is caught. The response is dropped, and the caller receives a
                // plain Exception holding just the message text.
                response.message = ex.ToString();
                throw new Exception(ex.Message);
            }

            return response;
        }
        /// <summary>
        /// Returns the first HrStaff row matching whereDic within the corp, as JSON. Unlike Page,
        /// it adds no Annul= filter and no ORDER BY, so when several rows match, the query does not
        /// fix which one comes back.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {
                // Forcing CorpID= here also changes the caller's dictionary.
                whereDic["CorpID="] = corpId;
                string where = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string sqlCmd = string.Format("select top(1) * from [HrStaff] {0} ", where);
                DataTable data = DbHelper.ExecuteDataTable(Global.ConnStr, sqlCmd, whereParas);
                response.data = JsonConvert.SerializeObject(data, new DataTableConverter());
                response.message = "";
                response.statusCode = RouteHelper.ApiStatusCode.ok;
            }
            catch (Exception ex)
            {
                // Any failure, including while building the WHERE text, becomes an error response
                // with empty data instead of an exception.
                response.message = ex.ToString();
                response.data = "";
                response.statusCode = RouteHelper.ApiStatusCode.error;
            }
            return response;
        }
        /// <summary>
        /// Upserts one staff record from JSON. It inserts when no row with this hrNum exists in the
        /// corp and otherwise updates that row; after an insert, the new HrID is returned in
        /// message.
        /// </summary>
        protected override EditResponse Add(string recordJson,int corpId)
        {
            EditResponse response = new EditResponse();
            // Parsing runs before the try, so anything JObjectToDictionaty throws reaches the
            // caller instead of becoming an error response.
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                // Every key read below has to be present in the dictionary, and a missing key
                // throws KeyNotFoundException, which ends in the catch with status error. The
                // first key is spelled hrNum with a lower-case h, while the rest start with Hr.
                string hrNum = Convert.ToString(dic["hrNum"]);
                string hrNam = Convert.ToString(dic["HrName"]);
                int dept = Convert.ToInt32(dic["DeptID"]);
                int hrSex = Convert.ToInt32(dic["HrSex"]);
                string hrMobile = Convert.ToString(dic["HrMobile"]);
                string hrAddress = Convert.ToString(dic["HrAddress"]);
                string hrDuty = Convert.ToString(dic["HrDuty"]);
                int shiftID = Convert.ToInt32(dic["ShiftID"]);
                int hrAtten = Convert.ToInt32(dic["HrAtt"]);
                int hrChk = Convert.ToInt32(dic["HrChk"]);  
                string start = Convert.ToString(dic["HrStart"]);
                string format = Convert.ToString(dic["HrFormat"]);
                string end = Convert.ToString(dic["HrEnd"]);
                string photo = Convert.ToString(dic["HrPhoto"]);
                SqlParameter[] sql = new SqlParameter[2];
                sql[0] = new SqlParameter("@CorpID", corpId);
                sql[1] = new SqlParameter("@hrNum", hrNum);
                string sqlCmd = "select HrID  from [HrStaff] where hrNum=@hrNum and CorpID=@CorpID ";
                // A null result from the HrID lookup picks the insert path. Any other result picks
                // the update path.
                if (DbHelper.ExecuteScalar(Global.ConnStr, sqlCmd,sql) == null)//如果不存在就插入新纪录
                {
                    // New records start with zero reward, zero counters and zero PstID, iType and
                    // Annul. An inserted row therefore has Annul 0 and passes Page's default
                    // filter.
                    float rew = 0; int num2 = 0;
                    // The array has 33 slots but only 27 are filled: 0 to 24, 31 and 32. The
                    // Where(p => p != null) at execution drops the empty slots 25 to 30.
                    SqlParameter[] param = new SqlParameter[33];
                    param[0] = new SqlParameter("@hrNum", hrNum);
                    param[1] = new SqlParameter("@HrName", hrNam);
                    param[2] = new SqlParameter("@DeptID", dept);
                    param[3] = new SqlParameter("@HrSex", hrSex);
                    param[4] = new SqlParameter("@HrMobile", hrMobile);
                    param[5] = new SqlParameter("@HrAddress", hrAddress);
                    param[6] = new SqlParameter("@HrDuty", hrDuty);
                    param[7] = new SqlParameter("@ShiftID", shiftID);
                    param[8] = new SqlParameter("@HrAtt", hrAtten);
                    param[9] = new SqlParameter("@HrStart", start);
                    param[10] = new SqlParameter("@HrFormat", format);
                    param[11] = new SqlParameter("@HrEnd", end);
                    param[12] = new SqlParameter("@HrPhoto", photo);
                    param[13] = new SqlParameter("@CorpID", corpId);
                    param[14] = new SqlParameter("@PstID", num2);
                    param[15] = new SqlParameter("@iDateAdd", DateTime.Now);
                    param[16] = new SqlParameter("@HrChk", hrChk);
                    param[17] = new SqlParameter("@HrReward", rew);
                    param[18] = new SqlParameter("@HrFaultA", num2);
                    param[19] = new SqlParameter("@HrFaultB", num2);
                    param[20] = new SqlParameter("@HrFaultC", num2);
                    param[21] = new SqlParameter("@HrMentA", num2);
                    param[22] = new SqlParameter("@HrMentB", num2);
                    param[23] = new SqlParameter("@HrMentC", num2);
                    param[31] = new SqlParameter("@iType", num2);
                    param[32] = new SqlParameter("@Annul", num2);
                    // UserName is stored as an empty string for new records.
                    param[24] = new SqlParameter("@UserName", "");

                    // The column and value lists are matched by position, not by name; for
                    // example, @iDateAdd fills iDateMod. Any added column has to go at the same
                    // place in both lists.
                    sqlCmd = "insert into [HrStaff](hrNum,HrName,DeptID,HrDuty,HrSex,HrMobile,HrAddress "
                        + " ,ShiftID,HrAtt,HrStart,HrFormat,HrEnd,UserName,HrPhoto,iDateMod,CorpID,PstID "
                        + " ,HrChk,HrReward,HrFaultA,HrFaultB,HrFaultC,HrMentA,HrMentB,HrMentC "
                        + " ,iType,Annul) "
                        + " values(@hrNum,@HrName,@DeptID,@HrDuty,@HrSex,@HrMobile,@HrAddress,@ShiftID,@HrAtt,@HrStart,@HrFormat,@HrEnd,@UserName,@HrPhoto,@iDateAdd "
                        + " ,@CorpID,@PstID "
                        + " ,@HrChk,@HrReward,@HrFaultA,@HrFaultB,@HrFaultC,@HrMentA,@HrMentB,@HrMentC "
                        + " ,@iType,@Annul "
                        + " )";
                    int result = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlCmd, param.Where(p => p != null).ToArray());
                    FileHelper.WriteFile("新增完成=" + result);
                     if (result >= 1)//如果插入成功
                     {
                        // The generated HrID is read back by the same corp and hrNum pair that was
                        // just checked, and is returned as the message text.
                        sqlCmd = "select HrID from [HrStaff] where CorpID=@CorpID  and hrNum=@hrNum";
                        SqlParameter[] idParam = new SqlParameter[2];
                        idParam[0] = new SqlParameter("@CorpID", corpId);
                        idParam[1] = new SqlParameter("@hrNum", hrNum);
                        int iid = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlCmd, idParam);
                        response.message = Convert.ToString(iid);
                        response.statusCode = RouteHelper.ApiStatusCode.ok;
                    }
                    else
                    {
                        // Reached when the insert reports no affected rows.
                        response.message = "新增失败，没有找到对应数据";
                        response.statusCode = RouteHelper.ApiStatusCode.error;
                    }
                }
                else//否则更新该工号用户数据
                {
                    // Runs the same update as Edit, keyed on hrNum and CorpID. PstID, the
                    // counters, iType and Annul are left as they are.
                    SqlParameter[] param = new SqlParameter[16];
                    param[0] = new SqlParameter("@hrNum", hrNum);
                    param[1] = new SqlParameter("@HrName", hrNam);
                    param[2] = new SqlParameter("@DeptID", dept);
                    param[3] = new SqlParameter("@HrSex", hrSex);
                    param[4] = new SqlParameter("@HrMobile", hrMobile);
                    param[5] = new SqlParameter("@HrAddress", hrAddress);
                    param[6] = new SqlParameter("@HrDuty", hrDuty);
                    param[7] = new SqlParameter("@ShiftID", shiftID);
                    param[8] = new SqlParameter("@HrAtt", hrAtten);
                    param[9] = new SqlParameter("@HrStart", start);
                    param[10] = new SqlParameter("@HrFormat", format);
                    param[11] = new SqlParameter("@HrEnd", end);
                    param[12] = new SqlParameter("@HrPhoto", photo);
                    param[13] = new SqlParameter("@CorpID", corpId);
                    param[14] = new SqlParameter("@iDateMod", DateTime.Now);
                    param[15] = new SqlParameter("@HrChk", hrChk);

                    sqlCmd = "update [HrStaff] set HrName=@HrName ,DeptID=@DeptID,HrChk =@HrChk "
                        + " ,HrDuty=@HrDuty,HrSex=@HrSex "
                        + " ,HrMobile=@HrMobile,HrAddress=@HrAddress "
                        + " ,HrAtt=@HrAtt,ShiftID=@ShiftID"
                        + " ,HrStart=@HrStart,HrFormat=@HrFormat,HrEnd=@HrEnd"
                        + " ,HrPhoto=@HrPhoto"
                        + " ,iDateMod=@iDateMod"
                        + " where hrNum=@hrNum and CorpID=@CorpID";
                    int result = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlCmd, param);
                    FileHelper.WriteFile("新增完成=" + result);
                    if (result >= 1)//如果更新成功
                    {
                        response.message = "";
                        response.statusCode = RouteHelper.ApiStatusCode.ok;
                    }
                    else
                    {
                        response.message = "对已有记录更新失败";
                        response.statusCode = RouteHelper.ApiStatusCode.error;
                    }
                }
            }
            catch (Exception ex)
            {
                response.message = ex.ToString();
                response.statusCode = RouteHelper.ApiStatusCode.error;
            }
            return response;
        }
        /// <summary>
        /// Updates the row whose hrNum and CorpID match the record. HrID is not read from the JSON,
        /// so hrNum itself cannot be changed here. It never inserts; no matching row gives an error
        /// response.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                // Reads the same fields as Add, with the same error on a missing key.
                string hrNum = Convert.ToString(dic["hrNum"]);
                string hrNam = Convert.ToString(dic["HrName"]);
                int dept = Convert.ToInt32(dic["DeptID"]);
                int hrSex = Convert.ToInt32(dic["HrSex"]);
                string hrMobile = Convert.ToString(dic["HrMobile"]);
                string hrAddress = Convert.ToString(dic["HrAddress"]);
                string hrDuty = Convert.ToString(dic["HrDuty"]);
                int shiftID = Convert.ToInt32(dic["ShiftID"]);
                int hrAtten = Convert.ToInt32(dic["HrAtt"]);
                int hrChk = Convert.ToInt32(dic["HrChk"]);
                string start = Convert.ToString(dic["HrStart"]);
                string format = Convert.ToString(dic["HrFormat"]);
                string end = Convert.ToString(dic["HrEnd"]);
                string photo = Convert.ToString(dic["HrPhoto"]);
                SqlParameter[] param = new SqlParameter[16];
                param[0] = new SqlParameter("@hrNum", hrNum);
                param[1] = new SqlParameter("@HrName", hrNam);
                param[2] = new SqlParameter("@DeptID", dept);
                param[3] = new SqlParameter("@HrSex", hrSex);
                param[4] = new SqlParameter("@HrMobile", hrMobile);
                param[5] = new SqlParameter("@HrAddress", hrAddress);
                param[6] = new SqlParameter("@HrDuty", hrDuty);
                param[7] = new SqlParameter("@ShiftID", shiftID);
                param[8] = new SqlParameter("@HrAtt", hrAtten);
                param[9] = new SqlParameter("@HrStart", start);
                param[10] = new SqlParameter("@HrFormat", format);
                param[11] = new SqlParameter("@HrEnd", end);
                param[12] = new SqlParameter("@HrPhoto", photo);
                param[13] = new SqlParameter("@CorpID", corpId);
                param[14] = new SqlParameter("@iDateMod", DateTime.Now);
                param[15] = new SqlParameter("@HrChk", hrChk);

                string sqlCmd = "update [HrStaff] set HrName=@HrName ,DeptID=@DeptID,HrChk =@HrChk "
                    + " ,HrDuty=@HrDuty,HrSex=@HrSex "
                    + " ,HrMobile=@HrMobile,HrAddress=@HrAddress "
                    + " ,HrAtt=@HrAtt,ShiftID=@ShiftID"
                    + " ,HrStart=@HrStart,HrFormat=@HrFormat,HrEnd=@HrEnd"
                    + " ,HrPhoto=@HrPhoto"
                    + " ,iDateMod=@iDateMod"
                    + " where hrNum=@hrNum and CorpID=@CorpID";
                int result = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlCmd, param);
                FileHelper.WriteFile("新增完成=" + result);
                if (result >= 1)//如果更新成功
                {
                    response.message = "";
                    response.statusCode = RouteHelper.ApiStatusCode.ok;
                }
                else
                {
                    response.message = "对已有记录更新失败";
                    response.statusCode = RouteHelper.ApiStatusCode.error;
                }
            }
            catch (Exception ex)
            {
                response.message = ex.ToString();
                response.statusCode = RouteHelper.ApiStatusCode.error;
            }
            return response;
        }
        /// <summary>
        /// Deletes by HrID, with CorpID also required to match. An HrID from another corp deletes
        /// nothing and returns the not-found error.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int hrID = Convert.ToInt32(dic["HrID"]);
                SqlParameter[] param = new SqlParameter[2];
                param[0] = new SqlParameter("@HrID", hrID);
                param[1] = new SqlParameter("@CorpID", corpId);
                // This removes the row outright rather than marking it through Annul.
                string sqlCmd = "delete [HrStaff] where HrID=@HrID and CorpID=@CorpID ";
                int result = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlCmd, param);
                FileHelper.WriteFile("删除完成=" + result);
                if (result >= 1)//如果删除成功
                {
                    response.message = "";
                    response.statusCode = RouteHelper.ApiStatusCode.ok;
                }
                else
                {
                    response.message = "删除失败，没有找到对应数据";
                    response.statusCode = RouteHelper.ApiStatusCode.error;
                }
            }
            catch (Exception ex)
            {
                response.message = ex.ToString();
                response.statusCode = RouteHelper.ApiStatusCode.error;
            }
            return response;
        }
    }
}
