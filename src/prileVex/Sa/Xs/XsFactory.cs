/*
 * Chooses the Xs implementation for a client type string.
 */
using System.Web;

namespace prileVex.Sa
{
    class XsFactory
    {
        /// <summary>
        /// 生产实例
        /// </summary>
        /// <param name="pdClient">电脑上PC，手机上Phone</param>
        public static Xs CreateInstance(string pdClient)
        {
            Xs xs = null;  
            if (pdClient == "PC")
            {
                xs = new PcXs();
            }
            else if (pdClient == "Phone")
            {
                xs = new PhoneXs();
            }
            else
            {
                // Any other value, including a different letter case, falls back to the PC
                // implementation.
                xs = new PcXs();
            }

            return xs;
        }
    }
}
