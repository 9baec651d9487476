/*
 * Stores, pages, edits and deletes order headers in the [PuOrder] table and their lines in
 * [PuOrderDetail], with every query limited to the caller's company through the CorpID column. The
 * public string entry points deserialize an XML request, turn its JSON filter and sort texts into
 * dictionaries, and pass them to the typed overloads, which build SQL through ParshHelper and run
 * it through DbHelper against Global.ConnStr. Add, Edit and Delete keep the unit's running totals
 * in step by passing PuState.statePuUnitOrder the change in OrderIn and OrderOut. Errors come back
 * as an EditResponse or ViewResponse with statusCode "error", while the paging methods throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Data;
using prileVex.Helper;

namespace prileVex.Pu
{
    /// <summary>
    /// Subclasses provide SelectOrderNum and the typed CgOrderDetail; the BaseService overrides
    /// below hold the shared SQL for order headers and lines.
    /// </summary>
    abstract class Cg :BaseService
    {

        /// <summary>
        /// 获取状态列表
        /// </summary>
        public abstract PageResponse SelectOrderNum(String requestXml);

        /// <summary>
        /// 采购订单详情
        /// </summary>
        protected abstract QueryResponse CgOrderDetail(Int32 corpId, Dictionary<string, Object> whereDic, Dictionary<string, Object> orderDic);


        /// <summary>
        /// Counts the company's matching orders, then fetches one page through a row_number()
        /// window; with pageIndex 3 and pageSize 20 the window covers rows 41 to 60.
        /// </summary>
        protected override PageResponse Page(Int32 pageIndex, Int32 pageSize, Int32 corpId, Dictionary<string, Object> whereDic, Dictionary<string, Object> orderDic)
        {
            PageResponse response = new PageResponse();
            //SPLIT PAGE
            whereDic["CorpID="] = corpId;
            // Only a filter without an OrderType key gets the default of 1, the same type Add
            // inserts; a caller that sends "OrderType=" keeps its own value.
            if (!whereDic.Keys.Contains("OrderType="))
            {
                whereDic.Add("OrderType=", 1);
            }
            String whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            String orderText = ParshHelper.CreateOrderText(orderDic);
            // row_number() over (...) needs an ORDER BY, so newest-added first is used when the
            // caller sends no sort.
            if (orderText==String.Empty)
            {
                orderText = "order by  iDateAdd DESC";
            }
            String sqlCmd = String.Format("select count(0)  from [PuOrder] {0}", whereText);
            Int32 recordCount = 0;
            FileHelper.WriteFile("SQL:" + sqlCmd);
            // The count query runs outside the try, so a SqlException here reaches the caller with
            // its original type.
            recordCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlCmd, whereParas);
            // With no matching rows the response returns without running the page query and
            // reports a fixed column count.
            if (recordCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 16;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }
            // A pageIndex of 0 or below would give a start row of 1 or less, so the start is
            // forced to 1 and the page becomes the first pageSize rows.
            Int32 indexStart = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
            {
                indexStart = 1;
            }
            Int32 indexEnd = indexStart + pageSize - 1;
            SqlParameter[] spistions ={
			new SqlParameter("@RowStart",indexStart),
			new SqlParameter("@RowEnd",indexEnd)                               		   
            };
            // orderText and whereText are built by ParshHelper and placed into the SQL text; only
            // the values travel as parameters, next to @RowStart and @RowEnd.
            sqlCmd = String.Format("select OrderDate,OrderNum,OrderType,UnitID,OrderIn,OrderOut,PayIn,PayOut,VatOut,VatIn,WhsOut,WhsIn,OrderChk,UserAdd,iDateMod,OrderAbout,OrderID  from (select row_number() over ({0}) as row_num,* from [PuOrder] {1}  ) t where row_num  between @RowStart and  @RowEnd", orderText, whereText);
            try
            {
                // The row range parameters and the where parameters go to the server in one array
                // for the one command.
                DataTable queryResult = DbHelper.ExecuteDataTable(Global.ConnStr, sqlCmd, spistions.Concat(whereParas).ToArray());
                // DataTableConverter writes the table as a JSON array of row objects keyed by
                // column name.
                response.data = JsonConvert.SerializeObject(queryResult, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                // rowCount is the full match count from the first query, not the number of rows on
                // this page, so the client can work out the page total.
                response.rowCount = recordCount;
                response.columnCount = queryResult.Columns.Count;
            }
            catch (SqlException ex)
            {
                // Only the message goes on; the SqlException type, error number and stack trace
                // are dropped.
                throw new Exception(ex.Message);
            }
            return response;
        }

        /// <summary>
        /// 只读查询
        /// </summary>
        protected override ViewResponse View(Dictionary<string, Object> whereDic, Int32 corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {
                // Same company override as Page, so a record of another company cannot be read by
                // passing its ID.
                whereDic["CorpID="] = corpId;
                String whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                // top(1) with no ORDER BY returns one matching row; if the filter matches several,
                // the server decides which.
                String sqlCmd = String.Format("select top(1) *   from [PuOrder] {0} ", whereText);
                FileHelper.WriteFile("进入VIEW状态 cmdText=" + whereText);
                DataTable queryResult = DbHelper.ExecuteDataTable(Global.ConnStr, sqlCmd, whereParas);
                response.data = JsonConvert.SerializeObject(queryResult, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                // Any failure, including a bad filter, becomes an error response carrying the full
                // exception text instead of a thrown exception.
                response.message = "更新异常 :  " + ex.ToString();
                response.data = "";
                response.statusCode = "error";
            }
            return response;

        }

        /// <summary>
        /// 更改查询
        /// </summary>
        protected override EditResponse Edit(String recordJson, Int32 corpId)
        {
            EditResponse response = new EditResponse();
            // This parse is outside the try, so malformed JSON throws to the caller instead of
            // giving an error response.
            Dictionary<string, object> jObj = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                // A missing key makes the Dictionary indexer throw KeyNotFoundException, which the
                // catch below turns into an error response.
                int OrderID = Convert.ToInt32(jObj["OrderID"]);
                int UnitID = Convert.ToInt32(jObj["UnitID"]);
                double OrderIn = Convert.ToDouble(jObj["OrderIn"]);
                double OrderOut = Convert.ToDouble(jObj["OrderOut"]);
                DateTime OrderDate = Convert.ToDateTime(jObj["OrderDate"]);
                String OrderAbout = Convert.ToString(jObj["OrderAbout"]);
                Int32 OrderChk = Convert.ToInt32(jObj["OrderChk"]);
                // The lines are read from the "OrderDetail" key, while Add reads
                // "OrderDetailJson".
                String OrderDetailJson = Convert.ToString(jObj["OrderDetail"]);
                Boolean haveOverFlowingData = false;
                // Only OrderAbout is length-checked here, and it is checked before any database
                // call, so a rejected request changes nothing.
                if (OrderAbout.Length > 200)
                {
                    haveOverFlowingData = true;
                }
                if (haveOverFlowingData)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }
                FileHelper.WriteFile("进入更新状态  ");

                //首先查询旧数据的金额
                String sqlCmd = String.Format("select OrderIn,OrderOut from [PuOrder] where OrderID={0} and CorpID={1}", OrderID, corpId);
                DataRow drOld = DbHelper.ExecuteDataRow(Global.ConnStr, sqlCmd);
                double amountInOld = Convert.ToDouble(drOld["OrderIn"].ToString());
                double amountOutOld = Convert.ToDouble(drOld["OrderOut"].ToString());

                DateTime datemod;
                datemod = System.DateTime.Now;

                // UnitID is not among the parameters, so the order keeps its unit; the incoming
                // UnitID is used only for the totals change.
                SqlParameter[] spistions ={
			    new SqlParameter("@OrderID",OrderID),
			    new SqlParameter("@OrderDate",OrderDate.Date),
			    new SqlParameter("@OrderAbout",OrderAbout),
			    new SqlParameter("@OrderOut",OrderOut),
			    new SqlParameter("@OrderIn",OrderIn),
			    new SqlParameter("@OrderChk",OrderChk),
			    new SqlParameter("@iDateMod",datemod),
			    new SqlParameter("@CorpID",corpId)                               				   
                };
                sqlCmd = "update [PuOrder]  set OrderOut=@OrderOut,OrderIn=@OrderIn,OrderDate=@OrderDate, ";
                sqlCmd += " OrderAbout=@OrderAbout,OrderChk=@OrderChk,iDateMod=@iDateMod where  OrderID=@OrderID and CorpID=@CorpID ";
                Int32 affectedRow = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlCmd, spistions);
                // Totals and lines are touched only when the header update matched a row of this
                // company.
                if (affectedRow >= 1)
                {
                    //================更改客户应收金额================
                    PuState.statePuUnitOrder(UnitID, OrderIn - amountInOld, OrderOut - amountOutOld, corpId);
                    //============操作详情数据============
                    if (OrderDetailJson != "")
                    {
                        JArray childListObj = (JArray)JsonConvert.DeserializeObject(OrderDetailJson);
                        // i holds the element count and j is the index; each array element is one
                        // order line.
                        for (Int32 i = childListObj.Count, j = 0; j < i; j++)
                        {
                            Int32 ItemID = Convert.ToInt32(childListObj[j]["ItemID"].ToString());
                            Int32 DetailID = Convert.ToInt32(childListObj[j]["DetailID"].ToString());
                            double DetailPrice = Convert.ToDouble(childListObj[j]["DetailPrice"].ToString());
                            double AmountIn = Convert.ToDouble(childListObj[j]["AmountIn"].ToString());

                            // A DetailID of 0 marks a new line, which is inserted under this
                            // order; any other value is an existing line to update.
                            if (DetailID == 0)
                            {
                                DateTime iDateAdd = DateTime.Now;
                                // New lines start with zero out quantity and zero warehouse in and
                                // out quantities; later stock movements fill these.
                                Int32 WhsOutZero = 0;
                                SqlParameter[] spistionsAdd ={
												new SqlParameter("@UnitID",UnitID),
												new SqlParameter("@ItemID",ItemID),
												new SqlParameter("@OrderID",OrderID),
												new SqlParameter("@DetailPrice",DetailPrice),
												new SqlParameter("@AmountIn",AmountIn),
												new SqlParameter("@AmountOut",WhsOutZero),
                                                new SqlParameter("@WhsIn",WhsOutZero),
												new SqlParameter("@WhsOut",WhsOutZero),
												new SqlParameter("@iDateAdd",iDateAdd),
												new SqlParameter("@iDateMod",iDateAdd),
												new SqlParameter("@CorpID",corpId)                               				   
											};
                                sqlCmd = "insert into [PuOrderDetail] (UnitID,ItemID,OrderID,DetailPrice,AmountIn,AmountOut,WhsIn,WhsOut,iDateAdd,iDateMod,CorpID)";
                                sqlCmd += " values (@UnitID,@ItemID,@OrderID,@DetailPrice,@AmountIn,@AmountOut,@WhsIn,@WhsOut,@iDateAdd,@iDateMod,@CorpID)";
                                //执行查询
                                DbHelper.ExecuteNonQuery(Global.ConnStr, sqlCmd, spistionsAdd);
                            }
                            else
                            {
                                SqlParameter[] spistionUpdate ={
				                new SqlParameter("@ItemID",ItemID),
				                new SqlParameter("@DetailID",DetailID),
				                new SqlParameter("@DetailPrice",DetailPrice),
				                new SqlParameter("@AmountIn",AmountIn),
				                new SqlParameter("@iDateMod",DateTime.Now),
                                new SqlParameter("@CorpID",corpId)                               				   
			                    };
                                // Matches by DetailID and CorpID, not OrderID, and lines left out
                                // of the payload are neither changed nor deleted.
                                sqlCmd = "update [PuOrderDetail]  set ItemID=@ItemID,DetailPrice=@DetailPrice,AmountIn=@AmountIn,iDateMod=@iDateMod where  DetailID=@DetailID and CorpID=@CorpID ";
                                Int32 outRetInt = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlCmd, spistionUpdate);
                                FileHelper.WriteFile("更新订单详情完成=" + outRetInt);
                            }
                        }
                    }
                    response.message = "";
                    response.statusCode = "ok";
                }
                else
                {
                    response.message = "更新失败，没有找到对应数据";
                    response.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                // The header update, the totals change and each line statement run as separate
                // commands, so a failure partway keeps the steps already done.
                response.message = "更新异常 :  " + ex.ToString();
                response.statusCode = "error";
            }
            return response;
        }

        /// <summary>
        /// 新增方法
        /// </summary>
        protected override EditResponse Add(string recordJson, Int32 corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> jObj = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {

                int UnitID = Convert.ToInt32(jObj["UnitID"]);
                double OrderIn = Convert.ToDouble(jObj["OrderIn"]);
                double OrderOut = Convert.ToDouble(jObj["OrderOut"]);
                DateTime OrderDate = Convert.ToDateTime(jObj["OrderDate"]);
                String UserAdd = Convert.ToString(jObj["UserAdd"]);
                String OrderAbout = Convert.ToString(jObj["OrderAbout"]);
                String OrderDetailJson = Convert.ToString(jObj["OrderDetailJson"]);
                Boolean haveOverFlowingData = false;
                // UserAdd is limited to 10 characters and OrderAbout to 200; both are checked
                // before the order counter below is raised.
                if (UserAdd.Length > 10 || OrderAbout.Length > 200)
                {
                    haveOverFlowingData = true;
                }
                if (haveOverFlowingData)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }


                //取得订单编号
                SqlParameter[] splineID ={
			    new SqlParameter("@CorpID",corpId)			    		                               		   
		        };
                // Raises the company's AutoCG counter and, through OUTPUT deleted, returns its
                // value from before the increase in the same statement.
                string sqlCmd = "update [Corp] set AutoCG=AutoCG+1 output deleted.AutoCG where CorpId=@CorpId";
                Int32 OrderNumTemp = DbHelper.ExecuteScalar<Int32>(Global.ConnStr, sqlCmd, splineID);
                string ID;
                // The stored counter plus one gives the new number: a counter of 41 is returned as
                // 41 and becomes "42".
                ID = System.Convert.ToString(OrderNumTemp + 1);
                int intcount;
                intcount = ID.Length;
                // Left-pads with zeros to at least five digits, so "42" becomes "00042"; numbers
                // of five or more digits are left as they are.
                for (; intcount < 5; intcount++)
                {
                    ID = "0" + ID;
                }
                string nian;
                nian = System.DateTime.Now.ToString("yyyy");
                string OrderNums;
                // Gives "CG", the four-digit current year and the padded number, so CG then the
                // year then 00042; the counter is per company and not reset by year.
                OrderNums = "CG" + nian + ID;
                FileHelper.WriteFile("进入新增状态");
                DateTime dtNow = DateTime.Now;

                Int32 OrderChk = 0;
                // The order's starting state comes from the company's "PuCgChk" setting; a result
                // of 0 is treated as not found.
                OrderChk = SysParameterChk.getSysParameterChk("PuCgChk", corpId);
                if (OrderChk == 0)
                {
                    // By this point the AutoCG counter has already been raised, so this number is
                    // consumed without an order being stored.
                    response.message = "新增失败，没有找到对应状态数据";
                    response.statusCode = "error";
                    return response;
                }
                Int32 HrID = 0;
                SqlParameter[] spistions ={
			    new SqlParameter("@OrderDate",OrderDate.Date),
			    new SqlParameter("@OrderType",1),
			    new SqlParameter("@OrderNum",OrderNums),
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
                sqlCmd = "insert into [PuOrder] (OrderDate,OrderType,OrderNum,OrderChk,OrderAbout,UnitID,HrID,Locked,iDateAdd,iDateMod,UserAdd,CorpID,OrderIn,OrderOut,PayIn,PayOut,FeeIn,FeeOut,WhsIn,WhsOut,VatIn,VatOut)";
                // The payment, fee, warehouse and tax columns start at 0 for a new order.
                sqlCmd += " values (@OrderDate,@OrderType,@OrderNum,@OrderChk,@OrderAbout,@UnitID,@HrID,@Locked,@iDateAdd,@iDateMod,@UserAdd,@CorpID,@OrderIn,@OrderOut,0,0,0,0,0,0,0,0)";
                Int32 affectedRow = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlCmd, spistions);
                if (affectedRow >= 1)
                {
                    //================更改客户应收金额================
                    PuState.statePuUnitOrder(UnitID, OrderIn, OrderOut, corpId);
                    //============操作详情数据============
                    //执行查询
                    SqlParameter[] splineIDx ={
			    new SqlParameter("@CorpID",corpId),
			    new SqlParameter("@OrderNum",OrderNums)			    		                               		   
		            };
                    // The new OrderID is looked up through the order number just inserted, which
                    // the lines need as their foreign key.
                    sqlCmd = "select OrderID from [PuOrder] where CorpId=@CorpId and OrderNum=@OrderNum";
                    Int32 OrderIDTemp = DbHelper.ExecuteScalar<Int32>(Global.ConnStr, sqlCmd, splineIDx);
                    // The null check lets a payload whose deserialization yields null add the
                    // header with no lines.
                    JArray childListObj = (JArray)JsonConvert.DeserializeObject(OrderDetailJson);
                    for (Int32 j = childListObj == null ? 0 : childListObj.Count, i = 0; i < j; i++)
                    {
                        // Each line needs AmountIn, DetailPrice and ItemID; a missing property
                        // makes the indexer return null and ToString throw, giving an error
                        // response after the header has already been stored.
                        double AmountIn = Convert.ToDouble(childListObj[i]["AmountIn"].ToString());
                        double DetailPrice = Convert.ToDouble(childListObj[i]["DetailPrice"].ToString());
                        Int32 ItemID = Convert.ToInt32(childListObj[i]["ItemID"].ToString());

                        DateTime iDateAdd1 = System.DateTime.Now;

                        // Out quantity and warehouse in and out quantities start at zero, as in
                        // Edit.
                        float amountout = 0;
                        SqlParameter[] spistionsAdd ={
								new SqlParameter("@UnitID",UnitID),
								new SqlParameter("@OrderID",OrderIDTemp),
                                new SqlParameter("@ItemID",ItemID),
                                new SqlParameter("@DetailPrice",DetailPrice),
								new SqlParameter("@AmountIn",AmountIn),
								new SqlParameter("@AmountOut",amountout),
                                new SqlParameter("@WhsIn",amountout),
                                new SqlParameter("@WhsOut",amountout),
                                new SqlParameter("@iDateAdd",iDateAdd1),
                                new SqlParameter("@iDateMod",iDateAdd1),
                                new SqlParameter("@CorpID",corpId)                               				   
							};
                        sqlCmd = "insert into [PuOrderDetail] (UnitID,OrderID,ItemID,DetailPrice,AmountIn,AmountOut,WhsIn,WhsOut,iDateAdd,iDateMod,CorpID)";
                        sqlCmd += " values (@UnitID,@OrderID,@ItemID,@DetailPrice,@AmountIn,@AmountOut,@WhsIn,@WhsOut,@iDateAdd,@iDateMod,@CorpID)";
                        DbHelper.ExecuteNonQuery(Global.ConnStr, sqlCmd, spistionsAdd);
                    }
                    Dictionary<string, object> dicReturn = new Dictionary<string, object>();
                    dicReturn.Add("OrderNum", OrderNums);
                    dicReturn.Add("OrderID", OrderIDTemp);
                    // On success the message carries JSON with the generated OrderNum and OrderID
                    // instead of a text message.
                    response.message = JsonConvert.SerializeObject(dicReturn);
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
        /// 删除方法
        /// </summary>
        protected override EditResponse Delete(string recordJson, Int32 corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> jObj = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int OrderID = Convert.ToInt32(jObj["OrderID"]);
                int UnitID = Convert.ToInt32(jObj["UnitID"]);
                String OrderNum = Convert.ToString(jObj["OrderNum"]);
                Boolean haveOverFlowingData = false;
                // OrderNum is checked against a 30-character limit before it is used as the link
                // key below.
                if (OrderNum.Length > 30)
                {
                    haveOverFlowingData = true;
                }
                if (haveOverFlowingData)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }
                //如果存在支出记录单，则不允许删除
                SqlParameter[] sqlCmdChk ={
				new SqlParameter("@OrderNum",OrderNum),
                new SqlParameter("@CorpID",corpId)                
				};
                // Any [WhWhs] row whose LinkNum equals this order number blocks the delete, so
                // warehouse records always point at an existing order.
                string sqlCmd = "select count(0) from [WhWhs] where LinkNum=@OrderNum and CorpID=@CorpID ";
                if (DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlCmd, sqlCmdChk) != 0)
                {
                    response.message = "该订单存在相关记录，请先删除和该订单相关的收支记录、以及出入库等记录。";
                    response.statusCode = "error";
                    return response;
                }
                //首先查询旧数据的金额
                sqlCmd = String.Format("select OrderIn,OrderOut from [PuOrder] where OrderID={0} and CorpID={1}", OrderID, corpId);
                DataRow drOld = DbHelper.ExecuteDataRow(Global.ConnStr, sqlCmd);
                double amountInOld = Convert.ToDouble(drOld["OrderIn"].ToString());
                double amountOutOld = Convert.ToDouble(drOld["OrderOut"].ToString());

                // Lines are removed before the header, scoped to this company, as separate
                // commands.
                sqlCmd = String.Format("delete from [PuOrderDetail] where OrderID={0} and CorpID={1}", OrderID,corpId);
                DbHelper.ExecuteNonQuery(Global.ConnStr, sqlCmd);

                SqlParameter[] sqlParams ={
			    new SqlParameter("@OrderID",OrderID),
			    new SqlParameter("@CorpID",corpId)                               				   
                };
                sqlCmd = "delete  from [PuOrder]   where OrderID=@OrderID and CorpID=@CorpID ";
                Int32 affectedRow = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlCmd, sqlParams);
                if (affectedRow >= 1)
                {
                    // Negated old amounts reverse what Add and Edit added: a stored OrderIn of 150
                    // passes -150.
                    PuState.statePuUnitOrder(UnitID, -amountInOld, -amountOutOld, corpId);
                    response.message = "已执行删除操作。";
                    response.statusCode = "ok";
                }
                else
                {
                    response.message = "删除操作错误。";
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
        /// 审核操作
        /// </summary>
        public EditResponse EditChk(String requestXml)
        {
            EditResponse response = new EditResponse();
            //反序列化xml   
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            
            String recordJson = request.data;
            int corpId = request.corpId;
            return EditChk(recordJson, corpId);
        }

        /// <summary>
        /// 更改查询
        /// </summary>
        private EditResponse EditChk(String recordJson, Int32 corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> jObj = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int OrderID = Convert.ToInt32(jObj["OrderID"]);
                // The new state is taken from the request as given; its value is not checked
                // against the company's settings.
                int OrderChk = Convert.ToInt32(jObj["OrderChk"]);
                SqlParameter[] spistions ={
			    new SqlParameter("@OrderID",OrderID),
			    new SqlParameter("@OrderChk",OrderChk),
			    new SqlParameter("@CorpID",corpId),
			    new SqlParameter("@iDateMod",DateTime.Now)                               				   
                };
                string sqlCmd = "update [PuOrder] set OrderChk=@OrderChk,iDateMod=@iDateMod where OrderID=@OrderID and CorpID=@CorpID";
                Int32 affectedRow = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlCmd, spistions);
                // A zero count means no order with that ID belongs to this company, which gives
                // the "update failed" error.
                if (affectedRow >= 1)
                {
                    response.message = "";
                    response.statusCode = "ok";
                    return response;

                }
                response.message = "状态更新失败";
                response.statusCode = "error";
                return response;
            }
            catch (Exception ex)
            {
                response.message = ex.ToString();
                response.statusCode = "error";
                return response;
            }

        }



        /// <summary>
        /// 采购订单详情,分页查找
        /// </summary>
        /// <param name="requestString"></param>
        /// <returns></returns>
        public QueryResponse CgOrderDetail(String requestString)
        {
            //反序列化xml
            QueryRequest request = Serializer<QueryRequest>.DeserializeFromXml(requestString);
            Int32 corpId = request.corpId;
            Dictionary<string, Object> whereDic = ParshHelper.JObjectToDictionaty(request.strWhere);
            Dictionary<string, Object> orderDic = ParshHelper.JObjectToDictionaty(request.strOrder);

            return CgOrderDetail(corpId, whereDic, orderDic);
        }

        /// <summary>
        /// 订单入库分页
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public PageResponse WhsInPage(String requestXml)
        {
            //反序列化xml   
            PageRequest request = Serializer<PageRequest>.DeserializeFromXml(requestXml);

            int pageIndex = request.pageIndex;   //第几页
            int pageSize = request.pageSize;      //每页大小
            int corpId = request.corpId;          //公司凭证
            //组装搜索条件
            Dictionary<string, Object> whereDic = ParshHelper.JObjectToDictionaty(request.strWhere);
            Dictionary<string, Object> orderDic = ParshHelper.JObjectToDictionaty(request.strOrder);

            return WhsInPage(pageIndex, pageSize, corpId, whereDic, orderDic);
        }

        /// <summary>
        /// 订单入库分页
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="corpId"></param>
        /// <param name="whereDic"></param>
        /// <param name="orderDic"></param>
        /// <returns></returns>
        private PageResponse WhsInPage(Int32 pageIndex, Int32 pageSize, Int32 corpId, Dictionary<string, Object> whereDic, Dictionary<string, Object> orderDic)
        {
            PageResponse response = new PageResponse();
            // Same company override as Page; the caller's filter decides which order's lines are
            // returned, such as by OrderID.
            whereDic["CorpID="] = corpId;
            String whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            String orderText = ParshHelper.CreateOrderText(orderDic);
            if (orderText == String.Empty)
            {
                // Without a caller sort, lines are numbered newest DetailID first.
                orderText="order by  DetailID DESC";
            }
            String sqlCmd = String.Format("select count(0)  from [PuOrderDetail] {0}", whereText);
            Int32 recordCount = 0;
            FileHelper.WriteFile("SQL:" + sqlCmd);
            recordCount = DbHelper.ExecuteScalar<Int32>(Global.ConnStr, sqlCmd, whereParas);
            // With nothing found, the response reports zero rows and zero columns and skips the
            // page query.
            if (recordCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 0;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }
            // pageIndex 2 with pageSize 10 gives a start row of 11; pageIndex of 0 or below starts
            // at row 1.
            Int32 rowStart = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
            {
                rowStart = 1;
            }
            SqlParameter[] spistions ={
			new SqlParameter("@RowStart",rowStart),
            new SqlParameter("@RowEnd",recordCount)		                          		   
            };

            sqlCmd = String.Format("select ItemID,AmountIn,WhsOut,WhsIn,DetailID,DetailPrice  from (select row_number() over ({0}) as RowIndex,* from [PuOrderDetail] {1}   ) as t where t.RowIndex between @RowStart and @RowEnd", orderText, whereText);
            try
            {
                DataTable queryResult = DbHelper.ExecuteDataTable(Global.ConnStr, sqlCmd, spistions.Concat(whereParas).ToArray());
                response.data = JsonConvert.SerializeObject(queryResult, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = recordCount;
                // The column count comes from the returned table, six columns when the select list
                // is unchanged.
                response.columnCount = queryResult.Columns.Count;
            }
            catch (SqlException ex)
            {
                // Like Page, this rethrows only the message, so callers see a plain Exception
                // instead of a SqlException.
                throw new Exception(ex.Message);
            }

            return response;
        }

 

    }
}
