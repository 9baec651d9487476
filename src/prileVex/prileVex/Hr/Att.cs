/*
 * Serves attendance records in the HrAtt table for one company at a time and keeps the monthly
 * HrWage counters in step with them. Page and View put a CorpID condition into the caller's filter
 * dictionary, build the WHERE text through ParshHelper, and return the rows as JSON. Add, Edit and
 * Delete parse a JSON record and change HrAtt. Only when a row was affected do they call
 * stateHrStaff_hrWage with signed deltas, so the month's totals grow or shrink by that record's
 * share. stateHrStaff_hrWage creates the month's wage row if there is none and then adds to it.
 */
using System;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using prileVex.Helper;

namespace prileVex.Hr
{
    /// <summary>
    /// Holds all of the attendance logic; PcAtt and PhoneAtt derive from it and add no members.
    /// </summary>
    abstract class Att : BaseService
    {

        #region 业务逻辑实现接口
        #region 分页查询
        /// <summary>
        /// 分页查询
        /// </summary>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">每页显示记录条数</param>
        /// <param name="corpId">公司ID</param>
        /// <param name="whereDic">查询条件集合</param>
        /// <param name="orderDic">排序条件集合</param>
        /// <returns>返回JSON格式字符串</returns>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();
            // Rows are numbered from 1: pageIndex 3 with pageSize 20 gives rowStart 41, and rowEnd
            // below becomes 60.
            int rowStart = pageSize * (pageIndex - 1) + 1;
            // A zero or negative pageIndex falls back to the first page, so pageIndex -1 with
            // pageSize 20 yields rows 1 to 20.
            if (pageIndex <= 0)
            {
                rowStart = 1;//当PageIndex为-1时赋值1
            }
            int rowEnd = rowStart + pageSize - 1;
            //判断传过来的条件数组有没有附加CorpId条件，没有则附上
            whereDic["HrAtt.CorpID="] = corpId;
            // The same whereParas are passed to both the count query and the page query.
            string strWhere = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string strOrder = ParshHelper.CreateOrderText(orderDic);

            //设置默认的排序字段，排序规则必须使用主键
            if (strOrder == string.Empty) { strOrder = "order by AttDate Desc"; }
            //构造查询记录总数SQL语句
            string sqlCount = string.Format(
                @"select count(0)  from  [HrAtt] {0}", strWhere);
            int rowCount = 0;
            //查询总数
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlCount, whereParas);
            FileHelper.WriteFile("读取页面开始");
            // With no matching rows it returns before running the page query; columnCount 18
            // equals the number of columns the page query selects, and data is left unset.
            if (rowCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 18;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }
            //构造参数
            SqlParameter[] spas = new SqlParameter[2];
            // RowStart and RowEnd bound the row_number() window in the page query; both ends are
            // inclusive because the query uses between.
            spas[0] = new SqlParameter("@RowStart", rowStart);
            spas[1] = new SqlParameter("@RowEnd", rowEnd);

            //构造查询分页记录的SQL语句，必须根据排序条件表的主键进行排序
            sqlCount = string.Format(@"select AttDate,AttType, HrID,DeptID,ShiftStart,ShiftEnd,AttStart,iEditStart,AttEnd,iEditEnd,iStart,iEnd,iExtraIn,iExtraOut,iLeave,iAbsent,AttAbout,AttID  from (select row_number() over ({0}) as RowIndex,AttDate,AttType,HrID,DeptID,AttStart,AttEnd,ShiftStart,ShiftEnd,iStart,iEnd,iExtraIn,iExtraOut,iLeave,iAbsent,AttAbout,iEditStart,iEditEnd,AttID  from [HrAtt]   {1}) as t where t.RowIndex between @RowStart and @RowEnd", strOrder, strWhere);


            DataTable dt;
            try
            {
                // The page bounds and the WHERE parameters are passed together, since the page SQL
                // refers to both sets.
                dt = DbHelper.ExecuteDataTable(Global.ConnStr, sqlCount, spas.Concat(whereParas).ToArray());
                // DataTableConverter writes the table as a JSON array of row objects keyed by
                // column name.
                response.data = JsonConvert.SerializeObject(dt, new Newtonsoft.Json.Converters.DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = rowCount;
                response.columnCount = dt.Columns.Count;
            }
            catch (SqlException ex)
            {
                //错误
                response.message = ex.ToString();
                // Only SqlException is caught here, and it is rethrown as a plain Exception
                // carrying just its message; other exceptions pass through unchanged.
                throw new Exception(ex.Message);
            }
            return response;
        }
        #endregion

        #region 查询表一条记录
        /// <summary>
        /// 查询表一条记录
        /// </summary>
        /// <param name="whereDic">查询条件集合包括表主键和一些业务指定条件</param>
        /// <param name="corpId">公司Id</param>
        /// <returns>JSON格式的查询记录</returns>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {
                // Forces the company filter into the caller's dictionary, replacing any value the
                // caller put under the same key.
                whereDic["CorpID="] = corpId;
                string whereSql = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string sql = string.Format(
                    @"select top(1) * from [HrAtt] {0} ", whereSql);
                // top(1) returns a single row even when the conditions match several, and no ORDER
                // BY decides which one.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, whereParas);
                response.data = JsonConvert.SerializeObject(dt, new Newtonsoft.Json.Converters.DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                // Unlike Page, a failure here becomes an error response with empty data instead of
                // an exception.
                response.message = ex.ToString();
                response.data = "";
                response.statusCode = "error";
            }
            return response;
        }
        #endregion

        #region 添加记录
        /// <summary>
        /// 添加记录
        /// </summary>
        /// <param name="recordJson">JSON格式的字符串</param>
        /// <param name="corpId">公司Id</param>
        /// <returns>JSON格式的操作结果</returns>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            //解析  
            var dic = ParshHelper.JObjectToDictionaty(recordJson);

            //注意类型转换
            try
            {

                //获取字段值
		DateTime AttDate = Convert.ToDateTime(dic["AttDate"]);
		// Each field is read through the dictionary indexer, so a missing key or a value that
		// cannot be converted throws and ends in the catch below as an error response, before
		// anything is written.
		int AttType = Convert.ToInt32(dic["AttType"]);
		DateTime AttStart = Convert.ToDateTime(dic["AttStart"]);
		DateTime AttEnd = Convert.ToDateTime(dic["AttEnd"]);
		int iStart = Convert.ToInt32(dic["iStart"]);
		int iEnd = Convert.ToInt32(dic["iEnd"]);
		float iExtraIn = Convert.ToSingle(dic["iExtraIn"]);
		float iExtraOut = Convert.ToSingle(dic["iExtraOut"]);
		float iLeave = Convert.ToSingle(dic["iLeave"]);
		int iAbsent = Convert.ToInt32(dic["iAbsent"]);
		string AttAbout = Convert.ToString(dic["AttAbout"]);
		int isXjEditStart = Convert.ToInt32(dic["iEditStart"]);
		int isXjEditEnd = Convert.ToInt32(dic["iEditEnd"]);
		int ShiftID = Convert.ToInt32(dic["ShiftID"]);
        DateTime ShiftStart = Convert.ToDateTime(dic["ShiftStart"]);
        DateTime ShiftEnd = Convert.ToDateTime(dic["ShiftEnd"]);
		int HrID = Convert.ToInt32(dic["HrID"]);
		int DeptID = Convert.ToInt32(dic["DeptID"]);
		
			bool iError = false;
			// A remark longer than 200 characters is rejected before any database work.
			if (AttAbout.Length > 200)
                {
                    iError = true;
                }
				
			if (iError)
			{
				response.message = "字符超过限制！";
				response.statusCode = "error";
				return response;
			}
            SqlParameter[] irrespara = new SqlParameter[3];
            // The time of day is dropped, so two submissions for the same employee on the same
            // calendar day collide here; the insert below also stores AttDate.Date.
            irrespara[0] = new SqlParameter("@AttDate", AttDate.Date);
            irrespara[1] = new SqlParameter("@HrID", HrID);
            irrespara[2] = new SqlParameter("@CorpID", corpId);
            string irrespsql = "select AttID from [HrAtt] where AttDate=@AttDate and HrID=@HrID and CorpID=@CorpID";

            // A null result is taken to mean there is no record for that employee, day and
            // company; any match sends the request to the duplicate error below.
            object objectAttId = DbHelper.ExecuteScalar(Global.ConnStr, irrespsql, irrespara);
            // One timestamp fills both iDateAdd and iDateMod, so a new row has equal creation and
            // modification times.
            DateTime iDateAdd = DateTime.Now;
            if (objectAttId == null)
            {
                FileHelper.WriteFile("object is ok HrID=" + HrID + " AttDate=" + AttDate + " objectAttId=" + objectAttId);
                SqlParameter[] spas = new SqlParameter[21];
                spas[0] = new SqlParameter("@AttDate", AttDate.Date);
                spas[1] = new SqlParameter("@AttType", AttType);
                spas[2] = new SqlParameter("@AttStart", AttStart);
                spas[3] = new SqlParameter("@AttEnd", AttEnd);
                spas[4] = new SqlParameter("@iStart", iStart);
                spas[5] = new SqlParameter("@iEnd", iEnd);
                spas[6] = new SqlParameter("@iExtraIn", iExtraIn);
                spas[7] = new SqlParameter("@iExtraOut", iExtraOut);
                spas[8] = new SqlParameter("@iLeave", iLeave);
                spas[9] = new SqlParameter("@iAbsent", iAbsent);
                spas[10] = new SqlParameter("@AttAbout", AttAbout);
                spas[11] = new SqlParameter("@iEditStart", isXjEditStart);
                spas[12] = new SqlParameter("@iEditEnd", isXjEditEnd);
                spas[13] = new SqlParameter("@ShiftID", ShiftID);
                spas[14] = new SqlParameter("@ShiftStart", ShiftStart);
                spas[15] = new SqlParameter("@ShiftEnd", ShiftEnd);
                spas[16] = new SqlParameter("@HrID", HrID);
                spas[17] = new SqlParameter("@DeptID", DeptID);
                spas[18] = new SqlParameter("@CorpID", corpId);
                spas[19] = new SqlParameter("@iDateAdd", iDateAdd);
                spas[20] = new SqlParameter("@iDateMod", iDateAdd);
				irrespsql = "insert into [HrAtt] (AttDate,AttType,AttStart,AttEnd,iStart,iEnd,iExtraIn,iExtraOut,iLeave,iAbsent,AttAbout,iEditStart,iEditEnd,ShiftID,ShiftStart,ShiftEnd,HrID,DeptID,CorpID,iDateAdd,iDateMod)"+
				"  values(@AttDate,@AttType,@AttStart,@AttEnd,@iStart,@iEnd,@iExtraIn,@iExtraOut,@iLeave,@iAbsent,@AttAbout,@iEditStart,@iEditEnd,@ShiftID,@ShiftStart,@ShiftEnd,@HrID,@DeptID,@CorpID,@iDateAdd,@iDateMod)";

				// The wage counters are touched only when the insert reports at least one affected
				// row.
				if (DbHelper.ExecuteNonQuery(Global.ConnStr, irrespsql, spas) >= 1)
				{
					int isRecord = 0;
					// The call below adds one day, iStart+iEnd as late time, and a late count of 1
					// when that sum is positive. For example, iStart 5 and iEnd 0 add 5 to late
					// time and 1 to the late count, while 0 and 0 add nothing to either.
					if (iStart + iEnd>0)
					{
						isRecord =1;
					}

					//统计出勤天数
					stateHrStaff_hrWage(AttDate, HrID, DeptID, 1, iStart+iEnd, isRecord, iExtraOut, iExtraIn,iAbsent,corpId);
					
					response.message = "";
					response.statusCode = "ok";
				}
				else
				{
					response.message = "新增失败，没有找到对应数据";
					response.statusCode = "error";
				}
            }
            else
            {
                response.message = "当前员工当天出勤日期已经存在，不允许重复添加！";
                response.statusCode = "error";
            }
			
            }
            catch (Exception ex)
            {
                // Failures in parsing, conversion or the database come back as error responses
                // carrying the full exception text.
                response.message = ex.ToString();
                response.statusCode = "error";
            }
            return response;
        }
        #endregion

        #region 编辑记录
        /// <summary>
        /// 编辑记录
        /// </summary>
        /// <param name="recordJson">JSON格式的字符串</param>
        /// <param name="corpId">公司Id</param>
        /// <returns>JSON格式的操作结果</returns>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            //解析  
            var dic = ParshHelper.JObjectToDictionaty(recordJson);

            //注意类型转换
            try
            {
		// A missing key or a bad value throws into the catch below; ShiftStart, ShiftEnd, AttStart
		// and AttEnd are not converted here and reach SQL as the raw dictionary values.
		int AttID = Convert.ToInt32(dic["AttID"]);
		int AttType = Convert.ToInt32(dic["AttType"]);
		int iStart = Convert.ToInt32(dic["iStart"]);
		int iEnd = Convert.ToInt32(dic["iEnd"]);
		float iExtraIn = Convert.ToSingle(dic["iExtraIn"]);
		float iExtraOut = Convert.ToSingle(dic["iExtraOut"]);
		float iLeave = Convert.ToSingle(dic["iLeave"]);
		int iAbsent = Convert.ToInt32(dic["iAbsent"]);
		int isXjEditStart = Convert.ToInt32(dic["iEditStart"]);
		int isXjEditEnd = Convert.ToInt32(dic["iEditEnd"]);
		int HrID = Convert.ToInt32(dic["HrID"]);
		int DeptID = Convert.ToInt32(dic["DeptID"]);
		DateTime AttDate = Convert.ToDateTime(dic["AttDate"]);
		string AttAbout = Convert.ToString(dic["AttAbout"]);
		
			bool iError = false;
			// Remarks have the same 200-character limit as in Add.
			if (AttAbout.Length > 200)
                {
                    iError = true;
                }

			if (iError)
			{
				response.message = "字符超过限制！";
				response.statusCode = "error";
				return response;
			}
            //读取原考勤
            SqlParameter[] spass = new SqlParameter[2];
            spass[0] = new SqlParameter("@AttID", AttID);
            spass[1] = new SqlParameter("@CorpID", corpId);
            string isql = "select  iExtraIn,iExtraOut,iAbsent,iStart,iEnd,AttDate from [HrAtt] where AttID=@AttID and CorpID=@CorpID";
            // The stored values must be read before the update, because the wage deltas below are
            // new minus old and the update overwrites the old row.
            DataRow d= DbHelper.ExecuteDataRow(Global.ConnStr, isql, spass);
            float updateiExtraIn=Convert.ToSingle(d["iExtraIn"].ToString());
            float updateiExtraOut = Convert.ToSingle(d["iExtraOut"].ToString());
            int updateiAsent = Convert.ToInt32(d["iAbsent"].ToString());
            int updateiStart = Convert.ToInt32(d["iStart"].ToString());
            int updateiEnd = Convert.ToInt32(d["iEnd"].ToString());
            // The stored date decides which month's wage row the previous figures are taken out
            // of.
            DateTime updateAttDate = Convert.ToDateTime(d["AttDate"].ToString());

            SqlParameter[] spas = new SqlParameter[18];
            DateTime iDateMod=DateTime.Now;
            spas[0] = new SqlParameter("@AttID", AttID);
            spas[1] = new SqlParameter("@AttType", AttType);
            spas[2] = new SqlParameter("@ShiftStart",dic["ShiftStart"]);
            spas[3] = new SqlParameter("@ShiftEnd", dic["ShiftEnd"]);
            spas[4] = new SqlParameter("@AttDate", AttDate);
            spas[5] = new SqlParameter("@AttStart", dic["AttStart"]);
            spas[6] = new SqlParameter("@AttEnd", dic["AttEnd"]);
            spas[7] = new SqlParameter("@iStart", iStart);
            spas[8] = new SqlParameter("@iEnd", iEnd);
            spas[9] = new SqlParameter("@iEditStart", isXjEditStart);
            spas[10] = new SqlParameter("@iEditEnd", isXjEditEnd);
            spas[11] = new SqlParameter("@iExtraIn", iExtraIn);
            spas[12] = new SqlParameter("@iExtraOut", iExtraOut);
            spas[13] = new SqlParameter("@iLeave", iLeave);
            spas[14] = new SqlParameter("@iAbsent", iAbsent);
            spas[15] = new SqlParameter("@AttAbout", AttAbout);
            spas[16] = new SqlParameter("@CorpID", corpId);
            // The update leaves HrID, DeptID and ShiftID as stored; the HrID and DeptID from the
            // request are used only for the wage counters.
            spas[17] = new SqlParameter("@iDateMod", iDateMod);
                //sql脚本
				isql = "update [HrAtt] set AttDate=@AttDate,AttType=@AttType,ShiftStart=@ShiftStart, ShiftEnd=@ShiftEnd, "+
				    "AttStart=@AttStart,AttEnd=@AttEnd,iStart=@iStart,iEnd=@iEnd,iEditStart=@iEditStart, "+
				    "iEditEnd=@iEditEnd,iExtraIn=@iExtraIn,iExtraOut=@iExtraOut,iLeave=@iLeave,iAbsent=@iAbsent,"+
				    "AttAbout=@AttAbout,iDateMod=@iDateMod where AttID=@AttID and CorpID=@CorpID ";

				// The wage counters change only when the update hit a row that matches both AttID
				// and CorpID.
				if (DbHelper.ExecuteNonQuery(Global.ConnStr, isql, spas) >= 1)
				{
					int isRecord = 0;
                    // isRecord is the change in the late count. An old total of 0 and a new total
                    // of 7 gives +1, old 7 and new 0 gives -1, and both positive or both zero
                    // gives 0.
                    if (iStart + iEnd > 0)
                    {
                        if (updateiStart + updateiEnd > 0)
                        {
                            isRecord = 0;
                        }
                        else
                        {
                            isRecord = 1;
                        }
                    }
                    else
                    {
                        if (updateiStart + updateiEnd > 0)
                        {
                            isRecord = -1;
                        }
                        else
                        {
                            isRecord = 0;
                        }
                    }
					//统计出勤天数
					if (updateAttDate.Year != AttDate.Year || updateAttDate.Month != AttDate.Month)
					{
						// The old figures are taken out by negating the stored values: an old
						// iStart+iEnd of 10 subtracts one day, 10 from late time and 1 from the
						// late count, plus the stored extra hours and absences.
						stateHrStaff_hrWage(updateAttDate, HrID, DeptID, -1, -(updateiStart + updateiEnd), updateiStart + updateiEnd > 0 ? -1 : 0, -updateiExtraOut, -updateiExtraIn, -updateiAsent, corpId);
						// The new figures are added to the new month as Add does: one day, the
						// late time, and a late count of 1 when late.
						stateHrStaff_hrWage(AttDate, HrID, DeptID, 1, iStart + iEnd, iStart + iEnd > 0 ? 1 : 0, iExtraOut, iExtraIn, iAbsent, corpId);
					}
					else
					 stateHrStaff_hrWage(AttDate, HrID, DeptID, 0, iStart + iEnd-(updateiStart+updateiEnd), isRecord, iExtraOut - updateiExtraOut, iExtraIn - updateiExtraIn,iAbsent-updateiAsent,corpId);
					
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
        #endregion

        #region 删除记录
        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="recordJson">JSON格式的字符串</param>
        /// <param name="corpId">公司Id</param>
        /// <returns>JSON格式的操作结果</returns>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            //解析  
            var dic = ParshHelper.JObjectToDictionaty(recordJson);
            
            try
            {
                //获取字段值
		int AttID = Convert.ToInt32(dic["AttID"]);
            // The row is loaded before it is deleted, because the wage reversal needs its HrID,
            // DeptID, date and counters, and the request carries only AttID.
            SqlParameter[] selectSpas = new SqlParameter[2];
            selectSpas[0] = new SqlParameter("@AttID", AttID);
            selectSpas[1] = new SqlParameter("@CorpID", corpId);
            string isql = "select * from [HrAtt] where AttID=@AttID and CorpID=@CorpID";
            DataRow d = DbHelper.ExecuteDataRow(Global.ConnStr, isql, selectSpas);
            int iStart = Convert.ToInt32(d["iStart"].ToString());
            int iEnd = Convert.ToInt32(d["iEnd"].ToString());
            float iExtraIn = Convert.ToSingle(d["iExtraIn"].ToString());
            float iExtraOut = Convert.ToSingle(d["iExtraOut"].ToString());
            int iAbsent = Convert.ToInt32(d["iAbsent"].ToString());
            int HrID = Convert.ToInt32(d["HrID"].ToString());
            int DeptID = Convert.ToInt32(d["DeptID"].ToString());
            DateTime AttDate = Convert.ToDateTime(d["AttDate"].ToString());

            SqlParameter[] spas = new SqlParameter[2];
            spas[0] = new SqlParameter("@AttID", AttID);
            spas[1] = new SqlParameter("@CorpID", corpId);
                //sql脚本
				isql = "delete [HrAtt] where AttID=@AttID and CorpID=@CorpID ";
				// The wage reversal happens only when the delete actually removed a row.
				if (DbHelper.ExecuteNonQuery(Global.ConnStr, isql, spas) >= 1)
				{
					int isRecord = 0;
					// A late day lowers the late count by one. For example, iStart 3 and iEnd 4
					// subtract 7 from late time and 1 from the late count, along with one day, the
					// extra hours and the absences.
					if (iStart + iEnd>0)
					{
						isRecord = -1;
					}
					//考勤减1
					//更新员工工资
                    stateHrStaff_hrWage(AttDate, HrID, DeptID, -1, -(iStart + iEnd), isRecord, -iExtraOut, -iExtraIn, -iAbsent, corpId);
					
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
        #endregion

        //更新员工加班统计
        //HrExtraIn 已经考勤的加班时间
        //HrExtraOut 已经考勤的扣工时间
        public void stateHrstaff_hrExtra(int hrId, float hrExtraIn, float hrExtraOut, int corpId)
        {

            // Adds hrExtraIn to the staff row's HrExtraIn but sets HrExtraOut to hrExtraOut
            // outright, and stamps iDateMod; the row is matched on HrID and CorpID.
            SqlParameter[] spas = new SqlParameter[5];
            spas[0] = new SqlParameter("@HrExtraIn", hrExtraIn);
            spas[1] = new SqlParameter("@HrExtraOut", hrExtraOut);
            spas[2] = new SqlParameter("@HrID", hrId);
            spas[3] = new SqlParameter("iDateMod", DateTime.Now);
            spas[4] = new SqlParameter("@CorpID", corpId);
            string isql = "update [HrStaff] set HrExtraIn+=@HrExtraIn " +
                ",HrExtraOut=@HrExtraOut,iDateMod=@iDateMod where HrID=@HrID  and CorpID=@CorpID";
            DbHelper.ExecuteNonQuery(Global.ConnStr, isql, spas);
        }

        //更新当月薪酬统计
        public void stateHrStaff_hrWage(DateTime date, int hrId, int deptId, int wageDay, int wageLateTime, int wageLateNum, float wageExtraOutHour, float wageExtraInHour, int wageAbsent, int corpId)
        {
            FileHelper.WriteFile("统计薪酬:" + wageLateTime);
            //首查找此人当月有没有薪酬记录
            SqlParameter[] spas = new SqlParameter[4];
            // The wage row is keyed by the calendar year and month of date together with the
            // employee and company, so every attendance day in a month feeds the same row.
            spas[0] = new SqlParameter("@iYear", date.Year);
            spas[1] = new SqlParameter("@iMonth", date.Month);
            spas[2] = new SqlParameter("@HrID", hrId);
            spas[3] = new SqlParameter("@CorpID", corpId);
            string jsql = "select WageID from [HrWage] where iYear=@iYear and iMonth=@iMonth and HrID=@HrID and CorpID=@CorpID";
            object WageId = DbHelper.ExecuteScalar<object>(Global.ConnStr, jsql, spas);
            int wageid = 0;
            // When the month has no wage row yet, NewHrWage.newHrWage creates one, and the same
            // lookup runs again with the same parameters to get its WageID. deptId is used only
            // for this creation; the update below does not touch the department.
            if (WageId == null)
            {
                //如果没有新建一条当月薪酬记录
                NewHrWage.newHrWage(date, hrId, deptId, corpId);
                WageId = DbHelper.ExecuteScalar<object>(Global.ConnStr, jsql, spas);
                
            }
            // If the lookup still yields null, Convert.ToInt32 returns 0 and the update below then
            // matches WageID 0.
            wageid = Convert.ToInt32(WageId);
            //然后再更新出
            SqlParameter[] hrespas = new SqlParameter[8];
            // Every counter is updated with +=, so callers pass signed deltas. Add passes positive
            // values, Delete passes negatives, and Edit passes either differences or a
            // negative-and-positive pair across two months.
            hrespas[0] = new SqlParameter("@WageDay", wageDay);
            hrespas[1] = new SqlParameter("@WageLateTime", wageLateTime);
            hrespas[2] = new SqlParameter("@WageLateNum", wageLateNum);
            hrespas[3] = new SqlParameter("@WageExtraInHour", wageExtraInHour);
            hrespas[4] = new SqlParameter("@WageExtraOutHour", wageExtraOutHour);
            hrespas[5] = new SqlParameter("@WageAbsent", wageAbsent);
            hrespas[6] = new SqlParameter("@WageID", wageid);
            hrespas[7] = new SqlParameter("@CorpID", corpId);
            jsql = "update [HrWage] set WageDay+=@WageDay,WageLateTime+=@WageLateTime" +
                ",WageLateNum+=@WageLateNum,WageExtraInHour+=@WageExtraInHour" +
                ",WageExtraOutHour+=@WageExtraOutHour,WageAbsent+=@WageAbsent where WageID=@WageID and CorpID=@CorpID";
            DbHelper.ExecuteNonQuery(Global.ConnStr, jsql, hrespas);
        }
        #endregion

    }
}
