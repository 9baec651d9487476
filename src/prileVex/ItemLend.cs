/*
 * Serves paged listing, single-row view, insert, update, delete and status change for rows of the
 * WhLend table. Every query is limited by the caller's corpId. Each method turns request JSON or a
 * where/order dictionary into parameterized SQL, runs it through DbHelper against Global.ConnStr,
 * and fills a response object with statusCode "ok" or "error". Exceptions inside the try blocks
 * become error responses, except SQL errors from the page query, which are rethrown. Insert takes
 * the starting status from a system parameter and refuses a duplicate item, person and day; delete
 * also removes the matching WhLendBack rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using prileVex.Helper;

namespace prileVex.Wh
{
    /// <summary>
    /// Abstract base for the client-specific lend services: it overrides the BaseService operations
    /// and adds the public EditChk entry point for status changes.
    /// </summary>
    abstract class ItemLend : BaseService
    {
        /// <summary>
        /// Counts matching rows first, then fetches one page through row_number() over the chosen
        /// order, so page numbers are 1-based; an empty count returns early with rowCount 0 and
        /// data left unset.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();

            // Writes the caller's corpId into whereDic, replacing any CorpID= entry already there;
            // the caller's own dictionary is changed too.
            whereDic["CorpID="] = corpId;
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            // row_number() needs an ORDER BY, so without a caller-supplied order this fallback
            // lists the highest LendID first.
            if (orderText==string.Empty) {
                orderText = "order by  LendID DESC";
            }
            string cmdText = string.Format("select count(0)  from [WhLend] {0}", whereText);
            int rowCount = 0;
            FileHelper.WriteFile("SQL:" + cmdText);
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, whereParas);
            
            // No matching rows: the page query is skipped, and columnCount is set to 9, the number
            // of columns the page query selects.
            if (rowCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 9;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }

            // Example: pageIndex 3 with pageSize 20 gives rowStart 41 and rowEnd 60; pageIndex 0
            // or below is clamped to the first page, rows 1 to pageSize.
            int rowStart = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
            {
                rowStart = 1;
            }
            int rowEnd = rowStart + pageSize - 1;


            // The paging bounds travel as parameters, and the where parameters are appended after
            // them for the same command.
            SqlParameter[] parameters = 
            {
                new SqlParameter("@RowStart",rowStart),
                new SqlParameter("@RowEnd",rowEnd)};
            // The inner query numbers every matching row in the chosen order; the outer one keeps
            // the rows whose number lies in the inclusive range and returns nine fixed columns.
            cmdText =string.Format( "select LendID,LendDate,HrID,ItemID,LendAmount,BackAmount,LendChk,BackDate,LendAbout  from (select row_number() over ({0}) as row_num,* from [WhLend] {1}  ) t where row_num  between @RowStart and  @RowEnd"
                , orderText, whereText);
            // Only the page query is inside this try; errors from the count query above propagate
            // as they are, while SQL errors here are rethrown as a plain Exception carrying just
            // the message.
            try
            {
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, parameters.Concat(whereParas).ToArray());
                // Newtonsoft's DataTableConverter writes the table as a JSON array with one object
                // per row, keyed by column name.
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = rowCount;
                response.columnCount = dt.Columns.Count;
            }
            catch (SqlException ex)
            {
                throw new Exception(ex.Message);
            }
            return response;
        }
        /// <summary>
        /// Inserts one lend row from the request JSON after a length check and a duplicate check;
        /// every refusal or caught exception comes back as statusCode "error" with a message.
        /// </summary>
        protected override EditResponse Add(string recordJson,int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                FileHelper.WriteFile("新增开始");
                // A missing key throws KeyNotFoundException and an unconvertible value throws from
                // Convert; both land in the catch below and become an error response.
                int itemid = Convert.ToInt32(dic["ItemID"]);
                DateTime date = Convert.ToDateTime(dic["LendDate"]);
                int hrid = Convert.ToInt32(dic["HrID"]);
                float lendamount = Convert.ToSingle(dic["LendAmount"]);
                string desc = Convert.ToString(dic["LendAbout"]);
                bool co_NO = false;
                // A LendAbout longer than 200 characters is refused before any database work; a
                // null value converts to an empty string and passes.
                if (desc.Length > 200)
                {
                    co_NO = true;
                }
                if (co_NO)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }
                // Only the date part of LendDate is compared, so two lends of the same item to the
                // same HrID on one day count as duplicates whatever their times.
                SqlParameter[] parameters_chk = 
                {
                     new SqlParameter("@CorpID",corpId),
                     new SqlParameter("@ItemID",itemid),
                    new SqlParameter("@LendDate",date.Date),
                    new SqlParameter("@HrID",hrid)
                };

                string cmdText1 = "select LendID  from [WhLend] where ItemID=@ItemID and HrID=@HrID and CorpID=@CorpID  and LendDate=@LendDate";
                object obj = DbHelper.ExecuteScalar(Global.ConnStr, cmdText1, parameters_chk);
                // A null scalar means no row matched, so the insert may go ahead.
                if (obj == null)
                {
                    FileHelper.WriteFile("进入新增状态");
                    // The starting LendChk comes from a per-corporation system parameter; a result
                    // of 0 is treated as not found and stops the insert.
                    int itemchk = SysParameterChk.getSysParameterChk("WhWhsToolCkChk",corpId);
                    if (itemchk == 0)
                    {
                        response.message = "新增失败，没有找到对应状态数据";
                        response.statusCode = "error";
                        return response;
                    }
                    // A new lend starts with BackAmount 0, BackDate and both timestamps set to the
                    // current time, and every User column set to an empty string.
                    DateTime nowdate = DateTime.Now;
                    string a = "";
                    float b = 0;
                    SqlParameter[] parameters = 
                {
                    new SqlParameter("@LendDate",date.Date),
                    new SqlParameter("@LendAbout",desc),
                    new SqlParameter("@LendAmount",lendamount),
                    new SqlParameter("@LendChk",itemchk),
                    new SqlParameter("@HrID",hrid),
                    new SqlParameter("@ItemID",itemid),
                    new SqlParameter("@BackAmount",b),
                    new SqlParameter("@BackDate",nowdate),
                    new SqlParameter("@iDateAdd",nowdate),
                    new SqlParameter("@iDateMod",nowdate),
                    new SqlParameter("@UserApply",a),
                    new SqlParameter("@UserAdd",a),
                    new SqlParameter("@UserGrant",a),
                    new SqlParameter("@UserHandle",a),
                    new SqlParameter("@UserCheck",a),
                    new SqlParameter("@UserReView",a),
                    new SqlParameter("@CorpID",corpId)
                };
                     cmdText1 = "insert into [WhLend] (LendDate,LendAbout,LendAmount,LendChk,HrID,ItemID,BackAmount,BackDate,iDateAdd,iDateMod,UserApply,UserAdd,UserGrant,UserHandle,UserCheck,UserReView,CorpID)";
                     cmdText1 = cmdText1 + " values(@LendDate,@LendAbout,@LendAmount,@LendChk,@HrID,@ItemID,@BackAmount,@BackDate,@iDateAdd,@iDateMod,@UserApply,@UserAdd,@UserGrant,@UserHandle,@UserCheck,@UserReView,@CorpID)";
        
                    int count = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText1, parameters);
                    FileHelper.WriteFile("新增完成=" + count);
                    // At least one affected row counts as success; the return value is also
                    // written to the log.
                    if (count >= 1)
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
                else
                {
                    response.message = "新增失败，重复添加数据";
                    response.statusCode = "error";
                }
            }
            catch (Exception ex) {

                response.message = "新增异常 :  " + ex.ToString();
                response.statusCode = "error";
            }

            return response;
        }
        /// <summary>
        /// Updates the date, amount and description of the row with this LendID within corpId;
        /// ItemID, HrID and LendChk stay as they are, and no duplicate check runs here.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                DateTime date = Convert.ToDateTime(dic["LendDate"]);
                int lendid = Convert.ToInt32(dic["LendID"]);
                float lendamount = Convert.ToSingle(dic["LendAmount"]);
                string desc = Convert.ToString(dic["LendAbout"]);
                bool co_NO = false;
                // Same 200-character limit as on insert, checked before any database work.
                if (desc.Length > 200)
                {
                    co_NO = true;
                }
                if (co_NO)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }
                FileHelper.WriteFile("进入更新状态");
                DateTime nowdate = DateTime.Now;
                SqlParameter[] parameters = 
                {
                    new SqlParameter("@LendDate",date.Date),
                    new SqlParameter("@LendID",lendid),
                    new SqlParameter("@LendAmount",lendamount),
                    new SqlParameter("@LendAbout",desc),
                    new SqlParameter("@iDateMod",nowdate),
                    new SqlParameter("@CorpID",corpId)
                };
                string cmdText = "update [WhLend]  set LendDate=@LendDate,LendAmount=@LendAmount,LendAbout=@LendAbout,iDateMod=@iDateMod  where  LendID=@LendID and CorpID=@CorpID ";
                int count = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, parameters);
                FileHelper.WriteFile("更新完成=" + count);
                // Zero affected rows means no row with that LendID exists for this corpId.
                if (count >= 1)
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
        /// Returns at most one WhLend row matching the where dictionary, with all its columns,
        /// serialized as JSON; corpId is forced into the filter as in Page.
        /// </summary>
        protected override ViewResponse View(Dictionary<string,object> whereDic,int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {
                whereDic["CorpID="] = corpId;
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string cmdText = string.Format("select top(1) * from [WhLend] {0} ",whereText);
                FileHelper.WriteFile("进入VIEW状态"+" cmdText="+whereText);
                DataTable dt= DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, whereParas);
                // An empty result still serializes, as an empty JSON array, and the status stays
                // ok.
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter()); 
                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {

                response.message = "更新异常 :  " + ex.ToString();
                response.data = "";
                response.statusCode = "error";
            }

            return response;
        }

        /// <summary>
        /// Deletes a lend row and, only when that delete removed a row, every WhLendBack row with
        /// the same LendID and corpId; the two deletes run as separate commands.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int lendid = Convert.ToInt32(dic["LendID"]);

                SqlParameter[] parameters = 
                {
                    new SqlParameter("@LendID",lendid),
                    new SqlParameter("@CorpID",corpId)
                };
                string cmdText = "delete  from [WhLend]   where LendID=@LendID and CorpID=@CorpID ";
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, parameters) >= 1)
                {
                    // Reuses the same LendID and CorpID parameters; the number of return rows
                    // removed does not change the result.
                    cmdText = "delete  from [WhLendBack]   where LendID=@LendID and CorpID=@CorpID ";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, parameters);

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
        /// Entry point for status changes: deserializes the XML request into an EditRequest and
        /// passes its data JSON and corpId to the private overload.
        /// </summary>
        public EditResponse EditChk(string requestXml)
        {
            EditResponse response = new EditResponse();
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = request.data;
            int corpId = request.corpId;
            return this.EditChk(recordJson,corpId);
        }
        /// <summary>
        /// Sets LendChk to the requested value and refreshes iDateMod for one LendID within corpId;
        /// the value is written as given.
        /// </summary>
        private EditResponse EditChk(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int id = Convert.ToInt32(dic["LendID"]);
                int chk = Convert.ToInt32(dic["LendChk"]);

                SqlParameter[] parameters = 
                {
                    new SqlParameter("@LendID",id),
                    new SqlParameter("@LendChk",chk),
                    new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@iDateMod",DateTime.Now)
                };
                string cmdText = "update [WhLend] set LendChk=@LendChk,iDateMod=@iDateMod where LendID=@LendID and CorpID=@CorpID";

                // Ok when at least one row changed; zero rows means no lend with that LendID
                // exists for this corpId.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, parameters) >= 1)
                {
                    response.message = "";
                    response.statusCode = "ok";
                    return response;
                }
                else
                {
                    response.message = "状态更新失败";
                    response.statusCode = "error";
                    return response;
                }
            }
            catch (Exception ex)
            {
                // The message carries the full exception text, stack trace included.
                response.message = ex.ToString();
                response.statusCode = "error";
                return response;
            }
        }
    }

    /// <summary>
    /// Client-specific variants with no members of their own; they behave exactly like ItemLend.
    /// </summary>
    class PhoneItemLend : ItemLend
    {

    }

    class PcItemLend : ItemLend
    {

    }
}
