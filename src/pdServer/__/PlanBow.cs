using System.Data.SqlClient;
using System.Web;
using Newtonsoft.Json;
using prileVex.Helper;

namespace prileVex.Pd
{
    class PhonePlanBow : PlanBow 
    {

    }

    class PcPlanBow : PlanBow
    {

    }  

}
