/*
 * Produces random alphanumeric codes from a single Random instance shared by all callers.
 */
using System;
using System.Text;

namespace prileVex.Helper
{
    static class OperateHelper
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// 生成指定长度的随机码
        /// </summary>
        public static string GetRandCode(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            StringBuilder sb = new StringBuilder();
            // System.Random is not thread-safe, so calls take turns on the shared instance. Each
            // character is drawn evenly from the 62 letters and digits; for example, a length of 6
            // gives six such characters, and a length of 0 or less returns an empty string.
            lock (random)
            {
                for (int i = 0; i < length; i++)
                {
                    sb.Append(chars[random.Next(chars.Length)]);
                }
            }
            return sb.ToString();
        }
    }
}
