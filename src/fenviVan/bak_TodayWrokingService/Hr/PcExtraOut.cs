using System.Web;

namespace prileVex.Hr
{
    /// <summary>
    /// 加班记录 针对Pc的服务 
    /// </summary>
    internal class PcExtraOut:ExtraOut
    {
         
    }
}
