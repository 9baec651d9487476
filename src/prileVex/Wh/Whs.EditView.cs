/*
 * Serves paged edit views and delete operations over warehouse detail rows in [WhWhsDetail],
 * scoped to the caller's corpId. Each public string overload deserializes an XML PageRequest or
 * EditRequest, turns its JSON text into dictionaries with ParshHelper, and forwards to the
 * protected overload of the same name. The paged views first count with the same joins and
 * filters, return an empty ok response on zero, and then fetch one page through row_number(). The
 * deletes run inside a TransactionScope: they remove detail rows and move [WhItem].StockNow, and
 * in DeleteProduceRk also [PdPlan].PlanIn, by the removed amounts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Serialization;
using System.Transactions;
using prileVex.Helper;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;


namespace prileVex.Wh
{
    abstract partial class Whs : BaseService
    {
        /// <summary>
        /// Pages the detail rows of one warehouse document whose items also appear on one purchase
        /// order. The order's amounts are returned beside the detail's own AmountIn, which is named
        /// CurAmount. whereDic must hold OrderNum and WhsID, and no other key is read. A missing
        /// key throws KeyNotFoundException, which reaches the caller because only SqlException is
        /// caught.
        /// </summary>
        protected PageResponse EditViewBuyRk(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();
          
            try
            {
                string OrderNum = Convert.ToString(whereDic["OrderNum"]);
                int WhsID = Convert.ToInt32(whereDic["WhsID"]);
                FileHelper.WriteFile("调试:OrderNum=" + OrderNum + "  " + "WhsID=" + WhsID);
                //组合SQL语句
                //--取得OrderID
                string strSql = "select OrderID from [PuOrder] where OrderNum=@OrderNum and CorpID=@CorpID";
                // The caller supplies the order number, but the joins below filter on OrderID, so
                // the number is turned into its ID first, within the same corp.
                int OrderID= DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, new SqlParameter[] { new SqlParameter("@OrderNum", OrderNum), new SqlParameter("@CorpID", corpId) });
               
               //order by 子句
                string orderString = ParshHelper.CreateOrderText(orderDic);
                // The order text is placed inside row_number() over (...) in the inner query,
                // where both joined tables are in scope. A column name that exists in both tables
                // must therefore be table-qualified, as the default is.
                if (orderString == string.Empty)
                {
                    orderString = "order by  [WhWhsDetail].iDateAdd DESC";
                }

                //---------------------参数赋值
                SqlParameter[] paras = new SqlParameter[] { 
                            new SqlParameter("@WhsID",WhsID),new SqlParameter("@OrderID",OrderID),new SqlParameter("@CorpID",corpId)
   
                        };
                //--------------------1获取总条数
                strSql = string.Format("select count(0)  from [WhWhsDetail] inner join [PuOrderDetail] on [WhWhsDetail].ItemID=[PuOrderDetail] .ItemID where [WhWhsDetail].WhsID=@WhsID and  [PuOrderDetail].OrderID=@OrderID and [WhWhsDetail].CorpID=@CorpID  ");
                int count = 0;
                FileHelper.WriteFile("SQL:" + strSql);
                // The count uses the same join and filters as the page query, so rowCount matches
                // what the pages can reach. CorpID is checked on [WhWhsDetail] only.
                count = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, paras);
                //----------------如果totalCount小于等于零，则返回空
                if (count <= 0)
                {
                    response.rowCount = 0;
                    response.columnCount = 0;
                    response.message ="";
                    response.statusCode = "ok";
                    return response;              

                }

                //--------------------2，根据页索引,取得当前页的所有记录

                //--开始行
                int RowStart = pageSize * (pageIndex - 1) + 1;
                // A pageIndex of 0 or below falls back to the first page: RowStart 1 and RowEnd
                // equal to pageSize.
                if (pageIndex <= 0) { RowStart = 1; }
                //--结束行
                int RowEnd = RowStart + pageSize - 1;
                //---------------------参数赋值
                paras = new SqlParameter[] { 
                            new SqlParameter("@RowStart",RowStart),new SqlParameter("@RowEnd",RowEnd),new SqlParameter("@WhsID",WhsID),
                            new SqlParameter("@OrderID",OrderID),new SqlParameter("@CorpID",corpId)
   
                        };
                // Both tables have a DetailID column, so the two are aliased apart: DetailID is
                // the order detail's and WhsDetailID is the warehouse detail's. The outer select
                // leaves RowIndex out.
                strSql = string.Format(
                    "select  ItemID,AmountIn,WhsOut,WhsIn,CurAmount,DetailID,WhsDetailID from (select row_number() over ({0}) as RowIndex,[PuOrderDetail].ItemID as ItemID,[PuOrderDetail].AmountIn as AmountIn,[PuOrderDetail].WhsIn as WhsIn,[PuOrderDetail].WhsOut as WhsOut,  [WhWhsDetail].AmountIn as CurAmount,[PuOrderDetail].DetailID as DetailID, [WhWhsDetail].DetailID as WhsDetailID   from [WhWhsDetail] inner join [PuOrderDetail] on [WhWhsDetail].ItemID=[PuOrderDetail] .ItemID where [WhWhsDetail].WhsID=@WhsID and  [PuOrderDetail].OrderID=@OrderID and [WhWhsDetail].CorpID=@CorpID   ) as t where t.RowIndex between @RowStart and  @RowEnd"
                       , orderString
                        );

                DataTable infoTable = DbHelper.ExecuteDataTable(Global.ConnStr, strSql, paras);

                response.data = JsonConvert.SerializeObject(infoTable, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = count;
                response.columnCount = infoTable.Columns.Count;

            }
            catch (SqlException sqlex)
            {
                // A SQL error reaches the caller as a plain Exception that carries only the
                // message text, and no response is returned.
                throw new Exception(sqlex.Message);
            }
            return response;
        }
        /// <summary>
        /// Takes an XML PageRequest. Its strWhere and strOrder JSON become the dictionaries that
        /// the protected overload reads.
        /// </summary>
        public PageResponse EditViewMaterialCk(string requestXml)
        {
            PageResponse pageResponse = new PageResponse();
            var pageRequest = Serializer<PageRequest>.DeserializeFromXml(requestXml);
            int pageIndex = pageRequest.pageIndex;
            int pageSize = pageRequest.pageSize;
            int corpId = pageRequest.corpId;
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(pageRequest.strWhere);
            Dictionary<string, object> orderDic = ParshHelper.JObjectToDictionaty(pageRequest.strOrder);
            return EditViewMaterialCk(pageIndex, pageSize, corpId, whereDic, orderDic);

        }
        /// <summary>
        /// Pages the detail rows of one warehouse document whose items are BOM items of one
        /// production plan, joined on [WhWhsDetail].ItemID = [PdPlanBom].BomItemID. whereDic must
        /// hold PlanNum and WhsID, and a missing key throws past the SqlException handler.
        /// </summary>
        protected PageResponse EditViewMaterialCk(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();
            
            try
            {
                string PlanNum = Convert.ToString(whereDic["PlanNum"]);
                int WhsID =  Convert.ToInt32( whereDic["WhsID"]);
                FileHelper.WriteFile("调试:PlanNum=" + PlanNum + "  " + "WhsID=" + WhsID);
                //组合SQL语句
                //--取得PlanID
                string strSql = "select PlanID from [PdPlan] where PlanNum=@PlanNum and CorpID=@CorpID";
                // The joins filter [PdPlanBom] by PlanID, so the plan number from the request is
                // resolved to its ID within the corp first.
                int planId = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, new SqlParameter[] { new SqlParameter("@PlanNum", PlanNum), new SqlParameter("@CorpID", corpId) });
                FileHelper.WriteFile("planId= " + planId);
                //order by 子句
                string orderString = ParshHelper.CreateOrderText(orderDic);
                if (orderString == string.Empty)
                {
                    orderString = "order by  [WhWhsDetail].iDateAdd DESC";
                }

                //---------------------参数赋值
                SqlParameter[] paras = new SqlParameter[] { 
                            new SqlParameter("@WhsID",WhsID),new SqlParameter("@PlanID",planId),new SqlParameter("@CorpID",corpId)
   
                        };
                //--------------------1获取总条数
                strSql = string.Format( "select count(0)  from [WhWhsDetail] inner join [PdPlanBom] on [WhWhsDetail].ItemID=[PdPlanBom].BomItemID where [WhWhsDetail].WhsID=@WhsID and  [PdPlanBom].PlanID=@PlanID and [WhWhsDetail].CorpID=@CorpID  ");
                int count = 0;
                FileHelper.WriteFile("SQL:" + strSql);
                // The count and the page query share the same join and where clause, so rowCount
                // equals the number of rows reachable by paging.
                count = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, paras);
                //----------------如果totalCount小于等于零，则返回空
                if (count <= 0)
                {
                    response.rowCount = 0;
                    response.columnCount = 0;
                    response.message ="";
                    response.statusCode = "ok";
                    return response;              

                }

                //--------------------2，根据页索引,取得当前页的所有记录

                //--开始行
                int RowStart = pageSize * (pageIndex - 1) + 1;
                if (pageIndex <= 0) { RowStart = 1; }
                //--结束行
                int RowEnd = RowStart + pageSize - 1;
                //---------------------参数赋值
                paras = new SqlParameter[] { 
                            new SqlParameter("@RowStart",RowStart),new SqlParameter("@RowEnd",RowEnd),new SqlParameter("@WhsID",WhsID),
                            new SqlParameter("@PlanID",planId),new SqlParameter("@CorpID",corpId)
   
                        };
                // This view returns BomAmount and takes CurAmount from the detail's AmountOut.
                // BomDetailID and WhsDetailID keep the two tables' DetailID columns apart.
                strSql = string.Format(
                    "select  ItemID,BomAmount,BomOut,BomIn,CurAmount,BomDetailID,WhsDetailID from (select row_number() over ({0}) as RowIndex,[PdPlanBom].BomItemID as ItemID,[PdPlanBom].BomAmount as BomAmount,[PdPlanBom].BomOut as BomOut,[PdPlanBom].BomIn as BomIn,  [WhWhsDetail].AmountOut as CurAmount,[PdPlanBom].DetailID as BomDetailID, [WhWhsDetail].DetailID as WhsDetailID   from [WhWhsDetail] inner join [PdPlanBom] on [WhWhsDetail].ItemID=[PdPlanBom] .BomItemID where [WhWhsDetail].WhsID=@WhsID and  [PdPlanBom].PlanID=@PlanID and [WhWhsDetail].CorpID=@CorpID   ) as t where t.RowIndex between @RowStart and  @RowEnd"
                       , orderString
                        );

                DataTable infoTable = DbHelper.ExecuteDataTable(Global.ConnStr, strSql, paras);

                response.data = JsonConvert.SerializeObject(infoTable, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = count;
                response.columnCount = infoTable.Columns.Count;

            }
            catch (SqlException sqlex)
            {
                // As in the other views, only SqlException is converted, and it keeps just its
                // message.
                throw new Exception(sqlex.Message);
            }
            return response;
        }
        /// <summary>
        /// Takes an XML PageRequest and forwards its page settings and parsed where and order
        /// dictionaries.
        /// </summary>
        public PageResponse EditViewMaterialRk(string requestXml)
        {
            PageResponse pageResponse = new PageResponse();
            var pageRequest = Serializer<PageRequest>.DeserializeFromXml(requestXml);
            int pageIndex = pageRequest.pageIndex;
            int pageSize = pageRequest.pageSize;
            int corpId = pageRequest.corpId;
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(pageRequest.strWhere);
            Dictionary<string, object> orderDic = ParshHelper.JObjectToDictionaty(pageRequest.strOrder);
            return EditViewMaterialRk(pageIndex, pageSize, corpId, whereDic, orderDic);

        }
        /// <summary>
        /// Uses the same plan and BOM join as EditViewMaterialCk. The differences are that
        /// CurAmount comes from the detail's AmountIn and BomAmount is not selected. whereDic must
        /// hold PlanNum and WhsID.
        /// </summary>
        protected PageResponse EditViewMaterialRk(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();
           
            try
            {
                string PlanNum = Convert.ToString(whereDic["PlanNum"]);
                int WhsID =  Convert.ToInt32( whereDic["WhsID"]);
                FileHelper.WriteFile("调试:PlanNum=" + PlanNum + "  " + "WhsID=" + WhsID);
                //组合SQL语句
                //--取得PlanID
                string strSql = "select PlanID from [PdPlan] where PlanNum=@PlanNum and CorpID=@CorpID";
                // The plan number is resolved to PlanID before the join, scoped to the caller's
                // corp.
                int planId = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, new SqlParameter[] { new SqlParameter("@PlanNum", PlanNum), new SqlParameter("@CorpID", corpId) });
                FileHelper.WriteFile("planId= " + planId);
                //order by 子句
                string orderString = ParshHelper.CreateOrderText(orderDic);
                if (orderString == string.Empty)
                {
                    orderString = "order by  [WhWhsDetail].iDateAdd DESC";
                }

                //---------------------参数赋值
                SqlParameter[] paras = new SqlParameter[] { 
                            new SqlParameter("@WhsID",WhsID),new SqlParameter("@PlanID",planId),new SqlParameter("@CorpID",corpId)
   
                        };
                //--------------------1获取总条数
                strSql = string.Format("select count(0)  from [WhWhsDetail] inner join [PdPlanBom] on [WhWhsDetail].ItemID=[PdPlanBom].BomItemID where [WhWhsDetail].WhsID=@WhsID and  [PdPlanBom].PlanID=@PlanID and [WhWhsDetail].CorpID=@CorpID  ");
                int count = 0;
                FileHelper.WriteFile("SQL:" + strSql);
                // The count repeats the page query's join and filters, so the two stay consistent.
                count = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, paras);
                //----------------如果totalCount小于等于零，则返回空
                if (count <= 0)
                {
                    response.rowCount = 0;
                    response.columnCount = 0;
                    response.message ="";
                    response.statusCode = "ok";
                    return response;              

                }

                //--------------------2，根据页索引,取得当前页的所有记录

                //--开始行
                int RowStart = pageSize * (pageIndex - 1) + 1;
                if (pageIndex <= 0) { RowStart = 1; }
                //--结束行
                int RowEnd = RowStart + pageSize - 1;
                //---------------------参数赋值
                paras = new SqlParameter[] { 
                            new SqlParameter("@RowStart",RowStart),new SqlParameter("@RowEnd",RowEnd),new SqlParameter("@WhsID",WhsID),
                            new SqlParameter("@PlanID",planId),new SqlParameter("@CorpID",corpId)
   
                        };
                // The selected columns leave out BomAmount. CurAmount here is
                // [WhWhsDetail].AmountIn, not AmountOut.
                strSql = string.Format(
                    "select  ItemID,BomOut,BomIn,CurAmount,BomDetailID,WhsDetailID from (select row_number() over ({0}) as RowIndex,[PdPlanBom].BomItemID as ItemID,[PdPlanBom].BomOut as BomOut,[PdPlanBom].BomIn as BomIn,  [WhWhsDetail].AmountIn as CurAmount,[PdPlanBom].DetailID as BomDetailID, [WhWhsDetail].DetailID as WhsDetailID   from [WhWhsDetail] inner join [PdPlanBom] on [WhWhsDetail].ItemID=[PdPlanBom] .BomItemID where [WhWhsDetail].WhsID=@WhsID and  [PdPlanBom].PlanID=@PlanID and [WhWhsDetail].CorpID=@CorpID   ) as t where t.RowIndex between @RowStart and  @RowEnd"
                       , orderString
                        );

                DataTable infoTable = DbHelper.ExecuteDataTable(Global.ConnStr, strSql, paras);

                response.data = JsonConvert.SerializeObject(infoTable, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = count;
                response.columnCount = infoTable.Columns.Count;

            }
            catch (SqlException sqlex)
            {
                throw new Exception(sqlex.Message);
            }
            return response;
        }
        /// <summary>
        /// Takes an XML PageRequest and hands the parsed dictionaries to the protected overload.
        /// </summary>
        public PageResponse EditViewLadingCk(string requestXml)
        {
            PageResponse pageResponse = new PageResponse();
            var pageRequest = Serializer<PageRequest>.DeserializeFromXml(requestXml);
            int pageIndex = pageRequest.pageIndex;
            int pageSize = pageRequest.pageSize;
            int corpId = pageRequest.corpId;
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(pageRequest.strWhere);
            Dictionary<string, object> orderDic = ParshHelper.JObjectToDictionaty(pageRequest.strOrder);
            return EditViewLadingCk(pageIndex, pageSize, corpId, whereDic, orderDic);

        }
        /// <summary>
        /// Pages warehouse detail rows that match any filters in whereDic, each paired with its
        /// item's StockNow from [WhItem] and the detail's AmountOut. The filter comes straight from
        /// whereDic through CreateWhereText, and the corp entry is added to the caller's
        /// dictionary, so that dictionary is changed by the call.
        /// </summary>
        protected PageResponse EditViewLadingCk(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();
           
            //where参数 条件:加入查询条件
            whereDic["[WhWhsDetail].CorpID="] = corpId;
            // The corp key is qualified with [WhWhsDetail] because the page query also joins
            // [WhItem], which has its own CorpID column. An unqualified name would be ambiguous
            // there.
            string whereString = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            //order by 子句
            string orderString = ParshHelper.CreateOrderText(orderDic);
            if (orderString == string.Empty)
            {
                orderString = "order by  [WhWhsDetail].iDateAdd DESC";
            }
            
            //--------------------1获取总条数
            string strSql = string.Format( "select count(0)  from [WhWhsDetail] {0}", whereString);
            int count = 0;
            FileHelper.WriteFile("SQL:"+strSql);
            // The count reads [WhWhsDetail] on its own, while the page query adds the [WhItem]
            // join, and both reuse whereString. Every filter key must therefore resolve against
            // [WhWhsDetail] without the join.
            count = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, whereParas);
            //----------------如果totalCount小于等于零，则返回空
            if (count <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 0;
                response.message ="";
                response.statusCode = "ok";
                return response;              

            }

            //--------------------2，根据页索引,取得当前页的所有记录

            //--开始行
            int RowStart = pageSize * (pageIndex - 1) + 1;
            // A pageIndex of 0 or below is treated as page 1. Example: pageIndex 0 and pageSize 10
            // give rows 1 to 10.
            if (pageIndex <= 0) { RowStart = 1; }
            //--结束行
            int RowEnd = RowStart + pageSize - 1;
            //---------------------参数赋值
            SqlParameter[] paras = new SqlParameter[] { 
                        new SqlParameter("@RowStart",RowStart),new SqlParameter("@RowEnd",RowEnd)

                    };
            // whereString goes after the join inside the inner query, and orderString goes into
            // row_number(), so filtering and ordering both happen before the row window is cut.
            strSql = string.Format(
                "select  ItemID,StockNow,AmountOut,DetailID from (select row_number() over ({0}) as RowIndex,[WhItem].ItemID as ItemID,[WhItem].StockNow as StockNow,[WhWhsDetail].AmountOut as AmountOut,[WhWhsDetail].DetailID as DetailID   from [WhWhsDetail] inner join [WhItem] on [WhWhsDetail].ItemID=[WhItem].ItemID {1}  ) as t where t.RowIndex between @RowStart and  @RowEnd"
                   , orderString, whereString
                    );

            try
            {
                // The window parameters and the filter parameters from the earlier CreateWhereText
                // call form one array, so the page sees the same filter values as the count.
                DataTable infoTable = DbHelper.ExecuteDataTable(Global.ConnStr, strSql, paras.Concat(whereParas).ToArray());

                response.data = JsonConvert.SerializeObject(infoTable, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = count;
                response.columnCount = infoTable.Columns.Count;

            }
            catch (SqlException sqlex)
            {
                throw new Exception(sqlex.Message);
            }
            return response;
        }
        /// <summary>
        /// Takes an XML PageRequest and forwards it to the protected EditViewLadingRk.
        /// </summary>
        public PageResponse EditViewLadingRk(string requestXml)
        {
            PageResponse pageResponse = new PageResponse();
            var pageRequest = Serializer<PageRequest>.DeserializeFromXml(requestXml);
            int pageIndex = pageRequest.pageIndex;
            int pageSize = pageRequest.pageSize;
            int corpId = pageRequest.corpId;
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(pageRequest.strWhere);
            Dictionary<string, object> orderDic = ParshHelper.JObjectToDictionaty(pageRequest.strOrder);
            return EditViewLadingRk(pageIndex, pageSize, corpId, whereDic, orderDic);

        }
        /// <summary>
        /// Works the same as EditViewLadingCk, except that the detail's AmountIn is returned in
        /// place of AmountOut. It too qualifies the corp key and changes the caller's whereDic.
        /// </summary>
        protected PageResponse EditViewLadingRk(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();
           
            //where参数 条件:加入查询条件
            whereDic["[WhWhsDetail].CorpID="] = corpId;
            // The corp key carries the [WhWhsDetail] prefix so that it stays unambiguous once
            // [WhItem] is joined.
            string whereString = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            //order by 子句
            string orderString = ParshHelper.CreateOrderText(orderDic);
            if (orderString == string.Empty)
            {
                orderString = "order by  [WhWhsDetail].iDateAdd DESC";
            }
            
            //--------------------1获取总条数
            string strSql = string.Format( "select count(0)  from [WhWhsDetail] {0}", whereString);
            int count = 0;
            FileHelper.WriteFile("SQL:" + strSql);
            // The count covers [WhWhsDetail] alone with the same filters, so filter keys must not
            // depend on the [WhItem] join.
            count = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, whereParas);
            //----------------如果totalCount小于等于零，则返回空
            if (count <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 0;
                response.message ="";
                response.statusCode = "ok";
                return response;              

            }

            //--------------------2，根据页索引,取得当前页的所有记录

            //--开始行
            int RowStart = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0) { RowStart = 1; }
            //--结束行
            int RowEnd = RowStart + pageSize - 1;
            //---------------------参数赋值
            SqlParameter[] paras = new SqlParameter[] { 
                        new SqlParameter("@RowStart",RowStart),new SqlParameter("@RowEnd",RowEnd)

                    };
            // The inner query filters the joined rows and numbers them in the chosen order. The
            // outer query keeps only RowStart to RowEnd.
            strSql = string.Format(
                "select  ItemID,StockNow,AmountIn,DetailID from (select row_number() over ({0}) as RowIndex,[WhItem].ItemID as ItemID,[WhItem].StockNow as StockNow,[WhWhsDetail].AmountIn as AmountIn,[WhWhsDetail].DetailID as DetailID   from [WhWhsDetail] inner join [WhItem] on [WhWhsDetail].ItemID=[WhItem].ItemID {1}  ) as t where t.RowIndex between @RowStart and  @RowEnd"
                   , orderString, whereString
                    );

            try
            {
                DataTable infoTable = DbHelper.ExecuteDataTable(Global.ConnStr, strSql, paras.Concat(whereParas).ToArray());

                response.data = JsonConvert.SerializeObject(infoTable, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = count;
                response.columnCount = infoTable.Columns.Count;

            }
            catch (SqlException sqlex)
            {
                throw new Exception(sqlex.Message);
            }
            return response;
        }
        /// <summary>
        /// Takes an XML EditRequest and passes its data JSON and corpId to the protected overload.
        /// </summary>
        public EditResponse EditDeleteLadingCk(string requestXml)
        {
            EditResponse response = new EditResponse();
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = request.data;
            int corpId = request.corpId;
            return this.EditDeleteLadingCk(recordJson, corpId);
        }

        /// <summary>
        /// Deletes one outbound detail row and adds its AmountOut back to the item's stock. The
        /// JSON must hold DetailID and ItemID. ItemID is taken from the request, not from the
        /// deleted row, so it must name that row's item.
        /// </summary>
        protected EditResponse EditDeleteLadingCk(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
           
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                //--------------获取此条出库记录的数量，删除该记录后把数量加回对应物料库存
                int detailId = Convert.ToInt32(dic["DetailID"]);
                int itemId = Convert.ToInt32(dic["ItemID"]);
                // The amount is read before the delete, because the row, and its AmountOut with
                // it, no longer exists afterwards.
                string strSql = string.Format("select AmountOut from [WhWhsDetail] where DetailID={0} and CorpID={1}", detailId, corpId);
                float stockCount = DbHelper.ExecuteScalar<float>(Global.ConnStr, strSql);               
                //------------删除操作
                using (TransactionScope scope = new TransactionScope()) {
                // Connections opened inside the scope enlist in it by default. The delete and the
                // stock update therefore commit together only when Complete is reached, and an
                // exception skips Complete and rolls both back.
                SqlParameter[] paras = new SqlParameter[] { 
                            new SqlParameter("@DetailID",detailId),new SqlParameter("@CorpID",corpId)
   
                        };
                strSql = "delete  from [WhWhsDetail]   where DetailID=@DetailID and CorpID=@CorpID ";
                int row = DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, paras);
                // Stock is changed only when a row was actually deleted. Zero rows, from a wrong
                // DetailID or another corp's row, give an error response and change nothing.
                if (row >= 1)
                {
                    //---------已删除增加对应物料库存
                    paras = new SqlParameter[] { 
                            new SqlParameter("@ItemID",itemId),new SqlParameter("@StockNow",stockCount),new SqlParameter("@iDateMod",DateTime.Now),new SqlParameter("@CorpID",corpId)
   
                        };
                    // Example: AmountOut 5 and StockNow 20 leave StockNow at 25 after the delete.
                    strSql = "update [WhItem] set StockNow+=@StockNow,iDateMod=@iDateMod where ItemID=@ItemID and CorpID=@CorpID";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, paras);
                     response.message = "已执行删除操作。";
                     response.statusCode = "ok";
                }
                else
                {
                    response.message = "删除操作错误。";
                    response.statusCode = "error";
                }
               
                // Complete runs on both branches. On the zero-row branch nothing was written, so
                // committing changes nothing.
                scope.Complete();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing DetailID or ItemID key, ends here with the full
                // exception text and an error status. A failure inside the scope leaves it without
                // Complete.
                response.message = "更新异常 :  " + ex.ToString();
                response.statusCode = "error";
            }
            return response;
        }

        /// <summary>
        /// Takes an XML EditRequest and forwards its data JSON and corpId.
        /// </summary>
        public EditResponse EditDeleteLadingRk(string requestXml)
        {
            EditResponse response = new EditResponse();
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = request.data;
            int corpId = request.corpId;
            return this.EditDeleteLadingRk(recordJson, corpId);
        }
        /// <summary>
        /// Mirrors EditDeleteLadingCk for inbound rows: the deleted row's AmountIn is subtracted
        /// from the item's StockNow. The JSON must hold DetailID and ItemID, and ItemID must name
        /// the deleted row's item.
        /// </summary>
        protected EditResponse EditDeleteLadingRk(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
           
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                //--------------获取此条入库记录的数量，删除该记录后从对应物料库存中扣减
                int detailId = Convert.ToInt32(dic["DetailID"]);
                int itemId = Convert.ToInt32(dic["ItemID"]);
                string strSql = string.Format("select AmountIn from [WhWhsDetail] where DetailID={0} and CorpID={1}", detailId, corpId);
                // AmountIn has to be read while the row still exists, which is before the
                // transaction deletes it.
                float stockCount = DbHelper.ExecuteScalar<float>(Global.ConnStr, strSql);               
                //------------删除操作
                using (TransactionScope scope = new TransactionScope()) {
                SqlParameter[] paras = new SqlParameter[] { 
                            new SqlParameter("@DetailID",detailId),new SqlParameter("@CorpID",corpId)
   
                        };
                strSql = "delete  from [WhWhsDetail]   where DetailID=@DetailID and CorpID=@CorpID ";
                // The delete and the stock change share the scope, so they commit or roll back
                // together.
                int row = DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, paras);
                if (row >= 1)
                {
                    //---------已删除减少对应物料库存
                    paras = new SqlParameter[] { 
                            new SqlParameter("@ItemID",itemId),new SqlParameter("@StockNow",stockCount),new SqlParameter("@iDateMod",DateTime.Now),new SqlParameter("@CorpID",corpId)
   
                        };
                    // Example: StockNow 20 and AmountIn 5 leave StockNow at 15.
                    strSql = "update [WhItem] set StockNow-=@StockNow,iDateMod=@iDateMod where ItemID=@ItemID and CorpID=@CorpID";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, paras);
                     response.message = "已执行删除操作。";
                     response.statusCode = "ok";
                }
                else
                {
                    response.message = "删除操作错误。";
                    response.statusCode = "error";
                }
               
                // Complete is reached on both branches. When no row was deleted, the scope holds
                // no changes.
                scope.Complete();
                }
            }
            catch (Exception ex)
            {
                // Failures from any step, including the key lookups in the JSON, come back as an
                // error response with the full exception text.
                response.message = "更新异常 :  " + ex.ToString();
                response.statusCode = "error";
            }
            return response;
        }
        /// <summary>
        /// 作废仓库单据
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public EditResponse DeleteProduceRk(string requestXml)
        {
            // Deserializes the XML EditRequest and passes its data JSON and corpId to the
            // protected overload.
            EditResponse response = new EditResponse();
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = request.data;
            int corpId = request.corpId;
            return this.DeleteProduceRk(recordJson, corpId);
        }
        /// <summary>
        /// 作废仓库单据
        /// </summary>
        /// <param name="recordJson"></param>
        /// <param name="corpId"></param>
        /// <returns></returns>
        protected EditResponse DeleteProduceRk(string recordJson, int corpId)
        {
            // Voids a whole warehouse document. It deletes the [WhWhs] header by WhsID, reverses
            // its detail rows' AmountIn against item stock and against the plan found through
            // LinkNum, and then deletes the details. The JSON must hold LinkNum, which is used as
            // the plan number, and WhsID.
            EditResponse response = new EditResponse();
           
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                string planNum = Convert.ToString(dic["LinkNum"]);
                int whsId =Convert.ToInt32(dic["WhsID"]);
                FileHelper.WriteFile("开始删除........ ");

                using (TransactionScope scope = new TransactionScope()) {
                // The header delete runs first and gates the rest. If no header row matched, the
                // details and totals are left as they are and an error is returned.
                string strSql = string.Format("delete [WhWhs] where WhsID={0} and CorpID={1}", whsId, corpId);
                int row = DbHelper.ExecuteNonQuery(Global.ConnStr, strSql);
                FileHelper.WriteFile("删除完成,返回状态="+row);
                if (row >= 1)
                {
                    //根据计划单号取得计划单ID
                    SqlParameter[] paras = new SqlParameter[] { 
                                   
                                    new SqlParameter("@PlanNum",planNum),new SqlParameter("@CorpID",corpId)
                                };
                    strSql = string.Format("select PlanID from [PdPlan] where PlanNum=@PlanNum and CorpID=@CorpID");
                    // LinkNum is matched against PdPlan.PlanNum within the corp to find the plan
                    // whose PlanIn is reduced below.
                    int planId = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, paras);
                    //--------减少仓库对应物料的库存数量
                    paras = new SqlParameter[] { 
                            new SqlParameter("@WhsID",whsId),
                            new SqlParameter("@iDateMod",DateTime.Now),new SqlParameter("@CorpID",corpId)
   
                        };
                    // Each item on the document loses the detail's AmountIn from StockNow. Both
                    // tables are held to the caller's corp. Example: AmountIn 8 and StockNow 30
                    // leave StockNow at 22.
                    strSql = "update [WhItem] set [WhItem].StockNow-=[WhWhsDetail].AmountIn,[WhItem].iDateMod=@iDateMod from [WhItem] inner join [WhWhsDetail] on [WhItem].ItemID=[WhWhsDetail].ItemID where [WhWhsDetail].WhsID=@WhsID and [WhWhsDetail].CorpID=@CorpID and [WhItem].CorpID=@CorpID";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, paras);
                    //---------减少计划单的对应物料计入数量
                    paras = new SqlParameter[] { 
                            new SqlParameter("@PlanID",planId),
                            new SqlParameter("@WhsID",whsId),
                            new SqlParameter("@iDateMod",DateTime.Now),new SqlParameter("@CorpID",corpId)
   
                        };
                    // PlanIn is reduced only where the plan's ItemID equals a detail row's ItemID,
                    // so only detail rows for the plan's own item count toward it.
                    strSql = "update [PdPlan] set [PdPlan].PlanIn-=[WhWhsDetail].AmountIn,[PdPlan].iDateMod=@iDateMod from [PdPlan] inner join [WhWhsDetail] on [PdPlan].ItemID=[WhWhsDetail].ItemID where [WhWhsDetail].WhsID=@WhsID and [PdPlan].PlanID=@PlanID and[WhWhsDetail].CorpID=@CorpID and [PdPlan].CorpID=@CorpID";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, paras);
                    //删除物料详情
                    paras = new SqlParameter[] { 
                            new SqlParameter("@WhsID",whsId),new SqlParameter("@CorpID",corpId)
   
                        };
                    // The details are deleted last because both updates above read AmountIn
                    // through a join on them. Deleting them earlier would leave nothing to
                    // subtract.
                    strSql = "delete [WhWhsDetail] where WhsID=@WhsID and CorpID=@CorpID";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, paras);

                    response.message = "";
                    response.statusCode = "ok";
                }
                else 
                {
                    response.message = "新增失败，没有找到对应数据";
                    response.statusCode = "error";
                
                }
               
                // All four statements commit together here. An exception before this line leaves
                // the scope without Complete, and the enlisted work rolls back.
                scope.Complete();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a missing LinkNum or WhsID key, becomes an error
                // response with the full exception text.
                response.message = "新增异常 :  " + ex.ToString();
                response.statusCode = "error";
            }
            return response;
        }
    }
}
