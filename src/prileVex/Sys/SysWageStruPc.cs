/*
 * Declares PcSysWageStru as a subclass of SysWageStru with no members of its own, so it behaves
 * exactly like its base.
 */
using System.Web;
using System.Data.SqlClient;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using prileVex.Helper;
namespace prileVex.Sys
{
    class PcSysWageStru: SysWageStru
    {
    }
}
