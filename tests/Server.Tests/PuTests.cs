/*
 * Runs the purchasing requests end to end and checks both the replies and the database. Each test
 * sends EditRequest, PageRequest, ViewRequest or QueryRequest calls through Client.Call, asserts
 * on the JSON reply, and then reads tables such as PuUnit, PuOrder and PuOrderDetail through
 * Fx.Sql to confirm what was stored. AddUnit and AddCg create the supplier and purchase order that
 * most tests start from, and every record gets a random name so tests never collide with each
 * other. The database is the only shared state: the Corp rows made by the constructor,
 * sysParameter check states, and each supplier's running TotalOrderOut and TotalOrderIn, which
 * must follow every order and line change.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Server.Tests
{
    /// <summary>Purchasing: suppliers with their addresses, contacts and notes; purchase orders and returns with their lines.</summary>
    public class PuTests : ServerTest
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one. insert ignore
        /// leaves any existing Corp row untouched, which keeps the order counters that earlier
        /// tests advanced. Rows 1 and 2 back the two companies that Edit can act for.
        /// </summary>
        public PuTests(ServerFixture fixture) : base(fixture)
        {
            // the company's order number counters (AutoCG, AutoCT) live in its Corp row
            Fx.Sql("insert ignore into Corp (CorpID) values (1),(2)");
        }

        /// <summary>
        /// The "N" format writes the GUID as 32 hex digits with no dashes, and the first 8 of them
        /// are appended, e.g. PU-U- plus eight characters. Fresh names matter because a supplier
        /// name can be taken only once.
        /// </summary>
        private static string Name(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Fails the test and shows the server's message when statusCode isn't "ok". On success it
        /// returns the same reply, so calls can be chained into Rows or indexed.
        /// </summary>
        private static JObject Ok(JObject reply)
        {
            Assert.True((string)reply["statusCode"] == "ok", (string)reply["message"]);
            return reply;
        }

        /// <summary>
        /// The object goes to the server as a JSON string in the data argument. pstId 3 selects
        /// company 2 and any other pstId selects company 1, and the login code is built from the
        /// pstId, so Edit(type, data, 3) acts as a user of the second company. The reply is not
        /// checked, which lets tests assert on refusals.
        /// </summary>
        private JObject Edit(string type, object data, int pstId = 1)
            => Client.Call(type, "EditRequest", ("data", JsonConvert.SerializeObject(data)), ("pstId", pstId),
                ("corpId", pstId == 3 ? 2 : 1), ("loginCode", "LC-000" + pstId));

        /// <summary>
        /// Asks for the first page of ten rows. strWhere is a JSON object whose key pairs a column
        /// with an operator, e.g. {"UnitID=":"5"}, and strOrder maps a column to asc or desc.
        /// </summary>
        private JArray Page(string type, string where, string order = "")
            => Rows(Ok(Client.Call(type, "PageRequest", ("pageIndex", 1), ("pageSize", 10), ("strWhere", where), ("strOrder", order))));

        /// <summary>
        /// Assert.Single fails unless exactly one row comes back, so every view check also proves
        /// that the filter matched a single record.
        /// </summary>
        private JObject View(string type, string where)
            => (JObject)Assert.Single(Rows(Ok(Client.Call(type, "ViewRequest", ("strWhere", where)))));

        /// <summary>
        /// Takes the same filter and order arguments as Page but sends no page index or size.
        /// </summary>
        private JArray Query(string type, string where, string order = "")
            => Rows(Ok(Client.Call(type, "QueryRequest", ("strWhere", where), ("strOrder", order))));

        /// <summary>
        /// Additions send unitId 0, while edits pass the existing id. This lets one field set serve
        /// both PU_UNIT_ADD and PU_UNIT_EDIT.
        /// </summary>
        private static object UnitData(string name, int unitId = 0) => new
        {
            UnitID = unitId, UnitName = name, UnitBoss = "Boss", AreaID = 3, UnitAddress = "Road 1", UnitSite = "site",
            UnitTaxNum = "TAX1", UnitBank = "Bank", UnitBankNum = "123", UnitAbout = "about", UserAdd = "tester", HrID = 4, PuUnitTagID = 5
        };

        /// <summary>
        /// The add reply's message holds the new UnitID as text, and it is parsed here.
        /// </summary>
        private int AddUnit(string name, int pstId = 1) => int.Parse((string)Ok(Edit("PU_UNIT_ADD", UnitData(name), pstId))["message"]);

        /// <summary>
        /// Creates a purchase order for company 1 and returns the reply's message, which is itself
        /// a JSON object with OrderID and OrderNum. OrderOut is sent as given and is not summed
        /// from the lines, so callers keep it equal to price times amount themselves, e.g. 10 x 3 =
        /// 30.
        /// </summary>
        private JObject AddCg(int unitId, decimal orderOut, params object[] lines)
            => JObject.Parse((string)Ok(Edit("PU_CG_ADD", new
            {
                UnitID = unitId, OrderIn = 0, OrderOut = orderOut, OrderDate = "2026-03-04", UserAdd = "tester", OrderAbout = "cg",
                OrderDetailJson = lines
            }))["message"]);

        /// <summary>
        /// Fx.Sql returns one value as text. Parsing it with the invariant culture reads the
        /// decimal point the same way under any machine locale.
        /// </summary>
        private decimal Dec(string sql) => decimal.Parse(Fx.Sql(sql), System.Globalization.CultureInfo.InvariantCulture);

        [Fact]
        public void SupplierRecords()
        {
            // A fresh random name keeps the name filter below down to this one supplier.
            string name = Name("PU-U-");
            int unitId = AddUnit(name);
            // This filter value carries its own single quotes, unlike the numeric filters. A new
            // supplier starts with no purchase total.
            var row = Assert.Single(Page("PU_UNIT_PAGE", $"{{\"UnitName=\":\"'{name}'\"}}"));
            Assert.Equal(unitId, (int)row["UnitID"]);
            Assert.Equal("Boss", (string)row["UnitBoss"]);
            Assert.Equal(0m, (decimal)row["TotalOrderOut"]);

            // The edit sends the whole field set again with the real id, and changes only the
            // name.
            Ok(Edit("PU_UNIT_EDIT", UnitData(name + "x", unitId)));
            var view = View("PU_UNIT_VIEW", $"{{\"UnitID=\":\"{unitId}\"}}");
            Assert.Equal(name + "x", (string)view["UnitName"]);

            // Deleting marks the row instead of removing it. The supplier drops out of the page,
            // but its PuUnit row stays with Deleted set to 1.
            Ok(Edit("PU_UNIT_DELETE", new { UnitID = unitId }));
            Assert.Empty(Page("PU_UNIT_PAGE", $"{{\"UnitID=\":\"{unitId}\"}}"));
            Assert.Equal("1", Fx.Sql($"select Deleted from PuUnit where UnitID={unitId}"));
        }

        [Fact]
        public void SupplierEditChkSetsItsState()
        {
            int unitId = AddUnit(Name("PU-K-"));
            // EDITCHK writes only the check state. An id of -1 matches nothing, so the same call
            // is answered with error.
            Ok(Edit("PU_UNIT_EDITCHK", new { UnitID = unitId, UnitChk = 3 }));
            Assert.Equal(3, (int)View("PU_UNIT_VIEW", $"{{\"UnitID=\":\"{unitId}\"}}")["UnitChk"]);
            Assert.Equal("error", (string)Edit("PU_UNIT_EDITCHK", new { UnitID = -1, UnitChk = 3 })["statusCode"]);
        }

        [Fact]
        public void SupplierNumberMapCountsTheCompanysRecords()
        {
            // The test compares counts before and after its own additions rather than absolute
            // numbers, because other tests write to the same tables. An empty strWhere sets no
            // filter.
            var reply = Ok(Client.Call("PU_UNIT_NUMBERMAP", "ViewRequest", ("strWhere", "")));
            var before = JObject.Parse((string)reply["data"]);
            int unitId = AddUnit(Name("PU-N-"));
            // An order with no lines and a total of 0 is still enough to raise CgCount by one.
            AddCg(unitId, 0);
            Ok(Edit("PU_UNITNOTE_ADD", new { UnitID = unitId, NoteDate = "2026-01-02", NoteTitle = "t", NoteChk = 1, NoteAbout = "" }));
            var after = JObject.Parse((string)Ok(Client.Call("PU_UNIT_NUMBERMAP", "ViewRequest", ("strWhere", "")))["data"]);
            Assert.Equal((int)before["UnitCount"] + 1, (int)after["UnitCount"]);
            Assert.Equal((int)before["CgCount"] + 1, (int)after["CgCount"]);
            // No return was added, so CtCount must not move.
            Assert.Equal((int)before["CtCount"], (int)after["CtCount"]);
            Assert.Equal((int)before["NoteCount"] + 1, (int)after["NoteCount"]);
        }

        [Fact]
        public void SupplierAddressRecords()
        {
            int unitId = AddUnit(Name("PU-A-"));
            // An address is tied to its supplier by UnitID when it is added. After that it is
            // edited and deleted by its own AddrID, which is read back from the page.
            Ok(Edit("PU_UNITADDR_ADD", new { UnitID = unitId, AddrLinker = "Li", AddrTitle = "Depot", Address = "Street 9", AddrAbout = "", AddrTel = "555" }));
            var row = Assert.Single(Page("PU_UNITADDR_PAGE", $"{{\"UnitID=\":\"{unitId}\"}}"));
            Assert.Equal("Street 9", (string)row["Address"]);
            int addrId = (int)row["AddrID"];

            // The edit sends every address field again and changes only Address.
            Ok(Edit("PU_UNITADDR_EDIT", new { AddrID = addrId, AddrLinker = "Li", AddrTitle = "Depot", Address = "Street 10", AddrAbout = "", AddrTel = "555" }));
            Assert.Equal("Street 10", (string)View("PU_UNITADDR_VIEW", $"{{\"AddrID=\":\"{addrId}\"}}")["Address"]);

            // After the delete the supplier's address page is empty.
            Ok(Edit("PU_UNITADDR_DELETE", new { AddrID = addrId }));
            Assert.Empty(Page("PU_UNITADDR_PAGE", $"{{\"UnitID=\":\"{unitId}\"}}"));
        }

        [Fact]
        public void SupplierContactRecords()
        {
            int unitId = AddUnit(Name("PU-L-"));
            // Builds the same contact fields for the add (id 0) and for the edit (the LinkerID
            // read back), which differ only in the name.
            object Linker(int id, string name) => new
            {
                LinkerID = id, UnitID = unitId, LinkerName = name, LinkerSex = true, LinkerJob = "buyer", LinkerTel = "1", LinkerMobile = "2",
                LinkerFax = "3", LinkerEmail = "a@b", LinkerQQ = "4", LinkerAbout = ""
            };
            Ok(Edit("PU_UNITLINKER_ADD", Linker(0, "Wang")));
            var row = Assert.Single(Page("PU_UNITLINKER_PAGE", $"{{\"UnitID=\":\"{unitId}\"}}"));
            Assert.Equal("Wang", (string)row["LinkerName"]);
            int linkerId = (int)row["LinkerID"];

            // The edit is addressed by LinkerID. UnitID is sent as well but stays the same.
            Ok(Edit("PU_UNITLINKER_EDIT", Linker(linkerId, "Zhang")));
            Assert.Equal("Zhang", (string)View("PU_UNITLINKER_VIEW", $"{{\"LinkerID=\":\"{linkerId}\"}}")["LinkerName"]);

            Ok(Edit("PU_UNITLINKER_DELETE", new { LinkerID = linkerId }));
            Assert.Empty(Page("PU_UNITLINKER_PAGE", $"{{\"UnitID=\":\"{unitId}\"}}"));
        }

        [Fact]
        public void SupplierNoteRecords()
        {
            int unitId = AddUnit(Name("PU-T-"));
            // A note carries a date, title, state and text.
            Ok(Edit("PU_UNITNOTE_ADD", new { UnitID = unitId, NoteDate = "2026-01-02", NoteTitle = "call", NoteChk = 1, NoteAbout = "asked for prices" }));
            var row = Assert.Single(Page("PU_UNITNOTE_PAGE", $"{{\"UnitID=\":\"{unitId}\"}}"));
            Assert.Equal("call", (string)row["NoteTitle"]);
            int noteId = (int)row["NoteID"];

            Ok(Edit("PU_UNITNOTE_EDIT", new { NoteID = noteId, NoteDate = "2026-01-03", NoteTitle = "visit", NoteChk = 2, NoteAbout = "" }));
            var view = View("PU_UNITNOTE_VIEW", $"{{\"NoteID=\":\"{noteId}\"}}");
            Assert.Equal("visit", (string)view["NoteTitle"]);
            // NoteDate comes back as a date that Newtonsoft turns into a DateTime, so the edited
            // day must read back at midnight.
            Assert.Equal(new DateTime(2026, 1, 3), (DateTime)view["NoteDate"]);

            Ok(Edit("PU_UNITNOTE_DELETE", new { NoteID = noteId }));
            Assert.Empty(Page("PU_UNITNOTE_PAGE", $"{{\"UnitID=\":\"{unitId}\"}}"));
        }

        [Fact]
        public void PurchaseOrderRecords()
        {
            int unitId = AddUnit(Name("PU-C-"));
            // One line of 10 x 3 gives the order total of 30, which also becomes the supplier's
            // TotalOrderOut.
            var added = AddCg(unitId, 30, new { ItemID = 7, DetailPrice = 10, AmountIn = 3 });
            int orderId = (int)added["OrderID"];
            // Order numbers are CG, the current year and five digits. The year is taken from the
            // clock, not from OrderDate.
            Assert.Matches("^CG" + DateTime.Now.Year + @"\d{5}$", (string)added["OrderNum"]);

            var row = Assert.Single(Page("PU_CG_PAGE", $"{{\"UnitID=\":\"{unitId}\"}}"));
            Assert.Equal((string)added["OrderNum"], (string)row["OrderNum"]);
            Assert.Equal(30m, (decimal)row["OrderOut"]);
            Assert.Equal(2, (int)row["OrderChk"]);   // PuCgChk of the global list
            // The supplier's running total is read straight from PuUnit rather than through a
            // request.
            Assert.Equal(30m, Dec($"select TotalOrderOut from PuUnit where UnitID={unitId}"));

            // The existing line's DetailID lets the edit update that line in place. A line sent
            // with DetailID 0 is added as a new one.
            int detailId = int.Parse(Fx.Sql($"select DetailID from PuOrderDetail where OrderID={orderId}"));
            // On edit the lines go in OrderDetail, not in OrderDetailJson as on add. The lines are
            // 10 x 4 = 40 and 5 x 2 = 10, and OrderOut is set to their sum, 50. OrderChk is sent
            // with the edit as well.
            Ok(Edit("PU_CG_EDIT", new
            {
                OrderID = orderId, UnitID = unitId, OrderIn = 0, OrderOut = 50, OrderDate = "2026-03-05", OrderAbout = "more", OrderChk = 3,
                OrderDetail = new object[] { new { ItemID = 7, DetailID = detailId, DetailPrice = 10, AmountIn = 4 }, new { ItemID = 8, DetailID = 0, DetailPrice = 5, AmountIn = 2 } }
            }));
            var view = View("PU_CG_VIEW", $"{{\"OrderID=\":\"{orderId}\"}}");
            Assert.Equal(50m, (decimal)view["OrderOut"]);
            Assert.Equal("more", (string)view["OrderAbout"]);
            // The supplier total follows the order from 30 to 50.
            Assert.Equal(50m, Dec($"select TotalOrderOut from PuUnit where UnitID={unitId}"));
            // group_concat ordered by ItemID lists item 7 before item 8. The amounts come back as
            // text with four decimals.
            Assert.Equal("4.0000,2.0000", Fx.Sql($"select group_concat(AmountIn order by ItemID) from PuOrderDetail where OrderID={orderId}"));

            // The delete takes the id, the supplier and the order number. It removes the order's
            // lines and takes its whole total off the supplier, bringing TotalOrderOut from 50
            // back to 0.
            Ok(Edit("PU_CG_DELETE", new { OrderID = orderId, UnitID = unitId, OrderNum = (string)added["OrderNum"] }));
            Assert.Empty(Page("PU_CG_PAGE", $"{{\"UnitID=\":\"{unitId}\"}}"));
            Assert.Equal("0", Fx.Sql($"select count(0) from PuOrderDetail where OrderID={orderId}"));
            Assert.Equal(0m, Dec($"select TotalOrderOut from PuUnit where UnitID={unitId}"));
        }

        [Fact]
        public void PurchaseOrderEditChkSetsItsState()
        {
            int orderId = (int)AddCg(AddUnit(Name("PU-CK-")), 0)["OrderID"];
            // The view reports state 4 as written by EDITCHK, and an id of -1 is refused.
            Ok(Edit("PU_CG_EDITCHK", new { OrderID = orderId, OrderChk = 4 }));
            Assert.Equal(4, (int)View("PU_CG_VIEW", $"{{\"OrderID=\":\"{orderId}\"}}")["OrderChk"]);
            Assert.Equal("error", (string)Edit("PU_CG_EDITCHK", new { OrderID = -1, OrderChk = 4 })["statusCode"]);
        }

        [Fact]
        public void PurchaseOrderDetailListsTheOrdersLines()
        {
            int unitId = AddUnit(Name("PU-CD-"));
            // Two lines, 10 x 3 and 2.5 x 2, make 35. A second order for the same supplier also
            // holds item 7, which shows that the detail query keeps to the filtered OrderID.
            int orderId = (int)AddCg(unitId, 35, new { ItemID = 7, DetailPrice = 10, AmountIn = 3 }, new { ItemID = 9, DetailPrice = 2.5, AmountIn = 2 })["OrderID"];
            AddCg(unitId, 1, new { ItemID = 7, DetailPrice = 1, AmountIn = 1 });
            // Descending ItemID puts item 9 first, so lines[0] is the 2.5 x 2 line.
            var lines = Query("PU_CG_CGORDERDETAIL", $"{{\"OrderID=\":\"{orderId}\"}}", "{\"ItemID\":\"desc\"}");
            Assert.Equal(new[] { 9, 7 }, lines.Select(l => (int)l["ItemID"]));
            Assert.Equal(2.5m, (decimal)lines[0]["DetailPrice"]);
            Assert.Equal(2m, (decimal)lines[0]["AmountIn"]);
        }

        [Fact]
        public void PurchaseOrderWhsInPageGivesTheLinesToReceive()
        {
            int orderId = (int)AddCg(AddUnit(Name("PU-WI-")), 30, new { ItemID = 7, DetailPrice = 10, AmountIn = 3 })["OrderID"];
            // WhsIn is written straight into the row, giving the page a received amount to report
            // next to the ordered AmountIn.
            Fx.Sql($"update PuOrderDetail set WhsIn=1 where OrderID={orderId}");
            var row = Assert.Single(Page("PU_CG_WHSINPAGE", $"{{\"OrderID=\":\"{orderId}\"}}"));
            Assert.Equal(7, (int)row["ItemID"]);
            Assert.Equal(3m, (decimal)row["AmountIn"]);
            Assert.Equal(1m, (decimal)row["WhsIn"]);
        }

        [Fact]
        public void SelectOrderNumPicksOrdersOfTheCompany()
        {
            int unitId = AddUnit(Name("PU-S-"));
            string num = (string)AddCg(unitId, 12)["OrderNum"];
            // The order picker, filtered by supplier, returns that supplier's one order with its
            // number and total.
            var row = Assert.Single(Page("PU_CG_SELECTORDERNUM", $"{{\"UnitID=\":\"{unitId}\"}}"));
            Assert.Equal(num, (string)row["OrderNum"]);
            Assert.Equal(12m, (decimal)row["OrderOut"]);
        }

        [Fact]
        public void PurchaseOrderLineRecords()
        {
            int unitId = AddUnit(Name("PU-CL-"));
            int orderId = (int)AddCg(unitId, 30, new { ItemID = 7, DetailPrice = 10, AmountIn = 3 })["OrderID"];
            // A line added on its own names both its order and its supplier.
            Ok(Edit("PU_CGDETAIL_ADD", new { UnitID = unitId, ItemID = 8, OrderID = orderId, DetailPrice = 4, AmountIn = 5 }));
            // Ascending ItemID puts the original line (item 7) first and the added line (item 8)
            // second, so rows[1] is the new line.
            var rows = Page("PU_CGDETAIL_PAGE", $"{{\"OrderID=\":\"{orderId}\"}}", "{\"ItemID\":\"asc\"}");
            Assert.Equal(new[] { 7, 8 }, rows.Select(r => (int)r["ItemID"]));
            int detailId = (int)rows[1]["DetailID"];

            Ok(Edit("PU_CGDETAIL_EDIT", new { DetailID = detailId, DetailPrice = 4, AmountIn = 6 }));
            // The view confirms the new amount of 6 on that line.
            Assert.Equal(6m, (decimal)View("PU_CGDETAIL_VIEW", $"{{\"DetailID=\":\"{detailId}\"}}")["AmountIn"]);

            Ok(Edit("PU_CGDETAIL_DELETE", new { DetailID = detailId }));
            // Only the original line remains after the delete.
            Assert.Single(Page("PU_CGDETAIL_PAGE", $"{{\"OrderID=\":\"{orderId}\"}}"));
        }

        [Fact]
        public void OrderTotalsFollowTheirLines()
        {
            int unitId = AddUnit(Name("PU-TT-"));
            // The order starts with one line of 10 x 3, so the order and the supplier both stand
            // at 30.
            int orderId = (int)AddCg(unitId, 30, new { ItemID = 7, DetailPrice = 10, AmountIn = 3 })["OrderID"];
            // These local functions read the two totals fresh from the database each time they are
            // called.
            decimal OrderOut() => Dec($"select OrderOut from PuOrder where OrderID={orderId}");
            decimal UnitOut() => Dec($"select TotalOrderOut from PuUnit where UnitID={unitId}");

            // Adding a line of 4 x 5 = 20 raises both totals from 30 to 50.
            Ok(Edit("PU_CGDETAIL_ADD", new { UnitID = unitId, ItemID = 8, OrderID = orderId, DetailPrice = 4, AmountIn = 5 }));
            Assert.Equal(50m, OrderOut());
            Assert.Equal(50m, UnitOut());
            int detailId = int.Parse(Fx.Sql($"select DetailID from PuOrderDetail where OrderID={orderId} and ItemID=8"));

            Ok(Edit("PU_CGDETAIL_EDIT", new { DetailID = detailId, DetailPrice = 5, AmountIn = 2 }));   // 20 -> 10
            // The line's 20 becomes 10, so both totals fall by 10 to 40.
            Assert.Equal(40m, OrderOut());
            Assert.Equal(40m, UnitOut());

            // Deleting the line takes its 10 off again, back to 30.
            Ok(Edit("PU_CGDETAIL_DELETE", new { DetailID = detailId }));
            Assert.Equal(30m, OrderOut());
            Assert.Equal(30m, UnitOut());

            // the last line stays: the order is deleted as a whole
            int lastId = int.Parse(Fx.Sql($"select DetailID from PuOrderDetail where OrderID={orderId}"));
            // Only the line for item 7 is left, so this delete must fail.
            Assert.Equal("error", (string)Edit("PU_CGDETAIL_DELETE", new { DetailID = lastId })["statusCode"]);
            Assert.Equal(30m, OrderOut());

            // a return's lines go out and its total comes in
            Ok(Edit("PU_CT_ADD", new { UnitID = unitId, OrderIn = 8, OrderOut = 0, OrderDate = "2026-03-04", UserAdd = "t", OrderAbout = "", OrderDetailJson = new[] { new { ItemID = 7, DetailPrice = 4, AmountOut = 2 } } }));
            // OrderType 2 marks a return. This supplier has exactly one return, so the query gives
            // one id.
            int ctId = int.Parse(Fx.Sql($"select OrderID from PuOrder where UnitID={unitId} and OrderType=2"));
            // A return line of 3 x 1 = 3 raises OrderIn from 8 to 11, and TotalOrderIn follows.
            Ok(Edit("PU_CTDETAIL_ADD", new { UnitID = unitId, ItemID = 9, OrderID = ctId, DetailPrice = 3, AmountOut = 1 }));
            Assert.Equal(11m, Dec($"select OrderIn from PuOrder where OrderID={ctId}"));
            Assert.Equal(11m, Dec($"select TotalOrderIn from PuUnit where UnitID={unitId}"));
            // Return lines move only the In totals, so the purchase total stays at 30.
            Assert.Equal(30m, UnitOut());
        }

        [Fact]
        public void CheckStatesOfNewRecordsComeFromTheCompanysParameters()
        {
            // company 2 (pstId 3): on first use the global states (2) are copied to the company's own list
            int unitId = AddUnit(Name("PU-P-"), 3);
            // pstId 3 makes the add act for company 2. The new supplier gets state 2, and company
            // 2 now has its own PuUnitChk row holding that value.
            Assert.Equal("2", Fx.Sql($"select UnitChk from PuUnit where UnitID={unitId}"));
            Assert.Equal("2", Fx.Sql("select ParameterValue from sysParameter where CorpID=2 and ParameterName='PuUnitChk'"));
            try
            {
                // Replaces company 2's purchase and return parameters with 3 for purchase orders
                // and 0 for returns. The finally block deletes these rows again.
                Fx.Sql("delete from sysParameter where CorpID=2 and ParameterName in ('PuCgChk','PuCtChk');"
                    + "insert into sysParameter (ParameterName,ParameterValue,CorpID) values ('PuCgChk',3,2),('PuCtChk',0,2)");
                // An order with no lines and a total of 1 is enough to see the state taken from
                // PuCgChk.
                Ok(Edit("PU_CG_ADD", new { UnitID = unitId, OrderIn = 0, OrderOut = 1, OrderDate = "2026-03-04", UserAdd = "t", OrderAbout = "", OrderDetailJson = new object[0] }, 3));
                Assert.Equal("3", Fx.Sql($"select OrderChk from PuOrder where UnitID={unitId} and OrderType=1"));

                // a state of 0 means none is set: the return is refused and nothing is written
                var reply = Edit("PU_CT_ADD", new { UnitID = unitId, OrderIn = 1, OrderOut = 0, OrderDate = "2026-03-04", UserAdd = "t", OrderAbout = "", OrderDetailJson = new object[0] }, 3);
                Assert.Equal("error", (string)reply["statusCode"]);
                Assert.Equal("0", Fx.Sql($"select count(0) from PuOrder where UnitID={unitId} and OrderType=2"));
                // Adding both totals catches a return total that was written to either column. The
                // sum must still be just the 1 from the purchase order.
                Assert.Equal(1m, Dec($"select TotalOrderOut+TotalOrderIn from PuUnit where UnitID={unitId}"));
            }
            finally
            {
                // This runs even when an assertion fails, so company 2's parameters do not carry
                // over into later tests.
                Fx.Sql("delete from sysParameter where CorpID=2 and ParameterName in ('PuCgChk','PuCtChk')");
            }
        }

        [Fact]
        public void EachOrderTakesTheNextNumberAndKeepsItsLines()
        {
            int unitId = AddUnit(Name("PU-O-"));
            // Two orders in a row for one supplier must get different numbers from the company
            // counter.
            var first = AddCg(unitId, 10, new { ItemID = 7, DetailPrice = 10, AmountIn = 1 });
            var second = AddCg(unitId, 20, new { ItemID = 8, DetailPrice = 10, AmountIn = 2 });
            Assert.NotEqual((string)first["OrderNum"], (string)second["OrderNum"]);
            // The second order holds only its own line, item 8, and none of the first order's
            // lines.
            Assert.Equal("8", Fx.Sql($"select group_concat(ItemID) from PuOrderDetail where OrderID={(int)second["OrderID"]}"));
        }

        [Fact]
        public void SupplierNameIsTakenOnceAndASupplierWithOrdersStays()
        {
            string name = Name("PU-D-");
            int unitId = AddUnit(name);
            // A second supplier with an existing name is refused.
            Assert.Equal("error", (string)Edit("PU_UNIT_ADD", UnitData(name))["statusCode"]);
            int other = AddUnit(name + "b");
            // Renaming another supplier to a taken name is refused as well.
            Assert.Equal("error", (string)Edit("PU_UNIT_EDIT", UnitData(name, other))["statusCode"]);

            // An order with no lines is enough to tie the supplier down.
            AddCg(unitId, 0);
            // A supplier with orders can't be deleted, and its Deleted flag stays 0.
            Assert.Equal("error", (string)Edit("PU_UNIT_DELETE", new { UnitID = unitId })["statusCode"]);
            Assert.Equal("0", Fx.Sql($"select Deleted from PuUnit where UnitID={unitId}"));
        }

        [Fact]
        public void PurchaseReturnRecords()
        {
            int unitId = AddUnit(Name("PU-R-"));
            // One return line of 4 x 2 = 8, which is also set as OrderIn.
            Ok(Edit("PU_CT_ADD", new { UnitID = unitId, OrderIn = 8, OrderOut = 0, OrderDate = "2026-03-04", UserAdd = "t", OrderAbout = "back", OrderDetailJson = new[] { new { ItemID = 7, DetailPrice = 4, AmountOut = 2 } } }));
            var row = Assert.Single(Page("PU_CT_PAGE", $"{{\"UnitID=\":\"{unitId}\"}}"));
            // Return numbers are CT, the current year and five digits.
            Assert.Matches("^CT" + DateTime.Now.Year + @"\d{5}$", (string)row["OrderNum"]);
            Assert.Equal(2, (int)row["OrderType"]);
            Assert.Equal(8m, (decimal)row["OrderIn"]);
            int orderId = (int)row["OrderID"];
            Assert.Equal(8m, Dec($"select TotalOrderIn from PuUnit where UnitID={unitId}"));
            // The return does not appear on the purchase order page for the same supplier.
            Assert.Empty(Page("PU_CG_PAGE", $"{{\"UnitID=\":\"{unitId}\"}}"));

            int detailId = int.Parse(Fx.Sql($"select DetailID from PuOrderDetail where OrderID={orderId}"));
            // The edit updates the line by DetailID to 4 x 3 = 12 and sets OrderIn to 12. The
            // supplier's TotalOrderIn follows from 8 to 12.
            Ok(Edit("PU_CT_EDIT", new
            {
                OrderID = orderId, UnitID = unitId, OrderIn = 12, OrderOut = 0, OrderDate = "2026-03-05", OrderAbout = "back", OrderChk = 3,
                OrderDetail = new[] { new { ItemID = 7, DetailID = detailId, DetailPrice = 4, AmountOut = 3 } }
            }));
            var view = View("PU_CT_VIEW", $"{{\"OrderID=\":\"{orderId}\"}}");
            Assert.Equal(12m, (decimal)view["OrderIn"]);
            Assert.Equal(3m, Dec($"select AmountOut from PuOrderDetail where DetailID={detailId}"));
            Assert.Equal(12m, Dec($"select TotalOrderIn from PuUnit where UnitID={unitId}"));

            // EDITCHK on a return writes state 4 to its PuOrder row.
            Ok(Edit("PU_CT_EDITCHK", new { OrderID = orderId, OrderChk = 4 }));
            Assert.Equal("4", Fx.Sql($"select OrderChk from PuOrder where OrderID={orderId}"));

            // a return with a warehouse record stays
            Fx.Sql($"insert into WhWhs (UnitID,LinkNum,CorpID) values ({unitId},'{(string)row["OrderNum"]}',1)");
            // While a WhWhs row links to the return by its number, the delete is refused. The row
            // is removed straight after so that the second delete goes through.
            Assert.Equal("error", (string)Edit("PU_CT_DELETE", new { OrderID = orderId, UnitID = unitId, OrderNum = (string)row["OrderNum"] })["statusCode"]);
            Fx.Sql($"delete from WhWhs where UnitID={unitId}");
            Ok(Edit("PU_CT_DELETE", new { OrderID = orderId, UnitID = unitId, OrderNum = (string)row["OrderNum"] }));
            Assert.Empty(Page("PU_CT_PAGE", $"{{\"UnitID=\":\"{unitId}\"}}"));
            // The delete takes the return's 12 off TotalOrderIn, back to 0.
            Assert.Equal(0m, Dec($"select TotalOrderIn from PuUnit where UnitID={unitId}"));
        }

        [Fact]
        public void PurchaseReturnDetailNumMapAndWhsOutPage()
        {
            int unitId = AddUnit(Name("PU-RD-"));
            // Two lines, 4 x 2 and 3 x 1, give the 11 that is set as OrderIn.
            Ok(Edit("PU_CT_ADD", new { UnitID = unitId, OrderIn = 11, OrderOut = 0, OrderDate = "2026-03-04", UserAdd = "t", OrderAbout = "", OrderDetailJson = new[] { new { ItemID = 7, DetailPrice = 4, AmountOut = 2 }, new { ItemID = 9, DetailPrice = 3, AmountOut = 1 } } }));
            // The number map gives the supplier's single return with its id and number.
            var map = Assert.Single(Query("PU_CT_CTORDERNUMMAP", $"{{\"UnitID=\":\"{unitId}\"}}"));
            int orderId = (int)map["OrderID"];
            Assert.StartsWith("CT", (string)map["OrderNum"]);

            // Ascending ItemID lists item 7 and then item 9, so the amounts read 2 and then 1.
            var lines = Query("PU_CT_CTORDERDETAIL", $"{{\"OrderID=\":\"{orderId}\"}}", "{\"ItemID\":\"asc\"}");
            Assert.Equal(new[] { 2m, 1m }, lines.Select(l => (decimal)l["AmountOut"]));

            var page = Page("PU_CT_WHSOUTPAGE", $"{{\"OrderID=\":\"{orderId}\"}}", "{\"ItemID\":\"asc\"}");
            Assert.Equal(new[] { 7, 9 }, page.Select(l => (int)l["ItemID"]));
            // Nothing has been recorded as shipped, so WhsOut on the first line is 0.
            Assert.Equal(0m, (decimal)page[0]["WhsOut"]);
        }

        [Fact]
        public void PurchaseReturnLineRecords()
        {
            int unitId = AddUnit(Name("PU-RL-"));
            Ok(Edit("PU_CT_ADD", new { UnitID = unitId, OrderIn = 8, OrderOut = 0, OrderDate = "2026-03-04", UserAdd = "t", OrderAbout = "", OrderDetailJson = new[] { new { ItemID = 7, DetailPrice = 4, AmountOut = 2 } } }));
            // This supplier has only the return, so selecting by UnitID alone gives its id.
            int orderId = int.Parse(Fx.Sql($"select OrderID from PuOrder where UnitID={unitId}"));
            // A line of 3 x 1 = 3 raises OrderIn from 8 to 11.
            Ok(Edit("PU_CTDETAIL_ADD", new { UnitID = unitId, ItemID = 9, OrderID = orderId, DetailPrice = 3, AmountOut = 1 }));
            var rows = Page("PU_CTDETAIL_PAGE", $"{{\"OrderID=\":\"{orderId}\"}}", "{\"ItemID\":\"asc\"}");
            Assert.Equal(new[] { 7, 9 }, rows.Select(r => (int)r["ItemID"]));
            int detailId = (int)rows[1]["DetailID"];

            // Editing the line to 3 x 2 = 6 raises OrderIn by 3 more, to 14.
            Ok(Edit("PU_CTDETAIL_EDIT", new { DetailID = detailId, DetailPrice = 3, AmountOut = 2 }));
            Assert.Equal(2m, (decimal)View("PU_CTDETAIL_VIEW", $"{{\"DetailID=\":\"{detailId}\"}}")["AmountOut"]);
            Assert.Equal(14m, Dec($"select OrderIn from PuOrder where OrderID={orderId}"));

            // Deleting that line takes its 6 off, leaving the first line's 8.
            Ok(Edit("PU_CTDETAIL_DELETE", new { DetailID = detailId }));
            Assert.Single(Page("PU_CTDETAIL_PAGE", $"{{\"OrderID=\":\"{orderId}\"}}"));
            Assert.Equal(8m, Dec($"select OrderIn from PuOrder where OrderID={orderId}"));
        }

        [Fact]
        public void AmountsOfMoreThanSevenDigitsKeepTheirCents()
        {
            // Every path below checks that amounts with eight integer digits keep both decimals,
            // on the order, its lines and the supplier.
            int unitId = AddUnit(Name("PU-BIG-"));

            // purchase order: its total, its lines and the supplier's total
            int cgId = (int)AddCg(unitId, 12345678.91m, new { ItemID = 7, DetailPrice = 1234567.89m, AmountIn = 1 })["OrderID"];
            Assert.Equal(12345678.91m, Dec($"select OrderOut from PuOrder where OrderID={cgId}"));
            Assert.Equal(1234567.89m, Dec($"select DetailPrice from PuOrderDetail where OrderID={cgId}"));
            Assert.Equal(12345678.91m, Dec($"select TotalOrderOut from PuUnit where UnitID={unitId}"));
            int cgLine = int.Parse(Fx.Sql($"select DetailID from PuOrderDetail where OrderID={cgId}"));
            // The edit replaces the order total with 23456789.12 and the line price with
            // 2345678.91, and the supplier total follows the new order total.
            Ok(Edit("PU_CG_EDIT", new
            {
                OrderID = cgId, UnitID = unitId, OrderIn = 0, OrderOut = 23456789.12m, OrderDate = "2026-03-05", OrderAbout = "", OrderChk = 1,
                OrderDetail = new object[] { new { ItemID = 7, DetailID = cgLine, DetailPrice = 2345678.91m, AmountIn = 1 } }
            }));
            Assert.Equal(23456789.12m, Dec($"select OrderOut from PuOrder where OrderID={cgId}"));
            Assert.Equal(2345678.91m, Dec($"select DetailPrice from PuOrderDetail where DetailID={cgLine}"));
            Assert.Equal(23456789.12m, Dec($"select TotalOrderOut from PuUnit where UnitID={unitId}"));
            // Adding a line of 1234567.89 x 1 gives 23456789.12 + 1234567.89 = 24691357.01.
            Ok(Edit("PU_CGDETAIL_ADD", new { UnitID = unitId, ItemID = 8, OrderID = cgId, DetailPrice = 1234567.89m, AmountIn = 1 }));
            Assert.Equal(24691357.01m, Dec($"select OrderOut from PuOrder where OrderID={cgId}"));
            int cgLine2 = int.Parse(Fx.Sql($"select DetailID from PuOrderDetail where OrderID={cgId} and ItemID=8"));
            // Lowering that line by one cent, to 1234567.88, brings the order and the supplier to
            // 24691357.00.
            Ok(Edit("PU_CGDETAIL_EDIT", new { DetailID = cgLine2, DetailPrice = 1234567.88m, AmountIn = 1 }));
            Assert.Equal(24691357.00m, Dec($"select OrderOut from PuOrder where OrderID={cgId}"));
            Assert.Equal(24691357.00m, Dec($"select TotalOrderOut from PuUnit where UnitID={unitId}"));

            // purchase return: the same
            Ok(Edit("PU_CT_ADD", new { UnitID = unitId, OrderIn = 12345678.91m, OrderOut = 0, OrderDate = "2026-03-04", UserAdd = "t", OrderAbout = "", OrderDetailJson = new[] { new { ItemID = 7, DetailPrice = 1234567.89m, AmountOut = 1 } } }));
            int ctId = int.Parse(Fx.Sql($"select OrderID from PuOrder where UnitID={unitId} and OrderType=2"));
            Assert.Equal(12345678.91m, Dec($"select OrderIn from PuOrder where OrderID={ctId}"));
            Assert.Equal(1234567.89m, Dec($"select DetailPrice from PuOrderDetail where OrderID={ctId}"));
            Assert.Equal(12345678.91m, Dec($"select TotalOrderIn from PuUnit where UnitID={unitId}"));
            int ctLine = int.Parse(Fx.Sql($"select DetailID from PuOrderDetail where OrderID={ctId}"));
            Ok(Edit("PU_CT_EDIT", new
            {
                OrderID = ctId, UnitID = unitId, OrderIn = 23456789.12m, OrderOut = 0, OrderDate = "2026-03-05", OrderAbout = "", OrderChk = 1,
                OrderDetail = new[] { new { ItemID = 7, DetailID = ctLine, DetailPrice = 2345678.91m, AmountOut = 1 } }
            }));
            Assert.Equal(23456789.12m, Dec($"select OrderIn from PuOrder where OrderID={ctId}"));
            Assert.Equal(2345678.91m, Dec($"select DetailPrice from PuOrderDetail where DetailID={ctLine}"));
            Assert.Equal(23456789.12m, Dec($"select TotalOrderIn from PuUnit where UnitID={unitId}"));
            // 23456789.12 + 1234567.89 = 24691357.01 on the return's OrderIn.
            Ok(Edit("PU_CTDETAIL_ADD", new { UnitID = unitId, ItemID = 9, OrderID = ctId, DetailPrice = 1234567.89m, AmountOut = 1 }));
            Assert.Equal(24691357.01m, Dec($"select OrderIn from PuOrder where OrderID={ctId}"));
            int ctLine2 = int.Parse(Fx.Sql($"select DetailID from PuOrderDetail where OrderID={ctId} and ItemID=9"));
            // One cent off the added line leaves 24691357.00 on both the return and the supplier.
            Ok(Edit("PU_CTDETAIL_EDIT", new { DetailID = ctLine2, DetailPrice = 1234567.88m, AmountOut = 1 }));
            Assert.Equal(24691357.00m, Dec($"select OrderIn from PuOrder where OrderID={ctId}"));
            Assert.Equal(24691357.00m, Dec($"select TotalOrderIn from PuUnit where UnitID={unitId}"));

            // deleting the orders takes their whole totals off the supplier's
            Ok(Edit("PU_CT_DELETE", new { OrderID = ctId, UnitID = unitId, OrderNum = Fx.Sql($"select OrderNum from PuOrder where OrderID={ctId}") }));
            Ok(Edit("PU_CG_DELETE", new { OrderID = cgId, UnitID = unitId, OrderNum = Fx.Sql($"select OrderNum from PuOrder where OrderID={cgId}") }));
            // Both supplier totals fall to 0, so each delete took off its order's whole current
            // total, added lines included.
            Assert.Equal(0m, Dec($"select TotalOrderIn from PuUnit where UnitID={unitId}"));
            Assert.Equal(0m, Dec($"select TotalOrderOut from PuUnit where UnitID={unitId}"));
        }
    }
}
