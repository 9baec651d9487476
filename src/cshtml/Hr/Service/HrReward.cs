/*
 * Handles reward and penalty records in the HrReward table for one corporation, serving paged
 * lists, single views, inserts, edits and deletes through the BaseService overrides. Every query
 * and write is scoped by the caller's corpId, never by a CorpID taken from the record JSON. After
 * a successful write to HrReward, Add, Edit and Delete pass the change on in a fixed order: first
 * the merit and fault counters in HrStaff through stateHrStaff_Reward, then the monthly HrWage row
 * through stateHrWage_Reward. Edit and Delete read the stored row before changing it, because the
 * follow-up updates need either the difference between new and old values or the old values in
 * full. stateHrWage_Reward takes a mode string ("add", "del", "edit", "edit_in", "edit_out") that
 * decides whether amounts are negated and which money column they go to.
 */
using prileVex.Helper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Converters;

namespace prileVex.Hr
{
    /// <summary>
    /// Holds all of the reward logic; the PC and Phone subclasses add nothing, so behaviour is the
    /// same for both clients.
    /// </summary>
    abstract internal class Reward : BaseService
    {
        public enum REWARDTYPE
        {
            In = 1,
            Out = 2
        }

        /// <summary>
        /// Stored StruType integers are cast to this enum to choose the HrWage money column; Cash
        /// and Agent use one column for both directions.
        /// </summary>
        public enum STRUTYPE
        {
            Att = 1,
            Job = 2,
            Other = 3,
            Cash = 4,
            Agent = 5
        }

        /// <summary>
        /// Runs a count query first and a windowed page query second, both using the same where
        /// text. Example: pageIndex 3 and pageSize 20 select RowIndex 41 to 60.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse pr = new PageResponse();
            Console.WriteLine("读开始");
            // Overwrites any caller-supplied value for this key, so results are always limited to
            // the caller's corporation.
            whereDic["[HrReward].CorpID="] = corpId;
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);


            // A default ordering is required because SQL Server needs an ORDER BY inside the OVER
            // clause of row_number().
            if (orderText == string.Empty)
            {
                orderText = "order by  [HrReward].iDateAdd DESC";
            }

            string cmdText = string.Format("select count(0)  from  [HrReward] {0}", whereText);


            int rowCount = 0;
            FileHelper.WriteFile("SQL:" + cmdText);
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, whereParas);
            // With no matching rows the method returns early with rowCount 0 and leaves data
            // unset, so callers must not expect an empty JSON array.
            if (rowCount <= 0)
            {
                pr.rowCount = 0;
                pr.columnCount = 0;
                pr.message = "";
                pr.statusCode = "ok";
                return pr;
            }

            int indexStart = (pageSize * (pageIndex - 1)) + 1;

            // The start is computed first and then clamped, so pageIndex 0 or a negative index
            // gives rows 1 to pageSize rather than a negative range.
            if (pageIndex <= 0)
                indexStart = 1;
            int indexEnd = indexStart + pageSize - 1;

            SqlParameter[] sps = new SqlParameter[] { 
                                                      new SqlParameter("@RowStart", indexStart), 
                                                      new SqlParameter("@RowEnd", indexEnd)
                                                    };

            // The order text is placed inside OVER() and still refers to [HrReward] columns, which
            // works because it is evaluated in the inner select before aliasing to t.
            cmdText = string.Format("select RewardDate,HrID,DeptID,StruType,StruID,MoneyIn,MoneyOut,HrMentC,HrFaultC,HrMentB,HrFaultB,HrMentA,HrFaultA,iDateAdd,UserAdd,RewardID,RewardAbout from (select row_number() over ({0}) as RowIndex,[HrReward].RewardDate as RewardDate,  HrID,  DeptID,[HrReward].StruType as StruType,[HrReward].StruID as StruID,[HrReward].MoneyIn as MoneyIn,[HrReward].MoneyOut as MoneyOut,[HrReward].HrMentA as HrMentA,[HrReward].HrFaultA as HrFaultA,[HrReward].HrMentB as HrMentB,[HrReward].HrFaultB as HrFaultB,[HrReward].HrMentC as HrMentC,[HrReward].HrFaultC as HrFaultC,[HrReward].iDateAdd as iDateAdd,[HrReward].UserAdd as UserAdd,RewardID,RewardAbout   from [HrReward]   {1}) as t where t.RowIndex between @RowStart and @RowEnd", orderText, whereText);
            try
            {
                // The range parameters and the where parameters are sent together because the
                // query text contains placeholders from both sets, and their names must not clash.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, sps.Concat(whereParas).ToArray());
                // Newtonsoft's DataTableConverter turns the table into a JSON array with one
                // object per row, so pr.data holds a JSON string.
                pr.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                pr.message = "";
                pr.statusCode = "ok";
                pr.rowCount = rowCount;
                pr.columnCount = dt.Columns.Count;
            }
            catch (SqlException ex)
            {
                // Only the SQL error message is kept; the SqlException type and its details do not
                // reach the caller.
                throw new Exception(ex.Message);
            }

            return pr;
        }

        /// <summary>
        /// Every field is read directly from the parsed dictionary, so a missing key or a value
        /// that cannot be converted throws and becomes an "error" response through the catch below.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse er = new EditResponse();
            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                FileHelper.WriteFile("新增开始");
                DateTime RewardDate = Convert.ToDateTime(recordDic["RewardDate"]);
                int HrID = Convert.ToInt32(recordDic["HrID"]);
                int DeptID = Convert.ToInt32(recordDic["DeptID"]);
                int StruID = Convert.ToInt32(recordDic["StruID"]);
                int StruType = Convert.ToInt32(recordDic["StruType"]);
                float MoneyIn = Convert.ToSingle(recordDic["MoneyIn"]);
                float MoneyOut = Convert.ToSingle(recordDic["MoneyOut"]);
                int HrMentA = Convert.ToInt32(recordDic["HrMentA"]);
                int HrMentB = Convert.ToInt32(recordDic["HrMentB"]);
                int HrMentC = Convert.ToInt32(recordDic["HrMentC"]);
                int HrFaultA = Convert.ToInt32(recordDic["HrFaultA"]);
                int HrFaultB = Convert.ToInt32(recordDic["HrFaultB"]);
                int HrFaultC = Convert.ToInt32(recordDic["HrFaultC"]);
                string UserAdd = Convert.ToString(recordDic["UserAdd"]);
                string RewardAbout = Convert.ToString(recordDic["RewardAbout"]);
                // The flag is set when RewardAbout is longer than 200 characters, and then the
                // record is rejected before any SQL runs.
                bool RewardAboutIsOK = false;
                if (RewardAbout.Length > 200)
                {
                    RewardAboutIsOK = true;
                }
                if (RewardAboutIsOK)
                {
                    er.message = "字符超过限制！";
                    er.statusCode = "error";
                    return er;
                }
                // One timestamp is used for both iDateAdd and iDateMod, so a new row starts with
                // equal creation and modification times.
                DateTime now = DateTime.Now;
                SqlParameter[] sps = new SqlParameter[] { 
                                                            new SqlParameter("@RewardDate", RewardDate), 
                                                            new SqlParameter("@HrID", HrID),
                                                            new SqlParameter("@DeptID", DeptID), 
                                                            new SqlParameter("@StruID", StruID), 
                                                            new SqlParameter("@StruType", StruType), 
                                                            new SqlParameter("@MoneyIn", MoneyIn), 
                                                            new SqlParameter("@MoneyOut", MoneyOut), 
                                                            new SqlParameter("@HrMentA", HrMentA),
                                                            new SqlParameter("@HrMentB", HrMentB),
                                                            new SqlParameter("@HrMentC", HrMentC),
                                                            new SqlParameter("@HrFaultA", HrFaultA),
                                                            new SqlParameter("@HrFaultB", HrFaultB),
                                                            new SqlParameter("@HrFaultC", HrFaultC),
                                                            new SqlParameter("@RewardAbout", RewardAbout),
                                                            new SqlParameter("@CorpID", corpId), 
                                                            new SqlParameter("@UserAdd", UserAdd), 
                                                            new SqlParameter("@iDateAdd", now),
                                                            new SqlParameter("@iDateMod", now)
                                                        };             
    
               
                string cmdText = "insert into [HrReward](RewardDate,HrID,DeptID,StruID,StruType,MoneyIn,MoneyOut,HrMentA,HrMentB,HrMentC,HrFaultA,HrFaultB,HrFaultC,RewardAbout,CorpID,iDateAdd,iDateMod,UserAdd)  values(@RewardDate,@HrID,@DeptID,@StruID,@StruType,@MoneyIn,@MoneyOut,@HrMentA,@HrMentB,@HrMentC,@HrFaultA,@HrFaultB,@HrFaultC,@RewardAbout,@CorpID,@iDateAdd,@iDateMod,@UserAdd )";

                // The HrStaff and HrWage updates run only when the insert reports at least one
                // row, and they receive the full amounts because no earlier values exist.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, sps) >= 1)
                {
                    stateHrStaff_Reward(HrID, HrMentA, HrMentB, HrMentC, HrFaultA, HrFaultB, HrFaultC, corpId);//奖惩人员
                    stateHrWage_Reward("add",RewardDate, HrID, DeptID, StruType, MoneyIn, MoneyOut, HrMentA, HrMentB, HrMentC, HrFaultA, HrFaultB, HrFaultC, corpId);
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
                // The full exception text, including its stack trace, is returned to the caller as
                // the message.
                er.message = ex.ToString();
                er.statusCode = "error";
            }
            return er;
        }

        /// <summary>
        /// Identifies the row by RewardID and the caller's corpId. The update changes money,
        /// counters, StruType, StruID and RewardAbout but not RewardDate, HrID or DeptID.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse er = new EditResponse();
            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                DateTime RewardDate = Convert.ToDateTime(recordDic["RewardDate"]);
                int RewardID = Convert.ToInt32(recordDic["RewardID"]);
                int StruID = Convert.ToInt32(recordDic["StruID"]);
                int HrID = Convert.ToInt32(recordDic["HrID"]);
                int DeptID = Convert.ToInt32(recordDic["DeptID"]);
                int StruType = Convert.ToInt32(recordDic["StruType"]);
                float MoneyIn = Convert.ToSingle(recordDic["MoneyIn"]);
                float MoneyOut = Convert.ToSingle(recordDic["MoneyOut"]);
                int HrMentA = Convert.ToInt32(recordDic["HrMentA"]);
                int HrMentB = Convert.ToInt32(recordDic["HrMentB"]);
                int HrMentC = Convert.ToInt32(recordDic["HrMentC"]);
                int HrFaultA = Convert.ToInt32(recordDic["HrFaultA"]);
                int HrFaultB = Convert.ToInt32(recordDic["HrFaultB"]);
                int HrFaultC = Convert.ToInt32(recordDic["HrFaultC"]);
                string RewardAbout = Convert.ToString(recordDic["RewardAbout"]);
                bool RewardAboutIsOK = false;
                // The same 200-character limit as in Add is checked before the database is read.
                if (RewardAbout.Length > 200)
                {
                    RewardAboutIsOK = true;
                }
                if (RewardAboutIsOK)
                {
                    er.message = "字符超过限制！";
                    er.statusCode = "error";
                    return er;
                }
                string cmdText;
                // The stored row must be read before the update so the old values are still there
                // when deltas are computed.
                cmdText = "select StruType,MoneyIn,MoneyOut,HrID,DeptID,RewardDate,HrMentA,HrMentB,HrMentC,HrFaultA,HrFaultB,HrFaultC from [HrReward] where RewardID=@RewardID and CorpID=@CorpID";
                SqlParameter[] selectSps = new SqlParameter[] { 
                                                                new SqlParameter("@RewardID", RewardID), 
                                                                new SqlParameter("@CorpID", corpId) 
                                                              };
                DataRow dr = DbHelper.ExecuteDataRow(Global.ConnStr, cmdText, selectSps);
                int reHrMentA = Convert.ToInt32(dr["HrMentA"].ToString());
                int reHrMentB = Convert.ToInt32(dr["HrMentB"].ToString());
                int reHrMentC = Convert.ToInt32(dr["HrMentC"].ToString());
                int reHrFaultA = Convert.ToInt32(dr["HrFaultA"].ToString());
                int reHrFaultB = Convert.ToInt32(dr["HrFaultB"].ToString());
                int reHrFaultC = Convert.ToInt32(dr["HrFaultC"].ToString());
                int reStruType = Convert.ToInt32(dr["StruType"].ToString());
                // Stored amounts are parsed as float and widened to double, so they compare and
                // subtract in the same precision as the new float values.
                double reMoneyIn = Convert.ToSingle(dr["MoneyIn"].ToString());
                double reMoneyOut = Convert.ToSingle(dr["MoneyOut"].ToString());

                DateTime now = DateTime.Now;
                SqlParameter[] sps = new SqlParameter[] { 
                                                            new SqlParameter("@RewardID", RewardID), 
                                                            new SqlParameter("@StruID", StruID),
                                                            new SqlParameter("@StruType", StruType), 
                                                            new SqlParameter("@MoneyIn", MoneyIn), 
                                                            new SqlParameter("@MoneyOut", MoneyOut), 
                                                            new SqlParameter("@HrMentA", HrMentA),
                                                            new SqlParameter("@HrMentB", HrMentB),
                                                            new SqlParameter("@HrMentC", HrMentC),
                                                            new SqlParameter("@HrFaultA", HrFaultA),
                                                            new SqlParameter("@HrFaultB", HrFaultB),
                                                            new SqlParameter("@HrFaultC", HrFaultC),
                                                            new SqlParameter("@RewardAbout", RewardAbout),
                                                            new SqlParameter("@CorpID", corpId),  
                                                            new SqlParameter("@iDateMod", now)
                                                        };

                cmdText = "update [HrReward] set StruID=@StruID,StruType=@StruType,MoneyIn=@MoneyIn,MoneyOut=@MoneyOut,HrMentA=@HrMentA,HrMentB=@HrMentB,HrMentC=@HrMentC,HrFaultA=@HrFaultA,HrFaultB=@HrFaultB,HrFaultC=@HrFaultC,RewardAbout=@RewardAbout,iDateMod=@iDateMod where RewardID=@RewardID and CorpID=@CorpID";


                if (DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, sps) >= 1)
                {

                    // The stored HrID, DeptID and RewardDate replace the JSON values because the
                    // update never changes them, so follow-up changes hit the same staff and wage
                    // month the record already affected.
                    HrID = Convert.ToInt32(dr["HrID"].ToString());
                    DeptID = Convert.ToInt32(dr["DeptID"].ToString());
                    RewardDate = Convert.ToDateTime(dr["RewardDate"].ToString());
                    // Staff counters receive the difference between new and old values. Example:
                    // HrMentA going from 2 to 3 adds 1, and HrFaultB going from 1 to 0 adds -1.
                    stateHrStaff_Reward(HrID, HrMentA - reHrMentA, HrMentB - reHrMentB, HrMentC - reHrMentC, HrFaultA - reHrFaultA, HrFaultB - reHrFaultB, HrFaultC - reHrFaultC, corpId);//奖惩人员
                    //薪酬其他处理
                    if (StruType == reStruType)
                    {
                        // A delta update is only made when money keeps the same direction.
                        // Otherwise the old effect is removed in full and the new one added.
                        if ((MoneyIn > 0 && reMoneyIn > 0) || (MoneyOut > 0 && reMoneyOut > 0))
                        {
                            string model = "edit";//代表修改
                            // Example: MoneyIn 100 changed to 150 gives "edit_in" with a delta of
                            // 50. Changed to 80 it gives a delta of -20, which still goes to the
                            // In column because "edit_in" forces that branch.
                            if (MoneyIn > 0 && reMoneyIn > 0)
                            {
                                model = "edit_in";//代表修改薪酬单
                            }
                            else if (MoneyOut == reMoneyOut && MoneyOut > 0)
                            {
                                model = "edit_out";
                            }
                            stateHrWage_Reward(model, RewardDate, HrID, DeptID, StruType, MoneyIn - reMoneyIn, MoneyOut - reMoneyOut, HrMentA - reHrMentA, HrMentB - reHrMentB, HrMentC - reHrMentC, HrFaultA - reHrFaultA, HrFaultB - reHrFaultB, HrFaultC - reHrFaultC, corpId);
                        }
                        else//意思是过去薪酬单完全没有奖惩单的数据
                        {
                            // Example: an old MoneyIn of 100 replaced by a MoneyOut of 40 first
                            // takes 100 back out of the In column with "del", then adds 40 through
                            // the Out branch with "add".
                            stateHrWage_Reward("del", RewardDate, HrID, DeptID, reStruType, reMoneyIn, reMoneyOut, reHrMentA, reHrMentB, reHrMentC, reHrFaultA, reHrFaultB, reHrFaultC, corpId);
                            stateHrWage_Reward("add", RewardDate, HrID, DeptID, StruType, MoneyIn, MoneyOut, HrMentA, HrMentB, HrMentC, HrFaultA, HrFaultB, HrFaultC, corpId);
                        }
                    }
                    else
                    {
                        // A changed StruType means a different HrWage column, so the old amount is
                        // removed from its column and the new amount added to the new one.
                        stateHrWage_Reward("del", RewardDate, HrID, DeptID, reStruType, reMoneyIn, reMoneyOut, reHrMentA, reHrMentB, reHrMentC, reHrFaultA, reHrFaultB, reHrFaultC, corpId);
                        stateHrWage_Reward("add", RewardDate, HrID, DeptID, StruType, MoneyIn, MoneyOut, HrMentA, HrMentB, HrMentC, HrFaultA, HrFaultB, HrFaultC, corpId);
                    }
                    er.message = "";
                    er.statusCode = "ok";
                }
                else
                {
                    er.message = "编辑错误！";
                    er.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                er.message = ex.ToString();
                er.statusCode = "error";
            }
            return er;
        }

        /// <summary>
        /// The row is read before it is deleted because its amounts, counters, staff, department
        /// and date are needed to undo its effect afterwards.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse er = new EditResponse();
            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int RewardID = Convert.ToInt32(recordDic["RewardID"]);
                string cmdText;
                cmdText = "select StruType,MoneyIn,MoneyOut,HrID,DeptID,RewardDate,HrMentA,HrMentB,HrMentC,HrFaultA,HrFaultB,HrFaultC from [HrReward] where RewardID=@RewardID and CorpID=@CorpID";
                SqlParameter[] selectSps = new SqlParameter[] { 
                                                                new SqlParameter("@RewardID", RewardID), 
                                                                new SqlParameter("@CorpID", corpId) 
                                                              };
                DataRow dr = DbHelper.ExecuteDataRow(Global.ConnStr, cmdText, selectSps);
                int reHrMentA = Convert.ToInt32(dr["HrMentA"].ToString());
                int reHrMentB = Convert.ToInt32(dr["HrMentB"].ToString());
                int reHrMentC = Convert.ToInt32(dr["HrMentC"].ToString());
                int reHrFaultA = Convert.ToInt32(dr["HrFaultA"].ToString());
                int reHrFaultB = Convert.ToInt32(dr["HrFaultB"].ToString());
                int reHrFaultC = Convert.ToInt32(dr["HrFaultC"].ToString());
                int reStruType = Convert.ToInt32(dr["StruType"].ToString());
                double reMoneyIn = Convert.ToSingle(dr["MoneyIn"].ToString());
                double reMoneyOut = Convert.ToSingle(dr["MoneyOut"].ToString());
                int HrID = Convert.ToInt32(dr["HrID"].ToString());
                int DeptID = Convert.ToInt32(dr["DeptID"].ToString());
                DateTime RewardDate = Convert.ToDateTime(dr["RewardDate"].ToString());
                SqlParameter[] sps = new SqlParameter[] { 
                                                          new SqlParameter("@RewardID", RewardID), 
                                                          new SqlParameter("@CorpID", corpId) 
                                                        };
                cmdText = "delete  from [HrReward]   where RewardID=@RewardID and CorpID=@CorpID";

                if (DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, sps) >= 1)
                {
                    // The stored counters are negated so the staff totals drop by exactly what
                    // this record added.
                    stateHrStaff_Reward(HrID, -reHrMentA, -reHrMentB, -reHrMentC, -reHrFaultA, -reHrFaultB, -reHrFaultC, corpId);//奖惩人员
                    // Positive stored values are passed with mode "del", and stateHrWage_Reward
                    // negates them itself after choosing the In or Out branch.
                    stateHrWage_Reward("del", RewardDate, HrID, DeptID, reStruType, reMoneyIn, reMoneyOut, reHrMentA, reHrMentB, reHrMentC, reHrFaultA, reHrFaultB, reHrFaultC, corpId);
                    er.message = "";
                    er.statusCode = "ok";
                }
                else
                {
                    er.message = "删除出错";
                    er.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                er.message = ex.ToString();
                er.statusCode = "error";
            }
            return er;
        }

        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse vr = new ViewResponse();
            try
            {
                // This filter key uses the unqualified CorpID, unlike Page, because this query
                // reads only from [HrReward].
                whereDic["CorpID="] = corpId;
                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

                // top(1) returns at most one row, but the result is still serialized as a JSON
                // array.
                string cmdText = string.Format("select top(1) * from [HrReward] {0} ", whereText);
                FileHelper.WriteFile("进入VIEW状态 cmdText=" + cmdText);
                DataTable dt =DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, whereParas);
                vr.data =JsonConvert.SerializeObject(dt, new DataTableConverter());
                vr.message = "";
                vr.statusCode = "ok";  
            }
            catch (Exception ex)
            {
                vr.message = "更新异常 :  " + ex.ToString();
                vr.data = "";
                vr.statusCode = "error";
            }
            return vr;
        }

        /// <summary>
        /// 处理员工状态表
        /// </summary>
        public void stateHrStaff_Reward(int hrId, int hrMentA, int hrMentB, int hrMentC, int hrFaultA, int hrFaultB, int hrFaultC,int corpId)
        {
            SqlParameter[] sps = new SqlParameter[]{ new SqlParameter("@HrFaultA", hrFaultA), 
                                                     new SqlParameter("@HrFaultB", hrFaultB), 
                                                     new SqlParameter("@HrFaultC", hrFaultC), 
                                                     new SqlParameter("@HrMentA", hrMentA), 

                                                     new SqlParameter("@HrMentB", hrMentB), 
                                                     new SqlParameter("@HrMentC", hrMentC), 
                                                     new SqlParameter("@HrID",hrId), 
                                                     new SqlParameter("iDateMod",DateTime.Now),
                                                     new SqlParameter("@CorpID", corpId)
            };
            string sql = "update [HrStaff] set HrFaultA+=@HrFaultA,HrFaultB+=@HrFaultB,HrFaultC+=@HrFaultC,HrMentA+=@HrMentA,HrMentB+=@HrMentB,HrMentC+=@HrMentC ,iDateMod=@iDateMod where HrID=@HrID  and CorpID=@CorpID";
            // The affected-row count is not checked, so when no HrStaff row matches, nothing
            // changes and the caller still reports success.
            DbHelper.ExecuteNonQuery(Global.ConnStr, sql, sps);
        }


        /// <summary>
        /// 处理薪酬单
        /// </summary>
        public void stateHrWage_Reward(string model, DateTime rewardDate, int hrId, int deptId, int struType, double moneyIn, double moneyOut, int HrMentA, int HrMentB, int HrMentC, int HrFaultA, int HrFaultB, int HrFaultC, int corpId)
        {
            FileHelper.WriteFile("薪酬 :"+HrMentA+" "+HrMentB+" "+HrMentC+" "+HrFaultA+" "+HrFaultB+" "+HrFaultC);
            SqlParameter[] sps = new SqlParameter[]{ 
                                                       new SqlParameter("@iYear",rewardDate.Year), 
                                                       new SqlParameter("@iMonth", rewardDate.Month), 
                                                       new SqlParameter("@HrID",hrId),
                                                       new SqlParameter("@CorpID", corpId)
                                                     };
            string sql = "select WageID from [HrWage] where iYear=@iYear and iMonth=@iMonth and HrID=@HrID and CorpID=@CorpID";
            object oWageId = DbHelper.ExecuteScalar<object>(Global.ConnStr, sql, sps);
            // When no wage row exists for that month, NewHrWage.newHrWage creates one before the
            // lookup is repeated. The updates below then match the row by year, month, HrID and
            // CorpID, not by WageID.
            if (oWageId == null)
            {
                NewHrWage.newHrWage(rewardDate, hrId, deptId, corpId);
                oWageId = DbHelper.ExecuteScalar<object>(Global.ConnStr, sql, sps);
            }

            // Value 1 means the In branch and 2 the Out branch. Any positive moneyIn, or the
            // "edit_in" mode, selects In, and everything else selects Out.
            int temp;
            if (moneyIn > 0 || model == "edit_in")
            {
                temp = 1;
            }
            else
            {
                temp = 2;
            }
            // Negation happens after the branch is chosen, so a deleted record with a positive
            // MoneyIn still goes to the In branch and then subtracts its amount.
            if (model == "del") {
                moneyIn = -moneyIn;
                moneyOut = -moneyOut;
                HrMentA = -HrMentA;
                HrMentB = -HrMentB;
                HrMentC = -HrMentC;
                HrFaultA = -HrFaultA;
                HrFaultB = -HrFaultB;
                HrFaultC = -HrFaultC;
            }
            if (temp == 1)
            {
                string str;
                // A StruType value outside the enum falls back to WageOtherIn.
                switch ((STRUTYPE)struType)
                {
                    case STRUTYPE.Att:
                        str = "WageAttIn";
                        break;
                    case STRUTYPE.Job:
                        str = "WageJobIn";
                        break;
                    case STRUTYPE.Other:
                        str = "WageOtherIn";
                        break;
                    case STRUTYPE.Cash:
                        str = "WageCash";
                        break;
                    case STRUTYPE.Agent:
                        str = "WageAgent";
                        break;
                    default:
                        str = "WageOtherIn";
                        break;

                }
                // The merit and fault counters are updated in whichever branch runs, so each call
                // applies them once.
                SqlParameter[] sps1 = new SqlParameter[]{
                                                    new SqlParameter("@iYear",rewardDate.Year), 
                                                    new SqlParameter("@iMonth", rewardDate.Month), 
                                                    new SqlParameter("@HrID", hrId), 
                                                    new SqlParameter("@WageMentA", HrMentA), 
                                                    new SqlParameter("@WageMentB", HrMentB), 
                                                    new SqlParameter("@WageMentC", HrMentC), 
                                                    new SqlParameter("@WageFaultA", HrFaultA),
                                                    new SqlParameter("@WageFaultB", HrFaultB), 
                                                    new SqlParameter("@WageFaultC", HrFaultC),
                                                    new SqlParameter("@CorpID", corpId), 
                                                    new SqlParameter("@iDateMod",DateTime.Now),
                                                    new SqlParameter("@Money", moneyIn)
                                                  };
                // Cash income raises WageTotal and WageCash but not WagePaid. Example: a Cash
                // MoneyIn of 100 adds 100 to WageTotal and WageCash only.
                if ((STRUTYPE)struType == STRUTYPE.Cash)
                {
                     sql = string.Format("update [HrWage] set WageTotal+=@Money, {0}+=@Money,WageMentA+=@WageMentA,WageMentB+=@WageMentB,WageMentC+=@WageMentC,WageFaultA+=@WageFaultA,WageFaultB+=@WageFaultB,WageFaultC+=@WageFaultC, iDateMod=@iDateMod where HrID=@HrID and iMonth=@iMonth and  iYear=@iYear and CorpID=@CorpID", str);
                }
                else
                {
                    // Other income raises WageTotal, WagePaid and the chosen column. Example: an
                    // Att MoneyIn of 100 adds 100 to WageTotal, WagePaid and WageAttIn.
                    sql = string.Format("update [HrWage] set WageTotal+=@Money,WagePaid+=@Money,{0}+=@Money,WageMentA+=@WageMentA,WageMentB+=@WageMentB,WageMentC+=@WageMentC,WageFaultA+=@WageFaultA,WageFaultB+=@WageFaultB,WageFaultC+=@WageFaultC, iDateMod=@iDateMod where HrID=@HrID and iMonth=@iMonth and  iYear=@iYear and CorpID=@CorpID", str);
                }
                FileHelper.WriteFile("SQL:" + sql);
                DbHelper.ExecuteNonQuery(Global.ConnStr, sql, sps1);
            }
            else
            {
                string str;
                // Cash and Agent map to the same column names as in the In branch, so income and
                // deductions of those types accumulate in one column.
                switch ((STRUTYPE)struType)
                {
                    case STRUTYPE.Att:
                        str = "WageAttOut";
                        break;
                    case STRUTYPE.Job:
                        str = "WageJobOut";
                        break;
                    case STRUTYPE.Other:
                        str = "WageOtherOut";
                        break;
                    case STRUTYPE.Cash:
                        str = "WageCash";
                        break;
                    case STRUTYPE.Agent:
                        str = "WageAgent";
                        break;
                    default:
                        str = "WageOtherOut";
                        break;

                }
                SqlParameter[] sps1 = new SqlParameter[]{
                                                    new SqlParameter("@iYear",rewardDate.Year), 
                                                    new SqlParameter("@iMonth", rewardDate.Month), 
                                                    new SqlParameter("@HrID", hrId), 
                                                    new SqlParameter("@CorpID", corpId),
                                                    new SqlParameter("@WageMentA", HrMentA), 
                                                    new SqlParameter("@WageMentB", HrMentB), 
                                                    new SqlParameter("@WageMentC", HrMentC), 
                                                    new SqlParameter("@WageFaultA", HrFaultA),
                                                    new SqlParameter("@WageFaultB", HrFaultB), 
                                                    new SqlParameter("@WageFaultC", HrFaultC),
                                                    new SqlParameter("@iDateMod",DateTime.Now),
                                                    new SqlParameter("@Money", moneyOut)
                                                  };
                // An Agent deduction adds to WageAgent and lowers WagePaid but leaves WageTotal
                // unchanged.
                if ((STRUTYPE)struType == STRUTYPE.Agent)
                {
                    sql = string.Format("update [HrWage] set  {0}+=@Money,WagePaid-=@Money,WageMentA+=@WageMentA,WageMentB+=@WageMentB,WageMentC+=@WageMentC,WageFaultA+=@WageFaultA,WageFaultB+=@WageFaultB,WageFaultC+=@WageFaultC, iDateMod=@iDateMod where HrID=@HrID and iMonth=@iMonth and  iYear=@iYear and CorpID=@CorpID", str);
                }
                else
                {
                    // Other deductions add to their Out column and lower both WageTotal and
                    // WagePaid. Example: a Job MoneyOut of 30 adds 30 to WageJobOut and takes 30
                    // off WageTotal and WagePaid.
                    sql = string.Format("update [HrWage] set  {0}+=@Money,WageTotal-=@Money,WagePaid-=@Money,WageMentA+=@WageMentA,WageMentB+=@WageMentB,WageMentC+=@WageMentC,WageFaultA+=@WageFaultA,WageFaultB+=@WageFaultB,WageFaultC+=@WageFaultC, iDateMod=@iDateMod where HrID=@HrID and iMonth=@iMonth and  iYear=@iYear and CorpID=@CorpID", str);

                }
                DbHelper.ExecuteNonQuery(Global.ConnStr, sql, sps1);
            }
        }
    }
}
