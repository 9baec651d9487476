/*
 * Chooses the Linker variant from the client type string. "Phone" returns a new PhoneLinker. "PC",
 * null or any other value, including a lower-case "phone", returns a new PcLinker. Each call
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
    class LinkerFactory
    {
        /// <summary>
        /// 根据客户端生成 针对联系人的业务对象
        /// </summary>
        /// <param name="pdClient"></param>
        /// <returns></returns>
        public static Linker CreateInstance(string pdClient)
        {
            Linker linker = null;

            if (pdClient == "PC")
            {
                linker = new PcLinker();
            }
            else if (pdClient == "Phone")
            {
                linker = new PhoneLinker();
            }

            else
            {
                linker = new PcLinker();
            }
            return linker;

        }
    }
}
