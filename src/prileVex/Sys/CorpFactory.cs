/*
 * Maps a client-type string to a Corp implementation: "PC" and "Phone" select their own
 * subclasses, and any other value, null included, falls back to PcCorp.
 */
using System;
using Newtonsoft.Json.Converters;
using System.Data.SqlClient;
using Newtonsoft.Json;
using prileVex.Helper;

namespace prileVex.Sys
{
    class CorpFactory
    {
        public static Corp CreateInstance(String pdClient)
        {
            Corp result = null;
            switch (pdClient)
            {
                case "PC":
                    result = new PcCorp();
                    break;
                case "Phone":
                    result = new PhoneCorp();
                    break;
                default:
                    result = new PcCorp();
                    break;
            }
            return result;

        }

    }
}
