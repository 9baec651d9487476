/*
 * Gives every seller service one shared Annul: the XML is read into an EditRequest, whose data and
 * corpId always go to PcSeller.Annul.
 */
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
        /// <summary>
        /// 作废销售商
        /// </summary>
        public DefaultResponse Annul(string requestXml)
        {
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            return PcSeller.Annul(request.data, request.corpId);
        }
    }
}
