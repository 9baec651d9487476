/*
 * Sellable items are served by handing paging, viewing, adding, editing and deleting to Commodity,
 * passing the client type held in pdClient with every call. The filter and sort dictionaries are
 * turned into text by ParshHelper first. The JSON record and corpId are passed on unchanged, so
 * this class keeps no data access of its own.
 */
using System.Collections.Generic;
using prileVex.Helper;
using prileVex.Sell;

namespace prileVex.Wh
{
    /// <summary>
    /// 销售品（WhItem.isSell），由Sell.Commodity提供
    /// </summary>
    abstract class ItemSell : BaseService
    {
        /// <summary>
        /// Defaults to "PC". PhoneItemSell sets it to "Phone" in its constructor, and each override
        /// below passes the current value to Commodity.
        /// </summary>
        protected string pdClient = "PC";

        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            return Commodity.Page(pdClient, pageIndex, pageSize, corpId, ParshHelper.CreateWhereText(whereDic), ParshHelper.CreateOrderText(orderDic));
        }

        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            return Commodity.View(pdClient, ParshHelper.CreateWhereText(whereDic), corpId);
        }

        protected override EditResponse Add(string recordJson, int corpId)
        {
            return Commodity.Add(pdClient, recordJson, corpId);
        }

        protected override EditResponse Edit(string recordJson, int corpId)
        {
            return Commodity.Edit(pdClient, recordJson, corpId);
        }

        protected override EditResponse Delete(string recordJson, int corpId)
        {
            return Commodity.Delete(pdClient, recordJson, corpId);
        }
    }
}
