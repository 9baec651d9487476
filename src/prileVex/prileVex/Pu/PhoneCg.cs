namespace prileVex.Pu
{
    /// <summary>
    /// 采购订单手机端：与电脑端相同
    /// </summary>
    class PhoneCg : PcCg
    {
    }
}
