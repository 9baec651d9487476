/*
 * Manages a corp's sysWork records: paged listing, add, edit, soft delete, and moving a record one
 * place up or down in iOrderID order. Up and Down take an XML request whose strWhere JSON names
 * the WorkID. They swap that record's iOrderID with its nearest non-deleted neighbour and return
 * the two swapped rows. After each write that goes ahead, the corp's sysWork row in synModule is
 * stamped with the server time, and then the corp's sync state is updated. Deleted rows stay in
 * the table but are passed over by the default listing, the duplicate-name checks and the
 * neighbour searches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Converters;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using prileVex.Helper;

namespace prileVex.Sys
{
    /// <summary>
    /// 工序
    /// </summary>
    abstract class SysWork : BaseService
    {
        #region Down、Up
        //上升
        public ViewResponse Up(string requestXml)
        {
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            FileHelper.WriteFile("XML=" + requestXml);
            ViewRequest request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);
            int corpId = request.corpId;


            // strWhere is parsed as a JSON object whose WorkID entry selects the record to move.
            return Up(ParshHelper.JObjectToDictionaty(request.strWhere), corpId);

        }

        //上升   
        private static ViewResponse Up(Dictionary<string, object> whereDic, int corpId)
        {
            // Moves the record one place up by swapping iOrderID with the nearest non-deleted
            // record below it. For example, with the target at 5 and WorkID 12 at 3, record 12
            // becomes 5 and the target becomes 3.
            ViewResponse response = new ViewResponse();

            try
            {

                // A missing WorkID key throws inside the try and comes back as an error response.
                int WorkID = Convert.ToInt32(whereDic["WorkID"]);

                SqlParameter[] paras2 = new SqlParameter[2];
                paras2[0] = new SqlParameter("@CorpID", corpId);
                paras2[1] = new SqlParameter("@WorkID", WorkID);
                string sql = "select iOrderID  from [sysWork] where WorkID=@WorkID and CorpID=@CorpID ";
                int _iOrderID = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, paras2);

                SqlParameter[] paras = new SqlParameter[] 
                          { 
                            new SqlParameter("@CorpID",corpId),
                            new SqlParameter("@iOrderID",_iOrderID),
                             new SqlParameter("@Deleted",false),
                            
                          };
                //找小的那个
                sql = "Select MAX(iOrderID) FROM [sysWork] WHERE iOrderID<@iOrderID and CorpID=@CorpID and Deleted=@Deleted ";
                // This is the largest non-deleted iOrderID below the current one, which is the
                // record directly before the target in ascending order.
                int id = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, paras);


                SqlParameter[] paras3 = new SqlParameter[] 
                          { 
                            new SqlParameter("@CorpID",corpId),
                            new SqlParameter("@iOrderID",id),
                          };
                sql = "Select WorkID FROM [sysWork] WHERE iOrderID=@iOrderID and CorpID=@CorpID ";
                // This lookup matches on iOrderID alone within the corp, so it depends on iOrderID
                // values being unique per corp.
                int _WorkID = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, paras3);
                //先更新被挪动的数据的iOrderID
                SqlParameter[] paras41 = new SqlParameter[] 
                          { 
                            new SqlParameter("@CorpID",corpId),
                            new SqlParameter("@iOrderID",_iOrderID),
                             new SqlParameter("@WorkID",_WorkID),
                          };
                sql = "update  [sysWork] set iOrderID=@iOrderID WHERE WorkID=@WorkID and CorpID=@CorpID ";
                // The neighbour takes the target's old position, then the target takes the
                // neighbour's. Both WorkIDs were resolved beforehand, so either update order
                // changes the same two rows.
                DbHelper.ExecuteNonQuery(Global.ConnStr, sql, paras41);
                //更新取代者
                SqlParameter[] paras42 = new SqlParameter[] 
                          { 
                            new SqlParameter("@CorpID",corpId),
                            new SqlParameter("@iOrderID",id),
                             new SqlParameter("@WorkID",WorkID),
                          };
                sql = "update  [sysWork] set iOrderID=@iOrderID WHERE WorkID=@WorkID and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, sql, paras42);
                //相应数据更新  
                SqlParameter[] paras5 = new SqlParameter[] 
                          { 
                            new SqlParameter("@CorpID",corpId),
                          };
                sql = "update [synModule] set ServerTime=Getdate() where TableName='sysWork' and CorpID=@CorpID ";
                // Records the server time of this change on the corp's sysWork entry in synModule
                // before the sync state is set.
                DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, paras5);
                UpdateSyncState.updateSyncState(corpId, true);//本地数据跟PC数据一致

                FileHelper.WriteFile("进入VIEW状态");
                string whereText = ParshHelper.CreateWhereText(whereDic);

                SqlParameter[] paras8 = new SqlParameter[] 
                          { 
                            new SqlParameter("@CorpID",corpId),
                            new SqlParameter("@iOrderID",id),
                             new SqlParameter("@Deleted",false),
                          };
                // Returns the first two non-deleted rows from the target's new position upward:
                // the target, then the neighbour now at its old place. In the example these are
                // the rows at 3 and 5.
                sql = "select WorkID, WorkName,WorkPriceIn,WorkPriceBad,UnitID,DeptID,Annul,iOrderID from (select row_number() over (order by iOrderID asc) as row_num,* from [sysWork] where  iOrderID>=@iOrderID and CorpID=@CorpID and Deleted=@Deleted) t where row_num  between 1 and  2";
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, paras8);

                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                // Any failure comes back as an error response carrying the full exception text and
                // no data.
                response.message = "更新异常 :  " + ex;
                response.data = "";
                response.statusCode = "error";

            }
            return response;
        }

        //下降
        public ViewResponse Down(string requestXml)
        {
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            FileHelper.WriteFile("XML=" + requestXml);
            ViewRequest request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);
            int corpId = request.corpId;

            FileHelper.WriteFile("request.strWhere=" + request.strWhere);
            // Handles the request the same way as Up, and also writes strWhere to the log.
            return Down(ParshHelper.JObjectToDictionaty(request.strWhere), corpId);

        }

        //下降   
        private static ViewResponse Down(Dictionary<string, object> whereDic, int corpId)
        {
            // Mirror of Up: swaps iOrderID with the nearest non-deleted record after the target.
            // For example, with the target at 3 and the next record at 5, the target becomes 5 and
            // the neighbour becomes 3.
            ViewResponse response = new ViewResponse();

            try
            {

                int WorkID = Convert.ToInt32(whereDic["WorkID"]);

                SqlParameter[] paras2 = new SqlParameter[2];
                paras2[0] = new SqlParameter("@CorpID", corpId);
                paras2[1] = new SqlParameter("@WorkID", WorkID);
                string sql = "select iOrderID  from [sysWork] where WorkID=@WorkID and CorpID=@CorpID ";
                int _iOrderID = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, paras2);

                SqlParameter[] paras = new SqlParameter[] 
                          { 
                            new SqlParameter("@CorpID",corpId),
                            new SqlParameter("@iOrderID",_iOrderID),
                             new SqlParameter("@Deleted",false),
                            
                          };
                //找到那个iOrderID最小但又比操作对象大的
                sql = "Select MIN(iOrderID) FROM [sysWork] WHERE iOrderID>@iOrderID and CorpID=@CorpID and Deleted=@Deleted";
                // This is the smallest non-deleted iOrderID above the current one, which is the
                // record directly after the target.
                int id = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, paras);


                SqlParameter[] paras3 = new SqlParameter[] 
                          { 
                            new SqlParameter("@CorpID",corpId),
                            new SqlParameter("@iOrderID",id),
                          };
                sql = "Select WorkID FROM [sysWork] WHERE iOrderID=@iOrderID and CorpID=@CorpID ";
                // Same lookup on iOrderID alone as in Up.
                int _WorkID = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, paras3);
                //先更新被挪动的数据的iOrderID
                SqlParameter[] paras41 = new SqlParameter[] 
                          { 
                            new SqlParameter("@CorpID",corpId),
                            new SqlParameter("@iOrderID",_iOrderID),
                             new SqlParameter("@WorkID",_WorkID),
                          };
                sql = "update [sysWork] set iOrderID=@iOrderID WHERE WorkID=@WorkID and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, sql, paras41);
                //更新取代者
                SqlParameter[] paras42 = new SqlParameter[] 
                          { 
                            new SqlParameter("@CorpID",corpId),
                            new SqlParameter("@iOrderID",id),
                             new SqlParameter("@WorkID",WorkID),
                          };
                sql = "update  [sysWork] set iOrderID=@iOrderID WHERE WorkID=@WorkID and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, sql, paras42);

                //相应数据更新  
                SqlParameter[] paras5 = new SqlParameter[] 
                          { 
                            new SqlParameter("@CorpID",corpId),
                          };
                sql = "update [synModule] set ServerTime=Getdate() where TableName='sysWork' and CorpID=@CorpID ";
                // Stamp and sync-state update as in Up.
                DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, paras5);
                UpdateSyncState.updateSyncState(corpId, true);//本地数据跟PC数据一致

                FileHelper.WriteFile("进入VIEW状态");
                string whereText = ParshHelper.CreateWhereText(whereDic);

                SqlParameter[] paras8 = new SqlParameter[] 
                          { 
                            new SqlParameter("@CorpID",corpId),
                            new SqlParameter("@iOrderID",_iOrderID),
                             new SqlParameter("@Deleted",false),
                          };
                // The window starts at the target's old position, now held by the neighbour, so it
                // returns the neighbour and then the target at its new place, the rows at 3 and 5
                // in the example.
                sql = "select WorkID, WorkName,WorkPriceIn,WorkPriceBad,UnitID,DeptID,Annul,iOrderID  from (select row_number() over (order by iOrderID asc) as row_num,* from [sysWork] where  iOrderID>=@iOrderID and CorpID=@CorpID and Deleted=@Deleted) t where row_num  between 1 and  2";
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, paras8);

                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                response.message = "更新异常 :  " + ex.ToString();
                response.data = "";
                response.statusCode = "error";

            }
            return response;
        }
        #endregion

        /// <summary>
        /// Pages the corp's records, leaving out deleted ones unless the caller filters on Deleted
        /// itself. The order defaults to iOrderID, the same order that Up and Down move records in.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();
            //起始行号
            int rowStart = pageSize * (pageIndex - 1) + 1;
            // Rows are numbered from 1, so page 2 of size 10 covers rows 11 to 20; page 0 or below
            // reads from row 1.
            if (pageIndex <= 0)
            {
                rowStart = 1;
            }
            //结束行
            int rowEnd = rowStart + pageSize - 1;

            // Replaces any caller CorpID entry with corpId.
            whereDic["CorpID="] = corpId;
            // Deleted is defaulted to 0 only when the caller has not set it, so a caller can list
            // deleted records by passing its own Deleted= entry.
            if (!whereDic.Keys.Contains("Deleted="))
            {
                whereDic.Add("Deleted=", 0);
            }
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            if (orderText == string.Empty)
            {
                orderText = @"order by iOrderID Asc";
            }


            //计算总记录数
            string countSql = string.Format(@"select count(0) from [sysWork] {0}", whereText);
            // This count runs outside the try, so a SqlException here reaches the caller
            // unwrapped, unlike one from the page query.
            int rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, countSql, whereParas);
            //没有记录
            if (rowCount <= 0)
            {
                // With no matching rows the reply is ok with no data, and no page query runs.
                response.rowCount = 0;
                response.columnCount = 0;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }
            SqlParameter[] paras = new SqlParameter[] 
                          { 
                            new SqlParameter("@RowStart",rowStart),
                            new SqlParameter("@RowEnd",rowEnd)
                          };
            // row_number needs an order clause, hence the iOrderID default. The outer query keeps
            // the rows in the window and the eight listed columns.
            string sql = string.Format(@"select  WorkID, WorkName,WorkPriceIn,WorkPriceBad,UnitID,DeptID,Annul,iOrderID  from (select row_number() over ({0}) as RowIndex,* from [sysWork] {1}  ) t where RowIndex  between @RowStart and  @RowEnd", orderText, whereText);
            try
            {
                // The window parameters come first, followed by the filter parameters from
                // CreateWhereText.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, paras.Concat(whereParas).ToArray());

                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = rowCount;
                response.columnCount = dt.Columns.Count;

            }
            catch (SqlException ex)
            {
                // A SqlException becomes a plain Exception carrying only its message.
                throw new Exception(ex.Message);
            }

            return response;
        }
        /// <summary>
        /// Validates the name, rejects a duplicate among the corp's non-deleted records, and
        /// inserts the record at the end of the order. It then returns the new WorkID as the
        /// message text.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse result = new EditResponse();
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                // A missing key or an unconvertible value, such as a non-numeric UnitID, throws
                // and comes back as an error response.
                string WorkName = Convert.ToString(record["WorkName"]);
                int UnitID = Convert.ToInt32(record["UnitID"]);
                int DeptID = Convert.ToInt32(record["DeptID"]);
                float WorkPriceIn = Convert.ToSingle(record["WorkPriceIn"]);
                float WorkPriceBad = Convert.ToSingle(record["WorkPriceBad"]);
                FileHelper.WriteFile("sysWork开始新增：" + WorkName);
                bool isOverStringLenth = false;
                // Names longer than 50 characters are rejected before any database access.
                if (WorkName.Length > 50)
                {
                    isOverStringLenth = true;
                }
                if (isOverStringLenth)
                {
                    result.message = "字符超过限制！";
                    result.statusCode = "error";

                    return result;

                }
                //计算iOrderID 
                string maxIorderIDSql = string.Format("select MAX(iOrderID) from [sysWork] where CorpID={0} ", corpId);
                string iOrderID_str = DbHelper.ExecuteScalar(Global.ConnStr, maxIorderIDSql).ToString();
                int iOrderID = 1;
                // An empty string leaves iOrderID at 1; otherwise a maximum of 7 gives 8.
                if (iOrderID_str != "")
                {
                    iOrderID = iOrderID + Convert.ToInt32(iOrderID_str);
                }


                //判重
                SqlParameter[] paras2 = new SqlParameter[] 
                          { 
                            new SqlParameter("@CorpID",corpId),
                            new SqlParameter("@WorkName",WorkName),
                          };
                string sql = "select WorkID from [sysWork] where Deleted=0 And CorpID=@CorpID AND WorkName=@WorkName";
                // A non-null scalar means a live record of this corp already has the name; deleted
                // records do not block reusing it.
                if (DbHelper.ExecuteScalar(Global.ConnStr, sql, paras2) != null)
                {
                    result.message = "已经存在相同名称的记录，无法重复创建。";
                    result.statusCode = "error";
                }
                else
                {
                    //新增
                    SqlParameter[] paras = new SqlParameter[] 
                          { 
                            new SqlParameter("@CorpID",corpId),
                            new SqlParameter("@WorkName",WorkName),
                            new SqlParameter("@WorkPriceIn",WorkPriceIn),
                                new SqlParameter("@WorkPriceBad",WorkPriceBad),
                            new SqlParameter("@iOrderID",iOrderID),
                            new SqlParameter("@DeptID",DeptID),
                            new SqlParameter("@UnitID",UnitID),
                            new SqlParameter("@iDateAdd",DateTime.Now),
                            new SqlParameter("@iDateMod",DateTime.Now),
                              new SqlParameter("@Annul",false),
                            new SqlParameter("@Deleted",false)
                          };
                    
                    // A new record starts not annulled and not deleted, with both the add and
                    // modify times set to now.
                    sql = "insert into [sysWork](WorkName,WorkPriceIn,WorkPriceBad,DeptID,UnitID,iOrderID,Annul,CorpID,iDateAdd,iDateMod,Deleted) values( @WorkName,@WorkPriceIn,@WorkPriceBad,@DeptID,@UnitID,@iOrderID,@Annul,@CorpID,@iDateAdd,@iDateMod,@Deleted) ";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, sql, paras);
                    //相应数据更新  
                    SqlParameter[] paras5 = new SqlParameter[] 
                          { 
                            new SqlParameter("@CorpID",corpId),
                          };
                    // The change is stamped and the sync state updated only on this branch; a
                    // rejected duplicate writes nothing.
                    sql = "update [synModule] set ServerTime=Getdate() where TableName='sysWork' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, paras5);
                    UpdateSyncState.updateSyncState(corpId, true);//本地数据跟PC数据一致

                    SqlParameter[] paras3 = new SqlParameter[] 
                          { 
                            new SqlParameter( "@workName",WorkName),
                             new SqlParameter("@Deleted",false),
                            new SqlParameter("@CorpID",corpId),
                          };
                    // Reads the new WorkID back by name among live records. The duplicate check
                    // above is what lets the name identify the row just inserted.
                    sql = String.Format(@"select WorkID from [sysWork] where CorpID=@CorpID  and  workName=@workName and Deleted=@Deleted");
                    
                    int id = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, paras3);
                    result.message = Convert.ToString(id);//为记录新增成功提供id值
                    
                    result.statusCode = "ok";
                }
            }
            catch (Exception ex)
            {
                result.message = "异常：" + ex;
                result.statusCode = "error";
            }
            return result;
        }
        /// <summary>
        /// Updates the name, prices, unit, department and Annul of one record in the corp; iOrderID
        /// and Deleted are left unchanged.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                int WorkID = Convert.ToInt32(record["WorkID"]);
               string WorkName = Convert.ToString(record["WorkName"]);
                int UnitID = Convert.ToInt32(record["UnitID"]);
                int DeptID = Convert.ToInt32(record["DeptID"]);
                
                float WorkPriceIn = Convert.ToSingle(record["WorkPriceIn"]);
                float WorkPriceBad = Convert.ToSingle(record["WorkPriceBad"]);
                // Annul is required; if it is missing or cannot be converted, the catch returns an
                // error.
                bool Annul = Convert.ToBoolean(record["Annul"]);
              
                bool isOverStringLenth = false;
                if (WorkName.Length > 50)
                {
                    isOverStringLenth = true;
                }
                if (isOverStringLenth)
                {
                    editResponse.message = "字符超过限制！";
                    editResponse.statusCode = "error";

                    return editResponse;

                }

                SqlParameter[] paras2 = new SqlParameter[] 
                          { 
                            new SqlParameter("@WorkName",WorkName),
                            new SqlParameter("@CorpID",corpId),
                            new SqlParameter("@WorkID",WorkID),
                          };
                // WorkID!=@WorkID leaves the record itself out, so saving it under its own
                // unchanged name passes the check.
                string checkNameSql = "select WorkID from [sysWork] where Deleted=0 And WorkName=@WorkName and CorpID=@CorpID and WorkID!=@WorkID";
                if (DbHelper.ExecuteScalar(Global.ConnStr, checkNameSql, paras2) != null)
                {
                    editResponse.message = "工序名称重名，添加失败。";
                    editResponse.statusCode = "error";
                }
                else
                {
                    SqlParameter[] paras = new SqlParameter[] 
                          { 
                              new SqlParameter("@WorkID",WorkID),
                            new SqlParameter("@CorpID",corpId),
                            new SqlParameter("@iDateMod",DateTime.Now),
                new SqlParameter("@WorkName",WorkName),
                            new SqlParameter("@WorkPriceIn",WorkPriceIn),
                            new SqlParameter("@WorkPriceBad",WorkPriceBad),
                new SqlParameter("@UnitID",UnitID),
                new SqlParameter("@DeptID",DeptID),
               
                new SqlParameter("@Annul",Annul)

                          };
                    string sql = "update [sysWork] set  WorkName=@WorkName,WorkPriceIn=@WorkPriceIn,WorkPriceBad=@WorkPriceBad,UnitID=@UnitID,DeptID=@DeptID, Annul=@Annul,iDateMod=@iDateMod where WorkID=@WorkID and CorpID=@CorpID";
                    // If no row changed, for example because the WorkID belongs to another corp,
                    // the reply is an error and the sync updates are skipped.
                    if (DbHelper.ExecuteNonQuery(Global.ConnStr, sql, paras) >= 1)
                    {
                        //相应数据更新  
                        SqlParameter[] paras5 = new SqlParameter[] 
                          { 
                            new SqlParameter("@CorpID",corpId),
                          };
                        sql = "update [synModule] set ServerTime=Getdate() where TableName='sysWork' and CorpID=@CorpID ";
                        DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, paras5);
                        UpdateSyncState.updateSyncState(corpId, true);//本地数据跟PC数据一致

                        editResponse.message = "记录更新成功";
                        editResponse.statusCode = "ok";
                    }
                    else
                    {
                        editResponse.message = "未更新任何记录！";
                        editResponse.statusCode = "error";
                    }
                }
            }
            catch (Exception ex)
            {
                editResponse.message = "异常：" + ex;
                editResponse.statusCode = "error";
            }
            return editResponse;
        }
        /// <summary>
        /// Soft delete: the row stays with Deleted=1 and keeps its iOrderID. It then drops out of
        /// the default listing and the neighbour searches, and Add can reuse its name.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse result = new EditResponse();
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);


            try
            {
                int WorkID = Convert.ToInt32(record["WorkID"]);
                FileHelper.WriteFile("删除工序：" + WorkID);
                SqlParameter[] paras = new SqlParameter[2];
                paras[0] = new SqlParameter("@WorkID", WorkID);
                paras[1] = new SqlParameter("@CorpID", corpId);
                string sql = "update sysWork  set Deleted=1 where WorkID=@WorkID and CorpID=@CorpID ";
                // The sync stamp and sync-state update run only when a row was marked.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, sql, paras) >= 1)
                {
                    //相应数据更新  
                    SqlParameter[] paras5 = new SqlParameter[] 
                          { 
                            new SqlParameter("@CorpID",corpId),
                          };
                    sql = "update [synModule] set ServerTime=Getdate() where TableName='sysWork' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, paras5);
                    UpdateSyncState.updateSyncState(corpId, true);//本地数据跟PC数据一致

                    result.message = "";
                    result.statusCode = "ok";
                }
                else
                {
                    result.message = "删除失败，没有找到对应数据";
                    result.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                result.message = "更新异常 :  " + ex;
                result.statusCode = "error";
            }
            return result;
        }
    }
    /// <summary>
    /// Both client variants inherit every SysWork operation unchanged.
    /// </summary>
    class PcSysWork : SysWork
    {
    }

    class PhoneSysWork : SysWork
    {
    }
}
