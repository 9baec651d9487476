/*
 * Handles paging, single-row lookup, insert, update and delete of linker rows in the PuUnitLinker
 * table for the PC client, each scoped to the corpId passed in. Every method turns its input (a
 * where/order dictionary or a JSON record) into parameterized SQL through ParshHelper and runs it
 * through DbHelper against Global.ConnStr. It then fills a response object whose statusCode is
 * "ok" or "error". Add and Edit check field lengths before touching the database, and every update
 * and delete matches on CorpID as well as LinkerID.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace prileVex.Pu
{
    /// <summary>
    /// Holds no fields, so each override works only from its arguments.
    /// </summary>
    class PcUnitLinker:UnitLinker
    {
        /// <summary>
        /// 分页获取数据 
        /// 约定查询字段的顺序：UnitID,LinkerName,LinkerSex,LinkerJob,LinkerTel,LinkerMobile,LinkerFax,LinkerEmail,LinkerQQ,LinkerAbout
        /// </summary>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">记录数量</param>
        /// <param name="whereDic">查询条件字典</param>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic,Dictionary<string,object> orderDic)
        {
            PageResponse r = new PageResponse();

            // Adds or replaces the CorpID entry in the caller's own dictionary, so the caller sees
            // the change, and both queries below are built from that same condition.
            whereDic["CorpID="] = corpId;

            // The WHERE text and its parameters are built once and used by both the count query
            // and the page query.
            string whereStr = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderStr = ParshHelper.CreateOrderText(orderDic);

            //没有传入排序字段时，按默认顺序
            if (orderStr == string.Empty)
            {
                // The order text goes inside ROW_NUMBER() OVER (...) below, so whatever
                // CreateOrderText returns must be a full ORDER BY clause like this default, which
                // puts the most recently added rows first.
                orderStr = "order by  iDateAdd DESC";
            }

            //先构造 计算结果集的SQL
            string strSql = string.Format("select count(0)  from [PuUnitLinker] {0}", whereStr);

            int rowCount = 0;

            // Logs only the statement text, not the parameter values.
            FileHelper.WriteFile("SQL:" + strSql);

                // The total is counted first so an empty result can return early, and it is sent
                // back as rowCount next to the page.
                rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, whereParas);

           
            //没有结果，直接返回
            if (rowCount <= 0)
            {
                // An empty result reports 11 columns, the width of the page select list below, and
                // leaves data unset.
                r.rowCount = 0;
                r.columnCount = 11;
                r.message = "";
                r.statusCode = "ok";
                return r;

            }

            //计算结果集范围
            int rowStart = (pageSize * (pageIndex - 1)) + 1; ;
            // Row numbers are 1-based and the range is inclusive, so pageIndex 3 with pageSize 20
            // gives rows 41 to 60. A pageIndex of 0 or less falls back to rows 1 to pageSize.
            if (pageIndex <= 0) rowStart = 1;
            int rowEnd = rowStart + pageSize - 1;

            System.Data.SqlClient.SqlParameter[] arPara = new System.Data.SqlClient.SqlParameter[2];
            arPara[0] = new System.Data.SqlClient.SqlParameter("@RowStart", rowStart);
            arPara[1] = new System.Data.SqlClient.SqlParameter("@RowEnd", rowEnd);

            //准备查询语句，约定查询字段的顺序：UnitID,LinkerName,LinkerSex,LinkerJob,LinkerTel,LinkerMobile,LinkerFax,LinkerEmail,LinkerQQ,LinkerAbout
            strSql = string.Format("select UnitID,LinkerName,LinkerSex,LinkerJob,LinkerTel,LinkerMobile,LinkerFax,LinkerEmail,LinkerQQ,LinkerAbout,LinkerID from (select row_number() over ({0}) as row_num,* from [PuUnitLinker] {1}  ) t where row_num  between @RowStart and  @RowEnd", orderStr, whereStr);
            // The outer select lists eleven columns in a fixed order ending with LinkerID, so
            // clients can read them by position. A page past the last row returns an empty table
            // while rowCount still holds the full total.
            try
            {
                // The row-range parameters and the WHERE parameters are joined into one array
                // because both appear in this single statement.
                DataTable table = DbHelper.ExecuteDataTable(Global.ConnStr, strSql, arPara.Concat(whereParas).ToArray());

                r.data = JsonConvert.SerializeObject(table, new DataTableConverter());

                r.message = "";

                r.statusCode = "ok";
                r.rowCount = rowCount;
                // Taken from the returned table, so it is 11 for the select above.
                r.columnCount = table.Columns.Count;
            }
            catch (SqlException e)
            {
                // Only SqlException is caught, and it is rethrown as a plain Exception carrying
                // just the message, so the original type and stack trace are lost. The count query
                // above runs outside this try.
                throw new Exception(e.Message);
            }

            return r;
        }

        /// <summary>
        /// 插入记录。
        /// </summary>
        /// <param name="recordJson">要插入的记录的json格式</param>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse r = new EditResponse();
            // Runs before the try block, so anything thrown while parsing reaches the caller
            // instead of becoming an error response.
            Dictionary<string, object> rowDic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                // An absent key throws from the dictionary indexer, and so does a value that will
                // not convert; both become an error response in the catch below. A key present
                // with a null value becomes 0, false or an empty string through Convert.
                int UnitID = Convert.ToInt32(rowDic["UnitID"]);
                string LinkerName = Convert.ToString(rowDic["LinkerName"]);
                bool LinkerSex = Convert.ToBoolean(rowDic["LinkerSex"]);
                string LinkerJob = Convert.ToString(rowDic["LinkerJob"]);
                string LinkerTel = Convert.ToString(rowDic["LinkerTel"]);
                string LinkerMobile = Convert.ToString(rowDic["LinkerMobile"]);
                string LinkerFax = Convert.ToString(rowDic["LinkerFax"]);
                string LinkerEmail = Convert.ToString(rowDic["LinkerEmail"]);
                string LinkerQQ = Convert.ToString(rowDic["LinkerQQ"]);
                string LinkerAbout = Convert.ToString(rowDic["LinkerAbout"]);

                bool hasError = false;
                // Limits are in characters: 50 for name, job and email, 30 for tel, mobile, fax
                // and QQ, and 200 for about. For example, a 51-character LinkerName stops here and
                // nothing is written.
                if (LinkerName.Length > 50 || LinkerJob.Length > 50 || LinkerTel.Length > 30 || LinkerMobile.Length > 30 || LinkerFax.Length > 30 || LinkerEmail.Length > 50 || LinkerQQ.Length > 30 || LinkerAbout.Length > 200)
                {
                    hasError = true;
                }
                if (hasError)
                {
                    r.message = "字符超过限制！";
                    r.statusCode = "error";
                    return r;
                }
                // Both dates take the same server local time, so a new row starts with equal added
                // and modified dates.
                DateTime iDateAdd = DateTime.Now;
                DateTime iDateMod = iDateAdd;

                System.Data.SqlClient.SqlParameter[] arPara = new System.Data.SqlClient.SqlParameter[]
                {
                    new System.Data.SqlClient.SqlParameter("@UnitID",UnitID),
                    new System.Data.SqlClient.SqlParameter("@LinkerName",LinkerName),
                    new System.Data.SqlClient.SqlParameter("@LinkerSex",LinkerSex),
                    new System.Data.SqlClient.SqlParameter("@LinkerJob",LinkerJob),
                    new System.Data.SqlClient.SqlParameter("@LinkerTel",LinkerTel),
                    new System.Data.SqlClient.SqlParameter("@LinkerMobile",LinkerMobile),
                    new System.Data.SqlClient.SqlParameter("@LinkerFax",LinkerFax),
                    new System.Data.SqlClient.SqlParameter("@LinkerEmail",LinkerEmail),
                    new System.Data.SqlClient.SqlParameter("@LinkerQQ",LinkerQQ),
                    new System.Data.SqlClient.SqlParameter("@LinkerAbout",LinkerAbout),
                    new System.Data.SqlClient.SqlParameter("@iDateAdd",iDateAdd),
                    new System.Data.SqlClient.SqlParameter("@iDateMod",iDateMod),
                    new System.Data.SqlClient.SqlParameter("@CorpID",corpId)


                };

                string strSql = "insert into [PuUnitLinker] (UnitID,LinkerName,LinkerSex,LinkerJob,LinkerTel,LinkerMobile,LinkerFax,LinkerEmail,LinkerQQ,LinkerAbout,iDateAdd,iDateMod, CorpID)";
 strSql += " values (@UnitID,@LinkerName,@LinkerSex,@LinkerJob,@LinkerTel,@LinkerMobile,@LinkerFax,@LinkerEmail,@LinkerQQ,@LinkerAbout,@iDateAdd,@iDateMod, @CorpID)";

                // The affected row count, which is 1 for a successful single-row insert.
                int row = DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, arPara);

                if (row >= 1)
                {
                    r.message = "";
                    r.statusCode = "ok";
                }
                else
                {
                    r.message = "新增失败，没有找到对应数据";
                    r.statusCode = "error";
                }

            }
            catch (Exception e)
            {
                // The message carries the exception's full ToString text, stack trace included.
                r.message = "新增异常 :  " + e.ToString();
                r.statusCode = "error";
            }
            return r;
        }


        /// <summary>
        /// 修改记录。
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse r = new EditResponse();
            Dictionary<string, object> rowDic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                // Every field except iDateAdd is overwritten from the record, so a client must
                // send all of them, not just the ones that changed.
                int LinkerID = Convert.ToInt32(rowDic["LinkerID"]);
                int UnitID = Convert.ToInt32(rowDic["UnitID"]);
                string LinkerName = Convert.ToString(rowDic["LinkerName"]);
                bool LinkerSex = Convert.ToBoolean(rowDic["LinkerSex"]);
                string LinkerJob = Convert.ToString(rowDic["LinkerJob"]);
                string LinkerTel = Convert.ToString(rowDic["LinkerTel"]);
                string LinkerMobile = Convert.ToString(rowDic["LinkerMobile"]);
                string LinkerFax = Convert.ToString(rowDic["LinkerFax"]);
                string LinkerEmail = Convert.ToString(rowDic["LinkerEmail"]);
                string LinkerQQ = Convert.ToString(rowDic["LinkerQQ"]);
                string LinkerAbout = Convert.ToString(rowDic["LinkerAbout"]);
                bool hasError = false;
                // The same length limits as Add apply, and a failure returns before any update
                // runs.
                if (LinkerName.Length > 50 || LinkerJob.Length > 50 || LinkerTel.Length > 30 || LinkerMobile.Length > 30 || LinkerFax.Length > 30 || LinkerEmail.Length > 50 || LinkerQQ.Length > 30 || LinkerAbout.Length > 200)
                {
                    hasError = true;
                }
                if (hasError)
                {
                    r.message = "字符超过限制！";
                    r.statusCode = "error";
                    return r;
                }
                // Only the modified date is refreshed, and iDateAdd keeps its insert value.
                DateTime iDateMod = DateTime.Now;


                System.Data.SqlClient.SqlParameter[] arPara = new System.Data.SqlClient.SqlParameter[]
                {
                  new System.Data.SqlClient.SqlParameter("@LinkerID",LinkerID),
                  new System.Data.SqlClient.SqlParameter("@UnitID",UnitID),
                  new System.Data.SqlClient.SqlParameter("@LinkerName",LinkerName),
                  new System.Data.SqlClient.SqlParameter("@LinkerSex",LinkerSex),
                  new System.Data.SqlClient.SqlParameter("@LinkerJob",LinkerJob),
                  new System.Data.SqlClient.SqlParameter("@LinkerTel",LinkerTel),
                  new System.Data.SqlClient.SqlParameter("@LinkerMobile",LinkerMobile),
                  new System.Data.SqlClient.SqlParameter("@LinkerFax",LinkerFax),
                  new System.Data.SqlClient.SqlParameter("@LinkerEmail",LinkerEmail),
                  new System.Data.SqlClient.SqlParameter("@LinkerQQ",LinkerQQ),
                  new System.Data.SqlClient.SqlParameter("@LinkerAbout",LinkerAbout),
                  new System.Data.SqlClient.SqlParameter("@iDateMod",iDateMod),
                  new System.Data.SqlClient.SqlParameter("@CorpID",corpId),
                };

                // Because the match is on CorpID as well as LinkerID, a LinkerID that belongs to
                // another corp updates nothing and is reported below as not found.
                string strSql = @"update [PuUnitLinker]  set UnitID=@UnitID,LinkerName=@LinkerName,LinkerSex=@LinkerSex,LinkerJob=@LinkerJob, LinkerTel=@LinkerTel,LinkerMobile=@LinkerMobile,LinkerFax=@LinkerFax,LinkerEmail=@LinkerEmail,LinkerQQ=@LinkerQQ,LinkerAbout=@LinkerAbout,iDateMod=@iDateMod where  LinkerID=@LinkerID and CorpID=@CorpID ";

                int row = DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, arPara);


                if (row >= 1)
                {
                    r.message = "";
                    r.statusCode = "ok";
                }
                else
                {
                    r.message = "更新失败，没有找到对应数据";
                    r.statusCode = "error";
                }

            }
            catch (Exception e)
            {
                r.message = "更新异常 :  " + e.ToString();
                r.statusCode = "error";
            }
            return r;
        }

        /// <summary>
        /// 删除记录。
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse r = new EditResponse();
            Dictionary<string, object> rowDic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                // Only LinkerID is read from the record, and every other field is ignored.
                int LinkerID = Convert.ToInt32(rowDic["LinkerID"]);

                System.Data.SqlClient.SqlParameter[] arPara = new System.Data.SqlClient.SqlParameter[2];
                arPara[0] = new System.Data.SqlClient.SqlParameter("@LinkerID", LinkerID);
                arPara[1] = new System.Data.SqlClient.SqlParameter("@CorpID", corpId);


                string strSql = @"delete  from [PuUnitLinker]   where LinkerID=@LinkerID and CorpID=@CorpID ";

                int row = DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, arPara);
                // Any non-negative count takes this branch, so a delete that matches no row still
                // reports ok.
                if (row >= 0)
                {
                    r.message = "已执行删除操作。";
                    r.statusCode = "ok";
                }
                else
                {
                    r.message = "删除操作错误。";
                    r.statusCode = "error";
                }

            }
            catch (Exception e)
            {
                r.message = "更新异常 :  " + e.ToString();
                r.statusCode = "error";
            }
            return r;
        }


        /// <param name="whereDic">查询条件字典</param>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse vr = new ViewResponse();
            try
            {

                // Writes the same CorpID entry into the caller's dictionary that Page does.
                whereDic["CorpID="] = corpId;


                string whereStr = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                // TOP(1) without ORDER BY returns one matching row, but which one is not fixed
                // when several match. Unlike Page, it returns every column of the table.
                string strSql = string.Format(@"select top(1) * from [PuUnitLinker] {0} ", whereStr);

                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, strSql, whereParas);
                // No match still gives ok, with data holding an empty serialized table.
                vr.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                vr.message = "";
                vr.statusCode = "ok";
            }
            catch (Exception e)
            {
                // data is set to an empty string so it is never left unset, and message holds the
                // full exception text.
                vr.message = e.ToString();
                vr.data = "";
                vr.statusCode = "error";
            }
            return vr;
        }


    }
}
