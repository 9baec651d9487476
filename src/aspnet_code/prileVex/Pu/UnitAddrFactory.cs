/*
 * Chooses the unit-address service for a client type: PhoneUnitAddr only for the exact,
 * case-sensitive string "Phone". PcUnitAddr is returned for "PC" and every other value, including
 * null, so the result is never null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using prileVex.Helper;

namespace prileVex.Pu
{
    class UnitAddrFactory
    {
        public static UnitAddr CreateInstance(string pdClient)
        {
            UnitAddr unitAddr = null;
            if (pdClient == "PC")
            {
                unitAddr = new PcUnitAddr();
            }
            else if (pdClient == "Phone")
            {
                unitAddr = new PhoneUnitAddr();
            }
            else
            {
                unitAddr = new PcUnitAddr();
            }
            return unitAddr;
        }
    }
}
