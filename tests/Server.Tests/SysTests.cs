/*
 * Drives the server's settings jobs end to end through Client.Call and checks their JSON replies.
 * The private helpers build each job name as SYS_{module}_{verb}, wrap the record or filter as a
 * JSON string, and read back statusCode and message. Most tests work on company 1, but the
 * theories and the ordering tests each use their own company id so that an unfiltered page sees
 * only rows that test made. Some tests insert rows directly with Fx.Sql, either to seed data the
 * jobs read or to check what the jobs wrote.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace Server.Tests
{
    /// <summary>Sys: the settings jobs (departments, depots, areas, books, accounts, shifts, works, wage
    /// structure, tags, parameters, print templates, the company and its users).</summary>
    public class SysTests : ServerTest
    {
        public SysTests(ServerFixture fixture) : base(fixture) { }

        /// <summary>
        /// Builds the job name from the module, so Add("SYSDEPT", r) calls SYS_SYSDEPT_ADD with
        /// root EditRequest and the record serialized as a JSON string under "data"; Edit and
        /// Delete below have the same shape with another verb.
        /// </summary>
        private JObject Add(string module, object record, int corpId = 1) =>
            Client.Call($"SYS_{module}_ADD", "EditRequest", ("corpId", corpId), ("data", JObject.FromObject(record).ToString()));

        private JObject Edit(string module, object record, int corpId = 1) =>
            Client.Call($"SYS_{module}_EDIT", "EditRequest", ("corpId", corpId), ("data", JObject.FromObject(record).ToString()));

        private JObject Delete(string module, object record, int corpId = 1) =>
            Client.Call($"SYS_{module}_DELETE", "EditRequest", ("corpId", corpId), ("data", JObject.FromObject(record).ToString()));

        /// <summary>
        /// Asks for the first page of 50 rows. The filter object's keys carry column and operator
        /// (for example "DeptName like ") and its values carry SQL-quoted literals, so text values
        /// are passed as "'...'".
        /// </summary>
        private JArray Page(string module, object where, int corpId = 1) =>
            Rows(Client.Call($"SYS_{module}_PAGE", "PageRequest", ("corpId", corpId), ("pageIndex", 1), ("pageSize", 50), ("strWhere", JObject.FromObject(where).ToString())));

        private JObject View(string module, object where, int corpId = 1) =>
            Client.Call($"SYS_{module}_VIEW", "ViewRequest", ("corpId", corpId), ("strWhere", JObject.FromObject(where).ToString()));

        /// <summary>
        /// dir is "UP" or "DOWN" and becomes the verb, e.g. SYS_SYSDEPT_UP; unlike the other
        /// helpers it takes no default company.
        /// </summary>
        private JObject Move(string module, string dir, object where, int corpId) =>
            Client.Call($"SYS_{module}_{dir}", "ViewRequest", ("corpId", corpId), ("strWhere", JObject.FromObject(where).ToString()));

        private static int Id(JObject reply)
        {
            // Checks the status first, so a failed add reports its server message instead of a
            // parse exception on the message text.
            Ok(reply);
            // On success the message field carries the new record's id as text.
            return int.Parse((string)reply["message"]);
        }

        /// <summary>
        /// The server message becomes the assertion text, so a failure shows why the job refused.
        /// </summary>
        private static void Ok(JObject reply) => Assert.True((string)reply["statusCode"] == "ok", (string)reply["message"]);

        private static void Error(JObject reply, string message)
        {
            Assert.Equal("error", (string)reply["statusCode"]);
            // Matches only part of the message, so extra wording around the expected text still
            // passes.
            Assert.Contains(message, (string)reply["message"]);
        }

        /// <summary>Names of the page rows in their order.</summary>
        private static string Names(JArray rows, string column) => string.Join(",", rows.Select(r => (string)r[column]));

        // ---- records of each module: Add, Page, View, Edit, Delete ----

        [Fact]
        public void DeptRecords()
        {
            // A ParentDeptID of 0 makes a top-level department; the second add places its
            // sub-department under it.
            int top = Id(Add("SYSDEPT", new { ParentDeptID = 0, DeptName = "SysT-Dept" }));
            int sub = Id(Add("SYSDEPT", new { ParentDeptID = top, DeptName = "SysT-Dept-Sub" }));
            JArray rows = Page("SYSDEPT", new Dictionary<string, string> { ["DeptName like "] = "'SysT-Dept%'" });
            // The page lists the parent before its child.
            Assert.Equal("SysT-Dept,SysT-Dept-Sub", Names(rows, "DeptName"));
            Assert.Equal(top, (int)rows[1]["ParentID"]);
            // The child shares its parent's OrderIDA, so both rows carry the same order key.
            Assert.Equal((int)rows[0]["OrderIDA"], (int)rows[1]["OrderIDA"]);

            // Edit reads the parent from ParentID, not from the ParentDeptID that Add takes.
            Ok(Edit("SYSDEPT", new { DeptID = sub, DeptName = "SysT-Dept-Sub2", Annul = false, ParentID = top }));
            Assert.Equal("SysT-Dept-Sub2", (string)Rows(View("SYSDEPT", new Dictionary<string, string> { ["DeptID="] = sub.ToString() }))[0]["DeptName"]);
            // A department that still has a child is refused with the expected error text and
            // stays.
            Error(Delete("SYSDEPT", new { DeptID = top }), "子继承");
            Ok(Delete("SYSDEPT", new { DeptID = sub }));
            // Only the parent is left after the child is deleted.
            Assert.Single(Page("SYSDEPT", new Dictionary<string, string> { ["DeptName like "] = "'SysT-Dept%'" }));
        }

        [Fact]
        public void DepotRecords()
        {
            int id = Id(Add("SYSDEPOT", new { DepotName = "SysT-Depot", DepotLinker = "Li", DepotTel = "123", DepotAddress = "Road 1" }));
            Assert.Equal("Li", (string)Page("SYSDEPOT", new Dictionary<string, string> { ["DepotID="] = id.ToString() })[0]["DepotLinker"]);
            Ok(Edit("SYSDEPOT", new { DepotID = id, DepotName = "SysT-Depot2", DepotLinker = "Wang", DepotTel = "456", DepotAddress = "Road 2", Annul = false }));
            JObject row = (JObject)Rows(View("SYSDEPOT", new Dictionary<string, string> { ["DepotID="] = id.ToString() }))[0];
            Assert.Equal("SysT-Depot2", (string)row["DepotName"]);
            Assert.Equal("Road 2", (string)row["DepotAddress"]);
            Ok(Delete("SYSDEPOT", new { DepotID = id }));
            Assert.Empty(Page("SYSDEPOT", new Dictionary<string, string> { ["DepotID="] = id.ToString() }));
        }

        [Fact]
        public void AreaRecords()
        {
            // The child's ParentPath holds the parent's name and its ParentID holds the parent's
            // id.
            int top = Id(Add("SYSAREA", new { AreaName = "SysT-Area", ParentPath = "", ParentID = 0 }));
            int sub = Id(Add("SYSAREA", new { AreaName = "SysT-Area-Sub", ParentPath = "SysT-Area", ParentID = top }));
            JArray rows = Page("SYSAREA", new Dictionary<string, string> { ["AreaName like "] = "'SysT-Area%'" });
            Assert.Equal("SysT-Area,SysT-Area-Sub", Names(rows, "AreaName"));
            Assert.Equal(top, (int)rows[1]["ParentID"]);
            Ok(Edit("SYSAREA", new { AreaID = sub, AreaName = "SysT-Area-Sub2", ParentPath = "SysT-Area", ParentID = top, Annul = false }));
            Assert.Equal("SysT-Area-Sub2", (string)Rows(View("SYSAREA", new Dictionary<string, string> { ["AreaID="] = sub.ToString() }))[0]["AreaName"]);
            Ok(Delete("SYSAREA", new { AreaID = sub }));
            // Deleting the child leaves only the top area under the name filter.
            Assert.Equal("SysT-Area", Names(Page("SYSAREA", new Dictionary<string, string> { ["AreaName like "] = "'SysT-Area%'" }), "AreaName"));
        }

        [Fact]
        public void BookRecords()
        {
            int id = Id(Add("SYSBOOK", new { BookName = "SysT-Book", OpenIn = true, OpenOut = false }));
            // The add kept OpenIn true, which the edit below turns to false while OpenOut becomes
            // true.
            Assert.True((bool)Page("SYSBOOK", new Dictionary<string, string> { ["BookID="] = id.ToString() })[0]["OpenIn"]);
            Ok(Edit("SYSBOOK", new { BookID = id, BookName = "SysT-Book2", OpenIn = false, OpenOut = true, Annul = false }));
            JObject row = (JObject)Rows(View("SYSBOOK", new Dictionary<string, string> { ["BookID="] = id.ToString() }))[0];
            Assert.Equal("SysT-Book2", (string)row["BookName"]);
            Assert.True((bool)row["OpenOut"]);
            Ok(Delete("SYSBOOK", new { BookID = id }));
            Assert.Empty(Page("SYSBOOK", new Dictionary<string, string> { ["BookID="] = id.ToString() }));

            // Uses company 9134 so the money row inserted next belongs to that company alone.
            int used = Id(Add("SYSBOOK", new { BookName = "SysT-Book-Used", OpenIn = true, OpenOut = true }, corpId: 9134));
            Fx.Sql($"insert into FaMoney (BookID,CorpID) values ({used},9134)");
            Error(Delete("SYSBOOK", new { BookID = used }, corpId: 9134), "存在相关的财务收支记录"); // a book with money records stays
        }

        [Fact]
        public void AccountRecords()
        {
            // AccountStart goes in as the integer 100 and comes back as the decimal 100.
            int id = Id(Add("SYSACCOUNT", new { AccountName = "SysT-Account", AccountStart = 100 }));
            Assert.Equal(100m, (decimal)Page("SYSACCOUNT", new Dictionary<string, string> { ["AccountID="] = id.ToString() })[0]["AccountStart"]);
            Ok(Edit("SYSACCOUNT", new { AccountID = id, AccountName = "SysT-Account2", Annul = false, AccountStart = 50 }));
            JObject row = (JObject)Rows(View("SYSACCOUNT", new Dictionary<string, string> { ["AccountID="] = id.ToString() }))[0];
            Assert.Equal("SysT-Account2", (string)row["AccountName"]);
            Assert.Equal(50m, (decimal)row["AccountStart"]);
            Ok(Delete("SYSACCOUNT", new { AccountID = id }));
            Assert.Empty(Page("SYSACCOUNT", new Dictionary<string, string> { ["AccountID="] = id.ToString() }));
        }

        [Fact]
        public void ShiftRecords()
        {
            // Shift times are sent and compared as "HH:mm" text.
            int id = Id(Add("SYSSHIFT", new { ShiftName = "SysT-Shift", ShiftStart = "08:00", ShiftEnd = "17:00" }));
            Assert.Equal("08:00", (string)Page("SYSSHIFT", new Dictionary<string, string> { ["ShiftID="] = id.ToString() })[0]["ShiftStart"]);
            Ok(Edit("SYSSHIFT", new { ShiftID = id, ShiftName = "SysT-Shift2", ShiftStart = "09:00", ShiftEnd = "18:00", Annul = false }));
            JObject row = (JObject)Rows(View("SYSSHIFT", new Dictionary<string, string> { ["ShiftID="] = id.ToString() }))[0];
            Assert.Equal("SysT-Shift2", (string)row["ShiftName"]);
            Assert.Equal("18:00", (string)row["ShiftEnd"]);
            Ok(Delete("SYSSHIFT", new { ShiftID = id }));
            Assert.Empty(Page("SYSSHIFT", new Dictionary<string, string> { ["ShiftID="] = id.ToString() }));
        }

        [Fact]
        public void WorkRecords()
        {
            // Prices go in as doubles, 1.5 and 0.5, and WorkPriceIn is read back as the decimal
            // 1.5.
            int id = Id(Add("SYSWORK", new { WorkName = "SysT-Work", UnitID = 3, DeptID = 4, WorkPriceIn = 1.5, WorkPriceBad = 0.5 }));
            Assert.Equal(1.5m, (decimal)Page("SYSWORK", new Dictionary<string, string> { ["WorkID="] = id.ToString() })[0]["WorkPriceIn"]);
            Ok(Edit("SYSWORK", new { WorkID = id, WorkName = "SysT-Work2", UnitID = 3, DeptID = 5, WorkPriceIn = 2, WorkPriceBad = 1, Annul = false }));
            JObject row = (JObject)Page("SYSWORK", new Dictionary<string, string> { ["WorkID="] = id.ToString() })[0]; // SysWork offers no View
            Assert.Equal("SysT-Work2", (string)row["WorkName"]);
            // The edit moved the work from department 4 to 5.
            Assert.Equal(5, (int)row["DeptID"]);
            Ok(Delete("SYSWORK", new { WorkID = id }));
            Assert.Empty(Page("SYSWORK", new Dictionary<string, string> { ["WorkID="] = id.ToString() }));
        }

        [Fact]
        public void WageStruRecords()
        {
            // StruType 1 here; the shared Record helper uses type 2.
            int id = Id(Add("SYSWAGESTRU", new { StruType = 1, StruName = "SysT-Stru" }));
            Assert.Equal("SysT-Stru", (string)Page("SYSWAGESTRU", new Dictionary<string, string> { ["StruID="] = id.ToString() })[0]["StruName"]);
            Ok(Edit("SYSWAGESTRU", new { StruID = id, StruType = 1, StruName = "SysT-Stru2", Annul = false }));
            Assert.Equal("SysT-Stru2", (string)Rows(View("SYSWAGESTRU", new Dictionary<string, string> { ["StruID="] = id.ToString() }))[0]["StruName"]);
            Ok(Delete("SYSWAGESTRU", new { StruID = id }));
            Assert.Empty(Page("SYSWAGESTRU", new Dictionary<string, string> { ["StruID="] = id.ToString() }));
        }

        [Fact]
        public void ExtraTagRecords()
        {
            int id = Id(Add("SYSEXTRATAG", new { TagType = 1, TagName = "SysT-Tag", TagRatio = 1.5 }));
            Assert.Equal(1.5m, (decimal)Page("SYSEXTRATAG", new Dictionary<string, string> { ["TagID="] = id.ToString() })[0]["TagRatio"]);
            // Calls the job by hand without a corpId field. The doubled braces in the interpolated
            // string give the filter {"TagID=":"<id>"}, and exactly one row must come back.
            Assert.Single(Rows(Client.Call("SYS_SYSEXTRATAG_PAGE", "PageRequest", ("pageIndex", 1), ("pageSize", 0), ("strWhere", $"{{\"TagID=\":\"{id}\"}}")))); // pageSize 0: the whole list
            Ok(Edit("SYSEXTRATAG", new { TagID = id, TagType = 1, TagName = "SysT-Tag2", TagRatio = 2, Annul = false }));
            JObject row = (JObject)Rows(View("SYSEXTRATAG", new Dictionary<string, string> { ["TagID="] = id.ToString() }))[0];
            Assert.Equal("SysT-Tag2", (string)row["TagName"]);
            Assert.Equal(2m, (decimal)row["TagRatio"]);
            Ok(Delete("SYSEXTRATAG", new { TagID = id }));
            Assert.Empty(Page("SYSEXTRATAG", new Dictionary<string, string> { ["TagID="] = id.ToString() }));
        }

        /// <summary>A record of the module, as its Add and Edit read it (type 2 for the typed modules).</summary>
        private static Dictionary<string, object> Record(string module, string name, string idColumn = null, int id = 0)
        {
            // The (object) cast on one arm gives the switch expression a common type, since each
            // anonymous type differs; the default arm supplies the tag record, so SYSEXTRATAG and
            // any name not listed get it.
            JObject r = JObject.FromObject(module switch
            {
                "SYSDEPT" => new { ParentDeptID = 0, ParentID = 0, DeptName = name },
                "SYSDEPOT" => new { DepotName = name, DepotLinker = "", DepotTel = "", DepotAddress = "" },
                "SYSAREA" => new { AreaName = name, ParentPath = "", ParentID = 0 },
                "SYSBOOK" => new { BookName = name, OpenIn = true, OpenOut = true },
                "SYSACCOUNT" => new { AccountName = name, AccountStart = 0 },
                "SYSSHIFT" => new { ShiftName = name, ShiftStart = "08:00", ShiftEnd = "17:00" },
                "SYSWORK" => (object)new { WorkName = name, UnitID = 0, DeptID = 0, WorkPriceIn = 1, WorkPriceBad = 0 },
                "SYSWAGESTRU" => new { StruType = 2, StruName = name },
                _ => new { TagType = 2, TagName = name, TagRatio = 1 },
            });
            // Turning the record into a dictionary lets callers add or overwrite keys (Annul, the
            // id column, parent fields, the type) before it is serialized.
            var record = r.Properties().ToDictionary(p => p.Name, p => (object)p.Value);
            record["Annul"] = false;
            // The id column is set only when an id column is given, which the Edit calls do; adds
            // leave it out.
            if (idColumn != null) record[idColumn] = id;
            return record;
        }

        /// <summary>
        /// Each row holds the module, its id column, its name column and a company id. Every module
        /// gets a distinct company, and the theories shift it (+100, +200) so that no two tests
        /// share one.
        /// </summary>
        public static TheoryData<string, string, string, int> Modules => new()
        {
            { "SYSDEPT", "DeptID", "DeptName", 9101 },
            { "SYSDEPOT", "DepotID", "DepotName", 9102 },
            { "SYSAREA", "AreaID", "AreaName", 9103 },
            { "SYSBOOK", "BookID", "BookName", 9104 },
            { "SYSACCOUNT", "AccountID", "AccountName", 9105 },
            { "SYSSHIFT", "ShiftID", "ShiftName", 9106 },
            { "SYSWORK", "WorkID", "WorkName", 9107 },
            { "SYSWAGESTRU", "StruID", "StruName", 9108 },
            { "SYSEXTRATAG", "TagID", "TagName", 9109 },
        };

        [Theory]
        [MemberData(nameof(Modules))]
        public void DuplicateNamesAreRefusedOnAddAndEdit(string module, string idColumn, string nameColumn, int corp)
        {
            // Moves to 9201 to 9209, away from the 9101 to 9109 used as-is by the Up/Down theory,
            // so the page below lists only this test's two records.
            corp += 100; // a company of its own
            int first = Id(Add(module, Record(module, "SysT-Dup"), corp));
            // A second add with the same name in the same company is refused.
            Assert.Equal("error", (string)Add(module, Record(module, "SysT-Dup"), corp)["statusCode"]);
            int other = Id(Add(module, Record(module, "SysT-Other"), corp));
            // Renaming the other record to the first record's name is refused as well.
            Assert.Equal("error", (string)Edit(module, Record(module, "SysT-Dup", idColumn, other), corp)["statusCode"]);
            Ok(Edit(module, Record(module, "SysT-Dup", idColumn, first), corp)); // its own name is no duplicate
            // The empty filter pages the whole company: the two records, in the order they were
            // added.
            Assert.Equal("SysT-Dup,SysT-Other", Names(Page(module, new { }, corp), nameColumn));
            Ok(Delete(module, new Dictionary<string, object> { [idColumn] = first }, corp));
            Id(Add(module, Record(module, "SysT-Dup"), corp)); // a deleted record's name is free again
            if (module == "SYSWAGESTRU" || module == "SYSEXTRATAG")
            {
                // Record gives typed modules type 2; this copy gets type 3, so the same name is
                // accepted under another type.
                var otherType = Record(module, "SysT-Dup");
                otherType[module == "SYSWAGESTRU" ? "StruType" : "TagType"] = 3;
                Id(Add(module, otherType, corp)); // names are unique within their type only
            }
        }

        [Theory]
        [MemberData(nameof(Modules))]
        public void EditOrDeleteOfAMissingRecordIsRefused(string module, string idColumn, string nameColumn, int corp)
        {
            // Id 987654 is taken as absent; an edit naming it must fail rather than report
            // success.
            Assert.Equal("error", (string)Edit(module, Record(module, "SysT-Missing", idColumn, 987654), corp)["statusCode"]);
            if (module != "SYSDEPT" && module != "SYSAREA") // these two delete without looking at what was deleted
                Assert.Equal("error", (string)Delete(module, new Dictionary<string, object> { [idColumn] = 987654 }, corp)["statusCode"]);
            // 9301 to 9309 (corp + 200) is written to by no test in this class, so an unfiltered
            // page there returns no rows.
            Assert.Empty(Page(module, new { }, corp + 200));
        }

        // ---- Up/Down: a swap with the neighbour; refused at the top and at the bottom of the order ----

        [Theory]
        [MemberData(nameof(Modules))]
        public void UpAndDownSwapWithTheNeighbourAndStopAtTheEnds(string module, string idColumn, string nameColumn, int corp)
        {
            // Adds A, B and C in that order, so the starting order is A,B,C.
            int[] ids = new[] { "A", "B", "C" }.Select(n => Id(Add(module, Record(module, "SysT-" + n), corp))).ToArray();
            // Every filter carries StruType and TagType 2, matching Record's type, so the typed
            // modules move within type 2.
            object At(int id) => new Dictionary<string, object> { [idColumn] = id, ["StruType"] = 2, ["TagType"] = 2 };
            string Order() => Names(Page(module, new { }, corp), nameColumn);

            // C moves up by swapping with B: A,C,B.
            Ok(Move(module, "UP", At(ids[2]), corp));
            Assert.Equal("SysT-A,SysT-C,SysT-B", Order());
            // A moves down by swapping with C: C,A,B.
            Ok(Move(module, "DOWN", At(ids[0]), corp));
            Assert.Equal("SysT-C,SysT-A,SysT-B", Order());

            // ids[2] is C, now first, so a further up is refused.
            Assert.Equal("error", (string)Move(module, "UP", At(ids[2]), corp)["statusCode"]);
            // ids[1] is B, now last, so a further down is refused; the order stays as it was after
            // both refusals.
            Assert.Equal("error", (string)Move(module, "DOWN", At(ids[1]), corp)["statusCode"]);
            Assert.Equal("SysT-C,SysT-A,SysT-B", Order());
        }

        [Theory]
        [InlineData("SYSDEPT", "DeptID", "DeptName", 9131)]
        [InlineData("SYSAREA", "AreaID", "AreaName", 9132)]
        public void UpAndDownOfASubLevelStayUnderItsParent(string module, string idColumn, string nameColumn, int corp)
        {
            // Builds a parent, two children under it (X then Y), and a second top-level record Q.
            int parent = Id(Add(module, Record(module, "SysT-P"), corp));
            int NewChild(string name)
            {
                var child = Record(module, name);
                // Sets both parent keys so one helper serves both modules: the department Add
                // reads ParentDeptID and the area record carries ParentID.
                child["ParentDeptID"] = child["ParentID"] = parent;
                child["ParentPath"] = "SysT-P";
                return Id(Add(module, child, corp));
            }
            int x = NewChild("SysT-X"), y = NewChild("SysT-Y");
            Id(Add(module, Record(module, "SysT-Q"), corp));
            string Order() => Names(Page(module, new { }, corp), nameColumn);
            // The children are listed under their parent, before the next top-level record.
            Assert.Equal("SysT-P,SysT-X,SysT-Y,SysT-Q", Order());

            // Y swaps with X inside the parent: P,Y,X,Q.
            Ok(Move(module, "UP", new Dictionary<string, object> { [idColumn] = y }, corp));
            Assert.Equal("SysT-P,SysT-Y,SysT-X,SysT-Q", Order());
            // Y is now first among its siblings, so a further up is refused with the expected
            // text.
            Error(Move(module, "UP", new Dictionary<string, object> { [idColumn] = y }, corp), "同级已为顶部");
            // X is last among its siblings; it cannot move down past Q, which sits at another
            // level.
            Error(Move(module, "DOWN", new Dictionary<string, object> { [idColumn] = x }, corp), "同级已为底部");
            // P is the first top-level record, so moving it up is refused with the same text.
            Error(Move(module, "UP", new Dictionary<string, object> { [idColumn] = parent }, corp), "同级已为顶部");
            Ok(Move(module, "DOWN", new Dictionary<string, object> { [idColumn] = parent }, corp)); // the parent moves with its children
            // P moved below Q with both of its children still following it.
            Assert.Equal("SysT-Q,SysT-P,SysT-Y,SysT-X", Order());
        }

        [Fact]
        public void DeptParentChangesKeepTheTwoLevels()
        {
            const int corp = 9133;
            // Builds P with child C, and a second top-level department Q.
            int p = Id(Add("SYSDEPT", new { ParentDeptID = 0, DeptName = "SysT-P" }, corp));
            int c = Id(Add("SYSDEPT", new { ParentDeptID = p, DeptName = "SysT-C" }, corp));
            int q = Id(Add("SYSDEPT", new { ParentDeptID = 0, DeptName = "SysT-Q" }, corp));
            string Order() => Names(Page("SYSDEPT", new { }, corp), "DeptName");

            // A department that already has a child cannot itself be put under another department;
            // the edit is refused with the expected text.
            Error(Edit("SYSDEPT", new { DeptID = p, DeptName = "SysT-P", Annul = false, ParentID = q }, corp), "不允许再次设置父部门");
            Ok(Edit("SYSDEPT", new { DeptID = c, DeptName = "SysT-C", Annul = false, ParentID = 0 }, corp)); // to the top level, last
            // C is now top level and placed last: P,Q,C.
            Assert.Equal("SysT-P,SysT-Q,SysT-C", Order());
            // C swaps with Q: P,C,Q.
            Ok(Move("SYSDEPT", "UP", new { DeptID = c }, corp));
            Assert.Equal("SysT-P,SysT-C,SysT-Q", Order());
            // Q goes under P; since C has left, Q is P's only child and follows it, giving P,Q,C.
            Ok(Edit("SYSDEPT", new { DeptID = q, DeptName = "SysT-Q", Annul = false, ParentID = p }, corp)); // under P, after its children
            Assert.Equal("SysT-P,SysT-Q,SysT-C", Order());

            Ok(Edit("SYSDEPT", new { DeptID = p, DeptName = "SysT-P", Annul = true, ParentID = 0 }, corp)); // annulling a parent annuls its children
            // min(Annul) over P and Q is 1 only when both rows are annulled.
            Assert.Equal("1", Fx.Sql($"select min(Annul) from sysDept where DeptID in ({p},{q})"));
        }

        // ---- parameters, print templates, the company and its users ----

        [Fact]
        public void ParameterPageCopiesTheGlobalDefaultsThenEditAndView()
        {
            // A global default parameter is inserted; company 1 has no copy of it yet.
            Fx.Sql("insert into sysParameterGlobal (ParameterName,ParameterTitle,ParameterValue) values ('SysTParam','SysT parameter',1)");
            // Paging for company 1 yields a single row with the global value 1, read from the
            // company's own copy that carries its own ParameterID.
            JArray rows = Page("SYSPARAMETER", new Dictionary<string, string> { ["ParameterName="] = "'SysTParam'" });
            Assert.Single(rows);
            Assert.Equal(1, (int)rows[0]["ParameterValue"]);
            int id = (int)rows[0]["ParameterID"];

            Ok(Edit("SYSPARAMETER", new { ParameterID = id, ParameterValue = 0 }));
            // View reads back the edited value 0 by that ParameterID.
            Assert.Equal(0, (int)Rows(View("SYSPARAMETER", new Dictionary<string, string> { ["ParameterID="] = id.ToString() }))[0]["ParameterValue"]);
            Assert.Single(Page("SYSPARAMETER", new Dictionary<string, string> { ["ParameterName="] = "'SysTParam'" })); // copied once
            Error(Edit("SYSPARAMETER", new { ParameterID = id, ParameterValue = 1 }, corpId: 2), "数据更新出错"); // another company's row
        }

        [Fact]
        public void PrintPageAndViewThenParameterEdit()
        {
            // A print template for company 1 is inserted directly with the insert statement.
            Fx.Sql("insert into SysPrint (PrintName,PrintCode,PrintHeader,PrintFooter,iDateAdd,CorpID) values ('SysT-Print','SysTP','head','foot',now(),1)");
            JObject row = (JObject)Page("SYSPRINT", new Dictionary<string, string> { ["PrintCode="] = "'SysTP'" })[0];
            Assert.Equal("SysT-Print", (string)row["PrintName"]);
            Assert.Equal("foot", (string)row["PrintFooter"]);

            // View shows the print record itself, not a row of another table
            int printId = (int)row["PrintID"];
            // Assert.Single both checks that exactly one row comes back and returns it for the
            // field checks.
            JObject viewed = (JObject)Assert.Single(Rows(View("SYSPRINT", new Dictionary<string, string> { ["PrintID="] = printId.ToString() })));
            Assert.Equal("SysT-Print", (string)viewed["PrintName"]);
            Assert.Equal("SysTP", (string)viewed["PrintCode"]);
            Assert.Equal("head", (string)viewed["PrintHeader"]);
            Assert.Empty(Rows(View("SYSPRINT", new Dictionary<string, string> { ["PrintID="] = printId.ToString() }, corpId: 2))); // not another company's

            // the print screen's Edit works on the company's parameters (as the code writes it)
            Fx.Sql("insert into sysParameter (ParameterName,ParameterTitle,ParameterValue,iDateAdd,iDateMod,CorpID) values ('SysTPrintParam','t',0,now(),now(),1)");
            // Reads the new parameter's id so the print job's Edit can name it.
            int id = int.Parse(Fx.Sql("select ParameterID from sysParameter where ParameterName='SysTPrintParam'"));
            // Sent without corpId; the check below shows the edit landed on company 1's parameter
            // row.
            Ok(Client.Call("SYS_SYSPRINT_EDIT", "EditRequest", ("data", JObject.FromObject(new { ParameterID = id, ParameterValue = 3 }).ToString())));
            Assert.Equal("3", Fx.Sql($"select ParameterValue from sysParameter where ParameterID={id}"));
        }

        [Fact]
        public void PrintModelIsSavedPerCompanyAndReadIntoTheEditorFrame()
        {
            // The common models folder holds the editor frame, whose =ReplaceText marker the reads
            // below replace, and a model shared by all companies.
            Directory.CreateDirectory(Path.Combine(Environment.CurrentDirectory, "printModel"));
            File.WriteAllText(Path.Combine(Environment.CurrentDirectory, "printModel", "print_editor.html"), "<html><div>=ReplaceText</div></html>");
            File.WriteAllText(Path.Combine(Environment.CurrentDirectory, "printModel", "SysTShared.html"), "<p>shared</p>");

            // Without corpId the model is saved under the company 1 folder, 1/printModel, as the
            // file check shows.
            Ok(Client.Call("SYS_SYSPRINT_SETPRINTMODEL", "EditRequest", ("data", JObject.FromObject(new { ModelName = "SysTOwn.html", ModelData = "<p>own</p>" }).ToString())));
            Assert.True(File.Exists(Path.Combine(Environment.CurrentDirectory, "1", "printModel", "SysTOwn.html")));

            JObject Get(string name) => Client.Call("SYS_SYSPRINT_GETPRINTMODEL", "ViewRequest", ("strWhere", JObject.FromObject(new { ModelName = name }).ToString()));
            // The marker's div is replaced by the saved model text, which carries the UTF-8 byte
            // order mark and a trailing CRLF.
            Assert.Equal("<html>\uFEFF<p>own</p>\r\n</html>", (string)Get("SysTOwn.html")["data"]); // saved with the UTF-8 mark
            // The shared file was written here by File.WriteAllText, which writes UTF-8 without a
            // mark, so it is inlined as-is.
            Assert.Equal("<html><p>shared</p></html>", (string)Get("SysTShared.html")["data"]); // the common model when the company has none
            // A model that exists neither for the company nor in the common folder gives the
            // expected error text.
            Error(Get("SysTMissing.html"), "模板读取错误");
        }

        [Fact]
        public void CorpEditSavesTheLogoThenViewPictureAndNumberMap()
        {
            // insert ignore leaves an existing company 1 row in place and creates it otherwise, so
            // the edit has a row to update.
            Fx.Sql("insert ignore into Corp (CorpID) values (1)");
            // A 4 by 3 PNG makes the round trip checkable: the picture read back must decode to
            // the same size.
            using var bitmap = new System.Drawing.Bitmap(4, 3);
            using var png = new MemoryStream();
            bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);

            Ok(Client.Call("SYS_CORP_EDIT", "EditRequest", ("data", JObject.FromObject(new { ImageData = Convert.ToBase64String(png.ToArray()), CorpTel = "0571-1", CorpFax = "0571-2", CorpAddress = "SysT Road" }).ToString())));
            JObject corp = (JObject)Rows(Client.Call("SYS_CORP_VIEW", "ViewRequest", ("strWhere", "{}")))[0];
            Assert.Equal("SysT Road", (string)corp["CorpAddress"]);
            Assert.Equal("0571-2", (string)corp["CorpFax"]);
            Assert.Single(Rows(Client.Call("SYS_CORP_VIEW", "ViewRequest", ("strWhere", "{\"CorpFax=\":\"0571-2\"}")))); // the value is data, not SQL

            // The logo saved by the edit is read back under the name 1.png for company 1.
            JObject picture = Client.Call("SYS_CORP_PICTURE", "ViewRequest", ("strWhere", JObject.FromObject(new { PicName = "1.png" }).ToString()));
            Ok(picture);
            using (var saved = System.Drawing.Image.FromStream(new MemoryStream(Convert.FromBase64String((string)picture["data"]))))
                Assert.Equal((4, 3), (saved.Width, saved.Height));

            int parameters = int.Parse(Fx.Sql("select count(0) from sysParameter where CorpID=1"));
            // The number map arrives as a JSON string in data and is parsed a second time.
            JObject map = JObject.Parse((string)Client.Call("SYS_CORP_NUMBERMAP", "ViewRequest", ("strWhere", "{}"))["data"]);
            // ParameterCount must equal the rows counted directly for company 1.
            Assert.Equal(parameters, (int)map["ParameterCount"]);

            // Company 9199 has no row, so the edit is refused with the expected text.
            Error(Client.Call("SYS_CORP_EDIT", "EditRequest", ("corpId", 9199), ("data", JObject.FromObject(new { ImageData = "", CorpTel = "", CorpFax = "", CorpAddress = "" }).ToString())), "编辑出错"); // no such company
        }

        [Theory]
        [InlineData("PC")]
        [InlineData("Phone")]
        public void CompanyUsersRecordsAndBindUserName(string client)
        {
            // Each client value gets its own number prefix so the PC and Phone cases do not meet.
            string num = "SysT-" + client;
            object User(string name, string mobile) => new { hrNum = num, HrName = name, DeptID = 1, HrSex = 1, HrMobile = mobile, HrAddress = "a", HrDuty = "d", ShiftID = 0, HrAtt = 0, HrChk = 0, HrStart = "2024-01-01", HrFormat = "2024-04-01", HrEnd = "2030-01-01", HrPhoto = "" };
            // Every call adds pdClient, so the same steps run once for each client type.
            JObject Call(string job, string root, params (string, object)[] fields) => Client.Call("SYS_HR_" + job, root, fields.Append(("pdClient", client)).ToArray());
            string Json(object o) => JObject.FromObject(o).ToString();

            Ok(Call("ADD", "EditRequest", ("data", Json(User(num + "-Name", "111")))));
            JArray rows = Rows(Call("PAGE", "PageRequest", ("pageIndex", 1), ("pageSize", 10), ("strWhere", Json(new Dictionary<string, string> { ["hrNum="] = $"'{num}'" }))));
            Assert.Single(rows);
            Assert.Equal("111", (string)rows[0]["HrMobile"]);
            int hrId = (int)rows[0]["HrID"];
            // Same name, other mobile and number, so this add creates a second user rather than
            // updating the first.
            JObject namesake = JObject.FromObject(User(num + "-Name", "444"));
            namesake["hrNum"] = num + "-2";
            string namesakeId = (string)Call("ADD", "EditRequest", ("data", namesake.ToString()))["message"];
            // Only the PC case checks that the message holds the new user's id.
            if (client == "PC") Assert.Equal(Fx.Sql($"select HrID from HrStaff where hrNum='{num}-2'"), namesakeId); // a namesake gets its own id back

            Ok(Call("ADD", "EditRequest", ("data", Json(User(num + "-Name", "222"))))); // the same number again updates that user
            // User carries no HrID; the view below shows hrId's row now holds the new name and
            // mobile.
            Ok(Call("EDIT", "EditRequest", ("data", Json(User(num + "-Name2", "333")))));
            // Binds a login name to the user by HrID; it appears as UserName in the view.
            Ok(Call("BINDUSERNAME", "EditRequest", ("data", Json(new { UserName = num + "-login", HrID = hrId }))));
            JObject row = (JObject)Rows(Call("VIEW", "ViewRequest", ("strWhere", Json(new Dictionary<string, string> { ["HrID="] = hrId.ToString() }))))[0];
            Assert.Equal((num + "-Name2", "333", num + "-login"), ((string)row["HrName"], (string)row["HrMobile"], (string)row["UserName"]));

            Ok(Call("DELETE", "EditRequest", ("data", Json(new { HrID = hrId }))));
            // After the delete, a page filtered to Annul=0 no longer lists the number.
            Assert.Empty(Rows(Call("PAGE", "PageRequest", ("pageIndex", 1), ("pageSize", 10), ("strWhere", Json(new Dictionary<string, string> { ["hrNum="] = $"'{num}'", ["Annul="] = "0" })))));
            // Deleting the same user again is refused with the expected text.
            Error(Call("DELETE", "EditRequest", ("data", Json(new { HrID = hrId }))), "删除失败");
        }
    }
}
