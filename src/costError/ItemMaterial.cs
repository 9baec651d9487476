/*
 * Serves material items from the WhItem table for one corporation: a paged list, single-row
 * lookup, flagging an item as material with a category, changing its category, and removing it.
 * Every query is scoped by CorpID, and the list fills in default filters for fields the caller
 * left out. Each write finishes with the same two steps: it bumps the synModule ServerTime row for
 * WhItem and calls UpdateSyncState. Write methods turn exceptions into an error EditResponse. Page
 * lets SqlException escape as a plain Exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using prileVex.Helper;


namespace prileVex.Wh
{
    /// <summary>
    /// 物资选择类
    /// </summary>
    abstract class ItemMaterial : BaseService
    {
        /// <summary>
        /// 物资查询列表
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            //定义返回用的Json

            PageResponse result = new PageResponse();

            //定义行数的起始，终止

            int rowStart = pageSize * (pageIndex - 1) + 1;

            // Example: pageIndex 3, pageSize 20 gives rowStart 41 and rowEnd 60. Any pageIndex of
            // zero or below is treated as page 1.
            if (pageIndex <= 0)

                rowStart = 1;
            int rowEnd = rowStart + pageSize - 1;

            //----------拼凑where条件
            whereDic["CorpID="] = corpId;

            // Defaults are added only when the caller supplied neither the bare key nor its "="
            // form. The caller's dictionary is changed in place, including the forced CorpID.
            if (!whereDic.Keys.Contains("Annul") && !whereDic.Keys.Contains("Annul="))
            {
                whereDic.Add("Annul=", 0); //没有作废的
            }
            if (!whereDic.Keys.Contains("isMaterial") && !whereDic.Keys.Contains("isMaterial="))
            {
                whereDic.Add("isMaterial=", 1); //是物料
            }
            if (!whereDic.Keys.Contains("ItemChk>"))
            {
                whereDic.Add("ItemChk>", string.Format("{0}", 1)); //物资分类必须审核
            }

            if (!whereDic.Keys.Contains("Deleted") && !whereDic.Keys.Contains("Deleted="))
            {
                whereDic.Add("Deleted=", 0); //没有删除的
            }

            // The filter text and its SqlParameters come back together. They must both reach the
            // count query and the page query so the two stay consistent.
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            //Order跟默认的不一样
            string orderText = ParshHelper.CreateOrderText(orderDic);
            // When the caller gives no ordering, newest ItemID comes first. ROW_NUMBER needs some
            // ORDER BY, so this default is required.
            if (orderText == string.Empty)
            {
                orderText = "order by ItemID DESC";
            }
            #region

            //取总行数
            string sqlText = string.Format("select count(0)  from [WhItem] {0}", whereText);
            //总行数
            int total = 0;
            // The total is taken before paging so rowCount reports all matching rows, not just the
            // current page.
            total = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlText, whereParas);
            // With no matches, the response returns early with rowCount and columnCount at 0 and
            // no data. The page query never runs.
            if (total <= 0)
            {
                result.rowCount = 0;
                result.columnCount = 0;
                result.message = "";
                result.statusCode = "ok";
                return result;

            }
            SqlParameter[] parameters =
                   {
                       new SqlParameter("@RowStart",rowStart),
                       new SqlParameter("@RowEnd", rowEnd)
                    };

            // Numbers the filtered rows with ROW_NUMBER in the chosen order, then keeps the
            // inclusive range from @RowStart to @RowEnd.
            sqlText = string.Format(@"select  * from (select row_number() over ({0}) as row_num,* from [WhItem] {1}  ) t where row_num  between @RowStart and  @RowEnd",
                                    orderText,
                                    whereText);

            #endregion

            try
            {
                // The paging parameters are placed before the filter parameters in one array for
                // the single command.
                DataTable table = DbHelper.ExecuteDataTable(Global.ConnStr, sqlText, parameters.Concat(whereParas).ToArray());

                result.data = JsonConvert.SerializeObject(table, new Newtonsoft.Json.Converters.DataTableConverter());
                result.message = "";
                result.statusCode = "ok";
                result.rowCount = total;    //总行数

                result.columnCount = table.Columns.Count;

            }
            catch (SqlException exc)
            {

                // Only the message survives. The original exception type and stack are lost to the
                // caller. Non-SQL exceptions pass through unchanged.
                throw new Exception(exc.Message);
            }



            return result;
        }

        /// <summary>
        /// 新增物资
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse result = new EditResponse();
            Dictionary<string, object> jsonDictionary = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                FileHelper.WriteFile("新增开始");
                // A missing ItemID or MaterialTagID key, or a non-numeric value, throws here. The
                // catch below turns it into an error response.
                int itemID = Convert.ToInt32(jsonDictionary["ItemID"]);

                //物资分类
                int materialTagID = Convert.ToInt32(jsonDictionary["MaterialTagID"]);

                FileHelper.WriteFile("进入更新状态");

                //更新主表
                SqlParameter[] parameters =
                 {
                    new SqlParameter("@ItemID",itemID),
                    new SqlParameter("@MaterialTagID",materialTagID),
                    new SqlParameter("@iDateMod",DateTime.Now), //更新时间
                     new SqlParameter("@isMaterial",true),
                    new SqlParameter("@CorpID",corpId)
                };
                // Creates no row. It marks an existing WhItem row of this corporation as material
                // and sets its category, so the item must already exist.
                string sqlText= @"update [WhItem]  set MaterialTagID=@MaterialTagID,isMaterial=@isMaterial, iDateMod=@iDateMod where  ItemID=@ItemID and CorpID=@CorpID ";


                int rowAffected=DbHelper.ExecuteNonQuery(Global.ConnStr, sqlText, parameters);

                //通知数据更新
                parameters =new SqlParameter[]{
                        new SqlParameter("@CorpID",corpId)};
                // The sync notification runs even when the update matched no row.
                sqlText = @"update [synModule] set ServerTime=Getdate() where TableName='WhItem' and CorpID=@CorpID ";

                DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlText, parameters);

                UpdateSyncState.updateSyncState(corpId, true);
                FileHelper.WriteFile("新增完成=" + rowAffected);
                // Success depends only on at least one row matching ItemID and CorpID.
                if (rowAffected >= 1)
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
            catch (Exception exc)
            {
                result.message = "新增异常 :  " + exc.ToString();
                result.statusCode = "error";

            }


            return result;
        }


        /// <summary>
        /// 编辑物资
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse result = new EditResponse();
            Dictionary<string, object> jsonDictionary = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {

                int itemID = Convert.ToInt32(jsonDictionary["ItemID"]);

                //物资分类
                int materialTagID = Convert.ToInt32(jsonDictionary["MaterialTagID"]);

                FileHelper.WriteFile("进入更新状态");

                //更新主表
                SqlParameter[] parameters =
                 {
                    new SqlParameter("@ItemID",itemID),
                    new SqlParameter("@MaterialTagID",materialTagID),
                    new SqlParameter("@iDateMod",DateTime.Now), //更新时间
                    new SqlParameter("@CorpID",corpId)
                };
                // Same as Add but leaves isMaterial unchanged, so only the category and the
                // modification time move.
                string sqlText = @"update [WhItem]  set MaterialTagID=@MaterialTagID,iDateMod=@iDateMod where  ItemID=@ItemID and CorpID=@CorpID ";

                int rowAffected = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlText, parameters);

                //通知数据更新
                parameters = new SqlParameter[]{
                        new SqlParameter("@CorpID",corpId)};
                sqlText = @"update [synModule] set ServerTime=Getdate() where TableName='WhItem' and CorpID=@CorpID ";

                DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlText, parameters);

                UpdateSyncState.updateSyncState(corpId, true);
                FileHelper.WriteFile("更新完成=" + rowAffected);
                if (rowAffected >= 1)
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
            catch (Exception exc)
            {
                result.message = "更新异常 :  " + exc.ToString();
                result.statusCode = "error";

            }

            return result;

        }


        /// <summary>
        /// 查看物资
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse result = new ViewResponse();

            try
            {
                // The corporation filter is forced in and overrides any caller value for
                // "CorpID=".
                whereDic["CorpID="] = corpId;
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

                // top(1) with no ORDER BY: if several rows match, which one comes back is not
                // fixed. With no match, data is the serialized empty table.
                string sqlText = string.Format(@"select top(1) * from [WhItem] {0} ", whereText);

                DataTable table = DbHelper.ExecuteDataTable(Global.ConnStr, sqlText, whereParas);
                result.data = JsonConvert.SerializeObject(table, new Newtonsoft.Json.Converters.DataTableConverter());


                result.message = "";
                result.statusCode = "ok";

            }
            catch (Exception exc)
            {
                result.message = "更新异常 :  " + exc.ToString();
                result.data = "";
                result.statusCode = "error";

            }
            return result;
        }

        /// <summary>
        /// 删除物资
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse result = new EditResponse();
            Dictionary<string, object> jsonDictionary = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {

                int itemID = Convert.ToInt32(jsonDictionary["ItemID"]);

                SqlParameter[] parameters =
                    {
                        new SqlParameter("@ItemID",itemID),
                        new SqlParameter("@CorpID",corpId)
                    };
                FileHelper.WriteFile("更新属性开始:" + itemID);

                //首先查询是否存在相关的生产领料模板
                string sqlText = @"select count(0) from [PdPlanBom] where BomItemID=@ItemID and CorpID=@CorpID ";
                // Any reference from PdPlanBom blocks removal entirely, before any change is made.
                object objTemp = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlText, parameters);
                if (Convert.ToInt32(objTemp) != 0)
                {
                    result.message = "该物资存在相关的生产领料模板，不能删除。";
                    result.statusCode = "error";
                    return result;
                }

                //如果是非物料就删除了，如果是物料还存在就只是更新属性  如果是物料不存在就删除
                sqlText = @"select ItemID  from [WhItem] where ItemID=@ItemID and CorpID=@CorpID and ( isSell=1 or isTool=1 or isLading=1 or isBuy=1 or isAssets=1 or isProduce=1)   ";
                objTemp = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlText, parameters);

                // With no other role, the row is soft-deleted through Deleted=1. Page excludes
                // such rows by default.
                if (Convert.ToInt32(objTemp) == 0)
                {
                  sqlText = @"update [WhItem] set Deleted=1,iDateMod=Getdate() where ItemID=@ItemID and CorpID=@CorpID ";
                  DbHelper.ExecuteNonQuery(Global.ConnStr, sqlText, parameters);
                  FileHelper.WriteFile("虚拟删除完成");
                  
                }
                else
                {
                    // The item stays for its other uses. Clearing isMaterial removes it from the
                    // material list, whose default filter is isMaterial=1.
                    sqlText = @"update [WhItem]  set isMaterial=0,iDateMod=Getdate() where ItemID=@ItemID and CorpID=@CorpID ";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, sqlText, parameters);
                    FileHelper.WriteFile("更新属性完成");
                }


                //通知数据更新
                parameters = new SqlParameter[]{
                        new SqlParameter("@CorpID",corpId)};
                sqlText = @"update [synModule] set ServerTime=Getdate() where TableName='WhItem' and CorpID=@CorpID ";

                DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlText, parameters);

                UpdateSyncState.updateSyncState(corpId, true);
                // Reported as done whichever branch ran, without checking how many rows were
                // affected.
                result.message = "已执行删除操作。";
                result.statusCode = "ok";
            }
            catch (Exception exc)
            {
                result.message = "更新异常 :  " + exc.ToString();
                result.statusCode = "error";

            }

            return result;
        }


    }
}
