/*
 * Keeps a FaMoney ledger of money records in SQL Server and, when amounts are added, edited or
 * deleted, pushes the signed change into running totals kept in other tables: sysBook and
 * sysAccount balances, SaOrder or PuOrder order totals, and SaUnit or PuUnit unit totals. The
 * overridden Page, View, Edit, Add and Delete, and the XML-driven EditState, EditZz, AddZz,
 * EditUnit, AddUnit and NumberMap entry points, each do similar steps. They parse a JSON record
 * into a dictionary, may check the paying account's balance, write FaMoney, and then call the
 * small state* helpers. Those helpers only ever add with +=, so each caller must pass a delta: the
 * full amount on add, new minus old on edit, and a negated amount on delete. Which order table is
 * touched depends on the first two characters of LinkNum, and each statement runs through DbHelper
 * as a separate call, filtered by CorpID.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Data.SqlClient;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using prileVex.Helper;

namespace prileVex.Fa
{
    /// <summary>
    /// Abstract service over the FaMoney table that fills the BaseService Page/View/Edit/Add/Delete
    /// hooks and adds public XML entry points for transfers, unit payments, check-state changes and
    /// row counts. It declares no fields, so every method reads what it needs from the database on
    /// each call and shares nothing in memory with the others.
    /// </summary>
    abstract class Money : BaseService
    {

        /// <summary>
        /// Adds bookIn and bookOut onto the BookIn and BookOut totals of one sysBook row of the
        /// corporation and stamps iDateMod. Because the SQL uses +=, the arguments are deltas, not
        /// new totals: Edit passes new minus old (500 after 200 gives 300), Delete passes negated
        /// amounts, and zero on a side leaves that total as it was while iDateMod still changes.
        /// The row count from ExecuteNonQuery is discarded, so the caller cannot tell whether the
        /// BookID matched a row.
        /// </summary>
        public void stateSysBookValue(int bookId,float bookIn, float bookOut,int corpId)
        {

            SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@BookID",bookId), 
                    new SqlParameter("@BookIn",bookIn),   
                    new SqlParameter("@BookOut",bookOut),                 
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID", corpId),  
            };

            // Pairing BookID with CorpID in the WHERE keeps a book id from matching a row that
            // belongs to another corporation; both totals move in the one statement.
            string strSql = "update [sysBook]  set  BookIn+=@BookIn,BookOut+=@BookOut,iDateMod=@iDateMod where  BookID=@BookID and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms);
        }

        /// <summary>
        /// Same += pattern on sysAccount's AccountIn and AccountOut. The balance checks in Edit,
        /// Add, EditZz, AddZz, EditUnit and AddUnit compute AccountStart + AccountIn - AccountOut
        /// from this same row, so whatever is pushed here changes what later checks allow: start
        /// 1000, in 500 and out 300 give 1200; pushing 200 on the out side leaves 1000. Transfers
        /// call it once per account, with the amount on the In side of one and the Out side of the
        /// other.
        /// </summary>
        public void stateSysAccountValue(int accountId, float accountIn, float accountOut, int corpId)
        {

            SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@AccountID",accountId), 
                    new SqlParameter("@AccountIn",accountIn),   
                    new SqlParameter("@AccountOut",accountOut),                 
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID", corpId),  
            };

            string strSql = "update [sysAccount]  set  AccountIn+=@AccountIn,AccountOut+=@AccountOut,iDateMod=@iDateMod where  AccountID=@AccountID and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms);
        }



        /// <summary>
        /// Adds feeIn to SaOrder.FeeIn for the order whose OrderNum equals the whole LinkNum,
        /// prefix included. Callers reach it only when LinkNum starts with XS, passing the full
        /// amount on Add, new minus old on Edit and the negated stored amount on Delete, so the
        /// column holds the running sum over all linked records.
        /// </summary>
        public void stateSaXS_FeeIn(string orderNum, double feeIn, int corpId)
        {

            SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@FeeIn",feeIn),   
                    new SqlParameter("@OrderNum",orderNum),                 
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID", corpId), 
            };

            // OrderNum and CorpID both bound as parameters; an order number that matches no row
            // changes nothing and raises nothing here.
            string strSql = "update [SaOrder]  set  FeeIn+=@FeeIn,iDateMod=@iDateMod where  OrderNum=@OrderNum and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms);
        }


        /// <summary>
        /// Counterpart for SaOrder.FeeOut, reached when LinkNum starts with XT on the HRFK paths of
        /// Edit, Add and Delete. The sign comes from the caller; on Delete the amount arrives
        /// already negated, so the += lowers the total.
        /// </summary>
        public void stateSaXT_FeeOut(string orderNum, double feeOut, int corpId)
        {

            SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@FeeOut",feeOut),   
                    new SqlParameter("@OrderNum",orderNum),                 
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID", corpId), 
            };

            string strSql = "update [SaOrder]  set  FeeOut+=@FeeOut,iDateMod=@iDateMod where  OrderNum=@OrderNum and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms);
        }

        /// <summary>
        /// Adds to PuOrder.FeeOut. The HRFK paths send here every LinkNum longer than two
        /// characters whose first two are not XT, so any other prefix lands on PuOrder and simply
        /// matches no row if no such OrderNum exists there.
        /// </summary>
        public void statePuCG_FeeOut(string orderNum, double feeOut, int corpId)
        {

            SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@FeeOut",feeOut),   
                    new SqlParameter("@OrderNum",orderNum),                 
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID", corpId), 
            };

            string strSql = "update [PuOrder]  set  FeeOut+=@FeeOut,iDateMod=@iDateMod where  OrderNum=@OrderNum and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms);
        }


        /// <summary>
        /// Adds to PuOrder.FeeIn; the non-HRFK paths of Edit, Add and Delete send here every
        /// LinkNum longer than two characters that does not begin with XS.
        /// </summary>
        public void statePuCT_FeeIn(string orderNum, double feeIn, int corpId)
        {

            SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@FeeIn",feeIn),   
                    new SqlParameter("@OrderNum",orderNum),                 
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID", corpId), 
            };

            string strSql = "update [PuOrder]  set  FeeIn+=@FeeIn,iDateMod=@iDateMod where  OrderNum=@OrderNum and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms);
        }

        /// <summary>
        /// Turns the sales order number into a unit id through CommonHelper.getSaUntiID, then adds
        /// the amount to that unit's TotalFeeIn. Callers invoke it right after stateSaXS_FeeIn with
        /// the same amount, so the order total and the unit total move together; they are two
        /// separate statements run one after the other.
        /// </summary>
        public void stateSaUnit_FeeIn(string orderNum, double feeIn, int corpId)
        {
            // The looked-up id is used as returned; the WHERE still requires CorpID to match, so
            // the update can only reach a unit of this corporation.
            int UnitId = CommonHelper.getSaUntiID(orderNum, corpId);
            SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@FeeIn",feeIn),  
                    new SqlParameter("@UnitID",UnitId),                
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID", corpId), 
            };

            string strSql = "update [SaUnit]  set  TotalFeeIn+=@FeeIn,iDateMod=@iDateMod where  UnitID=@UnitID and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms);
        }


        /// <summary>
        /// Same unit lookup as stateSaUnit_FeeIn, adding to SaUnit.TotalFeeOut; always called
        /// paired with stateSaXT_FeeOut and the same signed amount.
        /// </summary>
        public void stateSaUnit_FeeOut(string orderNum, double feeOut, int corpId)
        {

            int UnitId = CommonHelper.getSaUntiID(orderNum, corpId);
            SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@FeeOut",feeOut),         
                    new SqlParameter("@UnitID",UnitId),        
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID", corpId), 
            };

            string strSql = "update [SaUnit]  set  TotalFeeOut+=@FeeOut,iDateMod=@iDateMod where  UnitID=@UnitID and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms);
        }

        /// <summary>
        /// Resolves the unit through CommonHelper.getPuUntiID instead and adds to
        /// PuUnit.TotalFeeIn; paired with statePuCT_FeeIn.
        /// </summary>
        public void statePuUnit_FeeIn(string orderNum, double feeIn, int corpId)
        {
            int UnitId = CommonHelper.getPuUntiID(orderNum, corpId);
            SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@FeeIn",feeIn),   
                    new SqlParameter("@UnitID",UnitId),                
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID", corpId),  
            };

            string strSql = "update [PuUnit]  set  TotalFeeIn+=@FeeIn,iDateMod=@iDateMod where  UnitID=@UnitID and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms);
        }


        /// <summary>
        /// PuUnit counterpart for TotalFeeOut, paired with statePuCG_FeeOut on the HRFK paths.
        /// </summary>
        public void statePuUnit_FeeOut(string orderNum, double feeOut, int corpId)
        {

            int UnitId = CommonHelper.getPuUntiID(orderNum, corpId);
            SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@FeeOut",feeOut),         
                    new SqlParameter("@UnitID",UnitId),        
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID", corpId), 
            };

            string strSql = "update [PuUnit]  set  TotalFeeOut+=@FeeOut,iDateMod=@iDateMod where  UnitID=@UnitID and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms);
        }




        /// <summary>
        /// The Pay* helpers mirror the Fee* ones but write the PayIn and PayOut columns. They are
        /// called only from the unit-record paths (EditUnit, AddUnit and the UNITFK/UNITSK branches
        /// of Delete), while the Fee* helpers serve the HR paths, so the two kinds of record
        /// accumulate in separate columns of the same order row.
        /// </summary>
        public void stateSaXS_PayIn(string orderNum, double payIn, int corpId)
        {

            SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@PayIn",payIn),   
                    new SqlParameter("@OrderNum",orderNum),                 
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID", corpId), 
            };

            string strSql = "update [SaOrder]  set  PayIn+=@PayIn,iDateMod=@iDateMod where  OrderNum=@OrderNum and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms);
        }


        /// <summary>
        /// Adds to SaOrder.PayOut for XT-prefixed links on the UNITFK paths; Delete passes the
        /// negated stored MoneyOut.
        /// </summary>
        public void stateSaXT_PayOut(string orderNum, double payOut, int corpId)
        {

            SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@PayOut",payOut),   
                    new SqlParameter("@OrderNum",orderNum),                 
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID", corpId), 
            };

            string strSql = "update [SaOrder]  set  PayOut+=@PayOut,iDateMod=@iDateMod where  OrderNum=@OrderNum and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms);
        }


        /// <summary>
        /// Adds to PuOrder.PayOut for every UNITFK link longer than two characters that does not
        /// start with XT.
        /// </summary>
        public void statePuCG_PayOut(string orderNum, double payOut, int corpId)
        {

            SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@PayOut",payOut),   
                    new SqlParameter("@OrderNum",orderNum),                 
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID", corpId), 
            };

            string strSql = "update [PuOrder]  set  PayOut+=@PayOut,iDateMod=@iDateMod where  OrderNum=@OrderNum and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms);
        }


        /// <summary>
        /// Adds to PuOrder.PayIn for every non-UNITFK unit link longer than two characters that
        /// does not start with XS.
        /// </summary>
        public void statePuCT_PayIn(string orderNum, double payIn, int corpId)
        {

            SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@PayIn",payIn),   
                    new SqlParameter("@OrderNum",orderNum),                 
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID", corpId), 
            };

            string strSql = "update [PuOrder]  set  PayIn+=@PayIn,iDateMod=@iDateMod where  OrderNum=@OrderNum and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms);
        }

        /// <summary>
        /// Payments routed through the Pay helpers accumulate on the unit in TotalOrderIn and
        /// TotalOrderOut, not in the TotalFee columns, so unit fee totals and unit payment totals
        /// stay apart; the unit is found by the same getSaUntiID lookup as the fee helpers.
        /// </summary>
        public void stateSaUnit_PayIn(string orderNum, double payIn, int corpId)
        {
            int UnitId = CommonHelper.getSaUntiID(orderNum, corpId);
            SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@PayIn",payIn),   
                    new SqlParameter("@UnitID",UnitId),                
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID", corpId), 
            };

            string strSql = "update [SaUnit]  set  TotalOrderIn+=@PayIn,iDateMod=@iDateMod where  UnitID=@UnitID and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms);
        }


        /// <summary>
        /// Adds to SaUnit.TotalOrderOut, paired with stateSaXT_PayOut and the same amount.
        /// </summary>
        public void stateSaUnit_PayOut(string orderNum, double payOut, int corpId)
        {

            int UnitId = CommonHelper.getSaUntiID(orderNum, corpId);
            SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@PayOut",payOut),         
                    new SqlParameter("@UnitID",UnitId),        
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID", corpId), 
            };

            string strSql = "update [SaUnit]  set  TotalOrderOut+=@PayOut,iDateMod=@iDateMod where  UnitID=@UnitID and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms);
        }

        /// <summary>
        /// Resolves the PuUnit id and adds to TotalOrderIn, paired with statePuCT_PayIn.
        /// </summary>
        public void statePuUnit_PayIn(string orderNum, double payIn, int corpId)
        {
            int UnitId = CommonHelper.getPuUntiID(orderNum, corpId);
            SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@PayIn",payIn),   
                    new SqlParameter("@UnitID",UnitId),                
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID", corpId),  
            };

            string strSql = "update [PuUnit]  set  TotalOrderIn+=@PayIn,iDateMod=@iDateMod where  UnitID=@UnitID and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms);
        }


        /// <summary>
        /// Adds to PuUnit.TotalOrderOut, paired with statePuCG_PayOut.
        /// </summary>
        public void statePuUnit_PayOut(string orderNum, double payOut, int corpId)
        {

            int UnitId = CommonHelper.getPuUntiID(orderNum, corpId);
            SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@PayOut",payOut),         
                    new SqlParameter("@UnitID",UnitId),        
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID", corpId), 
            };

            string strSql = "update [PuUnit]  set  TotalOrderOut+=@PayOut,iDateMod=@iDateMod where  UnitID=@UnitID and CorpID=@CorpID ";

            DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms);
        }


        /// <summary>
        /// Returns one page of FaMoney rows as JSON in three steps: count the matching rows, return
        /// an empty ok response when there are none, then fetch the numbered slice. The count and
        /// the slice reuse the same whereText and whereParas, so both apply the same filter.
        /// rowCount in the response is the total over all pages, which lets the client work out the
        /// page count.
        /// </summary>
        protected override PageResponse Page(int pageIndex, int pageSize, int corpId, Dictionary<string, object> whereDic, Dictionary<string, object> orderDic)
        {
            PageResponse pageResponse = new PageResponse();

            // Assigning CorpID into the caller's dictionary overrides any value already under that
            // key, and because the dictionary is the caller's own object, the caller sees the
            // added entry afterwards.
            whereDic["CorpID="] = corpId;
            string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

            // With no ordering requested, rows come newest first by iDateAdd. The same text drives
            // row_number below, so it also decides which rows fall on which page.
            string orderText = ParshHelper.CreateOrderText(orderDic);
            if (orderText == string.Empty)
            {
                orderText = "order by  iDateAdd Desc";
            }

            {
                //件数取るためのSQL作成
                //■■■DB依存です！！
                string sqlCount = string.Format("select count(0)  from [FaMoney] {0}", whereText);
                // Both the count query and the page query are written to the console before
                // running.
                Console.WriteLine("sql:" + sqlCount);

                int rowCount = 0;
                rowCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlCount, whereParas);

                // Zero matches returns ok with rowCount and columnCount 0 and leaves data as
                // constructed, so a client must treat that as an empty page rather than an error.
                if (rowCount <= 0)
                {
                    pageResponse.rowCount = 0;
                    pageResponse.columnCount = 0;
                    pageResponse.message = "";
                    pageResponse.statusCode = "ok";
                    return pageResponse;
                }

                // Pages are 1-based and the range is inclusive: pageIndex 3 with pageSize 20 gives
                // rows 41 to 60. A pageIndex of 0 or below is treated as the first page, rows 1 to
                // pageSize; for pageIndex 0 the formula alone would give -19.
                int recordBegin = pageSize * (pageIndex - 1) + 1;
                if (pageIndex <= 0)
                {
                    recordBegin = 1;
                }
                int recordEnd = recordBegin + pageSize - 1;

                SqlParameter RowStart = new SqlParameter("@RowStart", recordBegin);
                SqlParameter RowEnd = new SqlParameter("@RowEnd", recordEnd);
                
                // sqlCount is reused for the data query. The inner select numbers every filtered
                // row by the chosen order, and the outer one keeps the row_num range with an
                // inclusive BETWEEN; the fixed column list is what the client receives, unlike
                // View, which returns every column.
                sqlCount = string.Format("select  MoneyNum,MoneyDate,MoneyType,AccountID,PayTagID,BookID,MoneyIn,MoneyOut,UnitID,HrID,LinkNum,MoneyChk,UserAdd,iDateAdd,MoneyID,MoneyAbout  from (select row_number() over ({0}) as row_num,* from [FaMoney] {1}  ) t where row_num  between @RowStart and  @RowEnd", orderText, whereText);
                
                Console.WriteLine("sql:" + sqlCount);

                try
                {
                    // RowStart and RowEnd are placed ahead of the filter parameters so one array
                    // carries every placeholder the statement uses.
                    DataTable dataTable = DbHelper.ExecuteDataTable(Global.ConnStr, sqlCount, new[] { RowStart, RowEnd }.Concat(whereParas).ToArray());
                    // DataTableConverter writes the table as a JSON array of row objects;
                    // columnCount is the column count of the returned table and rowCount the total
                    // across all pages, not the number of rows on this page.
                    pageResponse.data = JsonConvert.SerializeObject(dataTable, new DataTableConverter());           
                    pageResponse.message = "";
                    pageResponse.statusCode = "ok";
                    pageResponse.rowCount = rowCount;
                    pageResponse.columnCount = dataTable.Columns.Count;
                }
                catch (SqlException e1)
                {
                    // A SqlException is rethrown as a plain Exception carrying only its message,
                    // so Page hands errors to its caller rather than returning an error status as
                    // View and the edit methods do.
                    throw new Exception(e1.Message);
                }

            }

            return pageResponse;
        }

        /// <summary>
        /// Returns the first FaMoney row matching the filter, always restricted to the caller's
        /// CorpID, as a JSON array holding zero or one row. top(1) has no order by, so when several
        /// rows match, the query does not fix which one comes back. Any exception becomes
        /// statusCode error with the exception text in message and an empty data string.
        /// </summary>
        protected override ViewResponse View(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse viewResponse = new ViewResponse();

            try
            {
                whereDic["CorpID="] = corpId;

                string whereText = ParshHelper.CreateWhereText(whereDic, out SqlParameter[] whereParas);

                string sqlQuery = string.Format("select top(1) * from [FAMoney] {0} ", whereText);

                DataTable dataTable = DbHelper.ExecuteDataTable(Global.ConnStr, sqlQuery, whereParas);

                viewResponse.data = JsonConvert.SerializeObject(dataTable, new DataTableConverter());

                viewResponse.message = "";
                viewResponse.statusCode = "ok";

            }
            catch (Exception e)
            {
                viewResponse.message = e.ToString();
                viewResponse.data = "";
                viewResponse.statusCode = "error";

            }

            return viewResponse;
        }


        /// <summary>
        /// Updates an existing HR money record and pushes the change, not the new amount, to the
        /// linked order, unit, book and account totals. It reads the stored MoneyIn and MoneyOut
        /// first, then branches on MoneyType. HRFK rewrites MoneyOut and sends differences through
        /// the Fee*Out helpers (XT to SaOrder and SaUnit, other prefixes to the Pu tables); every
        /// other type rewrites MoneyIn and uses the Fee*In helpers (XS to the Sa tables, others to
        /// the Pu tables). Only when an update reports a row does the ok status let the last step
        /// adjust sysBook and sysAccount.
        /// </summary>
        protected override EditResponse Edit(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();

            // Parsing sits before the try block, so anything thrown while parsing the JSON is not
            // turned into an error response by this method.
            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
               
                // Each field is read through the dictionary indexer, so a missing key throws
                // KeyNotFoundException, which the catch below reports as an error; a null value
                // converts to 0 for numbers and to an empty string for text.
                int MoneyID = Convert.ToInt32(recordDic["MoneyID"]);
                int BookID = Convert.ToInt32(recordDic["BookID"]);
                int HrID = Convert.ToInt32(recordDic["HrID"]);
                int AccountID = Convert.ToInt32(recordDic["AccountID"]);
                int PayTagID = Convert.ToInt32(recordDic["PayTagID"]);
                int MoneyType = Convert.ToInt32(recordDic["MoneyType"]);
                string MoneyDate = Convert.ToString(recordDic["MoneyDate"]);
                string LinkNum = Convert.ToString(recordDic["LinkNum"]);
                string MoneyAbout = Convert.ToString(recordDic["MoneyAbout"]);
                float MoneyIn = Convert.ToSingle(recordDic["MoneyIn"]);
                float MoneyOut = Convert.ToSingle(recordDic["MoneyOut"]);


                //获取原来的值
                string sqlQuery = string.Format("select MoneyIn,MoneyOut from [FaMoney] where corpId={0} and MoneyID={1}", corpId, MoneyID);
                // The stored amounts are read before any write so that every total below moves by
                // the difference: stored MoneyOut 200 and new MoneyOut 500 push +300. corpId and
                // MoneyID are integers formatted straight into the SQL text.
                DataRow dataRow = DbHelper.ExecuteDataRow(Global.ConnStr, sqlQuery);
                float OldMoneyOut = Convert.ToSingle(dataRow["MoneyOut"].ToString());
                float OldMoneyIn = Convert.ToSingle(dataRow["MoneyIn"].ToString());


                // The type is taken from the request, not from the stored row, so the request
                // decides which column is rewritten and which helper family runs.
                if (MoneyType == Convert.ToInt32(FA_MONEY_TYPE.FA_MONEY_HRFK))
                {
                    // IsNegativeMoney is a per-corporation setting: 0 aborts with an error, 2
                    // turns on the balance check below, and any other value proceeds without
                    // checking the balance.
                    int IsNegativeMoney = SysParameterChk.getSysParameterChk("IsNegativeMoney", corpId);
                    if (IsNegativeMoney == 0)
                    {
                        editResponse.message = "编辑失败，没有找到允许负库存状态数据!";
                        editResponse.statusCode = "error";
                        return editResponse;
                    }

                    if (2 == IsNegativeMoney)
                    {

                        //1 拿到帐户余额
                        sqlQuery = string.Format("select AccountStart,AccountIn,AccountOut,AccountName from [sysAccount] where CorpId={0} and AccountID={1}", corpId, AccountID);
                        DataRow dr = DbHelper.ExecuteDataRow(Global.ConnStr, sqlQuery);
                        float AccountStart = Convert.ToSingle(dr["AccountStart"].ToString());
                        float AccountIn = Convert.ToSingle(dr["AccountIn"].ToString());
                        float AccountOut = Convert.ToSingle(dr["AccountOut"].ToString());
                        string AccountName = Convert.ToString(dr["AccountName"].ToString());
                        // Only the increase is tested against the current balance AccountStart +
                        // AccountIn - AccountOut: start 1000, in 500 and out 300 give 1200, so
                        // raising MoneyOut from 200 to 1500 (difference 1300) is refused, while
                        // raising it from 200 to 1400 (difference exactly 1200) passes because the
                        // comparison is strict.
                        if (
                            (MoneyOut-OldMoneyOut)
                            >
                            (AccountStart + AccountIn - AccountOut)
                           )
                        {
                            editResponse.message = "编辑失败，" + AccountName + "余额不足，根据公司要求，不能负余额转帐或支出！";
                            editResponse.statusCode = "error";
                            return editResponse;
                        }

                    }
                    FileHelper.WriteFile("进入更新状态 BookID=" + BookID + " AccountID:" + AccountID);
                    DateTime iDateMod = DateTime.Now;
                    SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@MoneyID",MoneyID),
                    new SqlParameter("@BookID",BookID), 
                    new SqlParameter("@HrID",HrID),
                    new SqlParameter("@AccountID",AccountID),
                    new SqlParameter("@PayTagID",PayTagID), 
                    new SqlParameter("@MoneyDate",MoneyDate), 
                    new SqlParameter("@LinkNum",LinkNum),   
                    new SqlParameter("@MoneyAbout",MoneyAbout),                                  
                    new SqlParameter("@MoneyOut",MoneyOut),
                    new SqlParameter("@iDateMod",iDateMod),
                    new SqlParameter("@CorpID", corpId),  
                   
                    };
                    // The HRFK update rewrites BookID, HrID, AccountID, PayTagID, MoneyDate,
                    // LinkNum, MoneyAbout and MoneyOut; MoneyIn, MoneyType, MoneyNum and MoneyChk
                    // keep their stored values.
                    sqlQuery = "update [FaMoney]  set BookID=@BookID,HrID=@HrID,AccountID=@AccountID,PayTagID=@PayTagID,MoneyDate=@MoneyDate,LinkNum=@LinkNum,MoneyAbout=@MoneyAbout,MoneyOut=@MoneyOut,iDateMod=@iDateMod where  MoneyID=@MoneyID and CorpID=@CorpID ";
                    int line = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlQuery, parms);

                    // Totals are touched only if the update matched a row; with no match the
                    // branch sets an error and the final balance step is skipped.
                    if (line >= 1)
                    {
                        // The difference is taken from two floats into a double; an unchanged
                        // amount pushes 0, which leaves the totals as they were while still
                        // stamping iDateMod on the order and unit.
                        double updateMoneyOut = MoneyOut - OldMoneyOut;

                        #region 计算订单实际收费
                        // LinkNum must be longer than two characters to reach any order: an empty
                        // or exactly two-character value skips the order and unit totals, but the
                        // book and account adjustment at the end still runs.
                        if (LinkNum.Length > 2)
                        {
                            string LinkNumPreStr = LinkNum.Substring(0, 2);
                            // Only the XT prefix goes to the Sa tables; every other prefix,
                            // whatever it is, goes to PuOrder and PuUnit.
                            if (LinkNumPreStr == "XT")
                            {

                                //更新订单时时账
                                stateSaXT_FeeOut(LinkNum, updateMoneyOut, corpId);
                                stateSaUnit_FeeOut(LinkNum, updateMoneyOut, corpId);
                            }
                            else
                            {
                                statePuCG_FeeOut(LinkNum, updateMoneyOut, corpId);
                                statePuUnit_FeeOut(LinkNum, updateMoneyOut, corpId);
                            }
                        }
                        #endregion

                        editResponse.message = "";
                        editResponse.statusCode = "ok";

                    }
                    else
                    {
                        editResponse.message = "更新失败，没有找到对应数据";
                        editResponse.statusCode = "error";
                    }
                }//FA_MONEY_TYPE.FA_MONEY_HRFK
                else
                {

                    // Reads the same stored MoneyIn column as OldMoneyIn; this copy is the one the
                    // order-level difference below subtracts.
                    sqlQuery = string.Format("select MoneyIn from [FaMoney] where corpId={0} and MoneyID={1}", corpId, MoneyID);
                    float oldMoneyInValue = DbHelper.ExecuteScalar<float>(Global.ConnStr, sqlQuery);
                    
                    FileHelper.WriteFile("进入更新状态 BookID=" + BookID + " AccountID:" + AccountID);
                    DateTime iDateMod = DateTime.Now;
                    SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@MoneyID",MoneyID),
                    new SqlParameter("@BookID",BookID), 
                    new SqlParameter("@HrID",HrID),
                    new SqlParameter("@AccountID",AccountID),
                    new SqlParameter("@PayTagID",PayTagID), 
                    new SqlParameter("@MoneyDate",MoneyDate), 
                    new SqlParameter("@LinkNum",LinkNum),                    
                    new SqlParameter("@MoneyAbout",MoneyAbout),
                    new SqlParameter("@MoneyIn",MoneyIn),
                    new SqlParameter("@iDateMod",iDateMod),
                    new SqlParameter("@CorpID", corpId),  
                   
                    };
                    // Non-HRFK records rewrite MoneyIn instead and leave MoneyOut as stored, so
                    // the same JSON shape serves both kinds of record.
                    sqlQuery = "update [FaMoney]  set BookID=@BookID,HrID=@HrID,AccountID=@AccountID,PayTagID=@PayTagID,MoneyDate=@MoneyDate,LinkNum=@LinkNum,MoneyAbout=@MoneyAbout,MoneyIn=@MoneyIn,iDateMod=@iDateMod where  MoneyID=@MoneyID and CorpID=@CorpID ";
                    int line = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlQuery, parms);
                    FileHelper.WriteFile("更新完成=" + line);
                    if (line >= 1)
                    {

                        // Stored MoneyIn 300 and new MoneyIn 250 push -50 to FeeIn on the order
                        // and to TotalFeeIn on its unit.
                        double updateMoneyIn = MoneyIn - oldMoneyInValue;

                        #region 计算订单实际收费
                        if (LinkNum.Length > 2)
                        {
                            string LinkNumPreStr = LinkNum.Substring(0, 2);

                            // XS goes to SaOrder and SaUnit; every other prefix goes to PuOrder
                            // and PuUnit.
                            if (LinkNumPreStr == "XS")
                            {

                                //更新订单时时账
                                stateSaXS_FeeIn(LinkNum, updateMoneyIn, corpId);
                                stateSaUnit_FeeIn(LinkNum, updateMoneyIn, corpId);
                            }
                            else
                            {

                                statePuCT_FeeIn(LinkNum, updateMoneyIn, corpId);
                                statePuUnit_FeeIn(LinkNum, updateMoneyIn, corpId);
                            }
                        }
                        #endregion

                        editResponse.message = "";
                        editResponse.statusCode = "ok";

                    }
                    else
                    {
                        editResponse.message = "更新失败，没有找到对应数据";
                        editResponse.statusCode = "error";
                    }
                }



                //更新账户余额
                if (editResponse.statusCode == "ok")
                {
                    // Both differences are pushed whichever branch ran, each computed from the
                    // request value against the stored row: old in 0, out 200 and new in 0, out
                    // 500 move BookOut and AccountOut by +300 and the In totals by 0.
                    stateSysBookValue(BookID, MoneyIn-OldMoneyIn,MoneyOut-OldMoneyOut, corpId);
                    stateSysAccountValue(AccountID, MoneyIn - OldMoneyIn, MoneyOut - OldMoneyOut, corpId);
                }

            }
            catch (Exception e)
            {
                // Any exception, including one raised after FaMoney or a total was already
                // written, is reported as an error with the full exception text; writes that
                // completed before it stay in the database.
                editResponse.message = "更新异常 :  " + e.ToString();
                editResponse.statusCode = "error";
            }

            return editResponse;
        }



        /// <summary>
        /// Inserts a new HR money record and adds its full amount to the linked order, unit, book
        /// and account totals. HRFK records get an FK number from Corp.AutoFK, the FaMoneyHrFkChk
        /// setting as MoneyChk, MoneyIn 0 and the request's MoneyOut, and feed the Fee*Out helpers.
        /// Every other type gets an SK number from Corp.AutoSK, the FaMoneyHrSkChk setting,
        /// MoneyOut 0 and the request's MoneyIn, and feeds the Fee*In helpers. UnitID is stored as
        /// 0 on both paths.
        /// </summary>
        protected override EditResponse Add(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();


            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {


                int BookID = Convert.ToInt32(recordDic["BookID"]);
                int HrID = Convert.ToInt32(recordDic["HrID"]);
                int PayTagID = Convert.ToInt32(recordDic["PayTagID"]);
                int AccountID = Convert.ToInt32(recordDic["AccountID"]);
                int MoneyType = Convert.ToInt32(recordDic["MoneyType"]);
                string MoneyDate = Convert.ToString(recordDic["MoneyDate"]);
                string LinkNum = Convert.ToString(recordDic["LinkNum"]);
                string MoneyAbout = Convert.ToString(recordDic["MoneyAbout"]);
                float MoneyIn =  Convert.ToSingle (recordDic["MoneyIn"]);
                float MoneyOut =  Convert.ToSingle(recordDic["MoneyOut"]);
                string UserAdd = Convert.ToString(recordDic["UserAdd"]);


                if (MoneyType == Convert.ToInt32(FA_MONEY_TYPE.FA_MONEY_HRFK))
                {
                    // Same IsNegativeMoney gate as Edit, but a new record has no stored value, so
                    // the whole MoneyOut is tested: with a balance of 1200, MoneyOut 1200 is
                    // accepted and 1200.5 refused.
                    int IsNegativeMoney = SysParameterChk.getSysParameterChk("IsNegativeMoney", corpId);
                    if (IsNegativeMoney == 0)
                    {
                        editResponse.message = "新增失败，没有找到允许负库存状态数据!";
                        editResponse.statusCode = "error";
                        return editResponse;
                    }

                    if (2 == IsNegativeMoney)
                    {
                        
                        //1 拿到帐户余额
                        string sqlQuery2 = string.Format("select AccountStart,AccountIn,AccountOut,AccountName from [sysAccount] where CorpId={0} and AccountID={1}", corpId, AccountID);
                        DataRow dr = DbHelper.ExecuteDataRow(Global.ConnStr, sqlQuery2);
                        float AccountStart = Convert.ToSingle(dr["AccountStart"].ToString());
                        float AccountIn = Convert.ToSingle(dr["AccountIn"].ToString());
                        float AccountOut = Convert.ToSingle(dr["AccountOut"].ToString());
                        string AccountName = Convert.ToString(dr["AccountName"].ToString());
                        if (
                            MoneyOut
                            >
                            (AccountStart + AccountIn - AccountOut)
                           )
                        {
                            editResponse.message = "新增失败，" + AccountName + "余额不足，根据公司要求，不能负余额转帐或支出！";
                            editResponse.statusCode = "error";
                            return editResponse;
                        }

                    }
                    
                    SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@CorpID", corpId) };
                    // One UPDATE both increments the corporation's counter and returns its value
                    // from before the increment through OUTPUT deleted, so adding 1 gives the
                    // value now stored: a stored 41 becomes 42. The counter has already advanced
                    // if a later check or the insert then fails, so numbers can skip values.
                    string sqlQuery = "update [Corp] set AutoFK=AutoFK+1 output deleted.AutoFK where CorpId=@CorpId";
                    int AutoFK = 1 + DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlQuery, parms);

                    //////////////////////////////////
                    string AutoFKStr = Convert.ToString(AutoFK);
                    // Left-pads to six digits by prefixing six zeros and keeping the last six
                    // characters: 42 becomes 000042, so the number is FK, the four-digit current
                    // year, then 000042. A counter above 999999 keeps only its low six digits,
                    // 1234567 giving 234567, so such numbers can repeat within a year.
                    AutoFKStr = "000000" + AutoFKStr;
                    AutoFKStr = AutoFKStr.Substring(AutoFKStr.Length - 6, 6);
                    string year = DateTime.Now.ToString("yyyy");
                    string MoneyNum = "FK" + year + AutoFKStr;

                    DateTime iDateAdd = DateTime.Now;
                    int SaPayID = 0;
                    float MoneyTransFeeValue = 0;
                    // The value stored as MoneyChk comes from a per-corporation setting; 0 aborts
                    // the add, but only after the counter above has been advanced.
                    int MoneyChk = SysParameterChk.getSysParameterChk("FaMoneyHrFkChk", corpId);
                    if (MoneyChk == 0)
                    {
                        editResponse.message = "新增失败，没有找到对应状态数据";
                        editResponse.statusCode = "error";
                        return editResponse;
                    }

                    // MoneyIn is bound to MoneyTransFeeValue and UnitID to SaPayID, both 0, so an
                    // HRFK record carries only an outgoing amount and no unit.
                    SqlParameter[] parms2 = new SqlParameter[]{
                    new SqlParameter("@BookID",BookID),
                    new SqlParameter("@MoneyType",MoneyType),                      
                    new SqlParameter("@AccountID",AccountID),
                    new SqlParameter("@MoneyNum",MoneyNum),
                    new SqlParameter("@MoneyIn",MoneyTransFeeValue), 
                    new SqlParameter("@MoneyOut",MoneyOut), 
                     
                    new SqlParameter("@MoneyDate",MoneyDate), 
                    new SqlParameter("@MoneyAbout",MoneyAbout), 
                    new SqlParameter("@MoneyChk",MoneyChk),        
                    new SqlParameter("@PayTagID",PayTagID),
                    new SqlParameter("@LinkNum",LinkNum),
                    new SqlParameter("@HrID",HrID),  
                    new SqlParameter("@UnitID",SaPayID),
                    new SqlParameter("@Locked",false),
                    new SqlParameter("@iDateAdd",iDateAdd), 
                    new SqlParameter("@iDateMod",iDateAdd), 
                    new SqlParameter("@UserAdd",UserAdd),
                    new SqlParameter("@CorpID", corpId),  
                  
                    };
                    sqlQuery = "insert into [FaMoney] (BookID,MoneyType,AccountID,MoneyNum,MoneyIn,MoneyOut,MoneyDate,MoneyAbout,MoneyChk,PayTagID,LinkNum,HrID,UnitID,Locked,iDateAdd,iDateMod,UserAdd,CorpID)";
                    sqlQuery += " values (@BookID,@MoneyType,@AccountID,@MoneyNum,@MoneyIn,@MoneyOut,@MoneyDate,@MoneyAbout,@MoneyChk,@PayTagID,@LinkNum,@HrID,@UnitID,@Locked,@iDateAdd,@iDateMod,@UserAdd,@CorpID)";
                    int line = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlQuery, parms2);
                    FileHelper.WriteFile("新增完成=" + line);
                    // Order and unit totals receive the full MoneyOut, since a new record has no
                    // earlier value to subtract.
                    if (line >= 1)
                    {

                        #region 计算订单实际收费
                        if (LinkNum.Length > 2)
                        {
                            string LinkNumPreStr = LinkNum.Substring(0, 2);
                            if (LinkNumPreStr == "XT")
                            {

                                //更新订单时时账
                                stateSaXT_FeeOut(LinkNum, MoneyOut, corpId);
                                stateSaUnit_FeeOut(LinkNum, MoneyOut, corpId);
                            }
                            else
                            {
                                statePuCG_FeeOut(LinkNum, MoneyOut, corpId);
                                statePuUnit_FeeOut(LinkNum, MoneyOut, corpId);
                            }
                        }
                        #endregion

                        editResponse.message = "";
                        editResponse.statusCode = "ok";

                    }
                    else
                    {
                        editResponse.message = "新增失败，没有找到对应数据";
                        editResponse.statusCode = "error";
                    }

                }//FA_MONEY_TYPE.FA_MONEY_HRFK
                else
                {
                    // Mirror path for every type other than HRFK, using Corp.AutoSK and an SK
                    // prefix; no IsNegativeMoney check runs here and MoneyOut is stored as 0.
                    SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@CorpID", corpId) };
                    string sqlQuery = "update [Corp] set AutoSK=AutoSK+1 output deleted.AutoSK where CorpId=@CorpId";
                    int AutoSK = 1 + DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlQuery, parms);

                    //////////////////////////////////
                    string AutoSKStr = Convert.ToString(AutoSK);
                    AutoSKStr = "000000" + AutoSKStr;
                    AutoSKStr = AutoSKStr.Substring(AutoSKStr.Length - 6, 6);
                    string year = DateTime.Now.ToString("yyyy");
                    string MoneyNum = "SK" + year + AutoSKStr;

                    // A setting of 0 for FaMoneyHrSkChk aborts the add after the SK counter has
                    // already moved.
                    int MoneyChk = SysParameterChk.getSysParameterChk("FaMoneyHrSkChk", corpId);
                    if (MoneyChk == 0)
                    {
                        editResponse.message = "新增失败，没有找到对应状态数据";
                        editResponse.statusCode = "error";
                        return editResponse;
                    }



                    int SaPayID = 0;
                    float MoneyTransFeeValue = 0;
                    
                    SqlParameter[] parms2 = new SqlParameter[]{
                    new SqlParameter("@BookID",BookID),
                    new SqlParameter("@MoneyType",MoneyType),                      
                    new SqlParameter("@AccountID",AccountID),
                    new SqlParameter("@MoneyNum",MoneyNum),
                    new SqlParameter("@MoneyIn",MoneyIn), 
                    new SqlParameter("@MoneyOut",MoneyTransFeeValue),          
                    new SqlParameter("@MoneyDate",MoneyDate), 
                    new SqlParameter("@MoneyAbout",MoneyAbout), 
                    new SqlParameter("@MoneyChk",MoneyChk),                  
                    new SqlParameter("@PayTagID",PayTagID),
                    new SqlParameter("@LinkNum",LinkNum),
                    new SqlParameter("@HrID",HrID),  
                    new SqlParameter("@UnitID",SaPayID),
                    new SqlParameter("@Locked",false),
                    new SqlParameter("@iDateAdd",DateTime.Now), 
                    new SqlParameter("@iDateMod",DateTime.Now), 
                    new SqlParameter("@UserAdd",UserAdd),
                    new SqlParameter("@CorpID", corpId),  
                  
                    };
                    sqlQuery = "insert into [FaMoney] (BookID,MoneyType,AccountID,MoneyNum,MoneyIn,MoneyOut,MoneyDate,MoneyAbout,MoneyChk,PayTagID,LinkNum,HrID,UnitID,Locked,iDateAdd,iDateMod,UserAdd,CorpID)";
                    sqlQuery += " values (@BookID,@MoneyType,@AccountID,@MoneyNum,@MoneyIn,@MoneyOut,@MoneyDate,@MoneyAbout,@MoneyChk,@PayTagID,@LinkNum,@HrID,@UnitID,@Locked,@iDateAdd,@iDateMod,@UserAdd,@CorpID)";
                    int line = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlQuery, parms2);

                    if (line >= 1)
                    {
                        FileHelper.WriteFile("转入新增完成=" + line);

                        #region 计算订单实际收费
                        if (LinkNum.Length > 2)
                        {
                            string LinkNumPreStr = LinkNum.Substring(0, 2);

                            // XS links feed SaOrder.FeeIn and SaUnit.TotalFeeIn; every other
                            // prefix feeds the Pu tables with the full MoneyIn.
                            if (LinkNumPreStr == "XS")
                            {

                                //更新订单时时账
                                stateSaXS_FeeIn(LinkNum, MoneyIn, corpId);
                                stateSaUnit_FeeIn(LinkNum, MoneyIn, corpId);
                            }
                            else
                            {

                                statePuCT_FeeIn(LinkNum, MoneyIn, corpId);
                                statePuUnit_FeeIn(LinkNum, MoneyIn, corpId);
                            }
                        }
                        #endregion

                        editResponse.message = "";
                        editResponse.statusCode = "ok";

                    }
                    else
                    {
                        editResponse.message = "新增失败，没有找到对应数据";
                        editResponse.statusCode = "error";
                    }

                }


                 //更新账户余额
                if (editResponse.statusCode == "ok")
                {
                    // The request's MoneyIn and MoneyOut are used directly as deltas for book and
                    // account, because the record is new and there is no stored value to subtract.
                    stateSysBookValue(BookID, MoneyIn, MoneyOut, corpId);
                    stateSysAccountValue(AccountID, MoneyIn, MoneyOut, corpId);
                }


            }
            catch (Exception e)
            {
                editResponse.message = "新增异常 :  " + e.ToString();
                editResponse.statusCode = "error";
            }

            return editResponse;
        }

        /// <summary>
        /// Deletes one record and reverses its effect on the totals, reading the stored row first
        /// because the request carries only MoneyID. The stored MoneyType, cast to FA_MONEY_TYPE,
        /// picks the branch. HRFK and HRSK reverse the Fee* order and unit totals, UNITFK and
        /// UNITSK reverse the Pay* ones, and ZZ reverses both halves of a transfer on their
        /// accounts and deletes the pair by MoneyNum. Afterwards, for every type but ZZ, sysAccount
        /// and, for the two HR types, sysBook get the reversed amounts.
        /// </summary>
        protected override EditResponse Delete(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();
            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                //为了更新订单状态，必先查出
                int MoneyId = Convert.ToInt32(recordDic["MoneyID"]);
                
                // The stored row, not the request, supplies LinkNum, amounts, type, book and
                // account, so the reversal uses the values that were last pushed into the totals.
                string strSql = string.Format("select * from [FaMoney] where MoneyID={0} and CorpID={1}", MoneyId, corpId);
                DataRow dr = DbHelper.ExecuteDataRow(Global.ConnStr, strSql);
                string LinkNum = Convert.ToString(dr["LinkNum"].ToString());
                string MoneyNum = Convert.ToString(dr["MoneyNum"].ToString());
                float MoneyIn = Convert.ToSingle(dr["MoneyIn"].ToString());
                float MoneyOut = Convert.ToSingle(dr["MoneyOut"].ToString());
                int MoneyTypeValue = Convert.ToInt32(dr["MoneyType"].ToString());
                int BookIDValue = Convert.ToInt32(dr["BookID"].ToString());
                int AccountIDValue = Convert.ToInt32(dr["AccountID"].ToString());
                 

                // A stored MoneyType outside the five enum values matches no branch: nothing is
                // deleted, statusCode stays unset and the final balance step is skipped.
                FA_MONEY_TYPE MoneyType = (FA_MONEY_TYPE)MoneyTypeValue;
                if (MoneyType == FA_MONEY_TYPE.FA_MONEY_HRFK)
                {
                    SqlParameter[] parms = new SqlParameter[]{
                new SqlParameter("@MoneyID",MoneyId), 
                new SqlParameter("@CorpID",corpId)
                 };
                    strSql = "delete  from [FaMoney]   where MoneyID=@MoneyID and CorpID=@CorpID ";
                    if (DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms) >= 0)
                    {
                        //更新状态
                        MoneyOut = -MoneyOut;
                        #region 计算订单实际收费
                        // MoneyOut was just negated so the += helpers subtract: a stored 300
                        // pushes -300 to FeeOut and to the unit, and the same negated variable is
                        // passed to BookOut and AccountOut at the end.
                        if (LinkNum.Length > 2)
                        {
                            string LinkNumPreStr = LinkNum.Substring(0, 2);
                            if (LinkNumPreStr == "XT")
                            {

                                //更新订单时时账
                                stateSaXT_FeeOut(LinkNum, MoneyOut, corpId);
                                stateSaUnit_FeeOut(LinkNum, MoneyOut, corpId);
                            }
                            else
                            {
                                statePuCG_FeeOut(LinkNum, MoneyOut, corpId);
                                statePuUnit_FeeOut(LinkNum, MoneyOut, corpId);
                            }
                        }
                        #endregion
                        editResponse.message = "已执行删除操作。";
                        editResponse.statusCode = "ok";
                    }
                    else
                    {
                        editResponse.message = "删除操作错误。";
                        editResponse.statusCode = "error";
                    }
                }//FA_MONEY_TYPE.FA_MONEY_HRFK
                else if (MoneyType == FA_MONEY_TYPE.FA_MONEY_HRSK)
                {
                    SqlParameter[] parms = new SqlParameter[]{
                new SqlParameter("@MoneyID",MoneyId), 
                new SqlParameter("@CorpID",corpId)
                 };
                    strSql = "delete  from [FaMoney]   where MoneyID=@MoneyID and CorpID=@CorpID ";
                    if (DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms) >= 0)
                    {
                        //更新状态
                        MoneyIn = -MoneyIn;
                        #region 计算订单实际收费
                        // MoneyIn is negated for HRSK and reused by the final step; MoneyOut keeps
                        // its stored value, which Add stores as 0 for records on its SK path.
                        if (LinkNum.Length > 2)
                        {
                            string LinkNumPreStr = LinkNum.Substring(0, 2);

                            if (LinkNumPreStr == "XS")
                            {

                                //更新订单时时账
                                stateSaXS_FeeIn(LinkNum, MoneyIn, corpId);
                                stateSaUnit_FeeIn(LinkNum, MoneyIn, corpId);
                            }
                            else
                            {

                                statePuCT_FeeIn(LinkNum, MoneyIn, corpId);
                                statePuUnit_FeeIn(LinkNum, MoneyIn, corpId);
                            }
                        }
                        #endregion
                        editResponse.message = "已执行删除操作。";
                        editResponse.statusCode = "ok";
                    }
                    else
                    {
                        editResponse.message = "删除操作错误。";
                        editResponse.statusCode = "error";
                    }
                }
                else if (MoneyType == FA_MONEY_TYPE.FA_MONEY_UNITFK)
                {
                    SqlParameter[] parms = new SqlParameter[]{
                new SqlParameter("@MoneyID",MoneyId), 
                new SqlParameter("@CorpID",corpId)
                 };
                    strSql = "delete  from [FaMoney]   where MoneyID=@MoneyID and CorpID=@CorpID ";
                    if (DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms) >= 0)
                    {
                        //更新状态
                        MoneyOut = -MoneyOut;
                        #region 计算订单实际收费
                        // Unit records reverse the Pay* columns (PayOut on the order,
                        // TotalOrderOut on the unit) instead of the Fee* ones, matching what
                        // AddUnit and EditUnit write for UNITFK.
                        if (LinkNum.Length > 2)
                        {
                            string LinkNumPreStr = LinkNum.Substring(0, 2);
                            if (LinkNumPreStr == "XT")
                            {

                                //更新订单时时账
                                stateSaXT_PayOut(LinkNum, MoneyOut, corpId);
                                stateSaUnit_PayOut(LinkNum, MoneyOut, corpId);
                            }
                            else
                            {
                                statePuCG_PayOut(LinkNum, MoneyOut, corpId);
                                statePuUnit_PayOut(LinkNum, MoneyOut, corpId);
                            }
                        }
                        #endregion
                        editResponse.message = "已执行删除操作。";
                        editResponse.statusCode = "ok";
                    }
                    else
                    {
                        editResponse.message = "删除操作错误。";
                        editResponse.statusCode = "error";
                    }
                }
                else if (MoneyType == FA_MONEY_TYPE.FA_MONEY_UNITSK)
                {
                    SqlParameter[] parms = new SqlParameter[]{
                new SqlParameter("@MoneyID",MoneyId), 
                new SqlParameter("@CorpID",corpId)
                 };
                    strSql = "delete  from [FaMoney]   where MoneyID=@MoneyID and CorpID=@CorpID ";
                    if (DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms) >= 0)
                    {
                        //更新状态
                        MoneyIn = -MoneyIn;
                        #region 计算订单实际收费
                        // UNITSK reversal: XS links lower SaOrder.PayIn and SaUnit.TotalOrderIn,
                        // other prefixes the Pu tables, each by the stored MoneyIn.
                        if (LinkNum.Length > 2)
                        {
                            string LinkNumPreStr = LinkNum.Substring(0, 2);

                            if (LinkNumPreStr == "XS")
                            {

                                //更新订单时时账
                                stateSaXS_PayIn(LinkNum, MoneyIn, corpId);
                                stateSaUnit_PayIn(LinkNum, MoneyIn, corpId);
                            }
                            else
                            {

                                statePuCT_PayIn(LinkNum, MoneyIn, corpId);
                                statePuUnit_PayIn(LinkNum, MoneyIn, corpId);
                            }
                        }
                        #endregion
                        editResponse.message = "已执行删除操作。";
                        editResponse.statusCode = "ok";
                    }
                    else
                    {
                        editResponse.message = "删除操作错误。";
                        editResponse.statusCode = "error";
                    }
                }
                else if (MoneyType == FA_MONEY_TYPE.FA_MONEY_ZZ)
                {
                    // Transfer rows carry no LinkNum, so no order is touched; the next call
                    // reverses this row's own account by minus both its amounts, whichever side
                    // holds the value.
                    SqlParameter[] parms = new SqlParameter[]{
                new SqlParameter("@MoneyNum",MoneyNum), 
                new SqlParameter("@CorpID",corpId)
                 };

                    //不管转入还是转出，均减少返还
                    stateSysAccountValue(AccountIDValue, -MoneyIn, -MoneyOut, corpId);

                    //另一条数据队友的帐户操作返还
                    SqlParameter[] parms2 = new SqlParameter[]{
            new SqlParameter("@MoneyNum",MoneyNum), 
             new SqlParameter("@MoneyID",MoneyId), 
            new SqlParameter("@CorpID",corpId)
             };

                    // The partner half is the other row with the same MoneyNum, which AddZz writes
                    // as a pair; MoneyID != @MoneyID excludes the row being deleted.
                    strSql = "select MoneyID from [FaMoney] where MoneyID!=@MoneyID and MoneyNum=@MoneyNum and CorpID=@CorpID";
                    int MoneyID = DbHelper.ExecuteScalar<int>(Global.ConnStr, strSql, parms2);

                    // The partner's amounts and account are read and reversed the same way, so
                    // both accounts return to their earlier balances: a 500 transfer from A to B
                    // pushes -500 to A's AccountOut and -500 to B's AccountIn.
                    strSql = string.Format("select MoneyIn,MoneyOut,AccountID from [FaMoney] where corpId={0} and MoneyID={1}", corpId, MoneyID);
                    DataRow dataRow = DbHelper.ExecuteDataRow(Global.ConnStr, strSql);
                    float AnotherMoneyOut = Convert.ToSingle(dataRow["MoneyOut"].ToString());
                    float AnotherMoneyIn = Convert.ToSingle(dataRow["MoneyIn"].ToString());
                    int AnotherAccountID = Convert.ToInt32(dataRow["AccountID"].ToString());

                    stateSysAccountValue(AnotherAccountID, -AnotherMoneyIn, -AnotherMoneyOut, corpId);

                    // Keying the delete on MoneyNum removes both halves in one statement; the
                    // account reversals above have already run before it.
                    strSql = "delete  from [FaMoney]   where MoneyNum=@MoneyNum and CorpID=@CorpID ";
                    if (DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms) >= 0)
                    {

                        editResponse.message = "已执行删除操作。";
                        editResponse.statusCode = "ok";
                    }
                    else
                    {
                        editResponse.message = "删除操作错误。";
                        editResponse.statusCode = "error";
                    }
                }
                //更新账户余额
                if (editResponse.statusCode == "ok" && MoneyType != FA_MONEY_TYPE.FA_MONEY_ZZ)
                {

                    // ZZ is left out because its accounts were handled in its own branch. Book
                    // totals are reversed only for the HR types, since the unit paths never call
                    // stateSysBookValue and AddUnit stores BookID as 0.
                    if (MoneyType == FA_MONEY_TYPE.FA_MONEY_HRFK || MoneyType == FA_MONEY_TYPE.FA_MONEY_HRSK)
                    {
                        stateSysBookValue(BookIDValue, MoneyIn, MoneyOut, corpId);
                    }

                    // Both signed variables are passed; in each branch only the side that was
                    // negated changes sign, the other keeps its stored value.
                    stateSysAccountValue(AccountIDValue, MoneyIn, MoneyOut, corpId);

                }


            }
            catch (Exception e)
            {
                editResponse.message = "更新异常 :  " + e.ToString();
                editResponse.statusCode = "error";
            }



            return editResponse;
        }

        /// <summary>
        /// The XML entry points unwrap an EditRequest into its JSON data and corpId and delegate to
        /// the private overload of the same name.
        /// </summary>
        public EditResponse EditState(string requestXml)
        {
            EditResponse editResponse = new EditResponse();
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = request.data;
            int corpId = request.corpId;
            return EditState(recordJson, corpId);
        }

        /// <summary>
        /// Sets MoneyChk and iDateMod on every FaMoney row that shares the given MoneyNum, so both
        /// halves of a transfer change together; no order, unit, book or account total is touched.
        /// Reports ok when at least one row changed and an error when the number matched nothing.
        /// </summary>
        private EditResponse EditState(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();

            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                //目前来讲，状态更新，是通过单号来锁定记录的
                string MoneyNum = Convert.ToString(recordDic["MoneyNum"]);
                // MoneyChk is written as given; no range check is made on it here.
                int MoneyChk = Convert.ToInt32(recordDic["MoneyChk"]);

                SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@MoneyNum",MoneyNum), 
                    new SqlParameter("@MoneyChk",MoneyChk),
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID", corpId),  
            };

                // Matching on MoneyNum rather than MoneyID is what lets one call cover both rows
                // of a ZZ pair.
                string strSql = "update [FaMoney]  set  iDateMod=@iDateMod,MoneyChk=@MoneyChk where  MoneyNum=@MoneyNum and CorpID=@CorpID ";


                int line = DbHelper.ExecuteNonQuery(Global.ConnStr, strSql, parms);
                FileHelper.WriteFile("更新完成=" + line);
                if (line >= 1)
                {

                    editResponse.message = "";
                    editResponse.statusCode = "ok";

                }
                else
                {
                    editResponse.message = "更新失败，没有找到对应数据";
                    editResponse.statusCode = "error";
                }



            }
            catch (Exception e)
            {
                editResponse.message = "更新异常 :  " + e.ToString();
                editResponse.statusCode = "error";
            }


            return editResponse;
        }


        /// <summary>
        /// Unwraps an EditRequest from XML and passes its data and corpId to the private EditZz.
        /// </summary>
        public EditResponse EditZz(string requestXml)
        {
            EditResponse editResponse = new EditResponse();
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = request.data;
            int corpId = request.corpId;
            return EditZz(recordJson, corpId);
        }

        /// <summary>
        /// Edits a transfer, which is stored as two FaMoney rows sharing MoneyNum: one with the
        /// incoming amount on AccountInID and one with the outgoing amount on AccountOutID. The
        /// request names one row by MoneyID and the partner is found by MoneyNum. Both rows get the
        /// new date, note and amount, and the two accounts move by the difference between the new
        /// amount and the named row's stored one.
        /// </summary>
        private EditResponse EditZz(string recordJson, int corpId)
        {

            EditResponse editResponse = new EditResponse();

            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                int MoneyID = Convert.ToInt32(recordDic["MoneyID"]);//出款编号
                string MoneyNum = Convert.ToString(recordDic["MoneyNum"]);
                int AccountOutID = Convert.ToInt32(recordDic["AccountOutID"]);
                int AccountInID = Convert.ToInt32(recordDic["AccountInID"]);
                string MoneyDate = Convert.ToString(recordDic["MoneyDate"]);
                string MoneyAbout = Convert.ToString(recordDic["MoneyAbout"]);
                float MoneyIn = Convert.ToSingle(recordDic["MoneyIn"]);
                float MoneyOut = Convert.ToSingle(recordDic["MoneyOut"]);


                //查出原始值
                string sqlQuery = string.Format("select  MoneyIn,MoneyOut from [FaMoney] where corpId={0} and MoneyID={1}", corpId, MoneyID);
                // Stored amounts of the named row; only the side matching the branch below is used
                // for the difference.
                DataRow dataRow = DbHelper.ExecuteDataRow(Global.ConnStr, sqlQuery);
                float OldMoneyOut = Convert.ToSingle(dataRow["MoneyOut"].ToString());
                float OldMoneyIn = Convert.ToSingle(dataRow["MoneyIn"].ToString());

                //查出双对对方的值
                sqlQuery = string.Format("select MoneyID  from [FaMoney] where corpId={0} and MoneyNum=@MoneyNum and MoneyID!={1}"
                    , corpId, MoneyID);

                // Finds the partner row of the pair; MoneyNum is bound as a parameter while corpId
                // and MoneyID are formatted in as integers.
                int MoneyID_Another = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlQuery, new SqlParameter[] { new SqlParameter("@MoneyNum", MoneyNum) });

                int MoneyTypeUpdateId, MoneyTypeUpdateAntherId;
                float MoneyValue, MoneyValueAnother;
                // A positive MoneyIn means the request names the incoming row: that row takes
                // MoneyIn and AccountInID and the partner takes MoneyOut and AccountOutID.
                // Otherwise the roles swap and the request's MoneyOut is the amount.
                // MoneyValueAnother is the change: stored 100 and new 150 give 50, the amount both
                // accounts move by.
                if (MoneyIn>0)
                {
                    MoneyTypeUpdateId = MoneyID;
                    MoneyTypeUpdateAntherId = MoneyID_Another;
                    MoneyValue = MoneyIn;
                    MoneyValueAnother = MoneyIn - OldMoneyIn;

                }
                else
                {
                    MoneyTypeUpdateId = MoneyID_Another;
                    MoneyTypeUpdateAntherId = MoneyID;
                    MoneyValue = MoneyOut;
                    MoneyValueAnother = MoneyOut - OldMoneyOut;
                }


                //开始检测转出账号余额
                int IsNegativeMoney = SysParameterChk.getSysParameterChk("IsNegativeMoney", corpId);
                if (IsNegativeMoney == 0)
                {
                    editResponse.message = "编辑失败，没有找到允许负库存状态数据!";
                    editResponse.statusCode = "error";
                    return editResponse;
                }

                if (2 == IsNegativeMoney)
                {

                    //1 拿到帐户余额
                    sqlQuery = string.Format("select AccountStart,AccountIn,AccountOut,AccountName from [sysAccount] where CorpId={0} and AccountID={1}", corpId, AccountOutID);
                    DataRow dr = DbHelper.ExecuteDataRow(Global.ConnStr, sqlQuery);
                    float AccountStart = Convert.ToSingle(dr["AccountStart"].ToString());
                    float AccountIn = Convert.ToSingle(dr["AccountIn"].ToString());
                    float AccountOut = Convert.ToSingle(dr["AccountOut"].ToString());
                    string AccountName = Convert.ToString(dr["AccountName"].ToString());
                    // Only the change is tested against AccountOutID's balance: with a balance of
                    // 40, raising the amount by 50 is refused and raising it by 40 passes.
                    if (
                        MoneyValueAnother
                        >
                        (AccountStart + AccountIn - AccountOut)
                       )
                    {
                        editResponse.message = "编辑失败，" + AccountName + "余额不足，根据公司要求，不能负余额转帐或支出！";
                        editResponse.statusCode = "error";
                        return editResponse;
                    }

                }


                // Both rows receive the same MoneyValue, the incoming row on MoneyIn with
                // AccountInID and the outgoing row on MoneyOut with AccountOutID; neither update
                // touches the other amount column.
                SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@MoneyID",MoneyTypeUpdateId),
                    new SqlParameter("@AccountID",AccountInID),                
                    new SqlParameter("@MoneyDate",MoneyDate),                                                  
                    new SqlParameter("@MoneyAbout",MoneyAbout),    
                    new SqlParameter("@MoneyIn",MoneyValue),                    
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID", corpId),    
                   
                    };
                sqlQuery = "update [FaMoney]  set   AccountID=@AccountID,MoneyDate=@MoneyDate,MoneyAbout=@MoneyAbout,MoneyIn=@MoneyIn,iDateMod=@iDateMod where MoneyID=@MoneyID and CorpID=@CorpID ";
                // The row count of this first update is not examined; success is decided by the
                // second update alone.
                DbHelper.ExecuteNonQuery(Global.ConnStr, sqlQuery, parms);


                SqlParameter[] parms2 = new SqlParameter[]{
                    new SqlParameter("@MoneyID",MoneyTypeUpdateAntherId),
                    new SqlParameter("@AccountID",AccountOutID),                
                    new SqlParameter("@MoneyDate",MoneyDate),                                 
                                    
                    new SqlParameter("@MoneyAbout",MoneyAbout),
                    new SqlParameter("@MoneyOut",MoneyValue),
                    new SqlParameter("@iDateMod",DateTime.Now),
                    new SqlParameter("@CorpID", corpId),   
                   
                    };
                sqlQuery = "update [FaMoney]  set   AccountID=@AccountID,MoneyDate=@MoneyDate,MoneyAbout=@MoneyAbout,MoneyOut=@MoneyOut,iDateMod=@iDateMod where MoneyID=@MoneyID  and CorpID=@CorpID ";
                // If the outgoing row's update matched, the difference goes in on AccountInID and
                // out on AccountOutID; with no match, no account moves and an error is returned,
                // though the first update has already been written.
                if (DbHelper.ExecuteNonQuery(Global.ConnStr, sqlQuery, parms2) >= 1)
                {
                    stateSysAccountValue(AccountInID, MoneyValueAnother, 0, corpId);
                    stateSysAccountValue(AccountOutID, 0, MoneyValueAnother, corpId);

                    editResponse.message = "";
                    editResponse.statusCode = "ok";

                }
                else
                {
                    editResponse.message = "更新失败，没有找到对应数据";
                    editResponse.statusCode = "error";
                }

            }
            catch (Exception e)
            {
                editResponse.message = "更新异常 :  " + e.ToString();
                editResponse.statusCode = "error";
            }
            return editResponse;
        }


        /// <summary>
        /// Unwraps an EditRequest from XML and passes its data and corpId to the private AddZz.
        /// </summary>
        public EditResponse AddZz(string requestXml)
        {
            EditResponse editResponse = new EditResponse();
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = request.data;
            int corpId = request.corpId;
            return AddZz(recordJson, corpId);
        }


        /// <summary>
        /// Creates a transfer as two FaMoney rows under one ZZ number: an outgoing row on
        /// AccountOutID with MoneyOut set to the requested amount, then an incoming row on
        /// AccountInID with MoneyIn set to it. The request's MoneyIn is the transfer amount for
        /// both rows. Only after both inserts report a row are the two accounts adjusted.
        /// </summary>
        private EditResponse AddZz(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();


            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
                // AccountOutID is the paying account and the only one whose balance is checked.
                int AccountOutID = Convert.ToInt32(recordDic["AccountOutID"]);//出款编号
                int AccountInID = Convert.ToInt32(recordDic["AccountInID"]);
                string MoneyDate = Convert.ToString(recordDic["MoneyDate"]);
                string MoneyAbout = Convert.ToString(recordDic["MoneyAbout"]);
                float MoneyIn = Convert.ToSingle(recordDic["MoneyIn"]);
                int MoneyType = Convert.ToInt32(recordDic["MoneyType"]);
                string UserAdd = Convert.ToString(recordDic["UserAdd"]);


                //开始检测转出账号余额
                int IsNegativeMoney = SysParameterChk.getSysParameterChk("IsNegativeMoney", corpId);
                if (IsNegativeMoney == 0)
                {
                    editResponse.message = "新增失败，没有找到允许负库存状态数据!";
                    editResponse.statusCode = "error";
                    return editResponse;
                }

                if (2 == IsNegativeMoney)
                {

                    //1 拿到帐户余额
                    string sqlQuery = string.Format("select AccountStart,AccountIn,AccountOut,AccountName from [sysAccount] where CorpId={0} and AccountID={1}", corpId, AccountOutID);
                    DataRow dr = DbHelper.ExecuteDataRow(Global.ConnStr, sqlQuery);
                    float AccountStart = Convert.ToSingle(dr["AccountStart"].ToString());
                    float AccountIn = Convert.ToSingle(dr["AccountIn"].ToString());
                    float AccountOut = Convert.ToSingle(dr["AccountOut"].ToString());
                    string AccountName = Convert.ToString(dr["AccountName"].ToString());
                    // A transfer of 1200 from an account with start 1000, in 500 and out 300
                    // (balance 1200) is accepted; 1200.5 is refused.
                    if (
                        MoneyIn
                        >
                        (AccountStart + AccountIn - AccountOut)
                       )
                    {
                        editResponse.message = "新增失败，" + AccountName + "余额不足，根据公司要求，不能负余额转帐或支出！";
                        editResponse.statusCode = "error";
                        return editResponse;
                    }

                }

                SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@CorpID", corpId) };
                // Same single-statement counter scheme on Corp.AutoZZ with a ZZ prefix; both rows
                // share the resulting MoneyNum, which is how Delete, EditState and EditZz find the
                // pair later.
                string sqlQuery2 = "update [Corp] set AutoZZ=AutoZZ+1 output deleted.AutoZZ where CorpId=@CorpId";
                int AutoZZ = 1 + DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlQuery2, parms);

                //////////////////////////////////
                string AutoZZStr = Convert.ToString(AutoZZ);
                // Six-digit padding as in Add: counter 7 becomes 000007, giving ZZ, the four-digit
                // year, then 000007.
                AutoZZStr = "000000" + AutoZZStr;
                AutoZZStr = AutoZZStr.Substring(AutoZZStr.Length - 6, 6);
                string year = DateTime.Now.ToString("yyyy");
                string MoneyNum = "ZZ" + year + AutoZZStr;
               
                DateTime iDateAdd = DateTime.Now;
                // BookID, PayTagID, HrID and UnitID are all stored as 0 for both rows, and the
                // insert column list has no LinkNum.
                int BookId = 0;
                int hitUnitId = 0;
                // A FaMoneyZzChk setting of 0 aborts after the counter has moved; both rows
                // otherwise share this MoneyChk.
                int MoneyChk = SysParameterChk.getSysParameterChk("FaMoneyZzChk", corpId);
                if (MoneyChk == 0)
                {
                    editResponse.message = "新增失败，没有找到对应状态数据";
                    editResponse.statusCode = "error";
                    return editResponse;
                }


                // MoneyType is taken from the request, not fixed to FA_MONEY_TYPE.FA_MONEY_ZZ, and
                // Delete reaches its transfer branch only when the stored type is ZZ.
                SqlParameter[] parms2 = new SqlParameter[]{
                    new SqlParameter("@BookID",BookId),
                    new SqlParameter("@MoneyType",MoneyType),                      
                    new SqlParameter("@AccountID",AccountOutID),
                    new SqlParameter("@MoneyNum",MoneyNum),
                    new SqlParameter("@MoneyIn",Convert.ToSingle(0)), 
                    new SqlParameter("@MoneyOut",MoneyIn),          
                    new SqlParameter("@MoneyDate",MoneyDate), 
                    new SqlParameter("@MoneyAbout",MoneyAbout), 
                    new SqlParameter("@MoneyChk",MoneyChk),                  
                    new SqlParameter("@PayTagID",hitUnitId),                   
                    
                    new SqlParameter("@HrID",hitUnitId),  
                    new SqlParameter("@UnitID",hitUnitId),
                    new SqlParameter("@Locked",false),
                    new SqlParameter("@iDateAdd",iDateAdd), 
                    new SqlParameter("@iDateMod",iDateAdd), 
                    new SqlParameter("@UserAdd",UserAdd),
                    new SqlParameter("@CorpID", corpId),  
                  
                    };
                // This insert text is reused for the incoming row; only the parameter array
                // changes.
                sqlQuery2 = "insert into [FaMoney] (BookID,MoneyType,AccountID,MoneyNum,MoneyIn,MoneyOut,MoneyDate,MoneyAbout,MoneyChk,PayTagID,HrID,UnitID,Locked,iDateAdd,iDateMod,UserAdd,CorpID)";
                sqlQuery2 += " values (@BookID,@MoneyType,@AccountID,@MoneyNum,@MoneyIn,@MoneyOut,@MoneyDate,@MoneyAbout,@MoneyChk,@PayTagID,@HrID,@UnitID,@Locked,@iDateAdd,@iDateMod,@UserAdd,@CorpID)";
                int line = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlQuery2, parms2);
                FileHelper.WriteFile("转出新增完成=" + line);
                if (line >= 1)
                {

                    SqlParameter[] parms3 = new SqlParameter[]{
                    new SqlParameter("@BookID",BookId),
                    new SqlParameter("@MoneyType",MoneyType),                      
                    new SqlParameter("@AccountID",AccountInID),
                    new SqlParameter("@MoneyNum",MoneyNum),
                    new SqlParameter("@MoneyIn",MoneyIn), 
                    new SqlParameter("@MoneyOut",Convert.ToSingle(0)),          
                    new SqlParameter("@MoneyDate",MoneyDate), 
                    new SqlParameter("@MoneyAbout",MoneyAbout), 
                    new SqlParameter("@MoneyChk",MoneyChk),                  
                    new SqlParameter("@PayTagID",hitUnitId),


                    new SqlParameter("@HrID",hitUnitId),  
                    new SqlParameter("@UnitID",hitUnitId),
                    new SqlParameter("@Locked",false),
                    new SqlParameter("@iDateAdd",iDateAdd), 
                    new SqlParameter("@iDateMod",iDateAdd), 
                    new SqlParameter("@UserAdd",UserAdd),
                    new SqlParameter("@CorpID", corpId),    

                  
                    };

                    // If this second insert adds no row, the outgoing row already inserted stays
                    // in FaMoney, no account is adjusted, and an error is returned.
                    int line2 = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlQuery2, parms3);
                    FileHelper.WriteFile("转入新增完成=" + line2);
                    if (line2 >= 1)
                    {

                        //更新账户状态

                        stateSysAccountValue(AccountInID, MoneyIn, 0, corpId);
                        // The in account gains on AccountIn and the out account on AccountOut by
                        // the full amount: 500 raises B's AccountIn and A's AccountOut by 500
                        // each.
                        stateSysAccountValue(AccountOutID, 0, MoneyIn, corpId);

                        editResponse.message = "";
                        editResponse.statusCode = "ok";

                    }
                    else
                    {
                        editResponse.message = "新增失败，没有找到对应数据";
                        editResponse.statusCode = "error";
                    }

                }
                else
                {
                    editResponse.message = "新增失败，没有找到对应数据";
                    editResponse.statusCode = "error";
                }



            }
            catch (Exception e)
            {
                editResponse.message = "更新异常 :  " + e.ToString();
                editResponse.statusCode = "error";
            }

            return editResponse;
        }


        /// <summary>
        /// Unwraps an EditRequest from XML and passes its data and corpId to the private EditUnit.
        /// </summary>
        public EditResponse EditUnit(string requestXml)
        {
            EditResponse editResponse = new EditResponse();
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = request.data;
            int corpId = request.corpId;
            return EditUnit(recordJson, corpId);
        }

        /// <summary>
        /// Edits a unit payment record much as Edit handles HR records, but it writes no BookID or
        /// HrID, feeds the Pay* helpers instead of the Fee* ones, and adjusts only sysAccount at
        /// the end. UNITFK rewrites MoneyOut and sends XT links to SaOrder and SaUnit and other
        /// prefixes to the Pu tables; every other type rewrites MoneyIn and sends XS links to the
        /// Sa tables and others to the Pu tables.
        /// </summary>
        private EditResponse EditUnit(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();

            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {
               
                int MoneyID = Convert.ToInt32(recordDic["MoneyID"]);
                int AccountID = Convert.ToInt32(recordDic["AccountID"]);
                int PayTagID = Convert.ToInt32(recordDic["PayTagID"]);
                int MoneyType = Convert.ToInt32(recordDic["MoneyType"]);
                string MoneyDate = Convert.ToString(recordDic["MoneyDate"]);
                string LinkNum = Convert.ToString(recordDic["LinkNum"]);
                string MoneyAbout = Convert.ToString(recordDic["MoneyAbout"]);
                float MoneyIn = Convert.ToSingle(recordDic["MoneyIn"]);
                float MoneyOut = Convert.ToSingle(recordDic["MoneyOut"]);


                //获取原来的值
                string sqlQuery = string.Format("select MoneyIn,MoneyOut from [FaMoney] where corpId={0} and MoneyID={1}", corpId, MoneyID);
                // Stored amounts become the baseline for the differences pushed below.
                DataRow dataRow = DbHelper.ExecuteDataRow(Global.ConnStr, sqlQuery);
                float OldMoneyOut = Convert.ToSingle(dataRow["MoneyOut"].ToString());
                float OldMoneyIn = Convert.ToSingle(dataRow["MoneyIn"].ToString());


                if (MoneyType == Convert.ToInt32(FA_MONEY_TYPE.FA_MONEY_UNITFK))
                {
                    int IsNegativeMoney = SysParameterChk.getSysParameterChk("IsNegativeMoney", corpId);
                    if (IsNegativeMoney == 0)
                    {
                        editResponse.message = "编辑失败，没有找到允许负库存状态数据!";
                        editResponse.statusCode = "error";
                        return editResponse;
                    }

                    if (2 == IsNegativeMoney)
                    {

                        //1 拿到帐户余额
                        sqlQuery = string.Format("select AccountStart,AccountIn,AccountOut,AccountName from [sysAccount] where CorpId={0} and AccountID={1}", corpId, AccountID);
                        DataRow dr = DbHelper.ExecuteDataRow(Global.ConnStr, sqlQuery);
                        float AccountStart = Convert.ToSingle(dr["AccountStart"].ToString());
                        float AccountIn = Convert.ToSingle(dr["AccountIn"].ToString());
                        float AccountOut = Convert.ToSingle(dr["AccountOut"].ToString());
                        string AccountName = Convert.ToString(dr["AccountName"].ToString());
                        // As in Edit, only the increase in MoneyOut is compared with AccountStart
                        // + AccountIn - AccountOut.
                        if (
                            (MoneyOut-OldMoneyOut)
                            >
                            (AccountStart + AccountIn - AccountOut)
                           )
                        {
                            editResponse.message = "编辑失败，" + AccountName + "余额不足，根据公司要求，不能负余额转帐或支出！";
                            editResponse.statusCode = "error";
                            return editResponse;
                        }

                    }
                    DateTime iDateMod = DateTime.Now;
                    SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@MoneyID",MoneyID), 
                    new SqlParameter("@AccountID",AccountID),
                    new SqlParameter("@PayTagID",PayTagID), 
                    new SqlParameter("@MoneyDate",MoneyDate), 
                    new SqlParameter("@LinkNum",LinkNum),                    
                    new SqlParameter("@MoneyAbout",MoneyAbout),                    
                    new SqlParameter("@MoneyOut",MoneyOut),
                    new SqlParameter("@iDateMod",iDateMod),
                    new SqlParameter("@CorpID", corpId),  
                   
                    };
                    // UNITFK update keeps MoneyIn, BookID, HrID, UnitID, MoneyNum and MoneyChk as
                    // stored.
                    sqlQuery = "update [FaMoney]  set AccountID=@AccountID,PayTagID=@PayTagID,MoneyDate=@MoneyDate,LinkNum=@LinkNum,MoneyAbout=@MoneyAbout,MoneyOut=@MoneyOut,iDateMod=@iDateMod where  MoneyID=@MoneyID and CorpID=@CorpID ";
                    int line = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlQuery, parms);
                    FileHelper.WriteFile("更新完成=" + line);
                    if (line >= 1)
                    {
                        // Stored MoneyOut 400 and new 350 push -50 to PayOut on the order and
                        // TotalOrderOut on the unit.
                        double updateMoneyOut = MoneyOut - OldMoneyOut;
                        #region 计算订单实际收费
                        if (LinkNum.Length > 2)
                        {
                            string LinkNumPreStr = LinkNum.Substring(0, 2);
                            if (LinkNumPreStr == "XT")
                            {

                                //更新订单时时账
                                stateSaXT_PayOut(LinkNum, updateMoneyOut, corpId);
                                stateSaUnit_PayOut(LinkNum, updateMoneyOut, corpId);
                            }
                            else
                            {
                                statePuCG_PayOut(LinkNum, updateMoneyOut, corpId);
                                statePuUnit_PayOut(LinkNum, updateMoneyOut, corpId);
                            }
                        }
                        #endregion

                        editResponse.message = "";
                        editResponse.statusCode = "ok";

                    }
                    else
                    {
                        editResponse.message = "更新失败，没有找到对应数据";
                        editResponse.statusCode = "error";
                    }
                }
                else
                {

                    FileHelper.WriteFile("进入更新状态   AccountID:" + AccountID);
                    DateTime iDateMod = DateTime.Now;
                    SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@MoneyID",MoneyID), 
                    new SqlParameter("@AccountID",AccountID),
                    new SqlParameter("@PayTagID",PayTagID), 
                    new SqlParameter("@MoneyDate",MoneyDate), 
                    new SqlParameter("@LinkNum",LinkNum),                    
                    new SqlParameter("@MoneyAbout",MoneyAbout),
                    new SqlParameter("@MoneyIn",MoneyIn),
                    new SqlParameter("@iDateMod",iDateMod),
                    new SqlParameter("@CorpID", corpId),  
                   
                    };
                    // Other unit types rewrite MoneyIn and leave MoneyOut as stored.
                    sqlQuery = "update [FaMoney]  set  AccountID=@AccountID,PayTagID=@PayTagID,MoneyDate=@MoneyDate,LinkNum=@LinkNum,MoneyAbout=@MoneyAbout,MoneyIn=@MoneyIn,iDateMod=@iDateMod where  MoneyID=@MoneyID and CorpID=@CorpID ";
                    int line = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlQuery, parms);
                    FileHelper.WriteFile("更新完成=" + line);
                    if (line >= 1)
                    {
                        // Stored MoneyIn 100 and new 180 push +80 to PayIn and TotalOrderIn.
                        double updateMoneyIn=MoneyIn-OldMoneyIn;
                        #region 计算订单实际收费
                        if (LinkNum.Length > 2)
                        {
                            string LinkNumPreStr = LinkNum.Substring(0, 2);
                            if (LinkNumPreStr == "XS")
                            {

                                //更新订单时时账
                                stateSaXS_PayIn(LinkNum, updateMoneyIn, corpId);
                                stateSaUnit_PayIn(LinkNum, updateMoneyIn, corpId);
                            }
                            else
                            {
                                statePuCT_PayIn(LinkNum, updateMoneyIn, corpId);
                                statePuUnit_PayIn(LinkNum, updateMoneyIn, corpId);
                            }
                        }
                        #endregion

                        editResponse.message = "";
                        editResponse.statusCode = "ok";

                    }
                    else
                    {
                        editResponse.message = "更新失败，没有找到对应数据";
                        editResponse.statusCode = "error";
                    }
                }


                //更新账户余额
                if (editResponse.statusCode == "ok")
                {
                    // Only the account moves, by new minus old on both sides; unit payments never
                    // touch sysBook.
                    stateSysAccountValue(AccountID, MoneyIn-OldMoneyIn, MoneyOut-OldMoneyOut, corpId);
                }


            }
            catch (Exception e)
            {
                editResponse.message = "更新异常 :  " + e.ToString();
                editResponse.statusCode = "error";
            }


            return editResponse;
        }

        /// <summary>
        /// Unwraps an EditRequest from XML and passes its data and corpId to the private AddUnit.
        /// </summary>
        public EditResponse AddUnit(string requestXml)
        {
            EditResponse editResponse = new EditResponse();
            EditRequest request = Serializer<EditRequest>.DeserializeFromXml(requestXml);
            string recordJson = request.data;
            int corpId = request.corpId;
            return AddUnit(recordJson, corpId);
        }

        /// <summary>
        /// Inserts a unit payment record with the request's UnitID and BookID and HrID 0. UNITFK
        /// checks the balance, takes an FK number and the FaMoneyUnitFkChk setting, stores only
        /// MoneyOut and feeds the Pay*Out helpers. Every other type takes an SK number and the
        /// FaMoneyUnitSkChk setting, stores only MoneyIn and feeds the Pay*In helpers. FK and SK
        /// numbers come from the same Corp counters Add uses, so HR and unit records share one
        /// sequence per prefix.
        /// </summary>
        private EditResponse AddUnit(string recordJson, int corpId)
        {
            EditResponse editResponse = new EditResponse();


            Dictionary<string, object> recordDic = ParshHelper.JObjectToDictionaty(recordJson);

            try
            {


                
                int PayTagID = Convert.ToInt32(recordDic["PayTagID"]);
                int AccountID = Convert.ToInt32(recordDic["AccountID"]);
                string MoneyDate = Convert.ToString(recordDic["MoneyDate"]);
                string MoneyAbout = Convert.ToString(recordDic["MoneyAbout"]);
                float MoneyIn = Convert.ToSingle(recordDic["MoneyIn"]);
                float MoneyOut = Convert.ToSingle(recordDic["MoneyOut"]);
                string LinkNum = Convert.ToString(recordDic["LinkNum"]);
                string UserAdd = Convert.ToString(recordDic["UserAdd"]);
                int MoneyType = Convert.ToInt32(recordDic["MoneyType"]);
                int UnitID = Convert.ToInt32(recordDic["UnitID"]);

                FileHelper.WriteFile("进入新增状态");

                if (MoneyType == Convert.ToInt32(FA_MONEY_TYPE.FA_MONEY_UNITFK))
                {
                    int IsNegativeMoney = SysParameterChk.getSysParameterChk("IsNegativeMoney", corpId);
                    if (IsNegativeMoney == 0)
                    {
                        editResponse.message = "新增失败，没有找到允许负余额状态数据!";
                        editResponse.statusCode = "error";
                        return editResponse;
                    }

                    if (2 == IsNegativeMoney)
                    {

                        //1 拿到帐户余额
                        string sqlQuery2 = string.Format("select AccountStart,AccountIn,AccountOut,AccountName from [sysAccount] where CorpId={0} and AccountID={1}", corpId, AccountID);
                        DataRow dr = DbHelper.ExecuteDataRow(Global.ConnStr, sqlQuery2);
                        float AccountStart = Convert.ToSingle(dr["AccountStart"].ToString());
                        float AccountIn = Convert.ToSingle(dr["AccountIn"].ToString());
                        float AccountOut = Convert.ToSingle(dr["AccountOut"].ToString());
                        string AccountName = Convert.ToString(dr["AccountName"].ToString());
                        // A new unit payment is tested on its whole MoneyOut, exactly as in Add.
                        if (
                            MoneyOut
                            >
                            (AccountStart + AccountIn - AccountOut)
                           )
                        {
                            editResponse.message = "新增失败，" + AccountName + "余额不足，根据公司要求，不能负余额转帐或支出！";
                            editResponse.statusCode = "error";
                            return editResponse;
                        }

                    }
                    
                    SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@CorpID", corpId) };
                    // Same AutoFK counter as Add; the returned old value plus 1 is the number
                    // used.
                    string sqlQuery = "update [Corp] set AutoFK=AutoFK+1 output deleted.AutoFK where CorpId=@CorpId";
                    int AutoFK = 1 + DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlQuery, parms);

                    //////////////////////////////////
                    string AutoFKStr = Convert.ToString(AutoFK);
                    AutoFKStr = "000000" + AutoFKStr;
                    AutoFKStr = AutoFKStr.Substring(AutoFKStr.Length - 6, 6);
                    string year = DateTime.Now.ToString("yyyy");
                    string MoneyNum = "FK" + year + AutoFKStr;

                    DateTime iDateAdd = DateTime.Now;
                    int BookID = 0;
                    int HrID = 0;
                    int MoneyChk = SysParameterChk.getSysParameterChk("FaMoneyUnitFkChk", corpId);
                    if (MoneyChk == 0)
                    {
                        editResponse.message = "新增失败，没有找到对应状态数据";
                        editResponse.statusCode = "error";
                        return editResponse;
                    }
                    // MoneyIn is stored as 0 and the request's UnitID is kept, unlike the HR
                    // records, which store UnitID 0.
                    SqlParameter[] parms2 = new SqlParameter[]{
                    new SqlParameter("@BookID",BookID),
                    new SqlParameter("@MoneyType",MoneyType),                      
                    new SqlParameter("@AccountID",AccountID),
                    new SqlParameter("@MoneyNum",MoneyNum),
                    new SqlParameter("@MoneyIn",Convert.ToSingle(0)), 
                    new SqlParameter("@MoneyOut",MoneyOut),                     
                    new SqlParameter("@MoneyDate",MoneyDate), 
                    new SqlParameter("@MoneyAbout",MoneyAbout), 
                    new SqlParameter("@MoneyChk",MoneyChk),        
                    new SqlParameter("@PayTagID",PayTagID),
                    new SqlParameter("@LinkNum",LinkNum),
                    new SqlParameter("@HrID",HrID),  
                    new SqlParameter("@UnitID",UnitID),
                    new SqlParameter("@Locked",false),
                    new SqlParameter("@iDateAdd",iDateAdd), 
                    new SqlParameter("@iDateMod",iDateAdd), 
                    new SqlParameter("@UserAdd",UserAdd),
                    new SqlParameter("@CorpID", corpId),  
                  
                    };
                    sqlQuery = "insert into [FaMoney] (BookID,MoneyType,AccountID,MoneyNum,MoneyIn,MoneyOut,MoneyDate,MoneyAbout,MoneyChk,PayTagID,LinkNum,HrID,UnitID,Locked,iDateAdd,iDateMod,UserAdd,CorpID)";
                    sqlQuery += " values (@BookID,@MoneyType,@AccountID,@MoneyNum,@MoneyIn,@MoneyOut,@MoneyDate,@MoneyAbout,@MoneyChk,@PayTagID,@LinkNum,@HrID,@UnitID,@Locked,@iDateAdd,@iDateMod,@UserAdd,@CorpID)";
                    int line = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlQuery, parms2);
                    FileHelper.WriteFile("转出新增完成=" + line);
                    if (line >= 1)
                    {
                        #region 计算订单实际收费
                        if (LinkNum.Length > 2)
                        {
                            string LinkNumPreStr = LinkNum.Substring(0, 2);
                            // XT links raise SaOrder.PayOut and SaUnit.TotalOrderOut by the full
                            // MoneyOut; other prefixes raise the Pu tables.
                            if (LinkNumPreStr == "XT")
                            {

                                //更新订单时时账
                                stateSaXT_PayOut(LinkNum, MoneyOut, corpId);
                                stateSaUnit_PayOut(LinkNum, MoneyOut, corpId);
                            }
                            else
                            {
                                statePuCG_PayOut(LinkNum, MoneyOut, corpId);
                                statePuUnit_PayOut(LinkNum, MoneyOut, corpId);
                            }
                        }
                        #endregion

                        editResponse.message = "";
                        editResponse.statusCode = "ok";

                    }
                    else
                    {
                        editResponse.message = "新增失败，没有找到对应数据";
                        editResponse.statusCode = "error";
                    }

                }//FA_MONEY_TYPE.FA_MONEY_UNITFK
                else
                {
                    SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@CorpID", corpId) };
                    // SK path: AutoSK counter, no balance check, MoneyOut stored as 0.
                    string sqlQuery = "update [Corp] set AutoSK=AutoSK+1 output deleted.AutoSK where CorpId=@CorpId";
                    int AutoSK = 1 + DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlQuery, parms);

                    //////////////////////////////////
                    string AutoSKStr = Convert.ToString(AutoSK);
                    AutoSKStr = "000000" + AutoSKStr;
                    AutoSKStr = AutoSKStr.Substring(AutoSKStr.Length - 6, 6);
                    string year = DateTime.Now.ToString("yyyy");
                    string MoneyNum = "SK" + year + AutoSKStr;


                    int MoneyChk = SysParameterChk.getSysParameterChk("FaMoneyUnitSkChk", corpId);
                    if (MoneyChk == 0)
                    {
                        editResponse.message = "新增失败，没有找到对应状态数据";
                        editResponse.statusCode = "error";
                        return editResponse;
                    }

                    int HrID = 0;
                    int BookID = 0;


                    SqlParameter[] parms2 = new SqlParameter[]{
                    new SqlParameter("@BookID",BookID),
                    new SqlParameter("@MoneyType",MoneyType),                      
                    new SqlParameter("@AccountID",AccountID),
                    new SqlParameter("@MoneyNum",MoneyNum),
                    new SqlParameter("@MoneyIn",MoneyIn), 
                    new SqlParameter("@MoneyOut",Convert.ToSingle(0)),                     
                    new SqlParameter("@MoneyDate",MoneyDate), 
                    new SqlParameter("@MoneyAbout",MoneyAbout), 
                    new SqlParameter("@MoneyChk",MoneyChk),        
                    new SqlParameter("@PayTagID",PayTagID),
                    new SqlParameter("@LinkNum",LinkNum),
                    new SqlParameter("@HrID",HrID),  
                    new SqlParameter("@UnitID",UnitID),
                    new SqlParameter("@Locked",false),
                    new SqlParameter("@iDateAdd",DateTime.Now), 
                    new SqlParameter("@iDateMod",DateTime.Now), 
                    new SqlParameter("@UserAdd",UserAdd),
                    new SqlParameter("@CorpID", corpId),  
                  
                    };
                    sqlQuery = "insert into [FaMoney] (BookID,MoneyType,AccountID,MoneyNum,MoneyIn,MoneyOut,MoneyDate,MoneyAbout,MoneyChk,PayTagID,LinkNum,HrID,UnitID,Locked,iDateAdd,iDateMod,UserAdd,CorpID)";
                    sqlQuery += " values (@BookID,@MoneyType,@AccountID,@MoneyNum,@MoneyIn,@MoneyOut,@MoneyDate,@MoneyAbout,@MoneyChk,@PayTagID,@LinkNum,@HrID,@UnitID,@Locked,@iDateAdd,@iDateMod,@UserAdd,@CorpID)";
                    int line = DbHelper.ExecuteNonQuery(Global.ConnStr, sqlQuery, parms2);
                    FileHelper.WriteFile("转入新增完成=" + line);

                    if (line >= 1)
                    {

                        #region 记录订单资金状态
                        if (LinkNum.Length > 2)
                        {
                            string LinkNumPreStr = LinkNum.Substring(0, 2);

                            // XS links raise SaOrder.PayIn and SaUnit.TotalOrderIn by the full
                            // MoneyIn; other prefixes raise the Pu tables.
                            if (LinkNumPreStr == "XS")
                            {

                                //更新订单时时账
                                stateSaXS_PayIn(LinkNum, MoneyIn, corpId);
                                stateSaUnit_PayIn(LinkNum, MoneyIn, corpId);
                            }
                            else
                            {
                                statePuCT_PayIn(LinkNum, MoneyIn, corpId);
                                statePuUnit_PayIn(LinkNum, MoneyIn, corpId);
                            }
                        }
                        #endregion

                        editResponse.message = "";
                        editResponse.statusCode = "ok";

                    }
                    else
                    {
                        editResponse.message = "新增失败，没有找到对应数据";
                        editResponse.statusCode = "error";
                    }

                }


                 //更新账户余额
                if (editResponse.statusCode == "ok")
                {
                    // The account receives the request's MoneyIn and MoneyOut as deltas; sysBook
                    // is left alone for unit records.
                    stateSysAccountValue(AccountID, MoneyIn, MoneyOut, corpId);
                }


            }
            catch (Exception e)
            {
                // Any exception is reported with its full text; writes that completed before it
                // remain.
                editResponse.message = "更新异常 :  " + e.ToString();
                editResponse.statusCode = "error";
            }


            return editResponse;
        }





        /// <summary>
        /// Renames the XML root element to ViewRequest before deserializing, so the request parses
        /// whatever root name it arrived with, then passes corpId and the parsed filter on.
        /// </summary>
        public ViewResponse NumberMap(string requestXml)
        {

            ViewResponse viewResponse = new ViewResponse();

            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            FileHelper.WriteFile("XML=" + requestXml);
            ViewRequest request = Serializer<ViewRequest>.DeserializeFromXml(requestXml);
            int corpId = request.corpId;
            Dictionary<string, object> whereDic = ParshHelper.JObjectToDictionaty(request.strWhere);

            return NumberMap(whereDic, corpId);
        }

        /// <summary>
        /// Counts the corporation's rows in FaMoney and FaVat with one shared parameter array and
        /// returns both as a JSON object with FaMoneyCount and FaVatCount. Both counts cover every
        /// row of the corporation in each table. Any exception becomes statusCode error with the
        /// exception text and empty data.
        /// </summary>
        private ViewResponse NumberMap(Dictionary<string, object> whereDic, int corpId)
        {
            ViewResponse viewResponse = new ViewResponse();

            try
            {
                SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@CorpID", corpId) };
                string sqlQuery = "select count(0)  from [FaMoney] where CorpID=@CorpID    ";
                int MoneyCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlQuery, parms);

                sqlQuery = "select count(0)  from [FaVat] where CorpID=@CorpID  ";
                int VatCount = DbHelper.ExecuteScalar<int>(Global.ConnStr, sqlQuery, parms);



                Dictionary<string, object> jsontmp = new Dictionary<string, object>();
                jsontmp.Add("FaMoneyCount", MoneyCount);
                jsontmp.Add("FaVatCount", VatCount);

                viewResponse.data = JsonConvert.SerializeObject(jsontmp);
                viewResponse.message = "";
                viewResponse.statusCode = "ok";

            }
            catch (Exception e)
            {
                viewResponse.message = e.ToString();
                viewResponse.data = "";
                viewResponse.statusCode = "error";

            }

            return viewResponse;
        }


        /// <summary>
        /// Integer codes stored in FaMoney.MoneyType. Delete casts the stored value back to this
        /// enum, and Edit, Add, EditUnit and AddUnit compare the request's integer with it, so
        /// existing rows are recognised only while these numbers stay the same.
        /// </summary>
        public enum FA_MONEY_TYPE : int
        {
            FA_MONEY_UNITSK = 1,
            FA_MONEY_UNITFK = 2,
            FA_MONEY_HRSK = 3,
            FA_MONEY_HRFK = 4,
            FA_MONEY_ZZ = 9,
        }

    }
}
