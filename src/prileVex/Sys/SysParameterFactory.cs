/*
 * Picks a SysParameter implementation from a client name: "Phone" gives PhoneSysParameter, while
 * "PC" and every other value give PcSysParameter.
 */
namespace prileVex.Sys
{
    /// <summary>
    /// SysParameter产生类
    /// </summary>
    class SysParameterFactory
    {
        /// <summary> 
        /// 根据pdClient产生不同的实例
        /// </summary>
        /// <param name="pdClient">操作客户端</param>
        /// <returns>SysParameter</returns> 
        public static  SysParameter CreateInstance(string pdClient)
        {
            SysParameter service = null;

            switch (pdClient)
            {
                case "PC":
                    service = new PcSysParameter();
                    break;
                // Matching is exact and case-sensitive, so "phone" falls to the default.
                case "Phone":
                    service = new PhoneSysParameter();
                    break;
                // Null and unknown names also land here, so the result is never null.
                default:
                    service = new PcSysParameter();
                    break;
            }

            return service;
        }
    }
}
