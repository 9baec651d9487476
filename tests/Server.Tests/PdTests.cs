/*
 * Drives the production services end to end through Client.Call: plans, their copied materials and
 * work steps, processing and outsourcing orders, and acceptances with their piece rows. Results
 * are checked both in replies and directly in the tables with Fx.Sql. Item seeds a producible item
 * whose material and work-step ids derive from its own id, and AddPlan turns that item into a plan
 * and returns the plan's id and number. AddProcess hangs orders on that number, and AddAccept
 * records acceptances against a process found by its number. Each test uses its own item-id range
 * so that tests sharing the database do not see each other's rows, and calls made without Corp2
 * act for company 1.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Server.Tests
{
    /// <summary>Production: plans, their work steps and documents, processing and outsourcing orders, acceptance.</summary>
    public class PdTests : ServerTest
    {
        public PdTests(ServerFixture fixture) : base(fixture) { }

        /// <summary>
        /// Identity fields of a company-2 user. With puts them ahead of a call's own fields, so the
        /// same service call runs as the other company.
        /// </summary>
        private static readonly (string, object)[] Corp2 = { ("pstId", 3), ("loginCode", "LC-0003"), ("corpId", 2) };

        /// <summary>An item to produce with one material and one work step (WorkID = itemId + 1).</summary>
        private void Item(int itemId, int corp = 1)
        {
            // The Corp row is inserted only when missing, so repeated company-2 items don't
            // collide. For itemId 970100, the material is 970102 at amount 2 and the work step is
            // 970101 at prices 1.5 and 0.5; the plan test later finds these values copied.
            Fx.Sql($"insert into Corp (CorpID) select {corp} from dual where not exists (select 1 from Corp where CorpID={corp}); " +
                   $"insert into WhItem (ItemID, CorpID, ProduceBoms, ProduceBows, isProduce, Deleted) values ({itemId}, {corp}, 1, 1, 1, 0); " +
                   $"insert into WhItemBom (ItemID, BomItemID, BomAmount, isLimit, CorpID) values ({itemId}, {itemId + 2}, 2, 1, {corp}); " +
                   $"insert into WhItemBow (ItemID, WorkID, DeptID, UnitID, BowPriceIn, BowPriceBad, CorpID) values ({itemId}, {itemId + 1}, 5, 0, 1.5, 0.5, {corp})");
        }

        /// <summary>
        /// Serializes an anonymous object or dictionary into the JSON text the services read. A
        /// dictionary key such as "PlanID=" carries the operator, so { ["PlanID="] = 5 } becomes
        /// {"PlanID=":5}.
        /// </summary>
        private static (string, object) Data(object record) => ("data", JsonConvert.SerializeObject(record));
        private static (string, object) Where(object where) => ("strWhere", JsonConvert.SerializeObject(where));
        /// <summary>
        /// The user fields come first and the call's own fields follow.
        /// </summary>
        private static (string, object)[] With((string, object)[] user, params (string, object)[] fields) => user.Concat(fields).ToArray();

        private JObject Call(string type, string root, (string, object)[] user, params (string, object)[] fields) => Client.Call(type, root, With(user, fields));

        private (int id, string num) AddPlan(int itemId, params (string, object)[] user)
        {
            // Fails the test unless the add succeeds. The reply message is itself a JSON string
            // holding the new PlanID and PlanNum.
            var reply = Call("PD_PLAN_ADD", "EditRequest", user, Data(new { ItemID = itemId, PlanOrder = 100, PlanStart = "2026-03-01", PlanEnd = "2026-03-31", PlanAbout = "pd plan", UserAdd = "pd" }));
            Assert.Equal("ok", (string)reply["statusCode"]);
            var m = JObject.Parse((string)reply["message"]);
            return ((int)m["PlanID"], (string)m["PlanNum"]);
        }

        /// <summary>Adds a processing (PD_PROCESS_ADD) or outsourcing (PD_OEM_ADD) order of the plan for the item's work step.</summary>
        private JObject AddProcess(string type, string planNum, int itemId, params (string, object)[] user) =>
            Call(type, "EditRequest", user, Data(new { PlanNum = planNum, ItemID = itemId, WorkID = itemId + 1, DeptID = 5, UnitID = 77, ProcessPriceIn = 2, ProcessPriceBad = 1, ProcessAmount = 50 }));

        /// <summary>
        /// Asks for the first 20 rows, enough for every filter these tests use, while View sends
        /// only the condition.
        /// </summary>
        private JArray Page(string type, object where, params (string, object)[] user) =>
            Rows(Call(type, "PageRequest", user, ("pageIndex", 1), ("pageSize", 20), Where(where)));

        private JArray View(string type, object where) => Rows(Client.Call(type, "ViewRequest", Where(where)));

        /// <summary>
        /// Returns the newest number among a plan's company-1 processes of the given type, picked
        /// by the highest ProcessID. Type 1 is processing and type 2 is outsourcing, as the OEM
        /// test shows.
        /// </summary>
        private string ProcessNum(string planNum, int type) => Fx.Sql($"select ProcessNum from PdProcess where PlanNum='{planNum}' and ProcessType={type} and CorpID=1 order by ProcessID desc limit 1");
        private string ProcessID(string processNum) => Fx.Sql($"select ProcessID from PdProcess where ProcessNum='{processNum}' and CorpID=1");

        [Fact]
        public void PlanRecordsCopyTheItemsMaterialsAndWork()
        {
            Item(970100);
            var (id, num) = AddPlan(970100);
            // A plan number is SC, then the current year, then five digits.
            Assert.Matches("^SC" + DateTime.Now.Year + @"\d{5}$", num);
            // Fx.Sql joins columns with tabs. The two counts confirm one copied material row and
            // one copied work-step row, carrying Item's ids, amount and price.
            Assert.Equal("1\t1", Fx.Sql($"select (select count(0) from PdPlanBom where PlanID={id} and BomItemID=970102 and BomAmount=2), (select count(0) from PdPlanBow where PlanID={id} and WorkID=970101 and BowPriceIn=1.5)"));

            var row = Assert.Single(Page("PD_PLAN_PAGE", new Dictionary<string, object> { ["PlanID="] = id }));
            Assert.Equal(num, (string)row["PlanNum"]);
            Assert.Equal(100m, (decimal)row["PlanOrder"]);

            var reply = Client.Call("PD_PLAN_EDIT", "EditRequest", Data(new { PlanID = id, PlanChk = 3, PlanOrder = 120, PlanStart = "2026-03-02", PlanEnd = "2026-04-30", PlanAbout = "edited" }));
            Assert.Equal("ok", (string)reply["statusCode"]);
            row = Assert.Single(View("PD_PLAN_VIEW", new Dictionary<string, object> { ["PlanID="] = id }));
            Assert.Equal(120m, (decimal)row["PlanOrder"]);
            Assert.Equal("edited", (string)row["PlanAbout"]);
            Assert.Equal(3, (int)row["PlanChk"]);

            reply = Client.Call("PD_PLAN_DELETE", "EditRequest", Data(new { PlanID = id, PlanNum = num }));
            Assert.Equal("ok", (string)reply["statusCode"]);
            Assert.Empty(View("PD_PLAN_VIEW", new Dictionary<string, object> { ["PlanID="] = id }));
            // Deleting the plan also removes its copied material and work rows, so the two counts
            // sum to 0.
            Assert.Equal("0", Fx.Sql($"select (select count(0) from PdPlanBom where PlanID={id}) + (select count(0) from PdPlanBow where PlanID={id})"));
        }

        [Fact]
        public void PlanNumListsThePlansNumbersAndQuantities()
        {
            Item(970200);
            var (id, num) = AddPlan(970200);
            var row = Assert.Single(Page("PD_PLAN_PLANNUM", new Dictionary<string, object> { ["PlanNum="] = "'" + num + "'" }));
            Assert.Equal(id, (int)row["PlanID"]);
            Assert.Equal(970200, (int)row["ItemID"]);
            Assert.Equal(100m, (decimal)row["PlanOrder"]);
            // The same number without quotes finds the row as well.
            Assert.Single(Page("PD_PLAN_PLANNUM", new Dictionary<string, object> { ["PlanNum="] = num })); // the value is data, not SQL
        }

        [Fact]
        public void PlanCheckStatesDecideWhatIsOfferedToProduce()
        {
            // a new plan starts in the company's PdPlanChk state (the global 2 = waiting for audit, copied to the company)
            Item(970300);
            var (id, num) = AddPlan(970300);
            // A new plan's state equals the company-1 parameter, which reads 2 once the add has
            // run.
            Assert.Equal("2", Fx.Sql($"select PlanChk from PdPlan where PlanID={id}"));
            Assert.Equal("2", Fx.Sql("select ParameterValue from sysParameter where ParameterName='PdPlanChk' and CorpID=1"));

            // SelectNum offers only plans in production (3); EditChk moves the state
            var where = new Dictionary<string, object> { ["PlanNum="] = "'" + num + "'" };
            // At state 2 the plan is not offered; after EDITCHK moves it to 3 it is, and an extra
            // PlanChk=4 condition excludes it again.
            Assert.Empty(Page("PD_PLAN_SELECTNUM", where));
            var reply = Client.Call("PD_PLAN_EDITCHK", "EditRequest", Data(new { PlanID = id, PlanChk = 3 }));
            Assert.Equal("ok", (string)reply["statusCode"]);
            var row = Assert.Single(Page("PD_PLAN_SELECTNUM", where));
            Assert.Equal(id, (int)row["PlanID"]);
            Assert.Empty(Page("PD_PLAN_SELECTNUM", new Dictionary<string, object> { ["PlanNum="] = "'" + num + "'", ["PlanChk="] = 4 }));

            // another company's plan is not changed
            reply = Call("PD_PLAN_EDITCHK", "EditRequest", Corp2, Data(new { PlanID = id, PlanChk = 4 }));
            // The company-2 call fails and the state stays at 3.
            Assert.Equal("error", (string)reply["statusCode"]);
            Assert.Equal("3", Fx.Sql($"select PlanChk from PdPlan where PlanID={id}"));
        }

        [Fact]
        public void CompanyParametersSetTheStartingStatesAndZeroRefusesTheAdd()
        {
            Item(970400, 2);
            // Running the delete before seeding makes a rerun start clean, even if an earlier run
            // stopped before the final reset.
            const string reset = "delete from sysParameter where CorpID=2 and ParameterName in ('PdPlanChk', 'PdProcessChk', 'PdOemChk'); ";
            Fx.Sql(reset + "insert into sysParameter (ParameterName, ParameterValue, CorpID) values ('PdPlanChk', 3, 2), ('PdProcessChk', 4, 2), ('PdOemChk', 1, 2)");
            var (id, num) = AddPlan(970400, Corp2);
            Assert.Equal("3", Fx.Sql($"select PlanChk from PdPlan where PlanID={id}"));
            Assert.Equal("ok", (string)AddProcess("PD_PROCESS_ADD", num, 970400, Corp2)["statusCode"]);
            Assert.Equal("ok", (string)AddProcess("PD_OEM_ADD", num, 970400, Corp2)["statusCode"]);
            // Rows come back ordered by type, separated by a newline. The processing order (type
            // 1) starts at 4 from PdProcessChk and the outsourcing order (type 2) starts at 1 from
            // PdOemChk, just as the plan started at 3 from PdPlanChk.
            Assert.Equal("1\t4\n2\t1", Fx.Sql($"select ProcessType, ProcessChk from PdProcess where PlanNum='{num}' and CorpID=2 order by ProcessType"));

            // A parameter of 0 makes the add of that kind fail; PdProcessChk keeps its 4 and is
            // not tried here.
            Fx.Sql("update sysParameter set ParameterValue=0 where CorpID=2 and ParameterName in ('PdPlanChk', 'PdOemChk')");
            var reply = Call("PD_PLAN_ADD", "EditRequest", Corp2, Data(new { ItemID = 970400, PlanOrder = 1, PlanStart = "2026-03-01", PlanEnd = "2026-03-31", PlanAbout = "", UserAdd = "pd" }));
            Assert.Equal("error", (string)reply["statusCode"]);
            Assert.Contains("没有找到对应状态数据", (string)reply["message"]);
            reply = AddProcess("PD_OEM_ADD", num, 970400, Corp2);
            Assert.Equal("error", (string)reply["statusCode"]);
            // Only the first plan exists for this item, so the refused add stored nothing.
            Assert.Equal("1", Fx.Sql($"select count(0) from PdPlan where ItemID=970400"));
            Fx.Sql(reset);
        }

        [Fact]
        public void PlanBowRecords()
        {
            Item(970500);
            var (id, num) = AddPlan(970500);
            var reply = Client.Call("PD_PLANBOW_ADD", "EditRequest", Data(new { PlanID = id, WorkID = 970509, DeptID = 6, UnitID = 0, BowPriceIn = 3, BowPriceBad = 1, BowAmount = 40 }));
            Assert.Equal("ok", (string)reply["statusCode"]);
            var rows = Page("PD_PLANBOW_PAGE", new Dictionary<string, object> { ["PlanID="] = id });
            // The page lists the added step 970509 before step 970501 copied from the item, so
            // rows[0] is the added one.
            Assert.Equal(new[] { 970509, 970501 }, rows.Select(r => (int)r["WorkID"]));
            int bowId = (int)rows[0]["BowID"];
            Assert.Equal(40m, (decimal)rows[0]["BowAmount"]);

            // the same work step twice in a plan would count acceptances twice
            reply = Client.Call("PD_PLANBOW_ADD", "EditRequest", Data(new { PlanID = id, WorkID = 970509, DeptID = 6, UnitID = 0, BowPriceIn = 3, BowPriceBad = 1, BowAmount = 40 }));
            Assert.Equal("error", (string)reply["statusCode"]);

            // The edit moves the step to unit 9 and amount 45, which the view then shows.
            reply = Client.Call("PD_PLANBOW_EDIT", "EditRequest", Data(new { BowID = bowId, DeptID = 7, UnitID = 9, BowPriceIn = 4, BowPriceBad = 2, BowAmount = 45 }));
            Assert.Equal("ok", (string)reply["statusCode"]);
            var row = Assert.Single(View("PD_PLANBOW_VIEW", new Dictionary<string, object> { ["BowID="] = bowId }));
            Assert.Equal(45m, (decimal)row["BowAmount"]);
            Assert.Equal(9, (int)row["UnitID"]);

            // acceptances of a process on the added step count on it
            Client.Call("PD_PROCESS_ADD", "EditRequest", Data(new { PlanNum = num, ItemID = 970500, WorkID = 970509, DeptID = 7, UnitID = 9, ProcessPriceIn = 4, ProcessPriceBad = 2, ProcessAmount = 45 }));
            // An acceptance of 8 good and 2 bad on a process for step 970509 must appear as that
            // plan step's BowIn and BowBad.
            Assert.Equal("ok", (string)AddAccept(ProcessNum(num, 1), "2026-03-10", 8, 2)["statusCode"]);
            row = Assert.Single(View("PD_PLANBOW_VIEW", new Dictionary<string, object> { ["BowID="] = bowId }));
            Assert.Equal("8 2", $"{(decimal)row["BowIn"]:0} {(decimal)row["BowBad"]:0}");

            reply = Client.Call("PD_PLANBOW_DELETE", "EditRequest", Data(new { BowID = bowId }));
            Assert.Equal("ok", (string)reply["statusCode"]);
            // After the delete, only the step copied from the item remains.
            Assert.Single(Page("PD_PLANBOW_PAGE", new Dictionary<string, object> { ["PlanID="] = id }));
        }

        [Fact]
        public void PlanWhsPagesThePlansWarehouseDocuments()
        {
            Item(970600);
            var (_, num) = AddPlan(970600);
            // Inserts a warehouse document whose LinkNum is the plan number; PLANWHS pages
            // documents by that link.
            Fx.Sql($"insert into WhWhs (WhsNum, WhsDate, WhsType, WhsChk, CashIn, LinkNum, CorpID) values ('SCRK-970600', '2026-03-05', 7, 2, 12.5, '{num}', 1)");
            var row = Assert.Single(Page("PD_PLANWHS_PAGE", new Dictionary<string, object> { ["LinkNum="] = "'" + num + "'" }));
            Assert.Equal("SCRK-970600", (string)row["WhsNum"]);
            Assert.Equal(12.5m, (decimal)row["CashIn"]);

            // a plan with warehouse documents is not deleted
            var reply = Client.Call("PD_PLAN_DELETE", "EditRequest", Data(new { PlanID = 0, PlanNum = num }));
            Assert.Equal("error", (string)reply["statusCode"]);
        }

        [Fact]
        public void ProcessRecordsNumberedWithinThePlan()
        {
            Item(970700);
            var (_, num) = AddPlan(970700);
            // Two processing orders on one plan are numbered with the plan number plus -001 and
            // -002, and the page lists the newer one first.
            Assert.Equal("ok", (string)AddProcess("PD_PROCESS_ADD", num, 970700)["statusCode"]);
            Assert.Equal("ok", (string)AddProcess("PD_PROCESS_ADD", num, 970700)["statusCode"]);
            var rows = Page("PD_PROCESS_PAGE", new Dictionary<string, object> { ["PlanNum="] = "'" + num + "'" });
            Assert.Equal(new[] { num + "-002", num + "-001" }, rows.Select(r => (string)r["ProcessNum"]));
            // A new company-1 processing order starts at state 2.
            Assert.Equal(2, (int)rows[0]["ProcessChk"]);
            int id = (int)rows[0]["ProcessID"];

            var reply = Client.Call("PD_PROCESS_EDIT", "EditRequest", Data(new { ProcessID = id, ProcessChk = 3, ProcessPriceIn = 2.5, ProcessPriceBad = 1.5, ProcessAmount = 60 }));
            Assert.Equal("ok", (string)reply["statusCode"]);
            var row = Assert.Single(View("PD_PROCESS_VIEW", new Dictionary<string, object> { ["ProcessID="] = id }));
            Assert.Equal(60m, (decimal)row["ProcessAmount"]);
            Assert.Equal(3, (int)row["ProcessChk"]);
            Assert.Equal(1, (int)row["ProcessType"]);

            // The delete names the order by both its id and its number.
            reply = Client.Call("PD_PROCESS_DELETE", "EditRequest", Data(new { ProcessID = id, ProcessNum = num + "-002" }));
            Assert.Equal("ok", (string)reply["statusCode"]);
            Assert.Single(Page("PD_PROCESS_PAGE", new Dictionary<string, object> { ["PlanNum="] = "'" + num + "'" }));
        }

        [Fact]
        public void ProcessSelectNumAndEditChk()
        {
            Item(970800);
            var (_, num) = AddPlan(970800);
            AddProcess("PD_PROCESS_ADD", num, 970800);
            string pnum = ProcessNum(num, 1);
            var row = Assert.Single(Page("PD_PROCESS_SELECTNUM", new Dictionary<string, object> { ["PlanNum="] = "'" + num + "'" }));
            Assert.Equal(pnum, (string)row["ProcessNum"]);
            // The offered row carries the order's work step, 970801, which is the item id plus 1.
            Assert.Equal(970801, (int)row["WorkID"]);

            var reply = Client.Call("PD_PROCESS_EDITCHK", "EditRequest", Data(new { ProcessID = (int)row["ProcessID"], ProcessChk = 4 }));
            Assert.Equal("ok", (string)reply["statusCode"]);
            Assert.Equal("4", Fx.Sql($"select ProcessChk from PdProcess where ProcessNum='{pnum}'"));
            // ProcessID 0 matches no process, so the state change is refused.
            reply = Client.Call("PD_PROCESS_EDITCHK", "EditRequest", Data(new { ProcessID = 0, ProcessChk = 4 }));
            Assert.Equal("error", (string)reply["statusCode"]);
        }

        [Fact]
        public void OemRecordsAreProcessesOfTypeTwo()
        {
            Item(970900);
            var (_, num) = AddPlan(970900);
            // The processing order comes first, so the outsourcing order gets -002: both kinds
            // share one numbering within a plan.
            AddProcess("PD_PROCESS_ADD", num, 970900);
            Assert.Equal("ok", (string)AddProcess("PD_OEM_ADD", num, 970900)["statusCode"]);
            var where = new Dictionary<string, object> { ["PlanNum="] = "'" + num + "'" };
            // The OEM and PROCESS pages each show only their own type, while OEM SELECTNUM offers
            // both of the plan's orders.
            var row = Assert.Single(Page("PD_OEM_PAGE", where));
            Assert.Equal(num + "-002", (string)row["ProcessNum"]);
            Assert.Equal(num + "-001", (string)Assert.Single(Page("PD_PROCESS_PAGE", where))["ProcessNum"]);
            int id = (int)row["ProcessID"];
            Assert.Equal(2, Page("PD_OEM_SELECTNUM", where).Count);

            var view = Assert.Single(View("PD_OEM_VIEW", new Dictionary<string, object> { ["ProcessID="] = id }));
            Assert.Equal(2, (int)view["ProcessType"]);
            Assert.Equal(77, (int)view["UnitID"]);
            // An outsourcing order also starts at state 2 and keeps the unit 77 that AddProcess
            // sends.
            Assert.Equal(2, (int)view["ProcessChk"]);

            var reply = Client.Call("PD_OEM_EDIT", "EditRequest", Data(new { ProcessID = id, ProcessChk = 3, ProcessPriceIn = 9, ProcessPriceBad = 0, ProcessAmount = 30 }));
            Assert.Equal("ok", (string)reply["statusCode"]);
            reply = Client.Call("PD_OEM_EDITCHK", "EditRequest", Data(new { ProcessID = id, ProcessChk = 4 }));
            Assert.Equal("ok", (string)reply["statusCode"]);
            // The table returns amounts and prices with four decimals, and the state set by
            // EDITCHK after the edit stands.
            Assert.Equal("30.0000\t9.0000\t4", Fx.Sql($"select ProcessAmount, ProcessPriceIn, ProcessChk from PdProcess where ProcessID={id}"));

            reply = Client.Call("PD_OEM_DELETE", "EditRequest", Data(new { ProcessID = id, ProcessNum = num + "-002" }));
            Assert.Equal("ok", (string)reply["statusCode"]);
            Assert.Empty(Page("PD_OEM_PAGE", where));
        }

        /// <summary>
        /// Records an acceptance of accIn good and bad defective pieces for the given process
        /// number. It sends one piece row for worker 31 with the same quantities and a second,
        /// all-zero row with HrID 0. That second row is not stored, since two acceptances below
        /// leave only two PdPiece rows.
        /// </summary>
        private JObject AddAccept(string pnum, string date, decimal accIn, decimal bad) =>
            Client.Call("PD_ACCEPT_ADD", "EditRequest", Data(new
            {
                ProcessID = int.Parse(ProcessID(pnum)), ProcessNum = pnum, AcceptDate = date, AcceptIn = accIn, AcceptBad = bad, AcceptAbout = "pd accept", UserAdd = "pd",
                PdPieceJson = new[] { new { HrID = 31, PieceAbout = "", PiecePriceIn = 2, PieceIn = accIn, PiecePriceBad = 1, PieceBad = bad }, new { HrID = 0, PieceAbout = "", PiecePriceIn = 0, PieceIn = 0m, PiecePriceBad = 0, PieceBad = 0m } }
            }));

        [Fact]
        public void AcceptRecords()
        {
            Item(971000);
            var (_, num) = AddPlan(971000);
            AddProcess("PD_PROCESS_ADD", num, 971000);
            string pnum = ProcessNum(num, 1);
            Assert.Equal("ok", (string)AddAccept(pnum, "2026-03-10", 10, 1)["statusCode"]);
            var row = Assert.Single(Page("PD_ACCEPT_PAGE", new Dictionary<string, object> { ["ProcessNum="] = "'" + pnum + "'" }));
            Assert.Equal(num, (string)row["PlanNum"]);
            // The page row takes its plan number and work step, 971001, from the accepted process.
            Assert.Equal(971001, (int)row["WorkID"]);
            Assert.Equal(10m, (decimal)row["AcceptIn"]);
            int id = (int)row["AcceptID"];

            var reply = Client.Call("PD_ACCEPT_EDIT", "EditRequest", Data(new
            {
                AcceptID = id, ProcessNum = pnum, PlanNum = num, AcceptDate = "2026-03-10", AcceptIn = 7, AcceptBad = 2, AcceptAbout = "edited", ItemID = 971000, WorkID = 971001, UserAdd = "pd",
                PdPieceJson = new[] { new { HrID = 31, PieceID = 1, PieceAbout = "", PiecePriceIn = 2, PieceIn = 7, PiecePriceBad = 1, PieceBad = 2 } }
            }));
            Assert.Equal("ok", (string)reply["statusCode"]);
            row = Assert.Single(View("PD_ACCEPT_VIEW", new Dictionary<string, object> { ["AcceptID="] = id }));
            Assert.Equal(7m, (decimal)row["AcceptIn"]);
            Assert.Equal("edited", (string)row["AcceptAbout"]);

            reply = Client.Call("PD_ACCEPT_DELETE", "EditRequest", Data(new { AcceptID = id }));
            Assert.Equal("ok", (string)reply["statusCode"]);
            Assert.Empty(View("PD_ACCEPT_VIEW", new Dictionary<string, object> { ["AcceptID="] = id }));
        }

        [Fact]
        public void AcceptanceMovesTheProcessesAndThePlansWorkQuantities()
        {
            Item(971100);
            var (planId, num) = AddPlan(971100);
            AddProcess("PD_PROCESS_ADD", num, 971100);
            string pnum = ProcessNum(num, 1);
            // Reads, as one tab-separated row, the process totals, the plan step's totals and the
            // number of piece rows for the process.
            string Quantities() => Fx.Sql($"select p.ProcessIn, p.ProcessBad, b.BowIn, b.BowBad, (select count(0) from PdPiece where ProcessNum='{pnum}' and CorpID=1) from PdProcess p, PdPlanBow b where p.ProcessNum='{pnum}' and b.PlanID={planId} and b.WorkID=971101");

            Assert.Equal("ok", (string)AddAccept(pnum, "2026-03-10", 10, 1)["statusCode"]);
            Assert.Equal("ok", (string)AddAccept(pnum, "2026-03-11", 5, 0)["statusCode"]);
            // Adding 10 good and 1 bad to 5 good and 0 bad gives 15 and 1 on both the process and
            // the plan step, with one piece row per acceptance.
            Assert.Equal("15.0000\t1.0000\t15.0000\t1.0000\t2", Quantities());

            // one acceptance per process and day
            var reply = AddAccept(pnum, "2026-03-11", 3, 0);
            Assert.Equal("error", (string)reply["statusCode"]);
            // The refusal message holds the fixed text checked here.
            Assert.Contains("重复", (string)reply["message"]);

            // an edit moves the difference; a new piece in the edit joins the acceptance's day
            int id = int.Parse(Fx.Sql($"select AcceptID from PdAccept where ProcessNum='{pnum}' and AcceptDate='2026-03-10'"));
            reply = Client.Call("PD_ACCEPT_EDIT", "EditRequest", Data(new
            {
                AcceptID = id, ProcessNum = pnum, PlanNum = num, AcceptDate = "2026-03-10 09:30", AcceptIn = 6, AcceptBad = 3, AcceptAbout = "", ItemID = 971100, WorkID = 971101, UserAdd = "pd",
                PdPieceJson = new[] { new { HrID = 32, PieceID = 0, PieceAbout = "", PiecePriceIn = 2, PieceIn = 1, PiecePriceBad = 1, PieceBad = 0 } }
            }));
            Assert.Equal("ok", (string)reply["statusCode"]);
            // The edit replaces 10 good and 1 bad with 6 and 3: 15 − 10 + 6 = 11 good and 1 − 1 +
            // 3 = 3 bad. The piece sent with PieceID 0 is added, making three piece rows, even
            // though the date now carries a time.
            Assert.Equal("11.0000\t3.0000\t11.0000\t3.0000\t3", Quantities());

            // a process with acceptances is not deleted; deleting the acceptance takes its quantities and pieces back
            reply = Client.Call("PD_PROCESS_DELETE", "EditRequest", Data(new { ProcessID = int.Parse(ProcessID(pnum)), ProcessNum = pnum }));
            Assert.Equal("error", (string)reply["statusCode"]);
            reply = Client.Call("PD_ACCEPT_DELETE", "EditRequest", Data(new { AcceptID = id }));
            Assert.Equal("ok", (string)reply["statusCode"]);
            // Deleting the edited acceptance takes back its 6 and 3 and its two pieces, leaving
            // the other acceptance's 5, 0 and one piece.
            Assert.Equal("5.0000\t0.0000\t5.0000\t0.0000\t1", Quantities());

            // a plan with processes is not deleted
            reply = Client.Call("PD_PLAN_DELETE", "EditRequest", Data(new { PlanID = planId, PlanNum = num }));
            Assert.Equal("error", (string)reply["statusCode"]);
            // The refused delete left the plan row in place.
            Assert.Equal("1", Fx.Sql($"select count(0) from PdPlan where PlanID={planId}"));

            // an acceptance whose piece can't be read is not kept, so it is not refused as a repeat later
            reply = Client.Call("PD_ACCEPT_ADD", "EditRequest", Data(new
            {
                ProcessID = int.Parse(ProcessID(pnum)), ProcessNum = pnum, AcceptDate = "2026-03-12", AcceptIn = 4, AcceptBad = 0, AcceptAbout = "", UserAdd = "pd",
                PdPieceJson = new[] { new { HrID = "x" } }
            }));
            Assert.Equal("error", (string)reply["statusCode"]);
            // No acceptance row exists for that day, so a later add on it would not be refused as
            // a repeat.
            Assert.Equal("0", Fx.Sql($"select count(0) from PdAccept where ProcessNum='{pnum}' and AcceptDate='2026-03-12'"));
        }

        [Fact]
        public void NumberMapCountsTheCompanysDocumentsAndItems()
        {
            // NUMBERMAP returns its counts as a JSON string in data. Only the changes between
            // before and after are compared, because other tests add rows to the same database.
            JObject Counts() => JObject.Parse((string)Client.Call("PD_PLAN_NUMBERMAP", "ViewRequest")["data"]);
            var before = Counts();
            Item(971200);
            // Of these three material items only 971210 counts: 971211 is marked deleted and
            // 971212 belongs to company 2.
            Fx.Sql("insert into WhItem (ItemID, CorpID, isMaterial, Deleted) values (971210, 1, 1, 0), (971211, 1, 1, 1), (971212, 2, 1, 0)");
            var (_, num) = AddPlan(971200);
            AddProcess("PD_PROCESS_ADD", num, 971200);
            AddProcess("PD_PROCESS_ADD", num, 971200);
            AddProcess("PD_OEM_ADD", num, 971200);
            // The acceptance goes on the outsourcing order, type 2, and adds one piece row.
            AddAccept(ProcessNum(num, 2), "2026-03-12", 4, 0);
            Item(971220, 2);
            // Company 2's item and plan must leave every company-1 count unchanged.
            AddPlan(971220, Corp2);

            var after = Counts();
            // For company 1, the expected changes are one plan, two processing orders, one
            // outsourcing order, one acceptance with one piece, one material item and one
            // producible item.
            var expected = new Dictionary<string, int> { ["PlanCount"] = 1, ["ProcessCount"] = 2, ["OemCount"] = 1, ["AcceptCount"] = 1, ["PieceCount"] = 1, ["ItemMaterialCount"] = 1, ["ItemProduceCount"] = 1 };
            Assert.Equal(expected, expected.ToDictionary(e => e.Key, e => (int)after[e.Key] - (int)before[e.Key]));
        }
    }
}
