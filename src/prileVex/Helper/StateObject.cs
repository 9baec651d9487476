namespace prileVex.Helper
{
    using System.Collections.Generic;
    using System.Net.Sockets;
    using System.Text;

    /// <summary>
    /// 读取状态：
    //   为了读取多个数据包
    //   当你需要读取完整有用的数据集时，你可以使用这种技术,一种非完全的用法：
    //     将用来收取数据的缓存缓存大小设定也固定的值（这里设为8192），把这个缓存拷贝到数据集的末尾
    //     然后再检查完整的包是否已经接收了，这时可以发送到一个信号让主线程知道，或进行其他处理 。
    // </summary>
    public class StateObject
    {
        /// <summary>
        /// clientTag, workSocket and sb are not touched by ReSet, so they persist across messages
        /// on one connection.
        /// </summary>
        public string clientTag;//唯一标示
        /// 客户端唯一的socket【绑定客户端连接状态】
        public Socket workSocket = null;
        // 缓存大小
        public const int BufferSize = 8192;

        //socket接收定长缓存
        public byte[] buffer = new byte[StateObject.BufferSize];

        /// <summary>
        /// 本次请求验证
        /// </summary>
        public bool isblen = false;//是否是长度类型
        public bool isilen = false;//是否标识类型
        public bool istype = false;//是否是数据类型
        public bool isbody = false;//是否是数据

        public List<byte> rdata = new List<byte>();//数据
        /// <summary>
        /// Length prefixes are read as 4 bytes each, and ReSet restores that size.
        /// </summary>
        public byte[] blen = new byte[4];//标识报文长度的报文段
        public byte[] ilen = new byte[4];
        public byte[] iden = null;
        public byte[] body = null;
        public int revc = 0;//计数器
        public Message news = new Message();//本次读取的数据

        //附加数据区
        public StringBuilder sb = new StringBuilder();

        /// <summary>
        /// 重置读取状态的实例
        /// </summary>
        public void ReSet()
        {
            // ReSet allocates new arrays and a new Message rather than clearing them, so a Message
            // already handed out is not changed.
            buffer = new byte[StateObject.BufferSize];
            // isblen starts false, and only ReSet sets it to true to begin the length-reading
            // phase.
            isblen = true;
            isilen = false;
            istype = false;
            isbody = false;
            blen = new byte[4];
            ilen = new byte[4];
            rdata.Clear();
            iden = null;
            body = null;
            revc = 0;//计数器
            news = new Message();
        }
    }
}
