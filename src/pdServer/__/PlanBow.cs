using System.Data.SqlClient;
using System.Web;
using Newtonsoft.Json;
using prileVex.Helper;
using prileVex.Interface;

namespace prileVex.Pd
{
    class PhonePlanBow : PlanBow 
    {

    }

    class PcPlanBow : PlanBow
    {

    }  

}
