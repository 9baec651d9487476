/*
 * Chooses the Lab variant for a request from the client type string. "Phone" returns a new
 * PhoneLab. "PC", null or any other value, including a lower-case "phone", returns a new PcLab.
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
    class LabFactory
    {
        /// <summary>
        /// 根据客户端生成 针对工作合同的业务对象
        /// </summary>
        /// <param name="pdClient"></param>
        /// <returns></returns>
        public static Lab CreateInstance(string pdClient)
        {
            Lab lab = null;

            if (pdClient == "PC")
            {
                lab = new PcLab();
            }
            else if (pdClient == "Phone")
            {
                lab = new PhoneLab();
            }

            else
            {
                lab = new PcLab();
            }
            return lab;

        }
    }
}
