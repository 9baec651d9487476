namespace prileVex.Pu
{
    /// <summary>
    /// 采购退货手机端：与电脑端相同
    /// </summary>
    internal class PhoneCt : PcCt
    {
    }
}
