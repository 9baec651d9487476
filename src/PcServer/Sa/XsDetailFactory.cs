/*
 * Picks the detail service by client string: "Phone" gives PhoneXsDetail, while "PC", null and any
 * other value give PcXsDetail.
 */
namespace prileVex.Sa
{
    class XsDetailFactory
    {
        static public XsDetail CreateInstance(string pdClient)
        {
            XsDetail xsDetail = null;
            if (pdClient == "PC")
            {
                xsDetail = new PcXsDetail();
            }
            else if (pdClient == "Phone")
            {
                xsDetail = new PhoneXsDetail();
            }
            else
            {
                xsDetail = new PcXsDetail();
            }
            return xsDetail;
        }
    }
}
