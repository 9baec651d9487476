using System.Web;
using System.Runtime.Serialization.Formatters.Soap;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using dalretix;
using prileVex.Helper;
namespace prileVex.Sys
{
    class PhoneSysWageStru:SysWageStru
    {
       
    }
}
