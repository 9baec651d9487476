/*
 * Edits stored warehouse documents in WhWhs/WhWhsDetail and lists a document's detail lines joined
 * with the lines of a sales or purchase order. The public methods deserialize an XML request, turn
 * its JSON strings into dictionaries, and pass the values to a protected overload that does the
 * work. Each edit first updates the header row on its own connection. Only when that matches a row
 * does it open one transaction, and per line it reads the old amount, writes the new one and
 * shifts WhItem.StockNow by the difference. The outbound edit may check stock first, depending on
 * two system parameters. Each view method counts the joined rows, then fetches one row_number
 * window and returns it as JSON.
 */
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace prileVex.Wh
{
    abstract partial class Whs : BaseService
    {
        /// <summary>
        /// 销售出库编辑 
        /// </summary>
        /// <param name="recordJson"></param>
        /// <returns></returns>
        protected EditResponse EditLadingCk(string recordJson, int corpId)
        {

            // Nothing is set on the response until a check fails or the edit finishes; it is
            // returned as is when the header update matches no row.
            EditResponse response = new EditResponse();
            // Parsed before the try block, so an exception raised while reading recordJson reaches
            // the caller instead of becoming an error response.
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                // Every key read here must exist in the JSON; a missing key throws, and the catch
                // at the end turns that into an error response.
                DateTime WhsDate = Convert.ToDateTime(whereDic["WhsDate"]);
                int HrID = Convert.ToInt32(whereDic["HrID"]);
                int WhsID = Convert.ToInt32(whereDic["WhsID"]);
                // LadingMessage is itself a JSON array string; each element must carry AmountOut,
                // ItemID and WhsDetailID, read in both loops below.
                string LadingMessage = Convert.ToString(whereDic["LadingMessage"]);
                string WhsAbout = Convert.ToString(whereDic["WhsAbout"]);


                bool IsTenant = false;
                // The limit is strict: a summary of exactly 200 characters passes, and 201 is
                // rejected before anything is read from or written to the database.
                if (WhsAbout.Length > 200)//摘要字符不能超过200
                {
                    IsTenant = true;
                }

                if (IsTenant)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }
                // 二次判断负库存
                int nsChkInt = prileVex.Helper.SysParameterChk.getSysParameterChk("WhWhsLadingCkChk", corpId);//获取单据负库存控制标识
                if (0 == nsChkInt)
                {
                    response.message = "编辑失败，没有找到对应状态数据";
                    response.statusCode = "error";
                    return response;
                }
                // Only values 3 and above lead to a stock check; 1 and 2 go straight to the
                // update.
                if (nsChkInt > 2)//大于2时检查库存 
                {
                    // This second parameter decides whether negative stock is allowed; 0 again
                    // means it was not found.
                    int chkIsNegativeStock = prileVex.Helper.SysParameterChk.getSysParameterChk("IsNegativeStock", corpId);//获取单据负库存控制标识
                    if (0 == chkIsNegativeStock)
                    {
                        response.message = "编辑失败，没有找到允许负库存状态数据!";
                        response.statusCode = "error";
                        return response;
                    }
                    // Only the value 2 enforces the check; any other nonzero value skips it and
                    // the edit proceeds.
                    if (2 == chkIsNegativeStock)//等于2时 才弄不允许负库存
                    {
                        // The line array is parsed here for the check, and again later for the
                        // update.
                        JArray jsonArra = (JArray)JsonConvert.DeserializeObject(LadingMessage);
                        for (int i = 0; i < jsonArra.Count; i++)
                        {
                            //物资出库数量  新出库数量
                            float whsOut = Convert.ToSingle((jsonArra[i]["AmountOut"]).ToString());
                            // Lines whose new quantity is zero are skipped by the check, but the
                            // update loop still writes them.
                            if (whsOut != 0)
                            {
                                // 要 编辑的 产品ID 
                                int itemID = Convert.ToInt32((jsonArra[i]["ItemID"]).ToString());
                                //要编辑的 入库详细ID
                                int detailID = Convert.ToInt32((jsonArra[i]["WhsDetailID"]).ToString());
                                //要编辑 的入库记录的原出库数量
                                string ordAmountInsql = string.Format("select AmountOut from [WhWhsDetail] where DetailID={0} and CorpID={1}", detailID, corpId);
                                // The old quantity is read outside any transaction, so this check
                                // sees the values as they are at this moment.
                                float ordAmountOut = DbHelper.ExecuteScalar<float>(Global.ConnStr, ordAmountInsql);

                                // Only the increase has to be covered by stock. For example, with
                                // an old AmountOut of 5 and a new one of 8, the delta is 3. A
                                // decrease gives a negative delta.
                                float iamountOut = whsOut - ordAmountOut;
                                // 该入库产品 的总库存数量
                                string itemSql = string.Format("select StockNow,ItemName from [WhItem] where CorpId={0} and ItemID={1}", corpId, itemID);
                                // The item row supplies both the current stock and the name used
                                // in the error message.
                                DataRow itemrow = DbHelper.ExecuteDataRow(Global.ConnStr, itemSql);
                                float sotckNow = Convert.ToSingle(itemrow["StockNow"].ToString());//产品总库存
                                string itemName = Convert.ToString(itemrow["ItemName"].ToString());//产品名称
                                // Continuing the example, StockNow 2 against a delta of 3 fails.
                                // The first failing line returns the error before any row has been
                                // written.
                                if (sotckNow < iamountOut)
                                {
                                    response.message = "编辑失败，" + itemName + "库存不足，根据公司要求，不能负库存出库！";
                                    response.statusCode = "error";
                                    return response;
                                }
                            }
                        }
                    }
                }
                //编辑出库 逻辑
                //1  先修改 仓库出库详细 的实出数量
                //2  总仓库总库存

                string sqlStr = "";
                FileHelper.WriteFile("进入编辑状态");
                // Only the date part of WhsDate is stored; iDateMod is set to the server's current
                // time.
                SqlParameter[] para ={
                                     new SqlParameter("@WhsID",WhsID),
                                     new SqlParameter("@WhsDate",WhsDate.Date),
                                     new SqlParameter("@WhsAbout",WhsAbout),
                                     new SqlParameter("@HrID",HrID),
                                     new SqlParameter("@iDateMod",System.DateTime.Now),
                                     new SqlParameter("@CorpID",corpId)
                        };


                // Both WhsID and CorpID must match, so a document belonging to another corp is
                // never touched.
                sqlStr = @"update [WhWhs] set WhsDate=@WhsDate,HrID=@HrID,WhsAbout=@WhsAbout,iDateMod=@iDateMod where WhsID=@WhsID and CorpID=@CorpID";


                // This header update runs on its own connection and commits before the detail
                // transaction starts. A later rollback of the lines does not undo it.
                int r2 = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlStr, para);
                // A zero row count (wrong WhsID or CorpID) skips all line and stock updates.
                if (r2 >= 1)
                {
                    FileHelper.WriteFile("编辑出库 =" + LadingMessage);
                    JArray jsonArra = (JArray)JsonConvert.DeserializeObject(LadingMessage);
                    int length = jsonArra.Count;
                    using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                    {
                        conn.Open();
                        // All detail and stock updates for this document share this one
                        // transaction, so they succeed or fail together.
                        SqlTransaction tran = conn.BeginTransaction();
                        try
                        {
                    // In each line, the old amount must be read before the detail row is
                    // overwritten; in the other order the delta would always come out as zero.
                    for (int i = 0; i < length; i++)
                    {
                        //物资出库数量  新出库数量
                        float whsOut = Convert.ToSingle((jsonArra[i]["AmountOut"]).ToString());
                        // 要 编辑的 产品ID 
                        int itemID = Convert.ToInt32((jsonArra[i]["ItemID"]).ToString());

                        //要编辑的 入库详细ID
                        int detailID = Convert.ToInt32((jsonArra[i]["WhsDetailID"]).ToString());
                        //要编辑 的入库记录的原出库数量
                        sqlStr = string.Format("select AmountOut from [WhWhsDetail] where DetailID={0} and CorpID={1}", detailID, corpId);
                        // When no detail row matches, or AmountOut is NULL, the helper returns 0.
                        // The delta then equals the whole new amount.
                        float ordAmountOut = TranScalarFloat(conn, tran, sqlStr);


                        // The delta is what the stock adjustment applies, not the new amount
                        // itself.
                        float iamountOut = whsOut - ordAmountOut;

                        #region 编辑仓库 详情
                        para = new SqlParameter[]{new SqlParameter("@DetailID",detailID),
                                                 new SqlParameter("@AmountOut",whsOut),
                                                 new SqlParameter("@iDateMod",System.DateTime.Now),
                                                  new SqlParameter("@CorpID",corpId)
                                    };
                        // The detail row is matched by its own DetailID and CorpID; ItemID is not
                        // part of this filter.
                        sqlStr = @"update [WhWhsDetail]  set AmountOut=@AmountOut where DetailID=@DetailID and CorpID=@CorpID";
                        TranNonQuery(conn, tran, sqlStr, para);
                        #endregion

                        #region 库存
                        // The signed delta is passed as @StockNow and subtracted in the statement
                        // below.
                        para = new SqlParameter[]{new SqlParameter("@ItemID",itemID),
                                                 new SqlParameter("@StockNow",iamountOut),
                                                 new SqlParameter("@iDateMod",System.DateTime.Now),
                                                  new SqlParameter("@CorpID",corpId)
                                    };
                        // Subtracting the delta keeps stock consistent with the change. Raising
                        // outbound 5→8 subtracts 3, while lowering 8→5 subtracts −3, which adds 3
                        // back.
                        sqlStr = @"update [WhItem] set StockNow=StockNow-@StockNow,iDateMod=@iDateMod where ItemID=@ItemID and CorpID=@CorpID ";
                        TranNonQuery(conn, tran, sqlStr, para);
                        #endregion



                    }
                            // Commit happens only after every line has been applied.
                            tran.Commit();
                        }
                        catch
                        {
                            // Any failure rolls back all line and stock changes, then rethrows so
                            // the outer catch reports it as an error response.
                            tran.Rollback();
                            throw;
                        }
                    }
                    // The success status is set only when the header matched and the transaction
                    // committed.
                    response.message = "";
                    response.statusCode = "ok";
                }

            }
            catch (Exception ex)
            {
                // The full exception text, including its stack trace, goes back to the caller in
                // the message.
                response.message = "新增异常 :  " + ex.ToString();
                response.statusCode = "error";
            }

            return response;
        }


        /// <summary>
        /// Runs a scalar query inside the caller's connection and transaction. A missing row or a
        /// NULL value becomes 0f; anything else goes through Convert.ToSingle. SqlClient requires
        /// commands on a connection with an open local transaction to be given that transaction,
        /// which is why it is passed in.
        /// </summary>
        private static float TranScalarFloat(SqlConnection conn, SqlTransaction tran, string sql)
        {
            using (SqlCommand cmd = new SqlCommand(sql, conn, tran))
            {
                object obj = cmd.ExecuteScalar();
                return (obj == null || obj == DBNull.Value) ? 0f : Convert.ToSingle(obj);
            }
        }

        /// <summary>
        /// Attaches the given parameters and returns the affected row count. A SqlParameter can
        /// belong to only one command's collection at a time, which is why the callers build a
        /// fresh array for every statement.
        /// </summary>
        private static int TranNonQuery(SqlConnection conn, SqlTransaction tran, string sql, SqlParameter[] para)
        {
            using (SqlCommand cmd = new SqlCommand(sql, conn, tran))
            {
                cmd.Parameters.AddRange(para);
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 入库编辑 单据
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public EditResponse EditLadingRk(string requestXml)
        {
            EditResponse response = new EditResponse();
            // The XML request carries the record JSON in data and the corp in corpId; both are
            // passed on unchanged.
            EditRequest req = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = req.data;

            int corpId = req.corpId;
            return EditLadingRk(recordJson, corpId);
        }

        /// <summary>
        /// 入库编辑保存
        /// </summary>
        /// <param name="recordJson"></param>
        /// <returns></returns>
        protected EditResponse EditLadingRk(string recordJson, int corpId)
        {

            EditResponse response = new EditResponse();

            // As in the outbound edit, parsing happens outside the try, so a malformed record
            // throws to the caller.
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                FileHelper.WriteFile("开始  ");
                // WhsDate, HrID, WhsID, LadingMessage and WhsAbout must all be present; a missing
                // key ends in the error response below.
                DateTime WhsDate = Convert.ToDateTime(whereDic["WhsDate"]);
                int HrID = Convert.ToInt32(whereDic["HrID"]);
                int WhsID = Convert.ToInt32(whereDic["WhsID"]);
                // Each element of this JSON array must carry AmountIn, ItemID and WhsDetailID.
                string LadingMessage = Convert.ToString(whereDic["LadingMessage"]);
                string WhsAbout = Convert.ToString(whereDic["WhsAbout"]);

                bool IsTenant = false;
                // Same 200-character limit as the outbound edit: exactly 200 passes.
                if (WhsAbout.Length > 200)//摘要字符不能超过200
                {
                    IsTenant = true;
                }

                if (IsTenant)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }
                //编辑入库 逻辑
                //1  先修改 仓库入库详细 的实入数量
                //2  总仓库总库存

                string sqlStr = "";
                FileHelper.WriteFile("进入编辑状态");
                // No stock check is made for inbound edits; the header is updated immediately with
                // the date part of WhsDate and the current time.
                SqlParameter[] para ={
                                     new SqlParameter("@WhsID",WhsID),
                                     new SqlParameter("@WhsDate",WhsDate.Date),
                                     new SqlParameter("@WhsAbout",WhsAbout),
                                     new SqlParameter("@HrID",HrID),
                                     new SqlParameter("@iDateMod",System.DateTime.Now),
                                     new SqlParameter("@CorpID",corpId)
                        };


                sqlStr = @"update [WhWhs] set WhsDate=@WhsDate,HrID=@HrID,WhsAbout=@WhsAbout,iDateMod=@iDateMod where WhsID=@WhsID and CorpID=@CorpID";


                // This header update commits on its own, before the line transaction below.
                int r2 = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlStr, para);
                // If no header row matches, the lines and stock are left untouched and the
                // response is returned with no status set here.
                if (r2 >= 1)
                {
                    FileHelper.WriteFile("编辑入库 =" + LadingMessage);
                    JArray jsonArra = (JArray)JsonConvert.DeserializeObject(LadingMessage);
                    int length = jsonArra.Count;
                    using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                    {
                        conn.Open();
                        // One transaction covers every detail row and stock change for this
                        // document.
                        SqlTransaction tran = conn.BeginTransaction();
                        try
                        {
                    // The old AmountIn is read before the row is overwritten, so the delta
                    // reflects the real change.
                    for (int i = 0; i < length; i++)
                    {
                        //物资入库数量  新入库数量
                        float whsin = Convert.ToSingle((jsonArra[i]["AmountIn"]).ToString());
                        // 要 编辑的 产品ID 
                        int itemID = Convert.ToInt32((jsonArra[i]["ItemID"]).ToString());

                        //要编辑的 入库详细ID
                        int detailID = Convert.ToInt32((jsonArra[i]["WhsDetailID"]).ToString());
                        //要编辑 的入库记录的原入库数量
                        sqlStr = string.Format("select AmountIn from [WhWhsDetail] where DetailID={0} and CorpID={1}", detailID, corpId);
                        // When the detail row is missing or its value is NULL, the old amount
                        // counts as 0, so the full new amount is added to stock.
                        float ordAmountIn = TranScalarFloat(conn, tran, sqlStr);


                        // For example, an old AmountIn of 10 and a new one of 7 gives −3; added to
                        // StockNow, that lowers stock by 3.
                        float iamountIn = whsin - ordAmountIn;

                        #region 编辑仓库 详情
                        para = new SqlParameter[]{new SqlParameter("@DetailID",detailID),
                                                 new SqlParameter("@AmountIn",whsin),
                                                 new SqlParameter("@iDateMod",System.DateTime.Now),
                                                  new SqlParameter("@CorpID",corpId)
                                    };
                        sqlStr = @"update [WhWhsDetail]  set AmountIn=@AmountIn where DetailID=@DetailID and CorpID=@CorpID";
                        TranNonQuery(conn, tran, sqlStr, para);
                        #endregion

                        #region 库存
                        para = new SqlParameter[]{new SqlParameter("@ItemID",itemID),
                                                 new SqlParameter("@StockNow",iamountIn),
                                                 new SqlParameter("@iDateMod",System.DateTime.Now),
                                                  new SqlParameter("@CorpID",corpId)
                                    };
                        // The delta is added here, whereas the outbound edit subtracts it; a rise
                        // in inbound quantity raises stock.
                        sqlStr = @"update [WhItem] set StockNow=StockNow+@StockNow,iDateMod=@iDateMod where ItemID=@ItemID and CorpID=@CorpID ";
                        TranNonQuery(conn, tran, sqlStr, para);
                        #endregion



                    }
                            tran.Commit();
                        }
                        catch
                        {
                            // The rollback undoes every line in this document, then the exception
                            // is rethrown for the outer catch.
                            tran.Rollback();
                            throw;
                        }
                    }
                    response.message = "";
                    response.statusCode = "ok";
                }

            }
            catch (Exception ex)
            {
                // The exception text is returned to the caller as the message with an error
                // status.
                response.message = "新增异常 :  " + ex.ToString();
                response.statusCode = "error";
            }

            return response;

        }

        /// <summary>
        /// 公用查看出库单据 
        /// </summary>
        /// <param name="requestXml">requestXml</param>
        /// <returns>pageResponse</returns>
        public PageResponse EditViewSellCk(string requestXml)
        {
            PageResponse response = new PageResponse();
            // strWhere must be JSON containing OrderNum and WhsID; strOrder is JSON turned into an
            // order clause by the protected overload.
            PageRequest req = Serializer<PageRequest>.DeserializeFromXml(requestXml);
            int pageIndex = req.pageIndex;
            int pageSize = req.pageSize;
            int corpId = req.corpId;
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(req.strWhere);
            Dictionary<string, object> orderDic = ParshHelper.JObjectToDictionaty(req.strOrder);
            return EditViewSellCk(pageIndex, pageSize, corpId, whereDic, orderDic);
        }


        /// <summary>
        /// 公用查看出库单据 
        /// </summary>
        /// <param name="whereDic">查询条件</param>
        /// <param name="orderDic">排序字段集合</param>
        /// <returns></returns>
        protected PageResponse EditViewSellCk(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();
            try
            {
                // Both keys are read without a presence check, so a missing key throws out of this
                // method.
                string OrderNum = Convert.ToString(whereDic["OrderNum"]);
                int WhsID = Convert.ToInt32(whereDic["WhsID"]);
                FileHelper.WriteFile("调试:OrderNum=" + OrderNum + "  WhsID=" + WhsID);

                // The order number is resolved to an OrderID within the same corp; the joins below
                // filter by that ID.
                string sqlStr = "select OrderID from [SaOrder] where OrderNum=@OrderNum and CorpID=@CorpID";
                SqlParameter[] orderParameter ={
                            new SqlParameter("@OrderNum",OrderNum),
                            new SqlParameter("@CorpID",corpId)
                        };

                int OrderID = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlStr, orderParameter);

                // The generated text is placed inside OVER(...), so it must be a complete "order
                // by ..." clause. When it is empty, the newest detail rows come first.
                string strOrderBy = ParshHelper.CreateOrderText(orderDic);
                if (strOrderBy == string.Empty)
                {
                    strOrderBy = "order by  [WhWhsDetail].iDateAdd DESC";
                }
                SqlParameter[] parameter ={
                            new SqlParameter("@WhsID",WhsID),
                            new SqlParameter("@OrderID",OrderID),
                            new SqlParameter("@CorpID",corpId)
                        };

                // 查出账表 查询单表记录数 

                sqlStr = string.Format(@"select count(0)  from [WhWhsDetail] inner join [SaOrderDetail] on [WhWhsDetail].ItemID=[SaOrderDetail] .ItemID where [WhWhsDetail].WhsID=@WhsID and  [SaOrderDetail].OrderID=@OrderID and [WhWhsDetail].CorpID=@CorpID  ");

                // The total counts joined rows. The join uses only ItemID, so one document line
                // pairs with every order line for the same item.
                int line = 0;
                FileHelper.WriteFile("SQL:" + sqlStr);
                // 返回查询结果
                line = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlStr, parameter);

                // With no joined rows, an ok response is returned with zero counts and no data.
                if (line <= 0)
                {
                    response.rowCount = 0;
                    response.columnCount = 0;
                    response.message = "";
                    response.statusCode = "ok";
                    return response;
                }


                //查询开始位置 
                int RowStart = pageSize * (pageIndex - 1) + 1;
                // Rows are numbered from 1. For pageSize 20, page 3 gives rows 41–60, and any
                // pageIndex of 0 or less is treated as the first page, rows 1–20.
                if (pageIndex <= 0)
                    RowStart = 1;
                // BETWEEN includes both ends, so each page holds exactly pageSize rows apart from
                // the last.
                int RowEnd = RowStart + pageSize - 1;
                SqlParameter[] parameters ={
                            new SqlParameter("@RowStart",RowStart),
                            new SqlParameter("@RowEnd",RowEnd),
                            new SqlParameter("@WhsID",WhsID),
                            new SqlParameter("@OrderID",OrderID),
                            new SqlParameter("@CorpID",corpId)
                                      };

                // The column names match what EditLadingCk reads. AmountOut here comes from the
                // order line, CurAmount is the document's current AmountOut, and WhsDetailID is
                // the document line's DetailID.
                sqlStr = string.Format(@"select  ItemID,AmountOut,WhsIn,WhsOut,CurAmount,DetailID,WhsDetailID from "
                                      + "(select row_number() over ({0}) as RowIndex,[SaOrderDetail].ItemID as ItemID,"
                                      + "[SaOrderDetail].AmountOut as AmountOut,[SaOrderDetail].WhsIn as WhsIn,[SaOrderDetail].WhsOut as WhsOut, "
                                      + " [WhWhsDetail].AmountOut as CurAmount,[SaOrderDetail].DetailID as DetailID, [WhWhsDetail].DetailID as WhsDetailID  "
                                + " from [WhWhsDetail] inner join [SaOrderDetail] on [WhWhsDetail].ItemID=[SaOrderDetail] .ItemID where [WhWhsDetail].WhsID=@WhsID and  [SaOrderDetail].OrderID=@OrderID and [WhWhsDetail].CorpID=@CorpID  "
                                + " ) as t where t.RowIndex between @RowStart and  @RowEnd", strOrderBy);



                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sqlStr, parameters);

                // DataTableConverter writes the table as a JSON array with one object per row,
                // keyed by column name.
                response.data = JsonConvert.SerializeObject(dt,
                     new DataTableConverter()
                     );
                response.message = "";
                response.statusCode = "ok";
                // rowCount is the total from the count query, not the number of rows on this page.
                response.rowCount = line;
                response.columnCount = dt.Columns.Count;

            }

            catch (SqlException Ex)
            {

                // Only SqlException is rewrapped, keeping just its message; other exceptions
                // propagate unchanged.
                throw new Exception(Ex.Message);

            }

            return response;


        }


        /// <summary>
        /// 公用查看入库单据 
        /// </summary>
        /// <param name="requestXml">requestXml</param>
        /// <returns>pageResponse</returns>
        public PageResponse EditViewSellRk(string requestXml)
        {
            PageResponse response = new PageResponse();
            // Same request shape as the outbound view: JSON where and order strings, plus paging
            // and corp values.
            PageRequest req = Serializer<PageRequest>.DeserializeFromXml(requestXml);
            int pageIndex = req.pageIndex;
            int pageSize = req.pageSize;
            int corpId = req.corpId;
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(req.strWhere);
            Dictionary<string, object> orderDic = ParshHelper.JObjectToDictionaty(req.strOrder);
            return EditViewSellRk(pageIndex, pageSize, corpId, whereDic, orderDic);
        }

        /// <summary>
        /// 公用查看入库单据 
        /// </summary>
        /// <param name="whereDic">查询条件</param>
        /// <param name="orderDic">排序字段集合</param>
        /// <returns></returns>
        protected PageResponse EditViewSellRk(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();
            try
            {
                // OrderNum and WhsID must both be present in the where JSON.
                string OrderNum = Convert.ToString(whereDic["OrderNum"]);
                int WhsID = Convert.ToInt32(whereDic["WhsID"]);
                FileHelper.WriteFile("调试:OrderNum=" + OrderNum + "  WhsID=" + WhsID);

                // Inbound lines are also matched against a sales order (SaOrder), resolved by
                // number within the corp.
                string sqlStr = "select OrderID from [SaOrder] where OrderNum=@OrderNum and CorpID=@CorpID";
                SqlParameter[] orderParameter ={
                            new SqlParameter("@OrderNum",OrderNum),
                            new SqlParameter("@CorpID",corpId)
                        };

                int OrderID = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlStr, orderParameter);

                // An empty order text falls back to newest document lines first.
                string strOrderBy = ParshHelper.CreateOrderText(orderDic);
                if (strOrderBy == string.Empty)
                {
                    strOrderBy = "order by  [WhWhsDetail].iDateAdd DESC";
                }
                SqlParameter[] parameter ={
                            new SqlParameter("@WhsID",WhsID),
                            new SqlParameter("@OrderID",OrderID),
                            new SqlParameter("@CorpID",corpId)
                        };

                // 查出账表 查询单表记录数 

                sqlStr = string.Format(@"select count(0)  from [WhWhsDetail] inner join [SaOrderDetail] on [WhWhsDetail].ItemID=[SaOrderDetail] .ItemID where [WhWhsDetail].WhsID=@WhsID and  [SaOrderDetail].OrderID=@OrderID and [WhWhsDetail].CorpID=@CorpID  ");

                int line = 0;
                FileHelper.WriteFile("SQL:" + sqlStr);
                // 返回查询结果
                line = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlStr, parameter);
                Console.WriteLine("lines:" + line);

                // A count of zero returns ok immediately, without running the page query.
                if (line <= 0)
                {
                    response.rowCount = 0;
                    response.columnCount = 0;
                    response.message = "";
                    response.statusCode = "ok";
                    return response;
                }


                //查询开始位置 
                int RowStart = pageSize * (pageIndex - 1) + 1;
                // Page numbers below 1 are clamped to the first page; pageSize 10, page 2 gives
                // rows 11–20.
                if (pageIndex <= 0)
                    RowStart = 1;
                int RowEnd = RowStart + pageSize - 1;
                SqlParameter[] parameters ={
                            new SqlParameter("@RowStart",RowStart),
                            new SqlParameter("@RowEnd",RowEnd),
                            new SqlParameter("@WhsID",WhsID),
                            new SqlParameter("@OrderID",OrderID),
                            new SqlParameter("@CorpID",corpId)
                                      };

                // This inbound form returns AmountIn from the order line, with CurAmount set to
                // the document line's AmountIn. WhsDetailID is the key EditLadingRk expects.
                sqlStr = string.Format(@"select  ItemID,AmountIn,WhsOut,WhsIn,CurAmount,DetailID,WhsDetailID from "
                                      + "(select row_number() over ({0}) as RowIndex,[SaOrderDetail].ItemID as ItemID,"
                                      + "[SaOrderDetail].AmountIn as AmountIn,[SaOrderDetail].WhsIn as WhsIn,[SaOrderDetail].WhsOut as WhsOut, "
                                      + " [WhWhsDetail].AmountIn as CurAmount,[SaOrderDetail].DetailID as DetailID, [WhWhsDetail].DetailID as WhsDetailID  "
                                + " from [WhWhsDetail] inner join [SaOrderDetail] on [WhWhsDetail].ItemID=[SaOrderDetail] .ItemID where [WhWhsDetail].WhsID=@WhsID and  [SaOrderDetail].OrderID=@OrderID and [WhWhsDetail].CorpID=@CorpID  "
                                + " ) as t where t.RowIndex between @RowStart and  @RowEnd", strOrderBy);


                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sqlStr, parameters);

                Console.WriteLine("读取成功:");

                response.data = JsonConvert.SerializeObject(dt,
                     new DataTableConverter()
                     );

                response.message = "";
                response.statusCode = "ok";
                // The total row count is returned alongside the page so callers can compute page
                // numbers.
                response.rowCount = line;
                response.columnCount = dt.Columns.Count;

            }

            catch (SqlException Ex)
            {

                // The SqlException is rethrown as a plain Exception carrying only its message.
                throw new Exception(Ex.Message);

            }

            return response;


        }



        /// <summary>
        /// 采购出库 查看
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public PageResponse EditViewBuyCk(string requestXml)
        {
            PageResponse response = new PageResponse();
            // The paging fields, the corp and the two JSON strings are taken from the XML request,
            // then passed to the protected overload.
            PageRequest req = Serializer<PageRequest>.DeserializeFromXml(requestXml);
            int pageIndex = req.pageIndex;
            int pageSize = req.pageSize;
            int corpId = req.corpId;
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(req.strWhere);
            Dictionary<string, object> orderDic = ParshHelper.JObjectToDictionaty(req.strOrder);
            return EditViewBuyCk(pageIndex, pageSize, corpId, whereDic, orderDic);
        }


        /// <summary>
        /// 采购出库单据 
        /// </summary>
        /// <param name="whereDic">查询条件</param>
        /// <param name="orderDic">排序字段集合</param>
        /// <returns></returns>
        protected PageResponse EditViewBuyCk(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();
            try
            {
                // The where JSON must contain OrderNum and WhsID for purchase-order lookups.
                string OrderNum = Convert.ToString(whereDic["OrderNum"]);
                int WhsID = Convert.ToInt32(whereDic["WhsID"]);
                FileHelper.WriteFile("调试:OrderNum=" + OrderNum + "  WhsID=" + WhsID);

                // This purchase form resolves the order number against PuOrder instead of SaOrder.
                string sqlStr = "select OrderID from [PuOrder] where OrderNum=@OrderNum and CorpID=@CorpID";
                SqlParameter[] orderParameter ={
                            new SqlParameter("@OrderNum",OrderNum),
                            new SqlParameter("@CorpID",corpId)
                        };

                int OrderID = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlStr, orderParameter);

                // The order text goes into OVER(...); when it is empty, the default sorts by the
                // document detail's iDateAdd, newest first.
                string strOrderBy = ParshHelper.CreateOrderText(orderDic);
                if (strOrderBy == string.Empty)
                {
                    strOrderBy = "order by  [WhWhsDetail].iDateAdd DESC";
                }
                SqlParameter[] parameter ={
                            new SqlParameter("@WhsID",WhsID),
                            new SqlParameter("@OrderID",OrderID),
                            new SqlParameter("@CorpID",corpId)
                        };

                // 查出账表 查询单表记录数 

                sqlStr = string.Format(@"select count(0)  from [WhWhsDetail] inner join [PuOrderDetail] on [WhWhsDetail].ItemID=[PuOrderDetail] .ItemID where [WhWhsDetail].WhsID=@WhsID and  [PuOrderDetail].OrderID=@OrderID and [WhWhsDetail].CorpID=@CorpID  ");

                // The count joins WhWhsDetail to PuOrderDetail on ItemID only, limited to one
                // document, one order and one corp.
                int line = 0;
                FileHelper.WriteFile("SQL:" + sqlStr);
                // 返回查询结果
                line = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlStr, parameter);
                // No matching rows means an ok response with zero counts and no data.
                if (line <= 0)
                {
                    response.rowCount = 0;
                    response.columnCount = 0;
                    response.message = "";
                    response.statusCode = "ok";
                    return response;
                }


                //查询开始位置 
                int RowStart = pageSize * (pageIndex - 1) + 1;
                // A pageIndex of zero or less starts at row 1; otherwise, for example, pageSize 15
                // and page 2 give rows 16–30.
                if (pageIndex <= 0)
                    RowStart = 1;
                int RowEnd = RowStart + pageSize - 1;
                SqlParameter[] parameters ={
                            new SqlParameter("@RowStart",RowStart),
                            new SqlParameter("@RowEnd",RowEnd),
                            new SqlParameter("@WhsID",WhsID),
                            new SqlParameter("@OrderID",OrderID),
                            new SqlParameter("@CorpID",corpId)
                                      };

                // The columns match the sales view's output, taken from PuOrderDetail. CurAmount
                // is the document's AmountOut, which lets the same outbound edit consume these
                // rows.
                sqlStr = string.Format(@"select  ItemID,AmountOut,WhsIn,WhsOut,CurAmount,DetailID,WhsDetailID from "
                                      + "(select row_number() over ({0}) as RowIndex,[PuOrderDetail].ItemID as ItemID,"
                                      + "[PuOrderDetail].AmountOut as AmountOut,[PuOrderDetail].WhsIn as WhsIn,[PuOrderDetail].WhsOut as WhsOut, "
                                      + " [WhWhsDetail].AmountOut as CurAmount,[PuOrderDetail].DetailID as DetailID, [WhWhsDetail].DetailID as WhsDetailID  "
                                + " from [WhWhsDetail] inner join [PuOrderDetail] on [WhWhsDetail].ItemID=[PuOrderDetail] .ItemID where [WhWhsDetail].WhsID=@WhsID and  [PuOrderDetail].OrderID=@OrderID and [WhWhsDetail].CorpID=@CorpID  "
                                + " ) as t where t.RowIndex between @RowStart and  @RowEnd", strOrderBy);



                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sqlStr, parameters);

                response.data = JsonConvert.SerializeObject(dt,
                     new DataTableConverter()
                     );
                response.message = "";
                response.statusCode = "ok";
                // rowCount carries the full joined count for paging, while columnCount describes
                // the returned table.
                response.rowCount = line;
                response.columnCount = dt.Columns.Count;

            }

            catch (SqlException Ex)
            {

                // Only the message of the SqlException survives the rethrow.
                throw new Exception(Ex.Message);

            }

            return response;


        }


        /// <summary>
        /// 公用查看入库单据 
        /// </summary>
        /// <param name="requestXml">requestXml</param>
        /// <returns>pageResponse</returns>
        public PageResponse EditViewBuyRk(string requestXml)
        {
            PageResponse response = new PageResponse();
            // The paging values and the parsed where and order dictionaries are passed to the
            // five-argument overload with the same name.
            PageRequest req = Serializer<PageRequest>.DeserializeFromXml(requestXml);
            int pageIndex = req.pageIndex;
            int pageSize = req.pageSize;
            int corpId = req.corpId;
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(req.strWhere);
            Dictionary<string, object> orderDic = ParshHelper.JObjectToDictionaty(req.strOrder);
            return EditViewBuyRk(pageIndex, pageSize, corpId, whereDic, orderDic);
        }

    }
}
