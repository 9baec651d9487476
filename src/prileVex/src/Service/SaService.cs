/*
 * Reads and writes sales orders, kept as header rows in [SaOrder] and line rows in
 * [SaOrderDetail], for one corporation at a time. The abstract Xt class overrides BaseService's
 * Page, View, Edit, Add and Delete, and adds public entry points that deserialize an XML request,
 * turn its JSON where/order strings into dictionaries, and forward them to a private or abstract
 * overload. Filters go through ParshHelper to become SQL text plus parameters, DbHelper runs the
 * SQL, and result tables are returned as JSON. Add, Edit and Delete each pass quantity changes to
 * SaState.stateSaUnitOrder after the header write succeeds. PcXt fills in the two abstract
 * queries, and XtDetailFactory picks a detail implementation by client string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Data;
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace prileVex.Sa
{
    /// <summary>
    /// Holds the shared sales-order logic; concrete subclasses such as PcXt only supply the detail
    /// and order-number queries, which the public XtOrderDetail and XtOrderNumMap wrappers dispatch
    /// to.
    /// </summary>
    internal abstract class Xt : BaseService
    {

        /// <summary>
        /// Called by the public XtOrderDetail(string) after the request is parsed; the subclass
        /// decides the SQL.
        /// </summary>
        protected abstract QueryResponse XtOrderDetail(int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic);

        /// <summary>
        /// Called by the public XtOrderNumMap(string) after the request is parsed; the subclass
        /// decides the SQL.
        /// </summary>
        protected abstract QueryResponse XtOrderNumMap(int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic);






        /// <summary>
        /// Returns one page of order headers: first a count query, then a row_number window query
        /// limited to the requested row range, serialized as JSON.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse pageResponse = new PageResponse();

            // Overwrites any client-supplied CorpID= filter, so the page can only cover the
            // caller's corporation; this also mutates the caller's dictionary.
            whereDic["CorpID="] = corpId;

            // Defaults the filter to OrderType 2 (sales) only when the client did not send its own
            // OrderType= condition.
            if (!whereDic.Keys.Contains("OrderType="))
            {
                whereDic.Add("OrderType=", 2);//销售
            }

            string whereStr = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

            string orderStr = ParshHelper.CreateOrderText(orderDic);

            // An empty order text would leave the row_number OVER clause without an ORDER BY, so
            // newest-added rows first is used as the default.
            if (orderStr == string.Empty)
            {
                orderStr = "order by  iDateAdd DESC";
            }

            // The same where text and parameters are reused for the count and the page query, so
            // both see the same filtered set.
            string cmdText = string.Format("select count(0)  from [SaOrder] {0}", whereStr);
            int rowCount = 0;
            FileHelper.WriteFile("SQL:" + cmdText);
            //计算总行数
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, whereParas);

            // With no matching rows, no data is set and columnCount is reported as a fixed 16
            // rather than read from a table.
            if (rowCount <= 0)
            {
                pageResponse.rowCount = 0;
                pageResponse.columnCount = 16;

                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                return pageResponse;
            }
            // One-based inclusive range: pageIndex 3 and pageSize 20 give RowStart 41 and RowEnd
            // 60; pageIndex 0 or below is clamped to RowStart 1, so RowEnd becomes pageSize.
            int RowStart = (pageSize * (pageIndex - 1)) + 1;
            if (pageIndex <= 0)
                RowStart = 1;
            int RowEnd = RowStart + pageSize - 1;
            SqlParameter[] cmdParams = new SqlParameter[]{ 
          new SqlParameter("@RowStart",RowStart),
          new SqlParameter("@RowEnd",RowEnd)
          
          };


            // The inner query numbers every filtered row in orderStr order, and the outer query
            // keeps only rows between the two bounds, returning the listed columns.
            cmdText = string.Format(@"select OrderDate,OrderNum,OrderType,UnitID,OrderIn,OrderOut,PayIn,PayOut,VatIn,VatOut,WhsIn,WhsOut,OrderChk,UserAdd,iDateMod,OrderAbout,OrderID  from (select row_number() over ({0}) as row_num,* from [SaOrder] {1}  ) t where row_num  between @RowStart and  @RowEnd", orderStr, whereStr);
            try
            {
                // The paging parameters are combined with the where parameters, since both sets of
                // placeholders appear in the same command text.
                DataTable dataTable = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, cmdParams.Concat(whereParas).ToArray());
                pageResponse.data = JsonConvert.SerializeObject(dataTable, new DataTableConverter());
                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                pageResponse.rowCount = rowCount;
                pageResponse.columnCount = dataTable.Columns.Count;

            }
            catch (SqlException ex)
            {
                // Re-throws as a plain Exception carrying only the message, so callers lose the
                // SqlException type and its stack trace.
                throw new Exception(ex.Message);
            }

            return pageResponse;

        }





        /// <summary>
        /// Fetches a single order header matching the filter and returns it as JSON; any failure is
        /// turned into an error response instead of being thrown.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse viewResponse = new ViewResponse();
            try
            {

                // Forces the caller's corporation into the filter, as Page does.
                whereDic["CorpID="] = corpId;

                string whereStr = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);





                // top(1) with no ORDER BY means that, if several rows match, which one is returned
                // is up to the database.
                string cmdText = string.Format("select  top(1) *  from [SaOrder] {0} ", whereStr);
                FileHelper.WriteFile("进入VIEW状态 cmdText=" + whereStr);
                DataTable dataTable = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, whereParas);

                viewResponse.data = JsonConvert.SerializeObject(dataTable, new DataTableConverter());
                viewResponse.message = "";
                viewResponse.statusCode = "ok";

            }
            catch (Exception e)
            {
                // The full exception text, including the stack trace, is returned to the client in
                // the message.
                viewResponse.message = "更新异常 :  " + e.ToString();
                viewResponse.data = "";
                viewResponse.statusCode = "error";
            }
            return viewResponse;
        }




        /// <summary>
        /// Updates an order header and its lines, then passes the change in header quantities to
        /// the stock state.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            // Parsing happens outside the try block, so malformed JSON propagates to the caller
            // instead of becoming an error response.
            Dictionary<string, object> jsonField = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                // A missing key or an unconvertible value throws inside the try and comes back as
                // an "update exception" response.
                int OrderID = Convert.ToInt32(jsonField["OrderID"]);

                int UnitID = Convert.ToInt32(jsonField["UnitID"]);


                double OrderIn = Convert.ToDouble(jsonField["OrderIn"]);
                double OrderOut = Convert.ToDouble(jsonField["OrderOut"]);
                DateTime OrderDate = Convert.ToDateTime(jsonField["OrderDate"]);

                string OrderAbout = Convert.ToString(jsonField["OrderAbout"]);
                int OrderChk = Convert.ToInt32(jsonField["OrderChk"]);
                // Edit reads the lines from the key OrderDetail, while Add reads them from
                // OrderDetailJson.
                string OrderDetail = Convert.ToString(jsonField["OrderDetail"]);


                bool err = false;

                // Only OrderAbout is length-checked here (200 characters); the same limit is used
                // by Add.
                if (OrderAbout.Length > 200)
                {
                    err = true;
                }
                if (err)
                {
                    editResponse.message = "字符超过限制！";
                    editResponse.statusCode = "error";
                    return editResponse;
                }




                FileHelper.WriteFile("进入更新状态  ");


                //开始先恢复之前的库存数据

                string cmdText = string.Format("select OrderIn,OrderOut from [SaOrder] where OrderID={0} and CorpID={1}", OrderID, corpId);

                // The stored quantities are read before the update so the difference can be
                // computed afterwards; if no row matches, indexing dr throws and the catch reports
                // it.
                DataRow dr = DbHelper.ExecuteDataRow(Global.ConnStr, cmdText);
                double olderOrderIn = Convert.ToDouble(dr["OrderIn"].ToString());
                double olderOrderOut = Convert.ToDouble(dr["OrderOut"].ToString());



                //==更新表头
                DateTime dtModiNow = DateTime.Now;
                // The header update covers only quantities, date, note, check status and
                // modification time; UnitID is not rewritten.
                SqlParameter[] cmdParams = new SqlParameter[]{ 
                 new SqlParameter("@OrderID",OrderID),
                 new SqlParameter("@OrderDate",OrderDate.Date),
                 new SqlParameter("@OrderAbout",OrderAbout),
                 new SqlParameter("@OrderOut",OrderOut),
                 new SqlParameter("@OrderIn",OrderIn),
                 new SqlParameter("@OrderChk",OrderChk),
                 new SqlParameter("@iDateMod",dtModiNow),
                 new SqlParameter("@CorpID",corpId)
                 
                 };
                cmdText = "update [SaOrder]  set OrderOut=@OrderOut,OrderIn=@OrderIn,OrderDate=@OrderDate, OrderAbout=@OrderAbout,OrderChk=@OrderChk,iDateMod=@iDateMod where  OrderID=@OrderID and CorpID=@CorpID ";
                int r = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, cmdParams);
                FileHelper.WriteFile("更新完成=" + r);

                // The stock call receives the change rather than the new totals: stored OrderIn 10
                // and new OrderIn 15 pass +5, and lowering to 8 passes -2. The UnitID used comes
                // from the request, not from the stored row.
                if (r >= 1)
                {
                    //-----从货仓表中减掉原库存
                    SaState.stateSaUnitOrder(UnitID, OrderIn - olderOrderIn, OrderOut - olderOrderOut, corpId);

                    //==更新表子

                    if (OrderDetail != "")
                    {
                        // An empty string skips all line handling; the lines are processed one by
                        // one in array order.
                        JArray jsonArr = JsonConvert.DeserializeObject(OrderDetail) as JArray;

                        int arrLw = jsonArr.Count;
                        for (int i = 0; i < arrLw; i++)
                        {
                            int ItemID = Convert.ToInt32(jsonArr[i]["ItemID"].ToString());
                            int DetailID = Convert.ToInt32(jsonArr[i]["DetailID"].ToString());
                            double DetailPrice = Convert.ToDouble(jsonArr[i]["DetailPrice"].ToString());
                            double AmountIn = Convert.ToDouble(jsonArr[i]["AmountIn"].ToString());

                            // DetailID 0 marks a new line to insert; any other value updates that
                            // existing line, restricted to the caller's corporation. Stored lines
                            // that are not in the array are left unchanged.
                            if (DetailID == 0)
                            {
                                //插入新数据
                                DateTime dtNow = DateTime.Now;
                                int zero = 0;
                                SqlParameter[] param = new SqlParameter[]{ 
                        new SqlParameter("@UnitID",UnitID), 
                       	new SqlParameter("@ItemID",ItemID),
                        new SqlParameter("@OrderID",OrderID),
                         new SqlParameter("@DetailPrice",DetailPrice),
                        new SqlParameter("@AmountIn",AmountIn),
                        new SqlParameter("@AmountOut",zero),
                        new SqlParameter("@WhsIn",zero),
                        new SqlParameter("@WhsOut",zero),
                        new SqlParameter("@iDateAdd",dtNow),
                        new SqlParameter("@iDateMod",dtNow),
                        new SqlParameter("@CorpID",corpId)

                           
                       	};

                                cmdText = @"insert into [SaOrderDetail] (UnitID,ItemID,OrderID,DetailPrice,AmountIn,AmountOut,WhsIn,WhsOut,iDateAdd,iDateMod,CorpID)";
                                cmdText += " values (@UnitID,@ItemID,@OrderID,@DetailPrice,@AmountIn,@AmountOut,@WhsIn,@WhsOut,@iDateAdd,@iDateMod,@CorpID)";
                                DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, param);





                            }
                            else
                            {
                                //更新原数据
                                SqlParameter[] param = new SqlParameter[]{ 
                         new SqlParameter("@ItemID",ItemID),
                        new SqlParameter("@DetailID",DetailID),
                           
                        new SqlParameter("@DetailPrice",DetailPrice),
                        new SqlParameter("@AmountIn",AmountIn),
                          new SqlParameter("@iDateMod",DateTime.Now),                      
                        new SqlParameter("@CorpID",corpId)
                       	};

                                // Only item, price, ordered amount and modification time are
                                // changed; the out and warehouse amounts set at insert are not
                                // touched.
                                cmdText = "update [SaOrderDetail]  set ItemID=@ItemID,DetailPrice=@DetailPrice,AmountIn=@AmountIn,iDateMod=@iDateMod where  DetailID=@DetailID and CorpID=@CorpID ";
                                DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, param);


                            }


                        }
                    }




                    editResponse.message = "";
                    editResponse.statusCode = "ok";
                }
                else
                {
                    // Reached when the header update matched no row for this OrderID and
                    // corporation; in that case neither the stock nor the lines are touched.
                    editResponse.message = "更新失败，没有找到对应数据";
                    editResponse.statusCode = "error";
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
        /// Creates an order header with a generated order number, passes its quantities to the
        /// stock state, then inserts its lines against the new header's ID.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();

            // As in Edit, parsing happens outside the try, so a parse failure is not turned into
            // an error response.
            Dictionary<string, object> jsonField = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                FileHelper.WriteFile("新增开始");
                int UnitID = Convert.ToInt32(jsonField["UnitID"]);


                double OrderIn = Convert.ToDouble(jsonField["OrderIn"]);
                double OrderOut = Convert.ToDouble(jsonField["OrderOut"]);
                DateTime OrderDate = Convert.ToDateTime(jsonField["OrderDate"]);


                string UserAdd = Convert.ToString(jsonField["UserAdd"]);
                string OrderAbout = Convert.ToString(jsonField["OrderAbout"]);





                // Lines are read from OrderDetailJson, which may be missing from the parsed record
                // or not an array; both cases are handled below.
                string OrderDetail = Convert.ToString(jsonField["OrderDetailJson"]);





                bool err = false;

                // Limits are 10 characters for UserAdd and 200 for OrderAbout; the check runs
                // before the counter is incremented, so rejected input uses no number.
                if (UserAdd.Length > 10 || OrderAbout.Length > 200)
                {
                    err = true;
                }
                if (err)
                {
                    editResponse.message = "字符超过限制！";
                    editResponse.statusCode = "error";
                    return editResponse;
                }

                SqlParameter[] get = new SqlParameter[] { new SqlParameter("@CorpID", corpId) };

                //更新XTID
                string cmdText = "update [Corp] set AutoXT=AutoXT+1 output deleted.AutoXT where CorpID=@CorpID";
                // The OUTPUT clause returns deleted.AutoXT, the value before the increment, so
                // adding 1 below yields the value now stored in Corp.
                int re_AutoXT = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, get);




                // Left-pads to five digits: a previous counter of 7 gives "8", padded to "00008",
                // so the number is "XT", the four-digit current year, then "00008". Counters of
                // five or more digits are used unpadded.
                string id = Convert.ToString(re_AutoXT + 1);
                for (int i = id.Length; i < 5; i++)
                {
                    id = "0" + id;
                }


                // The year comes from the server clock at insert time, not from OrderDate.
                string year = System.DateTime.Now.ToString("yyyy");

                string OrderNum = "XT" + year + id;









                FileHelper.WriteFile("进入新增状态");

                DateTime dtNow = DateTime.Now;

                // The starting check status comes from the SaXtChk system parameter; a result of 0
                // aborts, though the AutoXT counter has already been advanced by then.
                int OrderChk = SysParameterChk.getSysParameterChk("SaXtChk", corpId);
                if (OrderChk == 0)
                {
                    editResponse.message = "新增失败，没有找到对应状态数据";
                    editResponse.statusCode = "error";
                    return editResponse;
                }





                // The handler person is always stored as 0 and Locked as false; the Pay, Fee, Whs
                // and Vat columns are inserted as literal zeros.
                int HrID=0;

                SqlParameter[] cmdParams = new SqlParameter[]{ 
               

                 new SqlParameter("@OrderDate",OrderDate.Date),
                 new SqlParameter("@OrderType",2),
                 new SqlParameter("@OrderNum",OrderNum),
                 new SqlParameter("@OrderChk",OrderChk),
                 new SqlParameter("@OrderIn",OrderIn),
                 new SqlParameter("@OrderOut",OrderOut),
                 new SqlParameter("@OrderAbout",OrderAbout),
                 new SqlParameter("@UnitID",UnitID),
                 new SqlParameter("@HrID",HrID),
                 new SqlParameter("@Locked",false),


                 new SqlParameter("@iDateAdd",dtNow),
                 new SqlParameter("@iDateMod",dtNow),
                 new SqlParameter("@UserAdd",UserAdd),

                 new SqlParameter("@CorpID",corpId)


                 };




                // UserAdd iDateMod 记录更新信息
                cmdText = @"insert into [SaOrder] (OrderDate,OrderType,OrderNum,OrderChk,OrderAbout,UnitID,HrID,Locked,iDateAdd,iDateMod,UserAdd,CorpID,OrderIn,OrderOut,PayIn,PayOut,FeeIn,FeeOut,WhsIn,WhsOut,VatIn,VatOut)";
                cmdText += " values (@OrderDate,@OrderType,@OrderNum,@OrderChk,@OrderAbout,@UnitID,@HrID,@Locked,@iDateAdd,@iDateMod,@UserAdd,@CorpID,@OrderIn,@OrderOut,0,0,0,0,0,0,0,0)";

                int r = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, cmdParams);
                FileHelper.WriteFile("新增完成=" + r);
                // Stock and lines are processed only when the header insert reported at least one
                // affected row.
                if (r >= 1)
                {
                    //-----添加新的货仓数量

                    SaState.stateSaUnitOrder(UnitID, OrderIn, OrderOut, corpId);


                    //以下为获得表头ID
                    SqlParameter[] get2 = new SqlParameter[] { new SqlParameter("@CorpID", corpId), new SqlParameter("@OrderNum", OrderNum) };


                    cmdText = "select OrderID from [SaOrder] where CorpId=@CorpId and OrderNum=@OrderNum";
                    // The new header's ID is read back by corporation and order number, so this
                    // relies on OrderNum being unique within a corporation.
                    int OrderID = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, get2);



                    JArray jsonArr = JsonConvert.DeserializeObject(OrderDetail) as JArray;

                    // A null or non-array detail value gives zero iterations, so a header without
                    // lines is still a successful add.
                    int arrLw = jsonArr == null ? 0 : jsonArr.Count;
                    for (int i = 0; i < arrLw; i++)
                    {


                        double AmountIn = Convert.ToDouble(jsonArr[i]["AmountIn"].ToString());
                        double DetailPrice = Convert.ToDouble(jsonArr[i]["DetailPrice"].ToString());
                        int ItemID = Convert.ToInt32(jsonArr[i]["ItemID"].ToString());

                        dtNow = DateTime.Now;
                        // New lines start with zero out and warehouse amounts; only item, price
                        // and ordered amount come from the client.
                        float zero = 0;
                        SqlParameter[] param = new SqlParameter[]{ 
                        new SqlParameter("@UnitID",UnitID), 
                        new SqlParameter("@OrderID",OrderID),
                        new SqlParameter("@ItemID",ItemID),


                        new SqlParameter("@DetailPrice",DetailPrice),
                        new SqlParameter("@AmountIn",AmountIn),
                        new SqlParameter("@AmountOut",zero),
                        new SqlParameter("@WhsIn",zero),
                        new SqlParameter("@WhsOut",zero),
                        new SqlParameter("@iDateAdd",dtNow),
                        new SqlParameter("@iDateMod",dtNow),
                        new SqlParameter("@CorpID",corpId)
                           
                       	};

                        cmdText = @"insert into [SaOrderDetail] (UnitID,OrderID,ItemID,DetailPrice,AmountIn,AmountOut,WhsIn,WhsOut,iDateAdd,iDateMod,CorpID)";
                        cmdText += " values (@UnitID,@OrderID,@ItemID,@DetailPrice,@AmountIn,@AmountOut,@WhsIn,@WhsOut,@iDateAdd,@iDateMod,@CorpID)";
                        DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, param);




                    }

                    editResponse.message = "";
                    editResponse.statusCode = "ok";
                }
                else
                {
                    // Reached when the insert reported no affected rows; no stock change or lines
                    // are written.
                    editResponse.message = "新增失败，没有找到对应数据";
                    editResponse.statusCode = "error";
                }





            }
            catch (Exception ex)
            {
                editResponse.message = "新增异常 :  " + ex.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;

        }

        /// <summary>
        /// Deletes an order and its lines, then reverses the order's quantities in the stock state,
        /// unless warehouse records still reference its order number.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();

            Dictionary<string, object> jsonField = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                int OrderID = Convert.ToInt32(jsonField["OrderID"]);


                // The quantities, order number and unit are read from the stored row, so the
                // reversal below uses stored values rather than client input.
                string cmdText = string.Format("select OrderIn,OrderOut,OrderNum,UnitID from [SaOrder] where OrderID={0} and CorpID={1}", OrderID, corpId);

                DataRow dr = DbHelper.ExecuteDataRow(Global.ConnStr, cmdText);



                double OrderIn = Convert.ToDouble(dr["OrderIn"].ToString());
                double OrderOut = Convert.ToDouble(dr["OrderOut"].ToString());
                string OrderNum = Convert.ToString(dr["OrderNum"].ToString());




                int UnitID = Convert.ToInt32(dr["UnitID"].ToString());



                bool ok = false;
                // A stored order number longer than 30 characters stops the delete before anything
                // is removed.
                if (OrderNum.Length > 30)
                {
                    ok = true;
                }
                if (ok)
                {
                    editResponse.message = "字符超过限制！";
                    editResponse.statusCode = "error";
                    return editResponse;
                }


                //判断是否有其他相关需要删除的内容


                SqlParameter[] getParams = new SqlParameter[]
                {
                     new SqlParameter("@OrderNum",OrderNum),
                 new SqlParameter("@CorpID",corpId)
                
                };
                // Any [WhWhs] row whose LinkNum equals this order number blocks the delete; the
                // client must remove those records first.
                cmdText = "select count(0) from [WhWhs] where LinkNum=@OrderNum and CorpID=@CorpID ";
                if (DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, getParams) != 0)
                {
                    editResponse.message = "该订单存在相关记录，请先删除和该订单相关的收支记录、以及出入库等记录。";
                    editResponse.statusCode = "error";
                    return editResponse;
                }





                

                //==删除其表子
                cmdText = string.Format("delete from [SaOrderDetail] where OrderID={0} and CorpID={1}", OrderID, corpId);
                // Lines are removed before the header, and this runs even if the header delete
                // that follows affects no row.
                DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText);

                //==删除表头
                SqlParameter[] cmdParams = new SqlParameter[]{ 
                 new SqlParameter("@OrderID",OrderID),
                 new SqlParameter("@CorpID",corpId)
                
                 
                 };
                cmdText = "delete  from [SaOrder]   where OrderID=@OrderID and CorpID=@CorpID ";
                // Quantities are negated for the stock call: an order with OrderIn 10 and OrderOut
                // 4 passes -10 and -4, and only after the header row was actually removed.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, cmdParams) >= 1)
                {
                    //减去库存
                    SaState.stateSaUnitOrder(UnitID, -OrderIn, -OrderOut, corpId);




                    editResponse.message = "已执行删除操作。";
                    editResponse.statusCode = "ok";
                }
                else
                {
                    editResponse.message = "删除操作错误。";
                    editResponse.statusCode = "error";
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
        /// Deserializes an EditRequest from XML and hands its data and corpId to the private
        /// overload that updates only the check status.
        /// </summary>
        public EditResponse EditChk(string requestXml)
        {
            EditResponse requestResponse = new EditResponse();

            // Deserialization runs outside any try block, so invalid XML propagates to the caller.
            EditRequest rqContext = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = rqContext.data;
            int corpId = rqContext.corpId;

            requestResponse = EditChk(recordJson, corpId);


            return requestResponse;
        }


        /// <summary>
        /// 修改  销售 状态Chk
        /// </summary>
        /// <param name="recordJson"></param>
        /// <param name="corpId"></param>
        /// <returns></returns>

        private EditResponse EditChk(string recordJson, int corpId)
        {
            // Changes only OrderChk and the modification time of one header; quantities, lines and
            // stock are not touched.
            EditResponse editResponse = new EditResponse();





            Dictionary<string, object> jsonField = ParshHelper.JObjectToDictionaty(recordJson);


            try
            {
                int OrderID = Convert.ToInt32(jsonField["OrderID"]);


                int OrderChk = Convert.ToInt32(jsonField["OrderChk"]);



                SqlParameter[] param = new SqlParameter[]{ 

                        new SqlParameter("@OrderID",OrderID),                       
                        new SqlParameter("@OrderChk",OrderChk),                      
                        new SqlParameter("@CorpID",corpId),
                        new SqlParameter("@iDateMod",System.DateTime.Now)
                       	};



                // Restricting by CorpID means an OrderID from another corporation matches nothing
                // and produces the error response.
                string cmdText = "update [SaOrder] set OrderChk=@OrderChk,iDateMod=@iDateMod where OrderID=@OrderID and CorpID=@CorpID";



                // Zero affected rows means no matching order and is reported as a status update
                // failure.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, param) >= 1)
                {
                    editResponse.message = "";
                    editResponse.statusCode = "ok";
                    return editResponse;
                }
                else
                {
                    editResponse.message = "状态更新失败";
                    editResponse.statusCode = "error";
                    return editResponse;
                }

            }
            catch (Exception ex)
            {
                editResponse.message = ex.ToString();
                editResponse.statusCode = "error";
                return editResponse;


            }

        }



        /// <summary>
        /// 获取销售物品明细 ,PHPne和PC调用不同的action
        /// </summary>
        /// <param name="requestString"></param>
        /// <returns></returns>


        public QueryResponse XtOrderDetail(string requestString)
        {
            // Parses the XML query request and its where/order strings, then dispatches to the
            // subclass's XtOrderDetail; no CorpID filter is added here, and corpId is passed along
            // separately.
            QueryRequest queryContext = Serializer<QueryRequest>.DeserializeFromXml(requestString);
            int corpId = queryContext.corpId;
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(queryContext.strWhere);
            Dictionary<string, object> orderDic = ParshHelper.JObjectToDictionaty(queryContext.strOrder);
            return XtOrderDetail(corpId, whereDic, orderDic);
        }







        /// <summary>
        /// 获取采购数量和金额，导出时使用
        /// </summary>
        /// <param name="requestString"></param>
        /// <returns></returns>
        public QueryResponse XtOrderNumMap(string requestString)
        {
            // Same parsing as XtOrderDetail, dispatching to the subclass's XtOrderNumMap.
            QueryRequest queryContext = Serializer<QueryRequest>.DeserializeFromXml(requestString);
            int corpId = queryContext.corpId;
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(queryContext.strWhere);
            Dictionary<string, object> orderDic = ParshHelper.JObjectToDictionaty(queryContext.strOrder);



            return XtOrderNumMap(corpId, whereDic, orderDic);

        }




        /// <summary>
        /// Parses an XML page request and forwards its paging values, corporation and filters to
        /// the private WhsInPage.
        /// </summary>
        public PageResponse WhsInPage(string requestXml)
        {

            PageRequest pageContext = Serializer<PageRequest>.DeserializeFromXml(requestXml);
            int pageIndex = pageContext.pageIndex;
            int pageSize = pageContext.pageSize;
            int corpId = pageContext.corpId;
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(pageContext.strWhere);
            Dictionary<string, object> orderDic = ParshHelper.JObjectToDictionaty(pageContext.strOrder);
            return WhsInPage(pageIndex, pageSize, corpId, whereDic, orderDic);


        }


        /// <summary>
        ///  请求销售 任务,出入库 
        /// </summary>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="whereDic">where条件</param>
        /// <param name="orderDic">order条件</param>
        /// <returns></returns>
        private PageResponse WhsInPage(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse pageResponse = new PageResponse();




            // Forces the caller's corporation into the line filter.
            whereDic["CorpID="] = corpId;

            string whereStr = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

            string orderStr = ParshHelper.CreateOrderText(orderDic);

            // Defaults to newest line IDs first when the client gives no order.
            if (orderStr == string.Empty)
            {
                orderStr = "order by  DetailID DESC";
            }

            string cmdText = string.Format("select count(0)  from [SaOrderDetail] {0}", whereStr);
            int rowCount = 0;
            FileHelper.WriteFile("SQL:" + cmdText);
            //计算总行数
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, whereParas);

            // With no matching lines, data is left unset and columnCount is 0, unlike Page, which
            // reports 16.
            if (rowCount <= 0)
            {
                pageResponse.rowCount = 0;
                pageResponse.columnCount = 0;

                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                return pageResponse;
            }
            // The start row is computed as in Page: pageIndex 2 and pageSize 20 give 21, and
            // pageIndex 0 or below gives 1.
            int RowStart = (pageSize * (pageIndex - 1)) + 1;
            if (pageIndex <= 0)
                RowStart = 1;

            // The upper bound is the total matching row count, not RowStart + pageSize - 1. With
            // 50 matching lines and RowStart 21, rows 21 through 50 are returned.
            SqlParameter[] cmdParams = new SqlParameter[]{ 
          new SqlParameter("@RowStart",RowStart),
          new SqlParameter("@RowEnd",rowCount)
          
          };


            // Returns only item, amounts, warehouse in/out, line ID and price for each numbered
            // row in range.
            cmdText = string.Format(@"select ItemID,AmountIn,WhsOut,WhsIn,DetailID,DetailPrice  from (select row_number() over ({0}) as RowIndex,* from [SaOrderDetail] {1}   ) as t where t.RowIndex between @RowStart and @RowEnd", orderStr, whereStr);
            try
            {
                DataTable dataTable = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, cmdParams.Concat(whereParas).ToArray());
                pageResponse.data = JsonConvert.SerializeObject(dataTable, new DataTableConverter());
                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                pageResponse.rowCount = rowCount;
                pageResponse.columnCount = dataTable.Columns.Count;

            }
            catch (SqlException ex)
            {
                // As in Page, the SqlException is re-thrown as a plain Exception with only its
                // message.
                throw new Exception(ex.Message);
            }

            return pageResponse;

        }

       
    }

    internal partial class PcXt : Xt
    {
        /// <summary>
        /// 订单明细
        /// </summary>
        protected override QueryResponse XtOrderDetail(int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            // Hands a template with placeholders {0} and {1} to the inherited Query, along with
            // corpId and both dictionaries, returning all columns of the matching lines.
            return Query("select * from [SaOrderDetail] {0} {1}", corpId, whereDic, orderDic);
        }

        /// <summary>
        /// 订单编号对照
        /// </summary>
        protected override QueryResponse XtOrderNumMap(int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            // Uses the same Query pattern, but selects only OrderID and OrderNum from the headers.
            return Query("select OrderID,OrderNum from [SaOrder] {0} {1}", corpId, whereDic, orderDic);
        }
    }

    



    /// <summary>
    /// Chooses which XtDetail subclass serves a request, based on the client type string.
    /// </summary>
    class XtDetailFactory
    {
        /// <summary>
        /// The comparison is exact and case-sensitive, so only "Phone" selects the phone variant.
        /// </summary>
        public static XtDetail CreateInstance(string pdClient)
        {
            XtDetail xtDetail = null;
            if (pdClient == "PC")
            {
                xtDetail = new PcXtDetail();
            }
            else if (pdClient == "Phone")
            {
                xtDetail = new PhoneXtDetail();
            }
            else
            {
                // Any other value, including null or a differently cased "phone", falls back to
                // the PC variant.
                xtDetail = new PcXtDetail();
            }
            return xtDetail;
        }
    }
}
