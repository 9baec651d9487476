/*
 * Exercises the server's warehouse item requests end to end, with each test seeding rows by direct
 * SQL and then driving the page, list, view and edit requests through the client. Items get names
 * from Uid, so filtering by name or id reaches only rows the test itself made, even when the
 * database holds others. NewItem, Page, View and Edit build the calls, and Ok checks a reply. Col
 * reads a result back from the database, and the tests compare it with tab-separated column
 * values. The counts test works on differences between two readings, so it does not depend on rows
 * already present.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace Server.Tests
{
    /// <summary>Wh items: the item kinds, bills of materials and work, stocktaking, loans and the stock modules.</summary>
    public class ItemTests : ServerTest
    {
        public ItemTests(ServerFixture fixture) : base(fixture) { }

        /// <summary>
        /// Yields "it" followed by the first 10 of the 32 hex digits of a hyphen-free GUID, a
        /// 12-character value that the tests use both as a name and as a code.
        /// </summary>
        private static string Uid() => "it" + Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>A checked item of company 1 with the given kind flags ("isBuy=1,isMaterial=1").</summary>
        private int NewItem(string name, string flags = "isBuy=0", decimal stock = 0)
        {
            // The insert and last_insert_id run in one call, and the id is parsed from the
            // returned text. The default "isBuy=0" keeps the set clause valid when a test gives no
            // kind flags.
            return int.Parse(Fx.Sql($"insert into WhItem set CorpID=1,ItemName='{name}',ItemChk=2,StockNow={stock},{flags}; select last_insert_id()"));
        }

        private string Col(string sql) => Fx.Sql(sql);

        /// <summary>
        /// Always asks for the first page of 20 rows. strWhere is a JSON object whose keys end in
        /// the operator ("ItemID="). Text values in it carry their own single quotes and numbers do
        /// not, as the callers show.
        /// </summary>
        private JObject Page(string type, string where, string order = "")
            => Client.Call(type, "PageRequest", ("pageIndex", 1), ("pageSize", 20), ("strWhere", where), ("strOrder", order));

        private JObject View(string type, string where) => Client.Call(type, "ViewRequest", ("strWhere", where));

        /// <summary>
        /// The record is serialized to JSON text and sent as the single string parameter "data".
        /// </summary>
        private JObject Edit(string type, object data) => Client.Call(type, "EditRequest", ("data", JObject.FromObject(data).ToString()));

        /// <summary>
        /// The reply's message becomes the failure text, so a refused request reports the server's
        /// reason.
        /// </summary>
        private static void Ok(JObject reply) => Assert.True("ok" == (string)reply["statusCode"], (string)reply["message"]);

        [Fact]
        public void NumberCountsTheCheckedItemsOfEachKind()
        {
            // Taken before any row is added, so the comparison below counts only this test's
            // inserts.
            string before = (string)Client.Call("WH_ITEM_NUMBER", "ViewRequest")["data"];
            NewItem(Uid(), "isBuy=1,isSell=1");
            NewItem(Uid(), "isTool=1");
            // Has ItemChk=1 where NewItem uses 2, and the expected differences show it adds to no
            // count.
            Fx.Sql($"insert into WhItem set CorpID=1,ItemName='{Uid()}',ItemChk=1,isBuy=1"); // not checked
            var reply = Client.Call("WH_ITEM_NUMBER", "ViewRequest");
            Ok(reply);
            int[] a = before.Split('|').Select(int.Parse).ToArray(), b = ((string)reply["data"]).Split('|').Select(int.Parse).ToArray();
            // Zip subtracts position by position. The item with isBuy and isSell plus the tool
            // item raise exactly three counts by one, and the other three counts stay the same.
            Assert.Equal(new[] { 1, 0, 1, 0, 0, 1 }, b.Zip(a, (x, y) => x - y).ToArray());
        }

        [Fact]
        public void BomAddPageEditAndDuplicateRefused()
        {
            int item = NewItem(Uid(), "isProduce=1"), part = NewItem(Uid(), "isMaterial=1");
            Ok(Edit("WH_ITEMBOM_ADD", new { ItemID = item, BomItemID = part, BomAmount = 2.5, isLimit = true }));
            // The same ItemID and BomItemID pair is refused even though the amount and isLimit
            // differ, so a part appears once per item.
            Assert.Equal("error", (string)Edit("WH_ITEMBOM_ADD", new { ItemID = item, BomItemID = part, BomAmount = 1, isLimit = false })["statusCode"]);
            var row = Assert.Single(Rows(Page("WH_ITEMBOM_PAGE", $"{{\"ItemID=\":\"{item}\"}}")));
            Assert.Equal(part, (int)row["BomItemID"]);
            Assert.Equal(2.5m, (decimal)row["BomAmount"]);
            Ok(Edit("WH_ITEMBOM_EDIT", new { BomID = (int)row["BomID"], ItemID = item, BomItemID = part, BomAmount = 4, isLimit = false }));
            // The amount comes back with four decimal places, so 4 is stored as "4.0000".
            Assert.Equal("4.0000", Col($"select BomAmount from WhItemBom where BomID={row["BomID"]}"));
            Ok(Edit("WH_ITEMBOM_DELETE", new { BomID = (int)row["BomID"] }));
            // The delete is checked through the page, which no longer returns any line for the
            // item.
            Assert.Empty(Rows(Page("WH_ITEMBOM_PAGE", $"{{\"ItemID=\":\"{item}\"}}")));
        }

        [Fact]
        public void BowAddPageEdit()
        {
            int item = NewItem(Uid(), "isProduce=1");
            // A first work step for item, department 4 and work 3, later moved to work 5.
            Ok(Edit("WH_ITEMBOW_ADD", new { ItemID = item, WorkID = 3, UnitID = 0, DeptID = 4, BowPriceIn = 1.5, BowPriceBad = 0.5 }));
            var row = Assert.Single(Rows(Page("WH_ITEMBOW_PAGE", $"{{\"ItemID=\":\"{item}\"}}")));
            Assert.Equal(3, (int)row["WorkID"]);
            Ok(Edit("WH_ITEMBOW_EDIT", new { BowID = (int)row["BowID"], ItemID = item, WorkID = 5, UnitID = 0, DeptID = 4, BowPriceIn = 2, BowPriceBad = 0 }));
            // The edit keeps the BowID and changes WorkID in place; it does not add a row.
            Assert.Equal("5", Col($"select WorkID from WhItemBow where BowID={row["BowID"]}"));
            // another work step of the item and department is a record of its own; the same step is refused
            Ok(Edit("WH_ITEMBOW_ADD", new { ItemID = item, WorkID = 6, UnitID = 0, DeptID = 4, BowPriceIn = 1, BowPriceBad = 0 }));
            Assert.Equal("error", (string)Edit("WH_ITEMBOW_ADD", new { ItemID = item, WorkID = 6, UnitID = 0, DeptID = 4, BowPriceIn = 1, BowPriceBad = 0 })["statusCode"]);
        }

        [Fact]
        public void KindAddsShowTheItemInTheirPages()
        {
            string name = Uid();
            int item = NewItem(name);
            // The name is quoted inside the JSON value because ItemName is a text column.
            string where = $"{{\"ItemName=\":\"'{name}'\"}}";
            Ok(Edit("WH_ITEMBUY_ADD", new { ItemID = item, BuyPrice = 9.5, BuyTagID = 7 }));
            // Each kind's add must make the item show on that kind's page, carrying the tag or
            // price just sent.
            Assert.Equal(9.5m, (decimal)Assert.Single(Rows(Page("WH_ITEMBUY_PAGE", where)))["BuyPrice"]);
            Ok(Edit("WH_ITEMMATERIAL_ADD", new { ItemID = item, MaterialTagID = 8 }));
            Assert.Equal(8, (int)Assert.Single(Rows(Page("WH_ITEMMATERIAL_PAGE", where)))["MaterialTagID"]);
            Ok(Edit("WH_ITEMPRODUCE_ADD", new { ItemID = item, ProduceTagID = 9 }));
            Assert.Equal(9, (int)Assert.Single(Rows(Page("WH_ITEMPRODUCE_PAGE", where)))["ProduceTagID"]);
            Ok(Edit("WH_ITEMLADING_ADD", new { ItemID = item, LadingTagID = 10 }));
            Assert.Equal(10, (int)Assert.Single(Rows(Page("WH_ITEMLADING_PAGE", where)))["LadingTagID"]);
            // a client's own Annul=/Deleted= conditions take the place of the defaults
            string own = $"{{\"ItemName=\":\"'{name}'\",\"Annul=\":\"0\",\"isBuy=\":\"1\",\"Deleted=\":\"0\"}}";
            Assert.Single(Rows(Page("WH_ITEMBUY_PAGE", own)));
            Assert.Single(Rows(Page("WH_ITEMLADING_PAGE", own)));
            Ok(Edit("WH_ITEMPRODUCE_EDIT", new { ItemID = item, ProduceTagID = 11 }));
            Assert.Equal(11, (int)Assert.Single(Rows(View("WH_ITEMPRODUCE_VIEW", $"{{\"ItemID=\":\"{item}\"}}")))["ProduceTagID"]);
            // The four kind adds set their four flags, and isSell stays 0 because no sell add was
            // made.
            Assert.Equal("1\t1\t1\t1\t0", Col($"select isBuy,isMaterial,isProduce,isLading,isSell from WhItem where ItemID={item}"));
        }

        [Fact]
        public void SellAddsANewItemOrMakesAnItemOfThatNameASellItem()
        {
            string name = Uid(), bought = Uid();
            var rec = new { ItemName = name, ItemCode = name, SellTagID = 2, SellPrice = 12.5, StockMinSell = 1, StockMaxSell = 9, StockStartSell = 3, StockTypeSell = 0, UserAdd = "t" };
            Ok(Edit("WH_ITEMSELL_ADD", rec));
            // The second identical add must fail with exactly this message, since the name and
            // code are now taken by a sell item.
            Assert.Equal("物品名称或编码已存在", (string)Edit("WH_ITEMSELL_ADD", rec)["message"]); // already a sell item
            var row = Assert.Single(Rows(Page("WH_ITEMSELL_PAGE", $"{{\"ItemName=\":\"'{name}'\"}}")));
            Assert.Equal(12.5m, (decimal)row["SellPrice"]);
            Assert.Equal(3m, (decimal)row["StockNow"]);
            int id = (int)row["ItemID"];
            Ok(Edit("WH_ITEMSELL_EDIT", new { ItemID = id, ItemName = name, ItemCode = name, SellTagID = 2, SellPrice = 13, StockMinSell = 1, StockMaxSell = 9, StockTypeSell = 0 }));
            // The edit is read back through the view request, not the page, so both read paths get
            // covered.
            Assert.Equal(13m, (decimal)Assert.Single(Rows(View("WH_ITEMSELL_VIEW", $"{{\"ItemID=\":\"{id}\"}}")))["SellPrice"]);

            int buy = NewItem(bought, "isBuy=1");
            Ok(Edit("WH_ITEMSELL_ADD", new { ItemName = bought, ItemCode = "", SellTagID = 2, SellPrice = 1, StockMinSell = 0, StockMaxSell = 0, StockStartSell = 0, StockTypeSell = 0, UserAdd = "t" }));
            // The same ItemID comes back with isBuy kept and isSell set, so the add marked the
            // existing row instead of inserting a second one.
            Assert.Equal($"{buy}\t1\t1", Col($"select ItemID,isBuy,isSell from WhItem where ItemName='{bought}'"));
        }

        [Fact]
        public void DeletingAKindClearsItsFlagWhileTheItemIsAnotherKindElseDeletesTheItem()
        {
            int item = NewItem(Uid(), "isBuy=1,isMaterial=1,isSell=1");
            Ok(Edit("WH_ITEMMATERIAL_DELETE", new { ItemID = item }));
            // Removing the material kind only clears isMaterial, because the item is still a buy
            // and sell item.
            Assert.Equal("1\t0\t1\t0", Col($"select isBuy,isMaterial,isSell,Deleted from WhItem where ItemID={item}"));
            Ok(Edit("WH_ITEMSELL_DELETE", new { ItemID = item }));
            Assert.Equal("1\t0\t0\t0", Col($"select isBuy,isMaterial,isSell,Deleted from WhItem where ItemID={item}"));
            Ok(Edit("WH_ITEMBUY_DELETE", new { ItemID = item }));
            // With buy as the last kind, Deleted becomes 1 while isBuy stays 1, so the row is
            // marked deleted instead of having its flag cleared.
            Assert.Equal("1\t0\t0\t1", Col($"select isBuy,isMaterial,isSell,Deleted from WhItem where ItemID={item}"));

            // an item still in a purchase order or a production plan's materials is not deleted
            int ordered = NewItem(Uid(), "isBuy=1"), planned = NewItem(Uid(), "isMaterial=1");
            // One purchase order line and one plan material line reference the two new items,
            // which is enough to block their deletion.
            Fx.Sql($"insert into PuOrderDetail (ItemID,CorpID) values ({ordered},1); insert into PdPlanBom (BomItemID,CorpID) values ({planned},1)");
            Assert.Equal("error", (string)Edit("WH_ITEMBUY_DELETE", new { ItemID = ordered })["statusCode"]);
            Assert.Equal("error", (string)Edit("WH_ITEMMATERIAL_DELETE", new { ItemID = planned })["statusCode"]);
            // After the refusal both flag and Deleted are unchanged, so a refused delete writes
            // nothing.
            Assert.Equal("1\t0", Col($"select isBuy,Deleted from WhItem where ItemID={ordered}"));
            Assert.Equal("1\t0", Col($"select isMaterial,Deleted from WhItem where ItemID={planned}"));
        }

        [Fact]
        public void StocktakeAddCountEditAndCheck()
        {
            // Inserts company 1 only when it is missing, so the statement is harmless on a
            // database that already has it.
            Fx.Sql("insert into Corp (CorpID) select 1 from dual where not exists (select 1 from Corp where CorpID=1)");
            int a = NewItem(Uid(), "isBuy=1", 10), b = NewItem(Uid(), "isBuy=1", 4);
            Fx.Sql($"update WhItem set ItemInventory=30 where ItemID={a}");
            string about = Uid();
            string detail = new JArray(new JObject { ["ItemID"] = a, ["InventoryStock"] = 8 }, new JObject { ["ItemID"] = b, ["InventoryStock"] = 4 }).ToString();
            Ok(Edit("WH_ITEMINVENTORY_ADD", new { DepotID = 2, InventoryDate = "2026-03-01", InventoryAbout = about, InventoryItemDetail = detail }));
            var head = Assert.Single(Rows(Page("WH_ITEMINVENTORY_PAGE", $"{{\"InventoryAbout=\":\"'{about}'\"}}")));
            int id = (int)head["InventoryID"];
            // The prefix uses the current year, not the year of InventoryDate.
            Assert.StartsWith("PD" + DateTime.Now.Year, (string)head["InventoryNum"]);
            // A new stocktake comes back with InventoryChk 2.
            Assert.Equal(2, (int)head["InventoryChk"]);
            Assert.Equal("2026-03-31", Col($"select date(ItemInventoryDate) from WhItem where ItemID={a}"));

            // the count is entered: the line of a is corrected and marked counted
            var lines = Rows(Page("WH_ITEMINVENTORYDETAIL_PAGE", $"{{\"InventoryID=\":\"{id}\"}}"));
            Assert.Equal(2, lines.Count);
            int lineA = (int)lines.First(l => (int)l["itemID"] == a)["DetailID"];
            string edit = new JArray(new JObject { ["ItemID"] = a, ["DetailID"] = lineA, ["InventoryStock"] = 7 }).ToString();
            Ok(Edit("WH_ITEMINVENTORY_EDIT", new { InventoryID = id, DepotID = 2, InventoryDate = "2026-03-01", InventoryAbout = about, InventoryItemDetail = edit }));
            // The edit stores the corrected 7 and sets isInventory to 1 on a's line only.
            Assert.Equal("7.0000\t1", Col($"select InventoryStock,isInventory from WhItemInventoryDetail where DetailID={lineA}"));

            // stock adjustment and count read the counted lines
            var adjust = Rows(Client.Call("WH_ITEMDEPORTADJUST_PAGE", "PageRequest", ("pageIndex", 1), ("pageSize", 10), ("strWhere", $"{{\"InventoryID=\":\"{id}\"}}")));
            // Only the counted line of a appears, with 7 counted minus its StockNow of 10, which
            // gives -3.
            Assert.Equal(-3m, (decimal)Assert.Single(adjust)["AdjustAmount"]);
            var count = Client.Call("WH_ITEMDEPORTCOUNT_LIST", "ListRequest", ("rowStart", 1), ("rowEnd", 10), ("strWhere", $"{{\"InventoryID=\":\"{id}\"}}"));
            // The count list returns both lines whether counted or not, and rowCount agrees with
            // the rows sent.
            Assert.Equal(2, (int)count["rowCount"]);
            Assert.Equal(2, Rows(count).Count);
            // Filtering on isInventory=0 leaves only b, whose line was never edited.
            Assert.Equal(b, (int)Assert.Single(Rows(View("WH_ITEMDEPORTCOUNT_VIEW", $"{{\"InventoryID=\":\"{id}\",\"isInventory=\":\"0\"}}")))["ItemID"]);

            Ok(Edit("WH_ITEMINVENTORY_EDITCHK", new { InventoryID = id, InventoryChk = 3 }));
            Assert.Equal(3, (int)Assert.Single(Rows(View("WH_ITEMINVENTORY_VIEW", $"{{\"InventoryID=\":\"{id}\"}}")))["InventoryChk"]);
            Ok(Edit("WH_ITEMINVENTORY_DELETE", new { InventoryID = id }));
            // Deleting the head also removes its detail lines, so none remain for that id.
            Assert.Equal("0", Col($"select count(0) from WhItemInventoryDetail where InventoryID={id}"));
        }

        [Fact]
        public void StocktakeDetailAddPageEditDelete()
        {
            int item = NewItem(Uid());
            // A bare head row is inserted directly, so the detail requests are tested without the
            // stocktake add.
            int inv = int.Parse(Fx.Sql("insert into WhItemInventory set CorpID=1,InventoryNum='x'; select last_insert_id()"));
            Ok(Edit("WH_ITEMINVENTORYDETAIL_ADD", new { itemID = item, InventoryID = inv, InventoryStock = 5 }));
            var row = Assert.Single(Rows(Page("WH_ITEMINVENTORYDETAIL_PAGE", $"{{\"InventoryID=\":\"{inv}\"}}")));
            Assert.Equal(item, (int)row["itemID"]);
            int detail = (int)row["DetailID"];
            Ok(Edit("WH_ITEMINVENTORYDETAIL_EDIT", new { DetailID = detail, InventoryStock = 6 }));
            Assert.Equal(6m, (decimal)Assert.Single(Rows(View("WH_ITEMINVENTORYDETAIL_VIEW", $"{{\"DetailID=\":\"{detail}\"}}")))["InventoryStock"]);
            Ok(Edit("WH_ITEMINVENTORYDETAIL_DELETE", new { DetailID = detail }));
            Assert.Empty(Rows(Page("WH_ITEMINVENTORYDETAIL_PAGE", $"{{\"InventoryID=\":\"{inv}\"}}")));
        }

        [Fact]
        public void LoanAndItsReturn()
        {
            int tool = NewItem(Uid(), "isTool=1", 5);
            var lend = new { ItemID = tool, LendDate = "2026-04-01", HrID = 7, LendAmount = 3, LendAbout = "drill" };
            Ok(Edit("WH_ITEMLEND_ADD", lend));
            // An identical second loan of the same tool is refused.
            Assert.Equal("error", (string)Edit("WH_ITEMLEND_ADD", lend)["statusCode"]); // same loan twice
            var row = Assert.Single(Rows(Page("WH_ITEMLEND_PAGE", $"{{\"ItemID=\":\"{tool}\"}}")));
            int id = (int)row["LendID"];
            Assert.Equal(3m, (decimal)row["LendAmount"]);
            // LendChk is set to 3 before the loan edit on the next line.
            Ok(Edit("WH_ITEMLEND_EDITCHK", new { LendID = id, LendChk = 3 }));
            Ok(Edit("WH_ITEMLEND_EDIT", new { LendID = id, LendDate = "2026-04-01", LendAmount = 4, LendAbout = "drill" }));

            Ok(Edit("WH_ITEMLENDBACK_ADD", new { LendID = id, ItemID = tool, LendChk = 4, BackDate = "2026-04-05", BackType = 1, BackAmount = 2 }));
            // The return add writes BackAmount, LendChk and BackDate onto the WhLend row itself.
            Assert.Equal("2.0000\t4\t2026-04-05", Col($"select BackAmount,LendChk,date(BackDate) from WhLend where LendID={id}"));
            var back = Assert.Single(Rows(Page("WH_ITEMLENDBACK_PAGE", $"{{\"LendID=\":\"{id}\"}}")));
            Ok(Edit("WH_ITEMLENDBACK_EDIT", new { BackID = (int)back["BackID"], LendID = id, LendChk = 5, BackDate = "2026-04-06", BackType = 1, BackAmount = 4 }));
            // Editing the return overwrites those columns with the new values: amount 4 and
            // LendChk 5.
            Assert.Equal("4.0000\t5", Col($"select BackAmount,LendChk from WhLend where LendID={id}"));
            Ok(Edit("WH_ITEMLENDBACK_DELETE", new { BackID = (int)back["BackID"] }));
            // Deleting the return sets BackAmount to 0 and LendChk to 2 on the loan.
            Assert.Equal("0.0000\t2", Col($"select BackAmount,LendChk from WhLend where LendID={id}"));

            Assert.Equal(4m, (decimal)Assert.Single(Rows(View("WH_ITEMLEND_VIEW", $"{{\"LendID=\":\"{id}\"}}")))["LendAmount"]);
            // a condition's value is data, not SQL
            Assert.Single(Rows(Page("WH_ITEMLEND_PAGE", $"{{\"ItemID=\":\"{tool}\",\"LendAbout=\":\"drill\"}}")));
            Assert.Single(Rows(View("WH_ITEMLEND_VIEW", $"{{\"LendID=\":\"{id}\",\"LendAbout=\":\"drill\"}}")));
            Ok(Edit("WH_ITEMLEND_DELETE", new { LendID = id }));
            Assert.Empty(Rows(Page("WH_ITEMLEND_PAGE", $"{{\"ItemID=\":\"{tool}\"}}")));
            // a return of a loan that is gone is refused and leaves no return behind
            Assert.Equal("error", (string)Edit("WH_ITEMLENDBACK_ADD", new { LendID = id, ItemID = tool, LendChk = 4, BackDate = "2026-04-07", BackType = 1, BackAmount = 1 })["statusCode"]);
            // The refused return leaves no WhLendBack row for the deleted loan.
            Assert.Equal("0", Col($"select count(0) from WhLendBack where LendID={id}"));
        }

        [Fact]
        public void DeportItemsAddListPageViewEditDelete()
        {
            string name = Uid();
            var rec = new { ItemName = name, ItemCode = name, ItemPer = "pcs", StockStart = 6, StockMin = 1, StockMax = 20, StockType = 0, UserAdd = "t" };
            Ok(Edit("WH_ITEMDEPORT_ADD", rec));
            var again = Edit("WH_ITEMDEPORT_ADD", rec);
            Assert.Equal("error", (string)again["statusCode"]);
            Assert.Equal("物品名称或编码已存在", (string)again["message"]);
            string where = $"{{\"ItemName=\":\"'{name}'\"}}";
            var page = Page("WH_ITEMDEPORT_PAGE", where);
            Assert.Equal(1, (int)page["rowCount"]);
            var row = Assert.Single(Rows(page));
            Assert.Equal(6m, (decimal)row["StockNow"]);
            int id = (int)row["ItemID"];
            // The list request takes a row range in place of a page, and rows 1 to 5 cover the
            // single match.
            var list = Client.Call("WH_ITEMDEPORT_LIST", "ListRequest", ("rowStart", 1), ("rowEnd", 5), ("strWhere", where));
            Assert.Equal(id, (int)Assert.Single(Rows(list))["ItemID"]);
            Ok(Edit("WH_ITEMDEPORT_EDIT", new { ItemID = id, ItemName = name, ItemCode = name, ItemPer = "box", StockMin = 2, StockMax = 30, StockType = 1 }));
            Assert.Equal("box", (string)Assert.Single(Rows(View("WH_ITEMDEPORT_VIEW", $"{{\"ItemID=\":\"{id}\"}}")))["ItemPer"]);
            Ok(Edit("WH_ITEMDEPORT_DELETE", new { ItemID = id }));
            Assert.Empty(Rows(Page("WH_ITEMDEPORT_PAGE", where)));
        }

        [Fact]
        public void StockByWarehouseSumsTheDocumentLines()
        {
            int item = NewItem(Uid());
            // Session variables @a and @b hold the two WhWhs ids, so the detail rows can refer to
            // them within the same call.
            Fx.Sql($"insert into WhWhs (DepotID,CorpID) values (81,1); set @a=last_insert_id(); insert into WhWhs (DepotID,CorpID) values (82,1); set @b=last_insert_id();" +
                   $"insert into WhWhsDetail (WhsID,ItemID,AmountIn,AmountOut,CorpID) values (@a,{item},10,0,1),(@a,{item},0,3,1),(@b,{item},5,0,1)");
            var page = Page("WH_ITEMWHS_PAGE", $"{{\"ItemID=\":\"{item}\"}}", "{\"DepotID\":\"asc\"}");
            // Depot 81 has 10 in and 3 out, which gives 7, and depot 82 has 5 in. Ordering by
            // DepotID ascending puts 81 first.
            Assert.Equal(new[] { 7m, 5m }, Rows(page).Select(r => (decimal)r["StockAmount"]).ToArray());
            // rowStart 2 and rowEnd 2 pick just the second row in DepotID order, which is depot
            // 82.
            var list = Client.Call("WH_ITEMWHS_LIST", "ListRequest", ("rowStart", 2), ("rowEnd", 2), ("strWhere", $"{{\"ItemID=\":\"{item}\"}}"), ("strOrder", "{\"DepotID\":\"asc\"}"));
            Assert.Equal(82, (int)Assert.Single(Rows(list))["DepotID"]);
            // Adding DepotID=81 to the filter narrows the view to one warehouse, with its sum of
            // 7.
            Assert.Equal(7m, (decimal)Assert.Single(Rows(View("WH_ITEMWHS_VIEW", $"{{\"ItemID=\":\"{item}\",\"DepotID=\":\"81\"}}")))["StockAmount"]);
        }
    }
}
