/*
 * Implements the data operations for process orders stored in PdProcess. These cover a paged
 * listing, a single-record view, add, edit, a status-only edit, delete, and a compact paged
 * picker. Every query is scoped to the caller's corp id, and each listing runs a count query
 * before a row_number() page query. Records arrive as JSON strings, which ParshHelper turns into
 * dictionaries. Each write reports its outcome through statusCode ok or error plus a message. Page
 * filters on processType, and Add stamps processType and reads the initial status named by
 * chkName, so overriding these two properties retargets the same code.
 */
using prileVex.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;


using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace prileVex.Pd
{
    /// <summary>
    /// Abstract base for the PC and Phone process services. It overrides BaseService's Page, Edit,
    /// Add, View and Delete hooks.
    /// </summary>
    abstract class Process:BaseService
    {
        /// <summary>加工单 1，外发单（Oem）2</summary>
        protected virtual int processType { get { return 1; } }
        /// <summary>新增时的状态参数：PdProcessChk，外发单 PdOemChk</summary>
        protected virtual string chkName { get { return "PdProcessChk"; } }


        /// <summary>
        /// Lists one page of process orders for the corp. Rows are filtered by the client's
        /// conditions and by this class's processType unless the client supplied one.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();


            // Computes a 1-based window: pageIndex 2 with pageSize 25 gives rows 26 to 50, and
            // pageIndex 0 or below starts at row 1.
            int rowStart = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
            {
                rowStart = 1;
            }
            int rowEnd = rowStart + pageSize - 1;

            // The corp condition overwrites any client value under the same key.
            whereDic["CorpID="] = corpId;
            // A [ProcessType]= condition with processType is added only when the key ProcessType=
            // is absent, so a client filtering under ProcessType= keeps its own value.
            if (!whereDic.Keys.Contains("ProcessType="))
            {
                whereDic.Add("[ProcessType]=", processType);
            }
            string strWhere = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string strOrder = ParshHelper.CreateOrderText(orderDic);
            if (strOrder == string.Empty)
            {
                strOrder = "order by ProcessID DESC";
            }


            string countSql = string.Format("select count(0)  from [PdProcess] {0}", strWhere);
            int rowCount = 0;
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, countSql, whereParas);
            // The empty response reports 13 columns, the number the page query below selects, and
            // carries no data.
            if (rowCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 13;
                response.message = "";
                response.statusCode = "ok";

                return response;
            }

                    SqlParameter[] paras = new SqlParameter[2];
                    paras[0] = new SqlParameter("@RowStart", rowStart);
                    paras[1] = new SqlParameter("@RowEnd", rowEnd);
                    // Rows are numbered as RowIndex over the chosen order, which defaults to
                    // newest ProcessID first, and the inclusive BETWEEN keeps one page.
                    countSql = string.Format("select ProcessID,ProcessNum,PlanNum,ProcessChk,ItemID,DeptID,WorkID,ProcessIn,ProcessPriceIn,ProcessPriceBad,ProcessAmount,ProcessBad,iDateAdd from (select row_number() over ({0}) as RowIndex,* from [PdProcess] {1}   ) t where RowIndex  between @RowStart and  @RowEnd", strOrder, strWhere);
 
                    try
                    {

                        // The paging parameters are placed ahead of the filter parameters so every
                        // placeholder in the query text is bound.
                        DataTable dataTable = DbHelper.ExecuteDataTable(Global.ConnStr, countSql, paras.Concat(whereParas).ToArray());
                                        response.data = JsonConvert.SerializeObject(dataTable, new DataTableConverter());
                                        response.message = "";
                                        response.statusCode = "ok";
                                        response.rowCount = rowCount;
                                        response.columnCount = dataTable.Columns.Count;


                    }
                    catch (SqlException sqlError)
                    {
                        throw new Exception(sqlError.Message);

                    }

            return response;
        }

        /// <summary>
        /// Updates the price, bad-price, amount and status of one process order, identified by
        /// ProcessID within the corp, and stamps iDateMod with the current time. A missing key or
        /// unconvertible value is caught and returned as an error response that carries the
        /// exception text.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {

            EditResponse response = new EditResponse();
            Dictionary<string, object> dicRecord = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                float ProcessPriceIn = Convert.ToSingle(dicRecord["ProcessPriceIn"]);
                float ProcessPriceBad = Convert.ToSingle(dicRecord["ProcessPriceBad"]);
                int ProcessID = Convert.ToInt32(dicRecord["ProcessID"]);
                int   ProcessChk = Convert.ToInt32(dicRecord["ProcessChk"]);
                float ProcessAmount = Convert.ToSingle(dicRecord["ProcessAmount"]);
                DateTime iDateMod = System.DateTime.Now;

              
                SqlParameter[] countParas = new SqlParameter[7];
                countParas[0] = new SqlParameter("@CorpID", corpId);
                countParas[1] = new SqlParameter("@ProcessID", ProcessID);
                countParas[2] = new SqlParameter("@ProcessChk", ProcessChk);
                countParas[3] = new SqlParameter("@ProcessPriceIn", ProcessPriceIn);
                countParas[4] = new SqlParameter("@ProcessPriceBad", ProcessPriceBad);
                countParas[5] = new SqlParameter("@ProcessAmount", ProcessAmount);
                countParas[6] = new SqlParameter("@iDateMod", iDateMod);


                string countSql = "update [PdProcess] set  ProcessChk=@ProcessChk,ProcessPriceIn=@ProcessPriceIn,ProcessPriceBad=@ProcessPriceBad, ProcessAmount=@ProcessAmount,iDateMod=@iDateMod  where  ProcessID=@ProcessID and CorpID=@CorpID ";

                int row_count = 0;
                row_count = DbHelper.ExecuteNonQuery(Global.ConnStr, countSql, countParas);

                FileHelper.WriteFile("更新完成=" + row_count);
                // Zero affected rows means no order with that ProcessID exists for this corp, and
                // this is reported as an error rather than thrown.
                if (row_count >= 1)
                {
                    response.message = "";
                    response.statusCode = "ok";
                }
                else
                {
                    response.message = "更新失败，没有找到对应数据";
                    response.statusCode = "error";

                }
            }
            catch (Exception e)
            {
                response.message = "更新异常 :  " + e.ToString();
                response.statusCode = "error";

            }

            return response;
    
        
        }

        /// <summary>
        /// Creates a process order under an existing plan. Its number comes from a per-plan counter
        /// in PdPlan.PlanProcessNum, which is read, incremented and written back before the insert.
        /// The new row starts with ProcessIn and ProcessBad at zero and takes the status configured
        /// under chkName.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dicRecord = ParshHelper.JObjectToDictionaty(recordJson);
            // These fields are read before the try block, so a missing key or bad value here
            // reaches the caller as an exception rather than as an error response.
            float ProcessPriceIn = Convert.ToSingle(dicRecord["ProcessPriceIn"]);
            float ProcessPriceBad = Convert.ToSingle(dicRecord["ProcessPriceBad"]);
            float ProcessAmount = Convert.ToSingle(dicRecord["ProcessAmount"]);
            int WorkID = Convert.ToInt32(dicRecord["WorkID"]);
            int DeptID = Convert.ToInt32(dicRecord["DeptID"]);
            int ItemID = Convert.ToInt32(dicRecord["ItemID"]);
            string PlanNum = Convert.ToString(dicRecord["PlanNum"]);

            try
            {

                SqlParameter[] paras = new SqlParameter[2];
                paras[0] = new SqlParameter("@CorpID", corpId);
                paras[1] = new SqlParameter("@PlanNum", PlanNum);
                string countSql = "select  PlanProcessNum from PdPlan where PlanNum=@PlanNum and CorpID=@CorpID ";
                string res = DbHelper.ExecuteScalar(Global.ConnStr, countSql, paras).ToString();
                int intProcessNum;
                // An empty counter result starts numbering at 1; otherwise the stored value plus
                // one is used.
                if (res == "")
                {
                    intProcessNum = 1;
                }
                else
                {
                    intProcessNum = Convert.ToInt32(res) + 1;
                }


                SqlParameter[] paras2 = new SqlParameter[3];
                paras2[0] = new SqlParameter("@PlanNum", PlanNum);
                paras2[1] = new SqlParameter("@PlanProcessNum", intProcessNum);
                paras2[2] = new SqlParameter("@CorpID", corpId);

                // The incremented counter is saved before the order is inserted, so the next Add
                // for this plan reads the following number.
                countSql = "update [PdPlan] set PlanProcessNum=@PlanProcessNum where PlanNum=@PlanNum and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, countSql, paras2);

                string ProcessNum = intProcessNum.ToString();
                // Left-pads the counter with zeros to at least three digits: 7 becomes 007, 42
                // becomes 042, and 1234 stays 1234.
                for (int i = ProcessNum.Length; i < 3; i++)
                {
                    ProcessNum = "0" + ProcessNum;
                }
                // The order number is the plan number, a hyphen and the padded counter; for
                // example, plan P100 with counter 7 gives P100-007.
                ProcessNum = PlanNum + "-" + ProcessNum;


                // The initial status comes from the system parameter named by chkName for this
                // corp. A result of 0 is treated as no configured status, and the insert is
                // skipped with an error.
                int ProcessChk = SysParameterChk.getSysParameterChk(chkName, corpId);
                if (ProcessChk == 0)
                {
                    response.message = "新增失败，没有找到对应状态数据";
                    response.statusCode = "error";

                    return response;
                }

                int ProcessType = processType;
                FileHelper.WriteFile("进入新增状态");
                DateTime iDateAdd = System.DateTime.Now;
                DateTime iDateMod = iDateAdd;

                float ProcessIn =0;
                float ProcessBad =0;


                SqlParameter[] countParas = new SqlParameter[16];
                countParas[0] = new SqlParameter("@ProcessNum", ProcessNum);
                countParas[1] = new SqlParameter("@ProcessPriceIn", ProcessPriceIn);
                countParas[2] = new SqlParameter("@ProcessPriceBad", ProcessPriceBad);
                countParas[3] = new SqlParameter("@ProcessType", ProcessType);
                countParas[4] = new SqlParameter("@ProcessAmount", ProcessAmount);
                countParas[5] = new SqlParameter("@ProcessIn", ProcessIn);
                countParas[6] = new SqlParameter("@ProcessBad", ProcessBad);
                countParas[7] = new SqlParameter("@WorkID", WorkID);
                countParas[8] = new SqlParameter("@DeptID", DeptID);
                // UnitID is optional and defaults to 0 when the JSON lacks it.
                countParas[9] = new SqlParameter("@UnitID", Convert.ToInt32(dicRecord.ContainsKey("UnitID") ? dicRecord["UnitID"] : 0));
                countParas[10] = new SqlParameter("@ItemID", ItemID);

                countParas[11] = new SqlParameter("@PlanNum", PlanNum);
                countParas[12] = new SqlParameter("@ProcessChk", ProcessChk);
                countParas[13] = new SqlParameter("@iDateAdd", iDateAdd);
                countParas[14] = new SqlParameter("@iDateMod", iDateMod);
                countParas[15] = new SqlParameter("@CorpID", corpId);

                countSql = "insert into [PdProcess](ProcessNum,ProcessType,ProcessPriceIn,ProcessPriceBad,ProcessAmount,ProcessIn,ProcessBad,WorkID,DeptID,UnitID,ItemID,PlanNum,ProcessChk,iDateAdd,iDateMod,CorpID) values(@ProcessNum,@ProcessType,@ProcessPriceIn,@ProcessPriceBad,@ProcessAmount,@ProcessIn,@ProcessBad,@WorkID,@DeptID,@UnitID,@ItemID,@PlanNum,@ProcessChk,@iDateAdd,@iDateMod,@CorpID)    ";
          
                
                int row_count = 0;
                row_count = DbHelper.ExecuteNonQuery(Global.ConnStr, countSql, countParas);
                FileHelper.WriteFile("新增完成=" + row_count);
                // One inserted row means success; anything less is reported as an error without
                // throwing.
                if (row_count >= 1)
                {
                    response.message = "";
                    response.statusCode = "ok";
                }
                else
                {
                    response.message = "新增失败，没有找到对应数据";
                    response.statusCode = "error";

                }
            }
            catch (Exception e)
            {
                response.message = "新增异常 :  " + e.ToString();
                response.statusCode = "error";

            }

            return response;



        }

        /// <summary>
        /// Returns one PdProcess row (top 1) that matches the given conditions within the corp, as
        /// the serialised table. Any failure yields an error status with empty data.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();           
            try
            {

                // The corp id overwrites any client condition under the same key, so a lookup
                // cannot reach another corp's rows.
                whereDic["CorpID="] = corpId;
                string strWhere = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

                string countSql = string.Format("select top(1) * from [PdProcess] {0} ", strWhere);

                DataTable dataTable = DbHelper.ExecuteDataTable(Global.ConnStr, countSql, whereParas);
                response.data = JsonConvert.SerializeObject(dataTable, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception e)
            {
                response.message = "更新异常 :  " + e.ToString();
                response.data = "";
                response.statusCode = "error";

            }

            return response;
        }

        /// <summary>
        /// Deletes a process order only when no PdAccept or PdPiece rows reference its ProcessNum
        /// in the same corp; otherwise it returns an error and leaves the order in place. The
        /// checks match on ProcessNum while the delete matches on ProcessID, so the record must
        /// carry both.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dicRecord = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int ProcessID = Convert.ToInt32(dicRecord["ProcessID"]);
                string ProcessNum = Convert.ToString(dicRecord["ProcessNum"]);

                FileHelper.WriteFile("删除开始" + ProcessID);
                SqlParameter[] paras = new SqlParameter[2];
                paras[0] = new SqlParameter("@ProcessNum", ProcessNum);
                paras[1] = new SqlParameter("@CorpID", corpId);
                string countSql = "select count(0) from [PdAccept] where ProcessNum=@ProcessNum and CorpID=@CorpID ";
                if (DbHelper.ExecuteScalar<int>(Global.ConnStr, countSql, paras) != 0)
                {
                    response.message = "当前加工单存在验收记录，不允许删除。如要继续删除，请先删除相关的验收记录。";
                    response.statusCode = "error";
                    return response;
                }

                countSql = "select count(0) from [PdPiece] where ProcessNum=@ProcessNum and CorpID=@CorpID ";
                if (DbHelper.ExecuteScalar<int>(Global.ConnStr, countSql, paras) != 0)
                {
                    response.message = "当前加工单存在计件记录，不允许删除。如要继续删除，请先删除相关的计件记录。";
                    response.statusCode = "error";
                    return response;
                }




                SqlParameter[] countParas = new SqlParameter[2];
                countParas[0] = new SqlParameter("@ProcessID", ProcessID);
                countParas[1] = new SqlParameter("@CorpID", corpId);

                countSql = "delete [PdProcess] where ProcessID=@ProcessID and CorpID=@CorpID ";
                // The affected-row count is not examined, so the status is ok whenever no
                // exception occurs.
                DbHelper.ExecuteNonQuery(Global.ConnStr, countSql, countParas);


                response.message = "已执行删除操作";
                response.statusCode = "ok";
            }
            catch (Exception e)
            {
                response.message = "更新异常 :  " + e.ToString();
                response.statusCode = "error";

            }

            return response;
        }


        /// <summary>
        /// Takes an XML PageRequest and converts it to page settings plus condition and order
        /// dictionaries. These are passed to the protected overload.
        /// </summary>
        public PageResponse SelectNum(string requestXml)
        {
            PageRequest pageRequest = Serializer<PageRequest>.DeserializeFromXml(requestXml);
            int pageIndex = pageRequest.pageIndex;
            int pageSize = pageRequest.pageSize;
            int corpId = pageRequest.corpId;
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(pageRequest.strWhere);
            Dictionary<string, object> orderDic = ParshHelper.JObjectToDictionaty(pageRequest.strOrder);

            return SelectNum(pageIndex, pageSize, corpId, whereDic, orderDic);

        }




        /// <summary>
        /// Picker listing of process orders. It is corp-scoped and, unlike Page, adds no
        /// processType condition. It returns six columns, defaults to newest ProcessID first, and
        /// returns zero counts with no data when nothing matches.
        /// </summary>
        protected PageResponse SelectNum(int pageIndex, int pageSize, int corpId, Dictionary<string,object> whereDic, Dictionary<string,object> orderDic)
        {


            PageResponse response = new PageResponse();



            whereDic["[CorpID]="] = corpId;
            string strWhere = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string strOrder = ParshHelper.CreateOrderText(orderDic);
            if (strOrder == string.Empty)
            {
                strOrder = "order by ProcessID DESC";
            }


            string countSql = string.Format("select count(0)  from [PdProcess] {0}", strWhere);
            int rowCount = 0;
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, countSql, whereParas);
            if (rowCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 0;
                response.message = "";
                response.statusCode = "ok";

                return response;
            }

            // The window is computed only after a non-zero count: pageIndex 1 with pageSize 15
            // gives rows 1 to 15.
            int rowStart = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
            {
                rowStart = 1;
            }
            int rowEnd = rowStart + pageSize - 1;
            SqlParameter[] paras = new SqlParameter[2];
            paras[0] = new SqlParameter("@RowStart", rowStart);
            paras[1] = new SqlParameter("@RowEnd", rowEnd);


            countSql = string.Format("select  ProcessID,ProcessNum,WorkID,ProcessPriceIn,ProcessPriceBad,ItemID from (select row_number() over ({0}) as row_num,* from [PdProcess] {1}  ) t where row_num  between @rowStart and  @rowEnd", strOrder, strWhere);


            try
            {
                DataTable dataTable = DbHelper.ExecuteDataTable(Global.ConnStr, countSql, paras.Concat(whereParas).ToArray());
                response.data = JsonConvert.SerializeObject(dataTable, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = rowCount;
                response.columnCount = dataTable.Columns.Count;
            }
            catch (SqlException sqlError)
            {
                // Callers see a plain Exception holding only the SQL error message.
                throw new Exception(sqlError.Message);

            }

            return response;
        }

        /// <summary>
        /// Takes an XML EditRequest whose data field holds the record JSON. That JSON and the
        /// request's corp id go to the private overload.
        /// </summary>
        public EditResponse EditChk(string requestXml)
        {


            EditResponse response = new EditResponse();
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = request.data;
            int corpId = request.corpId;
            return EditChk(recordJson, corpId);
        }



        /* --------------仅更新状态和时间-------------*/
        private EditResponse EditChk(string recordJson, int corpId)
        {
            // Requires ProcessID and ProcessChk in the JSON. A missing key or bad value is caught,
            // and its exception text becomes the error message.
            EditResponse response = new EditResponse();
            Dictionary<string, object> dicRecord = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int ProcessID = Convert.ToInt32(dicRecord["ProcessID"]);
                int ProcessChk = Convert.ToInt32(dicRecord["ProcessChk"]);

                SqlParameter[] countParas = new SqlParameter[4];
                countParas[0] = new SqlParameter("@ProcessID", ProcessID);
                countParas[1] = new SqlParameter("@ProcessChk", ProcessChk);
                countParas[2] = new SqlParameter("@CorpID", corpId);
                countParas[3] = new SqlParameter("@iDateMod", System.DateTime.Now);


                string countSql = "update [PdProcess] set ProcessChk=@ProcessChk,iDateMod=@iDateMod where ProcessID=@ProcessID and CorpID=@CorpID";



                // Zero affected rows means no matching order in this corp and is reported as a
                // status update failure.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, countSql, countParas) >= 1)
                {
                    response.message = "";
                    response.statusCode = "ok";
                }
                else
                {


                    response.message = "状态更新失败";
                    response.statusCode = "error";

                }


                return response;
            }
            catch (Exception e)
            {

                response.message = (e.ToString());
                response.statusCode = "error";
                return response;
            }
        }


    }
}
