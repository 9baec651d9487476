namespace prileVex.Wh
{
    class PhoneItemSell : ItemSell
    {
    }
}
