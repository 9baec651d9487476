/*
 * Manages stock-count plans (WhItemInventory) and their item lines (WhItemInventoryDetail) for
 * each company. A factory picks a client-specific subclass, but both are empty and share the base
 * behaviour. Creating a plan takes the next number from the company's AutoPD counter, inserts the
 * header, and reads its ID back by that number. It then inserts one line per item and moves each
 * item's next count date forward. Editing updates the header and then inserts or updates lines,
 * while a separate status call changes only InventoryChk. All reads and writes filter by the
 * corpId passed in.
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
using Newtonsoft.Json.Linq;
namespace prileVex.Wh
{
    #region 盘点计划工厂类


    /// <summary>
    /// Maps the client string to a subclass. The comparison is case-sensitive, so anything other
    /// than exactly PC or Phone, null included, falls back to the PC variant.
    /// </summary>
    internal class ItemInventoryFactory
    {
        public static ItemInventory CreateInstance(string pdClient)
        {
            ItemInventory itemInventory = null;
            if (pdClient == "PC")
            {
                itemInventory = new PcItemInventory();
            }
            else if (pdClient == "Phone")
            {
                itemInventory = new PhoneItemInventory();
            }
            else
            {
                itemInventory = new PcItemInventory();
            }
            return itemInventory;
        }
    }

    #endregion

    #region 盘点计划抽象基类


    internal abstract class ItemInventory : BaseService
    {
        #region override abstract method		


        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();

            //ROW_NUMBER() OVER
            whereDic["CorpID="] = corpId;

            // Only CorpID is forced. Unlike the bought-goods list, no default status or deletion
            // filters are added, so every plan of the company is counted.
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            if (orderText == string.Empty)
            {
                // Without a requested order, plans are numbered newest first by creation time.
                orderText = "order by  iDateAdd DESC ";
            }

            string cmdText = string.Format("select count(0)  from [WhItemInventory] {0}", whereText);

            FileHelper.WriteFile("SQL:" + cmdText);

            int totalCount = 0;
            totalCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, whereParas);

            // The empty result reports 6 columns, the number the page query below selects, so an
            // empty page has the same width as a full one.
            if (totalCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 6;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }
            // Uses the same 1-based window as the other lists: page 2 of size 10 selects row
            // numbers 11 to 20.
            int startRow = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0) startRow = 1;
            int endRow = startRow + pageSize - 1;
            SqlParameter[] cmdParams = new SqlParameter[2];
            cmdParams[0] = new SqlParameter("@RowStart", startRow);
            cmdParams[1] = new SqlParameter("@RowEnd", endRow);

            // Only these six plan columns leave the outer query; row_num and the remaining columns
            // stay inside.
            cmdText = string.Format("select  InventoryDate,InventoryNum,DepotID,InventoryChk,InventoryAbout,InventoryID from (select row_number() over ({0}) as row_num,* from [WhItemInventory] {1}  ) t where row_num  between @RowStart and  @RowEnd", orderText, whereText);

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
                throw new Exception(e.Message);
            }
            return response;
        }


        /// <summary>
        /// Returns every plan that matches the filter rather than a single row, limited to six
        /// columns.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse result = new ViewResponse();
            try
            {
                whereDic["CorpID="] = corpId;
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

                string cmdText = string.Format("select InventoryDate,InventoryNum,InventoryChk,InventoryAbout,DepotID,InventoryID  from [WhItemInventory] {0} ", whereText);

                FileHelper.WriteFile("进入VIEW状态 cmdText=" + whereText);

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


        /// <summary>
        /// Updates a plan header and then its lines. Lines are written only when the header update
        /// found the plan, so an unknown InventoryID, or one belonging to another company, writes
        /// no lines.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse result = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {

                int depotId = Convert.ToInt32(dic["DepotID"]);
                int InventoryId = Convert.ToInt32(dic["InventoryID"]);
                DateTime inventoryDate = Convert.ToDateTime(dic["InventoryDate"]);
                string inventoryAbout = Convert.ToString(dic["InventoryAbout"]);
                string jsonList = Convert.ToString(dic["InventoryItemDetail"]);

                bool bok = false;
                // Remarks longer than 200 characters are rejected before anything is written. A
                // null remark converts to an empty string and passes.
                if (inventoryAbout.Length > 200) bok = true;
                if (bok == true)
                {
                    result.message = "字符超过限制！";
                    result.statusCode = "error";
                    return result;
                }

                FileHelper.WriteFile("进入更新状态");
                DateTime nowDate = DateTime.Now;


                // Only the date part of InventoryDate is stored; the time of day is dropped.
                SqlParameter[] cmdParams = new SqlParameter[]{
                new SqlParameter("@DepotID", depotId),
                new SqlParameter("@InventoryID",InventoryId),
                new SqlParameter("@InventoryDate", inventoryDate.Date),
                new SqlParameter("@InventoryAbout", inventoryAbout),
                new SqlParameter("@iDateMod", nowDate),
                new SqlParameter("@CorpID", corpId)};

                string cmdText = "update [WhItemInventory]  set DepotID=@DepotID,InventoryDate=@InventoryDate,InventoryAbout=@InventoryAbout,iDateMod=@iDateMod where  InventoryID=@InventoryID and CorpID=@CorpID ";

                // r is the number of plan headers updated, and it is 0 when the ID is not found
                // for this company.
                int r = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, cmdParams);

                FileHelper.WriteFile("更新完成=" + r);

                if (r >= 1)
                {
                    // An empty InventoryItemDetail string skips line handling, and the edit still
                    // succeeds.
                    if (jsonList != "")
                    {
                        // Each array element must carry ItemID, DetailID and InventoryStock. A
                        // missing one throws and ends the loop, leaving earlier lines already
                        // written while the response reports an error.
                        JArray IL = (JArray)JsonConvert.DeserializeObject(jsonList);
                        int j = IL.Count;
                        for (int i = 0; i < j; i++)
                        {

                            int itemId = Convert.ToInt32(IL[i]["ItemID"].ToString());
                            int detailId = Convert.ToInt32(IL[i]["DetailID"].ToString());
                            float inventoryStock = Convert.ToSingle(IL[i]["InventoryStock"].ToString());

                            // A DetailID of 0 marks a new line to insert into this plan. Any other
                            // value updates that existing line matched by DetailID and company,
                            // without checking which plan it belongs to. Both paths set
                            // isInventory to true.
                            if (detailId == 0)
                            {
                                SqlParameter[] cmdParams1 = new SqlParameter[]{
                                new SqlParameter("@ItemID", itemId),
                                new SqlParameter("@InventoryID", InventoryId),
                                new SqlParameter("@InventoryStock", inventoryStock),
                                new SqlParameter("@isInventory", true),
                                new SqlParameter("@CorpID", corpId)};
                                cmdText = "insert into [WhItemInventoryDetail] (ItemID,InventoryID,InventoryStock,isInventory, CorpID)";
                                cmdText += " values (@ItemID,@InventoryID,@InventoryStock,@isInventory, @CorpID)";
                                DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, cmdParams1);
                            }
                            else
                            {
                                SqlParameter[] cmdParams1 = new SqlParameter[]{                                
                                new SqlParameter("@InventoryStock", inventoryStock),
                                new SqlParameter("@DetailID", detailId),
                                new SqlParameter("@isInventory", true),
                                new SqlParameter("@CorpID", corpId)};
                                cmdText = "update [WhItemInventoryDetail]  set InventoryStock=@InventoryStock, isInventory=@isInventory  where  DetailID=@DetailID and CorpID=@CorpID ";
                                DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, cmdParams1);
                            }
                        }

                    }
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
        /// Creates a plan with InventoryChk fixed at 2, a generated InventoryNum and its initial
        /// item lines.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse result = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {

                FileHelper.WriteFile("新增开始");

                int depotId = Convert.ToInt32(dic["DepotID"]);
                DateTime inventoryDate = Convert.ToDateTime(dic["InventoryDate"]);
                string inventoryAbout = Convert.ToString(dic["InventoryAbout"]);
                string jsonList = Convert.ToString(dic["InventoryItemDetail"]);

                bool bok = false;
                if (inventoryAbout.Length > 200) bok = true;
                if (bok == true)
                {
                    result.message = "字符超过限制！";
                    result.statusCode = "error";
                    return result;
                }

                DateTime nowDate = DateTime.Now;

                int InventoryChk = 2;

                //------------读取自动生成计划编码 ------------------------
                SqlParameter[] cmdPa = new SqlParameter[]{
                  new SqlParameter("@CorpID", corpId)};
                // The counter is incremented in one statement, and OUTPUT deleted.AutoPD returns
                // the value before the increment, hence the +1 below. Because this runs before the
                // insert, a later failure still uses up a number.
                string cmdTextSyn = "update [Corp] set AutoPD=AutoPD+1 output deleted.AutoPD where CorpId=@CorpId";
                int AutoPD = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdTextSyn, cmdPa);
                string strAutoPD = Convert.ToString(AutoPD + 1);
                // Left-pads to five digits. An old counter of 41 becomes 42 and then 00042, giving
                // PD followed by the year and 00042. Values of five or more digits are used
                // unpadded.
                for (int k = strAutoPD.Length; k < 5; k++)
                {
                    strAutoPD = "0" + strAutoPD;
                }
                // The year comes from the server clock, not from InventoryDate, and the counter
                // itself is not reset per year here.
                string strYear = System.DateTime.Now.ToString("yyyy");
                String strItemInventoryNum = "PD" + strYear + strAutoPD;

                SqlParameter[] cmdParams = new SqlParameter[]{
                new SqlParameter("@DepotID", depotId),
                new SqlParameter("@InventoryDate", inventoryDate.Date),
                new SqlParameter("@InventoryAbout", inventoryAbout),
                new SqlParameter("@InventoryChk", InventoryChk),
                new SqlParameter("@InventoryNum",strItemInventoryNum),
                new SqlParameter("@iDateAdd", nowDate),
                new SqlParameter("@iDateMod", nowDate),
                new SqlParameter("@CorpID", corpId)};
                string cmdText = "insert into [WhItemInventory] (DepotID,InventoryDate,InventoryAbout,InventoryChk,InventoryNum,iDateAdd,iDateMod,CorpID)";
                cmdText += " values (@DepotID,@InventoryDate,@InventoryAbout,@InventoryChk,@InventoryNum,@iDateAdd,@iDateMod,@CorpID)";

                // r is 1 when the header row was inserted; lines are written only after that.
                int r = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, cmdParams);
                FileHelper.WriteFile("新增完成=" + r);

                if (r >= 1)
                {
                    SqlParameter[] cmdPa2 = new SqlParameter[]{
                    new SqlParameter("@CorpID", corpId),
                    new SqlParameter("@InventoryNum", strItemInventoryNum)};
                    // The new InventoryID is found by re-reading the row by its generated number,
                    // which relies on InventoryNum being unique within the company.
                    string cmdTextSyn2 = "select InventoryID from [WhItemInventory] where CorpId=@CorpId and InventoryNum=@InventoryNum";
                    int InventoryId = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdTextSyn2, cmdPa2);

                    JArray IL = (JArray)JsonConvert.DeserializeObject(jsonList);
                    // A null result from deserialising the line list is treated as an empty list,
                    // so the plan is created with no lines.
                    int j = IL != null ? IL.Count : 0;
                    for (int i = 0; i < j; i++)
                    {
                        int itemId = Convert.ToInt32(IL[i]["ItemID"].ToString());
                        float inventoryStock = Convert.ToSingle(IL[i]["InventoryStock"].ToString());

                        // Lines created together with the plan start with isInventory false,
                        // whereas lines added through Edit are set to true.
                        SqlParameter[] cmdParams1 = new SqlParameter[]{
                            new SqlParameter("@InventoryStock", inventoryStock),
                            new SqlParameter("@isInventory", false),
                            new SqlParameter("@ItemID", itemId),
                            new SqlParameter("@InventoryID", InventoryId),
                            new SqlParameter("@CorpID", corpId)};
                        cmdText = "insert into [WhItemInventoryDetail] (InventoryStock,isInventory,ItemID,InventoryID,CorpID)";
                        cmdText += " values (@InventoryStock,@isInventory,@ItemID,@InventoryID,@CorpID)";

                        DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, cmdParams1);

                        // Moves this item's next due count date forward from this plan's date; see
                        // nextItemInventoryDate.
                        nextItemInventoryDate(itemId, inventoryDate, corpId);
                        FileHelper.WriteFile("结束");
                    }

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
        /// Removes the plan's lines before its header, both matched by InventoryID and company.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse result = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                string inventoryId = Convert.ToString(dic["InventoryID"]);
                SqlParameter[] cmdParams = new SqlParameter[2];
                cmdParams[0] = new SqlParameter("@InventoryID", inventoryId);
                cmdParams[1] = new SqlParameter("@CorpID", corpId);

                string strsql = "delete from   [WhItemInventoryDetail] where InventoryID=@InventoryID and CorpID=@CorpID";
                int iTmp = DbHelper.ExecuteNonQuery(Global.ConnStr, strsql, cmdParams);

                strsql = "delete  from [WhItemInventory]   where InventoryID=@InventoryID and CorpID=@CorpID ";


                DbHelper.ExecuteScalar<int>(Global.ConnStr, strsql, cmdParams);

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

        //--------------------------------------------专有部分
        #region 在AWP中设置条件 [盘点结束]

        public EditResponse EditChk(string requestXml)
        {
            // The XML body is deserialised into an EditRequest whose data field holds the JSON
            // record and whose corpId names the company. Both are handed to the private overload.
            EditResponse responseObject = new EditResponse();
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);

            string recordJson = request.data;
            int corpId = request.corpId;

            return EditChk(recordJson, corpId);
        }

        #endregion

        #region 在WEB-ADMIN中设置条件 [盘点结束]


        /// <summary>
        /// Sets InventoryChk to whatever value the record carries, without looking at the current
        /// status. Reports an error when no plan matches the ID and company.
        /// </summary>
        private EditResponse EditChk(string recordJson, int corpId)
        {
            EditResponse result = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                int inventoryId = Convert.ToInt32(dic["InventoryID"]);
                int inventoryChk = Convert.ToInt32(dic["InventoryChk"]);
                SqlParameter[] cmdParams = new SqlParameter[]{
                    new SqlParameter("@InventoryID", inventoryId),
                    new SqlParameter("@InventoryChk", inventoryChk),
                    new SqlParameter("@CorpID", corpId),
                    new SqlParameter("@iDateMod", DateTime.Now)};
                string cmdText = "update [WhItemInventory] set InventoryChk=@InventoryChk,iDateMod=@iDateMod where InventoryID=@InventoryID and CorpID=@CorpID";

                if (DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, cmdParams) >= 1)
                {
                    result.message = "";
                    result.statusCode = "ok";
                }
                else
                {
                    result.message = "状态更新失败";
                    result.statusCode = "error";
                }
            }
            catch (Exception e)
            {
                result.message = e.ToString();
                result.statusCode = "error";
            }
            return result;
        }

        /// <summary>
        /// Reads the item's ItemInventory value as a number of days and stores ItemInventoryDate as
        /// the given date plus that many days. An interval of 30 puts the next count 30 days after
        /// this plan's date, and 0 leaves it on the same day. Only the date part is kept.
        /// </summary>
        public static void nextItemInventoryDate(int itemId, DateTime itemInventoryDate, int corpId)
        {
            string cmdText = string.Format("select ItemInventory from [WhItem] where ItemID={0} and CorpID={1}", itemId, corpId);
            int itemInventory = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText);
            DateTime nextInventoryDate = itemInventoryDate.AddDays(itemInventory);
            SqlParameter[] cmdParams = new SqlParameter[]{
                    new SqlParameter("@ItemID", itemId),
                    new SqlParameter("@CorpID", corpId),
                    new SqlParameter("@ItemInventoryDate", nextInventoryDate.Date)
            };

            cmdText = "update [WhItem] set ItemInventoryDate=@ItemInventoryDate where ItemID=@ItemID and CorpID=@CorpID ";
            DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, cmdParams);
        }

        #endregion

    }



    internal class PhoneItemInventory : ItemInventory
    {

    }

    internal class PcItemInventory : ItemInventory
    {

    }
    #endregion



}
