/*
 * Handles staff-record requests against the HrStaff table: paging, viewing, adding, editing,
 * soft-deleting, binding a user name and setting the HrChk status. It also fetches a stored staff
 * photo as base64 and counts rows in several related HR tables. The public entry points take an
 * XML request, deserialize it into an EditRequest or ViewRequest, and pass the JSON payload and
 * corpId to a private or overridden worker. Every SQL statement filters or stamps by CorpID. Most
 * failures are caught and reported as statusCode "error" with the exception text in message.
 * Successful add, edit, delete and status writes refresh the HrStaff row in synModule and call
 * UpdateSyncState. Photos live as files under the working directory, in a folder for the company
 * id and then "hrstaff".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.IO;
using System.Data.SqlClient;
using prileVex.Helper;
using System.Drawing;
namespace prileVex.Hr
{
    /// <summary>
    /// Staff-record service built on BaseService, which supplies the Page, Add, Edit, Delete and
    /// View hooks it overrides; every response carries statusCode "ok" or "error", and on error
    /// message usually holds the exception text.
    /// </summary>
    abstract class Hr : BaseService
    {
        /// <summary>
        /// Public XML entry point: it unwraps the EditRequest and passes its JSON data and corpId
        /// to the private overload that does the work.
        /// </summary>
        public EditResponse BindUserName(string requestString)
        {
            var editRequest = Serializer<EditRequest>.DeserializeFromXml(requestString);
            var recordJson = editRequest.data;
            var corpId = editRequest.corpId;
            return BindUserName(recordJson, corpId);
        }

        /// <summary>
        /// Sets UserName on one staff row chosen by HrID and corpId. Unlike Add, Edit, Delete and
        /// EditChk, it does not touch synModule or the sync state.
        /// </summary>
        private EditResponse BindUserName(string recordJson, int corpId)
        {
            var editResponse = new EditResponse();
            var jdic = ParshHelper.JObjectToDictionaty(recordJson);
            //edit of modifyType
            try
            {

                // A missing "UserName" or "HrID" key throws inside the try, so the caller gets an
                // error response rather than an exception.
                var UserName = Convert.ToString(jdic["UserName"]);
                var HrID = Convert.ToInt32(jdic["HrID"]);
                var sqlParams = new SqlParameter[]{
                 new SqlParameter("@UserName",UserName),
                 new SqlParameter("@HrID",HrID) ,
                 new SqlParameter("@CorpID",corpId) ,
                new SqlParameter("@iDateMod", DateTime.Now)            
            };

                // The CorpID condition confines the update to the caller's company, so an HrID
                // from another company updates nothing and falls into the error branch.
                string strSql = "update [HrStaff] set UserName=@UserName,iDateMod=@iDateMod  where HrID=@HrID and CorpID=@CorpID";

                var result = DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, sqlParams);

                // The row count is the only success test: zero affected rows means no HrID matched
                // in this company.
                if (result >= 1)
                {
                    editResponse.message = "";
                    editResponse.statusCode = "ok";
                }
                else
                {
                    editResponse.message = "失败";
                    editResponse.statusCode = "error";
                }

            }
            catch (Exception ex)
            {
                editResponse.message = ex.ToString();
                editResponse.statusCode = "error";
            }

            return editResponse;
        }

        /// <summary>
        /// Returns one page of HrStaff rows as DataTable JSON, along with the total match count. It
        /// runs two queries: a count, and a ROW_NUMBER window that uses the same WHERE text and
        /// parameters.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId,
            Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            var pageResponse = new PageResponse();
            // Pages are 1-based. For pageIndex 3 and pageSize 20, rowStart is 20*2+1 = 41 and
            // rowEnd is 60.
            var rowStart = pageSize * (pageIndex - 1) + 1;
            // pageIndex 0 or below falls back to the first page, so with pageSize 20 the range
            // becomes rows 1 to 20.
            if (pageIndex <= 0) rowStart = 1;
            var rowEnd = rowStart + pageSize - 1;

            //data condition filter
            whereDic["CorpID="] = corpId;
            // The caller's whereDic is changed in place. CorpID is always forced to this company,
            // and deleted rows are hidden unless the caller supplied its own "Deleted=" condition.
            if (!whereDic.Keys.Contains("Deleted=")) whereDic.Add("Deleted=", 0);
            // The keys carry their own comparison operator, such as "CorpID=". The helper returns
            // the WHERE text and fills whereParas, which both the count and the page query reuse.
            var strWhere = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            var strOrder = ParshHelper.CreateOrderText(orderDic);
            //	当应用程序没有写排序时 默认按主键倒序排列  
            if (strOrder == string.Empty) strOrder = "order by HrID DESC";

            // Counting first gives the total for the pager and lets an empty result skip the row
            // query.
            var strSql = string.Format("select count(0) from [HrStaff] {0}", strWhere);
            //总记录数
            var rowCount = 0;
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, whereParas);
            // With no matching rows, the response is "ok" with zero counts and data left unset.
            if (rowCount <= 0)
            {
                pageResponse.rowCount = 0;
                pageResponse.columnCount = 0;
                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                return pageResponse;
            }

            //行范围
            var sqlParams = new SqlParameter[]
                {
                    new SqlParameter("@RowStart", rowStart) ,
                    new SqlParameter("@RowEnd", rowEnd)                               
                };

            // ROW_NUMBER runs over the requested order, or HrID descending when none was given,
            // and the outer filter keeps RowIndex from rowStart to rowEnd inclusive. strOrder
            // already contains "order by", so it fits directly inside OVER.
            strSql = string.Format("select * from (select row_number() over ({0}) as RowIndex,* from [HrStaff]  {1}) as t where t.RowIndex between @RowStart and @RowEnd",
                strOrder, strWhere);

            try
            {
                // The row-range parameters come first, followed by the WHERE parameters; their
                // names do not overlap, so the order does not matter to SQL.
                var dataTable = DbHelper.ExecuteDataTable(Global.ConnStr, strSql, sqlParams.Concat(whereParas).ToArray());
                pageResponse.data = JsonConvert.SerializeObject(dataTable, new DataTableConverter());
                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                pageResponse.rowCount = rowCount;
                pageResponse.columnCount = dataTable.Columns.Count;
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught here. It is rethrown as a plain Exception carrying
                // the message, so this pageResponse is never returned and the error reaches the
                // caller as an exception.
                pageResponse.message = ex.ToString();
                throw new Exception(ex.Message);
            }

            return pageResponse;
        }

        /// <summary>
        /// add of record
        /// </summary>
        /// <param name="recordJson"></param>
        /// <returns></returns>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            // Inserts one staff row. The steps run in order: read fields, check lengths, reject a
            // duplicate name, reject a duplicate number, store the photo, look up the initial
            // HrChk, insert, refresh sync, then return the new HrID in message.
            var editResponse = new EditResponse();
            var jdic = ParshHelper.JObjectToDictionaty(recordJson);
            //add 
            try
            {
                // Each field is read by key from the JSON dictionary. A missing key or an
                // unconvertible value throws and is reported through the catch at the end.
                var HrNum = Convert.ToString(jdic["HrNum"]);
                var HrPhoto = Convert.ToString(jdic["HrPhoto"]);
                var HrName = Convert.ToString(jdic["HrName"]);
                var DeptID = Convert.ToInt32(jdic["DeptID"]);
                var HrSex = Convert.ToBoolean(jdic["HrSex"]);
                var HrDuty = Convert.ToString(jdic["HrDuty"]);
                var ShiftID = Convert.ToInt32(jdic["ShiftID"]);
                var HrAtt = Convert.ToBoolean(jdic["HrAtt"]);
                var HrStart = Convert.ToDateTime(jdic["HrStart"]);
                var StaffType = Convert.ToInt32(jdic["StaffType"]);
                var HrFormat = Convert.ToDateTime(jdic["HrFormat"]);
                var HrEnd = Convert.ToDateTime(jdic["HrEnd"]);

                var HrBirthday = Convert.ToDateTime(jdic["HrBirthday"]);
                var HrMarry = Convert.ToInt32(jdic["HrMarry"]);
                var HrEdu = Convert.ToString(jdic["HrEdu"]);
                var HrBelief = Convert.ToString(jdic["HrBelief"]);
                var HrIDnum = Convert.ToString(jdic["HrIDnum"]);
                var HrJobYear = Convert.ToInt32(jdic["HrJobYear"]);
                var HrBank = Convert.ToString(jdic["HrBank"]);
                var HrBankNum = Convert.ToString(jdic["HrBankNum"]);
                var HrMobile = Convert.ToString(jdic["HrMobile"]);
                var HrEmail = Convert.ToString(jdic["HrEmail"]);
                var HrRegAddress = Convert.ToString(jdic["HrRegAddress"]);
                var HrAddress = Convert.ToString(jdic["HrAddress"]);
                var HrAbout = Convert.ToString(jdic["HrAbout"]);
                var UserAdd = Convert.ToString(jdic["UserAdd"]);
                var ImageData = Convert.ToString(jdic["ImageData"]);
                bool checkLength = false;
                // These limits are per-field character caps, for example 30 for HrNum, 10 for
                // UserAdd and 200 for HrAbout. Any one field over its cap rejects the whole record
                // before the database is touched.
                if (HrNum.Length > 30 || HrPhoto.Length > 50 || HrName.Length > 50 || HrDuty.Length > 50 ||
               HrEdu.Length > 50 || HrBelief.Length > 50 || HrIDnum.Length > 30 ||
               HrBank.Length > 50 || HrBankNum.Length > 30 || HrMobile.Length > 50 ||
               HrEmail.Length > 50 || HrRegAddress.Length > 50 || HrAddress.Length > 50
               || UserAdd.Length > 10 || HrAbout.Length > 200)
                {
                    checkLength = true;
                }
                if (checkLength)
                {
                    editResponse.message = "字符超过限制！";
                    editResponse.statusCode = "error";
                    return editResponse;
                }                
                // Names must be unique among non-deleted staff of the same company. A non-null
                // scalar means a row already exists, and Add stops.
                var Params = new SqlParameter[] { new SqlParameter("@CorpID", corpId), new SqlParameter("@HrName", HrName) };
                var strSql = "select HrID from [HrStaff] where Deleted=0 and HrName=@HrName and CorpID=@CorpID ";
                var id = DbHelper.ExecuteScalar(Global.ConnStr, strSql, Params);
                //验证名称
                if (id != null)
                {
                    editResponse.message = "员工姓名存在重复的记录，添加失败。";
                    editResponse.statusCode = "error";
                    return editResponse;
                }

                var sqlParams = new SqlParameter[]{
                 new SqlParameter("@CorpID",corpId),
                 new SqlParameter("@HrNum",HrNum) 
            };
                // HrNum must also be unique among non-deleted staff of the same company.
                // Soft-deleted rows do not block either a name or a number from being reused.
                strSql = "select HrID from [HrStaff] where Deleted=0 and HrNum=@HrNum and CorpID=@CorpID ";
                id = DbHelper.ExecuteScalar(Global.ConnStr, strSql, sqlParams);
                //验证单号
                if (id != null)
                {
                    editResponse.message = "员工单号存在重复的记录，添加失败。";
                    editResponse.statusCode = "error";
                    return editResponse;
                }
                // An empty ImageData skips file handling, so the row is stored with HrPhoto as
                // given but no image is written.
                if (ImageData != "")
                {

                    //将base64编码的字符串数据存储为图片文件
                    byte[] byteArray = Convert.FromBase64String(ImageData);
                    //创建 MemoryStream，该流使用无符号 8 位整数数组初始化。
                    MemoryStream stream = new MemoryStream(byteArray, 0, byteArray.Length);
                    // 从指定的流中写入字节块。通过读取 byteArray 字节数组来写入字节块。
                    stream.Write(byteArray, 0, byteArray.Length);
                    //从包含图像数据的指定流创建 Image。
                    Image returnImage = Image.FromStream(stream);

                    // The photo folder is the process working directory, then a folder named for
                    // corpId, then "hrstaff". DirectoryInfo.Create does nothing when the folder
                    // already exists.
                    string pro_img_path = Path.Combine(System.Environment.CurrentDirectory, Convert.ToString(corpId), "hrstaff");
                    DirectoryInfo target = new DirectoryInfo(pro_img_path);
                    target.Create();
                    // Path.GetFileName keeps only the last segment of HrPhoto, so the file always
                    // lands directly in this company's folder. For "a/b/p.jpg" it saves as
                    // "p.jpg".
                    string fileName = Path.Combine(pro_img_path, Path.GetFileName(HrPhoto));// fileName is a string variable and holds path of the file with the name.

                    returnImage.Save(fileName);
                }
                var zero = 0;
                // The new row's HrChk comes from the "HrStaffChk" system parameter for this
                // company, and 0 means none was found. The photo has already been written at this
                // point, so it stays on disk when this check fails.
                var HrChk = SysParameterChk.getSysParameterChk("HrStaffChk", corpId);
                if (HrChk == 0)
                {
                    editResponse.message = "新增失败，没有找到对应状态数据";
                    editResponse.statusCode = "error";
                    return editResponse;
                }

                // Every counter-style column (PstID, HrExtraIn/Out, HrReward, HrFault A–C, HrMent
                // A–C) starts at zero. The date fields are cut to their date part with .Date.
                sqlParams = new SqlParameter[]{   
                 new SqlParameter("@HrNum",HrNum),
                 new SqlParameter("@HrPhoto",HrPhoto),
                 new SqlParameter("@HrName",HrName),
                 new SqlParameter("@DeptID",DeptID),
                 new SqlParameter("@HrSex",HrSex),
                 new SqlParameter("@HrDuty",HrDuty),
                 new SqlParameter("@ShiftID",ShiftID),
                 new SqlParameter("@HrAtt",HrAtt),
                 new SqlParameter("@HrStart",HrStart.Date),
                 new SqlParameter("@HrChk",HrChk),
                 new SqlParameter("@StaffType",StaffType),                 
                new SqlParameter("@HrFormat",HrFormat.Date),
                new SqlParameter("@HrEnd",HrEnd.Date),
                new SqlParameter("@HrBirthday",HrBirthday.Date),
                new SqlParameter("@HrMarry",HrMarry),
                new SqlParameter("@HrEdu",HrEdu),
                new SqlParameter("@HrBelief",HrBelief),
                new SqlParameter("@HrIDnum",HrIDnum),
                new SqlParameter("@HrJobYear",HrJobYear),
                new SqlParameter("@HrBank",HrBank),
                new SqlParameter("@HrBankNum",HrBankNum),
                new SqlParameter("@HrMobile",HrMobile),
                new SqlParameter("@HrEmail",HrEmail),
                new SqlParameter("@HrRegAddress",HrRegAddress),
                new SqlParameter("@HrAddress",HrAddress),
                new SqlParameter("@HrAbout",HrAbout),
                 new SqlParameter("@UserAdd",UserAdd),
                 new SqlParameter("@CorpID",corpId),
                 new SqlParameter("@PstID",zero),
                new SqlParameter("@HrExtraIn",zero),
                new SqlParameter("@HrExtraOut",zero),
                new SqlParameter("@iDateAdd", DateTime.Now),
                new SqlParameter("@iDateMod", DateTime.Now),
                 new SqlParameter("@HrReward",zero),
                new SqlParameter("@HrFaultA",zero),
                new SqlParameter("@HrFaultB",zero),
                new SqlParameter("@HrFaultC",zero),
                new SqlParameter("@HrMentA",zero),
                new SqlParameter("@HrMentB",zero),
                new SqlParameter("@HrMentC",zero)
            };

                // The column list and the values list must stay in the same order and count.
                // Adding a column means adding it to both strings and to sqlParams above.
                strSql =
                    "insert into [HrStaff] (HrNum,HrPhoto,HrName,HrSex,DeptID,HrDuty,ShiftID,HrAtt,HrStart,HrChk,StaffType,HrFormat,HrEnd,HrBirthday,HrMarry,HrEdu,HrBelief,HrIDnum,HrJobYear,HrBank,HrBankNum,HrMobile,HrEmail,HrRegAddress,HrAddress,HrAbout,UserAdd,CorpID,PstID,HrExtraIn,HrExtraOut,iDateAdd,iDateMod,HrReward,HrFaultA,HrFaultB,HrFaultC,HrMentA,HrMentB,HrMentC) ";
                strSql += " values(@HrNum,@HrPhoto,@HrName,@HrSex,@DeptID,@HrDuty,@ShiftID,@HrAtt,@HrStart,@HrChk,@StaffType,@HrFormat,@HrEnd,@HrBirthday,@HrMarry,@HrEdu,@HrBelief,@HrIDnum,@HrJobYear,@HrBank,@HrBankNum,@HrMobile,@HrEmail,@HrRegAddress,@HrAddress ,@HrAbout,@UserAdd,@CorpID,@PstID,@HrExtraIn,@HrExtraOut,@iDateAdd,@iDateMod,@HrReward,@HrFaultA,@HrFaultB,@HrFaultC,@HrMentA,@HrMentB,@HrMentC )";
                // Any affected row counts as success. The follow-up steps below run only then.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, sqlParams) >= 1)
                {
                    sqlParams = new SqlParameter[]{
                 new SqlParameter("@CorpID",corpId)
            };

                    // Setting ServerTime on the HrStaff row of synModule for this company marks
                    // the table as changed. ExecuteScalar is only used to run the update here, and
                    // its result is ignored.
                    strSql = "update [synModule] set ServerTime=Getdate() where TableName='HrStaff' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, sqlParams);
                    UpdateSyncState.updateSyncState(corpId, true);
                    sqlParams = new SqlParameter[]{
                 new SqlParameter("@CorpID",corpId),
                 new SqlParameter("@HrName",HrName)
            };
                    // The new HrID is found again by name among non-deleted rows of the company.
                    // The earlier uniqueness check means only the just-inserted row should match.
                    strSql = "select HrID from [HrStaff] where CorpID=@CorpID  and HrName=@HrName and Deleted=0";
                    var findId = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, sqlParams);
                    // On success, message carries the new HrID as text, and not a human-readable
                    // message.
                    editResponse.message = Convert.ToString(findId);
                    editResponse.statusCode = "ok";
                    return editResponse;
                }
                else
                {
                    editResponse.message = "新增失败，没有找到对应数据";
                    editResponse.statusCode = "error";
                    return editResponse;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a bad base64 image or an unreadable image, ends as an
                // error response with the full exception text.
                editResponse.message = ex.ToString();
                editResponse.statusCode = "error";
                return editResponse;
            }
        }

        /// <summary>
        /// Updates an existing staff row identified by HrID within corpId. It runs the same length
        /// and uniqueness checks as Add, but excludes the row itself, then handles the photo file
        /// before the update.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            var editResponse = new EditResponse();
            var jdic = ParshHelper.JObjectToDictionaty(recordJson);
            //edit of modifyType
            try
            {

                var HrNum = Convert.ToString(jdic["HrNum"]);
                var HrPhoto = Convert.ToString(jdic["HrPhoto"]);
                var HrName = Convert.ToString(jdic["HrName"]);
                var DeptID = Convert.ToInt32(jdic["DeptID"]);
                var HrSex = Convert.ToBoolean(jdic["HrSex"]);
                var HrDuty = Convert.ToString(jdic["HrDuty"]);
                var ShiftID = Convert.ToInt32(jdic["ShiftID"]);
                var HrAtt = Convert.ToBoolean(jdic["HrAtt"]);
                var HrStart = Convert.ToDateTime(jdic["HrStart"]);
                var StaffType = Convert.ToInt32(jdic["StaffType"]);
                var HrFormat = Convert.ToDateTime(jdic["HrFormat"]);
                var HrEnd = Convert.ToDateTime(jdic["HrEnd"]);

                var HrBirthday = Convert.ToDateTime(jdic["HrBirthday"]);
                var HrMarry = Convert.ToInt32(jdic["HrMarry"]);
                var HrEdu = Convert.ToString(jdic["HrEdu"]);
                var HrBelief = Convert.ToString(jdic["HrBelief"]);
                var HrIDnum = Convert.ToString(jdic["HrIDnum"]);
                var HrJobYear = Convert.ToInt32(jdic["HrJobYear"]);
                var HrBank = Convert.ToString(jdic["HrBank"]);
                var HrBankNum = Convert.ToString(jdic["HrBankNum"]);
                var HrMobile = Convert.ToString(jdic["HrMobile"]);
                var HrEmail = Convert.ToString(jdic["HrEmail"]);
                var HrRegAddress = Convert.ToString(jdic["HrRegAddress"]);
                var HrAddress = Convert.ToString(jdic["HrAddress"]);
                var HrAbout = Convert.ToString(jdic["HrAbout"]);
                // Unlike Add, the record must carry HrID, while UserAdd is neither read nor
                // updated.
                var HrID = Convert.ToInt32(jdic["HrID"]);
                var ImageData = Convert.ToString(jdic["ImageData"]);

                bool checkLength = false;
                // These are the same caps as Add, apart from the UserAdd check, which Edit does
                // not have.
                if (HrNum.Length > 30 || HrPhoto.Length > 50 || HrName.Length > 50 || HrDuty.Length > 50 ||
               HrEdu.Length > 50 || HrBelief.Length > 50 || HrIDnum.Length > 30 ||
               HrBank.Length > 50 || HrBankNum.Length > 30 || HrMobile.Length > 50 ||
               HrEmail.Length > 50 || HrRegAddress.Length > 50 || HrAddress.Length > 50
               || HrAbout.Length > 200)
                {
                    checkLength = true;
                }
                if (checkLength)
                {
                    editResponse.message = "字符超过限制！";
                    editResponse.statusCode = "error";
                    return editResponse;
                }
                var Params = new SqlParameter[] { new SqlParameter("@CorpID", corpId), new SqlParameter("@HrID", HrID), new SqlParameter("@HrName", HrName) };
                // HrID!=@HrID lets a record keep its own name; only another live row in the
                // company with that name blocks the edit.
                var strSql = "select HrID from [HrStaff] where Deleted=0 and HrName=@HrName and HrID!=@HrID and CorpID=@CorpID ";
                var id = DbHelper.ExecuteScalar(Global.ConnStr, strSql, Params);
                //验证名称
                if (id != null)
                {
                    editResponse.message = "员工姓名存在重复的记录，添加失败。";
                    editResponse.statusCode = "error";
                    return editResponse;
                }

                var sqlParams = new SqlParameter[]{
                 new SqlParameter("@CorpID",corpId),
                 new SqlParameter("@HrNum",HrNum) ,
                 new SqlParameter("@HrID",HrID) 
            };
                // HrNum is checked the same way: it must not be used by another non-deleted row of
                // the company.
                strSql = "select HrID from [HrStaff] where Deleted=0 and HrNum=@HrNum and CorpID=@CorpID and HrID!=@HrID";
                id = DbHelper.ExecuteScalar(Global.ConnStr, strSql, sqlParams);
                //验证单号
                if (id != null)
                {
                    editResponse.message = "员工单号存在重复的记录，添加失败。";
                    editResponse.statusCode = "error";
                    return editResponse;
                }
                // When new image data is sent, it is written under the current HrPhoto file name.
                // An existing file of that name is replaced.
                if (ImageData != "")
                {

                    //将base64编码的字符串数据存储为图片文件
                    byte[] byteArray = Convert.FromBase64String(ImageData);
                    //创建 MemoryStream，该流使用无符号 8 位整数数组初始化。
                    MemoryStream stream = new MemoryStream(byteArray, 0, byteArray.Length);
                    // 从指定的流中写入字节块。通过读取 byteArray 字节数组来写入字节块。
                    stream.Write(byteArray, 0, byteArray.Length);
                    //从包含图像数据的指定流创建 Image。
                    Image returnImage = Image.FromStream(stream);

                    string pro_img_path = Path.Combine(System.Environment.CurrentDirectory, Convert.ToString(corpId), "hrstaff");
                    DirectoryInfo target = new DirectoryInfo(pro_img_path);
                    target.Create();
                    string fileName = Path.Combine(pro_img_path, Path.GetFileName(HrPhoto));// fileName is a string variable and holds path of the file with the name.

                    returnImage.Save(fileName);

                }
                else if (HrPhoto != "")
                {
                    sqlParams = new SqlParameter[]{
                 new SqlParameter("@HrID",HrID),
                 new SqlParameter("@CorpID",corpId)            
            };
                    // Without new image data, a changed HrPhoto is handled by renaming the stored
                    // file. The old name is read from the row before the update below overwrites
                    // it.
                    var filter2 = "select  HrPhoto from [HrStaff] where HrID=@HrID AND CorpID=@CorpID";
                    var oldHrPhoto = DbHelper.ExecuteScalar<string>(Global.ConnStr, filter2, sqlParams);
                    if (HrPhoto != oldHrPhoto)
                    {
                        //先更新图片名
                        string pro_img_path = Path.Combine(System.Environment.CurrentDirectory, Convert.ToString(corpId), "hrstaff");
                        string old_fileName = Path.Combine(pro_img_path, Path.GetFileName(oldHrPhoto));// fileName is a string variable and holds path of the file with the name.
                        string new_fileName = Path.Combine(pro_img_path, Path.GetFileName(HrPhoto));
                        if (File.Exists(old_fileName))
                        {

                            // The file is moved only when the old file exists. With no old file,
                            // the row still gets the new name but no file is created.
                            File.Move(old_fileName, new_fileName);
                        }
                    }
                }
                     // Writes a log line naming the edited staff member before the update runs.
                     FileHelper.WriteFile("编辑员工档案=" + HrName);
                 sqlParams = new SqlParameter[]{
                 new SqlParameter("@HrID",HrID),
                 new SqlParameter("@HrNum",HrNum),
                 new SqlParameter("@HrName",HrName),
                 new SqlParameter("@DeptID",DeptID),
                 new SqlParameter("@HrSex",HrSex),
                 new SqlParameter("@HrMobile",HrMobile),
                 new SqlParameter("@HrAddress",HrAddress),
                 new SqlParameter("@HrDuty",HrDuty),
                 new SqlParameter("@ShiftID",ShiftID),
                 new SqlParameter("@HrAtt",HrAtt),
                 new SqlParameter("@HrStart",HrStart.Date),
                new SqlParameter("@HrFormat",HrFormat.Date),
                new SqlParameter("@HrEnd",HrEnd.Date),
                new SqlParameter("@HrPhoto",HrPhoto),
                 new SqlParameter("@CorpID",corpId),
                new SqlParameter("@iDateMod", DateTime.Now),
                new SqlParameter("@StaffType",StaffType),                 
                new SqlParameter("@HrBirthday",HrBirthday.Date),
                new SqlParameter("@HrMarry",HrMarry),
                new SqlParameter("@HrEdu",HrEdu),
                new SqlParameter("@HrBelief",HrBelief),
                new SqlParameter("@HrIDnum",HrIDnum),
                new SqlParameter("@HrJobYear",HrJobYear),
                new SqlParameter("@HrBank",HrBank),
                new SqlParameter("@HrBankNum",HrBankNum),
                new SqlParameter("@HrEmail",HrEmail),
                new SqlParameter("@HrRegAddress",HrRegAddress),
                new SqlParameter("@HrAbout",HrAbout)                          
            };

                // The update leaves CorpID, HrChk, UserAdd, Deleted, iDateAdd and all counter
                // columns untouched. The WHERE clause on HrID and CorpID keeps edits inside the
                // caller's company.
                strSql = "update [HrStaff] set HrNum=@HrNum,HrName=@HrName,DeptID=@DeptID,StaffType =@StaffType ,HrDuty=@HrDuty,HrSex=@HrSex ,HrMobile=@HrMobile,HrAddress=@HrAddress ,HrAtt=@HrAtt,ShiftID=@ShiftID,HrStart=@HrStart,HrFormat=@HrFormat,HrEnd=@HrEnd,HrPhoto=@HrPhoto,iDateMod=@iDateMod,HrBirthday=@HrBirthday,HrMarry=@HrMarry,HrEdu=@HrEdu,HrBelief=@HrBelief,HrIDnum=@HrIDnum,HrJobYear=@HrJobYear,HrBank=@HrBank,HrBankNum=@HrBankNum,HrEmail=@HrEmail,HrRegAddress=@HrRegAddress,HrAbout=@HrAbout where HrID=@HrID and CorpID=@CorpID";


                // Zero affected rows, such as an HrID from another company, returns an error. The
                // photo work above has already happened by then.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, sqlParams) >= 1)
                {
                    sqlParams = new SqlParameter[]{
                 new SqlParameter("@CorpID",corpId)
            };

                    // A successful edit marks HrStaff as changed in synModule and updates the sync
                    // state, the same way Add does.
                    strSql = "update [synModule] set ServerTime=Getdate() where TableName='HrStaff' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, sqlParams);
                    UpdateSyncState.updateSyncState(corpId, true);
                    editResponse.message = "";
                    editResponse.statusCode = "ok";
                }
                else
                {
                    editResponse.message = "对已有记录更新失败";
                    editResponse.statusCode = "error";
                }

            }
            catch (Exception ex)
            {
                editResponse.message = ex.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;
        }

        /// <summary>
        /// Soft-deletes a staff row by setting Deleted=1, then removes its photo file only when the
        /// client's HrPhoto matches the one stored for that row.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            var editResponse = new EditResponse();
            var jdic = ParshHelper.JObjectToDictionaty(recordJson);
            //edit of deleteType 
            try
            {
                var HrID = Convert.ToInt32(jdic["HrID"]);
                var HrPhoto = Convert.ToString(jdic["HrPhoto"]);

                var sqlParams = new SqlParameter[]
                {
                  new SqlParameter("@HrID",HrID),
                 new SqlParameter("@CorpID",corpId),
                new SqlParameter("@iDateMod", DateTime.Now)
                };

                // The row is kept and only flagged, so Page hides it through its default
                // "Deleted=" filter, while View can still return it.
                var strSql = "Update [HrStaff] Set Deleted=1,iDateMod=@iDateMod where HrID=@HrID and CorpID=@CorpID ";

                var result = DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, sqlParams);
                FileHelper.WriteFile("删除完成=" + result);
                // The response status is decided here, but the photo and sync steps below run
                // whatever the result.
                if (result >= 1)
                {
                    editResponse.message = "";
                    editResponse.statusCode = "ok";
                }
                else
                {
                    editResponse.message = "删除失败，没有找到对应数据";
                    editResponse.statusCode = "error";
                }
                //delete old stored photo file

                string pro_img_path = Path.Combine(System.Environment.CurrentDirectory, Convert.ToString(corpId), "hrstaff");
                // The photo folder is created if missing, so the path below always has an existing
                // parent directory.
                DirectoryInfo targetFile = new DirectoryInfo(pro_img_path);
                targetFile.Create();
                var photoParams = new SqlParameter[] { new SqlParameter("@HrID", HrID), new SqlParameter("@CorpID", corpId) };
                // HrPhoto is still readable because the row was only flagged. For an HrID from
                // another company, nothing is found and no file is deleted.
                var storedPhoto = DbHelper.ExecuteScalar<string>(Global.ConnStr, "select HrPhoto from [HrStaff] where HrID=@HrID AND CorpID=@CorpID", photoParams);
                string fileName = Path.Combine(pro_img_path, Path.GetFileName(HrPhoto));// fileName is a string variable and holds path of the file with the name.
                // All three conditions must hold: the update hit a row, the client's HrPhoto
                // equals the stored one, and the file exists. This keeps a mismatched name from
                // removing another file in the folder.
                if (result >= 1 && HrPhoto == storedPhoto && File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                // The sync timestamp and sync state are refreshed even when no row was deleted.
                // sqlParams still holds HrID and iDateMod, which this statement does not use.
                strSql = "update [synModule] set ServerTime=Getdate() where TableName='HrStaff' and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, sqlParams);
                UpdateSyncState.updateSyncState(corpId, true);
            }
            catch (Exception ex)
            {
                editResponse.message = ex.ToString();
                editResponse.statusCode = "error";
            }


            return editResponse;
        }

        /// <summary>
        /// Returns at most one HrStaff row matching the caller's conditions inside the company,
        /// serialized as DataTable JSON.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            var viewResponse = new ViewResponse();
            try
            {
                //data condition filter
                whereDic["CorpID="] = corpId;
                // CorpID is forced as in Page, but no "Deleted=" default is added, so soft-deleted
                // rows can be returned. Without an ORDER BY, the server picks which of several
                // matching rows comes back.
                var strWhere = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                var strSql = String.Format("select top(1) * from [HrStaff] {0} ", strWhere);
                var dataTable = DbHelper.ExecuteDataTable(Global.ConnStr, strSql, whereParas);
                viewResponse.data = JsonConvert.SerializeObject(dataTable, new DataTableConverter());
                viewResponse.message = "";
                viewResponse.statusCode = "ok";
            }
            catch (Exception ex)
            {
                viewResponse.message = ex.ToString();
                viewResponse.data = "";
                viewResponse.statusCode = "error";
            }

            return viewResponse;
        }
        /// <summary>
        /// Public XML entry point for changing a staff row's check status. It unwraps the
        /// EditRequest and delegates to the private overload.
        /// </summary>
        public EditResponse EditChk(string requestXml)
        {
            var editResponse = new EditResponse();
            var editRequest = Serializer<EditRequest>.DeserializeFromXml(requestXml);

            var recordJson = editRequest.data;
            var corpId = editRequest.corpId;
            return EditChk(recordJson, corpId);
        }

        /// <summary>
        /// Sets HrChk on one staff row of the company. On success it refreshes synModule and the
        /// sync state like the other writes.
        /// </summary>
        private EditResponse EditChk(string recordJson, int corpId)
        {
            var editResponse = new EditResponse();
            var jdic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {

                var HrID = Convert.ToInt32(jdic["HrID"]);
                var HrChk = Convert.ToInt32(jdic["HrChk"]);
                var sqlParams = new SqlParameter[]{
                 new SqlParameter("@HrID",HrID),
                 new SqlParameter("@HrChk",HrChk),
                 new SqlParameter("@CorpID",corpId) ,
                new SqlParameter("@iDateMod", DateTime.Now)            
            };

                // Only HrChk and the modification time change. The company condition keeps another
                // company's HrID from matching.
                string strSql = "update [HrStaff] set HrChk=@HrChk,iDateMod=@iDateMod where HrID=@HrID and CorpID=@CorpID";

                // Zero affected rows means no HrID matched in this company, and the result is an
                // error response with no sync refresh.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, sqlParams) >= 1)
                {
                    sqlParams = new SqlParameter[]{
                 new SqlParameter("@CorpID",corpId)
            };

                    strSql = "update [synModule] set ServerTime=Getdate() where TableName='HrStaff' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, sqlParams);
                    UpdateSyncState.updateSyncState(corpId, true);
                    editResponse.message = "";
                    editResponse.statusCode = "ok";
                }
                else
                {
                    editResponse.message = "状态更新失败";
                    editResponse.statusCode = "error";
                }
            }
            catch (Exception ex)
            {
                editResponse.message = ex.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;
        }
        /// <summary>
        /// 图片
        /// </summary>
        public ViewResponse Picture(string requestXml)
        {
            var viewResponse = new ViewResponse();
            // The XML root is renamed to "ViewRequest" before deserializing, so a request sent
            // under another root name still maps onto ViewRequest.
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            var viewRequest = Serializer<ViewRequest>.DeserializeFromXml(requestXml);

            var corpId = viewRequest.corpId;
            var whereDic = ParshHelper.JObjectToDictionaty(viewRequest.strWhere);
            return Picture(whereDic, corpId);
        }

        /// <summary>
        /// Reads a stored staff photo and returns its bytes as a base64 string in data. whereDic
        /// must contain "PicName", or the lookup throws and is reported as an error.
        /// </summary>
        protected ViewResponse Picture(Dictionary<string, object> whereDic, int corpId)
        {
            var viewResponse = new ViewResponse();
            try
            {

                var PicName = Convert.ToString(whereDic["PicName"]);
                string dd = System.Environment.CurrentDirectory;
                // Path.GetFileName strips any folders from PicName, so lookups stay inside this
                // company's hrstaff folder. For "../x/p.jpg" the file read is "p.jpg".
                string path = Path.Combine(dd, Convert.ToString(corpId), "hrstaff", Path.GetFileName(PicName));
                Console.WriteLine("path:" + path);
                if (File.Exists(path))
                {
                    FileStream file_stream = File.OpenRead(path);

                    // The whole file is read into one buffer sized to the stream length, then
                    // encoded. A file of n bytes yields about 4n/3 base64 characters.
                    int sixes_size = (int)file_stream.Length;
                    byte[] fileBuffer_sixes = new byte[sixes_size];
                    file_stream.Read(fileBuffer_sixes, 0, sixes_size);
                    string base64Str = Convert.ToBase64String(fileBuffer_sixes);
                    file_stream.Close();
                    viewResponse.data = base64Str;
                    viewResponse.message = "";
                    viewResponse.statusCode = "ok";
                }
                else
                {
                    // A missing file gives statusCode "error" with message and data left unset,
                    // unlike the catch branch, which fills both.
                    viewResponse.statusCode = "error";
                    return viewResponse;
                }

            }
            catch (Exception ex)
            {
                viewResponse.message = "更新异常 :  " + ex.ToString();
                viewResponse.data = "";
                viewResponse.statusCode = "error";
            }

            return viewResponse;
        }
        /// <summary>
        /// 数量统计
        /// </summary>
        public ViewResponse NumberMap(string requestXml)
        {
            var viewResponse = new ViewResponse();
            // Both the raw request XML and, below, the counts are scoped to the corpId inside the
            // request.
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            FileHelper.WriteFile("XML=" + requestXml);
            var viewRequest = Serializer<ViewRequest>.DeserializeFromXml(requestXml);

            var corpId = viewRequest.corpId;
            var whereDic = ParshHelper.JObjectToDictionaty(viewRequest.strWhere);
            return NumberMap(whereDic, corpId);
        }

        /// <summary>
        /// Returns a JSON object of row counts for this company across the staff table and nine
        /// related HR tables, one key per count.
        /// </summary>
        private ViewResponse NumberMap(Dictionary<string, object> whereDic, int corpId)
        {
            var viewResponse = new ViewResponse();
            try
            {



                 var Params = new SqlParameter[] { new SqlParameter("@CorpID", corpId)};

                // Only HrStaff excludes soft-deleted rows. The other tables are counted by CorpID
                // alone.
                string strSql = "select count(0)  from [HrStaff] where CorpID=@CorpID and  Deleted=0   ";
                var HrStaffCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, Params);
                strSql = "select count(0)  from [HrStaffLab] where CorpID=@CorpID  ";
                var HrLabCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, Params);
                strSql = "select count(0)  from [HrStaffLinker] where CorpID=@CorpID  ";
                var HrLinkerCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, Params);
                strSql = "select count(0)  from [HrStaffSos] where CorpID=@CorpID  ";
                var HrSosCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, Params);
                strSql = "select count(0)  from [HrStaffPost] where CorpID=@CorpID  ";
                var HrPostCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, Params);
                strSql = "select count(0)  from [HrWage] where CorpID=@CorpID  ";
                var HrWageCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, Params);
                strSql = "select count(0)  from [HrAtt] where CorpID=@CorpID  ";
                var HrAttCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, Params);
                // HrExtra is counted twice, split by ExtraType: 1 feeds HrExtraInCount and 2 feeds
                // HrExtraOutCount. Rows of any other type are not counted.
                strSql = "select count(0)  from [HrExtra] where CorpID=@CorpID and ExtraType=1 ";
                var HrExtraInCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, Params);
                strSql = "select count(0)  from [HrExtra] where CorpID=@CorpID  and ExtraType=2 ";
                var HrExtraOutCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, Params);
                strSql = "select count(0)  from [HrReward] where CorpID=@CorpID  ";
                var HrRewardCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, Params);
              

                // The key names form the JSON contract for the caller; renaming one breaks any
                // reader that expects it.
                var data = new Dictionary<string, object>();
                data.Add("HrStaffCount", HrStaffCount);
                data.Add("HrLabCount", HrLabCount);
                data.Add("HrLinkerCount", HrLinkerCount);
                data.Add("HrSosCount", HrSosCount);
                data.Add("HrPostCount", HrPostCount);
                data.Add("HrWageCount", HrWageCount);
                data.Add("HrAttCount", HrAttCount);
                data.Add("HrExtraInCount", HrExtraInCount);
                data.Add("HrExtraOutCount", HrExtraOutCount);
                data.Add("HrRewardCount", HrRewardCount);

                // The counts come out as a flat object, for example {"HrStaffCount":12,...}. All
                // ten keys are always present, and a table with no rows for this company gives 0.
                viewResponse.data = JsonConvert.SerializeObject(data);
                viewResponse.message = "";
                viewResponse.statusCode = "ok";
            }
            catch (Exception ex)
            {
                viewResponse.message = ex.ToString();
                viewResponse.data = "";
                viewResponse.statusCode = "error";
            }

            return viewResponse;
        }
    }
}
