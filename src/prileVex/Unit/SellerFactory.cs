/*
 * Picks the seller by client name: exactly "Phone" gives PhoneSeller, and "PC", any other text or
 * null gives PcSeller.
 */
using System.Web;

namespace prileVex.Unit
{
    class SellerFactory
    {
        public static Seller CreateInstance(string pdClient)
        {
            Seller newVue = null;
            if (pdClient == "PC") newVue = new PcSeller();
            else if (pdClient == "Phone") newVue = new PhoneSeller();
            else newVue = new PcSeller();

            return newVue;
        }
    }
}
