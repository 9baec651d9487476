using System.Collections.Generic;
using System.Data.SqlClient;
using prileVex.Helper;

namespace prileVex.Wh
{
    class ItemWhs : DPM//ItemWhs
    {
        public static ListResponse List(string pdClient, int rowStart, int rowEnd, int corpId, string filter = "", string sortBy = "")
        {

            return (getList(pdClient, "procItem_ItemWhs_List", rowStart, rowEnd, corpId, filter, sortBy));
        }

        public static PageResponse Page(string pdClient, int pageIndex, int pageSize, int corpId, string filter = "", string sortBy = "")
        {
            return (getPage(pdClient, "procItem_ItemWhs_Page", pageIndex, pageSize, corpId, filter, sortBy));
        }


        public static ViewResponse View(string pdClient, string factor, int corpId)
        {

            return (getView(pdClient, "procItem_ItemWhs_View", factor, corpId));
        }
    }
}
