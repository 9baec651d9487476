/*
 * Phone material variant. It adds no code, so all behaviour comes from ItemMaterial.
 */
using prileVex.Helper;
using Newtonsoft.Json;
using System.Data.SqlClient;

namespace prileVex.Wh
{
    class PhoneItemMaterial : ItemMaterial
    {
        public PhoneItemMaterial()
        { 
        }

    }
}
