/*
 * Maintains the sysDepot table for one CorpID at a time: paged listing, single-record view, add,
 * edit, soft delete, and moving a depot one step up or down in the iOrderID display order. Every
 * statement runs through DbHelper against Global.ConnStr and is scoped by CorpID, and results are
 * DataTables serialized to JSON inside response objects whose statusCode is "ok" or "error". Each
 * successful write then stamps synModule.ServerTime for the sysDepot table and calls
 * UpdateSyncState.updateSyncState with the corp. Deletion only sets Deleted=1, so the listing and
 * reorder queries filter on Deleted themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Data.SqlClient;

namespace prileVex.Sys
{
    /// <summary>
    /// Abstract base for the client-specific depot services; it fills in the BaseService operations
    /// for the sysDepot table and adds the public Up and Down reorder entry points.
    /// </summary>
    abstract class SysDepot : BaseService
    {
        # region DownUp update managed SQL
        public ViewResponse Up(string requestXml)
        {
            // The root element is renamed to ViewRequest before deserializing, so a request whose
            // XML root carries another name still maps onto ViewRequest.
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            FileHelper.WriteFile("XML=" + requestXml);
            var request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);
            int corpId = request.corpId;
            // strWhere is JSON turned into a dictionary; it must hold a DepotID key, or the lookup
            // in the private overload throws and the catch turns it into an error response.
            return Up(request.strWhere.JObjectToDictionaty(), corpId);
        }

        /// <summary>
        /// Moves a depot one place earlier by swapping its iOrderID with the nearest smaller value
        /// among non-deleted rows. Example: orders 3, 5, 8 with the selected depot at 5 gives
        /// another=3; the depot at 3 is set to 5 and the selected one to 3.
        /// </summary>
        private static ViewResponse Up(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {
                int vSelectID = Convert.ToInt32(whereDic["DepotID"]);
                SqlParameter[] parameters = new SqlParameter[]{
						new SqlParameter("@CorpID",corpId) ,
						new SqlParameter("@DepotID",vSelectID)};
                string strSql = "select iOrderID  from [sysDepot] where DepotID=@DepotID and CorpID=@CorpID ";
                int curr = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, parameters);


                SqlParameter[] parameters2 = new SqlParameter[]{
						new SqlParameter("@CorpID",corpId),
						new SqlParameter("@iOrderID",curr),
                        new SqlParameter("@Deleted",false)
                        };
                // Only non-deleted rows count as neighbours, so a soft-deleted depot with an order
                // value in between is skipped over.
                strSql = "Select MAX(iOrderID) FROM [sysDepot] WHERE iOrderID<@iOrderID and CorpID=@CorpID and Deleted=@Deleted ";
                int another = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, parameters2);

                SqlParameter[] parameters3 = new SqlParameter[]{
						new SqlParameter("@CorpID",corpId),
						new SqlParameter("@iOrderID",another)};
                // The neighbour's id is found by its order value alone, so this relies on iOrderID
                // being distinct within a corp.
                strSql = "Select DepotID FROM [sysDepot] WHERE iOrderID=@iOrderID and CorpID=@CorpID ";
                int vSelectID2 = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, parameters3);

                SqlParameter[] parameters4 = new SqlParameter[]{
						new SqlParameter("@CorpID",corpId),
						new SqlParameter("@iOrderID",curr),
                        new SqlParameter("@DepotID",vSelectID2)};
                // The two updates run as separate statements with no transaction; the neighbour
                // takes the current value first, then the selected depot takes the neighbour's old
                // value.
                strSql = "update  [sysDepot] set iOrderID=@iOrderID WHERE DepotID=@DepotID and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parameters4);


                SqlParameter[] parameters5 = new SqlParameter[]{
						new SqlParameter("@CorpID",corpId),
						new SqlParameter("@iOrderID",another),
                        new SqlParameter("@DepotID",vSelectID)};
                strSql = "update  [sysDepot] set iOrderID=@iOrderID WHERE DepotID=@DepotID and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parameters5);


                SqlParameter[] aps = new SqlParameter[]{
						new SqlParameter("@CorpID",corpId)};
                strSql = "update [synModule] set ServerTime=Getdate() where TableName='sysDepot' and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, aps);

                // Marks the corp's data as changed for sync; the synModule timestamp above is set
                // for the same reason.
                UpdateSyncState.updateSyncState(corpId, true);//更新状态
                FileHelper.WriteFile("进入VIEW状态");

                var whereText = whereDic.CreateWhereText();

                SqlParameter[] pms = new SqlParameter[]{
						new SqlParameter("@CorpID",corpId),
						new SqlParameter("@iOrderID",another),
                        new SqlParameter("@Deleted",false)};

                // Returns the first two non-deleted rows with iOrderID >= the new position, which
                // after the swap are the moved depot followed by the depot it swapped with.
                strSql = "select DepotID,DepotName,DepotLinker,DepotTel,DepotAddress,Annul,iOrderID" +
                    "  from (select row_number() over (order by iOrderID asc) as row_num,* from [sysDepot] where "
                    + " iOrderID>=@iOrderID and CorpID=@CorpID and Deleted=@Deleted) t where row_num  between 1 and  2";

                var tb = DbHelper.ExecuteDataTable(Global.ConnStr, strSql, pms);
                response.data = JsonConvert.SerializeObject(tb, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";

            }
            catch (Exception ex)
            {
                // The whole exception text, stack trace included, goes into message; any failure
                // after the first update leaves the earlier updates applied.
                response.message = "更新异常 :  " + ex;
                response.data = "";
                response.statusCode = "error";
            }
            return response;
        }

        /// <summary>
        /// Same request handling as Up, but also logs the raw strWhere before parsing it.
        /// </summary>
        public ViewResponse Down(string requestXml)
        {
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            FileHelper.WriteFile("XML=" + requestXml);
            var request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);
            int corpId = request.corpId;
            FileHelper.WriteFile("request.strWhere=" + request.strWhere);
            return Down(request.strWhere.JObjectToDictionaty(), corpId);
        }

        /// <summary>
        /// Mirror of the Up overload: swaps with the nearest larger iOrderID among non-deleted
        /// rows. Example: orders 3, 5, 8 with the selected depot at 5 gives another=8; the depot at
        /// 8 becomes 5 and the selected one becomes 8.
        /// </summary>
        private static ViewResponse Down(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {
                int vSelectID = Convert.ToInt32(whereDic["DepotID"]);
                SqlParameter[] parameters = new SqlParameter[]{
						new SqlParameter("@CorpID",corpId) ,
						new SqlParameter("@DepotID",vSelectID)};
                string strSql = "select iOrderID  from [sysDepot] where DepotID=@DepotID and CorpID=@CorpID ";
                int curr = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, parameters);


                SqlParameter[] parameters2 = new SqlParameter[]{
						new SqlParameter("@CorpID",corpId),
						new SqlParameter("@iOrderID",curr),
                        new SqlParameter("@Deleted",false)
                        };
                // MIN over larger values picks the immediate successor rather than the last row.
                strSql = "Select MIN(iOrderID) FROM [sysDepot] WHERE iOrderID>@iOrderID and CorpID=@CorpID and Deleted=@Deleted";
                int another = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, parameters2);

                SqlParameter[] parameters3 = new SqlParameter[]{
						new SqlParameter("@CorpID",corpId),
						new SqlParameter("@iOrderID",another)};
                strSql = "Select DepotID FROM [sysDepot] WHERE iOrderID=@iOrderID and CorpID=@CorpID ";
                int vSelectID2 = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, parameters3);

                SqlParameter[] parameters4 = new SqlParameter[]{
						new SqlParameter("@CorpID",corpId),
						new SqlParameter("@iOrderID",curr),
                        new SqlParameter("@DepotID",vSelectID2)};
                strSql = "update  [sysDepot] set iOrderID=@iOrderID WHERE DepotID=@DepotID and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parameters4);


                SqlParameter[] parameters5 = new SqlParameter[]{
						new SqlParameter("@CorpID",corpId),
						new SqlParameter("@iOrderID",another),
                        new SqlParameter("@DepotID",vSelectID)};
                strSql = "update  [sysDepot] set iOrderID=@iOrderID WHERE DepotID=@DepotID and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parameters5);


                SqlParameter[] aps = new SqlParameter[]{
						new SqlParameter("@CorpID",corpId)};
                strSql = "update [synModule] set ServerTime=Getdate() where TableName='sysDepot' and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, aps);

                UpdateSyncState.updateSyncState(corpId, true);//更新状态
                FileHelper.WriteFile("进入VIEW状态");

                var whereText = whereDic.CreateWhereText();

                SqlParameter[] pms = new SqlParameter[]{
						new SqlParameter("@CorpID",corpId),
						new SqlParameter("@iOrderID",curr),
                        new SqlParameter("@Deleted",false)};

                // Starts from curr, the selected depot's old value, which the neighbour now holds,
                // so the two rows returned are the neighbour and then the moved depot.
                strSql = "select DepotID,DepotName,DepotLinker,DepotTel,DepotAddress,Annul,iOrderID" +
                    " from (select row_number() over (order by iOrderID asc) as row_num,* from [sysDepot] where "
                    + " iOrderID>=@iOrderID and CorpID=@CorpID and Deleted=@Deleted) t where row_num  between 1 and  2";

                var tb = DbHelper.ExecuteDataTable(Global.ConnStr, strSql, pms);
                response.data = JsonConvert.SerializeObject(tb, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";

            }
            catch (Exception ex)
            {
                response.message = "更新异常 :  " + ex;
                response.data = "";
                response.statusCode = "error";
            }
            return response;
        } 
        #endregion

        # region BaseService protected method
     

        /// <summary>
        /// Counts matching rows, then fetches one page numbered from 1 using ROW_NUMBER over the
        /// requested order. The where keys carry their operator as a suffix, as in "CorpID=".
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId,
            Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();


            // The indexer overwrites any CorpID the caller supplied, so a page never crosses
            // corps.
            whereDic["CorpID="] = corpId;
            // Soft-deleted rows are hidden by default; a caller can list them by passing its own
            // "Deleted=" entry.
            if (!whereDic.Keys.Contains("Deleted="))
            {
                whereDic.Add("Deleted=", 0);
            }

            string whereText = whereDic.CreateWhereText(out SqlParameter[] whereParas);
            string orderText = orderDic.CreateOrderText();

            // Falls back to display order when no sort was requested, since ROW_NUMBER needs an
            // ORDER BY.
            if (orderText == string.Empty)
            {
                orderText = "Order by iOrderID Asc";
            }

            string sqlStr = string.Format("select count(0)  from [sysDepot] {0}", whereText);

            int rowCount = 0;
            FileHelper.WriteFile("SQL:" + sqlStr);
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlStr, whereParas);
            // An empty result returns early with status ok, zero counts and no data rather than
            // running the page query.
            if (rowCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 0;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }
            //得到开始行
            int RowStart = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
            {
                RowStart = 1;
            }
            int RowEnd = RowStart + pageSize - 1;
            //执行
            SqlParameter[] pms = new SqlParameter[]{
						new SqlParameter("@RowStart",RowStart) ,
						new SqlParameter("@RowEnd",RowEnd)};
            sqlStr = string.Format("select  DepotID,DepotName,DepotLinker,DepotTel,DepotAddress,Annul,iOrderID" +
                " from (select row_number() over ({0}) as row_num,* from [sysDepot] {1}  ) t where row_num  between @RowStart and  @RowEnd", orderText, whereText);
            try
            {
                // The paging parameters are concatenated with the where parameters so both sets
                // bind to the one statement.
                var dt = DbHelper.ExecuteDataTable(Global.ConnStr, sqlStr, pms.Concat(whereParas).ToArray());
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = rowCount;
                response.columnCount = dt.Columns.Count;
            }
            catch (SqlException ex)
            {

                // SqlException is rethrown as a plain Exception carrying only its message, so,
                // unlike the other methods, Page reports a query failure by throwing instead of
                // returning an error status.
                throw new Exception(ex.Message);
            }
            return response;
        }

        /// <summary>
        /// Returns at most one row matching the caller's filter within the corp; with no ORDER BY
        /// the row picked among several matches is not defined, and deleted rows are not excluded
        /// unless the filter asks.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {

                whereDic["CorpID="] = corpId;

                string whereText = whereDic.CreateWhereText(out SqlParameter[] whereParas);

                string strSql = string.Format("select top(1) * from [sysDepot] {0} ", whereText);

                var tb = DbHelper.ExecuteDataTable(Global.ConnStr, strSql, whereParas);
                response.data = JsonConvert.SerializeObject(tb, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                response.message = ex.ToString();
                response.data = "";
                response.statusCode = "error";
            }
            return response;
        }

        /// <summary>
        /// Inserts a new depot at the end of the display order after length and duplicate-name
        /// checks, and on success puts the new DepotID into message.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();

            Dictionary<string, object> whereDic = recordJson.JObjectToDictionaty();
            try
            {
                // Each field is required as a key; a missing key throws KeyNotFoundException,
                // which the catch reports as an error. Convert.ToString turns a null value into an
                // empty string, so Length below is safe for null values.
                var DepotName = Convert.ToString(whereDic["DepotName"]);
                var DepotLinker = Convert.ToString(whereDic["DepotLinker"]);
                var DepotTel = Convert.ToString(whereDic["DepotTel"]);
                var DepotAddress = Convert.ToString(whereDic["DepotAddress"]);


                bool isPass = false;
                // Each text field is limited to 50 characters; any longer one rejects the whole
                // record before the database is touched.
                if (DepotName.Length > 50 || DepotLinker.Length > 50 || DepotTel.Length > 50 || DepotAddress.Length > 50)
                    isPass = true;
                if (isPass == true)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }


                // The maximum covers deleted rows too, so a new depot never reuses a deleted
                // depot's order value.
                string sqlStr = string.Format("select MAX(iOrderID) from [sysDepot] where CorpID={0} ", corpId);
                string maxnum = DbHelper.ExecuteScalar(Global.ConnStr, sqlStr).ToString();


                int iOrderID = 1;
                // With no rows MAX yields DBNull, whose ToString is empty, so the first depot gets
                // 1; otherwise max 7 gives 8.
                if (maxnum != "")
                    iOrderID += Convert.ToInt32(maxnum);

                FileHelper.WriteFile("重名开始");
                //Check 2 Exists
                SqlParameter[] check2Parameters = new SqlParameter[]{
						new SqlParameter("@DepotName",DepotName),
                        new SqlParameter("@CorpID",corpId)
					    };
                // Names only need to be unique among non-deleted depots of the corp; a deleted
                // depot's name can be reused.
                sqlStr = "select DepotID from [sysDepot] where Deleted=0 And DepotName=@DepotName and CorpID=@CorpID";
                if (DbHelper.ExecuteScalar(Global.ConnStr, sqlStr, check2Parameters) != null)
                {
                    response.message = "仓库名称重名，添加失败。";
                    response.statusCode = "error";
                    return response;
                }


                DateTime dt = DateTime.Now;
                SqlParameter[] parameters = new SqlParameter[]{
						new SqlParameter("@DepotName",DepotName) ,
						new SqlParameter("@DepotLinker",DepotLinker),
						new SqlParameter("@DepotTel",DepotTel),
						new SqlParameter("@DepotAddress",DepotAddress),
                        new SqlParameter("@Annul",false),
                        new SqlParameter("@iOrderID",iOrderID),
						new SqlParameter("@iDateAdd",dt),
						new SqlParameter("@iDateMod",dt),
						new SqlParameter("@CorpID",corpId),
						new SqlParameter("@Deleted",false)};
                sqlStr = "insert into [sysDepot] (DepotName,DepotLinker,DepotTel,DepotAddress,Annul,iOrderID,iDateAdd,iDateMod,CorpID,Deleted)";
                sqlStr += " values (@DepotName,@DepotLinker,@DepotTel,@DepotAddress,@Annul,@iOrderID,@iDateAdd,@iDateMod,@CorpID,@Deleted)";
                // Annul starts false and iDateAdd and iDateMod share the same timestamp.
                int result = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlStr, parameters);
                FileHelper.WriteFile("新增完成=" + result);
                if (result >= 1)
                {
                    SqlParameter[] aps = new SqlParameter[]{
						new SqlParameter("@CorpID",corpId)};
                    sqlStr = "update [synModule] set ServerTime=Getdate() where TableName='sysDepot' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlStr, aps);
                    
                    UpdateSyncState.updateSyncState(corpId, true);//更新状态

                    //获取刚添加ID
                    SqlParameter[] idParameters = new SqlParameter[]{
						new SqlParameter("@CorpID",corpId),
						new SqlParameter("@DepotName",DepotName)};
                    // The new id is recovered by name, which works because the duplicate check
                    // above allows only one non-deleted depot with this name.
                    sqlStr = "select DepotID from [sysDepot] where CorpID=@CorpID  and DepotName=@DepotName and Deleted=0";
                    int addValueID = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlStr, idParameters);
                    response.message = Convert.ToString(addValueID);
                    response.statusCode = "ok";
                }
                else
                {
                    response.message = "新增失败，没有找到对应数据";
                    response.statusCode = "error";
                }

            }
            catch (Exception ex)
            {
                response.message = "新增异常 :  " + ex;
                response.statusCode = "error";
            }
            return response;
        }

        /// <summary>
        /// Updates the text fields and Annul of an existing depot, leaving iOrderID, iDateAdd and
        /// Deleted untouched, and sets iDateMod to now.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> whereDic = recordJson.JObjectToDictionaty();
            try
            {
                var DepotID = Convert.ToInt32(whereDic["DepotID"]);
                var DepotName = Convert.ToString(whereDic["DepotName"]);
                var DepotLinker = Convert.ToString(whereDic["DepotLinker"]);
                var DepotTel = Convert.ToString(whereDic["DepotTel"]);
                var DepotAddress = Convert.ToString(whereDic["DepotAddress"]);
                // Annul must be present and convertible to bool, or the conversion throws and the
                // catch reports it.
                var Annul = Convert.ToBoolean(whereDic["Annul"]);


                bool isPass = false;
                if (DepotName.Length > 50 || DepotLinker.Length > 50 || DepotTel.Length > 50 || DepotAddress.Length > 50)
                    isPass = true;
                if (isPass == true)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }


                //Check 2  Exists 
                SqlParameter[] check2Parameters = new SqlParameter[]{
						new SqlParameter("@DepotName",DepotName),
                        new SqlParameter("@CorpID",corpId),
                        new SqlParameter("@DepotID",DepotID)
					    };
                // Excludes the record being edited, so saving a depot under its own unchanged name
                // passes.
                string sqlStr = "select DepotID from [sysDepot] where Deleted=0 And DepotName=@DepotName and CorpID=@CorpID and DepotID!=@DepotID";
                if (DbHelper.ExecuteScalar(Global.ConnStr, sqlStr, check2Parameters) != null)
                {
                    response.message = "仓库名称重名，添加失败。";
                    response.statusCode = "error";
                    return response;
                }


                DateTime dt = DateTime.Now;
                SqlParameter[] parameters = new SqlParameter[]{
						new SqlParameter("@DepotID",DepotID),
                        new SqlParameter("@DepotName",DepotName),
						new SqlParameter("@DepotLinker",DepotLinker) ,
						new SqlParameter("@DepotTel",DepotTel),
						new SqlParameter("@DepotAddress",DepotAddress),
						new SqlParameter("@Annul",Annul),
						new SqlParameter("@iDateMod",dt),
						new SqlParameter("@CorpID",corpId)};
                sqlStr = "update [sysDepot]  set DepotName=@DepotName, DepotLinker=@DepotLinker,DepotTel=@DepotTel,DepotAddress=@DepotAddress,Annul=@Annul,iDateMod=@iDateMod where " +
                     " DepotID=@DepotID and CorpID=@CorpID ";

                // Zero affected rows, as with a DepotID outside this corp, returns error with no
                // message and skips the sync stamping.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, sqlStr, parameters) >= 1)
                {
                    SqlParameter[] aps = new SqlParameter[]{
						new SqlParameter("@CorpID",corpId)};
                    sqlStr = "update [synModule] set ServerTime=Getdate() where TableName='sysDepot' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlStr, aps);
                    

                    UpdateSyncState.updateSyncState(corpId, true);//更新状态
                    response.statusCode = "ok";
                }
                else
                {
                    response.statusCode = "error";
                }

            }
            catch (Exception ex)
            {
                response.message = ex.ToString();
                response.statusCode = "error";
            }
            return response;
        }

        /// <summary>
        /// Soft-deletes one depot by setting Deleted=1; the row and its iOrderID stay in the table.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> whereDic = recordJson.JObjectToDictionaty();
            try
            {
                var DepotID = Convert.ToInt32(whereDic["DepotID"]);

                SqlParameter[] parameters = new SqlParameter[]{
						new SqlParameter("@DepotID",DepotID) ,
						new SqlParameter("@CorpID",corpId)};
                string sqlstr = "Update [sysDepot] Set Deleted=1 where DepotID=@DepotID and CorpID=@CorpID ";
                int result = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlstr, parameters);
                FileHelper.WriteFile("re:" + result);
                // A DepotID not found in this corp affects no rows and is reported as an error;
                // deleting an already deleted depot still matches its row and reports ok.
                if (result >= 1)
                {



                    SqlParameter[] aps = new SqlParameter[]{
						new SqlParameter("@CorpID",corpId)};
                    sqlstr = "update [synModule] set ServerTime=Getdate() where TableName='sysDepot' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlstr, aps);
                    

                    UpdateSyncState.updateSyncState(corpId, true);//更新状态

                    response.message = "已执行删除操作。";
                    response.statusCode = "ok";
                }
                else
                {
                    response.message = "没有受影响行";
                    response.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                response.message = "异常：" + ex;
                response.statusCode = "error";

            }
            return response;
        }         
        #endregion
    }


    /// <summary>
    /// Adds nothing to SysDepot, so phone clients get exactly the base behaviour.
    /// </summary>
    class PhoneSysDepot : SysDepot
    {
    }

    /// <summary>
    /// Adds nothing to SysDepot, so PC clients get exactly the base behaviour.
    /// </summary>
    class PcSysDepot : SysDepot
    {
    }
}
