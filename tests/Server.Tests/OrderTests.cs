/*
 * Checks the order views, the seller and driver unit records and the user-name list through
 * Client.Call, against a database seeded with Fx.Sql. The constructor reseeds a fixed set of OT-
 * orders before every test, because xUnit builds a new instance for each test. Every count and
 * page split asserted below is measured against that set. The unit tests make their own names from
 * a GUID and remove their records through the service itself.
 */
using prileVex;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Server.Tests
{
    /// <summary>Order views, sellers, drivers and users.</summary>
    public class OrderTests : ServerTest
    {
        public OrderTests(ServerFixture fixture) : base(fixture)
        {
            // Company 1 gets three purchase rows (types 1, 1 and 2) and two sales rows (types 1
            // and 2), while OT-X9 belongs to company 2 and must never appear. Deleting first keeps
            // reruns from stacking duplicate rows.
            Fx.Sql("delete from PuOrder where OrderNum like 'OT-%'; delete from SaOrder where OrderNum like 'OT-%';" +
                   "insert into PuOrder (OrderNum,OrderType,OrderChk,CorpID,iDateAdd) values ('OT-B1',1,0,1,now()),('OT-B2',1,0,1,now()),('OT-C1',2,0,1,now()),('OT-X9',1,0,2,now());" +
                   "insert into SaOrder (OrderNum,OrderType,OrderChk,CorpID,iDateAdd) values ('OT-S1',1,0,1,now()),('OT-T1',2,0,1,now())");
        }

        /// <summary>
        /// Builds the JSON condition format the service reads: the key holds the column and
        /// operator, and the value holds the operand wrapped in single quotes. For example, "OT-%"
        /// gives {"OrderNum like ":"'OT-%'"}.
        /// </summary>
        private static string Where(string num) => "{\"OrderNum like \":\"'" + num + "'\"}";

        /// <summary>
        /// The counts follow the seed: 5 is every company-1 row in both tables, 2 is the type-1
        /// purchases, and 1 is each of the type-2 purchase, the type-1 sale and the type-2 sale.
        /// </summary>
        [Theory]
        [InlineData("ORDER_ORDER", "OT-%", 5)]
        [InlineData("ORDER_BUYORDER", "OT-%", 2)]
        [InlineData("ORDER_CTORDER", "OT-%", 1)]
        [InlineData("ORDER_SELLORDER", "OT-%", 1)]
        [InlineData("ORDER_XTORDER", "OT-%", 1)]
        public void OrderViewPagesTheCompanysOrdersOfItsKind(string type, string num, int count)
        {
            // Both client kinds must return the same page.
            foreach (string client in new[] { "PC", "Phone" })
            {
                var reply = Client.Call(type + "_PAGE", "PageRequest", ("pdClient", client), ("pageIndex", 1), ("pageSize", 10), ("strWhere", Where(num)));
                Assert.Equal("ok", (string)reply["statusCode"]);
                Assert.Equal(count, (int)reply["rowCount"]);
                // rowCount is the total number of matches and Rows is what this page holds; they
                // agree only because a pageSize of 10 exceeds every count.
                Assert.Equal(count, Rows(reply).Count);
                Assert.True((int)reply["columnCount"] > 5);
            }
        }

        [Theory]
        [InlineData("ORDER_ORDER")]
        [InlineData("ORDER_BUYORDER")]
        [InlineData("ORDER_CTORDER")]
        [InlineData("ORDER_SELLORDER")]
        [InlineData("ORDER_XTORDER")]
        public void OrderViewShowsOneOrderOfTheCompanyOnly(string type)
        {
            // Unlike the pages, every view is expected to find OT-B1, a company-1 purchase,
            // whatever the view's kind, while OT-X9 of company 2 stays hidden.
            var reply = Client.Call(type + "_VIEW", "ViewRequest", ("strWhere", Where("OT-B1")));
            Assert.Equal("OT-B1", (string)Assert.Single(Rows(reply))["OrderNum"]);
            reply = Client.Call(type + "_VIEW", "ViewRequest", ("strWhere", Where("OT-X9")));
            Assert.Empty(Rows(reply));
            // a condition's value is data, not SQL: the number as plain text finds its order too
            reply = Client.Call(type + "_VIEW", "ViewRequest", ("strWhere", "{\"OrderNum=\":\"OT-B1\"}"));
            Assert.Equal("OT-B1", (string)Assert.Single(Rows(reply))["OrderNum"]);
        }

        [Fact]
        public void SalesOrderViewByOrderIdShowsTheSalesOrderOnAFreshDatabase()
        {
            // the first purchase and the first sales order of a database fresh from the schema
            string fresh = Fx.Database + "_fresh", conn = Global.ConnStr;
            // The script builds a separate database named after the fixture's, so the two inserts
            // below are its only orders.
            ServerFixture.Run("bash", Path.Combine(ServerFixture.Root, "stubs/mariadb/start.sh") + " " + fresh);
            Fx.Sql($"insert into {fresh}.PuOrder (OrderNum,OrderType,CorpID) values ('OT-FB',1,1); insert into {fresh}.SaOrder (OrderNum,OrderType,CorpID) values ('OT-FS',1,1)");
            // Points the server at the fresh database by swapping the Database= part of the
            // connection string. The finally restores it and drops the database even when an
            // assertion fails, so later tests work on the shared database again.
            Global.ConnStr = conn.Replace("Database=" + Fx.Database, "Database=" + fresh);
            try
            {
                // Fx.Sql returns the id as text, which is spliced in as a bare JSON number.
                var reply = Client.Call("ORDER_SELLORDER_VIEW", "ViewRequest", ("strWhere", "{\"OrderID=\":" + Fx.Sql($"select OrderID from {fresh}.SaOrder") + "}"));
                Assert.Equal("OT-FS", (string)Assert.Single(Rows(reply))["OrderNum"]);
            }
            finally
            {
                Global.ConnStr = conn;
                Fx.Sql($"drop database {fresh}");
            }
        }

        [Fact]
        public void OrderPagesSplitByPageSize()
        {
            // Sorted ascending, the five company-1 numbers are B1, B2, C1, S1 and T1, so page 2 of
            // size 2 holds C1 and S1, while rowCount still reports all 5.
            var page2 = Client.Call("ORDER_ORDER_PAGE", "PageRequest", ("pageIndex", 2), ("pageSize", 2), ("strWhere", Where("OT-%")), ("strOrder", "{\"OrderNum\":\"asc\"}"));
            Assert.Equal(5, (int)page2["rowCount"]);
            Assert.Equal(new[] { "OT-C1", "OT-S1" }, Rows(page2).Select(r => (string)r["OrderNum"]));
            var page3 = Client.Call("ORDER_ORDER_PAGE", "PageRequest", ("pageIndex", 3), ("pageSize", 2), ("strWhere", Where("OT-%")), ("strOrder", "{\"OrderNum\":\"asc\"}"));
            // Page 3 holds only the fifth row, OT-T1.
            Assert.Single(Rows(page3));
        }

        /// <summary>
        /// Returns every field but the name as a JSON fragment without braces, ready for splicing
        /// into add and edit data. Any kind other than "Seller" gets the driver fields.
        /// </summary>
        private static string Fields(string kind) => kind == "Seller"
                ? "\"SellerOwner\":\"o\",\"SellerLinker\":\"l\",\"SellerTel\":\"1\",\"SellerFax\":\"2\",\"SellerItem\":\"i\",\"FactoryAddress\":\"a\",\"FactoryContact\":\"c\",\"OfficeAddress\":\"a\",\"OfficeContact\":\"c\",\"UnitRank\":\"A\",\"SellerCredit\":\"100\",\"Note\":\"n\""
                : "\"DriverLinker\":\"l\",\"DriverAddress\":\"a\",\"DriverTel\":\"1\",\"DriverFax\":\"2\",\"DriverItem\":\"i\",\"Note\":\"n\"";

        /// <summary>
        /// Looks a unit up by exact, quoted name through the page call; an empty result is how
        /// deletion and annulment are detected below.
        /// </summary>
        private JArray Units(string kind, string name) =>
            Rows(Client.Call("UNIT_" + kind.ToUpper() + "_PAGE", "PageRequest", ("pageIndex", 1), ("pageSize", 10), ("strWhere", "{\"" + kind + "Name=\":\"'" + name + "'\"}")));

        [Theory]
        [InlineData("SELLER", "Seller")]
        [InlineData("DRIVER", "Driver")]
        public void UnitRecordsAddEditViewDelete(string type, string kind)
        {
            // Six hex characters of a GUID keep the name unique across runs, which matters because
            // a repeated name is refused.
            string name = "OT " + kind + " " + Guid.NewGuid().ToString("N")[..6];
            string fields = Fields(kind);
            var add = Client.Call("UNIT_" + type + "_ADD", "EditRequest", ("data", "{\"" + kind + "Name\":\"" + name + "\",\"UserAdd\":\"u\"," + fields + "}"));
            Assert.Equal("ok", (string)add["statusCode"]);
            // The new unit's id is read back from the page by its name.
            string id = (string)Assert.Single(Units(kind, name))["UnitID"];

            string renamed = name + "x";
            var edit = Client.Call("UNIT_" + type + "_EDIT", "EditRequest", ("data", "{\"UnitID\":\"" + id + "\",\"" + kind + "Name\":\"" + renamed + "\"," + fields + "}"));
            Assert.Equal("ok", (string)edit["statusCode"]);
            var view = Client.Call("UNIT_" + type + "_VIEW", "ViewRequest", ("strWhere", "{\"UnitID=\":\"" + id + "\"}"));
            Assert.Equal(renamed, (string)Assert.Single(Rows(view))[kind + "Name"]);

            var delete = Client.Call("UNIT_" + type + "_DELETE", "EditRequest", ("data", "{\"UnitID\":\"" + id + "\"}"));
            Assert.Equal("ok", (string)delete["statusCode"]);
            // Once deleted, the renamed unit no longer appears in the pages.
            Assert.Empty(Units(kind, renamed));
        }

        [Theory]
        [InlineData("SELLER", "Seller")]
        [InlineData("DRIVER", "Driver")]
        public void AnnulledUnitLeavesThePagesAndFreesItsName(string type, string kind)
        {
            string name = "OT annul " + kind + " " + Guid.NewGuid().ToString("N")[..6];
            string data = "{\"" + kind + "Name\":\"" + name + "\",\"UserAdd\":\"u\"," + Fields(kind) + "}";
            Assert.Equal("ok", (string)Client.Call("UNIT_" + type + "_ADD", "EditRequest", ("data", data))["statusCode"]);
            // Adding the same data again is refused, with a message holding the fixed text checked
            // next.
            var twice = Client.Call("UNIT_" + type + "_ADD", "EditRequest", ("data", data));
            Assert.Equal("error", (string)twice["statusCode"]);
            Assert.Contains("已存在", (string)twice["message"]);

            string id = (string)Assert.Single(Units(kind, name))["UnitID"];
            var annul = Client.Call("UNIT_" + type + "_ANNUL", "EditRequest", ("data", "{\"UnitID\":\"" + id + "\"}"));
            Assert.Equal("ok", (string)annul["statusCode"]);
            // An annulled unit drops out of the pages, a second annul of it is refused, and its
            // name can then be added anew.
            Assert.Empty(Units(kind, name));
            Assert.Equal("error", (string)Client.Call("UNIT_" + type + "_ANNUL", "EditRequest", ("data", "{\"UnitID\":\"" + id + "\"}"))["statusCode"]);
            Assert.Equal("ok", (string)Client.Call("UNIT_" + type + "_ADD", "EditRequest", ("data", data))["statusCode"]);
        }

        [Fact]
        public void UserNamesListsTheCompanysUsers()
        {
            // Users 701 and 702 belong to company 7 and user 801 to company 8, so the reply may
            // list only the first two.
            Fx.Sql("delete from [User] where CorpID in (7,8); insert into [User] (UserID,CorpID) values (701,7),(702,7),(801,8)");
            var reply = Client.Call("USER_USER_GETNAMES", "Request", ("corpId", 7));
            Assert.Equal("ok", (string)reply["statusCode"]);
            // The ids come back as one string, each followed by a bar.
            Assert.Equal("701|702|", (string)reply["data"]);
        }
    }
}
