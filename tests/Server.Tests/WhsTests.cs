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

        /// <summary>The document of this link number, read back through WH_WHS_PAGE.</summary>
        private JObject Doc(string linkNum)
        {
            var reply = Client.Call("WH_WHS_PAGE", "PageRequest", ("pageIndex", 1), ("pageSize", 10), ("strWhere", "{\"LinkNum=\":\"'" + linkNum + "'\"}"));
            Ok(reply);
            return (JObject)Assert.Single(Rows(reply));
        }

        private JArray EditView(string type, string where) =>
            Rows(Client.Call(type, "PageRequest", ("pageIndex", 1), ("pageSize", 10), ("strWhere", where)));

        /// <summary>A purchase order (PuOrder, PuOrderDetail, PuUnit) of one line.</summary>
        private void PuOrder(int id, string num, int itemId, decimal price)
        {
            Fx.Sql($"delete from PuOrder where OrderID={id}; delete from PuOrderDetail where DetailID={id}; delete from PuUnit where UnitID={id};" +
                   $"insert into PuOrder (OrderID,OrderNum,UnitID,CorpID) values ({id},'{num}',{id},1);" +
                   $"insert into PuOrderDetail (DetailID,OrderID,ItemID,DetailPrice,AmountIn,AmountOut,CorpID) values ({id},{id},{itemId},{price},10,10,1);" +
                   $"insert into PuUnit (UnitID,CorpID) values ({id},1)");
        }

        private static object Head(string linkNum, string lines, string message) => new Dictionary<string, object>
        {
            ["WhsDate"] = "2026-12-10", ["LinkNum"] = linkNum, ["DriverID"] = 0, ["DriverNum"] = "", ["UserAdd"] = "tester",
            ["WhsAbout"] = "whdoc", [lines] = JArray.Parse(message)
        };

        [Fact]
        public void BuyReceiptAddViewEditDelete()
        {
            Param("WhWhsCgRkChk", 4);
            Item(880101, 5);
            PuOrder(880101, "WHD-CG-1", 880101, 2.5m);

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

            var edit = (Dictionary<string, object>)Head("WHD-CG-1", "BuyMessage", $"[{{DetailID:880101,ItemID:880101,WhsDetailID:{line["WhsDetailID"]},AmountIn:6}}]");
            edit["WhsID"] = whsId;
            Ok(Edit("WH_WHS_EDITBUYRK", edit));
            Assert.Equal(11, Stock(880101));
            Assert.Equal(6, Num("select WhsIn from PuOrderDetail where DetailID=880101"));
            Assert.Equal(15, Num("select WhsIn from PuOrder where OrderID=880101"));

            Ok(Edit("WH_WHS_DELETEBUYRK", new { WhsID = whsId, LinkNum = "WHD-CG-1" }));
            Assert.Equal(5, Stock(880101));
            Assert.Equal(0, Num("select WhsIn from PuOrderDetail where DetailID=880101"));
            Assert.Equal(0, Num("select WhsIn from PuOrder where OrderID=880101"));
            Assert.Equal("0", Fx.Sql($"select count(*) from WhWhsDetail where WhsID={whsId}"));
        }
    }
}
