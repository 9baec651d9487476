/*
 * Chooses which ItemLend implementation to build from a client name, returning a new instance on
 * every call.
 */
using System.Data.SqlClient;
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Web;

namespace prileVex.Wh
{
    /// <summary>
    /// 物品项下的对象工厂，手机端和PC端
    /// </summary>
    class ItemLendFactory
    {
        public static ItemLend CreateInstance(string pdClient)
        {
            ItemLend itemLend = null;
            if (pdClient == "PC")
            {
                itemLend = new PcItemLend();
            }
            else if (pdClient == "Phone")
            {
                itemLend = new PhoneItemLend();
            }
            else
            {
                // Any value other than the exact, case-sensitive "PC" or "Phone", including null,
                // falls back to PcItemLend, so the result is never null.
                itemLend = new PcItemLend();
            }

            return itemLend;
        }
    }
}
