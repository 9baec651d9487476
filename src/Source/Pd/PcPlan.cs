/*
 * Serves paged lists of production plans from the PdPlan table. One list is a plan-number picker.
 * The other either joins plans to their PdPlanBow rows or filters plans by a number prefix. Each
 * listing runs a count query first and runs the page query only when rows exist. The page query
 * numbers rows with row_number() and keeps those between a computed start and end. The
 * PageResponse returned carries the DataTable serialised to JSON, the total match count in
 * rowCount (not the page length), and statusCode ok.
 */
using prileVex.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace prileVex.Pd
{
    /// <summary>
    /// Implements the Plan base's PlanNum entry and adds a static SelectPage that needs no
    /// instance.
    /// </summary>
    class PcPlan : Plan
    {
        /// <summary>
        /// Takes an XML PageRequest and deserialises it. Its strWhere and strOrder JSON strings
        /// become dictionaries through ParshHelper. The page number, page size, corp id and both
        /// dictionaries then go to the private overload.
        /// </summary>
        public  override PageResponse PlanNum(string requestXml)
        {
            PageRequest pageRequest = Serializer<PageRequest>.DeserializeFromXml(requestXml);  
            int pageIndex = pageRequest.pageIndex;
            int pageSize = pageRequest.pageSize;
            int corpId = pageRequest.corpId;
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(pageRequest.strWhere);
            Dictionary<string, object> orderDic = ParshHelper.JObjectToDictionaty(pageRequest.strOrder);

            return PlanNum( pageIndex,   pageSize,   corpId,whereDic, orderDic);
        
        
        }




        private   PageResponse PlanNum(int pageIndex, int pageSize, int corpId, Dictionary<string,object> whereDic, Dictionary<string, object> orderDic)
        {


            FileHelper.WriteFile("Plan 生产计划单号选择器 分页");
            PageResponse response = new PageResponse();

            // The corp id is written into the filter after the client's keys, so any client value
            // under the same key is replaced and both queries see only this corp's plans.
            whereDic["[CorpID]="] = corpId;

            // The same WHERE text and parameters feed both the count query and the page query, so
            // rowCount and the returned page are drawn from the same set of rows.
            string strWhere = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string strOrder = ParshHelper.CreateOrderText(orderDic);
            // With no client ordering, the newest plans come first by descending PlanID.
            if (strOrder == string.Empty)
            {
                strOrder = "order by PlanID DESC";
            }


            string countSql = string.Format("select count(0)  from [PdPlan] {0}", strWhere);
            int rowCount = 0;
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, countSql, whereParas);
            // When nothing matches, the method returns early with zero counts and no data, and the
            // page query never runs.
            if (rowCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 0;
                response.message = "";
                response.statusCode = "ok";

                return response;
            }

            // Pages are 1-based. For pageIndex 3 and pageSize 20, rowStart is 41 and rowEnd is 60.
            // A pageIndex of 0 or less is treated as the first page.
            int rowStart = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
            {
                rowStart = 1;
            }
            int rowEnd = rowStart + pageSize - 1;
            SqlParameter[] paras = new SqlParameter[2];
            paras[0] = new SqlParameter("@RowStart", rowStart);
            paras[1] = new SqlParameter("@RowEnd", rowEnd);


            // row_number() is computed over the chosen ordering inside the subquery. The inclusive
            // BETWEEN keeps one page of it, and only six plan columns are returned.
            countSql = string.Format("select  PlanID,PlanNum,ItemID,PlanIn,PlanOut,PlanOrder from (select row_number() over ({0}) as row_num,* from [PdPlan] {1}  ) t where row_num  between @rowStart and  @rowEnd", strOrder, strWhere);

            try
            {
                // The paging parameters come first and the filter parameters follow, so every
                // placeholder in the query text has a value.
                DataTable dataTable = DbHelper.ExecuteDataTable(Global.ConnStr, countSql, paras.Concat(whereParas).ToArray());
                response.data = JsonConvert.SerializeObject(dataTable, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = rowCount;
                response.columnCount = dataTable.Columns.Count;
            }
            catch (SqlException sqlError)
            {
                // A SqlException is rethrown as a plain Exception carrying only its message, so
                // callers receive neither the SqlException type nor its error number.
                throw new Exception(sqlError.Message);

            }

            return response;
        }


        /// <summary>
        /// The query depends on the filter. An empty filter lists approved plans (PlanChk 2) joined
        /// with their PdPlanBow rows. Any other value lists approved plans whose PlanNum starts
        /// with the filter. The pdClient and sortBy parameters are not read.
        /// </summary>
        public static PageResponse SelectPage( int pdClient,  int pageIndex, int pageSize, int corpId, string filter, string sortBy = "")
        {
            PageResponse response = new PageResponse();


            // Uses the same 1-based window as PlanNum: pageIndex 2 with pageSize 10 gives rows 11
            // to 20, and a non-positive pageIndex starts at row 1.
            int rowStart = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
            {
                rowStart = 1;
            }
            int rowEnd = rowStart + pageSize - 1;

            if (filter == "")
            {

               
                SqlParameter[] countParas = new SqlParameter[1];
                countParas[0] = new SqlParameter("@CorpID", corpId);
                // The count runs over the inner join, so a plan with three PdPlanBow rows adds
                // three to row_count, matching the one-row-per-bow page below.
                string countSql = "select count(0)  FROM [PdPlan] INNER JOIN [PdPlanBow] ON [PdPlan].PlanID=[PdPlanBow].PlanID where [PdPlan].CorpID=@CorpID and [PdPlan].PlanChk=2 ";
                int row_count = 0;
              row_count= DbHelper.ExecuteScalar<int>(Global.ConnStr, countSql, countParas);
                FileHelper.WriteFile("row_count===="+row_count+" RowIndex:"+rowStart+" pageSize:"+pageSize);
    
                if (row_count > 0)
                {


                    SqlParameter[] paras = new SqlParameter[3];
                    paras[0] = new SqlParameter("@CorpID", corpId);
                    paras[1] = new SqlParameter("@RowStart", rowStart);
                    paras[2] = new SqlParameter("@RowEnd", rowEnd);
               
                  // Rows are numbered by descending BowID, so the newest bow rows come first
                  // whichever plan they belong to.
                  countSql = " select  * from (select row_number() over (order by [PdPlanBow].BowID DESC) as row_num,[PdPlanBow].PlanID, [PdPlan].PlanNum ,[PdPlan].ItemID,[PdPlanBow].WorkID,[PdPlanBow].DeptID,[PdPlan].PlanOrder,[PdPlan].PlanIn,PlanOut,[PdPlanBow].BowID,[PdPlanBow].BowPrice,[PdPlanBow].BowAmount,[PdPlanBow].BowIn,[PdPlanBow].BowBad,[PdPlanBow].UnitID FROM [PdPlan] INNER JOIN [PdPlanBow] ON [PdPlan].PlanID=[PdPlanBow].PlanID    where   [PdPlan].CorpID=@CorpID and [PdPlan].PlanChk=2)t where row_num  between @RowStart and  @RowEnd";


                    try
                    {


                        // This page query opens its own connection and command instead of going
                        // through DbHelper. The using blocks dispose the adapter, command and
                        // connection once the table has been read.
                        using (SqlConnection con = new SqlConnection(Global.ConnStr))
                        {
                            con.Open();

                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.CommandType = System.Data.CommandType.Text;
                                cmd.CommandText = countSql;
                                cmd.Connection = con;


                                FileHelper.WriteFile("open 正确");

                                cmd.Parameters.AddRange(paras);
                                using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                                {
                                    using (DataSet dataSet = new DataSet())
                                    {
                                        // Fill loads the result into a table named result_table,
                                        // and the table is then fetched back by that same name.
                                        sda.Fill(dataSet, "result_table");
                                        DataTable dataTable = dataSet.Tables["result_table"];
                                        FileHelper.WriteFile("open 数据读取成功");
                                        response.rowCount = row_count;
                                        response.columnCount = dataTable.Columns.Count;
                                        response.data = JsonConvert.SerializeObject(dataTable, new DataTableConverter());
                                        response.message = "";
                                        response.statusCode = "ok";
                                    }
                                }
                            }


                        }



                    }
                    catch (SqlException sqlError)
                    {
                        throw new Exception(sqlError.Message);

                    }
                }
                else
                {

                    // With no matching rows the response is still ok, with a fixed columnCount of
                    // 3 and no data.
                    response.rowCount = 0;
                    response.columnCount = 3;
                    response.message = "";
                    response.statusCode = "ok";
                }

            }
            else
            {
                // Appending % turns the filter into a LIKE prefix match, so a filter of P12
                // matches P12, P120 and P12-A. Any % or _ already in the filter also act as
                // wildcards.
                filter = filter + "%";

                FileHelper.WriteFile("filter===="+filter);
                SqlParameter[] countParas = new SqlParameter[2];
                countParas[0] = new SqlParameter("@CorpID", corpId);
                countParas[1] = new SqlParameter("@filter", filter);
                // This branch counts PdPlan alone, without the join, so each plan counts once.
                string countSql = "select count(0)  from [PdPlan] where CorpID=@CorpID and PlanChk=2  and PlanNum LIKE @filter ";
                int row_count = 0;
                row_count = DbHelper.ExecuteScalar<int>(Global.ConnStr, countSql, countParas);
                FileHelper.WriteFile("row_count====" + row_count);
                if (row_count > 0)
                {


                    SqlParameter[] paras = new SqlParameter[4];
                    paras[0] = new SqlParameter("@CorpID", corpId);
                    paras[1] = new SqlParameter("@RowStart", rowStart);
                    paras[2] = new SqlParameter("@RowEnd", rowEnd);
                    paras[3] = new SqlParameter("@filter", filter);
                    // Here rows are numbered by ascending PlanID, and only PlanID, PlanNum and
                    // ItemID are returned, unlike the joined branch.
                    countSql = "select  PlanID,PlanNum,ItemID  from (select row_number() over (order by PlanID) as row_num,* from [PdPlan] where   CorpID=@CorpID and PlanChk=2 and PlanNum LIKE @filter ) t where row_num  between @RowStart and  @RowEnd";


                    try
                    {


                        using (SqlConnection con = new SqlConnection(Global.ConnStr))
                        {
                            con.Open();

                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.CommandType = System.Data.CommandType.Text;
                                cmd.CommandText = countSql;
                                cmd.Connection = con;


                                FileHelper.WriteFile("open 正确");

                                cmd.Parameters.AddRange(paras);
                                using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                                {
                                    using (DataSet dataSet = new DataSet())
                                    {
                                        sda.Fill(dataSet, "result_table");
                                        DataTable dataTable = dataSet.Tables["result_table"];
                                        FileHelper.WriteFile("open 数据读取成功");
                                        response.rowCount = row_count;
                                        response.columnCount = dataTable.Columns.Count;
                                        response.data = JsonConvert.SerializeObject(dataTable, new DataTableConverter());
                                        response.message = "";
                                        response.statusCode = "ok";
                                    }
                                }
                            }

                        }



                    }
                    catch (SqlException sqlError)
                    {
                        throw new Exception(sqlError.Message);

                    }
                }
                else
                {

                    response.rowCount = 0;
                    response.columnCount = 3;
                    response.message = "";
                    response.statusCode = "ok";
                }
            }



            return response;
        }

    }
}
