/*
 * Handles department records in the sysDept table, each scoped to one corporation. The records
 * form a two-level tree: a top-level department has ParentID 0, OrderIDB 0 and its own OrderIDA,
 * and a child takes its parent's OrderIDA plus an OrderIDB that orders it among its siblings.
 * Sorting by OrderIDA and then OrderIDB places each parent first, followed by its children. Up and
 * Down receive an XML request and swap a department with its neighbour: they swap OrderIDB values
 * inside one parent, or move whole OrderIDA groups for top-level departments. Page, View, Add,
 * Edit and Delete override the base service and read or write the same table. Each successful
 * write refreshes the sysDept row in synModule and calls UpdateSyncState.
 */
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace prileVex.Sys
{
    /// <summary>
    /// Every member reads or writes [sysDept] through DbHelper with Global.ConnStr, and every query
    /// is filtered by CorpID, so one corporation never sees another's departments.
    /// </summary>
    internal abstract class SysDept : prileVex.BaseService 
    {
        /// <summary>
        /// 上移
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public ViewResponse Up(string requestXml)
        {
            // The root element is renamed to ViewRequest so that the XML deserializes into
            // ViewRequest whatever root name the caller sent.
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            FileHelper.WriteFile("XML=" + requestXml);
            ViewRequest request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);
            int corpId = request.corpId;
            // strWhere is JSON; it becomes a dictionary, and only its DeptID entry is used by the
            // move logic.
            return Up(ParshHelper.JObjectToDictionaty(request.strWhere), corpId);
        }
        /// <summary>
        /// Moves one department up one place among its peers, returning ok or an error response; it
        /// never throws, because any exception is caught below and turned into an error status.
        /// </summary>
        private static ViewResponse Up(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse result = new ViewResponse();
        
            try
            {
                // A missing DeptID key throws KeyNotFoundException, which the catch below reports
                // as an error response.
                int deptID = Convert.ToInt32(whereDic["DeptID"]);

                SqlParameter[] sqlp = new SqlParameter[] { new SqlParameter("@CorpID", corpId), new SqlParameter("@DeptID", deptID)};
                string sql = "select OrderIDB,OrderIDA  from [sysDept] where DeptID=@DeptID and CorpID=@CorpID ";
                // Rows[0] throws when the DeptID does not exist for this corporation, so an
                // unknown department ends in the catch block rather than a not-found message.
                DataRow row = DbHelper.ExecuteDataTable(Global.ConnStr, sql, sqlp).Rows[0];

                int orderIDB = Convert.ToInt32(row["OrderIDB"].ToString());
                int orderIDa = Convert.ToInt32(row["OrderIDA"].ToString());

                // A positive OrderIDB marks a child department, which moves only within its
                // parent's group; otherwise the department is top-level and the whole OrderIDA
                // group moves.
                if (orderIDB > 0)
                {
                    SqlParameter[] sqlp_2 = new SqlParameter[] { 
                        new SqlParameter("@CorpID", corpId) , 
                        new SqlParameter("@OrderIDB", orderIDB ),
                        new SqlParameter("@OrderIDA", orderIDa) ,
                        new SqlParameter("@Deleted", false)};
                    // Finds the nearest non-deleted sibling above: the largest OrderIDB below the
                    // current one under the same OrderIDA, so the siblings are 1, 2, 5 and the
                    // current department is 5 gives 2.
                    sql = "Select MAX(OrderIDB) FROM [sysDept] WHERE OrderIDB<@OrderIDB and CorpID=@CorpID and Deleted=@Deleted and OrderIDA=@OrderIDA";
                    String orderIDB_small = DbHelper.ExecuteScalar(Global.ConnStr, sql, sqlp_2).ToString();

                    // An empty result means no smaller sibling exists; zero is also refused
                    // because OrderIDB 0 belongs to the top-level parent row, which shares this
                    // OrderIDA and must not be swapped with a child.
                    if (orderIDB_small == "" || Convert.ToInt32(orderIDB_small) == 0)
                    {
                        result.message = "同级已为顶部，不允许再往上移";
                        result.statusCode = "error";
                        return result;
                    }
                    int orderIDB_small_int = Convert.ToInt32(orderIDB_small);

                    SqlParameter[] sqlp_3 = new SqlParameter[] { 
                        new SqlParameter("@CorpID", corpId) ,                         
                        new SqlParameter("@OrderIDB", orderIDB_small_int ),
                        new SqlParameter("@OrderIDA", orderIDa)
                    };

                    // The sibling's DeptID is looked up by its OrderIDB inside the same OrderIDA,
                    // so this swap depends on OrderIDB values being unique within a group.
                    sql = "Select DeptID FROM [sysDept] WHERE OrderIDB=@OrderIDB and CorpID=@CorpID and OrderIDA=@OrderIDA";
                    int deptID_small = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql,  sqlp_3);
                                        
                    SqlParameter[] sqlpa = new SqlParameter[] { new SqlParameter("@CorpID", corpId) , 
                           new SqlParameter("@OrderIDB", orderIDB),
                           new SqlParameter("@DeptID", deptID_small) };
                    // The two updates swap the two OrderIDB values by DeptID, so no temporary
                    // value is needed: with current 5 and sibling 2, the sibling takes 5 and then
                    // the current row takes 2.
                    sql = string.Format("update  [sysDept] set OrderIDB=@OrderIDB WHERE DeptID=@DeptID and CorpID=@CorpID ");
                    DbHelper.ExecuteNonQuery(Global.ConnStr, sql, sqlpa);

                    SqlParameter[] sqlpb = new SqlParameter[] { new SqlParameter("@CorpID", corpId),                         
                           new SqlParameter("@OrderIDB", orderIDB_small_int ),                          
                           new SqlParameter("@DeptID", deptID)};
                    sql = string.Format("update  [sysDept] set OrderIDB=@OrderIDB WHERE DeptID=@DeptID and CorpID=@CorpID ");
                    DbHelper.ExecuteNonQuery(Global.ConnStr, sql, sqlpb);

                    result.message = "";
                    result.statusCode = "ok";

                }
                else
                {
                    SqlParameter[] sqlp_2 = new SqlParameter[] { 
                        new SqlParameter("@CorpID", corpId) , 
                        new SqlParameter("@OrderIDA", orderIDa),
                        new SqlParameter("@Deleted", false)};
                    // For a top-level department, finds the previous non-deleted OrderIDA in the
                    // corporation; each OrderIDA is shared by a parent and all its children, so
                    // the whole group moves.
                    sql = "Select MAX(OrderIDA) FROM [sysDept] WHERE OrderIDA<@OrderIDA and CorpID=@CorpID and Deleted=@Deleted ";
                    String orderIDa_small = DbHelper.ExecuteScalar(Global.ConnStr, sql, sqlp_2).ToString();
                    // An empty string means nothing lies above, so the call ends with an error
                    // before any update or sync refresh runs.
                    if (orderIDa_small == "")
                    {
                        result.message = "同级已为顶部，不允许再往上移";
                        result.statusCode = "error";
                        return result;
                    }

                    int orderIDa_small_int = Convert.ToInt32(orderIDa_small);
                    // One more than the corporation's highest OrderIDA, counting deleted rows,
                    // gives a free value used as a parking slot during the three-step swap below.
                    sql = string.Format("select MAX(OrderIDA) from [sysDept] WHERE  CorpID={0} ", corpId);
                    int orderIDa_BigMax = 1 + DbHelper.ExecuteScalar<int>(Global.ConnStr, sql);

                    SqlParameter[] sqlpa = new SqlParameter[] { 
                           new SqlParameter("@CorpID", corpId) ,                         
                           new SqlParameter("@OrderIDA", orderIDa_small_int),
                           new SqlParameter("@orderIdaMax", orderIDa_BigMax),
                           new SqlParameter("@Deleted", false)
                    };
                    // Step one parks every row of the upper group (parent and children) at the
                    // free value; without it, step two would merge both groups under one OrderIDA
                    // and they could no longer be told apart.
                    sql = string.Format("update  [sysDept] set OrderIDA=@orderIdaMax WHERE OrderIDA=@OrderIDA and CorpID=@CorpID ");
                    DbHelper.ExecuteNonQuery(Global.ConnStr, sql, sqlpa);

                    SqlParameter[] sqlpb = new SqlParameter[] { new SqlParameter("@CorpID", corpId),                         
                           new SqlParameter("@OrderIDA", orderIDa),                          
                           new SqlParameter("@OrderIDA_small", orderIDa_small_int)};
                    // Step two moves the current group into the upper group's old slot.
                    sql = string.Format("update [sysDept] set OrderIDA=@OrderIDA_small WHERE OrderIDA=@OrderIDA and CorpID=@CorpID ");
                    DbHelper.ExecuteNonQuery(Global.ConnStr, sql, sqlpb);

                    SqlParameter[] sqlpc = new SqlParameter[] { 
                            new SqlParameter("@CorpID", corpId) ,  
                            new SqlParameter("@OrderIDA", orderIDa),  
                            new SqlParameter("@orderIdaMax", orderIDa_BigMax)};
                           
                    // Step three moves the parked group into the current group's old slot; with
                    // current 5, upper 3 and highest 7, group 3 goes to 8, group 5 to 3, and group
                    // 8 to 5.
                    sql = string.Format("update [sysDept] set OrderIDA=@OrderIDA WHERE  OrderIDA=@orderIdaMax AND CorpID=@CorpID ");
                    DbHelper.ExecuteNonQuery(Global.ConnStr, sql,sqlpc);
                    result.message = "";
                    result.statusCode = "ok";
                }

                // After a successful move the ServerTime of the sysDept entry in synModule is
                // stamped and the sync state is flagged, so that clients can see the table
                // changed.
                SqlParameter[] sqlp_synTableState = new SqlParameter[] { new SqlParameter("@CorpID", corpId) };
                sql = "update [synModule] set ServerTime=Getdate() where TableName='sysDept' and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, sqlp_synTableState);
                UpdateSyncState.updateSyncState(corpId, true);
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, is returned in the message, and
                // data is cleared.
                result.message = "更新异常 :  " + ex;
                result.data = "";
                result.statusCode = "error";
            }
            return result;
        }

        /// <summary>
        /// 下移
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public ViewResponse Down(string requestXml)
        {

            // Follows the same request path as Up, with an extra log of the raw strWhere JSON
            // before it is parsed.
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            FileHelper.WriteFile("XML=" + requestXml);
            ViewRequest request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);
            int corpId = request.corpId;
            FileHelper.WriteFile("request.strWhere=" + request.strWhere);
            return Down(ParshHelper.JObjectToDictionaty(request.strWhere), corpId);     
        }

            /// <summary>
            /// 下移
            /// </summary>
            /// <param name="whereDic"></param>
            /// <param name="corpId"></param>
            /// <returns></returns>
        private static ViewResponse Down(Dictionary<string, object> whereDic, int corpId)
        {
            // Mirror of Up: swaps the department with the next one below it, using MIN over larger
            // values where Up uses MAX over smaller ones.
            ViewResponse result = new ViewResponse();

            try
            {
                // As in Up, a missing key or non-numeric DeptID ends in the catch block with an
                // error response.
                int deptID = Convert.ToInt32(whereDic["DeptID"]);

                SqlParameter[] sqlp = new SqlParameter[] { new SqlParameter("@CorpID", corpId) ,
                         new SqlParameter("@DeptID", deptID)  };
                string sql = "select OrderIDB,OrderIDA  from [sysDept] where DeptID=@DeptID and CorpID=@CorpID ";
                // A department that does not exist throws on Rows[0]; the catch turns that into an
                // error response.
                DataRow row = DbHelper.ExecuteDataTable(Global.ConnStr, sql, sqlp).Rows[0];

                int orderIDB = Convert.ToInt32(row["OrderIDB"].ToString());
                int orderIDa = Convert.ToInt32(row["OrderIDA"].ToString());

                // A positive OrderIDB marks a child that moves among its siblings; otherwise the
                // top-level group moves.
                if (orderIDB > 0)
                {
                    SqlParameter[] sqlp_2 = new SqlParameter[] {
                        new SqlParameter("@CorpID", corpId) , 
                        new SqlParameter("@OrderIDA", orderIDa) ,
                        new SqlParameter("@OrderIDB", orderIDB ),
                        new SqlParameter("@Deleted", false)};

                    // Finds the nearest non-deleted sibling below: the smallest OrderIDB above the
                    // current one under the same OrderIDA, so siblings 1, 3, 4 with the current at
                    // 1 gives 3.
                    sql = "Select MIN(OrderIDB) FROM [sysDept] WHERE OrderIDB>@OrderIDB and CorpID=@CorpID and OrderIDA=@OrderIDA and Deleted=@Deleted ";
                    String orderIDB_big = DbHelper.ExecuteScalar(Global.ConnStr, sql, sqlp_2).ToString();

                    FileHelper.WriteFile("对象等于:" + orderIDB_big);

                    // Only the empty result needs checking here, because a MIN over values greater
                    // than a positive OrderIDB can never be zero.
                    if (orderIDB_big == "")
                    {
                        result.message = "同级已为底部，不允许再往下移";
                        result.statusCode = "error";
                        return result;
                    }
                    int orderIDB_Big_int = Convert.ToInt32(orderIDB_big);            
                    SqlParameter[] sqlp_3 = new SqlParameter[] { 
                        new SqlParameter("@CorpID", corpId) , 
                        new SqlParameter("@OrderIDB", orderIDB_Big_int ),
                        new SqlParameter("@OrderIDA", orderIDa), 
                    };
                    // As in Up, the sibling is located by OrderIDB within the OrderIDA group, with
                    // no Deleted filter.
                    sql = "Select DeptID FROM [sysDept] WHERE OrderIDB=@OrderIDB and CorpID=@CorpID AND OrderIDA=@OrderIDA ";
                    int deptID_big = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, sqlp_3);

                    SqlParameter[] sqlpa = new SqlParameter[] { new SqlParameter("@CorpID", corpId) ,                         
                           new SqlParameter("@OrderIDB", orderIDB), 
                           new SqlParameter("@DeptID", deptID_big) };
                    // The two updates swap the OrderIDB values by DeptID: the lower sibling takes
                    // the current value, then the current row takes the sibling's.
                    sql = string.Format("update  [sysDept] set OrderIDB=@OrderIDB WHERE DeptID=@DeptID and CorpID=@CorpID ");
                    DbHelper.ExecuteNonQuery(Global.ConnStr, sql, sqlpa);

                    SqlParameter[] sqlpb = new SqlParameter[] { new SqlParameter("@CorpID", corpId) ,                         
                        new SqlParameter("@OrderIDB", orderIDB_Big_int) ,                           
                        new SqlParameter("@DeptID", deptID)};
                    sql = string.Format("update  [sysDept] set OrderIDB=@OrderIDB WHERE DeptID=@DeptID and CorpID=@CorpID ");
                    DbHelper.ExecuteNonQuery(Global.ConnStr, sql, sqlpb);

                    result.message = "";
                    result.statusCode = "ok";

                }
                else
                {
                    SqlParameter[] sqlp_2 = new SqlParameter[] { 
                        new SqlParameter("@CorpID", corpId) , 
                        new SqlParameter("@OrderIDA", orderIDa),
                        new SqlParameter("@Deleted", false)};

                    // Next non-deleted top-level OrderIDA after the current one; an empty result
                    // means the department is already last.
                    sql = "Select MIN(OrderIDA) FROM [sysDept] WHERE OrderIDA>@OrderIDA and CorpID=@CorpID and Deleted=@Deleted ";
                    String orderIDa_big = DbHelper.ExecuteScalar(Global.ConnStr, sql, sqlp_2).ToString();
                    if (orderIDa_big == "")
                    {
                        result.message = "同级已为底部，不允许再往下移";
                        result.statusCode = "error";
                        return result;
                    }

                    int orderIDa_big_int = Convert.ToInt32(orderIDa_big);
                    // A free OrderIDA one above the corporation's maximum serves as the parking
                    // slot for the group swap below.
                    sql = string.Format("select MAX(OrderIDA) from [sysDept] WHERE  CorpID={0} ", corpId);
                    int orderIDa_BigMax = 1 + DbHelper.ExecuteScalar<int>(Global.ConnStr, sql);

                    SqlParameter[] sqlpa = new SqlParameter[] { new SqlParameter("@CorpID", corpId) ,                         
                           new SqlParameter("@OrderIDA", orderIDa_big_int),
                           new SqlParameter("@ordeIdaMax", orderIDa_BigMax),
                           new SqlParameter("@Deleted", false)
                    };

                    // Parks the lower group at the free value, moves the current group down into
                    // its slot, then moves the parked group into the current group's old slot;
                    // with current 2, lower 4 and highest 6, group 4 goes to 7, group 2 to 4, and
                    // group 7 to 2.
                    sql = string.Format("update  [sysDept] set OrderIDA=@ordeIdaMax WHERE OrderIDA=@OrderIDA and CorpID=@CorpID ");
                    DbHelper.ExecuteNonQuery(Global.ConnStr, sql, sqlpa);

                    SqlParameter[] sqlpb = new SqlParameter[] { new SqlParameter("@CorpID", corpId),                         
                           new SqlParameter("@OrderIDA", orderIDa),                          
                           new SqlParameter("@OrderIDA_small", orderIDa_big_int)};
                    // The parameter named OrderIDA_small carries the larger value here; the
                    // statement moves the current group into the lower group's old OrderIDA.
                    sql = string.Format("update [sysDept] set OrderIDA=@OrderIDA_small WHERE OrderIDA=@OrderIDA and CorpID=@CorpID ");
                    DbHelper.ExecuteNonQuery(Global.ConnStr, sql, sqlpb);

                    SqlParameter[] sqlpc = new SqlParameter[] { 
                            new SqlParameter("@CorpID", corpId) ,    
                            new SqlParameter("@OrderIDA", orderIDa),  
                            new SqlParameter("@ordeIdaMax", orderIDa_BigMax)                    
                    };
                    sql = string.Format("update [sysDept] set OrderIDA=@OrderIDA WHERE  OrderIDA=@ordeIdaMax AND CorpID=@CorpID ");
                    DbHelper.ExecuteNonQuery(Global.ConnStr, sql, sqlpc);
                    result.message = "";
                    result.statusCode = "ok";
                }

                // Reached only after a successful swap, because the boundary cases return early
                // and skip the sync refresh.
                SqlParameter[] sqlp_synTableState = new SqlParameter[] { new SqlParameter("@CorpID", corpId) };
                sql = "update [synModule] set ServerTime=Getdate() where TableName='sysDept' and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, sqlp_synTableState);
                UpdateSyncState.updateSyncState(corpId, true);
            }
            catch (Exception ex)
            {
                // Errors are reported in the response with the exception text rather than
                // rethrown.
                result.message = "更新异常 :  " + ex;
                result.data = "";
                result.statusCode = "error";
            }
            return result;
        }

        /// <summary>
        /// Returns one page of departments as DataTable JSON, plus the total row count, by running
        /// a count query followed by a ROW_NUMBER window query over the same WHERE clause.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();
            // Dictionary keys carry their comparison operator ("CorpID="), which ParshHelper turns
            // into WHERE text; the corporation filter is always forced, overwriting any caller
            // value.
            whereDic["CorpID="] = corpId;
            // Deleted rows are hidden unless the caller supplies its own Deleted= condition, for
            // example to list deleted departments.
            if (!whereDic.Keys.Contains("Deleted="))
            {
                whereDic.Add("Deleted=", 0);
            }
            string where = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            String orderText = ParshHelper.CreateOrderText(orderDic);
            // The default order lists each top-level department followed by its children, in the
            // order Up and Down maintain.
            if (orderText.Equals(string.Empty))
            {
                orderText = "Order by OrderIDA Asc,OrderIDB Asc";
            }
            string sql = string.Format("select count(0)  from [sysDept] {0}", where);
            int rows = 0;
            FileHelper.WriteFile("SQL:" + sql);
            rows = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, whereParas);

            // With no matching rows, the response is ok with zero counts and no data, and the page
            // query is skipped.
            if (rows <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 0;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }
            // Page numbers start at 1: pageIndex 3 with pageSize 20 gives firstRow 41 and lastRow
            // 60; a pageIndex of zero or below falls back to the first page.
            int firstRow = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
            {
                firstRow = 1;
            }
            int lastRow = firstRow + pageSize - 1;
            SqlParameter[] sqlpas = new SqlParameter[] { new SqlParameter("@RowStart", firstRow), new SqlParameter("@RowEnd", lastRow) };
            // The same WHERE text and parameters are used in the inner query, so the row numbers
            // cover only the filtered rows, in the chosen order.
            sql = string.Format(@"select DeptID,DeptName,iDateAdd,iDateMod,Annul,ParentID,OrderIDA,OrderIDB from 
                    (select row_number() over ({0}) as row_num,* from [sysDept] {1}  ) t where row_num  between @RowStart and  @RowEnd", orderText, where);
            try
            {
                // The paging parameters go first and the WHERE parameters after them, so the two
                // sets must not share names.
                DataTable tb = DbHelper.ExecuteDataTable(Global.ConnStr, sql, sqlpas.Concat(whereParas).ToArray());
                // DataTableConverter serializes the table as a JSON array of row objects, which is
                // placed in data.
                response.data = JsonConvert.SerializeObject(tb, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = rows;
                response.columnCount = tb.Columns.Count;
            }
            catch (SqlException e)
            {
                // Only SqlException from the page query is converted, and it is rethrown as a
                // plain Exception carrying just its message; errors from the count query propagate
                // unchanged.
                throw new Exception(e.Message);
            }
            return response;
        }


        /// <summary>
        /// Returns the first department matching the given conditions, or an empty table,
        /// serialized to JSON; unlike Page, no Deleted filter is added, so deleted rows can be
        /// returned.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {
                // The corporation condition is forced so the lookup cannot reach another
                // corporation's rows.
                whereDic["CorpID="] = corpId;
               string where = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
               // Without an ORDER BY, top(1) returns an arbitrary match when several rows qualify.
               String sql = String.Format("select top(1) * from [sysDept] {0} ", where);
                DataTable tb = DbHelper.ExecuteDataTable(Global.ConnStr, sql, whereParas);
                response.data = JsonConvert.SerializeObject(tb, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {              
               // Any failure, including SQL errors, becomes an error response holding the full
               // exception text.
               response.message = ex.ToString();
               response.data = "";
               response.statusCode = "error";
            }
            return response;
        }

        /// <summary>
        /// Inserts a department as top-level (ParentDeptID 0) or as a child of an existing
        /// department, and returns the new DeptID as text in message.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();

            // The JSON is parsed before the try block, so a parse failure is not caught here.
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                // Both keys must be present; a missing key throws and is reported by the catch
                // block.
                int ParentDeptID = Convert.ToInt32(record["ParentDeptID"]);
                String DeptName = Convert.ToString(record["DeptName"]);

                Boolean Length_InLEGAL = false;

                // Names longer than 50 characters are refused before any database access.
                if (DeptName.Length > 50)    //必须小于等于50字
                {
                    Length_InLEGAL = true;
                }

                if (Length_InLEGAL)
                {
                    response.message = "字符超过限制！";  //格式不规范
                    response.statusCode = "error";
                    return response;
                }

                SqlParameter[] sqlp_Same = new SqlParameter[] { 
                        new SqlParameter("@CorpID", corpId),
                        new SqlParameter("@DeptName", DeptName)//必须小于等于50字
                }; 
                // Names must be unique among the corporation's non-deleted departments; the new
                // DeptID is later fetched by this same name, which depends on that uniqueness.
                string sql_Same = "select DeptID from [sysDept] where Deleted=0 And CorpID=@CorpID " +
                                 " AND DeptName=@DeptName";
                // Any non-null scalar means a row with that name exists, so the insert is refused.
                if (DbHelper.ExecuteScalar(Global.ConnStr, sql_Same, sqlp_Same) != null)
                {
                    response.message = "部门名称重名，添加失败。";
                    response.statusCode = "error";
                    return response;
                }


                DateTime dtInsert = DateTime.Now;

                // ParentDeptID 0 creates a top-level department at the end of the corporation's
                // order.
                if (ParentDeptID == 0)
                {
                    SqlParameter[] sqlp = new SqlParameter[] { new SqlParameter("@CorpID", corpId) };
                    // OrderIDA becomes the highest existing value plus one, deleted rows included,
                    // or 1 when the corporation has no departments yet; a maximum of 6 gives 7.
                    string sql = "select MAX(OrderIDA) from [sysDept] where  CorpID=@CorpID ";
                    String OrderIDA_str = DbHelper.ExecuteScalar(Global.ConnStr, sql, sqlp).ToString();
                    int orderIDa = 1;
                    if (OrderIDA_str != "")
                    {
                        orderIDa += Convert.ToInt32(OrderIDA_str);
                    }

                    FileHelper.WriteFile("Dept_add 最大　");
                    // Only top-level departments are inserted with isClass true, and child
                    // departments with false; ParentID and OrderIDB are both 0 here.
                    Boolean isclass = true;
                    int orderb = 0;
                    SqlParameter[] sqlpa = new SqlParameter[] { 
                        new SqlParameter("@CorpID", corpId), 
                        new SqlParameter("@ParentID", orderb),
                        new SqlParameter("@DeptName", DeptName ),                        
                        new SqlParameter("@OrderIDA", orderIDa), 
                        new SqlParameter("@OrderIDB", orderb),
                        new SqlParameter("@iDateAdd", dtInsert), 
                        new SqlParameter("@iDateMod", dtInsert), 
                        new SqlParameter("@isClass", isclass),                         
                        new SqlParameter("@Annul", false) ,
                        new SqlParameter("@Deleted", false),
                    };
                    sql = "insert into [sysDept](DeptName,ParentID,OrderIDA,OrderIDB,isClass,Annul,CorpID,iDateAdd,iDateMod,Deleted) values" +
                        "(@DeptName,@ParentID,@OrderIDA,@OrderIDB,@isClass,@Annul,@CorpID,@iDateAdd,@iDateMod,@Deleted) ";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, sql, sqlpa);


                    // This branch stamps the synModule time; the child branch below also calls
                    // UpdateSyncState.
                    SqlParameter[] sqlp_synTableState = new SqlParameter[] { new SqlParameter("@CorpID", corpId) };
                    sql = "update [synModule] set ServerTime=Getdate() where TableName='sysDept' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, sqlp_synTableState);

                    SqlParameter[] sqlp_newId = new SqlParameter[] { 
                        new SqlParameter("@CorpID", corpId),
                        new SqlParameter("@DeptName", DeptName)
                    };
                    // The new key is found by name, which is unique among non-deleted rows because
                    // of the check above.
                    sql = "select DeptID from [sysDept] where CorpID=@CorpID  and DeptName=@DeptName and Deleted=0";

                    int deptId = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, sqlp_newId);
                    response.message = Convert.ToString(deptId);
                    response.statusCode = "ok";
                }
                else
                {
                    SqlParameter[] sqlp = new SqlParameter[] { 
                        new SqlParameter("@CorpID", corpId) ,
                        new SqlParameter("@DeptID", ParentDeptID)
                    };
                    // A child shares its parent's OrderIDA, so Page sorts it directly under the
                    // parent.
                    string sql = "select OrderIDA from [sysDept] where DeptID=@DeptID and CorpID=@CorpID  ";
                    object OrderIDA_str = DbHelper.ExecuteScalar(Global.ConnStr, sql, sqlp);
                    int orderIDa = 1;
                    if (OrderIDA_str.ToString() != "")
                    {
                        orderIDa = Convert.ToInt32(OrderIDA_str);
                    }

                    SqlParameter[] sqlp_1 = new SqlParameter[] { 
                        new SqlParameter("@CorpID", corpId),
                        new SqlParameter("@ParentID", ParentDeptID) 
                    };
                    // The child's OrderIDB is one above the largest OrderIDB among the parent's
                    // existing children, deleted ones included, or 1 for a first child; children
                    // at 1 and 3 give 4.
                    string sql_1 = "select MAX(OrderIDB) from [sysDept] where ParentID=@ParentID and CorpID=@CorpID ";
                    object _orderIDB = DbHelper.ExecuteScalar(Global.ConnStr, sql_1, sqlp_1);
                    int orderIDb = 1;
                    if (Convert.ToString(_orderIDB) != "")
                    {
                        orderIDb += Convert.ToInt32(_orderIDB);
                    }

                    // A child row is inserted with isClass false and its ParentID set to the given
                    // parent.
                    Boolean isclass = false;
                    SqlParameter[] sqlpadd = new SqlParameter[] { 
                        new SqlParameter("@CorpID", corpId ), 
                        new SqlParameter("@ParentID", ParentDeptID),
                        new SqlParameter("@DeptName", DeptName),
                        new SqlParameter("@OrderIDA", orderIDa ),
                        new SqlParameter("@OrderIDB", orderIDb), 
                        new SqlParameter("@iDateAdd", dtInsert), 
                        new SqlParameter("@iDateMod", dtInsert),
                        new SqlParameter("@isClass", isclass ),                         
                        new SqlParameter("@Annul", false),                    
                        new SqlParameter("@Deleted", false),
                        };

                     sql = "insert into [sysDept](DeptName,ParentID,OrderIDA,OrderIDB,isClass,Annul,CorpID,iDateAdd,iDateMod,Deleted) values" +
                        "(@DeptName,@ParentID,@OrderIDA,@OrderIDB,@isClass,@Annul,@CorpID,@iDateAdd,@iDateMod,@Deleted) ";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, sql, sqlpadd);


                    SqlParameter[] sqlp_synTableState = new SqlParameter[] { new SqlParameter("@CorpID", corpId) };
                    sql = "update [synModule] set ServerTime=Getdate() where TableName='sysDept' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, sqlp_synTableState);
                    // The sync state is flagged after the synModule timestamp is updated and
                    // before the new DeptID is read.
                    UpdateSyncState.updateSyncState(corpId, true);

                    SqlParameter[] sqlp_newId = new SqlParameter[] { 
                        new SqlParameter("@CorpID", corpId),
                        new SqlParameter("@DeptName", DeptName)
                    };
                    // The new DeptID comes back in message as text rather than in data.
                    sql = "select DeptID from [sysDept] where CorpID=@CorpID  and DeptName=@DeptName  and Deleted=0";
                    int deptId = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, sqlp_newId);
                    response.message = Convert.ToString(deptId);
                    response.statusCode = "ok";
                }


            }
            catch (Exception ex)
            {
                response.message = "更新异常 :  " + ex;
                response.statusCode = "error";
            }
            return response;
        }
        /// <summary>
        /// Updates a department. A request that changes Annul changes only the annul flag; other
        /// requests may rename the department and move it to a different parent, with new order
        /// keys.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {

            EditResponse response = new EditResponse();
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                // All four keys are required; a missing key or a bad conversion is reported by the
                // catch block.
                int deptID = Convert.ToInt32(record["DeptID"]);
                Boolean annul = Convert.ToBoolean(record["Annul"]);
                String DeptName = Convert.ToString(record["DeptName"]);
                int parentID = Convert.ToInt32(record["ParentID"]);

                Boolean Length_InLEGAL = false;
                if (DeptName.Length > 50)    //必须小于等于50字
                {
                    Length_InLEGAL = true;
                }

                if (Length_InLEGAL)
                {
                    response.message = "字符超过限制！";  //格式不规范
                    response.statusCode = "error";
                    return response;
                }
                SqlParameter[] sqlp = new SqlParameter[] { 
                    new SqlParameter("@DeptID", deptID) ,
                    new SqlParameter("@CorpID", corpId)
                };
                // The current Annul and ParentID are read so the method can detect which kind of
                // change was requested.
                String sql = "select Annul,ParentID,OrderIDB from [sysDept] where CorpID=@CorpID and DeptID=@DeptID";
                DataRow row = DbHelper.ExecuteDataRow(Global.ConnStr, sql, sqlp);
                FileHelper.WriteFile("获得PlanBows, PlanBoms");


                Boolean annul_Old = Convert.ToBoolean(row["Annul"]);
                int _ParentId = Convert.ToInt32(row["ParentID"].ToString());

                // When Annul changes, only the annul flag and iDateMod are written; a new name or
                // parent in the same request is ignored.
                if (annul_Old != annul)
                {
                    SqlParameter[] sqlpa = new SqlParameter[] { 
                         new SqlParameter("@Annul", annul), 
                         new SqlParameter("@DeptID", deptID), 
                         new SqlParameter("@iDateMod", DateTime.Now),
                         new SqlParameter("@CorpID", corpId)
                        };

                    // The branch depends on the requested ParentID, not the stored one: 0 treats
                    // the department as top-level.
                    if (parentID == 0)
                    {
                        if (annul)
                        {
                            // Annulling a top-level department also annuls every department whose
                            // ParentID is this one.
                            sql = "update [sysDept]  set Annul=@Annul,iDateMod=@iDateMod  where ( DeptID=@DeptID or ParentID=@DeptID) and CorpID=@CorpID ";
                            DbHelper.ExecuteNonQuery(Global.ConnStr, sql, sqlpa);
                        }
                        else
                        {
                            // Restoring a top-level department restores only that row; its
                            // children keep their own flags.
                            sql = "update [sysDept]  set Annul=@Annul,iDateMod=@iDateMod  where  DeptID=@DeptID  and CorpID=@CorpID ";
                            DbHelper.ExecuteNonQuery(Global.ConnStr, sql, sqlpa);
                        }
                    }
                    else
                    {
                        if (annul == true)
                        {
                            // Annulling a child affects only that child.
                            sql = "update [sysDept]  set Annul=@Annul,iDateMod=@iDateMod  where  DeptID=@DeptID  and CorpID=@CorpID ";
                            DbHelper.ExecuteNonQuery(Global.ConnStr, sql, sqlpa);
                        }
                        else
                        {
                            SqlParameter[] sqlpa_1 = new SqlParameter[] { 
                                new SqlParameter("@Annul", annul), 
                                new SqlParameter("@DeptID", deptID),
                                new SqlParameter("@ParentID", parentID), 
                                new SqlParameter("@iDateMod", DateTime.Now),
                                new SqlParameter("@CorpID", corpId)
                            };
                            // Restoring a child also restores its parent, so a restored child does
                            // not sit under an annulled parent.
                            sql = "update [sysDept]  set Annul=@Annul,iDateMod=@iDateMod  where ( DeptID=@DeptID or DeptID=@ParentID)  and CorpID=@CorpID ";
                            DbHelper.ExecuteNonQuery(Global.ConnStr, sql, sqlpa_1);
                        }
                    }
                    response.statusCode = "ok";
                }
                else
                {
                    SqlParameter[] sqlp_Same = new SqlParameter[] { 
                        new SqlParameter("@DeptName", DeptName),                        
                        new SqlParameter("@DeptID", deptID),                    
                        new SqlParameter("@CorpID", corpId),
                    };
                    // The name must stay unique among non-deleted departments, excluding this
                    // department itself.
                    sql = "select DeptID from [sysDept] where Deleted=0 And DeptName=@DeptName and CorpID=@CorpID and DeptID!=@DeptID";
                    if (DbHelper.ExecuteScalar(Global.ConnStr, sql, sqlp_Same) != null)
                    {
                        response.message = "部门名称重名，添加失败。";
                        response.statusCode = "error";
                        return response;
                    }

                    // A department with non-deleted children cannot be given a parent, which keeps
                    // the tree at two levels.
                    sql = "select count(0) from [sysDept] where Deleted=0 and CorpID=@CorpID and ParentID=@DeptID";
                    if (DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, sqlp_Same) > 0 && parentID > 0)
                    {
                        response.statusCode = "error";
                        response.message = "当前部门已作为其它部门的父部门，不允许再次设置父部门！";
                        return response;
                    }

                    // When the parent is unchanged, the order keys stay as they are and only name,
                    // Annul and ParentID are written.
                    if (_ParentId == parentID)
                    {
                        SqlParameter[] sqlpa = new SqlParameter[] {                          
                         new SqlParameter("@DeptID", deptID), 
                         new SqlParameter("@Annul", annul), 
                         new SqlParameter("@DeptName", DeptName), 
                         new SqlParameter("@iDateMod", DateTime.Now),
                         new SqlParameter("@ParentID", parentID),
                         new SqlParameter("@CorpID", corpId)
                        };

                        sql = "update [sysDept]  set Annul=@Annul,ParentID=@ParentID,DeptName=@DeptName,iDateMod=@iDateMod  where  DeptID=@DeptID and CorpID=@CorpID ";
                        DbHelper.ExecuteNonQuery(Global.ConnStr, sql, sqlpa);

                        response.statusCode = "ok";
                        FileHelper.WriteFile("更新完成");
                    }
                    else
                    {

                        SqlParameter[] sqlp_11 = new SqlParameter[] { new SqlParameter("@CorpID", corpId) , new SqlParameter("@DeptID", parentID) };
                        // Moving a child to top level appends it after every existing OrderIDA and
                        // resets its OrderIDB to 0.
                        if (parentID <= 0 && _ParentId > 0)
                        {                         
                            // The highest OrderIDA plus one, deleted rows included, or 1 when the
                            // table is empty for this corporation.
                            sql = "select MAX(OrderIDA) from [sysDept] where  CorpID=@CorpID ";
                            String OrderIDA_str = DbHelper.ExecuteScalar(Global.ConnStr, sql, sqlp_11).ToString();
                            int orderIDa = 1;
                            if (OrderIDA_str != "")
                            {
                                orderIDa += Convert.ToInt32(OrderIDA_str);
                            }

                            SqlParameter[] sqlpa = new SqlParameter[] { 
                            new SqlParameter("@DeptID", deptID), 
                            new SqlParameter("@Annul", annul), 
                            new SqlParameter("@DeptName", DeptName), 
                            new SqlParameter("@iDateMod", DateTime.Now),                             
                            new SqlParameter("@OrderIDA", orderIDa),
                            new SqlParameter("@ParentID", parentID),
                            new SqlParameter("@CorpID", corpId)
                        };

                            // OrderIDB 0 marks the row as top-level for Up, Down and the default
                            // sort.
                            sql = "update [sysDept]  set Annul=@Annul,ParentID=@ParentID,OrderIDA=@OrderIDA,OrderIDB=0,DeptName=@DeptName,iDateMod=@iDateMod  where  DeptID=@DeptID and CorpID=@CorpID ";
                            DbHelper.ExecuteNonQuery(Global.ConnStr, sql, sqlpa);

                            response.statusCode = "ok";
                        }
                        else
                        {
                            
                            SqlParameter[] sqlp_parent = new SqlParameter[] { 
                                new SqlParameter("@CorpID", corpId) ,
                                new SqlParameter("@DeptID", parentID)
                            };
                            // Any other change of parent places the department under the new
                            // parent: it takes the parent's OrderIDA.
                            sql = "select OrderIDA from [sysDept] where DeptID=@DeptID and CorpID=@CorpID  ";
                            object OrderIDA_str = DbHelper.ExecuteScalar(Global.ConnStr, sql, sqlp_parent);
                            int orderIDa = 1;
                            if (OrderIDA_str.ToString() != "")
                            {
                                orderIDa = Convert.ToInt32(OrderIDA_str);
                            }

                            SqlParameter[] sqlp_1 = new SqlParameter[] {
                                new SqlParameter("@CorpID", corpId), 
                                new SqlParameter("@DeptID", parentID) ,
                            };
                            // It is also appended after the new parent's existing children; parent
                            // OrderIDA 4 with children up to OrderIDB 2 gives OrderIDA 4 and
                            // OrderIDB 3.
                            sql = "select MAX(OrderIDB) from [sysDept] where ParentID=@DeptID and CorpID=@CorpID ";
                            object _orderIDB = DbHelper.ExecuteScalar(Global.ConnStr, sql, sqlp_1);
                            int orderIDb = 1;
                            if (Convert.ToString(_orderIDB) != "")
                            {
                                orderIDb += Convert.ToInt32(_orderIDB);
                            }

                            SqlParameter[] sqlpa = new SqlParameter[] { 
                            new SqlParameter("@DeptID", deptID), 
                            new SqlParameter("@Annul", annul), 
                            new SqlParameter("@DeptName", DeptName), 
                            new SqlParameter("@iDateMod", DateTime.Now),
                            new SqlParameter("@OrderIDB", orderIDb),
                            new SqlParameter("@OrderIDA", orderIDa),
                            new SqlParameter("@ParentID", parentID),
                            new SqlParameter("@CorpID", corpId)
                        };
                            sql = "update [sysDept]  set Annul=@Annul,ParentID=@ParentID,OrderIDA=@OrderIDA,OrderIDB=@OrderIDB,DeptName=@DeptName,iDateMod=@iDateMod  where  DeptID=@DeptID and CorpID=@CorpID ";
                            DbHelper.ExecuteNonQuery(Global.ConnStr, sql, sqlpa);
                            response.statusCode = "ok";
                        }  
                    }
                }
                // Successful paths refresh the synModule timestamp and the sync state, then clear
                // the message.
                if (response.statusCode == "ok")
                {
                    SqlParameter[] sqlp_synTableState = new SqlParameter[] { new SqlParameter("@CorpID", corpId) };
                    sql = "update [synModule] set ServerTime=Getdate() where TableName='sysDept' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, sqlp_synTableState);
                    UpdateSyncState.updateSyncState(corpId, true);
                    response.message = "";
                    response.statusCode = "ok";
                }
                else
                {
                    // A status other than ok keeps any existing message and otherwise gets a
                    // not-found message.
                    if (response.message == "")
                    {
                        response.message = "更新失败，没有找到对应数据";
                    }
                    response.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                response.message = "更新异常 :  " + ex;
                response.statusCode = "error";
            }
            return response;
        }
        /// <summary>
        /// Soft-deletes a department by setting Deleted=1. A department that still has non-deleted
        /// children is refused.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int deptID = Convert.ToInt32(record["DeptID"]);

                SqlParameter[] sqlp = new SqlParameter[] { new SqlParameter("@DeptID", deptID), new SqlParameter("@CorpID", corpId) };
                // Counts the non-deleted rows that name this department as their parent; deleted
                // children do not block the delete.
                string sql = "select  COUNT(ParentID) from [sysDept] where ParentID=@DeptID and Deleted=0 and  CorpID=@CorpID ";
                int c = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, sqlp);

                // Any live child aborts the delete before anything is written.
                if (c != 0)
                {
                    response.message = "该数据有子继承 不允许删除 ";
                    response.statusCode = "error";
                    return response;
                }

                SqlParameter[] sqlp_del = new SqlParameter[] { 
                     new SqlParameter("@DeptID", deptID), 
                     new SqlParameter("@iDateMod", DateTime.Now),
                     new SqlParameter("@CorpID", corpId)
                };
                // The row is kept with Deleted=1, so other queries exclude it through their
                // Deleted filters while MAX(OrderIDA) calculations still include it.
                sql = "update [sysDept] set Deleted=1,iDateMod=@iDateMod where DeptID=@DeptID and CorpID=@CorpID";
                // The affected-row count is only logged; the response is ok even when no row
                // matched the DeptID.
                int result = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, sqlp_del);

                FileHelper.WriteFile("进入 Delete=" + result);

                // After the soft delete, the sysDept entry in synModule is stamped and the sync
                // state is flagged, as for the other writes.
                SqlParameter[] sqlp_synTableState = new SqlParameter[] { new SqlParameter("@CorpID", corpId) };
                sql = "update [synModule] set ServerTime=Getdate() where TableName='sysDept' and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, sqlp_synTableState);
                UpdateSyncState.updateSyncState(corpId, true);

                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                response.message = "更新异常 :  " + ex;
                response.statusCode = "error";
            }
            return response;
        }
    }
}
