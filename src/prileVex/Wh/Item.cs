/*
 * Counts a company's warehouse items in six categories and returns the counts as one pipe-joined
 * string. PcItem's Number(string) normalizes and logs the request XML, deserializes a ViewRequest
 * and hands its corpId to Number(int). Number(int) runs six COUNT queries that share the same
 * filters. PhoneItem adds nothing, so it behaves as its base Item.
 */
using System;
using System.Linq;
using prileVex.Helper;
using System.Data.SqlClient;

namespace prileVex.Wh
{
    class PhoneItem : Item
    {
    }
    class PcItem : Item
    {
      
        /// <summary>
        /// 显示各类物品的数量
        /// </summary>
        /// <param name="requestXml"></param>
        /// <returns></returns>
        public override ViewResponse Number(string requestXml)
        {
            ViewResponse viewResponse = new ViewResponse();
            //兼容客户端
            requestXml = XMLHelper.ReplaceRootName(requestXml, "ViewRequest");
            FileHelper.WriteFile("XML=" + requestXml);
            ViewRequest viewRequest = Serializer<ViewRequest>.DeserializeFromXml(requestXml);

            int corpId = viewRequest.corpId;

            return (Number(corpId));
        }
        //显示各类物品的数量
        protected ViewResponse Number(int corpId)
        { 
            // This overload sets only the ok status; a database error surfaces as an exception
            // rather than as an error response.
            ViewResponse viewResponse=new ViewResponse ();

            try
            {
                //订货品
                SqlParameter[] sqlParameter1 = new SqlParameter[] { new SqlParameter("@CorpID", corpId) };
                // Every query keeps Annul=0, Deleted=0 and ItemChk>1 and varies one flag column,
                // so an item flagged for several categories is counted in each of them.
                string strSql1 = "select count(0)  from [WhItem] where CorpID=@CorpID and Annul=0 and isBuy=1 and ItemChk>1 and Deleted=0   ";

                string str1 = DbHelper.ExecuteScalar<string>(Global.ConnStr, strSql1, sqlParameter1);
                //生产品
                 strSql1 = "select count(0)  from [WhItem] where CorpID=@CorpID and Annul=0 and isProduce=1 and ItemChk>1  and Deleted=0  ";

                string str2 = DbHelper.ExecuteScalar<string>(Global.ConnStr, strSql1, sqlParameter1);
                //销售品
                strSql1 = "select count(0)  from [WhItem] where CorpID=@CorpID and Annul=0 and isSell=1 and ItemChk>1 and Deleted=0   ";

                string str3 = DbHelper.ExecuteScalar<string>(Global.ConnStr, strSql1, sqlParameter1);

                //耗材
                strSql1 = "select count(0)  from [WhItem] where CorpID=@CorpID and Annul=0 and isMaterial=1 and ItemChk>1  and Deleted=0  ";
                string str4 = DbHelper.ExecuteScalar<string>(Global.ConnStr, strSql1, sqlParameter1);

                //托运品
                strSql1 = "select count(0)  from [WhItem] where CorpID=@CorpID and Annul=0 and isLading=1 and ItemChk>1  and Deleted=0  ";
                string str5 = DbHelper.ExecuteScalar<string>(Global.ConnStr, strSql1, sqlParameter1);

                //工具
                strSql1 = "select count(0)  from [WhItem] where CorpID=@CorpID and Annul=0 and isTool=1 and ItemChk>1  and Deleted=0  ";
                string str6 = DbHelper.ExecuteScalar<string>(Global.ConnStr, strSql1, sqlParameter1);

                // The order is fixed as isBuy, isProduce, isSell, isMaterial, isLading, isTool, so
                // counts 5, 0, 12, 3, 0, 2 give "5|0|12|3|0|2".
                string strData = str1 + "|" + str2 + "|" + str3 + "|" + str4 + "|" + str5 + "|" + str6;
        

                viewResponse.data = strData;
                viewResponse.message = "";
                viewResponse.statusCode = "ok";
                return (viewResponse);
            }
            catch (SqlException e)
            {
                // Only SqlException is caught, and it is rethrown as a plain Exception carrying
                // just its message; other exceptions pass through unchanged.
                throw new Exception(e.Message);
            }
          
        }
    }
}
