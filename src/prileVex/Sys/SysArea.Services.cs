/*
 * Declares PhoneSysArea and PcSysArea as SysArea subclasses with no members of their own.
 */
using System.Data.SqlClient;
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace prileVex.Sys
{
    class PhoneSysArea : SysArea
    {
    }

    class PcSysArea : SysArea
    {
    }
}
