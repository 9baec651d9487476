/*
 * Turns JSON request fields into dictionaries and builds SQL where and order by clauses from them.
 * A caller parses the JSON with JObjectToDictionaty, then passes the dictionary to one of the
 * CreateWhereText overloads or to CreateOrderText. On success each builder leaves the dictionary
 * it was given empty. The parameterized CreateWhereText checks each key, moves the values into
 * @WhereN parameters and then calls the plain overload to join the pieces.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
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
            // Null or empty text gives an empty dictionary. Text that is not a JSON object makes
            // JObject.Parse throw.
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
                // Each value is stored as its token's ToString(). A JSON string becomes its raw
                // text without quotes, and a nested object or array becomes its JSON text.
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
                // Each key is expected to hold the column and operator and each value the
                // right-hand side, for example "CorpID=" and "5". Both are copied into the SQL
                // text exactly as given.
                whereText = whereText + kv.Key + kv.Value + " and ";
                whereDic.Remove(kv.Key);
            }
            if (whereText == string.Empty)
            {
                return whereText;
            }
            int andIndex = whereText.LastIndexOf("and", StringComparison.Ordinal);
            // LastIndexOf finds the separator that was appended last. For example, "CorpID=5 and "
            // becomes "where CorpID=5 ", with the trailing space kept.
            whereText = "where " + whereText.Substring(0, andIndex);
            return whereText;
        }
        /// <summary>
        /// 生成where条件：键为列名加比较符，值作为参数（'文本'去掉引号）
        /// </summary>
        public static string CreateWhereText(this Dictionary<string, object> whereDic, out SqlParameter[] parameters)
        {
            Dictionary<string, object> paramDic = new Dictionary<string, object>();
            List<SqlParameter> paramList = new List<SqlParameter>();
            foreach (var kv in whereDic)
            {
                // A key must be an optional table prefix, a column (brackets allowed) and a
                // comparison, or whitespace followed by like or not like. For example, "Name like"
                // passes and "Name" alone throws.
                if (!Regex.IsMatch(kv.Key, @"^\s*(\[?\w+\]?\.)?\[?\w+\]?\s*(=|<>|!=|<=|>=|<|>|\s(not\s+)?like)\s*$", RegexOptions.IgnoreCase))
                {
                    // The check runs before whereDic.Clear(), so a rejected key leaves the
                    // caller's dictionary unchanged.
                    throw new ArgumentException("where: " + kv.Key);
                }
                string text = kv.Value as string;
                // Only a string wrapped in single quotes is unquoted, with doubled quotes turned
                // back into single ones. For example, 'O''Neil' becomes O'Neil; any other value is
                // passed through as it is.
                object value = text != null && text.Length >= 2 && text.StartsWith("'") && text.EndsWith("'")
                    ? text.Substring(1, text.Length - 2).Replace("''", "'") : kv.Value;
                paramList.Add(new SqlParameter("@Where" + paramList.Count, value));
                // The key maps to the placeholder instead of the value. For example, {"Name like":
                // "'%a%'"} produces @Where0 = %a% and the text "where Name like @Where0 ".
                paramDic[kv.Key] = " @Where" + (paramList.Count - 1);
            }
            whereDic.Clear();
            parameters = paramList.ToArray();
            return CreateWhereText(paramDic);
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
                // Keys must be plain or table-qualified column names. Values must be empty, asc or
                // desc in any case; a null value converts to "" and passes.
                if (!Regex.IsMatch(kv.Key, @"^\s*(\[?\w+\]?\.)?\[?\w+\]?\s*$") || !Regex.IsMatch(Convert.ToString(kv.Value), @"^\s*(asc|desc)?\s*$", RegexOptions.IgnoreCase))
                {
                    throw new ArgumentException("order: " + kv.Key);
                }
                // Entries are removed one at a time. If a later entry throws, the entries already
                // used are gone and the rest stay in the dictionary.
                OrderText = OrderText + kv.Key + " " + kv.Value + ",";
                orderDic.Remove(kv.Key);
            }
            if (OrderText == string.Empty)
            {
                return OrderText;
            }
            int andIndex = OrderText.LastIndexOf(",", StringComparison.Ordinal);
            // The trailing comma is removed. For example, {"Name":"desc"} gives "Name desc," and
            // then "order by Name desc".
            OrderText = "order by " + OrderText.Substring(0, andIndex);
            return OrderText;
        }
    }
}
