/*
 * Picks the Xt implementation by client string: "Phone" gives PhoneXt, and "PC", null or anything
 * else gives PcXt.
 */
namespace prileVex.Sa
{
    class XtFactory
    {
        public static Xt CreateInstance(string pdClient)
        {
            Xt xt = null;
            if (pdClient == "PC")
            {
                xt = new PcXt();
            }
            else if (pdClient == "Phone")
            {
                xt = new PhoneXt();
            }
            else 
            { 
                xt = new PcXt(); 
            }
            return xt;
        }
    }
}
