/*
 * Serves purchase-return orders, which are PuOrder rows with OrderType 2 and their PuOrderDetail
 * lines, for one corporation at a time. Public entry points take an XML request, deserialize it,
 * turn its JSON where/order strings into dictionaries and pass them to protected or private
 * overloads. Page, View, Edit, Add and Delete override BaseService hooks. Add, Edit and Delete
 * keep a unit's running totals in step through PuState.statePuUnitOrder: Add passes the full
 * OrderIn and OrderOut, Edit passes the difference and Delete passes the negatives. Add also takes
 * a per-corporation counter from Corp.AutoCT to build the order number.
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

namespace prileVex.Pu
{
    /// <summary>
    /// Holds the shared return-order logic, and PcCt supplies the two query overrides it leaves
    /// abstract. Every statement built in this class goes through DbHelper with Global.ConnStr and
    /// carries a CorpID condition or value.
    /// </summary>
    internal abstract class Ct : BaseService
    {
        /// <summary>
        /// Implemented by subclasses. The public string overloads below parse the request and call
        /// these with the corp id and the parsed dictionaries.
        /// </summary>
        protected abstract QueryResponse CtOrderDetail(int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic);
        protected abstract QueryResponse CtOrderNumMap(int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic);

        /// <summary>
        /// Returns one page of return orders as JSON in pr.data, with the total match count in
        /// rowCount. A count query runs first with the same where clause, and the row_number window
        /// query runs only when that count finds rows.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse pr = new PageResponse();

            // Overwrites any CorpID condition from the caller, so the list is limited to the
            // requesting corporation.
            whereDic["CorpID="] = corpId;
            // OrderType defaults to 2, the value Add writes for these orders. A caller that
            // supplies its own "OrderType=" key keeps it.
            if (!whereDic.Keys.Contains("OrderType="))
            {
                whereDic.Add("OrderType=", 2);
            }

            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            // With no ordering requested, the newest orders by creation time come first.
            if (orderText == String.Empty)
            {
                orderText = "order by  iDateAdd DESC";
            }            

            string cmdText;
            cmdText = string.Format("select count(0)  from [PuOrder] {0}", whereText);
            int TotalRows = 0;
            FileHelper.WriteFile("SQL:" + cmdText);
            // The count reuses the where parameters. An empty result returns early with a fixed
            // columnCount of 16 and no data.
            TotalRows = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, whereParas);
            if (TotalRows <= 0)
            {
                pr.rowCount = 0;
                pr.columnCount = 16;
                pr.message = "";
                pr.statusCode = "ok";
                return pr;
            }
            //假设每页显示13行PageSize = 13。
            //第1页：rowstart=1 rowend=13。
            //第2页：rowstart=14 rowend=26。
            //第3页：rowstart=27 rowend=39。
            //第4页：rowstart=40 rowend=52。
            //第pageindex页：rowstart=pagesize*(pageindex-1)+1 rowend=pagesize*pageindex。
            int RowStart = pageSize * (pageIndex - 1) + 1;
            // A zero or negative pageIndex falls back to the first page. For example, pageSize 20
            // with pageIndex 0 gives RowStart −19, which is reset to 1, so RowEnd is 20.
            if (pageIndex <= 0)
                RowStart = 1;
            int RowEnd = RowStart + pageSize - 1;

            SqlParameter[] paraArray = new SqlParameter[]{
               new SqlParameter("@RowStart",RowStart),
               new SqlParameter("@RowEnd",RowEnd),
            };

            // row_number is computed over the whole filtered set in the requested order. The outer
            // query then keeps rows numbered RowStart through RowEnd inclusive and projects only
            // the listed columns.
            cmdText = string.Format("select OrderDate,OrderNum,OrderType,UnitID,OrderIn,OrderOut,PayIn,PayOut,VatOut,VatIn,WhsOut,WhsIn,OrderChk,UserAdd,iDateMod,OrderID,OrderAbout  from (select row_number() over ({0}) as row_num,* from [PuOrder] {1}  ) t where row_num  between @RowStart and  @RowEnd",
                        orderText, whereText);

            try
            {
                //取分页数据
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, paraArray.Concat(whereParas).ToArray());
                //序列化为 json字符串
                pr.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                pr.message = "";
                pr.statusCode = "ok";
                pr.rowCount = TotalRows;
                pr.columnCount = dt.Columns.Count;
            }
            catch (SqlException ex)
            {

                // Only SQL errors are caught here, and they are rethrown as a plain Exception
                // carrying just the message. Unlike View and Edit, Page throws on failure instead
                // of returning an error response.
                throw new Exception(ex.Message);

            }

            return pr;

        }

        /// <summary>
        /// Returns the first PuOrder row that matches the conditions, serialized as a JSON table.
        /// Any exception is reported as statusCode "error" with the full exception text instead of
        /// being thrown.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse er = new ViewResponse();

            try
            {
                //整理条件字典
                whereDic["CorpID="] = corpId;
                //以post传来的参数做条件查询
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

                string cmdText;
                // top(1) has no order clause here, so if several rows match, which one comes back
                // is not defined.
                cmdText = string.Format("select top(1) *   from [PuOrder] {0} ", whereText);
                FileHelper.WriteFile("进入VIEW状态 cmdText=" + whereText);
                //取数据
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, whereParas);
                //序列化为 json字符串
                er.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                er.message = "";
                er.statusCode = "ok";
            }
            catch (Exception ex)
            {

                er.message = "更新异常 :  " + ex.ToString();
                er.data = "";
                er.statusCode = "error";
            }

            return er;
        }

        /// <summary>
        /// Updates a return order's header from a JSON record and moves the unit totals by how much
        /// the amounts changed. It then inserts or updates the detail lines sent in OrderDetail.
        /// Missing or unconvertible fields are read inside the try and come back as an error
        /// response.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse er = new EditResponse();
            //整理条件字典
            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int OrderID = Convert.ToInt32(recordDic["OrderID"]);
                int UnitID = Convert.ToInt32(recordDic["UnitID"]);
                double OrderIn = Convert.ToDouble(recordDic["OrderIn"]);
                double OrderOut = Convert.ToDouble(recordDic["OrderOut"]);
                DateTime OrderDate = Convert.ToDateTime(recordDic["OrderDate"]);
                string OrderAbout = Convert.ToString(recordDic["OrderAbout"]);
                int OrderChk= Convert.ToInt32(recordDic["OrderChk"]);
                // OrderDetail is a JSON array string of detail lines. An empty string skips the
                // detail step entirely.
                string OrderDetail = Convert.ToString(recordDic["OrderDetail"]);

                bool isTooLong = false;
                // Only OrderAbout is length-checked here, against 200 characters. A longer value
                // returns an error before anything is read or written.
                if ((OrderAbout.Length > 200))
                {
                    isTooLong = true;
                }
                if (isTooLong)
                {
                    er.message = "字符超过限制！";
                    er.statusCode = "error";
                    return er;
                }
                //得到原先应收应付金额
                string cmdText = string.Format("select OrderIn,OrderOut from [PuOrder] where OrderID={0} and CorpID={1}", OrderID, corpId);
                DataRow dr = DbHelper.ExecuteDataRow(Global.ConnStr, cmdText);
                double OldOrderIn = Convert.ToDouble(dr["OrderIn"].ToString());
                double OldOrderOut = Convert.ToDouble(dr["OrderOut"].ToString());
                DateTime Date = DateTime.Now;

                SqlParameter[] paraArray = new SqlParameter[]{
                            new SqlParameter("@OrderID",OrderID),
                            new SqlParameter("@OrderDate",OrderDate.Date),
                            new SqlParameter("@OrderAbout",OrderAbout),
                            new SqlParameter("@OrderOut",OrderOut),
                            new SqlParameter("@OrderIn",OrderIn),
                            new SqlParameter("@OrderChk",OrderChk),

                            new SqlParameter("@iDateMod",Date),
                            new SqlParameter("@CorpID",corpId),
                        };

                // Changes the amounts, date, note and check state, matching the row by OrderID
                // within the corporation. UnitID and OrderNum stay as stored.
                cmdText = "update [PuOrder]  set OrderOut=@OrderOut,OrderIn=@OrderIn,OrderDate=@OrderDate, OrderAbout=@OrderAbout,OrderChk=@OrderChk,iDateMod=@iDateMod where  OrderID=@OrderID and CorpID=@CorpID ";
                int count = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paraArray);
                if (count >= 1)
                {
                    // Posts only the change, to the unit named in the request. For example, stored
                    // OrderIn 100 edited to 150 and OrderOut 80 edited to 60 pass +50 and −20.
                    // Because this runs only after the update matched a row, the totals do not
                    // move when no order was found.
                    PuState.statePuUnitOrder(UnitID, OrderIn - OldOrderIn, OrderOut - OldOrderOut, corpId);

                    //更新订单详情 DetailID为0则新增，否则更新
                    if (OrderDetail!="") {
                        JArray orderDetail = (JArray)JsonConvert.DeserializeObject(OrderDetail);
                        int len = orderDetail.Count;
                        for (int i = 0; i < len; i++)
                        {
                            int ItemID = Convert.ToInt32(orderDetail[i]["ItemID"].ToString());
                            int DetailID = Convert.ToInt32(orderDetail[i]["DetailID"].ToString());
                            double DetailPrice = Convert.ToDouble(orderDetail[i]["DetailPrice"].ToString());
                            double AmountOut = Convert.ToDouble(orderDetail[i]["AmountOut"].ToString());
                            // DetailID 0 marks a new line. It is inserted for this order and unit
                            // with AmountIn, WhsIn and WhsOut all 0.
                            if (DetailID == 0)
                            {
                                DateTime Now = DateTime.Now;
                                int AmountIn = 0;
                                SqlParameter[] paraArray1 = new SqlParameter[]{
                                        new SqlParameter("@UnitID",UnitID),
                                        new SqlParameter("@ItemID",ItemID),
                                        new SqlParameter("@OrderID",OrderID),
                                            new SqlParameter("@DetailPrice",DetailPrice),
                                            new SqlParameter("@AmountIn",AmountIn),
                                            new SqlParameter("@AmountOut",AmountOut),
                                            new SqlParameter("@WhsIn",AmountIn),
                                            new SqlParameter("@WhsOut",AmountIn),
                                     new SqlParameter("@iDateAdd",Now),
                                            new SqlParameter("@iDateMod",Now),
                                            new SqlParameter("@CorpID",corpId),
                                     };
                                cmdText = "insert into [PuOrderDetail] (UnitID,ItemID,OrderID,DetailPrice,AmountIn,AmountOut,WhsIn,WhsOut,iDateAdd,iDateMod,CorpID)";

                                cmdText = cmdText + " values (@UnitID,@ItemID,@OrderID,@DetailPrice,@AmountIn,@AmountOut,@WhsIn,@WhsOut,@iDateAdd,@iDateMod,@CorpID)";
                                DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paraArray1);
                            }
                            else
                            {
                                SqlParameter[] paraArray2 = new SqlParameter[]{
                                        new SqlParameter("@ItemID",ItemID),
                                        new SqlParameter("@DetailID",DetailID),
                                        new SqlParameter("@DetailPrice",DetailPrice),
                                        new SqlParameter("@AmountOut",AmountOut),
                                                 new SqlParameter("@iDateMod",DateTime.Now),

                                            new SqlParameter("@CorpID",corpId),
                                     };
                                // Existing lines are matched by DetailID and CorpID only. ItemID,
                                // price and AmountOut are overwritten, and the affected-row count
                                // is logged.
                                cmdText = "update [PuOrderDetail]  set ItemID=@ItemID,DetailPrice=@DetailPrice,AmountOut=@AmountOut,iDateMod=@iDateMod where  DetailID=@DetailID and CorpID=@CorpID ";
                                int count1 = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paraArray2);
                                FileHelper.WriteFile("更新订单详情完成=" + count1);

                            }
                        
                        
                        }

                    }



                    er.message = "";
                    er.statusCode = "ok";
                
                }
                else
                {
                    // Zero rows updated means no order with this OrderID exists for the
                    // corporation, so the totals and detail lines are not touched.
                    er.message = "更新失败，没有找到对应数据";
                    er.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                // Conversion, lookup and SQL failures from any step above all end here, with the
                // full exception text.
                er.message = "更新异常 :  " + ex.ToString();
                er.statusCode = "error";
            }

            return er;

        }

        /// <summary>
        /// Creates a return order. It checks field lengths, takes the next number from the
        /// corporation's counter, looks up the starting check state and inserts the header with
        /// OrderType 2. It then adds the amounts to the unit totals and inserts one detail line per
        /// element of OrderDetailJson.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse er = new EditResponse();
            //整理条件字典
            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int UnitID = Convert.ToInt32(recordDic["UnitID"]);
                double OrderIn = Convert.ToDouble(recordDic["OrderIn"]);
                double OrderOut = Convert.ToDouble(recordDic["OrderOut"]);
                DateTime OrderDate = Convert.ToDateTime(recordDic["OrderDate"]);
                string OrderAbout = Convert.ToString(recordDic["OrderAbout"]);
                string UserAdd = Convert.ToString(recordDic["UserAdd"]);
                string OrderDetailJson = Convert.ToString(recordDic["OrderDetailJson"]);

                bool isTooLong = false;
                // UserAdd is limited to 10 characters and OrderAbout to 200. Exceeding either
                // limit returns an error before the counter is touched.
                if ((UserAdd.Length > 10) || (OrderAbout.Length > 200))
                {
                    isTooLong = true;
                }
                if (isTooLong)
                {
                    er.message = "字符超过限制！";
                    er.statusCode = "error";
                    return er;
                }
                SqlParameter[] paraArray1 = new SqlParameter[]{
               new SqlParameter("@CorpID",corpId),
            };
                // Increments Corp.AutoCT in one statement and, through "output deleted", returns
                // the value it held before the increment.
                string cmdText1 = "update [Corp] set AutoCT=AutoCT+1 output deleted.AutoCT where CorpId=@CorpId";
                int AutoCT = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText1, paraArray1);

                // Adding 1 gives the new counter value, which is left-padded with zeros to at
                // least five digits and prefixed with CT and the current year. For example, a
                // stored 41 becomes 42 and gives CT, then the year, then 00042. Values of five or
                // more digits are used whole.
                string xNO = System.Convert.ToString(AutoCT + 1);
                for (int i = xNO.Length; i < 5; i++)
                {
                    xNO = "0" + xNO;
                }
                string yyyy = DateTime.Now.ToString("yyyy");
                string OrderNum = "CT" + yyyy + xNO;
                DateTime Date = DateTime.Now;
                //取得 企业 采购退货/采购发票  状态参数配置信息

                int OrderChk = SysParameterChk.getSysParameterChk("PuCtChk", corpId);

                if (OrderChk == 0)
                {
                    er.message = "新增失败，没有找到对应状态数据";
                    er.statusCode = "error";
                    return er;
                }


                // HrID is always stored as 0 for orders created here.
                int HrID = 0;

                SqlParameter[] paraArray = new SqlParameter[]{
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
                            new SqlParameter("@iDateAdd",Date),
                            new SqlParameter("@iDateMod",Date),
                            new SqlParameter("@UserAdd",UserAdd),
                            new SqlParameter("@CorpID",corpId),
                        };

                // The payment, fee, warehouse and VAT columns are written as literal zeros. Only
                // the order amounts come from the request.
                cmdText1 = "insert into [PuOrder] (OrderDate,OrderType,OrderNum,OrderChk,OrderAbout,UnitID,HrID,Locked,iDateAdd,iDateMod,UserAdd,CorpID,OrderIn,OrderOut,PayIn,PayOut,FeeIn,FeeOut,WhsIn,WhsOut,VatIn,VatOut)";

                cmdText1 = cmdText1 + " values (@OrderDate,@OrderType,@OrderNum,@OrderChk,@OrderAbout,@UnitID,@HrID,@Locked,@iDateAdd,@iDateMod,@UserAdd,@CorpID,@OrderIn,@OrderOut,0,0,0,0,0,0,0,0)";
                //插入主表
                int count = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText1, paraArray);
                if (count >= 1)
                {

                    //更新单位的应收应付采购量
                    PuState.statePuUnitOrder(UnitID, OrderIn, OrderOut, corpId);

                    SqlParameter[] paraArray3 = new SqlParameter[]{
                            new SqlParameter("@CorpID",corpId),
                            new SqlParameter("@OrderNum",OrderNum)
                        };
                    //判断新订单ID
                    cmdText1 = "select OrderID from [PuOrder] where CorpId=@CorpId and OrderNum=@OrderNum";
                    int OrderID = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText1, paraArray3);
                    //添加从表
                    JArray orderDetail = (JArray)JsonConvert.DeserializeObject(OrderDetailJson);
                    // A null result from deserializing counts as zero lines, so only the header is
                    // saved.
                    int len = orderDetail == null ? 0 : orderDetail.Count;
                    for (int i = 0; i < len; i++)
                    {
                        //从T-SQL构造参数SqlParameterSqlParameter在System.Data.SqlCient空间下
                        double AmountOut = Convert.ToDouble(orderDetail[i]["AmountOut"].ToString());
                        double DetailPrice = Convert.ToDouble(orderDetail[i]["DetailPrice"].ToString());
                        int ItemID = Convert.ToInt32(orderDetail[i]["ItemID"].ToString());
                        DateTime Now = DateTime.Now;
                        // New lines start with nothing received or moved in the warehouse. This
                        // single 0 is used for AmountIn, WhsIn and WhsOut.
                        float AmountIn = 0;
                        SqlParameter[] paraArray2 = new SqlParameter[]{
                                        new SqlParameter("@UnitID",UnitID),
                                        new SqlParameter("@OrderID",OrderID),
                                        new SqlParameter("@ItemID",ItemID),
                                            new SqlParameter("@DetailPrice",DetailPrice),
                                            new SqlParameter("@AmountIn",AmountIn),
                                            new SqlParameter("@AmountOut",AmountOut),
                                            new SqlParameter("@WhsIn",AmountIn),
                                            new SqlParameter("@WhsOut",AmountIn),
                                     new SqlParameter("@iDateAdd",Now),
                                            new SqlParameter("@iDateMod",Now),
                                            new SqlParameter("@CorpID",corpId),
                                     };
                        cmdText1 = "insert into [PuOrderDetail] (UnitID,OrderID,ItemID,DetailPrice,AmountIn,AmountOut,WhsIn,WhsOut,iDateAdd,iDateMod,CorpID)";

                        cmdText1 = cmdText1 + " values (@UnitID,@OrderID,@ItemID,@DetailPrice,@AmountIn,@AmountOut,@WhsIn,@WhsOut,@iDateAdd,@iDateMod,@CorpID)";
                        DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText1, paraArray2);
                    }


                    er.message = "";
                    er.statusCode = "ok";
                }
                else
                {
                    er.message = "新增失败，没有找到对应数据";
                    er.statusCode = "error";
                }


            }
            catch (Exception ex)
            {


                er.message = "新增异常 :  " + ex.ToString();
                er.statusCode = "error";
            }





            return er;

        }

        /// <summary>
        /// Deletes a return order and its detail lines, then subtracts the stored amounts from the
        /// unit totals. The delete is refused while any WhWhs record links to the order by its
        /// number.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse er = new EditResponse();

            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {

                int OrderID = Convert.ToInt32(recordDic["OrderID"]);
                int UnitID = Convert.ToInt32(recordDic["UnitID"]);
                string OrderNum = Convert.ToString(recordDic["OrderNum"]);

                bool isTooLong = false;
                // An OrderNum over 30 characters is rejected before any query runs.
                if ((OrderNum.Length > 30))
                {
                    isTooLong = true;
                }
                if (isTooLong)
                {
                    er.message = "字符超过限制！";
                    er.statusCode = "error";
                    return er;
                }

                //查找该订单是否有对应单据记录 无记录可删除
                SqlParameter[] paraArray2 = new SqlParameter[]{
                      new SqlParameter("@OrderNum",OrderNum),
                      new SqlParameter("@CorpID",corpId),
                    };
                // Warehouse records refer to the order through LinkNum = OrderNum. Any count other
                // than zero blocks the delete.
                string cmdText = "select count(0) from [WhWhs] where LinkNum=@OrderNum and CorpID=@CorpID ";
                int count = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, paraArray2);
                if (count != 0)
                {

                    er.message = "该订单存在相关记录，请先删除和该订单相关的收支记录、以及出入库等记录。";
                    er.statusCode = "error";
                    return er;
                }
                //得到原先应收应付金额
                cmdText = string.Format("select OrderIn,OrderOut from [PuOrder] where OrderID={0} and CorpID={1}", OrderID, corpId);
                DataRow dr = DbHelper.ExecuteDataRow(Global.ConnStr, cmdText);
                double OldOrderIn = Convert.ToDouble(dr["OrderIn"].ToString());
                double OldOrderOut = Convert.ToDouble(dr["OrderOut"].ToString());
                //先删从表 在删主表
                cmdText = string.Format("delete from [PuOrderDetail] where OrderID={0} and CorpID={1}", OrderID, corpId);
                DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText);
                SqlParameter[] paraArray = new SqlParameter[]{
                      new SqlParameter("@OrderID",OrderID),
                      new SqlParameter("@CorpID",corpId)
                    };

                cmdText = "delete  from [PuOrder]   where OrderID=@OrderID and CorpID=@CorpID ";
                count = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paraArray);
                if (count >= 1)
                {

                    //更新  应收应付采购量
                    PuState.statePuUnitOrder(UnitID, (0 - OldOrderIn), (0 - OldOrderOut), corpId);
                    er.message = "已执行删除操作。";
                    er.statusCode = "ok";
                }
                else
                {
                    er.message = "删除操作错误。";
                    er.statusCode = "error";
                }
            }
            catch (Exception ex)
            {

                er.message = "更新异常 :  " + ex.ToString();
                er.statusCode = "error";
            }



            return er;



        }

        /// <summary>
        /// XML entry point for changing only the check state. It deserializes an EditRequest and
        /// hands its data and corpId to the private overload.
        /// </summary>
        public EditResponse EditChk(string requestXml)
        {
            EditResponse er = new EditResponse();
            EditRequest request1 = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = request1.data;
            int corpId = request1.corpId;
            return EditChk(recordJson, corpId);

        }

        private EditResponse EditChk(string recordJson, int corpId)
        {
            EditResponse er = new EditResponse();
            //整理条件字典
            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int OrderID = Convert.ToInt32(recordDic["OrderID"]);
                int OrderChk = Convert.ToInt32(recordDic["OrderChk"]);

                SqlParameter[] paraArray = new SqlParameter[]{
                      new SqlParameter("@OrderID",OrderID),
                      new SqlParameter("@OrderChk",OrderChk),
                      new SqlParameter("@CorpID",corpId),
                      new SqlParameter("@iDateMod",DateTime.Now),
                    };

                // Sets only OrderChk and iDateMod. Amounts and unit totals are untouched, and
                // OrderType is not part of the match.
                string cmdText = "update [PuOrder] set OrderChk=@OrderChk,iDateMod=@iDateMod where OrderID=@OrderID and CorpID=@CorpID";
                int count = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paraArray);
                if (count >= 1)
                {
                    er.message = "";
                    er.statusCode = "ok";
                }
                else
                {
                    er.message = "状态更新失败";
                    er.statusCode = "error";
                }
            }
            catch (Exception ex)
            {

                er.message =ex.ToString();
                er.statusCode = "error";
            }



            return er;
        }
        /// <summary>
        /// Both query entry points follow the same steps: parse the XML QueryRequest, convert
        /// strWhere and strOrder from JSON into dictionaries, then call the subclass override with
        /// the corp id.
        /// </summary>
        public QueryResponse CtOrderDetail(string requestString)
        {
            // 方法1：用XmlSerializer
            QueryRequest request1 = Serializer<QueryRequest>.DeserializeFromXml(requestString);
            int corpId = request1.corpId;

            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(request1.strWhere);
            Dictionary<string, object> orderDic = ParshHelper.JObjectToDictionaty(request1.strOrder);
            return CtOrderDetail(corpId, whereDic, orderDic);
        }
        public QueryResponse CtOrderNumMap(string requestString)
        {
            // 方法1：用XmlSerializer
            QueryRequest request1 = Serializer<QueryRequest>.DeserializeFromXml(requestString);
            int corpId = request1.corpId;

            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(request1.strWhere);
            Dictionary<string, object> orderDic = ParshHelper.JObjectToDictionaty(request1.strOrder);
            return CtOrderNumMap(corpId, whereDic, orderDic);
        }
        /// <summary>
        /// 退货出库物理分页
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public PageResponse WhsOutPage(string requestXml)
        {
            // 方法1：用XmlSerializer
            PageRequest request1 = Serializer<PageRequest>.DeserializeFromXml(requestXml);

            // pageSize only sets where the row window starts; the end of the window is chosen in
            // the private overload.
            int pageIndex = request1.pageIndex;
            int pageSize = request1.pageSize;
            int corpId = request1.corpId;

            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(request1.strWhere);
            Dictionary<string, object> orderDic = ParshHelper.JObjectToDictionaty(request1.strOrder);
            return WhsOutPage(pageIndex, pageSize, corpId, whereDic, orderDic);
        }

        /// <summary>
        /// Lists PuOrderDetail lines for the caller's conditions, using the same count-then-window
        /// steps as Page. Without a requested order it sorts by DetailID, newest first.
        /// </summary>
        private PageResponse WhsOutPage(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse pr = new PageResponse();

            //整理条件字典
            whereDic["CorpID="] = corpId;

            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);

            if (orderText == String.Empty)
            {
                orderText = "order by  DetailID DESC";
            }

            string cmdText;
            cmdText = string.Format("select count(0)  from [PuOrderDetail]  {0}", whereText);
            int TotalRows = 0;
            FileHelper.WriteFile("SQL:" + cmdText);
            TotalRows = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, whereParas);
            if (TotalRows <= 0)
            {
                pr.rowCount = 0;
                // An empty result returns early with a fixed columnCount of 4 and no data.
                pr.columnCount = 4;
                pr.message = "";
                pr.statusCode = "ok";
                return pr;
            }
            int RowStart = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
                RowStart = 1;

            // The window ends at TotalRows, so rows run from RowStart to the last match. For
            // example, with pageSize 10 and pageIndex 2, rows 11 through TotalRows come back.
            SqlParameter[] paraArray = new SqlParameter[]{
               new SqlParameter("@RowStart",RowStart),
               new SqlParameter("@RowEnd",TotalRows),

            };

            cmdText = string.Format("select ItemID,AmountOut,WhsIn,WhsOut,DetailID,DetailPrice  from (select row_number() over ({0}) as RowIndex,* from [PuOrderDetail] {1}   ) as t where t.RowIndex between @RowStart and @RowEnd",
                        orderText, whereText);

            try
            {
                //取分页数据
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, paraArray.Concat(whereParas).ToArray());
                //序列化为 json字符串
                pr.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                pr.message = "";
                pr.statusCode = "ok";
                pr.rowCount = TotalRows;
                pr.columnCount = dt.Columns.Count;
            }
            catch (SqlException ex)
            {
                throw new Exception(ex.Message);

            }

            return pr;

        }

    }

    internal partial class PcCt : Ct
    {
        /// <summary>
        /// 订单明细
        /// </summary>
        protected override QueryResponse CtOrderDetail(int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            // Hands Query a command template with two format slots, plus the corp id and both
            // dictionaries. Every PuOrderDetail column is selected.
            return Query("select * from [PuOrderDetail] {0} {1}", corpId, whereDic, orderDic);
        }

        /// <summary>
        /// 订单编号对照
        /// </summary>
        protected override QueryResponse CtOrderNumMap(int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            // Same delegation as above, projecting only OrderID and OrderNum so callers can map
            // order numbers to ids.
            return Query("select OrderID,OrderNum from [PuOrder] {0} {1}", corpId, whereDic, orderDic);
        }
    }
}
