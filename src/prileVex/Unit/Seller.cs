using System.Data.SqlClient;
using System.Web;
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace prileVex.Unit
{
    abstract class Seller : BaseService
    {
    }
}
