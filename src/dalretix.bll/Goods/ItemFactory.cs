/*
 * Picks an Item subclass by client string: "Phone" gives PhoneItem, while "PC", null and any other
 * value give PcItem.
 */
namespace prileVex.Wh
{
    class ItemFactory
    {
        /// <summary>
        /// 根据不同的终端创建Item子类对象
        /// </summary>
        /// <param name="pdClient"></param>
        /// <returns></returns>
        public static Item CreateInstance(string pdClient)
        {
            Item ret = null;
            // The == test is exact and case-sensitive, so "pc" or "phone" falls through to the PC
            // default.
            if (pdClient == "PC")
            {
                ret = new PcItem();
            }
            else if (pdClient == "Phone")
            {
                ret = new PhoneItem();
            }
            else
            {
                //默认PC端实现 
                ret = new PcItem();
            }
            return ret;
        }
    }
}
