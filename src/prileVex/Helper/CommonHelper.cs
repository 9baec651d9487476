/*
 * Looks up the UnitID of a sales order in SaOrder or a purchase order in PuOrder by order number,
 * using DbHelper.ExecuteScalar<int> on Global.ConnStr; both methods follow the same pattern and
 * differ only in the table queried.
 */
using System.Linq;
using System.Data.SqlClient;

namespace prileVex.Helper
{
    class CommonHelper
    {

        /// <summary>
        /// Returns the UnitID of the SaOrder row whose OrderNum and CorpID both match. The same
        /// order number is looked up only within one corporation.
        /// </summary>
        public static int getSaUntiID(string orderNum,int corpId)
        {

            SqlParameter[] param ={ 
                                      new SqlParameter("@OrderNum",orderNum),
                                      new SqlParameter("@CorpID",corpId)
                                  };
            string sql = "select UnitID from [SaOrder] where  OrderNum=@OrderNum and CorpID=@CorpID";
            return DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, param);
        }

        /// <summary>
        /// Same lookup as getSaUntiID, but against the purchase table PuOrder.
        /// </summary>
        public static int getPuUntiID(string orderNum, int corpId)
        {

            SqlParameter[] param ={ 
                                      new SqlParameter("@OrderNum",orderNum),
                                      new SqlParameter("@CorpID",corpId)
                                  };
            string sql = "select UnitID from [PuOrder] where  OrderNum=@OrderNum and CorpID=@CorpID";
            return DbHelper.ExecuteScalar<int>(Global.ConnStr, sql, param);
        }
    }
}
