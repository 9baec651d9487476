/*
 * Maps a client string to a linker: "Phone" yields a PhoneUnitLinker, while "PC" or any other
 * value, null included, yields a PcUnitLinker.
 */
using Newtonsoft.Json;
using prileVex.Helper;
using Newtonsoft.Json.Converters;
using System.Data.SqlClient;

namespace prileVex.Pu
{
    class UnitLinkerFactory
    {
        public static UnitLinker CreateInstance(string pdClient)
        {
            UnitLinker instance = null;
            // String equality here is ordinal and case-sensitive, so "phone" or "pc " falls
            // through to the PC default.
            if (pdClient == "PC")
            {
                instance = new PcUnitLinker();
            }
            else if (pdClient == "Phone")
            {
                instance = new PhoneUnitLinker();
            }
            else
            {
                instance = new PcUnitLinker();
            }
            return instance;
        }

    }
}
