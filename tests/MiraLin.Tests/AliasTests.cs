/*
 * These tests run the static alias helpers of `Inventories` against the shared SQL database. The
 * constructor seeds two items, their aliases and alias warehouse rows, and `Dispose` empties the
 * same tables again. Each test calls helpers that change or read stock, prices and warehouses,
 * then reads the tables back through `Read`. `Wh`, `ItemWh` and `Audit` turn those rows into short
 * strings that one `Assert.Equal` can compare. Some helpers run on a connection the test opens
 * with `Open`; the others open their own. Audit rows carry the user name the constructor sets.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using MelvinixDataLib;
using Xunit;
using static MiraLin.Inventories;

namespace MiraLin.Tests
{
    // Item ITM1 (6 own, 1 consigned, all in WH1) has aliases ITM1-R (WH1 5/1) and ITM1-B (WH1 1, WH2 2);
    // ITM2 (2 own) has alias ITM2-X with no warehouse row.
    public class AliasTests : IDisposable
    {
        /// <summary>
        /// The list also holds tables that only some tests fill (GRV, order, invoice and
        /// transaction lines), so rows one test adds are gone before the next test starts.
        /// </summary>
        static readonly string[] Tables = { "Inventory", "InventoryWarehouse", "InventoryAlias", "InventoryAliasWarehouse", "AuditTrail",
            "InventoryTransaction", "OrderLine", "GRVHeader", "GRVLine", "InvoiceLine", "CCVLine", "CreditNoteLine", "TransfersIBTLines" };

        public AliasTests()
        {
            // Clearing first means rows left by an earlier run that stopped part way cannot change
            // the counts and sums below.
            Db.Clear(Tables);
            // Every expected audit string ends in ",tester" because the audited helpers record
            // this user name.
            melvinix.PubClass.PUserName = "tester";
            // ITM1 starts with 6 on hand and 1 consigned, cost 8, price 16; ITM2 starts with 2 on
            // hand, cost 4, price 9.
            Db.Exec("INSERT INTO Inventory (PartNumber, Description, LotSize, WebActive, OnHandQty, ConsOHQty, InventoryGroup, LastReceivedCost, UnitPrice) VALUES ({0}, {1}, 1, 0, {2}, {3}, 'CLOTH', 8, 16)", "ITM1", "Shirt", 6.0, 1.0);
            Db.Exec("INSERT INTO Inventory (PartNumber, Description, LotSize, WebActive, OnHandQty, ConsOHQty, InventoryGroup, LastReceivedCost, UnitPrice) VALUES ({0}, {1}, 1, 0, {2}, {3}, 'HATS', 4, 9)", "ITM2", "Hat", 2.0, 0.0);
            Db.Exec("INSERT INTO InventoryWarehouse (PartNumber, WareHouse, OnHandQty, ConsOHQty) VALUES ('ITM1', 'WH1', 6, 1), ('ITM2', 'WH1', 2, 0)");
            // Alias totals match their warehouse rows: ITM1-B's 3 is WH1 1 plus WH2 2, and
            // ITM1-R's 5 is all in WH1.
            Db.Exec("INSERT INTO InventoryAlias (Alias, Itemcode, AliasBarcode, Colour, Size, OnHandQty, ConsOnHandQty, AltCost, AltSelling) VALUES " +
                "('ITM1-R', 'ITM1', 'BR', 'RED', 'M', 5, 1, 10, 20), ('ITM1-B', 'ITM1', 'BB', 'BLUE', 'L', 3, 0, 11, 22), ('ITM2-X', 'ITM2', 'BX', 'GREEN', 'S', 2, 0, 4, 9)");
            Db.Exec("INSERT INTO InventoryAliasWarehouse (Alias, WareHouse, OnHandQty, ConsOnHandQty) VALUES ('ITM1-R', 'WH1', 5, 1), ('ITM1-B', 'WH1', 1, 0), ('ITM1-B', 'WH2', 2, 0)");
        }

        public void Dispose() => Db.Clear(Tables);

        /// <summary>
        /// Each read uses a new data context, so it sees what the helpers wrote, not entities
        /// cached by an earlier context.
        /// </summary>
        static T Read<T>(Func<MelvinixDataContext, T> query)
        {
            using (var db = new MelvinixDataContext())
                return query(db);
        }

        /// <summary>
        /// The caller owns the returned open connection and disposes it with `using`; helpers given
        /// it run their commands on it.
        /// </summary>
        static SqlConnection Open()
        {
            var conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MelvinixData"].ConnectionString);
            conn.Open();
            return conn;
        }

        /// <summary>
        /// The result looks like "WH1:5/1 WH2:0/0", ordered by warehouse, with own and consigned
        /// figures; it is the empty string when the alias has no rows.
        /// </summary>
        static string Wh(string alias) => string.Join(" ", Read(db => db.InventoryAliasWarehouses.Where(x => x.Alias == alias)
            .OrderBy(x => x.WareHouse).Select(x => x.WareHouse + ":" + x.OnHandQty + "/" + x.ConsOnHandQty).ToList()));

        /// <summary>
        /// Same format as `Wh`, but over the item's own warehouse rows and its `ConsOHQty` column.
        /// </summary>
        static string ItemWh(string item) => string.Join(" ", Read(db => db.InventoryWarehouses.Where(x => x.PartNumber == item)
            .OrderBy(x => x.WareHouse).Select(x => x.WareHouse + ":" + x.OnHandQty + "/" + x.ConsOHQty).ToList()));

        /// <summary>
        /// Rows come in ID order, which is the order they were written. Fields are joined by commas
        /// and rows by " | ", so with no rows the result is "".
        /// </summary>
        static string Audit() => string.Join(" | ", Read(db => db.AuditTrailTAs.OrderBy(x => x.ID)
            .Select(x => x.ActionType + "," + x.ObjectID + "," + x.ObjectName + "," + x.OldValue + "," + x.NewValue + "," + x.Reason + "," + x.UserName).ToList()));

        [Fact]
        public void AliasListsShowAnItemsAliases()
        {
            // The lookup ignores case and surrounding spaces: " itm1-r " finds ITM1-R.
            Assert.True(IsAliasInTable(" itm1-r "));
            Assert.False(IsAliasInTable("NOPE"));

            // Aliases come back sorted by alias name (B before R). Description is the one passed
            // in, and Qty starts at 0.
            var list = GetAliasList("ITM1", "Shirt");
            Assert.Equal(new[] { "ITM1-B:L:3:0:11:22", "ITM1-R:M:5:1:10:20" },
                list.Select(x => x.Alias + ":" + x.Size + ":" + x.CurrentOnHand + ":" + x.CurrentConsOnHand + ":" + x.ACost + ":" + x.ASelling));
            Assert.All(list, x => Assert.Equal("Shirt ITM1 0", x.Description + " " + x.MasterItemCode + " " + x.Qty));

            // `MasterItemCode` here holds the alias name "ITM1-R", not the item code.
            var alias = GetAlias("ITM1-R");
            Assert.Equal("ITM1-R BR RED M 5 1", $"{alias.MasterItemCode} {alias.AliasBarcode} {alias.Colour} {alias.Size} {alias.CurrentOnHand} {alias.CurrentConsOnHand}");
            Assert.Null(GetAlias("NOPE"));
            Assert.Equal("ITM1", GetAliasInventoryItemCode("ITM1-B"));
            Assert.Null(GetAliasInventoryItemCode("NOPE"));
            Assert.Equal("BB", GetAliasInventoryBarcode("ITM1-B"));

            // Each row gives the alias's stock in one warehouse plus its total over all of its
            // warehouses: 1 + 2 = 3.
            Assert.Equal(new[] { "WH1:1:3", "WH2:2:3" }, GetAliasItemWareHouses("ITM1-B").Select(x => x.AliasWareHouse + ":" + x.AliasWareHouseOH + ":" + x.AllAliasWareHouseOH));

            // ITM1-R received 4 own, then 1 consigned: its analysis ends on 4 + 1.
            Db.Exec("INSERT INTO GRVHeader (GRVNumber, DeliveryDate, IsConsignment) VALUES ('G1', {0}, 0), ('G2', {1}, 1)", DateTime.Now.AddDays(-2), DateTime.Now.AddDays(-1));
            // G1 is an own receipt of 4 and G2 a consignment receipt of 1, both into WH1.
            Db.Exec("INSERT INTO GRVLine (GRVNumber, PartNumber, AliasItemcode, Qty, Warehouse) VALUES ('G1', 'ITM1', 'ITM1-R', 4, 'WH1'), ('G2', 'ITM1', 'ITM1-R', 1, 'WH1')");
            // For ITM1-R, `AnalisedQty` 5 is 4 + 1 over its two GRV lines (IA count 2).
            // `WHTotalQty` 6 is its WH1 own 5 plus consigned 1. ITM1-B has no GRV lines, so it
            // shows 0 and 0, and its total is 1 + 2 = 3.
            Assert.Equal(new[] { "ITM1-B:BLUE:3:0:3:0", "ITM1-R:RED:5:5:6:2" },
                GetAliasAnalysisList("ITM1").Select(x => $"{x.Alias}:{x.Colour}:{x.OnHand}:{x.AnalisedQty}:{x.WHTotalQty}:{x.IA.Count}"));
            // ITM2-X has no warehouse row yet: its total is 0.
            Assert.Equal("ITM2-X:2:0", GetAliasAnalysisList("ITM2").Select(x => $"{x.Alias}:{x.OnHand}:{x.WHTotalQty}").Single());

            // "*" acts as "any". ITM1 shows 6 own and 1 consigned, 2 aliases, 5 + 3 = 8 alias
            // stock and 1 alias consigned; ITM2 shows its single alias's 2.
            Assert.Equal(new[] { "ITM1:6:1:2:8:1", "ITM2:2:0:1:2:0" },
                GetAliasItemList("*", "", "*", "*").Select(x => $"{x.PartNumber}:{x.CurrentOHQty}:{x.CurrentConsOHQty}:{x.AliasItemCount}:{x.AliasOH}:{x.AliasConsOH}"));
            // " hats" matches ITM2's group HATS in spite of case and the leading space.
            Assert.Equal("ITM2", GetAliasItemList("*", " hats", "*", "*").Single().PartNumber);
            // Only items whose aliases lack warehouse rows are listed, so only ITM2, through
            // ITM2-X.
            Assert.Equal("ITM2:1:2", GetAliasItemListNoWareHouse("*", "*", "*", "*").Select(x => $"{x.PartNumber}:{x.AliasItemCount}:{x.AliasOH}").Single());

            // Clearing the flag drops ITM2 from both lists; setting `LotSize` back to 1 below
            // brings it back, so the flag is held in `LotSize`.
            UpdateInventoryIsAlias("ITM2", 0);
            Assert.Equal("ITM1", GetAliasItemList("*", "*", "*", "*").Single().PartNumber);
            Assert.Empty(GetAliasItemListNoWareHouse("*", "*", "*", "*"));
            // An item without an on-hand figure is listed with 0.
            Db.Exec("UPDATE Inventory SET LotSize = 1, OnHandQty = NULL WHERE PartNumber = 'ITM2'");
            Assert.Equal("ITM2:0", GetAliasItemList("*", "hats", "*", "*").Select(x => $"{x.PartNumber}:{x.CurrentOHQty}").Single());
            Assert.Equal("ITM2:0", GetAliasItemListNoWareHouse("*", "*", "*", "*").Select(x => $"{x.PartNumber}:{x.CurrentOHQty}").Single());
        }

        [Fact]
        public void AliasStockMovementsKeepAliasAndWarehouseRowsInStep()
        {
            // Receiving 4 into "WH2 " raises ITM1-R's total from 5 to 9 and creates a WH2 row of
            // 4; the warehouse name is matched trimmed.
            UpdateAliasOHReceived("ITM1-R", 4, "WH2 ");
            Assert.Equal(9, GetAliasInventoryOnHand("ITM1-R"));
            Assert.Equal(4, GetAliasInventoryWHOnHand("ITM1-R", " WH2"));
            using (var conn = Open())
            {
                // Taking 2 out of WH1 leaves that row at 3 and the total at 7.
                Assert.True(UpdateAliasOHOut("ITM1-R", 2, "WH1", conn));
                UpdateAliasOnOrder("ITM1-R", 5, conn);
                // A consigned receipt adds to ITM1-B's consigned figures only: WH2 becomes 2/3 and
                // the consigned total becomes 3.
                UpdateAliasConsOHReceived("ITM1-B", 3, "WH2", conn);
                // `UpdateAliasOH` sets WH1 to 10 rather than adding. ITM1-B's total moves by the
                // difference: 3 + (10 - 1) = 12.
                UpdateAliasOH("ITM1-B", 10, "WH1", conn);
                Assert.Equal(3, GetAliasInventoryWHOnHand("ITM1-R", "WH1", conn));
            }
            // On order for ITM1-R ends at 5 - 2 = 3.
            UpdateAliasOnOrder("ITM1-R", -2);
            Assert.True(UpdateAliasConsOHOUT("ITM1-B", 1, "WH2"));
            // Setting WH2 consigned to 1 after taking 1 out (3 to 2) lowers the consigned total by
            // the difference, from 2 to 1.
            UpdateAliasConsOH("ITM1-B", 1, "WH2");
            // An unknown alias returns false and no warehouse row is created for it.
            Assert.False(UpdateAliasOHOut("NOPE", 1, "WH1"));
            Assert.Equal("", Wh("NOPE"));

            Assert.Equal("WH1:3/1 WH2:4/0", Wh("ITM1-R"));
            Assert.Equal("WH1:10/0 WH2:2/1", Wh("ITM1-B"));
            Assert.Equal("7/1/3 12/1/0", string.Join(" ", Read(db => db.InventoryAlias.Where(x => x.Itemcode == "ITM1").OrderByDescending(x => x.Alias)
                .Select(x => x.OnHandQty + "/" + x.ConsOnHandQty + "/" + x.OnOrderQty).ToList())));
            Assert.Equal(1, GetAliasInventoryConsOnHand("ITM1-B"));
            Assert.Equal(1, GetAliasInventoryWHConsOnHand("ITM1-B", "WH2"));

            using (var conn = Open())
            {
                // Own and consigned figures for one alias warehouse come back through out
                // parameters, here 2 and 1.
                GetAliasWarehouseStock("ITM1-B", "WH2", out double own, out double cons, conn);
                Assert.Equal("2/1", own + "/" + cons);
                Assert.Equal(1, GetAliasInventoryWHConsOnHand("ITM1-B", "WH2", conn));
                // The alias rows for WH1 are summed into the item's WH1 row, and the given reason
                // "Sync" goes into the audit row.
                UpdateItemWarehouseFromAliases("ITM1", "WH1", "Sync", conn);
            }
            // WH1 holds 3 + 10 own and 1 + 0 consigned; only the own figure of the item changes.
            Assert.Equal("WH1:13/1", ItemWh("ITM1"));
            // The result 14 is the item's new own figure 13 plus its unchanged consigned 1.
            Assert.Equal(14, GetItemInventoryAllOnHand("ITM1"));
            // A single audit row records the item's own on-hand moving from 6 to 13.
            Assert.Equal("Change_Stock,ITM1,OnHandQty,6,13,Sync,tester", Audit());
        }

        [Fact]
        public void UpdateAllAliasOHRebuildsTheItemFromItsAliases()
        {
            // Runs once per item; ITM2 is rebuilt from ITM2-X alone.
            UpdateAllAliasOH("ITM1");
            UpdateAllAliasOH("ITM2");
            // ITM1-B's rows take its total 3; ITM1-R's row already holds 5; ITM2-X gets a row in ITM2's warehouse.
            Assert.Equal("WH1:3/0 WH2:3/0", Wh("ITM1-B"));
            Assert.Equal("WH1:5/1", Wh("ITM1-R"));
            Assert.Equal("WH1:2/0", Wh("ITM2-X"));
            // The item rows are the sums of the alias rows: WH1 is 5 + 3 own and 1 consigned, WH2
            // is ITM1-B's 3.
            Assert.Equal("WH1:8/1 WH2:3/0", ItemWh("ITM1"));
            Assert.Equal("WH1:2/0", ItemWh("ITM2"));
            // ITM1's on-hand 11 is 8 + 3 over its two warehouses.
            Assert.Equal(new double?[] { 11, 2 }, Read(db => db.Inventories.OrderBy(x => x.PartNumber).Select(x => x.OnHandQty).ToArray()));
            // ITM2 keeps its figures, so only ITM1's change is audited.
            Assert.Equal("Change_Stock,ITM1,OnHandQty,6,11,Inventories,tester", Audit());
        }

        [Fact]
        public void AliasPricesAreReadAndSet()
        {
            // An unknown alias gives a selling price of 0 rather than null.
            Assert.Equal(20, GetAliasSelling("ITM1-R"));
            Assert.Equal(0, GetAliasSelling("NOPE"));
            Assert.Equal(11, GetAliasCost("ITM1-B"));

            SetAliasSelling("ITM1-R", 25);
            using (var conn = Open())
                SetAliasCost("ITM1-R", 12.5, conn);
            SetAliasCost("ITM1-B", 11.5);
            SetInventoryCost("ITM1", 9);
            Assert.Equal(25, GetAliasSelling("ITM1-R"));
            Assert.Equal("12.5 11.5", GetAliasCost("ITM1-R") + " " + GetAliasCost("ITM1-B"));
            // Rows come in descending alias order. Only ITM1-R, whose selling price was set, has
            // `SellingChanged`; a cost change alone leaves ITM1-B false.
            Assert.Equal(new[] { true, false }, Read(db => db.ExecuteQuery<bool>("SELECT SellingChanged FROM InventoryAlias WHERE Itemcode = {0} ORDER BY Alias DESC", "ITM1").ToArray()));
            Assert.Equal("Update,ITM1-R,FromGRV,,25,GRV,tester", Audit());
            // `SetInventoryCost` writes the same value to both last-received and standard cost.
            Assert.Equal("9/9", Read(db => db.Inventories.Where(x => x.PartNumber == "ITM1").Select(x => x.LastReceivedCost + "/" + x.StandardCost).Single()));

            // These order lines let the lookup below pick the right one: the same alias on another
            // order, and another alias on the same order.
            Db.Exec("INSERT INTO OrderLine (OrderNumber, PartNumber, AliasItemcode, OnHandQty) VALUES ('PO1', 'ITM1', 'ITM1-R', 4), ('PO1', 'ITM1', 'ITM1-B', 7), ('PO2', 'ITM1', 'ITM1-R', 1)");
            // Order, item and alias must all match, so PO1 ITM1-R gives 4, not ITM1-B's 7 or PO2's
            // 1.
            Assert.Equal(4, GetGRVPOLineOnHand("PO1", "ITM1", "ITM1-R"));
            // With the wrong item nothing matches, and the result is 0.
            Assert.Equal(0, GetGRVPOLineOnHand("PO1", "ITM2", "ITM1-R"));
        }

        [Fact]
        public void AliasWarehousesMoveAndTheItemFollows()
        {
            // This snapshot of the item's warehouse stock is compared at the end by
            // `RecordWarehouseStockChanges`.
            var before = GetItemWarehouseStock("ITM1");
            // Each alias without a WH2 row gets one at 0/0; ITM1-B's existing WH2 row (2/0) is
            // kept.
            AddAliasesToWarehouse("ITM1", "WH2");
            Assert.Equal("WH1:5/1 WH2:0/0", Wh("ITM1-R"));
            // WH1 rows go to a new WH3, then WH3 rows are added to the existing WH2 rows.
            RemoveAliasesFromWarehouse("ITM1", "WH1", "WH3");
            RemoveAliasesFromWarehouse("ITM1", "WH3", "WH2");
            // A move into the same warehouse leaves the stock where it is.
            RemoveAliasesFromWarehouse("ITM1", "WH2", " WH2");
            // ITM1-R's 5/1 went from WH1 to WH3 and on into the empty WH2 row. ITM1-B's WH1 1
            // ended up added to its WH2 2.
            Assert.Equal("WH2:5/1", Wh("ITM1-R"));
            Assert.Equal("WH2:3/0", Wh("ITM1-B"));
            // The first three rows are the 0/0 row added for ITM1-R and its first move out of WH1;
            // the moves write 7 rows in all.
            var audit = Audit().Split('|').Select(x => x.Trim()).ToList();
            Assert.Equal(new[] { "Change_Stock,ITM1-R,ITM1-R,,WH2,Inv Alias WH,tester",
                "Change_Stock,ITM1-R,ITM1-R,,WH3,Change Alias Warehouse,tester", "Change_Warehouse,ITM1-R,ITM1-R,WH1,WH3,Inv Alias Warehouse,tester" }, audit.Take(3));
            Assert.Equal(7, audit.Count);

            // Only what the next two calls log is checked, so the earlier rows are removed first.
            Db.Exec("DELETE FROM AuditTrail");
            // ITM1-B's WH2 row (3/0) becomes a WH4 row. The item's warehouses are rebuilt from the
            // aliases: WH1 has none left, WH2 keeps ITM1-R's 5/1, and the item total goes from 6
            // to 5 + 3 = 8.
            ChangeAliasWH("ITM1-B", " WH2", "WH4");
            Assert.Equal("WH1:0/0 WH2:5/1 WH4:3/0", ItemWh("ITM1"));
            // Deleting ITM1-B's WH4 row leaves the item's WH4 row at 0/0 and its total at 5, as
            // the audit shows.
            RemoveAliasesWarehouse("ITM1-B", "WH4");
            Assert.Equal("", Wh("ITM1-B"));
            Assert.Equal("WH1:0/0 WH2:5/1 WH4:0/0", ItemWh("ITM1"));
            Assert.Equal("ChangeAliasWarehouse,ITM1-B,ITM1-B,WH2,WH4,Change Alias Warehouse,tester | Change_Stock,ITM1,OnHandQty,6,8,Change Alias Warehouse,tester | " +
                "Change_Stock,ITM1,OnHandQty,8,5,Remove Alias Warehouse,tester | RemoveAliasFromWarehouse,ITM1-B,ITM1-B,WH4,,Remove Alias Warehouse,tester", Audit());

            // WH1 went from 6/1 to 0/0 and WH2 from nothing to 5/1; WH4 ends where it started.
            RecordWarehouseStockChanges("ITM1", before, "ADJ", "Moved");
            // Each changed figure gives one ADJ transaction, with the change as Quantity and the
            // new figure as QtyAfter. Consigned rows get "Cons " before the reason, and WH4,
            // unchanged, gives none.
            Assert.Equal(new[] { "WH1,-6,0,Moved", "WH1,-1,0,Cons Moved", "WH2,5,5,Moved", "WH2,1,1,Cons Moved" },
                Read(db => db.InventoryTransactions.Where(x => x.PartNumber == "ITM1" && x.TransactionType == "ADJ" && x.User == "tester").OrderBy(x => x.ID)
                    .Select(x => x.Warehouse + "," + x.Quantity + "," + x.QtyAfter + "," + x.Reason).ToArray()));
        }

        [Fact]
        public void AliasWarehouseChangesTouchOnlyThatAlias()
        {
            // An unknown alias changes nothing, but ChangeAliasWH still logs the move.
            ChangeAliasWH("NOPE", "WH1", "WH2");
            Assert.Equal("WH1:6/1", ItemWh("ITM1"));
            Assert.Equal("ChangeAliasWarehouse,NOPE,NOPE,WH1,WH2,Change Alias Warehouse,tester", Audit());
            Db.Exec("DELETE FROM AuditTrail");

            // Only the first row is ITM1-B in WH1; the other two differ in alias or warehouse and
            // must stay as they are.
            Db.Exec("INSERT INTO GRVLine (GRVNumber, PartNumber, AliasItemcode, Warehouse) VALUES ('G1', 'ITM1', 'ITM1-B', 'WH1'), ('G1', 'ITM1', 'ITM1-R', 'WH1'), ('G2', 'ITM1', 'ITM1-B', 'WH2')");
            Db.Exec("INSERT INTO InvoiceLine (InvoiceNumber, PartNumber, AliasItemcode, Warehouse) VALUES ('I1', 'ITM1', 'ITM1-B', 'WH1')");
            Db.Exec("INSERT INTO CCVLine (AliasItemcode, WareHouse) VALUES ('ITM1-B', 'WH1')");
            // Inventory transactions name the alias in `PartNumber`, so only the ITM1-B row should
            // move.
            Db.Exec("INSERT INTO InventoryTransaction (PartNumber, Warehouse, Quantity) VALUES ('ITM1-B', 'WH1', 1), ('ITM1', 'WH1', 1)");
            // "WH1 " is matched trimmed. Every ITM1-B row in WH1 across GRV, invoice and CCV lines
            // and transactions moves to WH5.
            ChangeAliasWHAllTransactions("ITM1-B", "WH1 ", "WH5");
            Assert.Equal("G1 ITM1-B WH5,G1 ITM1-R WH1,G2 ITM1-B WH2", string.Join(",", Read(db => db.GRVLines.OrderBy(x => x.GLineID).Select(x => x.GRVNumber + " " + x.AliasItemcode + " " + x.Warehouse).ToList())));
            Assert.Equal("WH5", Read(db => db.InvoiceLines.Single().Warehouse));
            Assert.Equal("WH5", Read(db => db.CCVLines.Single().WareHouse));
            Assert.Equal("ITM1 WH1,ITM1-B WH5", string.Join(",", Read(db => db.InventoryTransactions.OrderBy(x => x.PartNumber).Select(x => x.PartNumber + " " + x.Warehouse).ToList())));
            // Unlike `ChangeAliasWH`, this call writes no audit row.
            Assert.Equal("", Audit());
        }
    }
}
