/*
 * Edits existing warehouse in/out records (WhWhs headers and WhWhsDetail rows) for one company and
 * keeps the dependent totals in step: product stock in WhItem, production plan counters in PdPlan,
 * and sales order detail counters in SaOrderDetail. Each public overload deserializes an XML
 * EditRequest and forwards its JSON data and corpId to a protected overload. The protected
 * overloads reject over-long text, may check stock against company parameters, then update the
 * header, the detail and the totals inside one TransactionScope. Totals move by the difference
 * between the new quantity and the one stored before the edit, so the stored quantity must be read
 * before it is overwritten.
 */
using prileVex.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;

namespace prileVex.Wh
{
    /// <summary>
    /// 存货
    /// </summary>
    abstract partial class Whs : BaseService
    {
        /// <summary>
        /// 编辑入库流水
        /// </summary>
        /// <param name="recordJson"></param>
        /// <param name="corpId"></param>
        /// <returns></returns>
        protected EditResponse EditProduceRk(string recordJson, Int32 corpId)
        {
            // The response is filled in along the way and returned at the end; the early returns
            // below leave with an error before any database write.
            EditResponse rsp = new EditResponse();

            // The JSON is parsed before the try block, so an exception thrown while parsing is not
            // turned into an error response by the catch below.
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                FileHelper.WriteFile("开始  ");
                // Each key must be present in the record; a missing key makes the Dictionary
                // indexer throw KeyNotFoundException, which the catch turns into an error
                // response.
                DateTime WhsDate = Convert.ToDateTime(record["WhsDate"]);
                Int32 WhsID = Convert.ToInt32(record["WhsID"]);
                Int32 HrID = Convert.ToInt32(record["HrID"]);
                Int32 UnitID = Convert.ToInt32(record["UnitID"]);
                Int32 ItemID = Convert.ToInt32(record["ItemID"]);
                Int32 PlanID = Convert.ToInt32(record["PlanID"]);
                Int32 DriverID = Convert.ToInt32(record["DriverID"]);
                String DriverNum = Convert.ToString(record["DriverNum"]);
                Single AmountIn = Convert.ToSingle(record["AmountIn"]);
                String WhsAbout = Convert.ToString(record["WhsAbout"]);
                Boolean byteOverRun = false;

                // Convert.ToString maps a null object to an empty string, so Length is safe here;
                // DriverNum may hold up to 30 characters and WhsAbout up to 200.
                if (DriverNum.Length > 30 || WhsAbout.Length > 200)
                {
                    byteOverRun = true;
                }

                if (byteOverRun)
                {

                    rsp.message = "字符超过限制！";
                    rsp.statusCode = "error";
                    return rsp;

                }

                // From here on, every statement runs inside the TransactionScope opened below; if
                // an exception skips scope.Complete(), disposing the scope rolls back the work
                // enlisted in it.
                FileHelper.WriteFile("进入编辑状态");

                // 入库单
                using (TransactionScope scope = new TransactionScope()) {
                SqlParameter[] eParams = new SqlParameter[]{
							new SqlParameter("@WhsID", WhsID),
                            new SqlParameter("@WhsDate", WhsDate.Date),
                            new SqlParameter("@WhsAbout", WhsAbout),
                            new SqlParameter("@DriverID", DriverID),
                            new SqlParameter("@DriverNum", DriverNum),
                            new SqlParameter("@UnitID", UnitID),
                            new SqlParameter("@HrID", HrID),
                            new SqlParameter("@iDateMod", DateTime.Now),
                            new SqlParameter("@CorpID", corpId )
							};
                // The header is matched by both WhsID and CorpID, so a WhsID that belongs to
                // another company matches no row and res comes back as 0.
                string e = "update [WhWhs] set WhsDate=@WhsDate,WhsAbout=@WhsAbout,DriverID=@DriverID,DriverNum=@DriverNum,UnitID=@UnitID,HrID=@HrID,iDateMod=@iDateMod where WhsID=@WhsID and  CorpID=@CorpID ";
                Int32 res = DbHelper.ExecuteNonQuery(Global.ConnStr, e, eParams);

                FileHelper.WriteFile("编辑返回数据=" + res);
                // res is the number of header rows updated; with 0 the detail, stock and plan are
                // left untouched and an error is returned.
                if (res >= 1)
                {
                    // 入库条目
                    e = string.Format("select AmountIn from [WhWhsDetail] where WhsID={0} and  CorpID={1}", WhsID, corpId);

                    // Reads the quantity stored before this edit; this must come before the detail
                    // update below, otherwise the stored value would already equal the new one and
                    // the delta would always be 0.
                    Single SelectAmountIn = DbHelper.ExecuteScalar<Single>(Global.ConnStr, e);

                    // Delta between the new and the old quantity, e.g. stored 40 and new 55 gives
                    // 15, while new 30 gives -10.
                    Single AmountIn1 = AmountIn - SelectAmountIn;

                    SqlParameter[] eWhsDetailParams = new SqlParameter[]{
							new SqlParameter("@WhsID", WhsID),
                            new SqlParameter("@AmountIn", AmountIn),
                            new SqlParameter("@iDateMod", DateTime.Now),
                            new SqlParameter("@CorpID", corpId )
							};
                    e = "update    [WhWhsDetail] set AmountIn=@AmountIn,iDateMod=@iDateMod where  WhsID=@WhsID and  CorpID=@CorpID";
                    // The detail row receives the absolute new quantity, while stock and plan
                    // below receive only the delta, so each keeps its own running total.
                    DbHelper.ExecuteNonQuery(Global.ConnStr, e, eWhsDetailParams);

                    SqlParameter[] eWhItemParams = new SqlParameter[]{
							new SqlParameter("@ItemID", ItemID),
                            new SqlParameter("@StockNow", AmountIn1),
                            new SqlParameter("@iDateMod", DateTime.Now),
                            new SqlParameter("@CorpID", corpId )
							};
                    FileHelper.WriteFile("更新产品库存");
                    //修改产品库存
                    e = "update [WhItem] set StockNow=StockNow+@StockNow,iDateMod=@iDateMod where ItemID=@ItemID and CorpID=@CorpID ";
                    // StockNow grows by the delta: raising an entry from 40 to 55 adds 15 to
                    // stock, lowering it to 30 removes 10.
                    DbHelper.ExecuteNonQuery(Global.ConnStr, e, eWhItemParams);

                    SqlParameter[] ePlanParams = new SqlParameter[]{
							new SqlParameter("@PlanID", PlanID),
                            new SqlParameter("@PlanIN", AmountIn1),
                            new SqlParameter("@iDateMod", DateTime.Now),
                            new SqlParameter("@CorpID", corpId )
							};
                    FileHelper.WriteFile("更新生产计划库存");
                    //修改生产计划
                    e = "update [PdPlan] set PlanIN=PlanIN+@PlanIN,iDateMod=@iDateMod where PlanID=@PlanID and CorpID=@CorpID ";
                    // PlanIN on the production plan is moved by the same delta as stock, so the
                    // plan's received quantity follows the edited entry.
                    DbHelper.ExecuteNonQuery(Global.ConnStr, e, ePlanParams);

                    FileHelper.WriteFile("更新生产计划库存00");


                    // An empty message with statusCode "ok" marks success for the caller.
                    rsp.message = "";
                    rsp.statusCode = "ok";
                }
                else
                {
                    // Reached when no header matched WhsID and CorpID.
                    rsp.message = "新增失败，没有找到对应数据";
                    rsp.statusCode = "error";
                }



                // Complete is also reached in the not-found branch; nothing was written there, so
                // committing changes no data.
                scope.Complete();
                }
            }
            catch (Exception ex)
            {

                // ex.ToString() puts the exception type, message and stack trace into the response
                // message.
                rsp.message = "新增异常 :  " + ex.ToString();
                rsp.statusCode = "error";
            }
            return rsp;
        }
        /// <summary>
        /// 编辑生产出库流水
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public EditResponse EditProduceCk(String requestXml)
        {
            // The XML request carries the JSON record in data and the company in corpId; every
            // query below is limited to that company.
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            String recordJson = request.data;
            int corpId = request.corpId;

            return EditProduceCk(recordJson, corpId);
        }


        /// <summary>
        /// 编辑生产出库流水
        /// </summary>
        /// <param name="recordJson"></param>
        /// <param name="corpId"></param>
        /// <returns></returns>
        protected EditResponse EditProduceCk(String recordJson, Int32 corpId)
        {
            // Same flow as the production entry edit, except that quantities leave stock and a
            // stock check may run before any write.
            EditResponse rsp = new EditResponse();

            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                FileHelper.WriteFile("开始  ");
                DateTime WhsDate = Convert.ToDateTime(record["WhsDate"]);
                Int32 HrID = Convert.ToInt32(record["HrID"]);
                Int32 UnitID = Convert.ToInt32(record["UnitID"]);
                Int32 ItemID = Convert.ToInt32(record["ItemID"]);
                Int32 PlanID = Convert.ToInt32(record["PlanID"]);
                // WhsID identifies both the header and its detail row; the detail is matched by
                // WhsID alone, which assumes one detail row per production out record.
                Int32 WhsID = Convert.ToInt32(record["WhsID"]);
                Int32 DriverID = Convert.ToInt32(record["DriverID"]);
                String DriverNum = Convert.ToString(record["DriverNum"]);
                Single AmountOut = Convert.ToSingle(record["AmountOut"]);
                String WhsAbout = Convert.ToString(record["WhsAbout"]);
                Boolean byteOverRun = false;

                if (DriverNum.Length > 30 || WhsAbout.Length > 200)
                {
                    byteOverRun = true;
                }

                if (byteOverRun)
                {

                    rsp.message = "字符超过限制！";
                    rsp.statusCode = "error";
                    return rsp;

                }

                // The company parameter decides whether the stock check runs: 0 is treated as a
                // missing setting and stops the edit, 1 and 2 skip the check, and only values
                // above 2 enable it.
                Int32 isNegativeStockRule = SysParameterChk.getSysParameterChk("WhWhsProduceCkChk", corpId);
                if (isNegativeStockRule == 0)
                {
                    rsp.message = "编辑失败，没有找到对应状态数据";
                    rsp.statusCode = "error";
                    return rsp;
                }

                //启用校验
                if (isNegativeStockRule > 2)
                {
                    // 0 again means the setting was not found; only the value 2 runs the check
                    // below, any other non-zero value lets the edit go on without it.
                    int isNegativeStock = SysParameterChk.getSysParameterChk("IsNegativeStock", corpId);
                    if (isNegativeStock == 0)
                    {
                        rsp.message = "编辑失败，没有找到允许负库存状态数据";
                        rsp.statusCode = "error";
                        return rsp;
                    }

                    //2 为不允许负库存
                    if (2 == isNegativeStock)
                    {


                        // A new quantity of 0 skips the check; with 0 the delta is minus the
                        // stored amount, which is never positive when the stored amount is
                        // non-negative.
                        if (0 != AmountOut)
                        {

                            // 出库条目
                            String e = string.Format("select AmountOut from [WhWhsDetail] where WhsID={0} and  CorpID={1}", WhsID, corpId);

                            // This read happens before the transaction opens; the same query runs
                            // again inside the transaction to get the value actually used for the
                            // update.
                            Single SelectAmountOut = DbHelper.ExecuteScalar<Single>(Global.ConnStr, e);

                            // Only the extra quantity has to be in stock, since the stored amount
                            // was already taken out, e.g. stored 40 and new 55 needs 15 more.
                            Single AmountOut1 = AmountOut - SelectAmountOut;

                            //获取产品库存
                            e = string.Format("select StockNow,ItemName from [WhItem] where CorpId={0} and ItemID={1}", corpId, ItemID);
                            DataRow row = DbHelper.ExecuteDataRow(Global.ConnStr, e);
                            // Both columns pass through ToString before conversion, so StockNow
                            // must hold a value that Convert.ToSingle can parse.
                            Single StockNow = Convert.ToSingle(row["StockNow"].ToString());
                            String ItemName = Convert.ToString(row["ItemName"].ToString());
                            // With StockNow 10 and delta 15 the edit is refused; with delta -10 it
                            // always passes, because lowering an out entry gives stock back.
                            if (StockNow < AmountOut1)
                            {
                                rsp.message = "编辑失败，" + ItemName + "库存不足，根据公司要求，不能负库存出库！";
                                rsp.statusCode = "error";
                                return rsp;
                            }

                        }
                    }


                }


                // The checks above run outside the transaction, so stock may change between the
                // check and the updates below.
                FileHelper.WriteFile("进入编辑状态");
                // 出库单
                DateTime dateTime = DateTime.Now;
                // One timestamp is taken for the header and detail rows, while stock and plan
                // updates below take DateTime.Now each time.
                using (TransactionScope scope = new TransactionScope()) {
                SqlParameter[] eParams = new SqlParameter[]{
							new SqlParameter("@WhsID", WhsID),
                            new SqlParameter("@WhsDate", WhsDate.Date),
                            new SqlParameter("@WhsAbout", WhsAbout),
                            new SqlParameter("@DriverID", DriverID),
                            new SqlParameter("@DriverNum", DriverNum),
                            new SqlParameter("@UnitID", UnitID),
                            new SqlParameter("@HrID", HrID),
                            new SqlParameter("@iDateMod", dateTime),
                            new SqlParameter("@CorpID", corpId )
							};
                // Unlike the entry edit, this header update's SET list does not include iDateMod.
                string e1 = "update [WhWhs] set WhsDate=@WhsDate,WhsAbout=@WhsAbout,DriverID=@DriverID,DriverNum=@DriverNum,UnitID=@UnitID,HrID=@HrID where  CorpID=@CorpID and  WhsID=@WhsID ";
                Int32 res = DbHelper.ExecuteNonQuery(Global.ConnStr, e1, eParams);

                FileHelper.WriteFile("新增完成=" + res);
                // With 0 header rows matched, no detail, stock or plan row is changed.
                if (res >= 1)
                {




                    // 出库条目
                    e1 = string.Format("select AmountOut from [WhWhsDetail] where WhsID={0} and  CorpID={1}", WhsID, corpId);

                    // The stored quantity is read inside the transaction, just before the detail
                    // row is overwritten with the new amount.
                    Single SelectAmountOut = DbHelper.ExecuteScalar<Single>(Global.ConnStr, e1);

                    // e.g. stored 40 and new 55 gives 15; new 30 gives -10.
                    Single AmountOut1 = AmountOut - SelectAmountOut;

                    SqlParameter[] eWhsDetailParams = new SqlParameter[]{
							new SqlParameter("@WhsID", WhsID),
                            new SqlParameter("@AmountOut", AmountOut),
                            new SqlParameter("@iDateMod", dateTime),
                            new SqlParameter("@CorpID", corpId )
							};
                    e1 = "update [WhWhsDetail] set AmountOut=@AmountOut,iDateMod=@iDateMod where  WhsID=@WhsID and CorpID=@CorpID ";
                    // The detail row stores the absolute new out quantity.
                    DbHelper.ExecuteNonQuery(Global.ConnStr, e1, eWhsDetailParams);

                    SqlParameter[] eWhItemParams = new SqlParameter[]{
							new SqlParameter("@ItemID", ItemID),
                            new SqlParameter("@StockNow", AmountOut1),
                            new SqlParameter("@iDateMod", DateTime.Now),
                            new SqlParameter("@CorpID", corpId )
							};
                    FileHelper.WriteFile("更新产品库存");
                    //修改产品库存
                    e1 = "update [WhItem] set StockNow=StockNow-@StockNow,iDateMod=@iDateMod where ItemID=@ItemID and CorpID=@CorpID ";
                    // StockNow is reduced by the delta: 40 to 55 takes 15 more out, 40 to 30
                    // returns 10 to stock.
                    DbHelper.ExecuteNonQuery(Global.ConnStr, e1, eWhItemParams);

                    SqlParameter[] ePlanParams = new SqlParameter[]{
							new SqlParameter("@PlanID", PlanID),
                            new SqlParameter("@PlanOut", AmountOut1),
                            new SqlParameter("@iDateMod", DateTime.Now),
                            new SqlParameter("@CorpID", corpId )
							};

                    //修改生产计划
                    e1 = "update [PdPlan] set PlanOut=PlanOut+@PlanOut,iDateMod=@iDateMod where PlanID=@PlanID and CorpID=@CorpID ";
                    // PlanOut grows by the same delta, so the plan's issued quantity follows the
                    // edited record.
                    DbHelper.ExecuteNonQuery(Global.ConnStr, e1, ePlanParams);





                    // Success is reported only after all four updates ran without an exception.
                    rsp.message = "";
                    rsp.statusCode = "ok";
                }
                else
                {
                    rsp.message = "新增失败，没有找到对应数据";
                    rsp.statusCode = "error";
                }



                // Commits the header, detail, stock and plan updates together; an exception before
                // this point rolls them back.
                scope.Complete();
                }
            }
            catch (Exception ex)
            {

                // The full exception text is returned in the message.
                rsp.message = "新增异常 :  " + ex.ToString();
                rsp.statusCode = "error";
            }
            return rsp;
        }












        /// <summary>
        /// 编辑销售出库流水
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public EditResponse EditSellCk(String requestXml)
        {
            // Forwards the JSON data and company of the XML request to the two-argument overload.
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            String recordJson = request.data;
            int corpId = request.corpId;

            return EditSellCk(recordJson, corpId);
        }


        /// <summary>
        /// 编辑销售出库流水
        /// </summary>
        /// <param name="recordJson"></param>
        /// <param name="corpId"></param>
        /// <returns></returns>
        protected EditResponse EditSellCk(String recordJson, Int32 corpId)
        {
            // Sales out records hold one header and several item lines; the lines come as a JSON
            // array in SellMessage and LinkNum identifies the related sales document.
            EditResponse rsp = new EditResponse();

            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                DateTime WhsDate = Convert.ToDateTime(record["WhsDate"]);
                Int32 DriverID = Convert.ToInt32(record["DriverID"]);
                Int32 WhsID = Convert.ToInt32(record["WhsID"]);
                String LinkNum = Convert.ToString(record["LinkNum"]);
                String DriverNum = Convert.ToString(record["DriverNum"]);
                String SellMessage = Convert.ToString(record["SellMessage"]);
                String WhsAbout = Convert.ToString(record["WhsAbout"]);
                Boolean byteOverRun = false;

                if (DriverNum.Length > 30 || WhsAbout.Length > 200)
                {
                    byteOverRun = true;
                }

                if (byteOverRun)
                {

                    rsp.message = "字符超过限制！";
                    rsp.statusCode = "error";
                    return rsp;

                }

                // Uses the sales parameter WhWhsXsCkChk with the same rule as production: 0 stops
                // the edit, values above 2 enable the stock check.
                Int32 isNegativeStockRule = SysParameterChk.getSysParameterChk("WhWhsXsCkChk", corpId);
                if (isNegativeStockRule == 0)
                {
                    rsp.message = "编辑失败，没有找到对应状态数据";
                    rsp.statusCode = "error";
                    return rsp;
                }

                //启用校验
                if (isNegativeStockRule > 2)
                {
                    int isNegativeStock = SysParameterChk.getSysParameterChk("IsNegativeStock", corpId);
                    if (isNegativeStock == 0)
                    {
                        rsp.message = "编辑失败，没有找到允许负库存状态数据";
                        rsp.statusCode = "error";
                        return rsp;
                    }
                    //2 为不允许负库存
                    if (2 == isNegativeStock)
                    {
                        // SellMessage must be a JSON array; any other JSON makes this cast throw,
                        // which ends in the error response.
                        Newtonsoft.Json.Linq.JArray itemsJarr = (Newtonsoft.Json.Linq.JArray)Newtonsoft.Json.JsonConvert.DeserializeObject(SellMessage);
                        int ItemsCount = itemsJarr.Count;
                        for (int j = 0; j < ItemsCount; j++)
                        {


                            // Each array element must carry AmountOut, ItemID and WhsDetailID; a
                            // missing key gives null and ToString() then throws.
                            Single AmountOut = Convert.ToSingle(itemsJarr[j]["AmountOut"].ToString()); //出库数
                            if (0 != AmountOut)
                            {
                                Int32 ItemID = Convert.ToInt32(itemsJarr[j]["ItemID"].ToString()); //产品ID

                                // WhsDetailID is the warehouse detail row of this line; it is
                                // matched against the DetailID column of WhWhsDetail below.
                                Int32 WhsDetailID = Convert.ToInt32(itemsJarr[j]["WhsDetailID"].ToString()); //出库条目ID

                                // 出库条目
                                String e = string.Format("select AmountOut from [WhWhsDetail] where DetailID={0} and CorpID={1}", WhsDetailID, corpId);

                                // The stored amount of this one line gives the delta, e.g. stored
                                // 5 and new 8 means 3 more must be in stock.
                                Single SelectAmountOut = DbHelper.ExecuteScalar<Single>(Global.ConnStr, e);

                                Single AmountOut1 = AmountOut - SelectAmountOut;

                                //获取产品库存
                                e = string.Format("select StockNow,ItemName from [WhItem] where CorpId={0} and ItemID={1}", corpId, ItemID);
                                DataRow row = DbHelper.ExecuteDataRow(Global.ConnStr, e);
                                Single StockNow = Convert.ToSingle(row["StockNow"].ToString());
                                String ItemName = Convert.ToString(row["ItemName"].ToString());
                                // Each line is compared with stock as it stands in the database,
                                // not reduced by earlier lines; the first line that fails stops
                                // the whole edit before any write.
                                if (StockNow < AmountOut1)
                                {
                                    rsp.message = "编辑失败，" + ItemName + "库存不足，根据公司要求，不能负库存出库！";
                                    rsp.statusCode = "error";
                                    return rsp;
                                }

                            }


                        }




                    }


                }
                // The sales header update leaves UnitID and HrID unchanged and only sets date,
                // note, driver and timestamp.
                using (TransactionScope scope = new TransactionScope()) {
                SqlParameter[] xsIParams = new SqlParameter[]{
							new SqlParameter("@WhsID", WhsID),
                            new SqlParameter("@WhsDate", WhsDate.Date),
                            new SqlParameter("@WhsAbout", WhsAbout),
                            new SqlParameter("@DriverID", DriverID),
                            new SqlParameter("@DriverNum", DriverNum),
                            new SqlParameter("@iDateMod", DateTime.Now),
                            new SqlParameter("@CorpID", corpId )
							};
                string Esql = "update [WhWhs] set WhsDate=@WhsDate,WhsAbout=@WhsAbout,DriverID=@DriverID,DriverNum=@DriverNum,iDateMod=@iDateMod where WhsID=@WhsID and  CorpID=@CorpID";
                Int32 res = DbHelper.ExecuteNonQuery(Global.ConnStr, Esql, xsIParams);

                // When no header matched, the lines are not processed and this method sets no
                // message or status.
                if (res >= 1)
                {
                    // 出库单
                    FileHelper.WriteFile("edit SellMessage =" + SellMessage);

                    // The same SellMessage is parsed again; each line is processed and written
                    // inside the transaction.
                    Newtonsoft.Json.Linq.JArray array = (Newtonsoft.Json.Linq.JArray)Newtonsoft.Json.JsonConvert.DeserializeObject(SellMessage);
                    int Count = array.Count;
                    for (int k = 0; k < Count; k++)
                    {
                        Single AmountOut = Convert.ToSingle(array[k]["AmountOut"].ToString());//出库数


                        // DetailID points to the sales order detail row in SaOrderDetail, while
                        // WhsDetailID points to the warehouse detail row.
                        Int32 DetailID = Convert.ToInt32(array[k]["DetailID"].ToString()); //订单详细ID


                        Int32 WhsDetailId = Convert.ToInt32(array[k]["WhsDetailID"].ToString()); //出库条目ID

                        Int32 ItemID = Convert.ToInt32(array[k]["ItemID"].ToString()); //产品ID
                        // Reads the stored amount and price before the row is overwritten, so the
                        // delta uses the old quantity.
                        Esql = string.Format("select AmountOut,Price from [WhWhsDetail] where DetailID={0} and CorpID={1}", WhsDetailId, corpId);
                        DataRow row = DbHelper.ExecuteDataRow(Global.ConnStr, Esql);
                        Single Price = Convert.ToSingle(row["Price"].ToString());
                        Single SelectAmountOut = Convert.ToSingle(row["AmountOut"].ToString());
                        // e.g. stored 5 and new 8 gives a = 3; new 2 gives a = -3.
                        Single a = AmountOut - SelectAmountOut;

                        // CashOut is recomputed from the absolute new amount, e.g. price 2.5 and
                        // amount 4 give 10.
                        SqlParameter[] whWhsDetailParams = new SqlParameter[]{
							new SqlParameter("@DetailId", WhsDetailId),
                            new SqlParameter("@AmountOut", AmountOut),
                            new SqlParameter("@CashOut", Price * AmountOut),
                            new SqlParameter("@iDateMod", DateTime.Now),
                            new SqlParameter("@CorpID", corpId )
							};
                        Esql = "update [WhWhsDetail] set AmountOut=@AmountOut,CashOut=@CashOut,iDateMod=@iDateMod where DetailId=@DetailId and CorpID=@CorpID";
                        DbHelper.ExecuteNonQuery(Global.ConnStr, Esql, whWhsDetailParams);


                        SqlParameter[] whItemParams = new SqlParameter[]{
							new SqlParameter("@ItemID", ItemID),
                            new SqlParameter("@StockNow", a),
                            new SqlParameter("@iDateMod", DateTime.Now),
                            new SqlParameter("@CorpID", corpId )
							};
                        //修改产品库存
                        Esql = "update [WhItem] set StockNow=StockNow-@StockNow,iDateMod=@iDateMod where ItemID=@ItemID and CorpID=@CorpID ";
                        // Stock is reduced by the delta of this line only, so items that did not
                        // change move stock by 0.
                        DbHelper.ExecuteNonQuery(Global.ConnStr, Esql, whItemParams);


                        SqlParameter[] orderIParams = new SqlParameter[]{
							new SqlParameter("@DetailID", DetailID),
                            new SqlParameter("@WhsOut", a),
                            new SqlParameter("@iDateMod", DateTime.Now),
                            new SqlParameter("@CorpID", corpId )
							};

                        //修改订单状态
                        Esql = "update [SaOrderDetail] set WhsOut=WhsOut+@WhsOut,iDateMod=@iDateMod where DetailID=@DetailID and CorpID=@CorpID ";
                        // The order detail's WhsOut moves by the same delta, keeping issued
                        // quantity per order line in step with the warehouse.
                        DbHelper.ExecuteNonQuery(Global.ConnStr, Esql, orderIParams);
                        //查询订单明细单价
                        Esql = string.Format("select DetailPrice from [SaOrderDetail] where  DetailID={0} and CorpID={1}", DetailID, corpId);

                        // The delta times this order price goes with LinkNum to stateSaXS_WhsOut,
                        // e.g. a = 3 at price 2 passes 6, and a = -3 passes -6.
                        Single detaiPrice = DbHelper.ExecuteScalar<Single>(Global.ConnStr, Esql);
                        // 修改订单状态
                        stateSaXS_WhsOut(LinkNum, a * detaiPrice, corpId);


                        // Status is set inside the loop, so an empty SellMessage array leaves the
                        // response without a status assigned here.
                        rsp.message = "";
                        rsp.statusCode = "ok";
                    }
                }


                // Commits every line's updates together; an exception on any line skips this and
                // rolls back the lines already written.
                scope.Complete();
                }
            }
            catch (Exception ex)
            {

                rsp.message = "新增异常 :  " + ex.ToString();
                rsp.statusCode = "error";
            }
            return rsp;
        }














        /// <summary>
        /// 编辑销售入库流水
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public EditResponse EditSellRk(String requestXml)
        {
            // Forwards the JSON data and company of the XML request to the two-argument overload.
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            String recordJson = request.data;
            int corpId = request.corpId;

            return EditSellRk(recordJson, corpId);
        }


        /// <summary>
        /// 编辑销售入库流水
        /// </summary>
        /// <param name="recordJson"></param>
        /// <param name="corpId"></param>
        /// <returns></returns>
        protected EditResponse EditSellRk(String recordJson, Int32 corpId)
        {
            // Mirror image of the sales out edit: quantities enter stock, and no parameter-driven
            // stock check runs before writing.
            EditResponse rsp = new EditResponse();

            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                DateTime WhsDate = Convert.ToDateTime(record["WhsDate"]);
                Int32 DriverID = Convert.ToInt32(record["DriverID"]);
                Int32 WhsID = Convert.ToInt32(record["WhsID"]);
                String LinkNum = Convert.ToString(record["LinkNum"]);
                String DriverNum = Convert.ToString(record["DriverNum"]);
                String SellMessage = Convert.ToString(record["SellMessage"]);
                String WhsAbout = Convert.ToString(record["WhsAbout"]);
                Boolean byteOverRun = false;

                // Same limits as the other edits: 30 characters for DriverNum and 200 for
                // WhsAbout.
                if (DriverNum.Length > 30 || WhsAbout.Length > 200)
                {
                    byteOverRun = true;
                }

                if (byteOverRun)
                {

                    rsp.message = "字符超过限制！";
                    rsp.statusCode = "error";
                    return rsp;

                }


                FileHelper.WriteFile("进入编辑状态");

                using (TransactionScope scope = new TransactionScope()) {
                SqlParameter[] xsIParams = new SqlParameter[]{
							new SqlParameter("@WhsID", WhsID),
                            new SqlParameter("@WhsDate", WhsDate.Date),
                            new SqlParameter("@WhsAbout", WhsAbout),
                            new SqlParameter("@DriverID", DriverID),
                            new SqlParameter("@DriverNum", DriverNum),
                            new SqlParameter("@iDateMod", DateTime.Now),
                            new SqlParameter("@CorpID", corpId )
							};
                string e = "update [WhWhs] set WhsDate=@WhsDate,WhsAbout=@WhsAbout,DriverID=@DriverID,DriverNum=@DriverNum,iDateMod=@iDateMod where WhsID=@WhsID and CorpID=@CorpID";
                // res counts header rows matched by WhsID and CorpID; 0 skips all line processing.
                Int32 res = DbHelper.ExecuteNonQuery(Global.ConnStr, e, xsIParams);
                FileHelper.WriteFile("新增完成=" + res);
                if (res >= 1)
                {
                    // 入库单
                    FileHelper.WriteFile("edit SellMessage =" + SellMessage);

                    // Each element must carry AmountIn, DetailID, WhsDetailID and ItemID; a
                    // missing key throws and ends in the error response.
                    Newtonsoft.Json.Linq.JArray array = (Newtonsoft.Json.Linq.JArray)Newtonsoft.Json.JsonConvert.DeserializeObject(SellMessage);
                    int Count = array.Count;
                    for (int k = 0; k < Count; k++)
                    {
                        Single AmountIn = Convert.ToSingle(array[k]["AmountIn"].ToString());//入库数

                        Int32 DetailID = Convert.ToInt32(array[k]["DetailID"].ToString()); //订单详细ID

                        Int32 WhsDetailId = Convert.ToInt32(array[k]["WhsDetailID"].ToString()); //入库条目ID

                        Int32 ItemID = Convert.ToInt32(array[k]["ItemID"].ToString()); //产品ID
                        FileHelper.WriteFile("当前入库为=" + AmountIn);
                        // WhsDetailId is matched against the DetailID column of WhWhsDetail; the
                        // old AmountIn must be read before the update below.
                        e = string.Format("select AmountIn,Price from [WhWhsDetail] where DetailID={0} and CorpID={1}", WhsDetailId, corpId);
                        DataRow row = DbHelper.ExecuteDataRow(Global.ConnStr, e);
                        Single Price = Convert.ToSingle(row["Price"].ToString());
                        Single SelectAmountIn = Convert.ToSingle(row["AmountIn"].ToString());
                        // e.g. stored 6 and new 10 gives a = 4; new 4 gives a = -2.
                        Single a = AmountIn - SelectAmountIn;




                        // CashIn is recomputed from the absolute new amount, e.g. 10 at price 1.5
                        // gives 15.
                        SqlParameter[] whWhsDetailParams = new SqlParameter[]{
							new SqlParameter("@DetailID", WhsDetailId),
                            new SqlParameter("@AmountIn", AmountIn),
                            new SqlParameter("@CashIn", AmountIn * Price),
                            new SqlParameter("@iDateMod", DateTime.Now),
                            new SqlParameter("@CorpID", corpId )
							};
                        e = "update [WhWhsDetail] set AmountIn=@AmountIn,CashIn=@CashIn,iDateMod=@iDateMod where DetailID=@DetailID and CorpID=@CorpID";
                        DbHelper.ExecuteNonQuery(Global.ConnStr, e, whWhsDetailParams);



                        SqlParameter[] whItemParams = new SqlParameter[]{
							new SqlParameter("@ItemID", ItemID),
                            new SqlParameter("@StockNow", a),
                            new SqlParameter("@iDateMod", DateTime.Now),
                            new SqlParameter("@CorpID", corpId )
							};
                        //修改产品库存
                        e = "update [WhItem] set StockNow=StockNow+@StockNow,iDateMod=@iDateMod where ItemID=@ItemID and CorpID=@CorpID ";
                        // Stock grows by the delta, so a negative delta lowers stock and no check
                        // keeps it from going below zero.
                        DbHelper.ExecuteNonQuery(Global.ConnStr, e, whItemParams);



                        SqlParameter[] orderIParams = new SqlParameter[]{
							new SqlParameter("@DetailID", DetailID),
                            new SqlParameter("@WhsIn", a),
                            new SqlParameter("@iDateMod", DateTime.Now),
                            new SqlParameter("@CorpID", corpId )
							};

                        //修改订单状态
                        e = "update [SaOrderDetail] set WhsIn=WhsIn+@WhsIn,iDateMod=@iDateMod where DetailID=@DetailID and CorpID=@CorpID ";
                        // The order detail's WhsIn moves by the same delta.
                        DbHelper.ExecuteNonQuery(Global.ConnStr, e, orderIParams);


                        //查询订单明细单价
                        e = string.Format("select DetailPrice from [SaOrderDetail] where  DetailID={0} and CorpID={1}", DetailID, corpId);

                        // The delta times this order price goes with LinkNum to stateSaXT_WhsIn,
                        // e.g. a = 4 at price 3 passes 12.
                        Single detaiPrice = DbHelper.ExecuteScalar<Single>(Global.ConnStr, e);


                        // 修改订单状态
                        stateSaXT_WhsIn(LinkNum, a * detaiPrice, corpId);



                        // Set on every line; with an empty array no status is assigned here.
                        rsp.message = "";
                        rsp.statusCode = "ok";
                    }
                }


                // Commits the header and every line together.
                scope.Complete();
                }
            }
            catch (Exception ex)
            {

                rsp.message = "新增异常 :  " + ex.ToString();
                rsp.statusCode = "error";
            }
            return rsp;
        }








        /// <summary>
        /// 编辑采购出库流水
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public EditResponse EditBuyCk(String requestXml)
        {
            // Forwards the JSON data and company of the XML request to the two-argument EditBuyCk
            // overload.
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            String recordJson = request.data;
            int corpId = request.corpId;

            return EditBuyCk(recordJson, corpId);
        }
    }
}
