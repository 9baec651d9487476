/*
 * Manages rows of the sysExtraTag table for one corp at a time. It supports paged listing, viewing
 * one record, adding, editing, soft deleting, and moving a record up or down within its TagType
 * group. Up and Down accept request XML, deserialize it to a ViewRequest and pass its strWhere
 * dictionary and corpId to private static workers, which swap iOrderID values with the nearest
 * non-deleted neighbour. The other operations override BaseService members. Every successful write
 * then refreshes the synModule row for sysExtraTag and calls UpdateSyncState.updateSyncState. Most
 * failures come back as a response with statusCode "error"; Page instead lets exceptions escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using prileVex.Helper;

namespace prileVex.Sys
{
    /// <summary>
    /// SysExtraTag信息管理操作类
    /// </summary>
    abstract class SysExtraTag : BaseService
    {

        /// <summary>
        /// 数据移动上移
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public ViewResponse Up(string requestXml)
        {
            // The root element is rewritten to ViewRequest so that it matches the type the next
            // line deserializes into.
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            // Logs the raw request XML through FileHelper before parsing.
            FileHelper.WriteFile("XML=" + requestXml);
            ViewRequest request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);

            int corpId = request.corpId;
            // strWhere becomes a dictionary, and the worker reads its TagID and TagType keys. If
            // either key is missing, the worker throws inside its own try, and the caller gets an
            // error response rather than an exception.
            return Up(ParshHelper.JObjectToDictionaty(request.strWhere), corpId);
        }

        /// <summary>
        /// 记录上移
        /// </summary>
        /// <param name="whereDic">条件</param>
        /// <param name="corpId">企业账号</param>
        /// <returns>更新结果</returns>
        private static ViewResponse Up(Dictionary<string, object> whereDic, int corpId)
        {

            // Each exit path below sets statusCode and message on this object before returning it.
            ViewResponse response = new ViewResponse();
            try
            {
                //先取出自己的iOrderID 
                int TagId = Convert.ToInt32(whereDic["TagID"]);
                // TagType restricts the neighbour search to the same type group, so reordering
                // never crosses into another TagType.
                int TagType = Convert.ToInt32(whereDic["TagType"]);
                SqlParameter[] sqlParamsarr = new SqlParameter[] {
							    new SqlParameter("@CorpID", corpId),
							    new SqlParameter("@TagID", TagId)
                };
                // The row's own position is found by TagID and CorpID only; its Deleted and
                // TagType values are not checked here.
                string cmdText = "select iOrderID  from [sysExtraTag] where TagID=@TagID and CorpID=@CorpID";
                int selfOrderId = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, sqlParamsarr);
                //再取上一记录的的iOrderID
                SqlParameter[] sqlParamsa = new SqlParameter[] {
							    new SqlParameter("@CorpID", corpId),
                                new SqlParameter("@iOrderID", selfOrderId),
                                new SqlParameter("@Deleted", false),
                                new SqlParameter("@TagType", TagType)
                };
                // The largest iOrderID below the row's own, among non-deleted rows of the same
                // corp and type, is the immediate predecessor. Example: with group orders 3, 5 and
                // 9 and self at 9, the result is 5. With self at 3, no row qualifies, so MAX
                // yields SQL NULL.
                cmdText = "Select MAX(iOrderID) FROM [sysExtraTag] WHERE iOrderID<@iOrderID and CorpID=@CorpID and Deleted=@Deleted and TagType=@TagType";
                string temp = DbHelper.ExecuteScalar(Global.ConnStr, cmdText, sqlParamsa).ToString();
                // The empty-string test is how this code detects the NULL case from the MAX query,
                // meaning the row is already first in its group.
                if (temp == "")
                {
                    // Returns the already-at-top error without touching any row, so nothing is
                    // synced.
                    response.message = "同级已为顶部，不允许再往上移";
                    response.statusCode = "error";
                    return response;
                }
                int preOrderId = Convert.ToInt32(temp);

                //取得原上一行的ID
                SqlParameter[] sqlParamsb = new SqlParameter[] {
							    new SqlParameter("@CorpID", corpId),
                                new SqlParameter("@iOrderID", preOrderId),
                                new SqlParameter("@TagType", TagType)
                };
                // Finds which TagID currently holds the predecessor's iOrderID, so the swap can
                // address both rows by TagID.
                cmdText = "Select TagID FROM [sysExtraTag] WHERE iOrderID=@iOrderID and CorpID=@CorpID and TagType=@TagType";
                int TagId1 = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, sqlParamsb);

                //用自己的iOrderID更新掉上一行的iOrderID
                SqlParameter[] sqlParamsc = new SqlParameter[] {
							    new SqlParameter("@CorpID", corpId),
                                new SqlParameter("@iOrderID", selfOrderId),
                                new SqlParameter("@TagID", TagId1)
                };
                // Gives the predecessor the moving row's old order value. Both updates are keyed
                // by TagID, not iOrderID. That way, the moment where two rows share a value does
                // not change which row the second update hits. Example: self at 9 and neighbour at
                // 5 become neighbour at 9, then self at 5.
                cmdText = "update  [sysExtraTag] set iOrderID=@iOrderID WHERE TagID=@TagID and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, sqlParamsc);

                //把上一行的iOrderID填入自己的行中
                SqlParameter[] sqlParamsd = new SqlParameter[] {
							    new SqlParameter("@CorpID", corpId),
                                new SqlParameter("@iOrderID", preOrderId),
                                new SqlParameter("@TagID", TagId)
                };
                cmdText = "update  [sysExtraTag] set iOrderID=@iOrderID WHERE TagID=@TagID and CorpID=@CorpID ";
                // The second half of the swap. The row now holds preOrderId, which is the lower of
                // the two values.
                DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, sqlParamsd);


                //更新同步时间
                SqlParameter[] sqlParamse = new SqlParameter[] {
							    new SqlParameter("@CorpID", corpId)
                };
                cmdText = "update [synModule] set ServerTime=Getdate() where TableName='sysExtraTag' and CorpID=@CorpID ";
                // This runs an UPDATE through ExecuteScalar, and its result is ignored. Only the
                // side effect of stamping ServerTime with the database's current time matters.
                DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, sqlParamse);
                // Called after the sync timestamp, on every successful reorder, with the same
                // corpId.
                UpdateSyncState.updateSyncState(corpId, true);

                //返回记录内容
                FileHelper.WriteFile("进入VIEW状态");
                ParshHelper.CreateWhereText(whereDic);
                SqlParameter[] sqlParams = new SqlParameter[] {
							    new SqlParameter("@CorpID", corpId),
                                new SqlParameter("@iOrderID", preOrderId),
                                new SqlParameter("@Deleted", false),
                                new SqlParameter("@TagType", TagType)
                };
                // Numbers the group's non-deleted rows from preOrderId upward and keeps the first
                // two. After the swap, these are the moved row followed by the row it displaced.
                // Example: with self now at 5 and the neighbour at 9, the result is [self,
                // neighbour].
                cmdText = "select TagID,TagType,TagName,TagRatio,iDateMod,Annul,iOrderID   from (select row_number() over (order by iOrderID asc) as row_num,* from [sysExtraTag] where  iOrderID>=@iOrderID and CorpID=@CorpID and Deleted=@Deleted and TagType=@TagType) t where row_num  between 1 and  2";
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, sqlParams);


                // DataTableConverter writes the table as a JSON array of row objects into data.
                response.data = JsonConvert.SerializeObject(dt, new Newtonsoft.Json.Converters.DataTableConverter());

                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                // Catches any failure, including a missing dictionary key or a non-numeric value.
                // It returns the full exception text with empty data.
                response.message = "更新异常 :  " + ex.ToString();
                response.data = "";
                response.statusCode = "error";
            }
            return response;
        }

        /// <summary>
        /// 数据移动下移
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public ViewResponse Down(string requestXml)
        {
            // Same root rewrite as in Up, so the ViewRequest deserializer accepts the payload.
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            FileHelper.WriteFile("XML=" + requestXml);
            ViewRequest request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);

            int corpId = request.corpId;
            // Unlike Up, Down also logs the strWhere text before converting it.
            FileHelper.WriteFile("request.strWhere=" + request.strWhere);
            return Down(ParshHelper.JObjectToDictionaty(request.strWhere), corpId);
        }

        /// <summary>
        /// 记录下移
        /// </summary>
        /// <param name="whereDic">条件</param>
        /// <param name="corpId">企业账号</param>
        /// <returns>更新结果</returns>
        private static ViewResponse Down(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {

                int TagId = Convert.ToInt32(whereDic["TagID"]);
                // Like in Up, both keys are required. A missing one throws inside the try below
                // and becomes an error response.
                int TagType = Convert.ToInt32(whereDic["TagType"]);
                //先取出自己的iOrderID 
                SqlParameter[] sqlParamsarr = new SqlParameter[] {
							    new SqlParameter("@CorpID", corpId),
							    new SqlParameter("@TagID", TagId)
                };
                string cmdText = "select iOrderID  from [sysExtraTag] where TagID=@TagID and CorpID=@CorpID ";
                // The row's own iOrderID is looked up by TagID and CorpID alone.
                int selfOrderId = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, sqlParamsarr);
                //再取下一记录的的iOrderID
                SqlParameter[] sqlParamsa = new SqlParameter[] {
							    new SqlParameter("@CorpID", corpId),
                                new SqlParameter("@iOrderID", selfOrderId),
                                new SqlParameter("@Deleted", false),
                                new SqlParameter("@TagType", TagType)
                };
                // The smallest iOrderID above the row's own, among non-deleted rows of the same
                // corp and type, is the immediate successor. Example: with orders 3, 5 and 9 and
                // self at 3, the result is 5. With self at 9, no row qualifies and MIN yields
                // NULL.
                cmdText = "Select MIN(iOrderID) FROM [sysExtraTag] WHERE iOrderID>@iOrderID and CorpID=@CorpID and Deleted=@Deleted and TagType=@TagType";
                string temp = DbHelper.ExecuteScalar(Global.ConnStr, cmdText, sqlParamsa).ToString();
                // An empty string here means no successor exists, so the row is already last in
                // its group.
                if (temp == "")
                {
                    // Returns the already-at-bottom error without changing any row or the sync
                    // state.
                    response.message = "同级已为底部，不允许再往下移";
                    response.statusCode = "error";
                    return response;
                }
                int nextOrderId = Convert.ToInt32(temp);

                //取得原下一行的ID
                SqlParameter[] sqlParamsb = new SqlParameter[] {
							    new SqlParameter("@CorpID", corpId),
                                new SqlParameter("@iOrderID", nextOrderId),
                                new SqlParameter("@TagType", TagType)
                };
                cmdText = "Select TagID FROM [sysExtraTag] WHERE iOrderID=@iOrderID and CorpID=@CorpID and TagType=@TagType";
                // Resolves the successor's TagID so that both updates can target rows by TagID.
                int TagId1 = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, sqlParamsb);

                //用自己的iOrderID更新掉下一行的iOrderID
                SqlParameter[] sqlParamsc = new SqlParameter[] {
							    new SqlParameter("@CorpID", corpId),
                                new SqlParameter("@iOrderID", selfOrderId),
                                new SqlParameter("@TagID", TagId1)
                };
                cmdText = "update  [sysExtraTag] set iOrderID=@iOrderID WHERE TagID=@TagID and CorpID=@CorpID ";
                // The successor takes the moving row's old value. Example: self at 3 and neighbour
                // at 5 become neighbour at 3, then self at 5 in the next update.
                DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, sqlParamsc);

                //把下一行的iOrderID填入自己的行中

                SqlParameter[] sqlParamsd = new SqlParameter[] {
							    new SqlParameter("@CorpID", corpId),
                                new SqlParameter("@iOrderID", nextOrderId),
                                new SqlParameter("@TagID", TagId)
                };
                cmdText = "update  [sysExtraTag] set iOrderID=@iOrderID WHERE TagID=@TagID and CorpID=@CorpID ";
                // Completes the swap. The moving row now holds nextOrderId, the higher of the two
                // values.
                DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, sqlParamsd);


                //更新同步时间
                SqlParameter[] sqlParamse = new SqlParameter[] {
							    new SqlParameter("@CorpID", corpId)
                };
                cmdText = "update [synModule] set ServerTime=Getdate() where TableName='sysExtraTag' and CorpID=@CorpID ";
                // Stamps the sync time for sysExtraTag in synModule. The scalar result is
                // discarded.
                DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, sqlParamse);

                // Called only on the success path, after both updates and the timestamp.
                UpdateSyncState.updateSyncState(corpId, true);

                //返回记录内容
                FileHelper.WriteFile("进入VIEW状态");
                ParshHelper.CreateWhereText(whereDic);
                SqlParameter[] sqlParams = new SqlParameter[] {
							    new SqlParameter("@CorpID", corpId),
                                 new SqlParameter("@iOrderID", selfOrderId),
                                 new SqlParameter("@TagType", TagType),
                                 new SqlParameter("@Deleted", false)
                };
                // Starts from selfOrderId, which now belongs to the displaced neighbour, and keeps
                // two rows. The result is [neighbour, moved row]. Up and Down both start from the
                // lower value of the swapped pair, so each returns the pair in ascending order.
                cmdText = "select TagID,TagType,TagName,TagRatio,iDateMod,Annul,iOrderID  from (select row_number() over (order by iOrderID asc) as row_num,* from [sysExtraTag] where  iOrderID>=@iOrderID and CorpID=@CorpID and Deleted=@Deleted and TagType=@TagType) t where row_num  between 1 and  2";
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, sqlParams);


                // Serializes the two-row table to JSON for the caller.
                response.data = JsonConvert.SerializeObject(dt, new Newtonsoft.Json.Converters.DataTableConverter());

                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                // Any exception ends here, with the exception text and empty data.
                response.message = "更新异常 :  " + ex.ToString();
                response.data = "";
                response.statusCode = "error";
            }
            return response;
        }

        /// <summary>
        /// 根据指定条件,分页查询SysExtraTag列表，当pageSize=0时则返回所有列表(不分页),whereDic格式为：{ {“id=”,123},{“name like”,"wu%"} },orderDic格式为:{ {"salary","desc”}, {"age","desc”} }
        /// </summary>
        /// <param name="pageIndex">第几页,小于等于0时代表获取不分页数据</param>
        /// <param name="pageSize">分页大小</param>
        /// <param name="corpId">企业账号</param>
        /// <param name="whereDic">查询条件</param>
        /// <param name="orderDic">排序条件</param>
        /// <returns>ViewResponse</returns>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            // On an empty result, data is left unset and the counts are zero.
            PageResponse response = new PageResponse();
            //起始记录数   
            int start = pageSize * (pageIndex - 1) + 1;
            // Rows are numbered from 1. Example: pageIndex 3 and pageSize 20 give start 41. Any
            // pageIndex of 0 or below forces start to 1.
            if (pageIndex <= 0)
            {
                start = 1;
            }
            // A pageSize of 0 or below makes end int.MaxValue, so every row from start is
            // returned. Example: pageIndex 3 with pageSize 20 gives rows 41 to 60. pageIndex 0
            // with pageSize 20 gives rows 1 to 20.
            int end = pageSize <= 0 ? int.MaxValue : start + pageSize - 1;//结束记录数  

            //自动添加“CorpID=”和“Deleted=”查询条件
            whereDic["CorpID="] = corpId;

            // The caller's dictionary is modified in place. The CorpID= key is always overwritten
            // with corpId. Deleted= is added as 0 only when the caller did not supply it, so
            // passing Deleted= explicitly lets a caller list deleted rows.
            if (!whereDic.Keys.Contains("Deleted="))
            {
                whereDic.Add("Deleted=", 0);
            }

            // The same where text and parameters feed both the count query and the page query, so
            // the total and the page describe the same set of rows.
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

            string orderText = ParshHelper.CreateOrderText(orderDic);
            // An empty order falls back to grouping by TagType and then by iOrderID, which is the
            // sequence that Up and Down rearrange.
            if (orderText == string.Empty)
            {
                //默认按TagType和iOrderID排序
                orderText = "order by TagType asc ,iOrderID Asc";
            }

            //涉及到查询的字段尽量写上与数据库对应的字段类型，以免发生参数不匹配丢失信息
            string commandText = String.Format("select count(0)  from  [sysExtraTag] {0}", whereText);

            int recordCount = 0;
            
            // This count runs outside the try below, so any exception it raises leaves Page
            // unchanged.
            recordCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, commandText, whereParas);
            FileHelper.WriteFile("读取页面开始");
            //如果查询不到数据时
            if (recordCount <= 0)
            {
                // No matching rows returns ok with zero counts, skipping the page query.
                response.rowCount = 0;
                response.columnCount = 0;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }

            // The row bounds are bound as parameters and joined with the where parameters when the
            // query runs.
            SqlParameter[] sqlParams = new SqlParameter[] {    
                    new SqlParameter("@RowStart", start),
					new SqlParameter("@RowEnd", end)
            };
            // row_number is computed over the chosen order inside the filtered set. The outer
            // query keeps rows numbered start through end, inclusive.
            commandText =
                 String.Format("select TagID,TagType,TagName,TagRatio,iDateMod,Annul,iOrderID   from (select row_number() over ({0}) as RowIndex,* from [sysExtraTag]  {1}) as t where t.RowIndex between @RowStart and @RowEnd",
                 orderText, whereText);

            try
            {
                // Both parameter arrays are passed together, because the command text uses the row
                // bounds and the where placeholders.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, commandText, sqlParams.Concat(whereParas).ToArray());
                response.data = JsonConvert.SerializeObject(dt, new Newtonsoft.Json.Converters.DataTableConverter());

                response.message = "";
                response.statusCode = "ok";
                // rowCount is the total number of matching rows from the count query, not the
                // number of rows in this page. columnCount comes from the returned table.
                response.rowCount = recordCount;
                response.columnCount = dt.Columns.Count;
            }
            catch (SqlException ex)
            {
                // Setting message has no effect for the caller. A new Exception carrying only the
                // SQL error's message is thrown, so Page ends in an exception instead of an error
                // response.
                response.message = ex.ToString();
                throw new Exception(ex.Message);
            }
            return response;
        }

        /// <summary>
        /// 根据指定条件查询SysExtraTag的内容
        /// </summary>
        /// <param name="whereDic">查询条件</param>
        /// <param name="corpId">企业账号</param>
        /// <returns>ViewResponse</returns>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {

                //自动添加 CorpID= 查询条件
                whereDic["CorpID="] = corpId;
                // CorpID= is forced to the caller's corpId before the where text is built. No
                // Deleted= condition is added here, so deleted rows can be viewed.
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

                // top(1) has no ORDER BY, so when several rows match, the database chooses which
                // one is returned.
                string commandText = String.Format("select top(1) * from [sysExtraTag] {0} ", whereText);

                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, commandText, whereParas);

                response.data = JsonConvert.SerializeObject(dt, new Newtonsoft.Json.Converters.DataTableConverter());

                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                // Failures return the exception text with empty data and an error status.
                response.message = ex.ToString();
                response.data = "";
                response.statusCode = "error";
            }
            return response;
        }
        /// <summary>
        /// 新建一条SysExtraTag记录
        /// </summary>
        /// <param name="recordJson">json字符串</param>
        /// <param name="corpId">企业账号</param>
        /// <returns>更新结果</returns>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            // Parsing happens before the try. Any exception from the conversion helper reaches the
            // caller directly.
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                FileHelper.WriteFile("新建开始");
                // TagType, TagName and TagRatio are required. A missing key or an unconvertible
                // value throws and is reported by the catch below.
                int TagType = Convert.ToInt32(whereDic["TagType"]);
                string TagName = Convert.ToString(whereDic["TagName"]);
                float TagRatio = Convert.ToSingle(whereDic["TagRatio"]);
                bool flag = false;
                // Names longer than 50 characters are rejected before any database access. A name
                // of exactly 50 passes.
                if (TagName.Length > 50)
                {
                    flag = true;
                }

                if (flag)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }

                //获取iOrderId
                string strWhere = string.Format("select MAX(iOrderID) from [sysExtraTag] where TagType={0} and CorpID={1}  ", TagType, corpId);
                // The new iOrderID is one more than the largest in the same corp and TagType.
                // Deleted rows count, because this query does not filter on Deleted. Example: MAX
                // 7 gives 8. An empty group yields NULL, which shows up as an empty string, so the
                // start value of 1 is kept.
                string temp = DbHelper.ExecuteScalar(Global.ConnStr, strWhere).ToString();
                int iOrderID = 1;
                if (temp != "")
                {
                    iOrderID = iOrderID + (Convert.ToInt32(temp));
                }

                //检查是否同名相同
                SqlParameter[] sqlParamsb = new SqlParameter[] {
                    new SqlParameter("@CorpID", corpId),
                    new SqlParameter("@TagName", TagName),
                    new SqlParameter("@TagType",TagType)
                };
                // The duplicate check only considers non-deleted rows of the same corp and type. A
                // soft-deleted row may share the name.
                strWhere = "select TagID from [sysExtraTag] where Deleted=0 And CorpID=@CorpID AND TagName=@TagName and TagType=@TagType";

                // A null scalar means no row matched, so the name is free within the group.
                if (DbHelper.ExecuteScalar(Global.ConnStr, strWhere, sqlParamsb) != null)
                {
                    response.message = "账户名称重名，添加失败。";
                    response.statusCode = "error";
                    return response;
                }
                else
                {

                    // The add and modify timestamps share one local DateTime value.
                    DateTime currentTime = DateTime.Now;
                    SqlParameter[] sqlParams = new SqlParameter[] {
                
                            new SqlParameter("@TagType",TagType), 
                            new SqlParameter("@TagName",TagName), 
                            new SqlParameter("@TagRatio", TagRatio),
                            new SqlParameter("@iOrderID", iOrderID),
                            new SqlParameter("@iDateAdd", currentTime),
                            new SqlParameter("@iDateMod", currentTime),
                            new SqlParameter("@Annul", false),
                            new SqlParameter("@Deleted", false),
                            new SqlParameter("@CorpID", corpId)
                    };

                    // New rows start with Annul and Deleted both false, at the end of their
                    // TagType group.
                    strWhere = "insert into [sysExtraTag](TagType,TagName,TagRatio,iOrderID,iDateAdd,iDateMod,Annul,Deleted,CorpID) values(@TagType,@TagName,@TagRatio,@iOrderID,@iDateAdd,@iDateMod,@Annul,@Deleted,@CorpID) ";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, strWhere, sqlParams);


                    //更新同步时间
                    SqlParameter[] sqlParamse = new SqlParameter[] {
							    new SqlParameter("@CorpID", corpId)
                    };
                    strWhere = "update [synModule] set ServerTime=Getdate() where TableName='sysExtraTag' and CorpID=@CorpID ";
                    // Refreshes the sysExtraTag sync time. This runs only after the insert has
                    // gone through.
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, strWhere, sqlParamse);
                    UpdateSyncState.updateSyncState(corpId, true);

                    SqlParameter[] sqlParamsd = new SqlParameter[] {
                            new SqlParameter("@TagType", TagType),
                            new SqlParameter("@TagName", TagName),
                            new SqlParameter("@Deleted", false),
                            new SqlParameter("@CorpID", corpId)
                    };
                    strWhere = string.Format(@"select TagID from [sysExtraTag] where CorpID=@CorpID  and TagType=@TagType and TagName=@TagName and Deleted=@Deleted");
                    // The new TagID is found by querying again on name, type, corp and Deleted=0.
                    // The duplicate check above means one match is expected.
                    int newID = DbHelper.ExecuteScalar<int>(Global.ConnStr, strWhere, sqlParamsd);
                    // On success, the new id is returned as text in message, not in a data field.
                    response.message = Convert.ToString(newID);


                    response.statusCode = "ok";
                }

            }
            catch (Exception ex)
            {
                // Any failure after parsing, including the insert, is reported with the exception
                // text.
                response.message = "更新异常 :  " + ex;
                response.statusCode = "error";
            }

            return response;
        }

        /// <summary>
        /// 更新一条SysExtraTag记录
        /// </summary>
        /// <param name="recordJson">json字符串</param>
        /// <param name="corpId">企业账号</param>
        /// <returns>更新结果</returns>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();

            // The record JSON is converted before the try, so a conversion failure is not turned
            // into an error response.
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                FileHelper.WriteFile("编辑开始");
                int TagId = Convert.ToInt32(whereDic["TagID"]);
                int TagType = Convert.ToInt32(whereDic["TagType"]);
                string TagName = Convert.ToString(whereDic["TagName"]);
                float TagRatio = Convert.ToSingle(whereDic["TagRatio"]);
                // TagID, TagType, TagName, TagRatio and Annul are all required. A missing or
                // unconvertible value is caught below.
                bool Annul = Convert.ToBoolean(whereDic["Annul"]);
                bool flag = false;
                // Same 50-character limit as Add, checked before any query.
                if (TagName.Length > 50)
                {
                    flag = true;
                }
                if (flag)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }
                DateTime currentTime = DateTime.Now;

                //检查是否同名相同
                SqlParameter[] sqlParamsb = new SqlParameter[] {
                    new SqlParameter("@TagName", TagName),
                    new SqlParameter("@TagType",TagType),
                    new SqlParameter("@TagID",TagId), 
                    new SqlParameter("@CorpID", corpId)
                };
                // TagID!=@TagID excludes the record itself. Keeping its current name passes, while
                // taking the name of another non-deleted row in the same corp and type fails.
                string strWhere = "select TagID from [sysExtraTag] where Deleted=0 And TagName=@TagName and CorpID=@CorpID and TagID!=@TagID and TagType=@TagType";
                object resultb = DbHelper.ExecuteScalar(Global.ConnStr, strWhere, sqlParamsb);
                // Logs the duplicate lookup result. It is empty when no clash was found.
                FileHelper.WriteFile("重名=" + resultb);
                if (resultb != null)
                {
                    response.message = "账户名称重名，添加失败。";
                    response.statusCode = "error";
                    return response;
                }
                else
                {
                    SqlParameter[] sqlParams = new SqlParameter[] {
                            new SqlParameter("@TagID", TagId), 
                            new SqlParameter("@TagRatio", TagRatio),
                            new SqlParameter("@TagType", TagType), 
                            new SqlParameter("@TagName", TagName), 
                            new SqlParameter("@Annul", Annul),
                            new SqlParameter("@iDateMod", currentTime),
                            new SqlParameter("@CorpID", corpId)
                    };

                    // iOrderID and Deleted are left unchanged. Changing TagType moves the record
                    // to another group while it keeps its old position number.
                    strWhere = "update [sysExtraTag] set TagRatio=@TagRatio,TagType=@TagType,TagName=@TagName,Annul=@Annul,iDateMod=@iDateMod where TagID=@TagID and CorpID=@CorpID ";
                    int tmp = DbHelper.ExecuteNonQuery(Global.ConnStr, strWhere, sqlParams);
                    // Zero affected rows means no row with this TagID exists for the corp. That
                    // case is reported as an error and the sync state is left untouched.
                    if (tmp >= 1)
                    {

                        //更新同步时间
                        SqlParameter[] sqlParamse = new SqlParameter[] {
							    new SqlParameter("@CorpID", corpId)
                    };
                        strWhere = "update [synModule] set ServerTime=Getdate() where TableName='sysExtraTag' and CorpID=@CorpID ";
                        // Sync time is stamped only after at least one row was updated.
                        DbHelper.ExecuteScalar<int>(Global.ConnStr, strWhere, sqlParamse);

                        UpdateSyncState.updateSyncState(corpId, true);

                        response.message = "";
                        response.statusCode = "ok";
                    }
                    else
                    {
                        // Reached when the update matched no row.
                        response.message = "数据更新错误";
                        response.statusCode = "error";
                    }

                }

            }
            catch (Exception ex)
            {
                // Exceptions after parsing become an error response with the full exception text.
                response.message = ex.ToString();
                response.statusCode = "error";
            }

            return response;
        }

        /// <summary>
        /// 删除一条SysExtraTag记录
        /// </summary>
        /// <param name="recordJson">json字符串</param>
        /// <param name="corpId">企业账号</param>
        /// <returns>更新结果</returns>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            // Parsing happens outside the try. Only TagID is read from the record.
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int TagId = Convert.ToInt32(whereDic["TagID"]);
                SqlParameter[] sqlParams = new SqlParameter[] {
                    new SqlParameter("@TagID", TagId),
                    new SqlParameter("@CorpID", corpId)
                };
                // Deletion is soft: the row stays with its iOrderID. Up, Down and the
                // duplicate-name checks skip it through their Deleted filters. Page hides it
                // unless Deleted= is passed. Add's MAX still counts its order value.
                string strWhere = "Update [sysExtraTag] Set Deleted=1 where TagID=@TagID and CorpID=@CorpID ";
                int tmp = DbHelper.ExecuteNonQuery(Global.ConnStr, strWhere, sqlParams);
                FileHelper.WriteFile("re:" + tmp);
                // A row count of 0 means the TagID is not in this corp. That case returns an error
                // and does not bump the sync state.
                if (tmp >= 1)
                {
                    //更新同步时间
                    SqlParameter[] sqlParamse = new SqlParameter[] {
							    new SqlParameter("@CorpID", corpId)
                    };
                    strWhere = "update [synModule] set ServerTime=Getdate() where TableName='sysExtraTag' and CorpID=@CorpID ";
                    // Records the change time for sysExtraTag before the general sync state call.
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, strWhere, sqlParamse);

                    UpdateSyncState.updateSyncState(corpId, true);

                    response.message = "已执行删除操作。";
                    response.statusCode = "ok";
                }
                else
                {
                    // Reported when no row matched the TagID and corpId.
                    response.message = "没有受影响行";
                    response.statusCode = "error";
                }

            }
            catch (Exception ex)
            {
                // Conversion or database failures return the exception text.
                response.message = "异常：" + ex;
                response.statusCode = "error";
            }

            return response;
        }
    }
    /// <summary>
    /// An empty concrete subclass that makes the abstract SysExtraTag instantiable. All of its
    /// behaviour is inherited.
    /// </summary>
    class PhoneSysExtraTag : SysExtraTag
    {

    }

    /// <summary>
    /// Like PhoneSysExtraTag, it adds no members and relies entirely on the inherited operations.
    /// </summary>
    class PcSysExtraTag : SysExtraTag
    {

    }
}
