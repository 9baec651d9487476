using Newtonsoft.Json.Linq;
using Xunit;

namespace Server.Tests
{
    /// <summary>Fa: money records (Hr and unit receipts/payments, transfers) and VAT invoices.</summary>
    public class FaTests : ServerTest
    {
        public FaTests(ServerFixture fixture) : base(fixture) { }

        // money types of Money.FA_MONEY_TYPE
        private const int UnitSk = 1, UnitFk = 2, HrSk = 3, HrFk = 4, Zz = 9;
        private static readonly string[] Checks = { "FaMoneyHrSkChk", "FaMoneyHrFkChk", "FaMoneyUnitSkChk", "FaMoneyUnitFkChk", "FaMoneyZzChk", "FaVatRpChk", "FaVatCpChk" };

        private readonly string tag = "fa" + Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>A company with its number counters and the given switches (check states 3, negative balance allowed).</summary>
        private int Corp(int corp = 1, int check = 3, int negative = 1)
        {
            Fx.Sql($"insert into Corp (CorpID) select {corp} where not exists (select 1 from Corp where CorpID={corp});"
                + $"delete from sysParameter where CorpID={corp} and (ParameterName like 'Fa%Chk' or ParameterName='IsNegativeMoney');"
                + string.Concat(Checks.Select(c => $"insert into sysParameter (ParameterName,ParameterValue,CorpID) values ('{c}',{check},{corp});"))
                + $"insert into sysParameter (ParameterName,ParameterValue,CorpID) values ('IsNegativeMoney',{negative},{corp});");
            return corp;
        }

        private int Insert(string sql) => int.Parse(Fx.Sql(sql + "; select last_insert_id()"));
        private int Account(decimal start = 0, int corp = 1) => Insert($"insert into sysAccount (AccountName,AccountStart,CorpID) values ('{tag}',{start},{corp})");
        private int Book(int corp = 1) => Insert($"insert into sysBook (CorpID) values ({corp})");
        private int Unit(string table) => Insert($"insert into {table} (CorpID) values (1)");
        private void Order(string table, string num, int unit) => Fx.Sql($"insert into {table} (OrderNum,UnitID,CorpID) values ('{num}',{unit},1)");

        /// <summary>Numbers of one row, e.g. Values("sysAccount", "AccountID=5", "AccountIn,AccountOut").</summary>
        private decimal[] Values(string table, string where, string columns) =>
            Fx.Sql($"select {columns} from {table} where {where}").Split('\t').Select(decimal.Parse).ToArray();

        private JObject Edit(string type, object data, int corp = 1) =>
            Client.Call(type, "EditRequest", ("corpId", corp), ("data", JObject.FromObject(data).ToString()));

        private JArray Page(string type, string where, int corp = 1) =>
            Rows(Client.Call(type, "PageRequest", ("corpId", corp), ("pageIndex", 1), ("pageSize", 10), ("strWhere", where), ("strOrder", "")));

        private JObject View(string type, string where, int corp = 1) =>
            (JObject)Assert.Single(Rows(Client.Call(type, "ViewRequest", ("corpId", corp), ("strWhere", where))));

        private JObject MyMoney(int corp = 1) => View("FA_MONEY_VIEW", $"{{\"MoneyAbout=\":\"'{tag}'\"}}", corp);

        private object HrMoney(int type, int book, int account, decimal amount, string linkNum = "") => new
        {
            BookID = book, HrID = 7, PayTagID = 1, AccountID = account, MoneyType = type, MoneyDate = "2026-12-01", LinkNum = linkNum,
            MoneyAbout = tag, MoneyIn = type == HrSk ? amount : 0, MoneyOut = type == HrFk ? amount : 0, UserAdd = "tester"
        };

        private object UnitMoney(int type, int unit, int account, decimal amount, string linkNum = "") => new
        {
            PayTagID = 1, AccountID = account, MoneyDate = "2026-12-02", MoneyAbout = tag, LinkNum = linkNum, UserAdd = "tester",
            MoneyIn = type == UnitSk ? amount : 0, MoneyOut = type == UnitFk ? amount : 0, MoneyType = type, UnitID = unit
        };

        private static void Ok(JObject reply) => Assert.True((string)reply["statusCode"] == "ok", (string)reply["message"]);

        // ---- the jobs ----

        [Fact]
        public void MoneyAddThenPageAndView()
        {
            Corp();
            int book = Book(), account = Account();
            Ok(Edit("FA_MONEY_ADD", HrMoney(HrSk, book, account, 120.5m)));

            var row = (JObject)Assert.Single(Page("FA_MONEY_PAGE", $"{{\"MoneyAbout=\":\"'{tag}'\"}}"));
            Assert.StartsWith("SK" + DateTime.Now.Year, (string)row["MoneyNum"]);
            Assert.Equal(120.5m, (decimal)row["MoneyIn"]);
            Assert.Equal(HrSk, (int)row["MoneyType"]);
            Assert.Equal(3, (int)row["MoneyChk"]);
            var view = MyMoney();
            Assert.Equal((int)row["MoneyID"], (int)view["MoneyID"]);
            Assert.Equal(new DateTime(2026, 12, 1), (DateTime)view["MoneyDate"]);
        }

        [Fact]
        public void MoneyEditChangesTheRecord()
        {
            Corp();
            int book = Book(), account = Account();
            Ok(Edit("FA_MONEY_ADD", HrMoney(HrFk, book, account, 50)));
            int id = (int)MyMoney()["MoneyID"];

            var changed = JObject.FromObject(HrMoney(HrFk, book, account, 80));
            changed["MoneyID"] = id;
            changed["MoneyDate"] = "2026-11-30";
            Ok(Edit("FA_MONEY_EDIT", changed));
            var view = MyMoney();
            Assert.Equal(80m, (decimal)view["MoneyOut"]);
            Assert.Equal(new DateTime(2026, 11, 30), (DateTime)view["MoneyDate"]);
        }

        [Fact]
        public void MoneyDeleteRemovesTheRecord()
        {
            Corp();
            int book = Book(), account = Account();
            Ok(Edit("FA_MONEY_ADD", HrMoney(HrSk, book, account, 10)));
            Ok(Edit("FA_MONEY_DELETE", new { MoneyID = (int)MyMoney()["MoneyID"] }));
            Assert.Empty(Page("FA_MONEY_PAGE", $"{{\"MoneyAbout=\":\"'{tag}'\"}}"));
        }

        [Fact]
        public void MoneyEditStateSetsTheCheckState()
        {
            Corp();
            Ok(Edit("FA_MONEY_ADD", HrMoney(HrSk, Book(), Account(), 10)));
            Ok(Edit("FA_MONEY_EDITSTATE", new { MoneyNum = (string)MyMoney()["MoneyNum"], MoneyChk = 2 }));
            Assert.Equal(2, (int)MyMoney()["MoneyChk"]);

            var reply = Edit("FA_MONEY_EDITSTATE", new { MoneyNum = "NO-SUCH-" + tag, MoneyChk = 2 });
            Assert.Equal("error", (string)reply["statusCode"]);
        }

        [Fact]
        public void MoneyAddZzWritesTheOutAndInRecords()
        {
            Corp();
            int from = Account(), to = Account();
            Ok(Edit("FA_MONEY_ADDZZ", new { AccountOutID = from, AccountInID = to, MoneyDate = "2026-12-03", MoneyAbout = tag, MoneyIn = 30, MoneyType = Zz, UserAdd = "tester" }));

            var rows = Page("FA_MONEY_PAGE", $"{{\"MoneyAbout=\":\"'{tag}'\"}}");
            Assert.Equal(2, rows.Count);
            Assert.Single(rows.Select(r => (string)r["MoneyNum"]).Distinct(), n => n.StartsWith("ZZ" + DateTime.Now.Year));
            Assert.Contains(rows, r => (int)r["AccountID"] == from && (decimal)r["MoneyOut"] == 30 && (decimal)r["MoneyIn"] == 0);
            Assert.Contains(rows, r => (int)r["AccountID"] == to && (decimal)r["MoneyIn"] == 30 && (decimal)r["MoneyOut"] == 0);
        }

        [Fact]
        public void MoneyEditZzChangesBothRecords()
        {
            Corp();
            int from = Account(), to = Account();
            Ok(Edit("FA_MONEY_ADDZZ", new { AccountOutID = from, AccountInID = to, MoneyDate = "2026-12-03", MoneyAbout = tag, MoneyIn = 30, MoneyType = Zz, UserAdd = "tester" }));
            var rows = Page("FA_MONEY_PAGE", $"{{\"MoneyAbout=\":\"'{tag}'\"}}");
            var inRow = rows.First(r => (decimal)r["MoneyIn"] > 0);

            Ok(Edit("FA_MONEY_EDITZZ", new { MoneyID = (int)inRow["MoneyID"], MoneyNum = (string)inRow["MoneyNum"], AccountOutID = from, AccountInID = to, MoneyDate = "2026-12-04", MoneyAbout = tag, MoneyIn = 45, MoneyOut = 0 }));
            rows = Page("FA_MONEY_PAGE", $"{{\"MoneyAbout=\":\"'{tag}'\"}}");
            Assert.Contains(rows, r => (int)r["AccountID"] == from && (decimal)r["MoneyOut"] == 45);
            Assert.Contains(rows, r => (int)r["AccountID"] == to && (decimal)r["MoneyIn"] == 45);
            Assert.All(rows, r => Assert.Equal(new DateTime(2026, 12, 4), (DateTime)r["MoneyDate"]));
        }

        [Fact]
        public void MoneyAddUnitAndEditUnit()
        {
            Corp();
            int unit = Unit("SaUnit"), account = Account();
            Ok(Edit("FA_MONEY_ADDUNIT", UnitMoney(UnitSk, unit, account, 200)));
            var view = MyMoney();
            Assert.Equal(unit, (int)view["UnitID"]);
            Assert.Equal(200m, (decimal)view["MoneyIn"]);
            Assert.StartsWith("SK", (string)view["MoneyNum"]);

            var changed = JObject.FromObject(UnitMoney(UnitSk, unit, account, 150));
            changed["MoneyID"] = (int)view["MoneyID"];
            Ok(Edit("FA_MONEY_EDITUNIT", changed));
            Assert.Equal(150m, (decimal)MyMoney()["MoneyIn"]);
        }

        [Fact]
        public void MoneyNumberMapCountsTheCompanysRecords()
        {
            int corp = Corp(4701);
            Fx.Sql($"delete from FaMoney where CorpID={corp}; delete from FaVat where CorpID={corp}");
            Ok(Edit("FA_MONEY_ADD", HrMoney(HrSk, Book(corp), Account(0, corp), 10), corp));
            Ok(Edit("FA_MONEY_ADD", HrMoney(HrSk, Book(corp), Account(0, corp), 20), corp));
            var reply = Client.Call("FA_MONEY_NUMBERMAP", "ViewRequest", ("corpId", corp), ("strWhere", ""));
            Ok(reply);
            var map = JObject.Parse((string)reply["data"]);
            Assert.Equal(2, (int)map["FaMoneyCount"]);
            Assert.Equal(0, (int)map["FaVatCount"]);
        }
    }
}
