namespace prileVex.Helper
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;

    public class AsynchronousSocketListener
    {
        // Thread signal.
        public static ManualResetEvent allDone = new ManualResetEvent(false);

        public AsynchronousSocketListener()
        {
        }

        public static void StartListening(int port)
        {



            IPEndPoint localEP;
            Socket listener;

            try
            {
                //开启新的服务端  清空客户端的登录信息
                string sql = "delete [syncClient]";//清除客户端的表（服务器不再保留客户端的登录信息）
                // Clearing syncClient at startup leaves every client without a row after a
                // restart. ExplainRequest treats a missing row as a client to register again.
                DbHelper.ExecuteNonQuery(Global.ConnStr, sql);
                IPHostEntry hostInfo = new IPHostEntry();
                hostInfo = Dns.GetHostEntry(Dns.GetHostName());

                // Only an address written as four dotted numbers matches, so IPv6 entries are
                // skipped. The listener below is created for InterNetwork and needs an IPv4
                // endpoint.
                string filter = @"([\d]+\.){3}[\d]+"; //筛选ip的正则表达式
                bool match = false;
                int i = 0;
                for (i = 0; i < hostInfo.AddressList.Count(); i++)
                {
                    if (Regex.Match(hostInfo.AddressList[i].ToString(), filter).Success)
                    {
                        match = true;
                        break;
                    }
                }

                if (!match)
                {
                    FileHelper.WriteFile("未确认本机IP地址");
                    Console.ReadLine();
                    return;
                }

                Console.WriteLine("地址写死，发布时记得改回来:");
                // i still indexes the first matching address because the loop broke on it.
                IPAddress ipAddress = hostInfo.AddressList[i];
                
                localEP= new IPEndPoint(ipAddress, port);
                FileHelper.WriteFile("服务器开启，绑定地址：" + ipAddress + ":" + port);

            }
            catch (Exception ex)
            {
                FileHelper.WriteFile("服务器名或端口号格式不正确，请重新设置！异常信息为：\r\n" + ex);
                Console.ReadLine();
                return;
            }
            // Create a TCP/IP socket.
            listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                listener.Bind(localEP);
                listener.Listen(100);

                // Only one accept is outstanding at a time. Each pass waits on allDone, which
                // AcceptCallback sets as soon as it runs.
                while (true)
                {
                    // Set the event to nonsignaled state.
                    allDone.Reset();

                    // Start an asynchronous socket to listen for connections.
                    listener.BeginAccept(new AsyncCallback(AcceptCallback), listener);

                    // Wait until a connection is made before continuing.
                    allDone.WaitOne();
                }
            }
            catch (Exception ex)
            {
                FileHelper.WriteFile("网络异常：" + ex.ToString());
            }

            Console.Read();
        }
        public static void AcceptCallback(IAsyncResult ar)
        {
            try
            {
                // Signal the main thread to continue.
                allDone.Set();

                // Get the socket that handles the client request.
                Socket listener = (Socket)ar.AsyncState;
                // allDone was already set above, so the next BeginAccept is posted even if
                // EndAccept throws.
                Socket handler = listener.EndAccept(ar);

                // Create the state object.
                StateObject state = new StateObject();

                state.workSocket = handler;
                handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReadCallback), state);

                FileHelper.WriteFile("连接成功");

                Client c = new Client();
                c.clientSocket = handler;
                c.buildTime = DateTime.Now;
                c.lastAccessTime = DateTime.Now;

                // The tag ties this StateObject to its Client entry. Both disconnect paths and
                // ExplainRequest find the client by it.
                string tag = OperateHelper.GetRandCode(8);
                state.clientTag = tag;
                c.clientTag = tag;
                lock (Global.ClientList) Global.ClientList.Add(c);
            }
            catch (Exception p)
            {
                FileHelper.WriteFile("连接网络时，发生异常：" + p.ToString());
            }
        }
        public static void ReadCallback(IAsyncResult ar)
        {
            StateObject state = (StateObject)ar.AsyncState;

            Socket handler = state.workSocket;

            try
            {
                // EndReceive returns 0 when the peer has closed the connection, and that case goes
                // to the else branch below.
                int bytesRead = handler.EndReceive(ar);

                FileHelper.WriteFile("读取字节:" + bytesRead + " " + state.rdata.Count + " ip:" + handler.RemoteEndPoint);
                if (bytesRead > 0)
                {
                    for (int i = 0; i < bytesRead; i++)
                    {
                        state.rdata.Add(state.buffer[i]);
                    }

                    int size = state.rdata.Count;
                    if (size < 5)
                    {
                        handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReadCallback), state);
                        return;
                    }
                    // A frame is complete only when the accumulated bytes end with the text
                    // "<EOF>". Until then every callback appends the new bytes and re-arms the
                    // receive.
                    byte[] flag = new byte[5] { state.rdata[size - 5], state.rdata[size - 4], state.rdata[size - 3], state.rdata[size - 2], state.rdata[size - 1] };

                    string re = Encoding.Default.GetString(flag);
                    if (re != "<EOF>")
                    {
                        // With no terminator yet, more than 512000 buffered bytes are discarded
                        // and reception continues from an empty buffer.
                        if (size > 512000)//消息大于512k 尚未接收完移除
                        {
                            for (int i = 0; i < size; i++)
                            {
                                state.rdata.RemoveAt(0);
                            }
                        }
                        handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReadCallback), state);
                        return;
                    }

                    // Complete frames under 40 bytes, terminator included, are dropped and
                    // answered with a readError frame, and the connection stays open.
                    if (size < 40)
                    {
                        for (int i = 0; i < size; i++)
                        {
                            state.rdata.RemoveAt(0);
                        }
                        byte[] errMsg = PackNews("发送数据长度不够，或格式错误！", "readError");
                        Send(handler, errMsg);
                        handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReadCallback), state);
                        return;
                    }
                    state.buffer.Initialize();
                    state.isblen = true;
                    // The terminator is stripped here, so inbound length fields count only
                    // identifier and body bytes. Outbound frames from PackNews count the
                    // terminator inside the body length.
                    for (int i = size - 1; i >= size - 5; i--)
                    {
                        state.rdata.RemoveAt(i);
                    }
                    size -= 5;

                    int bodysize = size;

                    while (state.rdata.Count > 0)
                    {
                        byte temptmp = state.rdata[0];//需要进行一步解析

                        // Each frame is parsed in this order: 4-byte body length, 4-byte
                        // identifier length, identifier bytes, body bytes. revc counts bytes
                        // within the current field and is reset at each switch.
                        if (state.isblen)//消息长度
                        {
                            state.blen[state.revc] = temptmp;
                            // List.Remove deletes the first byte with this value. Because temptmp
                            // was read from index 0, that is always the head of the list.
                            state.rdata.Remove(temptmp);
                            bodysize--;

                            state.revc++;
                            // Each length field is four bytes, read little-endian by bytesToInt. A
                            // top byte of 0x80 or more gives a negative length, which the check
                            // below rejects.
                            if (state.revc == 4)
                            {
                                state.revc = 0;
                                state.isblen = false;
                                state.isilen = true;
                                state.news.blen = bytesToInt(state.blen, 0);
                                state.body = new byte[state.news.blen];
                            }
                        }
                        else if (state.isilen)//类型长度
                        {
                            state.ilen[state.revc] = temptmp;
                            state.rdata.Remove(temptmp);
                            bodysize--;

                            state.revc++;
                            if (state.revc == 4)
                            {
                                state.revc = 0;
                                state.isilen = false;
                                state.istype = true;
                                state.news.ilen = bytesToInt(state.ilen, 0);


                                // Once the 8 header bytes are consumed, bodysize is what is left
                                // of the frame after its 5-byte "<EOF>" tail was stripped, so the
                                // two declared lengths must add up to it exactly. Example: a
                                // 20-byte identifier and a 100-byte body arrive as 8+20+100+5 =
                                // 133 bytes, and 133-5-8 = 120 = 100+20.
                                int d = state.news.blen + state.news.ilen - bodysize;

                                // On a negative or inconsistent length, the parse state is reset,
                                // the client is sent a readError frame asking it to resend its
                                // last message, and receiving resumes on the same connection.
                                if (state.news.blen < 0 || state.news.ilen < 0 || d != 0)//网络中传输的数据 有错误的内容或丢失了数据 
                                {
                                    FileHelper.WriteFile("可能接受到了错误的消息 要求客户端重新请求：" + state.news.blen);
                                    state.ReSet();
                                    byte[] errMsg = PackNews("来自服务端的消息：接收你的消息有误 请重新发送上条消息！", "readError");
                                    for (int i = 0; i < state.rdata.Count; i++)
                                    {
                                        state.rdata.RemoveAt(0);
                                    }
                                    Send(handler, errMsg);
                                    handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReadCallback), state);
                                    return;
                                }
                                else
                                {
                                    state.iden = new byte[state.news.ilen];
                                }
                            }
                        }
                        else//数据类型
                        {
                            if (state.istype)
                            {
                                // When the identifier is full, the current byte is not consumed
                                // here. Control falls through to the body branch, so the same byte
                                // becomes the first body byte. With ilen 0 this switch happens on
                                // the first byte after the header.
                                if (state.revc == state.news.ilen)
                                {
                                    state.revc = 0;
                                    state.istype = false;
                                    state.isbody = true;
                                    state.news.iden = Encoding.UTF8.GetString(state.iden);
                                }
                                else
                                {
                                    state.iden[state.revc] = temptmp;
                                    state.rdata.Remove(temptmp);
                                    bodysize--;
                                    state.revc++;
                                    continue;
                                }
                            }
                            if (state.isbody)
                            {
                                state.body[state.revc] = temptmp;
                                state.rdata.Remove(temptmp);
                                state.revc++;
                                // A full body hands the message to ExplainRequest. The per-frame
                                // buffers are then replaced, so the next frame starts from a fresh
                                // header.
                                if (state.revc == state.news.blen)
                                {
                                    state.revc = 0;
                                    state.isbody = false;
                                    state.isblen = true;
                                    state.news.body = state.body;

                                    ExplainRequest(state);
                                    state.news = new Message();
                                    state.blen = new byte[4];
                                    state.ilen = new byte[4];
                                    state.iden = null;
                                    state.body = null;
                                }
                            }
                        }
                    }
                    handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReadCallback), state);
                }
                else
                {
                    //客户端关闭时
                    SqlParameter[] parameters ={
			   		 new SqlParameter("@ClientIP",Convert.ToString(handler.RemoteEndPoint))};

                    // On a normal close, the client's syncClient row (found by its remote endpoint
                    // text) and its ClientList entry are removed before the socket is shut down.
                    string sql = "select PstID from [syncClient] where   ClientIP=@ClientIP ";
                    object obj = DbHelper.ExecuteScalar(Global.ConnStr, sql, parameters);
                    if (obj != null)
                    {
                        sql = string.Format(" delete from [syncClient] where PstID={0} ", Convert.ToInt32(obj));
                        DbHelper.ExecuteNonQuery(Global.ConnStr, sql);


                    }
                    // ClientList is locked because accept and read callbacks run on thread-pool
                    // threads.
                    lock (Global.ClientList)
                    for (int i = 0; i < Global.ClientList.Count; i++)
                    {
                        if (Global.ClientList[i].clientTag == state.clientTag)
                        {
                            Global.ClientList.RemoveAt(i);
                            break;
                        }
                    }
                    handler.Shutdown(SocketShutdown.Both);
                    handler.Close();
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading or handling a request ends the connection with the
                // same cleanup as a normal close. The database step and Shutdown each have their
                // own try, so a failure there still lets Close and the list removal run.
                FileHelper.WriteFile("读信息异常：" + ex.ToString());
                //客户端关闭时
                try
                {
                SqlParameter[] parameters ={
			   		 new SqlParameter("@ClientIP",Convert.ToString(handler.RemoteEndPoint))};

                string sql = "select PstID from [syncClient] where   ClientIP=@ClientIP ";
                object obj = DbHelper.ExecuteScalar(Global.ConnStr, sql, parameters);
                if (obj != null)
                {
                    sql = string.Format(" delete from [syncClient] where PstID={0} ", Convert.ToInt32(obj));
                    DbHelper.ExecuteNonQuery(Global.ConnStr, sql);


                }
                }
                catch (Exception dbEx)
                {
                    FileHelper.WriteFile("读信息异常：" + dbEx.ToString());
                }
                try
                {
                    handler.Shutdown(SocketShutdown.Both);
                }
                catch (Exception)
                {
                }
                handler.Close();

                lock (Global.ClientList)
                for (int i = 0; i < Global.ClientList.Count; i++)
                {
                    if (Global.ClientList[i].clientTag == state.clientTag)
                    {
                        Global.ClientList.RemoveAt(i);
                        break;
                    }
                }
            }
        }
        public static void Send(Socket handler, byte[] byteData)
        {
            // Begin sending the data to the remote device.
            handler.BeginSend(byteData, 0, byteData.Length, 0, new AsyncCallback(SendCallback), handler);
            // Remove comes before Add because Dictionary.Add throws on an existing key. Only the
            // last frame sent to each remote endpoint is kept, and RESTART_SEND resends it.
            Global.SendDataList.Remove(Convert.ToString(handler.RemoteEndPoint));
            Global.SendDataList.Add(Convert.ToString(handler.RemoteEndPoint), byteData);
        }
        private static void RestartSend(Socket handler)
        {
            // This needs an earlier Send to the same endpoint. Otherwise the indexer throws
            // KeyNotFoundException, and the catch in ReadCallback closes the connection.
            byte[] byteData = Global.SendDataList[Convert.ToString(handler.RemoteEndPoint)];
            // Begin sending the data to the remote device.
            handler.BeginSend(byteData, 0, byteData.Length, 0, new AsyncCallback(SendCallback), handler);

        }

        private static void SendCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.
                Socket handler = (Socket)ar.AsyncState;

                // Complete sending the data to the remote device.
                int bytesSent = handler.EndSend(ar);
                FileHelper.WriteFile(string.Format("Sent {0} bytes to client.", bytesSent));
            }
            catch (Exception e)
            {
                FileHelper.WriteFile("发送数据时，发生异常:" + e.ToString());
            }
        }


        private static void ExplainRequest(StateObject state)
        {
            Message msg = state.news;
            Socket handler = state.workSocket;
            byte[] sendData = null;
            string rs = null;
            string clientp = Encoding.UTF8.GetString(msg.body);
            // The last eight characters of the identifier are dropped to get the operation name,
            // and replies are packed with the full msg.iden. An identifier shorter than eight
            // characters makes Substring throw, and the catch in ReadCallback then closes the
            // connection.
            string type = msg.iden.Substring(0, msg.iden.Length - 8);
            FileHelper.WriteFile("开始新的数据交互-----" + clientp + " 标识:" + type);
            //长连接时使用-连接验证
            if (type == "UPDATE_CUSTOMER_STATE")
            {
                lock (Global.ClientList)
                for (int i = 0; i < Global.ClientList.Count; i++)
                {
                    if (Global.ClientList[i].clientTag == state.clientTag)
                    {
                        // lastAccessTime is refreshed and the entry moved to the end. Since new
                        // clients are also appended, the list stays ordered by last activity,
                        // oldest first.
                        Client c = Global.ClientList[i];
                        Global.ClientList.RemoveAt(i);
                        c.lastAccessTime = DateTime.Now;
                        Global.ClientList.Add(c);
                        break;
                    }
                }
            }
            else if (type == "RESTART_SEND")
            {
                FileHelper.WriteFile("重新发送命令");
                RestartSend(handler);
            }
            else
            {
                bool isHaveSync = false;
                SqlParameter[] parameters ={
			   		 new SqlParameter("@ClientIP",Convert.ToString(handler.RemoteEndPoint))};

                string sql = "select SyncState from [syncClient] where   ClientIP=@ClientIP ";
                object obj = DbHelper.ExecuteScalar(Global.ConnStr, sql, parameters);
                // A missing row means the client is unknown since the last restart. The body is
                // read as a Request, and any row with the same PstID is deleted before inserting,
                // which leaves one row per PstID with SyncState false.
                if (obj == null)//登录记录被删除的情况  服务端重启 所有客户端登录状态需要重启为初始状态
                {
                    Request re_client = Serializer<Request>.DeserializeFromXml(XMLHelper.ReplaceRootName(clientp, "Request"));
                    sql = string.Format("delete from  [syncClient]  where PstID={0}", re_client.pstId);
                    DbHelper.ExecuteNonQuery(Global.ConnStr, sql);
                    SqlParameter[] par ={
			   		 new SqlParameter("@ClientIP",Convert.ToString(handler.RemoteEndPoint)),
                     new SqlParameter("@PstID",re_client.pstId),
                     new SqlParameter("@CorpID",re_client.corpId),
                            new SqlParameter("@SyncState",false),
                      };

                    sql = "insert into [syncClient] (ClientIP,PstID,CorpID,SyncState) values(@ClientIP,@PstID,@CorpID,@SyncState)";
                    DbHelper.ExecuteNonQuery(Global.ConnStr, sql, par);
                }
                else
                {
                    isHaveSync = Convert.ToBoolean(obj);
                }

                // A set sync flag sends a separate REQUEST_SYNCDATA frame ahead of the reply to
                // the current request. The flag itself is not changed here.
                if (isHaveSync)
                {
                    string re = "请同步数据";
                    string hand = "REQUEST_SYNCDATA";
                    sendData = PackNews(re, hand);
                    Send(handler, sendData);
                    sendData = null;
                }
                #region 权限设置区
                // ACTIVE is the only operation served without the user and permission checks. A
                // failed check answers under the request's identifier and skips the switch.
                if (type != "ACTIVE")
                {
                    Request baseReq = Serializer<Request>.DeserializeFromXml(XMLHelper.ReplaceRootName(clientp, "Request"));
                    Response validateRes = CheckUser.Entrance(baseReq);
                    if (validateRes.statusCode != "ok")
                    {
                        rs = Newtonsoft.Json.JsonConvert.SerializeObject(validateRes,
                               new Newtonsoft.Json.Converters.DataTableConverter());
                        sendData = PackNews(rs, msg.iden);
                        Send(handler, sendData);
                        FileHelper.WriteFile("校验用户失败[" + sendData.Length + "字节]，发送信息:\r\n" + rs);
                        return;
                    }
                    else
                    {
                        if (!CheckUser.IsUserPower(baseReq.pstId, type))
                        {
                            Response accessRight = new Response() { message = "权限不足，不允许当前操作！", statusCode = "error" };
                            rs = Newtonsoft.Json.JsonConvert.SerializeObject(accessRight,
                                    new Newtonsoft.Json.Converters.DataTableConverter());
                            sendData = PackNews(rs, msg.iden);
                            Send(handler, sendData);
                            return;
                        }
                    }
                }
                #endregion

                // Every case turns an exception into a serialized default Response, so each
                // request that reaches the switch gets one reply frame under its own identifier.
                switch (type)
                {

                    case "ACTIVE":
                        {
                            try
                            {
                                rs = Newtonsoft.Json.JsonConvert.SerializeObject(CheckUser.Active(Serializer<ActiveRequest>.DeserializeFromXml(XMLHelper.ReplaceRootName(clientp, "ActiveRequest"))),
                                        new Newtonsoft.Json.Converters.DataTableConverter());
                            }
                            catch (Exception ex)
                            {
                                rs = Newtonsoft.Json.JsonConvert.SerializeObject(new Response(),
                                        new Newtonsoft.Json.Converters.DataTableConverter());
                                FileHelper.WriteFile(ex.ToString());
                            }
                            sendData = PackNews(rs, msg.iden);
                            break;
                        }
                    case "TABLESTRUCT":
                        {
                            try
                            {
                                // This handler returns a string that is sent as is, with no
                                // further JSON serialization. The same applies to GETSYNTABLELIST.
                                rs = ProcessModel.GetTableStruct(Serializer<StructRequest>.DeserializeFromXml(XMLHelper.ReplaceRootName(clientp, "StructRequest")));
                            }
                            catch (Exception ex)
                            {
                                rs = Newtonsoft.Json.JsonConvert.SerializeObject(new Response(),
                                        new Newtonsoft.Json.Converters.DataTableConverter());
                                FileHelper.WriteFile(ex.ToString());
                            }
                            sendData = PackNews(rs, msg.iden);
                            break;
                        }
                    case "GETSYNTABLELIST":
                        {
                            try
                            {
                                rs = ProcessModel.GetSynTableList(Serializer<Request>.DeserializeFromXml(XMLHelper.ReplaceRootName(clientp, "Request")));
                            }
                            catch (Exception ex)
                            {
                                rs = Newtonsoft.Json.JsonConvert.SerializeObject(new Response(),
                                        new Newtonsoft.Json.Converters.DataTableConverter());
                                FileHelper.WriteFile(ex.ToString());
                            }
                            sendData = PackNews(rs, msg.iden);
                            break;
                        }
                    case "SYN_TABLE":
                        {
                            try
                            {
                                rs = Newtonsoft.Json.JsonConvert.SerializeObject(ProcessModel.SynTableToClient(Serializer<SynTableRequest>.DeserializeFromXml(XMLHelper.ReplaceRootName(clientp, "SynTableRequest"))),
                                        new Newtonsoft.Json.Converters.DataTableConverter());
                            }
                            catch (Exception ex)
                            {
                                rs = Newtonsoft.Json.JsonConvert.SerializeObject(new Response(),
                                        new Newtonsoft.Json.Converters.DataTableConverter());
                                FileHelper.WriteFile(ex.ToString());
                            }
                            sendData = PackNews(rs, msg.iden);
                            break;
                        }
                    default:
                        {
                            try
                            {
                                // Any other operation name is dispatched by name through
                                // ReflectionHelper.ExcuteService, with the raw body as input.
                                rs = Newtonsoft.Json.JsonConvert.SerializeObject(ReflectionHelper.ExcuteService(type, clientp),
                                        new Newtonsoft.Json.Converters.DataTableConverter());
                            }
                            catch (Exception ex)
                            {
                                FileHelper.WriteFile(ex.ToString());
                                rs = Newtonsoft.Json.JsonConvert.SerializeObject(new Response(),
                                       new Newtonsoft.Json.Converters.DataTableConverter());
                            }
                            sendData = PackNews(rs, msg.iden);
                            break;
                        }

                }
                Send(handler, sendData);
            }
        }
        /// <summary>
        /// Frame layout: bytes 0-3 hold the body length and bytes 4-7 the identifier length, both
        /// little-endian, followed by the UTF-8 identifier and the UTF-8 body ending in
        /// "&lt;EOF&gt;". Example: "readError" (9 bytes) with body "ab" gives a 7-byte body, a
        /// 24-byte frame, and 7 and 9 in the length fields.
        /// </summary>
        public static byte[] PackNews(string NewBody, string HandleType)
        {
            int headLength = 8;//头长度

            byte[] handtype = System.Text.Encoding.UTF8.GetBytes(HandleType);
            byte[] newBody = System.Text.Encoding.UTF8.GetBytes(NewBody + "<EOF>");
            int allSize = newBody.Length;
            int allSize_ = headLength + allSize;

            byte[] newlength = IntToBytes(allSize);
            // allSize is reused from here to hold the identifier length. That length also places
            // the body at offset 8 plus identifier length.
            allSize = handtype.Length;
            int allSize2 = allSize_ + allSize;

            byte[] handlength = IntToBytes(allSize);
            byte[] send = new byte[allSize2];
            newlength.CopyTo(send, 0);
            handlength.CopyTo(send, 4);
            handtype.CopyTo(send, 8);
            newBody.CopyTo(send, 8 + allSize);
            return send;
        }
        public static byte[] BListToBytes(List<byte> byteList)
        {
            byte[] test = new byte[byteList.Count];
            for (int i = 0; i < byteList.Count; i++)
            {
                test[i] = byteList[i];
            }
            return test;
        }
        //模拟BitConverter.GetBytes
        private static byte[] IntToBytes(int value)
        {
            // This is little-endian, low byte first: 300 becomes 2C 01 00 00.
            byte[] src = new byte[4];
            src[3] = (byte)((value >> 24) & 0xFF);
            src[2] = (byte)((value >> 16) & 0xFF);
            src[1] = (byte)((value >> 8) & 0xFF);
            src[0] = (byte)(value & 0xFF);
            return src;
        }
        public static byte[] IntToBytes2(int value)
        {

            // This is big-endian, high byte first: 300 becomes 00 00 01 2C. The receive path uses
            // bytesToInt, which reads the other order.
            return new byte[]{
                (byte)((value >> 24) & 0xFF),
                (byte)((value >> 16) & 0xFF),(byte)((value >> 8) & 0xFF),(byte)(value & 0xFF) };
        }
        //模拟BitConverter.ToInt32 将byte转指定方法的int
        private static int bytesToInt(byte[] src, int offset)
        {
            int value;
            // This is the inverse of IntToBytes: 2C 01 00 00 reads back as 300.
            value = (int)((src[offset] & 0xFF) | ((src[offset + 1] & 0xFF) << 8) | ((src[offset + 2] & 0xFF) << 16) | ((src[offset + 3] & 0xFF) << 24));
            return value;
        }
        public static int bytesToInt2(byte[] src, int offset)
        {
            int value;
            // This is the inverse of IntToBytes2: 00 00 01 2C reads back as 300.
            value = (int)(((src[offset] & 0xFF) << 24) | ((src[offset + 1] & 0xFF) << 16) | ((src[offset + 2] & 0xFF) << 8) | (src[offset + 3] & 0xFF));
            return value;
        }
    }
}
