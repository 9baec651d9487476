using System.Collections.Generic;
using prileVex.Helper;

namespace prileVex
{
    /// <summary>
    /// 全局变量
    /// </summary>
    static class Global
    {
        /// <summary>
        /// 数据库连接串（App.config）
        /// </summary>
        public static string ConnStr = "";

        /// <summary>
        /// 已连接的客户端
        /// </summary>
        public static List<Client> ClientList = new List<Client>();

        /// <summary>
        /// 每个客户端最后一次发送的数据（重发用）
        /// </summary>
        public static Dictionary<string, byte[]> SendDataList = new Dictionary<string, byte[]>();

        /// <summary>
        /// 待写入的日志
        /// </summary>
        public static Queue<string> JournalQueue = new Queue<string>();

        /// <summary>
        /// 数据表名
        /// </summary>
        public enum TableNames
        {
            sysShift
        }
    }
}
