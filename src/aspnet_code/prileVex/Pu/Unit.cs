/*
 * Implements the shared purchasing-unit service over the [PuUnit] table: paged listing,
 * single-record view, add, edit, soft delete, a UnitChk update and a per-company count summary.
 * Every query is scoped by the corpId argument, and request values reach SQL only through
 * SqlParameter arrays built from a dictionary parsed out of the JSON record. Add, Edit and EditChk
 * stamp [synModule].ServerTime for TableName 'PuUnit' and call UpdateSyncState.updateSyncState
 * after a successful write; Delete does so after any attempt that completes without an exception.
 * Results carry statusCode "ok" or "error". Most failures are turned into error messages, but Page
 * rethrows database errors.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using prileVex.Helper;
using prileVex.Pu;

namespace prileVex.Pu
{
    /// <summary>
    /// Abstract, so callers work through subclasses such as PcUnit and PhoneUnit, which add Annul
    /// on top of these operations.
    /// </summary>
    abstract class Unit:BaseService
    {
        /// <summary>
        /// Counts matching rows first and returns an empty ok page when none match. Otherwise it
        /// fetches one 1-based page using ROW_NUMBER over the requested order.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse pageResponse = new PageResponse();

            // Writes into the caller's dictionary. Any client-supplied CorpID= value is
            // overwritten, and the forced filters stay in the dictionary after the call.
            whereDic["CorpID="] = corpId;
            // Rows with Deleted=0 are listed by default. A caller that passes its own Deleted=
            // entry controls that filter instead.
            if (!whereDic.Keys.Contains("Deleted="))
            {
                whereDic.Add("Deleted=", 0);
            }

            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);

            // The order text is placed inside row_number() over (...), which requires an ORDER BY,
            // so a newest-first order on iDateAdd is used when the client sent none.
            if (orderText == string.Empty)
            {
                orderText = "order by iDateAdd desc";
            }

            string cmdText = string.Format("select count(0) from [PuUnit] {0}", whereText);

            int rowCount = 0;
            // Only the SQL text is logged; parameter values are not.
            FileHelper.WriteFile("SQL:" + cmdText);
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, whereParas);

            // No data is set on this path, so clients must rely on rowCount 0 rather than an empty
            // JSON table.
            if (rowCount <= 0)
            {
                pageResponse.rowCount = 0;
                pageResponse.columnCount = 0;
                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                return pageResponse;
            }

            // Example: pageIndex 3 and pageSize 20 give rowStart 41 and rowEnd 60. A pageIndex of
            // 0 or below falls back to rows 1..pageSize. A pageSize of 0 gives rowStart 1 and
            // rowEnd 0, so the BETWEEN matches nothing.
            int rowStart = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
            {
                rowStart = 1;
            }
            int rowEnd = rowStart + pageSize - 1;

            SqlParameter[] cmdParams = new SqlParameter[] { new SqlParameter("@RowStart", rowStart),
                                                            new SqlParameter("@RowEnd", rowEnd)};
            // The same whereText filters both the count and the inner query, so rowCount describes
            // the set being paged. The outer select returns only the listed columns and drops
            // row_num.
            cmdText = string.Format("select UnitID,UnitName,UnitBoss,PuUnitTagID,AreaID,UnitAddress,UnitBank,UnitBankNum,"
                                         + "TotalOrderIn,TotalOrderOut,UnitAbout,UnitSite,UnitTaxNum,UnitChk,UserAdd,iDateMod,HrID "
                                         + " from (select row_number() over ({0}) as row_num,* from [PuUnit] {1} "
                                     + " ) t where row_num  between @RowStart and  @RowEnd", orderText, whereText);

            try
            {
                // The row-range parameters come first, followed by the WHERE parameters from
                // CreateWhereText, all in one array for the single query.
                DataTable dtPage = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, cmdParams.Concat(whereParas).ToArray());
                pageResponse.data = JsonConvert.SerializeObject(dtPage, new DataTableConverter());
                pageResponse.message = "";
                pageResponse.statusCode = "ok";
                pageResponse.rowCount = rowCount;
                pageResponse.columnCount = dtPage.Columns.Count;
            }
            catch (SqlException ex)
            {
                // Only the SqlException message is kept and callers receive a plain Exception.
                // Non-SQL exceptions from this block pass through unchanged.
                throw new Exception(ex.Message);
            }

            return pageResponse;
        }

        /// <summary>
        /// Returns at most one [PuUnit] row of the company matching the caller's filters,
        /// serialised as a JSON table. When nothing matches, the result is still ok with an empty
        /// table.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse viewResponse = new ViewResponse();
            try
            {
                // Unlike Page, no Deleted= default is added, so a deleted record is returned if
                // the caller's filters match it.
                whereDic["CorpID="] = corpId;

                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
                string cmdText = string.Format("select top(1) *  from [PuUnit] {0} ", whereText);
                // Only the WHERE text is logged, without parameter values.
                FileHelper.WriteFile("进入VIEW状态 cmdText=" + whereText);

                DataTable dtView = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, whereParas);

                viewResponse.data = JsonConvert.SerializeObject(dtView, new DataTableConverter());
                viewResponse.message = "";
                viewResponse.statusCode = "ok";
            }
            catch (Exception ex)
            {
                viewResponse.message = "更新异常 :  " + ex.ToString();
                viewResponse.data = "";
                viewResponse.statusCode = "error";
            }

            return viewResponse;
        }

        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            // Parsed outside the try, so a failure here escapes the method. A missing key in the
            // lines below throws inside the try and becomes an error response instead.
            Dictionary<string, object> dicData = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                // Every listed key must be present. Convert.ToString turns a null JSON value into
                // an empty string, and Convert.ToInt32 turns null into 0.
                string UnitName=Convert.ToString(dicData["UnitName"] );
                string UnitBoss=Convert.ToString(dicData["UnitBoss"] );
                int AreaID=Convert.ToInt32(dicData["AreaID"]);
                string UnitAddress=Convert.ToString(dicData["UnitAddress"] );
                string UnitSite=Convert.ToString(dicData["UnitSite"] );
                string UnitTaxNum=Convert.ToString(dicData["UnitTaxNum"] );
                string UnitBank=Convert.ToString(dicData["UnitBank"] );
                string UnitBankNum=Convert.ToString(dicData["UnitBankNum"] );
                string UnitAbout=Convert.ToString(dicData["UnitAbout"] );
                string UserAdd=Convert.ToString(dicData["UserAdd"] );

                int HrID=Convert.ToInt32(dicData["HrID"]);
                int PuUnitTagID=Convert.ToInt32(dicData["PuUnitTagID"]);
                bool IsOver=false;
                // Limits in characters: 50 for UnitName, UnitBoss, UnitAddress, UnitSite and
                // UnitBank; 30 for UnitTaxNum and UnitBankNum; 10 for UserAdd; 200 for UnitAbout.
                // Any single overrun rejects the whole record before any database call.
                if (UnitName.Length>50 ||UnitBoss.Length>50||UnitAddress.Length>50||UnitSite.Length>50
                    ||UnitTaxNum.Length>30||UnitBank.Length>50||UnitBankNum.Length>30||UserAdd.Length>10||UnitAbout.Length>200)
                {
                    IsOver = true;
                }
                if (IsOver)
                { 
                    editResponse.message = "字符超过限制！";
                    editResponse.statusCode = "error";
                    return editResponse;
                }

               
                FileHelper.WriteFile("采购管理-供应商新增：" + UnitName);
                // The initial UnitChk comes from the company's PuUnitChk system parameter, not
                // from the request.
                int  UnitChk = SysParameterChk.getSysParameterChk("PuUnitChk", corpId);

                SqlParameter[] checkParams = new SqlParameter[2];
                checkParams[0] = new SqlParameter("@CorpID", corpId);
                checkParams[1] = new SqlParameter("@UnitName", UnitName);
               
                // Only rows with Deleted=0 count as duplicates, so a name can be reused once its
                // unit is deleted. Names are compared only within the same CorpID.
                string cmdText = "select UnitID from [PuUnit] where Deleted=0 And CorpID=@CorpID AND UnitName=@UnitName";
                if (DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, checkParams) > 0)
                {
                    editResponse.message = "已经存在相同名称的记录，无法重复创建。";
                    editResponse.statusCode = "error";
                    return editResponse;
                }

                // Eighteen parameters match the eighteen placeholders of the insert. New rows get
                // Annul true and Deleted false, and the six running totals are written as literal
                // zeros.
                SqlParameter[] cmdParams = new SqlParameter[18];
                cmdParams[0] = new SqlParameter("@UnitName", UnitName);
                cmdParams[1] = new SqlParameter("@UnitBoss", UnitBoss);
                cmdParams[2] = new SqlParameter("@AreaID", AreaID);
                cmdParams[3] = new SqlParameter("@UnitAddress", UnitAddress);
                cmdParams[4] = new SqlParameter("@UnitSite", UnitSite);
                cmdParams[5] = new SqlParameter("@UnitTaxNum", UnitTaxNum);
                cmdParams[6] = new SqlParameter("@UnitBank", UnitBank);
                cmdParams[7] = new SqlParameter("@UnitBankNum", UnitBankNum);
                cmdParams[8] = new SqlParameter("@UnitAbout", UnitAbout);
                cmdParams[9] = new SqlParameter("@HrID", HrID);

                cmdParams[10] = new SqlParameter("@PuUnitTagID", PuUnitTagID);
                cmdParams[11] = new SqlParameter("@UnitChk", UnitChk);
                cmdParams[12] = new SqlParameter("@Annul", true);
                cmdParams[13] = new SqlParameter("@iDateAdd", DateTime.Now);
                cmdParams[14] = new SqlParameter("@iDateMod", DateTime.Now);
                cmdParams[15] = new SqlParameter("@UserAdd", UserAdd);
                cmdParams[16] = new SqlParameter("@CorpID", corpId);
                cmdParams[17] = new SqlParameter("@Deleted", false);


                //插入数据库
                cmdText = "insert into [PuUnit] (UnitName,UnitBoss,AreaID,UnitAddress,UnitSite,UnitTaxNum,UnitBank,UnitBankNum,UnitAbout,HrID,PuUnitTagID,UnitChk,Annul,iDateAdd,iDateMod,CorpID,UserAdd,Deleted,TotalOrderIn,TotalOrderOut,TotalWhsIn,TotalWhsOut,TotalFeeIn,TotalFeeOut)";
                cmdText += " values (@UnitName,@UnitBoss,@AreaID,@UnitAddress,@UnitSite,@UnitTaxNum,@UnitBank,@UnitBankNum,@UnitAbout,@HrID,@PuUnitTagID,@UnitChk,@Annul,@iDateAdd,@iDateMod,@CorpID,@UserAdd,@Deleted,0,0,0,0,0,0)";

                // The sync stamp and the ID lookup run only after the insert reports at least one
                // row.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, cmdParams) >= 1)
                {
                    SqlParameter[] checkupdateParams = new SqlParameter[1];
                    checkupdateParams[0] = new SqlParameter("@CorpID", corpId);

                    cmdText = "update [synModule] set ServerTime=Getdate() where TableName='PuUnit' and CorpID=@CorpID ";
                    // The returned value is discarded; the statement is run only to refresh
                    // ServerTime for this company's PuUnit entry.
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, checkupdateParams);
                    UpdateSyncState.updateSyncState(corpId, true);

                    SqlParameter[] idParams = new SqlParameter[2];
                    idParams[0] = new SqlParameter("@CorpID", corpId);
                    idParams[1] = new SqlParameter("@UnitName", UnitName);
                    // The new ID is found by name rather than returned by the insert. This works
                    // because the earlier duplicate check keeps live names unique per company.
                    cmdText = "select UnitID from [PuUnit] where CorpID=@CorpID  and UnitName=@UnitName and Deleted=0";
                    int OrderID = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, idParams);
                    // On success, message carries the new UnitID as text, for example "57",
                    // instead of a human-readable note.
                    editResponse.message = Convert.ToString(OrderID);
                    editResponse.statusCode = "ok";
                    return editResponse;
                }
                else
                {
                    editResponse.message = "添加失败，请重新尝试。";
                    editResponse.statusCode = "error";
                    return editResponse;
                }

            }
            catch (Exception ex)
            {
                // The message carries the full exception, including its stack trace.
                editResponse.message = "异常：" + ex;
                editResponse.statusCode = "error";
                return editResponse;
            }
        }

        /// <summary>
        /// Updates the editable fields of the unit identified by UnitID and CorpID, then stamps
        /// sync state. UserAdd, UnitChk, Annul and Deleted are left unchanged.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            Dictionary<string, object> dicData = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                string UnitName=Convert.ToString(dicData["UnitName"] );
                string UnitBoss=Convert.ToString(dicData["UnitBoss"] );
                int AreaID=Convert.ToInt32(dicData["AreaID"]);
                string UnitAddress=Convert.ToString(dicData["UnitAddress"] );
                string UnitSite=Convert.ToString(dicData["UnitSite"] );
                string UnitTaxNum=Convert.ToString(dicData["UnitTaxNum"] );
                string UnitBank=Convert.ToString(dicData["UnitBank"] );
                string UnitBankNum=Convert.ToString(dicData["UnitBankNum"] );
                string UnitAbout=Convert.ToString(dicData["UnitAbout"] );
                int HrID=Convert.ToInt32(dicData["HrID"]);

                int PuUnitTagID=Convert.ToInt32(dicData["PuUnitTagID"]);
                // UnitID is required. It selects the row to update and excludes that row from the
                // duplicate-name check.
                int UnitID=Convert.ToInt32(dicData["UnitID"]);
                FileHelper.WriteFile("更新销售管理-客户UnitID：" + UnitID) ;

                bool IsOver=false;
                // Same limits as Add, except UserAdd, which this method neither reads nor writes.
                if (UnitName.Length>50 ||UnitBoss.Length>50||UnitAddress.Length>50||UnitSite.Length>50
                    ||UnitTaxNum.Length>30||UnitBank.Length>50||UnitBankNum.Length>30||UnitAbout.Length>200)
                {
                    IsOver = true;
                }
                if (IsOver)
                {
                    editResponse.message = "字符超过限制！";
                    editResponse.statusCode = "error";
                    return editResponse;
                }


                SqlParameter[] cripcheckParams = new SqlParameter[3];
                cripcheckParams[0] = new SqlParameter("@CorpID", corpId);
                cripcheckParams[1] = new SqlParameter("@UnitID", UnitID);
                cripcheckParams[2] = new SqlParameter("@UnitName", UnitName);
                

                // Example: keeping unit 7's own name passes, but taking a name held by live unit 9
                // of the same company fails.
                string cmdText = "select UnitID from [PuUnit] where Deleted=0 And UnitID!=@UnitID And CorpID=@CorpID AND UnitName=@UnitName";
                if (DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, cripcheckParams) > 0)
                {
                    editResponse.message = "已经存在相同名称的记录，无法重复创建。";
                    editResponse.statusCode = "error";
                    return editResponse;
                }

                SqlParameter[] cmdParams = new SqlParameter[14];
                cmdParams[0] = new SqlParameter("@UnitName", UnitName);
                cmdParams[1] = new SqlParameter("@UnitBoss", UnitBoss);
                cmdParams[2] = new SqlParameter("@AreaID", AreaID);
                cmdParams[3] = new SqlParameter("@UnitAddress", UnitAddress);
                cmdParams[4] = new SqlParameter("@UnitSite", UnitSite);
                cmdParams[5] = new SqlParameter("@UnitTaxNum", UnitTaxNum);
                cmdParams[6] = new SqlParameter("@UnitBank", UnitBank);
                cmdParams[7] = new SqlParameter("@UnitBankNum", UnitBankNum);
                cmdParams[8] = new SqlParameter("@UnitAbout", UnitAbout);
                cmdParams[9] = new SqlParameter("@HrID", HrID);

                cmdParams[10] = new SqlParameter("@PuUnitTagID", PuUnitTagID);
                cmdParams[11] = new SqlParameter("@UnitID", UnitID);
                cmdParams[12] = new SqlParameter("@iDateMod", DateTime.Now);
                cmdParams[13] = new SqlParameter("@CorpID", corpId);

                // The WHERE clause has no Deleted filter, so a soft-deleted unit can still be
                // updated. The fourteen parameters match the statement's placeholders.
                cmdText = "update [PuUnit] set UnitName=@UnitName,UnitBoss=@UnitBoss,AreaID=@AreaID,UnitAddress=@UnitAddress,UnitSite=@UnitSite,"
                    + "UnitTaxNum=@UnitTaxNum,UnitBank=@UnitBank,UnitBankNum=@UnitBankNum,UnitAbout=@UnitAbout,HrID=@HrID,"
                    +"PuUnitTagID=@PuUnitTagID,iDateMod=@iDateMod where  UnitID=@UnitID and CorpID=@CorpID ";
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, cmdParams) >= 1)
                {
                    SqlParameter[] checkupdateParams = new SqlParameter[1];
                    checkupdateParams[0] = new SqlParameter("@CorpID", corpId);
                    cmdText = "update [synModule] set ServerTime=Getdate() where TableName='PuUnit' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, checkupdateParams);
                    UpdateSyncState.updateSyncState(corpId, true);

                    editResponse.message = "更新成功";
                    editResponse.statusCode = "ok";
                    return editResponse;
                }
                else
                {
                    // Zero rows means no unit with that UnitID exists for this company.
                    editResponse.message = "更新失败，没有找到对应数据";
                    editResponse.statusCode = "error";
                    return editResponse;
                }
            }
            catch (Exception ex)
            {
                editResponse.message = "异常：" + ex;
                editResponse.statusCode = "error";
                return editResponse;
            }
        }

        /// <summary>
        /// Refuses while any PuOrder, FaMoney, FaVat or WhWhs row references the unit. Otherwise it
        /// marks the unit Deleted and removes its PuUnitAddr, PuUnitLinker and PuUnitNote rows.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();

            Dictionary<string, object> dicData = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                int UnitID = Convert.ToInt32(dicData["UnitID"]);

                // One parameter array serves every statement below. @iDateMod is used only by the
                // soft-delete update, and the other statements carry it as an extra parameter.
                SqlParameter[] belongUnitParams = new SqlParameter[3];
                belongUnitParams[0] = new SqlParameter("@UnitID", UnitID);
                belongUnitParams[1] = new SqlParameter("@CorpID", corpId);
                belongUnitParams[2] = new SqlParameter("@iDateMod", DateTime.Now);

                // Checks run in order PuOrder, FaMoney, FaVat, WhWhs. They stop at the first table
                // with any referencing row, each returning its own message.
                string cmdText = "select count(0) from [PuOrder] where UnitID=@UnitID and CorpID=@CorpID ";
                if (DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, belongUnitParams) != 0)
                {
                    editResponse.message = "该供应商存在相关的采购订单、采购退货单记录，请先删除和该公司相关的订单、收支记录、以及出入库等记录。";
                    editResponse.statusCode = "error";
                    return editResponse;
                }

                cmdText = "select count(0) from [FaMoney] where UnitID=@UnitID and CorpID=@CorpID ";
                if (DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, belongUnitParams) != 0)
                {
                    editResponse.message = "该供应商存在相关的财务收支记录，请先删除和该公司相关的订单、收支记录、以及出入库等记录。";
                    editResponse.statusCode = "error";
                    return editResponse;
                }

                cmdText = "select count(0) from [FaVat] where UnitID=@UnitID and CorpID=@CorpID ";
                if (DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, belongUnitParams) != 0)
                {
                    editResponse.message = "该供应商存在相关的发票收支记录，请先删除和该公司相关的订单、收支记录、以及出入库等记录。";
                    editResponse.statusCode = "error";
                    return editResponse;
                }

                cmdText = "select count(0) from [WhWhs] where UnitID=@UnitID and CorpID=@CorpID ";
                if (DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, belongUnitParams) != 0)
                {
                    editResponse.message = "该供应商存在相关的出入库记录，请先删除和该公司相关的订单、收支记录、以及出入库等记录。";
                    editResponse.statusCode = "error";
                    return editResponse;
                }

                //删除主记录
                cmdText = "Update [PuUnit] Set Deleted=1,iDateMod=@iDateMod where UnitID=@UnitID and CorpID=@CorpID ";
                // The row stays in [PuUnit] with Deleted=1, which Page's default filter and the
                // duplicate-name checks skip.
                int RowAffected = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, belongUnitParams);

                // Child rows are removed even when the soft delete matched no row, and these
                // results are discarded.
                cmdText = "delete from [PuUnitAddr] where UnitID=@UnitID and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, belongUnitParams);

                cmdText = "delete from [PuUnitLinker] where UnitID=@UnitID and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, belongUnitParams);

                cmdText = "delete from [PuUnitNote] where UnitID=@UnitID and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, belongUnitParams); 


                // Only the soft-delete count decides the response; the child deletes do not affect
                // it.
                if (RowAffected >= 1)
                {
                    editResponse.message = "已执行删除操作。";
                    editResponse.statusCode = "ok";
                }
                else
                {
                    editResponse.message = "没有受影响行";
                    editResponse.statusCode = "error";
                }

                // The sync stamp is written whether or not a row was marked, but it is skipped if
                // an exception occurred earlier.
                SqlParameter[] updatesyncParams = new SqlParameter[1];
                updatesyncParams[0] = new SqlParameter("@CorpID", corpId);
                cmdText = "update [synModule] set ServerTime=Getdate() where TableName='PuUnit' and CorpID=@CorpID ";
                DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, updatesyncParams);
                UpdateSyncState.updateSyncState(corpId, true);
            }
            catch (Exception ex)
            {
                editResponse.message = "异常：" + ex;
                editResponse.statusCode = "error";
            }

            return editResponse;
        }

        public EditResponse EditChk(String requestXml)
        {
            EditResponse editResponse = new EditResponse();
            // The XML carries the JSON record in data and the company in corpId, and both are
            // handed to the private overload.
            EditRequest editRequest = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = editRequest.data;
            int corpId = editRequest.corpId;

            return EditChk(recordJson, corpId);
        }

        /// <summary>
        /// Sets only UnitChk and iDateMod. Both UnitID and UnitChk must be present, and UnitChk is
        /// not range-checked beyond Convert.ToInt32.
        /// </summary>
        private EditResponse EditChk(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            Dictionary<string, object> dicData = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                int UnitID = Convert.ToInt32(dicData["UnitID"]);
                int UnitChk = Convert.ToInt32(dicData["UnitChk"]);
                

                SqlParameter[] cmdParams = new SqlParameter[4];
                cmdParams[0] = new SqlParameter("@UnitID", UnitID);
                cmdParams[1] = new SqlParameter("@UnitChk", UnitChk);
                cmdParams[2] = new SqlParameter("@CorpID", corpId);
                cmdParams[3] = new SqlParameter("@iDateMod", DateTime.Now);

                string cmdText = "update [PuUnit] set UnitChk=@UnitChk,iDateMod=@iDateMod where UnitID=@UnitID and CorpID=@CorpID";
                // Zero rows means no such unit in this company. Sync state is stamped only when a
                // row changed.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, cmdParams) >= 1)
                {
                    SqlParameter[] checkupdateParams = new SqlParameter[1];
                    checkupdateParams[0] = new SqlParameter("@CorpID", corpId);
                    cmdText = "update [synModule] set ServerTime=Getdate() where TableName='PuUnit' and CorpID=@CorpID ";
                    DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, checkupdateParams);
                    UpdateSyncState.updateSyncState(corpId, true);

                    editResponse.message = "";
                    editResponse.statusCode = "ok";
                    return editResponse;
                }
                else
                {
                    editResponse.message = "状态更新失败";
                    editResponse.statusCode = "error";
                    return editResponse;
                }
            }
            catch (Exception ex)
            {
                editResponse.message = ex.ToString();
                editResponse.statusCode = "error";
                return editResponse;
            }
        }

        //统计各种单据的情况
        public ViewResponse NumberMap(string requestXml)
        {
            ViewResponse viewResponse = new ViewResponse();
            // The root element is renamed to ViewRequest first, so XML sent under another root
            // name still deserialises as a ViewRequest.
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            FileHelper.WriteFile("XML=" + requestXml);
            ViewRequest viewRequest = Serializer<ViewRequest>.DeserializeFromXml(requestXml);
            int corpId = viewRequest.corpId;

            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(viewRequest.strWhere);

            return NumberMap(whereDic, corpId);
        }

        /// <summary>
        /// Runs seven separate count queries, each filtered by CorpID plus its own fixed
        /// conditions. The results are returned as one JSON object.
        /// </summary>
        private ViewResponse NumberMap(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse viewResponse = new ViewResponse();
            try
            {

                // This single @CorpID parameter array is reused by all seven queries.
                SqlParameter[] cmdParams = new SqlParameter[1];
                cmdParams[0] = new SqlParameter("@CorpID", corpId);
                //统计单位个数
                string cmdText = "select count(0)  from [PuUnit] where CorpID=@CorpID and  Deleted=0   ";
                // Only UnitCount and ItemBuyCount exclude deleted rows; the other counts include
                // every row of the company.
                int UnitCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, cmdParams);
                //统计采购单个数
                cmdText = "select count(0)  from [PuOrder] where OrderType=1 and  CorpID=@CorpID  ";
                // OrderType 1 and 2 split PuOrder into CgCount and CtCount. Rows with any other
                // OrderType appear in neither.
                int CgCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, cmdParams);
                //统计采购退货个个数
                cmdText = "select count(0)  from [PuOrder] where OrderType=2 and CorpID=@CorpID  ";
                int CtCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, cmdParams);
                //统计联系人个数
                cmdText = "select count(0)  from [PuUnitLinker] where   CorpID=@CorpID  ";
                int LinkerCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, cmdParams);
                //统计地址个数
                cmdText = "select count(0)  from [PuUnitAddr] where  CorpID=@CorpID  ";
                int AddrCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, cmdParams);
                //统计订单备注个数
                cmdText = "select count(0)  from [PuUnitNote] where CorpID=@CorpID  ";
                int NoteCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, cmdParams);

                //统计可采购品牌个数
                cmdText = "select count(0)  from [WhItem] where isBuy=1 and CorpID=@CorpID and  Deleted=0   ";
                int ItemBuyCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, cmdParams);

                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("UnitCount", UnitCount); dic.Add("CgCount", CgCount); dic.Add("CtCount", CtCount);
                dic.Add("LinkerCount", LinkerCount); dic.Add("AddrCount", AddrCount); dic.Add("NoteCount", NoteCount);
                dic.Add("ItemBuyCount", ItemBuyCount);
               

                // Serialises as a flat object such as {"UnitCount":12,"CgCount":3,...} with the
                // seven keys above.
                viewResponse.data = JsonConvert.SerializeObject(dic);
                viewResponse.message = "";
                viewResponse.statusCode = "ok";
            }
            catch (Exception ex)
            {
                // Any failing query discards all counts and returns an error with empty data.
                viewResponse.message = ex.ToString();
                viewResponse.data = "";
                viewResponse.statusCode = "error";
            }
            return viewResponse;
        }


    }
}
