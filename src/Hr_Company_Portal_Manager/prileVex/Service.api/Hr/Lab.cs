/*
 * Provides the list, single-record, add, edit and delete operations on the HrStaffLab table, and
 * limits every query and change to the caller's company ID. Each method builds parameterized SQL,
 * runs it through DbHelper on Global.ConnStr, and returns a response object whose statusCode is
 * "ok" or "error". Add and Edit follow the same steps: parse the JSON record into a dictionary,
 * reject an over-long LabNum or LabAbout, look for a clashing LabNum under the same tag and
 * company, then write. Page and View have ParshHelper turn their filter dictionaries into a WHERE
 * clause and return the rows serialized as JSON. PcLab and PhoneLab derive from this class and add
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Security.Cryptography;
using System.Data;
using System.Data.SqlClient;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using prileVex.Helper;

namespace prileVex.Hr
{
    /// <summary>
    /// 下属类
    /// </summary>
    abstract class Lab: BaseService
    {
        #region service
        /// <summary>
        /// 分页
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="corpId"></param>
        /// <param name="whereDic"></param>
        /// <param name="orderDic"></param>
        /// <returns></returns>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse pageRespond = new PageResponse();
            try
            {

                // The company filter is written into the caller's own dictionary. It replaces any
                // value the caller had under the same key, and the key is still there after the
                // call returns.
                whereDic["[HrStaffLab].CorpID="] = corpId;
                //生成where条件 ,以and开始

                string where = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string order = ParshHelper.CreateOrderText(orderDic);
                // With no requested order the result falls back to newest first. The fallback text
                // begins with "order by" because the order text is placed inside row_number() over
                // (...) below, and that needs a full ORDER BY clause.
                if (order == string.Empty)
                {
                    order = "order by  [HrStaffLab].iDateAdd DESC";
                }

                #region 获取总数量

                // The count query and the page query use the same where text and parameter array,
                // so rowCount counts exactly the set of rows being paged.
                string sql = string.Format("select count(0)  from  [HrStaffLab]  {0}", where);
                int rowCount = 0;

                // The count SQL text is passed to FileHelper.WriteFile before it runs. The
                // parameter values are not included.
                FileHelper.WriteFile("SQL:" + sql);

                rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, whereParas);
                // When no rows match, the method returns at once with zero counts and status "ok".
                // data is never assigned on this path.
                if (rowCount <= 0)
                {


                    pageRespond.rowCount = 0;
                    pageRespond.columnCount = 0;
                    pageRespond.message = "";
                    pageRespond.statusCode = "ok";
                    return pageRespond;
                }

                #endregion

                //获得开始行索引
                int rowStart = pageSize * (pageIndex - 1) + 1;
                // Rows are numbered from 1, so pageIndex 3 with pageSize 10 gives rows 21 to 30. A
                // pageIndex of 0 would give -9 as the start, so any pageIndex of 0 or below is
                // treated as the first page, rows 1 to pageSize. rowEnd is not capped at rowCount,
                // so a page past the end simply returns fewer rows or none.
                if (pageIndex <= 0)
                {
                    rowStart = 1;
                }
                //获得结束行索引
                int rowEnd = rowStart + pageSize - 1;

                //获得当前页的记录

                SqlParameter[] parameters =
                {
                    new SqlParameter("@RowStart",rowStart),
                    new SqlParameter("@RowEnd",rowEnd)
                };

                // The inner query numbers every filtered row in the chosen order, and the outer
                // query keeps one window of those rows. RowIndex is left out of the outer column
                // list, so the result has only the eight listed columns.
                sql = string.Format("select  LabID,DeptID,HrID,LabTagID,LabNum,LabStart,LabEnd,LabAbout from (select row_number() over ({0}) as RowIndex,HrID , DeptID,LabID,LabTagID,LabNum,LabStart,LabEnd,LabAbout    from [HrStaffLab]   {1}) as t where t.RowIndex between @RowStart and @RowEnd", order, where);
                // The paging parameters come first in one combined array, followed by the filter
                // parameters, so a filter must not generate a parameter named @RowStart or
                // @RowEnd.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, parameters.Concat(whereParas).ToArray());

                //序列化处理: 数据表转换为json，时间格式的转换
                pageRespond.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                pageRespond.message = "";
                pageRespond.statusCode = "ok";
                // rowCount holds the total number of matching rows from the count query, not the
                // number of rows on this page.
                pageRespond.rowCount = rowCount;
                pageRespond.columnCount = dt.Columns.Count;


            }
            catch (SqlException e)
            {
                // Only SqlException is caught here. It is rethrown as a plain Exception that
                // carries only its message, so Page, unlike the other methods, hands failures to
                // the caller instead of returning an "error" response.
                throw new Exception(e.Message);
            }
            return pageRespond;

        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="whereDic"></param>
        /// <param name="corpId"></param>
        /// <returns></returns>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            // View returns the first HrStaffLab row that matches the filters within the company.
            // Its company key has no table prefix and is also written into the caller's
            // dictionary. There is no ORDER BY, so when several rows match, the database decides
            // which one comes back.
            ViewResponse viewRespond = new ViewResponse();
            try
            {
                //生成where条件 ,以and开始 
                whereDic["CorpID="] = corpId;
                string where = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                //生成sql
                string sql = string.Format("select top(1) * from [HrStaffLab] {0} ", where);
                //查询返回data set
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, whereParas);

                //相应反馈给客户端的包
                //序列化处理: 数据表转换为json，时间格式的转换

                viewRespond.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                viewRespond.message = "";
                viewRespond.statusCode = "ok";

            }
            catch (Exception e)
            {
                // Every failure is returned rather than thrown: message holds the full exception
                // text, data is an empty string and statusCode is "error".
                viewRespond.message = e.ToString();
                viewRespond.data = "";
                viewRespond.statusCode = "error";
            }
            return viewRespond;
        }

        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="recordJson"></param>
        /// <param name="corpId"></param>
        /// <returns></returns>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            // The JSON is parsed before the try block, so a parse failure here leaves Add as an
            // exception. A missing key such as LabNum is hit inside the try and comes back as an
            // error response.
            EditResponse editRespond = new EditResponse();
            //JSON串转换为Dictionary<string,object>键值对象
            Dictionary<string, object> data = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                // Convert.ToString turns a null value into an empty string, so a null LabNum or
                // LabAbout passes the length check with length 0. LabTagID is converted to int for
                // the duplicate check, where null becomes 0 and a non-numeric string throws.
                string LabNum = Convert.ToString(data["LabNum"]);
                string LabAbout = Convert.ToString(data["LabAbout"]);
                //查重
                int LabTagId = Convert.ToInt32(data["LabTagID"]);

                object checkResult;

                bool bl = false;
                #region 查询数据长度是否符合要求

                // The limits are 30 characters for LabNum and 200 for LabAbout, measured by
                // String.Length. A 31-character LabNum gets the over-limit message before any
                // database call.
                if (LabNum.Length > 30 || LabAbout.Length > 200)
                {                  
                    bl = true;
                }
               
                if (bl)
                {
                    editRespond.message = "字符超过限制！";
                    editRespond.statusCode = "error";
                    return editRespond;
                }
                #endregion

                SqlParameter[] checkParameters =
                {
                  new SqlParameter("@LabNum",LabNum),
                  new SqlParameter("@LabTagID",LabTagId),
                  new SqlParameter("@CorpID",corpId)
                };
                // A duplicate is the same LabNum within the same company and the same LabTagID.
                // The same number under another tag or in another company is allowed.
                string sql = "select LabID from [HrStaffLab] where LabNum=@LabNum and CorpID=@CorpId and LabTagID=@LabTagID";

                checkResult = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, checkParameters);

                // A positive LabID from the lookup means an existing row already has this
                // combination. Add then returns the duplicate-number message before anything is
                // written.
                if (Convert.ToInt32(checkResult) > 0)
                {
                    editRespond.message = "合同单号重复.";
                    editRespond.statusCode = "error";
                    return editRespond;
                }


                //防止注入
                SqlParameter[] parameters =
                {
                    new SqlParameter("@LabNum",LabNum),
                    new SqlParameter("@LabTagID",data["LabTagID"]),
                    new SqlParameter("@LabStart",data["LabStart"]),
                    new SqlParameter("@LabEnd",data["LabEnd"]),
                    new SqlParameter("@LabAbout",LabAbout),
                    new SqlParameter("@HrID",data["HrID"]),
                    new SqlParameter("@DeptID",data["DeptID"]),
                    new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@iDateAdd",DateTime.Now),
                    new SqlParameter("@iDateMod",DateTime.Now)
                };

                // LabTagID, LabStart, LabEnd, HrID and DeptID are passed as the raw parsed values,
                // so SqlParameter infers their database types from whatever the JSON produced.
                // iDateAdd and iDateMod both get DateTime.Now.
                sql = "insert into [HrStaffLab] (LabTagID,LabNum,LabStart,LabEnd,CorpID,HrID,DeptID,LabAbout,iDateAdd,iDateMod) values(@LabTagID,@LabNum,@LabStart,@LabEnd,@CorpId,@HrID,@DeptID,@LabAbout,@iDateAdd,@iDateMod)";
                int result = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters);
                // Add succeeds when at least one row is affected. Any other count is reported as
                // an add failure with status "error".
                if (result >= 1)
                {
                    editRespond.message = "合同添加成功.";
                    editRespond.statusCode = "ok";
                }
                else
                {
                    editRespond.message = "合同添加失败.";
                    editRespond.statusCode = "error";
                }
            }

            catch (Exception e)
            {
                editRespond.message = e.ToString();
                editRespond.statusCode = "error";
            }
            return editRespond;
        }

        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="recordJson"></param>
        /// <param name="corpId"></param>
        /// <returns></returns>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse editRespond = new EditResponse();
            //JSON串转换为Dictionary<string,object>键值对象
            Dictionary<string, object> data = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                // Edit identifies the target row by LabID, so the record must contain that key. If
                // it is missing, the exception is caught and returned as an error response.
                int id = Convert.ToInt32(data["LabID"]);
                string LabNum = Convert.ToString(data["LabNum"]);
                string LabAbout = Convert.ToString(data["LabAbout"]);

                object checkResult;

                bool bl = false;
                #region 查询数据
                // The same 30 and 200 character limits as Add apply here.
                if (LabNum.Length > 30 || LabAbout.Length > 200)
                {                    
                    bl = true;
                }                
                if (bl)
                {
                    editRespond.message = "字符超过限制！";
                    editRespond.statusCode = "error";
                    return editRespond;
                }

                #endregion

                //检查是否修改合同单号重复

                SqlParameter[] checkParameters =
                {
                  new SqlParameter("@LabNum",LabNum),
                  new SqlParameter("@LabTagID",data["LabTagID"]),
                  new SqlParameter("@LabID",id),
                  new SqlParameter("@CorpID",corpId)
                };
                // This is Add's duplicate check plus LabID!=@LabID. Saving a record with its own
                // unchanged number therefore does not count as a clash. LabTagID is passed here as
                // the raw parsed value, not converted.
                string sql = "select LabID from [HrStaffLab] where LabNum=@LabNum and CorpID=@CorpId and LabTagID=@LabTagID and LabID!=@LabID";

                checkResult = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, checkParameters);

                if (Convert.ToInt32(checkResult) > 0)
                {
                    editRespond.message = "合同单号重复.";
                    editRespond.statusCode = "error";
                    return editRespond;
                }

                SqlParameter[] parameters =
                 {
                    new SqlParameter("@LabID",id),
                    new SqlParameter("@LabNum",LabNum),
                    new SqlParameter("@LabTagID",data["LabTagID"]),
                    new SqlParameter("@LabStart",data["LabStart"]),
                    new SqlParameter("@LabEnd",data["LabEnd"]),
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@LabAbout",LabAbout)
                };

                //防止注入
                sql = "update [HrStaffLab] set LabNum=@LabNum,LabTagID=@LabTagID,LabStart=@LabStart,LabEnd=@LabEnd,iDateMod=@iDateMod,LabAbout=@LabAbout where LabID=@LabID and CorpID=@CorpID";
                // Only LabNum, LabTagID, LabStart, LabEnd, LabAbout and iDateMod are written; HrID
                // and DeptID in the record are ignored. The update matches on both LabID and
                // CorpID, so a LabID that belongs to another company changes no rows and ends in
                // the edit-error response.
                int result = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters);
                if (result >= 1)
                {
                    editRespond.message = "";
                    editRespond.statusCode = "ok";
                }
                else
                {
                    editRespond.message = "编辑出错.";
                    editRespond.statusCode = "error";
                }
            }
            catch (Exception e)
            {
                editRespond.message = e.ToString();
                editRespond.statusCode = "error";
            }
            return editRespond;
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="recordJson"></param>
        /// <param name="corpId"></param>
        /// <returns></returns>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse editRespond = new EditResponse();

            // As in Add and Edit, parsing happens outside the try, so bad JSON throws out of
            // Delete.
            Dictionary<string, object> data = ParshHelper.JObjectToDictionaty(recordJson);

            //防止注入
            try
            {
                SqlParameter[] parameters =
                {
                    new SqlParameter("@LabID",data["LabID"]),
                    new SqlParameter("@CorpID",corpId)
                };

                // Only LabID is taken from the record, and the row must also belong to the
                // caller's company.
                string sql = "delete  from [HrStaffLab]   where LabID=@LabID and CorpID=@CorpID";
                int result = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters);

                // When no row matches, zero rows are affected and an error response is returned
                // rather than an exception.
                if (result >= 1)
                {
                    editRespond.message = "";
                    editRespond.statusCode = "ok";
                }
                else
                {
                    editRespond.message = "删除出错";
                    editRespond.statusCode = "error";
                }
            }
            catch (System.Exception ex)
            {
                editRespond.message = ex.ToString();
                editRespond.statusCode = "error";
            }
            return editRespond;
        }
        #endregion
    }
}
