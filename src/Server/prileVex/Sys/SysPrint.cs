/*
 * Handles print templates and a related setting for the SysPrint service. Paged and single-row
 * queries read the SysPrint table filtered by the caller's CorpID. Edit writes a value into
 * sysParameter and marks the corporation for sync. The template methods read and write HTML files
 * on disk: a template is looked up first under <current directory>/<corpId>/printModel, then in
 * the shared <current directory>/printModel folder, and is embedded into the print_editor.html
 * shell before being returned. SetPrintModel writes into the per-corporation folder, so a saved
 * template is found ahead of a shared one with the same name.
 */
using prileVex;
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.IO;

namespace prileVex.Sys
{
    /// <summary>
    /// "Phone" maps to PhoneSysPrint, while "PC", null or any other string maps to PcSysPrint.
    /// </summary>
    class SysPrintFactory
    {
        public static SysPrint CreateInstance(string pdClient)
        {
            SysPrint factory = null;
            switch (pdClient)
            {
                case "PC":
                    factory = new PcSysPrint();
                    break;
                case "Phone":
                    factory = new PhoneSysPrint();
                    break;
                default:
                    factory = new PcSysPrint();
                    break;
            }
            return factory;
        }
    }
    abstract class SysPrint : BaseService
    {
        /// <summary>
        /// 和DB访问，返回需要查询的数据列表
        /// </summary>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页数量</param >
        /// <param name="corpId">CorpId</param >
        /// <param name="whereDic">查询条件</param >
        /// <param name="orderDic">排序条件</param >
        /// <returns>查询结果</returns>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            // Counts matching rows, then selects one page through ROW_NUMBER. Here the page bounds
            // are computed only after the count shows there is something to return.
            PageResponse pageResponse = new PageResponse();
            // Adds the tenant filter to the caller's dictionary object, so both queries below are
            // limited to this corporation.
            whereDic["CorpID="] = corpId;
            string strWhere = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string strOrder = ParshHelper.CreateOrderText(orderDic);
            if (strOrder == string.Empty)
            {
                // The default order is oldest first by creation time, which also fixes how rows
                // fall onto pages.
                strOrder = "Order by iDateAdd Asc";
            }

            string strSqlCount = string.Format(@"select count(0)  from [SysPrint] {0}", strWhere);
            int totalCount = 0;
            // The count SQL text, not its parameter values, is logged through FileHelper before it
            // runs.
            FileHelper.WriteFile("SQL:" + strSqlCount);
            totalCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSqlCount, whereParas);
            if (totalCount <= 0)
            {
                pageResponse.rowCount = 0;
                pageResponse.columnCount = 0;
                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                return pageResponse;
            }

            // Page 2 with size 10 gives rows 11 to 20. A pageIndex of 0 or below falls back to
            // starting at row 1.
            int beginIndex = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
            {
                beginIndex = 1;
            }

            int endIndex = beginIndex + pageSize - 1;
            //查询条件中添加上了分页参数
            SqlParameter[] para = new SqlParameter[2];
            para[0] = new SqlParameter("@RowStart", beginIndex);
            para[1] = new SqlParameter("@RowEnd", endIndex);
            // The select list includes a constant 0 column, so columnCount for a page is 6. The
            // inner query numbers the filtered rows, and the outer filter keeps the inclusive
            // @RowStart..@RowEnd range.
            strSqlCount = string.Format(@" select PrintName,0,PrintCode,PrintHeader,PrintFooter,PrintID
                                            from (select row_number() over ({0}) as row_num,* from [SysPrint] {1}  ) t where row_num  between @RowStart and  @RowEnd", strOrder, strWhere);
            try
            {
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, strSqlCount, para.Concat(whereParas).ToArray());
                pageResponse.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                pageResponse.rowCount = totalCount;
                pageResponse.columnCount = dt.Columns.Count;
            }
            catch (SqlException ex)
            {
                // A SQL failure is rethrown as a plain Exception carrying only its message.
                // Failures in the count query above are not caught here at all.
                throw new Exception(ex.Message);
            }
            return pageResponse;
        }

        /// <summary>
        /// 和DB访问，返回需要查询的数据
        /// </summary>
        /// <param name="corpId">CorpId</param >
        /// <param name="whereDic">查询的条件</param >
        /// <returns>成功：返回单笔的数据</returns>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            // Returns at most one SysPrint row for the filter and corporation; without an ORDER
            // BY, the choice among several matches is not fixed. Errors come back as an error
            // status rather than an exception.
            ViewResponse viewResponse = new ViewResponse();
            try
            {
                whereDic["CorpID="] = corpId;
                string strWhere = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string sql = string.Format(@"select top(1) * from [SysPrint] {0} ", strWhere);
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, whereParas);
                viewResponse.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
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
        /// 返回需要更新的数据
        /// </summary>
        /// <param name="corpId">CorpId</param >
        /// <param name="recordJson">新数据</param >
        /// <returns>更新数据</returns>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            // Writes to sysParameter, not SysPrint: it sets ParameterValue on the row with the
            // given ParameterID in the caller's corporation and stamps iDateMod.
            EditResponse editResponse = new EditResponse();
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {  
                // Both values are converted to int, so a non-numeric or missing value throws and
                // is returned as an error response.
                int ParameterID = Convert.ToInt32(whereDic["ParameterID"]);
                int ParameterValue =Convert.ToInt32(whereDic["ParameterValue"]);
                DateTime dateTime = DateTime.Now;
                SqlParameter[] para = new SqlParameter[]
                 {
                     new SqlParameter("@ParameterID", ParameterID),
                     new SqlParameter("@ParameterValue", ParameterValue),
                     new SqlParameter("@iDateMod", dateTime),
                     new SqlParameter("@CorpID", corpId)
                 };
                string strSql = @"update [sysParameter] set ParameterValue=@ParameterValue,iDateMod=@iDateMod where ParameterID=@ParameterID and CorpID=@CorpID";
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, para) >= 1)
                {
                    // The sync flag for the corporation is set only when at least one row actually
                    // changed.
                    UpdateSyncState.updateSyncState(corpId, true);
                    editResponse.statusCode = "ok";
                }
                else
                {
                    editResponse.message = "数据更新出错";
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
        /// 从模板存储区域读取打印模板model
        /// </summary>
        /// <param name="requestXml">模板名称</param>
        /// <returns>模板</returns>
        public ViewResponse GetPrintModel(string requestXml)
        {
            ViewResponse viewResponse = new ViewResponse();
            // The XML goes through ReplaceRootName with "ViewRequest" before being deserialized as
            // a ViewRequest, and it is logged in between. The request's strWhere is JSON that
            // becomes the dictionary the overload below works from.
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            FileHelper.WriteFile("XML=" + requestXml);
            ViewRequest request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);
            int corpId = request.corpId;
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(request.strWhere);
            return GetPrintModel(whereDic, corpId);
        }
        protected ViewResponse GetPrintModel(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse viewResponse = new ViewResponse();
            try
            {
                // Path.GetFileName drops any directory part of the requested name, so
                // "../x/order.html" becomes "order.html" and only the plain file name is used in
                // the paths below.
                string ModelName = Path.GetFileName(Convert.ToString(whereDic["ModelName"]));
                //读取编辑器模板
                string MainPath = System.Environment.CurrentDirectory;
                // The editor shell is required: if print_editor.html is absent, the call fails
                // even when the template itself exists.
                string ModelPath = MainPath + "/printModel/print_editor.html";
                string modeltwo;
                if (File.Exists(ModelPath))
                {
                    // Reads the whole file in one Read call and decodes it as UTF-8, with the
                    // stream length cast to int.
                    FileStream fs = File.OpenRead(ModelPath); //OpenRead
                    int filelength = 0;
                    filelength = (int)fs.Length; //获得文件长度 
                    Byte[] bytes = new Byte[filelength];
                    fs.Read(bytes, 0, filelength);
                    modeltwo = System.Text.Encoding.UTF8.GetString(bytes);
                    fs.Close();
                }
                else
                {
                    viewResponse.data = "";
                    viewResponse.message = "模板读取错误！";
                    viewResponse.statusCode = "error";
                    return viewResponse;
                }
                //读取模板内容
                string corpModelPath = MainPath + "/" + Convert.ToString(corpId) + "/printModel/" + ModelName;
                                // For corpId 12 and ModelName "order.html", the
                                // corporation-specific path is <current
                                // directory>/12/printModel/order.html; it is logged before the
                                // existence check.
                                FileHelper.WriteFile("path:" + corpModelPath);
                if (File.Exists(corpModelPath))
                {
                    FileStream fs = File.OpenRead(corpModelPath); //OpenRead
                    int filelength = 0;
                    filelength = (int)fs.Length; //获得文件长度 
                    Byte[] bytes = new Byte[filelength];
                    fs.Read(bytes, 0, filelength);
                    string modelone = System.Text.Encoding.UTF8.GetString(bytes);
                    fs.Close(); 
                    // The template replaces the literal marker "<div>=ReplaceText</div>" in the
                    // shell. If the shell lacks the marker, Replace returns the shell unchanged.
                    string Result =modeltwo.Replace("<div>=ReplaceText</div>", modelone);
                    viewResponse.data = Result;
                    viewResponse.message = "";
                    viewResponse.statusCode = "ok";
                }
                else
                {
                    // Falls back to the shared template folder when the corporation has no file of
                    // that name.
                    string corpModelPath2 = MainPath + "/printModel/" + ModelName;
                    if (File.Exists(corpModelPath2))
                    {
                        FileStream fs = File.OpenRead(corpModelPath2); //OpenRead
                        int filelength = 0;
                        filelength = (int)fs.Length; //获得文件长度 
                        Byte[] bytes = new Byte[filelength];
                        fs.Read(bytes, 0, filelength);
                        string modelone = System.Text.Encoding.UTF8.GetString(bytes);
                        fs.Close();
                        string Result = modeltwo.Replace("<div>=ReplaceText</div>", modelone);
                        viewResponse.data = Result;
                        viewResponse.message = "";
                        viewResponse.statusCode = "ok";
                    }
                    else
                    {
                        viewResponse.data = "";
                        viewResponse.message = "模板读取错误！";
                        viewResponse.statusCode = "error";
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing ModelName key or an I/O error ends up here, and the message puts a
                // fixed prefix before the exception text.
                viewResponse.message = "更新异常 :  " + ex.ToString();
                viewResponse.data = "";
                viewResponse.statusCode = "error";
            }
            return viewResponse;
        }
        /// <summary>
        /// 把提交的模板保存到指定指定的存储区间
        /// </summary>
        /// <param name="requestXml">模板信息（名称，存储区域）</param>
        /// <returns></returns>
        public EditResponse SetPrintModel(string requestXml)
        {
            EditResponse editResponse = new EditResponse();
            // Deserializes the XML straight into EditRequest, without the ReplaceRootName step
            // used in GetPrintModel. request.data is the JSON record that holds ModelName and
            // ModelData.
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = request.data;
            int corpId = request.corpId;
            return SetPrintModel(recordJson, corpId);
        }

        protected EditResponse SetPrintModel(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            { 
                // As in GetPrintModel, only the file-name part of ModelName is kept.
                string ModelName = Path.GetFileName(Convert.ToString(whereDic["ModelName"]));
                string ModelData = Convert.ToString(whereDic["ModelData"]); 
                // Convert.ToString turns a null ModelData into an empty string, so null and empty
                // both skip the write. In that case the response returns with no statusCode
                // assigned.
                if (ModelData != "")
                {
                    string MainPath = System.Environment.CurrentDirectory + "/" + Convert.ToString(corpId) + "/printModel"; 
                    DirectoryInfo directoryinfo = new DirectoryInfo(MainPath);
                    // Create does nothing if the folder already exists, so a corporation's first
                    // save also builds its folder.
                    directoryinfo.Create();
                    string ModelPath = MainPath + "/" + ModelName; 
                    // The file is deleted first and then opened in Append mode, so writing starts
                    // from empty and the net effect is a full overwrite.
                    if (File.Exists(ModelPath))
                    {
                        FileHelper.WriteFile("删除文件");
                        File.Delete(ModelPath);
                    } 
                    FileStream filestream = new FileStream(ModelPath, FileMode.Append);
                    StreamWriter streamwriter = new StreamWriter(filestream, System.Text.Encoding.UTF8);
                    // A CRLF is added after the content, so the stored file is ModelData followed
                    // by one line break.
                    streamwriter.Write(ModelData + "\r\n");
                    streamwriter.Flush();
                    streamwriter.Close();
                    filestream.Close();                   
                    editResponse.statusCode = "ok"; 
                }              
            }
            catch (Exception ex)
            {
                editResponse.message = ex.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;
        }
    }

    /// <summary>
    /// Both subclasses inherit SysPrint unchanged; since SysPrint is abstract, SysPrintFactory
    /// returns one of these.
    /// </summary>
    class PhoneSysPrint : SysPrint
    { 
    }
    class PcSysPrint : SysPrint
    { 
    }
}
