namespace prileVex.Sa
{
    /// <summary>
    /// 销售退货手机端：与电脑端相同
    /// </summary>
    internal class PhoneXt : PcXt
    {
    }
}
