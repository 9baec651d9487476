using Newtonsoft.Json.Linq;
using Xunit;

namespace Server.Tests
{
    public class HrTests : ServerTest
    {
        public HrTests(ServerFixture fixture) : base(fixture) { }

        /// <summary>
        /// Sent as ImageData when a staff record is added. The picture test checks that the stored
        /// copy begins with the PNG signature bytes.
        /// </summary>
        private const string Png1x1 = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==";
        /// <summary>
        /// Gives the first 8 of the 32 hex digits of a new GUID. Names and numbers then differ in
        /// every run, so the duplicate-name and duplicate-number checks only fire where a test
        /// repeats a value on purpose.
        /// </summary>
        private static string U() => Guid.NewGuid().ToString("N")[..8];
        private static string J(object o) => JObject.FromObject(o).ToString();

        /// <summary>
        /// Any extra (name, value) pairs, such as the company context, are sent alongside the
        /// record. The record itself always goes as a JSON string under "data".
        /// </summary>
        private JObject Edit(string type, object data, params (string, object)[] user) =>
            Client.Call(type, "EditRequest", user.Append(("data", J(data))).ToArray());
        /// <summary>
        /// Only page 1 of 50 rows is read. Each where key is a column plus its operator, and each
        /// value is an SQL literal, so strings must carry their own quotes, as in $"'{name}'".
        /// </summary>
        private JArray Page(string type, object where) =>
            Rows(Client.Call(type, "PageRequest", ("pageIndex", 1), ("pageSize", 50), ("strWhere", J(where))));
        /// <summary>
        /// Single throws when the view returns no row or more than one, so a failed lookup shows up
        /// as an exception rather than a null.
        /// </summary>
        private JObject View(string type, object where) =>
            (JObject)Rows(Client.Call(type, "ViewRequest", ("strWhere", J(where)))).Single();

        /// <summary>Company parameter as SysParameterChk reads it (value null: none).</summary>
        private void Param(string name, int? value, int corp = 1)
        {
            // Deleting first leaves at most one row per name and company. A null value leaves the
            // company with no row, so the lookup falls back to the global default.
            Fx.Sql($"delete from sysParameter where ParameterName='{name}' and CorpID={corp}");
            if (value != null) Fx.Sql($"insert into sysParameter (ParameterName,ParameterTitle,ParameterValue,CorpID) values ('{name}','{name}',{value},{corp})");
        }

        /// <summary>Runs the action with the global default of the parameter set to value (null: none), then puts the old one back.</summary>
        private void WithGlobal(string name, int? value, Action action)
        {
            // Renaming to name~ hides the current global default but keeps its value, so the
            // finally block can restore it even when the action throws.
            Fx.Sql($"update sysParameterGlobal set ParameterName='{name}~' where ParameterName='{name}'");
            try
            {
                if (value != null) Fx.Sql($"insert into sysParameterGlobal (ParameterName,ParameterTitle,ParameterValue) values ('{name}','{name}',{value})");
                action();
            }
            finally
            {
                // The inserted row is deleted before the rename back. Renaming first would leave
                // two rows under the same name.
                Fx.Sql($"delete from sysParameterGlobal where ParameterName='{name}'; update sysParameterGlobal set ParameterName='{name}' where ParameterName='{name}~'");
            }
        }

        private static JObject Staff(string name, object extra = null)
        {
            var o = JObject.FromObject(new
            {
                HrNum = "N" + name, HrPhoto = "", HrName = name, DeptID = 3, HrSex = true, HrDuty = "clerk", ShiftID = 1,
                HrAtt = true, HrStart = "2026-01-05 00:00:00", StaffType = 1, HrFormat = "2026-04-05 00:00:00",
                HrEnd = "2028-01-05 00:00:00", HrBirthday = "1990-02-03 00:00:00", HrMarry = 0, HrEdu = "", HrBelief = "",
                HrIDnum = "", HrJobYear = 2, HrBank = "", HrBankNum = "", HrMobile = "139", HrEmail = "", HrRegAddress = "",
                HrAddress = "", HrAbout = "", UserAdd = "admin", ImageData = ""
            });
            // Merge replaces properties of the same name, so extra can override any default or add
            // HrID for an edit.
            if (extra != null) o.Merge(JObject.FromObject(extra));
            return o;
        }

        /// <summary>Adds a staff record of company 1 (the default check state) and returns its HrID.</summary>
        private int AddStaff(string name, object extra = null)
        {
            // On success the reply's message holds the new HrID.
            var reply = Edit("HR_HR_ADD", Staff(name, extra));
            Assert.Equal("ok", (string)reply["statusCode"]);
            return int.Parse((string)reply["message"]);
        }

        /// <summary>
        /// Fx.Sql returns the selected columns separated by tabs. The attendance, overtime and
        /// reward dates used here all fall in March 2026, so their effects land in this row.
        /// </summary>
        private string Wage(int hrId, string cols) => Fx.Sql($"select {cols} from HrWage where HrID={hrId} and iYear=2026 and iMonth=3");

        [Fact]
        public void StaffRecordsAddPageViewEditBindAndDelete()
        {
            string name = "hr" + U();
            int id = AddStaff(name);
            // With the default check state of company 1, a new record reads HrChk 2.
            var row = Page("HR_HR_PAGE", new Dictionary<string, string> { ["HrName="] = $"'{name}'" }).Single();
            Assert.Equal(id, (int)row["HrID"]);
            Assert.Equal(2, (int)row["HrChk"]);
            Assert.Equal("clerk", (string)View("HR_HR_VIEW", new Dictionary<string, string> { ["HrID="] = id.ToString() })["HrDuty"]);

            var edited = Staff(name, new { HrID = id, HrDuty = "chief" });
            Assert.Equal("ok", (string)Edit("HR_HR_EDIT", edited)["statusCode"]);
            Assert.Equal("ok", (string)Edit("HR_HR_BINDUSERNAME", new { HrID = id, UserName = "u" + name })["statusCode"]);
            row = View("HR_HR_VIEW", new Dictionary<string, string> { ["HrID="] = id.ToString() });
            Assert.Equal("chief", (string)row["HrDuty"]);
            Assert.Equal("u" + name, (string)row["UserName"]);

            // HrPhoto is sent so the stored photo is removed along with the record.
            Assert.Equal("ok", (string)Edit("HR_HR_DELETE", new { HrID = id, HrPhoto = "" })["statusCode"]);
            Assert.Empty(Page("HR_HR_PAGE", new Dictionary<string, string> { ["HrName="] = $"'{name}'" }));
        }

        [Fact]
        public void ANewCompanyAddsStaffAndTakesTimeOffWithTheSchemasDefaults()
        {
            var corp = ("corpId", (object)90);   // never used: no parameter of its own yet
            var reply = Edit("HR_HR_ADD", Staff("new" + U()), corp);
            Assert.True((string)reply["statusCode"] == "ok", (string)reply["message"]);
            int hr = int.Parse((string)reply["message"]);
            // Company 90 has no parameter rows, yet both adds succeed. This relies on a global
            // default being present, since the check-state test shows the add is refused when
            // neither a company nor a global value exists.
            Assert.Equal("2", Fx.Sql($"select HrChk from HrStaff where HrID={hr}"));
            reply = Edit("HR_EXTRAOUT_ADD", ExtraOut(hr, 4, 4, 0), corp);
            Assert.True((string)reply["statusCode"] == "ok", (string)reply["message"]);
            // ExtraHolsOut 4 goes to the staff's time-off balance rather than to the wage.
            Assert.Equal("4.0000", Fx.Sql($"select HrExtraOut from HrStaff where HrID={hr}"));
        }

        [Fact]
        public void StaffCheckStateComesFromTheParameterAndEditChkChangesIt()
        {
            string name = "chk" + U();
            // no parameter for the company nor a global one: refused
            Param("HrStaffChk", null, 2);
            var company2 = new (string, object)[] { ("pstId", 3), ("loginCode", "LC-0003"), ("corpId", 2) };
            JObject reply = null;
            WithGlobal("HrStaffChk", null, () => reply = Edit("HR_HR_ADD", Staff(name), company2));
            Assert.Equal("error", (string)reply["statusCode"]);
            Assert.Contains("没有找到对应状态数据", (string)reply["message"]);
            // the global default is copied for the company and used
            WithGlobal("HrStaffChk", 2, () => reply = Edit("HR_HR_ADD", Staff(name), company2));
            Assert.Equal("ok", (string)reply["statusCode"]);
            // With the global default at 2, the record of company 2 gets HrChk 2.
            Assert.Equal("2", Fx.Sql($"select HrChk from HrStaff where HrID={reply["message"]} and CorpID=2"));
            // The global value was copied into company 2's own parameters. Later adds keep using
            // that row even after WithGlobal restores the global.
            Assert.Equal("2", Fx.Sql("select ParameterValue from sysParameter where ParameterName='HrStaffChk' and CorpID=2"));
            // a check by another company changes nothing; by its own it does
            int id = int.Parse((string)reply["message"]);
            // Without the company 2 context the call runs as company 1, which does not own this
            // record.
            Assert.Equal("error", (string)Edit("HR_HR_EDITCHK", new { HrID = id, HrChk = 3 })["statusCode"]);
            Assert.Equal("ok", (string)Edit("HR_HR_EDITCHK", new { HrID = id, HrChk = 3 }, company2)["statusCode"]);
            Assert.Equal("3", Fx.Sql($"select HrChk from HrStaff where HrID={id}"));
            // same name or same number again in the company: refused
            Assert.Contains("姓名存在重复", (string)Edit("HR_HR_ADD", Staff(name), company2)["message"]);
            // Different name, same HrNum, so only the number check can fire.
            Assert.Contains("单号存在重复", (string)Edit("HR_HR_ADD", Staff("x" + name, new { HrNum = "N" + name }), company2)["message"]);
        }

        [Fact]
        public void PictureGivesBackTheSavedStaffPhoto()
        {
            string name = "pic" + U();
            var add = Edit("HR_HR_ADD", Staff(name, new { HrPhoto = name + ".png", ImageData = Png1x1 }));
            Assert.True((string)add["statusCode"] == "ok", (string)add["message"]);
            var reply = Client.Call("HR_HR_PICTURE", "ViewRequest", ("strWhere", J(new { PicName = name + ".png" })));
            Assert.Equal("ok", (string)reply["statusCode"]);
            byte[] png = Convert.FromBase64String((string)reply["data"]);
            // 0x89 'P' 'N' 'G' are the first four bytes of the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
            // a new photo name without new image data renames the stored photo; deleting the staff removes it
            int id = int.Parse((string)add["message"]);
            // Staff sends ImageData "", so the stored file is renamed instead of being replaced.
            Assert.Equal("ok", (string)Edit("HR_HR_EDIT", Staff(name, new { HrID = id, HrPhoto = name + "b.png" }))["statusCode"]);
            string Picture(string pic) => (string)Client.Call("HR_HR_PICTURE", "ViewRequest", ("strWhere", J(new { PicName = pic })))["statusCode"];
            Assert.Equal("error", Picture(name + ".png"));
            Assert.Equal("ok", Picture(name + "b.png"));
            Assert.Equal("ok", (string)Edit("HR_HR_DELETE", new { HrID = id, HrPhoto = name + "b.png" })["statusCode"]);
            Assert.Equal("error", Picture(name + "b.png"));
        }

        [Fact]
        public void NumberMapCountsTheCompanysRecords()
        {
            // The counts cover the whole company, which also holds other tests' records, so only
            // differences are compared.
            JObject Counts() => JObject.Parse((string)Client.Call("HR_HR_NUMBERMAP", "ViewRequest", ("strWhere", "{}"))["data"]);
            var before = Counts();
            int id = AddStaff("num" + U());
            Edit("HR_EXTRAIN_ADD", ExtraIn(id, 2, 0, 0));
            var after = Counts();
            Assert.Equal(1, (int)after["HrStaffCount"] - (int)before["HrStaffCount"]);
            Assert.Equal(1, (int)after["HrExtraInCount"] - (int)before["HrExtraInCount"]);
            Assert.Equal(0, (int)after["HrExtraOutCount"] - (int)before["HrExtraOutCount"]);
            // The wage count rises by one, and the staff add alone makes no wage row (the wage
            // test pages exactly one row after its own add). The row therefore comes from the
            // overtime add.
            Assert.Equal(1, (int)after["HrWageCount"] - (int)before["HrWageCount"]);
        }

        private static object Att(int hrId, int iStart, object extra = null)
        {
            var o = JObject.FromObject(new
            {
                AttDate = "2026-03-02 00:00:00", AttType = 1, AttStart = "2026-03-02 08:10:00", AttEnd = "2026-03-02 17:00:00",
                iStart, iEnd = 0, iExtraIn = 1.5, iExtraOut = 0, iLeave = 0, iAbsent = 0, AttAbout = "", iEditStart = 0, iEditEnd = 0,
                ShiftID = 1, ShiftStart = "2026-03-02 08:00:00", ShiftEnd = "2026-03-02 17:00:00", HrID = hrId, DeptID = 3
            });
            if (extra != null) o.Merge(JObject.FromObject(extra));
            return o;
        }

        [Fact]
        public void AttendanceRecordsAndTheMonthsWage()
        {
            int hr = AddStaff("att" + U());
            Assert.Equal("ok", (string)Edit("HR_ATT_ADD", Att(hr, 10))["statusCode"]);
            // A second record for the same staff and date is refused.
            Assert.Contains("已经存在", (string)Edit("HR_ATT_ADD", Att(hr, 10))["message"]);
            var row = Page("HR_ATT_PAGE", new Dictionary<string, string> { ["HrID="] = hr.ToString() }).Single();
            Assert.Equal(10, (int)row["iStart"]);
            int attId = (int)row["AttID"];
            Assert.Equal(hr, (int)View("HR_ATT_VIEW", new Dictionary<string, string> { ["AttID="] = attId.ToString() })["HrID"]);
            // One attendance day with iStart 10 and iExtraIn 1.5 gives 1 day, 10 late, 1 late
            // count and 1.5 extra hours.
            Assert.Equal("1.0000\t10\t1\t1.5000", Wage(hr, "WageDay,WageLateTime,WageLateNum,WageExtraInHour"));

            Assert.Equal("ok", (string)Edit("HR_ATT_EDIT", Att(hr, 0, new { AttID = attId, iExtraIn = 2 }))["statusCode"]);
            // The edit replaces the record's share instead of adding to it: late 0, late count 0,
            // and 2 hours rather than 3.5.
            Assert.Equal("1.0000\t0\t0\t2.0000", Wage(hr, "WageDay,WageLateTime,WageLateNum,WageExtraInHour"));
            // moved to April, the record leaves March's wage and joins April's
            Assert.Equal("ok", (string)Edit("HR_ATT_EDIT", Att(hr, 0, new { AttID = attId, iExtraIn = 2, AttDate = "2026-04-02 00:00:00" }))["statusCode"]);
            // WageDay falls to 0, so moving the date takes the whole record out of March.
            Assert.Equal("0.0000\t0\t0\t0.0000", Wage(hr, "WageDay,WageLateTime,WageLateNum,WageExtraInHour"));
            Assert.Equal("1.0000\t2.0000", Fx.Sql($"select WageDay,WageExtraInHour from HrWage where HrID={hr} and iYear=2026 and iMonth=4"));
            Assert.Equal("ok", (string)Edit("HR_ATT_DELETE", new { AttID = attId })["statusCode"]);
            Assert.Equal("0.0000\t0\t0\t0.0000", Wage(hr, "WageDay,WageLateTime,WageLateNum,WageExtraInHour"));
            Assert.Empty(Page("HR_ATT_PAGE", new Dictionary<string, string> { ["HrID="] = hr.ToString() }));
        }

        /// <summary>
        /// The server reports ExtraType 1 for these records, and 2 for ExtraOut.
        /// </summary>
        private static object ExtraIn(int hrId, double hour, double holsIn, double money) => new
        {
            ExtraDate = "2026-03-10 00:00:00", ExtraStart = "2026-03-10 18:00:00", ExtraEnd = "2026-03-10 20:00:00",
            HrID = hrId, DeptID = 3, ExtraTagID = 1, ExtraHour = hour, ExtraHolsIn = holsIn, ExtraMoneyIn = money,
            ExtraAbout = "in", UserAdd = "admin"
        };

        private static object ExtraOut(int hrId, double hour, double holsOut, double money) => new
        {
            ExtraDate = "2026-03-12 00:00:00", ExtraStart = "2026-03-12 08:00:00", ExtraEnd = "2026-03-12 12:00:00",
            HrID = hrId, DeptID = 3, ExtraTagID = 2, ExtraHour = hour, ExtraHolsOut = holsOut, ExtraMoneyOut = money,
            ExtraAbout = "out", UserAdd = "admin"
        };

        [Fact]
        public void OvertimeInRecords()
        {
            int hr = AddStaff("ein" + U());
            Assert.Equal("ok", (string)Edit("HR_EXTRAIN_ADD", ExtraIn(hr, 3, 0, 90))["statusCode"]);
            var row = Page("HR_EXTRAIN_PAGE", new Dictionary<string, string> { ["HrID="] = hr.ToString() }).Single();
            Assert.Equal(90m, (decimal)row["ExtraMoneyIn"]);
            int id = (int)row["ExtraID"];
            Assert.Equal(1, (int)View("HR_EXTRAIN_VIEW", new Dictionary<string, string> { ["ExtraID="] = id.ToString() })["ExtraType"]);

            var edit = JObject.FromObject(ExtraIn(hr, 4, 0, 120)); edit["ExtraID"] = id;
            Assert.Equal("ok", (string)Edit("HR_EXTRAIN_EDIT", edit)["statusCode"]);
            // Going from 3 h and 90 to 4 h and 120 leaves 120 and 4, so the old share is removed
            // before the new one is added.
            Assert.Equal("120.0000\t4.0000", Wage(hr, "WageExtraIn,WageExtraInHour"));
            Assert.Equal("ok", (string)Edit("HR_EXTRAIN_DELETE", new { ExtraID = id })["statusCode"]);
            Assert.Equal("0.0000\t0.0000", Wage(hr, "WageExtraIn,WageExtraInHour"));
            Assert.Empty(Page("HR_EXTRAIN_PAGE", new Dictionary<string, string> { ["HrID="] = hr.ToString() }));

            // overtime without money, then with money, then taken as time off: the wage takes each change once
            Edit("HR_EXTRAIN_ADD", ExtraIn(hr, 3, 0, 0));
            // The earlier record was deleted, so this staff has exactly one HrExtra row and the
            // query returns a single ID.
            edit = JObject.FromObject(ExtraIn(hr, 4, 0, 0)); edit["ExtraID"] = int.Parse(Fx.Sql($"select ExtraID from HrExtra where HrID={hr}"));
            Assert.Equal("ok", (string)Edit("HR_EXTRAIN_EDIT", edit)["statusCode"]);
            Assert.Equal("0.0000\t4.0000", Wage(hr, "WageExtraIn,WageExtraInHour"));
            edit["ExtraMoneyIn"] = 120;
            Assert.Equal("ok", (string)Edit("HR_EXTRAIN_EDIT", edit)["statusCode"]);
            edit["ExtraHolsIn"] = 4;
            Assert.Equal("ok", (string)Edit("HR_EXTRAIN_EDIT", edit)["statusCode"]);
            // With ExtraHolsIn 4 the hours move from the wage to the HrExtraIn balance. Both wage
            // columns drop to 0 and the balance reads 4.
            Assert.Equal("0.0000\t0.0000", Wage(hr, "WageExtraIn,WageExtraInHour"));
            Assert.Equal("4.0000", Fx.Sql($"select HrExtraIn from HrStaff where HrID={hr}"));
        }

        [Fact]
        public void OvertimeOutRecords()
        {
            int hr = AddStaff("eout" + U());
            Assert.Equal("ok", (string)Edit("HR_EXTRAOUT_ADD", ExtraOut(hr, 4, 4, 0))["statusCode"]);
            var row = Page("HR_EXTRAOUT_PAGE", new Dictionary<string, string> { ["HrID="] = hr.ToString() }).Single();
            Assert.Equal(4m, (decimal)row["ExtraHolsOut"]);
            int id = (int)row["ExtraID"];
            Assert.Equal(2, (int)View("HR_EXTRAOUT_VIEW", new Dictionary<string, string> { ["ExtraID="] = id.ToString() })["ExtraType"]);
            Assert.Equal("4.0000", Fx.Sql($"select HrExtraOut from HrStaff where HrID={hr}"));

            var edit = JObject.FromObject(ExtraOut(hr, 6, 6, 0)); edit["ExtraID"] = id;
            Assert.Equal("ok", (string)Edit("HR_EXTRAOUT_EDIT", edit)["statusCode"]);
            Assert.Equal("6.0000", Fx.Sql($"select HrExtraOut from HrStaff where HrID={hr}"));
            Assert.Equal("ok", (string)Edit("HR_EXTRAOUT_DELETE", new { ExtraID = id })["statusCode"]);
            Assert.Equal("0.0000", Fx.Sql($"select HrExtraOut from HrStaff where HrID={hr}"));
            Assert.Empty(Page("HR_EXTRAOUT_PAGE", new Dictionary<string, string> { ["HrID="] = hr.ToString() }));

            // a leave taken off the wage, then taken as time off: its money leaves the wage
            Edit("HR_EXTRAOUT_ADD", ExtraOut(hr, 2, 0, 30));
            // With ExtraHolsOut 0, the 30 and the 2 hours count against the wage.
            Assert.Equal("30.0000\t2.0000", Wage(hr, "WageExtraOut,WageExtraOutHour"));
            edit = JObject.FromObject(ExtraOut(hr, 2, 2, 30)); edit["ExtraID"] = int.Parse(Fx.Sql($"select ExtraID from HrExtra where HrID={hr}"));
            Assert.Equal("ok", (string)Edit("HR_EXTRAOUT_EDIT", edit)["statusCode"]);
            Assert.Equal("0.0000\t0.0000", Wage(hr, "WageExtraOut,WageExtraOutHour"));
        }

        [Fact]
        public void OvertimeOutOnlyAfterOvertimeInWhereTheParameterSaysSo()
        {
            int hr = AddStaff("after" + U());
            Param("IsExtraOutAfterExtraIn", null);
            WithGlobal("IsExtraOutAfterExtraIn", null, () =>
                Assert.Contains("没有找到允许先调休后加班状态数据", (string)Edit("HR_EXTRAOUT_ADD", ExtraOut(hr, 4, 4, 0))["message"]));

            // Value 2 turns on the rule that time off may not exceed the HrExtraIn balance.
            Param("IsExtraOutAfterExtraIn", 2);
            // The balance is still 0, so 4 hours are refused.
            Assert.Contains("不允许超出可调休工时", (string)Edit("HR_EXTRAOUT_ADD", ExtraOut(hr, 4, 4, 0))["message"]);
            Assert.Equal("ok", (string)Edit("HR_EXTRAIN_ADD", ExtraIn(hr, 8, 8, 0))["statusCode"]);
            Assert.Equal("8.0000", Fx.Sql($"select HrExtraIn from HrStaff where HrID={hr}"));
            Assert.Equal("ok", (string)Edit("HR_EXTRAOUT_ADD", ExtraOut(hr, 5, 5, 0))["statusCode"]);
            // 5 already taken plus 4 would be 9, which exceeds the balance of 8.
            Assert.Contains("不允许超出可调休工时", (string)Edit("HR_EXTRAOUT_ADD", ExtraOut(hr, 4, 4, 0))["message"]);
            // editing the 5 hours to 8 stays inside the balance, to 9 does not
            int id = int.Parse(Fx.Sql($"select ExtraID from HrExtra where HrID={hr} and ExtraType=2"));
            // On edit the record's own 5 hours are left out of the check: 9 exceeds 8 and is
            // refused. The check follows ExtraHolsOut, since ExtraHour stays at 9 when 8 passes.
            var edit = JObject.FromObject(ExtraOut(hr, 9, 9, 0)); edit["ExtraID"] = id;
            Assert.Contains("不允许超出可调休工时", (string)Edit("HR_EXTRAOUT_EDIT", edit)["message"]);
            edit["ExtraHolsOut"] = 8;
            Assert.Equal("ok", (string)Edit("HR_EXTRAOUT_EDIT", edit)["statusCode"]);

            Param("IsExtraOutAfterExtraIn", null);   // the company takes the default again: allowed
            Assert.Equal("ok", (string)Edit("HR_EXTRAOUT_ADD", ExtraOut(hr, 4, 4, 0))["statusCode"]);
            // 8 plus 4 gives 12, so without the rule HrExtraOut may exceed HrExtraIn.
            Assert.Equal("8.0000\t12.0000", Fx.Sql($"select HrExtraIn,HrExtraOut from HrStaff where HrID={hr}"));
        }

        [Fact]
        public void WageTotalsFollowOvertimeAndRewards()
        {
            int hr = AddStaff("wt" + U());
            Edit("HR_EXTRAIN_ADD", ExtraIn(hr, 3, 0, 100));
            Edit("HR_EXTRAOUT_ADD", ExtraOut(hr, 2, 0, 30));
            // The extra-out money is not taken off the total. WagePaid is 100 − 30 = 70.
            Assert.Equal("100.0000\t30.0000\t100.0000\t70.0000", Wage(hr, "WageExtraIn,WageExtraOut,WageTotal,WagePaid"));

            object Reward(int struType, double moneyIn, double moneyOut) => new
            {
                RewardDate = "2026-03-15 00:00:00", HrID = hr, DeptID = 3, StruID = 1, StruType = struType, MoneyIn = moneyIn,
                MoneyOut = moneyOut, HrMentA = struType == 1 ? 1 : 0, HrMentB = 0, HrMentC = 0, HrFaultA = struType == 2 ? 1 : 0,
                HrFaultB = 0, HrFaultC = 0, UserAdd = "admin", RewardAbout = ""
            };
            Edit("HR_REWARD_ADD", Reward(1, 50, 0));   // attendance bonus
            Edit("HR_REWARD_ADD", Reward(2, 0, 20));   // job penalty
            Edit("HR_REWARD_ADD", Reward(4, 40, 0));   // cash: in the total, not in the paid
            // The total is 100 + 50 + 40 − 20 = 170, since the penalty lowers it. WagePaid is 170
            // − 30 − 40 = 100.
            Assert.Equal("50.0000\t20.0000\t40.0000\t170.0000\t100.0000", Wage(hr, "WageAttIn,WageJobOut,WageCash,WageTotal,WagePaid"));
            // Each reward flag is counted on both the month's wage and the staff record.
            Assert.Equal("1\t1", Wage(hr, "WageMentA,WageFaultA"));
            Assert.Equal("1\t1", Fx.Sql($"select HrMentA,HrFaultA from HrStaff where HrID={hr}"));

            // the bonus lowered from 50 to 35, then the penalty deleted
            int bonus = int.Parse(Fx.Sql($"select RewardID from HrReward where HrID={hr} and StruType=1"));
            var edit = JObject.FromObject(Reward(1, 35, 0)); edit["RewardID"] = bonus;
            Assert.Equal("ok", (string)Edit("HR_REWARD_EDIT", edit)["statusCode"]);
            // The total is 100 + 35 + 40 − 20 = 155, and WagePaid is 155 − 30 − 40 = 85.
            Assert.Equal("35.0000\t155.0000\t85.0000", Wage(hr, "WageAttIn,WageTotal,WagePaid"));
            int penalty = int.Parse(Fx.Sql($"select RewardID from HrReward where HrID={hr} and StruType=2"));
            Assert.Equal("ok", (string)Edit("HR_REWARD_DELETE", new { RewardID = penalty })["statusCode"]);
            // The total is 100 + 35 + 40 = 175 and WagePaid is 105. Deleting the penalty also
            // clears its flag count.
            Assert.Equal("0.0000\t175.0000\t105.0000\t0", Wage(hr, "WageJobOut,WageTotal,WagePaid,WageFaultA"));
        }

        [Fact]
        public void RewardRecords()
        {
            int hr = AddStaff("rw" + U());
            var reward = JObject.FromObject(new
            {
                RewardDate = "2026-03-15 00:00:00", HrID = hr, DeptID = 3, StruID = 1, StruType = 3, MoneyIn = 10, MoneyOut = 0,
                HrMentA = 0, HrMentB = 1, HrMentC = 0, HrFaultA = 0, HrFaultB = 0, HrFaultC = 0, UserAdd = "admin", RewardAbout = "good"
            });
            Assert.Equal("ok", (string)Edit("HR_REWARD_ADD", reward)["statusCode"]);
            var row = Page("HR_REWARD_PAGE", new Dictionary<string, string> { ["HrID="] = hr.ToString() }).Single();
            Assert.Equal(10m, (decimal)row["MoneyIn"]);
            int id = (int)row["RewardID"];
            Assert.Equal("good", (string)View("HR_REWARD_VIEW", new Dictionary<string, string> { ["RewardID="] = id.ToString() })["RewardAbout"]);
            // StruType 3 lands in WageOtherIn.
            Assert.Equal("10.0000\t1", Wage(hr, "WageOtherIn,WageMentB"));
            Assert.Equal("1", Fx.Sql($"select HrMentB from HrStaff where HrID={hr}"));
        }

        [Fact]
        public void WageRecords()
        {
            int hr = AddStaff("wg" + U());
            // July 2025 stays clear of the March 2026 rows. The totals are supplied by the caller:
            // 3000 + 500 + 200 + 100 + 50 − 20 = 3830.
            var wage = JObject.FromObject(new
            {
                iYear = 2025, iMonth = 7, WageDay = 22, WageBase = 3000, WagePiece = 500, WageOvertime = 200, WageAgent = 100,
                WageAward = 50, WagePunish = 20, WageTotal = 3830, WagePaid = 3730, HrID = hr
            });
            Assert.Equal("ok", (string)Edit("HR_WAGE_ADD", wage)["statusCode"]);
            var row = Page("HR_WAGE_PAGE", new Dictionary<string, string> { ["HrID="] = hr.ToString() }).Single();
            Assert.Equal(3830m, (decimal)row["WageTotal"]);
            int id = (int)row["WageID"];
            Assert.Equal(3000m, (decimal)View("HR_WAGE_VIEW", new Dictionary<string, string> { ["WageID="] = id.ToString() })["WageBase"]);

            wage["WageID"] = id; wage["WagePaid"] = 3700;
            var company2 = new (string, object)[] { ("pstId", 3), ("loginCode", "LC-0003"), ("corpId", 2) };
            // The record belongs to company 1, so company 2's edit is refused and WagePaid stays
            // unchanged until the next call.
            Assert.Equal("error", (string)Edit("HR_WAGE_EDIT", wage, company2)["statusCode"]);
            Assert.Equal("ok", (string)Edit("HR_WAGE_EDIT", wage)["statusCode"]);
            Assert.Equal("3700.0000", Fx.Sql($"select WagePaid from HrWage where WageID={id}"));
            Assert.Equal("ok", (string)Edit("HR_WAGE_DELETE", new { WageID = id })["statusCode"]);
            Assert.Empty(Page("HR_WAGE_PAGE", new Dictionary<string, string> { ["HrID="] = hr.ToString() }));
        }

        [Fact]
        public void LabourContractRecords()
        {
            int hr = AddStaff("lab" + U());
            string num = "L" + U();
            object Lab(string n) => new { LabNum = n, LabTagID = 1, LabStart = "2026-01-01 00:00:00", LabEnd = "2027-12-31 00:00:00", LabAbout = "", HrID = hr, DeptID = 3 };
            Assert.Equal("ok", (string)Edit("HR_LAB_ADD", Lab(num))["statusCode"]);
            Assert.Contains("合同单号重复", (string)Edit("HR_LAB_ADD", Lab(num))["message"]);
            var row = Page("HR_LAB_PAGE", new Dictionary<string, string> { ["HrID="] = hr.ToString() }).Single();
            int id = (int)row["LabID"];
            Assert.Equal(num, (string)View("HR_LAB_VIEW", new Dictionary<string, string> { ["LabID="] = id.ToString() })["LabNum"]);
            var edit = JObject.FromObject(Lab(num + "b")); edit["LabID"] = id; edit["LabEnd"] = "2028-06-30T00:00:00"; // as the replies give dates
            Assert.Equal("ok", (string)Edit("HR_LAB_EDIT", edit)["statusCode"]);
            // The database gives datetimes back with milliseconds.
            Assert.Equal(num + "b\t2028-06-30 00:00:00.000", Fx.Sql($"select LabNum,LabEnd from HrStaffLab where LabID={id}"));
            Assert.Equal("ok", (string)Edit("HR_LAB_DELETE", new { LabID = id })["statusCode"]);
            Assert.Empty(Page("HR_LAB_PAGE", new Dictionary<string, string> { ["HrID="] = hr.ToString() }));
        }

        [Fact]
        public void StaffContactRecords()
        {
            int hr = AddStaff("lk" + U());
            object Linker(string n) => new { LinkerName = n, LinkerRelat = "mother", LinkerSex = 0, LinkerTel = "", LinkerMobile = "138", LinkerQQ = "", LinkerEmail = "", LinkerAddress = "", HrID = hr, DeptID = 3 };
            Assert.Equal("ok", (string)Edit("HR_LINKER_ADD", Linker("Ann"))["statusCode"]);
            Assert.Contains("联系人姓名重复", (string)Edit("HR_LINKER_ADD", Linker("Ann"))["message"]);
            int id = (int)Page("HR_LINKER_PAGE", new Dictionary<string, string> { ["HrID="] = hr.ToString() }).Single()["LinkerID"];
            Assert.Equal("mother", (string)View("HR_LINKER_VIEW", new Dictionary<string, string> { ["LinkerID="] = id.ToString() })["LinkerRelat"]);
            var edit = JObject.FromObject(Linker("Anna")); edit["LinkerID"] = id;
            Assert.Equal("ok", (string)Edit("HR_LINKER_EDIT", edit)["statusCode"]);
            Assert.Equal("Anna", Fx.Sql($"select LinkerName from HrStaffLinker where LinkerID={id}"));
            Assert.Equal("ok", (string)Edit("HR_LINKER_DELETE", new { LinkerID = id })["statusCode"]);
            Assert.Empty(Page("HR_LINKER_PAGE", new Dictionary<string, string> { ["HrID="] = hr.ToString() }));
        }

        [Fact]
        public void PostRecordsMoveTheStaff()
        {
            int hr = AddStaff("post" + U());
            // IsUpdateHr true makes the add also write DeptID and duty into HrStaff.
            var post = new { PostDuty = "manager", PostDeptID = 7, HrID = hr, PostDate = "2026-03-01 00:00:00", IsUpdateHr = true, PostAbout = "" };
            Assert.Equal("ok", (string)Edit("HR_POST_ADD", post)["statusCode"]);
            Assert.Equal("7\tmanager", Fx.Sql($"select DeptID,HrDuty from HrStaff where HrID={hr}"));
            // Unlike the other pages, this where key names the column with its table.
            var row = Page("HR_POST_PAGE", new Dictionary<string, string> { ["[HrStaffPost].HrID="] = hr.ToString() }).Single();
            Assert.Equal("manager", (string)row["PostDuty"]);
            int id = (int)row["PostID"];
            Assert.Equal(7, (int)View("HR_POST_VIEW", new Dictionary<string, string> { ["PostID="] = id.ToString() })["DeptID"]);
            var edit = JObject.FromObject(post); edit["PostID"] = id; edit["PostDuty"] = "director";
            Assert.Equal("ok", (string)Edit("HR_POST_EDIT", edit)["statusCode"]);
            // The edit is checked on HrStaffPost, where the duty column is called HrDuty.
            Assert.Equal("director", Fx.Sql($"select HrDuty from HrStaffPost where PostID={id}"));
            Assert.Equal("ok", (string)Edit("HR_POST_DELETE", new { PostID = id })["statusCode"]);
            Assert.Empty(Page("HR_POST_PAGE", new Dictionary<string, string> { ["[HrStaffPost].HrID="] = hr.ToString() }));
        }

        [Fact]
        public void InsuranceRecords()
        {
            int hr = AddStaff("sos" + U());
            string num = "S" + U();
            object Sos(string n) => new { SosNum = n, SosTagID = 1, SosStart = "2026-01-01 00:00:00", SosEnd = "2026-12-31 00:00:00", SosAbout = "", HrID = hr, DeptID = 3 };
            Assert.Equal("ok", (string)Edit("HR_SOS_ADD", Sos(num))["statusCode"]);
            Assert.Contains("保险编号重复", (string)Edit("HR_SOS_ADD", Sos(num))["message"]);
            int id = (int)Page("HR_SOS_PAGE", new Dictionary<string, string> { ["HrID="] = hr.ToString() }).Single()["SosID"];
            Assert.Equal(num, (string)View("HR_SOS_VIEW", new Dictionary<string, string> { ["SosID="] = id.ToString() })["SosNum"]);
            var edit = JObject.FromObject(Sos(num + "b")); edit["SosID"] = id;
            Assert.Equal("ok", (string)Edit("HR_SOS_EDIT", edit)["statusCode"]);
            Assert.Equal(num + "b", Fx.Sql($"select SosNum from HrStaffSos where SosID={id}"));
            Assert.Equal("ok", (string)Edit("HR_SOS_DELETE", new { SosID = id })["statusCode"]);
            Assert.Empty(Page("HR_SOS_PAGE", new Dictionary<string, string> { ["HrID="] = hr.ToString() }));
        }
    }
}
