/*
 * Serves list, page, view, add, edit and delete requests for one company's records through stored
 * procedures named procItem_ItemDeportAdjust_*. Only List, Page and View have XML entry points.
 * They deserialize request XML, build filter and sort text from its JSON, and call static
 * overloads that pass a procedure name to the base class's getList, getPage or getView. Add, Edit
 * and Delete are public static methods that take RecordJson directly, open their own connection,
 * and report the affected-row count or any exception through an EditResponse.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using prileVex.Helper;
using System.Data;

namespace prileVex.Wh
{
    /// <summary>
    /// The pdClient argument is ignored; every caller gets a new ItemDeportAdjust.
    /// </summary>
    class ItemDeportAdjustFactory
    {
        public static ItemDeportAdjust CreateInstance(string pdClient)
        {
            return new ItemDeportAdjust();
        }
    }

    class ItemDeportAdjust : DPM//ItemDeportAdjust
    {
        /// <summary>
        /// 列表（请求入口）
        /// </summary>
        public ListResponse List(string requestXml)
        {
            // strWhere and strOrder are JSON; each is parsed into a dictionary and then rendered
            // as filter or sort text for the static List.
            ListRequest request = Serializer<ListRequest>.DeserializeFromXml(XMLHelper.ReplaceRootName(requestXml, "ListRequest"));
            return List(request.pdClient, request.rowStart, request.rowEnd, request.corpId, ParshHelper.CreateWhereText(ParshHelper.JObjectToDictionaty(request.strWhere)), ParshHelper.CreateOrderText(ParshHelper.JObjectToDictionaty(request.strOrder)));
        }

        /// <summary>
        /// 分页（请求入口）
        /// </summary>
        public PageResponse Page(string requestXml)
        {
            PageRequest request = Serializer<PageRequest>.DeserializeFromXml(XMLHelper.ReplaceRootName(requestXml, "PageRequest"));
            // Page passes a page index and size where List passes a row range.
            return Page(request.pdClient, request.pageIndex, request.pageSize, request.corpId, ParshHelper.CreateWhereText(ParshHelper.JObjectToDictionaty(request.strWhere)), ParshHelper.CreateOrderText(ParshHelper.JObjectToDictionaty(request.strOrder)));
        }

        /// <summary>
        /// 查看（请求入口）
        /// </summary>
        public ViewResponse View(string requestXml)
        {
            ViewRequest request = Serializer<ViewRequest>.DeserializeFromXml(XMLHelper.ReplaceRootName(requestXml, "ViewRequest"));
            // View builds only a filter; no sort order is passed.
            return View(request.pdClient, ParshHelper.CreateWhereText(ParshHelper.JObjectToDictionaty(request.strWhere)), request.corpId);
        }

        internal static ListResponse List(string pdClient, int rowStart, int rowEnd, int corpId, string filter = "", string sortBy = "")
        {

            // All three static readers forward their arguments unchanged and add only the
            // procedure name.
            return (getList(pdClient, "procItem_ItemDeportAdjust_List", rowStart, rowEnd, corpId, filter, sortBy));
        }

        internal static PageResponse Page(string pdClient, int pageIndex, int pageSize, int corpId, string filter = "", string sortBy = "")
        {
            return (getPage(pdClient, "procItem_ItemDeportAdjust_Page", pageIndex, pageSize, corpId, filter, sortBy));
        }


        internal static ViewResponse View(string pdClient, string factor, int corpId)
        {

            return (getView(pdClient, "procItem_ItemDeportAdjust_View", factor, corpId));
        }


        /// <summary>
        /// Updates a record via procItem_ItemDeportAdjust_Update. UnitID is the only value read
        /// from RecordJson, so that key must exist; otherwise the indexer throws and the catch
        /// reports an error.
        /// </summary>
        public static EditResponse Edit(string pdClient, string RecordJson, int CorpId)
        {

            EditResponse editResponse = new EditResponse();


            // The parse sits outside the try block, so anything it throws reaches the caller.
            Dictionary<string, object> parameters = ParshHelper.JObjectToDictionaty(RecordJson);



            try
            {

                using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                {
                    // The connection is opened before the command is built, and the using block
                    // disposes it on every path.
                    conn.Open();

                    using (SqlCommand sqlComm = new SqlCommand())
                    {
                        sqlComm.CommandType = CommandType.StoredProcedure;
                        sqlComm.CommandText = "procItem_ItemDeportAdjust_Update";
                        sqlComm.Connection = conn;

                        //设置对象参数
                        SqlParameter p;

                        p = sqlComm.Parameters.Add("@UnitId", SqlDbType.Int);
                        p.Direction = ParameterDirection.Input;
                        // Convert.ToInt32 turns 7 or "7" into 7 and null into 0; non-numeric text
                        // throws and is caught below.
                        p.Value = Convert.ToInt32(parameters["UnitID"]);




                        p = sqlComm.Parameters.Add("@CorpId", SqlDbType.Int);
                        p.Direction = ParameterDirection.Input;
                        // CorpId comes from the caller's argument, never from RecordJson.
                        p.Value = CorpId;

                        p = sqlComm.Parameters.Add("@pdClient", SqlDbType.Int);
                        p.Direction = ParameterDirection.Input;
                        // The procedure's @pdClient always gets 1, whatever pdClient was passed.
                        p.Value = 1;

                        // A row count of one or more is success; zero, or -1 when the procedure
                        // suppresses counts, leads to the error branch.
                        if (sqlComm.ExecuteNonQuery() >= 1)
                        {
                            editResponse.message = "";
                            editResponse.statusCode = "ok";

                        }
                        else
                        {

                            editResponse.message = "没有任何行受影响！";
                            editResponse.statusCode = "error";

                        }



                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, goes into the message.
                editResponse.message = "更新异常 :  " + ex.ToString();
                editResponse.statusCode = "error";

            }


            return editResponse;

        }


        public static EditResponse Add(string pdClient, string RecordJson, int CorpId)
        {

            EditResponse editResponse = new EditResponse();


            Dictionary<string, object> parameters = ParshHelper.JObjectToDictionaty(RecordJson);


            try
            {

                using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                {
                    conn.Open();

                    using (SqlCommand sqlComm = new SqlCommand())
                    {
                        sqlComm.CommandType = CommandType.StoredProcedure;
                        sqlComm.CommandText = "procItem_ItemDeportAdjust_Add";
                        sqlComm.Connection = conn;

                        //设置对象参数
                        SqlParameter p;




                        p = sqlComm.Parameters.Add("@CorpId", SqlDbType.Int);
                        p.Direction = ParameterDirection.Input;
                        p.Value = CorpId;

                        p = sqlComm.Parameters.Add("@pdClient", SqlDbType.Int);
                        p.Direction = ParameterDirection.Input;
                        p.Value = 1;

                        p = sqlComm.Parameters.Add("@Msg", SqlDbType.NVarChar, 200);
                        p.Direction = ParameterDirection.Output;
                        // @Msg is an output parameter of up to 200 characters, read only when no
                        // row was affected.
                        p.Value = "";

                        if (sqlComm.ExecuteNonQuery() >= 1)
                        {
                            editResponse.message = "";
                            editResponse.statusCode = "ok";

                        }
                        else

                        {
                            // An unset @Msg comes back as DBNull, whose ToString() is empty, and
                            // that triggers the generic message.
                            editResponse.message = sqlComm.Parameters["@Msg"].Value.ToString();
                            if (editResponse.message == string.Empty)
                            {
                                editResponse.message = "没有任何行受影响";
                            }
                            editResponse.statusCode = "error";

                        }

                    }
                }
            }
            catch (Exception ex)
            {
                editResponse.message = "更新异常 :  " + ex.ToString();
                editResponse.statusCode = "error";

            }


            return editResponse;

        }



        /// <summary>
        /// Deletes via procItem_ItemDeportAdjust_Delete, passing a key value, the company and the
        /// fixed client value 1.
        /// </summary>
        public static EditResponse Delete(string pdClient, string RecordJson, int CorpId)
        {
            EditResponse editResponse = new EditResponse();


            Dictionary<string, object> parameters = ParshHelper.JObjectToDictionaty(RecordJson);


            try
            {

                using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                {
                    conn.Open();

                    using (SqlCommand sqlComm = new SqlCommand())
                    {
                        sqlComm.CommandType = CommandType.StoredProcedure;
                        sqlComm.CommandText = "procItem_ItemDeportAdjust_Delete";
                        sqlComm.Connection = conn;

                        //设置对象参数
                        SqlParameter p;

                        Object keyValue = null;
                        p = sqlComm.Parameters.Add("@", SqlDbType.Int);
                        p.Direction = ParameterDirection.Input;

                        keyValue = parameters[""];

                        // A key that is present with a null value is sent as -1; any other value
                        // is converted to an int.
                        if (keyValue == null)
                            p.Value = -1;
                        else
                            p.Value = Convert.ToInt32(keyValue);

                        p = sqlComm.Parameters.Add("@CorpId", SqlDbType.Int);
                        p.Direction = ParameterDirection.Input;
                        p.Value = CorpId;

                        p = sqlComm.Parameters.Add("@pdClient", SqlDbType.Int);
                        p.Direction = ParameterDirection.Input;
                        p.Value = 1;

                        // Success is one or more affected rows.
                        if (sqlComm.ExecuteNonQuery() >= 1)
                        {
                            editResponse.message = "";
                            editResponse.statusCode = "ok";

                        }


                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a missing key in the parsed record, ends here as an
                // error response.
                editResponse.message = "更新异常 :  " + ex.ToString();
                editResponse.statusCode = "error";

            }

            return editResponse;
        }





    }
}
