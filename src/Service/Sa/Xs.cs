/*
 * Implements sales order storage on SQL Server: paged and single-record reads of [SaOrder], edits
 * and inserts that also write [SaOrderDetail] rows, deletes guarded by linked warehouse records,
 * status changes, and paging of detail rows for warehouse output. The shown queries add the
 * caller's CorpID to their filter or inserted values, so one company's rows are kept apart from
 * another's. Public methods take an XML request, deserialize it, turn its JSON where/order strings
 * into dictionaries and pass them to a typed overload. Edit, Add and Delete pass the change in
 * OrderIn and OrderOut to SaState.stateSaUnitOrder, so the per-unit totals there follow every
 * header write that succeeds. Results come back as response objects whose statusCode is "ok" or
 * "error", with table data serialized to JSON.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Data;
using prileVex.Helper;

namespace prileVex.Sa
{
    /// <summary>
    /// 销售订单的业务逻辑类
    /// </summary>
    abstract class   Xs:BaseService
    {
        /// <summary>
        /// 新增加用户输入 订单编号
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public abstract PageResponse SelectOrderNum(string requestXml);

        /// <summary>
        /// Implemented by a subclass; the public XsOrderDetail(string) overload further down parses
        /// the XML request and forwards its corp id and dictionaries here.
        /// </summary>
        protected abstract QueryResponse XsOrderDetail(int corpId, Dictionary<string, Object> whereDic, Dictionary<string, Object> orderDic);

        /// <summary>
        /// Returns one page of order headers. It counts the matching rows first, then numbers them
        /// with row_number() over the sort text and keeps the requested window. whereDic is
        /// modified in place: CorpID is always overwritten and OrderType is added when missing.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, Object> whereDic, Dictionary<string, Object> orderDic)
        {
            PageResponse response = new PageResponse();


            //额外添加搜索参数
            whereDic["CorpID="] = corpId;
            // Dictionary keys carry their comparison operator, as in "CorpID=". OrderType defaults
            // to 1, the value Add writes for a sales order, but a caller who sends "OrderType="
            // keeps its own value.
            if (!whereDic.Keys.Contains("OrderType="))
            {
                whereDic.Add("OrderType=", 1);
            }

            //生成where text
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string strOrder = ParshHelper.CreateOrderText(orderDic);
            //默认排序
            if (strOrder == string.Empty)
            {
                // row_number() over (...) needs an ORDER BY, so an empty sort falls back to the
                // newest rows first by iDateAdd.
                strOrder = "order by  iDateAdd DESC";
            }

            string cmdText = string.Format("select count(0)  from [SaOrder] {0}", whereText);
            int count = 0;
            FileHelper.WriteFile("SQL:"+cmdText);
            // The count uses the same where text and parameters as the page query, so rowCount
            // matches the filter and not just the page length.
            count = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, whereParas);
            if (count <= 0)
            {
                // With no matches the method returns "ok" right away and leaves data unset, so
                // callers must handle an empty result without a JSON table.
                response.rowCount = 0;
                response.columnCount =0 ;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }
            //开始和结束的行数
            int rowStart = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
            {
                rowStart = 1;
            }
            int rowEnd = rowStart + pageSize - 1;

            SqlParameter[] pamras ={  
                                         new SqlParameter ("@RowStart",rowStart),
                                         new SqlParameter ("@RowEnd",rowEnd)
                                     };
            // The inner query numbers every filtered row and the outer query keeps row_num from
            // @RowStart to @RowEnd inclusive. Only the listed columns are returned, in this order.
            cmdText = string.Format("select OrderDate,OrderNum,OrderType,UnitID,OrderIn,OrderOut,PayIn,PayOut,VatIn,VatOut,WhsIn,WhsOut,OrderChk,UserAdd,iDateMod,OrderAbout,OrderID  from (select row_number() over ({0}) as row_num,* from [SaOrder] {1}  ) t where row_num  between @RowStart and  @RowEnd", strOrder, whereText);
            try
            {
                // Paging and where parameters go into one command, so no where-parameter name may
                // also be @RowStart or @RowEnd.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, pamras.Concat(whereParas).ToArray());
                // DataTableConverter writes the table as a JSON array with one object per row,
                // keyed by column name.
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = count;
                response.columnCount = dt.Columns.Count;

            }
            catch (SqlException e)
            {
                // A SQL failure reaches the caller as a plain Exception holding only the message
                // text. Unlike the other methods, Page does not turn it into an error response.
                throw new Exception(e.Message);
            }
            return response;
        }

        /// <summary>
        /// Returns at most one header row, top(1), matching the where dictionary plus the caller's
        /// CorpID, with every column serialized to JSON. Any exception becomes statusCode "error",
        /// and the full exception text goes into message.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, Object> whereDic, int corpId)
        {

            ViewResponse response = new ViewResponse();
            try
            {
                //额外添加搜索参数
                whereDic["CorpID="] = corpId;
                //生成where text
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string cmdText = string.Format("select top(1) *  from [SaOrder] {0} ", whereText);
                FileHelper.WriteFile("进入VIEW状态 cmdText="+whereText);
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, whereParas);
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";

            }
            catch (Exception ex)
            {
                response.message = "更新异常 :  " + ex.ToString();
                response.data = "";
                response.statusCode = "error";
            }
            return response;
        }


        /// <summary>
        /// Updates an order header, then adds or updates its detail rows. recordJson must contain
        /// OrderID, UnitID, OrderIn, OrderOut, OrderDate, OrderAbout, OrderChk and OrderDetail. A
        /// missing key or a value that cannot be converted throws inside the try and ends as an
        /// error response.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();

            // This parse runs before the try, so any exception it throws reaches the caller
            // instead of the catch below.
            Dictionary<string, Object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int OrderID = Convert.ToInt32(record["OrderID"]);
                int UnitID = Convert.ToInt32(record["UnitID"]);
                double OrderIn = Convert.ToDouble(record["OrderIn"]);
                double OrderOut = Convert.ToDouble(record["OrderOut"]);
                DateTime OrderDate = Convert.ToDateTime(record["OrderDate"]);
                String OrderAbout = Convert.ToString(record["OrderAbout"]);
                int OrderChk=Convert.ToInt32(record["OrderChk"]);
                String OrderDetailJson = Convert.ToString(record["OrderDetail"]);
        
                //检查数据是否越界
                bool flag = false;
                // OrderAbout is the only field checked here, with a limit of 200 characters. A
                // longer value is rejected before anything is written.
                if (OrderAbout.Length > 200)
                {
                    flag = true;
                }
                if (flag)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }

                //更新订单
                FileHelper.WriteFile("进入更新状态  " + OrderIn + " " + OrderOut + " " + OrderID);

                // The old amounts are read before the update so the statistics can be given the
                // difference. For example, an old OrderOut of 500 and a new one of 650 pass +150.
                String cmdText = string.Format("select OrderIn,OrderOut from [SaOrder] where OrderID={0} and CorpID={1}", OrderID, corpId);
                DataRow dr = DbHelper.ExecuteDataRow(Global.ConnStr, cmdText);
                double OrderInOld = Convert.ToDouble(dr["OrderIn"].ToString());
                double OrderOutOld = Convert.ToDouble(dr["OrderOut"].ToString());

                DateTime iDateMod = DateTime.Now;

                // OrderDate.Date drops the time part, so only the calendar day is stored.
                SqlParameter[] prams ={  
                                        new SqlParameter  ("@OrderID",OrderID),
                                        new SqlParameter  ("@OrderDate",OrderDate.Date),
                                        new SqlParameter  ("@OrderAbout",OrderAbout),
                                        new SqlParameter  ("@OrderOut",OrderOut),
                                        new SqlParameter  ("@OrderIn",OrderIn),
                                        new SqlParameter  ("@OrderChk",OrderChk),
                                        new SqlParameter  ("@iDateMod",iDateMod),
                                        new SqlParameter  ("@CorpID",corpId),
                              };
                // The update does not change UnitID or OrderNum. The UnitID from the request is
                // used only in the statistics call.
                cmdText = "update [SaOrder]  set OrderOut=@OrderOut,OrderIn=@OrderIn,OrderDate=@OrderDate, OrderAbout=@OrderAbout,OrderChk=@OrderChk,iDateMod=@iDateMod where  OrderID=@OrderID and CorpID=@CorpID ";
                int result = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, prams);
                FileHelper.WriteFile("更新完成="+result);
                // Zero affected rows means no order with this OrderID exists for this corp. In
                // that case neither the statistics nor the detail rows are touched.
                if (result >= 1)
                {
                    //统计
                    SaState.stateSaUnitOrder(UnitID,OrderIn - OrderInOld, OrderOut - OrderOutOld, corpId);
                    //update OrderDetail
                    if (OrderDetailJson != "")
                    {
                        // Each array element must provide ItemID, DetailID, DetailPrice and
                        // AmountOut. Detail rows that exist in the table but are left out of the
                        // array are kept as they are.
                        JArray array = (JArray)JsonConvert.DeserializeObject(OrderDetailJson);
                        int recordLength = array.Count;
                        // Every detail statement runs as its own command. If one element fails,
                        // the header and the elements before it stay written and the catch reports
                        // an error.
                        for (int i = 0; i < recordLength; i++)
                        {
                            int ItemID = Convert.ToInt32(array[i]["ItemID"].ToString());
                            int DetailID = Convert.ToInt32(array[i]["DetailID"].ToString());
                            double DetailPrice = Convert.ToDouble(array[i]["DetailPrice"].ToString());
                            double AmountOut = Convert.ToDouble(array[i]["AmountOut"].ToString())  ;
                            //insert
                            if (DetailID == 0)
                            {
                                DateTime iDateAdd = DateTime.Now;
                                // A new detail row starts with AmountIn, WhsIn and WhsOut all at
                                // zero. Only the price and the outgoing amount come from the
                                // request.
                                int AmountIn = 0;
                                 prams = new SqlParameter[] {  
                                        new SqlParameter  ("@UnitID",UnitID),
                                        new SqlParameter  ("@ItemID",ItemID),
                                        new SqlParameter  ("@OrderID",OrderID),
                                        new SqlParameter  ("@DetailPrice",DetailPrice),
                                        new SqlParameter  ("@AmountIn",AmountIn),
                                        new SqlParameter  ("@AmountOut",AmountOut),
                                        new SqlParameter  ("@WhsIn",AmountIn),
                                        new SqlParameter  ("@WhsOut",AmountIn), 
                                        new SqlParameter  ("@iDateAdd",iDateAdd),
                                        new SqlParameter  ("@iDateMod",iDateAdd), 
                                        new SqlParameter  ("@CorpID",corpId),
                                        };
                                 cmdText = "insert into [SaOrderDetail] (UnitID,ItemID,OrderID,DetailPrice,AmountIn,AmountOut,WhsIn,WhsOut,iDateAdd,iDateMod,CorpID)";
                                cmdText += " values (@UnitID,@ItemID,@OrderID,@DetailPrice,@AmountIn,@AmountOut,@WhsIn,@WhsOut,@iDateAdd,@iDateMod,@CorpID)";

                              DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, prams);
                            }
                            //update
                            else
                            {
                                prams = new SqlParameter[] {  
                                                        new SqlParameter  ("@ItemID",ItemID),
                                                        new SqlParameter  ("@DetailID",DetailID),
                                                        new SqlParameter  ("@DetailPrice",DetailPrice),
                                                        new SqlParameter  ("@AmountOut",AmountOut),
                                                        new SqlParameter  ("@iDateMod",DateTime.Now),
                                                        new SqlParameter  ("@CorpID",corpId),
                                                      };
                                // The detail update matches on DetailID and CorpID only. OrderID
                                // is not part of the condition, and UnitID is not changed.
                                cmdText = "update [SaOrderDetail]  set ItemID=@ItemID,DetailPrice=@DetailPrice,AmountOut=@AmountOut,iDateMod=@iDateMod where  DetailID=@DetailID and CorpID=@CorpID ";
                                int result2 = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, prams);
                                FileHelper.WriteFile("更新订单详情完成=" + result2);
                            }
                        }
                    }
                    ///返回成功
                    response.message = "";
                    response.statusCode = "ok";
                }
                ///返回失败
                else
                {
                    response.message = "更新失败，没有找到对应数据";
                    response.statusCode = "error";
                }
                
            }
            catch (Exception ex)
            {
                response.message = "更新异常 :  " + ex.ToString();
                response.statusCode = "error";
            }

            return response;

        }


        /// <summary>
        /// Creates an order header with a generated order number, updates the unit statistics,
        /// looks up the new OrderID and inserts the detail rows. On success, message holds JSON
        /// with OrderNum and OrderID rather than plain text.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, Object> record = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                int UnitID = Convert.ToInt32(record["UnitID"]);
                double OrderIn = Convert.ToDouble(record["OrderIn"]);
                double OrderOut = Convert.ToDouble(record["OrderOut"]);
                DateTime OrderDate = Convert.ToDateTime(record["OrderDate"]);
                string UserAdd = Convert.ToString(record["UserAdd"]);
                string OrderAbout = Convert.ToString(record["OrderAbout"]);
                string OrderDetailJson = Convert.ToString(record["OrderDetailJson"]);

                //检查数据是否越界
                bool flag = false;
                // UserAdd may hold at most 10 characters and OrderAbout at most 200. The check
                // runs before the counter is advanced.
                if (UserAdd.Length > 10 || OrderAbout.Length > 200)
                {
                    flag = true;
                }
                if (flag)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }

                // 新增的订单编号预处理
                //获取 ordernum
                //修改订单编号AutoXS
                SqlParameter[] prams = { new SqlParameter("@CorpID", corpId) };
                    //获取auto订单号
                string cmdText = "update [Corp] set AutoXS=isnull(AutoXS,0)+1 output isnull(deleted.AutoXS,0) where CorpID=@CorpID";
                int count = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, prams);

                // Worked example: a stored AutoXS of 41 becomes 42, the output is 41 and autoStr
                // is "42". The loop pads it to "00042". A value of six or more digits is not
                // padded and not cut.
                string autoStr = Convert.ToString(count + 1);
                for(int i=autoStr.Length;i<5;i++)
		        {
			        autoStr="0"+autoStr;
		        }

                //当前年份
                string year = DateTime.Now.ToString("yyyy");
                // The order number is "XS", the current four-digit year and the padded counter.
                // The counter shown here is kept per corp and is not reset when the year changes.
                string OrderNum = "XS" + year + autoStr;

                //保存订单
                FileHelper.WriteFile("进入新增状态");
                
                DateTime iDateAdd = DateTime.Now;

                //获取配置参数 (新生成的检查 状态)
                int OrderChk = SysParameterChk.getSysParameterChk("SaXsChk", corpId);
                if (OrderChk == 0)
                {
                    response.message = "新增失败，没有找到对应状态数据";
                    response.statusCode = "error";
                    return response;
                }

                //没有添加销售人员
                int HrID =0;
                prams=new SqlParameter[]{
                                            new SqlParameter  ("@OrderDate",OrderDate.Date),
                                            new SqlParameter  ("@OrderType",1),//销售订单
                                            new SqlParameter  ("@OrderNum",OrderNum),
                                            new SqlParameter  ("@OrderChk",OrderChk),
                                            new SqlParameter  ("@OrderIn",OrderIn),
                                            new SqlParameter  ("@OrderOut",OrderOut),
                                            new SqlParameter  ("@OrderAbout",OrderAbout),
                                            new SqlParameter  ("@UnitID",UnitID),
                                            new SqlParameter  ("@HrID",HrID),
                                            new SqlParameter  ("@Locked",false),
                                            new SqlParameter  ("@iDateAdd",iDateAdd),
                                            new SqlParameter  ("@iDateMod",iDateAdd),
                                            new SqlParameter  ("@UserAdd",UserAdd),
                                            new SqlParameter  ("@CorpID",corpId)
                                      };
                // The payment, fee, warehouse and VAT columns all start at literal zeros. Only
                // OrderIn and OrderOut come from the request.
                cmdText = "insert into [SaOrder] (OrderDate,OrderType,OrderNum,OrderChk,OrderAbout,UnitID,HrID,Locked,iDateAdd,iDateMod,UserAdd,CorpID,OrderIn,OrderOut,PayIn,PayOut,FeeIn,FeeOut,WhsIn,WhsOut,VatIn,VatOut)";
                cmdText += " values (@OrderDate,@OrderType,@OrderNum,@OrderChk,@OrderAbout,@UnitID,@HrID,@Locked,@iDateAdd,@iDateMod,@UserAdd,@CorpID,@OrderIn,@OrderOut,0,0,0,0,0,0,0,0)";
                        
                int result = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, prams);
                FileHelper.WriteFile("新增完成="+result);
               if (result >= 1)
               {
                   //统计
                   SaState.stateSaUnitOrder(UnitID,OrderIn, OrderOut,corpId);
                   
                   //handle OrderDetail
                   //获取主键 OrderID
                   prams = new SqlParameter[]{
                                            new SqlParameter("@CorpID",corpId),
                                            new SqlParameter("@OrderNum",OrderNum),
                                           };
                    // The new OrderID is read back through CorpID and OrderNum, so this relies on
                    // OrderNum being unique within a corp. The generated counter provides that for
                    // numbers made here.
                    cmdText = "select OrderID from [SaOrder] where CorpId=@CorpId and OrderNum=@OrderNum";
                   int OrderID = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, prams);
                   //OrderDetail
                 
                   JArray array=(JArray)JsonConvert.DeserializeObject(OrderDetailJson);
                   int recordLength=array == null ? 0 : array.Count;
                   for(int i=0;i<recordLength;i++)
                   {
                       //多个商品
                       double AmountOut=Convert.ToDouble(array[i]["AmountOut"].ToString());
                       double DetailPrice=Convert.ToDouble(array[i]["DetailPrice"].ToString());
                       int ItemID=Convert.ToInt32(array[i]["ItemID"].ToString());
                       DateTime iDateAdd1 = DateTime.Now;
                       // AmountIn is zero and is also used for WhsIn and WhsOut, so the warehouse
                       // columns of a new detail row start at 0.
                       float AmountIn = 0;
                     prams = new SqlParameter[] {  
                                        new SqlParameter  ("@UnitID",UnitID),
                                        new SqlParameter  ("@OrderID",OrderID),
                                        new SqlParameter  ("@ItemID",ItemID),
                                        new SqlParameter  ("@DetailPrice",DetailPrice),
                                        new SqlParameter  ("@AmountIn",AmountIn),
                                        new SqlParameter  ("@AmountOut",AmountOut),
                                        new SqlParameter  ("@WhsIn",AmountIn),
                                        new SqlParameter  ("@WhsOut",AmountIn), 
                                        new SqlParameter  ("@iDateAdd",iDateAdd1),
                                        new SqlParameter  ("@iDateMod",iDateAdd1), 
                                        new SqlParameter  ("@CorpID",corpId),
                                        };
                     cmdText = "insert into [SaOrderDetail] (UnitID,OrderID,ItemID,DetailPrice,AmountIn,AmountOut,WhsIn,WhsOut,iDateAdd,iDateMod,CorpID)";
                     cmdText += " values (@UnitID,@OrderID,@ItemID,@DetailPrice,@AmountIn,@AmountOut,@WhsIn,@WhsOut,@iDateAdd,@iDateMod,@CorpID)";

                     DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, prams);
                   }
                   Dictionary<string, Object> returnObj=new Dictionary<string,object>();
                   returnObj.Add("OrderNum",OrderNum);
                   returnObj.Add("OrderID", OrderID);
                   // For example, message becomes {"OrderNum":"XS…00042","OrderID":57}, and
                   // callers read the new keys from it.
                   response.message = JsonConvert.SerializeObject(returnObj);
                   response.statusCode = "ok";

               }
               else
               {
                   response.message = "新增失败，没有找到对应数据";
                   response.statusCode = "error";
               }

            }
            catch (Exception ex)
            {
                response.message = "新增异常 :  " + ex.ToString();
                response.statusCode = "error";
            }

            return response;
        }

        /// <summary>
        /// Deletes an order and its detail rows after checking that no [WhWhs] record links to it,
        /// then reverses its amounts in the unit statistics. Only OrderID is read from recordJson.
        /// The amounts, the order number and the unit come from the stored row.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {

            EditResponse response = new EditResponse();

            Dictionary<string, Object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int OrderID = Convert.ToInt32(record["OrderID"]);
                // The stored values are used so that the statistics are reversed by exactly what
                // was counted, whatever the request contains.
                string cmdText = string.Format("select OrderIn,OrderOut,OrderNum,UnitID from [SaOrder] where OrderID={0} and CorpID={1}", OrderID, corpId);
                DataRow dr = DbHelper.ExecuteDataRow(Global.ConnStr, cmdText);
                double OrderIn = Convert.ToDouble(dr["OrderIn"].ToString());
                double OrderOut = Convert.ToDouble(dr["OrderOut"].ToString());
                string OrderNum = Convert.ToString(dr["OrderNum"].ToString());
                int UnitID = Convert.ToInt32(dr["UnitID"].ToString());
                //检查数据是否越界
                bool flag = false;
                // An OrderNum over 30 characters stops the delete before any check or write.
                if (OrderNum.Length > 30)
                {
                    flag = true;
                }
                if (flag)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }
               SqlParameter[] prams ={  
                                      new SqlParameter  ("@OrderNum",OrderNum), 
                                      new SqlParameter  ("@CorpID",corpId),
                                  };
                 //判断之前是否已经做了收支记录
               cmdText = "select count(0) from [WhWhs] where LinkNum=@OrderNum and CorpID=@CorpID ";
               int count = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, prams);
                   //记录已有收支记录禁止删除
               if (count != 0)
               {
                   response.message = "该订单存在相关记录，请先删除和该订单相关的收支记录、以及出入库等记录。";
                   response.statusCode = "error";
                   return response;
               }
               //记录未有收支记录可删除
               else
               {
                         //删除OrderDetail
                   cmdText = string.Format("delete from [SaOrderDetail] where OrderID={0} and CorpID={1}", OrderID, corpId);
                   DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText);
                   //删除order
                   prams = new SqlParameter[]{  
                                           new SqlParameter  ("@OrderID",OrderID),  
                                           new SqlParameter  ("@CorpID",corpId),
                                     };

                   cmdText = "delete  from [SaOrder]   where OrderID=@OrderID and CorpID=@CorpID ";
                   int result = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, prams);
                   if (result >= 1)
                   {
                       //统计
                       SaState.stateSaUnitOrder(UnitID, - OrderIn, - OrderOut, corpId);

                       response.message = "已执行删除操作。";
                       response.statusCode = "ok";
                   }
                   else
                   {
                       response.message = "删除操作错误。";
                       response.statusCode = "error";
                   }
               }
            }
            catch (Exception ex)
            {
                response.message = "更新异常 :  " + ex.ToString();
                response.statusCode = "error";
            }
            return response;
        }
        /// <summary>
        /// 订单状态切换操作
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public EditResponse EditChk(string requestXml)
        {
            EditResponse response = new EditResponse();
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = request.data;
            int corpId = request.corpId;
            return EditChk(recordJson, corpId);
        }
            /// <summary>
            /// 订单状态切换操作
            /// </summary>
            /// <param name="recordJson"></param>
            /// <param name="corpId"></param>
            /// <returns></returns>
        private EditResponse EditChk(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
              Dictionary<string, Object> record = ParshHelper.JObjectToDictionaty(recordJson);
            
            try
            {
                int OrderID=Convert.ToInt32(record["OrderID"]);
                int OrderChk=Convert.ToInt32(record["OrderChk"]);
                // This writes to the process console, not to the FileHelper log used elsewhere in
                // this class.
                Console.WriteLine("value:" + OrderID + " " + OrderChk);

                SqlParameter[] prams = { 
                                        new SqlParameter("@OrderID",OrderID),
                                        new SqlParameter("@OrderChk",OrderChk), 
                                        new SqlParameter("@CorpID",corpId),
                                        new SqlParameter("@iDateMod",DateTime.Now),
                                        };
                string cmdText = "update [SaOrder] set OrderChk=@OrderChk,iDateMod=@iDateMod where OrderID=@OrderID and CorpID=@CorpID";
                int result=DbHelper.ExecuteNonQuery(Global.ConnStr,cmdText,prams);
                if (result >= 1)
                {
                    response.message = "";
                    response.statusCode = "ok";
                    return response;
                }
                else
                {
                    response.message = "状态更新失败";
                    response.statusCode = "error";
                    return response;
                }
            }
            catch (Exception ex)
            {
                response.message = ex.ToString();
                response.statusCode = "error";
                return response;
            }
        }

        /// <summary>
        /// 通过请求orderid获取销售订单详情列表
        /// </summary>
        /// <param name="requestString"></param>
        /// <returns></returns>
        public QueryResponse XsOrderDetail(string requestString)
        {
            QueryRequest request = Serializer<QueryRequest>.DeserializeFromXml(requestString);
            int corpId = request.corpId;
            Dictionary<string, Object> whereDic = ParshHelper.JObjectToDictionaty(request.strWhere);
            Dictionary<string, Object> orderDic = ParshHelper.JObjectToDictionaty(request.strOrder);
           
            return XsOrderDetail(corpId, whereDic, orderDic);
        }

                  /// <summary>
            /// 获取销售出库的订单列表
            /// </summary>
            /// <param name="requestXml"></param>
            /// <returns></returns>
        public PageResponse WhsOutPage(string requestXml)
        {
            PageRequest request = Serializer<PageRequest>.DeserializeFromXml(requestXml);
            int pageIndex = request.pageIndex;
            int pageSize = request.pageSize;
            int corpId = request.corpId;
            Dictionary<string, Object> whereDic = ParshHelper.JObjectToDictionaty(request.strWhere);
            Dictionary<string, Object> orderDic = ParshHelper.JObjectToDictionaty(request.strOrder);
            return WhsOutPage(pageIndex, pageSize, corpId, whereDic, orderDic);
        }
                     /// <summary>
            /// 获取销售出库的订单列表
            /// </summary>
            /// <param name="pageIndex"></param>
            /// <param name="pageSize"></param>
            /// <param name="corpId"></param>
            /// <param name="whereDic"></param>
            /// <param name="orderDic"></param>
            /// <returns></returns>
        private PageResponse WhsOutPage(int pageIndex, int pageSize, int corpId, Dictionary<string, Object> whereDic, Dictionary<string, Object> orderDic)
        {
            PageResponse response = new PageResponse();


            //额外添加搜索参数
            whereDic["CorpID="] = corpId;

            
            //生成where text
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string strOrder = ParshHelper.CreateOrderText(orderDic);
            //默认排序
            if (strOrder == string.Empty)
            {
                strOrder = "order by  DetailID DESC";
            }

            string cmdText = string.Format("select count(0)  from [SaOrderDetail]  {0}", whereText);
            int count = 0;
            FileHelper.WriteFile("SQL:" + cmdText);
            count = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, whereParas);
            // No matching detail rows returns "ok" with counts of zero and no data, as in Page.
            if (count <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 0;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }
            //开始和结束的行数
            int rowStart = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
            {
                rowStart = 1;
            }
             
            // The end row is the total count, not rowStart+pageSize-1. With 35 matches, pageIndex
            // 2 and pageSize 10, rows 11 to 35 are returned.
            int rowEnd = count;

            SqlParameter[] pamras ={  
                                         new SqlParameter ("@RowStart",rowStart),
                                         new SqlParameter ("@RowEnd", rowEnd)
                                     };
            // Only ItemID, AmountOut, WhsIn, WhsOut, DetailID and DetailPrice are returned,
            // numbered as RowIndex in the inner query.
            cmdText = string.Format("select ItemID,AmountOut,WhsIn,WhsOut,DetailID,DetailPrice  from (select row_number() over ({0}) as RowIndex,* from [SaOrderDetail] {1}   ) as t where t.RowIndex between @RowStart and @RowEnd", strOrder, whereText);
            try
            {
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, pamras.Concat(whereParas).ToArray());
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = count;
                response.columnCount = dt.Columns.Count;

            }
            catch (SqlException e)
            {
                // As in Page, a SQL failure is rethrown as a plain Exception with only its
                // message, instead of being turned into an error response.
                throw new Exception(e.Message);
            }
            return response;
        }

    }
}
