/*
 * Maps a client label to a PlanBow subclass: "Phone" selects PhonePlanBow, while "PC" or any other
 * label selects PcPlanBow; neither subclass adds members of its own.
 */
using System.Data.SqlClient;
using System.Web;
using Newtonsoft.Json;
using prileVex.Helper;

namespace prileVex.Pd
{
    class PlanBowFactory
    {
        public static PlanBow CreateInstance(string pdClient)
        {
            PlanBow res = null;
            switch (pdClient)
            {
                case "PC":
                    res = new PcPlanBow();
                    break;
                case "Phone":
                    res = new PhonePlanBow();
                    break;
                // Null or unknown labels land here, so the method never returns null.
                default:
                    res = new PcPlanBow();
                    break;
            }

            return res;
        }
    }

    class PhonePlanBow : PlanBow 
    {

    }

    class PcPlanBow : PlanBow
    {

    }  

}
