/*
 * Handles overtime and time-off (加班调休) records in the [HrExtra] table, and keeps two running
 * totals in step with them: the employee's used time-off (HrStaff.HrExtraOut) and the monthly
 * hourly-wage figures in [HrWage]. Page and View build their WHERE text through ParshHelper,
 * always scoped to the caller's corpId, and return the rows as JSON inside a response object. Add,
 * Edit and Delete each change one [HrExtra] row first and then, only if a row was affected, call
 * stateHrstaff_hrExtra or stateHrstaff_hrWage with the amount that row adds or takes away. A
 * record with ExtraHolsOut > 0 counts against the time-off total; otherwise its hours and money
 * count against the wage month of its ExtraDate.
 */
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace prileVex.Hr
{
    /// <summary>
    /// 加班调休  抽象类
    /// </summary>
    internal abstract class ExtraOut : BaseService
    {
        /// <summary>
        /// 分页查询
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="corpId"></param>
        /// <param name="whereDic"></param>
        /// <param name="orderDic"></param>
        /// <returns></returns>
        protected override prileVex.Helper.PageResponse Page(int pageIndex, int pageSize, int corpId,
          Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {

            PageResponse response = new PageResponse();
            // Row numbers are 1-based and inclusive; for example pageIndex 3 with pageSize 20
            // gives rows 41 to 60.
            int totalMinCount = pageSize * (pageIndex - 1) + 1; //这一页结果集的第一条记录

            // A page index of zero or less would give a start row of 1 or lower (pageIndex 0,
            // pageSize 20 gives -19), so it is clamped to the first page.
            if (pageIndex <= 0)
            {
                totalMinCount = 1;
            }

            // With the clamped start of 1 and pageSize 20 the end row is 20, so an index at or
            // below zero returns the first page.
            int totalMaxCount = totalMinCount + pageSize - 1; //这一页结果集的最后一条记录



            //当whereDic中不包含CorpID时，添加corpId和加班记录状态过滤
            whereDic["[HrExtra].CorpID="] = corpId;
            // The ExtraType = 2 filter is added unless the caller's dictionary already holds the
            // exact key "ExtraType=". The corp filter above is always written, replacing any
            // CorpID value the caller put under the same key.
            if (!(whereDic.Keys.Contains("ExtraType=")))
            {
                whereDic.Add("[HrExtra].ExtraType=", 2);
            }

            //1.转换筛选条件 
            string strWhereAnd = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

            //2.转换排序条件
            string strOrderText = ParshHelper.CreateOrderText(orderDic);
            // ROW_NUMBER() needs an ORDER BY, so when the caller gives no sort the newest
            // ExtraDate comes first.
            if (strOrderText == string.Empty)
            {
                strOrderText = "order by ExtraDate Desc";
            }

            //3.计算总行数
            string sqlCount = string.Format(@"select count(0)  from  [HrExtra] {0}",
           strWhereAnd);

            int iCount = 0;
            // The count query uses the same WHERE text and parameters as the page query, so
            // rowCount is the total match count across all pages and not the size of this page.
            iCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlCount, whereParas);
            FileHelper.WriteFile("读取页面开始" + sqlCount);
            // When nothing matches, the method returns early with status "ok" and zero counts;
            // data is never set in this case.
            if (iCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 0;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }
            //4.分页查询 
            SqlParameter[] parms ={                  
                                    new SqlParameter("@RowStart",totalMinCount), 
                                    new SqlParameter("@RowEnd",totalMaxCount),//  获取<RowStart和>TowEnd中间的结果集  
                               };
            // The inner query numbers every matching row in the chosen order, and the outer query
            // keeps only the rows in the requested range. The select list also returns a constant
            // 0 as its sixth column, between ExtraHour and ExtraHolsIn.
            string sql = string.Format(@"select ExtraDate,ExtraTagID,HrID,DeptID,ExtraHour,0,ExtraHolsIn,ExtraHolsOut,ExtraMoneyIn,ExtraMoneyOut,ExtraChk,iDateAdd,UserAdd,ExtraID,ExtraAbout   from (select row_number() over ({0}) as RowIndex,ExtraDate,ExtraTagID, HrID,DeptID,ExtraHour,ExtraHolsIn,ExtraHolsOut,ExtraMoneyIn,ExtraMoneyOut,ExtraChk,[HrExtra].iDateAdd as iDateAdd,ExtraID,UserAdd,ExtraAbout  from [HrExtra]  {1}) as t where t.RowIndex between @RowStart and @RowEnd",
             strOrderText, strWhereAnd);
            try
            {
                // The paging parameters are joined to the WHERE parameters so that one command
                // carries both sets; their names must not clash.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, parms.Concat(whereParas).ToArray());
                // The DataTable is serialised to a JSON string, and rowCount holds the total count
                // from the earlier query rather than the number of rows in dt.
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = iCount;
                response.columnCount = dt.Columns.Count;

            }
            catch (SqlException ex)
            {
                response.statusCode = "error";
                response.message = ex.ToString();
                // The status and message set on response are not returned from here; the caller
                // gets a new Exception that carries only the SQL error's message.
                throw new Exception(ex.Message);
            }

            return response;
        }

        /// <summary>
        /// 具体的查询方法
        /// </summary>
        /// <param name="whereDic">查询条件集合</param> 
        /// <param name="corpId">企业Id</param>
        /// <returns></returns>
        protected override prileVex.Helper.ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            // Returns at most one [HrExtra] row that matches the caller's filters within corpId,
            // as JSON. An empty table still gives status "ok".
            ViewResponse response = new ViewResponse();
            try
            {
                // The key has no [HrExtra]. prefix because this query reads a single table with no
                // join.
                whereDic["CorpID="] = corpId;
                string strWhereAnd = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string sqlSelect = string.Format(@"select top(1) * from [HrExtra] {0} ",
                    strWhereAnd);
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sqlSelect, whereParas);
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                // Any failure, including bad filter input, is reported through the response with
                // empty data instead of being thrown.
                response.message = ex.ToString();
                response.data = "";
                response.statusCode = "error";
            }

            return response;
        }

        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="recordJson">添加记录的Json字符串</param>
        /// <param name="corpId">企业Id</param>
        /// <returns></returns>
        protected override prileVex.Helper.EditResponse Add(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            // Parses the posted JSON into a dictionary, checks string lengths and the time-off
            // balance, inserts the row, and then updates either the time-off total or the wage
            // month. Every early rejection returns status "error" with a message and writes
            // nothing to the database.
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                // Each of these keys must be present and convertible; a missing key or a bad value
                // throws, and the outer catch turns that into an "error" response.
                DateTime ExtraDate = Convert.ToDateTime(dic["ExtraDate"]);
                DateTime ExtraStart = Convert.ToDateTime(dic["ExtraStart"]);
                DateTime ExtraEnd = Convert.ToDateTime(dic["ExtraEnd"]);
                int HrID = Convert.ToInt32(dic["HrID"]);
                int DeptID = Convert.ToInt32(dic["DeptID"]);
                int ExtraTagID = Convert.ToInt32(dic["ExtraTagID"]);
                float ExtraHour = Convert.ToSingle(dic["ExtraHour"]);
                float ExtraHolsOut = Convert.ToSingle(dic["ExtraHolsOut"]);
                float ExtraMoneyOut = Convert.ToSingle(dic["ExtraMoneyOut"]);
                string ExtraAbout = Convert.ToString(dic["ExtraAbout"]);
                string UserAdd = Convert.ToString(dic["UserAdd"]);

                bool isMaxLen = false;
                // The limits are 200 characters for ExtraAbout and 10 for UserAdd; a longer value
                // rejects the whole request before any database work.
                if (ExtraAbout.Length > 200 || UserAdd.Length > 10)
                {
                    isMaxLen = true;

                }

                if (isMaxLen)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }
                //调 休时 需要处理员工的已调休量字段  hrholsHrSum
                if (ExtraHolsOut > 0)
                {
                    // The per-corp setting decides how time-off is treated. 0 rejects the request,
                    // 2 requires the employee's balance to cover it, and any other value lets the
                    // record through without a balance check.
                    int Extra = SysParameterChk.getSysParameterChk("IsExtraOutAfterExtraIn", corpId);
                    //进入之前判断调休余额是否能使得可调休量负数
                    if (Extra == 0)
                    {
                        response.message = "新增失败，没有找到允许先调休后加班状态数据";
                        response.statusCode = "error";
                        return response;
                    }
                    if (2 == Extra)
                    {
                        //查询该员工的加班、调休余额
                        SqlParameter[] parms = new SqlParameter[]{
                                  new SqlParameter("@HrID",HrID),
                                  new SqlParameter("@CorpID",corpId),
                                 };
                        string sql = @"select HrExtraOut,HrExtraIn from [HrStaff] where HrID=@HrID AND CorpID=@CorpID";
                        DataRow row = DbHelper.ExecuteDataRow(Global.ConnStr, sql, parms);
                        float oldHrExtraOut = Convert.ToSingle(row["HrExtraOut"].ToString());
                        float oldHrExtraIn = Convert.ToSingle(row["HrExtraIn"].ToString());
                        // Worked case: HrExtraIn 10, HrExtraOut 8 and a request of 3 gives 8 + 3 =
                        // 11 > 10, so the request is rejected.
                        if (oldHrExtraOut + ExtraHolsOut > oldHrExtraIn)
                        {
                            // The message reports the remaining balance, In minus Out, which is 2
                            // in the case above.
                            float HrExtraIn = oldHrExtraIn - oldHrExtraOut;
                            response.message = string.Format("新增失败，当前最大调休工时为{0}时，您此次更改将导致该员工的可调休工时小于已经调休工时，但程序设置不允许超出可调休工时！", HrExtraIn);
                            response.statusCode = "error";
                            return response;
                        }

                    }

                }


                #region 生成HrExtra记录参数
                // New records are always stored with ExtraType 2 and ExtraChk 2, and with
                // ExtraHolsIn and ExtraMoneyIn set to 0; the JSON supplies only the outgoing
                // amounts.
                DateTime now = DateTime.Now;
                float holsIn = 0;
                int ExtraChk = 2;
                int ExtraType = 2;

                SqlParameter[] parms_Add ={       
                                new SqlParameter("@ExtraDate",ExtraDate),       
                                new SqlParameter("@ExtraType",ExtraType),       
                                new SqlParameter("@ExtraStart",ExtraStart),       
                                new SqlParameter("@ExtraEnd",ExtraEnd),       
                                new SqlParameter("@HrID",HrID), 
                                new SqlParameter("@DeptID",DeptID),
                                new SqlParameter("@ExtraTagID",ExtraTagID),  
                                new SqlParameter("@ExtraHour",ExtraHour),
                                new SqlParameter("@ExtraHolsIn",holsIn),
                                new SqlParameter("@ExtraHolsOut",ExtraHolsOut),
                                new SqlParameter("@ExtraMoneyIn",holsIn),  
                                new SqlParameter("@ExtraMoneyOut",ExtraMoneyOut),
                                new SqlParameter("@ExtraAbout",ExtraAbout),
                                new SqlParameter("@ExtraChk",ExtraChk), 
                                new SqlParameter("@CorpID",corpId),   
                                new SqlParameter("@iDateAdd",now),   
                                new SqlParameter("@iDateMod",now),  
                                new SqlParameter("@UserAdd",UserAdd),      
       };

                string sqlInsert = @"insert into [HrExtra](ExtraDate,ExtraType,ExtraStart,ExtraEnd,HrID,DeptID,ExtraTagID,ExtraHour,ExtraHolsIn,ExtraHolsOut,ExtraMoneyIn,ExtraMoneyOut,ExtraAbout,ExtraChk,CorpID,iDateAdd,iDateMod,UserAdd)  values(@ExtraDate,@ExtraType,@ExtraStart,@ExtraEnd,@HrID,@DeptID,@ExtraTagID,@ExtraHour,@ExtraHolsIn,@ExtraHolsOut,@ExtraMoneyIn,@ExtraMoneyOut,@ExtraAbout,@ExtraChk,@CorpID,@iDateAdd,@iDateMod,@UserAdd )";
                #endregion

                if (DbHelper.ExecuteNonQuery(Global.ConnStr, sqlInsert, parms_Add) >= 1)
                {
                    // A record with no time-off is paid out, so its hours and money go to the wage
                    // month of ExtraDate. Otherwise ExtraHolsOut is added to the employee's used
                    // time-off.
                    if (ExtraHolsOut <= 0)
                    {
                        //处理计时工资信息
                        stateHrstaff_hrWage(HrID, DeptID, ExtraDate, ExtraHour, ExtraMoneyOut, corpId);

                    }
                    else
                    {
                        //处理可调休 员工信息
                        stateHrstaff_hrExtra(HrID, ExtraHolsOut, corpId);
                    }
                    response.message = "";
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
                response.message = ex.ToString();
                response.statusCode = "error";
            }

            return response;
        }

        /// <summary>
        /// 编辑
        /// </summary> 
        protected override prileVex.Helper.EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            // Updates a record and then applies to the totals only the difference between its old
            // and new values. The old values are read from the database, not taken from the JSON.
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                int ExtraID = Convert.ToInt32(dic["ExtraID"]);
                int HrID = Convert.ToInt32(dic["HrID"]);
                int DeptID = Convert.ToInt32(dic["DeptID"]);
                int ExtraTagID = Convert.ToInt32(dic["ExtraTagID"]);
                float ExtraHour = Convert.ToSingle(dic["ExtraHour"]);
                float ExtraHolsOut = Convert.ToSingle(dic["ExtraHolsOut"]);
                float ExtraMoneyOut = Convert.ToSingle(dic["ExtraMoneyOut"]);
                string ExtraAbout = Convert.ToString(dic["ExtraAbout"]);

                bool isMaxLen = false;
                // Only ExtraAbout is checked here because UserAdd is not part of an edit.
                if (ExtraAbout.Length > 200)
                {
                    isMaxLen = true;

                }

                if (isMaxLen)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }

                //1 从数据库中查询出旧的加班调休记录
                SqlParameter[] parms ={                  
                                    new SqlParameter("@ExtraID",ExtraID),
                                    new SqlParameter("@CorpID",corpId),
                                 };
                // The stored hours, time-off and money are needed to work out deltas, and the
                // stored ExtraDate picks the wage month, since the update below never changes the
                // date.
                string sql = @"select ExtraHour,ExtraHolsOut,ExtraMoneyOut,ExtraDate from [HrExtra] where ExtraID=@ExtraID and CorpID=@CorpID";

                DataRow row = DbHelper.ExecuteDataRow(Global.ConnStr, sql, parms);
                float oldExtraHour = Convert.ToSingle(row["ExtraHour"].ToString());
                float oldExtraHolsOut = Convert.ToSingle(row["ExtraHolsOut"].ToString());
                float oldExtraMoneyOut = Convert.ToSingle(row["ExtraMoneyOut"].ToString());
                DateTime oldExtraDate = Convert.ToDateTime(row["ExtraDate"].ToString());

                //调 休时 需要处理员工的已调休量字段  hrholsHrSum
                if (ExtraHolsOut > 0)
                {
                    int Extra = SysParameterChk.getSysParameterChk("IsExtraOutAfterExtraIn", corpId);
                    //进入之前判断调休余额是否能使得可调休量负数
                    if (Extra == 0)
                    {
                        response.message = "新增失败，没有找到允许先调休后加班状态数据";
                        response.statusCode = "error";
                        return response;
                    }
                    if (2 == Extra)
                    {
                        //查询该员工的加班、调休余额
                        SqlParameter[] parmsHrStaff = new SqlParameter[]{
                                  new SqlParameter("@HrID",HrID),
                                  new SqlParameter("@CorpID",corpId),
                                 };
                        string sqlHrStaff = @"select HrExtraOut,HrExtraIn from [HrStaff] where HrID=@HrID AND CorpID=@CorpID";
                        DataRow rowHrStaff = DbHelper.ExecuteDataRow(Global.ConnStr, sqlHrStaff, parmsHrStaff);
                        float oldHrExtraOut = Convert.ToSingle(rowHrStaff["HrExtraOut"].ToString());
                        float oldHrExtraIn = Convert.ToSingle(rowHrStaff["HrExtraIn"].ToString());
                        // The record's old time-off is already inside HrExtraOut, so only the
                        // increase is checked. With In 10, Out 8 including this record's 2, a new
                        // value of 4 gives 8 + 4 - 2 = 10, which is not above 10, so the edit is
                        // allowed.
                        if (oldHrExtraOut + ExtraHolsOut - oldExtraHolsOut > oldHrExtraIn)
                        {
                            float HrExtraIn = oldHrExtraIn - oldHrExtraOut;
                            response.message = string.Format("编辑失败，当前最大调休工时为{0}时，您此次更改将导致该员工的可调休工时小于已经调休工时，但程序设置不允许超出可调休工时！", HrExtraIn);
                            response.statusCode = "error";
                            return response;
                        }

                    }

                }

                #region 生成SQL语句及参数
                // Edited records get ExtraChk 3. ExtraDate, HrID, DeptID and ExtraStart/ExtraEnd
                // are not in the SET list, so they keep their stored values.
                int ExtraChk = 3;
                DateTime now = DateTime.Now;
                SqlParameter[] parms_Update ={                  
                                    new SqlParameter("@ExtraID",ExtraID), 
                                    new SqlParameter("@ExtraTagID",ExtraTagID),                                    
                                    new SqlParameter("@ExtraHour",ExtraHour),
                                    new SqlParameter("@ExtraHolsOut",ExtraHolsOut),
                                    new SqlParameter("@ExtraMoneyOut",ExtraMoneyOut),    
                                    new SqlParameter("@ExtraAbout",ExtraAbout),    
                                    new SqlParameter("@ExtraChk",ExtraChk),  
                                    new SqlParameter("@CorpID",corpId),  
                                    new SqlParameter("@iDateMod",now), 
             };

                sql = @"update [HrExtra] set " +
                                                   @"ExtraTagID=@ExtraTagID,ExtraHour=@ExtraHour,ExtraHolsOut=@ExtraHolsOut,ExtraMoneyOut=@ExtraMoneyOut,ExtraAbout=@ExtraAbout,ExtraChk=@ExtraChk,iDateMod=@iDateMod" +
                                                   @" where ExtraID=@ExtraID and CorpID=@CorpID ";

                #endregion


                if (DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parms_Update) >= 1)
                {
                    //若更新的转调休=0，则更新Wage表，否则更新staff表
                    if (0 < ExtraHolsOut)
                    {
                        // When a paid record becomes time-off, its old hours and money are taken
                        // back out of the wage month. For example, old 3 hours and 60 money with
                        // new time-off 2 gives wage -3/-60 and time-off +2.
                        if (0 >= oldExtraHolsOut)
                        {
                            stateHrstaff_hrWage(HrID, DeptID, oldExtraDate, -oldExtraHour, -oldExtraMoneyOut, corpId);
                        }
                        // This one call covers both cases. If the old time-off was positive it
                        // adds only the difference; if it was zero, new minus old is simply the
                        // new amount.
                        stateHrstaff_hrExtra(HrID, ExtraHolsOut - oldExtraHolsOut, corpId);
                    }
                    else
                    {
                        if (0 < oldExtraHolsOut)
                        {
                            // When a time-off record becomes paid, the new hours and money go to
                            // the wage month of the stored date, and all of the old time-off is
                            // handed back.
                            stateHrstaff_hrWage(HrID, DeptID, oldExtraDate, ExtraHour, ExtraMoneyOut, corpId);
                            stateHrstaff_hrExtra(HrID, -oldExtraHolsOut, corpId);
                        }
                        else
                        {
                            // When the record was paid both before and after, only the changes in
                            // hours and money are applied; for example 3 to 5 hours adds 2.
                            stateHrstaff_hrWage(HrID, DeptID, oldExtraDate, ExtraHour - oldExtraHour, ExtraMoneyOut - oldExtraMoneyOut, corpId);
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
                response.message = ex.ToString();
                response.statusCode = "error";
            }

            return response;
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="recordJson"></param>
        /// <param name="corpId"></param>
        /// <returns></returns> 
        protected override prileVex.Helper.EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            // Deletes one record and reverses its effect on whichever total it had counted
            // against.
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                int ExtraID = Convert.ToInt32(dic["ExtraID"]);

                //查询出该条记录 
                string sqlSelect = string.Format(@"select * from [HrExtra] where ExtraID={0} and CorpID={1}",
                                                                 ExtraID,
                                                                   corpId
                       );
                // The row is read before it is deleted so that its employee, department, date and
                // amounts are still there for the reversal.
                DataRow row1 = DbHelper.ExecuteDataRow(Global.ConnStr, sqlSelect);
                int oldHrID = Convert.ToInt32(row1["HrID"].ToString());
                int DeptID = Convert.ToInt32(row1["DeptID"].ToString());
                DateTime oldDate = Convert.ToDateTime(row1["ExtraDate"].ToString());
                float oldHolsOut = Convert.ToSingle(row1["ExtraHolsOut"].ToString());
                float oldExtraHour = Convert.ToSingle(row1["ExtraHour"].ToString());
                float oldExtraMoneyOut = Convert.ToSingle(row1["ExtraMoneyOut"].ToString());
                //从HrExtra表中删除记录
                SqlParameter[] parms ={                  
                                    new SqlParameter("@ExtraID",ExtraID), 
                                    new SqlParameter("@CorpID",corpId),
                                 };
                sqlSelect = @"delete [HrExtra] where ExtraID=@ExtraID and CorpID=@CorpID ";

                // The reversal mirrors Add: time-off above zero is subtracted from HrExtraOut, and
                // otherwise the hours and money are taken back out of the wage month of the
                // record's date.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, sqlSelect, parms) >= 1)
                {
                    //若更新的转调休>0，则更新Staff表，否则更新Wage表
                    if (0 < oldHolsOut)
                    {
                        stateHrstaff_hrExtra(oldHrID, 0 - oldHolsOut, corpId);
                    }
                    else
                    {
                        stateHrstaff_hrWage(oldHrID, DeptID, oldDate, -oldExtraHour, -oldExtraMoneyOut, corpId);
                    }
                    response.message = "";
                    response.statusCode = "ok";
                }
                else
                {
                    response.message = "删除失败，没有找到对应数据";
                    response.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                response.message = ex.ToString();
                response.statusCode = "error";
            }

            return response;
        }


        /// <summary>
        /// 保存加班记录时处理HrStaff表 
        /// 处理HrStaff表 
        /// </summary>
        /// <param name="hrId"></param>
        /// <param name="hrExtraOut"></param>
        /// <param name="corpId"></param>
        public void stateHrstaff_hrExtra(int hrId, float hrExtraOut, int corpId)
        {
            // hrExtraOut is a signed delta added to HrStaff.HrExtraOut, so callers pass negative
            // values to hand time-off back.
            SqlParameter[] parms ={                  
                                    new SqlParameter("@HrExtraOut",hrExtraOut), 
                                    new SqlParameter("@HrID",hrId),
                                    new SqlParameter("iDateMod",DateTime.Now),
                                    new SqlParameter("@CorpID",corpId), 
                                 };


            string sql = @"update [HrStaff] set HrExtraOut+=@HrExtraOut,iDateMod=@iDateMod where HrID=@HrID  and CorpID=@CorpID";

            DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parms);

            SqlParameter[] parms1 ={  
                                               new SqlParameter("@CorpID",corpId), 
             };
            // After HrStaff changes, the HrStaff row in synModule is stamped with the server time,
            // and UpdateSyncState is then called for the corp.
            sql = @"update [synModule] set ServerTime=Getdate() where TableName='HrStaff' and CorpID=@CorpID ";
            DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, parms1);

            UpdateSyncState.updateSyncState(corpId, true);

        }

        /// <summary>
        /// 保存加班记录时处理HrWage表的计时信息                 
        /// </summary>
        /// <param name="hrId"></param>
        /// <param name="deptId"></param>
        /// <param name="date"></param>
        /// <param name="extraOutHour"></param>
        /// <param name="extraOut"></param>
        /// <param name="corpId"></param>
        public void stateHrstaff_hrWage(int hrId, int deptId, DateTime date, float extraOutHour, float extraOut, int corpId)
        {
            //根据日期 查询 本月计时工资信息  HrWage表
            SqlParameter[] parms ={                  
                                    new SqlParameter("@iYear",date.Year), 
                                    new SqlParameter("@iMonth",date.Month),
                                    new SqlParameter("@HrID",hrId),  
                                    new SqlParameter("@CorpID",corpId),
                                 };

            // Looks for the employee's [HrWage] row for the year and month of date. If none
            // exists, NewHrWage.newHrWage creates one, so that the UPDATE below has a row to
            // change.
            string sql = @"select WageID from [HrWage] where iYear=@iYear and iMonth=@iMonth and HrID=@HrID and CorpID=@CorpID";

            //新加班日期与 现在不同月的处理  
            if (null == DbHelper.ExecuteScalar<object>(Global.ConnStr, sql, parms))
            {
                //为该 员工生成一条HrWage信息 
                NewHrWage.newHrWage(date, hrId, deptId, corpId);
                //再次查找
                DbHelper.ExecuteScalar<object>(Global.ConnStr, sql, parms);
            }


            //处理该月的计时工资 
            int iYear = date.Year;
            int iMonth = date.Month;
            // The year and month come from the record's date, not from today, so the amounts go to
            // the month the overtime belongs to.
            SqlParameter[] parmsWage ={                        
                                    new SqlParameter("@WageExtraOutHour",extraOutHour),
                                    new SqlParameter("@WageExtraOut",extraOut),
                                    new SqlParameter("@HrID",hrId),
                                    new SqlParameter("@iYear",iYear), 
                                    new SqlParameter("@iMonth",iMonth),
                                    new SqlParameter("iDateMod",DateTime.Now),
                                    new SqlParameter("@CorpID",corpId), 
                                 };
            // Paid overtime moves money out of WagePaid into WageExtraOut. For example, extraOut
            // 60 lowers WagePaid by 60 and raises WageExtraOut by 60. Negative arguments undo
            // this, which is how Edit and Delete reverse a record.
            sql = @"update [HrWage] set " +
                                                @" WagePaid-=@WageExtraOut, WageExtraOut+=@WageExtraOut,WageExtraOutHour+=@WageExtraOutHour,iDateMod=@iDateMod" +
                                                @" where iYear=@iYear and iMonth=@iMonth and HrID=@HrID  and CorpID=@CorpID";

            DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parmsWage);

        }

    }
}
