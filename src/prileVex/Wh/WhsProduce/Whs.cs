/*
 * Keeps warehouse documents for one corporation in SQL Server tables. It pages, views, deletes and
 * re-checks [WhWhs] rows, creates production-receipt documents, and adds shipped or received
 * quantities to order and trading-unit running totals. Each order-total method first adds to the
 * [SaOrder] or [PuOrder] row, then passes the same quantity to a unit-total method, which finds
 * the order's unit and adds to [SaUnit] or [PuUnit]. Public methods that take XML deserialize an
 * EditRequest and pass its JSON data and corpId to an overload with the same name. Every update,
 * delete and read here is restricted by CorpID.
 */
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Transactions;
using System.Linq;

namespace prileVex.Wh
{
    abstract partial class Whs : BaseService
    {
        #region 其它正式版中用到的函数集合
        /// <summary>
        /// 通过订单更新-销售订单出库汇总
        /// </summary>
        /// <param name="orderNum"></param>
        /// <param name="whsOut"></param>
        /// <param name="corpId"></param>
        public void stateSaXS_WhsOut(String orderNum, Double whsOut, int corpId)
        {           
            // Adds a sales-order outbound quantity to the order's running total, then to its
            // unit's total. The value is added, not assigned: a WhsOut of 100 plus 25 becomes 125.
            // Calling twice for one shipment counts it twice, and a negative value lowers the
            // total.
            SqlParameter[] parameters = new SqlParameter[] 
              {new SqlParameter("@WhsOut",whsOut),
               new SqlParameter("@OrderNum",orderNum),
               new SqlParameter("@iDateMod",DateTime.Now),
               new SqlParameter("@CorpID",corpId)};

            // The += runs in one statement on the server, so the old total is never read first. If
            // no row matches the order number within corpId, nothing changes and no error follows,
            // because the affected-row count is ignored.
            String sql = "update [SaOrder]  set  WhsOut+=@WhsOut,iDateMod=@iDateMod where  OrderNum=@OrderNum and CorpID=@CorpID";

            DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters);

            // Runs after the order update as a second, separate command. No transaction is opened
            // in this method.
            stateSaUnit_WhsOut(orderNum, whsOut, corpId);
        }

        /// <summary>
        /// 通过订单更新-销售订单退库汇总
        /// </summary>
        /// <param name="orderNum"></param>
        /// <param name="whsIn"></param>
        /// <param name="corpId"></param>
        public void stateSaXT_WhsIn(String orderNum, Double whsIn, int corpId)
        {         
            // Mirrors stateSaXS_WhsOut for sales returns. The returned quantity is added to the
            // order's WhsIn and then to the unit's TotalWhsIn, in that order.
            SqlParameter[] parameters = new SqlParameter[] 
              {new SqlParameter("@WhsIn",whsIn),
               new SqlParameter("@OrderNum",orderNum),
               new SqlParameter("@iDateMod",DateTime.Now),
                new SqlParameter("@CorpID",corpId)};

            // Accumulates like the outbound update. If the order number is not found within
            // corpId, no row changes.
            String sql = "update [SaOrder]  set  WhsIn+=@WhsIn,iDateMod=@iDateMod where  OrderNum=@OrderNum and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters);

            stateSaUnit_WhsIn(orderNum, whsIn, corpId);
        }

        /// <summary>
        /// 通过订单更新-采购入库退库汇总
        /// </summary>
        /// <param name="orderNum"></param>
        /// <param name="whsIn"></param>
        /// <param name="corpId"></param>
        public void statePuCG_WhsIn(String orderNum, Double whsIn, int corpId)
        {          
            // Purchase receipts: adds the received quantity to the [PuOrder] row's WhsIn, then
            // passes the same quantity to statePuUnit_WhsIn for the unit's total.
            SqlParameter[] parameters = new SqlParameter[] 
              {new SqlParameter("@WhsIn",whsIn),
               new SqlParameter("@OrderNum",orderNum),
               new SqlParameter("@iDateMod",DateTime.Now),
               new SqlParameter("@CorpID",corpId)};

            String sql = "update [PuOrder]  set  WhsIn+=@WhsIn,iDateMod=@iDateMod where  OrderNum=@OrderNum and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters);

            statePuUnit_WhsIn(orderNum, whsIn, corpId);
        }

        /// <summary>
        /// 通过订单更新-采购入库退货汇总
        /// </summary>
        /// <param name="orderNum"></param>
        /// <param name="whsOut"></param>
        public void statePuCT_WhsOut(String orderNum, Double whsOut, int corpId)
        {          
            // Purchase returns: adds the returned quantity to [PuOrder].WhsOut and then to the
            // unit's TotalWhsOut, in that order.
            SqlParameter[] parameters = new SqlParameter[] 
              {new SqlParameter("@WhsOut",whsOut),
               new SqlParameter("@OrderNum",orderNum),
               new SqlParameter("@iDateMod",DateTime.Now),
               new SqlParameter("@CorpID",corpId)};

            String sql = "update [PuOrder]  set  WhsOut+=@WhsOut,iDateMod=@iDateMod where  OrderNum=@OrderNum and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters);

            statePuUnit_WhsOut(orderNum, whsOut, corpId);
        }

        /// <summary>
        /// 通过订单更新-往来 销售
        /// </summary>
        /// <param name="orderNum"></param>
        /// <param name="whsOut"></param>
        public void stateSaUnit_WhsOut(String orderNum, Double whsOut, int corpId)
        {
            // The unit is resolved from the order number within corpId. The quantity therefore
            // lands on whichever unit the lookup returns at call time.
            int unitId = CommonHelper.getSaUntiID(orderNum, corpId);
            SqlParameter[] parameters = new SqlParameter[] 
              {new SqlParameter("@WhsOut",whsOut),
               new SqlParameter("@UnitID",unitId),
               new SqlParameter("@iDateMod",DateTime.Now),
                new SqlParameter("@CorpID",corpId)};

            // Accumulates per unit, so all orders of one unit feed a single running total. Two
            // orders shipping 10 and 15 raise TotalWhsOut by 25.
            String sql = "update [SaUnit]  set  TotalWhsOut+=@WhsOut,iDateMod=@iDateMod where  UnitID=@UnitID and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters);
        }

        /// <summary>
        /// 通过订单更新-往来 销售
        /// </summary>
        /// <param name="orderNum"></param>
        /// <param name="whsIn"></param>
        public void stateSaUnit_WhsIn(String orderNum, Double whsIn, int corpId)
        {
            // Uses the same sales lookup as stateSaUnit_WhsOut, but the quantity feeds TotalWhsIn
            // instead.
            int unitId = CommonHelper.getSaUntiID(orderNum, corpId);
            SqlParameter[] parameters = new SqlParameter[] 
              {new SqlParameter("@WhsIn",whsIn),
               new SqlParameter("@UnitID",unitId),
               new SqlParameter("@iDateMod",DateTime.Now),
               new SqlParameter("@CorpID",corpId)};

            // If the resolved unit has no row within corpId, the update affects zero rows and the
            // count is not checked.
            String sql = "update [SaUnit] set TotalWhsIn+=@WhsIn,iDateMod=@iDateMod where  UnitID=@UnitID and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters);
        }

        /// <summary>
        /// 通过订单更新-往来 采购
        /// </summary>
        /// <param name="orderNum"></param>
        /// <param name="whsOut"></param>
        public void statePuUnit_WhsOut(String orderNum, Double whsOut, int corpId)
        {
            // Purchase orders resolve their unit through getPuUntiID rather than the sales lookup,
            // so the total lands in [PuUnit].
            int unitId = CommonHelper.getPuUntiID(orderNum, corpId);
            SqlParameter[] parameters = new SqlParameter[] 
              {new SqlParameter("@WhsOut",whsOut),
               new SqlParameter("@UnitID",unitId),
               new SqlParameter("@iDateMod",DateTime.Now),
               new SqlParameter("@CorpID",corpId)};

            // Accumulates the returned quantity onto the unit's TotalWhsOut. A negative quantity
            // lowers it.
            String sql = "update [PuUnit]  set  TotalWhsOut+=@WhsOut,iDateMod=@iDateMod where  UnitID=@UnitID and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters);
        }

        /// <summary>
        /// 通过订单更新-往来 采购
        /// </summary>
        /// <param name="orderNum"></param>
        /// <param name="whsIn"></param>
        public void statePuUnit_WhsIn(String orderNum, Double whsIn, int corpId)
        {
            // Same purchase lookup as statePuUnit_WhsOut, feeding TotalWhsIn.
            int unitId = CommonHelper.getPuUntiID(orderNum, corpId);
            SqlParameter[] parameters = new SqlParameter[] 
              {new SqlParameter("@WhsIn",whsIn),
               new SqlParameter("@UnitID",unitId),
               new SqlParameter("@iDateMod",DateTime.Now),
               new SqlParameter("@CorpID",corpId)};

            String sql = "update [PuUnit] set TotalWhsIn+=@WhsIn,iDateMod=@iDateMod where  UnitID=@UnitID and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters);
        }
        #endregion

        /// <summary>
        /// 获得 库存 列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="corpId"></param>
        /// <returns></returns>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<String, Object> whereDic, Dictionary<String, Object> orderDic)
        {
            // Builds one page of [WhWhs] rows for a corporation. It first counts all matches, then
            // fetches the requested slice with row_number, and returns the slice as JSON along
            // with the total count.
            PageResponse response = new PageResponse();

            // Converts a 1-based page number into an inclusive row range. Page 3 with size 20
            // gives rows 41 to 60.
            int rowStart = pageSize * (pageIndex - 1) + 1;
            // A zero or negative page falls back to the first row. Without this, page 0 with size
            // 20 would start at -19.
            if (pageIndex <= 0)
            {
                rowStart = 1;
            }
            int rowEnd = rowStart + pageSize - 1;

            // Writes the corporation filter into the caller's dictionary. The dictionary passed in
            // is changed, and any CorpID= value already in it is overwritten.
            whereDic["CorpID="] = corpId;
            String whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);        
            String orderText = ParshHelper.CreateOrderText(orderDic);
            // With no sort given, newest records come first. row_number below requires an order
            // clause, so this default keeps the query valid.
            if (orderText == String.Empty)
            {
                orderText = "order by [WhWhs].iDateAdd DESC";
            }
            // Counts with the same where text and parameters as the page query. rowCount therefore
            // reports all matching rows, not just the rows on this page.
            String sqlCount = string.Format("select count(0)  from [WhWhs] {0}", whereText);
            FileHelper.WriteFile("出入库:"+sqlCount);
            int count = 0;
            count = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlCount, whereParas);
            // An empty result returns ok with zero counts and no data, and the page query is
            // skipped.
            if (count <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 0;                
                response.message = "";
                response.statusCode = "ok";
                return response;
            }
            // The row bounds are passed as parameters, while the where and order text are spliced
            // into the SQL string. The where parameters are appended after these two, so their
            // names must not be @RowStart or @RowEnd.
            SqlParameter[] parameters = {
                                        new SqlParameter("@RowStart", rowStart),
                                        new SqlParameter("@RowEnd", rowEnd)
                                    };                                  

            // Numbers every matching row in the chosen order inside a derived table, then keeps
            // rows between the bounds, both ends included. The outer select returns only the
            // listed columns, not RowIndex. The sqlCount variable is reused to hold this query.
            sqlCount = string.Format("select  WhsID,WhsDate,WhsChk,WhsType,WhsNum,UnitID,HrID,LinkNum,DriverID,DriverNum,WhsAbout  from (select row_number() over ({0}) as RowIndex,* from [WhWhs] {1}  ) t where RowIndex  between @RowStart and  @RowEnd",
                                          orderText, whereText);
            try
            {
                DataTable dtData = DbHelper.ExecuteDataTable(Global.ConnStr, sqlCount, parameters.Concat(whereParas).ToArray());  
                // Newtonsoft's DataTableConverter serializes the page as a JSON array with one
                // object per row.
                response.data = JsonConvert.SerializeObject(dtData, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                // rowCount comes from the count query, while columnCount comes from the returned
                // page.
                response.rowCount = count;
                response.columnCount = dtData.Columns.Count;                          
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                // Only the message of a SqlException carries over into the new exception. Other
                // exception types pass through unchanged.
                throw new Exception(ex.Message);
            }
            return response;
        }

        /// <summary>
        /// Deletes one document by the WhsID in the JSON record: its detail rows first, then the
        /// header, inside one transaction scope. Any failure, including a missing or non-numeric
        /// WhsID, returns error with the full exception text.
        /// </summary>
        protected override EditResponse Delete(string recordJson, Int32 corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<String, Object> dictionary = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int whsID = Convert.ToInt32(dictionary["WhsID"]);
                // An exception before Complete leaves the scope uncompleted. Disposing it then
                // rolls back the work enlisted in it.
                using (TransactionScope scope = new TransactionScope()) {
                SqlParameter[] deleteParameters = new SqlParameter[]{new SqlParameter("@WhsID",whsID),
                                             new SqlParameter("@CorpID",corpId)};                
                // Details are removed before the header, so no detail row is ever left pointing at
                // a deleted WhsID.
                String deleteSql = "delete [WhWhsDetail] where WhsID=@WhsID and CorpID=@CorpID ";         
                DbHelper.ExecuteNonQuery(Global.ConnStr, deleteSql, deleteParameters);
                FileHelper.WriteFile("删除WhWhsDetail");
                
               deleteSql = "delete [WhWhs] where WhsID=@WhsID and CorpID=@CorpID ";              
                 DbHelper.ExecuteNonQuery(Global.ConnStr, deleteSql, deleteParameters);
                 FileHelper.WriteFile("删除WhWhsDetail");
                // The result is set without checking how many rows were deleted. An unknown WhsID
                // still yields ok.
                response.message = "已执行删除操作";
                response.statusCode = "ok"; 
                scope.Complete();
                }
            }
            catch (Exception ex)
            {
                response.message = "更新异常 :  " + ex.ToString();
                response.statusCode = "error";   
            }            
            return response;
        }

        /// <summary>
        /// 新增函数
        /// </summary>
        /// <param name="recordJson"></param>
        /// <returns></returns>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            // Reads item and stock fields from the JSON record into locals of fixed types.
            EditResponse response = new EditResponse();
            String itemName;
            int itemPer;
            decimal itemPrice;
            int itemChk;
            Single stockMin;
            Single stockMax;
            Single stockStart;
            Single stockNow;
            Single totalIn;
            Single totalOut;
            Single stockNowWhs;
            Single stockNowProduce;
            Single stockNowBuy;
            int stockType;
            Single stockNeed;
            Single stockNeedProduce;
            Single stockNeedBuy;
            int buyTagID;
            Dictionary<String, Object> dictionary = ParshHelper.JObjectToDictionaty(recordJson);
            // Each key must be present. A missing key throws KeyNotFoundException, and a value
            // that cannot convert throws FormatException or InvalidCastException. The catch turns
            // any of these into an error response carrying the full exception text.
            try
            {
                itemName = Convert.ToString(dictionary["ItemName"]);
                itemPer = Convert.ToInt32(dictionary["ItemPer"]);
                // ItemPrice is read as decimal, while the stock quantities use single-precision
                // Single.
                itemPrice = Convert.ToDecimal(dictionary["ItemPrice"]);                
                itemChk = Convert.ToInt32(dictionary["ItemChk"]);               
                stockMin = Convert.ToSingle(dictionary["StockMin"]);
                stockMax = Convert.ToSingle(dictionary["StockMax"]);              
                stockStart = Convert.ToSingle(dictionary["StockStart"]);
                stockNow = Convert.ToSingle(dictionary["StockNow"]);            
                totalIn = Convert.ToSingle(dictionary["TotalIn"]);             
                totalOut = Convert.ToSingle(dictionary["TotalOut"]);                   
                stockNowWhs = Convert.ToSingle(dictionary["StockNowWhs"]);
                stockNowProduce = Convert.ToSingle(dictionary["StockNowProduce"]);            
                stockNowBuy = Convert.ToSingle(dictionary["StockNowBuy"]);
                stockType = Convert.ToInt32(dictionary["StockType"]);
                stockNeed = Convert.ToSingle(dictionary["StockNeed"]);               
                stockNeedProduce = Convert.ToSingle(dictionary["StockNeedProduce"]);
                stockNeedBuy = Convert.ToSingle(dictionary["StockNeedBuy"]);
                buyTagID = Convert.ToInt32(dictionary["BuyTagID"]);
            }
            catch (Exception ex)
            {
                response.message = "新增异常 :  " + ex.ToString();
                response.statusCode = "error";
            }            
            
            return response;      
        }

        /// <summary>
        /// Returns the first [WhWhs] row that matches the caller's filters within one corporation,
        /// as JSON. top(1) has no order clause, so the server decides which row comes back when
        /// several match. No match still yields ok with an empty table serialized.
        /// </summary>
        protected override ViewResponse View(Dictionary<String, Object> whereDic, Int32 corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {
                // Like Page, this writes the corporation filter into the caller's dictionary.
                whereDic["CorpID="] = corpId;
                String whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);              
                FileHelper.WriteFile(" viewWhs开始whereText =" + whereText);
                String viewSql = String.Format("select top(1) * from [WhWhs] {0} ",
                                              whereText);

                DataTable dtData = DbHelper.ExecuteDataTable(Global.ConnStr, viewSql, whereParas);     
                response.data = JsonConvert.SerializeObject(dtData, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                // Any exception, including a SQL error from malformed where text, returns error
                // with empty data instead of being thrown.
                response.message = "更新异常 :  " + ex.ToString();
                response.data = "";
                response.statusCode = "error";  
            }          
            return response;        
        }

        /// <summary>
        /// 更新单据状态
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public EditResponse EditChk(String requestXml)
        {
            EditResponse response = new EditResponse();
            // Deserializes the XML request. Its data field holds the JSON record, which is passed
            // on with the request's corpId.
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            String recordJson = request.data;
            int corpId = request.corpId;

            return EditChk(recordJson, corpId);
        }

            /// <summary>
        /// 更新单据状态
        /// </summary>
        /// <param name="recordJson"></param>
        /// <returns></returns>
        private EditResponse EditChk(String recordJson, Int32 corpId)
        {
            // Sets the check state of one [WhWhs] document and stamps the modification time. WhsID
            // and WhsChk must be in the JSON record.
            EditResponse response = new EditResponse();
            Dictionary<String, Object> dictionary = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int whsId = Convert.ToInt32(dictionary["WhsID"]);
                int whsChk = Convert.ToInt32(dictionary["WhsChk"]);
                SqlParameter[] parameters = new SqlParameter[]{
                                             new SqlParameter("@WhsID",whsId),  
                                             new SqlParameter("@WhsChk",whsChk),  
                                             new SqlParameter("@CorpID",corpId),  
                                             new SqlParameter("@iDateMod",DateTime.Now) };
                String sqlUpdate = "update [WhWhs] set WhsChk=@WhsChk,iDateMod=@iDateMod where WhsID=@WhsID and CorpID=@CorpID";
                // Zero affected rows means no document matched WhsID within this corpId. That case
                // is reported as an error rather than ok.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, sqlUpdate, parameters) >= 1)
                {
                    response.message = "";
                    response.statusCode = "ok";                  
                    return response;
                }
                else
                { 
                    response.message = "状态更新失败";
                    response.statusCode = "error";
                    return response;                    
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including a missing or non-numeric key, come back as error with the
                // exception text rather than being thrown.
                response.message = ex.ToString();
                response.statusCode = "error";
                return response;          
            }      
        }

        /// <summary>
        /// 生产入库新增单据
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public EditResponse AddProduceRk(String requestXml)
        {
            EditResponse response = new EditResponse();
            // Same pattern as EditChk: the XML request supplies the JSON record and corpId for the
            // overload below.
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            String recordJson = request.data;
            int corpId = request.corpId;

            return AddProduceRk(recordJson, corpId);
        }

        /// <summary>
        /// 生产入库新增单据
        /// </summary>
        /// <param name="recordJson"></param>
        /// <returns></returns>
        protected EditResponse AddProduceRk(String recordJson, Int32 corpId)
        {

            // Creates a production-receipt document. It validates text lengths, takes the next
            // number from the corporation's AutoRK counter, and inserts a [WhWhs] header plus one
            // [WhWhsDetail] line. It then adds the received quantity to the item's StockNow and to
            // the production plan's PlanIN.
            EditResponse response = new EditResponse();
            Dictionary<String, Object> dictionary = ParshHelper.JObjectToDictionaty(recordJson);
            DateTime whsDate;
            String linkNum;
            int hrId;
            int unitId;
            int itemId;
            int planId;//生产计划ID            
            int driverId;
            String driverNum;
            Single amountIn;
            String whsAbout;
            String userAdd;
            try
            {
                // A missing key or unconvertible value throws here and is returned as error by the
                // outer catch, before any database work.
                whsDate = Convert.ToDateTime(dictionary["WhsDate"]);
                linkNum = Convert.ToString(dictionary["LinkNum"]);
                hrId = Convert.ToInt32(dictionary["HrID"]);
                unitId = Convert.ToInt32(dictionary["UnitID"]);
                itemId = Convert.ToInt32(dictionary["ItemID"]);              
                planId = Convert.ToInt32(dictionary["PlanID"]);
                driverId = Convert.ToInt32(dictionary["DriverID"]);
                driverNum = Convert.ToString(dictionary["DriverNum"]);
                amountIn = Convert.ToSingle(dictionary["AmountIn"]);
                whsAbout = Convert.ToString(dictionary["WhsAbout"]);
                userAdd = Convert.ToString(dictionary["UserAdd"]);

                FileHelper.WriteFile("获得数据结束........ ");

                Boolean isStrLen = false;
                // Length limits are checked before any database work: LinkNum up to 30, WhsAbout
                // up to 200, UserAdd up to 10 characters. A longer value returns error without
                // touching the counter.
                if (linkNum.Length > 30 || whsAbout.Length > 200 || userAdd.Length > 10)
                {
                    isStrLen = true;
                }
                //如果超过数据库结构大小则 判断错误信息 返回操作失败
                if (isStrLen)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";               
                    return response;
                }
                // Everything from the counter increment to the plan update runs in one scope. An
                // early return or an exception leaves without Complete, so the enlisted changes,
                // including the counter increment, are rolled back.
                using (TransactionScope scope = new TransactionScope()) {
                SqlParameter[] parameterCorpId = new SqlParameter[] { new SqlParameter("@CorpID", corpId) };
                // output deleted.AutoRK returns the value from before the increment, in the same
                // statement that stores the new one. Callers serialized on that row each receive a
                // different value.
                String cSql = "update [Corp] set AutoRK=AutoRK+1 output deleted.AutoRK where CorpID=@CorpID";
                int autoRk = DbHelper.ExecuteScalar<int>(Global.ConnStr, cSql, parameterCorpId); 

                // Adding 1 makes the number match the value now stored. If the counter was 41, it
                // becomes 42, the output is 41, and the number uses 42.
                String no = Convert.ToString(autoRk + 1);
                no = "000000" + no;
                // Left-pads to six digits by prefixing zeros and keeping the last six, so 42 gives
                // 000042. Beyond 999999 the leading digits are cut off: 1234567 gives 234567.
                no = no.Substring(no.Length - 6, 6);
                String num = DateTime.Now.ToString("yyyy");
                // The document number is RK, then the current four-digit year from the clock, then
                // the six digits. The counter itself is not tied to the year in this code.
                String whsNum = "RK" + num + no;

                FileHelper.WriteFile("进入新增状态");
                int depotId = 0;
                Single moneyZero = 0;


                // The initial check state comes from a per-corporation system parameter. A result
                // of 0 is treated as not configured and aborts before the header is written.
                int whsChk = SysParameterChk.getSysParameterChk("WhWhsProduceRkChk", corpId);
                if(whsChk==0)
                {
                    response.message = "新增失败，没有找到对应状态数据";
                    response.statusCode = "error";  
                    return response;
                }

                DateTime chkTime = DateTime.Now; //审核时间和保存时间
                // The date keeps only its date part. Cash fields, depot and unit address are zero,
                // Locked is true, and creation and modification share the single timestamp
                // chkTime.
                SqlParameter[] parametersWhWhs = new SqlParameter[] 
              {new SqlParameter("@WhsDate",whsDate.Date),
               new SqlParameter("@WhsChk",whsChk),
               new SqlParameter("@WhsNum",whsNum),
               new SqlParameter("@WhsType",WhsType.PRODUCE_RK),           
               new SqlParameter("@WhsAbout",whsAbout),               
               new SqlParameter("@CashIn",moneyZero),
               new SqlParameter("@CashOut",moneyZero),      
               new SqlParameter("@DepotID",depotId),
               new SqlParameter("@DriverID",driverId),             
               new SqlParameter("@DriverNum",driverNum),            
               new SqlParameter("@UnitID",unitId),         
               new SqlParameter("@UnitAddrID",depotId),
               new SqlParameter("@HrID",hrId),             
               new SqlParameter("@Locked",true),
               new SqlParameter("@LinkNum",linkNum), 
               new SqlParameter("@iDateMod",chkTime), 
               new SqlParameter("@iDateAdd",chkTime),            
               new SqlParameter("@UserAdd",userAdd),
               new SqlParameter("@CorpID",corpId)};
                String insertWhWhs = "insert into [WhWhs] (WhsDate,WhsNum,WhsChk,WhsType,WhsAbout,CashIn,CashOut,DepotID,DriverID,DriverNum,UnitID,UnitAddrID,HrID,Locked,LinkNum,iDateAdd,iDateMod,UserAdd,CorpID) ";
                insertWhWhs += " values(@WhsDate,@WhsNum,@WhsChk,@WhsType,@WhsAbout,@CashIn,@CashOut,@DepotID,@DriverID,@DriverNum,@UnitID,@UnitAddrID,@HrID,@Locked,@LinkNum,@iDateAdd,@iDateMod,@UserAdd,@CorpID) ";
                int succese = DbHelper.ExecuteNonQuery(Global.ConnStr, insertWhWhs, parametersWhWhs);
                FileHelper.WriteFile("新增完成=" + succese);
                // The detail line and the stock and plan updates run only when the header insert
                // reports at least one row.
                if (succese >= 1)
                {
                    SqlParameter[] parametersWhsNum = new SqlParameter[]
                    {new SqlParameter("@WhsNum",whsNum),
                    new SqlParameter("@CorpID",corpId)};
                    // The new header's WhsID is found by its number within the corporation. This
                    // relies on WhsNum identifying a single row per CorpID.
                    insertWhWhs = "Select WhsID From [WhWhs] where WhsNum=@WhsNum and CorpID=@CorpID";                  
                    int maxId = DbHelper.ExecuteScalar<int>(Global.ConnStr, insertWhWhs, parametersWhsNum);
                    //插入detail数据


                    SqlParameter[] parametersWhWhsDetail = new SqlParameter[] 
                    {new SqlParameter("@WhsID",maxId),
                    new SqlParameter("@ItemID",itemId),
                    new SqlParameter("@AmountIn",amountIn),
                    new SqlParameter("@AmountOut",moneyZero),
                    new SqlParameter("@Price",moneyZero),
                    new SqlParameter("@CashIn",moneyZero),          
                    new SqlParameter("@CashOut",moneyZero),      
                    new SqlParameter("@iDateAdd",chkTime),             
                    new SqlParameter("@iDateMod",chkTime),             
                    new SqlParameter("@CorpID",corpId)};

                    // The detail line carries the quantity as AmountIn. AmountOut, price and both
                    // cash fields are zero.
                    insertWhWhs = "insert into [WhWhsDetail] (WhsID,ItemID,AmountIn,AmountOut,Price,CashIn,CashOut,iDateAdd,iDateMod,CorpID) ";
                    insertWhWhs += " values(@WhsID,@ItemID,@AmountIn,@AmountOut,@Price,@CashIn,@CashOut,@iDateAdd,@iDateMod,@CorpID) ";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, insertWhWhs, parametersWhWhsDetail);

                    SqlParameter[] parametersItem = new SqlParameter[] 
                    {new SqlParameter("@ItemID",itemId),
                     new SqlParameter("@StockNow",amountIn),                   
                    new SqlParameter("@iDateMod",DateTime.Now),             
                    new SqlParameter("@CorpID",corpId)};

                    FileHelper.WriteFile("更新产品库存");
                    // Raises the item's stock by the received quantity. If ItemID does not match
                    // within corpId, nothing changes and the count is not checked.
                    insertWhWhs = "update [WhItem] set StockNow=StockNow+@StockNow,iDateMod=@iDateMod where ItemID=@ItemID and CorpID=@CorpID ";
                   DbHelper.ExecuteNonQuery(Global.ConnStr, insertWhWhs, parametersItem);
                   //更新生产计划库存
                   SqlParameter[] parametersPlan = new SqlParameter[] 
                    {new SqlParameter("@PlanID",planId),
                     new SqlParameter("@PlanIN",amountIn),                   
                    new SqlParameter("@iDateMod",DateTime.Now),             
                    new SqlParameter("@CorpID",corpId)};

                   FileHelper.WriteFile("更新生产计划库存");
                   // The same quantity is added to the plan's PlanIN total for PlanID within
                   // corpId, so the plan accumulates what has been received against it.
                   insertWhWhs = "update [PdPlan] set PlanIN=PlanIN+@PlanIN,iDateMod=@iDateMod where PlanID=@PlanID and CorpID=@CorpID ";
                   DbHelper.ExecuteNonQuery(Global.ConnStr, insertWhWhs, parametersPlan);
                    FileHelper.WriteFile("更新生产计划库存00");

                    response.message = "";
                    response.statusCode = "ok";
                }
                else
                {                   
                    response.message = "新增失败，没有找到对应数据";
                    response.statusCode = "error";
                }
                // Reached on both branches of the insert check, so a zero-row header insert still
                // completes the scope, keeping the counter increment.
                scope.Complete();
                }
            }
            catch (Exception ex)
            {
                // Covers failures from the lookups and updates as well. An exception thrown inside
                // the scope skips Complete.
                response.message = "新增异常 :  " + ex.ToString();
                response.statusCode = "error";
            }           
            return response;           
           
        }

        /// <summary>
        /// 生产出库新增单据
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public EditResponse AddProduceCk(String requestXml)
        {
            // Entry point for production-issue documents. It takes the same XML EditRequest as
            // AddProduceRk and passes the JSON data and corpId to the overload with the same name.
            EditResponse response = new EditResponse();
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            String recordJson = request.data;
            int corpId = request.corpId;

            return AddProduceCk(recordJson, corpId);
        }
    }
}
