/*
 * Serves requests about a single company record. Each public method takes request XML,
 * deserializes it into an EditRequest or ViewRequest, and takes out corpId plus a JSON payload
 * turned into a dictionary. It then hands these to a protected or private overload of the same
 * name. The overloads read or update the [Corp] and [sysParameter] tables through DbHelper with
 * Global.ConnStr, or use files under a "<corpId>" folder in the working directory. Edit writes an
 * uploaded image to that folder as "<corpId>.png", and Picture reads a named file from the same
 * folder back as Base64. Results come back through statusCode ("ok" or "error") and message, and
 * exceptions caught in the overloads' try blocks are reported there instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using prileVex.Helper;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
namespace prileVex.Sys
{
    /// <summary>
    /// Holds all of the behaviour. The two concrete subclasses at the end add nothing, so both
    /// serve identical results.
    /// </summary>
    abstract class Corp
    {
        /// <summary>
        /// Unlike View, Picture and NumberMap, this passes the XML to the serializer without first
        /// calling XMLHelper.ReplaceRootName. The incoming root must already be acceptable to the
        /// EditRequest deserializer.
        /// </summary>
        public EditResponse Edit(string requestXml)
        {
            EditResponse response = new EditResponse();
            
            EditRequest request=Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recdJson = request.data;
            int corpId = request.corpId;
            // request.data is the JSON record text; the overload below parses it into a dictionary
            // itself.
            return Edit( recdJson, corpId);
        }
        public ViewResponse View(string requestXml)
        {
            ViewResponse response = new ViewResponse();
            requestXml=XMLHelper.ReplaceRootName(requestXml,"ViewRequest");
            ViewRequest request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);
           
            int corpId = request.corpId;
            // strWhere carries a JSON filter object. Its keys carry an operator suffix in the form
            // "CorpID=", which is the form CreateWhereText consumes in View.
            Dictionary<string, object> whereDic= ParshHelper.JObjectToDictionaty(request.strWhere);
            return View( whereDic, corpId);
        }
        /// <summary>
        /// Same request handling as View, but it logs the whole XML first and then looks up a file
        /// instead of a row.
        /// </summary>
        public ViewResponse Picture(string requestXml)
        {
            ViewResponse response = new ViewResponse();
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            FileHelper.WriteFile("XML=" + requestXml);
            ViewRequest request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);
            int corpId = request.corpId;
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(request.strWhere);
            return Picture(whereDic, corpId);
        }
        /// <summary>
        /// Only the "PicName" entry of the filter is read. If that key is missing, a
        /// KeyNotFoundException is raised, and the catch below turns it into an "error" response.
        /// </summary>
        protected ViewResponse Picture(Dictionary<string, object> whereDic, int corpId)
        {

 

            ViewResponse response = new ViewResponse();
            try
            {

                FileHelper.WriteFile("pic ...........");

                // Path.GetFileName drops any directory part of PicName, so "a/b/logo.png" becomes
                // "logo.png" and only that last segment is combined with the corp folder.
                string imagePath = Path.GetFileName(Convert.ToString(whereDic["PicName"]));
                string path = System.Environment.CurrentDirectory;
                // For corpId 12 and PicName "logo.png", the path is "<cwd>/12/logo.png". Edit
                // saves corp 12's image as "<cwd>/12/12.png", so PicName "12.png" returns that
                // image.
                path = path + "/" + Convert.ToString(corpId) + "/" + imagePath;
                FileHelper.WriteFile("path:" + path);
                // A missing file is not treated as an error: the response is "ok" with empty data,
                // so callers must check data for emptiness.
                if (System.IO.File.Exists(path))
                {
                    FileStream fs = System.IO.File.OpenRead(path);
                    int filelength = 0;
                    // The (int) cast limits the byte array to files whose length fits in an int.
                    filelength = (int)fs.Length; //获得文件长度 
                    Byte[] image = new Byte[filelength]; //建立一个字节数组 
                    fs.Read(image, 0, filelength); //按字节流读取 
                    // The client receives the raw file bytes as Base64 text in response.data; no
                    // image decoding happens here.
                    var dataString = Convert.ToBase64String(image);
                    FileHelper.WriteFile("dataString:" + image);
                    fs.Close();
                    response.data = dataString;
                    response.message = "";
                    response.statusCode = "ok";
                }
                else
                {
                    response.data = "";
                    response.message = "";
                    response.statusCode = "ok";
                }
            }
            catch (Exception ex)
            {
                // The message carries a fixed prefix followed by the full exception text, stack
                // trace included.
                response.message = "更新异常 :  " + ex.ToString();
                response.data = "";
                response.statusCode = "error";
            }

            return response;
        }
        /// <summary>
        /// Returns at most one [Corp] row matching the client's filter, restricted to the caller's
        /// corp.
        /// </summary>
        protected ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {
                // Overwrites any "CorpID=" value the client sent, so the corp filter always comes
                // from request.corpId.
                whereDic["CorpID="] = corpId;
                string strWhere = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                // top(1) caps the result at one row. No match gives an empty table, which still
                // serializes and is returned as "ok".
                string cmdText = string.Format("select top(1) * from [Corp] {0} ", strWhere);
                FileHelper.WriteFile("cmdText=" + cmdText);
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
        /// JSON parsing happens before the try block, so an exception from JObjectToDictionaty
        /// reaches the caller instead of becoming an "error" response.
        /// </summary>
        protected EditResponse Edit(string recordJson, int corpId)
        {

            EditResponse response = new EditResponse();
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                // All four keys must be present in the record; a missing one throws inside the try
                // and yields "error".
                string imageData = Convert.ToString(whereDic["ImageData"]);
                string CorpTel = Convert.ToString(whereDic["CorpTel"]);
                string CorpFax = Convert.ToString(whereDic["CorpFax"]);
                string CorpAddress = Convert.ToString(whereDic["CorpAddress"]);
                bool isLenght = false;
                // Each of address, telephone and fax may hold at most 50 characters. A
                // 51-character address returns "error" before any image is written or the database
                // is touched.
                if (CorpAddress.Length > 50 || CorpTel.Length > 50 || CorpFax.Length > 50)
                {
                    isLenght = true;
                }

                if (isLenght == true)
                {
                    response.message = "字符超过限制！";
                    response.statusCode = "error";
                    return response;
                }
                SqlParameter[] parameter ={
                      new SqlParameter("@CorpID",corpId),
                           new SqlParameter("@CorpTel",CorpTel),
                      new SqlParameter("@CorpFax",CorpFax),
                      new SqlParameter("@CorpAddress",CorpAddress)
                      };


                // An empty ImageData skips image handling and updates only the text fields.
                if (imageData  != "")
                {
                    // Text that is not valid Base64 raises a FormatException, and image data that
                    // cannot be read raises from Image.FromStream. Both are caught below as
                    // "error".
                    byte[] bb = Convert.FromBase64String(imageData);
                    MemoryStream ms = new MemoryStream(bb, 0, bb.Length);
                    ms.Write(bb, 0, bb.Length);
                    Image img = System.Drawing.Image.FromStream(ms);
                    string path = System.Environment.CurrentDirectory;
                    path = path + "/" + Convert.ToString(corpId);
                    DirectoryInfo   td=new DirectoryInfo(path);
			        // DirectoryInfo.Create does nothing if the folder already exists, so repeated
			        // edits reuse "<cwd>/<corpId>".
			        td.Create();  
                    // For corpId 7 the file is "<cwd>/7/7.png", and each image upload for the same
                    // corp overwrites it.
                    path = path + "/" + Convert.ToString(corpId) + ".png";
                    FileHelper.WriteFile("path:" + path);
                    img.Save(path);
                }
                // This log line is written whether or not an image was supplied.
                FileHelper.WriteFile( "图片保存正确！");

                // The statement only updates and never inserts. A corp with no existing [Corp] row
                // gets zero affected rows and an "error" response, even if its image was already
                // saved.
                string cmdText = "update [Corp] set CorpTel=@CorpTel,CorpFax=@CorpFax,CorpAddress=@CorpAddress where CorpID=@CorpID";
                int i = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, parameter);
                if (i >= 1)
                {
                    response.message = "编辑正确！";
                    response.statusCode = "ok";
                }
                else
                {
                    response.message = "编辑出错！";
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
        /// Same request handling as Picture: root rename, XML logging, then dispatch to the private
        /// overload.
        /// </summary>
        public ViewResponse NumberMap(string requestXml)
        {
            ViewResponse response = new ViewResponse();
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            FileHelper.WriteFile("XML=" + requestXml);
            ViewRequest request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);

            int corpId = request.corpId;
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(request.strWhere);
            return NumberMap(whereDic, corpId);
        }
        /// <summary>
        /// Builds a small summary object for the corp; the filter dictionary it receives is not
        /// consulted.
        /// </summary>
        private ViewResponse NumberMap(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {
                SqlParameter[] parameter ={
                  new SqlParameter("@CorpID",corpId)
                  };
                string cmdText = "select count(0)  from [sysParameter] where CorpID=@CorpID   ";
                // Counts the [sysParameter] rows that belong to this corp.
                int ParameterCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, parameter);
                // PrintCount is fixed at 0 and not read from the database.
                int PrintCount = 0;
                Dictionary<string, object> dicData = new Dictionary<string, object>();
                dicData.Add("ParameterCount", ParameterCount);
                dicData.Add("PrintCount", PrintCount);


                // The result is, for example, {"ParameterCount":3,"PrintCount":0} when the corp
                // has three parameter rows.
                response.data = JsonConvert.SerializeObject(dicData);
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
       

    }
    /// <summary>
    /// Concrete subclasses so Corp can be instantiated; neither overrides anything.
    /// </summary>
    class PhoneCorp : Corp
    {

    }

    class PcCorp : Corp
    {

    }
}
