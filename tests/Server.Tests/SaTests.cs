/*
 * Runs the sales requests for customers, sales orders and sales returns through Client.Call,
 * checks reply status and rows, then reads SaUnit, SaOrder, SaOrderDetail, Corp and sysParameter
 * through Fx.Sql. A sales order is OrderType 1, with lines in AmountOut and its total in OrderIn.
 * A return is OrderType 2, with lines in AmountIn and its total in OrderOut. NewUnit, NewXs and
 * NewXt create the records most tests build on, and UnitTotals reads a customer's running
 * TotalOrderIn and TotalOrderOut, which must follow every order and line change. Tests that check
 * totals or record counts make their own customer, so other tests' rows don't affect them.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace Server.Tests
{
    /// <summary>Sa: customers (with addresses, contacts, notes), sales orders and sales returns with their lines.</summary>
    public class SaTests : ServerTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs every time. Each insert adds
        /// Corp row 1 or 2 only when it is not there yet, and leaves existing rows and their
        /// counters untouched.
        /// </summary>
        public SaTests(ServerFixture fixture) : base(fixture)
        {
            Fx.Sql("insert into Corp (CorpID) select 1 from dual where not exists (select 1 from Corp where CorpID=1);"
                 + "insert into Corp (CorpID) select 2 from dual where not exists (select 1 from Corp where CorpID=2)");
        }

        /// <summary>
        /// Appends the first eight hex digits of a fresh GUID, e.g. Cust- plus eight characters, so
        /// customer names do not clash.
        /// </summary>
        private static string Uniq(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Serializes without indentation into the single-line string that is sent as data.
        /// </summary>
        private static string Json(object o) => JObject.FromObject(o).ToString(Newtonsoft.Json.Formatting.None);

        /// <summary>
        /// Builds a one-key filter such as {"UnitID=":5}. The value keeps its JSON type, so numbers
        /// go as numbers and a quoted name such as 'x' stays a string with its quotes.
        /// </summary>
        private static string Where(string key, object value) => new JObject { [key] = JToken.FromObject(value) }.ToString(Newtonsoft.Json.Formatting.None);

        /// <summary>
        /// Any extra arguments, such as corpId, pdClient or company 2's identity, are sent first
        /// and data is appended last. The reply is returned unchecked.
        /// </summary>
        private JObject Edit(string type, object data, params (string, object)[] more) =>
            Client.Call(type, "EditRequest", more.Append(("data", Json(data))).ToArray());

        /// <summary>
        /// Asks for the first page of up to 50 rows using a one-key filter from Where.
        /// </summary>
        private JArray Page(string type, string key, object value) =>
            Rows(Client.Call(type, "PageRequest", ("pageIndex", 1), ("pageSize", 50), ("strWhere", Where(key, value))));

        /// <summary>
        /// .Single() throws unless exactly one row matches.
        /// </summary>
        private JObject View(string type, string key, object value) =>
            (JObject)Rows(Client.Call(type, "ViewRequest", ("strWhere", Where(key, value)))).Single();

        /// <summary>
        /// boss is the only field that varies, so an edit can show a changed value besides the
        /// name.
        /// </summary>
        private static object UnitData(string name, string boss = "Boss") => new
        {
            UnitName = name, UnitBoss = boss, AreaID = 3, UnitAddress = "Addr 1", UnitSite = "site", UnitTaxNum = "TX1",
            UnitBank = "Bank", UnitBankNum = "BN1", UnitAbout = "about", HrID = 4, SaUnitTagID = 5, UserAdd = "tester"
        };

        /// <summary>
        /// Chooses the company by corpId alone. The reply's message is the new UnitID as text.
        /// </summary>
        private int NewUnit(int corpId = 1)
        {
            var reply = Edit("SA_UNIT_ADD", UnitData(Uniq("Cust-")), ("corpId", corpId));
            Assert.Equal("ok", (string)reply["statusCode"]);
            return int.Parse((string)reply["message"]);
        }

        /// <summary>
        /// Parses one SQL value with the invariant culture so the decimal point is read the same
        /// under any locale.
        /// </summary>
        private decimal Sql1(string sql) => decimal.Parse(Fx.Sql(sql), System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Returns (TotalOrderIn, TotalOrderOut). The first grows with sales orders and the second
        /// with returns.
        /// </summary>
        private (decimal, decimal) UnitTotals(int unitId) =>
            (Sql1($"select TotalOrderIn from SaUnit where UnitID={unitId}"), Sql1($"select TotalOrderOut from SaUnit where UnitID={unitId}"));

        /// <summary>A sales order of two lines (10 x 10 and 10 x 20): returns (OrderID, OrderNum).</summary>
        private (int id, string num) NewXs(int unitId, decimal orderIn = 300)
        {
            // The two lines make 10 x 10 = 100 and 20 x 10 = 200, which is the default OrderIn of
            // 300. orderIn is sent exactly as given and is not worked out from the lines.
            var reply = Edit("SA_XS_ADD", new
            {
                UnitID = unitId, OrderIn = orderIn, OrderOut = 0, OrderDate = "2026-12-01", UserAdd = "tester", OrderAbout = "xs",
                OrderDetailJson = new[] { new { ItemID = 11, DetailPrice = 10, AmountOut = 10 }, new { ItemID = 12, DetailPrice = 20, AmountOut = 10 } }
            });
            Assert.Equal("ok", (string)reply["statusCode"]);
            // The message is a JSON object holding OrderID and OrderNum.
            var created = JObject.Parse((string)reply["message"]);
            return ((int)created["OrderID"], (string)created["OrderNum"]);
        }

        /// <summary>A sales return of two lines (2 x 10 and 1 x 20): returns its OrderID.</summary>
        private int NewXt(int unitId, decimal orderOut = 40)
        {
            // The two lines make 2 x 10 + 1 x 20 = 40, the default OrderOut. orderOut is sent as
            // given.
            var reply = Edit("SA_XT_ADD", new
            {
                UnitID = unitId, OrderIn = 0, OrderOut = orderOut, OrderDate = "2026-12-02", UserAdd = "tester", OrderAbout = "xt",
                OrderDetailJson = new[] { new { ItemID = 11, DetailPrice = 10, AmountIn = 2 }, new { ItemID = 12, DetailPrice = 20, AmountIn = 1 } }
            });
            Assert.Equal("ok", (string)reply["statusCode"]);
            // The id is not taken from the reply. The return is found by paging on its customer,
            // so that customer must hold exactly one return.
            return (int)Page("SA_XT_PAGE", "UnitID=", unitId).Single()["OrderID"];
        }

        // ---------- one test per job ----------

        [Fact]
        public void UnitRecordsAddPageViewEditDelete()
        {
            string name = Uniq("Cust-");
            var added = Edit("SA_UNIT_ADD", UnitData(name));
            Assert.Equal("ok", (string)added["statusCode"]);
            int id = int.Parse((string)added["message"]);

            // The name filter value includes its own single quotes.
            var row = Page("SA_UNIT_PAGE", "UnitName=", $"'{name}'").Single();
            Assert.Equal(id, (int)row["UnitID"]);
            Assert.Equal("Boss", (string)row["UnitBoss"]);
            // A new customer starts with check state 2 and no sales total.
            Assert.Equal(2, (int)row["UnitChk"]);
            Assert.Equal(0m, (decimal)row["TotalOrderIn"]);

            // The edit sends the full field set again plus the id and state, and changes only the
            // name and the boss.
            var data = JObject.FromObject(UnitData(name + "x", "Chief"));
            data["UnitID"] = id;
            data["UnitChk"] = 2;
            Assert.Equal("ok", (string)Edit("SA_UNIT_EDIT", data)["statusCode"]);
            var viewed = View("SA_UNIT_VIEW", "UnitID=", id);
            Assert.Equal(name + "x", (string)viewed["UnitName"]);
            Assert.Equal("Chief", (string)viewed["UnitBoss"]);
            Assert.Equal(2, (int)viewed["UnitChk"]);

            // Deleting hides the customer from the page but keeps the SaUnit row with Deleted set
            // to 1.
            Assert.Equal("ok", (string)Edit("SA_UNIT_DELETE", new { UnitID = id })["statusCode"]);
            Assert.Empty(Page("SA_UNIT_PAGE", "UnitID=", id));
            Assert.Equal("1", Fx.Sql($"select Deleted from SaUnit where UnitID={id}"));
        }

        [Fact]
        public void UnitEditChkSetsTheCustomersCheckState()
        {
            int id = NewUnit();
            Assert.Equal("ok", (string)Edit("SA_UNIT_EDITCHK", new { UnitID = id, UnitChk = 2 })["statusCode"]);
            Assert.Equal(2, (int)View("SA_UNIT_VIEW", "UnitID=", id)["UnitChk"]);
            // 999999 matches no customer, so the state change is refused.
            Assert.Equal("error", (string)Edit("SA_UNIT_EDITCHK", new { UnitID = 999999, UnitChk = 2 })["statusCode"]);
        }

        [Fact]
        public void UnitNumberMapCountsTheSalesRecords()
        {
            // strWhere "{}" sets no filter. The counts arrive as a JSON string in data and are
            // parsed here.
            JObject Counts() => JObject.Parse((string)Client.Call("SA_UNIT_NUMBERMAP", "ViewRequest", ("strWhere", "{}"))["data"]);
            var before = Counts();
            int unit = NewUnit();
            NewXs(unit);
            NewXt(unit);
            // The address add's reply is not checked here. A failed add would show up as AddrCount
            // not moving.
            Edit("SA_UNITADDR_ADD", new { UnitID = unit, AddrLinker = "L", AddrTitle = "T", Address = "A", AddrAbout = "", AddrTel = "1" });
            var after = Counts();
            // Each of the four kinds gained exactly one record. The comparison is relative because
            // other tests write to the same tables.
            foreach (string key in new[] { "UnitCount", "XsCount", "XtCount", "AddrCount" })
                Assert.Equal((int)before[key] + 1, (int)after[key]);
            // No note was added, so NoteCount must stay the same.
            Assert.Equal((int)before["NoteCount"], (int)after["NoteCount"]);
        }

        [Fact]
        public void UnitAddrRecordsAddPageViewEditDelete()
        {
            int unit = NewUnit();
            // The address is tied to the customer when it is added, and from then on it is handled
            // by the AddrID read back from the page.
            Assert.Equal("ok", (string)Edit("SA_UNITADDR_ADD", new { UnitID = unit, AddrLinker = "Li", AddrTitle = "Depot", Address = "Road 9", AddrAbout = "gate 2", AddrTel = "555" })["statusCode"]);
            var row = Page("SA_UNITADDR_PAGE", "UnitID=", unit).Single();
            Assert.Equal("Road 9", (string)row["Address"]);
            int id = (int)row["AddrID"];

            // The edit changes the contact name, title, address and phone in one call.
            Assert.Equal("ok", (string)Edit("SA_UNITADDR_EDIT", new { AddrID = id, AddrLinker = "Wu", AddrTitle = "Shop", Address = "Road 10", AddrAbout = "", AddrTel = "556" })["statusCode"]);
            var viewed = View("SA_UNITADDR_VIEW", "AddrID=", id);
            Assert.Equal("Road 10", (string)viewed["Address"]);
            Assert.Equal("Wu", (string)viewed["AddrLinker"]);

            Assert.Equal("ok", (string)Edit("SA_UNITADDR_DELETE", new { AddrID = id })["statusCode"]);
            Assert.Empty(Page("SA_UNITADDR_PAGE", "UnitID=", unit));
        }

        [Fact]
        public void UnitLinkerRecordsAddPageViewEditDelete()
        {
            int unit = NewUnit();
            // The same anonymous object serves the add and, once LinkerID is added and fields are
            // changed, the edit.
            var linker = new { UnitID = unit, LinkerName = "Zhang", LinkerSex = true, LinkerJob = "buyer", LinkerTel = "1", LinkerMobile = "2", LinkerFax = "3", LinkerEmail = "z@x", LinkerQQ = "4", LinkerAbout = "" };
            Assert.Equal("ok", (string)Edit("SA_UNITLINKER_ADD", linker)["statusCode"]);
            var row = Page("SA_UNITLINKER_PAGE", "UnitID=", unit).Single();
            Assert.Equal("Zhang", (string)row["LinkerName"]);
            int id = (int)row["LinkerID"];

            var data = JObject.FromObject(linker);
            data["LinkerID"] = id;
            data["LinkerName"] = "Wang";
            data["LinkerSex"] = false;
            Assert.Equal("ok", (string)Edit("SA_UNITLINKER_EDIT", data)["statusCode"]);
            var viewed = View("SA_UNITLINKER_VIEW", "LinkerID=", id);
            Assert.Equal("Wang", (string)viewed["LinkerName"]);
            // LinkerSex comes back as a number, so the false that was sent reads as 0.
            Assert.Equal(0, (int)viewed["LinkerSex"]);

            Assert.Equal("ok", (string)Edit("SA_UNITLINKER_DELETE", new { LinkerID = id })["statusCode"]);
            Assert.Empty(Page("SA_UNITLINKER_PAGE", "UnitID=", unit));
        }

        [Fact]
        public void UnitNoteRecordsAddPageViewEditDelete()
        {
            int unit = NewUnit();
            // A note carries a date, title, state and text.
            Assert.Equal("ok", (string)Edit("SA_UNITNOTE_ADD", new { UnitID = unit, NoteDate = "2026-12-03", NoteTitle = "Call", NoteChk = 1, NoteAbout = "ask price" })["statusCode"]);
            var row = Page("SA_UNITNOTE_PAGE", "UnitID=", unit).Single();
            Assert.Equal("Call", (string)row["NoteTitle"]);
            int id = (int)row["NoteID"];

            Assert.Equal("ok", (string)Edit("SA_UNITNOTE_EDIT", new { NoteID = id, NoteDate = "2026-12-04", NoteTitle = "Visit", NoteChk = 2, NoteAbout = "" })["statusCode"]);
            var viewed = View("SA_UNITNOTE_VIEW", "NoteID=", id);
            Assert.Equal("Visit", (string)viewed["NoteTitle"]);
            Assert.Equal(2, (int)viewed["NoteChk"]);
            // NoteDate comes back as a DateTime for the edited day at midnight.
            Assert.Equal(new DateTime(2026, 12, 4), (DateTime)viewed["NoteDate"]);

            Assert.Equal("ok", (string)Edit("SA_UNITNOTE_DELETE", new { NoteID = id })["statusCode"]);
            Assert.Empty(Page("SA_UNITNOTE_PAGE", "UnitID=", unit));
        }

        [Fact]
        public void XsRecordsAddPageViewEditDelete()
        {
            int unit = NewUnit();
            var (id, num) = NewXs(unit);
            // Sales order numbers are XS, the current year taken from the clock, and five digits.
            Assert.Matches("^XS" + DateTime.Now.Year + @"\d{5}$", num);

            var row = Page("SA_XS_PAGE", "UnitID=", unit).Single();
            Assert.Equal(id, (int)row["OrderID"]);
            Assert.Equal(300m, (decimal)row["OrderIn"]);
            // Sales orders are type 1, and a new one starts at state 2.
            Assert.Equal(1, (int)row["OrderType"]);
            Assert.Equal(2, (int)row["OrderChk"]);
            Assert.Equal(num, (string)View("SA_XS_VIEW", "OrderID=", id)["OrderNum"]);

            // The page has no set order, so the line for item 11 is picked by ItemID.
            int line = (int)Page("SA_XSDETAIL_PAGE", "OrderID=", id).First(r => (int)r["ItemID"] == 11)["DetailID"];
            // The edit changes item 11 to 10 x 20 and adds an item 13 line (DetailID 0). Item 12
            // is not listed, yet it stays, as the count of three lines below shows.
            var edited = Edit("SA_XS_EDIT", new
            {
                OrderID = id, UnitID = unit, OrderIn = 500, OrderOut = 0, OrderDate = "2026-12-05", OrderAbout = "changed", OrderChk = 1,
                OrderDetail = new[] { new { ItemID = 11, DetailID = line, DetailPrice = 10, AmountOut = 20 }, new { ItemID = 13, DetailID = 0, DetailPrice = 10, AmountOut = 10 } }
            });
            Assert.Equal("ok", (string)edited["statusCode"]);
            var viewed = View("SA_XS_VIEW", "OrderID=", id);
            Assert.Equal(500m, (decimal)viewed["OrderIn"]);
            Assert.Equal("changed", (string)viewed["OrderAbout"]);
            var lines = Page("SA_XSDETAIL_PAGE", "OrderID=", id);
            Assert.Equal(3, lines.Count);
            Assert.Equal(20m, (decimal)lines.First(r => (int)r["DetailID"] == line)["AmountOut"]);

            // The delete takes only the OrderID and removes the order's lines along with it.
            Assert.Equal("ok", (string)Edit("SA_XS_DELETE", new { OrderID = id })["statusCode"]);
            Assert.Empty(Page("SA_XS_PAGE", "UnitID=", unit));
            Assert.Equal("0", Fx.Sql($"select count(0) from SaOrderDetail where OrderID={id}"));
        }

        [Fact]
        public void XsEditChkSetsTheOrdersCheckState()
        {
            var (id, _) = NewXs(NewUnit());
            Assert.Equal("ok", (string)Edit("SA_XS_EDITCHK", new { OrderID = id, OrderChk = 2 })["statusCode"]);
            Assert.Equal(2, (int)View("SA_XS_VIEW", "OrderID=", id)["OrderChk"]);
        }

        [Fact]
        public void XsOrderDetailAndWhsOutPageListTheOrdersLines()
        {
            var (id, _) = NewXs(NewUnit());
            // QueryRequest returns a rowCount alongside the rows, and ascending ItemID lists items
            // 11 and 12.
            var reply = Client.Call("SA_XS_XSORDERDETAIL", "QueryRequest", ("strWhere", Where("OrderID=", id)), ("strOrder", "{\"ItemID\":\"asc\"}"));
            var lines = Rows(reply);
            Assert.Equal(2, (int)reply["rowCount"]);
            Assert.Equal(new[] { 11, 12 }, lines.Select(r => (int)r["ItemID"]));
            Assert.Equal(20m, (decimal)lines[1]["DetailPrice"]);

            var whs = Rows(Client.Call("SA_XS_WHSOUTPAGE", "PageRequest", ("pageIndex", 1), ("pageSize", 1), ("strWhere", Where("OrderID=", id))));
            Assert.Equal(2, whs.Count); // the warehouse page lists every line of the order
            // Without strOrder the warehouse page lists item 12 before item 11, and its AmountOut
            // is 10.
            Assert.Equal(new[] { 12, 11 }, whs.Select(r => (int)r["ItemID"]));
            Assert.Equal(10m, (decimal)whs[0]["AmountOut"]);
        }

        [Fact]
        public void XsSelectOrderNumPicksOrdersOfTheCompany()
        {
            int unit = NewUnit();
            var (id, num) = NewXs(unit);
            int xt = NewXt(unit);
            var rows = Page("SA_XS_SELECTORDERNUM", "UnitID=", unit);
            // The picker lists the return as well as the order, with the return created later
            // coming first.
            Assert.Equal(new[] { xt, id }, rows.Select(r => (int)r["OrderID"]));
            Assert.Equal(num, (string)rows[1]["OrderNum"]);
            Assert.Equal(id, (int)Assert.Single(Page("SA_XS_SELECTORDERNUM", "OrderNum=", num))["OrderID"]); // the value is data, not SQL
            // Acting as company 2 returns none of company 1's orders for this customer.
            Assert.Empty(Rows(Client.Call("SA_XS_SELECTORDERNUM", "PageRequest", ("pstId", 3), ("loginCode", "LC-0003"), ("corpId", 2),
                ("pageIndex", 1), ("pageSize", 10), ("strWhere", Where("UnitID=", unit)))));
            // nor when it names the other company in its own conditions
            Assert.Empty(Rows(Client.Call("SA_XS_SELECTORDERNUM", "PageRequest", ("pstId", 3), ("loginCode", "LC-0003"), ("corpId", 2),
                ("pageIndex", 1), ("pageSize", 10), ("strWhere", $"{{\"UnitID=\":\"{unit}\",\"CorpID=\":\"1\"}}"))));
        }

        [Fact]
        public void XsDetailRecordsAddPageViewEditDelete()
        {
            int unit = NewUnit();
            var (id, _) = NewXs(unit);
            // The added line is 5 x 4 for item 14.
            Assert.Equal("ok", (string)Edit("SA_XSDETAIL_ADD", new { UnitID = unit, ItemID = 14, OrderID = id, DetailPrice = 5, AmountOut = 4 })["statusCode"]);
            var row = Page("SA_XSDETAIL_PAGE", "OrderID=", id).First(r => (int)r["ItemID"] == 14);
            int line = (int)row["DetailID"];
            Assert.Equal(4m, (decimal)row["AmountOut"]);

            // The edit changes both the price and the amount of that line, addressed by DetailID.
            Assert.Equal("ok", (string)Edit("SA_XSDETAIL_EDIT", new { DetailID = line, DetailPrice = 6, AmountOut = 5 })["statusCode"]);
            var viewed = View("SA_XSDETAIL_VIEW", "DetailID=", line);
            Assert.Equal(6m, (decimal)viewed["DetailPrice"]);
            Assert.Equal(5m, (decimal)viewed["AmountOut"]);

            Assert.Equal("ok", (string)Edit("SA_XSDETAIL_DELETE", new { DetailID = line })["statusCode"]);
            // Deleting it leaves the order's two original lines.
            Assert.Equal(2, Page("SA_XSDETAIL_PAGE", "OrderID=", id).Count);

            // a phone client is answered by the phone kind (its page has no placeholder column)
            var phone = Rows(Client.Call("SA_XSDETAIL_PAGE", "PageRequest", ("pdClient", "Phone"), ("pageIndex", 1), ("pageSize", 10), ("strWhere", Where("OrderID=", id))));
            // The property names are compared in order, so the phone reply must list exactly these
            // six columns in this sequence.
            Assert.Equal(new[] { "ItemID", "DetailPrice", "AmountOut", "WhsIn", "WhsOut", "DetailID" }, ((JObject)phone[0]).Properties().Select(p => p.Name));
        }

        [Fact]
        public void XtRecordsAddPageViewEditDelete()
        {
            int unit = NewUnit();
            int id = NewXt(unit);
            var viewed = View("SA_XT_VIEW", "OrderID=", id);
            Assert.Matches("^XT" + DateTime.Now.Year + @"\d{5}$", (string)viewed["OrderNum"]);
            // Returns are type 2 and hold their total in OrderOut: 40, from 2 x 10 + 1 x 20.
            Assert.Equal(2, (int)viewed["OrderType"]);
            Assert.Equal(40m, (decimal)viewed["OrderOut"]);

            int line = (int)Page("SA_XTDETAIL_PAGE", "OrderID=", id).First(r => (int)r["ItemID"] == 12)["DetailID"];
            // Item 12 becomes 20 x 2 = 40, item 15 adds 10 x 1, and item 11 stays at 2 x 10 = 20,
            // making the 70 sent as OrderOut.
            var edited = Edit("SA_XT_EDIT", new
            {
                OrderID = id, UnitID = unit, OrderIn = 0, OrderOut = 70, OrderDate = "2026-12-06", OrderAbout = "more", OrderChk = 1,
                OrderDetail = new[] { new { ItemID = 12, DetailID = line, DetailPrice = 20, AmountIn = 2 }, new { ItemID = 15, DetailID = 0, DetailPrice = 10, AmountIn = 1 } }
            });
            Assert.Equal("ok", (string)edited["statusCode"]);
            Assert.Equal(70m, (decimal)Page("SA_XT_PAGE", "UnitID=", unit).Single()["OrderOut"]);
            // Item 11 was not listed in the edit and still stays, so the return has three lines.
            Assert.Equal(3, Page("SA_XTDETAIL_PAGE", "OrderID=", id).Count);

            // The return delete also takes only its OrderID.
            Assert.Equal("ok", (string)Edit("SA_XT_DELETE", new { OrderID = id })["statusCode"]);
            Assert.Empty(Page("SA_XT_PAGE", "UnitID=", unit));
        }

        [Fact]
        public void XtEditChkSetsTheReturnsCheckState()
        {
            int id = NewXt(NewUnit());
            // The view reports state 3 as written by EDITCHK.
            Assert.Equal("ok", (string)Edit("SA_XT_EDITCHK", new { OrderID = id, OrderChk = 3 })["statusCode"]);
            Assert.Equal(3, (int)View("SA_XT_VIEW", "OrderID=", id)["OrderChk"]);
        }

        [Fact]
        public void XtOrderDetailNumMapAndWhsInPageListTheReturn()
        {
            int id = NewXt(NewUnit());
            var lines = Rows(Client.Call("SA_XT_XTORDERDETAIL", "QueryRequest", ("strWhere", Where("OrderID=", id)), ("strOrder", "{\"ItemID\":\"asc\"}")));
            // Ascending ItemID gives item 11's amount of 2 and then item 12's amount of 1.
            Assert.Equal(new[] { 2m, 1m }, lines.Select(r => (decimal)r["AmountIn"]));

            var map = Rows(Client.Call("SA_XT_XTORDERNUMMAP", "QueryRequest", ("strWhere", Where("OrderID=", id))));
            // The number map row must carry the same number that is stored in SaOrder.
            Assert.Equal(Fx.Sql($"select OrderNum from SaOrder where OrderID={id}"), (string)map.Single()["OrderNum"]);

            var whs = Rows(Client.Call("SA_XT_WHSINPAGE", "PageRequest", ("pageIndex", 1), ("pageSize", 10), ("strWhere", Where("OrderID=", id))));
            // Without strOrder item 12 comes first, with AmountIn 1.
            Assert.Equal(new[] { 12, 11 }, whs.Select(r => (int)r["ItemID"]));
            Assert.Equal(1m, (decimal)whs[0]["AmountIn"]);
        }

        [Fact]
        public void XtDetailRecordsAddPageViewEditDelete()
        {
            int unit = NewUnit();
            int id = NewXt(unit);
            // The added return line is 5 x 2 for item 16.
            Assert.Equal("ok", (string)Edit("SA_XTDETAIL_ADD", new { UnitID = unit, ItemID = 16, OrderID = id, DetailPrice = 5, AmountIn = 2 })["statusCode"]);
            var row = Page("SA_XTDETAIL_PAGE", "OrderID=", id).First(r => (int)r["ItemID"] == 16);
            int line = (int)row["DetailID"];
            Assert.Equal(2m, (decimal)row["AmountIn"]);

            Assert.Equal("ok", (string)Edit("SA_XTDETAIL_EDIT", new { DetailID = line, DetailPrice = 7, AmountIn = 3 })["statusCode"]);
            var viewed = View("SA_XTDETAIL_VIEW", "DetailID=", line);
            Assert.Equal(7m, (decimal)viewed["DetailPrice"]);
            Assert.Equal(3m, (decimal)viewed["AmountIn"]);

            Assert.Equal("ok", (string)Edit("SA_XTDETAIL_DELETE", new { DetailID = line })["statusCode"]);
            // Deleting it leaves the return's two original lines.
            Assert.Equal(2, Page("SA_XTDETAIL_PAGE", "OrderID=", id).Count);
        }

        // ---------- rules and error paths ----------

        [Fact]
        public void NewRecordsTakeTheCompanysCheckStateAndAreRefusedWithoutOne()
        {
            // company 2 (pstId 3): the parameter comes from the global default first, then from the company's own row
            var corp2 = new (string, object)[] { ("pstId", 3), ("loginCode", "LC-0003"), ("corpId", 2) };
            // The customer belongs to company 2, so the order and return adds made as that company
            // can use it.
            int unit = NewUnit(2);
            // Each entry pairs a parameter with the add it governs. A null data means a fresh
            // customer from UnitData on every add, so names never clash.
            var kinds = new (string param, string type, object data)[]
            {
                ("SaUnitChk", "SA_UNIT_ADD", null),
                ("SaXsChk", "SA_XS_ADD", new { UnitID = unit, OrderIn = 0, OrderOut = 0, OrderDate = "2026-12-01", UserAdd = "t", OrderAbout = "", OrderDetailJson = new object[0] }),
                ("SaXtChk", "SA_XT_ADD", new { UnitID = unit, OrderIn = 0, OrderOut = 0, OrderDate = "2026-12-01", UserAdd = "t", OrderAbout = "", OrderDetailJson = new object[0] }),
            };
            try
            {
                foreach (var (param, type, data) in kinds)
                {
                    // Reads the state of the newest record: company 2's latest customer, or the
                    // latest order for this customer.
                    string Chk() => type == "SA_UNIT_ADD"
                        ? Fx.Sql("select UnitChk from SaUnit where CorpID=2 order by UnitID desc limit 1")
                        : Fx.Sql($"select OrderChk from SaOrder where CorpID=2 and UnitID={unit} order by OrderID desc limit 1");
                    // Every add is made as company 2 through corp2.
                    JObject Add() => Edit(type, data ?? UnitData(Uniq("Cust-")), corp2);

                    // With the company's row removed, the add takes the global default 2 and
                    // writes a company row that holds it.
                    Fx.Sql($"delete from sysParameter where CorpID=2 and ParameterName='{param}'");
                    Assert.Equal("ok", (string)Add()["statusCode"]);
                    Assert.Equal("2", Chk());
                    Assert.Equal("2", Fx.Sql($"select ParameterValue from sysParameter where CorpID=2 and ParameterName='{param}'"));

                    // Once the company row says 3, the next record takes 3.
                    Fx.Sql($"update sysParameter set ParameterValue='3' where CorpID=2 and ParameterName='{param}'");
                    Assert.Equal("ok", (string)Add()["statusCode"]);
                    Assert.Equal("3", Chk());

                    // A value of 0 means no state is set. The combined count of SaUnit and SaOrder
                    // rows is taken before the add so that a refused add can be shown to have
                    // written nothing.
                    Fx.Sql($"update sysParameter set ParameterValue='0' where CorpID=2 and ParameterName='{param}'");
                    string count = Fx.Sql("select (select count(0) from SaUnit) + (select count(0) from SaOrder)");
                    var refused = Add();
                    Assert.Equal("error", (string)refused["statusCode"]);
                    // The refusal carries this fixed message text.
                    Assert.Contains("没有找到对应状态数据", (string)refused["message"]);
                    Assert.Equal(count, Fx.Sql("select (select count(0) from SaUnit) + (select count(0) from SaOrder)"));
                }
            }
            finally
            {
                // This runs even after a failed assertion and removes all three of company 2's
                // parameters, so later adds return to the global defaults.
                Fx.Sql("delete from sysParameter where CorpID=2 and ParameterName in ('SaUnitChk','SaXsChk','SaXtChk')");
            }
        }

        [Fact]
        public void OrderNumbersCountUpPerCompanyAndLinesGoToTheirOwnOrder()
        {
            int unit = NewUnit();
            var (first, firstNum) = NewXs(unit);
            var (second, secondNum) = NewXs(unit);
            // Substring(6) skips XS and the four year digits. A suffix of 00012 parses to 12, and
            // the next order must be 13.
            Assert.Equal(int.Parse(firstNum.Substring(6)) + 1, int.Parse(secondNum.Substring(6)));
            Assert.Equal(2, Page("SA_XSDETAIL_PAGE", "OrderID=", first).Count);
            Assert.Equal(2, Page("SA_XSDETAIL_PAGE", "OrderID=", second).Count);
            string autoXs = Fx.Sql("select AutoXS from Corp where CorpID=1");
            // Corp's AutoXS holds the last number issued, so after the second order it equals that
            // order's counter.
            Assert.Equal(int.Parse(secondNum.Substring(6)).ToString(), autoXs);
        }

        [Fact]
        public void OrderTotalsFollowTheirLines()
        {
            int unit = NewUnit();
            var (xs, _) = NewXs(unit);
            // the order's and the customer's totals stay the sum of the lines, for the PC and the phone kind
            void Totals(decimal sum)
            {
                // The line sum is checked straight from SaOrderDetail, and then the order's
                // OrderIn and the customer's TotalOrderIn are checked against it.
                Assert.Equal(sum, Sql1($"select sum(DetailPrice*AmountOut) from SaOrderDetail where OrderID={xs}"));
                Assert.Equal((sum, sum), (Sql1($"select OrderIn from SaOrder where OrderID={xs}"), UnitTotals(unit).Item1));
            }
            // The same add, edit and delete run once for the PC kind and once for the phone kind.
            // Each pass returns to 300.
            foreach (string kind in new[] { "PC", "Phone" })
            {
                // A line of 5 x 4 = 20 raises 300 to 320. The reply isn't checked, and the totals
                // show the result.
                Edit("SA_XSDETAIL_ADD", new { UnitID = unit, ItemID = 14, OrderID = xs, DetailPrice = 5, AmountOut = 4 }, ("pdClient", kind));
                Totals(320m);
                int line = (int)Page("SA_XSDETAIL_PAGE", "OrderID=", xs).First(r => (int)r["ItemID"] == 14)["DetailID"];
                // The line's 20 becomes 6 x 5 = 30, giving 330.
                Edit("SA_XSDETAIL_EDIT", new { DetailID = line, DetailPrice = 6, AmountOut = 5 }, ("pdClient", kind));
                Totals(330m);
                // Deleting the line takes its 30 off, back to 300.
                Edit("SA_XSDETAIL_DELETE", new { DetailID = line }, ("pdClient", kind));
                Totals(300m);
            }
            // No return exists yet, so TotalOrderOut is 0.
            Assert.Equal((300m, 0m), UnitTotals(unit));

            // The return starts at 40.
            int xt = NewXt(unit);
            decimal XtOut() => Sql1($"select OrderOut from SaOrder where OrderID={xt}");
            // A line of 5 x 2 = 10 raises the return to 50.
            Edit("SA_XTDETAIL_ADD", new { UnitID = unit, ItemID = 16, OrderID = xt, DetailPrice = 5, AmountIn = 2 });
            Assert.Equal(50m, XtOut());
            int xtLine = (int)Page("SA_XTDETAIL_PAGE", "OrderID=", xt).First(r => (int)r["ItemID"] == 16)["DetailID"];
            // The line's 10 becomes 5 x 4 = 20, giving 60.
            Edit("SA_XTDETAIL_EDIT", new { DetailID = xtLine, DetailPrice = 5, AmountIn = 4 });
            Assert.Equal(60m, XtOut());
            // Deleting the line brings the return back to 40.
            Edit("SA_XTDETAIL_DELETE", new { DetailID = xtLine });
            Assert.Equal(40m, XtOut());
            // Return lines move only OrderOut and TotalOrderOut, so the return's own OrderIn stays
            // 0.
            Assert.Equal((300m, 40m), UnitTotals(unit));
            Assert.Equal(0m, Sql1($"select OrderIn from SaOrder where OrderID={xt}"));

            // the last line of an order stays: the order itself must be deleted
            var lines = Page("SA_XSDETAIL_PAGE", "OrderID=", xs);
            // With two lines left, the first one can be deleted.
            Assert.Equal("ok", (string)Edit("SA_XSDETAIL_DELETE", new { DetailID = (int)lines[0]["DetailID"] })["statusCode"]);
            // The second is now the last line, so its delete is refused and it stays.
            var refused = Edit("SA_XSDETAIL_DELETE", new { DetailID = (int)lines[1]["DetailID"] });
            Assert.Equal("error", (string)refused["statusCode"]);
            Assert.Single(Page("SA_XSDETAIL_PAGE", "OrderID=", xs));
            var xtLines = Page("SA_XTDETAIL_PAGE", "OrderID=", xt);
            Edit("SA_XTDETAIL_DELETE", new { DetailID = (int)xtLines[0]["DetailID"] });
            // The return keeps its last line in the same way.
            Assert.Equal("error", (string)Edit("SA_XTDETAIL_DELETE", new { DetailID = (int)xtLines[1]["DetailID"] })["statusCode"]);
        }

        [Fact]
        public void AmountsOfMoreThanSevenDigitsKeepTheirCents()
        {
            int unit = NewUnit();

            // sales order: its total, its lines and the customer's total
            var (xs, _) = NewXs(unit, 12345678.91m);
            // OrderIn is 12345678.91 no matter that the lines add up to 300, and the customer
            // total takes that figure.
            Assert.Equal((12345678.91m, 0m), UnitTotals(unit));
            // The edit sets OrderIn to 23456789.12 and adds an item 13 line priced with eight
            // integer digits. The customer total follows the new OrderIn.
            Assert.Equal("ok", (string)Edit("SA_XS_EDIT", new
            {
                OrderID = xs, UnitID = unit, OrderIn = 23456789.12m, OrderOut = 0, OrderDate = "2026-12-01", OrderAbout = "", OrderChk = 1,
                OrderDetail = new[] { new { ItemID = 13, DetailID = 0, DetailPrice = 1234567.89m, AmountOut = 1 } }
            })["statusCode"]);
            Assert.Equal(23456789.12m, Sql1($"select OrderIn from SaOrder where OrderID={xs}"));
            Assert.Equal(1234567.89m, Sql1($"select DetailPrice from SaOrderDetail where OrderID={xs} and ItemID=13"));
            Assert.Equal((23456789.12m, 0m), UnitTotals(unit));
            // expected carries over both kinds. Each pass adds 1234567.89, lowers it by 0.01 and
            // then takes 1234567.88 off, ending where it began.
            decimal expected = 23456789.12m;
            foreach (string kind in new[] { "PC", "Phone" })
            {
                Assert.Equal("ok", (string)Edit("SA_XSDETAIL_ADD", new { UnitID = unit, ItemID = 14, OrderID = xs, DetailPrice = 1234567.89m, AmountOut = 1 }, ("pdClient", kind))["statusCode"]);
                // 23456789.12 + 1234567.89 = 24691357.01.
                Assert.Equal(expected += 1234567.89m, Sql1($"select OrderIn from SaOrder where OrderID={xs}"));
                int line = (int)Page("SA_XSDETAIL_PAGE", "OrderID=", xs).First(r => (int)r["ItemID"] == 14)["DetailID"];
                Assert.Equal("ok", (string)Edit("SA_XSDETAIL_EDIT", new { DetailID = line, DetailPrice = 1234567.88m, AmountOut = 1 }, ("pdClient", kind))["statusCode"]);
                // One cent less gives 24691357.00.
                Assert.Equal(expected -= 0.01m, Sql1($"select OrderIn from SaOrder where OrderID={xs}"));
                Assert.Equal("ok", (string)Edit("SA_XSDETAIL_DELETE", new { DetailID = line }, ("pdClient", kind))["statusCode"]);
                // Taking off 1234567.88 returns to 23456789.12.
                Assert.Equal(expected -= 1234567.88m, Sql1($"select OrderIn from SaOrder where OrderID={xs}"));
            }
            Assert.Equal((23456789.12m, 0m), UnitTotals(unit));

            // sales return: the same
            int xt = NewXt(unit, 12345678.91m);
            // TotalOrderOut takes 12345678.91, while TotalOrderIn keeps the sales figure.
            Assert.Equal((23456789.12m, 12345678.91m), UnitTotals(unit));
            // OrderOut becomes 23456789.13, one cent above the sales total, so UnitTotals tells
            // the two apart.
            Assert.Equal("ok", (string)Edit("SA_XT_EDIT", new
            {
                OrderID = xt, UnitID = unit, OrderIn = 0, OrderOut = 23456789.13m, OrderDate = "2026-12-02", OrderAbout = "", OrderChk = 1,
                OrderDetail = new[] { new { ItemID = 15, DetailID = 0, DetailPrice = 1234567.89m, AmountIn = 1 } }
            })["statusCode"]);
            Assert.Equal(23456789.13m, Sql1($"select OrderOut from SaOrder where OrderID={xt}"));
            Assert.Equal(1234567.89m, Sql1($"select DetailPrice from SaOrderDetail where OrderID={xt} and ItemID=15"));
            Assert.Equal((23456789.12m, 23456789.13m), UnitTotals(unit));
            // 23456789.13 + 1234567.89 = 24691357.02.
            Assert.Equal("ok", (string)Edit("SA_XTDETAIL_ADD", new { UnitID = unit, ItemID = 16, OrderID = xt, DetailPrice = 1234567.89m, AmountIn = 1 })["statusCode"]);
            Assert.Equal(24691357.02m, Sql1($"select OrderOut from SaOrder where OrderID={xt}"));
            int xtLine = (int)Page("SA_XTDETAIL_PAGE", "OrderID=", xt).First(r => (int)r["ItemID"] == 16)["DetailID"];
            // One cent less gives 24691357.01.
            Assert.Equal("ok", (string)Edit("SA_XTDETAIL_EDIT", new { DetailID = xtLine, DetailPrice = 1234567.88m, AmountIn = 1 })["statusCode"]);
            Assert.Equal(24691357.01m, Sql1($"select OrderOut from SaOrder where OrderID={xt}"));
            // Deleting the line returns to 23456789.13.
            Assert.Equal("ok", (string)Edit("SA_XTDETAIL_DELETE", new { DetailID = xtLine })["statusCode"]);
            Assert.Equal(23456789.13m, Sql1($"select OrderOut from SaOrder where OrderID={xt}"));
            Assert.Equal((23456789.12m, 23456789.13m), UnitTotals(unit));

            // deleting the orders takes their whole totals off the customer's
            Assert.Equal("ok", (string)Edit("SA_XT_DELETE", new { OrderID = xt })["statusCode"]);
            // Deleting the sales order as well takes its full current total off the customer.
            Assert.Equal("ok", (string)Edit("SA_XS_DELETE", new { OrderID = xs })["statusCode"]);
            // Both totals reach 0, so each delete removed exactly its own order's amount.
            Assert.Equal((0m, 0m), UnitTotals(unit));
        }

        [Fact]
        public void CustomerTotalsMoveWithOrdersAndReturns()
        {
            int unit = NewUnit();
            var (xs, _) = NewXs(unit, 300);
            int xt = NewXt(unit, 40);
            Assert.Equal((300m, 40m), UnitTotals(unit));

            // An empty OrderDetail changes only the header totals, 300 to 250 for the order and 40
            // to 60 for the return. These replies are not checked, and the totals show the result.
            Edit("SA_XS_EDIT", new { OrderID = xs, UnitID = unit, OrderIn = 250, OrderOut = 0, OrderDate = "2026-12-01", OrderAbout = "", OrderChk = 1, OrderDetail = "" });
            Edit("SA_XT_EDIT", new { OrderID = xt, UnitID = unit, OrderIn = 0, OrderOut = 60, OrderDate = "2026-12-01", OrderAbout = "", OrderChk = 1, OrderDetail = "" });
            Assert.Equal((250m, 60m), UnitTotals(unit));

            // Deleting the return takes its 60 off TotalOrderOut and leaves the sales total at
            // 250.
            Assert.Equal("ok", (string)Edit("SA_XT_DELETE", new { OrderID = xt })["statusCode"]);
            Assert.Equal((250m, 0m), UnitTotals(unit));
            Assert.Equal("ok", (string)Edit("SA_XS_DELETE", new { OrderID = xs })["statusCode"]);
            Assert.Equal((0m, 0m), UnitTotals(unit));
        }

        [Fact]
        public void RecordsInUseOrDuplicateOrTooLongAreRefused()
        {
            int unit = NewUnit();
            // The name is read back from the database so that the duplicate matches it exactly.
            string name = Fx.Sql($"select UnitName from SaUnit where UnitID={unit}");
            var duplicate = Edit("SA_UNIT_ADD", UnitData(name));
            Assert.Equal("error", (string)duplicate["statusCode"]);
            // The refusal carries this fixed message text.
            Assert.Contains("已经存在相同的客户名称", (string)duplicate["message"]);
            int other = NewUnit();
            var renamed = JObject.FromObject(UnitData(name));
            renamed["UnitID"] = other;
            renamed["UnitChk"] = 1;
            // Renaming another customer to the taken name is refused as well.
            Assert.Equal("error", (string)Edit("SA_UNIT_EDIT", renamed)["statusCode"]);
            // A 51-character name exceeds the length limit and gets this message.
            Assert.Equal("字符超过限制！", (string)Edit("SA_UNIT_ADD", UnitData(new string('x', 51)))["message"]);

            // a customer with orders is not deleted; an order with a warehouse document is not deleted
            var (xs, num) = NewXs(unit);
            // The customer now has an order, so the delete is refused and Deleted stays 0.
            Assert.Equal("error", (string)Edit("SA_UNIT_DELETE", new { UnitID = unit })["statusCode"]);
            Assert.Equal("0", Fx.Sql($"select Deleted from SaUnit where UnitID={unit}"));
            // A WhWhs row whose LinkNum is the order's number counts as a related warehouse
            // record.
            Fx.Sql($"insert into WhWhs (UnitID,LinkNum,CorpID) values ({unit},'{num}',1)");
            try
            {
                var refused = Edit("SA_XS_DELETE", new { OrderID = xs });
                Assert.Equal("error", (string)refused["statusCode"]);
                Assert.Contains("该订单存在相关记录", (string)refused["message"]);
                // The refused delete leaves both of the order's lines in place.
                Assert.Equal(2, Page("SA_XSDETAIL_PAGE", "OrderID=", xs).Count);
            }
            finally
            {
                // This runs even after a failed assertion, so the WhWhs row does not block later
                // deletes.
                Fx.Sql($"delete from WhWhs where LinkNum='{num}' and CorpID=1");
            }
        }
    }
}
