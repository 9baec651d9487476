/*
 * Provides create, read, update and delete over the [PdPlanBow] table, with every query and change
 * limited to the caller's corpId. Page runs a count first and then fetches one page through
 * row_number(). View returns the first matching row. Add refuses a second row with the same PlanID
 * and WorkID before inserting. Edit and Delete match on BowID plus CorpID. Results go back in
 * response objects whose statusCode is "ok" or "error", with table data serialized to JSON through
 * DataTableConverter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using prileVex.Helper;

namespace prileVex.Pd
{
    /// <summary>
    /// 计划工序
    /// </summary>
    abstract class PlanBow : BaseService
    {
        /// <summary>
        /// Returns one page of [PdPlanBow] rows as JSON, and puts the total number of rows matching
        /// the filter in rowCount.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();
            // The corp filter is written into the caller's dictionary itself, so the caller's
            // whereDic also holds the CorpID entry after the call.
            whereDic["CorpID="] = corpId;
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            // CreateOrderText returns an empty string when there is no usable order entry, and
            // paging needs a fixed order, so the default sorts by BowID from highest to lowest.
            if (orderText == string.Empty)
            {
                orderText = "order by BowID DESC";
            }

            // The count uses the same whereText as the page query, so rowCount describes exactly
            // the rows the pages can reach.
            string cmdText = string.Format("select count(0) from [PdPlanBow] {0}", whereText);
            int rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, whereParas);
            // When nothing matches, the method returns at once with zero counts and an ok status,
            // and leaves data unset.
            if (rowCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 0;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }

            // Example: pageIndex 3 and pageSize 20 give rowStart 41 and rowEnd 60. between is
            // inclusive, so that page holds at most 20 rows.
            int rowStart = pageSize * (pageIndex - 1) + 1;
            // A pageIndex of 0 or below is treated as the first page, which gives rows 1 to
            // pageSize.
            if (pageIndex <= 0)
            {
                rowStart = 1;
            }
            int rowEnd = rowStart + pageSize - 1;
            SqlParameter[] paras = { new SqlParameter("@RowStart", rowStart), new SqlParameter("@RowEnd", rowEnd) };
            // orderText goes into row_number() over (...), so the row window follows the chosen
            // order. The outer select lists columns explicitly so that RowIndex is not returned.
            cmdText = string.Format("select BowID,PlanID,WorkID,DeptID,UnitID,BowPriceIn,BowPriceBad,BowAmount,BowIn,BowBad from (select row_number() over ({0}) as RowIndex,* from [PdPlanBow] {1} ) t where RowIndex between @RowStart and @RowEnd", orderText, whereText);
            try
            {
                // The paging parameters and the filter parameters go in one array, because the
                // command text refers to both.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, paras.Concat(whereParas).ToArray());
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = rowCount;
                response.columnCount = dt.Columns.Count;
            }
            catch (SqlException ex)
            {
                // A SQL error reaches the caller as a plain Exception that carries only the
                // message, and no response is returned in that case.
                throw new Exception(ex.Message);
            }
            return response;
        }

        /// <summary>
        /// Returns at most one [PdPlanBow] row for the corp as a JSON table. When nothing matches,
        /// the table is empty and the status is still ok.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {
                whereDic["CorpID="] = corpId;
                string cmdText = string.Format("select top(1) * from [PdPlanBow] {0} ", ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas));
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, whereParas);
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                // Any failure, including a filter that CreateWhereText cannot handle, becomes an
                // error response with the full exception text and empty data.
                response.message = "更新异常 :  " + ex.ToString();
                response.data = "";
                response.statusCode = "error";
            }
            return response;
        }

        /// <summary>
        /// Inserts one [PdPlanBow] row from a JSON record. The JSON must hold PlanID, WorkID,
        /// DeptID, UnitID, BowPriceIn, BowPriceBad and BowAmount. A missing key or a value that
        /// cannot be converted throws inside the try and comes back as an error response.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dataDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int PlanID = Convert.ToInt32(dataDic["PlanID"]);
                int WorkID = Convert.ToInt32(dataDic["WorkID"]);
                int DeptID = Convert.ToInt32(dataDic["DeptID"]);
                int UnitID = Convert.ToInt32(dataDic["UnitID"]);
                float BowPriceIn = Convert.ToSingle(dataDic["BowPriceIn"]);
                float BowPriceBad = Convert.ToSingle(dataDic["BowPriceBad"]);
                float BowAmount = Convert.ToSingle(dataDic["BowAmount"]);

                //验收按 PlanID+WorkID 累计工序数量，同一计划下工序不能重复
                SqlParameter[] paras = { new SqlParameter("@CorpID", corpId), new SqlParameter("@PlanID", PlanID), new SqlParameter("@WorkID", WorkID) };
                string cmdText = "select BowID from [PdPlanBow] where CorpID=@CorpID and PlanID=@PlanID and WorkID=@WorkID";
                // A non-null scalar means a row with this corp, PlanID and WorkID already exists,
                // so nothing is inserted and an error is returned.
                if (DbHelper.ExecuteScalar(Global.ConnStr, cmdText, paras) != null)
                {
                    response.message = "新增失败，已经存在相同的记录。";
                    response.statusCode = "error";
                    return response;
                }

                DateTime iDateAdd = DateTime.Now;
                // A new row starts with BowIn and BowBad at zero, whatever the JSON holds for
                // them. iDateAdd and iDateMod get the same timestamp.
                float ZeroBowIn = 0;
                float ZeroBowBad = 0;
                SqlParameter[] paras1 = {
                                            new SqlParameter("@PlanID", PlanID),
                                            new SqlParameter("@WorkID", WorkID),
                                            new SqlParameter("@DeptID", DeptID),
                                            new SqlParameter("@UnitID", UnitID),
                                            new SqlParameter("@BowPriceIn", BowPriceIn),
                                            new SqlParameter("@BowPriceBad", BowPriceBad),
                                            new SqlParameter("@BowAmount", BowAmount),
                                            new SqlParameter("@BowIn", ZeroBowIn),
                                            new SqlParameter("@BowBad", ZeroBowBad),
                                            new SqlParameter("@iDateAdd", iDateAdd), new SqlParameter("@iDateMod", iDateAdd),
                                            new SqlParameter("@CorpID", corpId)
                                        };
                cmdText = "insert into [PdPlanBow] (PlanID,WorkID,DeptID,UnitID,BowPriceIn,BowPriceBad,BowAmount,BowIn,BowBad,iDateAdd,iDateMod,CorpID)"
                        + " values(@PlanID,@WorkID,@DeptID,@UnitID,@BowPriceIn,@BowPriceBad,@BowAmount,@BowIn,@BowBad,@iDateAdd,@iDateMod,@CorpID)";
                int res = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paras1);
                // The affected-row count is only logged. The status is ok whenever the insert did
                // not throw.
                FileHelper.WriteFile("PdPlanBow 新增完成=" + res);
                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                response.message = "新增异常 :  " + ex;
                response.statusCode = "error";
            }
            return response;
        }

        /// <summary>
        /// Updates DeptID, UnitID, the two prices and BowAmount on the row given by BowID, and
        /// stamps iDateMod. PlanID, WorkID, BowIn and BowBad are never changed here, so Edit cannot
        /// break the PlanID plus WorkID uniqueness that Add checks.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dataDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                SqlParameter[] paras = {
                                           new SqlParameter("@BowID", Convert.ToInt32(dataDic["BowID"])),
                                           new SqlParameter("@DeptID", Convert.ToInt32(dataDic["DeptID"])),
                                           new SqlParameter("@UnitID", Convert.ToInt32(dataDic["UnitID"])),
                                           new SqlParameter("@BowPriceIn", Convert.ToSingle(dataDic["BowPriceIn"])),
                                           new SqlParameter("@BowPriceBad", Convert.ToSingle(dataDic["BowPriceBad"])),
                                           new SqlParameter("@BowAmount", Convert.ToSingle(dataDic["BowAmount"])),
                                           new SqlParameter("@iDateMod", DateTime.Now),
                                           new SqlParameter("@CorpID", corpId)
                                       };
                string cmdText = "update [PdPlanBow] set DeptID=@DeptID,UnitID=@UnitID,BowPriceIn=@BowPriceIn,BowPriceBad=@BowPriceBad,BowAmount=@BowAmount,iDateMod=@iDateMod where BowID=@BowID and CorpID=@CorpID";
                // Zero affected rows means that no row has this BowID within the caller's corp,
                // and this is reported as an error.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paras) >= 1)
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
                response.message = "更新异常 :  " + ex;
                response.statusCode = "error";
            }
            return response;
        }

        /// <summary>
        /// Deletes the row given by the JSON BowID, but only inside the caller's corp.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dataDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                SqlParameter[] paras = { new SqlParameter("@BowID", Convert.ToInt32(dataDic["BowID"])), new SqlParameter("@CorpID", corpId) };
                string cmdText = "delete [PdPlanBow] where BowID=@BowID and CorpID=@CorpID ";
                // As in Edit, a BowID that belongs to another corp or does not exist affects zero
                // rows and gives an error.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paras) >= 1)
                {
                    response.message = "已执行删除操作。";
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
