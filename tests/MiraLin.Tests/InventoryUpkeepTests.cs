/*
 * Checks the upkeep methods of Inventories: item notes, warehouse rows, on-order quantities,
 * colour and size lookups, warehouse data checks, and the variable-cost batch table. Rows are
 * seeded through raw SQL with Db.Exec or through MelvinixDataContext, and the tables are emptied
 * before and after each test. Several tests pin down behaviour at the edges. Unknown part numbers
 * throw or give null. Codes are trimmed and case is ignored. The variable-cost table is used up
 * oldest batch first.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using MelvinixDataLib;
using Xunit;

namespace MiraLin.Tests
{
    public class InventoryUpkeepTests : IDisposable
    {
        /// <summary>
        /// These tables are emptied before and after each test.
        /// </summary>
        static readonly string[] Tables = { "Inventory", "InventoryWarehouse", "OrderLine", "OrderHeader", "InvColour", "InvSize", "InventoryParameter", "InventoryVarCost" };

        public InventoryUpkeepTests() { Db.Clear(Tables); }
        public void Dispose() { Db.Clear(Tables); }

        /// <summary>
        /// Raw SQL sets only these five columns; the part number fills both PartNumber and
        /// Description through the repeated {0}.
        /// </summary>
        static void Item(string part, string group, double oh, double cons = 0) =>
            Db.Exec("INSERT INTO Inventory (PartNumber, Description, InventoryGroup, OnHandQty, ConsOHQty) VALUES ({0}, {0}, {1}, {2}, {3})", part, group, oh, cons);

        /// <summary>
        /// Both quantities are nullable, so tests can seed null on-hand or on-order values. Every
        /// row is active.
        /// </summary>
        static void WH(string part, string wh, double? oh, double? oo = 0)
        {
            using (var db = new MelvinixDataContext())
            {
                db.InventoryWarehouses.InsertOnSubmit(new InventoryWarehouse { PartNumber = part, WareHouse = wh, OnHandQty = oh, OnOrderQty = oo, Active = true });
                db.SubmitChanges();
            }
        }

        /// <summary>
        /// A new context for each read returns what the tested methods have committed, not a cached
        /// row.
        /// </summary>
        static Inventory Inv(string part)
        {
            using (var db = new MelvinixDataContext()) return db.Inventories.Single(x => x.PartNumber == part);
        }

        [Fact]
        public void NotesAndWarehousesOfAnItem()
        {
            Item("A1", "TOOLS", 10); Item("A2", "PARTS", 4);
            WH("A1", "main", 6, 2); WH("A1", " DEPOT ", 4, 1.5); WH("A2", "JHB", 4);

            Inventories.UpdateInventoryNotes("A1", "Keep dry");
            // An unknown part number throws NullReferenceException instead of being ignored.
            Assert.Throws<NullReferenceException>(() => Inventories.UpdateInventoryNotes("ZZ", "lost"));
            Assert.Equal("Keep dry", Inventories.GetItemNotes("A1"));
            Assert.Null(Inventories.GetItemNotes("A2"));
            Assert.Null(Inventories.GetItemNotes("ZZ"));

            // The list keeps warehouse names as stored, padding and case included.
            // IsItemInWarehouse matches "DEPOT" against " DEPOT ".
            Assert.Equal(new[] { " DEPOT ", "main" }, Inventories.GetListItemWarehouses("A1").Select(x => x.Warehouse).OrderBy(x => x.Trim()));
            Assert.Empty(Inventories.GetListItemWarehouses("ZZ"));
            Assert.True(Inventories.IsItemInWarehouse("A1", "DEPOT"));
            Assert.False(Inventories.IsItemInWarehouse("A2", "main"));
            Assert.Equal("JHB", Inventories.GetItemWH("A2"));
            Assert.Null(Inventories.GetItemWH("ZZ"));
            Assert.Equal("PARTS", Inventories.GetInventoryItemGroup("A2"));
            Assert.Null(Inventories.GetInventoryItemGroup("ZZ"));

            var whs = Inventories.GetItemWareHouses("A1");
            // GetItemWareHouses trims and upper-cases the names and returns them sorted. Select
            // and Remove start false.
            Assert.Equal(new[] { "DEPOT", "MAIN" }, whs.Select(x => x.Warehouse));
            Assert.Equal(new[] { 4.0, 6 }, whs.Select(x => x.OnHandQty));
            Assert.Equal(new[] { 1.5, 2 }, whs.Select(x => x.OnOrderQty));
            Assert.True(whs.All(x => x.Active && !x.Select && !x.Remove));
            WH("A3", "CPT", 1, null);
            // A null on-order quantity comes back as 0.
            Assert.Equal(0, Inventories.GetItemWareHouses("A3").Single().OnOrderQty);
        }

        [Fact]
        public void CostAndOnOrderUpkeep()
        {
            Item("B1", "TOOLS", 5); Item("B2", "TOOLS", 0);
            var when = new DateTime(2026, 3, 14, 9, 30, 0);
            // Standard cost and last received cost are both set to the same value, together with
            // the received date.
            Inventories.UpdateInventorySCLastRC("B1", 12.5, when);
            var b1 = Inv("B1");
            Assert.Equal(12.5, b1.StandardCost);
            Assert.Equal(12.5, b1.LastReceivedCost);
            Assert.Equal(when, b1.LastReceivedDate);
            Assert.Null(Inv("B2").LastReceivedCost);
            Assert.Throws<NullReferenceException>(() => Inventories.UpdateInventorySCLastRC("ZZ", 1, when));

            // 10 on order in MAIN: +3 gives 13, " - " 4 gives 9; DEPOT's null counts as 0.
            WH("B1", "MAIN", 5, 10); WH("B1", "DEPOT", 0, null); WH("B1", "CPT", 0, 2.5);
            Inventories.UpdateInventoryWarehouseOOQty("B1", 3, "MAIN", "+");
            // The sign string is trimmed, so " - " subtracts.
            Inventories.UpdateInventoryWarehouseOOQty("B1", 4, "MAIN", " - ");
            // A null sign adds: DEPOT goes from 0 to 1, which shows in the total below.
            Inventories.UpdateInventoryWarehouseOOQty("B1", 1, "DEPOT", null);
            // The master's on-order quantity is set to the sum of its warehouse rows: 9 + 1 + 2.5.
            Inventories.UpdateInventoryOOQtyFromWarehouse("B1");
            Assert.Equal(9 + 1 + 2.5, Inv("B1").OnOrderQty);

            Inventories.UpdateInventoryOOQty("B2", 7);
            Assert.Equal(7, Inv("B2").OnOrderQty);
        }

        [Fact]
        public void OnOrderQtyCountsOnlyWhatOpenOrdersStillOwe()
        {
            Item("C1", "TOOLS", 0); Item("C2", "TOOLS", 0);
            Db.Exec("INSERT INTO OrderHeader (OrderNumber, Cancelled, Closed) VALUES ('PO1', 0, 0), ('PO2', 1, 0), ('PO3', 0, 1)");
            // Open PO1: 10 - 4 and 5 - 5 (done) and 3 - 0; PO2 cancelled, PO3 closed count nothing.
            Db.Exec("INSERT INTO OrderLine (OrderNumber, PartNumber, Quantity, GRVQty) VALUES ('PO1', 'C1', 10, 4), ('PO1', 'C1', 5, 5), ('PO1', 'C1', 3, 0), ('PO2', 'C1', 8, 0), ('PO3', 'C1', 9, 1), ('PO2', 'C2', 6, 0)");
            Db.Exec("UPDATE Inventory SET OnOrderQty = 50");

            // 10 - 4 plus 3 - 0 gives 9. The fully received line, the cancelled PO2 and the closed
            // PO3 add nothing, and the stale 50 is overwritten.
            Assert.Equal(9, Inventories.UpdateOnOrderQty("C1"));
            Assert.Equal(9, Inv("C1").OnOrderQty);
            // C2 is only on the cancelled PO2, so it gets 0 and 0 is stored.
            Assert.Equal(0, Inventories.UpdateOnOrderQty("C2"));
            Assert.Equal(0, Inv("C2").OnOrderQty);
        }

        [Fact]
        public void ColoursAndSizesMatchCodeAndDescription()
        {
            Assert.False(Inventories.IsColourInTable("RED", "Bright red"));
            // The code is stored as given, padding and case included.
            Inventories.InsertColour(" red", "Bright Red ");
            Inventories.InsertColour("BLU", "Navy");
            // Code and description are both trimmed and compared ignoring case, and both must
            // match.
            Assert.True(Inventories.IsColourInTable("RED ", "bright red"));
            Assert.False(Inventories.IsColourInTable("RED", "Navy"));
            using (var db = new MelvinixDataContext())
                Assert.Equal(" red", db.InvColours.Single(x => x.ColourDesc == "Bright Red ").Colour);

            Assert.False(Inventories.IsSizeInTable("XL", "Extra large"));
            Inventories.InsertSize("xl ", "Extra Large");
            Inventories.InsertSize("S", "Small");
            Assert.True(Inventories.IsSizeInTable(" XL", "extra large"));
            // A matching size code with another size's description is not found.
            Assert.False(Inventories.IsSizeInTable("S", "Extra large"));
        }

        [Fact]
        public void WarehouseDataChecks()
        {
            Item("D1", "TOOLS", 10, 4); Item("D2", "TOOLS", 3); Item("D3", "PARTS", 0);
            WH("D1", "MAIN", 6); WH("D1", "MAIN", 6); WH("D1", "DEPOT", 4); WH("D3", "MAIN", 0);
            WH("X9", "MAIN", 1); WH("X9", "MAIN", 2); WH("X9", "CPT", 1);

            var none = Inventories.GetItemsNoWarehouseCList();
            // D3 counts as having a warehouse even though its only row holds 0.
            Assert.Equal("D2", none.Single().PartNumber);
            Assert.Equal(3, none[0].OnHandQty);

            var dup = Inventories.GetDuplicateWarehouseCList().Single();
            Assert.Equal("D1", dup.PartNumber);
            // OnHandQty is the master's 10, not the sum of its warehouse rows.
            Assert.Equal(10, dup.OnHandQty);
            Assert.Equal(new[] { "MAIN", "MAIN" }, dup.WHInfo.Select(x => x.Warehouse));
            // Once both checks have run, no warehouse rows remain for X9, a part with no Inventory
            // row.
            using (var db = new MelvinixDataContext())
                Assert.False(db.InventoryWarehouses.Any(x => x.PartNumber == "X9"));

            // Deleting one of the two MAIN rows by its ID leaves D1 without duplicates.
            Inventories.DeleteInventoryWHByID(dup.WHInfo[1].ID);
            Assert.Empty(Inventories.GetDuplicateWarehouseCList());
            WH("D3", "MAIN", null); // a null quantity ends the report in its catch
            Assert.Empty(Inventories.GetDuplicateWarehouseCList());
            // D1 keeps one MAIN row and one DEPOT row.
            Assert.Equal(2, Inventories.GetListItemWarehouses("D1").Count);

            // The quantities are added to the master row with dup.ID. On hand becomes 10 + 3 - 1 =
            // 8 and consignment 4 + 1 + 0 = 3, while D2 stays untouched.
            Inventories.UpdateInventoryQty(3, 1, dup.ID);
            Inventories.UpdateInventoryQty(-1, 0, dup.ID);
            Assert.Equal(8, Inv("D1").OnHandQty);
            Assert.Equal(3, Inv("D1").ConsOHQty);
            Assert.Equal(3, Inv("D2").OnHandQty);
        }

        [Fact]
        public void VarCostSwitchesAndExpiry()
        {
            // With no parameter row, the combined check throws while IsInvVarCostEnabled returns
            // false.
            Assert.Throws<NullReferenceException>(() => Inventories.IsInvVarCostAndDateEnabled());
            Assert.False(Inventories.IsInvVarCostEnabled());

            // The variance switch and the ignore-warning switch are on, with a final date 30 days
            // ahead.
            Db.Exec("INSERT INTO InventoryParameter (InternalCostVariance, IgnoreICVMessage, ICVFinalDate) VALUES (1, 1, {0})", DateTime.Now.AddDays(30));
            Assert.True(Inventories.IsInvVarCostEnabled());
            Assert.True(Inventories.IsInvVarCostWarningDisabled());
            Assert.True(Inventories.IsInvVarCostAndDateEnabled());

            Db.Exec("UPDATE InventoryParameter SET ICVFinalDate = {0}", DateTime.Now.AddDays(-1));
            Assert.True(Inventories.IsInvVarCostEnabled());
            // Once the final date has passed, the switch still reads true but the combined check
            // turns false.
            Assert.False(Inventories.IsInvVarCostAndDateEnabled());
        }

        [Fact]
        public void VarCostBatchesAreReceivedAndIssuedFirstInFirstOut()
        {
            Inventories.InsertInvVarCost("P1", 2.0, 10);
            // The same part in another case and with padding, at the same cost, adds to the
            // existing batch: 10 + 3 = 13.
            Inventories.InsertInvVarCost("p1 ", 2.0, 3);
            // This overload writes through the caller's open connection.
            using (var conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MelvinixData"].ConnectionString))
                Inventories.InsertInvVarCost("P1", 3.0, 5, conn);
            Inventories.InsertInvVarCost("P2", 9.0, 1);
            Inventories.UpdateInvVarCostQty("P1", 1); // empty body: changes nothing
            // Batches are looked up by part and decimal cost.
            Assert.True(Inventories.IsInvVarCostTable("P1", 2.0m));
            Assert.False(Inventories.IsInvVarCostTable("P1", 2.5m));
            using (var db = new MelvinixDataContext())
                Assert.Equal(new[] { 13m, 5m }, db.InventoryVarCosts.Where(x => x.PartNumber == "P1").OrderBy(x => x.ActualCost).Select(x => x.Quantity));

            // Oldest first: the 3.0 batch is dated before the 2.0 one, then a 4.0 batch comes last.
            Db.Exec("UPDATE InventoryVarCost SET DateReceived = {0} WHERE ActualCost = 3", new DateTime(2026, 1, 5));
            Db.Exec("UPDATE InventoryVarCost SET DateReceived = {0} WHERE ActualCost = 2", new DateTime(2026, 2, 5));
            Db.Exec("INSERT INTO InventoryVarCost (PartNumber, ActualCost, Quantity, DateReceived) VALUES ('P1', 4, 2, {0})", new DateTime(2026, 3, 5));

            // 5 x 3.0 + 7 x 2.0 = 29, leaving 6 at 2.0 and 2 at 4.0.
            Assert.Equal(new[] { 29.0, 0 }, Inventories.GetInvVarCostCost("P1", 12));
            // 6 x 2.0 + 2 x 4.0 = 20, with 1 not covered.
            using (var conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MelvinixData"].ConnectionString))
                Assert.Equal(new[] { 20.0, 1 }, Inventories.GetInvVarCostCost("p1", 9, conn));
            // The two draws of 12 and 9 used up every P1 batch, so the part no longer has a batch.
            // P2's lookup trims the part number and ignores its case.
            Assert.False(Inventories.IsInvVarCostTable("P1"));
            Assert.True(Inventories.IsInvVarCostTable(" p2"));
            // With no P1 stock left, the cost is 0 and all 4 units come back uncovered.
            Assert.Equal(new[] { 0.0, 4 }, Inventories.GetInvVarCostCost("P1", 4));
        }
    }
}
