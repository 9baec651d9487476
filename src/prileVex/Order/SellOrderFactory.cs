/*
 * Picks the SellOrder service for a client string: "Phone" gets PhoneSellOrder, while "PC" and any
 * other value, null included, get PcSellOrder, so the result is never null.
 */
using System.Data.SqlClient;


/// <summary>
/// 订单业务逻辑工厂类SellOrderFactory 的摘要说明
/// </summary>
namespace prileVex.Order
{
	class SellOrderFactory
	{
        public static SellOrder CreateInstance(string pdClient)
		{
			SellOrder activeService = null;
            if (pdClient == "PC")
            {
                activeService = new PcSellOrder();
            }
            else if (pdClient == "Phone")
            {
                activeService = new PhoneSellOrder();
            }
            else
            {
                activeService = new PcSellOrder();
            }

			return activeService;
		}
	}
}
