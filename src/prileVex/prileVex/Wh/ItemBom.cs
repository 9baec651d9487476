/*
 * Pages, adds, edits and deletes bill-of-material rows in WhItemBom for one corporation, as
 * overrides of BaseService methods, and every statement is scoped by CorpID. Add and Edit first
 * look up a clashing row with the same CorpID, BomItemID and ItemID and write only when none
 * exists. They stamp iDateMod with the current time, which ProcessModel.SynTableToClient compares
 * for incremental sync. Add, Edit and Delete turn failures into an EditResponse with statusCode
 * "error", while Page lets its errors reach the caller.
 */
using prileVex.Wh;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using prileVex.Helper;


/*
 * 物料清单里的附件
 */
namespace prileVex.Wh
{
    /// <summary>
    /// 物料清单的抽象类，物料清单处理类应该继承自此类
    /// </summary>
    abstract class ItemBom : BaseService
    {

        /// <summary>
        /// 分页操作
        /// </summary>
        /// <param name="pageIndex">当前索引</param>
        /// <param name="pageSize">每页显示大小或数量</param>
        /// <param name="whereDic">过滤条件</param>
        /// <param name="orderDic">按照什么顺序</param>
        /// <returns></returns>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            // Counts the matching rows first and returns early when there are none, then fetches
            // one page numbered with ROW_NUMBER over the chosen order.
            PageResponse basePageRes = new PageResponse();
            //如果过滤条件中没有 添加CorpID 防止某租户读取到其他租户的未授权数据
            whereDic["CorpID="] = corpId;
            // The tenant entry set just above replaces any CorpID= value the caller sent and
            // changes the caller's dictionary in place. CreateWhereText then builds the WHERE text
            // and parameters that both queries below reuse.
            string dynamic_whereStr = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string dynamic_orderStr = ParshHelper.CreateOrderText(orderDic);
            // With no ordering requested, the newest BomID comes first. The string must be a whole
            // ORDER BY clause because it is placed inside ROW_NUMBER() OVER (...).
            if (dynamic_orderStr == String.Empty)
            {
                dynamic_orderStr = "order by BomID DESC";
            }
            string cmd_text = string.Format("select count(0) from [WhItemBom] {0}", dynamic_whereStr);
            FileHelper.WriteFile("CMD_TEXT=" + cmd_text);
            //查询满足条件的行数
            int rowCount = 0;
            SqlParameter[] ParaArray = new SqlParameter[] { };
            // A failure in this count query is not caught here and reaches the caller unchanged.
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmd_text, ParaArray.Concat(whereParas).ToArray());
            // No matching rows returns ok with rowCount 0 and data left unset.
            if (rowCount <= 0)
            {
                basePageRes.rowCount = 0;
                basePageRes.columnCount = 0;
                basePageRes.message = String.Empty;
                basePageRes.statusCode = "ok";
                return basePageRes;
            }

            //计算开始的行索引
            int rowStart = pageSize * (pageIndex - 1) + 1;
            // Example: pageIndex 3 with pageSize 20 gives rows 41 to 60. A pageIndex of 0 or below
            // is clamped to the first page, so -2 with size 20 yields rows 1 to 20, not -59 to
            // -40. A pageSize of 0 leaves rowEnd below rowStart, so no rows come back.
            if (pageIndex <= 0)
            {
                //如果分页的时候传过来的是小于0；那么设置为1 不管是什么情况下都要返回数据
                rowStart = 1;
            }
            //计算结束行
            int rowEnd = rowStart + pageSize - 1;

            ParaArray = new SqlParameter[] { new SqlParameter("@RowStart", rowStart), new SqlParameter("@RowEnd", rowEnd) };
            // RowIndex numbers only the filtered rows, and the outer select drops it so the client
            // sees just five columns. A page past the end returns an empty table while rowCount
            // still gives the full total.
            cmd_text = String.Format("select BomItemID,BomAmount,isLimit, BomID,ItemID  from (select row_number() over ({0}) as RowIndex,* from [WhItemBom] {1} ) t where RowIndex  between @RowStart and  @RowEnd", dynamic_orderStr, dynamic_whereStr);

            try
            {
                //执行分页操作 得到要返回客户端的数据dt
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmd_text, ParaArray.Concat(whereParas).ToArray());
                basePageRes.data = Newtonsoft.Json.JsonConvert.SerializeObject(dt, new DataTableConverter());
                basePageRes.message = String.Empty;
                basePageRes.statusCode = "ok";
                basePageRes.rowCount = rowCount;
                basePageRes.columnCount = dt.Columns.Count;
            }
            catch (SqlException ex)
            {
                // Only the message is kept; the SqlException's type and error number do not reach
                // the caller.
                throw new Exception(ex.Message);
            }
            return basePageRes;
        }
        /// <summary>
        /// 添加一条物料清单记录
        /// </summary>
        /// <param name="recordJson">要添加的内容json字符串 充当实体</param>
        /// <param name="corpId">租户id</param>
        /// <returns></returns>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dataDic = ParshHelper.JObjectToDictionaty(recordJson);


            try
            {
                // Every field is required. A missing key, or a value Convert cannot parse (isLimit
                // given as the string "1", for instance), lands in the catch and comes back as an
                // error response.
                float BomAmount = Convert.ToSingle(dataDic["BomAmount"]);
                bool isLimit = Convert.ToBoolean(dataDic["isLimit"]);
                int BomItemID = Convert.ToInt32(dataDic["BomItemID"]);
                int ItemID = Convert.ToInt32(dataDic["ItemID"]);
                SqlParameter[] ParaArray = new SqlParameter[] { 
                    new SqlParameter("@CorpID", corpId),
                    new SqlParameter("@BomItemID", BomItemID),
                    new SqlParameter("@BomAmount", BomAmount),
                    new SqlParameter("@ItemID", ItemID),
                };
                // A clash is this corporation already linking this BomItemID to this ItemID;
                // BomAmount and isLimit play no part in the match.
                string cmd_text = "select BomID  from [WhItemBom] where CorpID=@CorpID and BomItemID=@BomItemID and ItemID=@ItemID ";

                FileHelper.WriteFile("DetailID UPDATE开始　BomItemID=" + BomItemID + " isLimit=" + isLimit.ToString());
                //先检查是否存在相同的记录 如果存在就返回错误
                object something = DbHelper.ExecuteScalar(Global.ConnStr, cmd_text, ParaArray);
                // Convert.ToInt32 turns a null result into 0, so this log line also works when no
                // clash was found.
                FileHelper.WriteFile("error_reg====" + Convert.ToInt32(something));
                // A null scalar means the lookup found no row, so the insert may proceed.
                if (something == null)
                {
                    FileHelper.WriteFile("进入新增状态");
                    // One timestamp fills both iDateMod and iDateAdd, so a new record's add and
                    // modify times are equal.
                    DateTime iDateMod = DateTime.Now;

                    ParaArray = new SqlParameter[] { 
                        new SqlParameter("@ItemID", ItemID),
                    new SqlParameter("@BomAmount", BomAmount),
                    new SqlParameter("@BomItemID", BomItemID),
                    new SqlParameter("@isLimit", isLimit),
                    new SqlParameter("@iDateMod", iDateMod),
                    new SqlParameter("@iDateAdd", iDateMod),
                    new SqlParameter("@CorpID", corpId),
                    
                    };
                    cmd_text = String.Format("insert into [WhItemBom] (ItemID,BomAmount,BomItemID,isLimit,iDateMod,iDateAdd,CorpID) values(@ItemID,@BomAmount,@BomItemID,@isLimit,@iDateMod,@iDateAdd,@CorpID)    ");

                    //执行插入操作
                    int res = DbHelper.ExecuteNonQuery(Global.ConnStr, cmd_text, ParaArray);
                    FileHelper.WriteFile("新增完成=" + res);
                    // ExecuteNonQuery returns the affected row count; anything below 1 is reported
                    // as a failure.
                    if (res >= 1)
                    {
                        response.message = String.Empty;
                        response.statusCode = "ok";
                    }
                    else
                    {
                        response.message = "新增失败，没有找到对应数据";
                        response.statusCode = "error";
                    }
                }
                else
                {
                    response.message = "新增失败，已经存在相同的记录。";
                    response.statusCode = "error";

                }

            }
            catch (Exception ex)
            {
                response.message = "新增异常 :  " + ex;
                response.statusCode = "error";

            }
            return response;
        }

        /// <summary>
        /// 更新一条物料清单记录
        /// </summary>
        /// <param name="recordJson">要更新的内容json字符串 充当实体</param>
        /// <param name="corpId">租户id</param>
        /// <returns></returns>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dataDic = ParshHelper.JObjectToDictionaty(recordJson);


            try
            {
                int BomID = Convert.ToInt32(dataDic["BomID"]);
                float BomAmount = Convert.ToSingle(dataDic["BomAmount"]);
                bool isLimit = Convert.ToBoolean(dataDic["isLimit"]);
                int BomItemID = Convert.ToInt32(dataDic["BomItemID"]);
                int ItemID = Convert.ToInt32(dataDic["ItemID"]);
                 SqlParameter[] ParaArray = new SqlParameter[] { 
                    new SqlParameter("@CorpID", corpId),
                    new SqlParameter("@BomItemID", BomItemID),
                    new SqlParameter("@BomAmount", BomAmount),
                    new SqlParameter("@ItemID", ItemID),
                     new SqlParameter("@BomID", BomID),
                };

                // The clash check leaves out the record's own BomID, so saving a record whose
                // pairing is unchanged does not count as a duplicate of itself.
                string cmd_text = "select BomID  from [WhItemBom] where CorpID=@CorpID and BomItemID=@BomItemID and ItemID=@ItemID and BomID!=@BomID";

                //先检查是否存在相同的记录 如果存在就返回错误
                FileHelper.WriteFile("BomID UPDATE开始　BomItemID=" + BomItemID + " isLimit=" + isLimit.ToString() + " BomAmount" + BomAmount);
                object something = DbHelper.ExecuteScalar(Global.ConnStr, cmd_text, ParaArray);
                FileHelper.WriteFile("error_reg====" );
                if (something == null)
                {
                    FileHelper.WriteFile("进入更新状态");
                    DateTime idateMod = DateTime.Now;

                    ParaArray = new SqlParameter[] { 
                    new SqlParameter("@BomID", BomID),
                    new SqlParameter("@CorpID", corpId),
                    new SqlParameter("@BomAmount", BomAmount),
                    new SqlParameter("@isLimit", isLimit),
                    new SqlParameter("@iDateMod", idateMod),
                    new SqlParameter("@BomItemID", BomItemID),
                    };
                    // Only BomItemID, BomAmount, isLimit and iDateMod are written; ItemID takes
                    // part in the clash check but keeps its stored value. Because the match needs
                    // CorpID as well as BomID, another tenant's BomID updates 0 rows and is
                    // reported as not found.
                    cmd_text = String.Format("update [WhItemBom] set BomItemID=@BomItemID,BomAmount=@BomAmount,isLimit=@isLimit,iDateMod=@iDateMod where BomID=@BomID and CorpID=@CorpID ");

                    //执行更新操作
                    if (DbHelper.ExecuteNonQuery(Global.ConnStr, cmd_text, ParaArray) >= 1)
                    {
                        response.message = String.Empty;
                        response.statusCode = "ok";
                    }
                    else
                    {
                        response.message = "更新失败，没有找到对应数据";
                        response.statusCode = "error";
                    }
                }
                else
                {
                    response.message = "更新失败，已经存在相同的记录。";
                    response.statusCode = "error";

                }

            }
            catch (Exception ex)
            {
                response.message = "更新异常 :  " + ex;
                response.statusCode = "error";

            }
            return response;
        }
        /// <summary>
        /// 删除一条物料清单记录
        /// </summary>
        /// <param name="recordJson">要删除的内容json字符串 充当实体</param>
        /// <param name="corpId">租户id</param>
        /// <returns></returns>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dataDic = ParshHelper.JObjectToDictionaty(recordJson);


            try
            {
                // Only BomID is read from the JSON; any other keys are ignored.
                int BomID = Convert.ToInt32(dataDic["BomID"]);

                SqlParameter[] ParaArray = new SqlParameter[] { 
                    new SqlParameter("@BomID", BomID),
                    new SqlParameter("@CorpID", corpId)
                    };
                // Matching on CorpID as well as BomID keeps the delete within the caller's tenant.
                // A BomID that is absent or belongs to another corporation affects 0 rows and is
                // reported as not found.
                string    cmd_text = String.Format("delete [WhItemBom] where BomID=@BomID and CorpID=@CorpID ");

                //执行删除操作
                int res = DbHelper.ExecuteNonQuery(Global.ConnStr, cmd_text, ParaArray);
                FileHelper.WriteFile("删除完成=" + res);
                if (res >= 1)
                {
                    response.message = String.Empty;
                    response.statusCode = "ok";
                }
                else
                {
                    response.message = "删除失败，没有找到对应数据";
                    response.statusCode = "error";
                }

            }
            catch (Exception ex)
            {
                response.message = "更新异常 :  " + ex;
                response.statusCode = "error";

            }
            return response;
        }
    }
}
