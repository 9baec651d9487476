/*
 * Maps a client string to a return-detail service: "Phone" gives PhoneCtDetail, and "PC", null or
 * anything else gives PcCtDetail.
 */
namespace prileVex.Pu
{
    class CtDetailFactory
    {
        public static CtDetail CreateInstance(string pdClient)
        {
            CtDetail ctDetail = null;
            if (pdClient == "PC")
            {
                ctDetail = new PcCtDetail();
            }
            else if (pdClient == "Phone")
            {
                ctDetail = new PhoneCtDetail();
            }
            else
            {
                ctDetail = new PcCtDetail();
            }
            return ctDetail;
        }
    }
}
