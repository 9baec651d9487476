using System.Web;
using System.Data.SqlClient;
using System.Runtime.Serialization.Formatters.Soap;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using dalretix;
using prileVex.Helper;
namespace prileVex.Sys
{
    class PcSysWageStru: SysWageStru
    {
    }
}
