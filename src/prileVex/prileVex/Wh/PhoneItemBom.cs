using System.Transactions;
using System.Data.SqlClient;
using System.Data.Sql;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using prileVex.Helper;


namespace prileVex.Wh
{
    //物料清单展示类


    class PhoneItemBom : ItemBom
    {

    }
}
