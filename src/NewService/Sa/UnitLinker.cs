/*
 * Lists, inserts, updates, deletes and looks up single contact rows in [SaUnitLinker], always
 * limited to the corporation given as corpId. UnitLinkerFactory picks a subclass from a client
 * string, but PcUnitLinker and PhoneUnitLinker add nothing, so every choice runs the same base
 * logic. Page and View build SQL from filter and order dictionaries through ParshHelper and return
 * the rows as JSON. Add and Edit parse one JSON record, check text lengths and run parameterized
 * statements through DbHelper against Global.ConnStr, and Delete removes a row by LinkerID.
 * Outcomes are reported through statusCode and message, except in Page, which lets database errors
 * reach the caller.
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
    internal class UnitLinkerFactory
    {
        /// <summary>
        /// Matching is exact and case-sensitive: "PC" and "Phone" pick their own subclasses, while
        /// any other value, including null or "pc", falls back to PcUnitLinker, so the result is
        /// never null.
        /// </summary>
        public static UnitLinker CreateInstance(string pdClient)
        {
            UnitLinker ul = null;
            if (pdClient == "PC")
            {
                ul = new PcUnitLinker();
            }
            else if (pdClient == "Phone")
            {
                ul = new PhoneUnitLinker();
            }
            else
            {
                ul = new PcUnitLinker();
            }

            return ul;

        }
    }

    internal abstract class UnitLinker : BaseService
    {
        /// <summary>
        /// Returns one page of contacts for corpId plus the total match count, as two queries run
        /// in order: a count, then a ROW_NUMBER range.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse res = new PageResponse();
            // Overwrites any CorpID= filter the caller supplied, so only this corporation's
            // contacts are counted and paged; the caller's dictionary is changed too.
            whereDic["CorpID="] = corpId;
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            // With no ordering requested, the newest contacts by iDateAdd come first; the
            // ROW_NUMBER window needs an order clause, so this text can never stay empty.
            if (orderText == string.Empty)
            {
                orderText = "order by  iDateAdd DESC";
            }
            //总数
            string sql = string.Format("select count(0)  from [SaUnitLinker] {0}", whereText);
            int count = 0;
            FileHelper.WriteFile("SQL:" + sql);
            // Exceptions from the count query are not caught here and reach the caller unchanged.
            count = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, whereParas);
            // An empty result reports columnCount 11, the number of columns the page query
            // selects, while a non-empty page reports the DataTable's actual column count.
            if (count <= 0)
            {
                res.rowCount = 0;
                res.columnCount = 11;
                res.message = "";
                res.statusCode = "ok";
                return res;
            }

            //返回记录
            int sqlIndex = pageSize * (pageIndex - 1) + 1;
            // Rows are 1-based and the range is inclusive, so pageIndex 2 with pageSize 10 gives
            // rows 11 to 20; a pageIndex of 0 or less falls back to page 1, giving rows 1 to
            // pageSize.
            if (pageIndex <= 0) sqlIndex = 1;
            int sqlSize = sqlIndex + pageSize - 1;
            SqlParameter[] prams = new SqlParameter[2];
            prams[0] = new SqlParameter("@RowStart", sqlIndex);
            prams[1] = new SqlParameter("@RowEnd", sqlSize);
            // The subquery numbers all filtered contacts in the chosen order, and the outer query
            // keeps the requested range and returns eleven columns with LinkerID last.
            sql = string.Format("select UnitID,LinkerName,LinkerSex,LinkerJob,LinkerTel,LinkerMobile,LinkerFax,LinkerEmail,LinkerQQ,LinkerAbout,LinkerID from (select row_number() over ({0}) as row_num,* from [SaUnitLinker] {1}  ) t where row_num  between @RowStart and  @RowEnd", orderText, whereText);
            try
            {
                // The range parameters and the filter parameters go in one array because the
                // statement uses both.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, prams.Concat(whereParas).ToArray());
                res.data = JsonConvert.SerializeObject(dt,
                    new Newtonsoft.Json.Converters.DataTableConverter()
                );
                res.message = "";
                res.statusCode = "ok";
                // rowCount is the total from the count query, not the number of rows on this page.
                res.rowCount = count;
                res.columnCount = dt.Columns.Count;
            }
            catch (SqlException ex)
            {
                // Only the SQL error text survives, and the original type and stack trace are
                // dropped; exceptions of other types pass through as thrown.
                throw new Exception(ex.Message);
            }
            return res;
        }


        /// <summary>
        /// Inserts one contact; UnitID and all ten contact fields must be present as keys, and
        /// CorpID comes from corpId.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            var res = new EditResponse();
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                FileHelper.WriteFile("新增开始");
                // A missing key or a UnitID that is not numeric throws, and the catch below turns
                // it into an error response.
                int UnitID = Convert.ToInt32(record["UnitID"]);
                // Convert.ToString maps a null value to an empty string, so null text fields pass
                // the length check and are stored empty.
                string LinkerName = Convert.ToString(record["LinkerName"]);
                // Convert.ToBoolean maps null to false and accepts true or false text in any
                // letter case; other text throws FormatException, which the catch below reports.
                bool LinkerSex = Convert.ToBoolean(record["LinkerSex"]);
                string LinkerJob = Convert.ToString(record["LinkerJob"]);
                string LinkerTel = Convert.ToString(record["LinkerTel"]);
                string LinkerMobile = Convert.ToString(record["LinkerMobile"]);
                string LinkerFax = Convert.ToString(record["LinkerFax"]);
                string LinkerEmail = Convert.ToString(record["LinkerEmail"]);
                string LinkerQQ = Convert.ToString(record["LinkerQQ"]);
                string LinkerAbout = Convert.ToString(record["LinkerAbout"]);

                bool isWrong = false;
                // Name, job and email allow 50 characters, tel, mobile, fax and QQ allow 30, and
                // about allows 200; any one field over its limit rejects the record before the
                // insert.
                if (LinkerName.Length > 50 || LinkerJob.Length > 50 || LinkerTel.Length > 30 || LinkerMobile.Length > 30 || LinkerFax.Length > 30 || LinkerEmail.Length > 50 || LinkerQQ.Length > 30 || LinkerAbout.Length > 200)
                {
                    isWrong = true;
                }
                if (isWrong)
                {
                    res.message = "字符超过限制！";
                    res.statusCode = "error";
                    return res;
                }

                // Creation and modification times share one timestamp; iDateAdd is also Page's
                // default sort key.
                var now = DateTime.Now;
                SqlParameter[] prams = new SqlParameter[]{
                    new SqlParameter("@UnitID",UnitID),
                    new SqlParameter("@LinkerName",LinkerName),
                    new SqlParameter("@LinkerSex",LinkerSex),
                    new SqlParameter("@LinkerJob",LinkerJob),
                    new SqlParameter("@LinkerTel",LinkerTel),
                    new SqlParameter("@LinkerMobile",LinkerMobile),
                    new SqlParameter("@LinkerFax",LinkerFax),
                    new SqlParameter("@LinkerEmail",LinkerEmail),
                    new SqlParameter("@LinkerQQ",LinkerQQ),
                    new SqlParameter("@LinkerAbout",LinkerAbout),
                    new SqlParameter("@iDateAdd",now),
                    new SqlParameter("@iDateMod",now),
                    new SqlParameter("@CorpID",corpId),
                };
                string sql = " insert into [SaUnitLinker] (UnitID,LinkerName,LinkerSex,LinkerJob,LinkerTel,LinkerMobile,LinkerFax,LinkerEmail,LinkerQQ,LinkerAbout,iDateAdd,iDateMod, CorpID)";
                sql += " values (@UnitID,@LinkerName,@LinkerSex,@LinkerJob,@LinkerTel,@LinkerMobile,@LinkerFax,@LinkerEmail,@LinkerQQ,@LinkerAbout,@iDateAdd,@iDateMod, @CorpID)";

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
                // message carries the full exception text, including the stack trace.
                res.message = "新增异常 :  " + ex.ToString();
                res.statusCode = "error";
            }

            return res;
        }

        /// <summary>
        /// Rewrites every field of the contact named by LinkerID, including UnitID, which is
        /// replaced by the record's value; iDateAdd keeps its stored value.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            var res = new EditResponse();
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                // LinkerID and UnitID must both be present and numeric, or the catch below reports
                // an error.
                int LinkerID = Convert.ToInt32(record["LinkerID"]);
                int UnitID = Convert.ToInt32(record["UnitID"]);
                string LinkerName = Convert.ToString(record["LinkerName"]);
                bool LinkerSex = Convert.ToBoolean(record["LinkerSex"]);
                string LinkerJob = Convert.ToString(record["LinkerJob"]);
                string LinkerTel = Convert.ToString(record["LinkerTel"]);
                string LinkerMobile = Convert.ToString(record["LinkerMobile"]);
                string LinkerFax = Convert.ToString(record["LinkerFax"]);
                string LinkerEmail = Convert.ToString(record["LinkerEmail"]);
                string LinkerQQ = Convert.ToString(record["LinkerQQ"]);
                string LinkerAbout = Convert.ToString(record["LinkerAbout"]);

                bool isWrong = false;
                if (LinkerName.Length > 50 || LinkerJob.Length > 50 || LinkerTel.Length > 30 || LinkerMobile.Length > 30 || LinkerFax.Length > 30 || LinkerEmail.Length > 50 || LinkerQQ.Length > 30 || LinkerAbout.Length > 200)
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
                    new SqlParameter("@LinkerID",LinkerID),
                    new SqlParameter("@UnitID",UnitID),
                    new SqlParameter("@LinkerName",LinkerName),
                    new SqlParameter("@LinkerSex",LinkerSex),
                    new SqlParameter("@LinkerJob",LinkerJob),
                    new SqlParameter("@LinkerTel",LinkerTel),
                    new SqlParameter("@LinkerMobile",LinkerMobile),
                    new SqlParameter("@LinkerFax",LinkerFax),
                    new SqlParameter("@LinkerEmail",LinkerEmail),
                    new SqlParameter("@LinkerQQ",LinkerQQ),
                    new SqlParameter("@LinkerAbout",LinkerAbout),
                    new SqlParameter("@iDateMod",now),
                    new SqlParameter("@CorpID",corpId),
                };
                // The CorpID condition means a LinkerID that belongs to another corporation
                // updates nothing.
                string sql = " update [SaUnitLinker]  set UnitID=@UnitID,LinkerName=@LinkerName,LinkerSex=@LinkerSex,LinkerJob=@LinkerJob, LinkerTel=@LinkerTel,LinkerMobile=@LinkerMobile,LinkerFax=@LinkerFax,LinkerEmail=@LinkerEmail,LinkerQQ=@LinkerQQ,LinkerAbout=@LinkerAbout,iDateMod=@iDateMod where  LinkerID=@LinkerID and CorpID=@CorpID ";
                int rowNum = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, prams);
                FileHelper.WriteFile("更新完成=" + rowNum);

                // Zero rows means no contact with this LinkerID exists for corpId, and the method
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
        /// Deletes by LinkerID within corpId; LinkerID is the only field read from the record.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            var res = new EditResponse();
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int LinkerID = Convert.ToInt32(record["LinkerID"]);
                SqlParameter[] prams = new SqlParameter[2];
                prams[0] = new SqlParameter("@LinkerID", LinkerID);
                prams[1] = new SqlParameter("@CorpID", corpId);

                string sql = " delete  from [SaUnitLinker]   where LinkerID=@LinkerID and CorpID=@CorpID ";
                int rowNum = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, prams);
                // Any non-negative count passes, so a delete that matched no contact still reports
                // ok.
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
        /// Returns at most one matching contact as a JSON table. TOP(1) without ORDER BY does not
        /// fix which row comes back when several match. No match gives an empty table with status
        /// ok.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            var res = new ViewResponse();
            try
            {
                whereDic["CorpID="] = corpId;
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string sql = string.Format("select top(1) * from [SaUnitLinker] {0} ", whereText);
                var dt= DbHelper.ExecuteDataTable(Global.ConnStr, sql, whereParas);
                res.data = JsonConvert.SerializeObject(dt, new Newtonsoft.Json.Converters.DataTableConverter());
                res.message = "";
                res.statusCode = "ok";
            }
            catch (Exception ex)
            {
                // On failure, message holds the full exception text and data becomes an empty
                // string.
                res.message = ex.ToString();
                res.data = "";
                res.statusCode = "error";
            }
            return res;
        }

    }

    /// <summary>
    /// Adds nothing to UnitLinker, so this class and PcUnitLinker behave identically.
    /// </summary>
    internal class PhoneUnitLinker : UnitLinker
    {
    }

    internal class PcUnitLinker : UnitLinker
    {
    }
}
