/*
 * Lists, views, inserts, updates and deletes customer notes in the SaUnitNote table, and scopes
 * each operation to the caller's corpId. Add, Edit and Delete parse a JSON record into a
 * dictionary, read named fields from it and run parameterized SQL through DbHelper against
 * Global.ConnStr. Page and View build their WHERE clause from a caller-supplied dictionary through
 * ParshHelper. Every method reports back through a response object whose statusCode is ok or
 * error, and table data is serialized to JSON.
 */
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace prileVex.Sa
{
    /// <summary>
    /// 客户备忘记
    /// </summary>
    internal abstract class UnitNote : BaseService
    {
        /// <summary>
        /// Runs two queries: a count over the filtered rows, then a row_number window that returns
        /// only the requested page of the six note columns.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();
            // This writes into the caller's dictionary and overwrites any existing entry under
            // that key, so the count and page queries only see this corp's notes.
            whereDic["CorpID="] = corpId;
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            if (orderText == string.Empty)
            {
                // row_number() needs an ORDER BY, so when none is given, the newest notes come
                // first.
                orderText = "order by  iDateAdd DESC";
            }
            //计算总行数
            string sql = string.Format("select count(0)  from [SaUnitNote] {0}", whereText);
            int rowCount = 0;
            FileHelper.WriteFile("SQL:" + sql);
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, whereParas);
            // With no matching rows, the page query is skipped; columnCount 6 matches the six
            // columns the page query selects.
            if (rowCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 6;
                response.message = "";
                response.statusCode = StatusCode.ok.ToString();
                return response;
            }

            //开始位置
            int iStart = pageSize * (pageIndex - 1) + 1;
            // A pageIndex of zero or below falls back to the first page, so iEnd becomes pageSize.
            if (pageIndex <= 0) { iStart = 1; }
            //结束位置
            int iEnd = iStart + pageSize - 1;
            SqlParameter[] parameters = new SqlParameter[2];
            parameters[0] = new SqlParameter("@RowStart", iStart);
            parameters[1] = new SqlParameter("@RowEnd", iEnd);
            sql = String.Format("select UnitID,NoteDate,NoteTitle,NoteChk,NoteAbout,NoteID from (select row_number() over ({0}) as row_num,* from [SaUnitNote] {1}  ) t where row_num  between @RowStart and  @RowEnd", orderText, whereText);
            try
            {
                // The row bounds are placed ahead of the WHERE parameters; both sets go in one
                // array because the inner query uses the WHERE text and the outer query uses the
                // bounds.
                DataTable table = DbHelper.ExecuteDataTable(Global.ConnStr, sql, parameters.Concat(whereParas).ToArray());
                response.data = JsonConvert.SerializeObject(table, new Newtonsoft.Json.JsonConverter[] { new DataTableConverter() });
                response.message = "";
                response.statusCode = StatusCode.ok.ToString();
                response.rowCount = rowCount;
                response.columnCount = table.Columns.Count;
            }
            catch (SqlException err)
            {

                // Callers receive a plain Exception that carries only the SQL error message.
                throw new Exception(err.Message);
            }
            return response;
        }

        /// <summary>
        /// Inserts a note for corpId and reports ok when the scalar after the insert returns an id
        /// of 1 or more.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                FileHelper.WriteFile("新增开始");
                // A missing key throws here, and the catch below turns that into an error
                // response. Unlike Edit, NoteDate is passed on as text.
                int UnitID = Convert.ToInt32(dic["UnitID"]);
                string NoteDate = Convert.ToString(dic["NoteDate"]);
                string NoteTitle = Convert.ToString(dic["NoteTitle"]);
                int NoteChk = Convert.ToInt32(dic["NoteChk"]);
                string NoteAbout = Convert.ToString(dic["NoteAbout"]);

                bool exp = false;
                // Titles over 50 characters or texts over 200 are refused before any database
                // call.
                if (NoteTitle.Length > 50 || NoteAbout.Length > 200)
                {
                    exp = true;
                }

                if (exp)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = StatusCode.error.ToString();
                    return response;
                }

                // One timestamp fills both iDateAdd and iDateMod, so a new note has matching
                // created and modified times.
                DateTime now = DateTime.Now;
                SqlParameter[] parameters = {
                new SqlParameter("@UnitID", UnitID),
                    new SqlParameter("@NoteDate", NoteDate),
                    new SqlParameter("@NoteTitle", NoteTitle),
                    new SqlParameter("@NoteChk", NoteChk),
                    new SqlParameter("@NoteAbout", NoteAbout),
                    new SqlParameter("@iDateAdd", now),
                    new SqlParameter("@iDateMod", now),
                    new SqlParameter("@CorpID", corpId)};
                string sql = @"insert into [SaUnitNote] (UnitID,NoteDate, NoteTitle,NoteChk,NoteAbout,iDateAdd,iDateMod,CorpID)";
                // The trailing select @@identity makes the scalar result the identity value of the
                // inserted row.
                sql += " values (@UnitID,@NoteDate, @NoteTitle,@NoteChk,@NoteAbout,@iDateAdd,@iDateMod,@CorpID) select @@identity";
                int newId = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, parameters);
                FileHelper.WriteFile("新增完成=" + newId);
                if (newId >= 1)
                {
                    response.message = "";
                    response.statusCode = StatusCode.ok.ToString();
                }
                else
                {
                    response.message = "新增失败，没有找到对应数据";
                    response.statusCode = StatusCode.error.ToString();
                }
            }
            catch (Exception err)
            {
                response.message = "新增异常 :  " + err.ToString();
                response.statusCode = StatusCode.error.ToString();
            }
            return response;
        }

        /// <summary>
        /// Updates the date, title, check flag and text of one note. UnitID and iDateAdd are left
        /// unchanged.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                Console.WriteLine("编辑开始:");
                int NoteID = Convert.ToInt32(dic["NoteID"]);
                // NoteDate is converted to DateTime here, so an unparsable date throws and ends up
                // as an error response.
                DateTime NoteDate = Convert.ToDateTime(dic["NoteDate"]);
                string NoteTitle = Convert.ToString(dic["NoteTitle"]);
                int NoteChk = Convert.ToInt32(dic["NoteChk"]);
                string NoteAbout = Convert.ToString(dic["NoteAbout"]);
                Console.WriteLine("编辑:");

                bool exp = false;
                if (NoteTitle.Length > 50 || NoteAbout.Length > 200)
                {
                    exp = true;
                }

                if (exp)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = StatusCode.error.ToString();
                    return response;
                }

                DateTime now = DateTime.Now;
                SqlParameter[] parameters = {
                new SqlParameter("@NoteID", NoteID),
                    new SqlParameter("@NoteDate", NoteDate),
                    new SqlParameter("@NoteTitle", NoteTitle),
                    new SqlParameter("@NoteChk", NoteChk),
                    new SqlParameter("@NoteAbout", NoteAbout),
                    new SqlParameter("@iDateMod", now),
                    new SqlParameter("@CorpID", corpId)};

                // Matching on CorpID as well as NoteID means a note belonging to another corp is
                // not touched; its count stays 0 and an error is reported.
                string sql = @"update [SaUnitNote]  set NoteDate=@NoteDate,NoteTitle=@NoteTitle,NoteChk=@NoteChk,NoteAbout=@NoteAbout,iDateMod=@iDateMod where  NoteID=@NoteID and CorpID=@CorpID ";
                int count = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters);
                FileHelper.WriteFile("更新完成=" + count);
                if (count >= 1)
                {
                    response.message = "";
                    response.statusCode = StatusCode.ok.ToString();
                }
                else
                {
                    response.message = "更新失败，没有找到对应数据";
                    response.statusCode = StatusCode.error.ToString();
                }
            }
            catch (Exception err)
            {
                response.message = "更新异常 :  " + err.ToString();
                response.statusCode = StatusCode.error.ToString();
            }
            return response;
        }

        /// <summary>
        /// Deletes one note by NoteID within corpId.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {

                int NoteID = Convert.ToInt32(dic["NoteID"]);
                SqlParameter[] parameters = new SqlParameter[2];
                parameters[0] = new SqlParameter("@NoteID", NoteID);
                parameters[1] = new SqlParameter("@CorpID", corpId);

                string sql = @"delete  from [SaUnitNote]   where NoteID=@NoteID and CorpID=@CorpID ";
                int excuteRowCount = 0;
                excuteRowCount = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters);
                // Any non-negative count, including 0 when no note matched, is reported as ok.
                if (excuteRowCount >= 0)
                {
                    response.message = "已执行删除操作。";
                    response.statusCode = StatusCode.ok.ToString();
                }
                else
                {
                    response.message = "删除操作错误。";
                    response.statusCode = StatusCode.error.ToString();
                }
            }
            catch (Exception err)
            {
                response.message = "更新异常 :  " + err.ToString();
                response.statusCode = StatusCode.error.ToString();
            }
            return response;
        }

        /// <summary>
        /// Returns all columns of the first matching note within corpId as JSON. When nothing
        /// matches, the serialized table is empty.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {
                // As in Page, this adds the corp filter to the caller's dictionary.
                whereDic["CorpID="] = corpId;
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                // top(1) has no ORDER BY, so if several rows match, the query does not say which
                // one is returned.
                string sql = string.Format("select top(1) * from [SaUnitNote] {0} ", whereText);
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, whereParas);
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = StatusCode.ok.ToString();
            }
            catch (Exception err)
            {
                response.message = err.ToString();
                response.data = "";
                response.statusCode = StatusCode.error.ToString();
            }
            return response;
        }
    }
}
