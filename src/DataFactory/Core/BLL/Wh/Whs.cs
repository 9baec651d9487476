/*
 * Records warehouse stock movements tied to sales and purchase orders: sales out-bound slips
 * ("CK"), and sales-return and purchase in-bound slips ("RK"). Each public overload deserializes
 * an XML EditRequest and passes its JSON data and corp id to the protected overload of the same
 * name. Each protected overload then parses the JSON into a dictionary, checks field lengths and
 * reads a per-corp check status. Inside a TransactionScope it increments a per-corp counter in
 * Corp to build the slip number, inserts one WhWhs header and reads its WhsID back. For each JSON
 * line with a non-zero quantity, it writes a WhWhsDetail row, adjusts WhItem.StockNow, updates the
 * order line's quantity and calls an order-state method. Exceptions are caught and returned as
 * statusCode "error" with the exception text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Transactions;
using Newtonsoft.Json.Converters;
using prileVex.Helper;

namespace prileVex.Wh
{
    abstract partial class Whs : BaseService
    {
        #region 销售出库

        /// <summary>
        ///  销售出库新增
        /// </summary>
        /// <param name="recordJson"></param>
        /// <param name="corpId"></param>
        /// <returns></returns>
        protected EditResponse AddSellCk(string recordJson, int corpId)
        {
            // Builds a sales out-bound slip from a JSON record whose SellMessage field holds a
            // JSON array of lines with AmountOut, ItemID, DetailID and DetailPrice. The result is
            // an EditResponse whose statusCode is "error" on any rejection or exception, and "ok"
            // once at least one line has been written.
            EditResponse recordView = new EditResponse();
            // The JSON is parsed before the try block, so a parse failure here reaches the caller
            // as an exception instead of becoming an error response.
            Dictionary<string, object> Dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                FileHelper.WriteFile("开始  ");

                // Each field is read through the dictionary indexer, so a missing key throws
                // KeyNotFoundException, which the catch below turns into an error response. A key
                // present with a null value becomes an empty string through Convert.ToString,
                // which then passes the length check.
                DateTime WhsDate = Convert.ToDateTime(Dic["WhsDate"]);
                string linkNum = Convert.ToString(Dic["LinkNum"]);
                int driverID = Convert.ToInt32(Dic["DriverID"]);
                string driverNum = Convert.ToString(Dic["DriverNum"]);
                string username = Convert.ToString(Dic["UserAdd"]);
                string SellMessage = Convert.ToString(Dic["SellMessage"]);
                string WhsAbout = Convert.ToString(Dic["WhsAbout"]);

                FileHelper.WriteFile("获得数据结束........ ");
                // Limits are 30 characters for LinkNum and DriverNum, 200 for WhsAbout and 10 for
                // UserAdd. For example, a 31-character link number rejects the whole record before
                // any database read or write.
                bool checkbool = false;
                //判断数据是否超长
                if (linkNum.Length > 30 || driverNum.Length > 30 || WhsAbout.Length > 200 || username.Length > 10)
                {
                    checkbool = true;
                }
                if (checkbool == true)
                {
                    recordView.message = "字符超过限制！";
                    recordView.statusCode = "error";
                    return recordView;
                }

                // The value read for WhWhsXsCkChk is stored as the header's WhsChk. Zero means no
                // parameter was found and stops here. Only values above 2 lead to the stock check
                // that follows.
                int whsCk = SysParameterChk.getSysParameterChk("WhWhsXsCkChk", corpId);
                if (whsCk == 0)
                {
                    recordView.message = "新增失败，没有找到对应状态数据";
                    recordView.statusCode = "error";
                    return recordView;
                }
                if (whsCk>2)
                {
                    // With a check value above 2, IsNegativeStock decides the stock check. A value
                    // of 0 is an error and 2 triggers the per-line check below. Any other value
                    // skips the check, so out-bound quantities are subtracted later without
                    // comparison.
                    int isNegativeStock = SysParameterChk.getSysParameterChk("IsNegativeStock", corpId);
                    if (isNegativeStock == 0)
                    {
                        recordView.message = "新增失败，没有找到允许负库存状态数据";
                        recordView.statusCode = "error";
                        return recordView;
                    }

                    else if (isNegativeStock == 2)
                    {
                        // This pre-check runs before the transaction and before any write, so a
                        // rejection leaves the database untouched. Each line is compared on its
                        // own against the stored stock. With StockNow 5 and AmountOut 8 the record
                        // is rejected and the item name appears in the message. Two lines of 4 for
                        // the same item both pass against a stock of 5, because earlier lines are
                        // not subtracted here.
                        JArray ja = (JArray)JsonConvert.DeserializeObject(SellMessage);
                        for (int j = 0; j < ja.Count; j++)
                        {
                            float AmountOut = Convert.ToSingle(ja[j]["AmountOut"].ToString());
                            if (AmountOut != 0)
                            {
                                int itemId = Convert.ToInt32(ja[j]["ItemID"].ToString());

                                string find_sql = string.Format(@"select StockNow,ItemName from [WhItem] where CorpId={0} and ItemID={1}", corpId, itemId);
                                DataRow parameters_ItemStock = DbHelper.ExecuteDataRow(Global.ConnStr, find_sql);
                                // StockNow and ItemName come from the single row matched by corp
                                // and item id. Lines with AmountOut 0 never reach this lookup.
                                float StockNow = Convert.ToSingle(parameters_ItemStock["StockNow"].ToString());
                                string ItemName = Convert.ToString(parameters_ItemStock["ItemName"].ToString());
                                if (StockNow < AmountOut)
                                {
                                    recordView.message = "新增失败，" + ItemName + "库存不足，根据公司要求，不能负库存出库！";
                                    recordView.statusCode = "error";
                                    return recordView;
                                }
                            }
                        }
                    }
                   
                }

                // Everything up to Complete runs inside this scope. Leaving the block through an
                // exception disposes the scope without Complete, so work enlisted in it is not
                // committed.
                using (TransactionScope scope = new TransactionScope()) {
                SqlParameter[] parameters_ChkDictionary = new SqlParameter[]
                {
                    new SqlParameter("@CorpID",corpId)
                };
                // OUTPUT deleted.AutoCK returns the counter value from before the increment, and
                // the code below adds 1 so the slip number matches the value now stored. If the
                // stored counter was 41, this returns 41 and the slip uses 42.
                string sqlChk_ChkDictionary = "update [Corp] set AutoCK=AutoCK+1 output deleted.AutoCK where CorpId=@CorpId";
                int WhWhsXsCkId = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlChk_ChkDictionary, parameters_ChkDictionary);


                // The number is left-padded with six zeros and cut to its last six characters. 42
                // becomes "000042", giving "CK" plus the current four-digit year plus "000042". A
                // value above 999999 loses its leading digits, so 1234567 gives "234567".
                string maxskey = Convert.ToString(WhWhsXsCkId + 1);
                maxskey = "000000" + maxskey;
                maxskey = maxskey.Substring(maxskey.Length - 6, 6);
                string year = System.DateTime.Now.ToString("yyyy");
                string WhsNum = "CK" + year + maxskey;

                FileHelper.WriteFile("进入新增状态");
                // The customer unit for the header is taken from the sales order whose OrderNum
                // equals the link number within this corp.
                sqlChk_ChkDictionary = @"select UnitID from SaOrder where OrderNum=@OrderNum and CorpID=@CorpID";

                int unitId = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlChk_ChkDictionary, new SqlParameter[] { new SqlParameter("@OrderNum", linkNum), new SqlParameter("@CorpID", corpId) });
                // depotId is 0 and is reused for DepotID, UnitAddrID and HrID. cash is 0 and fills
                // the header's CashIn and CashOut. Per-line values go only into WhWhsDetail.
                int depotId = 0;
                float cash = 0;
                DateTime newDateTime = DateTime.Now;
                // WhsDate.Date drops the time of day from the client date. iDateAdd and iDateMod
                // share one timestamp taken before the insert, and the header is written with
                // Locked set to true.
                SqlParameter[] parameters = new SqlParameter[]
                {
                    new SqlParameter("@WhsDate",WhsDate.Date),
                    new SqlParameter("@WhsNum",WhsNum),
                    new SqlParameter("@WhsChk",whsCk),
                    new SqlParameter("@WhsType",WhsType.SELL_CK),
                    new SqlParameter("@WhsAbout",WhsAbout),                   
                    new SqlParameter("@CashIn",cash),
                    new SqlParameter("@CashOut",cash),
                    new SqlParameter("@DepotID",depotId),

                    new SqlParameter("@DriverID",driverID),
                    new SqlParameter("@DriverNum",driverNum),

                    new SqlParameter("@UnitID",unitId),
                    new SqlParameter("@UnitAddrID",depotId),
                    new SqlParameter("@HrID",depotId),
                    new SqlParameter("@Locked",true),
                    new SqlParameter("@LinkNum",linkNum),
                    new SqlParameter("@iDateAdd",newDateTime),
                    new SqlParameter("@iDateMod",newDateTime),
                    new SqlParameter("@UserAdd",username),
                    new SqlParameter("@CorpID",corpId)
                };
                sqlChk_ChkDictionary = "insert into [WhWhs] (WhsDate,WhsNum,WhsChk,WhsType,WhsAbout,CashIn,CashOut,DepotID,DriverID,DriverNum,UnitID,UnitAddrID,HrID,Locked,LinkNum,iDateAdd,iDateMod,UserAdd,CorpID) ";
                sqlChk_ChkDictionary += " values(@WhsDate,@WhsNum,@WhsChk,@WhsType,@WhsAbout,@CashIn,@CashOut,@DepotID,@DriverID,@DriverNum,@UnitID,@UnitAddrID,@HrID,@Locked,@LinkNum,@iDateAdd,@iDateMod,@UserAdd,@CorpID) ";
                int count = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlChk_ChkDictionary, parameters);
                FileHelper.WriteFile("新增完成=" + count);
                // Detail lines are written only if the header insert reports at least one affected
                // row. Otherwise the scope still completes, but message and statusCode are never
                // assigned in this path.
                if (count >= 1)
                {                  
                    FileHelper.WriteFile("获取WhWhs ="+ WhsNum);
                    // The new header is found again by its slip number and corp, so this step
                    // depends on that number identifying a single WhWhs row for the corp.
                    sqlChk_ChkDictionary = @"Select WhsID From [WhWhs] where WhsNum=@WhsNum and CorpID=@CorpID";
                    int WhsId = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlChk_ChkDictionary, new SqlParameter[] { new SqlParameter("@WhsNum", WhsNum), new SqlParameter("@CorpID", corpId) });
                    FileHelper.WriteFile("新增SellMessage =" + SellMessage);
                    // SellMessage is parsed a second time here, so lines skipped or checked in the
                    // pre-check loop are the same lines processed now.
                    JArray jat = (JArray)JsonConvert.DeserializeObject(SellMessage);
                      
                     int cnt = jat.Count;

                        for (int i = 0; i < cnt; i++)
                        {
                            float AmountOut = Convert.ToSingle(jat[i]["AmountOut"].ToString());
                            // Lines with zero quantity are skipped entirely: no detail row, no
                            // stock change, no order update and no state call.
                            if (AmountOut != 0)
                            {
                                int detailId = Convert.ToInt32(jat[i]["DetailID"].ToString());
                                int itemId = Convert.ToInt32(jat[i]["ItemID"].ToString());
                                float detailPrice = Convert.ToSingle(jat[i]["DetailPrice"].ToString());
                                //出库明细
                                FileHelper.WriteFile("当前出库为=" + AmountOut);
                                // The line value is quantity times the price sent in the JSON. For
                                // example, 3 × 12.5 = 37.5 goes to CashOut. AmountIn and CashIn on
                                // the detail row use the zero held in cash.
                                float cashOut = AmountOut * detailPrice;
                                
                                SqlParameter[] parameters2 = new SqlParameter[]
                                {
                                    new SqlParameter("@WhsID",WhsId),
                                    new SqlParameter("@ItemID",itemId),
                                    new SqlParameter("@AmountIn",cash),
                                    new SqlParameter("@AmountOut",AmountOut),
                                    new SqlParameter("@Price",detailPrice),
                                    new SqlParameter("@CashIn",cash),
                                    new SqlParameter("@CashOut",cashOut),
                                    new SqlParameter("@iDateAdd",newDateTime),
                                    new SqlParameter("@iDateMod",newDateTime),
                                    new SqlParameter("@CorpID",corpId)
                                };

                                //WhWhsDetail加出库明细
                                sqlChk_ChkDictionary = "insert into [WhWhsDetail] (WhsID,ItemID,AmountIn,AmountOut,Price,CashIn,CashOut,iDateAdd,iDateMod,CorpID) ";
                                sqlChk_ChkDictionary += " values(@WhsID,@ItemID,@AmountIn,@AmountOut,@Price,@CashIn,@CashOut,@iDateAdd,@iDateMod,@CorpID) ";

                                DbHelper.ExecuteNonQuery(Global.ConnStr, sqlChk_ChkDictionary, parameters2);

                                //订单库存减少Amountout
                                SqlParameter[] parameters3 = new SqlParameter[]
                                {
                                    new SqlParameter("@ItemID",itemId),
                                    new SqlParameter("@StockNow",AmountOut),
                                    new SqlParameter("@iDateMod",System.DateTime.Now),
                                    new SqlParameter("@CorpID",corpId)
                                };
                                // Stock is reduced with no lower bound here. When the
                                // negative-stock check was skipped, StockNow can fall below zero.
                                sqlChk_ChkDictionary = "update [WhItem] set StockNow=StockNow-@StockNow,iDateMod=@iDateMod where ItemID=@ItemID and CorpID=@CorpID ";
                                DbHelper.ExecuteNonQuery(Global.ConnStr, sqlChk_ChkDictionary, parameters3);

                                //更新订单出库数量
                                SqlParameter[] parameters4 = new SqlParameter[]
                                {
                                    new SqlParameter("@DetailID",detailId),
                                    new SqlParameter("@WhsOut",AmountOut),
                                    new SqlParameter("@iDateMod",System.DateTime.Now),
                                    new SqlParameter("@CorpID",corpId)
                                };
                                // The sales order line chosen by the JSON DetailID has its shipped
                                // quantity WhsOut raised by this line's AmountOut.
                                sqlChk_ChkDictionary = "update [SaOrderDetail] set WhsOut=WhsOut+@WhsOut,iDateMod=@iDateMod where DetailID=@DetailID and CorpID=@CorpID ";
                                DbHelper.ExecuteNonQuery(Global.ConnStr, sqlChk_ChkDictionary, parameters4);

                                //变更订单状态
                                    stateSaXS_WhsOut(linkNum, AmountOut * detailPrice, corpId);
                                // Reached after stateSaXS_WhsOut has been given the link number,
                                // the line value (JSON price times quantity) and the corp id.
                                // Because the status is set inside the loop, "ok" appears only if
                                // at least one line had a non-zero quantity.
                                recordView.message = "";
                                recordView.statusCode = "ok";
                            }

                        }
                    }
                     
                // Complete is reached only when no exception occurred, after the header and all
                // lines are written. Each earlier return in this method happens before the scope
                // opens.
                scope.Complete();
                }
            }
            catch (Exception ex)
            {
                // The full exception text, including its stack trace, is returned in the message.
                // Any work inside the scope is left uncompleted because Complete was never
                // reached.
                recordView.message = "新增异常 :  " + ex.ToString();
                recordView.statusCode = "error";
            }
            return recordView;
        }
        #endregion

        #region 销售退货新增

        /// <summary>
        /// 销售退货新增
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public EditResponse AddSellRk(string requestXml)
        {
            EditResponse recordView = new EditResponse();
            // Unwraps the XML EditRequest and forwards its JSON data and corp id to the protected
            // overload. The result of that overload is returned unchanged.
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string sRecordJson = request.data;
            int corpId = request.corpId;

            return AddSellRk(sRecordJson,  corpId);
        }

        /// <summary>
        /// 销售退货新增
        /// </summary>
        /// <param name="recordJson"></param>
        /// <param name="corpId"></param>
        /// <returns></returns>
        protected EditResponse AddSellRk(string recordJson, int corpId)
        {
            // Builds a sales-return in-bound slip. The lines in SellMessage carry AmountIn,
            // DetailPrice, DetailID and ItemID. The flow matches the sales out-bound method,
            // except that stock and the order's WhsIn are increased and there is no stock
            // pre-check.
            EditResponse recordView = new EditResponse();
            // As in the out-bound method, parsing happens before the try, so a parse failure is
            // not turned into an error response.
            Dictionary<string, object> Dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                FileHelper.WriteFile("开始  ");

                DateTime WhsDate = Convert.ToDateTime(Dic["WhsDate"]);
                string linkNum = Convert.ToString(Dic["LinkNum"]);
                int driverID = Convert.ToInt32(Dic["DriverID"]);
                string driverNum = Convert.ToString(Dic["DriverNum"]);
                string username = Convert.ToString(Dic["UserAdd"]);
                string SellMessage = Convert.ToString(Dic["SellMessage"]);
                
                string WhsAbout = Convert.ToString(Dic["WhsAbout"]);

                FileHelper.WriteFile("获得数据结束........ ");
                // The same length limits apply: 30 for LinkNum and DriverNum, 200 for WhsAbout and
                // 10 for UserAdd. Exceeding any of them returns before the transaction starts.
                bool checkbool = false;
                //判断数据是否超长
                if (linkNum.Length > 30 || driverNum.Length > 30 || WhsAbout.Length > 200 || username.Length > 10)
                {
                    checkbool = true;
                }
                if (checkbool == true)
                {
                    recordView.message = "字符超过限制！";
                    recordView.statusCode = "error";
                    return recordView;
                }

                // Unlike the out-bound method, the scope opens before the check status is read, so
                // the counter increment and the order lookup below happen first.
                using (TransactionScope scope = new TransactionScope()) {
                SqlParameter[] parameters_ChkDictionary = new SqlParameter[]
                {
                    new SqlParameter("@CorpID",corpId)
                };
                // The AutoRK counter is also used by the purchase in-bound method. Sales returns
                // and purchase receipts therefore draw their RK numbers from one per-corp
                // sequence.
                string sqlChk_ChkDictionary = "update [Corp] set AutoRK=AutoRK+1 output deleted.AutoRK where CorpId=@CorpId";
                int WhWhsXtRkId = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlChk_ChkDictionary, parameters_ChkDictionary);


                string maxskey = Convert.ToString(WhWhsXtRkId + 1);
                maxskey = "000000" + maxskey;
                maxskey = maxskey.Substring(maxskey.Length - 6, 6);
                string year = System.DateTime.Now.ToString("yyyy");
                // The slip number is "RK" plus the current year plus the six-digit counter value.
                // For example, a returned counter of 7 gives "000008".
                string WhsNum = "RK" + year + maxskey;

                FileHelper.WriteFile("进入新增状态");
                sqlChk_ChkDictionary = @"select UnitID from SaOrder where OrderNum=@OrderNum and CorpID=@CorpID";

                int unitId = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlChk_ChkDictionary, new SqlParameter[] { new SqlParameter("@OrderNum", linkNum), new SqlParameter("@CorpID", corpId) });
                int depotId = 0;
                float cash = 0;
                DateTime newDateTime = DateTime.Now;
                // A zero result returns from inside the scope without Complete. The AutoRK
                // increment made above is therefore not committed by this scope.
                int whsChk = SysParameterChk.getSysParameterChk("WhWhsXtRkChk", corpId);
                if (whsChk == 0)
                {
                    recordView.message = "新增失败，没有找到对应状态数据";
                    recordView.statusCode = "error";
                    return recordView;
                }
                // Header values mirror the out-bound slip: zero cash, zero depot, unit and HR ids,
                // Locked true and the date without its time. Only the slip type and the check
                // status differ.
                SqlParameter[] parameters = new SqlParameter[]
                {
                    new SqlParameter("@WhsDate",WhsDate.Date),
                    new SqlParameter("@WhsNum",WhsNum),
                    new SqlParameter("@WhsChk",whsChk),
                    new SqlParameter("@WhsType",WhsType.SELL_RK),
                    new SqlParameter("@WhsAbout",WhsAbout),
                    
                    new SqlParameter("@CashIn",cash),
                    new SqlParameter("@CashOut",cash),
                    new SqlParameter("@DepotID",depotId),

                    new SqlParameter("@DriverID",driverID),
                    new SqlParameter("@DriverNum",driverNum),

                    new SqlParameter("@UnitID",unitId),
                    new SqlParameter("@UnitAddrID",depotId),
                    new SqlParameter("@HrID",depotId),
                    new SqlParameter("@Locked",true),
                    new SqlParameter("@LinkNum",linkNum),
                    new SqlParameter("@iDateMod",newDateTime),
                    new SqlParameter("@iDateAdd",newDateTime),
                    new SqlParameter("@UserAdd",username),
                    new SqlParameter("@CorpID",corpId)
                };
                sqlChk_ChkDictionary = "insert into [WhWhs] (WhsDate,WhsNum,WhsChk,WhsType,WhsAbout,CashIn,CashOut,DepotID,DriverID,DriverNum,UnitID,UnitAddrID,HrID,Locked,LinkNum,iDateAdd,iDateMod,UserAdd,CorpID) ";
                sqlChk_ChkDictionary += " values(@WhsDate,@WhsNum,@WhsChk,@WhsType,@WhsAbout,@CashIn,@CashOut,@DepotID,@DriverID,@DriverNum,@UnitID,@UnitAddrID,@HrID,@Locked,@LinkNum,@iDateAdd,@iDateMod,@UserAdd,@CorpID) ";
                int count = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlChk_ChkDictionary, parameters);
                FileHelper.WriteFile("新增完成=" + count);
                // As in the out-bound method, lines are processed only when the header insert
                // affected at least one row.
                if (count >= 1)
                {
                    sqlChk_ChkDictionary = @"Select WhsID From [WhWhs] where WhsNum=@WhsNum and CorpID=@CorpID";
                    int WhsId = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlChk_ChkDictionary, new SqlParameter[] { new SqlParameter("@WhsNum", WhsNum), new SqlParameter("@CorpID", corpId) });
                    FileHelper.WriteFile("新增SellMessage =" + SellMessage);
                    // The return lines are read from the same SellMessage field name used for
                    // out-bound slips.
                    JArray jat = (JArray)JsonConvert.DeserializeObject(SellMessage);
                   
                        int cnt = jat.Count;

                        for (int i = 0; i < cnt; i++)
                        {
                            // Only lines with a non-zero AmountIn are processed. A record whose
                            // lines are all zero completes the scope with no details and no status
                            // set.
                            float AmountIn = Convert.ToSingle(jat[i]["AmountIn"].ToString());
                            if (AmountIn != 0)
                            {
                                float detailPrice = Convert.ToSingle(jat[i]["DetailPrice"].ToString());
                                int detailId = Convert.ToInt32(jat[i]["DetailID"].ToString());
                                int itemId = Convert.ToInt32(jat[i]["ItemID"].ToString());

                                //入库明细
                                FileHelper.WriteFile("当前入库为=" + AmountIn);
                                // The detail's CashIn uses the JSON price. For example, 3 returned
                                // at 10 gives 30. AmountOut and CashOut use the zero in cash.
                                float cashIn = AmountIn * detailPrice;
                                SqlParameter[] parameters2 = new SqlParameter[]
                                {
                                new SqlParameter("@WhsID",WhsId),
                                new SqlParameter("@ItemID",itemId),
                                new SqlParameter("@AmountIn",AmountIn),
                                new SqlParameter("@AmountOut",cash),
                                new SqlParameter("@Price",detailPrice),
                                new SqlParameter("@CashIn",cashIn),
                                new SqlParameter("@CashOut",cash),
                                new SqlParameter("@iDateAdd",newDateTime),
                                new SqlParameter("@iDateMod",newDateTime),
                                new SqlParameter("@CorpID",corpId)
                                };

                                //WhWhsDetail加入库明细
                                sqlChk_ChkDictionary = "insert into [WhWhsDetail] (WhsID,ItemID,AmountIn,AmountOut,Price,CashIn,CashOut,iDateAdd,iDateMod,CorpID) ";
                                sqlChk_ChkDictionary += " values(@WhsID,@ItemID,@AmountIn,@AmountOut,@Price,@CashIn,@CashOut,@iDateAdd,@iDateMod,@CorpID) ";

                                DbHelper.ExecuteNonQuery(Global.ConnStr, sqlChk_ChkDictionary, parameters2);

                                //库存增加AmountIn
                                SqlParameter[] parameters3 = new SqlParameter[]
                                {
                                new SqlParameter("@ItemID",itemId),
                                new SqlParameter("@StockNow",AmountIn),
                                new SqlParameter("@iDateMod",System.DateTime.Now),
                                new SqlParameter("@CorpID",corpId)
                                };

                                //库存增加AmountIn
                                sqlChk_ChkDictionary = "update [WhItem] set StockNow+=@StockNow,iDateMod=@iDateMod where ItemID=@ItemID and CorpID=@CorpID ";
                                // Returned goods are added back to the item's StockNow for this
                                // corp.
                                DbHelper.ExecuteNonQuery(Global.ConnStr, sqlChk_ChkDictionary, parameters3);

                                //更新订单入库数量
                                SqlParameter[] parameters4 = new SqlParameter[]
                                {
                                new SqlParameter("@DetailID",detailId),
                                new SqlParameter("@WhsIn",AmountIn),
                                new SqlParameter("@iDateMod",System.DateTime.Now),
                                new SqlParameter("@CorpID",corpId)
                                };

                                //更新订单入库数量
                                sqlChk_ChkDictionary = "update [SaOrderDetail] set WhsIn+=@WhsIn,iDateMod=@iDateMod where DetailID=@DetailID and CorpID=@CorpID ";
                                // The sales order line's returned quantity WhsIn is increased by
                                // AmountIn, matched by the JSON DetailID.
                                DbHelper.ExecuteNonQuery(Global.ConnStr, sqlChk_ChkDictionary, parameters4);

                                //读取订单金额
                                sqlChk_ChkDictionary = string.Format(@"select DetailPrice from [SaOrderDetail] where  DetailID={0} and CorpID={1}", detailId, corpId);
                                // The value sent to stateSaXT_WhsIn uses the price stored on the
                                // order line, not the JSON price. With a JSON price of 10, a
                                // stored price of 12 and a quantity of 3, the detail row records
                                // 30 while the state call receives 36.
                                float orderPrice = DbHelper.ExecuteScalar<float>(Global.ConnStr, sqlChk_ChkDictionary);
                                stateSaXT_WhsIn(linkNum, AmountIn * orderPrice, corpId);
                                recordView.message = "";
                                recordView.statusCode = "ok";
                            }

                        }
                   
                }
                // Commits only after every non-zero line has been written. Any exception before
                // this point leaves the scope uncompleted.
                scope.Complete();
                }
            }
            catch (Exception ex)
            {
                recordView.message = "新增异常 :  " + ex.ToString();
                recordView.statusCode = "error";
            }
            return recordView;
        }
        #endregion

        #region 采购入库

        /// <summary>
        ///  采购入库新增
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public EditResponse AddBuyRk(string requestXml)
        {
            EditResponse recordView = new EditResponse();
            // Unwraps the XML EditRequest and forwards its data and corp id to the protected
            // purchase in-bound overload.
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string sRecordJson = request.data;
            int corpId = request.corpId;

            return AddBuyRk(sRecordJson, corpId);
        }

        /// <summary>
        ///  采购入库新增
        /// </summary>
        /// <param name="recordJson"></param>
        /// <param name="corpId"></param>
        /// <returns></returns>
        protected EditResponse AddBuyRk(string recordJson, int corpId)
        {
            // Builds a purchase in-bound slip from the BuyMessage array, where each line has
            // AmountIn, DetailPrice, DetailID and ItemID. Purchase orders (PuOrder, PuOrderDetail)
            // are used where the sales return uses the sales tables.
            EditResponse recordView = new EditResponse();
            // Parsed before the try, so a malformed JSON record surfaces as an exception to the
            // caller.
            Dictionary<string, object> Dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                FileHelper.WriteFile("开始  ");

                DateTime WhsDate = Convert.ToDateTime(Dic["WhsDate"]);
                string linkNum = Convert.ToString(Dic["LinkNum"]);
                int driverID = Convert.ToInt32(Dic["DriverID"]);
                string driverNum = Convert.ToString(Dic["DriverNum"]);
                string username = Convert.ToString(Dic["UserAdd"]);
                string BuyMessage = Convert.ToString(Dic["BuyMessage"]);
                string WhsAbout = Convert.ToString(Dic["WhsAbout"]);

                

                FileHelper.WriteFile("获得数据结束........ ");
                // The same field limits as the other slips are checked before any database work.
                bool checkbool = false;
                //判断数据是否超长
                if (linkNum.Length > 30 || driverNum.Length > 30 || WhsAbout.Length > 200 || username.Length > 10)
                {
                    checkbool = true;
                }
                if (checkbool == true)
                {
                    recordView.message = "字符超过限制！";
                    recordView.statusCode = "error";
                    return recordView;
                }

                using (TransactionScope scope = new TransactionScope()) {
                SqlParameter[] parameters_ChkDictionary = new SqlParameter[]
                {
                    new SqlParameter("@CorpID",corpId)
                };
                // This method increments AutoRK, the same counter as the sales-return method. The
                // two slip kinds therefore never get the same RK number from this counter within
                // its six-digit range.
                string sqlChk_ChkDictionary = "update [Corp] set AutoRK=AutoRK+1 output deleted.AutoRK where CorpId=@CorpId";
                int WhWhsCgRkId = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlChk_ChkDictionary, parameters_ChkDictionary);


                string maxskey = Convert.ToString(WhWhsCgRkId + 1);
                maxskey = "000000" + maxskey;
                maxskey = maxskey.Substring(maxskey.Length - 6, 6);
                string year = System.DateTime.Now.ToString("yyyy");
                string WhsNum = "RK" + year + maxskey;

                FileHelper.WriteFile("进入新增状态");
                // The supplier unit comes from the purchase order whose OrderNum matches the link
                // number for this corp.
                sqlChk_ChkDictionary = @"select UnitID from PuOrder where OrderNum=@OrderNum and CorpID=@CorpID";

                int unitId = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlChk_ChkDictionary, new SqlParameter[] { new SqlParameter("@OrderNum", linkNum), new SqlParameter("@CorpID", corpId) });
                int depotId = 0;
                float cash = 0;
                DateTime newDateTime = DateTime.Now;
                // The check status comes from WhWhsCgRkChk. As in the sales return, a zero here
                // returns inside the scope after the counter increment, without Complete.
                int whsChk = SysParameterChk.getSysParameterChk("WhWhsCgRkChk", corpId);
                if (whsChk == 0)
                {
                    recordView.message = "新增失败，没有找到对应状态数据";
                    recordView.statusCode = "error";
                    return recordView;
                }

                SqlParameter[] parameters = new SqlParameter[]
                {
                    new SqlParameter("@WhsDate",WhsDate.Date),
                    new SqlParameter("@WhsNum",WhsNum),
                    new SqlParameter("@WhsChk",whsChk),
                    new SqlParameter("@WhsType",WhsType.BUY_RK),
                    new SqlParameter("@WhsAbout",WhsAbout),
                    
                    new SqlParameter("@CashIn",cash),
                    new SqlParameter("@CashOut",cash),
                    new SqlParameter("@DepotID",depotId),

                    new SqlParameter("@DriverID",driverID),
                    new SqlParameter("@DriverNum",driverNum),

                    new SqlParameter("@UnitID",unitId),
                    new SqlParameter("@UnitAddrID",depotId),
                    new SqlParameter("@HrID",depotId),
                    new SqlParameter("@Locked",true),
                    new SqlParameter("@LinkNum",linkNum),
                    new SqlParameter("@iDateMod",newDateTime),
                    new SqlParameter("@iDateAdd",newDateTime),
                    new SqlParameter("@UserAdd",username),
                    new SqlParameter("@CorpID",corpId)
                };
                sqlChk_ChkDictionary = "insert into [WhWhs] ( WhsDate,WhsNum,WhsChk,WhsType,WhsAbout,CashIn,CashOut,DepotID,DriverID,DriverNum,UnitID,UnitAddrID,HrID,Locked,LinkNum,iDateAdd,iDateMod,UserAdd,CorpID) ";
                sqlChk_ChkDictionary += " values( @WhsDate,@WhsNum,@WhsChk,@WhsType,@WhsAbout,@CashIn,@CashOut,@DepotID,@DriverID,@DriverNum,@UnitID,@UnitAddrID,@HrID,@Locked,@LinkNum,@iDateAdd,@iDateMod,@UserAdd,@CorpID) ";
                int count = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlChk_ChkDictionary, parameters);
                FileHelper.WriteFile("新增完成=" + count);
                // Detail processing depends on the header insert reporting at least one row.
                if (count >= 1)
                {
                    sqlChk_ChkDictionary = @"Select WhsID From [WhWhs] where WhsNum=@WhsNum and CorpID=@CorpID";
                    int WhsId = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlChk_ChkDictionary, new SqlParameter[] { new SqlParameter("@WhsNum", WhsNum), new SqlParameter("@CorpID", corpId) });
                    FileHelper.WriteFile("新增BuyMessage =" + BuyMessage);
                    // BuyMessage is parsed as a JSON array. A value that is not an array fails the
                    // cast and is reported through the catch.
                    JArray jat = (JArray)JsonConvert.DeserializeObject(BuyMessage);
                   
                        int cnt = jat.Count;

                        for (int i = 0; i < cnt; i++)
                        {
                            float AmountIn = Convert.ToSingle(jat[i]["AmountIn"].ToString());
                            // Zero-quantity lines are skipped, leaving stock and order lines
                            // unchanged for them.
                            if (AmountIn != 0)
                            {
                                float detailPrice = Convert.ToSingle(jat[i]["DetailPrice"].ToString());
                                int detailId = Convert.ToInt32(jat[i]["DetailID"].ToString());
                                int itemId = Convert.ToInt32(jat[i]["ItemID"].ToString());
                                //入库明细
                                FileHelper.WriteFile("当前入库为=" + AmountIn);
                                // CashIn is computed inline as JSON price times quantity. For
                                // example, 4 at 2.5 gives 10.
                                SqlParameter[] parameters2 = new SqlParameter[]
                                {
                                    new SqlParameter("@WhsID",WhsId),
                                    new SqlParameter("@ItemID",itemId),
                                    new SqlParameter("@AmountIn",AmountIn),
                                    new SqlParameter("@AmountOut",cash),
                                    new SqlParameter("@Price",detailPrice),
                                    new SqlParameter("@CashIn",detailPrice*AmountIn),
                                    new SqlParameter("@CashOut",cash),
                                    new SqlParameter("@iDateAdd",newDateTime),
                                    new SqlParameter("@iDateMod",newDateTime),
                                    new SqlParameter("@CorpID",corpId)
                                };

                                //WhWhsDetail加入库明细
                                sqlChk_ChkDictionary = "insert into [WhWhsDetail] (WhsID,ItemID,AmountIn,AmountOut,Price,CashIn,CashOut,iDateAdd,iDateMod,CorpID) ";
                                sqlChk_ChkDictionary += " values(@WhsID,@ItemID,@AmountIn,@AmountOut,@Price,@CashIn,@CashOut,@iDateAdd,@iDateMod,@CorpID) ";

                                DbHelper.ExecuteNonQuery(Global.ConnStr, sqlChk_ChkDictionary, parameters2);

                                //库存增加AmountIn
                                SqlParameter[] parameters3 = new SqlParameter[]
                                {
                                    new SqlParameter("@ItemID",itemId),
                                    new SqlParameter("@StockNow",AmountIn),
                                    new SqlParameter("@iDateMod",System.DateTime.Now),
                                    new SqlParameter("@CorpID",corpId)
                                };

                                //库存增加AmountIn
                                sqlChk_ChkDictionary = "update [WhItem] set StockNow=StockNow+@StockNow,iDateMod=@iDateMod where ItemID=@ItemID and CorpID=@CorpID ";
                                // Received quantity is added to the item's StockNow.
                                DbHelper.ExecuteNonQuery(Global.ConnStr, sqlChk_ChkDictionary, parameters3);

                                //更新订单入库数量
                                SqlParameter[] parameters4 = new SqlParameter[]
                                {
                                    new SqlParameter("@DetailID",detailId),
                                    new SqlParameter("@WhsIn",AmountIn),
                                    new SqlParameter("@iDateMod",System.DateTime.Now),
                                    new SqlParameter("@CorpID",corpId)
                                };

                                //更新订单入库数量
                                sqlChk_ChkDictionary = "update [PuOrderDetail] set WhsIn=WhsIn+@WhsIn,iDateMod=@iDateMod where DetailID=@DetailID and CorpID=@CorpID ";
                                // The purchase order line's received quantity WhsIn is increased
                                // by AmountIn.
                                DbHelper.ExecuteNonQuery(Global.ConnStr, sqlChk_ChkDictionary, parameters4);


                                //读取订单金额
                                sqlChk_ChkDictionary = string.Format(@"select DetailPrice from [PuOrderDetail] where  DetailID={0} and CorpID={1}", detailId, corpId);
                                // The order-state call gets quantity times the price stored on
                                // PuOrderDetail, which can differ from the JSON price used in the
                                // detail row above.
                                float orderPrice = DbHelper.ExecuteScalar<float>(Global.ConnStr, sqlChk_ChkDictionary);
                                statePuCG_WhsIn(linkNum, AmountIn * orderPrice, corpId);
                            recordView.message = "";
                            recordView.statusCode = "ok";
                        }

                    }
                    
                }
                // Reached only if no exception occurred. It commits the counter, the header, the
                // details and all stock and order updates together.
                scope.Complete();
                }
            }
            catch (Exception ex)
            {
                // As in the other methods, the exception text becomes the message and statusCode
                // is "error".
                recordView.message = "新增异常 :  " + ex.ToString();
                recordView.statusCode = "error";
            }
            return recordView;
        }
        #endregion

        #region 采购出库

        /// <summary>
        /// 采购出库新增
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public EditResponse AddBuyCk(string requestXml)
        {
            EditResponse recordView = new EditResponse();
            // Unwraps the XML EditRequest and forwards its data and corp id to the protected
            // AddBuyCk overload, returning its response unchanged.
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string sRecordJson = request.data;
            int corpId = request.corpId;

            return AddBuyCk(sRecordJson, corpId);
        }
        #endregion
    }
}
