/*
 * Picks a UnitAddr implementation by client string: "Phone" gives PhoneUnitAddr, while "PC" and
 * any other value, null included, give PcUnitAddr.
 */
using System.Data.SqlClient;
using System.Web;

using prileVex.Helper;
using System.Xml.Serialization;

namespace prileVex.Sa
{
    class UnitAddrFactory
    {
        public static UnitAddr  CreateInstance( string pdClient)
        {
            UnitAddr res=null;

            if (pdClient == "PC")
            {
                res =new PcUnitAddr();
            }
            else if (pdClient == "Phone")
            {
                res = new PhoneUnitAddr();
            }
            else
            {
                res = new PcUnitAddr();
            }
            return res;
        }

    }
}
