/*
 * Reads an integer system setting for one corporation and falls back to a global default when the
 * corporation has none. The first time a global value is used, that row is copied into
 * sysParameter under the corporation's CorpID, so later calls find it in the first query. A
 * setting missing from both tables returns 0.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace prileVex.Helper
{
    class SysParameterChk
    {
        /// <summary>
        /// 参数验证
        /// </summary>
        public static int getSysParameterChk(string parameterName,int corpId)
        {
            int parameterValue=0;
            SqlParameter[] param ={ 
                                      new SqlParameter("@CorpID",corpId),
                                      new SqlParameter("@ParameterName",parameterName)
                                  };
            string sql = "select ParameterValue from [sysParameter] where  ParameterName=@ParameterName and CorpID=@CorpID";
            // A null result means the corporation has no row for this setting, and that sends the
            // lookup to the global table.
            object temp= DbHelper.ExecuteScalar<object>(Global.ConnStr, sql, param);
            if (temp != null)
            {
                parameterValue = Convert.ToInt32(temp);
            }
            else {
                FileHelper.WriteFile("获取数据状态:"+parameterName);
                // The global query matches on the name only. The @CorpID parameter in the array is
                // simply not used by this query.
                sql = "select ParameterValue from [sysParameterGlobal] where  ParameterName=@ParameterName ";
                object tempGlobal= DbHelper.ExecuteScalar<object>(Global.ConnStr, sql, param);
                FileHelper.WriteFile("获取数据状态:" + parameterName);
                if (tempGlobal != null)
                {
                    parameterValue = Convert.ToInt32(tempGlobal);
                    SqlParameter[] paramSys ={ 
                                      new SqlParameter("@CorpID",corpId),
                                      new SqlParameter("@ParameterName",parameterName)
                                  };
                    // Copies the global row, including its title and value, under this
                    // corporation's CorpID. For example, a global value of 1 read for corporation
                    // 5 returns 1 and gives corporation 5 its own row.
                    sql = "insert into sysParameter (ParameterName,ParameterTitle,ParameterValue,CorpID,iDateAdd,iDateMod) select ParameterName,ParameterTitle,ParameterValue,@CorpID,GETDATE(),GETDATE() from sysParameterGlobal where ParameterName=@ParameterName ";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, sql, paramSys);
                }
                else {
                    // A 0 returned here cannot be told apart from a setting that is stored as 0.
                    parameterValue = 0;
                }
               
            }
            return parameterValue;
 
        }
    }
}
