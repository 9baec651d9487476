/*
 * Picks the detail service by client string: "Phone" gives PhoneCgDetail, and "PC", null or any
 * other value gives PcCgDetail.
 */
namespace prileVex.Pu
{
    class CgDetailFactory
    {
        public static CgDetail CreateInstance(string pdClient)
        {
            CgDetail cgDetail = null;
            if (pdClient == "PC")
            {
                cgDetail = new PcCgDetail();
            }
            else if (pdClient == "Phone")
            { 
                cgDetail = new PhoneCgDetail(); 
            }
            else
            {
                cgDetail = new PcCgDetail(); 
            }
            return cgDetail;
        }
    }
}
