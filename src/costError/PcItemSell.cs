/*
 * PC variant of sellable items, which keeps the inherited pdClient value "PC".
 */
namespace prileVex.Wh
{
    class PcItemSell : ItemSell
    {
    }
}
