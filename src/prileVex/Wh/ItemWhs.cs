/*
 * Gives access to one company's records through stored procedures named procItem_ItemWhs_*,
 * offering list by row range, page by index and size, and view by filter only. Each public method
 * deserializes request XML and turns the JSON strWhere and strOrder into filter and sort text. It
 * then calls a static overload that hands the procedure name to the base class's getList, getPage
 * or getView.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using prileVex.Helper;

namespace prileVex.Wh
{
    /// <summary>
    /// The pdClient argument is ignored; every client gets a new ItemWhs.
    /// </summary>
    class ItemWhsFactory
    {
        public static ItemWhs CreateInstance(string pdClient)
        {
            return new ItemWhs();
        }
    }

    class ItemWhs : DPM//ItemWhs
    {
        /// <summary>
        /// 列表（请求入口）
        /// </summary>
        public ListResponse List(string requestXml)
        {
            ListRequest request = Serializer<ListRequest>.DeserializeFromXml(XMLHelper.ReplaceRootName(requestXml, "ListRequest"));
            // JSON filter and sort objects are parsed into dictionaries and rendered as text
            // before the static List is called.
            return List(request.pdClient, request.rowStart, request.rowEnd, request.corpId, ParshHelper.CreateWhereText(ParshHelper.JObjectToDictionaty(request.strWhere)), ParshHelper.CreateOrderText(ParshHelper.JObjectToDictionaty(request.strOrder)));
        }

        /// <summary>
        /// 分页（请求入口）
        /// </summary>
        public PageResponse Page(string requestXml)
        {
            PageRequest request = Serializer<PageRequest>.DeserializeFromXml(XMLHelper.ReplaceRootName(requestXml, "PageRequest"));
            return Page(request.pdClient, request.pageIndex, request.pageSize, request.corpId, ParshHelper.CreateWhereText(ParshHelper.JObjectToDictionaty(request.strWhere)), ParshHelper.CreateOrderText(ParshHelper.JObjectToDictionaty(request.strOrder)));
        }

        /// <summary>
        /// 查看（请求入口）
        /// </summary>
        public ViewResponse View(string requestXml)
        {
            ViewRequest request = Serializer<ViewRequest>.DeserializeFromXml(XMLHelper.ReplaceRootName(requestXml, "ViewRequest"));
            // View receives only filter text, no sort.
            return View(request.pdClient, ParshHelper.CreateWhereText(ParshHelper.JObjectToDictionaty(request.strWhere)), request.corpId);
        }

        internal static ListResponse List(string pdClient, int rowStart, int rowEnd, int corpId, string filter = "", string sortBy = "")
        {

            // Forwards all arguments unchanged and adds the procedure name; Page and View follow
            // the same pattern.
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
