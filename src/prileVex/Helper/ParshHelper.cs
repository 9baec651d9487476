using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace prileVex.Helper
{
    static class ParshHelper
    {
        /// <summary>
        /// 解析Jobject为键值对
        /// </summary>
        public static Dictionary<string, object> JObjectToDictionaty(this string jObjectText)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            if (string.IsNullOrEmpty(jObjectText))
            {
                return dic;
            }
            JObject jobject = JObject.Parse(jObjectText);
            List<JProperty> propertyNames = jobject.Properties().ToList();
            while (propertyNames.Count > 0)
            {
                var propertyName = propertyNames[0];
                FileHelper.WriteFile(propertyName.Name);
                dic.Add(propertyName.Name, jobject[propertyName.Name].ToString());
                propertyNames.RemoveAt(0);
            }
            return dic;
        }
        /// <summary>
        /// 生成where条件
        /// </summary>
        public static string CreateWhereText(this Dictionary<string, object> whereDic)
        {
            string whereText = string.Empty;
            while (whereDic.Any())
            {
                var kv = whereDic.First();
                whereText = whereText + kv.Key + kv.Value + " and ";
                whereDic.Remove(kv.Key);
            }
            if (whereText == string.Empty)
            {
                return whereText;
            }
            // The last "and" is always the trailing " and " appended in the loop, so cutting there
            // drops only that joiner.
            int andIndex = whereText.LastIndexOf("and", StringComparison.Ordinal);
            whereText = "where " + whereText.Substring(0, andIndex);
            return whereText;
        }
        /// <summary>
        /// 生成order条件
        /// </summary>
        public static string CreateOrderText(this Dictionary<string, object> orderDic)
        {
            string OrderText = string.Empty;
            while (orderDic.Any())
            {
                var kv = orderDic.First();
                OrderText = OrderText + kv.Key + " " + kv.Value + ",";
                orderDic.Remove(kv.Key);
            }
            if (OrderText == string.Empty)
            {
                return OrderText;
            }
            int andIndex = OrderText.LastIndexOf(",", StringComparison.Ordinal);
            OrderText = "order by " + OrderText.Substring(0, andIndex);
            return OrderText;
        }
    }
}
