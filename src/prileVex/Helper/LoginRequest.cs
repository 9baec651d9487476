namespace prileVex.Helper
{
    using System;

    /// <summary>
    /// 登录请求 内容格式
    /// </summary>
    [Serializable]
    public class LoginRequest
    {
        public int pstId = 0;
        public string loginCode = null;

        /// <summary>
        /// Defaults to -1 here, while LoginResponse.corpId defaults to 0.
        /// </summary>
        public int corpId = -1;
        public string hrName = null;

        public string userName = null;
        public string passWord = null;

        public string pdName = null;
        public string pdCode = null;

        public string loginIP;
    }

    /// <summary>
    /// pdName and pdCode are the only members marked as data members here.
    /// </summary>
    [Serializable]
    public class PstLoginRequest
    {
        public int pstId = 0;
        public string loginCode = null;
        public string userName = null;
        public string passWord = null;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string pdName = null;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string pdCode = null;
    }

    /// <summary>
    /// This class has no Serializable attribute, unlike the two login request classes above it.
    /// </summary>
    public class ValidateRequest
    {
        public int pstId = 0;
        public string loginCode = null;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string pdName = null;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string pdCode = null;

        public string loginIP;
    }

    /// <summary>
    /// 登录请求 返回内容格式
    /// </summary>
    [Serializable]
    public class LoginResponse
    {
        /// <summary>
        /// hrId starts at -1 and online at false until a login fills them in.
        /// </summary>
        public string statusCode = "";
        public string loginCode = "";
        public string message = "";
        public int hrId = -1;

        public bool online = false;
        public int  corpId = 0;
    }
}
