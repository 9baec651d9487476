/*
 * Chooses a client-specific subclass of Cg: "PC" and any unrecognized value, including null, give
 * PcCg, and "Phone" gives PhoneCg; matching is exact and case-sensitive.
 */
using System.Data.SqlClient;
using Newtonsoft.Json;
using prileVex;
using prileVex.Helper;


namespace prileVex.Pu
{
    internal class CgFactory
    {
        public static Cg CreateInstance(string pdClient)
        {
            Cg pu = null;
            if (pdClient == "PC")
            {
                pu = new PcCg();
            }
            else if (pdClient == "Phone")
            {
                pu = new PhoneCg();
            }
            else
            {
                pu = new PcCg();
            }

            return pu;

        }
    }
}
