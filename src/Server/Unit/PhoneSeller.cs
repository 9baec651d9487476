/*
 * Reads and writes supplier records for one corporation, overriding the paging, view, edit, add
 * and delete operations of the Seller base class. Paging and changes go through stored procedures,
 * while viewing runs a parameterised select against the Unit table. Each call takes its
 * corporation filter from the corpId argument rather than from client data, and each
 * stored-procedure call also sends @pdClient = 1. Read results come back as DataTables serialised
 * to JSON by Newtonsoft's DataTableConverter. Failures are handled differently: Page rethrows SQL
 * errors, while the other methods catch exceptions and return a response with the error status and
 * message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Linq;
using prileVex.Helper;

namespace prileVex.Unit
{
    /// <summary>
    /// Each override opens its own connection or uses DbHelper, so the class keeps no state between
    /// calls.
    /// </summary>
    internal class PhoneSeller:Seller
    {
        #region PhoneSeller used methods

        /// <summary>
        /// 分页列出供应商，手机兼容
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="whereDic"></param>
        /// <param name="orderDic"></param>
        /// <returns></returns>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, System.Collections.Generic.Dictionary<string, object> whereDic, System.Collections.Generic.Dictionary<string, object> orderDic)
        {
            PageResponse resp = new PageResponse();
            int begin = pageSize * (pageIndex - 1) + 1;

            if (pageIndex <= 0)
            {
                begin = 1;
            }

            // Assigning through the indexer replaces any CorpID= entry the caller supplied instead
            // of throwing as Add would, so the caller's dictionary itself is changed and the
            // corporation scope always comes from corpId.
            whereDic["CorpID="] = corpId;

            // The where and order text are built from the dictionaries as plain strings, and the
            // stored procedure receives them as the @strWhere and @StrOrder arguments.
            string strWhere = ParshHelper.CreateWhereText(whereDic);
            string strOrder = ParshHelper.CreateOrderText(orderDic);

            // An empty order text means orderDic produced no clauses, so rows default to newest
            // UnitID first.
            if (strOrder == string.Empty)
            {
                strOrder = "order by UnitID DESC";
            }

            string spName = "procUnit_Seller_Page";

            // Positions matter: indices 5 and 6 are the two output parameters marked below and
            // read back after execution, so inserting or reordering entries here would change
            // which values become rowCount and columnCount.
            SqlParameter[] parameters = {
                    new SqlParameter("@pageIndex", pageIndex),
                    new SqlParameter("@pageSize", pageSize),
					new SqlParameter("@strWhere", strWhere),
					new SqlParameter("@StrOrder", strOrder),
                    new SqlParameter("@pdClient", 1),
                    new SqlParameter("@rowCount",SqlDbType.BigInt),
                    new SqlParameter("@columnCount",SqlDbType.BigInt)};

            parameters[5].Direction = ParameterDirection.Output;
            parameters[6].Direction = ParameterDirection.Output;

            try
            {
                // Output parameter values are only filled in after the procedure has run, which is
                // why rowCount and columnCount are read after this call.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, CommandType.StoredProcedure, spName, parameters);
                resp.data = JsonConvert.SerializeObject(dt,new DataTableConverter());
                resp.message = "";
                resp.statusCode = xcode.ok.ToString();
                // rowCount and columnCount come from the procedure's output parameters, not from
                // the size of the returned page, so they can describe the whole filtered set.
                resp.rowCount = Convert.ToInt32(parameters[5].Value);
                resp.columnCount = Convert.ToInt32(parameters[6].Value);
            }
            catch (SqlException ex)
            {
                // The response is not returned on this path. The caller gets a new plain Exception
                // that carries only the SQL error's message, while exceptions of other types
                // escape unchanged.
                resp.message = ex.ToString();
                throw new Exception(ex.Message);
            }
            return resp;
        }

        /// <summary>
        /// 参看某个供应商
        /// </summary>
        /// <param name="whereDic"></param>
        /// <returns></returns>
        protected override ViewResponse View(System.Collections.Generic.Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse resp = new ViewResponse();

            try
            {
                // Here the corporation filter is set inside the try, so a failure while building
                // the query is turned into an error response rather than thrown.
                whereDic["CorpID="] = corpId;

                // This overload returns the where text together with matching SqlParameters, so
                // values reach the server as parameters instead of being written into the SQL
                // text.
                string strWhere = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                // top(1) limits the result to at most one row, so data is a JSON array with zero
                // or one element. No order by is given, so if several rows match, which one comes
                // back is not fixed.
                string sqlSyntax = string.Format("select top(1) * from [Unit] {0} ", strWhere);

                DataTable dt = Helper.DbHelper.ExecuteDataTable(Global.ConnStr, sqlSyntax, whereParas);

                resp.data = JsonConvert.SerializeObject(dt,new DataTableConverter());
                resp.message = "";
                resp.statusCode = xcode.ok.ToString();
            }
            catch (Exception ex)
            {

                // On any failure, data is cleared to an empty string so callers never see partial
                // output with the error status.
                resp.message = ex.ToString();
                resp.data = "";
                resp.statusCode = xcode.error.ToString();
            }
            return resp;
        }

        /// <summary>
        /// 更新供应商
        /// </summary>
        /// <param name="recordJson"></param>
        /// <returns></returns>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse resp = new EditResponse();
            // The JSON is parsed before the try, so malformed input throws to the caller. A field
            // that is missing from the parsed record raises KeyNotFoundException inside the try
            // and becomes an error response instead.
            System.Collections.Generic.Dictionary<string, object> rec = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                using (SqlConnection con = new SqlConnection(Global.ConnStr))
                {
                    con.Open();

                    using (SqlCommand command = new SqlCommand())
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandText = "procUnit_Seller_Update";
                        command.Connection = con;

                        SqlParameter paran = command.Parameters.Add("@UnitId", SqlDbType.Int);
                        paran.Direction = ParameterDirection.Input;
                        // Convert.ToInt32 turns a null UnitID into 0, unlike Delete, which maps
                        // null to -1.
                        paran.Value = Convert.ToInt32(rec["UnitID"]);

                        paran = command.Parameters.Add("@SellerName", SqlDbType.NVarChar, 50);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["SellerName"];

                        paran = command.Parameters.Add("@SellerOwner", SqlDbType.NVarChar, 50);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["SellerOwner"];

                        paran = command.Parameters.Add("@SellerLinker", SqlDbType.NVarChar, 50);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["SellerLinker"];

                        paran = command.Parameters.Add("@SellerTel", SqlDbType.NVarChar, 50);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["SellerTel"];

                        paran = command.Parameters.Add("@SellerFax", SqlDbType.NVarChar, 50);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["SellerFax"];

                        // No size is given for this NVarChar, so ADO.NET infers it from the value
                        // supplied. The same applies to FactoryAddress, OfficeAddress and Note.
                        paran = command.Parameters.Add("@SellerItem", SqlDbType.NVarChar);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["SellerItem"];

                        paran = command.Parameters.Add("@FactoryAddress", SqlDbType.NVarChar);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["FactoryAddress"];

                        paran = command.Parameters.Add("@FactoryContact", SqlDbType.NVarChar, 500);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["FactoryContact"];

                        paran = command.Parameters.Add("@OfficeAddress", SqlDbType.NVarChar);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["OfficeAddress"];

                        paran = command.Parameters.Add("@OfficeContact", SqlDbType.NVarChar, 500);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["OfficeContact"];

                        paran = command.Parameters.Add("@UnitRank", SqlDbType.NVarChar, 50);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["UnitRank"];

                        // SellerCredit is passed as the raw JSON value and left to ADO.NET to
                        // convert to Money when the command runs. A value that cannot convert
                        // fails there and is reported through the catch below.
                        paran = command.Parameters.Add("@SellerCredit", SqlDbType.Money);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["SellerCredit"];

                        paran = command.Parameters.Add("@Note", SqlDbType.NVarChar);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["Note"];

                        // The corporation comes from the argument rather than the record, so the
                        // procedure can restrict the update to that corporation's rows.
                        paran = command.Parameters.Add("@CorpId", SqlDbType.Int);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = corpId;

                        paran = command.Parameters.Add("@pdClient", SqlDbType.Int);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = 1;

                        // ExecuteNonQuery returns the affected row count, which is -1 if the
                        // procedure suppresses counts. Any result below one, such as an unmatched
                        // UnitID giving 0, takes the error branch.
                        if (command.ExecuteNonQuery() >= 1)
                        {
                            resp.message = "";
                            resp.statusCode = xcode.ok.ToString();
                        }
                        else
                        {
                            resp.message = "没有任何行受影响！";
                            resp.statusCode = xcode.error.ToString();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // ex.ToString() includes the exception type and stack trace, not just the message,
                // and the same prefix is used by Add and Delete.
                resp.message = "更新异常 :  " + ex.ToString();
                resp.statusCode = xcode.error.ToString();
            }

            return resp;
        }

        /// <summary>
        /// 新增供应商
        /// </summary>
        /// <param name="recordJson"></param>
        /// <returns></returns>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse resp = new EditResponse();
            // Add reads the same fields as Edit except UnitID, and it also reads UserAdd, so the
            // record JSON must contain every key used below or the lookup throws and is reported
            // as an error.
            System.Collections.Generic.Dictionary<string, object> rec = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                using (SqlConnection con = new SqlConnection(Global.ConnStr))
                {
                    con.Open();

                    using (SqlCommand command = new SqlCommand())
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandText = "procUnit_Seller_Add";
                        command.Connection = con;

                        SqlParameter paran = command.Parameters.Add("@SellerName", SqlDbType.NVarChar, 50);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["SellerName"];

                        paran = command.Parameters.Add("@UserAdd", SqlDbType.NVarChar, 50);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["UserAdd"];

                        paran = command.Parameters.Add("@SellerOwner", SqlDbType.NVarChar, 50);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["SellerOwner"];

                        paran = command.Parameters.Add("@SellerLinker", SqlDbType.NVarChar, 50);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["SellerLinker"];

                        paran = command.Parameters.Add("@SellerTel", SqlDbType.NVarChar, 50);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["SellerTel"];

                        paran = command.Parameters.Add("@SellerFax", SqlDbType.NVarChar, 50);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["SellerFax"];

                        paran = command.Parameters.Add("@SellerItem", SqlDbType.NVarChar);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["SellerItem"];

                        paran = command.Parameters.Add("@FactoryAddress", SqlDbType.NVarChar);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["FactoryAddress"];

                        paran = command.Parameters.Add("@FactoryContact", SqlDbType.NVarChar, 500);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["FactoryContact"];

                        paran = command.Parameters.Add("@OfficeAddress", SqlDbType.NVarChar);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["OfficeAddress"];

                        paran = command.Parameters.Add("@OfficeContact", SqlDbType.NVarChar, 500);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["OfficeContact"];

                        paran = command.Parameters.Add("@UnitRank", SqlDbType.NVarChar, 50);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["UnitRank"];

                        paran = command.Parameters.Add("@SellerCredit", SqlDbType.Money);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["SellerCredit"];

                        paran = command.Parameters.Add("@Note", SqlDbType.NVarChar);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = rec["Note"];

                        paran = command.Parameters.Add("@CorpId", SqlDbType.Int);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = corpId;

                        paran = command.Parameters.Add("@pdClient", SqlDbType.Int);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = 1;

                        // @Msg is an output parameter the procedure can fill with a reason for not
                        // inserting. It is read only when no rows were affected.
                        paran = command.Parameters.Add("@Msg", SqlDbType.NVarChar, 200);
                        paran.Direction = ParameterDirection.Output;
                        // The initial empty value is sent along with the parameter, and if the
                        // procedure never assigns @Msg, the value read back afterwards can be
                        // DBNull.
                        paran.Value = "";

                        if (command.ExecuteNonQuery() >= 1)
                        {
                            resp.message = "";
                            resp.statusCode = xcode.ok.ToString();
                        }
                        else
                        {
                            // DBNull.ToString() yields an empty string, so an unset @Msg falls
                            // through to the generic "no rows affected" text on the next line. For
                            // example, a Msg of "duplicate name" is returned as is.
                            resp.message = command.Parameters["@Msg"].Value.ToString();
                            if (resp.message == string.Empty) { resp.message = "没有任何行受影响"; }
                            resp.statusCode = xcode.error.ToString();
                        }

                    }
                }
            }
            catch (System.Exception ex)
            {
                resp.message = "更新异常 :  " + ex.ToString();
                resp.statusCode = xcode.error.ToString();
            }

            return resp;
        }

        /// <summary>
        /// 删除供应商
        /// </summary>
        /// <param name="recordJson"></param>
        /// <returns></returns>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse resp = new EditResponse();
            // Only UnitID is taken from the record. The corporation again comes from corpId, so a
            // delete cannot reach another corporation's row through the JSON.
            System.Collections.Generic.Dictionary<string, object> rec = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                using (SqlConnection con = new SqlConnection(Global.ConnStr))
                {
                    con.Open();

                    using (SqlCommand command = new SqlCommand())
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandText = "procUnit_Seller_Delete";
                        command.Connection = con;

						// val holds the looked-up field so it can be checked for null before
						// conversion.
						object val = null;
						
                        SqlParameter paran = command.Parameters.Add("@UnitId", SqlDbType.Int);
                        paran.Direction = ParameterDirection.Input;
                        // A UnitID that is present but null is sent as -1, while a value such as
                        // "42" becomes 42. If the UnitID key is absent, the indexer throws and the
                        // catch below reports it.
                        val = rec["UnitID"]; if (val == null) { paran.Value = -1; } else { paran.Value = Convert.ToInt32(val); }
						
                        paran = command.Parameters.Add("@CorpId", SqlDbType.Int);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = corpId;

                        paran = command.Parameters.Add("@pdClient", SqlDbType.Int);
                        paran.Direction = ParameterDirection.Input;
                        paran.Value = 1;

                        // Success requires the procedure to report at least one affected row, as
                        // in Edit and Add.
                        if (command.ExecuteNonQuery() >= 1)
                        {
                            resp.message = "";
                            resp.statusCode = xcode.ok.ToString();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                resp.message = "更新异常 :  " + ex.ToString();
                resp.statusCode = xcode.error.ToString();
            }

            return resp;
        }
        #endregion
    }
    }
