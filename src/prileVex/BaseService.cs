/*
 * Base class for service modules that turns an XML request into a call on an overridable operation
 * and returns a response object. Each public method (Page, Add, Edit, View, Delete) deserializes
 * the XML into a request object, pulls out the company id and either a JSON record string or
 * where/order dictionaries, and passes them to the protected virtual overload of the same name. A
 * module that does not override an operation gets a response whose message is NotOffered.
 * Subclasses can use the static Query helper to run a filtered, ordered SELECT and get the rows
 * back as JSON.
 */
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace prileVex
{
    /// <summary>
    /// 服务层基类
    /// </summary>
    internal abstract class BaseService
    {
        /// <summary>
        /// 模块未提供的操作的回复
        /// </summary>
        protected const string NotOffered = "当前模块不提供该操作！";

        /// <summary>
        /// 按条件查询全部记录（cmdFormat中{0}为where，{1}为order by）
        /// </summary>
        protected static QueryResponse Query(string cmdFormat, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            QueryResponse response = new QueryResponse();
            // The company filter is written into the caller's own dictionary, so the caller sees
            // it afterwards. It replaces any value already stored under "CorpID=". For example,
            // {"Name like": "a"} with corpId 5 becomes {"Name like": "a", "CorpID=": 5}.
            whereDic["CorpID="] = corpId;
            // The where text fills {0} and the order text fills {1}. Only the where builder
            // produces SqlParameters, and those are passed to the execution call below.
            string cmdText = string.Format(cmdFormat, ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas), ParshHelper.CreateOrderText(orderDic));
            FileHelper.WriteFile("SQL:" + cmdText);
            DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, whereParas);
            // The JSON data and both counts come from the same DataTable. An empty result still
            // gives valid JSON with rowCount 0.
            response.data = JsonConvert.SerializeObject(dt, new Newtonsoft.Json.Converters.DataTableConverter());
            response.rowCount = dt.Rows.Count;
            response.columnCount = dt.Columns.Count;
            response.message = "";
            // This status is reached only when no step above throws, because exceptions are not
            // caught here and go back to the caller.
            response.statusCode = "ok";
            return response;
        }

        /// <summary>
        /// 分页查询
        /// </summary>
        /// <param name="pageIndex">页面</param>
        /// <param name="pageSize">每页显示记录数</param>
        /// <param name="corpId">所属公司</param>
        /// <param name="whereDic">查询条件</param>
        /// <param name="orderDic">排序条件</param>
        /// <returns></returns>
        protected virtual PageResponse Page(int pageIndex, int pageSize, int corpId,
            Dictionary<string, object> whereDic, Dictionary<string, object> orderDic) { return new PageResponse { message = NotOffered }; }


        /// <summary>
        /// 添加记录
        /// </summary>
        /// <param name="recordJson">记录的JSON串</param>
        /// <param name="corpId">公司</param>
        /// <returns></returns>
        protected virtual EditResponse Add(string recordJson, int corpId) { return new EditResponse { message = NotOffered }; }


        /// <summary>
        /// 更改记录
        /// </summary>
        /// <param name="recordJson">记录的JSON串</param>
        /// <param name="corpId">公司</param>
        /// <returns></returns>
        protected virtual EditResponse Edit(string recordJson, int corpId) { return new EditResponse { message = NotOffered }; }

        /// <summary>
        /// 查询单条记录详情
        /// </summary>
        /// <param name="whereDic">查询条件</param>
        /// <param name="corpId">公司</param>
        /// <returns></returns>
        protected virtual ViewResponse View(Dictionary<string, object> whereDic, int corpId) { return new ViewResponse { message = NotOffered }; }

        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="recordJson">记录的JSON串</param>
        /// <param name="corpId">公司</param>
        /// <returns></returns>
        protected virtual EditResponse Delete(string recordJson, int corpId) { return new EditResponse { message = NotOffered }; }

        /// <summary>
        /// 分页查询，返回对象
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public PageResponse Page(string requestXml)
        {
            PageResponse response = new PageResponse();

            PageRequest request = Serializer<PageRequest>.DeserializeFromXml(requestXml);

            int pageIndex = request.pageIndex;
            int pageSize = request.pageSize;
            int corpId = request.corpId;
            // Both strWhere and strOrder go through the same converter to become the dictionaries
            // the protected overload expects.
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(request.strWhere);
            Dictionary<string, object> orderDic = ParshHelper.JObjectToDictionaty(request.strOrder);

            // These five arguments pick the protected virtual Page overload, so the subclass
            // override decides the result. Without an override the result carries the NotOffered
            // message.
            return this.Page(pageIndex, pageSize, corpId, whereDic, orderDic);
        }

        /// <summary>
        /// 添加记录
        /// </summary>
        /// <param name="requestXml">添加请求的XML</param>
        /// <returns></returns>
        public EditResponse Add(string requestXml)
        {
            EditResponse response = new EditResponse();

            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = request.data;
            int corpId = request.corpId;

            // The JSON record is passed on unparsed, so the override must parse it and check it.
            return this.Add(recordJson, corpId);
        }

        /// <summary>
        /// 更改记录
        /// </summary>
        /// <param name="requestXml">修改请求的XML</param>
        /// <returns></returns>
        public EditResponse Edit(string requestXml)
        {
            EditResponse response = new EditResponse();

            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);

            string recordJson = request.data;
            int corpId = request.corpId;
            // Edit uses the same EditRequest shape as Add, so which operation runs depends only on
            // which public method was called.
            return this.Edit(recordJson, corpId);
        }

        /// <summary>
        /// 查询单条记录详情
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public ViewResponse View(string requestXml)
        {
            ViewResponse response = new ViewResponse();
            // View is the only entry point here that rewrites the root name before deserializing.
            // The rewritten XML is what gets logged and parsed.
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");

            FileHelper.WriteFile("XML=" + requestXml);
            ViewRequest request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);
            int corpId = request.corpId;
            Dictionary<string, object> whereDic =
                ParshHelper.JObjectToDictionaty(request.strWhere);
            return this.View(whereDic, corpId);
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="requestXml">删除请求的XML</param>
        /// <returns></returns>
        public EditResponse Delete(string requestXml)
        {
            EditResponse response = new EditResponse();

            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = request.data;
            int corpId = request.corpId;
            // Delete also receives the record as a JSON string, not as a where dictionary like
            // View does.
            return this.Delete(recordJson, corpId);
        }
    }
}
