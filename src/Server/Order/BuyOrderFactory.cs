/*
 * Chooses a concrete BuyOrder from a client string: "Phone" gives PhoneBuyOrder, and "PC", null or
 * any other value gives PcBuyOrder.
 */
using prileVex.Helper;
using System.Data.SqlClient;
using Newtonsoft.Json;
namespace prileVex.Order
{
    class BuyOrderFactory
    {
        public static BuyOrder CreateInstance(string pdClient)
        {
            BuyOrder instance = null;
            if (pdClient == "PC")
            {
                instance = new PcBuyOrder();
            }
            else if (pdClient == "Phone")
            {
                instance = new PhoneBuyOrder();
            }
            else
            {
                // Comparison is exact, so "phone" or "pc" also lands here.
                instance = new PcBuyOrder();
            }
            return instance;
        }
    }
}
