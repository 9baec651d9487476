namespace prileVex.Sa
{
    /// <summary>
    /// 销售订单手机端：与电脑端相同
    /// </summary>
    class PhoneXs : PcXs
    {
    }
}
