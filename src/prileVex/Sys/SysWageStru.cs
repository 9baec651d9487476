/*
 * Keeps the sysWageStru table of wage structures for one corporation: paged listing, single-row
 * view, add, edit, soft delete, and moving a row up or down within its StruType by swapping
 * iOrderID values with its nearest live neighbour. Every change is scoped by CorpID, and each
 * successful write stamps the synModule row for this table and calls UpdateSyncState so that sync
 * consumers see the change. Up and Down take an XML request, unwrap its JSON filter into a
 * dictionary and hand it to static workers. Page, View, Add, Edit and Delete override the base
 * service's hooks and return status strings ("ok" or "error") instead of throwing, except for the
 * paged query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Xml;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using System.Data;
using Newtonsoft.Json.Linq;
using prileVex.Helper;
namespace prileVex.Sys
{
    abstract class SysWageStru : BaseService
    {

        /// <summary>
        /// Public entry for moving a row up. The request XML must carry corpId and a strWhere JSON
        /// object holding StruID and StruType. Both are read as integers by the worker.
        /// </summary>
        public ViewResponse Up(string requestXml)
        {
            // The root element is renamed to ViewRequest before deserialising, so the XML
            // serializer accepts the payload whatever root name the caller sent.
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            FileHelper.WriteFile("XML=" + requestXml);

            ViewRequest request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);
            int corpId = request.corpId;


            return Up(ParshHelper.JObjectToDictionaty(request.strWhere), corpId);
        }
        /// <summary>
        /// Moves a row one place up among the live rows of the same corporation and StruType. It
        /// reads the row's iOrderID, finds the largest smaller iOrderID, swaps the two values,
        /// stamps sync state, and returns the two rows starting at the new position. A missing
        /// StruID or StruType key throws, which the catch turns into an error response.
        /// </summary>
        static ViewResponse Up(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse viewResponse = new ViewResponse();
            try
            {
                int struID = Convert.ToInt32(whereDic["StruID"]);
                int struType = Convert.ToInt32(whereDic["StruType"]);


                #region 获取当前iorderID

                var corpIdParam = new SqlParameter("@CorpID", corpId);
                var struIdParam = new SqlParameter("@StruID", struID);

                SqlParameter[] pars = new SqlParameter[] { corpIdParam, struIdParam };


                // Reads the current position of the row being moved. This lookup is not filtered
                // by Deleted or StruType; only the neighbour search below applies those filters.
                String sql = " select iOrderID  from [sysWageStru] where StruID=@StruID and CorpID=@CorpID ";

                int iOrderID = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, pars);

                SqlParameter[] pars3 = new SqlParameter[]{
                    new SqlParameter("@CorpID", corpId),
                    new SqlParameter("@iOrderID", iOrderID),
                     new SqlParameter("@Deleted", false),
                    new SqlParameter("@StruType", struType)
                };
                // Finds the nearest earlier sibling: live rows of the same type whose iOrderID is
                // below the current one. Example: siblings at 2, 3 and 5 with the current row at 5
                // give 3.
                sql = "Select MAX(iOrderID) FROM [sysWageStru] WHERE iOrderID<@iOrderID and CorpID=@CorpID and Deleted=@Deleted and StruType=@StruType";
                String temp3 = DbHelper.ExecuteScalar(Global.ConnStr, sql, pars3).ToString();


                // MAX over no matching rows is NULL, which the empty-string check treats as
                // "already first in its group". The method stops here, before any update is made.
                if (temp3 == "")
                {
                    viewResponse.message = "同级已为顶部，不允许再往上移";
                    viewResponse.statusCode = "error";
                    return viewResponse;
                }
                int nextOrderID = Convert.ToInt32(temp3);
                #endregion

                #region 获取其它的StruId
                SqlParameter[] pars2 = new SqlParameter[]{
                    new SqlParameter("@CorpID", corpId),
                    new SqlParameter("@iOrderID", nextOrderID),
                       new SqlParameter("@StruType", struType)
                };

                // Resolves which row currently holds the neighbour's iOrderID, so that its value
                // can be set in the swap below.
                String sql2 = "Select StruID FROM [sysWageStru] WHERE iOrderID=@iOrderID and CorpID=@CorpID and StruType=@StruType";


                int nextStruId = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql2, pars2);
                #endregion

                #region 添加交换更新区域



                SqlParameter[] pars_2 = new SqlParameter[]{
                    new SqlParameter("@CorpID", corpId),
                    new SqlParameter("@iOrderID", iOrderID),
                    new SqlParameter("@StruID", nextStruId)
                      
                };
                // Swap, first half: the neighbour takes the moved row's old iOrderID. Example:
                // current 5 and neighbour 3, so the neighbour becomes 5.
                String sql_2 = "update  [sysWageStru] set iOrderID=@iOrderID WHERE StruID=@StruID and CorpID=@CorpID ";


                DbHelper.ExecuteNonQuery(Global.ConnStr, sql_2, pars_2);

                SqlParameter[] pars3_ = new SqlParameter[]{
                    new SqlParameter("@CorpID", corpId),
                    new SqlParameter("@iOrderID", nextOrderID),
                      new SqlParameter("@StruID", struID)
                      
                      
                };

                // Swap, second half: the moved row takes the neighbour's old value (3 in the
                // example). The two updates run as separate statements.
                String sql3_ = "update  [sysWageStru] set iOrderID=@iOrderID WHERE StruID=@StruID and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, sql3_, pars3_);


                #endregion

                #region 更新syn表
                SqlParameter[] synPars = new SqlParameter[]{
                       new SqlParameter("@CorpID", corpId) 
                            };
                // Stamps ServerTime on this corporation's synModule entry for sysWageStru, then
                // flags the sync state, so that clients that poll for changes pick up the new
                // order.
                string sqlsyn = "update [synModule] set ServerTime=Getdate() where TableName='sysWageStru' and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlsyn, synPars);
                UpdateSyncState.updateSyncState(corpId, true);

                #endregion
                #region 执行VIEW返回结果
                FileHelper.WriteFile("进入VIEW状态");

                ParshHelper.CreateWhereText(whereDic);
                SqlParameter[] pars4 = new SqlParameter[]{
                    new SqlParameter("@CorpID", corpId),
                    new SqlParameter("@iOrderID", nextOrderID),
                     new SqlParameter("@Deleted", false),
                new SqlParameter("@StruType", struType)
                };
     

                // Returns the first two live rows of the type at or after the moved row's new
                // position, in ascending order. In the example, the moved row (now 3) and the
                // neighbour (now 5) are returned, provided no other live row lies between them.
                sql = "select StruID,StruType,StruName,iDateAdd,iDateMod,Annul,iOrderID  from (select row_number() over (order by iOrderID asc) as row_num,* from [sysWageStru] where  iOrderID>=@iOrderID and CorpID=@CorpID and Deleted=@Deleted and StruType=@StruType) t where row_num  between 1 and  2";


                

                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, pars4);
                viewResponse.data = JsonConvert.SerializeObject(dt, Newtonsoft.Json.Formatting.None, new DataTableConverter());
                viewResponse.message = "";
                viewResponse.statusCode = "ok";
                #endregion

            }
            catch (System.Exception ex)
            {
                viewResponse.message = "更新异常 :  " + ex.ToString();
                viewResponse.data = "";
                viewResponse.statusCode = "error";
            }
            return viewResponse;
        }
        /// <summary>
        /// Public entry for moving a row down. It has the same XML contract as Up and also logs the
        /// raw strWhere text before parsing it.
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
        /// Mirror of the upward move. It looks for the smallest iOrderID above the row's current
        /// one and swaps with it. When none exists, it returns an error without changing anything.
        /// </summary>
        static ViewResponse Down(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse viewResponse = new ViewResponse();
            try
            {
                int struID = Convert.ToInt32(whereDic["StruID"]);
                int struType = Convert.ToInt32(whereDic["StruType"]);

                #region 获取当前iorderID

                var corpIdParam = new SqlParameter("@CorpID", corpId);
                var struIdParam = new SqlParameter("@StruID", struID);

                SqlParameter[] pars = new SqlParameter[] { corpIdParam, struIdParam };


                String sql = "select iOrderID  from [sysWageStru] where StruID=@StruID and CorpID=@CorpID ";

                int iOrderID = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, pars);


                SqlParameter[] pars3 = new SqlParameter[]{
                    new SqlParameter("@CorpID", corpId),
                    new SqlParameter("@iOrderID", iOrderID),
                     new SqlParameter("@Deleted", false),
                    new SqlParameter("@StruType", struType)
                };
                // Nearest later sibling among live rows of the same type and corporation. Example:
                // siblings at 3, 5 and 8 with the current row at 3 give 5.
                sql = "Select MIN(iOrderID) FROM [sysWageStru] WHERE iOrderID>@iOrderID and CorpID=@CorpID and Deleted=@Deleted and StruType=@StruType";
                String temp3 = DbHelper.ExecuteScalar(Global.ConnStr, sql, pars3).ToString();
                FileHelper.WriteFile("对象等于:" + temp3);

                // MIN over an empty set is NULL and arrives as an empty string, which means the
                // row is already last in its group.
                if (temp3 == "")
                {
                    viewResponse.message = "同级已为底部，不允许再往下移";
                    viewResponse.statusCode = "error";
                    return viewResponse;
                }
                int nextOrderID = Convert.ToInt32(temp3);
                #endregion



                #region 获取其它的StruId
                SqlParameter[] pars2 = new SqlParameter[]{
                    new SqlParameter("@CorpID", corpId),
                    new SqlParameter("@iOrderID", nextOrderID),
                      new SqlParameter("@StruType", struType)
                };

                String sql2 = "Select StruID FROM [sysWageStru] WHERE iOrderID=@iOrderID and CorpID=@CorpID and StruType=@StruType";


                int nextStruId = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql2, pars2);
                #endregion

                #region 添加交换更新区域



                // Swap, first half: the neighbour moves up to the current row's old iOrderID (5
                // becomes 3 in the example).
                SqlParameter[] pars_2 = new SqlParameter[]{
                    new SqlParameter("@CorpID", corpId),
                    new SqlParameter("@iOrderID", iOrderID),
                    new SqlParameter("@StruID", nextStruId)
                      
                };
                String sql_2 = "update  [sysWageStru] set iOrderID=@iOrderID WHERE StruID=@StruID and CorpID=@CorpID ";


                DbHelper.ExecuteNonQuery(Global.ConnStr, sql_2, pars_2);

                SqlParameter[] pars3_ = new SqlParameter[]{
                    new SqlParameter("@CorpID", corpId),
                    new SqlParameter("@iOrderID", nextOrderID),
                      new SqlParameter("@StruID", struID)
                      
                      
                };

                // Swap, second half: the moved row takes the neighbour's former value (3 becomes
                // 5).
                String sql3_ = "update  [sysWageStru] set iOrderID=@iOrderID WHERE StruID=@StruID and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, sql3_, pars3_);


                #endregion

                #region 更新syn表
                SqlParameter[] synPars = new SqlParameter[]{
                       new SqlParameter("@CorpID", corpId) 
                            };
                string sqlsyn = "update [synModule] set ServerTime=Getdate() where TableName='sysWageStru' and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlsyn, synPars);
                UpdateSyncState.updateSyncState(corpId, true);

                #endregion
                #region 执行VIEW返回结果
                FileHelper.WriteFile("进入VIEW状态");

                ParshHelper.CreateWhereText(whereDic);
                // Unlike Up, the window starts at the row's old iOrderID. After a downward swap
                // that value belongs to the neighbour, so the window holds the neighbour followed
                // by the moved row (3 and 5 in the example).
                SqlParameter[] pars4 = new SqlParameter[]{
                    new SqlParameter("@CorpID", corpId),
                    new SqlParameter("@iOrderID", iOrderID),
                     new SqlParameter("@Deleted", false),
                new SqlParameter("@StruType", struType)
                };
            

                sql = "select StruID,StruType,StruName,iDateAdd,iDateMod,Annul,iOrderID from (select row_number() over (order by iOrderID asc) as row_num,* from [sysWageStru] where  iOrderID>=@iOrderID and CorpID=@CorpID and Deleted=@Deleted and StruType=@StruType) t where row_num  between 1 and  2";


                



                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, pars4);
                viewResponse.data = JsonConvert.SerializeObject(dt, Newtonsoft.Json.Formatting.None, new DataTableConverter());
                viewResponse.message = "";
                viewResponse.statusCode = "ok";
                #endregion

            }
            catch (System.Exception ex)
            {
                viewResponse.message = "更新异常 :  " + ex.ToString();
                viewResponse.data = "";
                viewResponse.statusCode = "error";
            }
            return viewResponse;
        }

        /// <summary>
        /// Paged listing for one corporation. It counts the matching rows first and then fetches
        /// one ROW_NUMBER window. Filter keys carry their operator suffix (for example "CorpID="),
        /// and ParshHelper turns them into a WHERE clause plus parameters.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse pageResponse = new PageResponse();

            // The corporation filter is written into the caller's dictionary, replacing any
            // CorpID= value already there, so a caller cannot page through another corporation's
            // rows.
            whereDic["CorpID="] = corpId;
            // Soft-deleted rows are hidden by default. A caller who passes its own "Deleted="
            // entry, for example 1 to list deleted rows, keeps that value.
            if (!whereDic.Keys.Contains("Deleted="))
            {
                whereDic.Add("Deleted=", 0);
            }

            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            // With no ordering requested, rows are grouped by StruType and then by position inside
            // each type, which is the order that Up and Down maintain.
            if (orderText == string.Empty)
            {
                orderText = "Order by StruType Asc,iOrderID Asc";
            }

            string sql = string.Format("select count(0) from [sysWageStru] {0}", whereText);
            int rowCount = 0;
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, whereParas);
            // No matching rows means a successful response with zero row and column counts and no
            // data. The page query is skipped.
            if (rowCount <= 0)
            {
                pageResponse.rowCount = 0;
                pageResponse.columnCount = 0;
                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                return pageResponse;
            }

            // Converts the one-based page number to an inclusive row range. Example: page 3 of
            // size 20 gives rows 41 to 60. A page index of 0 or less falls back to the first page,
            // giving rows 1 to pageSize.
            int rowstart = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
            {
                rowstart = 1;
            }
            int rowend = rowstart + pageSize - 1;
            SqlParameter[] prams = new SqlParameter[]{
                new SqlParameter("@RowStart", rowstart),
                new SqlParameter("@RowEnd", rowend)
            };

            // The WHERE text and ORDER text are formatted into the statement, while the row bounds
            // and filter values travel as parameters. The window parameters are concatenated ahead
            // of the filter parameters.
            sql = string.Format(
                    "select StruID,StruType,StruName,iDateAdd,iDateMod,Annul,iOrderID from (select row_number() over ({0}) as RowIndex,* from [sysWageStru] {1}) t where RowIndex  between @RowStart and  @RowEnd",
                    orderText, whereText);
            try
            {
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, prams.Concat(whereParas).ToArray());
                pageResponse.data = JsonConvert.SerializeObject(dt, Newtonsoft.Json.Formatting.None, new DataTableConverter());
                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                pageResponse.rowCount = rowCount;
                pageResponse.columnCount = dt.Columns.Count;


            }
            catch (SqlException ex)
            {
                throw new Exception(ex.Message);
            }
            return pageResponse;
        }

        /// <summary>
        /// Returns at most one row matching the caller's filters within the corporation. No Deleted
        /// filter is added here, so soft-deleted rows can be returned when the filter matches them.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse viewResponse = new ViewResponse();
            try
            {
                whereDic["CorpID="] = corpId;
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

                // top(1) with no ORDER BY returns whichever matching row the server yields first.
                // A filter on StruID is what makes the result a specific row.
                string sql = string.Format("select top(1) * from [sysWageStru] {0} ", whereText);

                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, whereParas);
                viewResponse.data = JsonConvert.SerializeObject(dt, Newtonsoft.Json.Formatting.None, new DataTableConverter());
                viewResponse.message = "";
                viewResponse.statusCode = "ok";
            }
            catch (Exception ex)
            {
                viewResponse.message = ex.ToString();
                viewResponse.data = "";
                viewResponse.statusCode = "error";
            }
            return viewResponse;
        }

        /// <summary>
        /// Inserts a new structure at the end of its StruType group. It validates the name length,
        /// computes the next iOrderID, rejects duplicate live names, inserts, stamps sync state and
        /// then returns the new StruID in the message field.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {


            EditResponse editResponse = new EditResponse();
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                #region  获取IorderID


                // The record JSON must contain StruType and StruName. A missing key throws and is
                // reported by the catch as an error. A null name converts to an empty string and
                // passes the length check.
                int struType = Convert.ToInt32(record["StruType"]);
                String struName = Convert.ToString(record["StruName"]);


                Boolean isOverStr = false;
                // Names longer than 50 characters are rejected before any database access.
                if (struName.Length > 50)
                {
                    isOverStr = true;
                }

                if (isOverStr)
                {
                    editResponse.message = "字符超过限制！";
                    editResponse.statusCode = "error";
                    return editResponse;
                }

                // The next position is one past the highest iOrderID already used by this type and
                // corporation. Soft-deleted rows count toward that maximum.
                String sqlForIOrderID = String.Format("select MAX(iOrderID) from [sysWageStru] where  StruType={0} and CorpID={1} ", struType, corpId);

                String iStr = DbHelper.ExecuteScalar(Global.ConnStr, sqlForIOrderID).ToString();


                int i = 1;
                // An empty result means the type has no rows yet, so the new row starts at 1.
                // Otherwise it takes MAX + 1, for example 7 becomes 8.
                if (iStr != "")
                {
                    i = i + Convert.ToInt32(iStr);
                }
                #endregion

                #region 重名检查
                FileHelper.WriteFile("重名开始");
                 SqlParameter[] pars2 = new SqlParameter[]{ new SqlParameter("@StruName",struName),
                        
                  new SqlParameter("@StruType", struType), 
                      new SqlParameter("@CorpID", corpId)  };

                 // Duplicate check: any live row of the same type and corporation with the same
                 // name blocks the insert. The same name under another StruType is allowed.
                 sqlForIOrderID = String.Format("select StruID from [sysWageStru] where Deleted=0 And StruName=@StruName and StruType=@StruType and CorpID=@CorpID");
                     

                // A non-null scalar means at least one such row was found, so the add is refused
                // with an error status.
                if (DbHelper.ExecuteScalar(Global.ConnStr, sqlForIOrderID, pars2) != null)
                {
                    editResponse.message = "账户名称重名，添加失败。";
                    editResponse.statusCode = "error";
                    return editResponse;
                }
                #endregion

                // One timestamp is shared by iDateAdd and iDateMod, so a new row starts with equal
                // creation and modification times.
                DateTime dateTime = DateTime.Now;


                var nameParam = new SqlParameter("@StruName", struName);
                var typeParam = new SqlParameter("@StruType", struType);
                // New rows are always inserted as not annulled and not deleted, whatever the
                // record JSON contains for those fields.
                var annulParam = new SqlParameter("@Annul", false);
                var orderParam = new SqlParameter("@iOrderID", i);
                var dateAddParam = new SqlParameter("@iDateAdd", dateTime);
                var dateModParam = new SqlParameter("@iDateMod", dateTime);
                var corpIdParam = new SqlParameter("@CorpID", corpId);
                var deletedParam = new SqlParameter("@Deleted", false);
                SqlParameter[] pars = new SqlParameter[] { nameParam, typeParam, annulParam, orderParam, dateAddParam, dateModParam, corpIdParam, deletedParam };
                string sql = "insert into [sysWageStru] (StruName,StruType,Annul,CorpID,iOrderID,iDateAdd,iDateMod,Deleted)";
                sql += " values (@StruName,@StruType,@Annul,@CorpID,@iOrderID,@iDateAdd,@iDateMod,@Deleted)";
                int exeNum = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, pars);
                FileHelper.WriteFile("新增完成=" + exeNum);
                // The sync stamp and the ID lookup run only when the insert reports at least one
                // affected row.
                if (exeNum >= 1)
                {
                    #region 更新syn表
                    SqlParameter[] synPars = new SqlParameter[]{
                       new SqlParameter("@CorpID", corpId) 
                            };
                    string sqlsyn = "update [synModule] set ServerTime=Getdate() where TableName='sysWageStru' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlsyn, synPars);
                    UpdateSyncState.updateSyncState(corpId, true);

                    #endregion

                    SqlParameter[] pars4 = new SqlParameter[]{
                      new SqlParameter("@StruType", struType),
                      new SqlParameter("@StruName", struName), new SqlParameter("@Deleted",false),
                        new SqlParameter("@CorpID", corpId) 

                            };
                    // The new StruID is found by name, type and corporation among live rows. The
                    // duplicate check above is what makes this match a single row.
                    sql = string.Format("select StruID from [sysWageStru] where CorpID=@CorpID  and StruType=@StruType and StruName=@StruName and Deleted=@Deleted");


                    int recordID = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, pars4);

                    // On success the message field carries the new StruID as text, not a
                    // human-readable message.
                    editResponse.message = Convert.ToString(recordID);
                    editResponse.statusCode = "ok";
                }
                else
                {
                    editResponse.message = "新增失败，没有找到对应数据";
                    editResponse.statusCode = "error";
                }

            }
            catch (System.Exception ex)
            {
                editResponse.message = "新增异常 :  " + ex.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;
        }

        /// <summary>
        /// Updates type, name and annul flag of an existing row and refreshes iDateMod. The record
        /// JSON must contain StruID, StruType, StruName and Annul; a missing key or an
        /// unconvertible value ends in the catch.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {

                int struID = Convert.ToInt32(record["StruID"]);
                int struType = Convert.ToInt32(record["StruType"]);
                String struName = Convert.ToString(record["StruName"]);
                bool annul = Convert.ToBoolean(record["Annul"]);



                Boolean isOverStr = false;
                // The same 50-character limit as Add applies to the new name.
                if (struName.Length > 50)
                {
                    isOverStr = true;
                }

                if (isOverStr)
                {
                    editResponse.message = "字符超过限制！";
                    editResponse.statusCode = "error";
                    return editResponse;
                }

                FileHelper.WriteFile("进入更新状态");

                #region 重名检查
                SqlParameter[] pars2 = new SqlParameter[]{ new SqlParameter("@StruName",struName),
                        
                  new SqlParameter("@StruID", struID), 
                      new SqlParameter("@CorpID", corpId),
                new SqlParameter("@StruType", struType)  };

                // Duplicate check excluding the row itself: another live row of the target type
                // and corporation with this name blocks the edit. Keeping the row's own name
                // therefore does not fail.
                String sql = String.Format("select StruID from [sysWageStru] where Deleted=0 And StruName=@StruName and CorpID=@CorpID and StruID!=@StruID and StruType=@StruType");


                if (DbHelper.ExecuteScalar(Global.ConnStr, sql, pars2) != null)
                {
                    editResponse.message = "账户名称重名，添加失败。";
                    editResponse.statusCode = "error";
                    return editResponse;
                }
                #endregion

                #region 更新
                DateTime dateTime = DateTime.Now;
                SqlParameter[] pars = new SqlParameter[]{
                        new SqlParameter("@StruID",struID),
                     new SqlParameter("@StruType", struType),
                  
                        new SqlParameter("@StruName",struName),                   
                        new SqlParameter("@Annul",annul),
                        new SqlParameter("@iDateMod",dateTime),
                        new SqlParameter("@CorpID", corpId) 

                    };

                // iOrderID is left as it was, including when StruType changes. The CorpID
                // condition keeps the update inside the caller's corporation.
                sql = "update [sysWageStru]  set StruType=@StruType,StruName=@StruName,Annul=@Annul,iDateMod=@iDateMod where  StruID=@StruID and CorpID=@CorpID ";
                int exeNum = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, pars);
                FileHelper.WriteFile("更新完成=" + exeNum);
                // Zero affected rows means no row with that StruID exists for this corporation. In
                // that case the response is an error and no sync stamp is written.
                if (exeNum >= 1)
                {
                    #region 更新syn表
                    SqlParameter[] synPars = new SqlParameter[]{
                       new SqlParameter("@CorpID", corpId) 
                            };
                    string sqlsyn = "update [synModule] set ServerTime=Getdate() where TableName='sysWageStru' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlsyn, synPars);
                    UpdateSyncState.updateSyncState(corpId, true);



                    #endregion

                    editResponse.message = "";
                    editResponse.statusCode = "ok";
                }
                else
                {
                    editResponse.message = "更新失败，没有找到对应数据";
                    editResponse.statusCode = "error";
                }
                #endregion

            }
            catch (System.Exception ex)
            {
                editResponse.message = "更新异常 :  " + ex.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;
        }

        /// <summary>
        /// Soft-deletes one row by StruID within the corporation. The record JSON only needs
        /// StruID.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {

                int struID = Convert.ToInt32(record["StruID"]);
                SqlParameter[] pars = new SqlParameter[]{
                           new SqlParameter("@StruID",struID),
                           new SqlParameter("@CorpID", corpId) 
                    };
                // The row stays in the table with Deleted=1. Page hides it by default, and Up,
                // Down and the duplicate-name checks ignore it, but its iOrderID still counts
                // toward the maximum that Add uses.
                string sql = "Update [sysWageStru] Set Deleted=1 where StruID=@StruID and CorpID=@CorpID ";
                int exeNum = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, pars);

                FileHelper.WriteFile("re:" + exeNum);
                // Sync state is stamped only when a row was actually marked. An unknown StruID, or
                // one belonging to another corporation, gives an error status.
                if (exeNum >= 1)
                {
                    #region 更新syn表
                    SqlParameter[] synPars = new SqlParameter[]{
                       new SqlParameter("@CorpID", corpId) 
                            };
                    string sqlsyn = "update [synModule] set ServerTime=Getdate() where TableName='sysWageStru' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlsyn, synPars);
                    UpdateSyncState.updateSyncState(corpId, true);

                    #endregion
                    editResponse.message = "已执行删除操作。";
                    editResponse.statusCode = "ok";
                }
                else
                {
                    editResponse.message = "没有受影响行";
                    editResponse.statusCode = "error";
                }

            }

            catch (System.Exception ex)
            {

                // The exception is appended through string concatenation, which uses its ToString
                // text including the stack trace, the same as the other handlers.
                editResponse.message = "异常：" + ex;
                editResponse.statusCode = "error";
            }



            return editResponse;
        }
    }
}
