using System.Web;

namespace prileVex.Hr
{
    /// <summary>
    /// 加班调休 
    /// </summary>
    internal class PhoneExtraOut : ExtraOut
    {

    }
}
