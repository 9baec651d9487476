/*
 * Sets the SyncState flag on the syncClient rows of one corporation, using
 * DbHelper.ExecuteNonQuery.
 */
using System.Data.SqlClient;

namespace prileVex.Helper
{
    class UpdateSyncState
    {
        /// <summary>
        /// 更新同步状态
        /// </summary>
        public static void updateSyncState(int corpId, bool sysncState)
        {
            SqlParameter[] param ={ 
                                      new SqlParameter("@CorpID",corpId),
                                      new SqlParameter("@SyncState",sysncState)
                                  };
           // Every syncClient row with this CorpID gets the same flag value.
           string sql = "update [syncClient] set SyncState=@SyncState where CorpID=@CorpID";
           DbHelper.ExecuteNonQuery(Global.ConnStr, sql, param);
        }
    }
}
