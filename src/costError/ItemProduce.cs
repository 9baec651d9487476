namespace prileVex.Wh
{
    /// <summary>
    /// 生产品（WhItem.isProduce）
    /// </summary>
    abstract class ItemProduce : BaseService
    {
    }
}
