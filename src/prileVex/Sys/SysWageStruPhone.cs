/*
 * Declares PhoneSysWageStru as a subclass that adds nothing to SysWageStru, so all its behavior
 * comes from the base class.
 */
using System.Web;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using prileVex.Helper;
namespace prileVex.Sys
{
    class PhoneSysWageStru:SysWageStru
    {
       
    }
}
