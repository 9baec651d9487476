/*
 * Records returns against lends: rows of WhLendBack are listed, inserted, updated and deleted per
 * corpId, and each write also moves the running BackAmount on the parent WhLend row.
 * ItemLendBackFactory picks the client-specific subclass, and each one inherits all its behavior
 * from ItemLendBack. Insert writes both tables inside one transaction; update and delete run
 * separate commands, changing WhLendBack first and then applying the difference to WhLend. The
 * parent's LendChk comes from the request on insert and update, and is set to 2 on delete once the
 * parent's BackAmount reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using prileVex.Helper;

namespace prileVex.Wh
{
    /// <summary>
    /// Picks the service by client tag with a case-sensitive match: "PC" gives PcItemLendBack,
    /// "Phone" gives PhoneItemLendBack, and anything else, such as "phone" or null, falls back to
    /// PcItemLendBack.
    /// </summary>
    class ItemLendBackFactory
    {
        public static ItemLendBack CreateInstance(string pdClient)
        {
            ItemLendBack instance = null;
            if (pdClient == "PC")
            {
                instance = new PcItemLendBack();
            }
            else if (pdClient == "Phone")
            {
                instance = new PhoneItemLendBack();
            }
            else
            {
                instance = new PcItemLendBack();
            }
            return instance;
        }
       
    }
    /// <summary>
    /// Abstract base for the return services; every operation here keeps the parent lend's
    /// BackAmount in step with its returns.
    /// </summary>
    abstract class ItemLendBack : BaseService
    {
        /// <summary>
        /// Same paging scheme as the lend list but over WhLendBack, with the highest BackID first
        /// by default; an empty result reports columnCount 0.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse response = new PageResponse();

            whereDic["CorpID="] = corpId;
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);
            string orderText = ParshHelper.CreateOrderText(orderDic);
            if (orderText==string.Empty) {
                orderText = "order by  BackID DESC";
            }
            string cmdText = string.Format("select count(0)  from [WhLendBack] {0}", whereText);
            int rowCount = 0;
            FileHelper.WriteFile("SQL:" + cmdText);
            rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, cmdText, whereParas);

            if (rowCount <= 0)
            {
                response.rowCount = 0;
                response.columnCount = 0;
                response.message = "";
                response.statusCode = "ok";
                return response;
            }

            // Example: pageIndex 2 with pageSize 10 gives rows 11 to 20; pageIndex 0 or below
            // starts at row 1.
            int rowStart = pageSize * (pageIndex - 1) + 1;
            if (pageIndex <= 0)
            {
                rowStart = 1;
            }
            int rowEnd = rowStart + pageSize - 1;


            SqlParameter[] parameters = 
            {
                new SqlParameter("@RowStart",rowStart),
                new SqlParameter("@RowEnd",rowEnd)};
            // Eight fixed columns are returned, LendID among them, so each return can be tied to
            // its lend.
            cmdText =string.Format( "select BackDate,BackType,ItemID,BackAmount,iDateAdd,iDateMod,BackID,LendID  from (select row_number() over ({0}) as row_num,* from [WhLendBack] {1}  ) t where row_num  between @RowStart and  @RowEnd"
                , orderText, whereText);
            try
            {
                DataTable dt = DbHelper.ExecuteDataTable(Global.ConnStr, cmdText, parameters.Concat(whereParas).ToArray());
                response.data = JsonConvert.SerializeObject(dt, new DataTableConverter());
                response.message = "";
                response.statusCode = "ok";
                response.rowCount = rowCount;
                response.columnCount = dt.Columns.Count;
            }
            catch (SqlException ex)
            {
                throw new Exception(ex.Message);
            }
            return response;
        }
        /// <summary>
        /// Inserts a return and adds its amount to the parent lend inside one transaction, so the
        /// two writes are committed together or not at all.
        /// </summary>
        protected override EditResponse Add(string recordJson,int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                FileHelper.WriteFile("新增开始");
                int lendid = Convert.ToInt32(dic["LendID"]);
                int itemid = Convert.ToInt32(dic["ItemID"]);
                // LendChk is read from the request and written to the parent lend on success, so
                // the caller sets the lend's new status.
                int chk = Convert.ToInt32(dic["LendChk"]);
                DateTime date = Convert.ToDateTime(dic["BackDate"]);
                int backtype = Convert.ToInt32(dic["BackType"]);
                float backamount = Convert.ToSingle(dic["BackAmount"]);
                DateTime nowdate = DateTime.Now;
                FileHelper.WriteFile("进入新增状态");
                SqlParameter[] parameters1 = 
                {
                    new SqlParameter("@CorpID",corpId),
                    new SqlParameter("@BackDate",date.Date),
                    new SqlParameter("@LendID",lendid),
                    new SqlParameter("@ItemID",itemid),
                    new SqlParameter("@BackType",backtype),
                    new SqlParameter("@BackAmount",backamount),
                    new SqlParameter("@idateAdd",nowdate),
                    new SqlParameter("@idateMod",nowdate)
                    
                };
                string cmdText = "insert into [WhLendBack] (BackDate,LendID,ItemID,BackType,BackAmount,idateAdd,idateMod,CorpID) values(@BackDate,@LendID,@ItemID,@BackType,@BackAmount,@idateAdd,@idateMod,@CorpID)";

                // One connection and one transaction carry both commands; each SqlCommand must be
                // given the transaction, because the connection holds a pending local transaction.
                using (SqlConnection conn = new SqlConnection(Global.ConnStr))
                {
                conn.Open();
                using (SqlTransaction tran = conn.BeginTransaction())
                {
                SqlCommand cmd = new SqlCommand(cmdText, conn, tran);
                cmd.Parameters.AddRange(parameters1);
                // If the insert affects no row, the transaction is never committed, and disposing
                // it at the end of its using block rolls it back.
                int count = cmd.ExecuteNonQuery();
                FileHelper.WriteFile("新增完成=" + count);
                if (count >= 1)
                {
                    SqlParameter[] parameters2 = 
                    {
                        new SqlParameter("@BackDate",date.Date),
                        new SqlParameter("@LendID",lendid),
                        new SqlParameter("@LendChk",chk),
                        new SqlParameter("@BackAmount",System.Convert.ToSingle(backamount)),
                        new SqlParameter("@idateMod",nowdate),
                        new SqlParameter("@CorpID",corpId)
                    };
                    FileHelper.WriteFile("更新归还=" + backamount +" "+lendid);
                    // BackAmount += adds this return to the running total on the lend, and
                    // BackDate is overwritten with this return's date; for example, a lend at 3
                    // with a return of 2 ends at 5.
                    cmdText = string.Format("update [WhLend] set BackAmount+=@BackAmount,BackDate=@BackDate,LendChk=@LendChk,idateMod=@idateMod where  LendID=@LendID and CorpID=@CorpID");
                    SqlCommand cmd2 = new SqlCommand(cmdText, conn, tran);
                    cmd2.Parameters.AddRange(parameters2);
                    int bamount = cmd2.ExecuteNonQuery();
                    // Zero rows here means no lend with that LendID exists in corpId, so the
                    // inserted return is rolled back as well.
                    if (bamount >= 1)
                    {
                        tran.Commit();
                        response.message = "";
                        response.statusCode = "ok";
                    }
                    else
                    {
                        tran.Rollback();
                        response.message = "新增失败，没有找到对应数据";
                        response.statusCode = "error";
                    }
                    
                    
                    
                }
                else
                {
                    response.message = "新增失败，没有找到对应数据";
                    response.statusCode = "error";
                }
                }
                }
            }
            catch (Exception ex) {

                response.message = "新增异常 :  " + ex.ToString();
                response.statusCode = "error";
            }

            return response;
        }
        /// <summary>
        /// Changes one return and moves the parent lend's BackAmount by the difference between the
        /// new and old amount; the old amount is read first, then the return row and then the lend
        /// are updated, each as its own command.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int lendid = Convert.ToInt32(dic["LendID"]);
                int chk = Convert.ToInt32(dic["LendChk"]);
                int backid = Convert.ToInt32(dic["BackID"]);
                DateTime date = Convert.ToDateTime(dic["BackDate"]);
                int backtype = Convert.ToInt32(dic["BackType"]);
                float backamount = Convert.ToSingle(dic["BackAmount"]);
                FileHelper.WriteFile("进入更新状态");

                string cmdText1 = "select BackAmount from [WhLendBack] where BackID=@BackID and CorpID=@CorpID ";
                SqlParameter[] parameters_old = 
                {
                    new SqlParameter("@BackID",backid),
                    new SqlParameter("@CorpID",corpId)
                };
               
                // This read must come before the update below; after it, the stored amount would
                // already be the new one and the difference would be zero.
                float oldbackamount = DbHelper.ExecuteScalar<float>(Global.ConnStr, cmdText1, parameters_old);  

                SqlParameter[] parameters = 
                {
                    new SqlParameter("@BackDate",date.Date),
                    new SqlParameter("@BackID",backid),
                    new SqlParameter("@BackAmount",backamount),
                    new SqlParameter("@BackType",backtype),
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID",corpId)
                };
                string cmdText = "update [WhLendBack]  set BackDate=@BackDate,BackAmount=@BackAmount,BackType=@BackType,iDateMod=@iDateMod where BackID=@BackID and  CorpID=@CorpID ";
                int count = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, parameters);
                FileHelper.WriteFile("更新完成=" + count);
                if (count >= 1)
                {
                    // Difference example: old 5 and new 8 adds 3 to the lend; old 5 and new 2 adds
                    // -3.
                    SqlParameter[] parameters2 = 
                    {
                        new SqlParameter("@CorpID",corpId),
                        new SqlParameter("@BackDate",date.Date),
                        new SqlParameter("@LendID",lendid),
                        new SqlParameter("@LendChk",chk),
                        new SqlParameter("@BackAmount",(backamount-oldbackamount)),
                        new SqlParameter("@idateMod",DateTime.Now)
                    };
                    cmdText = string.Format("update [WhLend] set BackAmount+=@BackAmount,LendChk=@LendChk,BackDate=@BackDate,idateMod=@idateMod where  LendID=@LendID and CorpID=@CorpID");
                    // The count from the lend update is not checked; the response is ok once the
                    // return row itself changed.
                    count = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, parameters2);                   
                    response.message = "";
                    response.statusCode = "ok";
                    
                    
                    
                }
                else
                {
                    response.message = "更新失败，没有找到对应数据";
                    response.statusCode = "error";
                }
            }
            catch (Exception ex)
            {

                response.message = "更新异常 :  " + ex.ToString();
                response.statusCode = "error";
            }

            return response;
        }

        /// <summary>
        /// Removes a return and takes its amount back off the parent lend; when the lend's
        /// BackAmount then reads exactly 0, its LendChk is set to 2.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse response = new EditResponse();
            Dictionary<string, object> dic = ParshHelper.JObjectToDictionaty(recordJson);
            try
            {
                int backid = Convert.ToInt32(dic["BackID"]);
                string cmdText1 = "select LendID,BackAmount from [WhLendBack] where BackID=@BackID and CorpID=@CorpID";
                SqlParameter[] parameters_row = 
                {
                    new SqlParameter("@BackID",backid),
                    new SqlParameter("@CorpID",corpId)
                };
                // LendID and BackAmount are read before the delete, since both are needed to
                // adjust the lend afterwards.
                DataRow dr = DbHelper.ExecuteDataRow(Global.ConnStr, cmdText1, parameters_row);
                // Values pass through ToString before conversion; a DBNull becomes an empty
                // string, which fails to convert and ends in the catch.
                int lendid=Convert.ToInt32(dr["LendID"].ToString());
                float backamount=Convert.ToSingle(dr["BackAmount"].ToString());
                
                SqlParameter[] parameters = 
                {
                    new SqlParameter("@BackID",backid),
                    new SqlParameter("@CorpID",corpId)
                };
                string cmdText = "delete  from [WhLendBack]   where BackID=@BackID and CorpID=@CorpID ";
                int count = DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, parameters);
                FileHelper.WriteFile("删除状态:" + count);
                if (count >= 1)
                {
                    SqlParameter[] parameters2 = 
                    {
                        new SqlParameter("@LendID",lendid),
                        new SqlParameter("@BackAmount",backamount),
                        new SqlParameter("@iDateMod",DateTime.Now),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Subtracts the deleted amount; for example, a lend at 7 losing a return of 3
                    // drops to 4.
                    cmdText = "update [WhLend]  set BackAmount=BackAmount-@BackAmount,iDateMod=@iDateMod where LendID=@LendID and  CorpID=@CorpID ";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, parameters2);

                    cmdText1 = "select BackAmount from [WhLend] where LendID=@LendID and CorpID=@CorpID ";
                    SqlParameter[] parameters3 = 
                    {
                        new SqlParameter("@LendID",lendid),
                        new SqlParameter("@CorpID",corpId)
                    };
                    // Only an exact 0 changes the status: a lend at 3 losing its only return of 3
                    // reaches 0 and gets LendChk 2.
                    if (DbHelper.ExecuteScalar<float>(Global.ConnStr, cmdText1, parameters3)==0) {
                        cmdText = "update [WhLend]  set LendChk=@LendChk where LendID=@LendID and  CorpID=@CorpID";
                        SqlParameter[] parameters4 = 
                        {
                            new SqlParameter("@LendChk",System.Convert.ToSingle(2)),
                            new SqlParameter("@LendID",lendid),
                            new SqlParameter("@CorpID",corpId)
                        };
                        DbHelper.ExecuteNonQuery(Global.ConnStr, cmdText, parameters4);
                    }
                    // Ok once the return row was deleted, whatever the follow-up updates affected.
                    response.message = "已执行删除操作。";
                    response.statusCode = "ok";    
           
                }
                else
                {
                    response.message = "删除操作错误。";
                    response.statusCode = "error";
                }
            }
            catch (Exception ex)
            {

                response.message = "更新异常 :  " + ex.ToString();
                response.statusCode = "error";
            }

            return response;
        }

    }
    /// <summary>
    /// Client-specific variants with no members of their own; they behave exactly like
    /// ItemLendBack.
    /// </summary>
    class PhoneItemLendBack : ItemLendBack
    {

    }

    class PcItemLendBack : ItemLendBack
    {

    }
}
