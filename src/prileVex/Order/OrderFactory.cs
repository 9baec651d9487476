/*
 * Picks the Order service for a client string: "Phone" gets PhoneOrder, while "PC" and any other
 * value, null included, get PcOrder, so the result is never null.
 */
using System.Data.SqlClient;


/// <summary>
/// 订单业务逻辑工厂类OrderFactory 的摘要说明
/// </summary>
namespace prileVex.Order
{
	class OrderFactory
	{
        public static Order CreateInstance(string pdClient)
		{
			Order activeService = null;
            if (pdClient == "PC")
            {
                activeService = new PcOrder();
            }
            else if (pdClient == "Phone")
            {
                activeService = new PhoneOrder();
            }
            else
            {
                activeService = new PcOrder();
            }

			return activeService;
		}
	}
}
