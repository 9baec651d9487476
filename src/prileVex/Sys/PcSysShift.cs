using prileVex.Helper;
using prileVex.Services;
using prileVex.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
namespace prileVex.Sys
{
    class PcSysShift : SysShift
    {
    }
}
