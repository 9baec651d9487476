/*
 * Serves the sysShift table for one corporation at a time: paged listing, single-row lookup, add,
 * edit, soft delete, and moving a row one place up or down in the display order. Page, View, Add,
 * Edit and Delete override BaseService, and each of them scopes its queries by CorpID. Add, Edit
 * and Delete stamp the table's ServerTime in synModule and call UpdateSyncState.updateSyncState
 * after at least one row is affected; Up and Down do both after their swap. Up and Down take
 * request XML, rename its root to ViewRequest, deserialise it, and pass the strWhere dictionary to
 * a private worker that swaps iOrderID values with the neighbouring undeleted row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using prileVex.Helper;

namespace prileVex.Sys
{
    /// <summary>
    /// Abstract, so callers use a subclass such as PcSysShift or PhoneSysShift, both of which
    /// inherit all behaviour from here.
    /// </summary>
    abstract class SysShift : BaseService
    {

        /// <summary>
        /// The root element is renamed to ViewRequest so the serializer accepts the request
        /// whatever its root was called. Failures while parsing here happen outside the worker's
        /// try block, so they reach the caller as exceptions instead of an error response.
        /// </summary>
        public ViewResponse Up(string requestXml)
        {
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            FileHelper.WriteFile("XML=" + requestXml);
            var request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);
            var corpId = request.corpId;
            // strWhere is JSON; the worker reads only its "ShiftID" entry from the resulting
            // dictionary.
            return Up(ParshHelper.JObjectToDictionaty(request.strWhere), corpId);

        }
        /// <summary>
        /// Moves a shift one place earlier by exchanging iOrderID with the closest undeleted row
        /// below it. For example, a target at 5 whose nearest smaller undeleted value is 3 ends at
        /// 3, and the neighbour ends at 5.
        /// </summary>
        private static ViewResponse Up(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {
                // A missing "ShiftID" key or a non-numeric value throws here; the catch below
                // turns that into an error response.
                int ShiftId = Convert.ToInt32(whereDic["ShiftID"]);
                //连接数据库
                SqlParameter[] spArr0 = new SqlParameter[2]
                {
                    new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@ShiftID",ShiftId)
                };
                // np is the target's current position, 5 in the example.
                string sql = "select iOrderID  from [sysShift] where ShiftID=@ShiftID and CorpID=@CorpID ";
                //第一步，在服务器端中找到viewid对应的数据项的iOrderID             
                int np = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, spArr0);
                SqlParameter[] spArr1 = new SqlParameter[3]
                {
                    new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@iOrderID",np),
                    new SqlParameter("@Deleted",false),
                };
                //第二步，找到上一个的带有iOrderID的数据项并获取对应iOrderID
                sql = "Select MAX(iOrderID) FROM [sysShift] WHERE iOrderID<@iOrderID and CorpID=@CorpID and Deleted=@Deleted " ;
                // pd is the highest undeleted iOrderID below np, which is the row shown directly
                // above the target (3 in the example).
                int pd = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, spArr1);
                SqlParameter[] spArr2 = new SqlParameter[2]
                {
                    new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@iOrderID",pd),
                };
                //第三步，找到iOrderID对应的数据项中的item
                sql = "Select ShiftID FROM [sysShift] WHERE iOrderID=@iOrderID and CorpID=@CorpID " ;
                // This lookup does not filter on Deleted, so it depends on pd being held by
                // exactly one row of this corporation.
                int pdItem = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, spArr2);
                // The neighbour is given the target's old position, 3 becomes 5.
                SqlParameter[] spArr = new SqlParameter[3]
                {
                        new SqlParameter("@CorpID",corpId),
                        new SqlParameter("@iOrderID",np),
                        new SqlParameter("@ShiftID",pdItem)
                };
                //第四步，将两item的iOrderID互换
                sql = "update  [sysShift] set iOrderID=@iOrderID WHERE ShiftID=@ShiftID and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, sql, spArr);

                SqlParameter[] spArrdn = new SqlParameter[3]
                {
                        new SqlParameter("@CorpID",corpId),
                        new SqlParameter("@iOrderID",pd),
                        new SqlParameter("@ShiftID",ShiftId)
                };
                sql = "update  [sysShift] set iOrderID=@iOrderID WHERE ShiftID=@ShiftID and CorpID=@CorpID ";
                // The target then takes pd, 5 becomes 3. Both updates match on ShiftID rather than
                // iOrderID, so doing the first does not change which row the second hits.
                DbHelper.ExecuteNonQuery(Global.ConnStr, sql, spArrdn);
                //第五步，更新表的同步时间
                SqlParameter[] spArrztm = new SqlParameter[1]
                {
                    new SqlParameter("@CorpID",corpId),
                };
                // Stamps the server time for this corporation's sysShift entry; the update goes
                // through ExecuteScalar and its result is discarded.
                sql = "update [synModule] set ServerTime=Getdate() where TableName='sysShift' and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, spArrztm);
                //第六部，更新表的同步状态
                UpdateSyncState.updateSyncState(corpId, true);//更新同步状态

                FileHelper.WriteFile("进入VIEW状态");
                //第七步：找到需要返回客户端的数据
                ParshHelper.CreateWhereText(whereDic);


                // The query starts from pd, and no undeleted row lies between pd and np. Its first
                // two rows are therefore the target at its new place and the neighbour (3 and 5 in
                // the example).
                SqlParameter[] spArr1only = new SqlParameter[3]
                {
                        new SqlParameter("@CorpID",corpId),
                        new SqlParameter("@iOrderID",pd),
                        new SqlParameter("@Deleted",false),
                };
                // row_number over ascending iOrderID with the window 1 to 2 limits the reply to
                // just the two rows that changed.
                sql = "select ShiftID,ShiftName,ShiftStart,ShiftEnd,ShiftAttend,ShiftUser,Annul,iOrderID  from (select row_number() over (order by iOrderID asc) as row_num,* from [sysShift] where  iOrderID>=@iOrderID and CorpID=@CorpID and Deleted=@Deleted) t where row_num  between 1 and  2";
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, spArr1only);
                // DataTableConverter writes the table as a JSON array of row objects.
                response.data = JsonConvert.SerializeObject(dt, new Newtonsoft.Json.JsonConverter[] { new DataTableConverter() });
                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, goes back to the client in
                // message.
                response.message = "更新异常 :  " + ex.ToString();
                response.data = "";
                response.statusCode = "error";
            }

            return response;

        }

        //将数据项下移一位
        public ViewResponse Down(string requestXml)
        {
            // Same entry path as Up, but strWhere is also written to the log before parsing.
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            FileHelper.WriteFile("XML=" + requestXml);
            var request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);
            var corpId = request.corpId;
            FileHelper.WriteFile("request.strWhere=" + request.strWhere);
            return Down(ParshHelper.JObjectToDictionaty(request.strWhere), corpId);

        }
        /// <summary>
        /// Mirror of the Up worker: it swaps with the closest undeleted row above the target
        /// instead of below.
        /// </summary>
        private static ViewResponse Down(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {
                int ShiftId = Convert.ToInt32(whereDic["ShiftID"]);
                //连接数据库
                SqlParameter[] spArr0 = new SqlParameter[2]
                {
                    new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@ShiftID",ShiftId)
                };
                string sql = "select iOrderID  from [sysShift] where ShiftID=@ShiftID and CorpID=@CorpID ";
                //第一步，在服务器端中找到viewid对应的数据项的iOrderID             
                int np = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, spArr0);
                SqlParameter[] spArr1 = new SqlParameter[3]
                {
                    new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@iOrderID",np),
                    new SqlParameter("@Deleted",false),
                };
                //第二步，找到下一个的带有iOrderID的数据项并获取对应iOrderID
                sql = "Select MIN(iOrderID) FROM [sysShift] WHERE iOrderID>@iOrderID and CorpID=@CorpID and Deleted=@Deleted";
                // pd is the lowest undeleted iOrderID above np. With np 5 and the next row at 8,
                // pd is 8.
                int pd = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, spArr1);
                SqlParameter[] spArr2 = new SqlParameter[2]
                {
                    new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@iOrderID",pd),
                };
                //第三步，找到iOrderID对应的数据项中的item
                sql = "Select ShiftID FROM [sysShift] WHERE iOrderID=@iOrderID and CorpID=@CorpID ";
                int pdItem = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, spArr2);
                SqlParameter[] spArr = new SqlParameter[3]
                {
                        new SqlParameter("@CorpID",corpId),
                        new SqlParameter("@iOrderID",np),
                        new SqlParameter("@ShiftID",pdItem)
                };
                //第四步，将两item的iOrderID互换
                sql = "update  [sysShift] set iOrderID=@iOrderID WHERE ShiftID=@ShiftID and CorpID=@CorpID ";
                // The neighbour moves down into np, 8 becomes 5.
                DbHelper.ExecuteNonQuery(Global.ConnStr, sql, spArr);

                SqlParameter[] spArrdn = new SqlParameter[3]
                {
                        new SqlParameter("@CorpID",corpId)   ,
                        new SqlParameter("@iOrderID",pd),
                        new SqlParameter("@ShiftID",ShiftId)
                };
                sql = "update  [sysShift] set iOrderID=@iOrderID WHERE ShiftID=@ShiftID and CorpID=@CorpID ";
                // The target takes pd, 5 becomes 8, and finishes one place lower.
                DbHelper.ExecuteNonQuery(Global.ConnStr, sql, spArrdn);
                //第五步，更新表的同步时间
                SqlParameter[] spArrztm = new SqlParameter[1]
                {
                    new SqlParameter("@CorpID",corpId),
                };
                sql = "update [synModule] set ServerTime=Getdate() where TableName='sysShift' and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, spArrztm);
                //第六部，更新表的同步状态
                UpdateSyncState.updateSyncState(corpId, true);//更新同步状态

                FileHelper.WriteFile("进入VIEW状态");
                //第七步：找到需要返回客户端的数据
                ParshHelper.CreateWhereText(whereDic);


                SqlParameter[] spArr1only = new SqlParameter[3]
                {
                    new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@iOrderID",np),
                    new SqlParameter("@Deleted",false),
                };
                // The query reads from np upward, so the two rows returned are the neighbour now
                // at np and then the target at pd (5 then 8 in the example).
                sql = "select ShiftID,ShiftName,ShiftStart,ShiftEnd,ShiftAttend,ShiftUser,Annul,iOrderID  from (select row_number() over (order by iOrderID asc) as row_num,* from [sysShift] where  iOrderID>=@iOrderID and CorpID=@CorpID and Deleted=@Deleted) t where row_num  between 1 and  2";
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, spArr1only);
                response.data = JsonConvert.SerializeObject(dt, new Newtonsoft.Json.JsonConverter[] { new DataTableConverter() });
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
        //得到分页数据
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            // Runs a count query and then a windowed query. Both are built from the same where
            // text and parameters, so the page and the total always describe the same filter.
            PageResponse response = new PageResponse();
            //“是否删除”
            whereDic["CorpID="] = corpId;
            // Keys carry their comparison operator, which CreateWhereText turns into conditions.
            // The CorpID entry set just above overwrites any value the caller sent. Deleted=0 is
            // added only when the caller gave no Deleted filter, so deleted rows are hidden by
            // default.
            if (!whereDic.Keys.Contains("Deleted=")) { whereDic.Add("Deleted=", 0); }
            //生成sql语句的where字符串
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            // With no order requested, rows follow iOrderID, the position that Up and Down
            // maintain.
            if (orderText == string.Empty) { orderText = "Order by iOrderID Asc"; }

            //查询结果总计数量
            string sql = string.Format("select count(0)  from [sysShift] {0}", whereText);
            int rowCount = 0;
            FileHelper.WriteFile("SQL:" + sql);
            // When nothing matches, the method returns early with zero counts and no data, and
            // skips the second query.
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, whereParas);
            if (rowCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 0;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }
            //当前页数据的起始行和终止行的序号
            int RowStart = pageSize * (pageIndex - 1) + 1;
            // Example: pageIndex 3 and pageSize 20 give RowStart 41. Any pageIndex of 0 or below
            // is treated as the first page.
            if (pageIndex <= 0) { RowStart = 1; }
            // RowEnd is inclusive, 60 in the example, or pageSize itself for the first page.
            int RowEnd = RowStart + pageSize - 1;
            SqlParameter[] spArr = new SqlParameter[2]
            {
                new SqlParameter("@RowStart",RowStart),
		        new SqlParameter("@RowEnd",RowEnd),
            };
            //查询当前页的数据
            sql = string.Format("select  ShiftID,ShiftName,ShiftStart,ShiftEnd,ShiftAttend,ShiftUser,Annul,iOrderID "
            + " from (select row_number() over ({0}) as row_num,* from [sysShift] {1}  ) t where row_num  between @RowStart and  @RowEnd"
            , orderText, whereText);
            try
            {
                // The window parameters and the where parameters are joined into one array because
                // the statement uses both sets.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, spArr.Concat(whereParas).ToArray());

                response.data = JsonConvert.SerializeObject(dt, new Newtonsoft.Json.JsonConverter[] { new DataTableConverter() });
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = rowCount;
                // rowCount is the total matching count, not the number of rows on this page, so
                // the client can work out the page count.
                response.columnCount = dt.Columns.Count;

            }
            catch (SqlException ex)
            {
                // The SqlException is rethrown as a plain Exception that keeps only its message.
                throw new Exception(ex.Message);
            }
            return response;
        }
        //得到单条数据
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {
                // CorpID replaces any caller value. Unlike Page, no Deleted condition is added, so
                // the caller's conditions alone decide whether deleted rows match.
                whereDic["CorpID="] = corpId;
                //生成sql语句的where字符串
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                //查询当前页的数据
                string sql = string.Format("select top(1) * from [sysShift] {0} ", whereText);
                // top(1) has no ORDER BY, so when several rows match, SQL Server picks which one
                // comes back.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, whereParas);

                response.data = JsonConvert.SerializeObject(dt, new Newtonsoft.Json.JsonConverter[] { new DataTableConverter() });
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
        //新增
        protected override EditResponse Add(string recordJson, int corpId)
        {

            // Validates the name, picks the next position, rejects a duplicate name, inserts,
            // stamps the sync time and returns the new ShiftID in message.
            EditResponse response = new EditResponse();
            //反序列化
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                string strName = Convert.ToString(whereDic["ShiftName"]);
                bool Tag = false;
                // Length is counted in string characters: 50 passes and 51 is rejected before any
                // database work.
                if (strName.Length > 50)
                {
                    Tag = true;
                }

                if (Tag)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }


                // MAX covers deleted rows as well, so a soft-deleted row's position is never
                // reused.
                string sql = string.Format("select MAX(iOrderID) from [sysShift] where CorpID={0} ", corpId);
                object s = DbHelper.ExecuteScalar(Global.ConnStr, sql);
                string orderID = s.ToString();//上一条已经增加的orderID,需要使用该ID。
                int n = 1;
                // An empty result leaves n at 1 for the corporation's first shift; otherwise n is
                // one above the maximum, so 7 gives 8.
                if (orderID != "")
                {
                    n += Convert.ToInt32(orderID);
                }

                FileHelper.WriteFile("重名开始");
                SqlParameter[] spArrPost = new SqlParameter[2]
                { 
                    new SqlParameter("@ShiftName",strName),
                    new SqlParameter("@CorpID",corpId),
                };

                sql = "select ShiftID from [sysShift] where Deleted=0 And ShiftName=@ShiftName and CorpID=@CorpID";

                // A non-null scalar means an undeleted shift of this corporation already has the
                // name. Deleted rows do not block reuse of a name.
                if (DbHelper.ExecuteScalar(Global.ConnStr, sql, spArrPost) != null)
                {
                    response.message = "班次名称重名，添加失败。";
                    response.statusCode = "error";
                    return response;

                }
                FileHelper.WriteFile("重名完成");
                DateTime ahora = DateTime.Now;

                // ShiftAttend and ShiftUser start at 0, Annul starts false, and iDateAdd and
                // iDateMod share one timestamp.
                float x = 0;
                //向服务器端插入
                SqlParameter[] spArr = new SqlParameter[11]
                { 
                    new SqlParameter("@ShiftName",strName),
                    new SqlParameter("@ShiftStart",whereDic["ShiftStart"]),
                    new SqlParameter("@ShiftEnd",whereDic["ShiftEnd"]),
                    new SqlParameter("@ShiftAttend",x),
                    new SqlParameter("@ShiftUser",x),
                    new SqlParameter("@Annul",false),
                    new SqlParameter("@iOrderID",n),
                    new SqlParameter("@iDateAdd",ahora),
                    new SqlParameter("@iDateMod",ahora),
                    new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@Deleted",false)
                };

                sql = @"insert into [sysShift] (ShiftName,ShiftStart,ShiftEnd,ShiftAttend,ShiftUser,Annul,CorpID,iOrderID,iDateAdd,iDateMod,Deleted)";
                sql += @" values (@ShiftName,@ShiftStart,@ShiftEnd,@ShiftAttend,@ShiftUser,@Annul,@CorpID,@iOrderID,@iDateAdd,@iDateMod,@Deleted)";
                int re = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, spArr);
                FileHelper.WriteFile("新增完成=" + re);
                // re is the number of inserted rows; sync stamping happens only when the insert
                // took effect.
                if (re >= 1)
                {
                    //更新服务器端的同步时间
                    SqlParameter[] spArrztm = new SqlParameter[1]
                    {
                        new SqlParameter("@CorpID",corpId)
                    };
                    sql = "update [synModule] set ServerTime=Getdate() where TableName='sysShift' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, spArrztm);

                  UpdateSyncState.updateSyncState(corpId, true);//更新同步状态

                    SqlParameter[] spArrId = new SqlParameter[2]
                    {
                        new SqlParameter("@CorpID",corpId),
                        new SqlParameter("@ShiftName",strName)
                    };
                    sql = "select ShiftID from [sysShift] where CorpID=@CorpID  and ShiftName=@ShiftName and Deleted=0";
                    // The new row is found again by name. The duplicate check above means only one
                    // undeleted row of this corporation can carry that name.
                    int idShift = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, spArrId);

                    // On success the new id comes back in message, not in a data field.
                    response.message = Convert.ToString(idShift);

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

        //修改
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            // Needs ShiftID, ShiftName, ShiftStart, ShiftEnd and Annul in the record; a missing
            // key throws and becomes an error response.
            EditResponse response = new EditResponse();
            //反序列化
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int ShiftID = Convert.ToInt32(whereDic["ShiftID"]);
                string strName = Convert.ToString(whereDic["ShiftName"]);
                bool Tag = false;
                if (strName.Length > 50)
                {
                    Tag = true;
                }
                if (Tag)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }
                SqlParameter[] spArrPost = new SqlParameter[3]
                { 
                    new SqlParameter("@ShiftName",strName),
                    new SqlParameter("@ShiftID",ShiftID),
                    new SqlParameter("@CorpID",corpId),
                };

                // The row being edited is excluded, so saving a shift under its own unchanged name
                // passes.
                string sql = "select ShiftID from [sysShift] where Deleted=0 And ShiftName=@ShiftName and CorpID=@CorpID and ShiftID!=@ShiftID";

                if (DbHelper.ExecuteScalar(Global.ConnStr, sql, spArrPost) != null)
                {
                    response.message = "班次名称重名，添加失败。";
                    response.statusCode = "error";
                    return response;

                }

                DateTime ahora = DateTime.Now;
                //向服务器端修改
                SqlParameter[] spArr = new SqlParameter[7]
                { 
                    new SqlParameter("@ShiftID",ShiftID),
                    new SqlParameter("@ShiftName",strName),
                    new SqlParameter("@ShiftStart",whereDic["ShiftStart"]),
                    new SqlParameter("@ShiftEnd",whereDic["ShiftEnd"]),
                    new SqlParameter("@Annul",whereDic["Annul"]),
                    new SqlParameter("@iDateMod",ahora),
                    new SqlParameter("@CorpID",corpId),
                };

                // Only the name, times, Annul and modification date change; iOrderID, ShiftAttend,
                // ShiftUser and Deleted keep their stored values.
                sql = @"update [sysShift] set ShiftName=@ShiftName,ShiftStart=@ShiftStart,ShiftEnd=@ShiftEnd,Annul=@Annul,iDateMod=@iDateMod where ShiftID=@ShiftID and CorpID=@CorpID";
                int re = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, spArr);
                // No affected row means the ShiftID does not exist for this corporation, and the
                // reply is an error without sync stamping.
                if (re >= 1)
                {
                    //更新服务器端的同步时间
                    SqlParameter[] spArrztm = new SqlParameter[1]
                    {
                        new SqlParameter("@CorpID",corpId),
                    };
                    sql = "update [synModule] set ServerTime=Getdate() where TableName='sysShift' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, spArrztm);
               UpdateSyncState.updateSyncState(corpId, true);//更新同步状态
                    response.statusCode = "ok";
                }
                else
                {
                    response.message = "数据更新出错";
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
        /// Soft-deletes one shift by setting Deleted, then stamps the sync time.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            //反序列化
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int ShiftID = Convert.ToInt32(whereDic["ShiftID"]);

                SqlParameter[] spArr = new SqlParameter[2] { 
                        new SqlParameter("@ShiftID",ShiftID),
                        new SqlParameter("@CorpID",corpId)
                };

                // The row stays in the table with its iOrderID. Page hides it by default, and Up
                // and Down skip it when they look for neighbours. An already-deleted row still
                // matches, so deleting it again reports success.
                string sql = "Update [sysShift] Set Deleted=1 where ShiftID=@ShiftID and CorpID=@CorpID ";
                int re = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, spArr);
                FileHelper.WriteFile("re:" + re);
                if (re >= 1)
                {
                    SqlParameter[] spArrztm = new SqlParameter[1]
                    {
                        new SqlParameter("@CorpID",corpId),
                    };
                    sql = "update [synModule] set ServerTime=Getdate() where TableName='sysShift' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, spArrztm);
                    UpdateSyncState.updateSyncState(corpId, true);//更新同步状态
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
                // Exception details go only to the log file; the client receives a generic
                // message.
                FileHelper.WriteFile("ex:" + ex.ToString());
                response.message = "异常 ";
                response.statusCode = "error";

            }
            return response;
        }



    }
}
