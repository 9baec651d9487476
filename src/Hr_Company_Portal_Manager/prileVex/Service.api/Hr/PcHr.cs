using System.Data.SqlClient;
using System.Web;
using System.Security.Cryptography;
using System.Data.SqlClient;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using prileVex.Helper;

namespace prileVex.Hr
{
    /// <summary>
    /// PC模式操作人员
    /// </summary>
    class PcHr : Hr
    {
    }
}
