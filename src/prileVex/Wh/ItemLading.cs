/*
 * Manages the lading attribute of WhItem rows rather than a table of its own: listing, viewing,
 * tagging and untagging items for the caller's corpId. Column and parameter names such as isLading
 * and LadingTagID are built from Kind. Each write to WhItem is followed by stamping the WhItem
 * entry in synModule and calling UpdateSyncState.updateSyncState, and that follow-up runs even
 * when the main update matched no row. ItemLadingFactory picks the client-specific subclass from a
 * client string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Web;

namespace prileVex.Wh
{
    /// <summary>
    /// 物品项下的对象工厂
    /// </summary>
    class ItemLadingFactory
    {
        /// <summary>
        /// Maps "PC" to PcItemLading and "Phone" to PhoneItemLading using a case-sensitive match.
        /// Any other value, null included, falls back to PcItemLading. Both subclasses shown are
        /// empty, so the choice changes only the runtime type.
        /// </summary>
        public static ItemLading CreateInstance(string pdClient)
        {
            ItemLading itemLady = null;
            if (pdClient == "PC")
            {
                itemLady = new PcItemLading();
            }
            else if (pdClient == "Phone")
            {
                itemLady = new PhoneItemLading();
            }
            else
            {
                itemLady = new PcItemLading();
            }

            return itemLady;
        }
    }

    /// <summary>
    /// 物品项下的对象基类（手机端/PC端）
    /// </summary>
    abstract class ItemLading : BaseService
    {
        #region 重载基类方法

        /// <summary>
        /// Name fragment spliced into column and parameter names. With "Lading" the code reads and
        /// writes isLading and LadingTagID, and Delete leaves isLading out of its other-use check.
        /// </summary>
        protected virtual string Kind { get { return "Lading"; } }

        /// <summary>
        /// Lists the caller's items that carry this Kind's flag: it counts the matches, then
        /// fetches one ROW_NUMBER window. Missing default filters are added to the caller's
        /// whereDic in place.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse pageResponse = new PageResponse();
            // Page N spans rows pageSize*(N-1)+1 to pageSize*N. For example, pageIndex 2 with
            // pageSize 10 gives rows 11 to 20, and pageIndex 0 or below is treated as the first
            // page.
            int start = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
            {
                start = 1;
            }

            int end = start + pageSize - 1;
            whereDic["CorpID="] = corpId;
            // When the caller gives no Annul=, ItemChk> or Deleted= key, the listing is limited to
            // Annul=0, Deleted=0 and ItemChk greater than 1.
            if (!whereDic.Keys.Contains("Annul="))
            {
                whereDic.Add("Annul=", 0);
            }
            if (!whereDic.Keys.Contains("is" + Kind))
            {
                // Limits the list to items with this Kind's flag set, e.g. isLading=1.
                whereDic.Add("is" + Kind + "=", 1);
            }
            if (!whereDic.Keys.Contains("ItemChk>"))
            {
                whereDic.Add("ItemChk>", string.Format("{0}", 1));
            }
            if (!whereDic.Keys.Contains("Deleted="))
            {
                whereDic.Add("Deleted=", 0);
            }

            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            // ROW_NUMBER needs an ORDER BY, so newest items by ItemID come first when no ordering
            // is sent.
            if (orderText == string.Empty)
            {
                orderText = "order by ItemID DESC";
            }

            string sql = string.Format("select count(0)  from [WhItem] {0}", whereText);
            int count = 0;
            count = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, whereParas);

            if (count <= 0)
            {
                pageResponse.rowCount = 0;
                pageResponse.columnCount = 0;
                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                return pageResponse;
            }

            SqlParameter[] paras = new SqlParameter[]{
                            new SqlParameter("@RowStart",start),
                            new SqlParameter("@RowEnd",end)
                        };

            // The outer select * keeps row_num, so each returned row carries its position in the
            // full ordered result alongside all WhItem columns.
            sql = string.Format("select *   from " +
            "(select row_number() over ({0}) as row_num,* from [WhItem] {1}  ) t " +
            "where row_num  between @RowStart and  @RowEnd", orderText, whereText);
            try
            {

                DataTable dtResult = DbHelper.ExecuteDataTable(Global.ConnStr, sql, paras.Concat(whereParas).ToArray());

                pageResponse.data = JsonConvert.SerializeObject(dtResult, new DataTableConverter());
                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                pageResponse.rowCount = count;
                pageResponse.columnCount = dtResult.Columns.Count;
            }
            catch (SqlException ex)
            {
                // Only the message survives, and the plain Exception reaches the caller instead of
                // becoming an error response.
                throw new Exception(ex.Message);
            }
           
            return pageResponse;
        }


        /// <summary>
        /// No row is inserted. The existing WhItem row is tagged by setting the Kind tag ID,
        /// setting the Kind flag to true and stamping iDateMod with the application server's clock.
        /// The record must hold ItemID and the Kind tag key, e.g. LadingTagID.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                FileHelper.WriteFile("新增开始");
                int ItemID = Convert.ToInt32(record["ItemID"]);
                int LadingTagID = Convert.ToInt32(record[Kind + "TagID"]);
                FileHelper.WriteFile("进入更新状态");
                SqlParameter[] paras = new SqlParameter[]{
                new SqlParameter("@ItemID",ItemID),
                new SqlParameter("@" + Kind + "TagID",LadingTagID),
                new SqlParameter("@iDateMod",DateTime.Now),
                 new SqlParameter("@is" + Kind,true),
                new SqlParameter("@CorpID",corpId)
                };

                string sql = "update [WhItem]  set " + Kind + "TagID=@" + Kind + "TagID,is" + Kind + "=@is" + Kind + ", iDateMod=@iDateMod where  ItemID=@ItemID and CorpID=@CorpID ";
                int rsCount = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, paras);

                SqlParameter[] paras2 = new SqlParameter[]{
                    new SqlParameter("@CorpID",corpId)
                };
                //更新表最后修改时间
                sql = "update [synModule] set ServerTime=Getdate() where TableName='WhItem' and CorpID=@CorpID ";
                // The synModule statement goes through ExecuteScalar and its result is dropped.
                // This and the sync-state call run before rsCount is checked, so they happen even
                // when no item matched.
                DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, paras2);
                UpdateSyncState.updateSyncState(corpId,true);
                FileHelper.WriteFile("新增完成=" + rsCount);
                if (rsCount >= 1)
                {
                    response.message = "";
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
                response.message = "新增异常 :  " + ex.ToString();
                response.statusCode = "error";
            }

            return response;
        }

        /// <summary>
        /// Changes only the Kind tag ID and iDateMod. Unlike Add, it leaves the Kind flag as it is,
        /// so editing an untagged item does not make it show up in Page.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {      
                int ItemID = Convert.ToInt32(record["ItemID"]);
                int LadingTagID = Convert.ToInt32(record[Kind + "TagID"]);
               
                FileHelper.WriteFile("进入更新状态");                    

                SqlParameter[] paras = new SqlParameter[]{
                new SqlParameter("@ItemID",ItemID),
                new SqlParameter("@" + Kind + "TagID",LadingTagID),
                new SqlParameter("@iDateMod",DateTime.Now),
                new SqlParameter("@CorpID",corpId)
                };

                string sql = "update [WhItem]  set " + Kind + "TagID=@" + Kind + "TagID,iDateMod=@iDateMod where  ItemID=@ItemID and CorpID=@CorpID ";
                int rsCount = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, paras);

                SqlParameter[] paras2 = new SqlParameter[]{
                    new SqlParameter("@CorpID",corpId)
                };
                //更新表最后修改时间
                sql = "update [synModule] set ServerTime=Getdate() where TableName='WhItem' and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, paras2);
                UpdateSyncState.updateSyncState(corpId,true);
                
                FileHelper.WriteFile("更新完成=" + rsCount);
                if (rsCount >= 1)
                {
                    response.message = "";
                    response.statusCode = "ok";
                }
                else
                {
                    response.message = "更新失败，没有找到对应数据";
                    response.statusCode = "error";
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
        /// Returns at most one WhItem row as a JSON array with no Annul, Deleted or Kind filter, so
        /// soft-deleted or untagged items are returned too.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse viewResponse = new ViewResponse();
            try
            {
                whereDic["CorpID="] = corpId;
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string sql = string.Format("select top(1) * from [WhItem] {0} ", whereText);

                DataTable dtResult = DbHelper.ExecuteDataTable(Global.ConnStr, sql, whereParas);
                viewResponse.data = JsonConvert.SerializeObject(dtResult, new DataTableConverter());
                viewResponse.message = "";
                viewResponse.statusCode = "ok";
            }
            catch (Exception ex)
            {
                viewResponse.message = "更新异常 :  " + ex.ToString();
                viewResponse.data = "";
                viewResponse.statusCode = "error";
            }

            return viewResponse;
        }

        /// <summary>
        /// Takes the item off this Kind's list. An item with no other use flag gets Deleted=1;
        /// otherwise only its Kind flag is cleared. iDateMod uses the database clock via Getdate(),
        /// and the response is ok whether or not any row changed.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                int ItemID = Convert.ToInt32(record["ItemID"]);

                SqlParameter[] paras = new SqlParameter[]{
                new SqlParameter("@ItemID",ItemID),
                 new SqlParameter("@CorpID",corpId)
                };

                //检测物品是否发生业务往来
                 string sql = "select ItemID  from [WhItem] where ItemID=@ItemID and CorpID=@CorpID and "+
                 " ( " + string.Join(" or ", new string[] { "isSell", "isTool", "isBuy", "isMaterial", "isAssets", "isProduce", "isLading" }.Where(k => k != "is" + Kind).Select(k => k + "=1")) + ")   " ;

                 // The check ORs every listed use flag except this Kind's; with Lading it tests
                 // isSell, isTool, isBuy, isMaterial, isAssets and isProduce. An item with
                 // isLading=1 and isSell=1 returns its ItemID, so only isLading is cleared. An
                 // item flagged only for lading matches no row, and the soft-delete branch is
                 // taken when the scalar is 0.
                 if (DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, paras) == 0)
                 {
                     //未发生业务往来的标记为删除
                     sql = "update [WhItem] set Deleted=1,iDateMod=Getdate() " +
                         "where ItemID=@ItemID and CorpID=@CorpID ";
                     DbHelper.ExecuteNonQuery(Global.ConnStr, sql, paras);
                     FileHelper.WriteFile("虚拟删除完成");
                 }
                 else
                 {
                     //发生过业务往来的，只取消提货属性
                      sql = "update [WhItem]  set is" + Kind + "=0,iDateMod=Getdate() " +
                         "where ItemID=@ItemID and CorpID=@CorpID ";
                     DbHelper.ExecuteNonQuery(Global.ConnStr, sql, paras);
                     FileHelper.WriteFile("更新属性完成");
                 }


                 SqlParameter[] paras2 = new SqlParameter[]{
                    new SqlParameter("@CorpID",corpId)
                };
                 //更新表最后修改时间
                 sql = "update [synModule] set ServerTime=Getdate() where TableName='WhItem' and CorpID=@CorpID ";
                 DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, paras2);
                 UpdateSyncState.updateSyncState(corpId, true);

                 response.message = "已执行删除操作。";
                 response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                response.message = "更新异常 :  " + ex.ToString();
                response.statusCode = "error";
            }

            return response;
        }
        #endregion
       
    }


    /// <summary>
    /// 手机端对象
    /// </summary>
    class PhoneItemLading : ItemLading
    {
    }

    /// <summary>
    /// pc端对象
    /// </summary>
    class PcItemLading : ItemLading
    {
    }

}
