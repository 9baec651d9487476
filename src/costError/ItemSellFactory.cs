/*
 * Chooses an ItemSell implementation from a client-type string, using the PC version by default.
 */
namespace prileVex.Wh
{
    class ItemSellFactory
    {
        public static ItemSell CreateInstance(string pdClient)
        {
            ItemSell cretreInstance = null;
            // Only the exact "Phone" selects PhoneItemSell. Everything else, including null, gets
            // PcItemSell.
            if (pdClient == "PC")
                cretreInstance = new PcItemSell();
            else if (pdClient == "Phone")
                cretreInstance = new PhoneItemSell();
            else
                cretreInstance = new PcItemSell();

            return cretreInstance;
        }
    }
}
