using Newtonsoft.Json.Linq;
using Xunit;

namespace Server.Tests
{
    /// <summary>Wh documents: warehouse receipts (Rk) and issues (Ck) of Whs, and their lines (WhsDetail).</summary>
    public class WhsTests : ServerTest
    {
        public WhsTests(ServerFixture fixture) : base(fixture)
        {
            Fx.Sql("insert into Corp (CorpID) select 1 from dual where not exists (select 1 from Corp where CorpID=1)");
        }

        /// <summary>Sets company 1's parameters (WhWhs*Chk, IsNegativeStock).</summary>
        private void Param(string name, int value)
        {
            Fx.Sql($"delete from sysParameter where ParameterName='{name}' and CorpID=1; insert into sysParameter (ParameterName,ParameterTitle,ParameterValue,CorpID) values ('{name}','{name}',{value},1)");
        }

        private void Item(int id, decimal stock) =>
            Fx.Sql($"delete from WhItem where ItemID={id}; insert into WhItem (ItemID,ItemName,StockNow,CorpID) values ({id},'whdoc item {id}',{stock},1)");

        private decimal Stock(int id) => decimal.Parse(Fx.Sql($"select StockNow from WhItem where ItemID={id}"));

        private decimal Num(string sql) => decimal.Parse(Fx.Sql(sql));

        private JObject Edit(string type, object data) => Client.Call(type, "EditRequest", ("data", JObject.FromObject(data).ToString()));

        private static void Ok(JObject reply) => Assert.True((string)reply["statusCode"] == "ok", (string)reply["message"]);

        /// <summary>A job that fails partway (a line that does not parse, an order that is gone) answers an error and leaves
        /// nothing it wrote before the failure: documents, lines, number counters and what the given queries read are as they were.</summary>
        private void FailsLeavingNothing(string type, object data, params string[] queries)
        {
            string sql = string.Join(";", new[] { "select count(*) from WhWhs", "select count(*) from WhWhsDetail", "select AutoRK,AutoCK from Corp where CorpID=1" }.Concat(queries));
            string before = Fx.Sql(sql);
            var reply = Edit(type, data);
            Assert.Equal("error", (string)reply["statusCode"]);
            Assert.Equal(before, Fx.Sql(sql));
        }

        /// <summary>The one document whose column matches, read back through WH_WHS_PAGE.</summary>
        private JObject Doc(string value, string column = "LinkNum")
        {
            var reply = Client.Call("WH_WHS_PAGE", "PageRequest", ("pageIndex", 1), ("pageSize", 10), ("strWhere", "{\"" + column + "=\":\"'" + value + "'\"}"));
            Ok(reply);
            return (JObject)Assert.Single(Rows(reply));
        }

        private JArray EditView(string type, string where) =>
            Rows(Client.Call(type, "PageRequest", ("pageIndex", 1), ("pageSize", 10), ("strWhere", where)));

        /// <summary>A purchase order (PuOrder, PuOrderDetail, PuUnit) of one line.</summary>
        private void PuOrder(int id, string num, int itemId, decimal price) => Order("Pu", id, num, itemId, price);

        /// <summary>A sales order (SaOrder, SaOrderDetail, SaUnit) of one line.</summary>
        private void SaOrder(int id, string num, int itemId, decimal price) => Order("Sa", id, num, itemId, price);

        private void Order(string p, int id, string num, int itemId, decimal price)
        {
            Fx.Sql($"delete from {p}Order where OrderID={id}; delete from {p}OrderDetail where DetailID={id}; delete from {p}Unit where UnitID={id};" +
                   $"insert into {p}Order (OrderID,OrderNum,UnitID,CorpID) values ({id},'{num}',{id},1);" +
                   $"insert into {p}OrderDetail (DetailID,OrderID,ItemID,DetailPrice,AmountIn,AmountOut,CorpID) values ({id},{id},{itemId},{price},10,10,1);" +
                   $"insert into {p}Unit (UnitID,CorpID) values ({id},1)");
        }

        /// <summary>A production plan (PdPlan) of one product with one material line (PdPlanBom).</summary>
        private void Plan(int id, string num, int itemId, int bomItemId)
        {
            Fx.Sql($"delete from PdPlan where PlanID={id}; delete from PdPlanBom where DetailID={id};" +
                   $"insert into PdPlan (PlanID,PlanNum,ItemID,CorpID) values ({id},'{num}',{itemId},1);" +
                   $"insert into PdPlanBom (DetailID,PlanID,BomItemID,BomAmount,CorpID) values ({id},{id},{bomItemId},8,1)");
        }

        private static Dictionary<string, object> Head(string linkNum, string lines, string message) => new Dictionary<string, object>
        {
            ["WhsDate"] = "2026-12-10", ["LinkNum"] = linkNum, ["DriverID"] = 0, ["DriverNum"] = "", ["UserAdd"] = "tester",
            ["WhsAbout"] = "whdoc " + linkNum, ["HrID"] = 7, ["UnitID"] = 0, [lines] = JArray.Parse(message)
        };

        private static Dictionary<string, object> With(Dictionary<string, object> d, params (string k, object v)[] more)
        {
            foreach (var (k, v) in more) d[k] = v;
            return d;
        }

        [Fact]
        public void DocumentsSavedInOneSecondPageNewestFirst()
        {
            Item(880901, 0);
            PuOrder(880901, "WHD-MS-1", 880901, 1m);
            for (int i = 0; i < 2; i++)
                Ok(Edit("WH_WHS_ADDBUYRK", Head("WHD-MS-1", "BuyMessage", "[{DetailID:880901,ItemID:880901,DetailPrice:1,AmountIn:1}]")));
            Assert.Equal("2", Fx.Sql("select count(distinct iDateAdd) from WhWhs where LinkNum='WHD-MS-1'"));   // milliseconds kept
            JToken Page(int index) => Assert.Single(Rows(Client.Call("WH_WHS_PAGE", "PageRequest", ("pageIndex", index), ("pageSize", 1), ("strWhere", "{\"LinkNum=\":\"'WHD-MS-1'\"}"))))["WhsID"];
            Assert.Equal(Fx.Sql("select WhsID from WhWhs where LinkNum='WHD-MS-1' order by WhsID desc"), Page(1) + "\n" + Page(2));
        }

        [Fact]
        public void BuyReceiptAddViewEditDelete()
        {
            Param("WhWhsCgRkChk", 4);
            Item(880101, 5);
            PuOrder(880101, "WHD-CG-1", 880101, 2.5m);
            string[] sums = { "select StockNow from WhItem where ItemID=880101", "select WhsIn from PuOrderDetail where DetailID=880101", "select WhsIn from PuOrder where OrderID=880101", "select TotalWhsIn from PuUnit where UnitID=880101" };
            FailsLeavingNothing("WH_WHS_ADDBUYRK", Head("WHD-CG-1", "BuyMessage", "[{DetailID:880101,ItemID:880101,DetailPrice:2.5,AmountIn:10},{DetailID:880101,ItemID:880101,DetailPrice:'x',AmountIn:1}]"), sums);

            Ok(Edit("WH_WHS_ADDBUYRK", Head("WHD-CG-1", "BuyMessage", "[{DetailID:880101,ItemID:880101,DetailPrice:2.5,AmountIn:10}]")));
            JObject doc = Doc("WHD-CG-1");
            Assert.Equal(3, (int)doc["WhsType"]);
            Assert.Equal(4, (int)doc["WhsChk"]);
            Assert.StartsWith("RK", (string)doc["WhsNum"]);
            int whsId = (int)doc["WhsID"];
            Assert.Equal(15, Stock(880101));
            Assert.Equal(10, Num("select WhsIn from PuOrderDetail where DetailID=880101"));
            Assert.Equal(25, Num("select WhsIn from PuOrder where OrderID=880101"));
            Assert.Equal(25, Num("select TotalWhsIn from PuUnit where UnitID=880101"));

            JObject line = (JObject)Assert.Single(EditView("WH_WHS_EDITVIEWBUYRK", $"{{\"OrderNum\":\"WHD-CG-1\",\"WhsID\":\"{whsId}\"}}"));
            Assert.Equal(10, (decimal)line["CurAmount"]);
            Assert.Equal(880101, (int)line["DetailID"]);

            Ok(Edit("WH_WHS_EDITBUYRK", With(Head("WHD-CG-1", "BuyMessage", $"[{{DetailID:880101,ItemID:880101,WhsDetailID:{line["WhsDetailID"]},AmountIn:6}}]"), ("WhsID", whsId))));
            Assert.Equal(11, Stock(880101));
            Assert.Equal(6, Num("select WhsIn from PuOrderDetail where DetailID=880101"));
            Assert.Equal(15, Num("select WhsIn from PuOrder where OrderID=880101"));

            FailsLeavingNothing("WH_WHS_DELETEBUYRK", new { WhsID = whsId, LinkNum = "WHD-CG-GONE" }, sums);
            Ok(Edit("WH_WHS_DELETEBUYRK", new { WhsID = whsId, LinkNum = "WHD-CG-1" }));
            Assert.Equal(5, Stock(880101));
            Assert.Equal(0, Num("select WhsIn from PuOrderDetail where DetailID=880101"));
            Assert.Equal(0, Num("select WhsIn from PuOrder where OrderID=880101"));
            Assert.Equal("0", Fx.Sql($"select count(*) from WhWhsDetail where WhsID={whsId}"));
        }

        [Fact]
        public void BuyIssueAddViewEditDelete()
        {
            Param("WhWhsCtCkChk", 4);
            Item(880201, 20);
            PuOrder(880201, "WHD-CT-1", 880201, 2m);
            string[] sums = { "select StockNow from WhItem where ItemID=880201", "select WhsOut from PuOrderDetail where DetailID=880201", "select WhsOut from PuOrder where OrderID=880201", "select TotalWhsOut from PuUnit where UnitID=880201" };
            FailsLeavingNothing("WH_WHS_ADDBUYCK", Head("WHD-CT-1", "BuyMessage", "[{DetailID:880201,ItemID:880201,DetailPrice:2,AmountOut:4},{DetailID:880201,ItemID:880201,DetailPrice:'x',AmountOut:1}]"), sums);

            Ok(Edit("WH_WHS_ADDBUYCK", Head("WHD-CT-1", "BuyMessage", "[{DetailID:880201,ItemID:880201,DetailPrice:2,AmountOut:4}]")));
            JObject doc = Doc("WHD-CT-1");
            Assert.Equal(4, (int)doc["WhsType"]);
            Assert.StartsWith("CK", (string)doc["WhsNum"]);
            int whsId = (int)doc["WhsID"];
            Assert.Equal(16, Stock(880201));
            Assert.Equal(4, Num("select WhsOut from PuOrderDetail where DetailID=880201"));
            Assert.Equal(8, Num("select WhsOut from PuOrder where OrderID=880201"));
            Assert.Equal(8, Num("select TotalWhsOut from PuUnit where UnitID=880201"));

            JObject line = (JObject)Assert.Single(EditView("WH_WHS_EDITVIEWBUYCK", $"{{\"OrderNum\":\"WHD-CT-1\",\"WhsID\":\"{whsId}\"}}"));
            Assert.Equal(4, (decimal)line["CurAmount"]);

            Ok(Edit("WH_WHS_EDITBUYCK", With(Head("WHD-CT-1", "BuyMessage", $"[{{DetailID:880201,ItemID:880201,WhsDetailID:{line["WhsDetailID"]},AmountOut:5}}]"), ("WhsID", whsId))));
            Assert.Equal(15, Stock(880201));
            Assert.Equal(5, Num("select WhsOut from PuOrderDetail where DetailID=880201"));
            Assert.Equal(10, Num("select WhsOut from PuOrder where OrderID=880201"));
            Assert.Equal(10, Num($"select CashOut from WhWhsDetail where WhsID={whsId}"));

            FailsLeavingNothing("WH_WHS_DELETEBUYCK", new { WhsID = whsId, LinkNum = "WHD-CT-GONE" }, sums);
            Ok(Edit("WH_WHS_DELETEBUYCK", new { WhsID = whsId, LinkNum = "WHD-CT-1" }));
            Assert.Equal(20, Stock(880201));
            Assert.Equal(0, Num("select WhsOut from PuOrderDetail where DetailID=880201"));
            Assert.Equal(0, Num("select WhsOut from PuOrder where OrderID=880201"));
            Assert.Equal(0, Num("select TotalWhsOut from PuUnit where UnitID=880201"));
        }

        [Fact]
        public void SellIssueAddViewEditDelete()
        {
            Param("WhWhsXsCkChk", 4);
            Item(880301, 20);
            SaOrder(880301, "WHD-XS-1", 880301, 3m);
            string[] sums = { "select StockNow from WhItem where ItemID=880301", "select WhsOut from SaOrderDetail where DetailID=880301", "select WhsOut from SaOrder where OrderID=880301", "select TotalWhsOut from SaUnit where UnitID=880301" };
            FailsLeavingNothing("WH_WHS_ADDSELLCK", Head("WHD-XS-1", "SellMessage", "[{DetailID:880301,ItemID:880301,DetailPrice:3,AmountOut:5},{DetailID:880301,ItemID:880301,DetailPrice:'x',AmountOut:1}]"), sums);

            Ok(Edit("WH_WHS_ADDSELLCK", Head("WHD-XS-1", "SellMessage", "[{DetailID:880301,ItemID:880301,DetailPrice:3,AmountOut:5}]")));
            JObject doc = Doc("WHD-XS-1");
            Assert.Equal(2, (int)doc["WhsType"]);
            int whsId = (int)doc["WhsID"];
            Assert.Equal(15, Stock(880301));
            Assert.Equal(5, Num("select WhsOut from SaOrderDetail where DetailID=880301"));
            Assert.Equal(15, Num("select WhsOut from SaOrder where OrderID=880301"));
            Assert.Equal(15, Num("select TotalWhsOut from SaUnit where UnitID=880301"));
            Assert.Equal(15, Num($"select CashOut from WhWhsDetail where WhsID={whsId}"));

            JObject line = (JObject)Assert.Single(EditView("WH_WHS_EDITVIEWSELLCK", $"{{\"OrderNum\":\"WHD-XS-1\",\"WhsID\":\"{whsId}\"}}"));
            Assert.Equal(5, (decimal)line["CurAmount"]);
            Assert.Equal(5, (decimal)line["WhsOut"]);

            Ok(Edit("WH_WHS_EDITSELLCK", With(Head("WHD-XS-1", "SellMessage", $"[{{DetailID:880301,ItemID:880301,WhsDetailID:{line["WhsDetailID"]},AmountOut:2}}]"), ("WhsID", whsId))));
            Assert.Equal(18, Stock(880301));
            Assert.Equal(2, Num("select WhsOut from SaOrderDetail where DetailID=880301"));
            Assert.Equal(6, Num("select WhsOut from SaOrder where OrderID=880301"));

            FailsLeavingNothing("WH_WHS_DELETESELLCK", new { WhsID = whsId, LinkNum = "WHD-XS-GONE" }, sums);
            Ok(Edit("WH_WHS_DELETESELLCK", new { WhsID = whsId, LinkNum = "WHD-XS-1" }));
            Assert.Equal(20, Stock(880301));
            Assert.Equal(0, Num("select WhsOut from SaOrderDetail where DetailID=880301"));
            Assert.Equal(0, Num("select WhsOut from SaOrder where OrderID=880301"));
            Assert.Equal(0, Num("select TotalWhsOut from SaUnit where UnitID=880301"));
        }

        [Fact]
        public void SellReceiptAddViewEditDelete()
        {
            Param("WhWhsXtRkChk", 4);
            Item(880401, 0);
            SaOrder(880401, "WHD-XT-1", 880401, 4m);
            string[] sums = { "select StockNow from WhItem where ItemID=880401", "select WhsIn from SaOrderDetail where DetailID=880401", "select WhsIn from SaOrder where OrderID=880401", "select TotalWhsIn from SaUnit where UnitID=880401" };
            FailsLeavingNothing("WH_WHS_ADDSELLRK", Head("WHD-XT-1", "SellMessage", "[{DetailID:880401,ItemID:880401,DetailPrice:4,AmountIn:3},{DetailID:880401,ItemID:880401,DetailPrice:'x',AmountIn:1}]"), sums);

            Ok(Edit("WH_WHS_ADDSELLRK", Head("WHD-XT-1", "SellMessage", "[{DetailID:880401,ItemID:880401,DetailPrice:4,AmountIn:3}]")));
            JObject doc = Doc("WHD-XT-1");
            Assert.Equal(1, (int)doc["WhsType"]);
            int whsId = (int)doc["WhsID"];
            Assert.Equal(3, Stock(880401));
            Assert.Equal(3, Num("select WhsIn from SaOrderDetail where DetailID=880401"));
            Assert.Equal(12, Num("select WhsIn from SaOrder where OrderID=880401"));
            Assert.Equal(12, Num("select TotalWhsIn from SaUnit where UnitID=880401"));

            JObject line = (JObject)Assert.Single(EditView("WH_WHS_EDITVIEWSELLRK", $"{{\"OrderNum\":\"WHD-XT-1\",\"WhsID\":\"{whsId}\"}}"));
            Assert.Equal(3, (decimal)line["CurAmount"]);

            FailsLeavingNothing("WH_WHS_EDITSELLRK", With(Head("WHD-XT-1", "SellMessage", $"[{{DetailID:880401,ItemID:880401,WhsDetailID:{line["WhsDetailID"]},AmountIn:1}},{{DetailID:880401,ItemID:880401,WhsDetailID:{line["WhsDetailID"]},AmountIn:'x'}}]"), ("WhsID", whsId), ("WhsAbout", "edited")),
                sums.Append($"select WhsAbout,AmountIn from WhWhs join WhWhsDetail using (WhsID) where WhsID={whsId}").ToArray());
            Ok(Edit("WH_WHS_EDITSELLRK", With(Head("WHD-XT-1", "SellMessage", $"[{{DetailID:880401,ItemID:880401,WhsDetailID:{line["WhsDetailID"]},AmountIn:1}}]"), ("WhsID", whsId))));
            Assert.Equal(1, Stock(880401));
            Assert.Equal(1, Num("select WhsIn from SaOrderDetail where DetailID=880401"));
            Assert.Equal(4, Num("select WhsIn from SaOrder where OrderID=880401"));

            FailsLeavingNothing("WH_WHS_DELETESELLRK", new { WhsID = whsId, LinkNum = "WHD-XT-GONE" }, sums);
            Ok(Edit("WH_WHS_DELETESELLRK", new { WhsID = whsId, LinkNum = "WHD-XT-1" }));
            Assert.Equal(0, Stock(880401));
            Assert.Equal(0, Num("select WhsIn from SaOrderDetail where DetailID=880401"));
            Assert.Equal(0, Num("select WhsIn from SaOrder where OrderID=880401"));
        }

        [Fact]
        public void ProduceReceiptAddEditDelete()
        {
            Param("WhWhsProduceRkChk", 4);
            Item(880501, 1);
            Plan(880501, "WHD-PLAN-RK", 880501, 880502);
            var data = With(Head("WHD-PLAN-RK", "x", "[]"), ("ItemID", 880501), ("PlanID", 880501), ("AmountIn", 6));

            Ok(Edit("WH_WHS_ADDPRODUCERK", data));
            JObject doc = Doc("WHD-PLAN-RK");
            Assert.Equal(5, (int)doc["WhsType"]);
            Assert.Equal(7, (int)doc["HrID"]);
            int whsId = (int)doc["WhsID"];
            Assert.Equal(7, Stock(880501));
            Assert.Equal(6, Num("select PlanIN from PdPlan where PlanID=880501"));

            Ok(Edit("WH_WHS_EDITPRODUCERK", With(data, ("WhsID", whsId), ("AmountIn", 2))));
            Assert.Equal(3, Stock(880501));
            Assert.Equal(2, Num("select PlanIN from PdPlan where PlanID=880501"));

            Ok(Edit("WH_WHS_DELETEPRODUCERK", new { WhsID = whsId, LinkNum = "WHD-PLAN-RK" }));
            Assert.Equal(1, Stock(880501));
            Assert.Equal(0, Num("select PlanIN from PdPlan where PlanID=880501"));
            Assert.Equal("0", Fx.Sql($"select count(*) from WhWhs where WhsID={whsId}"));
        }

        [Fact]
        public void ProduceIssueAddEditDelete()
        {
            Param("WhWhsProduceCkChk", 4);
            Item(880601, 10);
            Plan(880601, "WHD-PLAN-CK", 880601, 880602);
            var data = With(Head("WHD-PLAN-CK", "x", "[]"), ("ItemID", 880601), ("PlanID", 880601), ("AmountOut", 4));

            Ok(Edit("WH_WHS_ADDPRODUCECK", data));
            JObject doc = Doc("WHD-PLAN-CK");
            Assert.Equal(6, (int)doc["WhsType"]);
            int whsId = (int)doc["WhsID"];
            Assert.Equal(6, Stock(880601));
            Assert.Equal(4, Num("select PlanOut from PdPlan where PlanID=880601"));

            Ok(Edit("WH_WHS_EDITPRODUCECK", With(data, ("WhsID", whsId), ("AmountOut", 5))));
            Assert.Equal(5, Stock(880601));
            Assert.Equal(5, Num("select PlanOut from PdPlan where PlanID=880601"));

            Ok(Edit("WH_WHS_DELETEPRODUCECK", new { WhsID = whsId, LinkNum = "WHD-PLAN-CK" }));
            Assert.Equal(10, Stock(880601));
            Assert.Equal(0, Num("select PlanOut from PdPlan where PlanID=880601"));
        }

        [Fact]
        public void MaterialIssueAddViewEditDelete()
        {
            Param("WhWhsMaterialCkChk", 4);
            Item(880702, 10);
            Plan(880701, "WHD-PLAN-MCK", 880701, 880702);
            FailsLeavingNothing("WH_WHS_ADDMATERIALCK", Head("WHD-PLAN-MCK", "BomMessage", "[{PlanBomID:880701,ItemID:880702,AmountOut:3},{PlanBomID:'x',ItemID:880702,AmountOut:1}]"),
                "select StockNow from WhItem where ItemID=880702", "select BomOut from PdPlanBom where DetailID=880701");

            Ok(Edit("WH_WHS_ADDMATERIALCK", Head("WHD-PLAN-MCK", "BomMessage", "[{PlanBomID:880701,ItemID:880702,AmountOut:3}]")));
            JObject doc = Doc("WHD-PLAN-MCK");
            Assert.Equal(8, (int)doc["WhsType"]);
            int whsId = (int)doc["WhsID"];
            Assert.Equal(7, Stock(880702));
            Assert.Equal(3, Num("select BomOut from PdPlanBom where DetailID=880701"));

            JObject line = (JObject)Assert.Single(EditView("WH_WHS_EDITVIEWMATERIALCK", $"{{\"PlanNum\":\"WHD-PLAN-MCK\",\"WhsID\":\"{whsId}\"}}"));
            Assert.Equal(3, (decimal)line["CurAmount"]);
            Assert.Equal(8, (decimal)line["BomAmount"]);

            Ok(Edit("WH_WHS_EDITMATERIALCK", With(Head("WHD-PLAN-MCK", "BomMessage", $"[{{BomDetailID:880701,ItemID:880702,WhsDetailID:{line["WhsDetailID"]},AmountOut:8}}]"), ("WhsID", whsId))));
            Assert.Equal(2, Stock(880702));
            Assert.Equal(8, Num("select BomOut from PdPlanBom where DetailID=880701"));

            Ok(Edit("WH_WHS_DELETEMATERIALCK", new { WhsID = whsId, LinkNum = "WHD-PLAN-MCK" }));
            Assert.Equal(10, Stock(880702));
            Assert.Equal(0, Num("select BomOut from PdPlanBom where DetailID=880701"));
        }

        [Fact]
        public void MaterialReceiptAddViewEditDelete()
        {
            Param("WhWhsMaterialRkChk", 4);
            Item(880802, 0);
            Plan(880801, "WHD-PLAN-MRK", 880801, 880802);
            FailsLeavingNothing("WH_WHS_ADDMATERIALRK", Head("WHD-PLAN-MRK", "BomMessage", "[{PlanBomID:880801,ItemID:880802,AmountIn:2},{PlanBomID:'x',ItemID:880802,AmountIn:1}]"),
                "select StockNow from WhItem where ItemID=880802", "select BomIn from PdPlanBom where DetailID=880801");

            Ok(Edit("WH_WHS_ADDMATERIALRK", Head("WHD-PLAN-MRK", "BomMessage", "[{PlanBomID:880801,ItemID:880802,AmountIn:2}]")));
            JObject doc = Doc("WHD-PLAN-MRK");
            Assert.Equal(7, (int)doc["WhsType"]);
            int whsId = (int)doc["WhsID"];
            Assert.Equal(2, Stock(880802));
            Assert.Equal(2, Num("select BomIn from PdPlanBom where DetailID=880801"));

            JObject line = (JObject)Assert.Single(EditView("WH_WHS_EDITVIEWMATERIALRK", $"{{\"PlanNum\":\"WHD-PLAN-MRK\",\"WhsID\":\"{whsId}\"}}"));
            Assert.Equal(2, (decimal)line["CurAmount"]);

            Ok(Edit("WH_WHS_EDITMATERIALRK", With(Head("WHD-PLAN-MRK", "BomMessage", $"[{{BomDetailID:880801,ItemID:880802,WhsDetailID:{line["WhsDetailID"]},AmountIn:5}}]"), ("WhsID", whsId))));
            Assert.Equal(5, Stock(880802));
            Assert.Equal(5, Num("select BomIn from PdPlanBom where DetailID=880801"));

            Ok(Edit("WH_WHS_DELETEMATERIALRK", new { WhsID = whsId, LinkNum = "WHD-PLAN-MRK" }));
            Assert.Equal(0, Stock(880802));
            Assert.Equal(0, Num("select BomIn from PdPlanBom where DetailID=880801"));
        }

        [Fact]
        public void LadingIssueAddViewEditDelete()
        {
            Param("WhWhsLadingCkChk", 4);
            Item(880901, 10);
            Item(880902, 10);
            FailsLeavingNothing("WH_WHS_ADDLADINGCK", Head("", "LadingMessage", "[{ItemID:880901,AmountOut:3},{ItemID:880902,AmountOut:'x'}]"),
                "select StockNow from WhItem where ItemID in (880901,880902)");

            Ok(Edit("WH_WHS_ADDLADINGCK", Head("", "LadingMessage", "[{ItemID:880901,AmountOut:3},{ItemID:880902,AmountOut:1}]").With("WhsAbout", "whdoc lading ck")));
            JObject doc = Doc("whdoc lading ck", "WhsAbout");
            Assert.Equal(10, (int)doc["WhsType"]);
            int whsId = (int)doc["WhsID"];
            Assert.Equal(7, Stock(880901));
            Assert.Equal(9, Stock(880902));

            JArray lines = EditView("WH_WHS_EDITVIEWLADINGCK", $"{{\"WhsID=\":\"{whsId}\"}}");
            Assert.Equal(2, lines.Count);
            JObject line = (JObject)lines.Single(l => (int)l["ItemID"] == 880901);
            Assert.Equal(3, (decimal)line["AmountOut"]);
            Assert.Equal(7, (decimal)line["StockNow"]);

            Ok(Edit("WH_WHS_EDITLADINGCK", Head("", "LadingMessage", $"[{{ItemID:880901,WhsDetailID:{line["DetailID"]},AmountOut:4}}]").With("WhsID", whsId)));
            Assert.Equal(6, Stock(880901));

            Ok(Edit("WH_WHS_EDITDELETELADINGCK", new { DetailID = (int)line["DetailID"], ItemID = 880901 }));
            Assert.Equal(10, Stock(880901));
            Assert.Single(EditView("WH_WHS_EDITVIEWLADINGCK", $"{{\"WhsID=\":\"{whsId}\"}}"));

            Ok(Edit("WH_WHS_DELETELADINGCK", new { WhsID = whsId }));
            Assert.Equal(10, Stock(880902));
            Assert.Equal("0", Fx.Sql($"select count(*) from WhWhsDetail where WhsID={whsId}"));
        }

        [Fact]
        public void LadingReceiptAddViewEditDelete()
        {
            Param("WhWhsLadingRkChk", 4);
            Item(881001, 0);
            Item(881002, 0);
            FailsLeavingNothing("WH_WHS_ADDLADINGRK", Head("", "LadingMessage", "[{ItemID:881001,AmountIn:3},{ItemID:881002,AmountIn:'x'}]"),
                "select StockNow from WhItem where ItemID in (881001,881002)");

            Ok(Edit("WH_WHS_ADDLADINGRK", Head("", "LadingMessage", "[{ItemID:881001,AmountIn:3},{ItemID:881002,AmountIn:2}]").With("WhsAbout", "whdoc lading rk")));
            JObject doc = Doc("whdoc lading rk", "WhsAbout");
            Assert.Equal(9, (int)doc["WhsType"]);
            int whsId = (int)doc["WhsID"];
            Assert.Equal(3, Stock(881001));

            JArray lines = EditView("WH_WHS_EDITVIEWLADINGRK", $"{{\"WhsID=\":\"{whsId}\"}}");
            JObject line = (JObject)lines.Single(l => (int)l["ItemID"] == 881001);
            Assert.Equal(3, (decimal)line["AmountIn"]);

            Ok(Edit("WH_WHS_EDITLADINGRK", Head("", "LadingMessage", $"[{{ItemID:881001,WhsDetailID:{line["DetailID"]},AmountIn:5}}]").With("WhsID", whsId)));
            Assert.Equal(5, Stock(881001));

            Ok(Edit("WH_WHS_EDITDELETELADINGRK", new { DetailID = (int)line["DetailID"], ItemID = 881001 }));
            Assert.Equal(0, Stock(881001));

            Ok(Edit("WH_WHS_DELETELADINGRK", new { WhsID = whsId }));
            Assert.Equal(0, Stock(881002));
            Assert.Equal("0", Fx.Sql($"select count(*) from WhWhs where WhsID={whsId}"));
        }

        [Fact]
        public void IssuesBeyondStockAreRefusedOnlyWhereTheParametersSaySo()
        {
            foreach (string p in new[] { "WhWhsXsCkChk", "WhWhsCtCkChk", "WhWhsProduceCkChk", "WhWhsMaterialCkChk", "WhWhsLadingCkChk" }) Param(p, 4);
            Param("IsNegativeStock", 2);
            Item(881101, 2);
            SaOrder(881101, "WHD-NEG-XS", 881101, 1m);
            PuOrder(881101, "WHD-NEG-CT", 881101, 1m);
            Plan(881101, "WHD-NEG-PLAN", 881101, 881101);
            var refused = new (string type, Dictionary<string, object> data)[]
            {
                ("WH_WHS_ADDSELLCK", Head("WHD-NEG-XS", "SellMessage", "[{DetailID:881101,ItemID:881101,DetailPrice:1,AmountOut:3}]")),
                ("WH_WHS_ADDBUYCK", Head("WHD-NEG-CT", "BuyMessage", "[{DetailID:881101,ItemID:881101,DetailPrice:1,AmountOut:3}]")),
                ("WH_WHS_ADDPRODUCECK", With(Head("WHD-NEG-PLAN", "x", "[]"), ("ItemID", 881101), ("PlanID", 881101), ("AmountOut", 3))),
                ("WH_WHS_ADDMATERIALCK", Head("WHD-NEG-PLAN", "BomMessage", "[{PlanBomID:881101,ItemID:881101,AmountOut:3}]")),
                ("WH_WHS_ADDLADINGCK", Head("WHD-NEG-PLAN", "LadingMessage", "[{ItemID:881101,AmountOut:3}]")),
            };
            foreach (var (type, data) in refused)
            {
                var reply = Edit(type, data);
                Assert.Equal("error", (string)reply["statusCode"]);
                Assert.Contains("库存不足", (string)reply["message"]);
            }
            Assert.Equal(2, Stock(881101));
            Assert.Equal("0", Fx.Sql("select count(*) from WhWhs where LinkNum like 'WHD-NEG-%' or WhsAbout like 'whdoc WHD-NEG-%'"));

            // within stock it passes; an edit that would take the stock below zero is refused as well
            Ok(Edit("WH_WHS_ADDSELLCK", Head("WHD-NEG-XS", "SellMessage", "[{DetailID:881101,ItemID:881101,DetailPrice:1,AmountOut:2}]")));
            Assert.Equal(0, Stock(881101));
            int whsId = (int)Doc("WHD-NEG-XS")["WhsID"];
            string detailId = Fx.Sql($"select DetailID from WhWhsDetail where WhsID={whsId}");
            var edit = Edit("WH_WHS_EDITSELLCK", With(Head("WHD-NEG-XS", "SellMessage", $"[{{DetailID:881101,ItemID:881101,WhsDetailID:{detailId},AmountOut:3}}]"), ("WhsID", whsId)));
            Assert.Equal("error", (string)edit["statusCode"]);
            Assert.Equal(0, Stock(881101));

            // negative stock allowed (1), or the document not yet in effect (check state 2): the issue goes through
            Param("IsNegativeStock", 1);
            Ok(Edit("WH_WHS_ADDLADINGCK", Head("", "LadingMessage", "[{ItemID:881101,AmountOut:3}]")));
            Assert.Equal(-3, Stock(881101));
            Param("IsNegativeStock", 2);
            Param("WhWhsLadingCkChk", 2);
            Ok(Edit("WH_WHS_ADDLADINGCK", Head("", "LadingMessage", "[{ItemID:881101,AmountOut:1}]")));
            Assert.Equal(-4, Stock(881101));

            // a company without a valid IsNegativeStock value is refused
            Param("IsNegativeStock", 0);
            var none = Edit("WH_WHS_ADDSELLCK", Head("WHD-NEG-XS", "SellMessage", "[{DetailID:881101,ItemID:881101,DetailPrice:1,AmountOut:1}]"));
            Assert.Equal("error", (string)none["statusCode"]);
            Assert.Contains("负库存", (string)none["message"]);
            Param("IsNegativeStock", 1);
        }

        [Fact]
        public void DocumentCheckStateComesFromTheParametersAndEditChkChangesIt()
        {
            Item(881201, 0);
            PuOrder(881201, "WHD-CHK-1", 881201, 1m);
            PuOrder(881202, "WHD-CHK-2", 881201, 1m);
            PuOrder(881203, "WHD-CHK-3", 881201, 1m);
            string line(int id) => $"[{{DetailID:{id},ItemID:881201,DetailPrice:1,AmountIn:1}}]";

            Param("WhWhsCgRkChk", 0);
            var refused = Edit("WH_WHS_ADDBUYRK", Head("WHD-CHK-1", "BuyMessage", line(881201)));
            Assert.Equal("error", (string)refused["statusCode"]);
            Assert.Equal(0, Stock(881201));

            Param("WhWhsCgRkChk", 2);
            Ok(Edit("WH_WHS_ADDBUYRK", Head("WHD-CHK-2", "BuyMessage", line(881202))));
            JObject doc = Doc("WHD-CHK-2");
            Assert.Equal(2, (int)doc["WhsChk"]);

            // no value of the company's own: the global default is used and copied to the company
            Fx.Sql("delete from sysParameter where ParameterName='WhWhsCgRkChk' and CorpID=1");
            Ok(Edit("WH_WHS_ADDBUYRK", Head("WHD-CHK-3", "BuyMessage", line(881203))));
            Assert.Equal(3, (int)Doc("WHD-CHK-3")["WhsChk"]);
            Assert.Equal("3", Fx.Sql("select ParameterValue from sysParameter where ParameterName='WhWhsCgRkChk' and CorpID=1"));
            Assert.NotEqual((string)doc["WhsNum"], (string)Doc("WHD-CHK-3")["WhsNum"]);

            Ok(Edit("WH_WHS_EDITCHK", new { WhsID = (int)doc["WhsID"], WhsChk = 3 }));
            var view = Client.Call("WH_WHS_VIEW", "ViewRequest", ("strWhere", $"{{\"WhsID=\":\"{doc["WhsID"]}\"}}"));
            Ok(view);
            Assert.Equal(3, (int)Rows(view)[0]["WhsChk"]);
            Assert.Equal("error", (string)Edit("WH_WHS_EDITCHK", new { WhsID = 99999999, WhsChk = 3 })["statusCode"]);
        }

        [Fact]
        public void DocumentLinesPageViewAndDeleteAndTheRecordDelete()
        {
            Param("WhWhsLadingRkChk", 4);
            Item(881301, 0);
            Item(881302, 0);
            Ok(Edit("WH_WHS_ADDLADINGRK", Head("", "LadingMessage", "[{ItemID:881301,AmountIn:3},{ItemID:881302,AmountIn:4}]").With("WhsAbout", "whdoc lines")));
            int whsId = (int)Doc("whdoc lines", "WhsAbout")["WhsID"];

            var page = Client.Call("WH_WHSDETAIL_PAGE", "PageRequest", ("pageIndex", 1), ("pageSize", 10), ("strWhere", $"{{\"WhsID=\":\"{whsId}\"}}"));
            Ok(page);
            Assert.Equal(2, (int)page["rowCount"]);
            JObject first = (JObject)Rows(page).Single(r => (int)r["ItemID"] == 881301);
            Assert.Equal(3, (decimal)first["AmountIn"]);
            Assert.Equal(2, Rows(Client.Call("WH_WHSDETAIL_PAGE", "PageRequest", ("pageIndex", 0), ("pageSize", 1), ("strWhere", $"{{\"WhsID=\":\"{whsId}\"}}"))).Count); // page 0: every line

            var view = Client.Call("WH_WHSDETAIL_VIEW", "ViewRequest", ("strWhere", $"{{\"DetailID=\":\"{first["DetailID"]}\"}}"));
            Ok(view);
            Assert.Equal(881301, (int)Rows(view)[0]["ItemID"]);

            Ok(Client.Call("WH_WHSDETAIL_DELETE", "EditRequest", ("data", $"{{\"DetailID\":\"{first["DetailID"]}\"}}")));
            Assert.Equal("1", Fx.Sql($"select count(*) from WhWhsDetail where WhsID={whsId}"));

            // the record jobs add and edit a line of the document (cash = amount × price), not a customer note
            string notes = Fx.Sql("select count(*) from SaUnitNote");
            Ok(Edit("WH_WHSDETAIL_ADD", new { WhsID = whsId, ItemID = 881303, AmountIn = 2, AmountOut = 0, Price = 1.5 }));
            string added = Fx.Sql($"select DetailID from WhWhsDetail where WhsID={whsId} and ItemID=881303");
            string Line() => Fx.Sql($"select ItemID,AmountIn,AmountOut,Price,CashIn,CashOut,CorpID from WhWhsDetail where DetailID={added}");
            Assert.Equal("881303\t2.0000\t0.0000\t1.5000\t3.0000\t0.0000\t1", Line());
            Ok(Edit("WH_WHSDETAIL_EDIT", new { DetailID = added, ItemID = 881302, AmountIn = 4, AmountOut = 1, Price = 2 }));
            Assert.Equal("881302\t4.0000\t1.0000\t2.0000\t8.0000\t2.0000\t1", Line());
            Assert.Equal(whsId.ToString(), Fx.Sql($"select WhsID from WhWhsDetail where DetailID={added}"));
            Assert.Equal("error", (string)Edit("WH_WHSDETAIL_EDIT", new { DetailID = 99999999, ItemID = 881302, AmountIn = 1, AmountOut = 0, Price = 0 })["statusCode"]);
            Assert.Equal("error", (string)Edit("WH_WHSDETAIL_ADD", new { WhsID = whsId, ItemID = 881303, AmountIn = "x", AmountOut = 0, Price = 0 })["statusCode"]);
            Assert.Equal("2", Fx.Sql($"select count(*) from WhWhsDetail where WhsID={whsId}"));
            Assert.Equal(notes, Fx.Sql("select count(*) from SaUnitNote"));

            Ok(Edit("WH_WHS_DELETE", new { WhsID = whsId }));
            Assert.Equal("0", Fx.Sql($"select count(*) from WhWhs where WhsID={whsId}"));
            Assert.Equal("0", Fx.Sql($"select count(*) from WhWhsDetail where WhsID={whsId}"));
        }
    }

    internal static class WhsTestsData
    {
        public static Dictionary<string, object> With(this Dictionary<string, object> d, string k, object v)
        {
            d[k] = v;
            return d;
        }
    }
}
