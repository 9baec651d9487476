/*
 * Chooses the Post variant from the client type string. "Phone" returns a new PhonePost. "PC",
 * null and every other value, including a lower-case "phone", return a new PcPost. Each call
 * creates a new object.
 */
using System.Data.SqlClient;
using System.Web;
using System.Security.Cryptography;
using System.Data.SqlClient;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using prileVex.Helper;

namespace prileVex.Hr
{
    class PostFactory
    {
        /// <summary>
        /// 根据客户端生成 针对职位的业务对象
        /// </summary>
        /// <param name="pdClient"></param>
        /// <returns></returns>
        public static Post CreateInstance(string pdClient)
        {
            Post post = null;

            if (pdClient == "PC")
            {
                post = new PcPost();
            }
            else if (pdClient == "Phone")
            {
                post = new PhonePost();
            }
            else
            {
                post = new PcPost();
            }
            return post;

        }
    }
}
