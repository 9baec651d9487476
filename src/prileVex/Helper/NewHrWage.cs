/*
 * Inserts a new HrWage row for one employee and one month, with the department and corporation set
 * and every wage, attendance, overtime and penalty figure starting at zero. Only the year and
 * month of date are stored, so any day within a month gives the same iYear and iMonth values. The
 * statement runs through DbHelper.ExecuteNonQuery on Global.ConnStr.
 */
using System;
using System.Data.SqlClient;
using prileVex;

namespace prileVex.Helper
{
    class NewHrWage
    {

        /// <summary>
        /// Each call inserts a fresh row. Nothing here checks whether a row for the same employee,
        /// year and month already exists.
        /// </summary>
        public static void newHrWage(DateTime date, int hrId, int deptId, int corpId)
        {
            // Zero is passed through typed variables rather than the literal 0. In C# a constant 0
            // converts implicitly to SqlDbType, so new SqlParameter(name, 0) would call the type
            // overload and create a parameter without a value.
            int intTemp = 0;
            // As a float variable, this makes the WageDay, overtime-hour and absence parameters go
            // out as a float value of zero.
            float floatTemp = 0;
            // Both the added and the modified timestamps get this single moment, so they are equal
            // on the new row.
            DateTime dateTemp = DateTime.Now;
            SqlParameter[] param ={ 
                                    new SqlParameter("@iYear",date.Year),
                                    new SqlParameter("@iMonth",date.Month),
                                    new SqlParameter("@WageDay",floatTemp),
                                    new SqlParameter("@WageLateTime",intTemp),
                                    new SqlParameter("@WageLateNum",intTemp),
                                    new SqlParameter("@WageExtraInHour",floatTemp),
                                    new SqlParameter("@WageExtraOutHour",floatTemp),
                                    new SqlParameter("@WageExtraIn",intTemp),
                                    new SqlParameter("@WageExtraOut",intTemp),
                                    new SqlParameter("@WageAbsent",floatTemp),
                                    new SqlParameter("@WageAttIn",intTemp),
                                    new SqlParameter("@WageAttOut",intTemp),
                                    new SqlParameter("@WageJobIn",intTemp),
                                    new SqlParameter("@WageJobOut",intTemp),
                                    new SqlParameter("@WageOtherIn",intTemp),
                                    new SqlParameter("@WageOtherOut",intTemp),
                                    new SqlParameter("@WageCash",intTemp),
                                    new SqlParameter("@WageAgent",intTemp),
                                    new SqlParameter("@WageTotal",intTemp),
                                    new SqlParameter("@WagePaid",intTemp),
                                    new SqlParameter("@WageFaultA",intTemp),
                                    new SqlParameter("@WageFaultB",intTemp),
                                    new SqlParameter("@WageFaultC",intTemp),
                                    new SqlParameter("@WageMentA",intTemp),
                                    new SqlParameter("@WageMentB",intTemp),
                                    new SqlParameter("@WageMentC",intTemp),
                                    new SqlParameter("@HrID",hrId),
                                    new SqlParameter("@DeptID",deptId),
                                    new SqlParameter("@CorpID",corpId),
                                    new SqlParameter("@iDateAdd",dateTemp),
                                    new SqlParameter("@iDateMod",dateTemp)

                                  };
            // Parameters bind by name. The column list and values list must stay in the same order
            // and name the same 31 fields as the param array above.
            string sql = "insert into [HrWage] (iYear,iMonth,WageDay,WageLateTime,WageLateNum,WageExtraInHour,WageExtraOutHour,WageExtraIn,WageExtraOut,WageAbsent,WageAttIn,WageAttOut,WageJobIn,WageJobOut,WageOtherIn,WageOtherOut,WageCash,WageAgent,WageTotal,WagePaid,WageFaultA,WageFaultB,WageFaultC,WageMentA,WageMentB,WageMentC,HrID,DeptID,CorpID,iDateAdd,iDateMod) values(@iYear,@iMonth,@WageDay,@WageLateTime,@WageLateNum,@WageExtraInHour,@WageExtraOutHour,@WageExtraIn,@WageExtraOut,@WageAbsent,@WageAttIn,@WageAttOut,@WageJobIn,@WageJobOut,@WageOtherIn,@WageOtherOut,@WageCash,@WageAgent,@WageTotal,@WagePaid,@WageFaultA,@WageFaultB,@WageFaultC,@WageMentA,@WageMentB,@WageMentC,@HrID,@DeptID,@CorpID,@iDateAdd,@iDateMod )";
            DbHelper.ExecuteNonQuery(Global.ConnStr, sql, param);
        }
    }
}
