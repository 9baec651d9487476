/*
 * Chooses the SysDepot implementation for a client: "Phone" gives PhoneSysDepot, while "PC", any
 * other string and null give PcSysDepot.
 */
using System.Data.SqlClient;
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace prileVex.Sys
{
    class SysDepotFactory
    {
        public static SysDepot CreateInstance(string pdClient)
        {
            SysDepot stu = null;
            switch (pdClient)
            {
                case "PC":
                    stu = new PcSysDepot();
                    break;
                case "Phone":
                    stu = new PhoneSysDepot();
                    break;
                // The default branch makes sure an unrecognised client still gets a non-null
                // result.
                default:
                    stu = new PcSysDepot();
                    break;
            }

            return stu;
        }
    }
}
