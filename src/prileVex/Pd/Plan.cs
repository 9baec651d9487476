/*
 * Serves production plans stored in PdPlan, always scoped to one company by CorpID. The
 * BaseService overrides page, view, add, edit and delete plans. Add also draws a plan number from
 * the Corp.AutoSC counter and copies the product's WhItemBom and WhItemBow rows into PdPlanBom and
 * PdPlanBow. Delete refuses while WhWhs or PdProcess rows still use the plan number. The public
 * SelectNum, NumberMap and EditChk read request XML and pass the parsed values to private
 * overloads. Most queries go through DbHelper, each on its own connection, so a multi-step Add or
 * Delete that fails midway keeps the writes already made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using prileVex.Helper;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization.Json;

namespace prileVex.Pd
{
    abstract class Plan : BaseService
    {
        abstract public PageResponse PlanNum(string requestXml);


        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {

            PageResponse serviceReponse = new PageResponse();
            // Rows are numbered from 1 and both ends are inclusive. For example, pageIndex 3 with
            // pageSize 20 gives rowStart 41 and rowEnd 60, and any pageIndex of 0 or below falls
            // back to rows 1 through pageSize.
            int rowStart = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
            {
                rowStart = 1;
            }
            int rowEnd = rowStart + pageSize - 1;

            whereDic["CorpID="] = corpId; //初始化的时候，都要加入CorpId 查询条件
            // ParshHelper turns the dictionary into a where clause plus matching SqlParameters.
            // The same whereParas serve both the count query and the page query.
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

            string orderText = ParshHelper.CreateOrderText(orderDic);
            // row_number() requires an order clause, so an empty order defaults to the newest
            // plans first.
            if (orderText == string.Empty)
            {
                orderText = "order by PlanID Desc";
            }

            String cmdText = string.Format(@"select count(0)  from [PdPlan] {0}", whereText);
            int row_count = 0;
            row_count = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, whereParas);

            // With no rows, the page query is skipped and data stays unset.
            if (row_count <= 0)
            {
                serviceReponse.rowCount = 0;
                serviceReponse.columnCount = 0;
                serviceReponse.message = "";
                serviceReponse.statusCode = "ok";

                return serviceReponse;
            }

            SqlParameter[] sqlparameters = new SqlParameter[2];
            sqlparameters[0] = new SqlParameter("@RowStart", rowStart);
            sqlparameters[1] = new SqlParameter("@RowEnd", rowEnd);

            // orderText goes into the over(...) clause and whereText into the inner select. Only
            // the listed PdPlan columns come back, not RowIndex.
            cmdText = string.Format(@"select " +
                                          " PlanID,ItemID, PlanChk,PlanNum,PlanStart,PlanEnd,PlanOrder,PlanIn,PlanOut,PlanAbout" +
                                          " from (select row_number() over ({0}) as RowIndex,* from [PdPlan] {1}  ) t where RowIndex " +
                                          " between @RowStart and  @RowEnd", orderText, whereText);

            try
            {


                // The paging parameters and the where parameters are merged into one array for the
                // single command.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, sqlparameters.Concat(whereParas).ToArray());

                // DataTableConverter writes the table as a JSON array with one object per row,
                // keyed by column name.
                serviceReponse.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                serviceReponse.message = "";
                serviceReponse.statusCode = "ok";
                serviceReponse.rowCount = row_count;
                serviceReponse.columnCount = dt.Columns.Count;

            }
            catch (System.Data.SqlClient.SqlException sqlex)
            {
                // SQL errors are rethrown as a plain Exception carrying only the message text.
                throw new Exception(sqlex.Message);
            }

            return serviceReponse;

        }




        /// <summary>
        /// Returns at most one PdPlan row (top(1)) matching the filters, with all of its columns,
        /// as JSON. Any exception becomes an error response whose message holds the full exception
        /// text instead of being thrown.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse serviceReponse = new ViewResponse();
            try
            {
                whereDic["CorpID="] = corpId; //初始化的时候，都要加入CorpId 查询条件

                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);


                string cmdText = string.Format(@"select top(1)* from [PdPlan] {0} ", whereText);

                FileHelper.WriteFile("进入VIEW状态 cmdText=" + whereText);

                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, whereParas);
                serviceReponse.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                serviceReponse.message = "";
                serviceReponse.statusCode = "ok";
            }

            catch (Exception ex)
            {
                serviceReponse.message = "更新异常 :  " + ex.ToString();
                serviceReponse.data = "";
                serviceReponse.statusCode = "error";
            }

            return serviceReponse;

        }

        /// <summary>
        /// Creates a plan in these steps: check the text lengths, reserve the next AutoSC number,
        /// read the product's ProduceBoms and ProduceBows, resolve the starting PdPlanChk status,
        /// insert the PdPlan row, then look up its PlanID and copy the product's BOM and BOW rows.
        /// Any exception inside the try ends in an error response that carries the exception text.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse serviceReponse = new EditResponse();

            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                // ItemID, PlanOrder, PlanStart, PlanEnd, PlanAbout and UserAdd must all be
                // present. A missing key or a value that cannot be converted throws here, inside
                // the try.
                int ItemID = Convert.ToInt32(whereDic["ItemID"]);
                Single PlanOrder = Convert.ToSingle(whereDic["PlanOrder"]);
                DateTime PlanStart = Convert.ToDateTime(whereDic["PlanStart"]);
                DateTime PlanEnd = Convert.ToDateTime(whereDic["PlanEnd"]);
                // Convert.ToString turns a null object into an empty string, so the Length checks
                // below do not throw on null.
                string PlanAbout = Convert.ToString(whereDic["PlanAbout"]);
                string UserAdd = Convert.ToString(whereDic["UserAdd"]);
                // This one timestamp fills iDateAdd and iDateMod in all three inserts, so the plan
                // and its child rows share it.
                DateTime iDateAdd = DateTime.Now;
                bool errorMessage = false;
                // A PlanAbout over 200 characters or a UserAdd over 10 rejects the record before
                // anything is written.
                if (PlanAbout.Length > 200 || UserAdd.Length > 10 )
                {
                    errorMessage = true;
                }

                if (errorMessage == true)
                {
                    serviceReponse.message = "字符超过限制！";
                    serviceReponse.statusCode = "error";
                    return serviceReponse;
                }

                SqlParameter[] paras = new SqlParameter[1];
                paras[0] = new SqlParameter("@CorpID", corpId);
                // The output clause returns the value before the increment (deleted.AutoSC, with
                // NULL read as 0), and the row is raised by one in the same statement. If no Corp
                // row matches, nothing is output, ExecuteScalar<int> yields 0, and the number
                // becomes 00001.
                String cmdText = @"update Corp set AutoSC=isnull(AutoSC,0)+1 output isnull(deleted.AutoSC,0) where CorpId=@CorpId";
                int orderNumber = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, paras);


                // orderNumber + 1 is the new counter value, left-padded with zeros to at least
                // five digits. For example, a stored AutoSC of 41 is output as 41, becomes 42, and
                // pads to "00042". Values of six digits or more are kept whole.
                string str = Convert.ToString(orderNumber + 1);
                for (int i = str.Length; i < 5; i++)
                {
                    str = "0" + str;
                }
                string dtYear = DateTime.Now.ToString("yyyy");
                // The plan number is "SC", then the four-digit current year, then the padded
                // counter, giving SC, yyyy and 00042 run together.
                string PlanNum = "SC" + dtYear + str;


                //20150323添加 计划单 加载物料初始值---区间
                SqlParameter[] paras11 = new SqlParameter[2];
                paras11[0] = new SqlParameter("@CorpID", corpId);
                paras11[1] = new SqlParameter("@ItemID", ItemID);
                cmdText = @"select ProduceBoms,ProduceBows from [WhItem] where CorpId=@CorpId AND ItemID=@ItemID";
                // ExecuteDataRow returns null when the company has no such item, and the indexer
                // below then throws. A NULL in either column becomes an empty string, which makes
                // Convert.ToInt32 throw FormatException. Both cases reach the catch after AutoSC
                // has already been raised.
                DataRow drItem = DbHelper.ExecuteDataRow(Global.ConnStr, cmdText, paras11);
                FileHelper.WriteFile("获得PlanBows, PlanBoms");
                int PlanBows = Convert.ToInt32(drItem["ProduceBows"].ToString());
                int PlanBoms = Convert.ToInt32(drItem["ProduceBoms"].ToString());
                FileHelper.WriteFile("进入 添加:PlanBows=" + PlanBows + " PlanBoms=" + PlanBoms);

                int PLanIn = 0;
                int PLanOut = 0;

                // A result of 0 means no PdPlanChk status was found for the company, so no plan is
                // created. The AutoSC number taken above stays used.
                int PlanChk = SysParameterChk.getSysParameterChk("PdPlanChk", corpId);
                if (PlanChk == 0)
                {
                    serviceReponse.message = "新增失败，没有找到对应状态数据";
                    serviceReponse.statusCode = "error";

                    return serviceReponse;
                }

                //  [PlanIn]  [PlanOut]  计划单新增时，由程序确定为0.
                SqlParameter[] paras1 = {new SqlParameter("@PlanNum", PlanNum),
                                       new SqlParameter("@PlanStart", PlanStart.Date),
                                      new SqlParameter("@PlanEnd",PlanEnd.Date),
                                      new SqlParameter("@PlanOrder",PlanOrder),
                                      new SqlParameter("@PlanIn",PLanIn),
                                      new SqlParameter("@PlanOut",PLanOut),
                                      new SqlParameter("@PlanAbout",PlanAbout),
                                      new SqlParameter("@PlanBoms",PlanBoms),
                                      new SqlParameter("@PlanBows",PlanBows),
                                      new SqlParameter("@PlanChk",PlanChk),
                                       new SqlParameter("@ItemID",ItemID),
                                       new SqlParameter("@iDateAdd",iDateAdd), new SqlParameter("@iDateMod",iDateAdd),
                                       new SqlParameter("@UserAdd",UserAdd),
                                       new SqlParameter("@CorpID",corpId)
                                   };

                // The .Date calls store PlanStart and PlanEnd without a time part. PlanIn and
                // PlanOut start at 0, and PlanBoms and PlanBows come from the item row read above.
                cmdText = @"insert into [PdPlan] (PlanNum,PlanStart,PlanEnd,PlanOrder,PlanIn,"
                         + "PlanOut,PlanAbout,PlanBows,PlanChk,ItemID,iDateAdd,iDateMod,UserAdd,CorpID,PlanBoms) values(@PlanNum,@PlanStart,@PlanEnd,"
                         + "@PlanOrder,@PlanIn, @PlanOut,@PlanAbout,@PlanBows,@PlanChk,@ItemID,@iDateAdd,"
                         + "@iDateMod,@UserAdd,@CorpID,@PlanBoms) ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paras1);

                FileHelper.WriteFile("进入 添加完成");

                //<采购明细/生产计划-----》物料信息-----》计划明细/需求明细>
                SqlParameter[] parasNum = { new SqlParameter("@PlanNum", PlanNum), new SqlParameter("@CorpID", corpId) };
                cmdText = @"Select PlanID From [PdPlan] where PlanNum=@PlanNum and CorpID=@CorpID";

                // The new PlanID is found again by PlanNum and CorpID rather than returned by the
                // insert. PlanNum therefore has to be unique within a company for this lookup to
                // pick the new row.
                int PlanID = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, parasNum);

                float zero = 0;
                float BomOut = 0;

                SqlParameter[] paras221 = {
                                      new SqlParameter("@PlanID",PlanID),
                                      new SqlParameter("@BomIn",zero),
                                      new SqlParameter("@BomOut",BomOut),
                                      new SqlParameter("@ItemID",ItemID),
                                      new SqlParameter("@iDateAdd",iDateAdd), new SqlParameter("@iDateMod",iDateAdd),
                                  };
    
                // Copies every WhItemBom row of the product into PdPlanBom for the new plan, with
                // BomIn and BomOut at 0. The select filters on ItemID only and takes CorpId from
                // each source row. A product with no BOM rows inserts nothing, which is not
                // treated as an error.
                cmdText = @"insert into PdPlanBom(BomItemID,BomAmount,isLimit,CorpId,PlanID,BomIn,"
                    + "BomOut,iDateAdd,iDateMod) select BomItemID,BomAmount,isLimit,CorpId, @PlanID,@BomIn,"
                    + "@BomOut,@iDateAdd,@iDateMod   from WhItemBom where ItemID=@ItemID";

                int plan_bom_error = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paras221);

                FileHelper.WriteFile("PdPlanBom添加完成  plan_bom_error:" + plan_bom_error);

                //sql 添加算法 从[WhItemBow]查找 每条BowID 添加到PlanBow
                float ZeroBowIn = 0;
                float ZeroBowBad = 0;
                float ZeroBowAmount = 0;

                SqlParameter[] paras2 = {new SqlParameter("@PlanID",PlanID),
                                      new SqlParameter("@BowAmount", ZeroBowAmount),
                                      new SqlParameter("@BowIn",ZeroBowIn),
                                      new SqlParameter("@BowBad",ZeroBowBad),
                                      new SqlParameter("@ItemID",ItemID),
                                       new SqlParameter("@iDateAdd",iDateAdd), new SqlParameter("@iDateMod",iDateAdd)
                                  };


                // Uses the same pattern for work steps: each WhItemBow row of the product becomes
                // a PdPlanBow row carrying its prices, WorkID, DeptID and UnitID, with BowAmount,
                // BowIn and BowBad at 0.
                cmdText = @"insert into [PdPlanBow] (BowPriceIn,BowPriceBad,WorkID,DeptID,UnitID,CorpID,PlanID,BowAmount,BowIn,"
                         + "BowBad,iDateAdd,iDateMod)  select BowPriceIn,BowPriceBad,WorkID,DeptID,UnitID,CorpID,@PlanID,@BowAmount,@BowIn,@BowBad,"
                         + "@iDateAdd,@iDateMod from [WhItemBow] where ItemID=@ItemID";
                DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paras2);

                // On success, the message field rather than data carries a JSON object with the
                // generated PlanNum and PlanID, so the caller can read both back.
                serviceReponse.message = JsonConvert.SerializeObject(new
                {
                    PlanNum = PlanNum,
                    PlanID = PlanID
                });

                serviceReponse.statusCode = "ok";

            }
            catch (Exception ex)
            {
                serviceReponse.message = "更新异常 :  " + ex.ToString();
                serviceReponse.statusCode = "error";
            }
            return serviceReponse;
        }

        /// <summary>
        /// Updates the editable fields of one plan, matched by both PlanID and CorpID. ItemID,
        /// PlanNum, PlanIn, PlanOut and UserAdd are left untouched. Zero affected rows, from an
        /// unknown PlanID or one belonging to another company, is reported as an error.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse serviceReponse = new EditResponse();
       

            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int PlanID = Convert.ToInt32(whereDic["PlanID"]);
                int PlanChk = Convert.ToInt32(whereDic["PlanChk"]);
                Single PlanOrder = Convert.ToSingle(whereDic["PlanOrder"]);
                DateTime PlanStart = Convert.ToDateTime(whereDic["PlanStart"]);
                DateTime PlanEnd = Convert.ToDateTime(whereDic["PlanEnd"]);
                string PlanAbout = Convert.ToString(whereDic["PlanAbout"]);
          
                DateTime iDateMod = DateTime.Now;

          

                bool errorMessage = false;
                // Only PlanAbout is length-checked on edit, because UserAdd is not read here.
                if (PlanAbout.Length > 200)
                {
                    errorMessage = true;
                }

                if (errorMessage == true)
                {
                    serviceReponse.message = "字符超过限制！";
                    serviceReponse.statusCode = "error";
                    return serviceReponse;
                }


                FileHelper.WriteFile("进入 更新:PlanID=" + PlanID + " PlanOrder=" + PlanOrder);
                SqlParameter[] paras = {
                                  new SqlParameter("@PlanID",PlanID),
                                   new SqlParameter("@PlanChk",PlanChk),
                                   new SqlParameter("@CorpID",corpId),
                                  new SqlParameter("@iDateMod",iDateMod),
                                 new SqlParameter("@PlanOrder",PlanOrder),
                               new SqlParameter("@PlanStart",PlanStart.Date),
                              new SqlParameter("@PlanEnd",PlanEnd.Date),
                              new SqlParameter("@PlanAbout",PlanAbout)
                           };
                // As in Add, .Date drops the time part of both dates. PlanChk is written exactly
                // as sent.
                string cmdText = @"update [PdPlan] set  PlanAbout=@PlanAbout,PlanOrder=@PlanOrder,PlanChk=@PlanChk,"
                               + "PlanStart=@PlanStart,PlanEnd=@PlanEnd,iDateMod=@iDateMod where   PlanID=@PlanID and CorpID=@CorpID";

                int iar = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paras);

                FileHelper.WriteFile("更新完成=" + iar);

                if (iar >= 1)
                {
                    serviceReponse.message = "";
                    serviceReponse.statusCode = "ok";
                }
                else
                {
                    serviceReponse.message = "没有任何行受影响！";
                    serviceReponse.statusCode = "error";
                }

            }
            catch (Exception ex)
            {
                serviceReponse.message = "更新异常 :  " + ex.ToString();
                serviceReponse.statusCode = "error";
            }

            return serviceReponse;
        }

        /// <summary>
        /// Deletes a plan together with its PdPlanBow and PdPlanBom rows, unless stock records or
        /// processing orders still refer to it. The record needs both PlanID and PlanNum for the
        /// same plan, because the reference checks use PlanNum while the deletes use PlanID. The
        /// success message is returned even if PlanID matched no row.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse serviceReponse = new EditResponse();
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(recordJson);


            try
            {
                int PlanID = Convert.ToInt32(whereDic["PlanID"]);
                string PlanNum = Convert.ToString(whereDic["PlanNum"]);

                //如果出入库单、加工单有关联到该计划单，则不能删除

                #region 判断出入库单
                SqlParameter[] paras2 = new SqlParameter[2];
                paras2[0] = new SqlParameter("@PlanNum", PlanNum);
                paras2[1] = new SqlParameter("@CorpID", corpId);

                String sel_plan_rec_1 = "select count(0) from [WhWhs] where LinkNum=@PlanNum and CorpID=@CorpID ";

                // Any WhWhs row whose LinkNum equals this plan number blocks the deletion.
                int row_count_rec_1 = DbHelper.ExecuteScalar<int>(Global.ConnStr, sel_plan_rec_1, paras2);

                if (row_count_rec_1 != 0)
                {

                    serviceReponse.message = "当前生产计划单存在出入库记录，不允许删除。如要继续删除，请先删除相关的出入库记录。";
                    serviceReponse.statusCode = "error";
                    return serviceReponse;
                }
                #endregion

                #region 判断加工单
                String sel_plan_rec_2 = "select count(0) from [PdProcess] where PlanNum=@PlanNum and CorpID=@CorpID ";

                // paras2 is reused for this second count. DbHelper clears parameters after each
                // command, so the same SqlParameter objects can join a new command.
                int row_count_rec_2 = DbHelper.ExecuteScalar<int>(Global.ConnStr, sel_plan_rec_2, paras2);
                if (row_count_rec_2 != 0)
                {

                    serviceReponse.message = "当前生产计划单存在加工记录，不允许删除。如要继续删除，请先删除相关的加工记录。";
                    serviceReponse.statusCode = "error";
                    return serviceReponse;
                }
                #endregion
             

                SqlParameter[] paras = { new SqlParameter("@PlanID", PlanID), new SqlParameter("@CorpID", corpId) };

                // The child rows go first, then the plan row. The three deletes are separate
                // commands, so a failure between them leaves the earlier deletes in place.
                string cmdText = "delete [PdPlanBow] where PlanID=@PlanID and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paras);
                FileHelper.WriteFile("删除 PdPlanBow");


                SqlParameter[] paras1 = { new SqlParameter("@PlanID", PlanID), new SqlParameter("@CorpID", corpId) };

                cmdText = "delete PdPlanBom where PlanID=@PlanID and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paras1);
                FileHelper.WriteFile("删除 PdPlanBom");


                SqlParameter[] paras2a = { new SqlParameter("@PlanID", PlanID), new SqlParameter("@CorpID", corpId) };

                cmdText = "delete [PdPlan] where PlanID=@PlanID and CorpID=@CorpID ";
                DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paras2a);
                FileHelper.WriteFile("删除PdPlan");

                serviceReponse.message = "已执行删除操作。";
                serviceReponse.statusCode = "ok";
            }
            catch (Exception ex)
            {
                serviceReponse.message = "更新异常 :  " + ex;
                serviceReponse.statusCode = "error";
            }
            return serviceReponse;


        }

        /// <summary>
        /// 出入库生成单据  出入库 生成采购计划单 的 查询
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public PageResponse SelectNum(string requestXml)
        {
            // requestXml must carry the root element that PageRequest deserialization expects,
            // because it is not renamed here as it is in NumberMap.
            PageRequest pageRequest = Serializer<PageRequest>.DeserializeFromXml(requestXml);

            int pageIndex = pageRequest.pageIndex;
            int pageSize = pageRequest.pageSize;
            int corpId = pageRequest.corpId;
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(pageRequest.strWhere);
            Dictionary<string, object> orderDic = ParshHelper.JObjectToDictionaty(pageRequest.strOrder);
            return SelectNum(pageIndex, pageSize, corpId, whereDic, orderDic);
        }


        /// <summary>
        ///  出入库生成单据  出入库 生成 采购计划单字典存储方法
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="corpId"></param>
        /// <param name="whereDic"></param>
        /// <param name="orderDic"></param>
        /// <returns></returns>
        private PageResponse SelectNum(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {

            PageResponse serviceReponse = new PageResponse();

            int rowStart = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
            {
                rowStart = 1;
            }
            int rowEnd = rowStart + pageSize - 1;

            // The bracketed key is a different dictionary key from "CorpID=", so it does not
            // replace a plain CorpID= entry from the caller.
            whereDic["[CorpID]="] = corpId; //初始化的时候，都要加入CorpId 查询条件

            // Only a caller key spelled exactly "PlanChk=" suppresses the default filter
            // [PlanChk]=3. If the caller already sent "[PlanChk]=", Add throws ArgumentException
            // for the duplicate key before the try below is reached.
            if (!(whereDic.Keys.Contains("PlanChk=")))
            {
                whereDic.Add("[PlanChk]=", 3);
            }

            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

            FileHelper.WriteFile("whereText=" + whereText);

            SqlParameter[] sqlparameters = {  new SqlParameter("@CorpID", corpId), };


            String cmdText = string.Format(@"select count(0)  from [PdPlan]    {0} ", whereText);

            Console.WriteLine("SQL:" + cmdText);
            int row_count = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, sqlparameters.Concat(whereParas).ToArray());

            FileHelper.WriteFile("row_count====" + row_count);
            if (row_count > 0)
            {
                SqlParameter[] sqlparameters1 = {   new SqlParameter("@CorpID", corpId),
                                        new SqlParameter("@RowStart", rowStart),
                                      new SqlParameter("@RowEnd", rowEnd),};

                // Rows are numbered by PlanID DESC and cut to the page range, using the same
                // inclusive arithmetic as Page.
                cmdText = string.Format(@"select " +
                        " PlanID,PlanNum,ItemID,PlanOrder,PlanIn,PlanOut" +
                        " from (select row_number() over (order by PlanID DESC) as row_num,* from [PdPlan] {0}  ) t"
                        + " where row_num  between @RowStart and  @RowEnd", whereText);

                try
                {
                    // Runs on its own connection rather than through DbHelper, filling a DataSet
                    // table named "result_table" that is then read back by that name.
                    using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                    {                                                                   
                        conn.Open();                                                    
                        using (SqlCommand cmd = new SqlCommand())                      
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandText = cmdText;
                            cmd.Connection = conn;
                            FileHelper.WriteFile("open 正确");
                            cmd.Parameters.AddRange(sqlparameters1.Concat(whereParas).ToArray());
                            using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                            {
                                using (DataSet ds = new DataSet())
                                {
                                    sda.Fill(ds, "result_table");                                   
                                    DataTable dataTable = ds.Tables["result_table"];
                                    FileHelper.WriteFile("open 数据读取成功");
                                    serviceReponse.rowCount = row_count;
                                    serviceReponse.columnCount =dataTable.Columns.Count;
                                    serviceReponse.data = JsonConvert.SerializeObject(dataTable, new DataTableConverter());
                                    serviceReponse.message = "";
                                    serviceReponse.statusCode = "ok";
                                }
                            }
                        }
                    }                                                                   
                }
                catch (System.Data.SqlClient.SqlException sqlex)
                {
                    throw new Exception(sqlex.Message);
                }
            }
            else
            {
                // When nothing matches, it returns "ok" with rowCount 0, columnCount 3 and no
                // data.
                serviceReponse.rowCount = 0;
                serviceReponse.columnCount = 3;
                serviceReponse.message = "";
                serviceReponse.statusCode = "ok";
            }

            return serviceReponse;

        }
         
        /// <summary>
        /// 查询 当前公司下 各种单据的总量
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public ViewResponse NumberMap(string requestXml)
        {
            ViewResponse serviceReponse = new ViewResponse();
            // XmlSerializer expects a root element named after ViewRequest, so whatever root the
            // client sent is renamed before deserializing.
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            FileHelper.WriteFile("XML=" + requestXml);
            ViewRequest viewRequest = Serializer<ViewRequest>.DeserializeFromXml(requestXml);
            int corpId = viewRequest.corpId;
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(viewRequest.strWhere);
            return NumberMap(whereDic, corpId);
        }
        /// <summary>
        /// Runs seven separate count queries for the company and returns them under data as one
        /// JSON object keyed PlanCount, ProcessCount, OemCount, AcceptCount, PieceCount,
        /// ItemMaterialCount and ItemProduceCount. The filters in whereDic play no part in these
        /// counts.
        /// </summary>
        private ViewResponse NumberMap(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse serviceReponse = new ViewResponse();
            try
            {
                //MSSQL参数化处理
                SqlParameter[] paras0 = {new SqlParameter("@CorpID", corpId)};
                String cmdText = "select count(0)  from [PdPlan] where CorpID=@CorpID   ";
                int planCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, paras0);   //计划单总量
                // ProcessType 1 counts in-house processing orders, and ProcessType 2 counts
                // outsourced ones, the same value Oem uses.
                cmdText = "select count(0)  from [PdProcess] where ProcessType=1 and CorpID=@CorpID  ";
                int processCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, paras0);//加工总量
                cmdText = "select count(0)  from [PdProcess] where ProcessType=2 and CorpID=@CorpID  ";
                int oemCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, paras0);//外发总量
                cmdText = "select count(0)  from [PdAccept] where CorpID=@CorpID   ";
                int acceptCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, paras0);  //验收总量
                cmdText = "select count(0)  from [PdPiece] where CorpID=@CorpID    ";
                int pieceCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, paras0);   //零件总量

                // Item counts skip rows marked Deleted. An item flagged both isMaterial and
                // isProduce is counted in both totals.
                cmdText = "select count(0)  from [WhItem] where isMaterial=1 and Deleted=0 and CorpID=@CorpID    ";
                int itemMaterial = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, paras0);   //物料总数
                cmdText = "select count(0)  from [WhItem] where isProduce=1 and Deleted=0 and CorpID=@CorpID    ";
                int itemProduce = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, paras0);   //产品总数

                Dictionary<string, Object> dicResult = new Dictionary<string, object>();
                dicResult.Add("PlanCount", planCount);
                dicResult.Add("ProcessCount", processCount);
                dicResult.Add("OemCount", oemCount);
                dicResult.Add("AcceptCount", acceptCount);
                dicResult.Add("PieceCount", pieceCount);
                dicResult.Add("ItemMaterialCount", itemMaterial);
                dicResult.Add("ItemProduceCount", itemProduce);

                serviceReponse.data = JsonConvert.SerializeObject(dicResult);
                serviceReponse.message = "";
                serviceReponse.statusCode = "ok";
            }

            catch (Exception ex)
            {
                serviceReponse.message = ex.ToString();
                serviceReponse.data = "";
                serviceReponse.statusCode = "error";
            }
            return serviceReponse;
        }

        public EditResponse EditChk(string requestXml)
        {
            EditResponse serviceReponse = new EditResponse();
            // Reads an EditRequest whose data field holds the JSON record and passes it with
            // corpId to the private overload.
            EditRequest editRequest = Serializer<EditRequest>.DeserializeFromXml(requestXml);

            string recordJson = editRequest.data;
            int corpId = editRequest.corpId;
            return EditChk(recordJson, corpId);
        }
     
        /// <summary>
        /// Changes only PlanChk and iDateMod of one plan within the company, writing PlanChk as
        /// sent. A missing PlanID or PlanChk key, or zero affected rows, yields an error response.
        /// </summary>
        private EditResponse EditChk(string recordJson, int corpId)
        {
            EditResponse serviceReponse = new EditResponse();
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int PlanID = Convert.ToInt32(whereDic["PlanID"]);
                int PlanChk = Convert.ToInt32(whereDic["PlanChk"]);

                SqlParameter[] paras = { new SqlParameter("@PlanID", PlanID),
                                           new SqlParameter("@PlanChk", PlanChk),
                                          new SqlParameter("@CorpID", corpId),
                                          new SqlParameter("@iDateMod",  DateTime.Now)
                                   };

                string cmdText = @"update [PdPlan] set PlanChk=@PlanChk,iDateMod=@iDateMod where PlanID=@PlanID and CorpID=@CorpID";
                int iar = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, paras);
                if (iar >= 1)
                {
                    serviceReponse.message = "";
                    serviceReponse.statusCode = "ok";
                }
                else
                {
                    serviceReponse.message = "状态更新失败";
                    serviceReponse.statusCode = "error";
                }
                return serviceReponse;
            }
            catch (Exception ex)
            {
                serviceReponse.message = ex.ToString();
                serviceReponse.statusCode = "error";
                return serviceReponse;
            }
        }

    }
}
