/*
 * Lists, inserts, updates, deletes and looks up single rows of the [SaUnitAddr] table, always
 * limited to the corporation passed in as corpId. Page and View turn the caller's filter and order
 * dictionaries into SQL through ParshHelper, run it through DbHelper against Global.ConnStr and
 * return the rows as JSON built by DataTableConverter. Add and Edit read one JSON record, check
 * text lengths and run parameterized statements. Delete removes a row by AddrID. Outcomes are
 * reported through statusCode and message, except in Page, which lets database errors reach the
 * caller.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using prileVex.Helper;


namespace prileVex.Sa
{
    /// <summary>
    /// Abstract base that holds all address logic in five overrides; both subclasses below inherit
    /// it unchanged.
    /// </summary>
    internal abstract class UnitAddr : BaseService
    {
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse res = new PageResponse();
            // Overwrites any CorpID= entry the caller supplied, so both the count and the page
            // query see only this corporation's rows; the caller's dictionary is changed as well.
            whereDic["CorpID="] = corpId;
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            // With no ordering requested, the newest rows by iDateAdd come first; the ROW_NUMBER
            // window below needs an order clause, so this text can never stay empty.
            if (orderText == string.Empty)
            {
                orderText = "order by  iDateAdd DESC";
            }
            //总数
            string sql = string.Format("select count(0)  from [SaUnitAddr] {0}", whereText);
            int count = 0;
            FileHelper.WriteFile("SQL:" + sql);
            // Exceptions from this count query are not caught here and reach the caller as thrown.
            count = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, whereParas);
            // No matching rows means the method returns ok with rowCount 0, does not assign data
            // and skips the page query.
            if (count <= 0)
            {
                res.rowCount = 0;
                res.columnCount = 0;
                res.message = "";
                res.statusCode = "ok";
                return res;
            }

            //返回记录
            int sqlIndex = pageSize * (pageIndex - 1) + 1;
            // Row numbers are 1-based and the range is inclusive, so pageIndex 3 with pageSize 20
            // gives RowStart 41 and RowEnd 60; a pageIndex of 0 or less is treated as page 1,
            // giving rows 1 to pageSize.
            if (pageIndex <= 0) sqlIndex = 1;
            int sqlSize = sqlIndex + pageSize - 1;
            SqlParameter[] prams = new SqlParameter[2];
            prams[0] = new SqlParameter("@RowStart", sqlIndex);
            prams[1] = new SqlParameter("@RowEnd", sqlSize);
            // The subquery numbers every filtered row in the chosen order, and the outer query
            // keeps only the rows from RowStart to RowEnd; the outer column list fixes the seven
            // columns the client receives, with AddrID last.
            sql = string.Format("select UnitID,AddrTitle,Address,AddrLinker,AddrTel,AddrAbout,AddrID from (select row_number() over ({0}) as row_num,* from [SaUnitAddr] {1}  ) t where row_num  between @RowStart and  @RowEnd", orderText, whereText);
            try
            {
                // The range parameters and the filter parameters go in one array because the
                // statement uses both sets.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, prams.Concat(whereParas).ToArray());
                res.data = JsonConvert.SerializeObject(dt,
                    new Newtonsoft.Json.Converters.DataTableConverter()
                );
                res.message = "";
                res.statusCode = "ok";
                // rowCount is the total match count from the first query, not the number of rows
                // on this page.
                res.rowCount = count;
                res.columnCount = dt.Columns.Count;
            }
            catch (SqlException ex)
            {
                // Only the SQL error text is kept, and the original exception type and stack trace
                // are lost; exceptions of other types pass through unchanged.
                throw new Exception(ex.Message);
            }
            return res;
        }


        /// <summary>
        /// Inserts one address from a JSON record that must carry UnitID and all five text fields
        /// as keys; CorpID comes from corpId, not from the record.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            var res = new EditResponse();
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                FileHelper.WriteFile("新增开始");
                // A missing key or a UnitID that is not numeric throws here, and the catch below
                // turns it into an error response.
                int UnitID = Convert.ToInt32(record["UnitID"]);
                // Convert.ToString turns a null value into an empty string, so null fields pass
                // the length check and are stored as empty text.
                string AddrLinker = Convert.ToString(record["AddrLinker"]);
                string AddrTitle = Convert.ToString(record["AddrTitle"]);
                string Address = Convert.ToString(record["Address"]);
                string AddrAbout = Convert.ToString(record["AddrAbout"]);
                string AddrTel = Convert.ToString(record["AddrTel"]);

                bool isWrong = false;
                // Limits are 50 characters for linker and title, 200 for address and about, and 30
                // for phone; one field over its limit rejects the whole record before any database
                // call.
                if (AddrLinker.Length > 50 || AddrTitle.Length > 50 || Address.Length > 200 || AddrTel.Length > 30 || AddrAbout.Length > 200)
                {
                    isWrong = true;
                }
                if (isWrong)
                {
                    res.message = "字符超过限制！";
                    res.statusCode = "error";
                    return res;
                }

                // iDateAdd and iDateMod share one timestamp, so a new row starts with equal
                // creation and modification times; iDateAdd also drives Page's default ordering.
                var now = DateTime.Now;
                SqlParameter[] prams = new SqlParameter[]{
                    new SqlParameter("@UnitID",UnitID),
                    new SqlParameter("@AddrLinker",AddrLinker),
                    new SqlParameter("@AddrTitle",AddrTitle),
                    new SqlParameter("@Address",Address),
                    new SqlParameter("@AddrAbout",AddrAbout),
                    new SqlParameter("@AddrTel",AddrTel),
                    new SqlParameter("@iDateAdd",now),
                    new SqlParameter("@iDateMod",now),
                    new SqlParameter("@CorpID",corpId),
                };
                string sql = " insert into [SaUnitAddr] (UnitID,AddrLinker,AddrTitle,Address,AddrAbout,AddrTel,iDateAdd,iDateMod,CorpID)";
                sql += " values (@UnitID,@AddrLinker,@AddrTitle,@Address,@AddrAbout,@AddrTel,@iDateAdd,@iDateMod,@CorpID)";
                int rowNum = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, prams);
                FileHelper.WriteFile("新增完成=" + rowNum);

                // An insert that affects zero rows without throwing is still reported as an error.
                if (rowNum >= 1)
                {
                    res.message = "";
                    res.statusCode = "ok";
                }
                else
                {
                    res.message = "新增失败，没有找到对应数据";
                    res.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, is returned to the client in
                // message.
                res.message = "新增异常 :  " + ex.ToString();
                res.statusCode = "error";
            }

            return res;
        }

        /// <summary>
        /// Updates the five text fields of the address named by AddrID. UnitID and iDateAdd keep
        /// their stored values, and the CorpID condition leaves other corporations' rows untouched.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            var res = new EditResponse();
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                // Only AddrID and the text fields are read here, so a record without UnitID is
                // still accepted.
                int AddrID = Convert.ToInt32(record["AddrID"]);
                string AddrLinker = Convert.ToString(record["AddrLinker"]);
                string AddrTitle = Convert.ToString(record["AddrTitle"]);
                string Address = Convert.ToString(record["Address"]);
                string AddrAbout = Convert.ToString(record["AddrAbout"]);
                string AddrTel = Convert.ToString(record["AddrTel"]);

                bool isWrong = false;
                if (AddrLinker.Length > 50 || AddrTitle.Length > 50 || Address.Length > 200 || AddrTel.Length > 30 || AddrAbout.Length > 200)
                {
                    isWrong = true;
                }
                if (isWrong)
                {
                    res.message = "字符超过限制！";
                    res.statusCode = "error";
                    return res;
                }

                var now = DateTime.Now;
                SqlParameter[] prams = new SqlParameter[]{
                    new SqlParameter("@AddrID",AddrID),
                    new SqlParameter("@AddrLinker",AddrLinker),
                    new SqlParameter("@AddrTitle",AddrTitle),
                    new SqlParameter("@Address",Address),
                    new SqlParameter("@AddrAbout",AddrAbout),
                    new SqlParameter("@AddrTel",AddrTel),
                    new SqlParameter("@iDateMod",now),
                    new SqlParameter("@CorpID",corpId),
                };
                string sql = " update [SaUnitAddr]  set AddrLinker=@AddrLinker,AddrTitle=@AddrTitle,Address=@Address,AddrAbout=@AddrAbout,AddrTel=@AddrTel,iDateMod=@iDateMod where  AddrID=@AddrID and CorpID=@CorpID ";
                int rowNum = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, prams);
                FileHelper.WriteFile("更新完成=" + rowNum);

                // Zero rows means no address with this AddrID belongs to corpId, and the method
                // reports an error.
                if (rowNum >= 1)
                {
                    res.message = "";
                    res.statusCode = "ok";
                }
                else
                {
                    res.message = "更新失败，没有找到对应数据";
                    res.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                res.message = "更新异常 :  " + ex.ToString();
                res.statusCode = "error";
            }

            return res;
        }

        /// <summary>
        /// Deletes by AddrID within corpId; AddrID is the only field read from the record.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            var res = new EditResponse();
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int AddrID = Convert.ToInt32(record["AddrID"]);
                SqlParameter[] prams = new SqlParameter[2];
                prams[0] = new SqlParameter("@AddrID", AddrID);
                prams[1] = new SqlParameter("@CorpID", corpId);

                string sql = " delete  from [SaUnitAddr]   where AddrID=@AddrID and CorpID=@CorpID ";
                int rowNum = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, prams);
                // Any non-negative count passes, so a delete that matched no row still reports ok.
                if (rowNum >= 0)
                {
                    res.message = "已执行删除操作。";
                    res.statusCode = "ok";
                }
                else
                {
                    res.message = "删除操作错误。";
                    res.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                res.message = "更新异常 :  " + ex.ToString();
                res.statusCode = "error";
            }
            return res;
        }


        /// <summary>
        /// Returns at most one matching row as a JSON table. With TOP(1) and no ORDER BY, the query
        /// does not fix which row comes back when several match. No match gives an empty table with
        /// status ok.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            var res = new ViewResponse();
            try
            {
                whereDic["CorpID="] = corpId;
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string sql = string.Format("select top(1) * from [SaUnitAddr] {0} ", whereText);
                var dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, whereParas);
                res.data = JsonConvert.SerializeObject(dt, new Newtonsoft.Json.Converters.DataTableConverter());
                res.message = "";
                res.statusCode = "ok";
            }
            catch (Exception ex)
            {
                // On failure, message holds the full exception text and data is set to an empty
                // string.
                res.message = ex.ToString();
                res.data = "";
                res.statusCode = "error";
            }
            return res;
        }

    }

    /// <summary>
    /// Adds nothing to UnitAddr, so this class and PcUnitAddr run the same queries.
    /// </summary>
    internal class PhoneUnitAddr : UnitAddr
    {
    }

    internal class PcUnitAddr : UnitAddr
    {
    }
}
