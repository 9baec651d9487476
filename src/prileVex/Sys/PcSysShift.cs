/*
 * Declares the PC variant of the shift service; it adds nothing, so it behaves exactly like
 * SysShift.
 */
using prileVex.Helper;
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
