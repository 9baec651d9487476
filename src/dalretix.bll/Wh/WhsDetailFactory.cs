/*
 * Maps a client string to a WhsDetail subclass: "Phone" gives PhoneWhsDetail, and "PC", null or
 * any other value gives PcWhsDetail. Matching is exact and case-sensitive, so "phone" gets the PC
 * class.
 */
namespace prileVex.Wh
{
    class WhsDetailFactory
    {
        /// <summary>
        /// 根据不同的终端创建WhsDetail子类对象
        /// </summary>
        /// <param name="pdClient"></param>
        /// <returns></returns>
        public static WhsDetail CreateInstance(string pdClient)
        {
            WhsDetail ret = null;
            if (pdClient == "PC")
            {
                ret = new PcWhsDetail();
            }
            else if (pdClient == "Phone")
            {
                ret = new PhoneWhsDetail();
            }
            else
            {
                //默认PC端实现 
                ret = new PcWhsDetail();
            }
            return ret;
        }
    }
}
