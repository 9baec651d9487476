/*
 * Gives every Driver an Annul method. It deserializes an XML EditRequest and passes its data and
 * corpId to the static PcDriver.Annul, whatever the subclass.
 */
using prileVex.Helper;

namespace prileVex.Unit
{
    abstract class Driver : BaseService
    {
        /// <summary>
        /// 作废司机
        /// </summary>
        public DefaultResponse Annul(string requestXml)
        {
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            return PcDriver.Annul(request.data, request.corpId);
        }
    }
}
