/*
 * Edits existing warehouse documents for one company: purchase outbound and inbound, material
 * outbound and inbound, plus an entry point for lading outbound. Each public method deserializes
 * an XML EditRequest and passes its data JSON and corpId to the protected overload of the same
 * name. Each protected overload reads the header fields from the JSON and checks two text lengths.
 * The outbound edits can also refuse a change that stock cannot cover. Inside a TransactionScope
 * it then rewrites the WhWhs header and, for each line in the JSON array, sets the WhWhsDetail row
 * to the new amount. The difference between the new amount and the stored amount is applied to
 * WhItem.StockNow and to the linked purchase order or production BOM row, so every stored amount
 * must be read before it is overwritten.
 */
using prileVex.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;
using System.Web;
using Newtonsoft.Json;                     //需要载入JSON.NET类库，为专门用于处理JSON的类库
using Newtonsoft.Json.Linq;

namespace prileVex.Wh {
    abstract partial class Whs : BaseService {

        /// <summary>
        /// Purchase outbound edit. It rejects overlong text, optionally blocks edits that stock
        /// cannot cover, then rewrites the header and every line in one transaction scope. Stock,
        /// the purchase order line and the linked record each move by the line's change, not by its
        /// full amount.
        /// </summary>
        protected EditResponse EditBuyCk(string recordJson, int corpId) {
            // On the early validation paths this object is returned carrying only the message and
            // statusCode set there.
            EditResponse response = new EditResponse();
            // Parsing sits before the try block, so malformed JSON here reaches the caller as an
            // exception instead of becoming an error response.
            Dictionary<string, object> recordDict = ParshHelper.JObjectToDictionaty(recordJson);
            try {
                // Each indexer lookup throws if its key is absent. That exception is caught below
                // and reported as an error response, so every listed key must be sent even when
                // its value is unchanged.
                DateTime WhsDate = Convert.ToDateTime(recordDict["WhsDate"]);
                int DriverID = Convert.ToInt32(recordDict["DriverID"]);
                int WhsID = Convert.ToInt32(recordDict["WhsID"]);
                string LinkNum = Convert.ToString(recordDict["LinkNum"]);
                string DriverNum = Convert.ToString(recordDict["DriverNum"]);
                string BuyMessage = Convert.ToString(recordDict["BuyMessage"]);
                string WhsAbout = Convert.ToString(recordDict["WhsAbout"]);
                bool IsError = false;
                // Lengths are counted in .NET string characters: a 31-character DriverNum or a
                // 201-character WhsAbout rejects the whole edit before any database work.
                // Convert.ToString turns a null object into an empty string, so a null value
                // passes.
                if (DriverNum.Length > 30 || WhsAbout.Length > 200) {
                    IsError = true;
                }
                if (IsError) {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }
                // 是否库存重算状态
                int WhWhsCtCkChk = SysParameterChk.getSysParameterChk("WhWhsCtCkChk", corpId);
                // A result of 0 from the parameter lookup is treated as the setting not being
                // found, and the edit stops. The values 1 and 2 skip the stock check entirely, and
                // only values above 2 go on to it.
                if (WhWhsCtCkChk == 0) {
                    response.message = "编辑失败，没有找到对应状态数据";
                    response.statusCode = "error";
                    return response;
                }
                //如果状态保存拦截， 首先检查标志位。
                if (WhWhsCtCkChk > 2) {
                    //查看公司是否允许负出货。
                    int IsNegativeStock = SysParameterChk.getSysParameterChk("IsNegativeStock", corpId);
                    // The same zero-means-missing rule applies to IsNegativeStock. Only the value
                    // 2 runs the per-line stock check; any other non-zero value lets the edit go
                    // ahead without it.
                    if (IsNegativeStock == 0) {
                        response.message = "编辑失败，没有找到允许负库存状态数据!";
                        response.statusCode = "error";
                        return response;
                    }
                    //如果允许负出货部分的判断为假，就需要判断此次出货货品是否负出货。
                    if (2 == IsNegativeStock) {
                        //此判断中参考到检查 商品库存的逻辑
                        //首先将列表转化为json数组
                        JArray jitemArray = (JArray)JsonConvert.DeserializeObject(BuyMessage);
                        //直接循环判断对应的货品的出库情况
                        for (int i = 0; i < jitemArray.Count; i++) {
                            //获取出货数量
                            Single AmountOut = Convert.ToSingle(((JValue)jitemArray[i]["AmountOut"]).ToString());
                            //不为零则进行判断
                            if (AmountOut != 0) {
                                //商品编号
                                int ItemID = Convert.ToInt32(((JValue)jitemArray[i]["ItemID"]).ToString());
                                //出库为变量
                                int WhsDetailID = Convert.ToInt32(((JValue)jitemArray[i]["WhsDetailID"]).ToString());
                                //查询出库记录的编号
                                string getAmountOutSql = string.Format("select AmountOut from [WhWhsDetail] where DetailID={0} and CorpID={1}", WhsDetailID, corpId);
                                // 获取原始出货数量
                                Single tOriginAmountOut = DbHelper.ExecuteScalar<Single>(Global.ConnStr, getAmountOutSql);
                                // 真实修改的数量
                                Single RealAmountOut = AmountOut - tOriginAmountOut;
                                //获取当前商品的库存
                                string getStockNowSql = string.Format("select StockNow,ItemName from [WhItem] where CorpId={0} and ItemID={1}", corpId, ItemID);
                                //根据产品编号跟公司编号判断库存
                                DataRow itemRow = DbHelper.ExecuteDataRow(Global.ConnStr, getStockNowSql);
                                //获取当前库存
                                Single tStockNow = Convert.ToSingle(itemRow["StockNow"].ToString());
                                //获取当前商品名称
                                string tItemName = Convert.ToString(itemRow["ItemName"].ToString());
                                //判断此时库存
                                if (tStockNow < RealAmountOut) {
                                    // The check compares current stock with the change, not the
                                    // new total. Stored AmountOut 10 and new 14 give RealAmountOut
                                    // 4, so stock 3 fails and stock 4 passes; lowering a line
                                    // gives a negative change, which always passes. Lines with
                                    // AmountOut 0 are not checked. These reads happen before the
                                    // transaction, and each line is compared with the same
                                    // unchanged stock figure. The first failing line returns and
                                    // nothing is written.
                                    response.message = "编辑失败，" + tItemName + "库存不足，根据公司要求，不能负库存出库！";
                                    response.statusCode = "error";
                                    return response;
                                };

                            }
                        }
                    }
                }


                // Everything inside runs in an ambient transaction. If an exception leaves this
                // block before Complete, the scope is disposed uncommitted and the work on
                // connections enlisted in it is rolled back.
                using (TransactionScope scope = new TransactionScope()) {
                //更新基本信息
                SqlParameter[] parms1 =  {
                                    new SqlParameter("@WhsDate",WhsDate.Date),
                                    new SqlParameter("@WhsAbout",WhsAbout),
                                    new SqlParameter("@DriverID",DriverID),
                                    new SqlParameter("@DriverNum",DriverNum),
                                    new SqlParameter("@iDateMod",DateTime.Now),
                                    new SqlParameter("@WhsID",WhsID),
                                    new SqlParameter("@CorpID",corpId)
                                };
                //更新主表sql
                string Rsql = "update [WhWhs] set WhsDate=@WhsDate,WhsAbout=@WhsAbout,DriverID=@DriverID,DriverNum=@DriverNum,iDateMod=@iDateMod where  WhsID=@WhsID and CorpID=@CorpID";//条件
                // The header update matches on both WhsID and corpId, so a document belonging to
                // another company matches zero rows.
                int execRet1 = DbHelper.ExecuteNonQuery(Global.ConnStr, Rsql, parms1);
                // The affected-row count is logged to file before it decides whether the lines are
                // processed.
                FileHelper.WriteFile("新增完成=" + execRet1);
                // When no header row matched, no line is touched and the response keeps the
                // message and statusCode it was constructed with, yet the scope below is still
                // completed.
                if (execRet1 >= 1) {
                    // The raw line JSON is logged before parsing, so a failing payload can be seen
                    // in the log even if the JArray cast throws.
                    FileHelper.WriteFile("新增BuyMessage =" + BuyMessage);
                    //首先将列表转化为json数组
                    JArray jitemArray = (JArray)JsonConvert.DeserializeObject(BuyMessage);
                    //直接循环新增就OK
                    for (int i = 0; i < jitemArray.Count; i++) {
                        //出库数量
                        Single AmountOut1 = Convert.ToSingle(((JValue)jitemArray[i]["AmountOut"]).ToString());
                        //商品编号
                        int ItemID = Convert.ToInt32(((JValue)jitemArray[i]["ItemID"]).ToString());
                        //出库明细编号
                        int WhsDetailID = Convert.ToInt32(((JValue)jitemArray[i]["WhsDetailID"]).ToString());
                        //采购明细编号
                        int DetailID = Convert.ToInt32(((JValue)jitemArray[i]["DetailID"]).ToString());

                        //出库仓库明细
                        //Price过来计算出库金额
                        //查询ampountOut
                        Rsql = string.Format("select AmountOut,Price from [WhWhsDetail] where DetailID={0} and CorpID={1}", WhsDetailID, corpId);
                        //获得当前单据最新的AmountOut
                        DataRow AmountOutRow = DbHelper.ExecuteDataRow(Global.ConnStr, Rsql);
                        // The stored row is read before the update below overwrites it. The order
                        // matters because the stock and purchase order deltas come from the stored
                        // AmountOut, and reading after the update would make every delta zero.
                        // Price comes from this stored row, not from the request.
                        Single WhsDetailPrice = Convert.ToSingle(AmountOutRow["Price"].ToString());
                        //最近一次的出库数量
                        Single tAmountOut = Convert.ToSingle(AmountOutRow["AmountOut"].ToString());
                        // 真实修改的出库项目差
                        Single RealAmountOut = AmountOut1 - tAmountOut;
                        // CashOut is recomputed from the full new amount, not from the delta: new
                        // AmountOut 14 at a stored Price of 2.5 gives CashOut 35.
                        SqlParameter[] whsDetailParms =  {
                                    new SqlParameter("@DetailID",WhsDetailID),
                                    new SqlParameter("@AmountOut",AmountOut1),
                                    new SqlParameter("@CashOut",AmountOut1*WhsDetailPrice),
                                    new SqlParameter("@iDateMod",DateTime.Now),
                                    new SqlParameter("@CorpID",corpId)
                                };
                        //更新出库明细
                        //更新仓库主明细表sql
                        Rsql = "update [WhWhsDetail]  set AmountOut=@AmountOut,CashOut=@CashOut,iDateMod=@iDateMod where DetailID=@DetailID and CorpID=@CorpID";//条件
                        // The detail row is set to the absolute new amount. If the same edit is
                        // sent again after it succeeded, the stored amount already equals the new
                        // one, so the relative updates that follow apply a change of zero.
                        int execRet3 = DbHelper.ExecuteNonQuery(Global.ConnStr, Rsql, whsDetailParms);

                        //更新存货记录
                        SqlParameter[] itemparms =  {
                                    new SqlParameter("@ItemID",ItemID),
                                    new SqlParameter("@StockNow",RealAmountOut),
                                    new SqlParameter("@iDateMod",DateTime.Now),
                                    new SqlParameter("@CorpID",corpId)
                                };
                        //更新存货表sql
                        Rsql = "update [WhItem] set StockNow=StockNow-@StockNow,iDateMod=@iDateMod where ItemID=@ItemID and CorpID=@CorpID ";//条件
                        // Stock is reduced by the delta. Continuing the example, RealAmountOut 4
                        // takes StockNow from 20 to 16, while lowering the line from 14 to 10
                        // gives -4 and adds 4 back.
                        int execRet4 = DbHelper.ExecuteNonQuery(Global.ConnStr, Rsql, itemparms);

                        // 出库记录到采购订单
                        SqlParameter[] buyDetailParms =  {
                                    new SqlParameter("@DetailID",DetailID),
                                    new SqlParameter("@WhsOut",RealAmountOut),
                                    new SqlParameter("@iDateMod",DateTime.Now),
                                    new SqlParameter("@CorpID",corpId)
                                };
                        // WhsOut on the linked purchase order line moves by the same delta, so
                        // across repeated edits it stays equal to the sum of what the detail row
                        // gained; a negative delta lowers it.
                        Rsql = "update [PuOrderDetail] set WhsOut=WhsOut+@WhsOut,iDateMod=@iDateMod where DetailID=@DetailID and CorpID=@CorpID ";//条件
                        // The purchase order line is found by the DetailID sent in the JSON line,
                        // which is a different key from WhsDetailID, used for the warehouse detail
                        // row.
                        int execRet2 = DbHelper.ExecuteNonQuery(Global.ConnStr, Rsql, buyDetailParms);

                        //取出关联采购订单的单价
                        Rsql = string.Format("select DetailPrice from [PuOrderDetail] where  DetailID={0} and CorpID={1}", DetailID, corpId);
                        // The change passed on is valued at the purchase order's DetailPrice, not
                        // at the warehouse Price: a delta of 4 at DetailPrice 3 sends 12 to
                        // statePuCT_WhsOut along with the header's LinkNum.
                        Single DetailPrice = DbHelper.ExecuteScalar<Single>(Global.ConnStr, Rsql);
                        //调拨出库明细记录
                        statePuCT_WhsOut(LinkNum, RealAmountOut * DetailPrice, corpId);
                        // Status is set inside the loop, so an empty line array leaves no ok
                        // status even though the header was updated and the scope completes.
                        response.message = "";
                        response.statusCode = "ok";
                    }
                }
                // This is reached only when no exception occurred. The validation returns above
                // happen before the scope exists, so they write nothing.
                scope.Complete();
                }
            } catch (Exception e) {
                // The message returns the full exception text, stack trace included. Any exception
                // raised after the scope opened has already disposed it without Complete.
                response.message = "新增异常 :  " + e.ToString();
                response.statusCode = "error";
            }

            // This is reached both after success and after a caught exception; validation failures
            // have already returned.
            return response;
        }

        /// <summary>
        /// 物料直接入库编辑
        /// </summary>
        public EditResponse EditBuyRk(string requestXml) {
            EditResponse response = new EditResponse();
            // The XML request carries the record JSON in data and the company in corpId. Both are
            // handed to the protected overload, which does all validation and writing.
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            //获取产品单据XML里的值
            string recordJson = request.data;
            // 将数据解析成键值对方便获取值
            int corpId = request.corpId;
            return EditBuyRk(recordJson, corpId);
        }

        /// <summary>
        /// Purchase inbound edit. It works like the outbound edit with the same header fields and
        /// length limits. There is no parameter or stock check, each line's change is added to
        /// stock instead of subtracted, and the change is recorded in WhsIn on the purchase order
        /// line.
        /// </summary>
        protected EditResponse EditBuyRk(string recordJson, int corpId) {
            EditResponse response = new EditResponse();
            Dictionary<string, object> recordDict = ParshHelper.JObjectToDictionaty(recordJson);
            try {
                DateTime WhsDate = Convert.ToDateTime(recordDict["WhsDate"]);
                int DriverID = Convert.ToInt32(recordDict["DriverID"]);
                int WhsID = Convert.ToInt32(recordDict["WhsID"]);
                string LinkNum = Convert.ToString(recordDict["LinkNum"]);
                string DriverNum = Convert.ToString(recordDict["DriverNum"]);
                string BuyMessage = Convert.ToString(recordDict["BuyMessage"]);
                string WhsAbout = Convert.ToString(recordDict["WhsAbout"]);
                // The log line marks that all seven header keys were read; a missing key throws
                // before this point and is caught as an error.
                FileHelper.WriteFile("获得数据结束........ ");
                bool IsError = false;
                // Same limits as the outbound edit: more than 30 characters of DriverNum or 200 of
                // WhsAbout stops the edit before the transaction opens.
                if (DriverNum.Length > 30 || WhsAbout.Length > 200) {
                    IsError = true;
                }
                if (IsError) {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }
                // No system-parameter lookup precedes the scope here, so an inbound edit is never
                // refused for stock reasons.
                using (TransactionScope scope = new TransactionScope()) {
                //更新基本信息
                SqlParameter[] parms1 =  {
                                    new SqlParameter("@WhsDate",WhsDate.Date),
                                    new SqlParameter("@WhsAbout",WhsAbout),
                                    new SqlParameter("@DriverID",DriverID),
                                    new SqlParameter("@DriverNum",DriverNum),
                                    new SqlParameter("@iDateMod",DateTime.Now),
                                    new SqlParameter("@WhsID",WhsID),
                                    new SqlParameter("@CorpID",corpId)
                                };
                //更新主表sql
                string Rsql = "update [WhWhs] set WhsDate=@WhsDate,WhsAbout=@WhsAbout,DriverID=@DriverID,DriverNum=@DriverNum,iDateMod=@iDateMod where  WhsID=@WhsID and CorpID=@CorpID";//条件
                // The header update matches on WhsID and corpId together, the same as for outbound
                // documents.
                int execRet1 = DbHelper.ExecuteNonQuery(Global.ConnStr, Rsql, parms1);
                FileHelper.WriteFile("新增完成=" + execRet1);
                // Zero matched header rows skip every line but still reach Complete, leaving
                // statusCode as constructed.
                if (execRet1 >= 1) {
                    FileHelper.WriteFile("新增BuyMessage =" + BuyMessage);
                    //首先将列表转化为json数组
                    JArray jitemArray = (JArray)JsonConvert.DeserializeObject(BuyMessage);
                    //直接循环新增就OK
                    for (int i = 0; i < jitemArray.Count; i++) {
                        //入库数量
                        Single AmountIn1 = Convert.ToSingle(((JValue)jitemArray[i]["AmountIn"]).ToString());
                        //商品编号
                        int ItemID = Convert.ToInt32(((JValue)jitemArray[i]["ItemID"]).ToString());
                        //入库明细编号
                        int WhsDetailID = Convert.ToInt32(((JValue)jitemArray[i]["WhsDetailID"]).ToString());
                        //采购明细编号
                        int DetailID = Convert.ToInt32(((JValue)jitemArray[i]["DetailID"]).ToString());
                        // Each requested AmountIn is logged before its stored value is read.
                        FileHelper.WriteFile("当前入库为=" + AmountIn1);

                        //入仓仓库明细
                        //Price过来计算入仓金额
                        //查询ampountIn
                        Rsql = string.Format("select AmountIn,Price from [WhWhsDetail] where DetailID={0} and CorpID={1}", WhsDetailID, corpId);
                        //获得当前单据最新的AmountIn
                        DataRow AmountInRow = DbHelper.ExecuteDataRow(Global.ConnStr, Rsql);

                        // The stored AmountIn and Price are read before the update two steps below
                        // replaces AmountIn, because the delta depends on the old value still
                        // being in the row.
                        Single WhsDetailPrice = Convert.ToSingle(AmountInRow["Price"].ToString());
                        //最近一次的入库数量
                        Single tAmountIn = Convert.ToSingle(AmountInRow["AmountIn"].ToString());
                        // 真实修改的入库项目差
                        Single RealAmountIn = AmountIn1 - tAmountIn;

                        // CashIn uses the full new amount times the stored Price: AmountIn 8 at
                        // Price 1.5 stores 12.
                        SqlParameter[] whsDetailParms =  {
                                    new SqlParameter("@DetailID",WhsDetailID),
                                    new SqlParameter("@AmountIn",AmountIn1),
                                    new SqlParameter("@CashIn",AmountIn1*WhsDetailPrice),
                                    new SqlParameter("@iDateMod",DateTime.Now),
                                    new SqlParameter("@CorpID",corpId)
                                };
                        //更新仓库主明细表sql
                        Rsql = "update [WhWhsDetail] set AmountIn=@AmountIn,CashIn=@CashIn,iDateMod=@iDateMod where  DetailID=@DetailID and CorpID=@CorpID";//条件
                        // The warehouse detail row is keyed by WhsDetailID and corpId and takes
                        // the absolute new AmountIn.
                        int execRet3 = DbHelper.ExecuteNonQuery(Global.ConnStr, Rsql, whsDetailParms);

                        //更新存货记录
                        SqlParameter[] itemparms =  {
                                    new SqlParameter("@ItemID",ItemID),
                                    new SqlParameter("@StockNow",RealAmountIn),
                                    new SqlParameter("@iDateMod",DateTime.Now),
                                    new SqlParameter("@CorpID",corpId)
                                };
                        //更新存货表sql
                        Rsql = "update [WhItem] set StockNow=StockNow+@StockNow,iDateMod=@iDateMod where ItemID=@ItemID and CorpID=@CorpID ";//条件
                        // Stock rises by the delta. Stored AmountIn 5 edited to 8 adds 3, while
                        // editing it to 2 gives -3 and lowers StockNow by 3.
                        int execRet4 = DbHelper.ExecuteNonQuery(Global.ConnStr, Rsql, itemparms);

                        // 入库记录到采购订单
                        SqlParameter[] buyDetailParms =  {
                                    new SqlParameter("@DetailID",DetailID),
                                    new SqlParameter("@WhsIn",RealAmountIn),
                                    new SqlParameter("@iDateMod",DateTime.Now),
                                    new SqlParameter("@CorpID",corpId)
                                };
                        // WhsIn on the purchase order line, found by the line's DetailID, moves by
                        // the same delta as stock.
                        Rsql = "update [PuOrderDetail] set WhsIn=WhsIn+@WhsIn,iDateMod=@iDateMod where DetailID=@DetailID and CorpID=@CorpID ";//条件
                        int execRet2 = DbHelper.ExecuteNonQuery(Global.ConnStr, Rsql, buyDetailParms);

                        //取出关联采购订单的单价
                        Rsql = string.Format("select DetailPrice from [PuOrderDetail] where  DetailID={0} and CorpID={1}", DetailID, corpId);
                        Single DetailPrice = DbHelper.ExecuteScalar<Single>(Global.ConnStr, Rsql);
                        // The change is valued at the purchase order's DetailPrice before being
                        // passed with LinkNum: a delta of 3 at 4.0 sends 12.
                        statePuCG_WhsIn(LinkNum, RealAmountIn * DetailPrice, corpId);
                        response.message = "";
                        // The ok status is written per line, so it appears only if at least one
                        // line was processed.
                        response.statusCode = "ok";
                    }
                }
                // The scope commits only when every statement above finished without throwing.
                scope.Complete();
                }
            } catch (Exception e) {
                // Exceptions from parsing a line, the JArray cast or any query end up here as an
                // error response carrying the full exception text.
                response.message = "新增异常 :  " + e.ToString();
                response.statusCode = "error";
            }

            return response;
        }


        #region 物料入库
        /// <summary>
        /// 物料入库
        /// </summary>
        public EditResponse EditMaterialRk(string requestXml) {
            EditResponse response = new EditResponse();
            // This unpacks the XML request and forwards its data JSON and corpId to the protected
            // material inbound overload.
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            //获取产品单据XML里的值
            string recordJson = request.data;
            // 将数据解析成键值对方便获取值
            int corpId = request.corpId;
            return EditMaterialRk(recordJson, corpId);
        }
        /// <summary>
        /// 物料入库
        /// </summary>
        protected EditResponse EditMaterialRk(string recordJson, int corpId) {
            // Material inbound edit against production BOM rows. The header also carries UnitID
            // and HrID, and lines come from BomMessage instead of BuyMessage. Each line's change
            // goes to stock and to BomIn on PdPlanBom; no purchase order or linked-record call is
            // involved.
            EditResponse response = new EditResponse();
            Dictionary<string, object> recordDict = ParshHelper.JObjectToDictionaty(recordJson);

            try {
                DateTime WhsDate = Convert.ToDateTime(recordDict["WhsDate"]);
                // HrID and UnitID are read here in addition to the purchase fields, and all of
                // them are required keys.
                int HrID = Convert.ToInt32(recordDict["HrID"]);
                int UnitID = Convert.ToInt32(recordDict["UnitID"]);
                int WhsID = Convert.ToInt32(recordDict["WhsID"]);
                int DriverID = Convert.ToInt32(recordDict["DriverID"]);
                string DriverNum = Convert.ToString(recordDict["DriverNum"]);
                string BomMessage = Convert.ToString(recordDict["BomMessage"]);
                string WhsAbout = Convert.ToString(recordDict["WhsAbout"]);
                bool IsError = false;
                // The same 30 and 200 character limits apply to DriverNum and WhsAbout.
                if (DriverNum.Length > 30 || WhsAbout.Length > 200) {
                    IsError = true;
                }
                if (IsError) {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }
                
                // Logged once validation has passed, just before the transaction opens.
                FileHelper.WriteFile("进入新增状态");
                // Like the purchase inbound edit, there is no system-parameter or stock check
                // before writing.
                using (TransactionScope scope = new TransactionScope()) {

                //更新基本信息
                SqlParameter[] parms1 =  {
                                    new SqlParameter("@WhsDate",WhsDate.Date),
                                    new SqlParameter("@WhsAbout",WhsAbout),
                                    new SqlParameter("@DriverID",DriverID),
                                    new SqlParameter("@DriverNum",DriverNum),
                                    new SqlParameter("@UnitID",UnitID),
                                    new SqlParameter("@HrID",HrID),
                                    new SqlParameter("@iDateMod",DateTime.Now),
                                    new SqlParameter("@WhsID",WhsID),
                                    new SqlParameter("@CorpID",corpId)
                                };
                //更新主表sql
                string Rsql = "update [WhWhs] set WhsDate=@WhsDate,WhsAbout=@WhsAbout,DriverID=@DriverID,DriverNum=@DriverNum,UnitID=@UnitID,HrID=@HrID,iDateMod=@iDateMod where WhsID=@WhsID and CorpID=@CorpID ";//条件
                // Besides the purchase header fields, this update also rewrites UnitID and HrID on
                // the document.
                int execRet1 = DbHelper.ExecuteNonQuery(Global.ConnStr, Rsql, parms1);
                FileHelper.WriteFile("新增完成=" + execRet1);
                // With zero matched header rows no BOM line is processed, but the scope is still
                // completed.
                if (execRet1 >= 1) {
                    // The raw BOM JSON is logged before it is parsed as an array.
                    FileHelper.WriteFile("新增BOM =" + BomMessage);
                    //首先将列表转化为json数组
                    JArray jitemArray = (JArray)JsonConvert.DeserializeObject(BomMessage);
                    //直接循环新增就OK
                    for (int i = 0; i < jitemArray.Count; i++) {
                        //商品编号
                        int ItemID = Convert.ToInt32(((JValue)jitemArray[i]["ItemID"]).ToString());
                        //入库数量
                        Single AmountIn1 = Convert.ToSingle(((JValue)jitemArray[i]["AmountIn"]).ToString());
                        //BOM明细ID
                        int BomDetailID = Convert.ToInt32(((JValue)jitemArray[i]["BomDetailID"]).ToString());
                        //入库明细编号
                        int WhsDetailID = Convert.ToInt32(((JValue)jitemArray[i]["WhsDetailID"]).ToString());


                        //入仓仓库明细
                        //查询ampountIn
                        Rsql = string.Format("select AmountIn from [WhWhsDetail] where DetailID={0} and CorpID={1}", WhsDetailID, corpId);
                        //获得当前单据最新的AmountIn
                        Single tAmountIn = DbHelper.ExecuteScalar<Single>(Global.ConnStr, Rsql);
                        // 真实修改的入库项目差
                        Single RealAmountIn = AmountIn1 - tAmountIn;

                        // The stored AmountIn was fetched with ExecuteScalar just above to form
                        // the delta. Unlike the purchase edits, no Price is read and no CashIn is
                        // written, so the stored cash figure stays as it was.
                        SqlParameter[] whsDetailParms =  {
                                    new SqlParameter("@DetailID",WhsDetailID),
                                    new SqlParameter("@AmountIn",AmountIn1),
                                    new SqlParameter("@iDateMod",DateTime.Now),
                                    new SqlParameter("@CorpID",corpId)
                                };
                        //更新仓库主明细表sql
                        Rsql = "update [WhWhsDetail] set AmountIn=@AmountIn,iDateMod=@iDateMod where DetailID=@DetailID and CorpID=@CorpID  ";//条件
                        // The detail row takes the absolute new AmountIn, so a repeated identical
                        // edit produces a zero delta for the two relative updates below.
                        int execRet3 = DbHelper.ExecuteNonQuery(Global.ConnStr, Rsql, whsDetailParms);

                        //更新存货记录
                        SqlParameter[] itemparms =  {
                                    new SqlParameter("@ItemID",ItemID),
                                    new SqlParameter("@StockNow",RealAmountIn),
                                    new SqlParameter("@iDateMod",DateTime.Now),
                                    new SqlParameter("@CorpID",corpId)
                                };
                        FileHelper.WriteFile("更新产品库存");
                        //更新存货表sql
                        Rsql = "update [WhItem] set StockNow=StockNow+@StockNow,iDateMod=@iDateMod where ItemID=@ItemID and CorpID=@CorpID ";//条件
                        // Stock rises by the delta; stored 6 edited to 10 adds 4.
                        int execRet4 = DbHelper.ExecuteNonQuery(Global.ConnStr, Rsql, itemparms);

                        //生产数据表Detail修改
                        SqlParameter[] pdplanbomparms =  {
                                    new SqlParameter("@DetailID",BomDetailID),
                                    new SqlParameter("@BomIn",RealAmountIn),
                                    new SqlParameter("@iDateMod",DateTime.Now),
                                    new SqlParameter("@CorpID",corpId)
                                };
                        //更新生产订单sql
                        Rsql = "update [PdPlanBom] set BomIn=BomIn+@BomIn,iDateMod=@iDateMod where DetailID=@DetailID and CorpID=@CorpID ";//条件
                        // BomIn is adjusted on the PdPlanBom row identified by the line's
                        // BomDetailID, not by WhsDetailID.
                        int execRet5 = DbHelper.ExecuteNonQuery(Global.ConnStr, Rsql, pdplanbomparms);

                        // The status becomes ok only once at least one line has been processed.
                        response.message = "";
                        response.statusCode = "ok";
                    }
                }
                // The scope commits the header and all BOM lines together, or none of them if an
                // exception occurred earlier.
                scope.Complete();
                }
            } catch (Exception e) {
                response.message = "新增异常 :  " + e.ToString();
                response.statusCode = "error";
            }

            return response;
        }

        /// <summary>
        /// 物料出库
        /// </summary>
        public EditResponse EditMaterialCk(string requestXml) {
            EditResponse response = new EditResponse();
            // This unpacks the XML request and forwards its data JSON and corpId to the protected
            // material outbound overload.
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            //获取产品单据XML里的值
            string recordJson = request.data;
            // 将数据解析成键值对方便获取值
            int corpId = request.corpId;
            return EditMaterialCk(recordJson, corpId);
        }

        /// <summary>
        /// 物料出库
        /// </summary>
        protected EditResponse EditMaterialCk(string recordJson, int corpId) {
            // Material outbound edit. It mirrors the material inbound edit but subtracts each
            // line's change from stock and adds it to BomOut. Before writing, it runs the same
            // optional stock check as the purchase outbound edit, using its own system parameter.
            EditResponse response = new EditResponse();
            Dictionary<string, object> recordDict = ParshHelper.JObjectToDictionaty(recordJson);
            try {
                DateTime WhsDate = Convert.ToDateTime(recordDict["WhsDate"]);
                int HrID = Convert.ToInt32(recordDict["HrID"]);
                int UnitID = Convert.ToInt32(recordDict["UnitID"]);
                int DriverID = Convert.ToInt32(recordDict["DriverID"]);
                int WhsID = Convert.ToInt32(recordDict["WhsID"]);
                string DriverNum = Convert.ToString(recordDict["DriverNum"]);
                string BomMessage = Convert.ToString(recordDict["BomMessage"]);
                string WhsAbout = Convert.ToString(recordDict["WhsAbout"]);
                bool IsError = false;
                // More than 30 characters of DriverNum or 200 of WhsAbout ends the edit here.
                if (DriverNum.Length > 30 || WhsAbout.Length > 200) {
                    IsError = true;
                }
                if (IsError) {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }
                // 是否库存重算状态
                int WhWhsMaterialCkChk = SysParameterChk.getSysParameterChk("WhWhsMaterialCkChk", corpId);
                // This lookup uses WhWhsMaterialCkChk instead of WhWhsCtCkChk, so the two kinds of
                // outbound edit can be gated differently. As before, 0 stops the edit, and only
                // values above 2 lead to the stock check.
                if (WhWhsMaterialCkChk == 0) {
                    response.message = "编辑失败，没有找到对应状态数据!";
                    response.statusCode = "error";
                    return response;
                }
                //如果状态保存拦截， 首先检查标志位。
                if (WhWhsMaterialCkChk > 2) {
                    //查看公司是否允许负出货。
                    int IsNegativeStock = SysParameterChk.getSysParameterChk("IsNegativeStock", corpId);
                    // A zero IsNegativeStock stops the edit; only the value 2 runs the per-line
                    // check below.
                    if (IsNegativeStock == 0) {
                        response.message = "编辑失败，没有找到允许负库存状态数据!";
                        response.statusCode = "error";
                        return response;
                    }
                    //如果允许负出货部分的判断为假，就需要判断此次出货货品是否负出货。
                    if (2 == IsNegativeStock) {
                        //此判断中参考到检查 商品库存的逻辑
                        //首先将列表转化为json数组
                        JArray jitemArray = (JArray)JsonConvert.DeserializeObject(BomMessage);
                        //直接循环判断对应的货品的出库情况
                        for (int i = 0; i < jitemArray.Count; i++) {
                            //获取出货数量
                            Single AmountOut = Convert.ToSingle(((JValue)jitemArray[i]["AmountOut"]).ToString());
                            //不为零则进行判断
                            if (AmountOut != 0) {
                                //商品编号
                                int ItemID = Convert.ToInt32(((JValue)jitemArray[i]["ItemID"]).ToString());
                                //出库为变量
                                int WhsDetailID = Convert.ToInt32(((JValue)jitemArray[i]["WhsDetailID"]).ToString());
                                //查询出库记录的编号
                                string getAmountOutSql = string.Format("select AmountOut from [WhWhsDetail] where DetailID={0} and CorpID={1}", WhsDetailID, corpId);
                                // 获取原始出货数量
                                Single tOriginAmountOut = DbHelper.ExecuteScalar<Single>(Global.ConnStr, getAmountOutSql);
                                // 真实修改的数量
                                Single RealAmountOut = AmountOut - tOriginAmountOut;
                                //获取当前商品的库存
                                string getStockNowSql = string.Format("select StockNow,ItemName from [WhItem] where CorpId={0} and ItemID={1}", corpId, ItemID);
                                //根据产品编号跟公司编号判断库存
                                DataRow itemRow = DbHelper.ExecuteDataRow(Global.ConnStr, getStockNowSql);
                                //获取当前库存
                                Single tStockNow = Convert.ToSingle(itemRow["StockNow"].ToString());
                                //获取当前商品名称
                                string tItemName = Convert.ToString(itemRow["ItemName"].ToString());
                                //判断此时库存
                                if (tStockNow < RealAmountOut) {
                                    // The check reads BomMessage lines and compares stock with the
                                    // change. Stored AmountOut 5 and new 9 give RealAmountOut 4,
                                    // so stock 3 is rejected with the item's name in the message.
                                    // The first failing line returns before any write.
                                    response.message = "编辑失败，" + tItemName + "库存不足，根据公司要求，不能负库存出库！";
                                    response.statusCode = "error";
                                    return response;
                                };

                            }
                        }
                    }
                }
                
                // Logged once all checks have passed, just before the transaction opens.
                FileHelper.WriteFile("进入编辑状态");
                // Header and line updates run in one ambient transaction that commits only through
                // Complete.
                using (TransactionScope scope = new TransactionScope()) {
                //更新基本信息
                SqlParameter[] parms1 =  {
                                    new SqlParameter("@WhsDate",WhsDate.Date),
                                    new SqlParameter("@WhsAbout",WhsAbout),
                                    new SqlParameter("@DriverID",DriverID),
                                    new SqlParameter("@DriverNum",DriverNum),
                                    new SqlParameter("@UnitID",UnitID),
                                    new SqlParameter("@HrID",HrID),
                                    new SqlParameter("@iDateMod",DateTime.Now),
                                    new SqlParameter("@WhsID",WhsID),
                                    new SqlParameter("@CorpID",corpId)
                                };
                //更新主表sql
                 string Rsql = "update [WhWhs] set WhsDate=@WhsDate,WhsAbout=@WhsAbout,DriverID=@DriverID,DriverNum=@DriverNum,UnitID=@UnitID,HrID=@HrID,iDateMod=@iDateMod where WhsID=@WhsID and CorpID=@CorpID";//条件
                // The header update includes UnitID and HrID and matches on WhsID and corpId.
                int execRet1 = DbHelper.ExecuteNonQuery(Global.ConnStr, Rsql, parms1);
                FileHelper.WriteFile("编辑完成=" + execRet1);
                // Zero matched header rows skip all BOM lines while the scope still completes.
                if (execRet1 >= 1) {
                    FileHelper.WriteFile("编辑BOM =" + BomMessage);
                    //首先将列表转化为json数组
                    JArray jitemArray = (JArray)JsonConvert.DeserializeObject(BomMessage);
                    //直接循环新增就OK
                    for (int i = 0; i < jitemArray.Count; i++) {
                        //商品编号
                        int ItemID = Convert.ToInt32(((JValue)jitemArray[i]["ItemID"]).ToString());
                        //出库数量
                        Single AmountOut1 = Convert.ToSingle(((JValue)jitemArray[i]["AmountOut"]).ToString());
                        //BOM明细ID
                        int BomDetailID = Convert.ToInt32(((JValue)jitemArray[i]["BomDetailID"]).ToString());
                        //出库明细编号
                        int WhsDetailID = Convert.ToInt32(((JValue)jitemArray[i]["WhsDetailID"]).ToString());
                        //出库仓库明细
                        //查询ampountOut
                        Rsql = string.Format("select AmountOut from [WhWhsDetail] where DetailID={0} and CorpID={1}", WhsDetailID, corpId);
                        //获得当前单据最新的AmountOut
                        Single tAmountOut = DbHelper.ExecuteScalar<Single>(Global.ConnStr, Rsql);
                        // 真实修改的出库项目差
                        Single RealAmountOut = AmountOut1 - tAmountOut;
                        // The delta comes from the stored AmountOut read just above. No Price is
                        // read and no CashOut is written, so the stored cash figure stays as it
                        // was.
                        SqlParameter[] whsDetailParms =  {
                                    new SqlParameter("@DetailID",WhsDetailID),
                                    new SqlParameter("@AmountOut",AmountOut1),
                                    new SqlParameter("@iDateMod",DateTime.Now),
                                    new SqlParameter("@CorpID",corpId)
                                 
                                };
                        //更新出库明细
                        //更新仓库主明细表sql
                        Rsql = "update [WhWhsDetail] set AmountOut=@AmountOut,iDateMod=@iDateMod where DetailID=@DetailID and CorpID=@CorpID  ";//条件
                        // The detail row takes the absolute new AmountOut, keyed by WhsDetailID
                        // and corpId.
                        int execRet3 = DbHelper.ExecuteNonQuery(Global.ConnStr, Rsql, whsDetailParms);

                        //更新存货记录
                        SqlParameter[] itemparms =  {
                                    new SqlParameter("@ItemID",ItemID),
                                    new SqlParameter("@StockNow",RealAmountOut),
                                    new SqlParameter("@iDateMod",DateTime.Now),
                                    new SqlParameter("@CorpID",corpId)
                                };
                        FileHelper.WriteFile("更新产品库存");
                        //更新存货表sql
                        Rsql = "update [WhItem] set StockNow=StockNow-@StockNow,iDateMod=@iDateMod where ItemID=@ItemID and CorpID=@CorpID ";//条件
                        // Stock falls by the delta: stored 5 edited to 9 removes 4, while edited
                        // to 1 gives -4 and adds 4 back.
                        int execRet4 = DbHelper.ExecuteNonQuery(Global.ConnStr, Rsql, itemparms);

                        //生产数据表Detail修改
                        SqlParameter[] pdplanbomparms =  {
                                    new SqlParameter("@DetailID",BomDetailID),
                                    new SqlParameter("@BomOut",RealAmountOut),
                                    new SqlParameter("@iDateMod",DateTime.Now),
                                    new SqlParameter("@CorpID",corpId)
                                };
                        //更新生产订单sql
                        Rsql = "update [PdPlanBom] set BomOut=BomOut+@BomOut,iDateMod=@iDateMod where DetailID=@DetailID and CorpID=@CorpID ";//条件
                        // BomOut on the PdPlanBom row identified by BomDetailID moves by the same
                        // delta as stock.
                        int execRet5 = DbHelper.ExecuteNonQuery(Global.ConnStr, Rsql, pdplanbomparms);

                        // The ok status is set per line, so it appears only if the BOM array has
                        // at least one entry.
                        response.message = "";
                        response.statusCode = "ok";
                    }
                }
                // The scope commits only if the header and every line were written without an
                // exception.
                scope.Complete();
                }
            } catch (Exception e) {
                // Any exception raised inside the try block becomes an error response with its
                // full text.
                response.message = "新增异常 :  " + e.ToString();
                response.statusCode = "error";
            }

            return response;
        }
        #endregion



        /// <summary>
        /// 提货货品编辑执行
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public EditResponse EditLadingCk(string requestXml) {
            EditResponse response = new EditResponse();
            // This deserializes the XML request and hands its data JSON and corpId to the
            // two-argument overload of the same name.
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            //获取产品单据XML里的值
            string recordJson = request.data;
            // 将数据解析成键值对方便获取值
            int corpId = request.corpId;
            return EditLadingCk(recordJson, corpId);
        }

    }
}
