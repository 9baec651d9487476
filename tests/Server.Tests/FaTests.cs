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
            // the phone kind answers the same
            var phone = Client.Call("FA_MONEY_PAGE", "PageRequest", ("pdClient", "Phone"), ("pageIndex", 1), ("pageSize", 10), ("strWhere", $"{{\"MoneyAbout=\":\"'{tag}'\"}}"), ("strOrder", ""));
            Assert.Equal((int)row["MoneyID"], (int)Assert.Single(Rows(phone))["MoneyID"]);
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
        private object Vat(string linkNum, decimal vatIn, decimal vatOut = 0) => new
        {
            VatDate = "2026-12-05", VatTagID = 2, LinkNum = linkNum, UnitID = 3, VatNum = "V" + tag, VatIn = vatIn, VatOut = vatOut, UserAdd = "tester", VatAbout = tag
        };

        private JObject MyVat() => View("FA_VAT_VIEW", $"{{\"VatAbout=\":\"'{tag}'\"}}");

        [Fact]
        public void VatAddThenPageAndView()
        {
            Corp();
            Ok(Edit("FA_VAT_ADD", Vat("CG" + tag, 17)));
            var row = (JObject)Assert.Single(Page("FA_VAT_PAGE", $"{{\"VatAbout=\":\"'{tag}'\"}}"));
            Assert.Equal("V" + tag, (string)row["VatNum"]);
            Assert.Equal(17m, (decimal)row["VatIn"]);
            Assert.Equal(3, (int)row["VatChk"]);
            Assert.Equal((int)row["VatID"], (int)MyVat()["VatID"]);
            Assert.Equal(new DateTime(2026, 12, 5), (DateTime)MyVat()["VatDate"]);
            var phone = Client.Call("FA_VAT_VIEW", "ViewRequest", ("pdClient", "Phone"), ("strWhere", $"{{\"VatAbout=\":\"'{tag}'\"}}"));
            Assert.Equal((int)row["VatID"], (int)Assert.Single(Rows(phone))["VatID"]);
        }

        [Fact]
        public void VatEditAndDelete()
        {
            Corp();
            Ok(Edit("FA_VAT_ADD", Vat("CG" + tag, 17)));
            var changed = JObject.FromObject(Vat("CG" + tag, 21));
            changed["VatID"] = (int)MyVat()["VatID"];
            changed["VatNum"] = "W" + tag;
            Ok(Edit("FA_VAT_EDIT", changed));
            var view = MyVat();
            Assert.Equal(21m, (decimal)view["VatIn"]);
            Assert.Equal("W" + tag, (string)view["VatNum"]);

            Ok(Edit("FA_VAT_DELETE", new { VatID = (int)view["VatID"] }));
            Assert.Empty(Page("FA_VAT_PAGE", $"{{\"VatAbout=\":\"'{tag}'\"}}"));
        }

        [Fact]
        public void VatAddCpAndEditCp()
        {
            Corp();
            Ok(Edit("FA_VAT_ADDCP", Vat("XS" + tag, 0, 13)));
            var view = MyVat();
            Assert.Equal(13m, (decimal)view["VatOut"]);
            Assert.Equal(0m, (decimal)view["VatIn"]);

            var changed = JObject.FromObject(Vat("XS" + tag, 0, 9));
            changed["VatID"] = (int)view["VatID"];
            Ok(Edit("FA_VAT_EDITCP", changed));
            Assert.Equal(9m, (decimal)MyVat()["VatOut"]);
        }

        [Fact]
        public void VatEditStateSetsTheCheckState()
        {
            Corp();
            Ok(Edit("FA_VAT_ADD", Vat("CG" + tag, 5)));
            Ok(Edit("FA_VAT_EDITSTATE", new { VatNum = "V" + tag, VatChk = 2 }));
            Assert.Equal(2, (int)MyVat()["VatChk"]);
            Assert.Equal("error", (string)Edit("FA_VAT_EDITSTATE", new { VatNum = "NO-SUCH-" + tag, VatChk = 2 })["statusCode"]);
        }

        // ---- the rules ----

        [Fact]
        public void HrMoneyMovesBookAccountAndOrderFeesAndDeleteReversesThem()
        {
            Corp();
            int book = Book(), account = Account(), saUnit = Unit("SaUnit"), puUnit = Unit("PuUnit");
            Order("SaOrder", "XS" + tag, saUnit);
            Order("SaOrder", "XT" + tag, saUnit);
            Order("PuOrder", "CG" + tag, puUnit);

            // a staff receipt linked to a sales order: book and account in, order FeeIn, customer TotalFeeIn
            Ok(Edit("FA_MONEY_ADD", HrMoney(HrSk, book, account, 100, "XS" + tag)));
            // a staff payment linked to a sales return: book and account out, order FeeOut, customer TotalFeeOut
            Ok(Edit("FA_MONEY_ADD", HrMoney(HrFk, book, account, 40, "XT" + tag)));
            // a staff payment linked to a purchase order: the purchase order and supplier
            Ok(Edit("FA_MONEY_ADD", HrMoney(HrFk, book, account, 25, "CG" + tag)));
            Assert.Equal(new[] { 100m, 65m }, Values("sysBook", $"BookID={book}", "BookIn,BookOut"));
            Assert.Equal(new[] { 100m, 65m }, Values("sysAccount", $"AccountID={account}", "AccountIn,AccountOut"));
            Assert.Equal(new[] { 100m, 0m }, Values("SaOrder", $"OrderNum='XS{tag}'", "FeeIn,FeeOut"));
            Assert.Equal(new[] { 0m, 40m }, Values("SaOrder", $"OrderNum='XT{tag}'", "FeeIn,FeeOut"));
            Assert.Equal(new[] { 100m, 40m }, Values("SaUnit", $"UnitID={saUnit}", "TotalFeeIn,TotalFeeOut"));
            Assert.Equal(new[] { 0m, 25m }, Values("PuOrder", $"OrderNum='CG{tag}'", "FeeIn,FeeOut"));
            Assert.Equal(new[] { 0m, 25m }, Values("PuUnit", $"UnitID={puUnit}", "TotalFeeIn,TotalFeeOut"));

            // an edit moves by the difference
            var rows = Page("FA_MONEY_PAGE", $"{{\"MoneyAbout=\":\"'{tag}'\"}}");
            var sk = JObject.FromObject(HrMoney(HrSk, book, account, 130, "XS" + tag));
            sk["MoneyID"] = rows.First(r => (string)r["LinkNum"] == "XS" + tag)["MoneyID"];
            Ok(Edit("FA_MONEY_EDIT", sk));
            var fk = JObject.FromObject(HrMoney(HrFk, book, account, 30, "XT" + tag));
            fk["MoneyID"] = rows.First(r => (string)r["LinkNum"] == "XT" + tag)["MoneyID"];
            Ok(Edit("FA_MONEY_EDIT", fk));
            Assert.Equal(new[] { 130m, 55m }, Values("sysBook", $"BookID={book}", "BookIn,BookOut"));
            Assert.Equal(new[] { 130m, 55m }, Values("sysAccount", $"AccountID={account}", "AccountIn,AccountOut"));
            Assert.Equal(new[] { 130m, 30m }, Values("SaUnit", $"UnitID={saUnit}", "TotalFeeIn,TotalFeeOut"));

            // deleting every record brings all back to nothing
            foreach (var row in rows)
                Ok(Edit("FA_MONEY_DELETE", new { MoneyID = (int)row["MoneyID"] }));
            Assert.Equal(new[] { 0m, 0m }, Values("sysBook", $"BookID={book}", "BookIn,BookOut"));
            Assert.Equal(new[] { 0m, 0m }, Values("sysAccount", $"AccountID={account}", "AccountIn,AccountOut"));
            Assert.Equal(new[] { 0m, 0m, 0m, 0m }, Values("SaUnit", $"UnitID={saUnit}", "TotalFeeIn,TotalFeeOut,TotalOrderIn,TotalOrderOut"));
            Assert.Equal(new[] { 0m, 0m }, Values("PuOrder", $"OrderNum='CG{tag}'", "FeeIn,FeeOut"));
            Assert.Equal(new[] { 0m, 0m }, Values("PuUnit", $"UnitID={puUnit}", "TotalFeeIn,TotalFeeOut"));
        }

        [Fact]
        public void UnitMoneyMovesAccountAndOrderPaymentsAndDeleteReversesThem()
        {
            Corp();
            int book = Book(), account = Account(), saUnit = Unit("SaUnit"), puUnit = Unit("PuUnit");
            Order("SaOrder", "XS" + tag, saUnit);
            Order("PuOrder", "CG" + tag, puUnit);

            // a customer receipt on a sales order, a supplier payment on a purchase order
            Ok(Edit("FA_MONEY_ADDUNIT", UnitMoney(UnitSk, saUnit, account, 300, "XS" + tag)));
            Ok(Edit("FA_MONEY_ADDUNIT", UnitMoney(UnitFk, puUnit, account, 120, "CG" + tag)));
            Assert.Equal(new[] { 300m, 120m }, Values("sysAccount", $"AccountID={account}", "AccountIn,AccountOut"));
            Assert.Equal(new[] { 300m, 0m, 0m }, Values("SaOrder", $"OrderNum='XS{tag}'", "PayIn,PayOut,FeeIn"));
            Assert.Equal(new[] { 300m, 0m }, Values("SaUnit", $"UnitID={saUnit}", "TotalOrderIn,TotalOrderOut"));
            Assert.Equal(new[] { 0m, 120m }, Values("PuOrder", $"OrderNum='CG{tag}'", "PayIn,PayOut"));
            Assert.Equal(new[] { 0m, 120m }, Values("PuUnit", $"UnitID={puUnit}", "TotalOrderIn,TotalOrderOut"));
            var rows = Page("FA_MONEY_PAGE", $"{{\"MoneyAbout=\":\"'{tag}'\"}}");
            Assert.All(rows, r => Assert.Equal(0, (int)r["BookID"]));

            var fk = JObject.FromObject(UnitMoney(UnitFk, puUnit, account, 100, "CG" + tag));
            fk["MoneyID"] = rows.First(r => (int)r["MoneyType"] == UnitFk)["MoneyID"];
            Ok(Edit("FA_MONEY_EDITUNIT", fk));
            Assert.Equal(new[] { 300m, 100m }, Values("sysAccount", $"AccountID={account}", "AccountIn,AccountOut"));
            Assert.Equal(new[] { 0m, 100m }, Values("PuUnit", $"UnitID={puUnit}", "TotalOrderIn,TotalOrderOut"));

            foreach (var row in rows)
                Ok(Edit("FA_MONEY_DELETE", new { MoneyID = (int)row["MoneyID"] }));
            Assert.Equal(new[] { 0m, 0m }, Values("sysAccount", $"AccountID={account}", "AccountIn,AccountOut"));
            Assert.Equal(new[] { 0m, 0m }, Values("SaOrder", $"OrderNum='XS{tag}'", "PayIn,PayOut"));
            Assert.Equal(new[] { 0m, 0m }, Values("SaUnit", $"UnitID={saUnit}", "TotalOrderIn,TotalOrderOut"));
            Assert.Equal(new[] { 0m, 0m }, Values("PuUnit", $"UnitID={puUnit}", "TotalOrderIn,TotalOrderOut"));
        }

        [Fact]
        public void UnitMoneyOfOneKindNeverBlocksDeletingAUnitOfTheOtherKind()
        {
            Corp();
            int account = Account();
            // a unit added as a client adds it: "PU" or "SA", answering its id
            int Add(string kind) => int.Parse((string)Edit(kind + "_UNIT_ADD", new { UnitName = tag + Guid.NewGuid().ToString("N").Substring(0, 8), UnitBoss = "Boss", AreaID = 3,
                UnitAddress = "Addr", UnitSite = "site", UnitTaxNum = "TX", UnitBank = "Bank", UnitBankNum = "BN", UnitAbout = "", HrID = 4, PuUnitTagID = 5, SaUnitTagID = 5, UserAdd = "tester" })["message"]);
            foreach (var (paid, other, type) in new[] { ("PU", "SA", UnitFk), ("SA", "PU", UnitSk) })
            {
                // units of the kind that is behind are added up to the other's id, where the ids can meet
                int unit = Add(paid), free = Add(other);
                while (unit < free && free - unit < 1000) unit = Add(paid);
                while (free < unit && unit - free < 1000) free = Add(other);
                Ok(Edit("FA_MONEY_ADDUNIT", UnitMoney(type, unit, account, 10)));
                Ok(Edit(other + "_UNIT_DELETE", new { UnitID = free }));
            }
        }

        [Fact]
        public void TransferMovesBothAccountsAndDeleteReversesBoth()
        {
            Corp();
            int from = Account(500), to = Account();
            Ok(Edit("FA_MONEY_ADDZZ", new { AccountOutID = from, AccountInID = to, MoneyDate = "2026-12-03", MoneyAbout = tag, MoneyIn = 70, MoneyType = Zz, UserAdd = "tester" }));
            Assert.Equal(new[] { 0m, 70m }, Values("sysAccount", $"AccountID={from}", "AccountIn,AccountOut"));
            Assert.Equal(new[] { 70m, 0m }, Values("sysAccount", $"AccountID={to}", "AccountIn,AccountOut"));

            // editing from the out record moves both accounts by the difference
            var outRow = Page("FA_MONEY_PAGE", $"{{\"MoneyAbout=\":\"'{tag}'\"}}").First(r => (decimal)r["MoneyOut"] > 0);
            Ok(Edit("FA_MONEY_EDITZZ", new { MoneyID = (int)outRow["MoneyID"], MoneyNum = (string)outRow["MoneyNum"], AccountOutID = from, AccountInID = to, MoneyDate = "2026-12-03", MoneyAbout = tag, MoneyIn = 0, MoneyOut = 60 }));
            Assert.Equal(new[] { 0m, 60m }, Values("sysAccount", $"AccountID={from}", "AccountIn,AccountOut"));
            Assert.Equal(new[] { 60m, 0m }, Values("sysAccount", $"AccountID={to}", "AccountIn,AccountOut"));

            // deleting one side deletes the transfer and gives both accounts back
            Ok(Edit("FA_MONEY_DELETE", new { MoneyID = (int)outRow["MoneyID"] }));
            Assert.Empty(Page("FA_MONEY_PAGE", $"{{\"MoneyAbout=\":\"'{tag}'\"}}"));
            Assert.Equal(new[] { 0m, 0m }, Values("sysAccount", $"AccountID={from}", "AccountIn,AccountOut"));
            Assert.Equal(new[] { 0m, 0m }, Values("sysAccount", $"AccountID={to}", "AccountIn,AccountOut"));
        }

        [Fact]
        public void NegativeBalanceIsRefusedOnlyWhenTheCompanySaysSo()
        {
            int corp = Corp(4702, negative: 2);
            int book = Book(corp), from = Account(50, corp), to = Account(0, corp);
            string refused = "余额不足";
            Assert.Contains(refused, (string)Edit("FA_MONEY_ADD", HrMoney(HrFk, book, from, 60), corp)["message"]);
            Assert.Contains(refused, (string)Edit("FA_MONEY_ADDUNIT", UnitMoney(UnitFk, 0, from, 60), corp)["message"]);
            Assert.Contains(refused, (string)Edit("FA_MONEY_ADDZZ", new { AccountOutID = from, AccountInID = to, MoneyDate = "2026-12-03", MoneyAbout = tag, MoneyIn = 60, MoneyType = Zz, UserAdd = "t" }, corp)["message"]);
            Assert.Equal(new[] { 0m, 0m }, Values("sysAccount", $"AccountID={from}", "AccountIn,AccountOut"));
            Assert.Equal("0", Fx.Sql($"select count(0) from FaMoney where MoneyAbout='{tag}'"));

            // within the balance it passes; a receipt is never checked
            Ok(Edit("FA_MONEY_ADD", HrMoney(HrFk, book, from, 50), corp));
            Ok(Edit("FA_MONEY_ADD", HrMoney(HrSk, book, to, 500), corp));
            // a transfer's edit is checked by what it adds, not by its whole amount
            int third = Account(0, corp);
            Ok(Edit("FA_MONEY_ADDZZ", new { AccountOutID = to, AccountInID = third, MoneyDate = "2026-12-03", MoneyAbout = tag, MoneyIn = 400, MoneyType = Zz, UserAdd = "t" }, corp));
            string[] zz = Fx.Sql($"select MoneyID,MoneyNum from FaMoney where AccountID={to} and MoneyOut>0").Split('\t');
            Ok(Edit("FA_MONEY_EDITZZ", new { MoneyID = int.Parse(zz[0]), MoneyNum = zz[1], AccountOutID = to, AccountInID = third, MoneyDate = "2026-12-04", MoneyAbout = tag, MoneyIn = 0, MoneyOut = 400 }, corp));

            // allowed: the same payment goes through and the balance goes below zero
            Corp(corp, negative: 1);
            Ok(Edit("FA_MONEY_ADD", HrMoney(HrFk, book, from, 60), corp));
            Assert.Equal(-60m, Values("sysAccount", $"AccountID={from}", "AccountStart+AccountIn-AccountOut")[0]);
        }

        [Fact]
        public void CheckStatesComeFromTheCompanysParameters()
        {
            // the company's own value goes into the record's check state
            int corp = Corp(4703, check: 2);
            Ok(Edit("FA_MONEY_ADD", HrMoney(HrSk, Book(corp), Account(0, corp), 5), corp));
            Assert.Equal(2, (int)MyMoney(corp)["MoneyChk"]);

            // a company without its own parameter takes the global one and keeps a copy
            int fresh = 4704 + new Random().Next(1000, 90000);
            Fx.Sql($"insert into Corp (CorpID) values ({fresh})");
            Ok(Edit("FA_VAT_ADDCP", Vat("XS" + tag, 0, 3), fresh));
            Assert.Equal(Fx.Sql("select ParameterValue from sysParameterGlobal where ParameterName='FaVatCpChk'"), Fx.Sql($"select VatChk from FaVat where CorpID={fresh}"));
            Assert.Equal("1", Fx.Sql($"select count(0) from sysParameter where CorpID={fresh} and ParameterName='FaVatCpChk'"));

            // a check state of 0 refuses every add and writes nothing
            Corp(corp, check: 0);
            foreach (var (type, data) in new (string, object)[] {
                ("FA_MONEY_ADD", HrMoney(HrSk, 0, 0, 1)), ("FA_MONEY_ADD", HrMoney(HrFk, 0, 0, 1)),
                ("FA_MONEY_ADDUNIT", UnitMoney(UnitSk, 0, 0, 1)), ("FA_MONEY_ADDUNIT", UnitMoney(UnitFk, 0, 0, 1)),
                ("FA_MONEY_ADDZZ", new { AccountOutID = 0, AccountInID = 0, MoneyDate = "2026-12-03", MoneyAbout = tag, MoneyIn = 1, MoneyType = Zz, UserAdd = "t" }),
                ("FA_VAT_ADD", Vat("CG" + tag, 1)), ("FA_VAT_ADDCP", Vat("XS" + tag, 0, 1)) })
            {
                var reply = Edit(type, data, corp);
                Assert.Equal("error", (string)reply["statusCode"]);
                Assert.Contains("没有找到对应状态数据", (string)reply["message"]);
            }
            Assert.Equal("1", Fx.Sql($"select count(0) from FaMoney where CorpID={corp} and MoneyAbout='{tag}'"));
            Assert.Equal("0", Fx.Sql($"select count(0) from FaVat where CorpID={corp} and VatAbout='{tag}'"));
        }

        [Fact]
        public void VatMovesTheOrdersTaxAndDeleteReversesIt()
        {
            Corp();
            Order("PuOrder", "CG" + tag, 0);
            Order("SaOrder", "XS" + tag, 0);
            // received invoices raise VatIn, issued ones VatOut, on the sales or purchase order by its number
            Ok(Edit("FA_VAT_ADD", Vat("CG" + tag, 17)));
            Ok(Edit("FA_VAT_ADDCP", Vat("XS" + tag, 0, 13)));
            Assert.Equal(new[] { 17m, 0m }, Values("PuOrder", $"OrderNum='CG{tag}'", "VatIn,VatOut"));
            Assert.Equal(new[] { 0m, 13m }, Values("SaOrder", $"OrderNum='XS{tag}'", "VatIn,VatOut"));

            var rows = Page("FA_VAT_PAGE", $"{{\"VatAbout=\":\"'{tag}'\"}}");
            var rp = JObject.FromObject(Vat("CG" + tag, 20));
            rp["VatID"] = rows.First(r => (decimal)r["VatIn"] > 0)["VatID"];
            Ok(Edit("FA_VAT_EDIT", rp));
            var cp = JObject.FromObject(Vat("XS" + tag, 0, 10));
            cp["VatID"] = rows.First(r => (decimal)r["VatOut"] > 0)["VatID"];
            Ok(Edit("FA_VAT_EDITCP", cp));
            Assert.Equal(new[] { 20m, 0m }, Values("PuOrder", $"OrderNum='CG{tag}'", "VatIn,VatOut"));
            Assert.Equal(new[] { 0m, 10m }, Values("SaOrder", $"OrderNum='XS{tag}'", "VatIn,VatOut"));

            foreach (var row in rows)
                Ok(Edit("FA_VAT_DELETE", new { VatID = (int)row["VatID"] }));
            Assert.Equal(new[] { 0m, 0m }, Values("PuOrder", $"OrderNum='CG{tag}'", "VatIn,VatOut"));
            Assert.Equal(new[] { 0m, 0m }, Values("SaOrder", $"OrderNum='XS{tag}'", "VatIn,VatOut"));
        }
    }
}
