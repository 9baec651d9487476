/*
 * Holds status and client-type values. StatusCode, xcode and RouteHelper.ApiStatusCode all spell
 * the same ok/error pair that responses carry as their string statusCode.
 */
namespace prileVex.Helper
{
    /// <summary>
    /// 返回状态
    /// </summary>
    public enum StatusCode
    {
        ok,
        error
    }

    public enum xcode
    {
        ok,
        error
    }

    /// <summary>
    /// 客户端类型
    /// </summary>
    public enum PdClientEnum
    {
        /// <summary>
        /// The numbers are set explicitly, so PC is 1 and Phone is 2 rather than starting at 0.
        /// </summary>
        PC = 1,
        Phone = 2
    }

    public static class RouteHelper
    {
        public static class ApiStatusCode
        {
            public const string ok = "ok";
            public const string error = "error";
        }
    }

    public static class StatusCodeExtensions
    {
        public static string GetStringValue(this StatusCode statusCode)
        {
            // Returns the member name, so StatusCode.ok gives "ok", the same text as
            // ApiStatusCode.ok.
            return statusCode.ToString();
        }
    }
}
