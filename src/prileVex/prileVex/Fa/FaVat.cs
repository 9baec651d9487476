/*
 * Records tax-invoice entries in the FaVat table and keeps the VatIn and VatOut totals of the
 * linked sales or purchase order in step with them. A static factory picks a client-specific
 * subclass of the abstract base. The base takes requests either as XML that wraps a JSON record
 * and a company id, or as that JSON and id directly, and scopes every statement to the company.
 * Each insert, amount edit or delete of a FaVat row runs its own statement first, then passes the
 * signed change in tax to the order named by LinkNum. Input entries fill VatIn and leave VatOut at
 * zero, while the Cp paths do the reverse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using prileVex.Helper;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Data;
namespace prileVex.Fa
{
  /// <summary>
  /// Maps a client name to a concrete Vat subclass. "PC" and "Phone" are matched exactly and
  /// case-sensitively, and any other value, null included, falls to the default and yields PcVat,
  /// so callers always get a non-null instance.
  /// </summary>
  class VatFactory
    {
        /// <summary>
        /// 根据传值的客户端，创建代应类工厂
        /// </summary>
        /// <param name="pdClient">客户端</param>
        /// <returns></returns>
        public static Vat CreateInstance(string pdClient)
        {
           
            Vat m = null;

            switch (pdClient)
            {
                case "PC":

                    m = new PcVat();
                    break;
                case "Phone":
                    //手机
                    m = new PhoneVat();
                    break;
                default:
                    m = new PcVat();
                    break;
            }
            return m;
        }

    }
  /// <summary>
  /// 税票操作基类
  /// </summary>
    abstract class Vat : BaseService
    {

        /// <summary>
        /// 更新销售订单和采购订单的税额
        /// </summary>
        /// <param name="orderNum">订单号</param>
        /// <param name="vatOut">销项税</param>
        /// <param name="vatIn">进项税</param>
        /// <param name="corpId">公司id</param>
        public void stateSaPuOrder_Vat(string orderNum, double vatOut, double vatIn, int corpId)
        {
            // One parameter array serves both target tables, since the SaOrder and PuOrder
            // statements below use the same column and parameter names.
            SqlParameter[] p ={
             new SqlParameter("@VatOut",vatOut),
                      new SqlParameter("@VatIn",vatIn),
                                new SqlParameter("@OrderNum",orderNum),
                                new SqlParameter("@iDateMod",DateTime.Now),
                              new SqlParameter("@CorpID",corpId)
                            };
            string sql = "";
            // The first two characters decide the target table. A value shorter than two
            // characters is compared whole, so "X" or "" goes to PuOrder, and a null orderNum
            // throws before any SQL runs.
            string orderType = orderNum.Length >= 2 ? orderNum.Substring(0, 2) : orderNum;
            // "XS" and "XT" prefixes go to the sales-order table. For example "XS2001" updates
            // SaOrder, while "CG2001" or any other prefix updates PuOrder.
            if (orderType == "XS" || orderType == "XT")
            {

                // The columns are incremented rather than assigned, so callers pass deltas: a
                // positive amount adds tax, a negative one removes it, and 0 leaves that column as
                // it was.
                sql = @"update [SaOrder]  set  VatOut+=@VatOut,VatIn+=@VatIn,iDateMod=@iDateMod where  OrderNum=@OrderNum and CorpID=@CorpID ";

            }
            else
            {
                sql = @"update [PuOrder]  set  VatOut+=@VatOut,VatIn+=@VatIn,iDateMod=@iDateMod where  OrderNum=@OrderNum and CorpID=@CorpID ";

            }
            // The affected-row count is discarded, so an order number that matches no row in the
            // chosen table changes nothing and raises no error.
            DbHelper.ExecuteNonQuery(Global.ConnStr, sql, p);
        }
        /// <summary>
        /// 分页数据
        /// </summary>
        /// <param name="pageIndex">当前页索引</param>
        /// <param name="pageSize">每页显示的记录数</param>
        /// <param name="corpId">企业id</param>
        /// <param name="whereDic">where条件字典</param>
        /// <param name="orderDic">order条件字典</param>
        /// <returns></returns>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            //处理分页
            PageResponse response = new PageResponse();
            // This overwrites any company filter the caller supplied and changes the caller's
            // dictionary, so both the count query and the page query are limited to this company.
            whereDic["CorpID="] = corpId;
            // The same where text and parameter set feed both the count query and the page query,
            // so the total and the page agree on which rows qualify.
            String where = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            String orderText = ParshHelper.CreateOrderText(orderDic);
            // With no requested order, rows are numbered newest VatDate first. Some order text is
            // needed because ROW_NUMBER requires an ORDER BY inside its OVER clause.
            if (orderText == string.Empty)
            {
                orderText = "order by  VatDate Desc";
            }

            // The count uses the same filter as the page query, and the statement text is written
            // to the log file before it runs.
            string getCountSql = string.Format("select count(0)  from [FaVat] {0}", where);
            int r = 0;
            FileHelper.WriteFile("SQL:" + getCountSql);
            // The total is taken before paging so the response can report every matching row, not
            // just the rows on this page.
            r = DbHelper.ExecuteScalar<Int32>(Global.ConnStr, getCountSql, whereParas);
            // An empty result returns early with no data set. columnCount is fixed at 12, which
            // matches the column list of the page query.
            if (r <= 0)
            {
                //没找到记录
                response.rowCount = 0;
                response.columnCount = 12;
                response.message = "";
                response.statusCode = "ok";
                return response;

            }
            // Rows are numbered from 1, so page 3 with size 10 gives RowStart 10*2+1 = 21 and
            // RowEnd 30.
            int RowStart = pageSize * (pageIndex - 1) + 1;
            // A page index of 0 or below would give a start at or before zero (index 0 with size
            // 10 gives -9), so the start is pinned to row 1 and that request returns rows 1 to 10.
            if (pageIndex <= 0)
                RowStart = 1;
            int RowEnd = RowStart + pageSize - 1;
            SqlParameter[] _params ={ 
                                     
                                      new SqlParameter("@RowStart",RowStart),
                                      new SqlParameter("@RowEnd",RowEnd)
                                  };
            // The variable is reused for the page query. The inner query numbers every matching
            // row in the chosen order, and the outer filter keeps the inclusive range RowStart
            // through RowEnd and returns the twelve listed columns.
            getCountSql = string.Format("select   VatDate,VatTagID,VatIn,VatOut,VatNum,UnitID,LinkNum,VatChk,UserAdd,iDateAdd,VatID,VatAbout  from (select row_number() over ({0}) as row_num,* from [FaVat] {1}  ) t where row_num  between @RowStart and  @RowEnd", orderText, where);

            try
            {
                // The paging parameters come first and the where parameters follow. The count
                // query took only the where parameters because it has no range.
                DataTable dtPage = DbHelper.ExecuteDataTable(Global.ConnStr, getCountSql, _params.Concat(whereParas).ToArray());
                //把系统的datatable序列化json数据
                response.data = JsonConvert.SerializeObject(dtPage, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = r;
                // rowCount is the full total from the count query, while columnCount is read from
                // the table that came back.
                response.columnCount = dtPage.Columns.Count;

            }
            catch (SqlException e)
            {

                // Only SqlException is caught here, and it is rethrown as a plain Exception that
                // carries just the message. Other failures, and any failure of the count query
                // above, propagate unchanged.
                throw new Exception(e.Message);
            }


            return response;
        }
        /// <summary>
        /// 查看单据
        /// </summary>
        /// <param name="whereDic">字段</param>
        /// <param name="corpId">公司id</param>
        /// <returns></returns>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse response = new ViewResponse();
            try
            {
                // As in Page, the company filter is forced onto the caller's dictionary, so the
                // lookup is limited to this company.
                whereDic["CorpID="] = corpId;
                string where = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

                // top(1) returns at most one row even when the conditions match several. No match
                // gives an empty table, and the response still reports ok.
                string sql = string.Format("select top(1) * from [FAVat] {0} ", where);
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, sql, whereParas);

                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());

                response.message = "";
                response.statusCode = "ok";
            }
            catch (Exception ex)
            {
                // Unlike Page, failures inside this try become an error response that carries the
                // full exception text, instead of propagating.
                response.message = ex.ToString();
                response.data = "";
                response.statusCode = "error";
            }
            return response;
        }
        /// <summary>
        /// 更改审核状态
        /// </summary>
        /// <param name="requestXml">更改记录状态的请求xml字符串</param>
        /// <returns>xml字符串</returns>
        public EditResponse EditState(string requestXml)
        {
            EditResponse response = new EditResponse();
            // The XML body becomes an EditRequest whose data holds the JSON record and whose
            // corpId names the company. Both go to the private overload, which does the update.
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = request.data;
            int corpId = request.corpId;
            return EditState(recordJson, corpId);
        }

        /// <summary>
        /// 更改审核状态
        /// </summary>
        /// <param name="recordJson">修改记录jsong</param>
        /// <param name="corpId">企业</param>
        /// <returns></returns>
        private EditResponse EditState(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            // Parsing happens before the try, so malformed JSON raises out of this method instead
            // of becoming an error response.
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                // A missing VatNum or VatChk key throws KeyNotFoundException, and a non-numeric
                // VatChk throws on conversion. Both land in the catch and come back as an error
                // status.
                string VatNum = Convert.ToString(dic["VatNum"]);
                int VatChk = Convert.ToInt32(dic["VatChk"]);

                SqlParameter[] p ={
                                new SqlParameter("@VatNum",VatNum),
                                                      new SqlParameter("@VatChk",VatChk),
                                          new SqlParameter("@iDateMod",DateTime.Now),
                                          new SqlParameter("@CorpID",corpId)
                                        };
                // Matching is by VatNum, not VatID, so every row of this company with that number
                // gets the new check state. Order tax totals are not touched because only the
                // check column changes.
                string sql = @"update [FaVat]  set  iDateMod=@iDateMod,VatChk=@VatChk where  VatNum=@VatNum and CorpID=@CorpID ";

                int result = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, p);

                FileHelper.WriteFile("更新完成=" + result);
                //检查错误号
                if (result >= 1)
                {
                    response.message = "";
                    response.statusCode = "ok";
                }
                else
                {
                    response.message = "更新失败，没有找到对应数据";
                    response.statusCode = "error";
                }
            }
            catch (Exception e)
            {
                response.message = "更新异常 :  " + e.ToString();
                response.statusCode = "error";
            }

            return response;
        }
        /// <summary>
        /// 新增单据
        /// </summary>
        /// <param name="recordJson">条件字段</param>
        /// <param name="corpId">企业Id</param>
        /// <returns></returns>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            //进入新增状态
            try
            {
                // Each of these reads throws if its key is absent or its value can't be converted.
                // The catch turns that into an error response before anything is written.
                DateTime VatDate = Convert.ToDateTime(dic["VatDate"]);
                int VatTagID = Convert.ToInt32(dic["VatTagID"]);
                String LinkNum = Convert.ToString(dic["LinkNum"]);
                int UnitID = Convert.ToInt32(dic["UnitID"]);
                string VatNum = Convert.ToString(dic["VatNum"]);
                // Only the input tax is read from the request. The stored output tax is fixed at 0
                // below, which makes this an input entry.
                float VatIn = Convert.ToSingle(dic["VatIn"]);
                string  userAdd = Convert.ToString(dic["UserAdd"]);
                string VatAbout = Convert.ToString(dic["VatAbout"]);
                

                FileHelper.WriteFile("进入新增状态");
                //获取当前时间和检查状态
                DateTime idatetime = System.DateTime.Now;
                // The initial check state comes from the company's FaVatRpChk system parameter,
                // and a result of 0 is treated as a missing setting.
                int vatChk = SysParameterChk.getSysParameterChk("FaVatRpChk", corpId);
                // Returning here skips both the insert and the order update, so a company without
                // this setting cannot add input entries.
                if (vatChk == 0)
                {
                    response.message = "新增失败，没有找到对应状态数据";
                    response.statusCode = "error";
                    return response;
                }

                // VatDate.Date drops the time of day and Locked starts false. iDateAdd and
                // iDateMod share one timestamp, so a new row shows equal creation and modification
                // times.
                SqlParameter[] p =
                {
                                new SqlParameter("@VatDate",VatDate.Date),
                                      new SqlParameter("@VatTagID",VatTagID),          
                                      new SqlParameter("@VatNum",VatNum),     
                                                          new SqlParameter("@VatOut",Convert.ToSingle(0)),     
                                                        new SqlParameter("@VatIn",VatIn),
                                      new SqlParameter("@VatAbout",VatAbout),

                                      new SqlParameter("@VatChk",vatChk),
                                      new SqlParameter("@LinkNum",LinkNum),
                                      new SqlParameter("@UnitID",UnitID),
                                      new SqlParameter("@Locked",false),              
                                      new SqlParameter("@UserAdd",userAdd),                     
                                      new SqlParameter("@iDateAdd",idatetime),       
                                      new SqlParameter("@iDateMod",idatetime), 
                                      new SqlParameter("@CorpID",corpId)    
                                       
                                   };

                string sql = @"insert into [FaVat] (VatDate,VatTagID,VatNum,VatIn,VatOut,VatAbout,VatChk,LinkNum,UnitID,Locked, UserAdd ,iDateAdd,iDateMod,CorpID)";
                sql += " values (@VatDate,@VatTagID,@VatNum,@VatIn,@VatOut,@VatAbout,@VatChk,@LinkNum,@UnitID,@Locked, @UserAdd,@iDateAdd,@iDateMod,@CorpID)";

                int result = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, p);

                FileHelper.WriteFile("转出新增完成=" + result);
                //检查错误号
                if (result >= 1)
                {
                    // The new input tax goes to the linked order only after the insert reports a
                    // row. For example, VatIn 120 on LinkNum "XS100" raises that sales order's
                    // VatIn by 120 and leaves its VatOut unchanged. The two statements are
                    // separate calls, so if this one throws, the inserted row remains and the
                    // response reports the exception.
                    stateSaPuOrder_Vat(LinkNum, 0.00, VatIn, corpId);
                    response.message = "";
                    response.statusCode = "ok";



                }
                else
                {
                    response.message = "新增失败，没有找到对应数据";
                    response.statusCode = "error";
                }

            }
            catch (Exception e)
            {

                response.message = "更新异常 :  " + e.ToString();
                response.statusCode = "error";
            }
            return response;
        }
        /// <summary>
        /// 删除操作
        /// </summary>
        /// <param name="recordJson">删除条件字段-json格式</param>
        /// <param name="corpId">公司id</param>
        /// <returns>删除结果</returns>
        protected override EditResponse Delete(string recordJson, int corpId)
      {
          EditResponse response = new EditResponse();
          Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
          try
          {
              // VatID picks the single row to remove. A missing or non-numeric value ends in the
              // catch with nothing deleted.
              int id = Convert.ToInt32(dic["VatID"]);
              //先获取，税额和关联单号
              string sql = string.Format("select VatIn,VatOut,LinkNum from [FaVat] where VatID={0} and CorpID={1}", id, corpId);
              // The amounts and link are read before deleting because the reversal below needs the
              // stored values, which are gone once the row is deleted.
              DataRow dr = DbHelper.ExecuteDataRow(Global.ConnStr, sql);
              // Amounts pass through text before conversion, so a NULL column becomes an empty
              // string. That fails to convert and aborts the delete through the catch.
              float vatIn = Convert.ToSingle(dr["VatIn"].ToString());
              float vatOut = Convert.ToSingle(dr["VatOut"].ToString());
              string linkNum = Convert.ToString(dr["LinkNum"].ToString());

              //删除操作
              SqlParameter[] p ={
                                new SqlParameter("@VatID",id),
                                new SqlParameter("@CorpID",corpId)
                                };
              sql = "delete  from [FaVat]   where VatID=@VatID and CorpID=@CorpID ";
              if (DbHelper.ExecuteNonQuery(Global.ConnStr, sql, p) >= 0)
              {
                  // Both stored amounts are negated so the order totals drop by what this entry
                  // added. A row with VatIn 50 and VatOut 0 lowers the linked order's VatIn by 50.
                  stateSaPuOrder_Vat(linkNum, -vatOut, -vatIn, corpId);
                  response.message = "已执行删除操作。";
                  response.statusCode = "ok";
              }
              else
              {
                  response.message = "删除操作错误。";
                  response.statusCode = "error";
              }

          }
          catch (Exception e)
          {
              response.message = "更新异常 :  " + e.ToString();
              response.statusCode = "error";
          }

          return response;
      }
       /// <summary>
        /// 编辑单据
        /// </summary>
        /// <param name="recordJson">条件字段</param>
        /// <param name="corpId">企业Id</param>
        /// <returns></returns>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            //进入更新状态
            try
            {
                DateTime VatDate = Convert.ToDateTime(dic["VatDate"]);
                int VatTagID = Convert.ToInt32(dic["VatTagID"]);
                String VatNum = Convert.ToString(dic["VatNum"]);
                String LinkNum = Convert.ToString(dic["LinkNum"]);
                float VatIn = Convert.ToSingle(dic["VatIn"]);
                int VatID = Convert.ToInt32(dic["VatID"]);
                string VatAbout = Convert.ToString(dic["VatAbout"]);
                // The current input tax is read before the update so the difference can go to the
                // order afterwards. Reading it after the update would give a difference of zero.
                string sql1 = string.Format("select VatIn from [FaVat] where corpId={0} and VatID={1}", corpId,VatID);
                float vatinold = DbHelper.ExecuteScalar<float > (Global.ConnStr, sql1);

                FileHelper.WriteFile("进入更新状态 ");
                //获取当前时间
                DateTime idatetime = System.DateTime.Now;
                SqlParameter[] p =
                {
                                new SqlParameter("@VatDate",VatDate.Date),
                                      new SqlParameter("@VatTagID",VatTagID),       
                                      new SqlParameter("@VatNum",VatNum),           
                                      new SqlParameter("@VatIn",VatIn),
                                      new SqlParameter("@VatAbout",VatAbout),
                                      new SqlParameter("@VatID",VatID),
                                      new SqlParameter("@iDateMod",idatetime),
                                      new SqlParameter("@CorpID",corpId)
                                       
                                   };

                // Only the date, tag, number, input tax and note change. LinkNum, UnitID, VatOut,
                // VatChk and Locked keep their stored values.
                string sql = @"update [FaVat]  set VatDate=@VatDate,VatTagID=@VatTagID,VatNum=@VatNum,VatIn=@VatIn,VatAbout=@VatAbout,iDateMod=@iDateMod where  VatID=@VatID and CorpID=@CorpID ";


                int result = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, p);

                FileHelper.WriteFile("更新完成=" + result);
                //检查错误号
                if (result >= 1)
                {
                    // The order receives only the change: a stored 100 edited to 130 adds 30, and
                    // edited to 80 it adds -20.
                    float ChaValue =VatIn - vatinold;
                    // The difference goes to the LinkNum sent in the request, because this
                    // statement leaves the stored LinkNum unchanged. The two must match for the
                    // order totals to follow the row.
                    stateSaPuOrder_Vat(LinkNum,0.00, ChaValue, corpId);
                    response.message = "";
                    response.statusCode = "ok";
                }
                else
                {
                    response.message = "更新失败，没有找到对应数据";
                    response.statusCode = "error";
                }
            }
            catch (Exception e)
            {
                response.message = "更新异常 :  " + e.ToString();
                response.statusCode = "error";
            }

            return response;
        }
         /// <summary>
        /// 更新转出单据
        /// </summary>
        /// <param name="requestXml">请求xml内容</param>
        /// <returns></returns>
        public EditResponse EditCp(string requestXml)
        {
            EditResponse response = new EditResponse();
            // This uses the same unwrapping as EditState and hands the JSON record and company id
            // to the private overload, which edits the output tax.
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = request.data;
            int corpId = request.corpId;
            return EditCp(recordJson, corpId);
        }
        /// <summary>
        /// 更新转出编辑
        /// </summary>
        /// <param name="recordJson">更新json格式数据</param>
        /// <param name="corpId">公司id</param>
        /// <returns>执行结果</returns>
        private EditResponse EditCp(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            //进入更新状态
            try
            {
                DateTime VatDate = Convert.ToDateTime(dic["VatDate"]);
                int VatTagID = Convert.ToInt32(dic["VatTagID"]);
                String VatNum = Convert.ToString(dic["VatNum"]);
                String LinkNum = Convert.ToString(dic["LinkNum"]);
                float VatOut = Convert.ToSingle(dic["VatOut"]);
                int VatID = Convert.ToInt32(dic["VatID"]);
                string VatAbout = Convert.ToString(dic["VatAbout"]);
                // This mirrors the input-tax edit: the stored VatOut is read first so only the
                // change goes to the order.
                string sql1 = string.Format("select VatOut from [FaVat] where corpId={0} and VatID={1}", corpId, VatID);
                float vatoutold = DbHelper.ExecuteScalar<float>(Global.ConnStr, sql1);

                FileHelper.WriteFile("进入更新状态 ");
                //获取当前时间
                DateTime idatetime = System.DateTime.Now;
                SqlParameter[] p =
                {
                                new SqlParameter("@VatDate",VatDate.Date),
                                      new SqlParameter("@VatTagID",VatTagID),       
                                      new SqlParameter("@VatNum",VatNum),           
                                      new SqlParameter("@VatOut",VatOut),
                                      new SqlParameter("@VatAbout",VatAbout),
                                      new SqlParameter("@VatID",VatID),
                                      new SqlParameter("@iDateMod",idatetime),
                                      new SqlParameter("@CorpID",corpId)
                                       
                                   };

                // VatOut is the only amount updated here, so the entry's VatIn stays as stored.
                string sql = @"update [FaVat]  set VatDate=@VatDate,VatTagID=@VatTagID,VatNum=@VatNum,VatOut=@VatOut,VatAbout=@VatAbout,iDateMod=@iDateMod where  VatID=@VatID and CorpID=@CorpID ";


                int result = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, p);

                FileHelper.WriteFile("更新完成=" + result);
                //检查错误号
                if (result >= 1)
                {
                    // For example, a stored 200 edited to 150 gives -50, which lowers the linked
                    // order's VatOut by 50 and leaves its VatIn untouched.
                    float ChaValue = VatOut - vatoutold;
                    stateSaPuOrder_Vat(LinkNum, ChaValue,0.00, corpId);
                    response.message = "";
                    response.statusCode = "ok";
                }
                else
                {
                    response.message = "更新失败，没有找到对应数据";
                    response.statusCode = "error";
                }
            }
            catch (Exception e)
            {
                response.message = "更新异常 :  " + e.ToString();
                response.statusCode = "error";
            }

            return response;
        }
        /// <summary>
        /// 新增转出
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public EditResponse AddCp(string requestXml)
        {
            EditResponse response = new EditResponse();
            // This uses the same unwrapping as the other XML entry points and passes the record to
            // the private overload, which inserts an output entry.
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = request.data;
            int corpId = request.corpId;
            return AddCp(recordJson, corpId);
        }
        /// <summary>
        /// 新增转出单据
        /// </summary>
        /// <param name="recordJson">条件字段</param>
        /// <param name="corpId">企业Id</param>
        /// <returns></returns>
        private EditResponse AddCp(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            //进入新增状态
            try
            {
                DateTime VatDate = Convert.ToDateTime(dic["VatDate"]);
                int VatTagID = Convert.ToInt32(dic["VatTagID"]);
                String LinkNum = Convert.ToString(dic["LinkNum"]);
                int UnitID = Convert.ToInt32(dic["UnitID"]);
                string VatNum = Convert.ToString(dic["VatNum"]);
                // Output tax comes from the request and input tax is fixed at 0 below, the mirror
                // of Add.
                float VatOut = Convert.ToSingle(dic["VatOut"]);
                string VatAbout = Convert.ToString(dic["VatAbout"]);
                string userAdd = Convert.ToString(dic["UserAdd"]);

                FileHelper.WriteFile("进入新增状态");
                //获取当前时间和检查状态
                DateTime idatetime = System.DateTime.Now;
                // The check state comes from a separate FaVatCpChk parameter, so input and output
                // entries can start in different states. A result of 0 again stops the insert
                // before any write.
                int vatChk = SysParameterChk.getSysParameterChk("FaVatCpChk", corpId);
                if (vatChk == 0)
                {
                    response.message = "新增失败，没有找到对应状态数据";
                    response.statusCode = "error";
                    return response;
                }

                SqlParameter[] p =
                {
                                new SqlParameter("@VatDate",VatDate.Date),
                                      new SqlParameter("@VatTagID",VatTagID),          
                                      new SqlParameter("@VatNum",VatNum),     
                                                          new SqlParameter("@VatOut",VatOut),     
                                                        new SqlParameter("@VatIn",Convert.ToSingle(0)),
                                      new SqlParameter("@VatAbout",VatAbout),

                                      new SqlParameter("@VatChk",vatChk),
                                      new SqlParameter("@LinkNum",LinkNum),
                                      new SqlParameter("@UnitID",UnitID),
                                      new SqlParameter("@Locked",false),              
                                      new SqlParameter("@UserAdd",userAdd),                     
                                      new SqlParameter("@iDateAdd",idatetime),       
                                      new SqlParameter("@iDateMod",idatetime), 
                                      new SqlParameter("@CorpID",corpId)    
                                       
                                   };

                // The insert uses the same column list as Add; only the values bound to VatIn and
                // VatOut differ.
                string sql = @"insert into [FaVat] (VatDate,VatTagID,VatNum,VatIn,VatOut,VatAbout,VatChk,LinkNum,UnitID,Locked, UserAdd ,iDateAdd,iDateMod,CorpID)";
                sql += " values (@VatDate,@VatTagID,@VatNum,@VatIn,@VatOut,@VatAbout,@VatChk,@LinkNum,@UnitID,@Locked, @UserAdd,@iDateAdd,@iDateMod,@CorpID)";

                int result = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, p);

                FileHelper.WriteFile("转出新增完成=" + result);
                //检查错误号
                if (result >= 1)
                {
                    // After a successful insert, the full VatOut is added to the linked order's
                    // VatOut and its VatIn is left unchanged.
                    stateSaPuOrder_Vat(LinkNum, VatOut,0.00, corpId);
                    response.message = "";
                    response.statusCode = "ok";
                   


                }
                else
                {
                    response.message = "新增失败，没有找到对应数据";
                    response.statusCode = "error";
                }

            }
            catch (Exception e)
            {

                response.message = "更新异常 :  " + e.ToString();
                response.statusCode = "error";
            }
            return response;
        }
    }
}
