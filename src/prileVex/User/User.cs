/*
 * Reads every UserID of one company and returns them as a single pipe-separated string in a
 * DefaultResponse. Names deserializes the request XML and passes its company ID to GetNames.
 * GetNames queries the User table through the base class's GetDataReader and logs its progress
 * with FileHelper. Failures inside GetNames are caught and turned into an error response instead
 * of propagating.
 */
using System;
using System.Data.SqlClient;
using prileVex.Helper;
using Newtonsoft.Json;

namespace prileVex.User
{
    class User : DPM//User
    {
        /// <summary>
        /// 读取公司的用户（请求入口）
        /// </summary>
        public DefaultResponse Names(string requestXml)
        {
            Request request = Serializer<Request>.DeserializeFromXml(XMLHelper.ReplaceRootName(requestXml, "Request"));
            return GetNames(request.pdClient, request.corpId);
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        /// <returns></returns>
        /// 
        public static DefaultResponse GetNames(string pdClient, int CorpId)
        {
            DefaultResponse m_DefaultResponse = new DefaultResponse ();
            try
            {
                FileHelper.WriteFile ("读取开始");
                Int32 corpOrUser = 0;
                SqlParameter[] sqlParameters = new SqlParameter[2];
                sqlParameters [0] = new  SqlParameter("@ParentID", corpOrUser );
                sqlParameters[1] = new SqlParameter("@CorpID", CorpId );

                using (SqlDataReader sqlDataReader = GetDataReader("select  UserID from [User] where   CorpID=@CorpID  ", sqlParameters))
                {
                    while (sqlDataReader.Read())
                    {
                        // Each ID is followed by a pipe, so IDs 3 and 7 give "3|7|"; with no rows,
                        // data keeps its initial value.
                        m_DefaultResponse.data = m_DefaultResponse.data  + sqlDataReader["UserID"].ToString ()  + "|";
                    }
                }

                m_DefaultResponse.message = "读取正常 ";
                FileHelper.WriteFile("读取正常");

                m_DefaultResponse.statusCode = "ok";
            }
            catch (Exception x)
            {
                m_DefaultResponse .message = "更新异常 :  " + x.ToString();
                m_DefaultResponse.data = "";

                m_DefaultResponse .statusCode = "error";
                FileHelper.WriteFile(x.ToString());


            }
            // This log line runs on both the success path and the error path.
            FileHelper.WriteFile("真正被调用了！");
            return (m_DefaultResponse );
        }

    }
}
