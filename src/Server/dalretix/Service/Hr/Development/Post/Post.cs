/*
 * Serves staff post records kept in HrStaffPost, and every statement is limited to one company by
 * corpId. Page joins each record to its HrStaff row, counts the matches, then returns one numbered
 * window of rows; View returns the first matching record. Add, Edit and Delete take a JSON record,
 * check text lengths where they write text, and report the outcome as EditResponse status and
 * message strings. When asked, Add also copies the new department and duty onto the staff row,
 * then marks HrStaff as changed in synModule and updates the company's sync state, in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using prileVex.Helper;

namespace prileVex.Hr
{
    abstract class Post:BaseService
    {
        /// <summary>
        /// Runs two queries built from the same where and order text, first a count over the
        /// HrStaffPost/HrStaff join and then a row_number window over that join, so rowCount and
        /// the returned page agree. whereDic is changed in place, so the caller's dictionary keeps
        /// the CorpID and HrID entries added here.
        /// </summary>
        protected override Helper.PageResponse Page(int pageIndex,int pageSize, int corpId, Dictionary < string, object> whereDic, Dictionary<string, object> orderDic)
        {

            PageResponse pageResponse = new PageResponse();
            try
            {
             
                // The indexer replaces any value the caller put under this key, so the count and
                // the page stay inside the given company.
                whereDic["[HrStaffPost].CorpID="] = corpId;
                // The HrID entry is added only when the caller has not set that key, because
                // Dictionary.Add throws on a duplicate key; its value is the text
                // "[HrStaffPost].HrID".
                if (whereDic.Keys.Contains("[HrStaff].HrID=") == false)
                {
                    whereDic.Add("[HrStaff].HrID=", "[HrStaffPost].HrID");
                }
                string where = ParshHelper.CreateWhereText(whereDic);
                string order = ParshHelper.CreateOrderText(orderDic);
                // row_number() over (...) needs an order clause, so with no caller ordering the
                // newest records by iDateAdd come first.
                if (order == string.Empty)
                {
                    order = "order by [HrStaffPost].iDateAdd DESC";
                }
                string sqlText = string.Format("select count(0)  from  [HrStaffPost] inner join [HrStaff] on [HrStaffPost].HrID=[HrStaff].HrID  {0}", where);
                //行数 
                int rowCount = 0;

                rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlText);

                // With no matching rows the method returns at once with status ok and data left
                // unset, and the page query is never built.
                if (rowCount <= 0)//没有数据
                {
                    pageResponse.rowCount = 0;
                    pageResponse.columnCount = 0;
                    pageResponse.message = "";
                    pageResponse.statusCode = "ok";
                    return pageResponse;
                }
                //取页面
                int rowStart = pageSize * (pageIndex - 1) + 1;
                // Rows are numbered from 1: pageIndex 3 with pageSize 20 gives rowStart 41 and
                // rowEnd 60. A pageIndex of 0 or below is treated as page 1, which gives rows 1 to
                // 20.
                if (pageIndex <= 0)
                {
                    rowStart = 1;
                }
                // rowEnd is inclusive because the query filters with BETWEEN, so each window
                // covers pageSize row numbers.
                int rowEnd = rowStart + pageSize - 1;
                SqlParameter[] sqlParameters = new SqlParameter[2];
                sqlParameters[0] = new SqlParameter("@RowStart", rowStart);
                sqlParameters[1] = new SqlParameter("@RowEnd", rowEnd);

                // The inner query numbers every joined row in the chosen order and the outer one
                // keeps only the window. DeptID and HrDuty exist in both tables, so the staff
                // values keep those names and the post values come out as PostDeptID and PostDuty.
                sqlText =string.Format("select  DeptID,HrID,HrDuty,PostDeptID,PostDuty, PostDate,PostAbout ,PostID from (select row_number() over ({0}) as RowIndex,[HrStaff].HrID as HrID,[HrStaff].DeptID as DeptID,[HrStaff].HrDuty as HrDuty,[HrStaffPost].DeptID as PostDeptID,[HrStaffPost].HrDuty as PostDuty, PostDate,PostAbout ,[HrStaffPost].PostID as PostID  from [HrStaffPost] inner join [HrStaff] on [HrStaffPost].HrID=[HrStaff].HrID   {1}) as t where t.RowIndex between @RowStart and @RowEnd", order, where);
                FileHelper.WriteFile("orderText:" + order + " whereText:" + where);
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sqlText, sqlParameters);
                // Newtonsoft's DataTableConverter writes the table as a JSON array with one object
                // per row, keyed by column name.
                pageResponse.data = JsonConvert.SerializeObject(dt, new Newtonsoft.Json.JsonConverter[] { new DataTableConverter() });
                pageResponse.rowCount = rowCount;
                pageResponse.columnCount = dt.Columns.Count;
                pageResponse.message = "";
                pageResponse.statusCode = "ok";

            }
            catch (SqlException e)
            {
                // A SqlException is rethrown as a plain Exception that carries only its message,
                // so Page callers must catch it. The response object is not returned on this path,
                // and other exception types pass through unchanged.
                pageResponse.message = e.ToString();
                throw new Exception( e.Message);
            }


            return pageResponse ;

         
        }
        /// <summary>
        /// Looks up at most one HrStaffPost record within the company. Any failure, including a
        /// null whereDic, becomes statusCode error with the exception text and empty data instead
        /// of a throw.
        /// </summary>
        protected override Helper.ViewResponse View(Dictionary < string, object> whereDic, int corpId)
        {
            ViewResponse viewResponse = new ViewResponse();
            try
            {
                whereDic["CorpID="] = corpId;
                string where = ParshHelper.CreateWhereText(whereDic);

                string sqlText = string.Format("select top(1) * from [HrStaffPost] {0} ", where);
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sqlText);
                viewResponse.data = JsonConvert.SerializeObject(dt, new Newtonsoft.Json.JsonConverter[] { new DataTableConverter() });


                viewResponse.message = "";
                viewResponse.statusCode = "ok";
            }
            catch (Exception e)
            {
                viewResponse.message = e.ToString();
                viewResponse.data = "";
                viewResponse.statusCode = "error";
            }

            return viewResponse;
        }
        /// <summary>
        /// recordJson is parsed before the try, so a parse failure reaches the caller. After that,
        /// a missing key throws KeyNotFoundException and a value Convert cannot handle also throws;
        /// both are turned into an error response.
        /// </summary>
        protected override  Helper.EditResponse Add(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            Dictionary<string, object> recordDictionary = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {

                string postDuty = Convert.ToString(recordDictionary["PostDuty"]);
                int postDeptId = Convert.ToInt32(recordDictionary["PostDeptID"]);
                int hrId = Convert.ToInt32(recordDictionary["HrID"]);
                DateTime postDate = Convert.ToDateTime(recordDictionary["PostDate"]);
                bool isUpdateHr = Convert.ToBoolean(recordDictionary["IsUpdateHr"]);
                string postAbout = Convert.ToString(recordDictionary["PostAbout"]);
                Console.WriteLine("新增开始 ");

                bool isInvalidString = false;
                // PostDuty may be up to 50 characters and PostAbout up to 200, and a longer value
                // returns an error before any database call. Convert.ToString turns a null value
                // into an empty string, so a null field passes this check.
                if (postDuty.Length>50 ||postAbout.Length>200)
                {
                    isInvalidString = true;
                }
                if (isInvalidString )
                {
                    editResponse.message = "字符超过限制！";
                    editResponse.statusCode = "error";
                    return editResponse;
                }


                //sql语句执行插入
                SqlParameter[] sqlParameters = new SqlParameter[8];
                sqlParameters[0] = new SqlParameter("@DeptID", postDeptId);
                // .Date drops the time of day, so only the calendar day is stored.
                sqlParameters[1] = new SqlParameter("@PostDate", (postDate.Date));
                sqlParameters[2] = new SqlParameter("@HrDuty", postDuty);
                sqlParameters[3] = new SqlParameter("@PostAbout", postAbout);
                sqlParameters[4] = new SqlParameter("@HrID", hrId);
                sqlParameters[5] = new SqlParameter("@iDateAdd", DateTime.Now);
                sqlParameters[6] = new SqlParameter("@iDateMod", DateTime.Now);
                sqlParameters[7] = new SqlParameter("@CorpID", corpId);


                string sqlText = @"insert into [HrStaffPost] (DeptID,PostDate,HrDuty,PostAbout,HrID,CorpID,iDateAdd,iDateMod) values(@DeptID,@PostDate,@HrDuty,@PostAbout,@HrID,@CorpID,@iDateAdd,@iDateMod)";
                // The HrStaff follow-up runs only when the insert affected at least one row. Each
                // statement is its own DbHelper call, so if a later one throws, the catch reports
                // error even though the insert has already executed.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, sqlText, sqlParameters) >= 1)
                {
                    // IsUpdateHr makes the posted department and duty the staff member's current
                    // ones on HrStaff.
                    if (isUpdateHr)
                    {
                        //修改HrStaff表
                        SqlParameter[] parameters = new SqlParameter[5];
                        parameters[0] = new SqlParameter("@DeptID", postDeptId);
                        parameters[1] = new SqlParameter("@HrID", hrId);
                        parameters[2] = new SqlParameter("@HrDuty", postDuty);
                        parameters[3] = new SqlParameter("@corpId", corpId);
                        parameters[4] = new SqlParameter("@iDateMod", DateTime.Now);
                        sqlText = string.Format("update HrStaff set HrDuty=@HrDuty,DeptID=@DeptID,iDateMod=@iDateMod where HrID=@HrID and CorpID=@CorpID");


                        DbHelper.ExecuteNonQuery(Global.ConnStr, sqlText, parameters);

                        //更新synModule ServerTime时间戳
                        SqlParameter[] parameters1 = new SqlParameter[1];
                        parameters1[0] = new SqlParameter("@CorpID", corpId);
                        sqlText = @"update [synModule] set ServerTime=Getdate() where TableName='HrStaff' and CorpID=@CorpID ";
                        // Sets ServerTime on the synModule row for table HrStaff in this company
                        // to the database server's current time; the scalar result is not used.
                        DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlText, parameters1);

                        //更新CorpSync状态
                        UpdateSyncState.updateSyncState(corpId, true);

                    }

                    editResponse.message = "新增调岗正确.";
                    editResponse.statusCode = "ok";

                }
                else
                {
                    editResponse.message = "新增调岗错误.";
                    editResponse.statusCode = "error";
                }

            }
            catch (Exception e)
            {
                editResponse.message = e.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;

        }
        /// <summary>
        /// Updates one record by PostID within the company. PostID, PostDeptID and PostDate are
        /// passed as the raw JSON values, so their conversion is left to SqlParameter and the
        /// database. Unlike Add, this method never touches HrStaff.
        /// </summary>
        protected override  Helper.EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            Dictionary<string, object> recordDictionary = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                string postDuty = Convert.ToString(recordDictionary["PostDuty"]);
                string postAbout = Convert.ToString(recordDictionary["PostAbout"]);
                bool isInvalidString = false;
                if (postDuty.Length > 50 || postAbout.Length > 200)
                {
                    isInvalidString = true;
                }
                if (isInvalidString)
                {
                    editResponse.message = "字符超过限制！";
                    editResponse.statusCode = "error";
                    return editResponse;
                }

                DateTime iDateMod = DateTime.Now;
                SqlParameter[] sqlParameters = new SqlParameter[7];
                sqlParameters[0] = new SqlParameter("@PostID", recordDictionary["PostID"]);
                sqlParameters[1] = new SqlParameter("@DeptID", recordDictionary["PostDeptID"]);
                sqlParameters[2] = new SqlParameter("@PostDate", recordDictionary["PostDate"]);
                sqlParameters[3] = new SqlParameter("@HrDuty", postDuty);
                sqlParameters[4] = new SqlParameter("@PostAbout", postAbout);
                sqlParameters[5] = new SqlParameter("@CorpID", corpId);
                sqlParameters[6] = new SqlParameter("@iDateMod", iDateMod);

                
                string sqlText = @"update [HrStaffPost] set DeptID=@DeptID,PostDate=@PostDate,HrDuty=@HrDuty,PostAbout=@PostAbout,iDateMod=@iDateMod  where  PostID=@PostID and CorpID=@CorpID ";
                
                // Zero affected rows, such as an unknown PostID or one from another company, gives
                // statusCode error.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, sqlText, sqlParameters) >= 1)
                {

                    editResponse.message = "";
                    editResponse.statusCode = "ok";

                }
                else
                {
                    editResponse.message = "错误";
                    editResponse.statusCode = "error";
                }

            }
            catch (Exception e)
            {
                editResponse.message = e.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;

        }
        /// <summary>
        /// Deletes the record whose PostID matches, only inside the given company. The PostID value
        /// goes to SqlParameter unconverted, and zero deleted rows gives an error response.
        /// </summary>
        protected override  Helper.EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            Dictionary<string, object> recordDictionary = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                SqlParameter[] sqlParameters = new SqlParameter[2];
                sqlParameters[0] = new SqlParameter("@PostID", recordDictionary["PostID"]);
                sqlParameters[1] = new SqlParameter("@CorpID", corpId);


                string sqlText = @"delete  from [HrStaffPost]   where PostID=@PostID and CorpID=@CorpID";
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, sqlText, sqlParameters) >= 1)
                {

                    editResponse.message = "";
                    editResponse.statusCode = "ok";

                }
                else
                {
                    editResponse.message = "出错";
                    editResponse.statusCode = "error";
                }

            }
            catch (Exception e)
            {
                editResponse.message = e.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;

        }

    }
}
