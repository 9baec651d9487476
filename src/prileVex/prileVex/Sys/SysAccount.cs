/*
 * Serves account records kept in the sysAccount table, each scoped by CorpID, through paging,
 * single-record view, add, edit, soft delete and reordering. Reordering swaps an account's
 * iOrderID with its nearest neighbour. Up and Down take XML requests, deserialize them and hand
 * the parsed strWhere dictionary and corpId to private static workers. The other members override
 * BaseService hooks that already receive dictionaries or JSON. Every successful write stamps
 * synModule.ServerTime for 'sysAccount' and calls UpdateSyncState.updateSyncState for the corp.
 * Each step is a separate DbHelper call, with no transaction spanning a multi-step operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace prileVex.Sys
{
    /// <summary>
    /// Both subclasses at the end of this file add nothing, so every operation behaves the same
    /// whichever concrete type is created.
    /// </summary>
    abstract class SysAccount:BaseService
    {

        /// <summary>
        /// 上移操作返回数据
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public ViewResponse Up(string requestXml)
        {
            // The root element is renamed to ViewRequest before deserializing into ViewRequest.
            // This renaming and the deserialization sit outside any try, so a malformed request
            // throws to the caller instead of coming back as an error response.
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");

            FileHelper.WriteFile("XML=" + requestXml);

            //反序列化成对象
            ViewRequest request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);

            //获取工作组织编号
            int corpId = request.corpId;

            // strWhere is parsed as a JSON object into a dictionary, and the worker reads only its
            // AccountID entry.
            return Up(ParshHelper.JObjectToDictionaty(request.strWhere), corpId);
        }


        /// <summary>
        /// Moves an account one place up by swapping its iOrderID with the nearest smaller iOrderID
        /// among undeleted rows of the same corp. Example: account 7 is at position 5 and the
        /// nearest undeleted row below is account 12 at position 3. Account 12 is set to 5 and
        /// account 7 to 3, and the response lists account 7 then account 12.
        /// </summary>
        private static ViewResponse Up(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();

            try
            {
                // A missing AccountID key throws KeyNotFoundException, which the catch below turns
                // into an error response.
                int AccountID = Convert.ToInt32(whereDic["AccountID"]);

                //获取iorder
                SqlParameter[] parameterview = new SqlParameter[]
                { 
                   new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@AccountID",AccountID)
                };
                string getIorderSql = "select iOrderID from [sysAccount] where AccountID=@AccountID and CorpID=@CorpID ";
                // This lookup has no Deleted filter, so it reads the stored position of the
                // requested account whatever its state.
                int iOrderID = DbHelper.ExecuteScalar<int>(Global.ConnStr, getIorderSql, parameterview);

                //获取上一条
                SqlParameter[] parameterup = new SqlParameter[]
                { 
                    new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@iOrderID",iOrderID),
                     new SqlParameter("@Deleted", false)
                };
                // MAX over strictly smaller positions gives the immediate predecessor and skips
                // deleted rows and gaps in the numbering. For example, position 5 with undeleted
                // rows at 1 and 3 yields 3.
                getIorderSql = "Select MAX(iOrderID) FROM [sysAccount] WHERE iOrderID<@iOrderID and CorpID=@CorpID and Deleted=@Deleted ";
                int preIOrderID = DbHelper.ExecuteScalar<int>(Global.ConnStr, getIorderSql, parameterup);

                //获取上一条的编号
                SqlParameter[] parameterpreup = new SqlParameter[]{
                 new SqlParameter("@CorpID",corpId),
                 new SqlParameter("@iOrderID",preIOrderID)
                };
                // The predecessor's AccountID must be resolved here, before the updates, because
                // afterwards position preIOrderID belongs to the moved account.
                getIorderSql = "Select AccountID FROM [sysAccount] WHERE iOrderID=@iOrderID and CorpID=@CorpID ";
                int preID = DbHelper.ExecuteScalar<int>(Global.ConnStr, getIorderSql, parameterpreup);

                //上移操作
                //更新当前编号的iorder=上一条的iOrderID
                SqlParameter[] parameterupA1 = new SqlParameter[]
                {
                    new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@iOrderID",iOrderID),
                    new SqlParameter("@AccountID",preID)
                };
                // Both updates target rows by AccountID values captured earlier rather than by
                // position, so exchanging the two positions cannot make the second update hit the
                // wrong row.
                string upSql = "update  [sysAccount] set iOrderID=@iOrderID WHERE AccountID=@AccountID and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, upSql, parameterupA1);

                //更新上一条编号的iorder=当前编号的iorder
                SqlParameter[] parameterupA2 = new SqlParameter[]
                {
                    new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@iOrderID",preIOrderID),
                    new SqlParameter("@AccountID",AccountID)
                };
                upSql = "update [sysAccount] set iOrderID=@iOrderID WHERE AccountID=@AccountID and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, upSql, parameterupA2);

                //修改同步时间
                SqlParameter[] parameterupModule = new SqlParameter[]{ 
                    new SqlParameter("@CorpID", corpId) };
                // Records the change time for 'sysAccount' in synModule for this corp, as every
                // successful write in this class does.
                upSql = "update [synModule] set ServerTime=Getdate() where TableName='sysAccount' and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, upSql, parameterupModule);

                //发修改消息
                UpdateSyncState.updateSyncState(corpId, true);
                FileHelper.WriteFile("进入VIEW状态");

                //返回新的一条记录
                SqlParameter[] parameternewview = new SqlParameter[]
                { 
                     new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@iOrderID",preIOrderID),
                    new SqlParameter("@Deleted", false)
                };

                // Numbers the undeleted rows from the moved account's new position upward and
                // keeps the first two. Those are the moved account and the predecessor that now
                // sits at its old position.
                string newSql = "select AccountID,AccountName,AccountStart,AccountIn,AccountOut,Annul,iOrderID  from (select row_number() over (order by iOrderID asc) as row_num,* from [sysAccount] where  iOrderID>=@iOrderID and CorpID=@CorpID and Deleted=@Deleted) t where row_num  between 1 and  2";

                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, newSql, parameternewview);

                // DataTableConverter writes the table as a JSON array with one object per row,
                // keyed by column name.
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());//返回所有数据
                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                // Any failure, including a missing key or a failed statement, becomes statusCode
                // "error" with the full exception text in message.
                response.message = ex.ToString();
                response.statusCode = "error";
            }

            return response;
        }

        /// <summary>
        /// 下移操作返回数据
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public ViewResponse Down(string requestXml)
        {
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");

            FileHelper.WriteFile("XML=" + requestXml);

            //反序列化成对象
            ViewRequest request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);

            //获取工作组织编号
            int corpId = request.corpId;
            FileHelper.WriteFile("request.strWhere=" + request.strWhere);

            return Down(ParshHelper.JObjectToDictionaty(request.strWhere), corpId);
        }


        /// <summary>
        /// Mirror of Up that swaps with the nearest larger iOrderID among undeleted rows. Example:
        /// account 7 is at 5 and the next undeleted row is account 20 at 8. Account 20 becomes 5
        /// and account 7 becomes 8, and the listing from 5 returns account 20 then account 7.
        /// </summary>
        private static ViewResponse Down(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();

            try
            {
                int AccountID = Convert.ToInt32(whereDic["AccountID"]);

                //获取iorder
                SqlParameter[] parameterview = new SqlParameter[2];
                parameterview[0]=new SqlParameter("@CorpID",corpId);
                parameterview[1]= new SqlParameter("@AccountID",AccountID);
                string getIorderSql = "select iOrderID  from [sysAccount] where AccountID=@AccountID and CorpID=@CorpID ";
                int iOrderID = DbHelper.ExecuteScalar<int>(Global.ConnStr, getIorderSql, parameterview);

                //获取下一条
                SqlParameter[] parameterdown = new SqlParameter[]
                { new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@iOrderID",iOrderID),
                     new SqlParameter("@Deleted", false)
                };
                // MIN over strictly greater positions picks the immediate successor and skips
                // deleted rows and gaps in the numbering.
                getIorderSql = "Select MIN(iOrderID) FROM [sysAccount] WHERE iOrderID>@iOrderID and CorpID=@CorpID and Deleted=@Deleted";
                int DNIOrderID = DbHelper.ExecuteScalar<int>(Global.ConnStr, getIorderSql, parameterdown);

                //获取下一条的编号
                SqlParameter[] parameterpredown = new SqlParameter[]
                { new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@iOrderID",DNIOrderID)
                };
                getIorderSql = "Select AccountID FROM [sysAccount] WHERE iOrderID=@iOrderID and CorpID=@CorpID ";
                // Read before the updates, while position DNIOrderID still belongs to the
                // successor.
                int DNID = DbHelper.ExecuteScalar<int>(Global.ConnStr, getIorderSql, parameterpredown);

                //下移操作
                //更新当前编号的iorder=下一条的iOrderID
                SqlParameter[] parameterupA1 = new SqlParameter[]
                {
                    new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@iOrderID",iOrderID),
                    new SqlParameter("@AccountID",DNID)
                };
                string upSql = "update  [sysAccount] set iOrderID=@iOrderID WHERE AccountID=@AccountID and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, upSql, parameterupA1);

                //更新下一条编号的iorder=当前编号的iorder
                SqlParameter[] parameterupA2 = new SqlParameter[]
                {
                    new SqlParameter("@CorpID",corpId),
                     new SqlParameter("@iOrderID",DNIOrderID),
                    new SqlParameter("@AccountID",AccountID)
                };
                upSql = "update  [sysAccount] set iOrderID=@iOrderID WHERE AccountID=@AccountID and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, upSql, parameterupA2);

                //修改同步时间
                SqlParameter[] parameterupModule = new SqlParameter[]{ 
                    new SqlParameter("@CorpID", corpId) };
                upSql = "update [synModule] set ServerTime=Getdate() where TableName='sysAccount' and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, upSql, parameterupModule);

                //发修改消息
                UpdateSyncState.updateSyncState(corpId, true);
                FileHelper.WriteFile("进入VIEW状态");

                //返回新的一条记录
                SqlParameter[] parameternewview = new SqlParameter[]
                {  new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@iOrderID",iOrderID),
                     new SqlParameter("@Deleted", false)
                };

                // Unlike Up, the listing starts at the account's old position, which now holds the
                // successor. The pair therefore comes back in its new order, successor first and
                // moved account second.
                string newSql = "select AccountID,AccountName,AccountStart,AccountIn,AccountOut,Annul,iOrderID  from (select row_number() over (order by iOrderID asc) as row_num,* from [sysAccount] where  iOrderID>=@iOrderID and CorpID=@CorpID and Deleted=@Deleted) t where row_num  between 1 and  2";

                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, newSql, parameternewview);

                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());//返回所有数据
                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                response.message = ex.ToString();
                response.statusCode = "error";
            }

            return response;
        }

        /// <summary>
        /// Page查询
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="corpId"></param>
        /// <param name="whereDic"></param>
        /// <param name="orderDic"></param>
        /// <returns></returns>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            // Counts the filtered rows first and, when any exist, fetches one page numbered by
            // ROW_NUMBER over the requested order. The order defaults to iOrderID ascending.
            // rowCount carries the full match count, not the page size, and columnCount the width
            // of the returned table.
            PageResponse response = new PageResponse();

            //CorpID
            whereDic["CorpID="] = corpId;

            //Deleted 为false
            if (!whereDic.Keys.Contains("Deleted="))
            {
                // Added only when absent, so a caller that sends its own Deleted= entry can list
                // deleted rows. Keys carry the comparison operator after the column name, as
                // CorpID= above does.
                whereDic.Add("Deleted=",0);
            }

            //Where自定义查询条件
            string strWhere = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

            //Order自定义排序条件
            string orderText = ParshHelper.CreateOrderText(orderDic);
            // An empty order from the caller falls back to display order, which the query needs
            // because ROW_NUMBER requires an ORDER BY inside OVER.
            if (orderText == string.Empty)
            {
                orderText = "order by iOrderID Asc";
            }

            //查询影响的总行数
          
          
            string sql = string.Format("select count(0)  from [sysAccount] {0}", strWhere);
            int rowCount = 0;
            FileHelper.WriteFile("SQL:"+sql);
            // The count runs outside the try below, so its exceptions reach the caller unchanged.
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, whereParas);
            // With no matching rows the response carries no data and zero for both counts, yet
            // still reports ok.
            if (rowCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 0;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }

            //计算分页
            int rowStart = pageSize * (pageIndex - 1) + 1;
            // Example: pageIndex 3 with pageSize 20 gives rows 41 to 60. A pageIndex of 0 or less
            // is clamped to start at row 1, so it returns the first page.
            if (pageIndex <= 0)
            {
                rowStart = 1;
            }
            int rowEnd = rowStart + pageSize - 1;
            //dataGrid信息
            SqlParameter[] parameters = new SqlParameter[]
            { 
                new SqlParameter("@RowStart",rowStart),
                new SqlParameter("@RowEnd",rowEnd)
            };

            // The order text and WHERE text are spliced in as SQL text, while the page bounds and
            // the where values travel as parameters.
            sql = string.Format(@"select AccountID,AccountName,AccountStart,AccountIn,AccountOut,Annul,iOrderID  from (select row_number() over ({0}) as row_num,* from [sysAccount] {1}  ) t where row_num  between @RowStart and  @RowEnd", 
                orderText, strWhere);
           

            try
            {
                // Page bounds and where parameters are merged into one array for the single
                // command.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, parameters.Concat(whereParas).ToArray());
                
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());//返回所有数据
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = rowCount;
                response.columnCount = dt.Columns.Count;
            }
            catch (SqlException e)
            {
                // A SqlException is rethrown as a plain Exception carrying only its message. Other
                // exception types pass through as they are.
                throw new Exception(e.Message);
            }


            return response;
        }

        /// <summary>
        /// View查询
        /// </summary>
        /// <param name="whereDic"></param>
        /// <param name="corpId"></param>
        /// <returns></returns>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            // Returns at most one row with every column, filtered by the caller's conditions plus
            // CorpID. Unlike Page it adds no Deleted condition, so a soft-deleted account can
            // still be viewed.
            ViewResponse response = new ViewResponse();
            try
            {
                //CorpID
                whereDic["CorpID="] = corpId;

                //Where自定义查询条件
                string strWhere = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

              
                // With no ORDER BY, top(1) takes whichever matching row the server returns first
                // when several match.
                string sql = string.Format("select top(1) * from [sysAccount] {0} ", strWhere);

                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, whereParas);
               
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());//返回所有数据
                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                response.message = ex.ToString();
                // data is set on both paths, so callers get a string there even on failure.
                response.data = "";
                response.statusCode = "error";
            }

            return response;
        }

        /// <summary>
        /// 新增记录
        /// </summary>
        /// <param name="recordJson">记录的字典</param>
        /// <returns></returns>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            // Validates the name, assigns the next display position and rejects a name already
            // used by an undeleted account of the same corp. It then inserts the row and returns
            // the new AccountID as the message text.
            EditResponse response = new EditResponse();

            //接收recordJson到字典
            Dictionary<string, object> addDic = ParshHelper.JObjectToDictionaty(recordJson);

            // The JSON parse above sits outside this try, so malformed JSON throws to the caller
            // rather than returning an error response.
            try
            {
                 //提取字段代码
                float AccountStart = Convert.ToSingle(addDic["AccountStart"]);
                string AccountName = Convert.ToString(addDic["AccountName"]);
                bool overLength = false;
               
                // Names of 51 characters or more are rejected before any database work, while
                // exactly 50 is allowed.
                if (AccountName.Length > 50)
                {
                    overLength = true;
                }
               
                if (overLength)
                { response.message = "字符超过限制！";
                response.statusCode = "error";
                return response;
                }


                //设置iorder
                string getIorderSql = string.Format("select MAX(iOrderID) from [sysAccount] where CorpID={0} ", corpId);
                // MAX over no rows yields DBNull, whose ToString is empty, so a corp's first
                // account gets position 1. Otherwise the new position is one past the highest, so
                // 7 gives 8. The MAX also counts deleted rows, so their positions are not reused.
                string maxiOrder = DbHelper.ExecuteScalar(Global.ConnStr, getIorderSql).ToString();
                int iOrderID = 1;
                if (maxiOrder != "")
                {
                    iOrderID = iOrderID + Convert.ToInt32(maxiOrder);
                }

                //检查AccountName是否重名，视图曾经生成账套名和账套名，造成不想干的重名，故添此功能。
                //创建Sql语句
                SqlParameter[] addParametersA = new SqlParameter[]{ 
                    new SqlParameter("@AccountName",AccountName),     
                     new SqlParameter("@CorpID",corpId)
                };
                getIorderSql = "select AccountID from [sysAccount] where Deleted=0 And CorpID=@CorpID  AND AccountName=@AccountName";
                // A non-null scalar means an undeleted account with this name already exists in
                // the corp. Names of deleted accounts can be reused.
                if (DbHelper.ExecuteScalar(Global.ConnStr, getIorderSql, addParametersA) != null)
                {
                      response.message = "账户名称重名，添加失败。";
                        response.statusCode = "error";
                }
                else
                {

                //操作相关新内容
                DateTime now = DateTime.Now;//当前时间
                // New accounts start with zero incoming and outgoing amounts, and only
                // AccountStart comes from the request.
                float AccountIn=0;
                float AccountOut=0;
                //创建Sql语句
                SqlParameter[] addParameters = new SqlParameter[]{ 
				    //基础信息
                    new SqlParameter("@AccountName",AccountName),
                    new SqlParameter("@AccountStart",AccountStart),
                    new SqlParameter("@AccountIn",AccountIn),
                    new SqlParameter("@AccountOut",AccountOut), 
                    new SqlParameter("@iOrderID",iOrderID), 
                    new SqlParameter("@Annul",false),
                    //系统信息
                    new SqlParameter("@iDateAdd",now),
                    new SqlParameter("@iDateMod",now),
                    new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@Deleted",false)
                };

                //根据增加的内容改写sql
                string sql = @"insert into [sysAccount] (AccountName,AccountStart,AccountIn,AccountOut,iOrderID,Annul,iDateAdd,iDateMod,CorpID,Deleted)";
                sql = sql + " values (@AccountName,@AccountStart,@AccountIn,@AccountOut,@iOrderID,@Annul,@iDateAdd,@iDateMod,@CorpID,@Deleted)";

                //新增数据
                int rows = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, addParameters);
                FileHelper.WriteFile("新增完成=" + rows);
                //查看影响行数，如为空返回相应错误
                if (rows >= 1)
                {
                    //修改同步时间
                    SqlParameter[] parameters = new SqlParameter[]{ 
                        new SqlParameter("@CorpID", corpId) };

                    sql = "update [synModule] set ServerTime=Getdate() where TableName='sysAccount' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, parameters);
                    //发修改消息
                    UpdateSyncState.updateSyncState(corpId, true);
                    //返回新增的ID
                    SqlParameter[] idParameters = new SqlParameter[]{
                        new SqlParameter("@CorpID", corpId),
                        new SqlParameter("@AccountName", AccountName) };
                    // The new ID is found by name among undeleted rows of the corp. That matches
                    // the inserted row because the duplicate check above refused any existing
                    // undeleted account with this name.
                    sql = "select AccountID from [sysAccount] where CorpID=@CorpID  and AccountName=@AccountName and Deleted=0";

                    int id = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, idParameters);//新增加的id编号

                    // The new ID comes back as text in message, since EditResponse is given no
                    // separate data here.
                    response.message = Convert.ToString(id);
                    response.statusCode = "ok";
                }
                else
                {
                    response.message = "新增失败，没有找到对应数据";
                    response.statusCode = "error";
                }
                }
            }
            catch (Exception ex)
            {
                response.message = "新增异常 :  " + ex.ToString();
                response.statusCode = "error";
            }


            return response;
        }

        /// <summary>
        /// 更新记录
        /// </summary>
        /// <param name="recordJson">记录的字典</param>
        /// <returns></returns>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            // Updates the name, Annul flag and AccountStart of one account in the corp and sets
            // iDateMod. AccountIn, AccountOut, iOrderID and Deleted are left unchanged.
            EditResponse response = new EditResponse();

            //接收recordJson到字典
            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                //提取字段代码 
                int AccountID = Convert.ToInt32(recordDic["AccountID"]);
                string AccountName = Convert.ToString(recordDic["AccountName"]);
                // Convert.ToBoolean accepts a boolean or the strings true and false. Other text
                // throws and is reported through the catch below.
                bool Annul = Convert.ToBoolean(recordDic["Annul"]);
                //提取字段代码 
                float AccountStart = Convert.ToSingle(recordDic["AccountStart"]);

                bool overLength = false;
                if (AccountName.Length > 50)
                {
                    overLength = true;
                }

                if (overLength)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }
                //检查AccountName是否重名，视图曾经生成账套名和账套名，造成不想干的重名，故添此功能。
                SqlParameter[] addParametersA = new SqlParameter[]{ 
                    new SqlParameter("@AccountName",AccountName), 
                     new SqlParameter("@AccountID",AccountID), 
                     new SqlParameter("@CorpID",corpId)
                };
                // Same duplicate rule as Add, except that the account's own row is excluded so it
                // can keep its current name.
                string getIorderSql = "select AccountID from [sysAccount] where Deleted=0 And CorpID=@CorpID  AND AccountName=@AccountName and AccountID!=@AccountID";
                if (DbHelper.ExecuteScalar(Global.ConnStr, getIorderSql, addParametersA) != null)
                {
                      response.message = "账户名称重名，添加失败。";
                        response.statusCode = "error";
                }
                else
                {


                //操作相关新内容
                DateTime now = DateTime.Now;//当前时间

                //创建Sql语句
                SqlParameter[] addParameters = new SqlParameter[]{
                 new SqlParameter("@AccountID",AccountID),
                    //基础信息
                    new SqlParameter("@AccountName",AccountName),
                    new SqlParameter("@AccountStart",AccountStart),
                    new SqlParameter("@Annul",Annul),
                    new SqlParameter("@pdClient",1),
                    new SqlParameter("@iDateMod",now),
                    new SqlParameter("@CorpID",corpId)
                };

                //根据增加的内容改写sql
                string sql = @"update sysAccount set AccountName=@AccountName,Annul=@Annul,iDateMod=@iDateMod,AccountStart=@AccountStart where AccountID=@AccountID and CorpID=@CorpID ";


                //更新数据
                int rows = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, addParameters);

                //查看影响行数，如为空返回相应错误
                if (rows >= 1)
                {
                    //修改同步时间
                    SqlParameter[] parameters = new SqlParameter[]{ 
                        new SqlParameter("@CorpID", corpId) };

                    sql = "update [synModule] set ServerTime=Getdate() where TableName='sysAccount' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, parameters);
                    //发修改消息
                    UpdateSyncState.updateSyncState(corpId, true);
                    response.message = "";
                    response.statusCode = "ok";
                }
                else
                {
                    response.message = "数据更新错误";
                    response.statusCode = "error";
                }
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
        /// 删除记录
        /// </summary>
        /// <param name="recordJson">记录的字典</param>
        /// <returns></returns>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            // Soft-deletes by setting Deleted=1 for the AccountID within the corp. The row stays
            // with its iOrderID, so Add still counts it when picking the next position. Up and
            // Down skip it, and Page skips it unless the caller asks otherwise.
            EditResponse response = new EditResponse();

            //接收recordJson到字典
            Dictionary<string, object> deleteDic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                //字典中 读AccountID 到变量代码
                int AccountID = Convert.ToInt32(deleteDic["AccountID"]);

                //设置参数
                SqlParameter[] deleteParameters = new SqlParameter[]{ 
                    new SqlParameter("@AccountID", AccountID),
                    new SqlParameter("@CorpID",corpId)
                };

                //创建Sql语句
                string sql = @"Update [sysAccount] Set Deleted=1 where AccountID=@AccountID and CorpID=@CorpID ";

                //删除数据
                int rows = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, deleteParameters);
                FileHelper.WriteFile("re:" + rows.ToString());
                //查看影响行数，如为空返回相应错误
                if (rows >= 1)
                {
                    //修改同步时间
                    SqlParameter[] parameters = new SqlParameter[]{ 
                        new SqlParameter("@CorpID", corpId) };

                    sql = "update [synModule] set ServerTime=Getdate() where TableName='sysAccount' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, parameters);
                    //发修改消息
                    UpdateSyncState.updateSyncState(corpId, true);
                    response.message = "已执行删除操作。";
                    response.statusCode = "ok";
                }
                else
                {
                    // Zero affected rows means no account with this ID exists in the corp.
                    // Deleting an already deleted account still matches one row and reports ok.
                    response.message = "没有受影响行";
                    response.statusCode = "error";
                }

            }
            catch (Exception ex)
            {
                response.message = "异常：" + ex.ToString();
                response.statusCode = "error";
            }

            return response;
        }
    }

    /// <summary>
    /// Concrete type with no members of its own that inherits every SysAccount operation unchanged.
    /// </summary>
    internal class PhoneSysAccount : SysAccount
    {
    }

    /// <summary>
    /// Like PhoneSysAccount it overrides nothing, so both types behave identically.
    /// </summary>
    internal class PcSysAccount : SysAccount
    {
    }
}
