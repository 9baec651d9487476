/*
 * Chooses an ItemProduce implementation from a client-type string, using the PC version by
 * default.
 */
namespace prileVex.Wh
{
    class ItemProduceFactory
    {

        public static ItemProduce CreateInstance(string pdClient)
        {
            ItemProduce createInstance = null;
            // The match is exact and case-sensitive. Any value other than "Phone", including null,
            // yields PcItemProduce.
            if (pdClient == "PC")
                createInstance = new PcItemProduce();
            else if (pdClient == "Phone")
                createInstance = new PhoneItemProduce();
            else
                createInstance = new PcItemProduce();

            return createInstance;
        }

    }
}
