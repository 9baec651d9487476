/*
 * Serves the bought-goods list of the WhItem table for one company at a time. It pages the list,
 * looks up single rows, flags an existing item as bought or changes its purchase price and tag,
 * and withdraws an item from the list. Every query and update is scoped by the corpId argument,
 * which overrides any CorpID the caller put in the filter. Each write to WhItem is followed by
 * bumping the company's WhItem row in synModule and calling UpdateSyncState. Phone and PC clients
 * get separate concrete subclasses that add nothing, so both run the same code.
 */
using System;

using System.Collections.Generic;


using System.Linq;



using prileVex.Helper;

using prileVex;


using System.Data;


using System.Data.SqlClient;

using Newtonsoft.Json;

using Newtonsoft.Json.Converters;
namespace prileVex.Wh
{
    #region 外购商品物资明细表


    /// <summary>
    /// Being abstract, it is created only through the client subclasses below. It implements the
    /// BaseService operations against WhItem rows, where isBuy marks an item as bought.
    /// </summary>
    internal abstract class ItemBuy : BaseService
    {

        #region override abstract method	
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();

            // Rows are numbered from 1, so page 3 of size 20 gives startRow 41 and endRow 60. A
            // pageIndex of 0 or below is clamped to the first page.
            int startRow = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0) startRow = 1;
            int endRow = startRow + pageSize - 1;

            // Assigning through the indexer replaces any CorpID= entry the caller supplied, so a
            // request cannot page another company's items. This entry and the defaults below are
            // written into the caller's own dictionary.
            whereDic["CorpID="] = corpId;
            // Each default applies only when the caller has not set that field, with or without
            // the = suffix. The defaults are not annulled, bought, ItemChk above 1 and not
            // soft-deleted. A caller can widen the list by passing its own value, for example
            // Annul= 1.
            if (!whereDic.Keys.Contains("Annul") && !whereDic.Keys.Contains("Annul="))
            {
                whereDic.Add("Annul=", 0);
            }
            if (!whereDic.Keys.Contains("isBuy") && !whereDic.Keys.Contains("isBuy="))
            {
                whereDic.Add("isBuy=", 1);
            }
            // ItemChk is recognised only in its > form, so a caller's ItemChk= entry does not
            // suppress the default ItemChk>1.
            if (!whereDic.Keys.Contains("ItemChk>"))
            {
                whereDic.Add("ItemChk>", string.Format("{0}", 1));
            }
            if (!whereDic.Keys.Contains("Deleted") && !whereDic.Keys.Contains("Deleted="))
            {
                whereDic.Add("Deleted=", 0);
            }
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            if (orderText == string.Empty)
            {
                orderText = "order by iDateAdd DESC";
            }

            // The count runs on the same filter first. It is returned as rowCount, the total
            // across all pages rather than the size of this page.
            string cmdText = string.Format("select count(0)  from [WhItem] {0}", whereText);


            int totalCount = 0;

            totalCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, whereParas);

            // With no matching rows the response is ok but carries no data and a column count of
            // 0.
            if (totalCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 0;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }
            SqlParameter[] cmdParams = new SqlParameter[2];
            cmdParams[0] = new SqlParameter("@RowStart", startRow);
            cmdParams[1] = new SqlParameter("@RowEnd", endRow);

            // The order clause sits inside row_number() over (...), so the numbering follows the
            // requested sort. The outer filter keeps row numbers startRow to endRow inclusive.
            cmdText = string.Format("select   *  from (select row_number() over ({0}) as row_num,* from [WhItem] {1}  ) t where row_num  between @RowStart and  @RowEnd", orderText, whereText);

            try
            {
                // The paging parameters are joined with the filter parameters because the filter
                // text is embedded in the inner query.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, cmdParams.Concat(whereParas).ToArray());
                //数据转JSON //转成Newtonsoft的json对象
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());//将数据填充到json的data中
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = totalCount;
                response.columnCount = dt.Columns.Count;
            }
            catch (SqlException e)
            {
                // Only the message is carried over, so callers receive a plain Exception rather
                // than the SqlException.
                throw new Exception(e.Message);
            }
            return response;
        }


        /// <summary>
        /// Adding does not insert a row. It marks an existing WhItem item as bought by setting
        /// isBuy together with the given purchase price and tag, matched by ItemID and company.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse result = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                FileHelper.WriteFile("新增开始");

                // A missing ItemID, BuyPrice or BuyTagID key, or a value that cannot be converted,
                // throws here and is returned through the catch as an error response.
                int itemId = Convert.ToInt32(dic["ItemID"]);
                decimal buyPrice = Convert.ToDecimal(dic["BuyPrice"]);
                int buyTagID = Convert.ToInt32(dic["BuyTagID"]);

                FileHelper.WriteFile("进入更新状态");

                SqlParameter[] cmdParams = new SqlParameter[]{
                new SqlParameter("@ItemID", itemId),
                new SqlParameter("@BuyPrice", buyPrice),
                new SqlParameter("@BuyTagID", buyTagID),
                new SqlParameter("@iDateMod", DateTime.Now),
                new SqlParameter("@isBuy", true),
                new SqlParameter("@CorpID", corpId)};

                string cmdText = "update [WhItem]  set BuyTagID=@BuyTagID,BuyPrice=@BuyPrice,isBuy=@isBuy, iDateMod=@iDateMod where  ItemID=@ItemID and CorpID=@CorpID ";

                int r = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, cmdParams);

                //-------------------更新 syn_module
                SqlParameter[] synCmdParams = new SqlParameter[]{new SqlParameter("@CorpID", corpId)};
                // The sync timestamp and UpdateSyncState run before r is checked, so they fire
                // even when no item matched.
                cmdText = "update [synModule] set ServerTime=Getdate() where TableName='WhItem' and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, synCmdParams);

                UpdateSyncState.updateSyncState(corpId, true);

                FileHelper.WriteFile("新增完成=" + r);


                // r is the affected row count. A value of 0 means no item with that ItemID exists
                // for the company.
                if (r >= 1)
                {
                    result.message = "";
                    result.statusCode = "ok";
                }
                else
                {
                    result.message = "新增失败，没有找到对应数据";
                    result.statusCode = "error";
                }

            }
            catch (Exception e)
            {
                result.message = "新增异常 :  " + e.ToString();
                result.statusCode = "error";
            }

            return result;
        }


        /// <summary>
        /// This is the same update as Add but it leaves isBuy untouched, so it changes price and
        /// tag whether or not the item is currently marked as bought.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {

            EditResponse result = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {

                int itemId = Convert.ToInt32(dic["ItemID"]);
                decimal buyPrice = Convert.ToDecimal(dic["BuyPrice"]);
                int buyTagID = Convert.ToInt32(dic["BuyTagID"]);

                FileHelper.WriteFile("进入更新状态");

                SqlParameter[] cmdParams = new SqlParameter[]{
                new SqlParameter("@ItemID", itemId),
                new SqlParameter("@BuyPrice", buyPrice),
                new SqlParameter("@BuyTagID", buyTagID),
                new SqlParameter("@iDateMod", DateTime.Now),
                new SqlParameter("@CorpID", corpId)};

                string cmdText = "update [WhItem]  set BuyTagID=@BuyTagID,BuyPrice=@BuyPrice, iDateMod=@iDateMod where  ItemID=@ItemID and CorpID=@CorpID ";

                int r = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, cmdParams);

                //-------------------更新 syn_module
                SqlParameter[] synCmdParams = new SqlParameter[]{new SqlParameter("@CorpID", corpId)};
                cmdText = "update [synModule] set ServerTime=Getdate() where TableName='WhItem' and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, synCmdParams);

                UpdateSyncState.updateSyncState(corpId, true);

                FileHelper.WriteFile("更新完成=" + r);


                if (r >= 1)
                {
                    result.message = "";
                    result.statusCode = "ok";
                }
                else
                {
                    result.message = "更新失败，没有找到对应数据";
                    result.statusCode = "error";
                }

            }
            catch (Exception e)
            {
                result.message = "更新异常 :  " + e.ToString();
                result.statusCode = "error";
            }

            return result;
        }




        /// <summary>
        /// Returns at most one row, and with no order by the server decides which row comes back
        /// when several match. Errors come back as an error status with empty data instead of an
        /// exception.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {

                whereDic["CorpID="] = corpId;
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

                string cmdText = string.Format("select top(1) * from [WhItem] {0} ", whereText);
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, whereParas);
                //数据转JSON //转成Newtonsoft的json对象
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());//将数据填充到json的data中
                response.message = "";
                response.statusCode = "ok";

            }
            catch (Exception e)
            {
                response.message = "更新异常 :  " + e.ToString();
                response.data = "";
                response.statusCode = "error";
            }

            return response;
        }



        /// <summary>
        /// Withdrawal is refused while any purchase order detail references the item. Otherwise the
        /// item is either soft-deleted or only removed from the bought list, depending on whether
        /// another role still uses it.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse result = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {


                int itemId = Convert.ToInt32(dic["ItemID"]);
                SqlParameter[] cmdParams = new SqlParameter[2];
                cmdParams[0] = new SqlParameter("@ItemID", itemId);
                cmdParams[1] = new SqlParameter("@CorpID", corpId);


                string strselect = "select count(0) from [PuOrderDetail] where ItemID=@ItemID and CorpID=@CorpID ";


                if (0 != DbHelper.ExecuteScalar<int>(Global.ConnStr, strselect, cmdParams))
                {
                    result.message = "该物资存在相关的采购订单，不能删除。";
                    result.statusCode = "error";
                    return result;
                }

                // The query returns the ItemID only if the item is also flagged for selling,
                // tools, lading, material, assets or production. A result of 0 means no other role
                // keeps the item.
                strselect = "select ItemID  from [WhItem] where ItemID=@ItemID and CorpID=@CorpID and ( isSell=1 or isTool=1 or isLading=1 or isMaterial=1 or isAssets=1 or isProduce=1)   ";
                if (DbHelper.ExecuteScalar<int>(Global.ConnStr, strselect, cmdParams) == 0)
                {
                    // No other role uses the item, so the row stays in the table but Deleted=1
                    // hides it from Page's default filter.
                    strselect = "update [WhItem] set Deleted=1,iDateMod=Getdate() where ItemID=@ItemID and CorpID=@CorpID ";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, strselect, cmdParams);
                    FileHelper.WriteFile("虚拟删除完成");
                }
                else
                {


                    // Another role still needs the item, so only isBuy is cleared. The row then
                    // drops out of this list because Page defaults to isBuy=1.
                    strselect = "update [WhItem]  set isBuy=0,iDateMod=Getdate() where ItemID=@ItemID and CorpID=@CorpID ";

                    DbHelper.ExecuteNonQuery(Global.ConnStr, strselect, cmdParams);

                    FileHelper.WriteFile("更新属性完成");
                }

                //-------------------更新 syn_module
                SqlParameter[] synCmdParams = new SqlParameter[]{new SqlParameter("@CorpID", corpId)};
                strselect = "update [synModule] set ServerTime=Getdate() where TableName='WhItem' and CorpID=@CorpID ";


                DbHelper.ExecuteScalar<int>(Global.ConnStr, strselect, synCmdParams);

                UpdateSyncState.updateSyncState(corpId, true);



                // This ok message is returned whichever branch ran, including when no row matched
                // the ItemID.
                result.message = "已执行删除操作。";
                result.statusCode = "ok";

            }
            catch (Exception e)
            {
                result.message = "更新异常 :  " + e.ToString();
                result.statusCode = "error";
            }
            return result;
        }

        #endregion
    }



    /// <summary>
    /// Adds nothing to ItemBuy, so this class and PcItemBuy behave identically.
    /// </summary>
    internal class PhoneItemBuy : ItemBuy
    {

    }

    internal class PcItemBuy : ItemBuy
    {

    }

    #endregion

}
