/*
 * Provides the list, single-record, add, edit and delete operations on the HrStaffLinker table,
 * and limits every query and change to the caller's company ID. Each method builds parameterized
 * SQL, runs it through DbHelper on Global.ConnStr, and returns a response object whose statusCode
 * is "ok" or "error". Add and Edit follow the same steps: parse the JSON record into a dictionary,
 * reject any over-long text field, look for another row with the same LinkerName for the same HrID
 * and company, then write. Page and View have ParshHelper turn their filter dictionaries into a
 * WHERE clause and return the rows serialized as JSON. PcLinker and PhoneLinker derive from this
 * class and add nothing.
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
    abstract class Linker: BaseService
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

                // The company filter goes into the caller's own dictionary. It overrides any value
                // under the same key and is still there after the call.
                whereDic["[HrStaffLinker].CorpID="] = corpId;
                //生成where条件 ,以and开始

                string where = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string order = ParshHelper.CreateOrderText(orderDic);
                // With no requested order, the result falls back to newest iDateAdd first. The
                // text must start with "order by" because it is placed inside row_number() over
                // (...).
                if (order == string.Empty)
                {
                    order = "order by  [HrStaffLinker].iDateAdd DESC";
                }

                #region 获取总数量

                // The count query and the page query share the same where text and parameters, so
                // the total in rowCount matches the set being paged.
                string sql = string.Format("select count(0)  from  [HrStaffLinker]  {0}", where);
                int rowCount = 0;

                // The count SQL text, without its parameter values, is passed to
                // FileHelper.WriteFile.
                FileHelper.WriteFile("SQL:" + sql);

                rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, whereParas);
                // When nothing matches, the method returns status "ok" with zero counts and never
                // assigns data.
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
                // For pageIndex 2 and pageSize 20 the window is rows 21 to 40. A pageIndex of 0 or
                // below would start at or before row 0, so it is treated as page 1. rowEnd is not
                // capped, so a page past the end just returns fewer rows.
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

                // The inner query numbers the filtered rows in the chosen order, and the outer
                // query returns one window of them. RowIndex is dropped from the outer select, so
                // the result has the eleven listed columns.
                sql = string.Format("select  LinkerID,DeptID,HrID,LinkerName,LinkerSex,LinkerRelat,LinkerTel,LinkerMobile,LinkerQQ,LinkerEmail,LinkerAddress from (select row_number() over ({0}) as RowIndex,LinkerID,HrID, DeptID,LinkerName,LinkerSex,LinkerRelat,LinkerTel,LinkerMobile,LinkerQQ,LinkerEmail, LinkerAddress  from [HrStaffLinker] {1}) as t where t.RowIndex between @RowStart and @RowEnd", order, where);

                // @RowStart and @RowEnd are placed before the filter parameters in one array, so
                // filter parameter names must not reuse those two names.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, parameters.Concat(whereParas).ToArray());

                //序列化处理: 数据表转换为json，时间格式的转换
                pageRespond.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                pageRespond.message = "";
                pageRespond.statusCode = "ok";
                // rowCount is the total number of matches across all pages, not the number of rows
                // on this page.
                pageRespond.rowCount = rowCount;
                pageRespond.columnCount = dt.Columns.Count;


            }
            catch (SqlException e)
            {
                // Only SqlException is caught, and it is rethrown as a plain Exception carrying
                // its message. Page therefore passes failures to its caller instead of returning
                // an "error" response.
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
            // View returns the first matching HrStaffLinker row within the company. There is no
            // ORDER BY, so when several rows match, the database decides which one comes back. Its
            // company key has no table prefix and is written into the caller's dictionary.
            ViewResponse viewRespond = new ViewResponse();
            try
            {
                //生成where条件 ,以and开始 
                whereDic["CorpID="] = corpId;
                string where = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                //生成sql
                string sql = string.Format("select top(1) * from [HrStaffLinker] {0} ", where);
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
                // Every failure is returned in the response: message holds the full exception
                // text, data is set to an empty string and statusCode to "error".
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
            // Parsing runs before the try, so bad JSON throws out of Add. A missing key inside the
            // try comes back as an error response instead.
            EditResponse editRespond = new EditResponse();
            //JSON串转换为Dictionary<string,object>键值对象
            Dictionary<string, object> data = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                //查重
                string linkerName = Convert.ToString(data["LinkerName"]);
                object checkResult;

                // Convert.ToString turns null into an empty string, so null text fields pass the
                // length checks as length 0.
                string LinkerRelat = Convert.ToString(data["LinkerRelat"]);
                string LinkerTel = Convert.ToString(data["LinkerTel"]);
                string LinkerMobile =Convert.ToString(data["LinkerMobile"]);
                string LinkerQQ = Convert.ToString(data["LinkerQQ"]);
                string LinkerEmail = Convert.ToString(data["LinkerEmail"]);
                string LinkerAdress = Convert.ToString(data["LinkerAddress"]);
                // Despite its name, LinkerID holds the record's HrID, the staff ID the contact
                // belongs to. It is bound as @HrID in both the check and the insert. A null HrID
                // converts to 0.
                int LinkerID = Convert.ToInt32(data["HrID"]);
               
                bool bl = false;
                #region 查询数据长度是否符合要求

                // LinkerRelat may be at most 20 characters. The name, phone, mobile, QQ, email and
                // address fields may each be at most 50. A 21-character relation, for example,
                // gets the over-limit message before any database call.
                if (LinkerRelat.Length > 20 || linkerName.Length > 50 || LinkerTel.Length > 50 || LinkerMobile.Length > 50 || LinkerQQ.Length > 50 || LinkerEmail.Length > 50 || LinkerAdress.Length>50)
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
                  new SqlParameter("@LinkerName",linkerName),
                  new SqlParameter("@HrID",LinkerID),
                  new SqlParameter("@CorpID",corpId)
                };
                // A duplicate is the same LinkerName for the same HrID in the same company. The
                // same name under a different staff member is allowed.
                string sql = "select LinkerID from [HrStaffLinker] where LinkerName=@LinkerName and CorpID=@CorpId and HrID=@HrID";

                checkResult = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, checkParameters);

                // A positive LinkerID from the lookup means such a contact already exists, and Add
                // returns the duplicate-name message without inserting.
                if (Convert.ToInt32(checkResult) > 0)
                {
                    editRespond.message = "联系人姓名重复.";
                    editRespond.statusCode = "error";
                    return editRespond;
                }


                //防止注入
                SqlParameter[] parameters =
                {
                    new SqlParameter("@LinkerName",linkerName),
                    new SqlParameter("@LinkerRelat",LinkerRelat),
                    new SqlParameter("@LinkerSex",data["LinkerSex"]),
                    new SqlParameter("@LinkerTel",LinkerTel),
                    new SqlParameter("@LinkerMobile",LinkerMobile),
                    new SqlParameter("@LinkerQQ",LinkerQQ),
                    new SqlParameter("@LinkerEmail",LinkerEmail),
                    new SqlParameter("@LinkerAddress",LinkerAdress),
                    new SqlParameter("@HrID",LinkerID),
                    new SqlParameter("@DeptID",data["DeptID"]),
                    new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@iDateAdd",DateTime.Now),
                    new SqlParameter("@iDateMod",DateTime.Now)
                };

                // LinkerSex and DeptID are passed as raw parsed values, so SqlParameter infers
                // their types from the JSON. iDateAdd and iDateMod both get DateTime.Now.
                sql = "insert into [HrStaffLinker] (LinkerName,LinkerRelat,LinkerSex,LinkerTel,LinkerMobile,LinkerQQ,LinkerEmail,LinkerAddress,CorpID,HrID,DeptID,iDateAdd,iDateMod) values(@LinkerName,@LinkerRelat,@LinkerSex,@LinkerTel,@LinkerMobile,@LinkerQQ,@LinkerEmail,@LinkerAddress,@CorpID,@HrID,@DeptID,@iDateAdd,@iDateMod)";
                int result = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters);
                // Add succeeds when at least one row is inserted. Any other count returns the
                // add-failure message with status "error".
                if (result >= 1)
                {
                    editRespond.message = "新增联系人完成.";
                    editRespond.statusCode = "ok";
                }
                else
                {
                    editRespond.message = "新增联系人失败.";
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
                // id is the contact's own key and picks the row to update. A missing LinkerID key
                // throws and is returned as an error response.
                int id = Convert.ToInt32(data["LinkerID"]);
                string linkerName = Convert.ToString(data["LinkerName"]);
                string LinkerRelat = Convert.ToString(data["LinkerRelat"]);
                string LinkerTel = Convert.ToString(data["LinkerTel"]);
                string LinkerMobile = Convert.ToString(data["LinkerMobile"]);
                string LinkerQQ = Convert.ToString(data["LinkerQQ"]);
                string LinkerEmail = Convert.ToString(data["LinkerEmail"]);
                string LinkerAdress = Convert.ToString(data["LinkerAddress"]);
                // As in Add, LinkerID here is the record's HrID. It is used only in the duplicate
                // check, because the update below does not change HrID.
                int LinkerID = Convert.ToInt32(data["HrID"]);

                bool bl = false;
                #region 查询数据
                // The length limits are the same as in Add.
                if (LinkerRelat.Length > 20 || linkerName.Length > 50 || LinkerTel.Length > 50 || LinkerMobile.Length > 50 || LinkerQQ.Length > 50 || LinkerEmail.Length > 50 || LinkerAdress.Length > 50)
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


                //检查联系人姓名是否重复
                SqlParameter[] checkParameters =
                {
                  new SqlParameter("@LinkerName",linkerName),
                  new SqlParameter("@LinkerID",id),
                  new SqlParameter("@HrID",LinkerID),
                  new SqlParameter("@CorpID",corpId)
                };
                // This is Add's duplicate check plus LinkerID!=@LinkerID, so keeping a contact's
                // own name is not treated as a clash.
                string sql = "select LinkerID from [HrStaffLinker] where LinkerName=@LinkerName and CorpID=@CorpId and HrID=@HrID and LinkerID!=@LinkerID";

                object checkResult = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, checkParameters);
                // The duplicate-check result is passed to FileHelper.WriteFile before it is
                // tested.
                FileHelper.WriteFile("重复:" + checkResult);

                if (Convert.ToInt32(checkResult) > 0)
                {
                    editRespond.message = "联系人姓名重复.";
                    editRespond.statusCode = "error";
                    return editRespond;
                }

                 SqlParameter[] parameters =
                {
                    new SqlParameter("@LinkerID",id),
                    new SqlParameter("@LinkerName",linkerName),
                    new SqlParameter("@LinkerRelat",LinkerRelat),
                    new SqlParameter("@LinkerSex",data["LinkerSex"]),
                    new SqlParameter("@LinkerTel",LinkerTel),
                    new SqlParameter("@LinkerMobile",LinkerMobile),
                    new SqlParameter("@LinkerQQ",LinkerQQ),
                    new SqlParameter("@LinkerEmail",LinkerEmail),
                    new SqlParameter("@LinkerAddress",LinkerAdress),
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID",corpId)
                };

                //防止注入
                sql = "update [HrStaffLinker] set LinkerName=@LinkerName,LinkerRelat=@LinkerRelat,LinkerSex=@LinkerSex,LinkerTel=@LinkerTel,LinkerMobile=@LinkerMobile,LinkerQQ=@LinkerQQ,LinkerEmail=@LinkerEmail,LinkerAddress=@LinkerAddress,iDateMod=@iDateMod where LinkerID=@LinkerId and CorpID=@CorpID";
                // Only the name, relation, sex, phone, mobile, QQ, email, address and iDateMod are
                // written; HrID and DeptID stay as they were. Matching on LinkerID and CorpID
                // means a contact from another company changes zero rows and ends in the
                // edit-failure message.
                int result = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters);
                if (result >= 1)
                {
                    editRespond.message = "";
                    editRespond.statusCode = "ok";
                }
                else
                {
                    editRespond.message = "编辑失败.";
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

            // Parsing happens outside the try, so malformed JSON throws out of Delete rather than
            // producing an error response.
            Dictionary<string, object> data = ParshHelper.JObjectToDictionaty(recordJson);

            //防止注入
            try
            {
                SqlParameter[] parameters =
                {
                    new SqlParameter("@LinkerID",data["LinkerID"]),
                    new SqlParameter("@CorpID",corpId)
                };

                // Only LinkerID is read from the record, and the row must belong to the caller's
                // company.
                string sql = "delete  from [HrStaffLinker]   where LinkerID=@LinkerID and CorpID=@CorpID";
                int result = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters);

                // A LinkerID with no matching row in this company deletes nothing and returns an
                // error response, not an exception.
                if (result >= 1)
                {
                    editRespond.message = "";
                    editRespond.statusCode = "ok";
                }
                else
                {
                    editRespond.message = "出错";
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
