/*
 * Serves listing, single-row view, add, edit, soft-delete and reorder requests for rows of the
 * sysBook table, each limited to one CorpID. SysBookFactory picks the PC or Phone subclass from a
 * client string, and both inherit all of their behaviour from the abstract SysBook. Up and Down
 * deserialize an XML ViewRequest, swap the iOrderID of the chosen row with its nearest non-deleted
 * neighbour, and return two rows as JSON. Page, Add, Edit, Delete and View override BaseService
 * members and work from JSON or dictionary input. Each write that changes rows is followed by
 * stamping synModule.ServerTime for 'sysBook' and calling UpdateSyncState.updateSyncState. Add,
 * Edit, Delete, View and the private Up and Down bodies report exceptions from inside their try
 * blocks through statusCode and message, while Page lets them escape.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using prileVex.Helper;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace prileVex.Sys
{
    class SysBookFactory
    {
        /// <summary>
        /// Maps the client string to a SysBook subclass: only "Phone" gives PhoneSysBook, while
        /// "PC", any other value and null all fall to PcSysBook, so the result is never null.
        /// </summary>
        public static SysBook CreateInstance(string pdClient)
        {
            SysBook stu = null;
            switch (pdClient)
            {
                case "PC":
                    stu = new PcSysBook();
                    break;
                case "Phone":
                    stu = new PhoneSysBook();
                    break;
                default:
                    stu = new PcSysBook();
                    break;
            }

            return stu;
        }
    }

    /// <summary>
    /// A row's position within its corp is held in iOrderID and soft deletion in the Deleted flag.
    /// Both subclasses are empty, so every request behaves the same whatever client string chose
    /// the instance.
    /// </summary>
    abstract class SysBook : BaseService
    {
        /// <summary>
        /// Renames the XML root to ViewRequest before deserializing it, logs the raw XML, and turns
        /// strWhere (JSON) into the dictionary passed on; that dictionary must contain a BookID
        /// key.
        /// </summary>
        public ViewResponse Up(string requestXml)
        {
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            FileHelper.WriteFile("XML=" + requestXml);
            ViewRequest request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);
            int corpId = request.corpId;

            return Up(ParshHelper.JObjectToDictionaty(request.strWhere), corpId);
        }

        /// <summary>
        /// Swaps iOrderID with the nearest earlier non-deleted row of the same corp. Example:
        /// current BookID 9 at iOrderID 5 and previous visible BookID 4 at 3; row 4 is set to 5 and
        /// row 9 to 3, and the closing query from 3 then returns row 9 followed by row 4.
        /// </summary>
        private static ViewResponse Up(Dictionary<string, object> whereDic,int corpId)
        {

            ViewResponse response = new ViewResponse();
            try
            {
                // A missing BookID key throws KeyNotFoundException, which the catch below turns
                // into an error response.
                int bookID = System.Convert.ToInt32(whereDic["BookID"]);

                //获取当前记录的序列
                SqlParameter[] searchPara = new SqlParameter[2]{
                        new SqlParameter("@CorpID",  corpId) ,
                        new SqlParameter("@BookID", bookID)
                    
                    };
                string sqlSearch = "select iOrderID  from [sysBook] where BookID=@BookID and CorpID=@CorpID ";
                // The current position is read by BookID and CorpID alone, whether or not the row
                // is deleted.
                int iOrderID = DbHelper.ExecuteScalar<Int32>(Global.ConnStr, sqlSearch, searchPara);

                //获取上一条记录的序列号
                searchPara = new SqlParameter[] { 
                       new SqlParameter("@CorpID",  corpId) ,
                      new SqlParameter("@iOrderID",  iOrderID) ,
                    new SqlParameter("@Deleted",  false) 
                       };
                // Deleted rows are skipped, so the swap partner is the closest visible row, not
                // simply iOrderID - 1 when there are gaps.
                sqlSearch = "Select MAX(iOrderID) FROM [sysBook] WHERE iOrderID<@iOrderID and CorpID=@CorpID and Deleted=@Deleted ";
                int upOrderID = DbHelper.ExecuteScalar<Int32>(Global.ConnStr, sqlSearch, searchPara);

                //上一条记录题目ID
                searchPara = new SqlParameter[] { 
                       new SqlParameter("@CorpID",  corpId) ,
                     new SqlParameter("@iOrderID",  upOrderID)
                       };
                // Maps the neighbour's position back to its BookID with no Deleted filter, so the
                // code assumes each iOrderID identifies one row within the corp.
                sqlSearch = "Select BookID FROM [sysBook] WHERE iOrderID=@iOrderID and CorpID=@CorpID ";
                int upBookID = DbHelper.ExecuteScalar<Int32>(Global.ConnStr, sqlSearch, searchPara);

                //更新Up
                searchPara = new SqlParameter[] { 
                       new SqlParameter("@CorpID",  corpId) ,
                      new SqlParameter("@iOrderID",  iOrderID) ,
                       new SqlParameter("@BookID",  upBookID)
                       };
                // The neighbour is moved first, to the current row's position. The two updates are
                // separate commands with no shared transaction, so if the second one fails both
                // rows are left holding the same iOrderID.
                sqlSearch = "update  [sysBook] set iOrderID=@iOrderID WHERE BookID=@BookID and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, sqlSearch, searchPara);
                //更新记录
                searchPara = new SqlParameter[] { 
                       new SqlParameter("@CorpID",  corpId) ,
                      new SqlParameter("@iOrderID",  upOrderID) ,
                       new SqlParameter("@BookID",  bookID)
                       };
                // The current row now takes the neighbour's old position, which completes the
                // swap.
                sqlSearch = "update  [sysBook] set iOrderID=@iOrderID WHERE BookID=@BookID and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, sqlSearch, searchPara);
                searchPara = new SqlParameter[] { 
                     new SqlParameter("@CorpID", corpId) 
                     };
                // Sets the corp's sysBook entry in synModule to the database server's current time
                // and then flags the corp's sync state; every write path in this class runs this
                // same pair after changing rows.
                sqlSearch = "update [synModule] set ServerTime=Getdate() where TableName='sysBook' and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<Int32>(Global.ConnStr, sqlSearch, searchPara);
                UpdateSyncState.updateSyncState(corpId, true);
                //Update结束后执行Browse把记录集全部返回
                FileHelper.WriteFile("进入VIEW状态");
                string orderText = ParshHelper.CreateWhereText(whereDic);
                searchPara = new SqlParameter[] { 
                        new SqlParameter("@CorpID",  corpId) ,
                        new SqlParameter("@iOrderID",  upOrderID),
                       new SqlParameter("@Deleted",  false) 
                       };
                // Returns at most two non-deleted rows from upOrderID onward, ordered by iOrderID;
                // after the swap these are the moved row and the neighbour that now sits just
                // after it.
                sqlSearch = "select BookID,BookName,OpenIn,OpenOut,BookIn,BookOut,Annul,iOrderID " + @" from (select row_number() over (order by iOrderID asc) as row_num,* from [sysBook] where " + @"  iOrderID>=@iOrderID and CorpID=@CorpID and Deleted=@Deleted) t where row_num " +
                            " between 1 and " + 2; //这里只取当前记录和它的下一条记录
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sqlSearch, searchPara);

                // Json.NET's DataTableConverter writes the table as a JSON array with one object
                // per row.
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = StatusCode.ok.GetStringValue();
            }
            catch (Exception e)
            {
                // Concatenating the exception uses its ToString, so the message carries the type,
                // text and stack trace.
                response.message = "更新异常 :  " + e;
                response.data = "";
                response.statusCode = StatusCode.error.GetStringValue();

            }
            return response;
        }

        /// <summary>
        /// Works like Up but moves the row one place later; it also logs strWhere before parsing
        /// it.
        /// </summary>
        public ViewResponse Down(string requestXml)
        {
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            FileHelper.WriteFile("XML=" + requestXml);
            ViewRequest request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);
            int corpId = request.corpId;
            FileHelper.WriteFile("request.strWhere=" + request.strWhere);
            return Down(ParshHelper.JObjectToDictionaty(request.strWhere), corpId);
        }

        /// <summary>
        /// Swaps iOrderID with the nearest later non-deleted row. Example: current BookID 9 at 3
        /// and next visible BookID 6 at 5; row 6 becomes 3 and row 9 becomes 5, and the closing
        /// query from 3 returns row 6 and then row 9.
        /// </summary>
        private static ViewResponse Down(Dictionary<string, object> whereDic, int corpId)
        {

            ViewResponse response = new ViewResponse();
            try
            {
                int bookID = System.Convert.ToInt32(whereDic["BookID"]);
                //获取当前记录的序列
                SqlParameter[] searchPara = new SqlParameter[2] {
                        new SqlParameter("@CorpID",  corpId) ,
                        new SqlParameter("@BookID", bookID)
                    
                    };
                string sqlSearch = "select iOrderID  from [sysBook] where BookID=@BookID and CorpID=@CorpID ";
                int iOrderID = DbHelper.ExecuteScalar<Int32>(Global.ConnStr, sqlSearch, searchPara);

                //获取下一种记录的序列号
                searchPara = new SqlParameter[] { 
                         new SqlParameter("@CorpID",  corpId) ,
                         new SqlParameter("@iOrderID",  iOrderID), 
                    new SqlParameter("@Deleted",  false) 
                         
                         };
                // MIN over strictly larger positions finds the closest later visible row and steps
                // over deleted rows and gaps in the numbering.
                sqlSearch = "Select MIN(iOrderID) FROM [sysBook] WHERE iOrderID>@iOrderID and CorpID=@CorpID and Deleted=@Deleted";
                int downOrderID = DbHelper.ExecuteScalar<Int32>(Global.ConnStr, sqlSearch, searchPara);
                //下一条记录题目ID
                searchPara = new SqlParameter[] { 
                       new SqlParameter("@CorpID",  corpId) ,
                       new SqlParameter("@iOrderID",  downOrderID)
                       };
                sqlSearch = "Select BookID FROM [sysBook] WHERE iOrderID=@iOrderID and CorpID=@CorpID ";
                int downBookID = DbHelper.ExecuteScalar<Int32>(Global.ConnStr, sqlSearch, searchPara);

                //更新
                searchPara = new SqlParameter[] { 
                       new SqlParameter("@CorpID",  corpId) ,
                       new SqlParameter("@iOrderID",  iOrderID) ,
                       new SqlParameter("@BookID",  downBookID)
                       };
                sqlSearch = "update  [sysBook] set iOrderID=@iOrderID WHERE BookID=@BookID and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, sqlSearch, searchPara);
                //更新
                searchPara = new SqlParameter[] { 
                       new SqlParameter("@CorpID",  corpId) ,
                       new SqlParameter("@iOrderID",  downOrderID) ,
                      new SqlParameter("@BookID",  bookID)
                       };
                sqlSearch = "update  [sysBook] set iOrderID=@iOrderID WHERE BookID=@BookID and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, sqlSearch, searchPara);
                searchPara = new SqlParameter[] { 
                     new SqlParameter("@CorpID", corpId) 
                     };
                sqlSearch = "update [synModule] set ServerTime=Getdate() where TableName='sysBook' and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<Int32>(Global.ConnStr, sqlSearch, searchPara);
                UpdateSyncState.updateSyncState(corpId, true);
                //Update结束后执行Browse把记录集全部返回
                FileHelper.WriteFile("进入VIEW状态");
                string orderText = ParshHelper.CreateWhereText(whereDic);
                searchPara = new SqlParameter[] { 
                        new SqlParameter("@CorpID",  corpId) ,
                        new SqlParameter("@iOrderID",  iOrderID),
                       new SqlParameter("@Deleted",  false) 
                       };
                sqlSearch = "select BookID,BookName,OpenIn,OpenOut,BookIn,BookOut,Annul,iOrderID " + @" from (select row_number() over (order by iOrderID asc) as row_num,* from [sysBook] where " + @"  iOrderID>=@iOrderID and CorpID=@CorpID and Deleted=@Deleted) t where row_num " +
                            " between 1 and " + 2; //这里只取当前记录和它的下一条记录
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sqlSearch, searchPara);

                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = StatusCode.ok.GetStringValue();
            }
            catch (Exception e)
            {
                response.message = "更新异常 :  " + e;
                response.data = "";
                response.statusCode = StatusCode.error.GetStringValue();

            }
            return response;
        }

        /// <summary>
        /// Counts the matching rows, then returns one page of them as JSON along with that total
        /// and the column count. It changes the caller's whereDic: CorpID= is forced to the given
        /// corp, and Deleted= is set to 0 unless the caller already set it, so soft-deleted rows
        /// stay hidden unless they are asked for.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();
            // Keys carry their comparison operator, as in "CorpID=", for CreateWhereText to build
            // the SQL; assigning through the indexer overwrites any corp the caller sent.
            whereDic["CorpID="] = corpId;
            if (!whereDic.Keys.Contains("Deleted="))
            {
                whereDic.Add("Deleted=", 0);
            }
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            // With no requested ordering, rows come back in iOrderID order, the same order that Up
            // and Down maintain.
            if (orderText == string.Empty)
            {
                orderText = "Order by iOrderID Asc";
            }
            //1.求总记录数
            string countSql = string.Format(@"select count(0)  from [sysBook] {0}", whereText);

            int rowCount = 0;
            FileHelper.WriteFile("SQL:" + countSql);
            rowCount = DbHelper.ExecuteScalar<Int32>(Global.ConnStr, countSql, whereParas);
            // An empty count returns at once with zero row and column counts and no data, so the
            // page query is not run.
            if (rowCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 0;
                response.message = "";
                response.statusCode = StatusCode.ok.GetStringValue();
                return response;
            }


            //3.求结果集

            int rowStart = pageSize * (pageIndex - 1) + 1;
            // Rows are numbered from 1: pageIndex 3 with pageSize 10 gives rows 21 to 30. A
            // pageIndex of 0 or below falls back to the first page.
            if (pageIndex <= 0)
                rowStart = 1;
            int rowEnd = rowStart + pageSize - 1;

            SqlParameter[] parameters = new SqlParameter[]{
                new SqlParameter("@RowStart", rowStart),
                new SqlParameter("@RowEnd", rowEnd)    
            };

            // The numbering uses the same order text as the page, and the same WHERE text as the
            // count query, so rowCount and the page contents agree.
            string selectSql = string.Format(@"select BookID,BookName,OpenIn,OpenOut,BookIn,BookOut,Annul,iOrderID
                                           from 
                                           (select row_number() over ({0}) as row_num,* from [sysBook] {1}  ) 
                                       t where row_num " + " between @RowStart and " + " @RowEnd",
                                         orderText, whereText);
            try
            {
                // The range parameters and the WHERE parameters are joined into one array because
                // the one command references both sets.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, selectSql, parameters.Concat(whereParas).ToArray());
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = StatusCode.ok.GetStringValue();
                response.rowCount = rowCount;
                response.columnCount = dt.Columns.Count;
                return response;
            }
            catch (SqlException e)
            {
                // Only SqlException is caught here, and it is rethrown as a plain Exception that
                // carries just its message; other exceptions, and any raised by the count query,
                // pass through unchanged.
                throw new Exception(e.Message);
            }







        }

        /// <summary>
        /// Inserts a new row at the end of the corp's order and, on success, returns the new BookID
        /// as the message text. New rows start with BookIn, BookOut, Annul and Deleted all at 0.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                string bookName = Convert.ToString(dic["BookName"]);

                bool openIn = Convert.ToBoolean(dic["OpenIn"]);
                bool openOut = Convert.ToBoolean(dic["OpenOut"]);
                bool isSyn = false;
                // Names longer than 50 characters are rejected before any database work; a missing
                // BookName, OpenIn or OpenOut key throws and ends in the catch.
                if (bookName.Length > 50)
                {
                    isSyn = true; ;
                }


                if (isSyn)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = StatusCode.error.GetStringValue();
                    return response;
                }


                //求iOrderID的值=max(iOrderID)+1

                string sqlSearch = string.Format("select MAX(iOrderID) from [sysBook] where CorpID={0} ", corpId);
                // The next position is the corp's highest iOrderID plus one, counted over deleted
                // rows too, so for example a maximum of 7 gives 8. An empty text, as DBNull gives
                // for a NULL MAX when the corp has no rows, leaves it at 1.
                string iOrderIDText = DbHelper.ExecuteScalar(Global.ConnStr, sqlSearch).ToString();
                int iOrderID = 1;
                if (iOrderIDText != "")
                {
                    iOrderID = iOrderID + Convert.ToInt32(iOrderIDText);
                }

                SqlParameter[] addtPara = new SqlParameter[] { new SqlParameter("@BookName", bookName),
                     new SqlParameter("@CorpID", corpId)};
                // Duplicate names are checked only among non-deleted rows of the same corp, so the
                // name of a deleted row can be used again; a non-null scalar means a clash.
                sqlSearch = "select BookID from [sysBook] where Deleted=0 and BookName=@BookName and CorpID=@CorpID";
                if (DbHelper.ExecuteScalar(Global.ConnStr, sqlSearch, addtPara) != null)
                {
                    response.message = "账户名称重名，添加失败。";
                    response.statusCode = StatusCode.error.GetStringValue();
                    return response;
                }
                SqlParameter[] parameters = new SqlParameter[]{ 
                 new SqlParameter("@BookName",bookName),
                 new SqlParameter("@OpenIn",openIn),
                  new SqlParameter("@OpenOut",openOut),
                 new SqlParameter("@iOrderID",iOrderID),
                 new SqlParameter("@iDateAdd",DateTime.Now), 
                   new SqlParameter("@iDateMod",DateTime.Now), 
                 new SqlParameter("@CorpID",corpId)       
                 };

                sqlSearch = "insert into [sysBook] (BookName,OpenIn,OpenOut,BookIn,BookOut,Annul,CorpID,iOrderID,iDateAdd,iDateMod,Deleted)";
                sqlSearch += " values (@BookName,@OpenIn,@OpenOut,0,0,0,@CorpID,@iOrderID,@iDateAdd,@iDateMod,0)";
                int re = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlSearch, parameters);
                FileHelper.WriteFile("新增成功：" + re);
                // Zero affected rows reports an error without touching the sync stamp.
                if (re >= 1)
                {
                    //修改时间戳

                    SqlParameter[] searchPara = new SqlParameter[] { 
                     new SqlParameter("@CorpID", corpId) 
                     };
                    sqlSearch = "update [synModule] set ServerTime=Getdate() where TableName='sysBook' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<Int32>(Global.ConnStr, sqlSearch, searchPara);
                    UpdateSyncState.updateSyncState(corpId, true);
                    SqlParameter[] bookPara = new SqlParameter[] { 
                     new SqlParameter("@CorpID", corpId),
                     new SqlParameter("@BookName", bookName)
                     };
                    // The new BookID is read back by name among the corp's non-deleted rows, which
                    // the duplicate check above leaves with one match at insert time.
                    sqlSearch = "select BookID from [sysBook] where CorpID=@CorpID  and BookName=@BookName and Deleted=0";
                    int bookId = DbHelper.ExecuteScalar<Int32>(Global.ConnStr, sqlSearch, bookPara);
                    response.message = Convert.ToString(bookId);
                    response.statusCode = StatusCode.ok.GetStringValue();
                }
                else
                {
                    response.message = "新增失败，没有找到对应数据";
                    response.statusCode = StatusCode.error.GetStringValue();
                }

            }
            catch (Exception e)
            {
                response.message = "新增异常 :  " + e;
                response.statusCode = StatusCode.error.GetStringValue();

            }
            return response;
        }

        /// <summary>
        /// Updates the name, flags and Annul of one row after the same length check as Add. Its
        /// duplicate-name check leaves out the row itself, so saving an unchanged name succeeds.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int bookID = Convert.ToInt32(dic["BookID"]);

                string bookName = Convert.ToString(dic["BookName"]);
                FileHelper.WriteFile("编辑BookID：" + bookID);
                
                bool isSyn = false;

                if (bookName.Length > 50)
                {

                    isSyn = true; ;
                }


                if (isSyn)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = StatusCode.error.GetStringValue();
                    return response;
                }

                SqlParameter[] addtPara = new SqlParameter[] { new SqlParameter("@BookName", bookName),
                     new SqlParameter("@BookID", bookID),
                     new SqlParameter("@CorpID", corpId)};

                string sqlSearch = "select BookID from [sysBook] where Deleted=0 and BookName=@BookName and CorpID=@CorpID and BookID!=@BookID";
                if (DbHelper.ExecuteScalar(Global.ConnStr, sqlSearch, addtPara) != null)
                {
                    response.message = "账户名称和已有的重名，添加失败。。";
                    response.statusCode = StatusCode.error.GetStringValue();
                    return response;
                }

                // Apart from BookID, the values are passed on exactly as JObjectToDictionaty
                // produced them, and a missing OpenIn, OpenOut or Annul key throws into the catch.
                SqlParameter[] parameters = new SqlParameter[]{ 
                      new SqlParameter("@BookID",bookID),
                      new SqlParameter("@BookName",dic["BookName"]),
                      new SqlParameter("@OpenIn",dic["OpenIn"]),
                         new SqlParameter("@OpenOut",dic["OpenOut"]),
                      new SqlParameter("@Annul",dic["Annul"]),
                      new SqlParameter("@iDateMod",DateTime.Now), 
                      new SqlParameter("@CorpID",corpId)
                 };
                sqlSearch = "update [sysBook] set BookName=@BookName,OpenIn=@OpenIn,OpenOut=@OpenOut,Annul=@Annul,iDateMod=@iDateMod where BookID=@BookID and CorpID=@CorpID";
                // A BookID that does not belong to this corp matches nothing and takes the error
                // branch.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, sqlSearch, parameters) >= 1)
                {
                    //修改时间戳
                    SqlParameter[] searchPara = new SqlParameter[] { 
                     new SqlParameter("@CorpID", corpId) 
                     };
                    sqlSearch = "update [synModule] set ServerTime=Getdate() where TableName='sysBook' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<Int32>(Global.ConnStr, sqlSearch, searchPara);
                    UpdateSyncState.updateSyncState(corpId, true);
                    response.message = "更新成功!";
                    response.statusCode = StatusCode.ok.GetStringValue();
                }
                else
                {
                    response.message = "更新出错!";
                    response.statusCode = StatusCode.error.GetStringValue();
                }
            }
            catch (Exception e)
            {
                // The message holds the full exception text, stack trace included.
                response.message = e.ToString();
                response.statusCode = StatusCode.error.GetStringValue();
            }
            return response;
        }

        /// <summary>
        /// Soft-deletes a row by setting Deleted=1 and refuses when FaMoney still holds records
        /// with this BookID for the corp. The row keeps its iOrderID, and the neighbour searches in
        /// Up and Down and the default filter in Page skip it.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int bookID = Convert.ToInt32(dic["BookID"]);
                SqlParameter[] parameters = new SqlParameter[]{new SqlParameter("@BookID", bookID) ,
                        new SqlParameter("@CorpID",  corpId)  
                };

                string sqlSearch = "select count(0) from [FaMoney] where BookID=@BookID and CorpID=@CorpID ";
                // Any FaMoney row with this BookID and corp blocks the delete, since the count
                // applies no other condition.
                if (DbHelper.ExecuteScalar<Int32>(Global.ConnStr, sqlSearch, parameters) != 0)
                {
                    response.message = "该收支分类存在相关的财务收支记录，无法删除。";
                    response.statusCode = StatusCode.error.GetStringValue();
                    return response;
                }

                sqlSearch = "Update [sysBook] Set Deleted=1 where BookID=@BookID and CorpID=@CorpID ";
                int re = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlSearch, parameters);
                FileHelper.WriteFile("re:" + re);
                // An update on a row that is already deleted still affects one row and succeeds,
                // because there is no Deleted condition; an unknown BookID affects none and
                // reports an error.
                if (re >= 1)
                {
                    //修改时间戳
                    SqlParameter[] searchPara = new SqlParameter[] { 
                     new SqlParameter("@CorpID", corpId) 
                     };
                    sqlSearch = "update [synModule] set ServerTime=Getdate() where TableName='sysBook' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<Int32>(Global.ConnStr, sqlSearch, searchPara);
                    UpdateSyncState.updateSyncState(corpId, true);
                    response.message = "已执行删除操作。";
                    response.statusCode = StatusCode.ok.GetStringValue();
                }
                else
                {
                    response.message = "没有受影响行";
                    response.statusCode = StatusCode.error.GetStringValue();
                }

            }
            catch (Exception e)
            {
                response.message = "异常：" + e;
                response.statusCode = StatusCode.error.GetStringValue();
            }
            return response;
        }

        /// <summary>
        /// Returns the first row that matches whereDic within the corp, with all columns, as JSON.
        /// There is no Deleted filter unless the caller supplies one and no ORDER BY, so when
        /// several rows match, SQL Server decides which one comes back.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {
                whereDic["CorpID="] = corpId;
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string searchSql = string.Format(@"select top(1) * from [sysBook] {0} ", whereText);

                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, searchSql, whereParas);
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = StatusCode.ok.GetStringValue();
            }
            catch (Exception e)
            {
                response.message = e.ToString();
                response.data = "";
                response.statusCode = StatusCode.error.GetStringValue();
            }
            return response;
        }

    }

    /// <summary>
    /// Adds nothing to SysBook and is what SysBookFactory returns for "Phone".
    /// </summary>
    class PhoneSysBook : SysBook
    {
    }

    /// <summary>
    /// Adds nothing to SysBook and is what SysBookFactory returns for "PC" and for any other client
    /// string.
    /// </summary>
    class PcSysBook : SysBook
    {
    }
}
