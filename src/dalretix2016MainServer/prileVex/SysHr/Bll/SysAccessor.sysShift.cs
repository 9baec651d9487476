/*
 * Fetches one page of shift records by calling the stored procedure Proc_Sys_sysShift_List with
 * the page index, page size and client type. It returns the rows as JSON and takes the total from
 * the procedure's @TotalCount output parameter. Database errors are caught and leave an empty or
 * partly filled ListResponse with no error status.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using prileVex.Helper;

namespace prileVex.Sys
{
    class SysAccessor
    {
        //不带条件获取班次信息
        public static ListResponse GetShiftList(string pdClient, int PageID, int pageSize)
        {
            ListResponse lr = new ListResponse();
            // pdClient.ToString() runs before the try, so a null pdClient throws
            // NullReferenceException to the caller.
            FileHelper.WriteFile("当前客户端类型：" + pdClient.ToString());
            try
            {
                using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "Proc_Sys_sysShift_List";
                        cmd.Connection = conn;
                        SqlParameter p1 = cmd.Parameters.Add("@pageIndex", SqlDbType.Int);
                        p1.Direction = ParameterDirection.Input;
                        p1.Value = PageID;
                        SqlParameter p2 = cmd.Parameters.Add("@pageSize", SqlDbType.Int);
                        p2.Direction = ParameterDirection.Input;
                        p2.Value = pageSize;
                        SqlParameter p3 = cmd.Parameters.Add("@pdClient", SqlDbType.Int);
                        p3.Direction = ParameterDirection.Input;
                        p3.Value = pdClient;
                        // @TotalCount is an output parameter, and SqlClient only fills its value
                        // once the procedure's results have been fully read. Fill completes that
                        // reading before the line that reads the value.
                        SqlParameter p4 = cmd.Parameters.Add("@TotalCount", SqlDbType.Int);
                        p4.Direction = ParameterDirection.Output;
                        p4.Value = 0;
                        using (SqlDataAdapter ad = new SqlDataAdapter(cmd))
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Fill names the result table after Global.TableNames.sysShift,
                                // and the next line looks it up by that same name.
                                ad.Fill(ds, Global.TableNames.sysShift.ToString());
                                DataTable data = ds.Tables[Global.TableNames.sysShift.ToString()];
                                // If the procedure leaves @TotalCount as DBNull, Convert.ToInt32
                                // throws, and the catch below handles it.
                                lr.rowCount= Convert.ToInt32(cmd.Parameters["@TotalCount"].Value);//@TotalCount
                                lr.data = JsonConvert.SerializeObject(data, new DataTableConverter());
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The exception itself is dropped, and the caller only sees a response without
                // data.
                FileHelper.WriteFile("对shift表的List请求失败啦！");
                return lr;
            }
           
            return lr;
        }
        public static ListResponse GetShiftList(string pdClient, int PageID, int pageSize, List<KeyValuePair<string, object>> QueryParameters)
        {
            ListResponse lr = new ListResponse();
            return lr;
        }
        public static ListResponse GetShiftList(string pdClient, int PageID, int pageSize, List<KeyValuePair<string, object>> FilterParameters, List<KeyValuePair<string, object>> QueryParameters)
        {
            ListResponse lr = new ListResponse();
            return lr;
        }
        public static StructResponse GetShiftStruct( string pdClient)
        {
            StructResponse sr = new StructResponse();
            return sr;
        }
        public static EditResponse DoShiftEdit(string pdClient, String JsonData, EditType Et)
        {
            EditResponse er = new EditResponse();
            return er;

        }
    }
}
