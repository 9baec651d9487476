/*
 * Phone variant of sellable items, whose constructor switches pdClient to "Phone" before any call
 * uses it.
 */
namespace prileVex.Wh
{
    class PhoneItemSell : ItemSell
    {
        public PhoneItemSell()
        {
            pdClient = "Phone";
        }
    }
}
