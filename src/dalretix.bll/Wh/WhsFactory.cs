/*
 * Picks the Whs subclass that matches the client type string sent with a request.
 */
namespace prileVex.Wh
{
    class WhsFactory
    {
        /// <summary>
        /// 根据不同的终端创建Whs子类对象
        /// </summary>
        public static Whs CreateInstance(string pdClient)
        {
            Whs ret = null;
            // The comparison is exact and case-sensitive. "Phone" gives PhoneWhs, while "phone",
            // null or any other value falls back to PcWhs, as "PC" does.
            if (pdClient == "PC")
            {
                ret = new PcWhs();
            }
            else if (pdClient == "Phone")
            {
                ret = new PhoneWhs();
            }
            else
            {
                ret = new PcWhs();
            }
            return ret;
        }
    }
}
