/*
 * Keeps a per-corporation tree of areas in the sysArea table, ordered by a three-part key:
 * OrderIDA for a top-level area, OrderIDB for its children and OrderIDC for their children. It
 * serves paging, single-row view, add, edit, delete, up/down reordering and a full-name listing
 * over that table. getParentIda computes the key that puts a new or re-parented row at the end of
 * its parent's list, and Add and Edit both rely on it. Up and Down swap a row with its nearest
 * sibling by rewriting key values, moving whole groups of rows when the row is first- or
 * second-level. Successful writes stamp synModule.ServerTime for sysArea and call
 * UpdateSyncState.updateSyncState for the corporation, and most failures come back as statusCode
 * "error" with the exception text.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using prileVex.Helper;

namespace prileVex.Sys
{
    /// <summary>
    /// 地区表方法类
    /// </summary>
    internal abstract class SysArea : BaseService
    {
        /// <summary>
        /// 上移
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public ViewResponse Up(string requestXml)
        {
            // The XML root is renamed so the payload deserializes as ViewRequest whatever root the
            // caller used. The raw request is logged, and strWhere (a JSON object) becomes the
            // dictionary that the private overload reads; that dictionary must contain an "AreaID"
            // key.
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");


            FileHelper.WriteFile("XML=" + requestXml);

            var request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);
            var corpId = request.corpId;

            return Up(ParshHelper.JObjectToDictionaty(request.strWhere), corpId);
        }

        /// <summary>
        /// 上移
        /// </summary>
        /// <param name="whereDic"></param> 
        /// <param name="corpId"></param>
        /// <returns></returns>
        private static ViewResponse Up( Dictionary<string, object> whereDic,int corpId)
        {
            // The level of the row is read from its stored key. OrderIDC > 0 means third level,
            // otherwise OrderIDB > 0 means second level, otherwise top level. Each branch finds
            // the nearest lower key among non-deleted siblings and exchanges positions with it. An
            // early return leaves the sync stamp untouched.
            var response = new ViewResponse();

            try
            {



                // A missing "AreaID" key or a non-numeric value throws here, and the catch below
                // turns it into an "error" response.
                var areaId = Convert.ToInt32(whereDic["AreaID"]);

                var @params1 = new SqlParameter[] {
                     new SqlParameter ("@CorpID", corpId),
                     new SqlParameter ("@AreaID", areaId), 
                       };

                var cmdText = "select OrderIDC,OrderIDB,OrderIDA  from [sysArea] where AreaID=@AreaID and CorpID=@CorpID ";
                // Rows[0] throws when no row matches this AreaID and corporation, which also ends
                // in the catch below.
                var dr = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, @params1).Rows[0];
                var orderc = Convert.ToInt32(dr["OrderIDC"].ToString());
                var orderb = Convert.ToInt32(dr["OrderIDB"].ToString());

                var ordera = Convert.ToInt32(dr["OrderIDA"].ToString());

                // Third-level row: only this row and one sibling change, because no other row's
                // key depends on its OrderIDC.
                if (orderc > 0)
                {

                    var @params = new SqlParameter[]{
                     new SqlParameter ("@CorpID", corpId),
                     new SqlParameter ("@OrderIDC", orderc),
                    new SqlParameter ("@OrderIDB", orderb),
                    new SqlParameter ("@OrderIDA", ordera),
                    new SqlParameter ("@Deleted", false)
                    };



                    // Finds the closest lower OrderIDC in the same OrderIDA/OrderIDB group. The
                    // parent row shares that group with OrderIDC 0, so a result of 0 means only
                    // the parent is above and the row is already first. Example: siblings at C 1,
                    // 2, 3 and moving 3 gives val 2.
                    cmdText = @"Select MAX(OrderIDC) FROM [sysArea] WHERE OrderIDC<@OrderIDC and CorpID=@CorpID and Deleted=@Deleted and OrderIDA=@OrderIDA and OrderIDB=@OrderIDB";
                    var val = DbHelper.ExecuteScalar(Global.ConnStr, cmdText, @params).ToString();
                    // An empty string is taken to mean no row was found; a 0 is the parent row, as
                    // described above.
                    if (val == "" || Convert.ToInt32(val) == 0)
                    {

                        response.message = "同级已为顶部，不允许再往上移";
                        response.statusCode = "error";
                        return response;
                    }
                    var next = Convert.ToInt32(val);


                    @params = new SqlParameter[]{
                     new SqlParameter ("@CorpID", corpId),
                     new SqlParameter ("@OrderIDC", next),
                    new SqlParameter ("@OrderIDA", ordera),
                    new SqlParameter ("@OrderIDB", orderb),
                };
                    // Resolves which area holds the neighbouring position so the two rows can be
                    // updated by AreaID.
                    cmdText = @"Select AreaID FROM [sysArea] WHERE OrderIDC=@OrderIDC and CorpID=@CorpID and OrderIDA=@OrderIDA and OrderIDB=@OrderIDB";
                    var nextId = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, @params);
                    @params = new SqlParameter[]{
                     new SqlParameter ("@CorpID", corpId),
                    new SqlParameter ("@OrderIDC", orderc),
                    new SqlParameter ("@AreaID", nextId),
                    };
                    // The swap is done by AreaID, so no temporary value is needed. The neighbour
                    // takes this row's old OrderIDC, then this row takes the neighbour's.
                    cmdText = "update  [sysArea] set OrderIDC=@OrderIDC WHERE AreaID=@AreaID and CorpID=@CorpID ";

                    DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);
                    @params = new SqlParameter[]{
                     new SqlParameter ("@CorpID", corpId),
                    new SqlParameter ("@OrderIDC", next),
                    new SqlParameter ("@AreaID", areaId),
             
                    };
                    cmdText = "update  [sysArea] set OrderIDC=@OrderIDC WHERE AreaID=@AreaID and CorpID=@CorpID ";


                    DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);

                    response.message = "";
                    response.statusCode = "ok";
                }
                else if (orderb > 0)
                {
                    // Second-level row: the whole OrderIDB group moves, meaning this row and every
                    // third-level row under it. This is why the swap below rewrites by OrderIDB
                    // value, not by AreaID.
                    var @params = new SqlParameter[] {
                    new SqlParameter ("@CorpID", corpId),

                    new SqlParameter ("@OrderIDB", orderb),
                    new SqlParameter ("@OrderIDA", ordera),
                    new SqlParameter ("@Deleted", false)
                    };

                    // Closest lower OrderIDB under the same top-level area. The top-level parent
                    // itself has OrderIDB 0, so 0 means the row is already first.
                    cmdText = @"Select MAX(OrderIDB) FROM [sysArea] WHERE OrderIDB<@OrderIDB and CorpID=@CorpID and Deleted=@Deleted and OrderIDA=@OrderIDA";
                    var val = DbHelper.ExecuteScalar(Global.ConnStr, cmdText, @params).ToString();
                    if (val == "" || Convert.ToInt32(val) == 0)
                    {
                        response.message = "同级已为顶部，不允许再往上移";
                        response.statusCode = "error";
                        return response;
                    }
                    var next = Convert.ToInt32(val);
                    // The temporary parking value is one past the largest OrderIDB in the OrderIDA
                    // group, counting deleted rows too, so no existing row holds it during the
                    // swap.
                    cmdText = string.Format(@"Select MAX(OrderIDB) FROM [sysArea] WHERE    OrderIDA={0} and  CorpID={1}", ordera, corpId);
                    var orderbc = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText) + 1;


                    @params = new SqlParameter[]{new SqlParameter ("@CorpID", corpId),
                     new SqlParameter ("@OrderIDB", next),
                    new SqlParameter ("@OrderIDA", ordera),
                    new SqlParameter ("@OrderIdbMax", orderbc),
                    new SqlParameter ("@Deleted", false)};
                    // Three-step exchange. Example: under OrderIDA 3, groups at B 1 and B 2,
                    // moving B 2 up gives next = 1 and orderbc = 3. The B 1 rows become 3, the B 2
                    // rows become 1, and the rows at 3 become 2. The steps must run in this order
                    // or two groups would merge.
                    cmdText = "update  [sysArea] set OrderIDB=@OrderIdbMax WHERE OrderIDA=@OrderIDA and OrderIDB=@OrderIDB  and CorpID=@CorpID "; ;
                    DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);





                    @params = new SqlParameter[]{
                    new SqlParameter ("@CorpID", corpId),
                    new SqlParameter ("@OrderIDA", ordera),
                    new SqlParameter ("@OrderIDB", orderb),
                    new SqlParameter ("@OrderIDB_small", next),
                    };
                    // Second step: the moving group takes the neighbour's old position.
                    cmdText = "update [sysArea] set OrderIDB=@OrderIDB_small WHERE OrderIDA=@OrderIDA and OrderIDB=@OrderIDB and CorpID=@CorpID "; ;
                    DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);

                    @params = new SqlParameter[]{
                    new SqlParameter ("@CorpID", corpId),
                     new SqlParameter ("@OrderIDA", ordera),
                    new SqlParameter ("@OrderIDB", orderb),
                    new SqlParameter ("@OrderIdbMax", orderbc),
                    };
                    // Third step: the parked group takes the moving group's old position, which
                    // completes the exchange.
                    cmdText = "update [sysArea] set OrderIDB=@OrderIDB WHERE  OrderIDB=@OrderIdbMax AND CorpID=@CorpID AND OrderIDA=@OrderIDA"; ;
                    DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);
                    response.message = "";
                    response.statusCode = "ok";

                }
                else
                {
                    // Top-level row: every row sharing its OrderIDA, meaning the area and all its
                    // descendants, moves as one group.
                    var @params = new SqlParameter[] {
                    new SqlParameter ("@CorpID", corpId),
                    new SqlParameter ("@OrderIDA", ordera),
                    new SqlParameter ("@Deleted", false)
                    };
                    // Only an empty result is treated as already at the top. No 0 check is made
                    // here, unlike the lower levels.
                    cmdText = @"Select MAX(OrderIDA) FROM [sysArea] WHERE OrderIDA<@OrderIDA and CorpID=@CorpID and Deleted=@Deleted ";
                    var val = DbHelper.ExecuteScalar(Global.ConnStr, cmdText, @params).ToString();
                    if (val == "")
                    {
                        response.message = "同级已为顶部，不允许再往上移";
                        response.statusCode = "error";
                        return response;
                    }
                    var next = Convert.ToInt32(val);

                    cmdText = string.Format(@"Select MAX(OrderIDA) FROM [sysArea] WHERE    CorpID={0}", corpId);
                    // The parking value is one past the corporation's largest OrderIDA over all
                    // rows, deleted ones included.
                    var orderac = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText) + 1;
                    @params = new SqlParameter[]{
                    new SqlParameter ("@CorpID", corpId),
                    new SqlParameter ("@OrderIDA", next),
                    new SqlParameter ("@OrderIdaMax", orderac),
                    new SqlParameter ("@Deleted", false)
                    };
                    // Same three-step exchange as the second-level case, applied to whole OrderIDA
                    // groups. Example: groups A 4 and A 5 with a maximum of 9, moving 5 up: A 4
                    // becomes 10, A 5 becomes 4, A 10 becomes 5.
                    cmdText = "update  [sysArea] set OrderIDA=@OrderIdaMax WHERE OrderIDA=@OrderIDA and CorpID=@CorpID ";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);

                    @params = new SqlParameter[]{
                     new SqlParameter ("@CorpID", corpId),
                     new SqlParameter ("@OrderIDA", ordera),
                    new SqlParameter ("@OrderIDA_small", next),
                    };
                    cmdText = "update [sysArea] set OrderIDA=@OrderIDA_small WHERE OrderIDA=@OrderIDA and CorpID=@CorpID "; ;
                    DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);

                    @params = new SqlParameter[]{
                    new SqlParameter ("@CorpID", corpId),
                    new SqlParameter ("@OrderIDA", ordera),
                    new SqlParameter ("@OrderIdaMax", orderac),
                    };
                    cmdText = "update [sysArea] set OrderIDA=@OrderIDA WHERE  OrderIDA=@OrderIdaMax AND CorpID=@CorpID "; ;
                    DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);

                    // This branch sets only statusCode; message keeps whatever ViewResponse starts
                    // with.
                    response.statusCode = "ok";

                }
                // Reached only when a branch finished without an early return. It marks sysArea as
                // changed for this corporation so synchronisation picks up the new order.
                var syncParams = new SqlParameter[]{
                new SqlParameter ("@CorpID", corpId),
                };
                cmdText = "update [synModule] set ServerTime=Getdate() where TableName='sysArea' and CorpID=@CorpID ";

                DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, syncParams);
                UpdateSyncState.updateSyncState(corpId, true);


            }

            catch (Exception exc)
            {
                // exc.ToString() puts the exception type and stack trace into the message, not
                // only its text.
                response.message = "更新异常 :  " + exc.ToString();
                response.data = "";
                response.statusCode = "error";
            }




            return response;
        }

        /// <summary>
        /// 下移
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public ViewResponse Down(string requestXml)
        {
            // Same request handling as Up, with strWhere also logged before it is parsed.
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");


            FileHelper.WriteFile("XML=" + requestXml);

            var request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);
            var corpId = request.corpId;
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
            // Mirror of the private Up. It uses MIN over higher keys to find the next sibling
            // below, and it follows the same level rules and group moves.
            var response = new ViewResponse();

            try
            {

                var areaId = Convert.ToInt32(whereDic["AreaID"]);

                var @params1 = new SqlParameter[] {
                     new SqlParameter ("@CorpID", corpId),
                     new SqlParameter ("@AreaID", areaId), 
                       };

                var cmdText = "select OrderIDC,OrderIDB,OrderIDA  from [sysArea] where AreaID=@AreaID and CorpID=@CorpID ";
                var dr = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, @params1).Rows[0];
                var orderc = Convert.ToInt32(dr["OrderIDC"].ToString());
                var orderb = Convert.ToInt32(dr["OrderIDB"].ToString());

                var ordera = Convert.ToInt32(dr["OrderIDA"].ToString());
                if (orderc > 0)
                {
                    var @params = new SqlParameter[]{
                     new SqlParameter ("@CorpID", corpId),
                     new SqlParameter ("@OrderIDC", orderc),
                    new SqlParameter ("@OrderIDB", orderb),
                    new SqlParameter ("@OrderIDA", ordera),
                    new SqlParameter ("@Deleted", false)
                    };
                    // Closest higher OrderIDC in the same OrderIDA/OrderIDB group. A 0 can't come
                    // back because the filter is strictly greater than a positive value, so only
                    // an empty result means the row is last.
                    cmdText = @"Select MIN(OrderIDC) FROM [sysArea] WHERE OrderIDC>@OrderIDC and CorpID=@CorpID and OrderIDA=@OrderIDA and OrderIDB=@OrderIDB and Deleted=@Deleted ";
                    var val = DbHelper.ExecuteScalar(Global.ConnStr, cmdText, @params).ToString();
                    // Logs the raw scalar result before it is interpreted.
                    FileHelper.WriteFile("对象等于:" + val);
                    if (val == "")
                    {
                        response.message = "同级已为底部，不允许再往下移";
                        response.statusCode = "error";
                        return response;
                    }
                    var next = Convert.ToInt32(val);

                    @params = new SqlParameter[]{
                     new SqlParameter ("@CorpID", corpId),
                    new SqlParameter ("@OrderIDC", next),
                    new SqlParameter ("@OrderIDA", ordera),
                    new SqlParameter ("@OrderIDB", orderb),
                    };
                    // Looks up the neighbour's AreaID, then swaps OrderIDC values by AreaID
                    // exactly as Up does.
                    cmdText = @"Select AreaID FROM [sysArea] WHERE OrderIDC=@OrderIDC and CorpID=@CorpID AND OrderIDA=@OrderIDA AND OrderIDB=@OrderIDB";
                    var nextId = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, @params);
                    @params = new SqlParameter[]{
                     new SqlParameter ("@CorpID", corpId),
                    new SqlParameter ("@OrderIDC", orderc),
                    new SqlParameter ("@AreaID", nextId),
                    };
                    // The neighbour takes this row's OrderIDC first, then this row takes the
                    // neighbour's value.
                    cmdText = "update  [sysArea] set OrderIDC=@OrderIDC WHERE AreaID=@AreaID and CorpID=@CorpID "; ;

                    DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);
                    @params = new SqlParameter[]{
                     new SqlParameter ("@CorpID", corpId),
                    new SqlParameter ("@OrderIDC", next),
                    new SqlParameter ("@AreaID", areaId),
             
                    };
                    cmdText = "update  [sysArea] set OrderIDC=@OrderIDC WHERE AreaID=@AreaID and CorpID=@CorpID "; ;

                    DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);
                    response.message = "";
                    response.statusCode = "ok";
                }
                else if (orderb > 0)
                {
                    // Second-level row: this row and its third-level children move together as one
                    // OrderIDB group.
                    var @params = new SqlParameter[] {
                    new SqlParameter ("@CorpID", corpId),

                    new SqlParameter ("@OrderIDB", orderb),
                    new SqlParameter ("@OrderIDA", ordera),
                    new SqlParameter ("@Deleted", false)
                    };
                    // Closest higher OrderIDB under the same top-level area among non-deleted
                    // rows.
                    cmdText = @"Select MIN(OrderIDB) FROM [sysArea] WHERE OrderIDB>@OrderIDB and CorpID=@CorpID and OrderIDA=@OrderIDA and Deleted=@Deleted ";
                    var val = DbHelper.ExecuteScalar(Global.ConnStr, cmdText, @params).ToString();
                    FileHelper.WriteFile("对象等于:" + val);
                    if (val == "")
                    {
                        response.message = "同级已为底部，不允许再往下移";
                        response.statusCode = "error";
                        return response;
                    }
                    var next = Convert.ToInt32(val);
                    // The parking value is the largest OrderIDB in the group plus one, across
                    // deleted rows too. The values are built into the text by string.Format, so
                    // the parameters passed along play no part in this query.
                    cmdText = string.Format(@"Select MAX(OrderIDB) FROM [sysArea] WHERE   CorpID={0} and OrderIDA={1} ", corpId, ordera);
                    var orderbc = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, @params) + 1;


                    @params = new SqlParameter[]{new SqlParameter ("@CorpID", corpId),
                     new SqlParameter ("@OrderIDB", next),
                    new SqlParameter ("@OrderIDA", ordera),
                    new SqlParameter ("@OrderIdbMax", orderbc),
                    new SqlParameter ("@Deleted", false),
                    };
                    // Three-step exchange. Example: under OrderIDA 2, groups B 1 and B 2 with
                    // maximum 2, moving B 1 down: next = 2, orderbc = 3. B 2 becomes 3, B 1
                    // becomes 2, and B 3 becomes 1.
                    cmdText = "update  [sysArea] set OrderIDB=@orderIdbMax WHERE OrderIDA=@OrderIDA and OrderIDB=@OrderIDB and CorpID=@CorpID "; ;
                    DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);

                    @params = new SqlParameter[]{
                     new SqlParameter ("@CorpID", corpId),
                    new SqlParameter ("@OrderIDA", ordera),
                    new SqlParameter ("@OrderIDB", orderb),
                    new SqlParameter ("@OrderIDB_big", next),
                    };
                    // Second step: the moving group takes the neighbour's old OrderIDB.
                    cmdText = "update [sysArea] set OrderIDB=@OrderIDB_big WHERE OrderIDA=@OrderIDA and OrderIDB=@OrderIDB and CorpID=@CorpID "; ;
                    DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);

                    @params = new SqlParameter[]{
                    new SqlParameter ("@CorpID", corpId),
                    new SqlParameter ("@OrderIDA", ordera),
                    new SqlParameter ("@OrderIDB", orderb),
                    new SqlParameter ("@orderIdbMax", orderbc),
                    };
                    // Third step: the parked rows go back to the moving group's old OrderIDB.
                    cmdText = "update [sysArea] set OrderIDB=@OrderIDB WHERE  OrderIDA=@OrderIDA AND OrderIDB=@orderIdbMax AND CorpID=@CorpID "; ;
                    DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);
                    response.message = "";
                    response.statusCode = "ok";
                }
                else
                {
                    // Top-level row: every row sharing its OrderIDA moves with it.
                    var @params = new SqlParameter[] {
                    new SqlParameter ("@CorpID", corpId),
                    new SqlParameter ("@OrderIDA", ordera),
                    new SqlParameter ("@Deleted", false)
                    };
                    // Closest higher OrderIDA among non-deleted rows; an empty result means the
                    // area is already last.
                    cmdText = @"Select MIN(OrderIDA) FROM [sysArea] WHERE OrderIDA>@OrderIDA and CorpID=@CorpID and Deleted=@Deleted ";
                    var val = DbHelper.ExecuteScalar(Global.ConnStr, cmdText, @params).ToString();
                    if (val == "")
                    {
                        response.message = "同级已为底部，不允许再往下移";
                        response.statusCode = "error";
                        return response;
                    }
                    var next = Convert.ToInt32(val);

                    @params = new SqlParameter[]{
                    new SqlParameter ("@CorpID", corpId),
                    new SqlParameter ("@OrderIDA", next),
                    new SqlParameter ("@Deleted", false)
                    };
                    // The parking value here is the literal 66666 rather than max + 1. The
                    // neighbour's group is set to 66666, this group moves to next, then everything
                    // at 66666 takes ordera. This relies on no real top-level group already using
                    // 66666.
                    cmdText = "update  [sysArea] set OrderIDA=66666 WHERE OrderIDA=@OrderIDA and CorpID=@CorpID "; ;
                    DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);

                    @params = new SqlParameter[]{
                     new SqlParameter ("@CorpID", corpId),
                    new SqlParameter ("@OrderIDA", ordera),
                    new SqlParameter ("@OrderIDA_small", next),
                    };
                    // Second step: the moving group takes the neighbour's old OrderIDA.
                    cmdText = "update [sysArea] set OrderIDA=@OrderIDA_small WHERE OrderIDA=@OrderIDA and CorpID=@CorpID "; ;
                    DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);

                    @params = new SqlParameter[]{
                     new SqlParameter ("@CorpID", corpId),
                    new SqlParameter ("@OrderIDA", ordera),
                    };
                    // Third step: the rows parked at 66666 take the moving group's old OrderIDA.
                    cmdText = "update [sysArea] set OrderIDA=@OrderIDA WHERE  OrderIDA=66666 AND CorpID=@CorpID "; ;
                    DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);

                    response.message = "";
                    response.statusCode = "ok";

                }
                var syncParams = new SqlParameter[]{
                new SqlParameter ("@CorpID", corpId),
                };
                // Same sync stamp as in Up, reached only after a completed move.
                cmdText = "update [synModule] set ServerTime=Getdate() where TableName='sysArea' and CorpID=@CorpID ";

                DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, syncParams);

                UpdateSyncState.updateSyncState(corpId, true);
            }


            catch (Exception exc)
            {
                // Reports the exception, with its full text, as an "error" response.
                response.message = "更新异常 :  " + exc;
                response.data = "";
                response.statusCode = "error";
            }

            return response;
        }

        /// <summary>
        /// 分页
        /// </summary>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页容量</param>
        /// <param name="corpId"></param>
        /// <param name="whereDic">条件</param>
        /// <param name="orderDic">排序(默认是 Order by OrderIDA Asc,OrderIDB Asc,OrderIDC Asc)</param>
        /// <returns></returns>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId,
            Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            // The dictionary keys carry their comparison operator, as in "CorpID=".
            // CreateWhereText turns them into the WHERE clause and matching parameters.
            var response = new PageResponse();

            // Corporation scoping is forced and overwrites any caller value. Deleted rows are
            // hidden unless the caller asks for them explicitly.
            whereDic["CorpID="] = corpId;
            if (!whereDic.Keys.Contains("Deleted="))
            {
                whereDic.Add("Deleted=", 0);
            }
            var whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            var orderText = ParshHelper.CreateOrderText(orderDic);

            // An empty order falls back to the tree order, so parents are listed before their
            // children.
            if (orderText == string.Empty)
            {
                orderText = "Order by OrderIDA Asc,OrderIDB Asc,OrderIDC Asc";
            }

            // Counts with the same filter first. This query runs outside the try, so its errors
            // reach the caller unchanged.
            var cmdText = string.Format(@"select count(0)  from [sysArea] {0}", whereText);
            var rowCount = 0;
            FileHelper.WriteFile("SQL:" + cmdText);
            rowCount = DbHelper.ExecuteScalar<Int32>(Global.ConnStr, cmdText, whereParas);


            // With no matching rows the page comes back as "ok" with zero counts and no data.
            if (rowCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 0;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }

            // One-based inclusive window. Example: pageIndex 3 and pageSize 20 give rows 41 to 60.
            // pageIndex 0 or below restarts at row 1, giving rows 1 to pageSize.
            var rowStart = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0) rowStart = 1;
            var rowEnd = rowStart + pageSize - 1;

            var param = new[]{
                                  new SqlParameter("@RowStart", rowStart ),
                                  new SqlParameter("@RowEnd", rowEnd )
                            };
            // row_number is assigned in the chosen order inside the subquery, so the page bounds
            // follow that order. Only the listed columns are returned.
            cmdText =
                string.Format(
                    "select  AreaID ,AreaName,ParentPath,ParentID,Annul ,OrderIDA,OrderIDB,OrderIDC from (select row_number() over ({0}) as row_num,* from [sysArea] {1}  ) t where row_num  between @RowStart and  @RowEnd",
                    orderText, whereText);

            try
            {
                // The paging parameters are joined with the WHERE parameters because the outer and
                // inner queries share one command.
                var dataTable = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, param.Concat(whereParas).ToArray());

                // The DataTable is serialized as a JSON array of row objects. rowCount is the
                // total across all pages, not the page length.
                response.data = JsonConvert.SerializeObject(dataTable, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = rowCount;
                response.columnCount = dataTable.Columns.Count;
            }

            catch (SqlException sqlexc)
            {
                // A SqlException is replaced by a plain Exception holding only its message, so
                // callers lose the SQL error details.
                throw new Exception(sqlexc.Message);
            }

            return response;
        }

        /// <summary>
        /// 查看详细(View页面用)
        /// </summary>
        /// <param name="whereDic">条件</param>
        /// <param name="corpId"></param>
        /// <returns></returns>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            var response = new ViewResponse();
            try
            {
                // Scoped to the corporation. Unlike Page, no Deleted default is added, so deleted
                // rows can be returned.
                whereDic["CorpID="] = corpId;

                var whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

                // top(1) returns at most one row even if the filter matches several; with no match
                // the JSON is an empty array.
                var cmdText = string.Format(@"select top(1) * from [sysArea] {0} ", whereText);
                var dataTable = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, whereParas); //定义DataTable


                response.data = JsonConvert.SerializeObject(dataTable, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception exc)
            {
                response.message = exc.ToString();
                response.data = "";
                response.statusCode = "error";
            }
            return response;
        }

        /// <summary>
        /// 新加
        /// </summary>
        /// <param name="recordJson"></param>
        /// <param name="corpId"></param>
        /// <returns></returns>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            var response = new EditResponse();
            // Parsed outside the try, so malformed JSON throws to the caller instead of becoming
            // an "error" response.
            var rows = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {

                // AreaName, ParentPath and ParentID must all be present. A missing key throws and
                // is reported as "error".
                var areaName = Convert.ToString(rows["AreaName"]);
                var parentPath = Convert.ToString(rows["ParentPath"]);
                var parentId = Convert.ToInt32(rows["ParentID"]);


                var isTrue = false;   //验证数据合法性

                // Limits are 30 characters for AreaName and 50 for ParentPath. They are checked
                // before spaces are stripped from the path.
                if ((areaName.Length > 30) || (parentPath.Length > 50))
                {
                    isTrue = true;
                }
                if (isTrue)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }


                var @params1 = new SqlParameter[] {
                     new SqlParameter ("@AreaName", areaName),
                     new SqlParameter ("@CorpID", corpId), 
                       };
                // Spaces are removed from the path after validation, so the stored ParentPath has
                // none.
                parentPath = parentPath.Replace(" ", "");
                //验证是否重名
                string cmdText;

                // Names must be unique among non-deleted areas of the whole corporation, not only
                // among siblings.
                cmdText = "select AreaID from [sysArea] where Deleted=0 And AreaName=@AreaName and CorpID=@CorpID ";
                if (DbHelper.ExecuteScalar(Global.ConnStr, cmdText, @params1) != null)
                {
                    response.message = "地区名称重名，添加失败。";
                    response.statusCode = "error";
                    return response;
                }

                var orders = new int[3];
                FileHelper.WriteFile("ParentID=" + parentId);
                // Places the new area after the last child of its parent. ParentID 0 makes it a
                // new top-level area at the end.
                orders = getParentIda(parentId, corpId);

                var @params = new SqlParameter[]{
                         new SqlParameter ("@OrderIDA", orders[0]),
                        new SqlParameter ("@OrderIDB", orders[1]),
                        new SqlParameter ("@OrderIDC", orders[2]),


                        new SqlParameter ("@AreaName", areaName),
                        new SqlParameter ("@ParentID", parentId),

                        new SqlParameter ("@ParentPath", parentPath),
                        new SqlParameter ("@isClass", false),
                        new SqlParameter ("@Annul", false),
                        new SqlParameter ("@iDateAdd", DateTime.Now),
                        new SqlParameter ("@iDateMod", DateTime.Now),
                        new SqlParameter ("@CorpID", corpId),
                        new SqlParameter ("@Deleted", false)};
                // New rows start with isClass and Annul false and with both timestamps set to now.
                cmdText = "insert into sysArea (OrderIDA,OrderIDB,OrderIDC,AreaName,ParentID,ParentPath,isClass,Annul,iDateAdd,iDateMod,CorpID,Deleted) values(@OrderIDA,@OrderIDB,@OrderIDC,@AreaName,@ParentID,@ParentPath,@isClass,@Annul,@iDateAdd,@iDateMod,@CorpID,@Deleted)";
                DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);

                @params = new SqlParameter[]{
                    new SqlParameter ("@CorpID", corpId),};
                // Marks sysArea as changed for this corporation once the insert has run.
                cmdText = "update [synModule] set ServerTime=Getdate() where TableName='sysArea' and CorpID=@CorpID ";

                DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, @params);
                UpdateSyncState.updateSyncState(corpId, true);
                @params = new SqlParameter[]{
                    new SqlParameter ("@CorpID", corpId),
                    new SqlParameter ("@AreaName", areaName),};
                // The new AreaID is found again by name. This works because the uniqueness check
                // above allows only one non-deleted row with this name.
                cmdText = "select AreaID from [sysArea] where CorpID=@CorpID  and AreaName=@AreaName and Deleted=0";

                var areaId = DbHelper.ExecuteScalar<Int32>(Global.ConnStr, cmdText, @params);
                // On success message carries the new AreaID as text, not a human-readable message.
                response.message = Convert.ToString(areaId);
                response.statusCode = "ok";
            }
            catch (Exception exc)
            {
                response.message = exc.ToString();
                response.statusCode = "error";
            }
            return response;
        }

        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="recordJson"></param>
        /// <param name="corpId"></param>
        /// <returns></returns>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            var response = new EditResponse();
            // Parsed outside the try, so bad JSON throws to the caller.
            var rows = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {

                // AreaID, AreaName, ParentPath, ParentID and Annul must all be present; Annul must
                // convert to bool.
                var areaId = Convert.ToInt32(rows["AreaID"]);
                var areaName = Convert.ToString(rows["AreaName"]);
                var parentPath = Convert.ToString(rows["ParentPath"]);
                var parentId = Convert.ToInt32(rows["ParentID"]);
                var annul = Convert.ToBoolean(rows["Annul"]);


                var isTrue = false;   //验证数据合法性

                // Same length limits as Add. ParentPath is stored here without the space removal
                // that Add applies.
                if ((areaName.Length > 30) || (parentPath.Length > 50))
                {
                    isTrue = true;
                }
                if (isTrue)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }



                var @params = new SqlParameter[] {
                     new SqlParameter ("@AreaID", areaId),
                     new SqlParameter ("@CorpID", corpId), 
                       };


                string cmdText;
                // Loads the stored Annul flag and parent so the code can tell whether this edit
                // toggles annulment or changes the parent.
                cmdText = "select Annul,ParentID from [sysArea] where CorpID=@CorpID and AreaID=@AreaID";


                var dr = DbHelper.ExecuteDataRow(Global.ConnStr, cmdText, @params);
                FileHelper.WriteFile("获得PlanBows, PlanBoms");
                var curAnnul = Convert.ToBoolean(dr["Annul"]);
                var curParentId = Convert.ToInt32(dr["ParentId"].ToString());

                // When Annul changes, only annulment is updated: name, path and parent changes
                // sent in the same request are not written.
                if (curAnnul != annul)
                {
                    @params = new SqlParameter[] {
                    new SqlParameter ("@Annul", annul),
                     new SqlParameter ("@AreaID", areaId),
                    new SqlParameter ("@iDateMod", DateTime.Now),
                     new SqlParameter ("@CorpID", corpId), 
                       };
                    // Uses the incoming ParentID to decide whether the area is top-level.
                    if (parentId == 0)
                    {



                        if (annul)
                        {
                            // Annulling a top-level area marks the area itself and its direct
                            // children.
                            cmdText = "update [sysArea]  set Annul=@Annul,iDateMod=@iDateMod  where ( AreaID=@AreaID or ParentID=@AreaID) and CorpID=@CorpID ";
                            DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);
                            // The loop then marks the grandchildren, meaning rows whose parent is
                            // one of those children, so the whole three-level subtree is annulled.
                            cmdText = string.Format("select  AreaID from [sysArea] where  ParentID={0} and CorpID={1} ", areaId, corpId);
                            var drs = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, new SqlParameter());
                            for (var i = 0; i < drs.Rows.Count; i++)
                            {

                                var childId = Convert.ToInt32(drs.Rows[i]["AreaID"].ToString());
                                @params = new SqlParameter[] {
                                    new SqlParameter ("@Annul", annul),
                                    new SqlParameter ("@AreaID", childId),
                                    new SqlParameter ("@iDateMod", DateTime.Now),
                                    new SqlParameter ("@CorpID", corpId), 
                                };



                                // Updates rows whose ParentID is this child, which are the
                                // grandchildren, not the child itself.
                                cmdText = "update [sysArea]  set Annul=@Annul,iDateMod=@iDateMod  where ParentID=@AreaID and CorpID=@CorpID ";
                                DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);
                            }

                        }
                        else
                        {



                            // Reviving a top-level area changes only the area itself; its
                            // descendants stay annulled.
                            var cmd = "update [sysArea]  set Annul=@Annul,iDateMod=@iDateMod  where  AreaID=@AreaID  and CorpID=@CorpID ";
                            DbHelper.ExecuteNonQuery(Global.ConnStr, cmd, @params);
                        }
                    }
                    else
                    {
                        if (annul)
                        {
                            // Annulling a lower-level area marks the area and its direct children.
                            cmdText = "update [sysArea]  set Annul=@Annul,iDateMod=@iDateMod  where ( AreaID=@AreaID or ParentID=@AreaID) and CorpID=@CorpID ";
                            DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);
                        }
                        else
                        {
                            @params = new SqlParameter[] {
                    new SqlParameter ("@Annul", annul),
                     new SqlParameter ("@AreaID", areaId),
                     new SqlParameter ("@ParentID", parentId),
                    new SqlParameter ("@iDateMod", DateTime.Now),
                     new SqlParameter ("@CorpID", corpId), 
                       };
                            // Reviving a lower-level area also revives its parent, and the next
                            // step revives the grandparent, so a revived row never sits under an
                            // annulled ancestor within the three levels.
                            cmdText = "update [sysArea]  set Annul=@Annul,iDateMod=@iDateMod  where ( AreaID=@AreaID or AreaID=@ParentID)  and CorpID=@CorpID ";
                            DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);

                            // Finds the parent's own parent; 0 means the parent is top-level and
                            // no further update is needed.
                            cmdText = string.Format("select ParentID from [sysArea] where  AreaID={0} and  CorpID={1}", parentId, corpId);
                            var fpId = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, new SqlParameter());
                            if (fpId != 0)
                            {
                                @params = new SqlParameter[] {
                    new SqlParameter ("@Annul", annul),
                     new SqlParameter ("@ParentID", fpId),
                    new SqlParameter ("@iDateMod", DateTime.Now),
                     new SqlParameter ("@CorpID", corpId), 
                       };


                                cmdText = "update [sysArea]  set Annul=@Annul,iDateMod=@iDateMod  where  AreaID=@ParentID  and CorpID=@CorpID ";
                                DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);
                            }
                        }
                    }


                    // The annul path always reports "ok" once its updates have run.
                    response.statusCode = "ok";
                }
                else
                {                //验证是否重名
                    @params = new SqlParameter[] {
                     new SqlParameter ("@AreaName", areaName),
                        new SqlParameter ("@AreaID", areaId),
                        new SqlParameter ("@ParentID", parentId),
                     new SqlParameter ("@CorpID", corpId), 
                       };
                    // Same corporation-wide name uniqueness as Add, excluding the row being
                    // edited.
                    cmdText = "select AreaID from [sysArea] where Deleted=0 And AreaName=@AreaName and CorpID=@CorpID and AreaID!=@AreaID";
                    if (DbHelper.ExecuteScalar(Global.ConnStr, cmdText, @params) != null)
                    {
                        response.message = "地区名称重名，添加失败。";
                        response.statusCode = "error";
                        return response;
                    }

                    //判断是否修改了上级数据
                    cmdText = "select ParentID from [sysArea] where CorpID=@CorpID and AreaID=@AreaID";
                    // Reads the stored parent again to compare with the requested one.
                    var oldparentId = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, @params);
                    //验证当前地区是否存在下级

                    cmdText = "select count(0) from [sysArea] where Deleted=0 and CorpID=@CorpID and ParentID=@AreaID";
                    // An area with non-deleted children may not be moved under a different parent.
                    // Moving it to ParentID 0, or leaving the parent unchanged, is still allowed.
                    if (DbHelper.ExecuteScalar<Int32>(Global.ConnStr, cmdText, @params) > 0)
                    {
                        if (parentId > 0)
                        {
                            if (oldparentId != parentId)
                            {
                                response.statusCode = "error";
                                response.message = "当前地区下存在子级地区，不允许编辑！";
                                return response;
                            }
                        }
                    }


                    var now = DateTime.Now;
                    // An unchanged parent keeps the area's position, so only the name, path and
                    // annul flag are written.
                    if (curParentId == parentId)
                    {
                        @params = new SqlParameter[] {
                    new SqlParameter ("@AreaID", areaId),
                     new SqlParameter ("@AreaName", areaName),
                     new SqlParameter ("@ParentPath", parentPath),
                    new SqlParameter ("@iDateMod", now),
                     new SqlParameter ("@CorpID", corpId), 
                     new SqlParameter ("@Annul", annul), 
                       };
                        cmdText = "update [sysArea]  set AreaName=@AreaName, ParentPath=@ParentPath,Annul=@Annul,iDateMod=@iDateMod where  AreaID=@AreaID and CorpID=@CorpID ";
                        DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);
                        response.statusCode = "ok";

                    }
                    else
                    {


                        var orders = new int[3];
                        FileHelper.WriteFile("ParentID=" + parentId);
                        // A new parent gives the area a fresh key at the end of the new parent's
                        // children, which is computed before the update.
                        orders = getParentIda(parentId, corpId);

                        @params = new SqlParameter[]{
                         new SqlParameter ("@OrderIDA", orders[0]),
                        new SqlParameter ("@OrderIDB", orders[1]),
                        new SqlParameter ("@OrderIDC", orders[2]),


                        new SqlParameter ("@AreaName", areaName),
                        new SqlParameter ("@AreaID", areaId),
                        new SqlParameter ("@ParentID", parentId),

                        new SqlParameter ("@ParentPath", parentPath),

                      
                        new SqlParameter ("@iDateMod", now),

                        new SqlParameter ("@CorpID", corpId),
                         new SqlParameter ("@Annul", annul),
                        };
                        // The key, parent and descriptive fields are written in one statement, so
                        // the row never holds a new parent with an old position.
                        cmdText = "update [sysArea]  set AreaName=@AreaName,OrderIDC=@OrderIDC,OrderIDB=@OrderIDB,OrderIDA=@OrderIDA,ParentID=@ParentID, ParentPath=@ParentPath,Annul=@Annul,iDateMod=@iDateMod where  AreaID=@AreaID and CorpID=@CorpID ";
                        DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);
                        response.statusCode = "ok";

                    }
                }

                // Sync is stamped only for a successful edit; the validation exits above return
                // before reaching it.
                if (response.statusCode == "ok")
                {
                    //，更新sysModule同步时间

                    @params = new SqlParameter[]{
                new SqlParameter ("@CorpID", corpId),
                };
                    cmdText = "update [synModule] set ServerTime=Getdate() where TableName='sysArea' and CorpID=@CorpID ";

                    DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, @params);
                    UpdateSyncState.updateSyncState(corpId, true);
                }
            }
            catch (Exception exc)
            {
                response.message = exc.ToString();
                response.statusCode = "error";
            }
            return response;
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="recordJson"></param>
        /// <param name="corpId"></param>
        /// <returns></returns>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            var response = new EditResponse();
            // Parsed outside the try, so malformed JSON throws to the caller.
            var rows = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                var areaId = Convert.ToInt32(rows["AreaID"]);

                //检查是否有子项目
                var cmdText =
                    string.Format(
                        "select count(0) from [sysArea] where ParentID={0} and CorpID={1} ",
                        areaId, corpId);

                // Counts children in any state, deleted ones included, so a soft-deleted child
                // still blocks deletion.
                var rs = DbHelper.ExecuteScalar(Global.ConnStr, cmdText).ToString();
                // An empty count result is reported as a generic error without deleting anything.
                if (rs == "")
                {
                    response.message = "异常错误!";
                    response.statusCode = "error";
                }
                else
                {
                    // Only a leaf area can be deleted.
                    if (Convert.ToInt32(rs) != 0)
                    {
                        response.message = "此地区有子地区,不允许删除！";
                        response.statusCode = "error";
                    }
                    else
                    {
                        var @params = new SqlParameter[] {
                     new SqlParameter ("@AreaID", areaId), 
                     new SqlParameter ("@CorpID", corpId), 
                       };

                        // This removes the row physically rather than setting its Deleted flag.
                        cmdText = "delete [sysArea] where AreaID=@AreaID and CorpID=@CorpID";
                        DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, @params);

                        response.statusCode = "ok";

                        //，更新sysModule同步时间

                        @params = new SqlParameter[]{
                    new SqlParameter ("@CorpID", corpId),
                    };
                        // Marks sysArea as changed once the row is gone.
                        cmdText = "update [synModule] set ServerTime=Getdate() where TableName='sysArea' and CorpID=@CorpID ";

                        DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, @params);
                        UpdateSyncState.updateSyncState(corpId, true);

                    }

                }
            }
            catch (Exception exc)
            {
                response.message = exc.ToString();
                response.statusCode = "error";
            }
            return response;
        }

        /// <summary>
        /// 获得排序位置
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="corpId"></param>
        /// <returns></returns>
        private int[] getParentIda(int parentId, int corpId)
        {
            int ordera, orderb, orderc;
            string cmdText;
            // Three cases. ParentID 0 gives a new top-level key. A parent whose own ParentID is 0
            // gives a second-level key. Any other parent gives a third-level key under the
            // parent's OrderIDA/OrderIDB group.
            if (parentId == 0)
            {
                cmdText =
                    string.Format(
                        "select  MAX(OrderIDA) from  [sysArea] where   CorpID={0} ",
                        corpId);
                // The largest OrderIDA over every row of the corporation, deleted ones included,
                // so a new key never reuses an existing group.
                var objMax1 = DbHelper.ExecuteScalar(Global.ConnStr, cmdText);
                int onAX1;
                // An empty result, meaning no rows yet, starts at 1. Otherwise the key is max + 1.
                // Example: a maximum of 7 gives OrderIDA 8, with B and C 0.
                if (objMax1.ToString() == "") { onAX1 = 1; } else { onAX1 = Convert.ToInt32(objMax1) + 1; };
                ordera = onAX1;
                orderb = 0;
                orderc = 0;
            }
            else
            {
                cmdText =
                    string.Format(
                        "select  ParentID from  [sysArea] where  AreaID={0} and  CorpID={1} ",
                        parentId, corpId);
                // A result of 0 means the parent is top-level, so the new row becomes a
                // second-level child.
                if (DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText) == 0)
                {
                    cmdText =
                        string.Format(
                            "select OrderIDA from  [sysArea] where  AreaID={0} and CorpID={1} ",
                            parentId, corpId);
                    // The child shares its parent's OrderIDA so that it sorts inside the parent's
                    // group.
                    ordera = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText);
                    cmdText =
                          string.Format(
                              "select  MAX(OrderIDB) from  [sysArea] where  OrderIDA={0} and CorpID={1} ",
                              ordera, corpId);
                    // The largest OrderIDB in the group plus one. The parent's own OrderIDB of 0
                    // makes the first child 1. Example: existing children at B 1 to 3 give 4.
                    orderb = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText) + 1;
                    orderc = 0;

                }
                else
                {
                    cmdText =
                        string.Format(
                            "select OrderIDA,OrderIDB from  [sysArea] where  AreaID={0} and CorpID={1} ",
                            parentId, corpId);
                    // Rows[0] throws when the parent doesn't exist for this corporation; the
                    // exception propagates to Add or Edit.
                    var dr = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText).Rows[0];
                    ordera = Convert.ToInt32(dr["OrderIDA"].ToString());
                    orderb = Convert.ToInt32(dr["OrderIDB"].ToString());
                    // Logs the parent's key pair before the next OrderIDC is computed.
                    FileHelper.WriteFile("对象=" + ordera + " " + orderb);

                    cmdText =
                        string.Format(
                            "select  MAX(OrderIDC) from  [sysArea] where  OrderIDA={0} and OrderIDB={1} and CorpID={2} ",
                            ordera, orderb, corpId);
                    // The largest OrderIDC in the parent's group. The parent row itself has
                    // OrderIDC 0, so the first grandchild gets 1.
                    var pOrderIdc = DbHelper.ExecuteScalar(Global.ConnStr, cmdText);
                    // Example: existing grandchildren at C 1 and 2 give 3.
                    orderc = ((pOrderIdc != null) ? Convert.ToInt32(pOrderIdc) : 0) + 1;

                }
            }

            // Returned in the order OrderIDA, OrderIDB, OrderIDC, which is the order Add and Edit
            // read from the array.
            return new[] { ordera, orderb, orderc };
        }

        /// <summary>
        /// 获取完整地区名
        /// </summary>
        /// <param name="whereDic"></param>
        /// <param name="corpId"></param>
        /// <returns></returns>
        public ViewResponse Names(Dictionary<string, object> whereDic, int corpId)
        {
            var response = new ViewResponse();


            // Scoped to the corporation, with deleted rows hidden by default.
            whereDic["CorpID="] = corpId;

            if (!whereDic.Keys.Contains("Deleted="))
            {
                whereDic.Add("Deleted=", 0);
            }
            // Defaulting OrderIDC to 0 keeps only top-level and second-level rows, because both
            // have OrderIDC 0 under getParentIda.
            if (!whereDic.Keys.Contains("OrderIDC="))
            {
                whereDic.Add("OrderIDC=", 0);//OrderIDC只返回2级地区
            }

            try
            {
                var whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                // Each row's full name is its ParentPath, a space, then AreaName, returned under
                // the column name AreaName in tree order.
                var cmdText =
                    string.Format(
                        "select ParentPath+' '+AreaName as AreaName from [sysArea] {0} Order by OrderIDA Asc,OrderIDB Asc,OrderIDC Asc ",
                        whereText);
                // Logs the WHERE text, not the full statement.
                FileHelper.WriteFile("进入VIEW状态 cmdText=" + whereText);
                var dataTable = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, whereParas); //定义DataTable


                response.data = JsonConvert.SerializeObject(dataTable, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception exc)
            {
                // Errors come back as "error" with the exception text; data is set to an empty
                // string.
                response.message = "更新异常 :  " + exc.ToString();
                response.data = "";
                response.statusCode = "error";
            }




            return response;
        }


    }
}
