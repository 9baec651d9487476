/*
 * Reverses and removes warehouse movement records. The public overloads deserialize an EditRequest
 * from XML and pass its JSON data and corpId to the protected overloads, which do the database
 * work. Inside one TransactionScope they delete the WhWhs header, undo the stock change on WhItem,
 * undo the matching quantity on a production plan, plan BOM, sales order or purchase order, and
 * finally delete the WhWhsDetail rows. Every balance update reads its quantities by joining on
 * WhWhsDetail, so those detail rows must still exist until the last step. The outcome is an
 * EditResponse whose statusCode is "ok" or "error".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Transactions;
using prileVex.Helper;

namespace prileVex.Wh
{
    abstract partial class Whs : BaseService
    {
        /// <summary>
        /// Entry point taking the serialized request. Deserialization runs outside any try block,
        /// so malformed XML throws to the caller instead of producing an error response.
        /// </summary>
        public EditResponse DeleteProduceCk(string requestXml)
        {
            EditResponse editResponse = new EditResponse();
            EditRequest editRequest = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = editRequest.data;
            int corpId = editRequest.corpId;
            // data holds the JSON record with LinkNum and WhsID, and corpId limits every statement
            // below to one corporation's rows.
            return DeleteProduceCk(recordJson, corpId);
        }
        /// <summary>
        /// Deletes one record and rolls back its effect on stock and on the linked plan. All
        /// statements run inside one TransactionScope, and the detail rows are removed only after
        /// both balance updates have read them.
        /// </summary>
        protected EditResponse DeleteProduceCk(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            // Parsing happens before the try, so an exception from JObjectToDictionaty reaches the
            // caller rather than becoming an error response.
            Dictionary<String, object> objJson = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                // A missing key makes the Dictionary indexer throw KeyNotFoundException, which the
                // catch below turns into an error response. A null value converts to an empty
                // string here.
                string LinkNum = Convert.ToString(objJson["LinkNum"]);    //计划编号
                // A null WhsID value converts to 0.
                int WhsID = Convert.ToInt32(objJson["WhsID"]);  //出入库ID
                // Work enlisted in this scope commits only if Complete is reached. An exception
                // skips Complete, so disposal rolls that work back.
                using (TransactionScope scope = new TransactionScope()) {
                FileHelper.WriteFile("开始删除........ ");
                // The header is deleted first, and its affected-row count decides whether any
                // balance is touched. WhsID and corpId are both ints at this point, so the
                // formatted SQL holds only numbers.
                string strSql = string.Format("delete [WhWhs] where WhsID={0} and CorpID={1}", WhsID, corpId);
                int iState = DbHelper.ExecuteNonQuery(Global.ConnStr, strSql);
                FileHelper.WriteFile("删除完成,返回状态=" + iState);
                // A count of 0 means no header exists for this WhsID under corpId. In that case no
                // stock or plan balance is changed.
                if (iState >= 1)
                {
                    #region 入库余额修改
                    SqlParameter[] spPlanCode = new SqlParameter[]{
                        new SqlParameter("@PlanNum", LinkNum),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Resolves the plan number to its PlanID within the same corporation. That ID
                    // narrows the plan update below to a single plan.
                    strSql = string.Format("select PlanID from [PdPlan] where PlanNum=@PlanNum and CorpID=@CorpID");
                    int PlanID = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, spPlanCode);

                    SqlParameter[] spCodeAmount = new SqlParameter[]{
                        new SqlParameter("@WhsID", WhsID),
                        new SqlParameter("@iDateMod", DateTime.Now),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Puts outbound quantities back into stock item by item. Example: a detail row
                    // with AmountOut 5 for an item whose StockNow is 20 leaves StockNow at 25.
                    strSql = "update [WhItem] set [WhItem].StockNow+=[WhWhsDetail].AmountOut" +
                                ",[WhItem].iDateMod=@iDateMod" +       //上传日期
                                " from [WhItem] inner join [WhWhsDetail]" +
                                " on [WhItem].ItemID=[WhWhsDetail].ItemID" +
                                " where [WhWhsDetail].WhsID=@WhsID and [WhWhsDetail].CorpID=@CorpID and [WhItem].CorpID=@CorpID";
                    // The update runs through ExecuteScalar and its return value is discarded.
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, spCodeAmount);
                    #endregion

                    #region 修改余额
                    SqlParameter[] spChangeAmount = new SqlParameter[]{
                        new SqlParameter("@PlanID", PlanID),
                        new SqlParameter("@WhsID", WhsID),
                        new SqlParameter("@iDateMod", DateTime.Now),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Lowers the plan's PlanOut by the same quantities, matching plan rows on
                    // ItemID. Example: PlanOut 12 with AmountOut 5 becomes 7. Rows for other plans
                    // or corporations are excluded by the PlanID and CorpID filters.
                    strSql = "update [PdPlan] set [PdPlan].PlanOut-=[WhWhsDetail].AmountOut,[PdPlan].iDateMod=@iDateMod from [PdPlan] inner join [WhWhsDetail] on [PdPlan].ItemID=[WhWhsDetail].ItemID where [WhWhsDetail].WhsID=@WhsID and [PdPlan].PlanID=@PlanID and[WhWhsDetail].CorpID=@CorpID and [PdPlan].CorpID=@CorpID";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, spChangeAmount);
                    #endregion

                    #region 删除详情
                    SqlParameter[] spWhsDetail = new SqlParameter[]{
                        new SqlParameter("@WhsID", WhsID),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Detail rows go last because both updates above join on them. Deleting them
                    // earlier would leave those joins with nothing to match, and the balances
                    // would stay unchanged.
                    strSql = "delete [WhWhsDetail] where WhsID=@WhsID and CorpID=@CorpID";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, spWhsDetail);
                    #endregion

                    editResponse.message = "";
                    editResponse.statusCode = "ok";
                }
                else
                {
                    // Reports that no header row was found. The scope is still completed below,
                    // but nothing has been changed.
                    editResponse.message = "新增失败，没有找到对应数据";
                    editResponse.statusCode = "error";
                }
                // Complete is reached on both branches, so the transaction commits whether or not
                // a header was found.
                scope.Complete();
                }
            }
            catch (Exception ee)
            {
                // The message carries the whole exception text, including its stack trace, after
                // the prefix.
                editResponse.message = "新增异常 :  " + ee.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;
        }

        /// <summary>
        /// Same XML-to-JSON forwarding as the other public wrappers.
        /// </summary>
        public EditResponse DeleteMaterialCk(string requestXml)
        {
            EditResponse editResponse = new EditResponse();
            EditRequest editRequest = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = editRequest.data;
            int corpId = editRequest.corpId;
            return DeleteMaterialCk(recordJson, corpId);
        }
        /// <summary>
        /// Follows the same sequence as DeleteProduceCk. The second balance it reverses is
        /// PdPlanBom.BomOut, with detail rows matched to BOM lines through BomItemID.
        /// </summary>
        protected EditResponse DeleteMaterialCk(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            Dictionary<String, object> objJson = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                string LinkNum = Convert.ToString(objJson["LinkNum"]);    //计划编号
                int WhsID = Convert.ToInt32(objJson["WhsID"]);  //出入库ID
                using (TransactionScope scope = new TransactionScope()) {
                FileHelper.WriteFile("开始删除........ ");
                string strSql = string.Format("delete [WhWhs] where WhsID={0} and CorpID={1}", WhsID, corpId);
                int iState = DbHelper.ExecuteNonQuery(Global.ConnStr, strSql);
                FileHelper.WriteFile("删除完成,返回状态=" + iState);
                // This method has no else branch. When no header is deleted, statusCode and
                // message are left as the new EditResponse holds them.
                if (iState >= 1)
                {
                    #region 入库余额修改
                    SqlParameter[] spPlanCode = new SqlParameter[]{
                        new SqlParameter("@PlanNum", LinkNum),
                        new SqlParameter("@CorpID",corpId)
                    };
                    strSql = string.Format("select PlanID from [PdPlan] where PlanNum=@PlanNum and CorpID=@CorpID");
                    int PlanID = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, spPlanCode);

                    SqlParameter[] spCodeAmount = new SqlParameter[]{
                        new SqlParameter("@WhsID", WhsID),
                        new SqlParameter("@iDateMod", DateTime.Now),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Returns AmountOut to StockNow per item, for every detail row of this WhsID.
                    strSql = "update [WhItem] set [WhItem].StockNow+=[WhWhsDetail].AmountOut" +
                                ",[WhItem].iDateMod=@iDateMod" +       //上传日期
                                " from [WhItem] inner join [WhWhsDetail]" +
                                " on [WhItem].ItemID=[WhWhsDetail].ItemID" +
                                " where [WhWhsDetail].WhsID=@WhsID and [WhWhsDetail].CorpID=@CorpID and [WhItem].CorpID=@CorpID";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, spCodeAmount);
                    #endregion

                    #region 修改余额
                    SqlParameter[] spChangeAmount = new SqlParameter[]{
                        new SqlParameter("@PlanID", PlanID),
                        new SqlParameter("@WhsID", WhsID),
                        new SqlParameter("@iDateMod", DateTime.Now),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Example: a BOM line with BomOut 30 and a detail row with AmountOut 10 for
                    // its BomItemID ends at BomOut 20. Only BOM lines of the resolved PlanID are
                    // affected.
                    strSql = "update [PdPlanBom] set [PdPlanBom].BomOut-=[WhWhsDetail].AmountOut,[PdPlanBom].iDateMod=@iDateMod from [PdPlanBom] inner join [WhWhsDetail] on [PdPlanBom].BomItemID=[WhWhsDetail].ItemID where [WhWhsDetail].WhsID=@WhsID and [PdPlanBom].PlanID=@PlanID and[WhWhsDetail].CorpID=@CorpID and [PdPlanBom].CorpID=@CorpID";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, spChangeAmount);
                    #endregion

                    #region 删除详情
                    SqlParameter[] spWhsDetail = new SqlParameter[]{
                        new SqlParameter("@WhsID", WhsID),
                        new SqlParameter("@CorpID",corpId)
                    };
                    strSql = "delete [WhWhsDetail] where WhsID=@WhsID and CorpID=@CorpID";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, spWhsDetail);
                    #endregion

                    editResponse.message = "";
                    editResponse.statusCode = "ok";
                }
                // Complete is called whether or not the header existed.
                scope.Complete();
                }
            }
            catch (Exception ee)
            {
                editResponse.message = "新增异常 :  " + ee.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;
        }

        /// <summary>
        /// Same XML-to-JSON forwarding as the other public wrappers.
        /// </summary>
        public EditResponse DeleteMaterialRk(string requestXml)
        {
            EditResponse editResponse = new EditResponse();
            EditRequest editRequest = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = editRequest.data;
            int corpId = editRequest.corpId;
            return DeleteMaterialRk(recordJson, corpId);
        }
        /// <summary>
        /// Reverses inbound quantities instead of outbound ones. AmountIn is subtracted from stock
        /// and from PdPlanBom.BomIn, then the detail rows are deleted.
        /// </summary>
        protected EditResponse DeleteMaterialRk(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            Dictionary<String, object> objJson = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                string LinkNum = Convert.ToString(objJson["LinkNum"]);    //计划编号
                int WhsID = Convert.ToInt32(objJson["WhsID"]);  //出入库ID
                // The header delete, both balance updates and the detail delete share this one
                // scope.
                using (TransactionScope scope = new TransactionScope()) {
                FileHelper.WriteFile("开始删除........ ");
                string strSql = string.Format("delete [WhWhs] where WhsID={0} and CorpID={1}", WhsID, corpId);
                int iState = DbHelper.ExecuteNonQuery(Global.ConnStr, strSql);
                FileHelper.WriteFile("删除完成,返回状态=" + iState);
                // With 0 rows deleted, nothing further runs and the response fields stay unset.
                if (iState >= 1)
                {
                    #region 入库余额修改
                    SqlParameter[] spPlanCode = new SqlParameter[]{
                        new SqlParameter("@PlanNum", LinkNum),
                        new SqlParameter("@CorpID",corpId)
                    };
                    strSql = string.Format("select PlanID from [PdPlan] where PlanNum=@PlanNum and CorpID=@CorpID");
                    int PlanID = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, spPlanCode);

                    SqlParameter[] spCodeAmount = new SqlParameter[]{
                        new SqlParameter("@WhsID", WhsID),
                        new SqlParameter("@iDateMod", DateTime.Now),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Takes inbound quantities back out of stock. Example: StockNow 50 with a
                    // detail row of AmountIn 8 becomes 42.
                    strSql = "update [WhItem] set [WhItem].StockNow-=[WhWhsDetail].AmountIn" +
                                ",[WhItem].iDateMod=@iDateMod" +       //上传日期
                                " from [WhItem] inner join [WhWhsDetail]" +
                                " on [WhItem].ItemID=[WhWhsDetail].ItemID" +
                                " where [WhWhsDetail].WhsID=@WhsID and [WhWhsDetail].CorpID=@CorpID and [WhItem].CorpID=@CorpID";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, spCodeAmount);
                    #endregion

                    #region 修改余额
                    SqlParameter[] spChangeAmount = new SqlParameter[]{
                        new SqlParameter("@PlanID", PlanID),
                        new SqlParameter("@WhsID", WhsID),
                        new SqlParameter("@iDateMod", DateTime.Now),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Lowers BomIn on the plan's BOM lines by AmountIn, joining BomItemID to the
                    // detail's ItemID.
                    strSql = "update [PdPlanBom] set [PdPlanBom].BomIn-=[WhWhsDetail].AmountIn,[PdPlanBom].iDateMod=@iDateMod from [PdPlanBom] inner join [WhWhsDetail] on [PdPlanBom].BomItemID=[WhWhsDetail].ItemID where [WhWhsDetail].WhsID=@WhsID and [PdPlanBom].PlanID=@PlanID and[WhWhsDetail].CorpID=@CorpID and [PdPlanBom].CorpID=@CorpID";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, spChangeAmount);
                    #endregion

                    #region 删除详情
                    SqlParameter[] spWhsDetail = new SqlParameter[]{
                        new SqlParameter("@WhsID", WhsID),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Runs after both updates so that their joins still find the detail rows.
                    strSql = "delete [WhWhsDetail] where WhsID=@WhsID and CorpID=@CorpID";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, spWhsDetail);
                    #endregion

                    editResponse.message = "";
                    editResponse.statusCode = "ok";
                }
                // Completes the scope in both outcomes of the header check.
                scope.Complete();
                }
            }
            catch (Exception ee)
            {
                editResponse.message = "新增异常 :  " + ee.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;
        }

        /// <summary>
        /// Same XML-to-JSON forwarding as the other public wrappers.
        /// </summary>
        public EditResponse DeleteSellCk(string requestXml)
        {
            EditResponse editResponse = new EditResponse();
            EditRequest editRequest = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = editRequest.data;
            int corpId = editRequest.corpId;
            return DeleteSellCk(recordJson, corpId);
        }
        /// <summary>
        /// Here LinkNum is a sales order number rather than a plan number. Besides restoring stock
        /// and lowering SaOrderDetail.WhsOut, the method values the removed quantities at order
        /// prices and passes the negated total to stateSaXS_WhsOut.
        /// </summary>
        protected EditResponse DeleteSellCk(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            Dictionary<String, object> objJson = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                string LinkNum = Convert.ToString(objJson["LinkNum"]);    //订单编号
                int WhsID = Convert.ToInt32(objJson["WhsID"]);  //出入库ID
                using (TransactionScope scope = new TransactionScope()) {
                FileHelper.WriteFile("开始删除........ ");
                string strSql = string.Format("delete [WhWhs] where WhsID={0} and CorpID={1}", WhsID, corpId);
                int iState = DbHelper.ExecuteNonQuery(Global.ConnStr, strSql);
                FileHelper.WriteFile("删除完成,返回状态=" + iState);
                // All order-related work below is skipped when the header delete affects no row.
                if (iState >= 1)
                {
                    #region 入库余额修改
                    SqlParameter[] spCodeAmount = new SqlParameter[]{
                        new SqlParameter("@WhsID", WhsID),
                        new SqlParameter("@iDateMod", DateTime.Now),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Runs before the order lookup. The two steps read WhWhsDetail independently,
                    // so their order does not change the stock result.
                    strSql = "update [WhItem] set [WhItem].StockNow+=[WhWhsDetail].AmountOut" +
                                ",[WhItem].iDateMod=@iDateMod" +       //上传日期
                                " from [WhItem] inner join [WhWhsDetail]" +
                                " on [WhItem].ItemID=[WhWhsDetail].ItemID" +
                                " where [WhWhsDetail].WhsID=@WhsID and [WhWhsDetail].CorpID=@CorpID and [WhItem].CorpID=@CorpID";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, spCodeAmount);

                    SqlParameter[] spOrderCode = new SqlParameter[]{
                        new SqlParameter("@OrderNum", LinkNum),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Resolves the order number to OrderID within the corporation, which limits
                    // the detail update and the price sum to that order.
                    strSql = string.Format("select OrderID from [SaOrder] where OrderNum=@OrderNum and CorpID=@CorpID");
                    int OrderID = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, spOrderCode);

                    SqlParameter[] spChangeAmount = new SqlParameter[]{
                        new SqlParameter("@OrderID", OrderID),
                        new SqlParameter("@WhsID", WhsID),
                        new SqlParameter("@iDateMod", DateTime.Now),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Example: an order line with WhsOut 6 and a detail row with AmountOut 2 for
                    // the same ItemID ends at WhsOut 4.
                    strSql = "update [SaOrderDetail] set [SaOrderDetail].WhsOut-=[WhWhsDetail].AmountOut,[SaOrderDetail].iDateMod=@iDateMod from [SaOrderDetail] inner join [WhWhsDetail] on [SaOrderDetail].ItemID=[WhWhsDetail].ItemID where [WhWhsDetail].WhsID=@WhsID and [SaOrderDetail].OrderID=@OrderID and[WhWhsDetail].CorpID=@CorpID and [SaOrderDetail].CorpID=@CorpID";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, spChangeAmount);

                    SqlParameter[] spAmount = new SqlParameter[]{
                        new SqlParameter("@OrderID",OrderID),
                        new SqlParameter("@WhsID", WhsID),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Values the removed quantities at order-line prices. Example: AmountOut 3 at
                    // DetailPrice 10.5 plus AmountOut 2 at DetailPrice 4 sums to 39.5.
                    strSql = "select SUM([SaOrderDetail].DetailPrice*[WhWhsDetail].AmountOut) " +
                                " from [SaOrderDetail] inner join [WhWhsDetail]" +
                                " on [SaOrderDetail].ItemID=[WhWhsDetail].ItemID" +
                                " where [WhWhsDetail].WhsID=@WhsID and [SaOrderDetail].OrderID=@OrderID and[WhWhsDetail].CorpID=@CorpID and [SaOrderDetail].CorpID=@CorpID";
                    // The sum is read as a float, so large or finely priced totals are subject to
                    // float precision.
                    float amount = DbHelper.ExecuteScalar<float>(Global.ConnStr, strSql, spAmount);
                    // The value is negated, so the example above passes -39.5 together with the
                    // order number and corpId.
                    stateSaXS_WhsOut(LinkNum, -amount, corpId);
                    #endregion

                    #region 删除详情
                    // Detail rows are deleted only after the update and the price sum have read
                    // them. WhsID and corpId are ints, so the formatted SQL contains only numbers.
                    strSql = string.Format("delete [WhWhsDetail] where WhsID={0} and CorpID={1}", WhsID, corpId);
                    DbHelper.ExecuteNonQuery(Global.ConnStr, strSql);
                    #endregion

                    editResponse.message = "";
                    editResponse.statusCode = "ok";
                }
                // The scope completes whether or not a header was deleted.
                scope.Complete();
                }
            }
            catch (Exception ee)
            {
                // On an exception the scope is left without Complete, and the full exception text
                // is returned.
                editResponse.message = "删除异常 :  " + ee.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;
        }

        /// <summary>
        /// Same XML-to-JSON forwarding as the other public wrappers.
        /// </summary>
        public EditResponse DeleteSellRk(string requestXml)
        {
            EditResponse editResponse = new EditResponse();
            EditRequest editRequest = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = editRequest.data;
            int corpId = editRequest.corpId;
            return DeleteSellRk(recordJson, corpId);
        }
        /// <summary>
        /// Mirrors DeleteSellCk for inbound quantities. AmountIn is subtracted from stock and from
        /// SaOrderDetail.WhsIn, valued at order prices, and passed negated to stateSaXT_WhsIn
        /// before the detail rows are removed.
        /// </summary>
        protected EditResponse DeleteSellRk(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            Dictionary<String, object> objJson = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                string LinkNum = Convert.ToString(objJson["LinkNum"]);    //订单编号
                int WhsID = Convert.ToInt32(objJson["WhsID"]);  //出入库ID
                using (TransactionScope scope = new TransactionScope()) {
                FileHelper.WriteFile("开始删除........ ");
                string strSql = string.Format("delete [WhWhs] where WhsID={0} and CorpID={1}", WhsID, corpId);
                int iState = DbHelper.ExecuteNonQuery(Global.ConnStr, strSql);
                FileHelper.WriteFile("删除完成,返回状态=" + iState);
                // With no header deleted, the response stays unset and no balance changes.
                if (iState >= 1)
                {
                    #region 入库余额修改
                    SqlParameter[] spOrderCode = new SqlParameter[]{
                        new SqlParameter("@OrderNum", LinkNum),
                        new SqlParameter("@CorpID", corpId)
                    };
                    strSql = string.Format("select OrderID from [SaOrder] where OrderNum=@OrderNum and CorpID=@CorpID");
                    // OrderID comes from SaOrder by order number within corpId, and both
                    // order-side statements below filter on it.
                    int OrderID = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, spOrderCode);

                    SqlParameter[] spCodeAmount = new SqlParameter[]{
                        new SqlParameter("@WhsID", WhsID),
                        new SqlParameter("@iDateMod", DateTime.Now),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Example: StockNow 40 with a detail row of AmountIn 5 becomes 35.
                    strSql = "update [WhItem] set [WhItem].StockNow-=[WhWhsDetail].AmountIn" +
                                ",[WhItem].iDateMod=@iDateMod" +       //上传日期
                                " from [WhItem] inner join [WhWhsDetail]" +
                                " on [WhItem].ItemID=[WhWhsDetail].ItemID" +
                                " where [WhWhsDetail].WhsID=@WhsID and [WhWhsDetail].CorpID=@CorpID and [WhItem].CorpID=@CorpID";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, spCodeAmount);

                    SqlParameter[] spChangeAmount = new SqlParameter[]{
                        new SqlParameter("@OrderID", OrderID),
                        new SqlParameter("@WhsID", WhsID),
                        new SqlParameter("@iDateMod", DateTime.Now),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Lowers WhsIn per order line by the matching AmountIn, joined on ItemID.
                    strSql = "update [SaOrderDetail] set [SaOrderDetail].WhsIn-=[WhWhsDetail].AmountIn,[SaOrderDetail].iDateMod=@iDateMod from [SaOrderDetail] inner join [WhWhsDetail] on [SaOrderDetail].ItemID=[WhWhsDetail].ItemID where [WhWhsDetail].WhsID=@WhsID and [SaOrderDetail].OrderID=@OrderID and[WhWhsDetail].CorpID=@CorpID and [SaOrderDetail].CorpID=@CorpID";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, spChangeAmount);

                    SqlParameter[] spAmount = new SqlParameter[]{
                        new SqlParameter("@OrderID",OrderID),
                        new SqlParameter("@WhsID", WhsID),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Sums DetailPrice times AmountIn over the order lines that match this
                    // record's items. For example, 4 units at 2.5 give 10.
                    strSql = "select SUM([SaOrderDetail].DetailPrice*[WhWhsDetail].AmountIn) " +
                                " from [SaOrderDetail] inner join [WhWhsDetail]" +
                                " on [SaOrderDetail].ItemID=[WhWhsDetail].ItemID" +
                                " where [WhWhsDetail].WhsID=@WhsID and [SaOrderDetail].OrderID=@OrderID and[WhWhsDetail].CorpID=@CorpID and [SaOrderDetail].CorpID=@CorpID";
                    float amount = DbHelper.ExecuteScalar<float>(Global.ConnStr, strSql, spAmount);
                    // Passes the negated sum, -10 in the example above, with the order number and
                    // corpId.
                    stateSaXT_WhsIn(LinkNum, -amount, corpId);

                    SqlParameter[] spWhsDetail = new SqlParameter[]{
                        new SqlParameter("@WhsID", WhsID),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Last database step, since the update and the sum above both join on these
                    // rows.
                    strSql = "delete [WhWhsDetail] where WhsID=@WhsID and CorpID=@CorpID";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, spWhsDetail);
                    #endregion

                    editResponse.message = "";
                    editResponse.statusCode = "ok";
                }
                // Complete runs in both outcomes of the header check.
                scope.Complete();
                }
            }
            catch (Exception ee)
            {
                editResponse.message = "新增异常 :  " + ee.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;
        }

        /// <summary>
        /// Same XML-to-JSON forwarding as the other public wrappers.
        /// </summary>
        public EditResponse DeleteBuyRk(string requestXml)
        {
            EditResponse editResponse = new EditResponse();
            EditRequest editRequest = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = editRequest.data;
            int corpId = editRequest.corpId;
            return DeleteBuyRk(recordJson, corpId);
        }
        /// <summary>
        /// Purchase-side counterpart of DeleteSellRk. It uses PuOrder and PuOrderDetail, lowers
        /// WhsIn and stock by AmountIn, and passes the negated priced total to statePuCG_WhsIn.
        /// </summary>
        protected EditResponse DeleteBuyRk(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            Dictionary<String, object> objJson = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                string LinkNum = Convert.ToString(objJson["LinkNum"]);    //订单编号
                int WhsID = Convert.ToInt32(objJson["WhsID"]);  //出入库ID
                using (TransactionScope scope = new TransactionScope()) {
                FileHelper.WriteFile("开始删除........ ");
                string strSql = string.Format("delete [WhWhs] where WhsID={0} and CorpID={1}", WhsID, corpId);
                int iState = DbHelper.ExecuteNonQuery(Global.ConnStr, strSql);
                FileHelper.WriteFile("删除完成,返回状态=" + iState);
                // Everything below depends on the header delete having affected at least one row.
                if (iState >= 1)
                {
                    #region 入库余额修改
                    SqlParameter[] spOrderCode = new SqlParameter[]{
                        new SqlParameter("@OrderNum", LinkNum),
                        new SqlParameter("@CorpID", corpId)
                    };
                    // Looks up the purchase order by number within the corporation.
                    strSql = string.Format("select OrderID from [PuOrder] where OrderNum=@OrderNum and CorpID=@CorpID");
                    int OrderID = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, spOrderCode);

                    SqlParameter[] spCodeAmount = new SqlParameter[]{
                        new SqlParameter("@WhsID", WhsID),
                        new SqlParameter("@iDateMod", DateTime.Now),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Example: StockNow 100 with a detail row of AmountIn 25 becomes 75.
                    strSql = "update [WhItem] set [WhItem].StockNow-=[WhWhsDetail].AmountIn" +
                                ",[WhItem].iDateMod=@iDateMod" +       //上传日期
                                " from [WhItem] inner join [WhWhsDetail]" +
                                " on [WhItem].ItemID=[WhWhsDetail].ItemID" +
                                " where [WhWhsDetail].WhsID=@WhsID and [WhWhsDetail].CorpID=@CorpID and [WhItem].CorpID=@CorpID";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, spCodeAmount);

                    SqlParameter[] spChangeAmount = new SqlParameter[]{
                        new SqlParameter("@OrderID", OrderID),
                        new SqlParameter("@WhsID", WhsID),
                        new SqlParameter("@iDateMod", DateTime.Now),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Lowers WhsIn on the purchase order's lines by the matching AmountIn, limited
                    // to this OrderID and corporation.
                    strSql = "update [PuOrderDetail] set [PuOrderDetail].WhsIn-=[WhWhsDetail].AmountIn,[PuOrderDetail].iDateMod=@iDateMod from [PuOrderDetail] inner join [WhWhsDetail] on [PuOrderDetail].ItemID=[WhWhsDetail].ItemID where [WhWhsDetail].WhsID=@WhsID and [PuOrderDetail].OrderID=@OrderID and[WhWhsDetail].CorpID=@CorpID and [PuOrderDetail].CorpID=@CorpID";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, spChangeAmount);

                    SqlParameter[] spAmount = new SqlParameter[]{
                        new SqlParameter("@OrderID",OrderID),
                        new SqlParameter("@WhsID", WhsID),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Example: AmountIn 10 at DetailPrice 1.2 plus AmountIn 5 at DetailPrice 3
                    // sums to 27.
                    strSql = "select SUM([PuOrderDetail].DetailPrice*[WhWhsDetail].AmountIn) " +
                                " from [PuOrderDetail] inner join [WhWhsDetail]" +
                                " on [PuOrderDetail].ItemID=[WhWhsDetail].ItemID" +
                                " where [WhWhsDetail].WhsID=@WhsID and [PuOrderDetail].OrderID=@OrderID and[WhWhsDetail].CorpID=@CorpID and [PuOrderDetail].CorpID=@CorpID";
                    float amount = DbHelper.ExecuteScalar<float>(Global.ConnStr, strSql, spAmount);
                    // Passes -27 for the example above, together with the order number and corpId.
                    statePuCG_WhsIn(LinkNum, -amount, corpId);

                    SqlParameter[] spWhsDetail = new SqlParameter[]{
                        new SqlParameter("@WhsID", WhsID),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Removed last so that the stock update, the order update and the price sum
                    // all still see these rows.
                    strSql = "delete [WhWhsDetail] where WhsID=@WhsID and CorpID=@CorpID";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, spWhsDetail);
                    #endregion

                    editResponse.message = "";
                    editResponse.statusCode = "ok";
                }
                // Completes the scope whether or not a header row was found.
                scope.Complete();
                }
            }
            catch (Exception ee)
            {
                editResponse.message = "新增异常 :  " + ee.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;
        }

        /// <summary>
        /// Deserializes the request and forwards its data and corpId to the protected DeleteBuyCk
        /// overload. XML errors reach the caller directly.
        /// </summary>
        public EditResponse DeleteBuyCk(string requestXml)
        {
            EditResponse editResponse = new EditResponse();
            EditRequest editRequest = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = editRequest.data;
            int corpId = editRequest.corpId;
            return DeleteBuyCk(recordJson, corpId);
        }
    }
}
