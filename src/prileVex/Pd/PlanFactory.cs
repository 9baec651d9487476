/*
 * Chooses which Plan subclass to build from a client label, using the same label choices as the
 * PlanBow factory.
 */
using System.Data.SqlClient;
using System.Web;
using Newtonsoft.Json;
using prileVex.Helper;

namespace prileVex.Pd
{ 
    class PlanFactory
    {
        public static Plan CreateInstance(string pdClient)
        {
            Plan res = null;
            switch (pdClient)
            {
                case "PC":
                    res = new PcPlan();
                    break;
                case "Phone":
                    res = new PhonePlan();
                    break;
                // Null or unrecognised labels fall back to PcPlan, so callers always receive an
                // instance.
                default:
                    res = new PcPlan();
                    break;
            }

            return res;
        }
    } 
}
