/*
 * Picks the CTOrder service for a client string: "Phone" gets PhoneCTOrder, while "PC" and any
 * other value, null included, get PcCTOrder, so the result is never null.
 */
using System.Data.SqlClient;


/// <summary>
/// 订单业务逻辑工厂类CTOrderFactory 的摘要说明
/// </summary>
namespace prileVex.Order
{
	class CTOrderFactory
	{
        public static CTOrder CreateInstance(string pdClient)
		{
			CTOrder activeService = null;
            if (pdClient == "PC")
            {
                activeService = new PcCTOrder();
            }
            else if (pdClient == "Phone")
            {
                activeService = new PhoneCTOrder();
            }
            else
            {
                activeService = new PcCTOrder();
            }

			return activeService;
		}
	}
}
