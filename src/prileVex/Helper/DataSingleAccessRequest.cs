namespace prileVex.Helper
{
    public class DataSingleAccessRequest
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int pstID = 0;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string sql = "";
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string loginCode = null;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string pdName;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string pdCode;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string tableName = "";
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string primary = "";
        /// <summary>
        /// -1 is the default corpId, unlike the 0 used for pstID.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int corpId = -1;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool carrydata;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string passWord = null;
    }

    public class TableStructRequest
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int pstId = 0;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string tableName = "";
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string loginCode = null;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string pdName = null;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string pdCode = null;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string passWord = null;
    }

    /// <summary>
    /// Fields start as empty strings, so an unfilled response has no nulls and reports offline.
    /// </summary>
    public class DataAccessResponse
    {
        public bool online = false;
        public string statusCode = "";
        public string data = "";

        public string message = "";
        public string tableName = "";
        public string reserveField1 = "";
        public string reserveField2 = "";
        public string reserveField3 = "";
    }

    /// <summary>
    /// A fresh instance already reports online with status "ok"; failures must overwrite these
    /// fields.
    /// </summary>
    public class ConnectionCheckResponse
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool online = true;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string statusCode = "ok";
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string message = "";
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string goUrl = "";
    }
}
