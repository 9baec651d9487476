/*
 * PC production-item variant of ItemProduce. The body is empty, so behaviour is inherited.
 */
using Newtonsoft.Json;
using System.Data.SqlClient;
using prileVex.Helper;

namespace prileVex.Wh
{
    /// <summary>
    /// 物品生产仓库类
    /// </summary>
    class PcItemProduce : ItemProduce
    {

        public PcItemProduce()
        { 
        
        
        }

    }
}
