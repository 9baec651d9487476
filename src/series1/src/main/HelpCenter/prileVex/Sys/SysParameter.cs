/*
 * Serves a corp's system parameters through paging, single-record view and value-update operations
 * that override BaseService. Before each page is read, parameters defined in sysParameterGlobal
 * but missing for the corp are copied into sysParameter, so paging works over the full global set.
 * Every query forces the corp into the caller's where-dictionary. A successful edit also updates
 * the corp's sync state. The PC and phone variants inherit all of this unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Converters;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using prileVex.Helper;
namespace prileVex.Sys
{
    abstract class SysParameter:BaseService
    {
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic) {
            PageResponse response = new PageResponse();
            // Writing through the indexer replaces any CorpID entry the caller supplied, so
            // results stay inside corpId.
            whereDic["CorpID="] = corpId;
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            // row_number() over needs an order clause, so an empty caller order falls back to
            // insertion time.
            if (orderText == string.Empty)
            {
                orderText = @"Order by iDateAdd Asc";
            }
            try
            {
                #region 判断服务端是否存参数，不存在则插入
                SqlParameter[] parasInsert = new SqlParameter[] 
                          { 
                            new SqlParameter("@CorpID",corpId),
                            new SqlParameter("@iDateAdd",DateTime.Now),
                            new SqlParameter("@iDateMod",DateTime.Now)
                          };
                // The left join keeps only global names with no row for this corp. For example,
                // global A, B, C and existing corp row A inserts B and C with the global title and
                // value and now for both timestamps; a second run inserts nothing.
                string insertSql = @"insert [sysParameter](ParameterName,ParameterTitle,ParameterValue,iDateAdd,iDateMod,CorpID) select [sysParameterGlobal].ParameterName,[sysParameterGlobal].ParameterTitle,[sysParameterGlobal].ParameterValue,@iDateAdd,@iDateMod,@CorpID from sysParameterGlobal LEFT OUTER JOIN sysParameter ON  [sysParameter].ParameterName=[sysParameterGlobal].ParameterName and [sysParameter].CorpID=@CorpID WHERE [sysParameter].ParameterID IS NULL";
                DbHelper.ExecuteNonQuery(Global.ConnStr, insertSql, parasInsert);
                #endregion

                //计算总记录数
                string countSql = string.Format(@"select count(0)  from [sysParameter] {0}", whereText);
                int rowCount = 0;
                FileHelper.WriteFile("SQL:"+countSql);
                // The count uses the same filter as the page query, so rowCount is the total
                // number of matching rows, not the page length.
                rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, countSql, whereParas);
                //没有记录
                if (rowCount <= 0)
                {
                    // With no matching rows the reply is ok with no data, and the paging query is
                    // skipped.
                    response.rowCount = 0;
                    response.columnCount = 0;
                    response.message = "";
                    response.statusCode = "ok";
                    return response;
                }
                //起始行号
                int rowStart = pageSize * (pageIndex - 1) + 1;
                // Rows are numbered from 1, so page 3 of size 20 covers rows 41 to 60; page 0 or
                // below reads from row 1.
                if (pageIndex <= 0)
                {
                    rowStart = 1;
                }
                //结束行
                int rowEnd = rowStart + pageSize - 1;
                SqlParameter[] paras = new SqlParameter[] 
                          { 
                            new SqlParameter("@RowStart",rowStart),
                            new SqlParameter("@RowEnd",rowEnd)
                          };
                // The inner query numbers every filtered row in the chosen order; the outer query
                // keeps the window and the four parameter columns.
                string sql = string.Format(@"select  ParameterID,ParameterTitle,ParameterValue,ParameterName  from (select row_number() over ({0}) as row_num,* from [sysParameter] {1}  ) t where row_num  between @RowStart and  @RowEnd", orderText, whereText);
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, paras.Concat(whereParas).ToArray());


                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = rowCount;
                response.columnCount = dt.Columns.Count;

            }
            catch (SqlException ex)
            {
                // SQL errors reach the caller as a plain Exception carrying only the message;
                // other exceptions pass through unwrapped.
                throw new Exception(ex.Message);
            }

            return response;
        }
        /// <summary>
        /// Returns the corp's first matching parameter row as JSON. Unlike Page, any failure
        /// becomes an error response carrying the exception text.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId) {
            ViewResponse response = new ViewResponse();

            try
            {
                whereDic["CorpID="] = corpId;
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string sql = string.Format(@"select top(1) * from [sysParameter] {0} ", whereText);
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, whereParas);

                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                response.message = ex.ToString();
                response.data = "";
                response.statusCode = "error";

            }
            return response;
        }
        /// <summary>
        /// Updates one value matched by both ParameterID and corpId, so an ID belonging to another
        /// corp changes no row and takes the error branch.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId) {
            EditResponse result = new EditResponse();
            // Parsing happens before the try, so a failure here is not turned into an error
            // response.
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                int ParameterID = Convert.ToInt32(record["ParameterID"]);
                // The value must convert to an int; for example "abc" throws, and the catch
                // reports it as an error.
                int ParameterValue = Convert.ToInt32(record["ParameterValue"]);
                DateTime iDateMod = DateTime.Now;
                SqlParameter[] paras = new SqlParameter[] 
                          { 
                            new SqlParameter("@ParameterID",ParameterID),
                            new SqlParameter("@ParameterValue",ParameterValue),
                            new SqlParameter("@iDateMod",iDateMod),
                            new SqlParameter("@CorpID",corpId)
                          };
                string sql = @"update [sysParameter] set ParameterValue=@ParameterValue,iDateMod=@iDateMod where ParameterID=@ParameterID and CorpID=@CorpID";
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, sql, paras) >= 1)
                {
                    UpdateSyncState.updateSyncState(corpId, true);//本地数据跟PC数据一致
                    result.statusCode = "ok";
                }
                else
                {
                    result.message = "数据更新出错";
                    result.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                result.message = ex.ToString();
                result.statusCode = "error";
            }
            return result;
        }
    }

    class PhoneSysParameter:SysParameter
    {
    }
    class PcSysParameter:SysParameter
    {
    }
}
