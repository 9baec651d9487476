/*
 * Serves insurance records in HrStaffSos, one company at a time, through the same Page, View, Add,
 * Edit and Delete shape as the post service. Page and View get their where text together with
 * matching SqlParameters from ParshHelper and hand both to DbHelper. Before writing, Add and Edit
 * check text lengths and then refuse a SosNum that another record in the same company already
 * uses. Add, Edit and Delete report every failure in an EditResponse, while Page rethrows database
 * errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using prileVex.Helper;



namespace prileVex.Hr 
{
    abstract class Sos:BaseService 
    {
      /// <summary>
      /// Counts matching HrStaffSos rows, then fetches one row_number window ordered by the
      /// caller's order or, failing that, newest iDateAdd first. whereDic is changed in place.
      /// </summary>
      protected override Helper.PageResponse Page(int pageIndex,int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
           
            PageResponse pageResponse = new PageResponse();
            try
            {
                
                // Removing the plain CorpID key and setting the table-qualified one leaves a
                // single company filter, whatever the caller sent.
                whereDic.Remove("CorpID=");
                whereDic["[HrStaffSos].CorpID="] = corpId;
                // whereParas holds the values that the where text refers to. The count query gets
                // it alone, and the page query gets it after the two row bounds.
                string where = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string order = ParshHelper.CreateOrderText(orderDic);
                if (order == string.Empty)
                {
                    order = "order by [HrStaffSos].iDateAdd DESC";
                }
                string sqlText = string.Format("select count(0)  from  [HrStaffSos]   {0}", where);
                //行数 
                int rowCount = 0;

                rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlText, whereParas);

                // No match returns status ok, zero counts and no data, and the page query is
                // skipped.
                if (rowCount <=0)//没有数据
                {
                    pageResponse.rowCount =0;
                    pageResponse.columnCount = 0;
                    pageResponse.message = "";
                    pageResponse.statusCode = "ok";
                    return pageResponse;
                }
                //取页面
                int rowStart = pageSize * (pageIndex - 1) + 1;
                // Row numbers start at 1: pageIndex 2 with pageSize 10 gives rows 11 to 20, and
                // BETWEEN includes both ends. A pageIndex of 0 or below is read as page 1.
                if (pageIndex<=0)
                {
                    rowStart = 1;
                }
                int rowEnd = rowStart + pageSize - 1;
                SqlParameter[] sqlParameters = new SqlParameter[2];
                sqlParameters[0] = new SqlParameter("@RowStart", rowStart);
                sqlParameters[1] = new SqlParameter("@RowEnd", rowEnd);

                // Only these eight columns are returned, each read directly from HrStaffSos
                // without a join.
                sqlText = string.Format("select  DeptID,HrID,SosTagID,SosNum,SosStart,SosEnd,SosAbout,SosID from (select row_number() over ({0}) as RowIndex,DeptID, HrID, SosTagID,SosNum,SosStart,SosEnd,SosAbout,SosID  from [HrStaffSos]  {1}) as t where t.RowIndex between @RowStart and @RowEnd", order, where);

                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sqlText, sqlParameters.Concat(whereParas).ToArray());
                pageResponse.data = JsonConvert.SerializeObject(dt, new Newtonsoft.Json.JsonConverter[] { new DataTableConverter() });
                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                pageResponse.rowCount = rowCount;
                pageResponse.columnCount = dt.Columns.Count;





            }
            catch (SqlException e)
            {
                // Only SqlException is caught, and it is rethrown as a plain Exception holding its
                // message, so callers of Page see a throw rather than an error response.
                throw new Exception(e.Message);
            }


            return pageResponse;


        }
      /// <summary>
      /// Returns at most one matching HrStaffSos record in the company. Failures of any kind come
      /// back as statusCode error with the exception text.
      /// </summary>
      protected override Helper.ViewResponse View(Dictionary<string, object> whereDic,  int corpId)
        {
            ViewResponse viewResponse = new ViewResponse();
            try
            {
               
                // Plain CorpID is enough because only HrStaffSos is read, and the indexer
                // overrides any value the caller sent.
                whereDic["CorpID="] = corpId;
                string where = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

                string sqlText = string.Format("select top(1) * from [HrStaffSos] {0} ", where);
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sqlText, whereParas);
                viewResponse.data = JsonConvert.SerializeObject(dt, new Newtonsoft.Json.JsonConverter[] { new DataTableConverter() });


                viewResponse.message = "";
                viewResponse.statusCode = "ok";
            }
            catch (Exception e)
            {
                viewResponse.message = e.ToString();
                viewResponse.data = "";
                viewResponse.statusCode = "error";
            }

            return viewResponse;
        }
      /// <summary>
      /// recordJson is parsed before the try, so its failures reach the caller. The number check
      /// runs before the insert, and a duplicate leaves the error set and goes straight to the
      /// return.
      /// </summary>
      protected override  Helper.EditResponse Add(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            Dictionary<string, object> recordDictionary = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {

                string sosNum = Convert.ToString(recordDictionary["SosNum"]);
                string sosAbout = Convert.ToString(recordDictionary["SosAbout"]);
                int hrId = Convert.ToInt32(recordDictionary["HrID"]);

                bool isInvalidString = false;
                // SosNum is limited to 30 characters and SosAbout to 200. A null value becomes an
                // empty string through Convert.ToString and passes.
                if (sosNum.Length>30 ||sosAbout.Length>200)
                {
                    isInvalidString = true;
                }
                if (isInvalidString)
                {
                    editResponse.message = "字符超过限制！";
                    editResponse.statusCode = "error";
                    return editResponse;
                }
                SqlParameter[] parameters=new SqlParameter[2];
                  parameters[0] = new SqlParameter("@SosNum", sosNum);
                 parameters[1] = new SqlParameter("@CorpID",corpId);

                 string sqlText = @"select SosID from [HrStaffSos] where SosNum=@SosNum and CorpID=@CorpId ";
                 // Any SosID above 0 means another record in this company already has this SosNum,
                 // so no insert happens.
                 if(DbHelper.ExecuteScalar<int>(Global.ConnStr,sqlText,parameters)>0)
                {
                    editResponse.message = "保险编号重复.";
                    editResponse.statusCode = "error";
                 }else
                 {
                //sql语句执行插入
                SqlParameter[] sqlParameters = new SqlParameter[10];
                // SosTagID, SosStart, SosEnd and DeptID go in as the raw JSON values. Only HrID is
                // converted earlier, so a non-numeric HrID fails before any query runs.
                sqlParameters[0] = new SqlParameter("@SosTagID", recordDictionary["SosTagID"]);
                sqlParameters[1] = new SqlParameter("@SosNum", sosNum);
                sqlParameters[2] = new SqlParameter("@SosStart", recordDictionary["SosStart"]);
                sqlParameters[3] = new SqlParameter("@SosEnd", recordDictionary["SosEnd"]);
                sqlParameters[4] = new SqlParameter("@SosAbout", sosAbout);
                sqlParameters[5] = new SqlParameter("@HrID", hrId);
                sqlParameters[6] = new SqlParameter("@DeptID", recordDictionary["DeptID"]);
                sqlParameters[7] = new SqlParameter("@iDateAdd", DateTime.Now);
                sqlParameters[8] = new SqlParameter("@iDateMod", DateTime.Now);
                sqlParameters[9] = new SqlParameter("@CorpID", corpId);

 
                  sqlText = @"insert into [HrStaffSos] (SosTagID,SosNum,SosStart,SosEnd,SosAbout,HrID,DeptID,iDateAdd,iDateMod,CorpID) values(@SosTagID,@SosNum,@SosStart,@SosEnd,@SosAbout,@HrID,@DeptID,@iDateAdd,@iDateMod,@CorpID)";
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, sqlText, sqlParameters) >= 1)
                {
                    editResponse.message = "";
                    editResponse.statusCode = "ok";

                }
                else
                {       
                    editResponse.message = "新增异常出错.";
                    editResponse.statusCode = "error";
                }
                 }
            }
            catch (Exception e)
            {
                editResponse.message = e.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;

        }
      /// <summary>
      /// Edits one record by SosID within the company after the same length and duplicate-number
      /// checks as Add. The update does not change HrID or DeptID.
      /// </summary>
      protected override  Helper.EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            Dictionary<string, object> recordDictionary = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int sosId = Convert.ToInt32(recordDictionary["SosID"]);
                string sosNum = Convert.ToString(recordDictionary["SosNum"]);
                string sosAbout =Convert.ToString(recordDictionary["SosAbout"]);

                bool isInvalidString = false;
                if (sosNum.Length>30||sosAbout.Length>200)
                {
                    isInvalidString = true;
                }
                if (isInvalidString)
                {
                    editResponse.message = "字符超过限制！";
                    editResponse.statusCode = "error";
                    return editResponse;
                }


                SqlParameter[] sqlParameters =new SqlParameter[3] ;
                 sqlParameters[0]=new SqlParameter("@SosNum", sosNum);
                sqlParameters[1]=new SqlParameter("@SosID", sosId);
                sqlParameters[2]= new SqlParameter("@CorpID", corpId);

                // SosID!=@SosID leaves out the record being edited, so saving it with its own
                // unchanged number is allowed.
                string sqlText=@"select SosID from [HrStaffSos] where SosNum=@SosNum and CorpID=@CorpId and SosID!=@SosID";

                  if(DbHelper.ExecuteScalar<int>(Global.ConnStr,sqlText,sqlParameters)>0)
                  {
                      
                    editResponse.message = "保险编号重复.";
                    editResponse.statusCode = "error";
                    return editResponse;
                  }
                //sql语句执行更新
                SqlParameter[] parameter = new SqlParameter[8];
                parameter[0] = new SqlParameter("@SosID", sosId);
                parameter[1] = new SqlParameter("@SosTagID",recordDictionary["SosTagID"]);
                parameter[2] = new SqlParameter("@SosNum", sosNum);
                parameter[3] = new SqlParameter("@SosStart",recordDictionary["SosStart"]);
                parameter[4] = new SqlParameter("@SosEnd", recordDictionary["SosEnd"]);
                parameter[5] = new SqlParameter("@SosAbout",sosAbout);
                parameter[6] = new SqlParameter("@iDateMod", DateTime.Now);
                parameter[7] = new SqlParameter("@CorpID", corpId);


                  sqlText = @"update [HrStaffSos] set SosTagID=@SosTagID,SosNum=@SosNum,SosStart=@SosStart,SosEnd=@SosEnd,SosAbout=@SosAbout,iDateMod=@iDateMod where CorpID=@CorpID and SosID=@SosID";
                // Zero affected rows, as with an unknown SosID or one from another company, gives
                // statusCode error.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, sqlText, parameter) >= 1)
                {

                    editResponse.message = "";
                    editResponse.statusCode = "ok";

                }
                else
                {
                    editResponse.message = "异常出错";
                    editResponse.statusCode = "error";
                }

            }
            catch (Exception e)
            {
                editResponse.message = e.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;

        }
      /// <summary>
      /// Deletes the record with the given SosID only inside the company. No affected row means the
      /// record was absent or belonged to another company, and the response is an error.
      /// </summary>
      protected override  Helper.EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            Dictionary<string, object> recordDictionary = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {

                   SqlParameter[] sqlParameters = new SqlParameter[2];
                sqlParameters[0] = new SqlParameter("@SosID", recordDictionary["SosID"]);
                sqlParameters[1] = new SqlParameter("@CorpID", corpId);


                string  sqlText = @"delete  from [HrStaffSos]   where SosID=@SosID and CorpID=@CorpID";
                 if (DbHelper.ExecuteNonQuery(Global.ConnStr, sqlText, sqlParameters) >= 1)
                {
 
                    editResponse.message = "";
                    editResponse.statusCode ="ok";

                }
                else
                {
                    editResponse.message = "出错";
                    editResponse.statusCode = "error";
                }

            }
            catch (Exception e)
            {
                editResponse.message = e.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;

        }

    }
}
