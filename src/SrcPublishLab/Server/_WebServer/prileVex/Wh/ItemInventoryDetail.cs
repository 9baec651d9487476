/*
 * Provides paging, single-row lookup, insert, stock update and removal for individual stock-count
 * lines in WhItemInventoryDetail, each restricted to the company passed as corpId. A factory maps
 * the client string to one of two subclasses that add nothing, so PC and Phone callers run the
 * same code. Results and failures come back as response objects with statusCode ok or error. The
 * exception is a database error while reading a page, which is rethrown.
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
    #region 盘点计划明细类工厂

    internal class ItemInventoryDetailFactory
    {
        /// <summary>
        /// Exactly PC or Phone picks the matching subclass, and any other value, null included,
        /// gets the PC one.
        /// </summary>
        public static ItemInventoryDetail CreateInstance(string pdClient)
        {
            ItemInventoryDetail itemInventoryDetail = null;
            switch (pdClient)
            {
                case "PC":
                    itemInventoryDetail = new PcItemInventoryDetail();
                    break;
                case "Phone":
                    itemInventoryDetail = new PhoneItemInventoryDetail();
                    break;
                default:

                    itemInventoryDetail = new PcItemInventoryDetail();
                    break;
            }
            return itemInventoryDetail;
        }
    }

    #endregion

    #region 盘点计划抽象基类

    internal abstract class ItemInventoryDetail : BaseService
    {

        #region override abstract method		

        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();
            // Rows are 1-based, so page 1 of size 50 covers rows 1 to 50. A pageIndex of 0 or
            // below is treated as page 1.
            int startRow = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0) startRow = 1;
            int endRow = startRow + pageSize - 1;

            // Overwrites any CorpID= entry the caller passed, and this change lands in the
            // caller's dictionary.
            whereDic["CorpID="] = corpId;

            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            if (orderText == string.Empty)
            {
                // Without a requested order, lines are numbered by most recent modification first.
                orderText = "order by iDateMod DESC";
            }

            string cmdText = string.Format("select count(0)  from [WhItemInventoryDetail] {0} ", whereText);

            // Debug.WriteLine is compiled in only when the DEBUG symbol is defined, so this SQL
            // trace is absent from release builds.
            System.Diagnostics.Debug.WriteLine("----------------[ItemInventoryDetail] page SQL --------------------");
            System.Diagnostics.Debug.WriteLine(cmdText);

            int totalCount = 0;
            totalCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, whereParas);
            if (totalCount <= 0)
            {
                response.rowCount = 0;
                // The value 4 matches the four columns the page query selects.
                response.columnCount = 4;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }

            SqlParameter[] cmdParams = new SqlParameter[2];
            cmdParams[0] = new SqlParameter("@RowStart", startRow);
            cmdParams[1] = new SqlParameter("@RowEnd", endRow);

            // Column itemID is returned with that lower-case spelling, which is the same key Add
            // reads.
            cmdText = string.Format("select DetailID,itemID,InventoryID,InventoryStock   from (select row_number() over ({0}) as row_num,* from [WhItemInventoryDetail] {1}  ) t where row_num  between @RowStart and  @RowEnd", orderText, whereText);
            System.Diagnostics.Debug.WriteLine("----------------[ItemInventoryDetail] 分页  SQL --------------------");
            System.Diagnostics.Debug.WriteLine(cmdText);
            try
            {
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
                // The SqlException is replaced by a plain Exception whose message is prefixed with
                // --return.
                throw new Exception("--return " + e.Message);
            }
            return response;
        }


        /// <summary>
        /// Inserts one line for an item in a plan. isInventory is not set here, unlike the lines
        /// written by the plan's Add and Edit.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse result = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                // Reads the key itemID, spelled as Page returns it. A missing key or an
                // unconvertible value lands in the catch as an error response.
                int itemId = Convert.ToInt32(dic["itemID"]);
                int InventoryId = Convert.ToInt32(dic["InventoryID"]);
                float InventoryStock = Convert.ToSingle(dic["InventoryStock"]);


                FileHelper.WriteFile("进入更新状态");

                SqlParameter[] cmdParams = new SqlParameter[]{
                new SqlParameter("@itemID", itemId),
                new SqlParameter("@InventoryID", InventoryId),
                new SqlParameter("@InventoryStock", InventoryStock),                
                new SqlParameter("@CorpID", corpId)};

                string cmdText = "insert into [WhItemInventoryDetail] (ItemID,InventoryID,InventoryStock,CorpID)";
                cmdText += " values (@ItemID,@InventoryID,@InventoryStock,@CorpID)";

                int r = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, cmdParams);

                FileHelper.WriteFile("更新完成=" + r);


                if (r >= 1)
                {
                    result.message = "";
                    result.statusCode = "ok";

                }
                else
                {
                    result.message = "新增xml失败，没有找到对应数据";
                    result.statusCode = "error";
                }

            }
            catch (Exception e)
            {
                result.message = "新增明细异常 :  " + e.ToString();
                result.statusCode = "error";
            }

            return result;
        }


        /// <summary>
        /// Changes only InventoryStock on the line matched by DetailID and company.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {

                int DetailID = Convert.ToInt32(dic["DetailID"]);

                float InventoryStock = Convert.ToSingle(dic["InventoryStock"]);


                FileHelper.WriteFile("进入更新状态");

                SqlParameter[] cmdParams = new SqlParameter[] {								
								new SqlParameter("@InventoryStock", InventoryStock),								
								new SqlParameter("@DetailID", DetailID),
								new SqlParameter("@CorpID", corpId)};
                // The CorpID condition keeps a DetailID belonging to another company from being
                // touched; r is then 0 and an error is returned.
                string cmdText = "update [WhItemInventoryDetail]  set InventoryStock=@InventoryStock  where  DetailID=@DetailID and CorpID=@CorpID ";

                int r = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, cmdParams);

                FileHelper.WriteFile("更新完成=" + r);


                if (r >= 1)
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
            catch (Exception e)
            {
                response.message = "更新明细异常 :  " + e.ToString();
                response.statusCode = "error";
            }

            return response;
        }




        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            System.Diagnostics.Debug.WriteLine("---[WhItemInventoryDetail.View]---");
            ViewResponse result = new ViewResponse();
            try
            {
                whereDic["CorpID="] = corpId;
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

                // Returns at most one row, and with no order by the server decides which row when
                // several match.
                string cmdText = string.Format("select top(1) * from [WhItemInventoryDetail] {0} ", whereText);
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, whereParas);
                //数据转JSON //转成Newtonsoft的json对象
                result.data = JsonConvert.SerializeObject(dt, new DataTableConverter());//将数据填充到json的data中
                result.message = "";
                result.statusCode = "ok";

            }
            catch (Exception e)
            {
                result.message = "更新异常 :  " + e.ToString();
                result.data = "";
                result.statusCode = "error";
            }

            return result;
        }



        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse result = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                // A missing or non-numeric DetailID throws here and is returned through the catch
                // as an error.
                int DetailID = Convert.ToInt32(dic["DetailID"]);

                SqlParameter[] cmdParams = new SqlParameter[]{
                new SqlParameter("@DetailID", DetailID),
                new SqlParameter("@CorpID", corpId)};

                string strsql = "delete  from [WhItemInventoryDetail]   where DetailID=@DetailID and CorpID=@CorpID ";

                // Any non-negative affected count is treated as success, so removing a DetailID
                // with no match, a count of 0, still reports ok.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, strsql, cmdParams) >= 0)
                {
                    result.message = "已执行删除操作。";
                    result.statusCode = "ok";
                }
                else
                {
                    result.message = "删除操作错误。";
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


        #endregion
    }


    internal class PhoneItemInventoryDetail : ItemInventoryDetail
    {

    }

    internal class PcItemInventoryDetail : ItemInventoryDetail
    {

    }
    #endregion
}
