/*
 * Picks the SysExtraTag variant for a client type: "Phone" gets PhoneSysExtraTag, while "PC" and
 * any other value, null included, get PcSysExtraTag.
 */
using prileVex.Helper;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Web;

namespace prileVex.Sys
{
    class SysExtraTagFactory
    {
        public static SysExtraTag CreateInstance(string pdClient)
        {
            SysExtraTag factory = null;
            switch (pdClient)
            {
                case "PC":
                    factory = new PcSysExtraTag();
                    break;
                case "Phone":
                    factory = new PhoneSysExtraTag();
                    break;
                default:
                    factory = new PcSysExtraTag();
                    break;
            }
            return factory;
        }
    }
}
