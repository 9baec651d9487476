using System.Text;
using prileVex;
using prileVex.Helper;
using Xunit;

namespace Server.Tests
{
    public class ServerTests : ServerTest
    {
        public ServerTests(ServerFixture fixture) : base(fixture) { }

        private const string Active = "<ActiveRequest><pstId>1</pstId><corpId>1</corpId><cmsKey>ANY-KEY</cmsKey></ActiveRequest>";

        [Fact]
        public void KeepAliveUpdatesTheClientsLastAccessTime()
        {
            DateTime before = DateTime.Now;
            Client.SendRaw(TestClient.Frame("UPDATE_CUSTOMER_STATETag12345", TestClient.Xml("Request")));
            Thread.Sleep(300); // the keep-alive has no reply; one frame per read, as clients send
            Client.Send("ACTIVE", Active);
            lock (Global.ClientList)
            {
                Assert.Contains(Global.ClientList, c => c.lastAccessTime >= before && c.lastAccessTime > c.buildTime);
            }
        }

        [Fact]
        public void RestartSendRepeatsTheLastReply()
        {
            var first = Client.SendAll("ACTIVE", Active).Last();
            Client.SendRaw(TestClient.Frame("RESTART_SENDTag12345", TestClient.Xml("Request")));
            Assert.Equal(first, Client.Receive());
        }

        [Fact]
        public void ShortOrBrokenFramesAreAnsweredReadError()
        {
            Client.SendRaw(Encoding.UTF8.GetBytes("short<EOF>"));
            Assert.Equal("readError", Client.Receive().iden);

            byte[] wrongLength = TestClient.Frame("ACTIVETag12345", Active);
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
            var reply = Client.Call("SYS_SYSDEPT_ADD", "EditRequest", ("pstId", 2), ("loginCode", "LC-0002"), ("data", "{}"));
            Assert.Equal("error", (string)reply["statusCode"]);
            Assert.Contains("权限不足", (string)reply["message"]);
        }

        [Fact]
        public void ActivationIsRefused()
        {
            var reply = Client.Send("ACTIVE", Active);
            Assert.Equal("error", (string)reply["statusCode"]);
            Assert.Contains("激活失败", (string)reply["message"]);
        }

        [Fact]
        public void TableStructDescribesColumnsAndPrimaryKey()
        {
            var reply = Client.Call("TABLESTRUCT", "StructRequest", ("tableName", "syncClient"));
            Assert.Equal("ok", (string)reply["statusCode"]);
            string xml = (string)reply["data"];
            Assert.Contains("<COLUMN_NAME>ClientIP</COLUMN_NAME>", xml);
            Assert.Matches("<COLUMN_NAME>ClientID</COLUMN_NAME>(.|\\n)*?<PrimaryKey>true</PrimaryKey>", xml);
        }

        [Fact]
        public void SynTableListGivesTablesChangedSinceTheClientTime()
        {
            Fx.Sql("delete from synModule; insert into synModule (TableName,ServerTime,CorpID) values ('sysDept','2020-01-01',1),('sysArea','2030-01-01',1),('sysBook','2030-01-01',2)");
            var all = Rows(Client.Call("GETSYNTABLELIST", "Request", ("data", "{\"clientTime\":\"\"}")));
            Assert.Equal(2, all.Count);
            var changed = Rows(Client.Call("GETSYNTABLELIST", "Request", ("data", "{\"clientTime\":\"2025-01-01\"}")));
            Assert.Equal("sysArea", (string)Assert.Single(changed)["TableName"]);
        }

        [Fact]
        public void SynTableGivesTheCompanysRowsAndPrimaryKey()
        {
            Fx.Sql("delete from synModule; insert into synModule (TableName,ServerTime,CorpID) values ('sysDept','2020-01-01',1),('sysBook','2020-01-01',2)");
            var reply = Client.Call("SYN_TABLE", "SynTableRequest", ("tableName", "synModule"));
            Assert.Equal("ok", (string)reply["statusCode"]);
            Assert.Equal("ModuleID", (string)reply["primaryKey"]);
            Assert.Equal("sysDept", (string)Assert.Single(Rows(reply))["TableName"]);
        }

        [Fact]
        public void SyncRequestIsPushedWhenTheClientsSyncStateIsSet()
        {
            Client.Send("ACTIVE", Active);
            try
            {
                UpdateSyncState.updateSyncState(1, true);
                var replies = Client.SendAll("ACTIVE", Active);
                Assert.Equal("REQUEST_SYNCDATA", replies[0].iden);
            }
            finally
            {
                UpdateSyncState.updateSyncState(1, false);
            }
            Assert.Single(Client.SendAll("ACTIVE", Active));
        }

        [Fact]
        public void UnknownRequestTypeGetsTheEmptyResponse()
        {
            var reply = Client.Call("NO_SUCH_TYPE", "Request");
            Assert.Equal("timeout", (string)reply["statusCode"]);
        }
    }
}
