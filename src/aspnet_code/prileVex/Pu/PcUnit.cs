/*
 * Annuls a purchasing unit by running the stored procedure procUnit_Buyer_Annul. It passes the
 * caller's corpId, the UnitID from the JSON record and a fixed @pdClient of 1, then turns the
 * affected-row count into a DefaultResponse. It inherits listing, viewing and editing from Unit
 * and adds only this operation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using prileVex.Helper;

namespace prileVex.Pu
{
    class PcUnit:Unit
    {

        public DefaultResponse Annul(string recordJson, int corpId)
        {
            DefaultResponse defalutResponse = new DefaultResponse();
            // Parsing runs before the try block, so anything JObjectToDictionaty throws reaches
            // the caller instead of becoming an error response. A missing UnitID key throws inside
            // the try and is reported as an error.
            Dictionary<string, object> dicData = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                using (SqlConnection cnnAnnul = new SqlConnection(Global.ConnStr))
                {
                    cnnAnnul.Open();
                    using (SqlCommand cmdAnnul = new SqlCommand())
                    {
                        cmdAnnul.CommandType = CommandType.StoredProcedure;
                        cmdAnnul.CommandText = "procUnit_Buyer_Annul";
                        cmdAnnul.Connection = cnnAnnul;

                        SqlParameter pCorpId = cmdAnnul.Parameters.Add("@CorpId", SqlDbType.Int);
                        pCorpId.Direction = ParameterDirection.Input;
                        pCorpId.Value = corpId;

                        SqlParameter pUnitId = cmdAnnul.Parameters.Add("@UnitId", SqlDbType.Int);
                        pUnitId.Direction = ParameterDirection.Input;
                        // The parsed value is assigned as-is and converted to int only when the
                        // command executes, so a non-numeric UnitID fails at ExecuteNonQuery and
                        // lands in the catch block.
                        pUnitId.Value = dicData["UnitID"];

                        SqlParameter pActionStatus = cmdAnnul.Parameters.Add("@pdClient", SqlDbType.Int);
                        pActionStatus.Direction = ParameterDirection.Input;
                        pActionStatus.Value = 1;

                        // Success needs at least one affected row. If the procedure turns row
                        // counts off, ExecuteNonQuery returns -1 and this reports an error even
                        // though the call ran.
                        int row = cmdAnnul.ExecuteNonQuery();
                        if (row >= 1)
                        {
                            defalutResponse.message = "";
                            defalutResponse.statusCode = "ok";
                        }
                        else
                        {
                            defalutResponse.message = "没有任何行受影响！";
                            defalutResponse.statusCode = "error";
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, is both returned to the client
                // and written to the log file.
                defalutResponse.message = ex.ToString();
                defalutResponse.statusCode = "error";
                FileHelper.WriteFile("请求失败啦！" + ex.ToString());
            }
            return defalutResponse;
        }
    }
}
