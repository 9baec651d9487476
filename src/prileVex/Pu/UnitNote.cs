/*
 * Pages, adds, edits, deletes and looks up notes in the PuUnitNote table by overriding
 * BaseService's hooks, and every operation is limited to the caller's corpId. Each method turns
 * its input into SqlParameter values, runs SQL through DbHelper on Global.ConnStr and fills a
 * response whose statusCode is "ok" or "error". Page and View take filter dictionaries, which
 * ParshHelper turns into a where clause with parameters. Add, Edit and Delete take a JSON record,
 * which ParshHelper turns into a dictionary. Add and Edit reject a title over 50 characters or a
 * description over 200 before touching the database.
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

namespace prileVex.Pu
{
    internal abstract class UnitNote : BaseService
    {
        protected override PageResponse Page
            (int pageIndex, int pageSize, int corpId,Dictionary<string, object> whereDic,
             Dictionary<string, object> orderDic)
        {
            PageResponse res = new PageResponse();
            // The indexer replaces any CorpID= entry the caller supplied, so the caller cannot
            // choose the corporation filter. It also changes the caller's own dictionary.
            whereDic["CorpID="] = corpId;
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            // The order text goes inside row_number() over (...), so it must be a full order by
            // clause. With none given, rows are numbered with the newest iDateAdd first.
            if (orderText == string.Empty)
            {
                orderText = "order by  iDateAdd DESC";
            }

            string sql = string.Format("select count(0)  from [PuUnitNote] {0}", whereText);

            int rowCount = 0;

            // Only the count query text is logged, and parameter values are not part of it.
            FileHelper.WriteFile("SQL:" + sql);

            // This count runs outside the try below, so its failures reach the caller unchanged.
            // An empty result returns early with columnCount 6, the number of columns the page
            // query selects.
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, whereParas);
            if (rowCount <= 0)
            {
                res.rowCount = 0;
                res.columnCount = 6;
                res.message = "";
                res.statusCode = "ok";
                return res;
            }



            int rowStart = pageSize * (pageIndex - 1) + 1;

            // A pageIndex of zero or below falls back to the first page, e.g. pageIndex 0 with
            // pageSize 20 gives rows 1 to 20.
            if (pageIndex <= 0)
            {
                rowStart = 1;
            }
            int rowEnd = rowStart + pageSize - 1;
            SqlParameter[] param = new SqlParameter[2];
            param[0] = new SqlParameter("@RowStart", rowStart);
            param[1] = new SqlParameter("@RowEnd", rowEnd);
            // The count and the numbered subquery use the same where clause, so rowCount is the
            // total across all pages, not the size of this page.
            sql = string.Format(
                    "select UnitID,NoteDate,NoteTitle,NoteChk,NoteAbout,NoteID from (select row_number() over ({0}) as row_num,* from [PuUnitNote] {1}  ) t where row_num  "
                    + " between @RowStart and  @RowEnd", orderText, whereText);
            try
            {

                //获取所需数据表。
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, param.Concat(whereParas).ToArray());
                // The query uses both the paging and the where parameters, hence the
                // concatenation. The table is serialized as a JSON array of row objects.
                res.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                res.message = "";
                res.statusCode = "ok";
                res.rowCount = rowCount;
                res.columnCount = dt.Columns.Count;

            }
            catch (SqlException e)
            {
                // Only the message survives the rethrow, and the SqlException type and stack trace
                // are lost. Page returns no error response, so the caller must handle this.
                throw new Exception(e.Message);
            }
            return res;
        }

        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse res = new EditResponse();
            // This parse sits outside the try, so malformed JSON is thrown to the caller rather
            // than returned as an error response.
            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {

                FileHelper.WriteFile("新增开始");
                // A missing key or an unconvertible value throws here; the catch below reports it
                // as an add exception.
                int UnitID = Convert.ToInt32(recordDic["UnitID"]);
                // NoteDate is passed on as text and the database converts it, while Edit parses it
                // to DateTime first.
                string NoteDate = Convert.ToString(recordDic["NoteDate"]);
                string NoteTitle = Convert.ToString(recordDic["NoteTitle"]);
                int NoteChk = Convert.ToInt32(recordDic["NoteChk"]);
                string NoteAbout = Convert.ToString(recordDic["NoteAbout"]);

                bool isOver = false;   //检查字符是否超限

                // Convert.ToString turns a null value into an empty string, so these length checks
                // do not throw on null fields.
                if (NoteTitle.Length > 50 || NoteAbout.Length > 200)
                {
                    isOver = true;
                }

                if (isOver)
                {
                    res.message = "字符超过限制！";
                    res.statusCode = "error";
                    return res;
                }
                //处理日期
                DateTime now = DateTime.Now;

                // Both timestamps share one DateTime.Now, so a new row has equal add and modify
                // times. iDateAdd later sets Page's default order.
                SqlParameter[] param = new SqlParameter[]{
                             new SqlParameter("@UnitID", UnitID),
                             new SqlParameter("@NoteDate", NoteDate),
                             new SqlParameter("@NoteTitle", NoteTitle),
                             new SqlParameter("@NoteChk", NoteChk),
                             new SqlParameter("@NoteAbout", NoteAbout),
                             new SqlParameter("@iDateAdd", now),
                             new SqlParameter("@iDateMod", now),
                             new SqlParameter("@CorpID", corpId)


            };
                // NoteID is not in the column list, so the table's own definition supplies it.
                string sql = "insert into [PuUnitNote] (UnitID,NoteDate, NoteTitle,NoteChk,NoteAbout,iDateAdd,iDateMod,CorpID)";
                sql += " values (@UnitID,@NoteDate, @NoteTitle,@NoteChk,@NoteAbout,@iDateAdd,@iDateMod,@CorpID)";

                int optRow = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, param);
                FileHelper.WriteFile("新增完成=" + optRow);
                if (optRow >= 1)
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
            catch (Exception e)
            {
                res.message = "新增异常 :  " + e.ToString();
                res.statusCode = "error";
            }
            return res;
        }

        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse res = new EditResponse();
            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                // Edit finds the row by NoteID and never changes UnitID or iDateAdd. A NoteDate
                // that is not a valid date throws and is reported as an update exception.
                int NoteID = Convert.ToInt32(recordDic["NoteID"]);
                DateTime NoteDate = Convert.ToDateTime(recordDic["NoteDate"]);
                string NoteTitle = Convert.ToString(recordDic["NoteTitle"]);
                int NoteChk = Convert.ToInt32(recordDic["NoteChk"]);
                string NoteAbout = Convert.ToString(recordDic["NoteAbout"]);
                bool isOver = false;   //检查字符是否超限

                if(NoteTitle.Length>50 || NoteAbout.Length>200)
                {
                    isOver=true;
                }

                if(isOver)
                {
                    res.message="字符超过限制！";
                    res.statusCode="error";
                    return res;
                }

                DateTime now = DateTime.Now;
                SqlParameter[] param = new SqlParameter[]{
                             new SqlParameter("@NoteID", NoteID),
                             new SqlParameter("@NoteDate", NoteDate),
                             new SqlParameter("@NoteTitle", NoteTitle),
                             new SqlParameter("@NoteChk", NoteChk),
                             new SqlParameter("@NoteAbout", NoteAbout),
                             new SqlParameter("@iDateMod", now),
                             new SqlParameter("@CorpID", corpId)
            };
                // Because of the CorpID condition, a NoteID belonging to another corporation
                // updates zero rows and takes the error branch below.
                string sql = "update [PuUnitNote]  set NoteDate=@NoteDate,NoteTitle=@NoteTitle,NoteChk=@NoteChk,NoteAbout=@NoteAbout,iDateMod=@iDateMod where  NoteID=@NoteID and CorpID=@CorpID ";
                int optRow = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, param);
                FileHelper.WriteFile("更新完成=" + optRow);
                if (optRow >= 1)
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
            catch (Exception e)
            {
                res.message = "更新异常 :  " + e.ToString();
                res.statusCode = "error";
            }
            return res;
        }

        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse res = new EditResponse();
            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int NoteID = Convert.ToInt32(recordDic["NoteID"]);
                SqlParameter[] param = new SqlParameter[2];
                param[0] = new SqlParameter("@NoteID", NoteID);
                param[1] = new SqlParameter("@CorpID", corpId);
                string sql = "delete  from [PuUnitNote]   where NoteID=@NoteID and CorpID=@CorpID ";
                // Any non-negative count counts as success, so a NoteID that matches no row of
                // this corporation still returns ok.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, sql, param) >= 0)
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
            catch (Exception e)
            {
                res.message = "更新异常 :  " + e.ToString();
                res.statusCode = "error";
            }
            return res;
        }

        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse res = new ViewResponse();
            try
            {
                // This overwrites any caller-supplied CorpID= entry, just as in Page.
                whereDic["CorpID="] = corpId;
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                // top(1) with no order by returns at most one matching row with all columns. When
                // several rows match, which one comes back is not fixed.
                string sql = string.Format("select top(1) * from [PuUnitNote] {0} ", whereText);

                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, whereParas);

                // No match still succeeds, and data is then an empty JSON array.
                res.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                res.message = "";
                res.statusCode = "ok";
            }
            catch (Exception e)
            {
                // Unlike Page, this method returns failures as a response with empty data instead
                // of throwing.
                res.message = e.ToString();
                res.data = "";
                res.statusCode = "error";
            }
            return res;
        }
    }
}
