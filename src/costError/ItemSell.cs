namespace prileVex.Wh
{
    /// <summary>
    /// 销售品（WhItem.isSell），由Sell.Commodity提供
    /// </summary>
    abstract class ItemSell : BaseService
    {
    }
}
