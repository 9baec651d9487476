/*
 * Request and response types for view calls. Both responses start out as "error", so a handler
 * that never sets statusCode reports failure.
 */
namespace prileVex.Helper
{
    public class ViewRequest : Request
    {
        /// <summary>
        /// Starts as an empty string rather than null when the request leaves it out.
        /// </summary>
        public string strWhere = "";
    }
    public class ViewResponse : Response
    {
        public ViewResponse()
        {
            statusCode = "error";
        }
    }
    public class DefaultResponse : Response
    {
        public DefaultResponse()
        {
            statusCode = "error";
        }
    }
}
