/*
 * Outsourced processing reuses Process with process type 2 and the status parameter PdOemChk. The
 * PC and phone subclasses add nothing of their own.
 */
namespace prileVex.Pd
{
    /// <summary>
    /// 委外加工（PdProcess.ProcessType=2）：加工单的记录、选择和状态，外发类型和状态参数 PdOemChk
    /// </summary>
    abstract class Oem : Process
    {
        protected override int processType { get { return 2; } }
        protected override string chkName { get { return "PdOemChk"; } }
    }

    class PcOem : Oem
    {
    }

    class PhoneOem : Oem
    {
    }
}
