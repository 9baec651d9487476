/*
 * Keeps purchase totals in step with purchase documents by adding signed amounts to the running
 * OrderIn and OrderOut values. statePuOrder changes one PuOrder row and then passes the same
 * amounts to statePuUnitOrder, which adds them to the supplier's totals in PuUnit. Both methods
 * stamp iDateMod with the current time.
 */
using System;
using System.Data.SqlClient;
using prileVex;


namespace prileVex.Helper
{
    class PuState
    {
        /// <summary>
        /// 采购单位统计
        /// </summary>
        /// <param name="unitId">供应商ID</param>
        /// <param name="orderIn">创建单据为+，删除单据为-</param>
        /// <param name="orderOut">出货单为负</param>
        /// <param name="corpId">公司ID</param>
        public static void statePuUnitOrder(int unitId, double orderIn,double orderOut,int corpId)
        {

            SqlParameter[] param ={ 
                                      new SqlParameter("@OrderIn",orderIn),
                                      new SqlParameter("@OrderOut",orderOut),
                                      new SqlParameter("@UnitID",unitId),
                                      new SqlParameter("@iDateMod",DateTime.Now),
                                      new SqlParameter("@CorpID",corpId)
                                  };
            // The += form adds a delta rather than setting a value. Creating a document for 100
            // passes 100, and deleting it passes -100, which returns both totals to where they
            // were.
            string sql = "update [PuUnit]  set  TotalOrderIn+=@OrderIn,TotalOrderOut+=@OrderOut,iDateMod=@iDateMod where  UnitID=@UnitID and CorpID=@CorpID ";
            DbHelper.ExecuteNonQuery(Global.ConnStr, sql, param);
        }

        /// <summary>
        /// 采购订单统计
        /// </summary>
        /// <param name="unitId">供应商ID</param>
        /// <param name="orderId">订单ID</param>
        /// <param name="orderIn">创建单据为+，删除单据为-</param>
        /// <param name="orderOut">出货单为负</param>
        /// <param name="corpId">公司ID</param>
        public static void statePuOrder(int orderId,int unitId,double orderIn,double orderOut,int corpId)
        {

            SqlParameter[] param ={ 
                                  new SqlParameter("@OrderID",orderId),
                                      new SqlParameter("@OrderIn",orderIn),
                                      new SqlParameter("@OrderOut",orderOut),
                                      new SqlParameter("@iDateMod",DateTime.Now),
                                      new SqlParameter("@CorpID",corpId)
                                  };
            // The order row and the unit row are updated by two separate statements. The order row
            // is always changed first.
            string sql = "update [PuOrder]  set  OrderIn+=@OrderIn,OrderOut+=@OrderOut,iDateMod=@iDateMod where  OrderID=@OrderID and CorpID=@CorpID ";
            DbHelper.ExecuteNonQuery(Global.ConnStr, sql, param);
            // The same amounts go to the unit, so the TotalOrderIn of a unit moves by exactly as
            // much as the OrderIn of its order.
            statePuUnitOrder(unitId,orderIn,orderOut,corpId);
        }

    }
}
