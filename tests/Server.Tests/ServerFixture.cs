using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using prileVex;
using prileVex.Helper;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// A fresh database from db/schema.sql and the listener started as Program starts it.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public static readonly string Root = FindRoot();
        /// <summary>
        /// Per-process name, so test runs in parallel on one machine each get their own database.
        /// </summary>
        public readonly string Database = "prilevex_t" + Environment.ProcessId;
        public readonly int Port;
        private readonly string dbPort;

        public ServerFixture()
        {
            // Run throws on a non-zero exit, so a database that fails to start stops the fixture
            // before the server is set up.
            Run("bash", Path.Combine(Root, "stubs/mariadb/start.sh") + " " + Database);
            XDocument config = XDocument.Load(Path.Combine(Root, "App.config"));
            string conn = config.Descendants("add").First(e => (string)e.Attribute("name") == "ConnStr").Attribute("connectionString").Value;
            dbPort = config.Descendants("add").First(e => (string)e.Attribute("key") == "DbPort").Attribute("value").Value;
            // Only the Database= part is swapped. The server under test then uses this run's
            // database, and every other setting comes from App.config. A string without Database=
            // stays as it is.
            Global.ConnStr = System.Text.RegularExpressions.Regex.Replace(conn, "Database=[^;]*", "Database=" + Database);

            // Port 0 lets the OS pick a free port. The probe is stopped at once so the listener
            // can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // Background threads, so neither the journal writer nor the listener keeps the test
            // process alive.
            new Thread(FileHelper.QueueWriteFile) { IsBackground = true }.Start();
            new Thread(() => AsynchronousSocketListener.StartListening(Port)) { IsBackground = true }.Start();
            // Up to 100 tries, 100 ms apart (about 10 s), until the listener accepts a connection.
            for (int i = 0; i < 100; i++)
            {
                // Connects to the same address the clients use, not to loopback.
                try { using (new TcpClient(Host, Port)) { } return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new Exception("server did not start");
        }

        /// <summary>
        /// The first IPv4 address of this machine's host name. First throws if there is none.
        /// </summary>
        public static string Host => Dns.GetHostEntry(Dns.GetHostName()).AddressList.First(a => a.AddressFamily == AddressFamily.InterNetwork).ToString();

        /// <summary>Runs SQL against the test database (to arrange or inspect rows).</summary>
        public string Sql(string sql)
        {
            // -N -B print bare tab-separated values with no header, so a one-value query returns
            // just that value. Double quotes are escaped because the SQL sits inside a
            // double-quoted -e argument. Trim drops the trailing newline.
            return Run("mariadb", $"--protocol=tcp -h127.0.0.1 -P{dbPort} -uroot -N -B {Database} -e \"{sql.Replace("\"", "\\\"")}\"").Trim();
        }

        internal static string Run(string file, string args)
        {
            using Process p = Process.Start(new ProcessStartInfo(file, args) { RedirectStandardOutput = true, RedirectStandardError = true });
            string output = p.StandardOutput.ReadToEnd();
            string error = p.StandardError.ReadToEnd();
            p.WaitForExit();
            // A non-zero exit throws with stderr in the message.
            if (p.ExitCode != 0) throw new Exception(file + " " + args + ": " + error);
            return output;
        }

        private static string FindRoot()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Server.csproj"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public void Dispose()
        {
            // Errors are swallowed so Dispose never throws.
            try { Sql($"drop database `{Database}`"); } catch (Exception) { }
        }
    }

    /// <summary>
    /// All classes in the "server" collection share one fixture, and xUnit runs them one after
    /// another.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }

    /// <summary>
    /// A client as the PC and phone apps are: frames requests and reads the replies.
    /// </summary>
    public class TestClient : IDisposable
    {
        public const int PstId = 1;
        public const string LoginCode = "LC-0001";
        private readonly Socket socket;
        private readonly List<byte> buffer = new List<byte>();

        public TestClient(ServerFixture fixture)
        {
            // A reply that never comes fails after 30 s instead of hanging the run.
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = 30000 };
            socket.Connect(ServerFixture.Host, fixture.Port);
        }

        public static byte[] Frame(string iden, string body)
        {
            byte[] i = Encoding.UTF8.GetBytes(iden), b = Encoding.UTF8.GetBytes(body);
            // Layout: body length (4 bytes), iden length (4 bytes), iden, body, then "<EOF>",
            // which is not counted in the body length. Example: a 14-byte iden and a 10-byte body
            // give 8+14+10+5 = 37 bytes.
            return BitConverter.GetBytes(b.Length).Concat(BitConverter.GetBytes(i.Length)).Concat(i).Concat(b).Concat(Encoding.UTF8.GetBytes("<EOF>")).ToArray();
        }

        public void SendRaw(byte[] data) => socket.Send(data);

        /// <summary>Reads one reply frame: (iden, body without &lt;EOF&gt;).</summary>
        public (string iden, string body) Receive()
        {
            while (true)
            {
                if (buffer.Count >= 8)
                {
                    // Replies use the same 8-byte header. A reply body may end in <EOF> within its
                    // counted length; that suffix is stripped below.
                    int blen = BitConverter.ToInt32(buffer.ToArray(), 0), ilen = BitConverter.ToInt32(buffer.ToArray(), 4);
                    // Waits until the whole frame is buffered. Bytes of later frames stay in the
                    // buffer for the next call.
                    if (buffer.Count >= 8 + ilen + blen)
                    {
                        byte[] all = buffer.ToArray();
                        string iden = Encoding.UTF8.GetString(all, 8, ilen);
                        string body = Encoding.UTF8.GetString(all, 8 + ilen, blen);
                        buffer.RemoveRange(0, 8 + ilen + blen);
                        return (iden, body.EndsWith("<EOF>") ? body[..^5] : body);
                    }
                }
                byte[] chunk = new byte[65536];
                int n = socket.Receive(chunk);
                // Zero bytes means the server closed the connection.
                if (n == 0) throw new IOException("connection closed");
                buffer.AddRange(chunk.Take(n));
            }
        }

        /// <summary>Sends a request and returns every reply frame up to its own (or readError).</summary>
        public List<(string iden, string body)> SendAll(string type, string xml, string tag = "Tag12345")
        {
            string iden = type + tag;
            socket.Send(Frame(iden, xml));
            var replies = new List<(string, string)>();
            while (true)
            {
                var reply = Receive();
                replies.Add(reply);
                // Frames pushed ahead of the reply, such as REQUEST_SYNCDATA, are collected too.
                // readError also ends the wait because it does not echo the iden.
                if (reply.iden == iden || reply.iden == "readError") return replies;
            }
        }

        /// <summary>Sends a request and returns its reply as JSON.</summary>
        public JObject Send(string type, string xml) => JObject.Parse(SendAll(type, xml).Last().body);

        /// <summary>Request XML with the signed-in user's fields and the given ones.</summary>
        public static string Xml(string root, params (string name, object value)[] fields)
        {
            var defaults = new (string, object)[] { ("pstId", PstId), ("corpId", 1), ("loginCode", LoginCode), ("pdClient", "PC") };
            // A given field replaces the default of the same name. Example: ("pstId", 99) gives
            // corpId, loginCode, pdClient, then pstId 99.
            var all = defaults.Where(d => !fields.Any(f => f.name == d.Item1)).Concat(fields);
            return new XElement(root, all.Select(f => new XElement(f.Item1, f.Item2))).ToString();
        }

        /// <summary>Sends one request of the given root (PageRequest, EditRequest, ...) and returns its reply.</summary>
        public JObject Call(string type, string root, params (string name, object value)[] fields) => Send(type, Xml(root, fields));

        public void Dispose()
        {
            socket.Shutdown(SocketShutdown.Both);
            socket.Close();
        }
    }

    /// <summary>Base of the tests: one server for all, a client per test.</summary>
    [Collection("server")]
    public abstract class ServerTest : IDisposable
    {
        protected readonly ServerFixture Fx;
        protected readonly TestClient Client;

        protected ServerTest(ServerFixture fixture)
        {
            Fx = fixture;
            // Each test gets its own connection, which Dispose closes.
            Client = new TestClient(fixture);
        }

        /// <summary>Page of records: the rows of the reply's data.</summary>
        protected static JArray Rows(JObject reply) => string.IsNullOrEmpty((string)reply["data"]) ? new JArray() : JArray.Parse((string)reply["data"]);

        public void Dispose() => Client.Dispose();
    }
}
