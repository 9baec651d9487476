/*
 * Maps a client-type string to a SysWork implementation: "PC" and "Phone" select their own
 * subclasses, and any other value, null included, falls back to PcSysWork. Neither subclass adds
 * anything to SysWork.
 */
using System;
using Newtonsoft.Json.Converters;
using System.Data.SqlClient;
using Newtonsoft.Json;
using prileVex.Helper;

namespace prileVex.Sys
{
    class SysWorkFactory
    {
        public static SysWork CreateInstance(String pdClient)
        {
            SysWork result = null;
            switch (pdClient)
            {
                case "PC":
                    result = new PcSysWork();
                    break;
                case "Phone":
                    result = new PhoneSysWork();
                    break;
                default:
                    result = new PcSysWork();
                    break;
            }
            return result;

        }

    }
}
