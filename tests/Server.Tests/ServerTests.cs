using System.Text;
using prileVex;
using prileVex.Helper;
using Xunit;

namespace Server.Tests
{
    public class ServerTests : ServerTest
    {
        public ServerTests(ServerFixture fixture) : base(fixture) { }

        /// <summary>
        /// The cmsKey value is arbitrary; ActivationIsRefused expects this request to fail.
        /// </summary>
        private const string Active = "<ActiveRequest><pstId>1</pstId><corpId>1</corpId><cmsKey>ANY-KEY</cmsKey></ActiveRequest>";

        [Fact]
        public void KeepAliveUpdatesTheClientsLastAccessTime()
        {
            DateTime before = DateTime.Now;
            Client.SendRaw(TestClient.Frame("UPDATE_CUSTOMER_STATETag12345", TestClient.Xml("Request")));
            Thread.Sleep(300); // the keep-alive has no reply; one frame per read, as clients send
            // This round trip returns only after the server has handled the keep-alive sent before
            // it.
            Client.Send("ACTIVE", Active);
            lock (Global.ClientList)
            {
                Assert.Contains(Global.ClientList, c => c.lastAccessTime >= before && c.lastAccessTime > c.buildTime);
            }
        }

        [Fact]
        public void RestartSendRepeatsTheLastReply()
        {
            // Last, because pushed frames may come before the ACTIVE reply.
            var first = Client.SendAll("ACTIVE", Active).Last();
            Client.SendRaw(TestClient.Frame("RESTART_SENDTag12345", TestClient.Xml("Request")));
            // RESTART_SEND is answered with the previous reply frame again, with the same iden and
            // body.
            Assert.Equal(first, Client.Receive());
        }

        [Fact]
        public void ShortOrBrokenFramesAreAnsweredReadError()
        {
            // Too short to carry a valid length header.
            Client.SendRaw(Encoding.UTF8.GetBytes("short<EOF>"));
            Assert.Equal("readError", Client.Receive().iden);

            byte[] wrongLength = TestClient.Frame("ACTIVETag12345", Active);
            // Raises the low byte of the body length, so the declared length no longer matches the
            // bytes sent.
            wrongLength[0] += 3;
            Client.SendRaw(wrongLength);
            Assert.Equal("readError", Client.Receive().iden);
        }

        [Fact]
        public void UnknownUserOrStaleLoginCodeIsRefused()
        {
            var reply = Client.Call("SYS_SYSDEPT_PAGE", "PageRequest", ("loginCode", "LC-OLD"));
            Assert.Equal("error", (string)reply["statusCode"]);
            reply = Client.Call("SYS_SYSDEPT_PAGE", "PageRequest", ("pstId", 99));
            Assert.Equal("error", (string)reply["statusCode"]);
        }

        [Fact]
        public void RequestWithoutPermissionIsRefused()
        {
            // User 2 lacks permission for this type. The message checked means "insufficient
            // permission".
            var reply = Client.Call("SYS_SYSDEPT_ADD", "EditRequest", ("pstId", 2), ("loginCode", "LC-0002"), ("data", "{}"));
            Assert.Equal("error", (string)reply["statusCode"]);
            Assert.Contains("权限不足", (string)reply["message"]);
        }

        [Fact]
        public void ActivationIsRefused()
        {
            var reply = Client.Send("ACTIVE", Active);
            Assert.Equal("error", (string)reply["statusCode"]);
            // The message checked means "activation failed".
            Assert.Contains("激活失败", (string)reply["message"]);
        }

        [Fact]
        public void TableStructDescribesColumnsAndPrimaryKey()
        {
            var reply = Client.Call("TABLESTRUCT", "StructRequest", ("tableName", "syncClient"));
            Assert.Equal("ok", (string)reply["statusCode"]);
            string xml = (string)reply["data"];
            Assert.Contains("<COLUMN_NAME>ClientIP</COLUMN_NAME>", xml);
            // A lazy match across lines: a primary-key flag follows the ClientID column.
            Assert.Matches("<COLUMN_NAME>ClientID</COLUMN_NAME>(.|\\n)*?<PrimaryKey>true</PrimaryKey>", xml);
        }

        [Fact]
        public void TableStructReadsThisDatabasesCatalogueOnly()
        {
            // A same-named table in another schema, with a column this database lacks. Only this
            // database's columns may be listed.
            Fx.Sql("create database if not exists prilevex_other; create table if not exists prilevex_other.sysDepot (DepotName nvarchar(50) primary key, Extra int)");
            try
            {
                string xml = (string)Client.Call("TABLESTRUCT", "StructRequest", ("tableName", "sysDepot"))["data"];
                Assert.Equal(Fx.Sql("select count(0) from information_schema.columns where table_schema=database() and table_name='sysDepot'"),
                    System.Text.RegularExpressions.Regex.Matches(xml, "<COLUMN_NAME>").Count.ToString());
                Assert.Matches("<COLUMN_NAME>DepotID</COLUMN_NAME>(.|\\n)*?<PrimaryKey>true</PrimaryKey>", xml);
                Assert.DoesNotContain("Extra", xml);
            }
            finally
            {
                // Dropped in finally so no other test sees it; "if not exists" above covers a
                // leftover from an aborted run.
                Fx.Sql("drop database prilevex_other");
            }
        }

        [Fact]
        public void SynTableListGivesTablesChangedSinceTheClientTime()
        {
            // the schema lists the company's synced tables from the start
            Assert.Equal(13, Rows(Client.Call("GETSYNTABLELIST", "Request", ("data", "{\"clientTime\":\"\"}"))).Count);

            // a depot added after the client's last sync: only its table is listed, and SYN_TABLE gives it
            string clientTime = Fx.Sql("select now()"), name = "Syn-" + Guid.NewGuid().ToString("N")[..8];
            // now() has whole-second precision, so waiting over a second puts the depot's change
            // strictly after clientTime.
            Thread.Sleep(1100);
            var added = Client.Call("SYS_SYSDEPOT_ADD", "EditRequest", ("data", "{\"DepotName\":\"" + name + "\",\"DepotLinker\":\"\",\"DepotTel\":\"\",\"DepotAddress\":\"\"}"));
            Assert.Equal("ok", (string)added["statusCode"]);
            var changed = Rows(Client.Call("GETSYNTABLELIST", "Request", ("data", "{\"clientTime\":\"" + clientTime + "\"}")));
            Assert.Equal("sysDepot", (string)Assert.Single(changed)["TableName"]);
            var reply = Client.Call("SYN_TABLE", "SynTableRequest", ("tableName", "sysDepot"), ("clientTime", clientTime));
            Assert.Equal("DepotID", (string)reply["primaryKey"]);
            Assert.Equal(name, (string)Assert.Single(Rows(reply))["DepotName"]);
        }

        [Fact]
        public void SynTableGivesTheCompanysRowsOnly()
        {
            // No clientTime given: the whole table comes back, 13 rows, all of company 1.
            var reply = Client.Call("SYN_TABLE", "SynTableRequest", ("tableName", "synModule"));
            Assert.Equal("ok", (string)reply["statusCode"]);
            Assert.Equal("ModuleID", (string)reply["primaryKey"]);
            var rows = Rows(reply);
            Assert.Equal(13, rows.Count);
            Assert.All(rows, r => Assert.Equal(1, (int)r["CorpID"]));
        }

        [Fact]
        public void SyncRequestIsPushedWhenTheClientsSyncStateIsSet()
        {
            // The connection has already been served once before the state is set.
            Client.Send("ACTIVE", Active);
            try
            {
                UpdateSyncState.updateSyncState(1, true);
                var replies = Client.SendAll("ACTIVE", Active);
                // With the state set, REQUEST_SYNCDATA is pushed ahead of the ACTIVE reply.
                Assert.Equal("REQUEST_SYNCDATA", replies[0].iden);
            }
            finally
            {
                // Reset in finally so later tests get no pushed frames.
                UpdateSyncState.updateSyncState(1, false);
            }
            // With the state cleared, ACTIVE gets only its own reply.
            Assert.Single(Client.SendAll("ACTIVE", Active));
        }

        [Fact]
        public void ClientsSendingAtOnceEachGetTheirOwnReply()
        {
            // the first calls of a type at once, as after a start: the type's cache is emptied before each round
            var cache = (System.Collections.IDictionary)typeof(ReflectionHelper).GetField("_reflectObjectDic", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            for (int round = 0; round < 3; round++)
            {
                // Emptying the private cache makes every round go through the first-use path.
                cache.Clear();
                var clients = Enumerable.Range(0, 16).Select(_ => new TestClient(Fx)).ToList();
                var replies = new (string iden, string body)[clients.Count];
                // Releases all 16 threads at once.
                using var start = new Barrier(clients.Count);
                var threads = clients.Select((c, i) => new Thread(() =>
                {
                    start.SignalAndWait();
                    // A distinct tag per client, so the iden shows each reply reached its own
                    // sender.
                    replies[i] = c.SendAll("SYS_SYSDEPT_PAGE", TestClient.Xml("PageRequest", ("pageIndex", 1), ("pageSize", 5)), $"Tag{i:D5}").Last();
                    c.Dispose();
                })).ToList();
                threads.ForEach(t => t.Start());
                threads.ForEach(t => t.Join());
                foreach (var (i, (iden, body)) in replies.Select((r, i) => (i, r)))
                {
                    Assert.Equal($"SYS_SYSDEPT_PAGETag{i:D5}", iden);
                    Assert.Equal("ok", (string)Newtonsoft.Json.Linq.JObject.Parse(body)["statusCode"]);
                }
            }
            // The server still answers normally after the concurrent rounds.
            Assert.Equal("ok", (string)Client.Call("SYS_SYSDEPT_PAGE", "PageRequest", ("pageIndex", 1), ("pageSize", 5))["statusCode"]);
        }

        [Fact]
        public void ThreadsLoggingAtOnceNeverBreakTheJournal()
        {
            // each request's callback logs through FileHelper.WriteFile on its own thread, while the journal thread writes the queue out
            Exception error = null;
            var threads = Enumerable.Range(0, 32).Select(_ => new Thread(() =>
            {
                // 32 threads × 20000 calls = 640000 writes. Any exception is kept, and a later one
                // overwrites an earlier one.
                try { for (int i = 0; i < 20000; i++) FileHelper.WriteFile(""); }
                catch (Exception e) { error = e; }
            })).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());
            Assert.Null(error);
        }

        [Fact]
        public void UnknownRequestTypeGetsTheEmptyResponse()
        {
            var reply = Client.Call("NO_SUCH_TYPE", "Request");
            // An unknown type is answered with statusCode "timeout".
            Assert.Equal("timeout", (string)reply["statusCode"]);
        }
    }
}
