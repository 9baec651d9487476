/*
 * Records three kinds of warehouse documents for a company: a stock-out against a purchase order,
 * a production material issue that lowers stock, and a production return that raises it. Each
 * operation reads fields from a JSON record and checks string lengths. The two stock-outs then
 * read per-company settings through SysParameterChk and may run a stock check. Inside a
 * TransactionScope, each operation advances a per-company counter to build a document number,
 * inserts a WhWhs header, reads back its WhsID, and inserts one WhWhsDetail row per nonzero line
 * while adjusting WhItem.StockNow. Public overloads unpack an XML EditRequest into data and corpId
 * and forward to the protected JSON overloads. Errors inside the main try block come back as an
 * EditResponse with statusCode "error" instead of as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Web;

using System.Data.SqlClient;
using System.Transactions;
using System.Data;
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using prileVex.Sys;

namespace prileVex.Wh
{
    abstract partial class Whs:BaseService
    {

        /// <summary>
        /// Books a stock-out against the purchase order named by LinkNum, taking the lines from the
        /// JSON array in BuyMessage. The result is "ok" only if the header insert succeeds and at
        /// least one line has a nonzero AmountOut. Otherwise the response keeps whatever its
        /// constructor set, unless an earlier check or the catch block sets "error".
        /// </summary>
        protected EditResponse AddBuyCk(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            // This parse runs before the try block, so an exception thrown while reading
            // recordJson reaches the caller instead of becoming an error response.
            Dictionary<string, Object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                // A missing key makes the Dictionary indexer throw KeyNotFoundException, which the
                // catch below turns into an error response. A null value passes through
                // Convert.ToString as an empty string, so the length checks that follow cannot
                // throw on it.
                DateTime WhsDate = Convert.ToDateTime(recordDic["WhsDate"]);
                string LinkNum = Convert.ToString(recordDic["LinkNum"]);
                int DriverID = Convert.ToInt32(recordDic["DriverID"]);
                string DriverNum = Convert.ToString(recordDic["DriverNum"]);
                string UserAdd = Convert.ToString(recordDic["UserAdd"]);
                string BuyMessage = Convert.ToString(recordDic["BuyMessage"]);
                string WhsAbout = Convert.ToString(recordDic["WhsAbout"]);
                FileHelper.WriteFile("获得数据结束........ ");

                bool isTrue = false;
                // Limits are 30 characters for LinkNum and DriverNum, 200 for WhsAbout and 10 for
                // UserAdd. They are checked before any database call, so an oversized field leaves
                // the counter and all tables untouched.
                if (LinkNum.Length > 30 || DriverNum.Length > 30  || WhsAbout.Length > 200 || UserAdd.Length > 10)
                {
                    isTrue = true;
                }
                if (isTrue)
                {
                    editResponse.message = "字符超过限制！";
                    editResponse.statusCode = "error";
                    return editResponse;
                }

                // A result of 0 is treated as "setting not found" and stops the operation. Any
                // other value is stored as the header's WhsChk.
                int WhsChk = SysParameterChk.getSysParameterChk("WhWhsCtCkChk", corpId);
                if (WhsChk == 0)
                {
                    editResponse.message = "新增失败，没有找到对应状态数据";
                    editResponse.statusCode = "error";
                    return editResponse;
                }

                // The stock check runs only when WhsChk is above 2. Values of 1 and 2 go straight
                // to the insert with no stock check at all.
                if (WhsChk > 2)
                {
                    int IsNegativeStock = SysParameterChk.getSysParameterChk("IsNegativeStock", corpId);
                    // As with WhsChk, 0 from the settings lookup means the setting is missing and
                    // aborts. Only the value 2 turns on the per-line stock check below; any other
                    // nonzero value skips it.
                    if (IsNegativeStock == 0)
                    {
                        editResponse.message = "新增失败，没有找到允许负库存状态数据!";
                        editResponse.statusCode = "error";
                        return editResponse;
                    }

                    if (2 == IsNegativeStock)//负库存管控
                    { 
                    
                    // This pass runs before the TransactionScope opens and writes nothing. It
                    // reads each item's StockNow and ItemName and rejects the whole request at the
                    // first line whose AmountOut exceeds current stock. For example, StockNow 5
                    // with AmountOut 8 fails, and the message carries that item's name.
                    JArray jArray = (JArray)JsonConvert.DeserializeObject(BuyMessage);
                    for (int i = 0; i < jArray.Count; i++)
                    {
                        float AmountOutCh = Convert.ToSingle(jArray[i]["AmountOut"].ToString());

                        // Lines with a zero amount are skipped here and again in the insert loop,
                        // so they never reach stock or order tables.
                        if (AmountOutCh != 0)
                        {
                            int ItemID0 = Convert.ToInt32(jArray[i]["ItemID"].ToString());
                            string sqlStr_0 = string.Format("select StockNow,ItemName from [WhItem] where CorpId={0} and ItemID={1}", corpId, ItemID0);
                            DataRow dr0 = DbHelper.ExecuteDataRow(Global.ConnStr, sqlStr_0);
                            float StockNow0 = Convert.ToSingle(dr0["StockNow"].ToString());
                            string ItemName0 = Convert.ToString(dr0["ItemName"].ToString());
                            if (StockNow0 < AmountOutCh)
                            {
                                editResponse.message = "新增失败，" + ItemName0 + "库存不足，根据公司要求，不能负库存出库！";
                                editResponse.statusCode = "error";
                                return editResponse;
                            }
                        }
                    }
                    }
                }

                
                // The counter update, header insert, detail inserts and stock and order updates
                // are kept or undone together. Connections opened inside this scope enlist in its
                // transaction. Returning or throwing before scope.Complete() disposes the scope
                // and rolls that work back.
                using (TransactionScope scope = new TransactionScope()) {
                SqlParameter[] parameters1 = { new SqlParameter("@CorpID",corpId) };
                // OUTPUT deleted.AutoCK returns the counter as it was before the increment. For
                // example, a stored 41 becomes 42 and 41 is returned.
                string sqlStr1 = "update [Corp] set AutoCK=AutoCK+1 output deleted.AutoCK where CorpId=@CorpId";
                int AutoCK = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlStr1, parameters1);

                // The returned value is incremented again, so the number matches the counter now
                // stored. Using the earlier example, 41 gives "42", padded to "00000042", and the
                // last six characters give "000042". A value of seven or more digits keeps only
                // its last six; for example, 1000000 gives "000000".
                string WhsNumCh = Convert.ToString(AutoCK + 1);
                WhsNumCh = "000000" + WhsNumCh;
                WhsNumCh = WhsNumCh.Substring(WhsNumCh.Length - 6, 6);
                string orderTime = System.DateTime.Now.ToString("yyyy");
                // The final number is "CK", then the current four-digit year, then the six-digit
                // sequence. The year comes from the server clock, not from WhsDate.
                string WhsNum = "CK" + orderTime + WhsNumCh;

                FileHelper.WriteFile("进入新增状态");


                sqlStr1 = "select UnitID from PuOrder where OrderNum=@OrderNum and CorpID=@CorpID";
                SqlParameter[] parametersUnit = { new SqlParameter("@OrderNum", LinkNum), new SqlParameter("@CorpID", corpId) };
                // UnitID is taken from the purchase order header that matches LinkNum within the
                // same company, and is copied onto the warehouse header.
                int UnitID = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlStr1, parametersUnit);
  
                // DepotID holds 0 and is reused for the DepotID, UnitAddrID and HrID header
                // columns.
                int DepotID = 0;
                float zero = 0;
                DateTime timeNow = System.DateTime.Now;
         

                // The header carries zero CashIn and CashOut; the line values go only into the
                // detail rows. Locked is always true, and WhsDate is cut to its date part by
                // .Date.
                SqlParameter[] parameters = {     
											 new SqlParameter("@WhsDate",WhsDate.Date),  
											 new SqlParameter("@WhsNum",WhsNum),
                                             new SqlParameter("@WhsChk",WhsChk), 
											 new SqlParameter("@WhsType",WhsType.BUY_CK),
                                             new SqlParameter("@WhsAbout",WhsAbout),
											 new SqlParameter("@CashIn",zero),
                                             new SqlParameter("@CashOut",zero),
											 new SqlParameter("@DepotID",DepotID),
											 new SqlParameter("@DriverID",DriverID),
                                             new SqlParameter("@DriverNum",DriverNum),
                                             new SqlParameter("@UnitID",UnitID),
											 new SqlParameter("@UnitAddrID",DepotID),
                                             new SqlParameter("@HrID",DepotID),
                                             new SqlParameter("@Locked",true),
											 new SqlParameter("@LinkNum",LinkNum),
                                             new SqlParameter("@iDateMod",timeNow),
                                             new SqlParameter("@iDateAdd",timeNow), 
                                             new SqlParameter("@UserAdd",UserAdd),
                                             new SqlParameter("@CorpID",corpId)
                                            
                                        };

                sqlStr1 = "insert into [WhWhs] ( WhsDate,WhsNum,WhsChk,WhsType,WhsAbout,CashIn,CashOut,DepotID,DriverID,DriverNum,UnitID,UnitAddrID,HrID,Locked,LinkNum,iDateAdd,iDateMod,UserAdd,CorpID) ";
                sqlStr1 += " values( @WhsDate,@WhsNum,@WhsChk,@WhsType,@WhsAbout,@CashIn,@CashOut,@DepotID,@DriverID,@DriverNum,@UnitID,@UnitAddrID,@HrID,@Locked,@LinkNum,@iDateAdd,@iDateMod,@UserAdd,@CorpID) ";

                int ret1 = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlStr1, parameters);
                FileHelper.WriteFile("新增完成=" + ret1);

                // Detail work runs only when the header insert reports at least one affected row.
                // With zero rows the loop is skipped, but the scope still completes, so the
                // counter increment is kept.
                if (ret1 >= 1)
                {
                    // The new header's id is read back by its document number and company. This
                    // relies on the number built above identifying the row just inserted.
                    sqlStr1 = "Select WhsID From [WhWhs] where WhsNum=@WhsNum and CorpID=@CorpID";
                    SqlParameter[] parametersNum = { new SqlParameter("@WhsNum", WhsNum), new SqlParameter("@CorpID", corpId) };
                    int WhsID = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlStr1, parametersNum);

                    FileHelper.WriteFile("新增BuyMessage =" + BuyMessage);
                    // The JSON array is parsed a second time here, independently of the
                    // stock-check pass above. That pass runs only under the negative-stock
                    // setting.
                    JArray jArray = (JArray)JsonConvert.DeserializeObject(BuyMessage);
                    for (int i = 0, cn = jArray.Count; i < cn; i++)
                    {
                        float AmountOutCh = Convert.ToSingle(jArray[i]["AmountOut"].ToString());

                        if (AmountOutCh != 0)
                        {
                            // Each line must carry DetailID, ItemID and DetailPrice as well as
                            // AmountOut. A missing property makes the indexer return null, and the
                            // ToString call on it throws into the catch. That rolls back
                            // everything written so far.
                            int DetailID = Convert.ToInt32(jArray[i]["DetailID"].ToString());
                            int ItemID = Convert.ToInt32(jArray[i]["ItemID"].ToString());
                            float DetailPrice = Convert.ToSingle(jArray[i]["DetailPrice"].ToString());
                            FileHelper.WriteFile("当前出库为=" + AmountOutCh);
                            // The detail CashOut is DetailPrice × AmountOut from the request. For
                            // example, price 2.5 and amount 4 give 10.
                            SqlParameter[] parameters2 ={     
											 new SqlParameter("@WhsID",WhsID),
                                             new SqlParameter("@ItemID",ItemID),
                                             new SqlParameter("@AmountIn",zero),
                                             new SqlParameter("@AmountOut",AmountOutCh),
                                             new SqlParameter("@Price",DetailPrice),
                                             new SqlParameter("@CashIn",zero),
                                             new SqlParameter("@CashOut",DetailPrice*AmountOutCh),
                                             new SqlParameter("@iDateAdd",timeNow), 
                                             new SqlParameter("@iDateMod",timeNow), 
                                             new SqlParameter("@CorpID",corpId)
                                            
                                        };
                            sqlStr1 = "insert into [WhWhsDetail] (WhsID,ItemID,AmountIn,AmountOut,Price,CashIn,CashOut,iDateAdd,iDateMod,CorpID) ";
                            sqlStr1 += " values(@WhsID,@ItemID,@AmountIn,@AmountOut,@Price,@CashIn,@CashOut,@iDateAdd,@iDateMod,@CorpID) ";
                            DbHelper.ExecuteNonQuery(Global.ConnStr, sqlStr1, parameters2);

                            SqlParameter[] parameters3 ={     
											 new SqlParameter("@ItemID",ItemID),
                                             new SqlParameter("@StockNow",AmountOutCh),
                                             new SqlParameter("@iDateMod",DateTime.Now),
                                             new SqlParameter("@CorpID",corpId)
                                            
                                        };
                            // Stock is lowered by the line amount with no floor in this statement.
                            // When the stock check above is off, StockNow can go below zero.
                            sqlStr1 = "update [WhItem] set StockNow=StockNow-@StockNow,iDateMod=@iDateMod where ItemID=@ItemID and CorpID=@CorpID ";
                            DbHelper.ExecuteNonQuery(Global.ConnStr, sqlStr1, parameters3);

                            //采购入库中已入库
                            SqlParameter[] parameters4 ={     
											 new SqlParameter("@DetailID",DetailID),
                                             new SqlParameter("@WhsOut",AmountOutCh),
                                             new SqlParameter("@iDateMod",DateTime.Now),
                                             new SqlParameter("@CorpID",corpId)
                                            
                                        };
                            // WhsOut on the matching purchase order line is raised by the amount
                            // just taken out. It accumulates across repeated stock-outs of the
                            // same line.
                            sqlStr1 = "update [PuOrderDetail] set WhsOut=WhsOut+@WhsOut,iDateMod=@iDateMod where DetailID=@DetailID and CorpID=@CorpID ";
                            DbHelper.ExecuteNonQuery(Global.ConnStr, sqlStr1, parameters4);

                            // The price is read back from the purchase order line rather than
                            // taken from the request's DetailPrice. This value, not the request's,
                            // feeds the amount passed on next.
                            sqlStr1 = string.Format("select DetailPrice from [PuOrderDetail] where  DetailID={0} and CorpID={1}", DetailID, corpId);
                             float _DetailPrice = DbHelper.ExecuteScalar<float>(Global.ConnStr, sqlStr1);

                             // Called once per nonzero line with the order number and AmountOut ×
                             // the stored DetailPrice. It runs inside the same TransactionScope as
                             // the writes above.
                             statePuCT_WhsOut(LinkNum, AmountOutCh * _DetailPrice,corpId);
                            // Reaching here for any nonzero line marks the whole response "ok". A
                            // later exception in the loop replaces this with the catch block's
                            // error.
                            editResponse.message = "";
                            editResponse.statusCode = "ok";
                        }
                    }
                }
                // Only reached when nothing above threw or returned. It commits the counter,
                // header, detail, stock and order changes together.
                scope.Complete();
                }
            }
            catch (Exception ex)
            {
                // ex.ToString() includes the exception type, message and stack trace, all of which
                // are returned to the caller in the message.
                editResponse.message = "新增异常 :  " + ex.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;
        }

        /// <summary>
        /// Entry point for a production material issue. It deserializes the XML EditRequest and
        /// passes its data string and corpId to the protected overload.
        /// </summary>
        public  EditResponse AddLadingCk(string requestXml)
        {
            EditResponse editResponse = new EditResponse();
            EditRequest request = (EditRequest)Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string record = request.data;
            int corpId = request.corpId;

            return  AddLadingCk(record,corpId);
        }

        //生产领料出库
        protected EditResponse AddLadingCk(string recordJson, int corpId)
        {
            // Same flow as AddBuyCk, with three differences: there is no linked order, lines carry
            // no price, and the header records HrID instead of driver and unit details. It reads
            // WhWhsLadingCkChk as its setting and shares the AutoCK counter and "CK" prefix, so
            // these documents and purchase stock-outs draw from one number sequence.
            EditResponse editResponse = new EditResponse();
            Dictionary<string, Object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                DateTime WhsDate = Convert.ToDateTime(recordDic["WhsDate"]);
                int HrID = Convert.ToInt32(recordDic["HrID"]);
                string UserAdd = Convert.ToString(recordDic["UserAdd"]);
                string LadingMessage = Convert.ToString(recordDic["LadingMessage"]);
                string WhsAbout = Convert.ToString(recordDic["WhsAbout"]);
                FileHelper.WriteFile("获得数据结束........ ");


                bool isTrue = false;
                // Only WhsAbout (200) and UserAdd (10) are limited here, because this record has
                // no LinkNum or DriverNum.
                if (WhsAbout.Length > 200 || UserAdd.Length > 10)
                {
                    isTrue = true;
                }
                
                if (isTrue)
                {
                    editResponse.message = "字符超过限制！";
                    editResponse.statusCode = "error";
                    return editResponse;
                }

                // As in AddBuyCk, 0 means the setting is missing. A value above 2 enables the
                // optional stock check that follows.
                int WhsChk = SysParameterChk.getSysParameterChk("WhWhsLadingCkChk", corpId);
                if (WhsChk == 0)
                {
                    editResponse.message = "新增失败，没有找到对应状态数据";
                    editResponse.statusCode = "error";
                    return editResponse;
                }

                if (WhsChk > 2)
                {
                    int IsNegativeStock = SysParameterChk.getSysParameterChk("IsNegativeStock", corpId);
                    if (IsNegativeStock == 0)
                    {
                        editResponse.message = "新增失败，没有找到允许负库存状态数据!";
                        editResponse.statusCode = "error";
                        return editResponse;
                    }

                    if (2 == IsNegativeStock)//负库存管控
                    {
                        // This check mirrors AddBuyCk: it runs before the transaction and only
                        // when IsNegativeStock is 2. It stops at the first nonzero line whose
                        // AmountOut exceeds current StockNow.
                        JArray jArray = (JArray)JsonConvert.DeserializeObject(LadingMessage);
                        for (int i = 0; i < jArray.Count; i++)
                        {
                            float AmountOutCh = Convert.ToSingle(jArray[i]["AmountOut"].ToString());

                            if (AmountOutCh != 0)
                            {
                                int ItemID0 = Convert.ToInt32(jArray[i]["ItemID"].ToString());
                                string sqlStr_0 = string.Format("select StockNow,ItemName from [WhItem] where CorpId={0} and ItemID={1}", corpId, ItemID0);
                                DataRow dr0 = DbHelper.ExecuteDataRow(Global.ConnStr, sqlStr_0);
                                float StockNow0 = Convert.ToSingle(dr0["StockNow"].ToString());
                                string ItemName0 = Convert.ToString(dr0["ItemName"].ToString());
                                if (StockNow0 < AmountOutCh)
                                {
                                    editResponse.message = "新增失败，" + ItemName0 + "库存不足，根据公司要求，不能负库存出库！";
                                    editResponse.statusCode = "error";
                                    return editResponse;
                                }
                            }
                        }
                    }
                }

                using (TransactionScope scope = new TransactionScope()) {
                SqlParameter[] parameters1 = { new SqlParameter("@CorpID",corpId) };
                // This is the same counter as the purchase stock-out. For example, a stored 41
                // becomes 42 and the document number ends "000042".
                string sqlStr1 = "update [Corp] set AutoCK=AutoCK+1 output deleted.AutoCK where CorpId=@CorpId";
                int AutoCK = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlStr1, parameters1);

                string WhsNumCh = Convert.ToString(AutoCK + 1);
                WhsNumCh = "000000" + WhsNumCh;
                WhsNumCh = WhsNumCh.Substring(WhsNumCh.Length - 6, 6);
                string orderTime = System.DateTime.Now.ToString("yyyy");
                string WhsNum = "CK" + orderTime + WhsNumCh;

                FileHelper.WriteFile("进入新增状态");

                int DepotID = 0;
                float zero = 0;
                DateTime timeNow = System.DateTime.Now;


                // DriverID, UnitID and UnitAddrID are set to 0, and DriverNum and LinkNum to empty
                // strings. HrID is the only party recorded on this header.
                SqlParameter[] parameters = {     
											 new SqlParameter("@WhsNum",WhsNum),
                                             new SqlParameter("@WhsChk",WhsChk), 
											 new SqlParameter("@WhsDate",WhsDate.Date),
											 new SqlParameter("@WhsType",WhsType.LADING_CK),
                                             new SqlParameter("@WhsAbout",WhsAbout),
                                             new SqlParameter("@CashIn",zero),
											 new SqlParameter("@CashOut",zero),
											 new SqlParameter("@DepotID",DepotID),
											 new SqlParameter("@DriverID",DepotID),
                                             new SqlParameter("@DriverNum",""),
                                             new SqlParameter("@UnitID",DepotID),
											 new SqlParameter("@UnitAddrID",DepotID),
                                             new SqlParameter("@HrID",HrID),
                                             new SqlParameter("@Locked",true),
											 new SqlParameter("@LinkNum",""),
                                             new SqlParameter("@iDateMod",timeNow),
                                             new SqlParameter("@iDateAdd",timeNow), 
                                             new SqlParameter("@UserAdd",UserAdd),
                                             new SqlParameter("@CorpID",corpId)
                                             
                                        };

                sqlStr1 = "insert into [WhWhs] (WhsDate,WhsNum,WhsChk,WhsType,WhsAbout,CashIn,CashOut,DepotID,DriverID,DriverNum,UnitID,UnitAddrID,HrID,Locked,LinkNum,iDateAdd,iDateMod,UserAdd,CorpID) ";
                sqlStr1 += " values(@WhsDate,@WhsNum,@WhsChk,@WhsType,@WhsAbout,@CashIn,@CashOut,@DepotID,@DriverID,@DriverNum,@UnitID,@UnitAddrID,@HrID,@Locked,@LinkNum,@iDateAdd,@iDateMod,@UserAdd,@CorpID) ";

                // The affected-row count is tested inline here rather than logged as in AddBuyCk.
                // The same rule holds: zero rows skips the lines but still completes the scope.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, sqlStr1, parameters) >= 1)
                {
                    sqlStr1 = "Select WhsID From [WhWhs] where WhsNum=@WhsNum and CorpID=@CorpID";
                    SqlParameter[] parametersNum = { new SqlParameter("@WhsNum", WhsNum), new SqlParameter("@CorpID", corpId) };
                    int WhsID = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlStr1, parametersNum);

                    FileHelper.WriteFile("新增出库 =" + LadingMessage);
                    JArray jArray = (JArray)JsonConvert.DeserializeObject(LadingMessage);
                    for (int i = 0, cn = jArray.Count; i < cn; i++)
                    {
                        float AmountOutCh = Convert.ToSingle(jArray[i]["AmountOut"].ToString());
                        // ItemID is converted before the zero-amount test, so a line with
                        // AmountOut 0 still needs a valid ItemID. Without one the conversion
                        // throws and the whole document rolls back.
                        int ItemID = Convert.ToInt32(jArray[i]["ItemID"].ToString());
                        if (AmountOutCh != 0)
                        {
                            // Price, CashIn and CashOut are all zero for these lines. Only the
                            // quantity is recorded.
                            SqlParameter[] parameters2 ={     
											 new SqlParameter("@WhsID",WhsID),
                                             new SqlParameter("@ItemID",ItemID),
                                             new SqlParameter("@AmountIn",zero),
                                             new SqlParameter("@AmountOut",AmountOutCh),
                                             new SqlParameter("@Price",zero),
                                             new SqlParameter("@CashIn",zero),
                                             new SqlParameter("@CashOut",zero),
                                             new SqlParameter("@iDateAdd",timeNow), 
                                             new SqlParameter("@iDateMod",timeNow), 
                                             new SqlParameter("@CorpID",corpId)
                                            
                                        };
                            sqlStr1 = "insert into [WhWhsDetail] (WhsID,ItemID,AmountIn,AmountOut,Price,CashIn,CashOut,iDateAdd,iDateMod,CorpID) ";
                            sqlStr1 += " values(@WhsID,@ItemID,@AmountIn,@AmountOut,@Price,@CashIn,@CashOut,@iDateAdd,@iDateMod,@CorpID) ";
                            DbHelper.ExecuteNonQuery(Global.ConnStr, sqlStr1, parameters2);

                            SqlParameter[] parameters3 ={     
											 new SqlParameter("@ItemID",ItemID),
                                             new SqlParameter("@StockNow",AmountOutCh),
                                             new SqlParameter("@iDateMod",DateTime.Now),
                                             new SqlParameter("@CorpID",corpId)
                                            
                                        };
                            FileHelper.WriteFile("更新开始ItemID=" + ItemID +" AmountOut="+AmountOutCh);
                            // Stock falls by the issued amount. With the stock check off it may
                            // become negative.
                            sqlStr1 = "update [WhItem] set StockNow=StockNow-@StockNow,iDateMod=@iDateMod where ItemID=@ItemID and CorpID=@CorpID ";
                            DbHelper.ExecuteNonQuery(Global.ConnStr, sqlStr1, parameters3);

                            // As in AddBuyCk, "ok" is set only if at least one line is nonzero.
                            editResponse.message = "";
                            editResponse.statusCode = "ok";
                        }
                    }
                }
                scope.Complete();
                }
            }
            catch (Exception ex)
            {
                editResponse.message = "新增异常 :  " + ex.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;
        }




        /// <summary>
        /// Entry point for a production return. It unpacks the XML EditRequest and forwards its
        /// data and corpId to the protected overload.
        /// </summary>
        public EditResponse AddLadingRk(string requestXml)
        {
            EditResponse editResponse = new EditResponse();
            EditRequest request = (EditRequest)Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string record = request.data;
            int corpId = request.corpId;

            return AddLadingRk(record,corpId);
        }

        //生产退料入库
        protected EditResponse AddLadingRk(string recordJson, int corpId)
        {
            // Adds stock back from production. It uses the separate AutoRK counter with an "RK"
            // prefix and raises StockNow for each nonzero line. It has no negative-stock check,
            // because stock only goes up.
            EditResponse editResponse = new EditResponse();
            Dictionary<string, Object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                DateTime WhsDate = Convert.ToDateTime(recordDic["WhsDate"]);
                int HrID = Convert.ToInt32(recordDic["HrID"]);
                string UserAdd = Convert.ToString(recordDic["UserAdd"]);
                string LadingMessage = Convert.ToString(recordDic["LadingMessage"]);
                string WhsAbout = Convert.ToString(recordDic["WhsAbout"]);
              

                bool isTrue = false;
                // Same limits as the material issue: 200 characters for WhsAbout and 10 for
                // UserAdd.
                if (WhsAbout.Length > 200 || UserAdd.Length > 10)
                {
                    isTrue = true;
                }
                if (isTrue)
                {
                    editResponse.message = "字符超过限制！";
                    editResponse.statusCode = "error";
                    return editResponse;
                }


                using (TransactionScope scope = new TransactionScope()) {
                SqlParameter[] parameters1 = { new SqlParameter("@CorpID", corpId) };
                // AutoRK is separate from AutoCK, so return numbers run independently of stock-out
                // numbers. A stored 7 becomes 8 and the number ends "000008".
                string sqlStr1 = "update [Corp] set AutoRK=AutoRK+1 output deleted.AutoRK where CorpId=@CorpId";
                int AutoCK = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlStr1, parameters1);

                string WhsNumCh = Convert.ToString(AutoCK + 1);
                WhsNumCh = "000000" + WhsNumCh;
                WhsNumCh = WhsNumCh.Substring(WhsNumCh.Length - 6, 6);
                string orderTime = System.DateTime.Now.ToString("yyyy");
                string WhsNum = "RK" + orderTime + WhsNumCh;

                FileHelper.WriteFile("进入新增状态");

                int DepotID = 0;
                float zero = 0;
                DateTime timeNow = System.DateTime.Now;
                // Unlike the two stock-outs, this setting is read after the counter has been
                // advanced inside the scope. Returning on 0 disposes the scope without Complete,
                // so the AutoRK increment is rolled back with it.
                int WhsChk = SysParameterChk.getSysParameterChk("WhWhsLadingRkChk", corpId);
                if (WhsChk == 0)
                {
                    editResponse.message = "新增失败，没有找到对应状态数据";
                    editResponse.statusCode = "error";
                    return editResponse;
                }


                // The header layout matches the material issue: only HrID identifies a party, and
                // the money columns are zero.
                SqlParameter[] parameters = {     
											 new SqlParameter("@WhsNum",WhsNum),
                                             new SqlParameter("@WhsChk",WhsChk), 
											 new SqlParameter("@WhsDate",WhsDate.Date),
											 new SqlParameter("@WhsType",WhsType.LADING_RK),
                                             new SqlParameter("@WhsAbout",WhsAbout),
                                             new SqlParameter("@CashIn",zero),
											 new SqlParameter("@CashOut",zero),
											 new SqlParameter("@DepotID",DepotID),
											 new SqlParameter("@DriverID",DepotID),
                                             new SqlParameter("@DriverNum",""),
                                             new SqlParameter("@UnitID",DepotID),
											 new SqlParameter("@UnitAddrID",DepotID),
                                             new SqlParameter("@HrID",HrID),
                                             new SqlParameter("@Locked",true),
											 new SqlParameter("@LinkNum",""),
                                             new SqlParameter("@iDateMod",timeNow),
                                             new SqlParameter("@iDateAdd",timeNow), 
                                             new SqlParameter("@UserAdd",UserAdd),
                                             new SqlParameter("@CorpID",corpId)
                                            
                                        };

                sqlStr1 = "insert into [WhWhs] (WhsDate,WhsNum,WhsChk,WhsType,WhsAbout,CashIn,CashOut,DepotID,DriverID,DriverNum,UnitID,UnitAddrID,HrID,Locked,LinkNum,iDateAdd,iDateMod,UserAdd,CorpID) ";
                sqlStr1 += " values(@WhsDate,@WhsNum,@WhsChk,@WhsType,@WhsAbout,@CashIn,@CashOut,@DepotID,@DriverID,@DriverNum,@UnitID,@UnitAddrID,@HrID,@Locked,@LinkNum,@iDateAdd,@iDateMod,@UserAdd,@CorpID) ";

                int ret1 = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlStr1, parameters);
                FileHelper.WriteFile("新增完成=" + ret1);

                if (ret1 >= 1)
                {
                    sqlStr1 = "Select WhsID From [WhWhs] where WhsNum=@WhsNum and CorpID=@CorpID";
                    SqlParameter[] parametersNum = { new SqlParameter("@WhsNum", WhsNum), new SqlParameter("@CorpID", corpId) };
                    int WhsID = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlStr1, parametersNum);

                    FileHelper.WriteFile("新增BOM =" + LadingMessage);
                    JArray jArray = (JArray)JsonConvert.DeserializeObject(LadingMessage);
                    for (int i = 0, cn = jArray.Count; i < cn; i++)
                    {
                        // The quantity comes from each line's AmountIn property, although it is
                        // held in a variable named AmountOutCh. It is written as AmountIn on the
                        // detail row and added to stock.
                        float AmountOutCh = Convert.ToSingle(jArray[i]["AmountIn"].ToString());
                        // As in the material issue, ItemID is converted before the zero test, so
                        // every line needs a valid ItemID.
                        int ItemID = Convert.ToInt32(jArray[i]["ItemID"].ToString());
                        if (AmountOutCh != 0)
                        {
                            SqlParameter[] parameters2 ={     
											 new SqlParameter("@WhsID",WhsID),
                                             new SqlParameter("@ItemID",ItemID),
                                             new SqlParameter("@AmountIn",AmountOutCh),
                                             new SqlParameter("@AmountOut",zero),
                                             new SqlParameter("@Price",zero),
                                             new SqlParameter("@CashIn",zero),
                                             new SqlParameter("@CashOut",zero),
                                             new SqlParameter("@iDateAdd",timeNow), 
                                             new SqlParameter("@iDateMod",timeNow), 
                                             new SqlParameter("@CorpID",corpId)
                                            
                                        };
                            sqlStr1 = "insert into [WhWhsDetail] (WhsID,ItemID,AmountIn,AmountOut,Price,CashIn,CashOut,iDateAdd,iDateMod,CorpID) ";
                            sqlStr1 += " values(@WhsID,@ItemID,@AmountIn,@AmountOut,@Price,@CashIn,@CashOut,@iDateAdd,@iDateMod,@CorpID) ";
                            DbHelper.ExecuteNonQuery(Global.ConnStr, sqlStr1, parameters2);

                            SqlParameter[] parameters3 ={     
											 new SqlParameter("@ItemID",ItemID),
                                             new SqlParameter("@StockNow",AmountOutCh),
                                             new SqlParameter("@iDateMod",DateTime.Now),
                                             new SqlParameter("@CorpID",corpId)
                                            
                                        };
                            FileHelper.WriteFile("更新开始ItemID=" + ItemID +" AmountIn="+AmountOutCh);
                            // Stock rises by the returned amount. For example, StockNow 3 with a
                            // return of 2 becomes 5.
                            sqlStr1 = "update [WhItem] set StockNow=StockNow+@StockNow,iDateMod=@iDateMod where ItemID=@ItemID and CorpID=@CorpID ";
                            DbHelper.ExecuteNonQuery(Global.ConnStr, sqlStr1, parameters3);
                            // "ok" depends on at least one nonzero AmountIn line being written.
                            editResponse.message = "";
                            editResponse.statusCode = "ok";
                        }
                    }
                }
                // Commits the AutoRK increment, the header, the details and the stock increases
                // together.
                scope.Complete();
                }
            }
            catch (Exception ex)
            {
                editResponse.message = "新增异常 :  " + ex.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;
        }

        /// <summary>
        /// Deserializes the XML EditRequest and hands its data string and corpId to the
        /// two-argument EditProduceRk overload, which produces the returned response.
        /// </summary>
        public EditResponse EditProduceRk(string requestXml)
        {
            EditResponse editResponse = new EditResponse();
            EditRequest request = (EditRequest)Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string record = request.data;
            int corpId = request.corpId;

            return EditProduceRk(record,corpId);
        }

    }
}
