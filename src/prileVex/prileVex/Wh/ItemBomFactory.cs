/*
 * Chooses the ItemBom handler for a client type: exactly "Phone" gets PhoneItemBom, while "PC",
 * any other text or null gets PcItemBom. Both are empty subclasses, so all the work is done in
 * ItemBom.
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
    class ItemBomFactory
    {
        /// <summary>
        /// 创建一个物料清单的业务处理实例
        /// </summary>
        /// <param name="pdClient">客户端类型</param>
        /// <returns></returns>
        public static ItemBom CreateInstance(string pdClient)
        {

            ItemBom iBom = null;

            switch (pdClient)
            {
                case "PC": iBom = new PcItemBom(); break;
                case "Phone": iBom = new PhoneItemBom(); break;
                //缺省情况下认为是桌面端的请求
                default: iBom = new PcItemBom(); break;
            }

            return iBom;

        }
    }
}
