/*
 * Chooses the ItemBow handler for a client type: exactly "Phone" gets PhoneItemBow, while "PC",
 * any other text or null gets PcItemBow. Both are empty subclasses, so all the work is done in
 * ItemBow.
 */
using prileVex.Wh;
using prileVex.Helper;
using System.Transactions;
using System.Data.SqlClient;
using System.Data.Sql;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace prileVex.Wh
{
    class ItemBowFactory
    {
        /// <summary>
        /// 创建一个物料工艺的业务处理实例
        /// </summary>
        /// <param name="pdClient">客户端类型</param>
        /// <returns></returns>
        public static ItemBow CreateInstance(string pdClient)
        {

            ItemBow ibow = null;

            switch (pdClient)
            {
                case "PC": ibow = new PcItemBow(); break;
                case "Phone": ibow = new PhoneItemBow(); break;
                //缺省情况下认为是桌面端的请求
                default: ibow = new PcItemBow(); break;
            }

            return ibow;

        }
    }
}
