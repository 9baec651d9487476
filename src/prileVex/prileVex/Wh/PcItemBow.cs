using System.Transactions;
using System.Data.SqlClient;
using System.Data.Sql;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using prileVex.Helper;


namespace prileVex.Wh
{
    //物料工艺展示类


    class PcItemBow : ItemBow
    {
       
    }
}
