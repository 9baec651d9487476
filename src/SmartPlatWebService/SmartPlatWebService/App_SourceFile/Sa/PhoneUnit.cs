/*
 * Gives the Phone client the same customer service as PcUnit: Unit supplies list, view, add, edit,
 * delete, check status and statistics. Annul here is identical to the PC version. It calls
 * procUnit_Buyer_Annul with the corp, the record's UnitID and @pdClient fixed at 1, and reports
 * the result as a DefaultResponse.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Web;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Xml.Serialization;

using prileVex.Helper;

namespace prileVex.Sa
{
    /// <summary>
    /// 客户-Phone终端  
    /// </summary>
    class PhoneUnit : Unit
    {
        #region 设置为往来

        /// <summary>
        /// 设置为往来单位。参数包括：数据集合；公司编号；
        /// 递加数量、修改日期还需要在具体的操作那里进行
        /// </summary>
        /// <param name="recordJson"></param>
        /// <param name="corpId"></param>
        /// <returns></returns>
        public DefaultResponse Annul(string recordJson, int corpId)
        {
            DefaultResponse defaultRes = new DefaultResponse();
            // Any exception from parsing happens before the try and propagates to the caller. A
            // missing UnitID key is read inside the try and so becomes an error response.
            Dictionary<String, Object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        //执行存储过程式的命令
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "procUnit_Buyer_Annul";//执行的存储过程名称

                        cmd.Connection = conn;

                        //声明输入参数
                        SqlParameter paraCorpId = cmd.Parameters.Add("@CorpId", SqlDbType.Int);
                        paraCorpId.Direction = ParameterDirection.Input;
                        paraCorpId.Value = corpId;

                        SqlParameter paraUnitId = cmd.Parameters.Add("@UnitId", SqlDbType.Int);
                        paraUnitId.Direction = ParameterDirection.Input;
                        // The record value is assigned uncast to an Int parameter, so a value that
                        // cannot be converted fails when the command runs and is caught below.
                        paraUnitId.Value = record["UnitID"];

                        SqlParameter paraSubPdClient = cmd.Parameters.Add("@pdClient", SqlDbType.Int);
                        paraSubPdClient.Direction = ParameterDirection.Input;
                        //0:默认 1：客户（供应商）模块操作 2：经营者（员工）模块操作
                        paraSubPdClient.Value = 1;

                        //成功执行后，受影响行数大于0
                        if (cmd.ExecuteNonQuery() >= 1)
                        {
                            // Status is ok only when the procedure reports one or more affected
                            // rows; otherwise the response is an error saying no rows were
                            // affected.
                            defaultRes.message = "";
                            defaultRes.statusCode = "ok";

                        }
                        else
                        {


                            defaultRes.message = "没有任何行受影响！";
                            defaultRes.statusCode = "error";

                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception's full text is both returned to the client and appended to the log
                // file with a request-failed prefix.
                defaultRes.message = e.ToString();
                defaultRes.statusCode = "error";

                FileHelper.WriteFile("请求失败啦！" + e.ToString());

            }

            return defaultRes;
        }
        #endregion
    }
}
