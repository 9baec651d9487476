/*
 * Chooses an instance from a client name: "PC" gives PcHr, "Phone" gives PhoneHr, and any other
 * value, including null or different casing, gives PcHr. Each call returns a new instance.
 */
using System;
using System.Web;

namespace prileVex.Hr
{
    /// <summary>
    /// Hr工厂类
    /// </summary>
    class HrFactory
    {
        /// <summary>
        ///  实例生成函数，通过客户端和公共函数
        /// </summary>
        /// <param name="pdClient"></param>
        /// <returns></returns>
        public static Hr CreateInstance(String pdClient)
        {
            Hr hr = null;
            switch (pdClient)
            {
                case "PC":
                    hr = new PcHr();
                    break;
                case "Phone":
                    hr = new PhoneHr();
                    break;
                default:
                    hr = new PcHr();
                    break;
            }
            return hr;
        }
    }
}
