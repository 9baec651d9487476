/*
 * Handles staff records in the [HrStaff] table, scoped by corp. HrFactory chooses the concrete Hr
 * subclass from a client-type string. Hr, which derives from BaseService, adds BindUserName, which
 * attaches a user name to a staff row. PhoneHr overrides Page, View, Add, Edit and Delete with SQL
 * that includes the caller's CorpID in its WHERE clause or in the values it inserts. Each method
 * reads its input from a JSON record or filter dictionary and calls DbHelper with Global.ConnStr.
 * Each reports its outcome through statusCode ("ok" or "error") and message, except Page, which
 * sets response.message and then rethrows on SQL failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using System.Data;
using System.Data.SqlClient;
using prileVex.Helper;
using System.Windows;
using System.Drawing.Imaging;
namespace prileVex.Sys
{
    /// <summary>
    /// Maps the client identifier sent with a request to the Hr implementation that serves it.
    /// </summary>
    class HrFactory
    {
        public static Hr CreateInstance(string pdClient)
        {
            Hr instance = null;
            // The comparison is exact and case-sensitive. "Phone" selects PhoneHr, while "PC",
            // null, "pc" and any other value all select PcHr.
            if (pdClient == "PC")
                instance = new PcHr();
            else if (pdClient == "Phone")
                instance = new PhoneHr();
            else
                instance = new PcHr();
            return instance;
        }
    }
    abstract class Hr : BaseService
    {
        /// <summary>
        /// The XML goes to the EditRequest deserializer unchanged. corpId and the JSON data are
        /// then passed to the protected overload.
        /// </summary>
        public EditResponse BindUserName(string requestString)
        {
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestString);
            string recdJson = request.data;
            int corpId = request.corpId;
            return BindUserName(recdJson, corpId);
        }
        /// <summary>
        /// Sets UserName and stamps iDateMod on one staff row chosen by HrID. "HrID" must convert
        /// to an int, or the catch reports "error".
        /// </summary>
        protected EditResponse BindUserName(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            var jobject = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                var UserName = Convert.ToString(jobject["UserName"]);
                int iTemID = Convert.ToInt32(jobject["HrID"]);
                SqlParameter[] par ={
                                       new SqlParameter("@UserName",UserName),
                                       new SqlParameter("@HrID",iTemID),
                                       new SqlParameter("@iDateMod",DateTime.Now) ,
                                       new SqlParameter("@CorpID",corpId) 
                                   };
                // Including CorpID in the WHERE clause limits the update to staff of the
                // requesting corp; an HrID belonging to another corp matches zero rows.
                string cmdText = "update [HrStaff] set UserName=@UserName,iDateMod=@iDateMod  where HrID=@HrID and CorpID=@CorpID";
                int i = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, par);
                FileHelper.WriteFile("新增完成=" + i);
                // Zero affected rows, whether from an unknown HrID or a different corp, gives
                // "error".
                if (i >= 1)
                {
                    response.message = "";
                    response.statusCode = "ok";
                }
                else
                {
                    response.message = "失败";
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
    }
    class PhoneHr : Hr
    {

        /// <summary>
        /// Returns one page of staff, with pageIndex counted from 1. For pageIndex 3 and pageSize
        /// 10, rowStart is 21 and rowEnd is 30. If pageIndex is 0 or negative, the page starts at
        /// row 1.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();
            int rowStart = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
                rowStart = 1;
            // rowEnd is inclusive. A pageSize of 0 makes rowEnd smaller than rowStart, so the page
            // query returns no rows.
            int rowEnd = rowStart + pageSize - 1;
            // Modifies the caller's dictionary. CorpID is forced to the request's corp, and an
            // "Annul=" filter of 0 is added only when the client did not send its own "Annul="
            // key.
            whereDic["CorpID="] = corpId;
            if (!whereDic.Keys.Contains("Annul="))
            {
                whereDic.Add("Annul=", 0);
            }
            string strWhere = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string strOrder = ParshHelper.CreateOrderText(orderDic);
            // If no ordering is supplied, rows are numbered by highest HrID first.
            if (strOrder == string.Empty)
            {
                strOrder = "order by HrID DESC";
            }
            // The total uses the same WHERE text and parameters as the page query, so rowCount
            // matches what paging can reach.
            string cmdText = string.Format("select count(0)  from [HrStaff] {0}", strWhere);

            int rowCount = 0;

            // This query runs outside the try block, so its exceptions propagate to the caller.
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, whereParas);
            // With no matching rows, the method returns early with data left unset. columnCount is
            // fixed at 16, the RowIndex column plus the 15 columns the page query selects.
            if (rowCount <=0)
            {
                response.rowCount = 0;
                response.columnCount = 16;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }
            SqlParameter[] parameter ={
                           new SqlParameter("@RowStart",rowStart),
                           new SqlParameter("@RowEnd",rowEnd)
                           };

            // row_number() over the supplied "order by ..." text numbers the filtered rows from 1.
            // The outer BETWEEN keeps rows rowStart through rowEnd inclusive.
            cmdText = string.Format("select * from (select row_number() over ({0}) as RowIndex, hrNum,DeptID, HrDuty,HrName,HrSex ,HrMobile,HrAtt,ShiftID,HrAddress,HrPhoto,HrStart,HrFormat ,HrEnd,PstID,HrID  from [HrStaff]  {1}) as t where t.RowIndex between @RowStart and @RowEnd", strOrder, strWhere);
            try
            {
                // The paging and filter parameters go in one array, so @RowStart and @RowEnd must
                // not clash with any name CreateWhereText generates.
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, parameter.Concat(whereParas).ToArray());
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = rowCount;
                // Taken from the result table, so it includes the RowIndex column.
                response.columnCount = dt.Columns.Count;
            }
            catch (SqlException ex)
            {
                response.message = ex.ToString();
                throw new Exception(ex.Message);
            }
            return response;
        }
        /// <summary>
        /// Returns at most one [HrStaff] row for the filter, with the CorpID filter overwritten by
        /// the request's corp.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {
                whereDic["CorpID="] = corpId;
                string strWhere = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string cmdText = string.Format("select top(1) * from [HrStaff] {0} ", strWhere);
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, whereParas);
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                response.message = ex.ToString();
                response.data = "";
                response.statusCode = "error";
            }
            return response;
        }
        /// <summary>
        /// Acts as an upsert keyed on the staff number within the corp. If hrNum is new in this
        /// corp, a row is inserted; otherwise the same columns that Edit changes are updated.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            var jobject = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                // The staff number is read under the key "hrNum", while the other fields use keys
                // starting with "Hr".
                string HrNum = Convert.ToString(jobject["hrNum"]);
                String HrName = Convert.ToString(jobject["HrName"]);
                int DeptID = Convert.ToInt32(jobject["DeptID"]);
                int HrSex = Convert.ToInt32(jobject["HrSex"]);

                String HrMobile = Convert.ToString(jobject["HrMobile"]);
                String HrAddress = Convert.ToString(jobject["HrAddress"]);
                String HrDuty = Convert.ToString(jobject["HrDuty"]);

                // Every integer field must be present and convertible by Convert.ToInt32; a
                // missing key or non-numeric text is caught below and returned as "error".
                int ShiftID = Convert.ToInt32(jobject["ShiftID"]);
                int HrAtt = Convert.ToInt32(jobject["HrAtt"]);
                
                int HrChk = Convert.ToInt32(jobject["HrChk"]);
                String HrStart = Convert.ToString(jobject["HrStart"]);
                String HrFormat = Convert.ToString(jobject["HrFormat"]);
                String HrEnd = Convert.ToString(jobject["HrEnd"]);
                String HrPhoto = Convert.ToString(jobject["HrPhoto"]);

                SqlParameter[] parameterTest ={
                                       new SqlParameter("@CorpID",corpId),          
                                       new SqlParameter("@hrNum",HrNum)                                          
                                   };
                string cmdText = "select HrID  from [HrStaff] where hrNum=@hrNum and CorpID=@CorpID ";
                // A null scalar means no row with this hrNum exists for the corp, so the insert
                // branch runs.
                if (DbHelper.ExecuteScalar(Global.ConnStr, cmdText, parameterTest) == null)
                {
                    //生成新记录
                    float HrReward = 0;
                    // HrFault supplies the 0 written to PstID, iType, Annul and every fault and
                    // merit counter, and HrReward supplies 0.0. UserName starts as "", to be set
                    // later through BindUserName.
                    int HrFault = 0;
                    SqlParameter[] parameter ={
                                            new SqlParameter("@hrNum",HrNum),
                                            new SqlParameter("@HrName",HrName) ,
                                            new SqlParameter("@DeptID",DeptID),  
                                            new SqlParameter("@HrDuty",HrDuty) ,
                                            new SqlParameter("@HrSex",HrSex),  
                                            new SqlParameter("@HrMobile",HrMobile),
                                            new SqlParameter("@HrAddress",HrAddress),                                            
                                            new SqlParameter("@ShiftID",ShiftID),  
                                            new SqlParameter("@HrAtt",HrAtt),  
                                            new SqlParameter("@HrStart",HrStart),                                           
                                            new SqlParameter("@HrFormat",HrFormat),                                           
                                            new SqlParameter("@HrEnd",HrEnd),  
                                            new SqlParameter("@HrPhoto",HrPhoto),
                                             new SqlParameter("@CorpID",corpId),
                                            new SqlParameter("@PstID",HrFault),  
                                            new SqlParameter("@iDateAdd",DateTime.Now) ,
                                            new SqlParameter("@HrChk",HrChk),
                                            new SqlParameter("@HrReward",HrReward),
                                            new SqlParameter("@HrFaultA",HrFault),
                                            new SqlParameter("@HrFaultB",HrFault),
                                            new SqlParameter("@HrFaultC",HrFault),
                                            new SqlParameter("@HrMentA",HrFault),
                                            new SqlParameter("@HrMentB",HrFault),
                                             new SqlParameter("@HrMentC",HrFault),
                                            new SqlParameter("@iType",HrFault),
                                            new SqlParameter("@Annul",HrFault),
                                            new SqlParameter("@UserName","")
                                            };
                    // The insertion time in @iDateAdd is stored in the iDateMod column, and the
                    // new row gets Annul = 0, which the default Page filter returns.
                    cmdText = "insert into HrStaff(hrNum,HrName,DeptID,HrDuty,HrSex,HrMobile,HrAddress ,ShiftID,HrAtt,HrStart,HrFormat,HrEnd,UserName,HrPhoto,iDateMod,CorpID,PstID ,HrChk,HrReward,HrFaultA,HrFaultB,HrFaultC,HrMentA,HrMentB,HrMentC ,iType,Annul)  values(@hrNum,@HrName,@DeptID,@HrDuty,@HrSex,@HrMobile,@HrAddress,@ShiftID,@HrAtt,@HrStart,@HrFormat,@HrEnd,@UserName,@HrPhoto,@iDateAdd ,@CorpID,@PstID ,@HrChk,@HrReward,@HrFaultA,@HrFaultB,@HrFaultC,@HrMentA,@HrMentB,@HrMentC ,@iType,@Annul )";
                    int i = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, parameter);
                    FileHelper.WriteFile("新增完成=" + i);
                    if (i >= 1)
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
                else
                {
                    // The update branch sets the same columns as Edit. It leaves UserName, PstID,
                    // Annul, iType and the counters as they were.
                    SqlParameter[] parameter ={
                                            new SqlParameter("@hrNum",HrNum),
                                            new SqlParameter("@HrName",HrName) ,
                                            new SqlParameter("@DeptID",DeptID),  
                                            new SqlParameter("@HrChk",HrChk),
                                            new SqlParameter("@HrDuty",HrDuty) ,
                                            new SqlParameter("@HrSex",HrSex),  
                                            new SqlParameter("@HrMobile",HrMobile),
                                            new SqlParameter("@HrAddress",HrAddress),                                            
                                            new SqlParameter("@ShiftID",ShiftID),  
                                            new SqlParameter("@HrAtt",HrAtt),  
                                            new SqlParameter("@HrStart",HrStart),                                           
                                            new SqlParameter("@HrFormat",HrFormat),                                           
                                            new SqlParameter("@HrEnd",HrEnd),  
                                            new SqlParameter("@HrPhoto",HrPhoto),
                                             new SqlParameter("@CorpID",corpId),                                     
                                            new SqlParameter("@iDateMod",DateTime.Now)
                                            };
                    // This statement is identical to the one in Edit, so a column change must be
                    // made in both places to keep them in step.
                    cmdText = "update [HrStaff] set HrName=@HrName ,DeptID=@DeptID,HrChk =@HrChk ,HrDuty=@HrDuty,HrSex=@HrSex ,HrMobile=@HrMobile,HrAddress=@HrAddress ,HrAtt=@HrAtt,ShiftID=@ShiftID,HrStart=@HrStart,HrFormat=@HrFormat,HrEnd=@HrEnd,HrPhoto=@HrPhoto,iDateMod=@iDateMod where hrNum=@hrNum and CorpID=@CorpID";
                    int i = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, parameter);
                    FileHelper.WriteFile("新增完成=" + i);
                    if (i >= 1)
                    {
                        response.message = "";
                        response.statusCode = "ok";
                    }
                    else
                    {
                        response.message = "对已有记录更新失败";
                        response.statusCode = "error";
                    }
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
        /// Updates an existing staff row found by hrNum within the corp. Unlike Add, it never
        /// inserts, so an unknown hrNum gives "error".
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            var jobject = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                string HrNum = Convert.ToString(jobject["hrNum"]);
                String HrName = Convert.ToString(jobject["HrName"]);
                int DeptID = Convert.ToInt32(jobject["DeptID"]);
                int HrSex = Convert.ToInt32(jobject["HrSex"]);

                String HrMobile = Convert.ToString(jobject["HrMobile"]);
                String HrAddress = Convert.ToString(jobject["HrAddress"]);
                String HrDuty = Convert.ToString(jobject["HrDuty"]);

                int ShiftID = Convert.ToInt32(jobject["ShiftID"]);
                int HrAtt = Convert.ToInt32(jobject["HrAtt"]);
                int HrChk = Convert.ToInt32(jobject["HrChk"]);
                String HrStart = Convert.ToString(jobject["HrStart"]);
                String HrFormat = Convert.ToString(jobject["HrFormat"]);
                String HrEnd = Convert.ToString(jobject["HrEnd"]);
                String HrPhoto = Convert.ToString(jobject["HrPhoto"]);

                SqlParameter[] parameter ={
                                            new SqlParameter("@hrNum",HrNum),
                                            new SqlParameter("@HrName",HrName) ,
                                            new SqlParameter("@DeptID",DeptID),  
                                            new SqlParameter("@HrChk",HrChk),
                                            new SqlParameter("@HrDuty",HrDuty) ,
                                            new SqlParameter("@HrSex",HrSex),  
                                            new SqlParameter("@HrMobile",HrMobile),
                                            new SqlParameter("@HrAddress",HrAddress),                                            
                                            new SqlParameter("@ShiftID",ShiftID),  
                                            new SqlParameter("@HrAtt",HrAtt),  
                                            new SqlParameter("@HrStart",HrStart),                                           
                                            new SqlParameter("@HrFormat",HrFormat),                                           
                                            new SqlParameter("@HrEnd",HrEnd),  
                                            new SqlParameter("@HrPhoto",HrPhoto),
                                             new SqlParameter("@CorpID",corpId),                                     
                                            new SqlParameter("@iDateMod",DateTime.Now)
                                            };
                // hrNum is used only to find the row and is never changed, so a staff number
                // cannot be renamed through this method.
                string cmdText = "update [HrStaff] set HrName=@HrName ,DeptID=@DeptID,HrChk =@HrChk ,HrDuty=@HrDuty,HrSex=@HrSex ,HrMobile=@HrMobile,HrAddress=@HrAddress ,HrAtt=@HrAtt,ShiftID=@ShiftID,HrStart=@HrStart,HrFormat=@HrFormat,HrEnd=@HrEnd,HrPhoto=@HrPhoto,iDateMod=@iDateMod where hrNum=@hrNum and CorpID=@CorpID";
                int i = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, parameter);
                FileHelper.WriteFile("新增完成=" + i);
                if (i >= 1)
                {
                    response.message = "";
                    response.statusCode = "ok";
                }
                else
                {
                    response.message = "对已有记录更新失败";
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
        /// Permanently removes one staff row by HrID, limited to the caller's corp, rather than
        /// setting Annul.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            var jobject = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int HrID = Convert.ToInt32(jobject["HrID"]);
                SqlParameter[] par ={
                                       new SqlParameter("@HrID",HrID) ,
                                       new SqlParameter("@CorpID",corpId) 
                                   };
                string cmdText = "delete [HrStaff] where HrID=@HrID and CorpID=@CorpID ";
                int i = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, par);
                FileHelper.WriteFile("删除完成=" + i);
                // Zero affected rows means the HrID does not exist in this corp, reported as
                // "error".
                if (i >= 1)
                {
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

       
    }
   

}
