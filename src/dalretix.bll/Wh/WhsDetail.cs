/*
 * Provides paged listing, single-row view, insert, update and delete for WhWhsDetail rows, the
 * line items of a warehouse document, by overriding BaseService. Every statement is limited to the
 * caller's CorpID. Queries do this through a "CorpID=" key added to the where dictionary, which
 * ParshHelper turns into SQL text and parameters; edits pass an explicit @CorpID. Query results
 * are DataTables serialized to JSON into data. Edits report "ok" or "error" in statusCode and put
 * exception text in message. CashIn and CashOut are derived on write as amount times price. Only
 * WhWhsDetail is read or written here, so no stock counts change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using prileVex.Helper;
using Newtonsoft.Json.Converters;   //因为用到了JsonConvert.SerializeObject
using Newtonsoft.Json;


/*-------------------------------------------------------------- 
 * 功能：进销存单据详细类
 *------------------------------------------------------------*/

namespace prileVex.Wh
{
         internal abstract class WhsDetail : BaseService
         {
             /*=========================基本精简实现===================================*/     
             /// <summary>
             /// 根据查询条件分页获取数据
             /// </summary>
             /// <param name="pageIndex">当前页：0表示忽略分页获取所有数据</param>
             /// <param name="pageSize">每页显示行数,默认15</param>
             /// <param name="corpId">公司ID</param>
             /// <param name="whereDic">查询条件</param>
             /// <param name="orderDic">排序字典,键为字段名,值[true表示升序,false表示降序]</param>
             /// <returns></returns>
             protected override PageResponse Page(int pageIndex,int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
             {
                 PageResponse res = new PageResponse();
                 // Writes into the caller's dictionary, so the key remains after return and
                 // replaces any "CorpID=" value the caller supplied.
                 whereDic["CorpID="] = corpId;
                 string condition = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                 string sort = ParshHelper.CreateOrderText(orderDic);
                 // row_number() needs an ordering, so an empty sort falls back to newest first by
                 // iDateAdd.
                 if (sort == string.Empty)
                 {
                     sort = "order by  iDateAdd DESC";
                 }

                 string SqlText = string.Format("select count(0)  from [WhWhsDetail] {0}", condition); 
                 int totalCount = 0;
                 //获取记录总数
                 FileHelper.WriteFile("SQL:" + SqlText);
                
                 // Counts with the same condition and parameters as the page query, so totalCount
                 // matches the rows being numbered.
                 totalCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, SqlText, whereParas);
                 // With no matches the method returns early, leaves data unset and runs no page
                 // query.
                 if(totalCount<=0)
                 {
                     res.rowCount = 0;
                     res.columnCount = 0;
                     res.message = "";
                     res.statusCode = "ok";
                     return res;
                 }
                 // Example: pageIndex 3 and pageSize 15 give rows 31 to 45. pageIndex 0 or less
                 // gives rows 1 to totalCount, which is every match. A rowEnd past the total just
                 // yields a shorter last page.
                 int rowStart = pageSize * (pageIndex - 1) + 1;
                 if (pageIndex <= 0) rowStart = 1;
                 int rowEnd = pageIndex <= 0 ? totalCount : rowStart + pageSize - 1;


                 SqlParameter[] parms = new SqlParameter[]{ 
                    new SqlParameter("@RowStart",rowStart),
                     new SqlParameter("@RowEnd",rowEnd)
                };


                // The sort text sits inside OVER(...), so it must be a full "order by ..." clause.
                // The condition sits inside the subquery, so only matching rows are numbered. The
                // constant 0 is an unnamed second column in the result.
                SqlText = string.Format("select  ItemID,0,AmountIn,AmountOut,Price,CashIn,CashOut,DetailID,WhsID from (select row_number() over ({0}) as row_num,* from [WhWhsDetail] {1}  ) t " , sort, condition);
                SqlText += "where row_num  between @RowStart and  @RowEnd";

                try
                {
                    // Paging and where parameters travel together, so where parameters must not
                    // use the names @RowStart or @RowEnd.
                    DataTable myDt = DbHelper.ExecuteDataTable(Global.ConnStr, SqlText, parms.Concat(whereParas).ToArray());

                    res.data = JsonConvert.SerializeObject(myDt, new DataTableConverter());
                    res.message = "";
                    res.statusCode = "ok";
                    res.rowCount = totalCount;
                    // rowCount is the total number of matches, not the number of rows on this
                    // page.
                    res.columnCount = myDt.Columns.Count;
                }
                catch (SqlException sqlE)
                {
                    // Unlike the edit methods, a SQL error here is rethrown as a plain Exception
                    // carrying only its message.
                    throw new Exception(sqlE.Message);
                }
                return res;
             }

             /// <summary>
             /// ADD
             /// </summary>
             /// <param name="recordJson"></param>
             /// <param name="corpId"></param>
             /// <returns></returns>
             protected override EditResponse Add(string recordJson, int corpId)
             {
                 EditResponse res = new EditResponse();
                 var dict = ParshHelper.JObjectToDictionaty(recordJson);
                 try
                 {
                     FileHelper.WriteFile("新增开始");

                	// A missing key or a value that does not convert lands in the catch and
                	// returns "error".
                	int WhsID=Convert.ToInt32(dict["WhsID"]);
                	int ItemID=Convert.ToInt32(dict["ItemID"]);
                	decimal AmountIn=Convert.ToDecimal(dict["AmountIn"]);
                	decimal AmountOut=Convert.ToDecimal(dict["AmountOut"]);
                	decimal Price=Convert.ToDecimal(dict["Price"]);

                     DateTime iDateTime = DateTime.Now;
                        
                     SqlParameter[] parms = new SqlParameter[]{ 
                                            new SqlParameter("@WhsID",WhsID),
                                            new SqlParameter("@ItemID",ItemID),
                                            new SqlParameter("@AmountIn",AmountIn),
                                            new SqlParameter("@AmountOut",AmountOut),
                                            new SqlParameter("@Price",Price),
                                            new SqlParameter("@CashIn",AmountIn*Price),
                                            new SqlParameter("@CashOut",AmountOut*Price),
                                            new SqlParameter("@iDateAdd",iDateTime),
                                            new SqlParameter("@iDateMod",iDateTime),
                                            new SqlParameter("@CorpID",corpId)
                                         };

                     string SqlText = "insert into [WhWhsDetail] (WhsID,ItemID,AmountIn,AmountOut,Price,CashIn,CashOut,iDateAdd,iDateMod,CorpID)";
                     // select @@identity makes ExecuteScalar return the new row's identity. So
                     // count holds the new DetailID, not a row count, and any id of 1 or more
                     // counts as success.
                     SqlText +=" values (@WhsID,@ItemID,@AmountIn,@AmountOut,@Price,@CashIn,@CashOut,@iDateAdd,@iDateMod,@CorpID) select @@identity";

                     
                     int count = DbHelper.ExecuteScalar<int>(Global.ConnStr, SqlText, parms);

                     FileHelper.WriteFile("新增完成=" + count);
                     if (count >= 1)
                     {
                         res.message = "";
                         res.statusCode = "ok";
                     }
                     else 
                     {
                          res.message = "新增失败，没有找到对应数据";
                          res.statusCode = "error";
                     }
                 }
                 catch (Exception ex)
                 {
                     res.message = "新增异常 :  " + ex.ToString();
                     res.statusCode = "error"; ;
                 }
                 return res;
             }
             /// <summary>
             ///  Update
             /// </summary>
             /// <param name="recordJson"></param>
             /// <param name="corpId"></param>
             /// <returns></returns>
             protected override EditResponse Edit(string recordJson, int corpId)
             {

                 EditResponse res = new EditResponse();
                 var dict = ParshHelper.JObjectToDictionaty(recordJson);
                 try
                 {
                	// DetailID picks the row. WhsID is not read or updated, so a line stays with
                	// its document.
                	int DetailID=Convert.ToInt32(dict["DetailID"]);
                	int ItemID=Convert.ToInt32(dict["ItemID"]);
                	decimal AmountIn=Convert.ToDecimal(dict["AmountIn"]);
                	decimal AmountOut=Convert.ToDecimal(dict["AmountOut"]);
                	decimal Price=Convert.ToDecimal(dict["Price"]);

                     DateTime iDateTime = DateTime.Now;

                     SqlParameter[] parms = new SqlParameter[]{
                                            new SqlParameter("@DetailID",DetailID),
                                            new SqlParameter("@ItemID",ItemID),
                                            new SqlParameter("@AmountIn",AmountIn),
                                            new SqlParameter("@AmountOut",AmountOut),
                                            new SqlParameter("@Price",Price),
                                            new SqlParameter("@CashIn",AmountIn*Price),
                                            new SqlParameter("@CashOut",AmountOut*Price),
                                            new SqlParameter("@iDateMod",iDateTime),
                                            new SqlParameter("@CorpID",corpId)
                                                             };

                     // If no row matches both DetailID and CorpID, ExecuteNonQuery returns 0 and
                     // the else branch reports "not found".
                     string SqlText = "update [WhWhsDetail]  set ItemID=@ItemID,AmountIn=@AmountIn,AmountOut=@AmountOut,Price=@Price,CashIn=@CashIn,CashOut=@CashOut,iDateMod=@iDateMod where  DetailID=@DetailID and CorpID=@CorpID ";

                     int count = DbHelper.ExecuteNonQuery(Global.ConnStr, SqlText, parms);

                     FileHelper.WriteFile("更新完成=" + count);
                     if (count >= 1)
                     {
                         res.message = "";
                         res.statusCode = "ok";
                     }
                     else
                     {
                         res.message = "更新失败，没有找到对应数据";
                         res.statusCode = "error";
                     }
                 }
                 catch (Exception ex)
                 {
                     res.message = "更新异常 :  " + ex.ToString();
                     res.statusCode = "error"; ;
                 }
                 return res;
             }

             /// <summary>
             /// Delete
             /// </summary>
             /// <param name="recordJson"></param>
             /// <param name="corpId"></param>
             /// <returns></returns>
             protected override EditResponse Delete(string recordJson, int corpId)
             {
                 
                 EditResponse res = new EditResponse();
                 var dict = ParshHelper.JObjectToDictionaty(recordJson);
                 try
                 {
                     // Only DetailID is needed, and the CorpID match keeps one company from
                     // deleting another's line.
                     int tmpID = Convert.ToInt32(dict["DetailID"]);
                     SqlParameter[] parms = new SqlParameter[]{
                         new SqlParameter("@DetailID",tmpID),new SqlParameter("@CorpID",corpId)
                     };
                     string SqlText = "delete  from [WhWhsDetail]   where DetailID=@DetailID and CorpID=@CorpID ";
                     if (DbHelper.ExecuteNonQuery(Global.ConnStr, SqlText, parms) >= 0)
                     {
                         res.message = "已执行删除操作。";
                         res.statusCode = "ok";
                     }
                     else
                     {
                         res.message = "删除操作错误。";
                         res.statusCode = "error";
                     }
                 }
                 catch (Exception ex)
                 {
                     res.message = "更新异常 :  " + ex.ToString(); ;
                     res.statusCode = "error"; ;
                 }
                 return res;
             }

             /// <summary>
             ///View
             /// </summary>
             /// <param name="whereDic"></param>
             /// <param name="corpId"></param>
             /// <returns></returns>
             protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
             {

                 ViewResponse res = new ViewResponse();
                 try
                 {
                     // Also writes CorpID into the caller's dictionary and overrides any value
                     // already there.
                     whereDic["CorpID="] = corpId;
                     string condition = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                     // At most one row is returned, so callers should filter down to a single
                     // line, for example by DetailID.
                     string SqlText = string.Format("select top(1) * from [WhWhsDetail] {0} ",condition);
                     DataTable myDt = DbHelper.ExecuteDataTable(Global.ConnStr, SqlText, whereParas);
                        // With no match, the serialized empty table is still returned with
                        // statusCode "ok".
                        res.data = JsonConvert.SerializeObject(myDt, new DataTableConverter());
                        res.message = "";
                        res.statusCode = "ok";
                    
                 }
                 catch (Exception err)
                 {
                     res.message = err.ToString(); ;
                     res.data = "";
                     res.statusCode = "error"; ;
                 }
                 return res;
             }


         }
}
