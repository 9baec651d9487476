/*
 * Returns an ItemMaterial service for a client tag with a case-sensitive match: "PC" gives
 * PcItemMaterial, "Phone" gives PhoneItemMaterial, and any other value, null included, falls back
 * to PcItemMaterial.
 */
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using prileVex.Helper;

namespace prileVex.Wh
{
    class ItemMaterialFactory
    {
        public static ItemMaterial CreateInstance(string pdClient)
        {
            ItemMaterial instance = null;
            if (pdClient == "PC")
            {
                instance = new PcItemMaterial();
            }
            else if (pdClient == "Phone")
            {
                instance = new PhoneItemMaterial();
            }
            else
            {
                instance = new PcItemMaterial();
            }
            return instance;
        }
       
    }
}
