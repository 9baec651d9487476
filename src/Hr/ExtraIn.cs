/*
 * Lists, views, adds, edits and deletes rows of the HrExtra table for one corp, and keeps running
 * totals in HrStaff and HrWage in step with each row. Add, Edit and Delete turn the record JSON
 * into a dictionary and write HrExtra. Only after that write affects a row do they call one of two
 * totals helpers. A row whose ExtraHolsIn is positive is counted in HrStaff.HrExtraIn through
 * stateHrstaff_hrExtra; any other row has its hours and money counted in that month's HrWage
 * through stateHrstaff_hrWage. Edit and Delete read the stored row first, so the totals can be
 * moved by differences or reversed. Every statement is a separate DbHelper call on Global.ConnStr.
 */
using System.Collections.Generic;
using System;
using System.Data.SqlClient;
using System.Data;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using prileVex.Helper;
using System.Text;
using System.Linq;
using System.Linq.Expressions;

namespace prileVex.Hr
{
    /// <summary>
    /// Base for PcExtraIn and PhoneExtraIn, which declare no members of their own, so both run
    /// exactly these overrides of BaseService's Page, View, Add, Edit and Delete.
    /// </summary>
    abstract class ExtraIn : BaseService
    {
        #region 基础逻辑
        // 获取页面方法
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, Object> whereDic, Dictionary<string, Object> orderDic)
        {
            PageResponse pageResponse = new PageResponse();
            // Forces the corp filter to the caller's corpId, replacing any value the caller put
            // under the same key; the key carries column and operator in the form
            // ParshHelper.CreateWhereText consumes.
            whereDic["[HrExtra].CorpID="] = corpId;
            //标记查询加班
            if (!whereDic.Keys.Contains("ExtraType="))
            {
                // Added only when the caller's filter has no key spelled exactly "ExtraType="; 1
                // is the type Add writes for every new row.
                whereDic.Add("[HrExtra].ExtraType=", 1);
            }
            string whereStr = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderStr = ParshHelper.CreateOrderText(orderDic);
            // The fallback sorts newest ExtraDate first. It also supplies the over clause of
            // row_number() below, so that clause is never empty.
            if (orderStr == string.Empty)
            {
                orderStr = "order by ExtraDate Desc";
            }
            StringBuilder sqlTxt = new StringBuilder();
            // The count uses the same where text and parameters as the page query, so rowCount is
            // the total of matching rows, not of this page.
            sqlTxt.AppendFormat("select count(0)  from  [HrExtra]  {0}", whereStr);
            string sqlTxtStr = sqlTxt.ToString();
            int rowCount = 0;
            rowCount = DbHelper.ExecuteScalar<Int32>(Global.ConnStr, sqlTxtStr, whereParas);
            FileHelper.WriteFile("读取页面开始");
            // With no matching rows the page query is skipped and an ok response is returned with
            // data left unset.
            if (rowCount <= 0)
            {
                pageResponse.rowCount = 0;
                pageResponse.columnCount = 0;
                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                return pageResponse;
            }
            // Row bounds are 1-based and inclusive to match row_number() and between: pageIndex 3,
            // pageSize 20 gives rows 41 to 60. A pageIndex of 0 or less falls back to row 1, the
            // first page.
            int rowStart = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
                rowStart = 1;
            int rowEnd = rowStart + pageSize - 1;
            SqlParameter[] parms = new SqlParameter[]
            {
                new SqlParameter("@RowStart",rowStart),
                new SqlParameter("@RowEnd",rowEnd)
            };
            sqlTxt = new StringBuilder();
            // The outer select emits a constant 0 as the sixth column, right after ExtraHour;
            // columnCount counts it.
            sqlTxt.Append("select ExtraDate,ExtraTagID,HrID,DeptID,ExtraHour,0,ExtraHolsIn,ExtraHolsOut,ExtraMoneyIn,ExtraMoneyOut,ExtraChk,iDateAdd,UserAdd,ExtraID,ExtraAbout ");
            // The where text sits inside the subquery, so rows are filtered before they are
            // numbered and RowIndex counts only matching rows.
            sqlTxt.AppendFormat(" from (select row_number() over ({0}) as RowIndex,ExtraDate,ExtraTagID,HrID, DeptID,ExtraHour,ExtraHolsIn,ExtraHolsOut,ExtraMoneyIn,ExtraMoneyOut,ExtraChk,[HrExtra].iDateAdd as iDateAdd,ExtraID,UserAdd,ExtraAbout ", orderStr);
            sqlTxt.AppendFormat(" from [HrExtra]    {0}) as t where t.RowIndex between @RowStart and @RowEnd", whereStr);
            sqlTxtStr = sqlTxt.ToString();

            try
            {
                // The paging bounds and the filter values are bound together on the one command.
                DataTable tb = DbHelper.ExecuteDataTable(Global.ConnStr, sqlTxtStr, parms.Concat(whereParas).ToArray());
                // DataTableConverter writes the table as a JSON array with one object per row, and
                // that text is stored as the response data.
                pageResponse.data = JsonConvert.SerializeObject(tb, new DataTableConverter());
                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                pageResponse.rowCount = rowCount;
                pageResponse.columnCount = tb.Columns.Count;
            }
            catch (SqlException sex)
            {
                // These fields are set, but the new exception thrown next carries only the
                // message, so the caller gets the exception and not this response.
                pageResponse.statusCode = "error";
                pageResponse.message = sex.ToString();
                throw new Exception(sex.Message);
            }
            return pageResponse;
        }

        // 获取视图方法
        protected override ViewResponse View(Dictionary<string, Object> whereDic, int corpId)
        {
            ViewResponse viewResponse = new ViewResponse();
            try
            {
                //设置数据权限
                whereDic["CorpID="] = corpId;
                string whereStr = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                // top(1) with no order returns at most one row; when nothing matches, an empty
                // table is still serialized with status ok.
                string sqlTxt = string.Format("select top(1) * from [HrExtra] {0} ", whereStr);
                DataTable calogeryTb = DbHelper.ExecuteDataTable(Global.ConnStr, sqlTxt, whereParas);
                viewResponse.data = JsonConvert.SerializeObject(calogeryTb, new DataTableConverter());
                viewResponse.message = "";
                viewResponse.statusCode = "ok";
            }
            catch (Exception ex)
            {
                // Any failure, including a bad filter, comes back as an error response holding the
                // full exception text instead of being thrown.
                viewResponse.message = ex.ToString();
                viewResponse.data = "";
                viewResponse.statusCode = "error";
            }
            return viewResponse;
        }

        // 新增方法
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse reEditResponse = new EditResponse();
            // Parsing happens before the try, so an exception raised here is not turned into an
            // error response.
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                //获取字段
                DateTime extraDate = Convert.ToDateTime(record["ExtraDate"]);
                DateTime extraStart = Convert.ToDateTime(record["ExtraStart"]);
                DateTime extraEnd = Convert.ToDateTime(record["ExtraEnd"]);
                int hrId = Convert.ToInt32(record["HrID"]);
                int deptId = Convert.ToInt32(record["DeptID"]);
                int extraTagId = Convert.ToInt32(record["ExtraTagID"]);
                float extraHour = Convert.ToSingle(record["ExtraHour"]);
                float extraHolsIn = Convert.ToSingle(record["ExtraHolsIn"]);
                float extraMoneyIn = Convert.ToSingle(record["ExtraMoneyIn"]);
                string extraAbout = Convert.ToString(record["ExtraAbout"]);
                string userAdd = Convert.ToString(record["UserAdd"]);
                //加个字符的统计判断
                bool abouttooLong = false;
                // ExtraAbout over 200 characters or UserAdd over 10 rejects the record before any
                // database work; Convert.ToString of a null object gives an empty string, which
                // passes.
                if (extraAbout.Length > 200 || userAdd.Length > 10)
                {

                    abouttooLong = true;
                }
                if (abouttooLong == true)
                {
                    reEditResponse.message = "字符超过限制！";
                    reEditResponse.statusCode = "error";
                    return reEditResponse;
                }
                //生成日期  
                DateTime dateAdd = DateTime.Now;
                float zero = 0;
                // New rows get ExtraChk 2, while Edit writes 3; ExtraHolsOut and ExtraMoneyOut
                // always start at zero here.
                int extraChk = 2;
                int extraType = 1;//1加班，2请假，3调休 1和3计入总小时，2计入总请假
                //数据库插入语句
                SqlParameter[] parms = new SqlParameter[]
                {
                    new SqlParameter("@ExtraDate",extraDate),
                    new SqlParameter("@ExtraType",extraType),
                    new SqlParameter("@ExtraStart",extraStart),
                    new SqlParameter("@ExtraEnd",extraEnd),
                    new SqlParameter("@HrID",hrId),
                    new SqlParameter("@DeptID",deptId),
                    new SqlParameter("@ExtraTagID",extraTagId),
                    new SqlParameter("@ExtraHour",extraHour),
                    new SqlParameter("@ExtraHolsIn",extraHolsIn),
                    new SqlParameter("@ExtraHolsOut",zero),
                    new SqlParameter("@ExtraMoneyIn",extraMoneyIn),
                    new SqlParameter("@ExtraMoneyOut",zero),
                    new SqlParameter("@ExtraAbout",extraAbout),
                    new SqlParameter("@ExtraChk",extraChk),
                    new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@iDateAdd",dateAdd),
                    new SqlParameter("@iDateMod",dateAdd),
                    new SqlParameter("@UserAdd",userAdd)
                };
                string sqlTxt = "insert into [HrExtra](ExtraDate,ExtraType,ExtraStart,ExtraEnd,HrID,DeptID,ExtraTagID,ExtraHour,ExtraHolsIn,ExtraHolsOut,ExtraMoneyIn,ExtraMoneyOut,ExtraAbout,ExtraChk,CorpID,iDateAdd,iDateMod,UserAdd) ";
                sqlTxt += " values(@ExtraDate,@ExtraType,@ExtraStart,@ExtraEnd,@HrID,@DeptID,@ExtraTagID,@ExtraHour,@ExtraHolsIn,@ExtraHolsOut,@ExtraMoneyIn,@ExtraMoneyOut,@ExtraAbout,@ExtraChk,@CorpID,@iDateAdd,@iDateMod,@UserAdd )";
                // Totals move only when the insert reports at least one affected row.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, sqlTxt, parms) >= 1)
                {
                    //统计调休,计入加班工资
                    if (extraHolsIn > 0)
                    {
                        // A positive ExtraHolsIn goes only to HrStaff.HrExtraIn (ExtraHolsIn 4
                        // adds 4) and leaves the wage untouched. Otherwise, ExtraHour 3 with
                        // ExtraMoneyIn 90 adds 3 hours and 90 money to the HrWage row for
                        // ExtraDate's year and month.
                        stateHrstaff_hrExtra(hrId, extraHolsIn, corpId);
                    }
                    else
                    {
                        //统计加班
                        stateHrstaff_hrWage(hrId, deptId, extraDate, extraHour, extraMoneyIn, corpId);
                    }
                    reEditResponse.message = "";
                    reEditResponse.statusCode = "ok";
                }
                else
                {
                    reEditResponse.message = "新增失败，没有找到对应数据";
                    reEditResponse.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                reEditResponse.message = ex.ToString();
                reEditResponse.statusCode = "error";
            }

            return reEditResponse;

        }
        //编辑方法
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse reEditResponse = new EditResponse();
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                //获取字段
                int extraID = Convert.ToInt32(record["ExtraID"]);

                int hrId = Convert.ToInt32(record["HrID"]);
                int deptId = Convert.ToInt32(record["DeptID"]);
                int extraTagId = Convert.ToInt32(record["ExtraTagID"]);
                float extraHour = Convert.ToSingle(record["ExtraHour"]);
                float extraHolsIn = Convert.ToSingle(record["ExtraHolsIn"]);
                float extraMoneyIn = Convert.ToSingle(record["ExtraMoneyIn"]);
                string extraAbout = Convert.ToString(record["ExtraAbout"]);
                Console.WriteLine("数据:" + record["ExtraHolsIn"] + " " + extraHolsIn);
                //加个字符的统计判断
                bool abouttooLong = false;
                // Only ExtraAbout is length-checked here; UserAdd is neither read nor updated by
                // Edit.
                if (extraAbout.Length > 200)
                {

                    abouttooLong = true;
                }
                if (abouttooLong == true)
                {
                    reEditResponse.message = "字符超过限制！";
                    reEditResponse.statusCode = "error";
                    return reEditResponse;
                }
                //不可编辑标记修改调休状态，增加调休
                //取原数据再将修改覆盖原数据

                SqlParameter[] parms0 = new SqlParameter[]
                {
                    new SqlParameter("@ExtraHour",extraHour),
                    new SqlParameter("@ExtraHolsIn",extraHolsIn),
                    new SqlParameter("@ExtraID",extraID),
                    new SqlParameter("@CorpID",corpId)
                };
                string sqlTxt0 = "select ExtraHour,ExtraHolsIn,ExtraMoneyIn,ExtraDate from [HrExtra] where ExtraID=@ExtraID and CorpID=@CorpID";
                // The old values are read before the update so the totals can be moved by
                // differences; Rows[0] throws when no row matches the ID and corp, which ends in
                // an error response before any write.
                DataRow row = DbHelper.ExecuteDataTable(Global.ConnStr, sqlTxt0, parms0).Rows[0];
                float oldExtraHour = Convert.ToSingle(row["ExtraHour"].ToString());
                float oldExtraHolsIn = Convert.ToSingle(row["ExtraHolsIn"].ToString());
                float oldExtraMoneyIn = Convert.ToSingle(row["ExtraMoneyIn"].ToString());
                DateTime extraDate = Convert.ToDateTime(row["ExtraDate"].ToString());

                // 3 replaces the 2 that Add writes.
                int extraChk = 3;//标记已修改
                DateTime datemod = DateTime.Now;
                //设置更新列
                SqlParameter[] parms = new SqlParameter[]
				{  
                    new SqlParameter("@ExtraID",extraID),
                    new SqlParameter("@ExtraTagID",extraTagId),
                    new SqlParameter("@ExtraHour",extraHour),
                    new SqlParameter("@ExtraHolsIn",extraHolsIn),
                    new SqlParameter("@ExtraMoneyIn",extraMoneyIn),
                    new SqlParameter("@ExtraAbout",extraAbout),
                    new SqlParameter("@ExtraChk",extraChk),
                    new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@iDateMod",datemod)
                };
                // HrID, DeptID, ExtraDate, ExtraStart, ExtraEnd and ExtraType are left unchanged
                // by the update.
                string sqlTxt = "update [HrExtra] set ExtraTagID=@ExtraTagID,ExtraHour=@ExtraHour,ExtraHolsIn=@ExtraHolsIn,ExtraMoneyIn=@ExtraMoneyIn,ExtraAbout=@ExtraAbout,ExtraChk=@ExtraChk,iDateMod=@iDateMod where ExtraID=@ExtraID and CorpID=@CorpID ";

                if (DbHelper.ExecuteNonQuery(Global.ConnStr, sqlTxt, parms) >= 1)
                {
                    Console.WriteLine("继续");
                    //增加
                    if (extraHolsIn > 0)
                    {
                        //按补加金额
                        if (oldExtraHolsIn <= 0)
                        {
                            // The old row was counted in the wage and the new one counts toward
                            // HrExtraIn, so the old hours and money are taken back out: old 3
                            // hours and 90 money give -3 and -90.
                            stateHrstaff_hrWage(hrId, deptId, extraDate, -oldExtraHour, -oldExtraMoneyIn, corpId);
                        }
                        // HrExtraIn moves by the difference: old 0 to new 4 adds 4; old 4 to new 6
                        // adds 2.
                        stateHrstaff_hrExtra(hrId, extraHolsIn - oldExtraHolsIn, corpId);
                    }
                    else
                    {
                        if (oldExtraHolsIn > 0)//若是补加班 ，再次修改数据不再变动Hrstaff_HrExtraIn
                        {
                            //统计加班
                            stateHrstaff_hrWage(hrId, deptId, extraDate, extraHour, extraMoneyIn, corpId);
                            // The row moves from HrExtraIn to the wage: old ExtraHolsIn 4 with new
                            // 3 hours and 90 money adds 3 and 90 to the wage and takes 4 from
                            // HrExtraIn.
                            stateHrstaff_hrExtra(hrId, -oldExtraHolsIn, corpId);
                        }
                        else
                        {
                            // Both versions count in the wage, so only the change is applied: 3
                            // hours and 90 edited to 5 hours and 150 adds 2 and 60.
                            stateHrstaff_hrWage(hrId, deptId, extraDate, extraHour - oldExtraHour, extraMoneyIn - oldExtraMoneyIn, corpId);

                        }

                    }
                    reEditResponse.message = "";
                    reEditResponse.statusCode = "ok";
                }
                else
                {
                    reEditResponse.message = "更新失败，没有找到对应数据";
                    reEditResponse.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                reEditResponse.message = ex.ToString();
                reEditResponse.statusCode = "error";
            }


            return reEditResponse;
        }

        //删除  
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse reEditResponse = new EditResponse();
            Dictionary<string, object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                //获取主键字段
                int extraID = Convert.ToInt32(record["ExtraID"]);
                SqlParameter[] parms = new SqlParameter[]
                {
                    new SqlParameter("@ExtraID",extraID),
                    new SqlParameter("@CorpID",corpId)
                };
                string sqlTxt = "select * from [HrExtra] where ExtraID=@ExtraID and CorpID=@CorpID";
                DataRow row = DbHelper.ExecuteDataRow(Global.ConnStr, sqlTxt, parms);
                //还原Hrstaff数据
                int hrId = Convert.ToInt32(row["HrID"].ToString());
                int deptId = Convert.ToInt32(row["DeptID"].ToString());
                DateTime extraDate = Convert.ToDateTime(row["ExtraDate"].ToString());
                float extraHolsIn = Convert.ToSingle(row["ExtraHolsIn"].ToString());

                float extraHour = Convert.ToSingle(row["ExtraHour"].ToString());

                float extraMoneyIn = Convert.ToSingle(row["ExtraMoneyIn"].ToString());
                parms = new SqlParameter[]
                {
                    new SqlParameter("@ExtraID",extraID),
                    new SqlParameter("@CorpID",corpId)
                };

                sqlTxt = "delete [HrExtra] where ExtraID=@ExtraID and CorpID=@CorpID ";
                // Totals are reversed only after the delete affects a row.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, sqlTxt, parms) >= 1)
                {
                    //减去调休
                    if (extraHolsIn <= 0)
                    {
                        // This uses the same test as Add: ExtraHolsIn of 0 or less means the row
                        // was counted in that month's wage, so its hours and money are subtracted.
                        // A positive value means it was counted in HrStaff.HrExtraIn, which is
                        // reduced by that amount.
                        stateHrstaff_hrWage(hrId, deptId, extraDate, -extraHour, -extraMoneyIn, corpId);
                    }
                    else
                    {
                        stateHrstaff_hrExtra(hrId, -extraHolsIn, corpId);
                    }
                    reEditResponse.message = "";
                    reEditResponse.statusCode = "ok";
                }
                else
                {
                    reEditResponse.message = "删除失败，没有找到对应数据";
                    reEditResponse.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                reEditResponse.message = ex.ToString();
                reEditResponse.statusCode = "error";
            }
            return reEditResponse;
        }

        #endregion
        #region 封装统计
        /// <summary>
        /// Adds a signed amount to HrStaff.HrExtraIn (+= on the column, so negatives subtract) and
        /// sets iDateMod. It then stamps the corp's HrStaff entry in synModule with the server time
        /// and calls UpdateSyncState.updateSyncState. These later steps run whether or not a staff
        /// row matched.
        /// </summary>
        public void stateHrstaff_hrExtra(int hrId, float hrExtraIn, int corpId)
        {
            SqlParameter[] parms = new SqlParameter[]
                {
                    new SqlParameter("@HrExtraIn",hrExtraIn),
                    new SqlParameter("@HrID",hrId),
                    new SqlParameter("iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID",corpId)
                };
            string sqlTxt = "update [HrStaff] set HrExtraIn+=@HrExtraIn ,iDateMod=@iDateMod where HrID=@HrID  and CorpID=@CorpID";
            DbHelper.ExecuteNonQuery(Global.ConnStr, sqlTxt, parms);

            parms = new SqlParameter[]
                    {
                        new SqlParameter("@CorpID",corpId)
                    };
            // The update is sent through ExecuteScalar and its result is ignored.
            sqlTxt = "update [synModule] set ServerTime=Getdate() where TableName='HrStaff' and CorpID=@CorpID ";
            DbHelper.ExecuteScalar<Int32>(Global.ConnStr, sqlTxt, parms);

            UpdateSyncState.updateSyncState(corpId, true);
        }
        /// <summary>
        /// Adds signed hours and money to one staff member's HrWage row for the year and month of
        /// date; callers pass negative values to take earlier amounts back out.
        /// </summary>
        public void stateHrstaff_hrWage(int hrId, int deptId, DateTime date, float extraInHour, float extraIn, int corpId)
        {
            //检查是否产生了工资表
            SqlParameter[] parms = new SqlParameter[]
            {
                new SqlParameter("@iYear",date.Year),
                new SqlParameter("@iMonth",date.Month),
                new SqlParameter("@HrID",hrId),
                new SqlParameter("@CorpID",corpId)
            };
            string sqlTxt = "select WageID from [HrWage] where iYear=@iYear and iMonth=@iMonth and HrID=@HrID and CorpID=@CorpID";
            // When no HrWage row exists for that year and month, NewHrWage.newHrWage is called
            // with the date, staff, dept and corp before the update, so the amounts have a row to
            // land in.
            if (DbHelper.ExecuteScalar<object>(Global.ConnStr, sqlTxt, parms) == null)
            {
                NewHrWage.newHrWage(date, hrId, deptId, corpId);
                DbHelper.ExecuteScalar<object>(Global.ConnStr, sqlTxt, parms);
            }
            int year = date.Year;
            int month = date.Month;
            parms = new SqlParameter[]
            {
                    new SqlParameter("@WageExtraInHour",extraInHour),
                    new SqlParameter("@WageExtraIn",extraIn),
                    new SqlParameter("@HrID",hrId),
                    new SqlParameter("@iYear",year),
                    new SqlParameter("@iMonth",month),
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID",corpId)
            };
            // The money is added to WageTotal, WagePaid and WageExtraIn alike and the hours to
            // WageExtraInHour: extraIn 90 and extraInHour 3 raise all three money columns by 90
            // and the hour column by 3.
            sqlTxt = "update [HrWage] set WageTotal+=@WageExtraIn,WagePaid+=@WageExtraIn,WageExtraIn+=@WageExtraIn,WageExtraInHour+=@WageExtraInHour,iDateMod=@iDateMod where iYear=@iYear and iMonth=@iMonth and HrID=@HrID  and CorpID=@CorpID";
            DbHelper.ExecuteNonQuery(Global.ConnStr, sqlTxt, parms);
        }
        #endregion
    }

}
