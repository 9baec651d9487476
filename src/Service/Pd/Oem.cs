namespace prileVex.Pd
{
    /// <summary>
    /// 委外加工（PdProcess.ProcessType=2）
    /// </summary>
    abstract class Oem : BaseService
    {
    }

    class PcOem : Oem
    {
    }

    class PhoneOem : Oem
    {
    }
}
