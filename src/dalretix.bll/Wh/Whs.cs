/*
 * Reverses the effects of a warehouse document (a WhWhs header row with WhWhsDetail lines) when
 * the document is deleted. Each delete first removes the header row. Only if that removed a row
 * does it undo the stock change using the detail quantities, and then it deletes the detail lines.
 * The detail lines must outlive the stock and order updates because those updates read their
 * amounts. The public overloads unpack an XML EditRequest into a JSON record and a corp id and
 * pass both to the protected worker. Each worker runs inside a TransactionScope and turns any
 * exception into an "error" response.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Transactions;
using prileVex.Helper;
using Newtonsoft.Json.Converters;   //因为用到了JsonConvert.SerializeObject
using Newtonsoft.Json;
/*------------------------------------------------
 * 功能：进销存----采购、销售、生产模块单据 
 *-----------------------------------------------*/
namespace prileVex.Wh
{
    internal abstract partial class Whs : BaseService
    {
        //采购退货出库删除 
        protected EditResponse DeleteBuyCk(string recordJson, int corpId)
        { 
            // The JSON record must carry "LinkNum" (the purchase order number) and "WhsID". Both
            // are read inside the try, so a missing or non-numeric value becomes an "error"
            // response.
            EditResponse res = new EditResponse();
            var dict = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                string linkNum = Convert.ToString(dict["LinkNum"]);
                int whsId = Convert.ToInt32(dict["WhsID"]);
                // Complete is reached whenever nothing throws, even when no header row matched. An
                // exception leaves the scope without Complete.
                using (TransactionScope scope = new TransactionScope()) {
                FileHelper.WriteFile("开始删除........ ");
                string SqlText = string.Format("delete [WhWhs] where WhsID={0} and CorpID={1}",whsId,corpId);
                int count  = DbHelper.ExecuteNonQuery(Global.ConnStr, SqlText);
                FileHelper.WriteFile("删除完成,返回状态=" + count);
                // When no header row matched (count 0), no stock, order or detail changes run, and
                // statusCode is left unset rather than set to "ok".
                if (count >= 1) 
                {
                    //仓库商品数量对应减去
                    SqlParameter[] parms = new SqlParameter[]{
                        new SqlParameter("@OrderNum",linkNum),new SqlParameter("@CorpID",corpId)
                    };
                    // Looks up the purchase order id by its number so that the order-line updates
                    // below touch only that order.
                    SqlText = string.Format("select OrderID from [PuOrder] where OrderNum=@OrderNum and CorpID=@CorpID");
                    int orderId  = DbHelper.ExecuteScalar<int>(Global.ConnStr, SqlText, parms);

                    parms = new SqlParameter[]{new SqlParameter("@WhsID",whsId),
                                              new SqlParameter("@iDateMod",DateTime.Now),new SqlParameter("@CorpID",corpId)
                                              };

                    // Deleting an outbound document returns its goods, so each line's AmountOut is
                    // added back to the item's StockNow. For example, StockNow 50 with AmountOut 8
                    // becomes 58.
                    SqlText = "update [WhItem] set [WhItem].StockNow+=[WhWhsDetail].AmountOut,[WhItem].iDateMod=@iDateMod from [WhItem] inner join [WhWhsDetail] on [WhItem].ItemID=[WhWhsDetail].ItemID where [WhWhsDetail].WhsID=@WhsID and [WhWhsDetail].CorpID=@CorpID and [WhItem].CorpID=@CorpID";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, SqlText, parms);

                    //采购订单订货数量减少
                    parms = new SqlParameter[]{new SqlParameter("@OrderID",orderId),new SqlParameter("@WhsID",whsId),
                                              new SqlParameter("@iDateMod",DateTime.Now),new SqlParameter("@CorpID",corpId)};

                    // Reduces the WhsOut of the matching order lines by the same amounts. For
                    // example, WhsOut 8 minus AmountOut 8 leaves 0.
                    SqlText = "update [PuOrderDetail] set [PuOrderDetail].WhsOut-=[WhWhsDetail].AmountOut,[PuOrderDetail].iDateMod=@iDateMod from [PuOrderDetail] inner join [WhWhsDetail] on [PuOrderDetail].ItemID=[WhWhsDetail].ItemID where [WhWhsDetail].WhsID=@WhsID and [PuOrderDetail].OrderID=@OrderID and[WhWhsDetail].CorpID=@CorpID and [PuOrderDetail].CorpID=@CorpID";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, SqlText, parms);

                    parms = new SqlParameter[]{new SqlParameter("@OrderID",orderId),
                                              new SqlParameter("@WhsID",whsId),new SqlParameter("@CorpID",corpId)};
                    // Values the returned quantity at the order's DetailPrice. For example, a line
                    // with AmountOut 8 at 12.5 adds 100 to the sum.
                    SqlText = "select SUM([PuOrderDetail].DetailPrice*[WhWhsDetail].AmountOut) from [PuOrderDetail] inner join [WhWhsDetail] on [PuOrderDetail].ItemID=[WhWhsDetail].ItemID where [WhWhsDetail].WhsID=@WhsID and [PuOrderDetail].OrderID=@OrderID and[WhWhsDetail].CorpID=@CorpID and [PuOrderDetail].CorpID=@CorpID";
                    float amount  = DbHelper.ExecuteScalar<float>(Global.ConnStr, SqlText, parms);

                    // The value is passed negated, for example -100. This call and the SUM above
                    // must run before the detail lines are deleted.
                    statePuCT_WhsOut(linkNum, -amount,corpId);
                    

                    parms = new SqlParameter[]{new SqlParameter("@WhsID",whsId),new SqlParameter("@CorpID",corpId)};
                    // Detail lines go last because every step above reads AmountOut from them.
                    SqlText = "delete [WhWhsDetail] where WhsID=@WhsID and CorpID=@CorpID";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, SqlText, parms);

                    res.message = "";
                    res.statusCode = "ok";
                }
                scope.Complete();
                }
            }
            catch (Exception ex) 
            {
                res.message = "新增异常 :  " + ex.ToString();
                res.statusCode = "error"; ;
            }
            return res;
        }
        //发货单删除
        public EditResponse DeleteLadingCk(string requestXml) 
        {
            EditResponse res = new EditResponse();
            // data holds the JSON record and corpId limits every statement to one company.
            var reqObj = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            var recordJson = reqObj.data;
            var corpId = reqObj.corpId;

            return DeleteLadingCk(recordJson, corpId);
        }
        /// <summary>
        /// Deletes an outbound delivery document: header, stock restoration and detail lines, with
        /// no purchase order adjustments.
        /// </summary>
        protected EditResponse DeleteLadingCk(string recordJson, int corpId) 
        {
            EditResponse res = new EditResponse();
            var dict = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int whsId = Convert.ToInt32(dict["WhsID"]);
                using (TransactionScope scope = new TransactionScope()) {
                string SqlText = string.Format("delete [WhWhs] where WhsID={0} and CorpID={1}", whsId, corpId);
                int count = DbHelper.ExecuteNonQuery(Global.ConnStr, SqlText);
                FileHelper.WriteFile("删除完成,返回状态=" + count);
                if (count >= 1)
                {
                    //仓库商品数量对应减去
                    SqlParameter[] parms = new SqlParameter[]{new SqlParameter("@WhsID",whsId),
                                              new SqlParameter("@iDateMod",DateTime.Now),new SqlParameter("@CorpID",corpId)
                                              };

                    // Adds each line's AmountOut back to StockNow, because the goods never left.
                    SqlText = "update [WhItem] set [WhItem].StockNow+=[WhWhsDetail].AmountOut,[WhItem].iDateMod=@iDateMod from [WhItem] inner join [WhWhsDetail] on [WhItem].ItemID=[WhWhsDetail].ItemID where [WhWhsDetail].WhsID=@WhsID and [WhWhsDetail].CorpID=@CorpID and [WhItem].CorpID=@CorpID";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, SqlText, parms);

                    SqlParameter[] parms2 = new SqlParameter[]{new SqlParameter("@WhsID",whsId),new SqlParameter("@CorpID",corpId)};
                    SqlText = "delete [WhWhsDetail] where WhsID=@WhsID and CorpID=@CorpID";
                    // Runs after the stock update, which still needs these rows.
                    DbHelper.ExecuteNonQuery(Global.ConnStr, SqlText, parms2);

                    res.message = "";
                    res.statusCode = "ok";
                    res.message = "";
                    res.statusCode = "ok";
                }
                scope.Complete();
                }
            }
            catch (Exception ex)
            {
                res.message = "新增异常 :  " + ex.ToString();
                res.statusCode = "error"; ;
            }
            return res;
        }


        public EditResponse DeleteLadingRk(string requestXml)
        {
            EditResponse res = new EditResponse();
            var reqObj = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            var recordJson = reqObj.data;
            var corpId = reqObj.corpId;

            return DeleteLadingRk(recordJson, corpId);
        }
        /// <summary>
        /// Inbound counterpart of the delivery delete: it undoes AmountIn instead of AmountOut.
        /// </summary>
        protected EditResponse DeleteLadingRk(string recordJson, int corpId)
        {
            EditResponse res = new EditResponse();
            var dict = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                FileHelper.WriteFile("开始  ");

                int whsId = Convert.ToInt32(dict["WhsID"]);
                using (TransactionScope scope = new TransactionScope()) {
                string SqlText = string.Format("delete [WhWhs] where WhsID={0} and CorpID={1}", whsId, corpId);
                int count = DbHelper.ExecuteNonQuery(Global.ConnStr, SqlText);
                FileHelper.WriteFile("删除完成,返回状态=" + count);
                if (count >= 1)
                {
                    //仓库商品数量对应减去
                    SqlParameter[] parms = new SqlParameter[]{new SqlParameter("@WhsID",whsId),
                                              new SqlParameter("@iDateMod",DateTime.Now),new SqlParameter("@CorpID",corpId)
                                              };

                    // Removes the stock the inbound document had added. For example, StockNow 58
                    // with AmountIn 8 becomes 50.
                    SqlText = "update [WhItem] set [WhItem].StockNow-=[WhWhsDetail].AmountIn,[WhItem].iDateMod=@iDateMod from [WhItem] inner join [WhWhsDetail] on [WhItem].ItemID=[WhWhsDetail].ItemID where [WhWhsDetail].WhsID=@WhsID and [WhWhsDetail].CorpID=@CorpID and [WhItem].CorpID=@CorpID";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, SqlText, parms);

                    SqlParameter[] parms2 = new SqlParameter[]{new SqlParameter("@WhsID",whsId),new SqlParameter("@CorpID",corpId)};
                    SqlText = "delete [WhWhsDetail] where WhsID=@WhsID and CorpID=@CorpID";
                    // Runs only after the stock update has read AmountIn from these rows.
                    DbHelper.ExecuteNonQuery(Global.ConnStr, SqlText, parms2);

                    res.message = "";
                    res.statusCode = "ok";
                }
                scope.Complete();
                }
            }
            catch (Exception ex)
            {
                res.message = "新增异常 :  " + ex.ToString();
                res.statusCode = "error"; ;
            }
            return res;
        }

        /// <summary>
        /// Check states run from 1 to 4 with no member at 0, so default(WhsChk) matches no named
        /// state.
        /// </summary>
        public enum WhsChk : int
        {
            WHSCHK_OFF = 1,
            WHSCHK_WAIT = 2,
            WHSCHK_CONDUCT = 3,
            WHSCHK_ON = 4,
        }

        /// <summary>
        /// The ten codes form RK/CK pairs per document kind, with RK odd and CK even.
        /// </summary>
        public enum WhsType : int
        {
            SELL_RK = 1,
            SELL_CK = 2,
            BUY_RK = 3,
            BUY_CK = 4,
            PRODUCE_RK = 5,
            PRODUCE_CK = 6,
            MATERIAL_RK = 7,
            MATERIAL_CK = 8,
            LADING_RK = 9,
            LADING_CK = 10,
        }
    }
}
