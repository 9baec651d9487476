using System.Collections.Generic;
using System.Data.SqlClient;
using prileVex.Helper;

namespace prileVex.Wh
{
    class ItemWhsFactory
    {
        public static ItemWhs CreateInstance(string pdClient) { return new ItemWhs(); }
    }
    class ItemWhs : DPM//ItemWhs
    {
        // 请求入口（ReflectionHelper按方法名查找）
        public ListResponse List(string requestXml) { ListRequest r = Serializer<ListRequest>.DeserializeFromXml(XMLHelper.ReplaceRootName(requestXml, "ListRequest")); return List(r.pdClient, r.rowStart, r.rowEnd, r.corpId, ParshHelper.CreateWhereText(ParshHelper.JObjectToDictionaty(r.strWhere)), ParshHelper.CreateOrderText(ParshHelper.JObjectToDictionaty(r.strOrder))); }
        public PageResponse Page(string requestXml) { PageRequest r = Serializer<PageRequest>.DeserializeFromXml(XMLHelper.ReplaceRootName(requestXml, "PageRequest")); return Page(r.pdClient, r.pageIndex, r.pageSize, r.corpId, ParshHelper.CreateWhereText(ParshHelper.JObjectToDictionaty(r.strWhere)), ParshHelper.CreateOrderText(ParshHelper.JObjectToDictionaty(r.strOrder))); }
        public ViewResponse View(string requestXml) { ViewRequest r = Serializer<ViewRequest>.DeserializeFromXml(XMLHelper.ReplaceRootName(requestXml, "ViewRequest")); return View(r.pdClient, ParshHelper.CreateWhereText(ParshHelper.JObjectToDictionaty(r.strWhere)), r.corpId); }

        internal static ListResponse List(string pdClient, int rowStart, int rowEnd, int corpId, string filter = "", string sortBy = "")
        {

            return (getList(pdClient, "procItem_ItemWhs_List", rowStart, rowEnd, corpId, filter, sortBy));
        }

        internal static PageResponse Page(string pdClient, int pageIndex, int pageSize, int corpId, string filter = "", string sortBy = "")
        {
            return (getPage(pdClient, "procItem_ItemWhs_Page", pageIndex, pageSize, corpId, filter, sortBy));
        }


        internal static ViewResponse View(string pdClient, string factor, int corpId)
        {

            return (getView(pdClient, "procItem_ItemWhs_View", factor, corpId));
        }
    }
}
