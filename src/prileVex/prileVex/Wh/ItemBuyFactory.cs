/*
 * Chooses the ItemBuy handler from the client type with exact, case-sensitive comparisons. "Phone"
 * yields PhoneItemBuy, while "PC", any other value and null all yield PcItemBuy, so a caller
 * always receives an instance.
 */
using prileVex.Wh;
using prileVex.Helper;
using System.Transactions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace prileVex.Wh
{
    /// <summary>
    /// 订单数据创建工厂类(静态工厂，其实也是简单工厂)
    /// </summary>
    /// <remarks>
    /// 静态工厂方法就是就是根据传入的参数决定实例化哪个子类
    /// </remarks>
    class ItemBuyFactory
    {
        /// <summary>
        /// 创建一个订单的业务处理实例
        /// </summary>
        /// <param name="pdClient">客户端类型</param>
        /// <returns></returns>
        public static ItemBuy CreateInstance(string pdClient)
        {

            ItemBuy iBuy = null;

            if (pdClient == "PC")
                iBuy = new PcItemBuy();
            else if (pdClient == "Phone")
                iBuy = new PhoneItemBuy();
            else
                iBuy = new PcItemBuy();
            return iBuy;

        }
    }
}
