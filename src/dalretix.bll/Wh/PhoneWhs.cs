/*
 * Empty Phone-client subclass of Whs that adds no members of its own.
 */
using System.Data.SqlClient;
using prileVex.Helper;
using Newtonsoft.Json.Converters;   //因为用到了JsonConvert.SerializeObject
using Newtonsoft.Json;

namespace prileVex.Wh
{
    internal class PhoneWhs :Whs
    {
    }
}
