/*
 * Implements the same PuUnitAddr operations as the PC handler, always scoping each operation to
 * the caller's corporation ID. Page, Delete and View issue the same queries as that handler. Add
 * applies no field-length checks and logs the inserted row count. Edit logs its count and, after a
 * successful update, re-reads the row so the response also carries the updated record as JSON.
 */
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace prileVex.Pu
{
    /// <summary>
    /// Phone-side address handler. Its Edit response also carries the stored record after a
    /// successful update.
    /// </summary>
    class PhoneUnitAddr : UnitAddr
    {
        /// <summary>
        /// Counts matches and then fetches one row_number window, as in the PC handler; pageIndex 2
        /// with pageSize 20 gives rows 21 to 40.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse result = new PageResponse();
            // Overwrites any caller-supplied CorpID= filter and leaves the added entry in the
            // caller's dictionary.
            whereDic["CorpID="] = corpId;
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);

            if (orderText == string.Empty)
            {
                orderText = "order by  AddrID DESC";
            }

            string sql = string.Format("select count(0)  from [PuUnitAddr] {0}", whereText);
            int count = 0;
            FileHelper.WriteFile("SQL:" + sql);
            count = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, whereParas);
            // No matches: rowCount 0, seven columns reported and no data set.
            if (count <= 0)
            {
                result.rowCount = 0;
                result.columnCount = 7;
                result.message = "";
                result.statusCode = "ok";
                return result;
            }

            // A pageIndex of 0 or less is treated as page 1; rowEnd is always pageSize - 1 past
            // rowStart.
            int rowStart = (pageSize * (pageIndex - 1)) + 1;
            if (pageIndex <= 0)
            {
                rowStart = 1;
            }
            int rowEnd = rowStart + pageSize - 1;
            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@RowStart", rowStart),
                new SqlParameter("@RowEnd", rowEnd)
            };
            sql = string.Format("select UnitID,AddrLinker,AddrTel,Address,AddrTitle,AddrAbout,AddrID from (select row_number() over ({0}) as row_num,* from [PuUnitAddr] {1}  ) t where row_num  between @RowStart and  @RowEnd", orderText, whereText);
            try
            {
                // Row bounds and filter parameters are joined into one array for the single
                // command.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, parameters.Concat(whereParas).ToArray());

                result.data = JsonConvert.SerializeObject(dt, Formatting.None, new DataTableConverter());
                result.message = "";
                result.statusCode = "ok";
                result.rowCount = count;
                result.columnCount = dt.Columns.Count;
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                throw new Exception(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Inserts an address with no length checks here, so an over-long value meets only the
        /// database's own limits and comes back as the caught exception text.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse result = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int unitId = Convert.ToInt32(dic["UnitID"]);

                string addrLinker = Convert.ToString(dic["AddrLinker"]);
                string addrTitle = Convert.ToString(dic["AddrTitle"]);
                string address = Convert.ToString(dic["Address"]);
                string addrAbout = Convert.ToString(dic["AddrAbout"]);
                string addrTel = Convert.ToString(dic["AddrTel"]);
                // The added and modified columns share one timestamp.
                DateTime sysTime = DateTime.Now;
                SqlParameter[] parameters =
                {
                    new SqlParameter("@UnitID", unitId),
                    new SqlParameter("@AddrLinker", addrLinker),
                    new SqlParameter("@AddrTitle", addrTitle),
                    new SqlParameter("@Address", address),
                    new SqlParameter("@AddrAbout", addrAbout),
                    new SqlParameter("@AddrTel", addrTel),
                    new SqlParameter("@iDateAdd", sysTime),
                    new SqlParameter("@iDateMod", sysTime),
                    new SqlParameter("@CorpID",corpId)
                };
                String sql = "insert into [PuUnitAddr] (UnitID,AddrLinker,AddrTitle,Address,AddrAbout,AddrTel,iDateAdd,iDateMod,CorpID)";
                sql += " values (@UnitID,@AddrLinker,@AddrTitle,@Address,@AddrAbout,@AddrTel,@iDateAdd,@iDateMod,@CorpID)";

                int num = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters);
                // Logs the affected-row count before it is checked.
                FileHelper.WriteFile("新增完成=" + num);
                if (num >= 1)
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
            catch (Exception ex)
            {
                result.message ="新增异常 :  "+ ex.ToString(); 
                result.statusCode = "error";
            }
            return result;
        }

        /// <summary>
        /// Updates one address by AddrID and corporation, then re-reads it so the client receives
        /// the stored values.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse result = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int addrID = Convert.ToInt32(dic["AddrID"]);

                string addrLinker = Convert.ToString(dic["AddrLinker"]);
                string addrTitle = Convert.ToString(dic["AddrTitle"]);
                string address = Convert.ToString(dic["Address"]);
                string addrAbout = Convert.ToString(dic["AddrAbout"]);
                string addrTel = Convert.ToString(dic["AddrTel"]);
                DateTime sysTime = DateTime.Now;
                SqlParameter[] parameters =
                {
                    new SqlParameter("@AddrID", addrID),
                    new SqlParameter("@AddrLinker", addrLinker),
                    new SqlParameter("@AddrTitle", addrTitle),
                    new SqlParameter("@Address", address),
                    new SqlParameter("@AddrAbout", addrAbout),
                    new SqlParameter("@AddrTel", addrTel),
                    new SqlParameter("@iDateMod", sysTime),
                    new SqlParameter("@CorpID",corpId)
                };
                String sql = "update [PuUnitAddr]  set AddrLinker=@AddrLinker,AddrTitle=@AddrTitle,Address=@Address,AddrAbout=@AddrAbout,AddrTel=@AddrTel,iDateMod=@iDateMod where  AddrID=@AddrID and CorpID=@CorpID ";
                int num = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters);
                FileHelper.WriteFile("更新完成=" + num);
                // The follow-up select runs only after at least one row changed, and it filters by
                // both keys so it returns the row just written.
                if (num >= 1)
                {
                    SqlParameter[] parametersPage =
                        {
                            new SqlParameter("@AddrID", addrID),
                            new SqlParameter("@CorpID",corpId)
                        };
                    // Selects the same seven columns as Page, so an edited row has the same shape
                    // as a page row.
                    sql = string.Format("select UnitID,AddrLinker,AddrTel,Address,AddrTitle,AddrAbout,AddrID  from  [PuUnitAddr]  where AddrID=@AddrID and  CorpID=@CorpID");

                    DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, parametersPage);

                    result.data = JsonConvert.SerializeObject(dt, Formatting.None, new DataTableConverter());

                    result.message = "";
                    result.statusCode = "ok";
                }
                else
                {
                    result.message = "更新失败，没有找到对应数据";
                    result.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                result.message = "更新异常 :  " + ex.ToString();
                result.statusCode = "error";
            }
            return result;
        }

        /// <summary>
        /// Deletes by AddrID within the corporation; the returned count is not checked against 1.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse result = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                int addrID = Convert.ToInt32(dic["AddrID"]);
                SqlParameter[] parameters =
                        {
                            new SqlParameter("@AddrID", addrID),
                            new SqlParameter("@CorpID",corpId)
                        };
                string sql = "delete  from [PuUnitAddr]   where AddrID=@AddrID and CorpID=@CorpID ";
                // Any non-negative count, including zero, is reported as ok.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters) >= 0)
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
            catch (Exception ex)
            {
                result.message = "更新异常 :  " + ex.ToString();
                result.statusCode = "error";
            }

            return result;
        }

        /// <summary>
        /// Returns at most one matching row as JSON, with the corporation filter always added to
        /// the caller's dictionary.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            var resp = new ViewResponse();
            try
            {
                //必须添加公司ID条件
                whereDic["CorpID="] = corpId;
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string sql = string.Format("select top(1) * from [PuUnitAddr] {0} ", whereText);
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, whereParas);
                resp.data = JsonConvert.SerializeObject(dt, Formatting.None, new DataTableConverter());
                resp.message = "";
                resp.statusCode = "ok";
            
            }
            catch (Exception ex)
            {
                // The exception text becomes the message and data is cleared.
                resp.message =ex.ToString();
                resp.data = "";
                resp.statusCode = "error";
            }
            return resp;

        
        }
    }
}
