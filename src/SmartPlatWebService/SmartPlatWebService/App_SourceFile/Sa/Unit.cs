/*
 * Base service for the SaUnit customer table, giving list, single view, add, edit, soft delete,
 * check-status and statistics operations on top of BaseService; PcUnit and PhoneUnit derive from
 * it. Every query is scoped by the corpId argument, and reads of SaUnit add Deleted=0 unless the
 * caller filters on Deleted itself. The write methods bump ServerTime in synModule for the SaUnit
 * table and then call UpdateSyncState.updateSyncState for the corp. Results go back as response
 * objects with statusCode "ok" or "error", a message, and for reads a JSON string built from a
 * DataTable or a dictionary.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Xml;
using System.Xml.Serialization;

using prileVex.Helper;

namespace prileVex.Sa
{
    /// <summary>
    /// 客户
    /// </summary>
    abstract class Unit:BaseService
    {
        #region 列表
        /// <summary>
        /// Returns one page of SaUnit rows for the corp as JSON. rowCount holds the total number of
        /// matching rows, not the page size. The whereDic passed in is changed in place: its
        /// CorpID= entry is overwritten and a Deleted= entry is added when absent, so the caller
        /// sees both keys afterwards.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, Object> whereDic, Dictionary<string, Object> orderDic)
        {
            PageResponse pageRes = new PageResponse();
            //将系统变量加入到dic
            whereDic["CorpID="] = corpId;
            // A caller-supplied Deleted= key is kept as given, so the filter can target deleted
            // rows. Without one, only rows with Deleted=0 are counted and returned.
            if (!whereDic.Keys.Contains("Deleted="))
            {
                whereDic.Add("Deleted=", 0);
            }
            
            // The same where text and parameter array feed both the count query and the paged
            // query, so both see the same filter.
            string wherestrext = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderstrext = ParshHelper.CreateOrderText(orderDic);
            // With no order given, the newest rows by iDateAdd come first. The order text is also
            // placed inside row_number() over (...) below, so it is never left empty.
            if (orderstrext == string.Empty)
            {
                orderstrext = "order by iDateAdd Desc";
            }

            string rowCountSql = string.Format("select count(0) from [SaUnit] {0}", wherestrext);
           
            int rowCount = 0;
                // The count query runs outside the try below, so any exception from it propagates
                // to the caller instead of becoming an error response. The SQL and the count are
                // written to the log.
                rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, rowCountSql, whereParas);
                FileHelper.WriteFile("页面:" + rowCountSql + rowCount);
                // No matching rows ends the call here with ok status and zero counts, and data is
                // left unset.
                if (rowCount <= 0)
                {
                    pageRes.rowCount = 0;
                    pageRes.columnCount = 0;
                    pageRes.message = "";
                    pageRes.statusCode = "ok";
                    return pageRes;
                }

                //-----2: 定义返回的行数--------
                int rowStart = pageSize * (pageIndex - 1) + 1;
                // A pageIndex of 0 or below is treated as page 1. For example, pageIndex 0 with
                // pageSize 20 gives rows 1 to 20.
                if (pageIndex <= 0)
                {
                    rowStart = 1;
                }
                int rowEnd = rowStart + pageSize - 1;
                // The inner query numbers every filtered row in the chosen order, and the outer
                // query keeps only the rows numbered between @RowStart and @RowEnd. It returns a
                // fixed list of SaUnit columns rather than all of them.
                SqlParameter[] parameters = { new SqlParameter("@RowStart", rowStart), new SqlParameter("@RowEnd", rowEnd) };

                //------3:查询表中符合条件的记录-------
                rowCountSql = string.Format(
                     "select UnitID,UnitName,UnitBoss,"
                 + "TotalOrderIn,TotalOrderOut,SaUnitTagID,"
                 + "AreaID,UnitAddress,UnitBank,UnitBankNum,"
                 + "UnitChk,UserAdd,iDateMod,UnitSite,UnitAbout,HrID,UnitTaxNum"
                 + " from "
                 + "(select row_number() over ({0}) as row_num,*"
                 + " from [SaUnit] {1}  ) t "
                 + "where row_num "
                 + " between @RowStart "
                 + "and  @RowEnd",
                 orderstrext, wherestrext
                 );
            try
            {
                // The paging parameters and the where parameters are joined into one array for the
                // single paged query.
                DataTable dataJObject = DbHelper.ExecuteDataTable(Global.ConnStr, rowCountSql, parameters.Concat(whereParas).ToArray());
                // DataTableConverter writes the table as a JSON array of row objects. columnCount
                // reports the number of columns actually returned.
                pageRes.data = Newtonsoft.Json.JsonConvert.SerializeObject(dataJObject, Newtonsoft.Json.Formatting.None, new DataTableConverter());
                pageRes.message = "";
                pageRes.statusCode = "ok";
                pageRes.rowCount = rowCount;
                pageRes.columnCount = dataJObject.Columns.Count;
            }
            catch (SqlException error)
            {
                // Only a SqlException is caught here, and it is rethrown as a plain Exception
                // carrying just its message. Other exceptions pass through unchanged.
                throw new Exception(error.Message);
            }
            return pageRes;
        }
        #endregion

        #region 编辑
        /// <summary>
        /// Returns at most one SaUnit row that matches the filter as a JSON array, scoped to the
        /// corp and to undeleted rows unless Deleted= is given. whereDic is mutated the same way as
        /// in Page. Unlike Page, any failure is caught and returned as an error with empty data,
        /// and no match yields an empty array with ok status.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, Object> whereDic,int corpId)
        {
            ViewResponse viewRes = new ViewResponse();
            try
            {
                //将系统变量加入到dic
                whereDic["CorpID="] = corpId;
                if (!whereDic.Keys.Contains("Deleted="))
                {
                    whereDic.Add("Deleted=", 0);
                }
                string wherestrext = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

                string viewSql = string.Format("select top(1) *  from [SaUnit] {0} "
                     , wherestrext
                     );
                DataTable dataJObject = DbHelper.ExecuteDataTable(Global.ConnStr, viewSql, whereParas);
                viewRes.data = Newtonsoft.Json.JsonConvert.SerializeObject(dataJObject, Newtonsoft.Json.Formatting.None, new DataTableConverter());
                viewRes.message = "";
                viewRes.statusCode = "ok";
            }
            catch (Exception e)
            {
                viewRes.message = "更新异常 :  " + e.ToString();
                viewRes.data = "";
                viewRes.statusCode = "error";
            }

            return viewRes;
        }
        #endregion

        #region 新增
        /// <summary>
        /// Inserts a new customer for the corp and, on success, returns the new UnitID as the
        /// message text. The steps run in this order: read fields, check lengths, read the check
        /// status from system parameters, reject a duplicate name, insert, bump sync state, then
        /// read the id back by name.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse res = new EditResponse();

            // Parsing is outside the try, so any exception it throws is not turned into an error
            // response here.
            Dictionary<String, Object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {

                // A missing key makes the dictionary indexer throw, and the catch turns that into
                // an error response. A null value becomes an empty string through
                // Convert.ToString, or 0 through Convert.ToInt32.
                string UnitName = Convert.ToString(record["UnitName"]);
                string UnitBoss = Convert.ToString(record["UnitBoss"]);
                int AreaID = Convert.ToInt32(record["AreaID"]);
                string UnitAddress = Convert.ToString(record["UnitAddress"]);
                string UnitSite = Convert.ToString(record["UnitSite"]);
                string UnitTaxNum = Convert.ToString(record["UnitTaxNum"]);
                string UnitBank = Convert.ToString(record["UnitBank"]);
                string UnitBankNum = Convert.ToString(record["UnitBankNum"]);
                string UnitAbout = Convert.ToString(record["UnitAbout"]);
                int HrID = Convert.ToInt32(record["HrID"]);
                int SaUnitTagID = Convert.ToInt32(record["SaUnitTagID"]);

                String UserAdd = Convert.ToString(record["UserAdd"]);


                bool check = false;

                // Length limits are 50 characters for name, boss, address, site and bank, 30 for
                // tax and bank numbers, 10 for UserAdd and 200 for UnitAbout. Exceeding any one of
                // them rejects the whole record.
                if (UnitName.Length > 50 || UnitBoss.Length > 50 || UnitAddress.Length > 50
                || UnitSite.Length > 50 || UnitTaxNum.Length > 30 || UnitBank.Length > 50
                 || UnitBankNum.Length > 30 || UserAdd.Length > 10 || UnitAbout.Length > 200)
                {
                    check = true;
                }

                if (check)
                {
                    res.message = "字符超过限制！";
                    res.statusCode = "error";
                    return res;
                }

                FileHelper.WriteFile("销售管理-客户新增：" + UnitName);
                //根据系统参数是否需要审核，再设置审核状态
                int UnitChk = SysParameterChk.getSysParameterChk("SaUnitChk", corpId);
                if (UnitChk == 0)
                {
                    res.message = "新增失败，没有找到对应状态数据";
                    res.statusCode = "error";
                    return res;
                }

                SqlParameter[] pram = { new SqlParameter("@CorpID", corpId),
                                      new SqlParameter("@UnitName", UnitName)};
                string insertSql = "select UnitID from [SaUnit] where Deleted=0 And CorpID=@CorpID AND UnitName=@UnitName";

                // Names must be unique among the corp's undeleted units, so a deleted unit's name
                // can be reused. A positive UnitID from this lookup means the name is already
                // taken.
                if (DbHelper.ExecuteScalar<int>(Global.ConnStr, insertSql, pram) > 0)
                {
                    res.message = "已经存在相同的客户名称，无法重复创建。";
                    res.statusCode = "error";
                    return res;
                }


                // Annul starts as true, Deleted as false, and both dates are set to now. The six
                // Total counters are written as literal zeros in the values list.
                SqlParameter[] parameters = { 
                                              new SqlParameter("@UnitName", UnitName),
                                             new SqlParameter("@UnitBoss", UnitBoss),
                                             new SqlParameter("@AreaID", AreaID),
                                             new SqlParameter("@UnitAddress", UnitAddress),
                                             new SqlParameter("@UnitSite", UnitSite),
                                             new SqlParameter("@UnitTaxNum", UnitTaxNum),
                                             new SqlParameter("@UnitBank", UnitBank),
                                             new SqlParameter("@UnitBankNum",UnitBankNum),
                                             new SqlParameter("@UnitAbout", UnitAbout),
                                             new SqlParameter("@HrID", HrID),
                                             new SqlParameter("@SaUnitTagID",SaUnitTagID),
                                             new SqlParameter("@UnitChk", UnitChk),
                                             new SqlParameter("@Annul", true),
                                             new SqlParameter("@UserAdd", UserAdd),
                                             new SqlParameter("@iDateAdd", DateTime.Now),
                                             new SqlParameter("@iDateMod", DateTime.Now),
                                             new SqlParameter("@CorpID", corpId), 
                                              new SqlParameter("@Deleted", false)                                           
                                      
                                        };
                insertSql = "insert into [SaUnit] (UnitName,UnitBoss,AreaID,UnitAddress,UnitSite,UnitTaxNum,UnitBank,UnitBankNum,UnitAbout,HrID,SaUnitTagID,UnitChk,Annul,UserAdd,iDateAdd,iDateMod,CorpID,Deleted,TotalOrderIn,TotalOrderOut,TotalWhsIn,TotalWhsOut,TotalFeeIn,TotalFeeOut)";
                insertSql += " values (@UnitName,@UnitBoss,@AreaID,@UnitAddress,@UnitSite,@UnitTaxNum,@UnitBank,@UnitBankNum,@UnitAbout,@HrID,@SaUnitTagID,@UnitChk,@Annul,@UserAdd,@iDateAdd,@iDateMod,@CorpID,@Deleted,0,0,0,0,0,0)";


                int result = DbHelper.ExecuteNonQuery(Global.ConnStr, insertSql, parameters);

                // The synModule timestamp and the sync state are updated before result is checked,
                // so they also run when the insert affected no rows.
                SqlParameter[] parametersSync = { 
                                                new SqlParameter("@CorpID", corpId)       
                } ;
                insertSql = "update [synModule] set ServerTime=Getdate() where TableName='SaUnit' and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, insertSql, parametersSync);
                UpdateSyncState.updateSyncState(corpId, true);




                if (result >= 1)
                {

                    // The new UnitID is read back by corp and name among undeleted rows and
                    // returned as the message string, for example "57".
                    SqlParameter[] pramId = { new SqlParameter("@CorpID", corpId),
                                      new SqlParameter("@UnitName", UnitName)};
                    insertSql = "select UnitID from [SaUnit] where CorpID=@CorpID  and UnitName=@UnitName and Deleted=0";
                    int strSonMenuId = DbHelper.ExecuteScalar<int>(Global.ConnStr, insertSql, pramId);


                    res.message = Convert.ToString(strSonMenuId);
                    res.statusCode = "ok";
                    return res;
                }
                else
                {
                    res.message = "添加失败，请重新尝试。";
                    res.statusCode = "error";
                    return res;
                }
            }
            catch (Exception e)
            {
                res.message = "异常：" + e;
                res.statusCode = "error";
                return res;
            }
        }

        #endregion

        #region 修改
        /// <summary>
        /// Updates the editable fields of an existing unit matched by UnitID and CorpID, and sets
        /// iDateMod to now. Unlike Add, UnitChk is taken from the record, while UserAdd is neither
        /// read nor length-checked. Sync state is bumped only when a row changed.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse res = new EditResponse();

            Dictionary<String, Object> record = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {

                string UnitName = Convert.ToString(record["UnitName"]);
                string UnitBoss = Convert.ToString(record["UnitBoss"]);
                int AreaID = Convert.ToInt32(record["AreaID"]);
                string UnitAddress = Convert.ToString(record["UnitAddress"]);
                string UnitSite = Convert.ToString(record["UnitSite"]);
                string UnitTaxNum = Convert.ToString(record["UnitTaxNum"]);
                string UnitBank = Convert.ToString(record["UnitBank"]);
                string UnitBankNum = Convert.ToString(record["UnitBankNum"]);
                string UnitAbout = Convert.ToString(record["UnitAbout"]);
                int HrID = Convert.ToInt32(record["HrID"]);
                int SaUnitTagID = Convert.ToInt32(record["SaUnitTagID"]);


                int UnitID = Convert.ToInt32(record["UnitID"]);
                int UnitChk = Convert.ToInt32(record["UnitChk"]);


                FileHelper.WriteFile("更新销售管理-客户UnitID：" + UnitID);

                bool check = false;

                if (UnitName.Length > 50 || UnitBoss.Length > 50 || UnitAddress.Length > 50
                || UnitSite.Length > 50 || UnitTaxNum.Length > 30 || UnitBank.Length > 50
                 || UnitBankNum.Length > 30 || UnitAbout.Length > 200)
                {
                    check = true;
                }

                if (check)
                {
                    res.message = "字符超过限制！";
                    res.statusCode = "error";
                    return res;
                }

                SqlParameter[] pram = { new SqlParameter("@CorpID", corpId),
                                      new SqlParameter("@UnitID", UnitID),
                                      new SqlParameter("@UnitName", UnitName)};
                // The duplicate-name check skips the unit being edited, so saving a unit under its
                // own unchanged name passes.
                string insertSql = "select UnitID from [SaUnit] where Deleted=0 And UnitID!=@UnitID And CorpID=@CorpID AND UnitName=@UnitName";

                if (DbHelper.ExecuteScalar<int>(Global.ConnStr, insertSql, pram) > 0)
                {
                    res.message = "已经存在相同的客户名称，无法重复创建。";
                    res.statusCode = "error";
                    return res;
                }



                SqlParameter[] parameters = { 
                                              new SqlParameter("@UnitName", UnitName),
                                             new SqlParameter("@UnitBoss", UnitBoss),
                                             new SqlParameter("@AreaID", AreaID),
                                             new SqlParameter("@UnitChk", UnitChk),
                                             new SqlParameter("@UnitAddress", UnitAddress),
                                             new SqlParameter("@UnitSite", UnitSite),
                                             new SqlParameter("@UnitTaxNum", UnitTaxNum),
                                             new SqlParameter("@UnitBank", UnitBank),
                                             new SqlParameter("@UnitBankNum",UnitBankNum),
                                             new SqlParameter("@UnitAbout", UnitAbout),
                                             new SqlParameter("@HrID", HrID),
                                             new SqlParameter("@SaUnitTagID",SaUnitTagID),                                           
                                             new SqlParameter("@UnitID", UnitID),                                             
                                             new SqlParameter("@iDateMod", DateTime.Now),
                                             new SqlParameter("@CorpID", corpId)} ;

                // The update filters on UnitID and CorpID only, not on Deleted. It leaves Annul,
                // Deleted, the creation fields and the Total counters untouched.
                insertSql = "update [SaUnit] set UnitName=@UnitName,UnitBoss=@UnitBoss,AreaID=@AreaID,UnitChk=@UnitChk,"
                            + "UnitAddress=@UnitAddress,UnitSite=@UnitSite,UnitTaxNum=@UnitTaxNum,"
                            + "UnitBank=@UnitBank,UnitBankNum=@UnitBankNum,UnitAbout=@UnitAbout,HrID=@HrID,SaUnitTagID=@SaUnitTagID,iDateMod=@iDateMod"
                            + " where  UnitID=@UnitID and CorpID=@CorpID ";





                // Zero affected rows means no unit with that id exists for the corp. That case is
                // reported as an error, and sync state is not touched.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, insertSql, parameters) >= 1)
                {

                    SqlParameter[] parametersSync = { 
                                                new SqlParameter("@CorpID", corpId)       
                } ;
                    insertSql = "update [synModule] set ServerTime=Getdate() where TableName='SaUnit' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, insertSql, parametersSync);
                    UpdateSyncState.updateSyncState(corpId, true);


                    res.message = "更新成功";
                    res.statusCode = "ok";
                    return res;
                }
                else
                {
                    res.message = "更新失败，没有找到对应数据";
                    res.statusCode = "error";
                    return res;
                }
            }
            catch (Exception e)
            {
                res.message = "异常：" + e;
                res.statusCode = "error";
                return res;
            }
        }
        #endregion

        #region 删除
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse res = new EditResponse();

            Dictionary<String, Object> record = ParshHelper.JObjectToDictionaty(recordJson);
            

            try
            {
                int UnitID = Convert.ToInt32(record["UnitID"]);

                SqlParameter[] parameters = { new SqlParameter("@UnitID", UnitID),
                                            new SqlParameter("@CorpID", corpId),
                                            new SqlParameter("@iDateMod", DateTime.Now)
                                    };
                // The four dependency checks count rows in SaOrder, FaMoney, FaVat and WhWhs for
                // this unit and corp, in that order. The first non-zero count stops the delete
                // with its own message, and these queries do not filter on any deleted flag.
                string sql = "select count(0) from [SaOrder] where UnitID=@UnitID and CorpID=@CorpID ";
                if (DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, parameters) != 0)
                {
                    res.message = "该供应商存在相关的采购订单、采购退货单记录，请先删除和该公司相关的订单、收支记录、以及出入库等记录。";
                    res.statusCode = "error";
                    return res;
                }

                sql = "select count(0) from [FaMoney] where UnitID=@UnitID and CorpID=@CorpID ";
                if (DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, parameters) != 0)
                {
                    res.message = "该供应商存在相关的财务收支记录，请先删除和该公司相关的订单、收支记录、以及出入库等记录。";
                    res.statusCode = "error";
                    return res;
                }

                sql = "select count(0) from [FaVat] where UnitID=@UnitID and CorpID=@CorpID ";
                if (DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, parameters) != 0)
                {
                    res.message = "该供应商存在相关的发票收支记录，请先删除和该公司相关的订单、收支记录、以及出入库等记录。";
                    res.statusCode = "error";
                    return res;
                }

                sql = "select count(0) from [WhWhs] where UnitID=@UnitID and CorpID=@CorpID ";
                if (DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, parameters) != 0)
                {
                    res.message = "该供应商存在相关的出入库记录，请先删除和该公司相关的订单、收支记录、以及出入库等记录。";
                    res.statusCode = "error";
                    return res;
                }

                // The unit row itself is kept and only flagged, so list and view queries hide it
                // through their Deleted=0 default.
                sql = "Update [SaUnit] Set Deleted=1,iDateMod=@iDateMod where UnitID=@UnitID and CorpID=@CorpID ";


                int result = DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters);


                // These three deletes run before result is checked, so the child addresses,
                // linkers and notes are removed even when the flag update matched no row.
                sql = "delete from [SaUnitAddr] where UnitID=@UnitID and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, parameters);

                sql = "delete from [SaUnitLinker] where UnitID=@UnitID and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, parameters);

                sql = "delete from [SaUnitNote] where UnitID=@UnitID and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, parameters);

                // Sync state is bumped only when the flag update changed a row.
                if (result >= 1)
                {
                    SqlParameter[] parametersSync = { 
                                                new SqlParameter("@CorpID", corpId)       
                } ;
                    sql = "update [synModule] set ServerTime=Getdate() where TableName='SaUnit' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, parametersSync);
                    UpdateSyncState.updateSyncState(corpId, true);

                    res.message = "已执行删除操作。";
                    res.statusCode = "ok";
                }
                else
                {
                    res.message = "没有受影响行";
                    res.statusCode = "error";
                }
            }
            catch (Exception e)
            {
                res.message = "异常：" + e;
                res.statusCode = "error";
            }


            return res;
        }
        #endregion

        #region 审核
        /// <summary>
        /// Entry point that takes an XML EditRequest: its data field carries the JSON record and
        /// corpId scopes the update. The private overload does the work.
        /// </summary>
        public EditResponse EditChk(string requestXml)
        {
            EditResponse res = new EditResponse();

            EditRequest req = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = req.data;
            int corpId = req.corpId;

            return EditChk(recordJson, corpId);
        }

        /// <summary>
        /// Sets only UnitChk and iDateMod for the given unit and corp. Any integer in the record's
        /// UnitChk is written as is, and sync state is bumped only when a row changed.
        /// </summary>
        private EditResponse EditChk(string recordJson, int corpId)
        {
            EditResponse res = new EditResponse();
            Dictionary<String, Object> record = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                int UnitID = Convert.ToInt32(record["UnitID"]);
                int UnitChk = Convert.ToInt32(record["UnitChk"]);

                SqlParameter[] parameters = { new SqlParameter("@UnitID", UnitID),
                                          new SqlParameter("@UnitChk", UnitChk),
                                          new SqlParameter("@CorpID", corpId),
                                          new SqlParameter("@iDateMod", DateTime.Now) 
                                    };

                string sql = "update [SaUnit] set UnitChk=@UnitChk,iDateMod=@iDateMod where UnitID=@UnitID and CorpID=@CorpID";
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, sql, parameters) >= 1)
                {
                    
                    SqlParameter[] parametersSync = { 
                                                new SqlParameter("@CorpID", corpId)       
                } ;
                    sql = "update [synModule] set ServerTime=Getdate() where TableName='SaUnit' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, parametersSync);
                    UpdateSyncState.updateSyncState(corpId, true);

                    res.message = "";
                    res.statusCode = "ok";
                    return res;
                }
                else
                {
                    res.message = "状态更新失败";
                    res.statusCode = "error";
                    return res;
                }
            }
            catch (Exception e)
            {
                res.message = e.ToString();
                res.statusCode = "error";
                return res;
            }
        }
        #endregion

        #region 往来数据
        /// <summary>
        /// 往来的数据如：往来单位总数、销售订单总数、销售退货单总数、往来联络人总数、
        /// 往来地址总数、往来备注总数、出入库管理-进销存商品（上架）总数等等
        /// 一个请求得到：往来、供应商、库存等模块的统计数据
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public ViewResponse NumberMap(string requestXml)
        {
            // The root element of the incoming XML is renamed to ViewRequest before deserializing,
            // so a request sent under another root name still binds. The whole XML is logged, and
            // strWhere is parsed into a dictionary for the private overload.
            ViewResponse viewRes = new ViewResponse();

            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            FileHelper.WriteFile("XML=" + requestXml);
            ViewRequest req = Serializer<ViewRequest>.DeserializeFromXml(requestXml);

            int corpId = req.corpId;
            Dictionary<string, Object> whereDic = ParshHelper.JObjectToDictionaty(req.strWhere);

            return NumberMap(whereDic, corpId);
        }

        /// <summary>
        /// 往来的数据如：往来单位总数、销售订单总数、销售退货单总数、往来联络人总数、
        /// 往来地址总数、往来备注总数、出入库管理-进销存商品（上架）总数等等
        /// 一个请求得到：往来、供应商、库存等模块的统计数据
        /// </summary>
        /// <param name="whereDic"></param>
        /// <param name="corpId"></param>
        /// <returns></returns>
        private ViewResponse NumberMap(Dictionary<string, Object> whereDic, int corpId)
        {
            ViewResponse viewRes = new ViewResponse();
            try
            {

                // Seven counts for the corp are read one query at a time, all with the same
                // parameter array. Only the SaUnit and WhItem counts exclude deleted rows; the
                // order, linker, address and note counts include every row of the corp.
                SqlParameter[] pram = { new SqlParameter("@CorpID", corpId) };
                string sql = "select count(0)  from [SaUnit] where CorpID=@CorpID and  Deleted=0   ";
                int UnitCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, pram);

                // SaOrder rows are counted separately for OrderType 1 and OrderType 2.
                sql = "select count(0)  from [SaOrder] where OrderType=1 and  CorpID=@CorpID  ";
                int XsCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, pram);

                sql = "select count(0)  from [SaOrder] where OrderType=2 and CorpID=@CorpID  ";
                int XtCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, pram);

                sql = "select count(0)  from [SaUnitLinker] where   CorpID=@CorpID  ";
                int LinkerCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, pram);

                sql = "select count(0)  from [SaUnitAddr] where  CorpID=@CorpID  ";
                int AddrCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, pram);

                sql = "select count(0)  from [SaUnitNote] where CorpID=@CorpID  ";
                int NoteCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, pram);

                // Items are counted only where isSell=1.
                sql = "select count(0)  from [WhItem] where isSell=1 and CorpID=@CorpID and  Deleted=0   ";
                int ItemSellCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, pram);

                Dictionary<string, Object> dataMap = new Dictionary<string, Object>();
                dataMap.Add("UnitCount", UnitCount);
                dataMap.Add("XsCount", XsCount);
                dataMap.Add("XtCount", XtCount);
                dataMap.Add("LinkerCount", LinkerCount);
                dataMap.Add("AddrCount", AddrCount);
                dataMap.Add("NoteCount", NoteCount);
                dataMap.Add("ItemSellCount", ItemSellCount);

                // The result is a flat JSON object, for example {"UnitCount":12,"XsCount":30,...},
                // with the seven keys in the order they were added.
                viewRes.data = Newtonsoft.Json.JsonConvert.SerializeObject(dataMap);

                viewRes.message = "";
                viewRes.statusCode = "ok";
            }
            catch (Exception e)
            {
                // A failure in any count discards all the others and returns an error with empty
                // data.
                viewRes.message = e.ToString();
                viewRes.data = "";
                viewRes.statusCode = "error";

            }

            return viewRes;
        }

        #endregion

    }

}
