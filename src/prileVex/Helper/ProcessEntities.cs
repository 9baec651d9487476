using System;
using System.Data.SqlClient;


namespace prileVex.Helper
{
    /// <summary>
    /// Fields common to every request; subclasses add operation fields. The field names are the
    /// serialized names, so renaming one changes the message format.
    /// </summary>
    [Serializable]
    public class Request
    {
        public int pstId = 0;
        public int corpId = 0;
        public string loginCode = "";//续
        public string pdClient = "";
        public string pdName = "";
        public string pdCode = "";

        /// <summary>
        /// Carries a JSON record; EditChk in Plan reads it as the edited row.
        /// </summary>
        public string data = "";
    }
    public class ActiveRequest
    {
        public int pstId = 0;
        public int corpId = 0;
        public string loginCode = "";//续
        public string pdClient = "";
        public string pdName = "";
        public string cmsKey = "";
    }
    [Serializable]
    public class Response
    {
        /// <summary>
        /// Starts as "timeout", so a response returned unfilled reports timeout. Most subclasses
        /// start as "error" instead, and only a path that sets "ok" marks success.
        /// </summary>
        public string statusCode = "timeout";
        public string message = "";
        public string data = "";
    }
    [Serializable]
    public class SynTableRequest : Request
    {
        /// <summary>
        /// Together with serverTime and primaryKey in SynTableResponse, these fields form the wire
        /// names clients see for table sync.
        /// </summary>
        public string tableName = "";
        public string clientTime = "";

    }
    public class SynTableResponse : Response
    {
        /// <summary>
        /// 数据库表名称
        /// </summary>
        public string tableName = "";
        /// <summary>
        /// 服务器同步时间
        /// </summary>
        public string serverTime="";
        /// <summary>
        /// 数据表主键
        /// </summary>
        public string primaryKey = "";
    }
    public class SynRequest : Request
    {
        public string synType = "";
        public string userName = "";
        public string passWord = "";
        public string tableName = "";
        public string primary = "";
        /// <summary>
        /// 【预留字段】
        /// </summary>
        public string synTime = "";
        /// <summary>
        /// 客户端需要同步的数据的已有（以”，“符拼接）
        /// 【预留字段】
        /// </summary>
        public string existingIDs = "";

        /// <summary>
        /// 【预留字段】
        /// </summary>
        public string text = "";
    }

    [Serializable]
    public class SynResponse : Response
    {
        public string tableName = "";
        /// <summary>
        /// 【预留字段】
        /// </summary>
        public string synTime = "";
        public string primary = "";

        /// <summary>
        /// Starts as "error" so any path that returns before setting "ok" reports failure.
        /// </summary>
        public SynResponse()
        {
            statusCode = "error";
        }
    }
    [Serializable]
    public class PageRequest : Request
    {
        /// <summary>
        /// Plan treats pageIndex as 1-based and clamps 0 or less to the first page. pageSize is the
        /// number of rows per page.
        /// </summary>
        public int pageIndex = 0;
        public int pageSize = 0;
        /// <summary>
        /// strWhere and strOrder hold JSON objects that Plan turns into dictionaries with
        /// ParshHelper.JObjectToDictionaty.
        /// </summary>
        public string strWhere = "";
        public string strOrder = "";
        /// <summary>
        /// 【预留字段】
        /// </summary>
        public string reserveField = "";
    }
    public class PageResponse : Response
    {
        public int rowCount = 0;
        public int columnCount = 0;

        public PageResponse()
        {
            statusCode = "error";
        }
    }
    public class ListRequest : Request
    {
        public int rowStart = 0;
        public int rowEnd = 0;
        public string strWhere = "";
        public string strOrder = "";
        /// <summary>
        /// 【预留字段】
        /// </summary>
        public string reserveField = "";

    }
    public class ListResponse : Response
    {
        public int rowCount = 0;
        public int columnCount = 0;

        public ListResponse()
        {
            statusCode = "error";
        }
    }
    [Serializable]
    public class QueryRequest : Request
    {
        public string strWhere = "";
        public string strOrder = "";
    }
    public class QueryResponse : Response
    {
        public int rowCount = 0;
        public int columnCount = 0;

        public QueryResponse()
        {
            statusCode = "error";
        }
    }
    public class StructRequest : Request
    {
        public string tableName = "";
    }
    public class StructResponse : Response
    {
        public StructResponse()
        {
            statusCode = "error";
        }
    }

    public class EditRequest : Request
    {
        /// <summary>
        /// Stays Update when the request leaves et unset.
        /// </summary>
        public EditType et = EditType.Update;
        /// <summary>
        /// 【预留字段】
        /// </summary>
        public string reserveField = "";

    }
    public class EditResponse : Response
    {
        public EditResponse()
        {
            statusCode = "error";
        }
    }
}
