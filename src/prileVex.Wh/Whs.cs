/*
 * Records warehouse movements tied to production plans: a produce issue for one item, a material
 * issue and a material receipt for many lines. Each entry point parses a JSON record, rejects
 * over-long text fields and reads a per-company status parameter. Issues may also check stock.
 * Inside a TransactionScope each method takes the next number from a counter on [Corp] and inserts
 * a [WhWhs] header. It reads the new WhsID back by that number, then inserts [WhWhsDetail] rows
 * and adjusts [WhItem].StockNow and the plan's taken or returned quantities. Public overloads
 * unpack an XML EditRequest into its JSON data and corpId.
 */
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Transactions;
using System.Linq;

namespace prileVex.Wh
{
	internal abstract partial class Whs : BaseService
	{
		/// <summary>
		/// Issues one item (ItemID, AmountOut) against plan PlanID. Validation failures and
		/// exceptions become an error EditResponse rather than being thrown.
		/// </summary>
		protected EditResponse AddProduceCk(string recordJson, int corpId)
		{
			EditResponse response = new EditResponse();
			// The record is parsed before the try block, so an exception thrown by this parse
			// reaches the caller instead of becoming an error response.
			Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
			try
			{
				FileHelper.WriteFile("开始  ");
				// A key missing from the record makes the dictionary indexer throw inside the try,
				// which the catch turns into an error response.
				DateTime whsDate = Convert.ToDateTime(record["WhsDate"]);
				string linkNum = Convert.ToString(record["LinkNum"]);
				int hrId = Convert.ToInt32(record["HrID"]);
				int unitId = Convert.ToInt32(record["UnitID"]);
				int itemId = Convert.ToInt32(record["ItemID"]);
				int PlanId = Convert.ToInt32(record["PlanID"]);
				int driverId = Convert.ToInt32(record["DriverID"]);
				string userAdd = Convert.ToString(record["UserAdd"]);
				string driverNum = Convert.ToString(record["DriverNum"]);
				float amountOut = Convert.ToSingle(record["AmountOut"]);
				string whsAbout = Convert.ToString(record["WhsAbout"]);
				FileHelper.WriteFile("获得数据结束........ ");
				bool isError = false;
				// The limits are 30 characters for LinkNum, 200 for WhsAbout and 10 for UserAdd.
				// Any breach returns before anything is written.
				if (linkNum.Length > 30 || whsAbout.Length > 200 || userAdd.Length > 10)
				{
					isError = true;
				}
				if (isError)
				{
					response.message = "字符超过限制！";
					response.statusCode = "error";
					return response;
				}
				// The returned status is later stored as WhsChk on the header. Zero is treated as
				// "no parameter found" and stops the call. Only a value above 2 leads on to the
				// negative-stock check.
				int check = SysParameterChk.getSysParameterChk("WhWhsProduceCkChk", corpId);
				if (check == 0)
				{
					response.message = "新增失败，没有找到对应状态数据";
					response.statusCode = "error";
					return response;
				}
				if (check > 2)
				{
					// A negative-stock flag of 0 also stops the call. Only a flag of exactly 2
					// makes the code compare stock before issuing.
					int negFlag = SysParameterChk.getSysParameterChk("IsNegativeStock", corpId);
					if (negFlag == 0)
					{
						response.message = "新增失败，没有找到允许负库存状态数据";
						response.statusCode = "error";
						return response;
					}
					// The stock comparison is skipped when the amount is zero. For example,
					// StockNow 5 and AmountOut 8 is rejected, while StockNow 8 and AmountOut 8
					// passes.
					if (2 == negFlag && amountOut != 0)
					{
						string checkSql = string.Format("select StockNow,ItemName from [WhItem] where CorpId={0} and ItemID={1}", corpId, itemId);
						// The SQL text is built by string formatting, but both values are ints, so
						// only digits reach the query.
						DataRow row = DbHelper.ExecuteDataRow(Global.ConnStr, checkSql);
						float stockNow = Convert.ToSingle(row["StockNow"].ToString());
						string itemName = Convert.ToString(row["ItemName"].ToString());
						if (stockNow < amountOut)
						{
							response.message = "新增失败，" + itemName + "库存不足，根据公司要求，不能负库存出库！";
							response.statusCode = "error";
							return response;
						}
					}
				}
				// Complete is called only at the end of the happy path. An exception inside the
				// block disposes the scope without it, rolling back the work enlisted in the
				// transaction.
				using (TransactionScope scope = new TransactionScope()) {
				//获取单号
				SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@CorpID", corpId) };
				// The OUTPUT clause returns the counter value from before the increment, so adding
				// 1 gives the value now stored.
				string stringSql = "update [Corp] set AutoCK=AutoCK+1 output deleted.AutoCK where CorpId=@CorpId";
				int autoRK = DbHelper.ExecuteScalar<int>(Global.ConnStr, stringSql, parameters);
				string whsNum = Convert.ToString(autoRK + 1);
				whsNum = "000000" + whsNum;
				// The number is left-padded to six digits and cut to the last six. For example, a
				// stored counter of 42 gives "000042", and 1234567 would give "234567".
				whsNum = whsNum.Substring(whsNum.Length - 6, 6);
				// The year comes from the server clock, not from WhsDate, so a record dated in
				// another year still carries the current year in its number.
				string nowyear = DateTime.Now.ToString("yyyy");
				whsNum = "CK" + nowyear + whsNum;
				//插入主表WhWhs--生产出库
				FileHelper.WriteFile("进入新增状态");
				// Zero fills DepotID and UnitAddrID on the header. cashIn is 0 and is reused below
				// for CashIn, CashOut, Price and the unused AmountIn or AmountOut side.
				int depotID = 0;
				float cashIn = 0f;
				var currentTime = DateTime.Now;
				parameters = new SqlParameter[]{
					new SqlParameter("@WhsDate", whsDate.Date),
					new SqlParameter("@WhsNum", whsNum),
					new SqlParameter("@WhsChk", check),
					new SqlParameter("@WhsType", WhsType.PRODUCE_CK),
					new SqlParameter("@WhsAbout", whsAbout),
					new SqlParameter("@CashIn", cashIn),
					new SqlParameter("@CashOut", cashIn),
					new SqlParameter("@DepotID", depotID),
					new SqlParameter("@DriverID", driverId),
					new SqlParameter("@DriverNum", driverNum),
					new SqlParameter("@UnitID", unitId),
					new SqlParameter("@UnitAddrID", depotID),
					new SqlParameter("@HrID", hrId),
					new SqlParameter("@Locked", true),
					new SqlParameter("@LinkNum", linkNum),
					new SqlParameter("@iDateMod", currentTime),
					new SqlParameter("@iDateAdd", currentTime),
					new SqlParameter("@UserAdd", userAdd),
					new SqlParameter("@CorpID", corpId)
				};
				stringSql = "insert into [WhWhs] (WhsDate,WhsNum,WhsChk,WhsType,WhsAbout,CashIn,CashOut,DepotID,DriverID,DriverNum,UnitID,UnitAddrID,HrID,Locked,LinkNum,iDateAdd,iDateMod,UserAdd,CorpID) ";
				stringSql += " values(@WhsDate,@WhsNum,@WhsChk,@WhsType,@WhsAbout,@CashIn,@CashOut,@DepotID,@DriverID,@DriverNum,@UnitID,@UnitAddrID,@HrID,@Locked,@LinkNum,@iDateAdd,@iDateMod,@UserAdd,@CorpID) ";
				// count is the number of rows inserted. The detail and stock work below runs only
				// if the header row was written.
				int count = DbHelper.ExecuteNonQuery(Global.ConnStr, stringSql, parameters);
				FileHelper.WriteFile("新增完成=" + count);
				if (count >= 1)
				{
					//获取新增的出库ID
					stringSql = string.Format("Select WhsID From [WhWhs] where WhsNum={0} and CorpID={1}", "'" + whsNum + "'", corpId);
					int whsId = DbHelper.ExecuteScalar<int>(Global.ConnStr, stringSql);
					//新增子表WhWhsDetail				
					parameters = new SqlParameter[]{
						new SqlParameter("@WhsID", whsId),
						new SqlParameter("@ItemID", itemId),
						new SqlParameter("@AmountIn", cashIn),
						new SqlParameter("@AmountOut", amountOut),
						new SqlParameter("@Price", cashIn),
						new SqlParameter("@CashIn", cashIn),
						new SqlParameter("@CashOut", cashIn),
						new SqlParameter("@iDateAdd", currentTime),
						new SqlParameter("@iDateMod", currentTime),
						new SqlParameter("@CorpID", corpId)
					};
					stringSql = "insert into [WhWhsDetail] (WhsID,ItemID,AmountIn,AmountOut,Price,CashIn,CashOut,iDateAdd,iDateMod,CorpID) ";
					stringSql += " values(@WhsID,@ItemID,@AmountIn,@AmountOut,@Price,@CashIn,@CashOut,@iDateAdd,@iDateMod,@CorpID) ";
					// The detail row gets the issued quantity in AmountOut and zero in every money
					// column.
					DbHelper.ExecuteNonQuery(Global.ConnStr, stringSql, parameters);
					//更新产品库存
					SqlParameter[] itemparameters = new SqlParameter[]{
					new SqlParameter("@ItemID", itemId),
					new SqlParameter("@StockNow", amountOut),
					new SqlParameter("@iDateMod", DateTime.Now),
					new SqlParameter("@CorpID", corpId)
				   };
					FileHelper.WriteFile("更新产品库存");
					// Stock is reduced by the issued amount. When the stock check above was not
					// applied, the result can go below zero.
					stringSql = "update [WhItem] set StockNow=StockNow-@StockNow,iDateMod=@iDateMod where ItemID=@ItemID and CorpID=@CorpID ";
					DbHelper.ExecuteNonQuery(Global.ConnStr, stringSql, itemparameters);

					//更改计划已领数量					
					SqlParameter[] planBomparameters = new SqlParameter[]{
					new SqlParameter("@PlanID", PlanId),
					new SqlParameter("@PlanOut", amountOut),
					new SqlParameter("@iDateMod", DateTime.Now),
					new SqlParameter("@CorpID", corpId)
				   };
					// PlanOut on the production plan grows by the same amount, so the plan tracks
					// how much has been taken for it.
					stringSql = "update [PdPlan] set PlanOut=PlanOut+@PlanOut,iDateMod=@iDateMod where PlanID=@PlanID and CorpID=@CorpID ";
					DbHelper.ExecuteNonQuery(Global.ConnStr, stringSql, planBomparameters);
					response.message = "";
					response.statusCode = "ok";
				}
				else
				{
					// When the insert affected no rows, the scope is still completed below, so the
					// counter increment from this call stays committed.
					response.message = "新增失败，没有找到对应数据";
					response.statusCode = "error";
				}
				scope.Complete();
				}
			}
			catch (Exception ex)
			{
				// The full exception text, including the stack trace, is returned to the caller in
				// the message.
				response.message = "新增异常 :  " + ex.ToString();
				response.statusCode = "error";
			}
			return response;
		}

		/// <summary>
		/// Entry point taking an XML-serialized EditRequest. Its data field carries the JSON record
		/// and corpId selects the company. Both are handed to the protected overload.
		/// </summary>
		public EditResponse AddMaterialCk(string requestXml)
		{
			var response = new EditResponse();
			var request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
			string recordJson = request.data;
			int corpId = request.corpId;
			return AddMaterialCk(recordJson, corpId);
		}

		/// <summary>
		/// Issues several materials in one header. BomMessage holds a JSON array whose elements
		/// carry AmountOut, ItemID and PlanBomID. Lines with zero AmountOut are skipped.
		/// </summary>
		protected EditResponse AddMaterialCk(string recordJson, int corpId)
		{
			EditResponse response = new EditResponse();
			var record = ParshHelper.JObjectToDictionaty(recordJson);
			try
			{
				FileHelper.WriteFile("开始  ");
				DateTime whsDate = Convert.ToDateTime(record["WhsDate"]);
				string linkNum = Convert.ToString(record["LinkNum"]);
				int hrId = Convert.ToInt32(record["HrID"]);
				int unitId = Convert.ToInt32(record["UnitID"]);
				int driverId = Convert.ToInt32(record["DriverID"]);
				string driverNum = Convert.ToString(record["DriverNum"]);
				string userAdd = Convert.ToString(record["UserAdd"]);
				string bomMessage = Convert.ToString(record["BomMessage"]);
				string whsAbout = Convert.ToString(record["WhsAbout"]);
				FileHelper.WriteFile("获得数据结束........ ");
				bool isError = false;
				// Same limits as the produce issue, with DriverNum also capped at 30 characters.
				if (linkNum.Length > 30 || driverNum.Length > 30 || whsAbout.Length > 200 || userAdd.Length > 10)
				{
					isError = true;
				}
				if (isError)
				{
					response.message = "字符超过限制！";
					response.statusCode = "error";
					return response;
				}
				// The status comes from the material-issue parameter. It follows the same rules as
				// the produce issue: zero aborts, and above 2 leads to the stock check.
				int check222 = SysParameterChk.getSysParameterChk("WhWhsMaterialCkChk", corpId);
				if (check222 == 0)
				{
					response.message = "新增失败，没有找到对应状态数据!";
					response.statusCode = "error";
					return response;
				}
				if (check222 > 2)
				{
					int negFlag222 = SysParameterChk.getSysParameterChk("IsNegativeStock", corpId);
					if (negFlag222 == 0)
					{
						response.message = "新增失败，没有找到允许负库存状态数据!";
						response.statusCode = "error";
						return response;
					}
					// With flag 2, every nonzero line is checked against current stock before any
					// write. The first line that would go negative ends the call with that item's
					// name in the message.
					if (2 == negFlag222)
					{
						// A BomMessage that is not a JSON array fails this cast, and the exception
						// is caught below as an error response.
						var array = (JArray)JsonConvert.DeserializeObject(bomMessage);
						for (int j = 0; j < array.Count; j++)
						{
							float amount = Convert.ToSingle(array[j]["AmountOut"].ToString());
							if (amount != 0)
							{
								int itemId = Convert.ToInt32(array[j]["ItemID"].ToString());
								string checkSql = string.Format("select StockNow,ItemName from [WhItem] where CorpId={0} and ItemID={1}", corpId, itemId);
								DataRow row = DbHelper.ExecuteDataRow(Global.ConnStr, checkSql);
								float stockNow = Convert.ToSingle(row["StockNow"].ToString());
								string itemName = Convert.ToString(row["ItemName"].ToString());
								if (stockNow < amount)
								{
									response.message = "新增失败，" + itemName + "库存不足，根据公司要求，不能负库存出库！";
									response.statusCode = "error";
									return response;
								}
							}
						}
					}
				}

				// The numbering, header insert and per-line updates share this scope, so a failure
				// on any line undoes the lines before it that were enlisted in the scope.
				using (TransactionScope scope = new TransactionScope()) {
				//获取单号
				SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@CorpID", corpId) };
				// Material issues draw from the same AutoCK counter as produce issues, so both
				// kinds share one "CK" number sequence per company.
				string stringSql = "update [Corp] set AutoCK=AutoCK+1 output deleted.AutoCK where CorpId=@CorpId";
				int autoRK = DbHelper.ExecuteScalar<int>(Global.ConnStr, stringSql, parameters);
				string whsNum = Convert.ToString(autoRK + 1);
				whsNum = "000000" + whsNum;
				whsNum = whsNum.Substring(whsNum.Length - 6, 6);
				string nowyear = DateTime.Now.ToString("yyyy");
				whsNum = "CK" + nowyear + whsNum;
				//插入主表WhWhs--材料出库
				FileHelper.WriteFile("进入新增状态");
				int depotID = 0;
				float cashIn = 0f;
				var currentTime = DateTime.Now;
				parameters = new SqlParameter[]{
					new SqlParameter("@DriverNum", driverNum),
					new SqlParameter("@WhsDate", whsDate.Date),
					new SqlParameter("@WhsNum", whsNum),
					new SqlParameter("@WhsChk", check222),
					new SqlParameter("@WhsType", WhsType.MATERIAL_CK),
					new SqlParameter("@WhsAbout", whsAbout),
					new SqlParameter("@CashIn", cashIn),
					new SqlParameter("@CashOut", cashIn),
					new SqlParameter("@DepotID", depotID),
					new SqlParameter("@DriverID", driverId),
					new SqlParameter("@UnitID", unitId),
					new SqlParameter("@UnitAddrID", depotID),
					new SqlParameter("@HrID", hrId),
					new SqlParameter("@Locked", true),
					new SqlParameter("@LinkNum", linkNum),
					new SqlParameter("@iDateMod", currentTime),
					new SqlParameter("@iDateAdd", currentTime),
					new SqlParameter("@UserAdd", userAdd),
					new SqlParameter("@CorpID", corpId)
				};
				stringSql = "insert into [WhWhs] (DriverNum,WhsDate,WhsNum,WhsChk,WhsType,WhsAbout,CashIn,CashOut,DepotID,DriverID,UnitID,UnitAddrID,HrID,Locked,LinkNum,iDateAdd,iDateMod,UserAdd,CorpID) ";
				stringSql += " values(@DriverNum,@WhsDate,@WhsNum,@WhsChk,@WhsType,@WhsAbout,@CashIn,@CashOut,@DepotID,@DriverID,@UnitID,@UnitAddrID,@HrID,@Locked,@LinkNum,@iDateAdd,@iDateMod,@UserAdd,@CorpID) ";
				int count = DbHelper.ExecuteNonQuery(Global.ConnStr, stringSql, parameters);
				FileHelper.WriteFile("新增完成=" + count);
				if (count >= 1)
				{
					//获取新增的出库ID
					stringSql = string.Format("Select WhsID From [WhWhs] where WhsNum={0} and CorpID={1}", "'" + whsNum + "'", corpId);
					int whsId = DbHelper.ExecuteScalar<int>(Global.ConnStr, stringSql);
					//添加出库Bom信息					
					FileHelper.WriteFile("新增BOM =" + bomMessage);
					// The BOM array is parsed a second time here because the parse above only
					// happens on the stock-check path.
					var array = (JArray)JsonConvert.DeserializeObject(bomMessage);
					int n = array.Count;
					for (int j = 0; j < n; j++)
					{
						float amount = Convert.ToSingle(array[j]["AmountOut"].ToString());
						// A zero line writes no detail row and leaves stock and plan untouched.
						if (amount != 0)//=0的时候不做自动出库
						{
							int planBomID = Convert.ToInt32(array[j]["PlanBomID"].ToString());
							int itemId = Convert.ToInt32(array[j]["ItemID"].ToString());
							FileHelper.WriteFile("当前出库为=" + amount);
							parameters = new SqlParameter[]{
							new SqlParameter("@WhsID", whsId),
							new SqlParameter("@ItemID", itemId),
							new SqlParameter("@AmountIn", cashIn),
							new SqlParameter("@AmountOut", amount),
							new SqlParameter("@Price", cashIn),
							new SqlParameter("@CashIn", cashIn),
							new SqlParameter("@CashOut", cashIn),
							new SqlParameter("@iDateAdd", currentTime),
							new SqlParameter("@iDateMod", currentTime),
							new SqlParameter("@CorpID", corpId)
							};
							stringSql = "insert into [WhWhsDetail] (WhsID,ItemID,AmountIn,AmountOut,Price,CashIn,CashOut,iDateAdd,iDateMod,CorpID) ";
							stringSql += " values(@WhsID,@ItemID,@AmountIn,@AmountOut,@Price,@CashIn,@CashOut,@iDateAdd,@iDateMod,@CorpID) ";
							DbHelper.ExecuteNonQuery(Global.ConnStr, stringSql, parameters);
							//更新产品库存
							SqlParameter[] itemparameters = new SqlParameter[]{
							new SqlParameter("@ItemID", itemId),
							new SqlParameter("@StockNow", amount),
							new SqlParameter("@iDateMod", DateTime.Now),
							new SqlParameter("@CorpID", corpId)
						};
							FileHelper.WriteFile("更新产品库存");
							// Each nonzero line subtracts its own amount from that item's stock.
							// Two lines for the same item therefore subtract twice.
							stringSql = "update [WhItem] set StockNow=StockNow-@StockNow,iDateMod=@iDateMod where ItemID=@ItemID and CorpID=@CorpID ";
							DbHelper.ExecuteNonQuery(Global.ConnStr, stringSql, itemparameters);
							//更新计划材料明细已领数量
							SqlParameter[] planBomparameters = new SqlParameter[]{
							new SqlParameter("@DetailID", planBomID),
							new SqlParameter("@BomOut", amount),
							new SqlParameter("@iDateMod", DateTime.Now),
							new SqlParameter("@CorpID", corpId)
						   };
							// PlanBomID from the JSON addresses the row by DetailID in
							// [PdPlanBom]. BomOut accumulates the quantity taken for that plan
							// material.
							stringSql = "update [PdPlanBom] set BomOut=BomOut+@BomOut,iDateMod=@iDateMod where DetailID=@DetailID and CorpID=@CorpID ";
							DbHelper.ExecuteNonQuery(Global.ConnStr, stringSql, planBomparameters);
							// The status becomes ok only after at least one nonzero line is
							// written. If every line is zero, the response keeps EditResponse's
							// initial values, while the header is still committed.
							response.message = "";
							response.statusCode = "ok";
						}
					}
				}

				scope.Complete();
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
		/// Entry point for material receipts. It unpacks the XML request the same way as the issue
		/// entry point and forwards the JSON data and corpId.
		/// </summary>
		public EditResponse AddMaterialRk(string requestXml)
		{
			var response = new EditResponse();
			var request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
			string recordJson = request.data;
			int corpId = request.corpId;
			return AddMaterialRk(recordJson, corpId);
		}

		/// <summary>
		/// Receives materials back against plan BOM lines. Each line's AmountIn is added to stock
		/// and recorded as BomIn. Receipts have no stock check, since they only raise StockNow.
		/// </summary>
		protected EditResponse AddMaterialRk(string recordJson, int corpId)
		{
			EditResponse response = new EditResponse();
			var record = ParshHelper.JObjectToDictionaty(recordJson);
			try
			{
				DateTime whsDate = Convert.ToDateTime(record["WhsDate"]);
				string linkNum = Convert.ToString(record["LinkNum"]);
				int hrId = Convert.ToInt32(record["HrID"]);
				int unitId = Convert.ToInt32(record["UnitID"]);
				int driverId = Convert.ToInt32(record["DriverID"]);
				string driverNum = Convert.ToString(record["DriverNum"]);
				string userAdd = Convert.ToString(record["UserAdd"]);
				string bomMessage = Convert.ToString(record["BomMessage"]);
				string whsAbout = Convert.ToString(record["WhsAbout"]);

				bool isError = false;
				if (linkNum.Length > 30 || driverNum.Length > 30 || whsAbout.Length > 200 || userAdd.Length > 10)
				{
					isError = true;
				}
				if (isError)
				{
					response.message = "字符超过限制！";
					response.statusCode = "error";
					return response;
				}

				// Unlike the issue methods, the status parameter is read inside this scope, after
				// the counter has been incremented.
				using (TransactionScope scope = new TransactionScope()) {
				//获取单号
				SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@CorpID", corpId) };
				// Receipts use a separate AutoRK counter and the "RK" prefix. Padding works the
				// same way: a stored counter of 7 gives "RK", the current year and "000007".
				string stringSql = "update [Corp] set AutoRK=AutoRK+1 output deleted.AutoRK where CorpId=@CorpId";
				int autoRK = DbHelper.ExecuteScalar<int>(Global.ConnStr, stringSql, parameters);
				string whsNum = Convert.ToString(autoRK + 1);
				whsNum = "000000" + whsNum;
				whsNum = whsNum.Substring(whsNum.Length - 6, 6);
				string nowyear = DateTime.Now.ToString("yyyy");
				whsNum = "RK" + nowyear + whsNum;
				//插入主表WhWhs--材料入库
				FileHelper.WriteFile("进入新增状态");
				int depotID = 0;
				float cashIn = 0f;
				var currentTime = DateTime.Now;
				// Returning here leaves the scope without Complete, so the AutoRK increment just
				// made is rolled back along with anything else enlisted.
				int check = SysParameterChk.getSysParameterChk("WhWhsMaterialRkChk", corpId);
				if (check == 0)
				{
					response.message = "新增失败，没有找到对应状态数据";
					response.statusCode = "error";
					return response;
				}
				parameters = new SqlParameter[]{
					new SqlParameter("@DriverNum", driverNum),
					new SqlParameter("@WhsDate", whsDate.Date),
					new SqlParameter("@WhsNum", whsNum),
					new SqlParameter("@WhsChk", check),
					new SqlParameter("@WhsType", WhsType.MATERIAL_RK),
					new SqlParameter("@WhsAbout", whsAbout),
					new SqlParameter("@CashIn", cashIn),
					new SqlParameter("@CashOut", cashIn),
					new SqlParameter("@DepotID", depotID),
					new SqlParameter("@DriverID", driverId),
					new SqlParameter("@UnitID", unitId),
					new SqlParameter("@UnitAddrID", depotID),
					new SqlParameter("@HrID", hrId),
					new SqlParameter("@Locked", true),
					new SqlParameter("@LinkNum", linkNum),
					new SqlParameter("@iDateMod", currentTime),
					new SqlParameter("@iDateAdd", currentTime),
					new SqlParameter("@UserAdd", userAdd),
					new SqlParameter("@CorpID", corpId)
				};
				stringSql = "insert into [WhWhs] (DriverNum,WhsDate,WhsNum,WhsChk,WhsType,WhsAbout,CashIn,CashOut,DepotID,DriverID,UnitID,UnitAddrID,HrID,Locked,LinkNum,iDateAdd,iDateMod,UserAdd,CorpID) ";
				stringSql += " values(@DriverNum,@WhsDate,@WhsNum,@WhsChk,@WhsType,@WhsAbout,@CashIn,@CashOut,@DepotID,@DriverID,@UnitID,@UnitAddrID,@HrID,@Locked,@LinkNum,@iDateAdd,@iDateMod,@UserAdd,@CorpID) ";
				int count = DbHelper.ExecuteNonQuery(Global.ConnStr, stringSql, parameters);
				FileHelper.WriteFile("新增完成=" + count);
				if (count >= 1)
				{
					//获取新增的入库ID
					stringSql = string.Format("Select WhsID From [WhWhs] where WhsNum={0} and CorpID={1}", "'" + whsNum + "'", corpId);
					int whsId = DbHelper.ExecuteScalar<int>(Global.ConnStr, stringSql);
					//添加入库Bom信息					
					FileHelper.WriteFile("新增BOM =" + bomMessage);
					var array = (JArray)JsonConvert.DeserializeObject(bomMessage);
					int n = array.Count;
					for (int j = 0; j < n; j++)
					{
						// Receipt lines are read from AmountIn, not AmountOut. A zero amount skips
						// the line.
						float amount = Convert.ToSingle(array[j]["AmountIn"].ToString());
						if (amount != 0)
						{
							int planBomID = Convert.ToInt32(array[j]["PlanBomID"].ToString());
							int itemId = Convert.ToInt32(array[j]["ItemID"].ToString());
							FileHelper.WriteFile("当前入库为=" + amount);
							parameters = new SqlParameter[]{
							new SqlParameter("@WhsID", whsId),
							new SqlParameter("@ItemID", itemId),
							new SqlParameter("@AmountIn", amount),
							new SqlParameter("@AmountOut", cashIn),
							new SqlParameter("@Price", cashIn),
							new SqlParameter("@CashIn", cashIn),
							new SqlParameter("@CashOut", cashIn),
							new SqlParameter("@iDateAdd", currentTime),
							new SqlParameter("@iDateMod", currentTime),
							new SqlParameter("@CorpID", corpId)
							};
							stringSql = "insert into [WhWhsDetail] (WhsID,ItemID,AmountIn,AmountOut,Price,CashIn,CashOut,iDateAdd,iDateMod,CorpID) ";
							stringSql += " values(@WhsID,@ItemID,@AmountIn,@AmountOut,@Price,@CashIn,@CashOut,@iDateAdd,@iDateMod,@CorpID) ";
							DbHelper.ExecuteNonQuery(Global.ConnStr, stringSql, parameters);
							//更新产品库存
							SqlParameter[] itemparameters = new SqlParameter[]{
							new SqlParameter("@ItemID", itemId),
							new SqlParameter("@StockNow", amount),
							new SqlParameter("@iDateMod", DateTime.Now),
							new SqlParameter("@CorpID", corpId)
						};
							FileHelper.WriteFile("更新产品库存");
							// Stock is raised here, the reverse of the issue methods' subtraction.
							stringSql = "update [WhItem] set StockNow=StockNow+@StockNow,iDateMod=@iDateMod where ItemID=@ItemID and CorpID=@CorpID ";
							DbHelper.ExecuteNonQuery(Global.ConnStr, stringSql, itemparameters);
							//更新计划材料明细入库数量
							SqlParameter[] planBomparameters = new SqlParameter[]{
							new SqlParameter("@DetailID", planBomID),
							new SqlParameter("@BomIn", amount),
							new SqlParameter("@iDateMod", DateTime.Now),
							new SqlParameter("@CorpID", corpId)
						   };
							// BomIn on the plan material row accumulates received quantities,
							// separately from the BomOut totals kept by material issues.
							stringSql = "update [PdPlanBom] set BomIn=BomIn+@BomIn,iDateMod=@iDateMod where DetailID=@DetailID and CorpID=@CorpID ";
							DbHelper.ExecuteNonQuery(Global.ConnStr, stringSql, planBomparameters);

							// As with issues, ok is set only when at least one nonzero line was
							// written.
							response.message = "";
							response.statusCode = "ok";
						}
					}
				}

				scope.Complete();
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
		/// Entry point for sales issues. It unpacks the XML request and forwards its JSON data and
		/// corpId to the AddSellCk overload taking those two values.
		/// </summary>
		public EditResponse AddSellCk(string requestXml)
		{
			var response = new EditResponse();
			var request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
			string recordJson = request.data;
			int corpId = request.corpId;
			return AddSellCk(recordJson, corpId);
		}
	}
}
