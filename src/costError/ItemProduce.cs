/*
 * Produced items differ from the ItemLading base only by reporting the kind "Produce".
 */
namespace prileVex.Wh
{
    /// <summary>
    /// 生产品（WhItem.isProduce），如同ItemMaterial是isMaterial的物品
    /// </summary>
    abstract class ItemProduce : ItemLading
    {
        protected override string Kind { get { return "Produce"; } }
    }
}
