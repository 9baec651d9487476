/*
 * Records daily acceptance entries for a production process (good and bad quantities) together
 * with per-worker piece rows, and keeps the running totals in PdProcess and PdPlanBow in step with
 * them. Add, Edit and Delete each change the PdAccept and PdPiece tables, then pass a signed
 * quantity change to changedPdProcess, which applies the same amounts first to the process row and
 * then to the matching plan row. Every query filters on CorpID, so each company sees only its own
 * rows. Page and View return query results as JSON. OemFactory picks an Oem implementation from a
 * client-type string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Transactions;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using prileVex.Helper;

namespace prileVex.Pd
{
    // =====================================================================================
    //  Accept                                    接口实现
    // =====================================================================================
    abstract class Accept : BaseService
    {
        
        // =====================================================================================
        //  void changedPdProcess(string processNum, float processIn, float processBad, int corpId)
        // =====================================================================================
        public void changedPdProcess(string processNum, float processIn, float processBad, int corpId)
        {
            // Adds signed deltas to the totals rather than setting them. For example, processIn =
            // 20 and processBad = -2 raise ProcessIn and BowIn by 20 and lower ProcessBad and
            // BowBad by 2.
            SqlParameter[] parameters =
                   {
                        new SqlParameter("@ProcessNum",processNum),
                        new SqlParameter("@ProcessIn",processIn),
                        new SqlParameter("@ProcessBad",processBad),
                        new SqlParameter("@CorpID",corpId),
                        new SqlParameter("@iDateMod",DateTime.Now)
                   };

            // The += form means a negative argument subtracts; Edit relies on this to apply
            // differences and Delete to reverse a record.
            string cmdText = "update [PdProcess] set ProcessIn+=@ProcessIn,ProcessBad+=@ProcessBad,iDateMod=@iDateMod where ProcessNum=@ProcessNum and CorpID=@CorpID";
            DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, parameters);

            SqlParameter[] parameters2 =
               {
                    new SqlParameter("@ProcessNum",processNum),
                    new SqlParameter("@CorpID",corpId)
               };
            // Reads back the plan number and work ID of the same process row that was just
            // updated, so that the matching plan-level row can be found.
            cmdText = "select PlanNum,WorkID from [PdProcess] where CorpID=@CorpID and ProcessNum=@ProcessNum";
            DataRow row = DbHelper.ExecuteDataRow(Global.ConnStr, cmdText, parameters2);

            string planNum = Convert.ToString(row["PlanNum"].ToString());

            // If WorkID is NULL its string is empty and Convert.ToInt32 throws FormatException,
            // which the calling method's catch turns into an error response.
            int workID = Convert.ToInt32(row["WorkID"].ToString());

            SqlParameter[] parameters3 =
               {
                    new SqlParameter("@PlanNum",planNum),
                    new SqlParameter("@CorpID",corpId)
               };
            // PdPlanBow is keyed by PlanID and WorkID rather than by plan number, so the number is
            // translated to its ID first.
            cmdText = "select PlanID from [PdPlan] where CorpID=@CorpID and PlanNum=@PlanNum";
            int planID = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, parameters3);


            SqlParameter[] parameters4 =
               {
                    new SqlParameter("@WorkID",workID),
                    new SqlParameter("@PlanID",planID),
                    new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@BowIn",processIn),
                    new SqlParameter("@BowBad",processBad),
                     new SqlParameter("@iDateMod",DateTime.Now)
               };
            // Applies the same two deltas to the plan row for this work ID, so the plan totals
            // move by exactly the amount the process totals moved.
            cmdText = "update [PdPlanBow] set BowIn+=@BowIn,BowBad+=@BowBad,iDateMod=@iDateMod where PlanID=@PlanID and CorpID=@CorpID and WorkID=@WorkID";
            DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, parameters4);
        }

        // =====================================================================================
        //  PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)                                 //分页
        // =====================================================================================
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            // Returns one page of PdAccept rows for the company as JSON, plus the total number of
            // rows that match the filter.
            PageResponse response = new PageResponse();
            // This overwrites any CorpID= entry the caller supplied and changes the caller's
            // dictionary, so the company filter cannot be left out or replaced.
            whereDic["CorpID="] = corpId; //查询公司
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);                          //构建whereSQL
            string orderText = ParshHelper.CreateOrderText(orderDic);                          //构建orderSQL
            // row_number() over (...) below needs an order clause, so when the caller gives none
            // the newest AcceptID comes first.
            if (orderText == string.Empty )
            {
                orderText = "order by  AcceptID DESC";
            }

            int rowCount = 0;

           
            // The count uses the same where text and parameters as the page query, so rowCount
            // matches the set that is being paged.
            string cmdCount = string.Format("select count(0)  from [PdAccept] {0}", whereText);
            FileHelper.WriteFile("SQL:" + cmdCount);
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdCount, whereParas);
            if (rowCount <= 0)
            {
                response.rowCount = 0;
                // 11 is the number of columns selected in the page query, so an empty result
                // reports the same shape as a filled one.
                response.columnCount = 11;
                response.message = "";
                response.statusCode = "ok";
                return response;

            }
            // Pages start at 1. For pageIndex 3 and pageSize 20, rowStart = 20 * 2 + 1 = 41 and
            // rowEnd = 60.
            int rowStart = pageSize * (pageIndex - 1) + 1;
            // A pageIndex of 0 or less gives the first page rather than a negative window.
            if (pageIndex <= 0) rowStart = 1;
            int rowEnd = rowStart + pageSize - 1;

            SqlParameter[] parameters = 
            {
                new SqlParameter("@RowStart",rowStart),
                new SqlParameter("@RowEnd",rowEnd),
                
                
            };
            // The inner query numbers the filtered rows in sort order, and the outer query keeps
            // the inclusive BETWEEN window. A window past the last row returns an empty table
            // while rowCount still shows the total.
            string cmdText = string.Format(
                "select AcceptID,AcceptDate,ItemID,ProcessNum,WorkID,AcceptIn,AcceptBad,UserAdd,iDateMod,PlanNum,AcceptAbout from (select row_number() over ({0}) as row_num,* from [PdAccept] {1}  ) t where row_num  between @RowStart and  @RowEnd",
                orderText, whereText);
            try
            {
                // The paging and filter parameters are sent together, so no filter parameter may
                // also be named @RowStart or @RowEnd.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, parameters.Concat(whereParas).ToArray());
                response.data = Newtonsoft.Json.JsonConvert.SerializeObject(dt, new DataTableConverter());		//序列化Json
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = rowCount;
                response.columnCount = dt.Columns.Count;

            }
            catch (SqlException ex)
            {
                // Only the message is kept. The caller receives a plain Exception without the
                // SqlException type or its error number.
                throw new Exception(ex.Message);
            }
            return response;
        }

        // =====================================================================================
        //  EditResponse Add(string recordJson, int corpId)                                    //新增
        // =====================================================================================
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            // Parsing happens before the try block, so malformed JSON throws to the caller instead
            // of becoming an error response.
            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);    //转换类型
            try
            {
                FileHelper.WriteFile("新增开始");


                // A missing key makes the dictionary indexer throw KeyNotFoundException. A value
                // that cannot be converted throws FormatException. Both are caught below and
                // returned as an error response.
                int processId = Convert.ToInt32(recordDic["ProcessID"]);
                string ProcessNum = Convert.ToString(recordDic["ProcessNum"]);
                DateTime AcceptDate = Convert.ToDateTime(recordDic["AcceptDate"]);                       //解析Post过来的数据
                float AcceptIn = Convert.ToSingle(recordDic["AcceptIn"]);                       //解析Post过来的数据
                float AcceptBad = Convert.ToSingle(recordDic["AcceptBad"]);                       //解析Post过来的数据
                string AcceptAbout = Convert.ToString(recordDic["AcceptAbout"]);
                string UserAdd = Convert.ToString(recordDic["UserAdd"]);                            //解析Post过来的数据
                string PdPieceJson = Convert.ToString(recordDic["PdPieceJson"]);
                bool overLength = false;

                // UserAdd may have at most 10 characters and AcceptAbout at most 200. Longer input
                // is rejected before any database access.
                if (UserAdd.Length > 10 || AcceptAbout.Length > 200)
                {
                    overLength = true;          //是否超过录入长度  如果超过  不允许
                }

                if (overLength)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }



                SqlParameter[] parameters =                                                                       //新增的checkSQL语句和参数
                                {
                                     new SqlParameter("@CorpID",corpId),
                                     new SqlParameter("@ProcessNum",ProcessNum),
                                     new SqlParameter("@AcceptDate",AcceptDate.Date)
                                 };
                // Allows one acceptance record per process number per calendar day per company.
                // Passing AcceptDate.Date drops the time, so entries at 09:00 and 17:30 on the
                // same day count as duplicates.
                string cmdText = "select AcceptID  from [PdAccept] where ProcessNum=@ProcessNum and AcceptDate=@AcceptDate and CorpID=@CorpID ";   //构建查询语句

                // A null scalar means no matching row exists, so the insert can go ahead. Any
                // existing row leads to the duplicate error.
                if (DbHelper.ExecuteScalar(Global.ConnStr, cmdText, parameters) == null)
                {//工序是序号下报工时  XH+序号  下云工序  YG+年份   对于非工序下报   ItemID  toolsID  PackerID
                    FileHelper.WriteFile("进入新增状态 ProcessID=" + processId);
                    SqlParameter[] pm2 =
                    {
                         new SqlParameter("@CorpID",corpId),
                         new SqlParameter("@ProcessID",processId)
                     };
                    // ItemID, PlanNum and WorkID come from the process row found by the posted
                    // ProcessID, not from the posted data. ProcessNum, however, is taken from the
                    // post.
                    cmdText = "select PlanNum ,ItemID,WorkID from [PdProcess] where CorpID=@CorpID and ProcessID=@ProcessID";
                    DataRow row1 = DbHelper.ExecuteDataRow(Global.ConnStr, cmdText, pm2);

                    string PlanNum1 = row1["PlanNum"].ToString();
                    int ItemID1 = Convert.ToInt32(row1["ItemID"].ToString());
                    int WorkID1 = Convert.ToInt32(row1["WorkID"].ToString());

                    // One timestamp is shared by iDateAdd and iDateMod of the header row and of
                    // every piece row, so rows from one save carry identical times.
                    DateTime dateTime = System.DateTime.Now;
                    SqlParameter[] parameters2 =
                    {
                        new SqlParameter("@AcceptDate", AcceptDate.Date),
                        new SqlParameter("@AcceptIn",AcceptIn),
                        new SqlParameter("@AcceptBad",AcceptBad),
                        new SqlParameter("@AcceptAbout",AcceptAbout),
                        new SqlParameter("@ItemID",ItemID1),
                        new SqlParameter("@PlanNum",PlanNum1),
                        new SqlParameter("@ProcessNum",ProcessNum),
                        new SqlParameter("@WorkID",WorkID1),
                        new SqlParameter("@iDateAdd",dateTime),
                        new SqlParameter("@iDateMod",dateTime),
                        new SqlParameter("@UserAdd",UserAdd),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Commands run inside the scope enlist in one ambient transaction. If anything
                    // throws before Complete, disposing the scope rolls back the header, the
                    // pieces and the total changes together, because changedPdProcess also runs
                    // inside it.
                    using (TransactionScope scope = new TransactionScope())
                    {
                     cmdText = "insert into [PdAccept] (AcceptDate,AcceptIn,AcceptBad,AcceptAbout,ItemID,PlanNum,ProcessNum,WorkID,iDateAdd,iDateMod,UserAdd,CorpID)";
                    cmdText += " values(@AcceptDate,@AcceptIn,@AcceptBad,@AcceptAbout,@ItemID,@PlanNum,@ProcessNum,@WorkID,@iDateAdd,@iDateMod,@UserAdd,@CorpID)";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, parameters2);

                    JArray PdPieceList;                                                           //解析明细的JSON格式
                    // PdPieceJson must be a JSON array. Any other JSON value fails the cast, which
                    // is caught below and the insert is rolled back.
                    PdPieceList = (JArray)Newtonsoft.Json.JsonConvert.DeserializeObject(PdPieceJson);
                    int pdPlanCount = PdPieceList.Count;
                    for (int i = 0; i < pdPlanCount; i++)
                    {
                        // Every element needs all six keys. A missing key yields null, and calling
                        // ToString on it throws, which aborts the whole save.
                        int HrID = Convert.ToInt32(PdPieceList[i]["HrID"].ToString());
                        string PieceAbout = Convert.ToString(PdPieceList[i]["PieceAbout"].ToString());
                        float PiecePriceIn = Convert.ToSingle(PdPieceList[i]["PiecePriceIn"].ToString());
                        float PieceIn = Convert.ToSingle(PdPieceList[i]["PieceIn"].ToString());
                        float PiecePriceBad = Convert.ToSingle(PdPieceList[i]["PiecePriceBad"].ToString());
                        float PieceBad = Convert.ToSingle(PdPieceList[i]["PieceBad"].ToString());
                        // Elements with an HrID of 0 or less are skipped. The header totals still
                        // come from the posted AcceptIn and AcceptBad, not from a sum of the
                        // pieces.
                        if (HrID > 0)
                        {
                            SqlParameter[] pm3 =
                            {
                                new SqlParameter("@PieceDate", AcceptDate.Date),
                                new SqlParameter("@PieceIn",PieceIn),
                                new SqlParameter("@PieceBad",PieceBad),
                                new SqlParameter("@PiecePriceIn",PiecePriceIn),
                                new SqlParameter("@PiecePriceBad",PiecePriceBad),
                                new SqlParameter("@PieceAbout",PieceAbout),
                                new SqlParameter("@ItemID",ItemID1),
                                new SqlParameter("@PlanNum",PlanNum1),
                                new SqlParameter("@ProcessNum",ProcessNum),
                                new SqlParameter("@WorkID",WorkID1),
                                new SqlParameter("@HrID",HrID),
                                new SqlParameter("@iDateAdd",dateTime),
                                new SqlParameter("@iDateMod",dateTime),
                                new SqlParameter("@UserAdd",UserAdd),
                                new SqlParameter("@CorpID",corpId)
                            };
                            cmdText = "insert into [PdPiece] (PieceDate,PieceIn,PieceBad,PiecePriceIn,PiecePriceBad,PieceAbout,ItemID,PlanNum,ProcessNum,WorkID,HrID,iDateAdd,iDateMod,UserAdd,CorpID)";
                            cmdText += " values (@PieceDate,@PieceIn,@PieceBad,@PiecePriceIn,@PiecePriceBad,@PieceAbout,@ItemID,@PlanNum,@ProcessNum,@WorkID,@HrID,@iDateAdd,@iDateMod,@UserAdd,@CorpID)";
                            DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, pm3);
                        }
                    }
                    // A new record adds its full posted quantities to the process and plan totals.
                    changedPdProcess(ProcessNum, AcceptIn, AcceptBad, corpId);
                    scope.Complete();
                    }
                    // The success status is set only after the scope has been completed and
                    // disposed without an exception.
                    response.message = "";
                    response.statusCode = "ok";
                }
                else
                {
                    response.message = "新增失败，重复添加数据";
                    response.statusCode = "error";
                }

            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, is returned in the message.
                response.message = "新增异常 :  " + ex.ToString();
                response.statusCode = "error";
            }
            return response;
        }

        // =====================================================================================
        //  EditResponse Edit(string recordJson, int corpId)
        // =====================================================================================
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            // As in Add, parsing is outside the try block, so malformed JSON reaches the caller as
            // an exception.
            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);    //转换类型
            try
            {
                FileHelper.WriteFile("编辑开始");

                int AcceptID = Convert.ToInt32(recordDic["AcceptID"]);
                string ProcessNum = Convert.ToString(recordDic["ProcessNum"]);
                string PlanNum = Convert.ToString(recordDic["PlanNum"]);
                DateTime AcceptDate = Convert.ToDateTime(recordDic["AcceptDate"]);             
                float AcceptIn = Convert.ToSingle(recordDic["AcceptIn"]);                     
                float AcceptBad = Convert.ToSingle(recordDic["AcceptBad"]);                     
                string AcceptAbout = Convert.ToString(recordDic["AcceptAbout"]);
                string PdPieceJson = Convert.ToString(recordDic["PdPieceJson"]);
                int ItemID = Convert.ToInt32(recordDic["ItemID"]);
                int WorkID = Convert.ToInt32(recordDic["WorkID"]);                     //解析Post过来的数据
                string UserAdd = Convert.ToString(recordDic["UserAdd"]);               //解析Post过来的数据
                bool overLength = false;

                 // Only AcceptAbout is length-checked here. UserAdd is written only to newly
                 // inserted piece rows.
                 if ( AcceptAbout.Length > 200)
                {
                    overLength = true;          //是否超过录入长度  如果超过  不允许
                }

                if (overLength)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }


                SqlParameter[] pmC =
                 {
                     new SqlParameter("@AcceptID",AcceptID),
                     new SqlParameter("@CorpID",corpId)
                 };
                // The stored quantities are read before they are overwritten, so that only the
                // difference is applied to the totals further down.
                string cmdText = "select  AcceptIn,AcceptBad from [PdAccept] where AcceptID=@AcceptID and CorpID=@CorpID";
                DataRow row = DbHelper.ExecuteDataRow(Global.ConnStr, cmdText, pmC);


                float AcceptBad1 = Convert.ToSingle(row["AcceptBad"].ToString());
                float AcceptIn1 = Convert.ToSingle(row["AcceptIn"].ToString());



                DateTime dateTime = System.DateTime.Now;

                // The update changes the quantities, AcceptAbout and iDateMod only. The posted
                // AcceptDate, PlanNum, ItemID and WorkID are used only to build the piece rows.
                SqlParameter[] parameters =                                                                       //编辑的checkSQL语句和参数
                   {
                     new SqlParameter("@AcceptID",AcceptID),
                     new SqlParameter("@AcceptIn",AcceptIn),
                     new SqlParameter("@AcceptBad",AcceptBad),
                     new SqlParameter("@AcceptAbout",AcceptAbout),
                     new SqlParameter("@iDateMod",dateTime),
                     new SqlParameter("@CorpID",corpId)

                   };
                cmdText = "update [PdAccept] set AcceptIn=@AcceptIn,AcceptBad=@AcceptBad,AcceptAbout=@AcceptAbout,iDateMod=@iDateMod where AcceptID=@AcceptID and CorpID=@CorpID";

                using (TransactionScope scope = new TransactionScope())
                {
                // If no row matched the ID and company, Complete is never called. The scope is
                // disposed without committing and an error is returned.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, parameters) >= 1)
                {
                    JArray PdPiecelist;                                                           //解析明细的JSON格式
                    PdPiecelist = (JArray)Newtonsoft.Json.JsonConvert.DeserializeObject(PdPieceJson);
                    int pdPlanCount = PdPiecelist.Count;
                    for (int i = 0; i < pdPlanCount; i++)
                    {
                        
                        // Every element must carry PieceID. A value of 0 marks a piece to insert,
                        // and any other value marks an existing piece to update.
                        int HrID = Convert.ToInt32(PdPiecelist[i]["HrID"].ToString());
                        int PieceID = Convert.ToInt32(PdPiecelist[i]["PieceID"].ToString());
                        string PieceAbout = Convert.ToString(PdPiecelist[i]["PieceAbout"].ToString());
                        
                        float PiecePriceIn = Convert.ToSingle(PdPiecelist[i]["PiecePriceIn"].ToString());
                        float PieceIn = Convert.ToSingle(PdPiecelist[i]["PieceIn"].ToString());
                        float PiecePriceBad = Convert.ToSingle(PdPiecelist[i]["PiecePriceBad"].ToString());
                        float PieceBad = Convert.ToSingle(PdPiecelist[i]["PieceBad"].ToString());
                        Console.WriteLine("详细" + i);

                        if (PieceID == 0)
                        {
                            SqlParameter[] pm3 =
                        {
                            new SqlParameter("@PieceDate", AcceptDate.Date),
                            new SqlParameter("@PieceIn",PieceIn),
                            new SqlParameter("@PieceBad",PieceBad),
                            new SqlParameter("@PiecePriceIn",PiecePriceIn),
                            new SqlParameter("@PiecePriceBad",PiecePriceBad),
                             new SqlParameter("@PieceAbout",PieceAbout),
                            new SqlParameter("@ItemID",ItemID),
                            new SqlParameter("@PlanNum",PlanNum),
                            new SqlParameter("@ProcessNum",ProcessNum),
                            new SqlParameter("@WorkID",WorkID),
                            new SqlParameter("@HrID",HrID),
                            new SqlParameter("@iDateAdd",dateTime),
                            new SqlParameter("@iDateMod",dateTime),
                            new SqlParameter("@UserAdd",UserAdd),
                            new SqlParameter("@CorpID",corpId)
                        };
                            Console.WriteLine("新增");
                            cmdText = "insert into [PdPiece] (PieceDate,PieceIn,PieceBad,PiecePriceIn,PiecePriceBad,PieceAbout,ItemID,PlanNum,ProcessNum,WorkID,HrID,iDateAdd,iDateMod,UserAdd,CorpID)";
                            cmdText += " values (@PieceDate,@PieceIn,@PieceBad,@PiecePriceIn,@PiecePriceBad,@PieceAbout,@ItemID,@PlanNum,@ProcessNum,@WorkID,@HrID,@iDateAdd,@iDateMod,@UserAdd,@CorpID)";
                            DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, pm3);
                        }
                        else
                        {
                            SqlParameter[] parameters2 =                                                                       //编辑的checkSQL语句和参数
                            {
                                new SqlParameter("@PieceDate", AcceptDate.Date),
                                new SqlParameter("@ProcessNum", ProcessNum),
                                new SqlParameter("@HrID",HrID),
                                new SqlParameter("@PieceIn",PieceIn),
                                new SqlParameter("@PieceBad",PieceBad),
                                new SqlParameter("@PiecePriceIn",PiecePriceIn),
                                new SqlParameter("@PiecePriceBad",PiecePriceBad),
                                new SqlParameter("@PieceAbout",PieceAbout),
                                new SqlParameter("@iDateMod",dateTime),
                                new SqlParameter("@CorpID",corpId)

                            };
                            // The existing piece is matched by date, process number, worker and
                            // company; PieceID itself is not part of the where clause, so every
                            // row for that worker on that day and process gets the new values.
                            cmdText = "update [PdPiece] set PieceIn=@PieceIn,PieceBad=@PieceBad,PiecePriceIn=@PiecePriceIn,PiecePriceBad=@PiecePriceBad,PieceAbout=@PieceAbout,iDateMod=@iDateMod where PieceDate=@PieceDate and ProcessNum=@ProcessNum and HrID=@HrID and CorpID=@CorpID";

                            DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, parameters2);
                        }
                    }
                    // Passes the change, not the new value. For example, a stored AcceptIn of 100
                    // edited to 120 with AcceptBad unchanged adds +20 and 0 to the totals.
                    changedPdProcess(ProcessNum, AcceptIn - AcceptIn1, AcceptBad - AcceptBad1, corpId);
                    scope.Complete();
                    response.message = "";
                    response.statusCode = "ok";
                }
                else
                {
                    response.message = "编辑失败，数据错误";
                    response.statusCode = "error";
                }
                }

            }
            catch (Exception ex)
            {
                response.message = "编辑异常 :  " + ex.ToString();
                response.statusCode = "error";
            }
            return response;
        }

        // =====================================================================================
        //  ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        // =====================================================================================
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            // Returns every PdAccept row that matches the filter, without paging, as JSON.
            ViewResponse response = new ViewResponse();
            try
            {

                // As in Page, the company filter overwrites any caller-supplied CorpID= entry and
                // changes the caller's dictionary.
                whereDic["CorpID="] = corpId; //查询公司
                string wheresql = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string cmdText = string.Format(
                    "select  AcceptDate,ItemID,WorkID,PlanNum,ProcessNum,AcceptIn,AcceptBad,UserAdd,iDateMod ,AcceptAbout,AcceptID from [PdAccept] {0} ",
                    wheresql);
                FileHelper.WriteFile("进入VIEW状态 cmdText=" + wheresql);
                // An invalid filter or a database error is caught below and returned as an error
                // with empty data.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, whereParas);

                response.data = Newtonsoft.Json.JsonConvert.SerializeObject(dt, new DataTableConverter());		//序列化Json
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

        // =====================================================================================
        //  EditResponse Delete(string recordJson, int corpId)          //删除
        // =====================================================================================
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                // Only the ID is taken from the post. The quantities to reverse are read from the
                // stored row, so the client cannot change them.
                int AcceptID = Convert.ToInt32(recordDic["AcceptID"]);

                SqlParameter[] parameters2 =
                                {
                                     new SqlParameter("@CorpID",corpId),
                                     new SqlParameter("@AcceptID",AcceptID)
                                 };
                // ProcessNum and AcceptDate are needed to find the piece rows, because Add stores
                // pieces by process number and date, not by accept ID.
                string cmdText = "select ProcessNum,AcceptDate,AcceptIn,AcceptBad from [PdAccept] where CorpID=@CorpID and AcceptID=@AcceptID";

                DataRow row = DbHelper.ExecuteDataRow(Global.ConnStr, cmdText, parameters2);

                string ProcessNum = Convert.ToString(row["ProcessNum"].ToString());
                DateTime AcceptDate = Convert.ToDateTime(row["AcceptDate"].ToString());
                float AcceptIn = Convert.ToSingle(row["AcceptIn"].ToString());
                float AcceptBad = Convert.ToSingle(row["AcceptBad"].ToString());
                SqlParameter[] parameters0 =
                                {
                                     new SqlParameter("@ProcessNum",ProcessNum),
                                     new SqlParameter("@PieceDate",AcceptDate.Date),
                                     new SqlParameter("@CorpID",corpId)
                                 };
                // Removes all pieces the company has for that process on that day. This matches
                // the one-record-per-day rule enforced in Add.
                cmdText = "delete  from [PdPiece]   where ProcessNum=@ProcessNum and PieceDate=@PieceDate and CorpID=@CorpID ";
                int reg = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, parameters0);
                // The number of deleted piece rows is only logged. Zero pieces does not stop the
                // header from being deleted.
                FileHelper.WriteFile("reg=" + reg);

                SqlParameter[] deleteParameters =
                                {
                                     new SqlParameter("@AcceptID",AcceptID),
                                     new SqlParameter("@CorpID",corpId)
                                 };

                cmdText = "delete  from [PdAccept]   where AcceptID=@AcceptID and CorpID=@CorpID ";

                // The totals are reversed only when the header row was actually deleted.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, deleteParameters) >= 1)
                {
                    // Negated quantities undo the record. For example, a stored AcceptIn of 50 and
                    // AcceptBad of 3 subtract 50 and 3 from the process and plan totals.
                    changedPdProcess(ProcessNum, -AcceptIn, -AcceptBad, corpId);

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

    }

    // =====================================================================================
    //  PhoneAccept                                    接口实现
    // =====================================================================================
    class PhoneAccept : Accept
    {

    }

    // =====================================================================================
    //  PcAccept                                    接口实现
    // =====================================================================================
    class PcAccept : Accept
    {

    }

    // =====================================================================================
    //  OemFactory                                    接口实现
    // =====================================================================================
    class OemFactory
    {
        public static Oem CreateInstance(string pdClient)
        {
            // Maps "PC" to PcOem and "Phone" to PhoneOem. The match is case-sensitive.
            Oem oem = null;
            switch (pdClient)
            {
                case "PC":
                    oem = new PcOem();
                    break;

                case "Phone":
                    oem = new PhoneOem();
                    break;
                // Any other value, including null, falls back to PcOem, so the method never
                // returns null.
                default:
                    oem = new PcOem();
                    break;
            }
            return oem;
        }
    }
}
