/*
 * Exercises the static inventory helpers imported from Inventories against the database reached
 * through Db and MelvinixDataContext. Each test seeds rows with raw INSERT statements, calls one
 * or more helpers, and compares the returned projections or the rows left behind with fixed
 * expectations. The constructor and Dispose both clear the same table list, so each test starts on
 * empty tables and no test depends on another's rows. Item writes a standard inventory row that
 * several tests share, and Parts reads the inventory lookup set back as sortable strings.
 */
using System;
using System.Linq;
using MelvinixDataLib;
using Xunit;
using static MiraLin.Inventories;

namespace MiraLin.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test and calls Dispose after it, so the constructor and
    /// Dispose bracket every single test.
    /// </summary>
    public class InventoryItemTests : IDisposable
    {
        /// <summary>
        /// The eight line tables that CanDeleteInventoryChecksEachOfEightTables walks through; a
        /// name added here is expected to block deletion as well.
        /// </summary>
        static readonly string[] Lines = { "InventoryDetail", "InvoiceLine", "OrderLine", "OrderLineBO", "QuoteLine", "CCVLine", "GRVLine", "CreditNoteLine" };
        /// <summary>
        /// Every table any test writes to; a table left out keeps its rows between tests and can
        /// break later Single or count checks.
        /// </summary>
        static readonly string[] Tables = Lines.Concat(new[] { "Inventory", "InventoryWarehouse", "WareHouse", "Code", "CodeLinksGT",
            "CodeLinksTB", "CodeLookup", "FACalibre", "FAType", "FAModel", "FAAction", "Parameter", "InventoryTransaction", "AuditTrail",
            "InvoiceHeader", "OrderHeader", "CCVHeader", "GRVHeader", "CreditNoteHeader", "TransfersIBTHeader", "TransfersIBTLines",
            "InventorySerialNumber", "InventoryBackOrder", "InventoryBackOrderLine", "StockTakeQ", "SupplierInvoiceLines", "UsersNew", "StockTakeT" }).ToArray();

        /// <summary>
        /// Clearing on entry too covers rows left by a run that stopped before Dispose was reached.
        /// </summary>
        public InventoryItemTests() => Db.Clear(Tables);
        public void Dispose() => Db.Clear(Tables);

        /// <summary>
        /// The fixed figures (on hand 4, consignment 1, cost 10.5, price 15, lot size 0, brand
        /// ACME, serialised) are the ones GetCanDeleteInventory is expected to echo back, and the
        /// description is always the part number plus " desc".
        /// </summary>
        static void Item(string part, string barcode, string group = "TOOLS", string type = "SAW", string div = "JHB", bool deleted = false, bool disc = false) =>
            Db.Exec("INSERT INTO Inventory (PartNumber, Barcode, Description, InventoryGroup, InventoryType, InventoryCategory, InventoryDivision, Deleted, Discontinued, OnHandQty, ConsOHQty, LastReceivedCost, UnitPrice, LotSize, Serialised) " +
              "VALUES ({0}, {1}, {2}, {3}, {4}, 'ACME', {5}, {6}, {7}, 4, 1, 10.5, 15, 0, 1)", part, barcode, part + " desc", group, type, div, deleted, disc);

        /// <summary>
        /// Sorting by part and then barcode makes the array order stable, and each entry reads as
        /// "part/barcode/Deleted", e.g. "P2/B3/True".
        /// </summary>
        static string[] Parts() { using (var db = new MelvinixDataContext()) return db.InventoryLookups.OrderBy(i => i.PartNumber).ThenBy(i => i.Barcode).Select(i => i.PartNumber + "/" + i.Barcode + "/" + i.Deleted).ToArray(); }

        [Fact]
        public void CanDeleteInventoryChecksEachOfEightTables()
        {
            // Each part name is "U-" plus the table name, so it exists only in that one table even
            // though rows pile up across iterations.
            foreach (var t in Lines)
            {
                Db.Exec("INSERT INTO " + t + " (PartNumber) VALUES ({0})", "U-" + t);
                Assert.False(CanDeleteInventory("U-" + t), t);
            }
            // "FREE" appears in no table, so deletion is expected to be allowed.
            Assert.True(CanDeleteInventory("FREE"));
        }

        [Fact]
        public void DeleteAndFlagTouchOnlyTheMatchingRows()
        {
            // Two rows share P1, so deleting must match part and barcode together and leave P1/B2
            // in place.
            Item("P1", "B1"); Item("P1", "B2"); Item("P2", "B3");
            DeleteFromInventoryPB("P1", "B1");
            UpdateInventoryDeleted("P2", "B3", 1);
            // A barcode that matches no row changes nothing, so P2/B3 keeps the flag set just
            // above.
            UpdateInventoryDeleted("P2", "NOPE", 0);
            Assert.Equal(new[] { "P1/B2/False", "P2/B3/True" }, Parts());

            Db.Exec("INSERT INTO InventoryWarehouse (PartNumber, WareHouse) VALUES ('P1', 'JHB'), ('P1', 'CPT')");
            int id;
            // The ID is read back because the database assigns it, not the insert.
            using (var db = new MelvinixDataContext()) id = db.InventoryWarehouses.Single(w => w.WareHouse == "JHB").ID;
            DeleteFromInventoryWH(id);
            // An ID that matches no row is expected to leave the CPT row untouched without
            // throwing.
            DeleteFromInventoryWH(-1);
            using (var db = new MelvinixDataContext()) Assert.Equal("CPT", db.InventoryWarehouses.Single().WareHouse);
        }

        [Fact]
        public void GetCanDeleteInventoryListsUnusedItemsOfTheFilter()
        {
            // A1 to A3 share group TOOLS, type SAW and brand ACME; B1 sits in group PARTS so group
            // filters can be told apart.
            Item("A1", "1"); Item("A2", "2"); Item("A3", "3"); Item("B1", "4", "PARTS");
            // The scan code has spaces and lower case, yet the test expects it to count as a use
            // of A2.
            Db.Exec("INSERT INTO StockTakeQ (ScannedItemcode) VALUES (' a2 ')");
            Db.Exec("INSERT INTO SupplierInvoiceLines (PartNumber) VALUES ('A3')");

            // The group filter " tools " still matches TOOLS, and both "*" and "" act as
            // match-anything; A2 and A3 drop out as used, leaving A1 alone.
            var d = GetCanDeleteInventory(" tools ", "*", "").Single();
            Assert.Equal(new object[] { "A1", "A1 desc", "1", 4.0, 1.0, 10.5, 15.0, "TOOLS", "SAW", false },
                new object[] { d.PartNumber, d.Desc, d.Barcode, d.OH, d.ConsOH, d.Cost, d.Selling, d.InvGroup, d.InvType, d.IsAlias });
            // The old check knows no stock-take tables, so A2 still counts as unused there.
            Assert.Equal(new[] { "A1", "A2" }, GetCanDeleteInventoryOLD("tools", "SAW", "acme").Select(x => x.PartNumber).OrderBy(p => p));
            // With every filter open, only the unused items of both groups remain.
            Assert.Equal(new[] { "A1", "B1" }, GetCanDeleteInventory("*", "", "*").Select(x => x.PartNumber).OrderBy(p => p));
            // An unused item with no on-hand, cost, price or lot-size figure lists them as 0 and false.
            Db.Exec("INSERT INTO Inventory (PartNumber, InventoryGroup) VALUES ('N1', 'NONE')");
            // The lower-case "none" matches group NONE, so the group filter ignores case here as
            // well.
            var n = GetCanDeleteInventory("none", "*", "").Single();
            Assert.Equal(new object[] { "N1", 0.0, 0.0, 0.0, false }, new object[] { n.PartNumber, n.OH, n.Cost, n.Selling, n.IsAlias });
            // The old check finds N1 too, since N1 is referenced nowhere.
            Assert.Equal("N1", GetCanDeleteInventoryOLD("none", "*", "").Single().PartNumber);
        }

        [Fact]
        public void GetDivisionsAndCodeListsReadTheirTables()
        {
            // The order of the returned divisions is not relied on, so the test sorts them.
            Db.Exec("INSERT INTO WareHouse (WarehouseShortName) VALUES ('JHB'), ('CPT')");
            // TOOLS appears twice and an 'Other' code is mixed in, to show that duplicates
            // collapse and foreign code types are dropped.
            Db.Exec("INSERT INTO Code (CodeType, Code1) VALUES ('InventoryGroup', 'TOOLS'), ('InventoryGroup', 'ARMS'), ('InventoryGroup', 'TOOLS'), " +
              "('InventoryType', 'SAW'), ('InventoryCategory', 'ACME'), ('Other', 'X')");
            Assert.Equal(new[] { "CPT", "JHB" }, GetDivisions().Select(x => x.Divisions).OrderBy(d => d));
            // No sort in the test, so GetItemGroup is expected to return distinct groups already
            // in ascending order.
            Assert.Equal(new[] { "ARMS", "TOOLS" }, GetItemGroup().Select(x => x.Groups));
            Assert.Equal("SAW", GetItemType().Single().Types);
            Assert.Equal("ACME", GetItemBrand().Single().Brands);
        }

        [Fact]
        public void FirearmListsAreSortedAndCalibresFilteredByType()
        {
            // The ' rifle ' calibre has spaces and lower case but is expected to match the RIFLE
            // type.
            Db.Exec("INSERT INTO FACalibre (Calibre, FirearmType) VALUES ('9mm', 'PISTOL'), ('.308', ' rifle '), ('.223', 'RIFLE')");
            Db.Exec("INSERT INTO FAType (FAType) VALUES ('RIFLE'), ('PISTOL')");
            Db.Exec("INSERT INTO FAModel (Model) VALUES ('M2'), ('M1'), ('M1')");
            Db.Exec("INSERT INTO FAAction (FAAction) VALUES ('Bolt'), ('Auto')");
            // Ordinal-looking order puts the dotted calibres before "9mm".
            Assert.Equal(new[] { ".223", ".308", "9mm" }, GetItemAltCal().Select(x => x.Calibre));
            // The argument "Rifle " is also trimmed and case-folded before matching, so both rifle
            // calibres come back.
            Assert.Equal(new[] { ".223", ".308" }, GetCalByFaType("Rifle ").Select(x => x.Calibre));
            // A null type gives an empty list rather than an exception.
            Assert.Empty(GetCalByFaType(null));
            Assert.Equal(new[] { "PISTOL", "RIFLE" }, GetItemFATypes().Select(x => x.FAType1));
            // Unlike the group list, models keep their duplicates: both M1 rows are returned,
            // sorted.
            Assert.Equal(new[] { "M1", "M1", "M2" }, GetItemAltModels().Select(x => x.Model));
            Assert.Equal(new[] { "Auto", "Bolt" }, GetItemAltActions().Select(x => x.Action));
        }

        [Fact]
        public void ItemListsSkipDeletedAndDiscontinuedItems()
        {
            // P1 is in JHB, P2 in CPT, and P3 and P4 are in JHB but deleted or discontinued, so
            // they must never show up.
            Item("P1", "B1"); Item("P2", "B2", div: "CPT"); Item("P3", "B3", deleted: true); Item("P4", "B4", disc: true);
            Assert.Equal(new[] { "P1" }, GetItemCodes("JHB").Select(x => x.Partnumber));
            // Called without a division, the helper spans every division.
            Assert.Equal(new[] { "P1", "P2" }, GetItemCodes().Select(x => x.Partnumber).OrderBy(p => p));
            Assert.Equal(new[] { "P2 desc" }, GetDescription("CPT").Select(x => x.Description));
            Assert.Equal(new[] { "B1" }, GetItemBarcodes("JHB").Select(x => x.barcode));
            // An unknown division yields an empty list, not an error.
            Assert.Empty(GetItemCodes("NONE"));
        }

        [Fact]
        public void GroupTypeAndBrandLinksBuildTheirLists()
        {
            // The rows mix a literal '*' type, a '*' group and a duplicate G1/T1 pair so each
            // list's handling of them is pinned down.
            Db.Exec("INSERT INTO CodeLinksGT (InventoryGroup, InventoryType) VALUES ('G1', 'T2'), ('G1', 'T1'), ('G1', '*'), ('*', 'T3'), ('G2', 'T1'), ('G1', 'T1')");
            Db.Exec("INSERT INTO CodeLinksTB (InventoryType, InventoryBrand) VALUES ('T1', 'B1'), ('T1', 'B1'), ('T2', 'B2')");
            // CodeText holds the division in lower case, and the 'Other' row carries JHB to check
            // that only InventoryGroup codes count.
            Db.Exec("INSERT INTO CodeLookup (CodeType, CodeText, Code1) VALUES ('InventoryGroup', 'jhb', 'G1'), ('InventoryGroup', 'CPT', 'G2'), ('Other', 'JHB', 'X')");
            // Types for G1 come back distinct and include the literal "*", while the '*' group's
            // T3 is not included.
            Assert.Equal(new[] { "*", "T1", "T2" }, GetTypesByGroup("G1").Select(x => x.Types).OrderBy(t => t));
            var all = GetGroupTypesList().OrderBy(g => g.Group).ToList();
            // The grouped list keeps duplicates (T1 twice), sorts types within a group, and leaves
            // out both the '*' type and the '*' group: G1 gives "T1,T1,T2".
            Assert.Equal(new[] { "G1:T1,T1,T2", "G2:T1" }, all.Select(g => g.Group + ":" + string.Join(",", g.TypeList.Select(t => t.Types))));
            Assert.Equal("T1", GetGroupTypesList("G2").Single().TypeList.Single().Types);
            // Unlike most filters here, the group filter of GetGroupTypesList is case-sensitive,
            // so "g2" finds nothing.
            Assert.Empty(GetGroupTypesList("g2"));
            // The two identical T1/B1 links yield a single B1.
            Assert.Equal(new[] { "B1" }, GetBrandsByType("T1").Select(x => x.Brands));
            // "JHB" matches the stored 'jhb', giving G1 only; the CPT row and the 'Other' row are
            // excluded.
            Assert.Equal(new[] { "G1" }, GetGroupsByDivision("JHB").Select(x => x.Groups));
        }

        [Fact]
        public void FinancialPeriodsComeFromTheParametersRow()
        {
            // Starting the year two months back keeps today inside this financial year whatever
            // the current date.
            DateTime start = GetFirstDayOfMonth(DateTime.Now).AddMonths(-2);
            // The single Parameter row holds last year's first day, this year's first day and this
            // year's last day.
            Db.Exec("INSERT INTO Parameter (PerStartLast01, PerStartThis01, PerEndThis12) VALUES ({0}, {1}, {2})",
                start.AddYears(-1), start, start.AddYears(1).AddDays(-1));
            Assert.Equal(start.AddYears(-1), GetFirstFinancialPeriodLast());
            Assert.Equal(start, GetFirstFinancialPeriodThis());
            Assert.Equal(start.AddYears(-1), GetFirstPeriodLast());
            Assert.Equal(start.AddYears(1).AddDays(-1), GetLastPeriodThis());
            // This year counts from 1; within twelve months before, last year's period goes negative.
            Assert.Equal(1, GetFinancialPeriod(start.AddDays(3)));
            // Two months and twenty days after the start lies in the third month, so the period is
            // 3.
            Assert.Equal(3, GetFinancialPeriod(start.AddMonths(2).AddDays(20)));
            // Eleven months and five days in is the twelfth and last month of this year.
            Assert.Equal(12, GetFinancialPeriod(start.AddMonths(11).AddDays(5)));
            // Three months before the start is the tenth month of last year, returned as -10.
            Assert.Equal(-10, GetFinancialPeriod(start.AddMonths(-3)));
            // Twenty months back lies before last year's start, and the test expects -1 for it.
            Assert.Equal(-1, GetFinancialPeriod(start.AddMonths(-20)));
            // The time of day is dropped, and 2024 is a leap year, so February ends on the 29th.
            Assert.Equal(new DateTime(2024, 2, 1), GetFirstDayOfMonth(new DateTime(2024, 2, 17, 13, 45, 0)));
            Assert.Equal(new DateTime(2024, 2, 29), GetTheLastDayOfMonth(new DateTime(2024, 2, 17, 13, 45, 0)));
        }

        [Fact]
        public void FinancialPeriodsWithoutOneParametersRow()
        {
            // With no Parameter row at all these two getters return DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, GetFirstPeriodLast());
            Assert.Equal(DateTime.MinValue, GetLastPeriodThis());
            // Two Parameter rows mean there is no single row to read.
            Db.Exec("INSERT INTO Parameter (PerStartLast01) VALUES ({0}), ({0})", new DateTime(2020, 3, 1));
            // With two rows, the test expects a value no earlier than a minute ago instead of the
            // stored 2020 date.
            Assert.True(GetFirstFinancialPeriodLast() > DateTime.Now.AddMinutes(-1));
            Assert.True(GetFirstFinancialPeriodThis() > DateTime.Now.AddMinutes(-1));
        }

        [Fact]
        public void CreateItemDataPointsGivesTwentyFourMonths()
        {
            // now is the first of this month; ago2 is the 10th of the month two back.
            DateTime now = GetFirstDayOfMonth(DateTime.Today), ago2 = now.AddMonths(-2).AddDays(9);
            // G3 is thirty months old, outside the twenty-four month window, so its quantity of 8
            // never counts.
            Db.Exec("INSERT INTO GRVHeader (GRVNumber, DeliveryDate) VALUES ('G1', {0}), ('G2', {1}), ('G3', {2})", now.AddDays(1), ago2, now.AddMonths(-30));
            // P1 receives 4 plus 2.6 this month and 3 two months back; the P2 line must not leak
            // into P1's figures.
            Db.Exec("INSERT INTO GRVLine (GRVNumber, PartNumber, Qty) VALUES ('G1', 'P1', 4), ('G1', 'P1', 2.6), ('G2', 'P1', 3), ('G3', 'P1', 8), ('G1', 'P2', 5)");
            // I1 is closed with a NULL Cancelled and counts; I2 is cancelled and I3 not closed, so
            // both are left out; I4 is closed two months back.
            Db.Exec("INSERT INTO InvoiceHeader (InvoiceNumber, TransactionClosed, Cancelled, ClosedDate) VALUES ('I1', 1, NULL, {0}), ('I2', 1, 1, {0}), ('I3', 0, 0, {0}), ('I4', 1, 0, {1})", now, ago2);
            Db.Exec("INSERT INTO InvoiceLine (InvoiceNumber, PartNumber, Quantity) VALUES ('I1', 'P1', 5), ('I2', 'P1', 9), ('I3', 'P1', 9), ('I4', 'P1', 1)");
            Db.Exec("INSERT INTO CreditNoteHeader (CreditNoteNumber, CreditNoteDate) VALUES ('C1', {0})", now);
            Db.Exec("INSERT INTO CreditNoteLine (CreditNoteNumber, PartNumber, Quantity) VALUES ('C1', 'P1', 2), ('C1', 'P1', -4)");

            var bought = CreateItemDataPoints(BoughtSold.Bought, "P1");
            // The series always has twenty-four points, oldest first, with index 23 for the
            // current month.
            Assert.Equal(24, bought.Count);
            // Labels are month and year without zero padding, e.g. "3/2026".
            Assert.Equal(now.Month + "/" + now.Year, bought[23].Arg);
            Assert.Equal(now.AddMonths(-23).Month + "/" + now.AddMonths(-23).Year, bought[0].Arg);
            // This month's 4 + 2.6 = 6.6 shows as 7, so each month is rounded; the sum 3 + 7 = 10
            // confirms G3 is outside.
            Assert.Equal(new[] { 3.0, 0, 7 }, bought.Skip(21).Select(p => p.Value));
            Assert.Equal(10, bought.Sum(p => p.Value));
            var sold = CreateItemDataPoints(BoughtSold.Sold, "P1");
            // The test expects 3 for this month from I1 and the two credit lines, and 1 from I4
            // two months back.
            Assert.Equal(new[] { 1.0, 0, 3 }, sold.Skip(21).Select(p => p.Value));
            Assert.Equal(4, sold.Sum(p => p.Value));
            var m = GetItemMonthlyMovement("P1", now).Single();
            // Bought stays unrounded at 6.6 here; rounding to six places absorbs the floating
            // error of 4 + 2.6.
            Assert.Equal((0, 6.6, 3.0), (m.N, Math.Round(m.Bought, 6), m.Sold));
        }

        [Fact]
        public void AdjustmentHistoryAndAuditTrailOfOneItem()
        {
            // The P1 rows carry one NULL cost and one NULL selling price, and a padded warehouse;
            // the P2 row has a NULL cost too.
            Db.Exec("INSERT INTO InventoryTransaction (PartNumber, DateTime, Quantity, UnitCostPrice, UnitSellingPrice, Reason, [User], Warehouse) " +
              "VALUES ('P1', '2026/01/05', -2, NULL, 12.5, 'Damaged', 'ann', ' JHB '), ('P1', '2026/02/01', 3, 8, NULL, 'Found', 'bob', 'CPT'), ('P2', 'x', 1, NULL, 1, 'x', 'x', 'x')");
            // AdjustDate is a string, so ordering is textual, which matches date order for the
            // yyyy/MM/dd values used.
            var adj = GetItemAdjHistory("P1").OrderBy(a => a.AdjustDate).ToList();
            // Quantities and prices come back as float, the NULL cost reads as 0, and the
            // warehouse is trimmed.
            Assert.Equal(new object[] { "2026/01/05", -2f, 0f, 12.5f, "Damaged", "ann", "JHB" },
                new object[] { adj[0].AdjustDate, adj[0].Qty, adj[0].CostPrice, adj[0].SellingPrice, adj[0].Reason, adj[0].User, adj[0].Warehouse });
            Assert.Equal((3f, 8f, 0f), (adj[1].Qty, adj[1].CostPrice, adj[1].SellingPrice));
            // The null prices are cleared on every row, not only this item's.
            using (var db = new MelvinixDataContext()) Assert.Equal(0.0, db.InventoryTransactions.Single(t => t.PartNumber == "P2").UnitCostPrice);

            Db.Exec("INSERT INTO AuditTrail (ObjectID, ObjectType, ActionType, OldValue, NewValue, DateAndTime, UserName, Reason) " +
              "VALUES ('P1', 'Inventory', 'Edit', '10', '12', {0}, 'ann', 'Price'), ('P2', 'Inventory', 'Edit', '', '', {0}, 'x', '')", new DateTime(2026, 3, 4, 10, 0, 0));
            // Only rows whose ObjectID is P1 are returned, so the P2 entry stays out.
            var a = GetItemAuditTrail("P1").Single();
            Assert.Equal(new object[] { new DateTime(2026, 3, 4, 10, 0, 0), "ann", "Edit", "Inventory", "10", "12", "Price" },
                new object[] { a.TrailDate, a.Username, a.ActionType, a.ObjectType, a.OldValue, a.NewValue, a.Reason });
            Assert.Empty(GetItemAuditTrail("NOPE"));
        }

        [Fact]
        public void GetItemCCVHistoryJoinsLinesToHeaders()
        {
            DateTime d = new DateTime(2026, 1, 5);
            Db.Exec("INSERT INTO CCVHeader (CCVNumber, CCVDate, GRVNumber, SupplierName, TransactionClosed, DISPNotePrinted, Processed) VALUES ('V1', {0}, 'G1', 'Sup', 1, 0, 1)", d);
            // The V9 line has no header and is expected to drop out of the join; the P2 line is
            // filtered by part, and the padded warehouse is trimmed.
            Db.Exec("INSERT INTO CCVLine (CCVNumber, PartNumber, Quantity, Total, WareHouse) VALUES ('V1', 'P1', 2, 30, ' JHB '), ('V1', 'P2', 1, 5, 'JHB'), ('V9', 'P1', 1, 1, 'JHB')");
            var c = GetItemCCVHistory("P1").Single();
            Assert.Equal(new object[] { d, "V1", "G1", "Sup", 2.0, 30.0, "JHB", true, false, true },
                new object[] { c.CCVDate, c.CCVNo, c.GRVNo, c.Supplier, c.Qty, c.Total, c.Warehouse, c.Closed, c.Cancelled, c.Processed });

            Db.Exec("INSERT INTO CreditNoteHeader (CreditNoteNumber, CreditNoteDate, CustomerName, InvoiceNumber, Warehouse) VALUES ('C1', {0}, 'Cust', 'I1', ' CPT ')", d);
            // The line's warehouse 'X' is not used: the credit history takes the trimmed ' CPT '
            // from the header.
            Db.Exec("INSERT INTO CreditNoteLine (CreditNoteNumber, PartNumber, Quantity, Unit_Price, Warehouse) VALUES ('C1', 'P1', 1.5, 20, 'X')");
            var cr = GetItemCreditHistory("P1").Single();
            Assert.Equal(new object[] { d, "C1", "Cust", "I1", 1.5, 20.0, "CPT" },
                new object[] { cr.CreditDate, cr.CreditNoteNo, cr.Customer, cr.InvoiceNo, cr.Qty, cr.UnitPrice, cr.Warehouse });

            // Only I1 is closed and not cancelled; I2 and I3 must not appear.
            Db.Exec("INSERT INTO InvoiceHeader (InvoiceNumber, CustomerName, InvoiceDate, ClosedDate, TransactionClosed, Cancelled) VALUES " +
              "('I1', 'Cust', {0}, {1}, 1, 0), ('I2', 'Cust', {0}, {1}, 1, 1), ('I3', 'Cust', {0}, {1}, 0, 0)", d, d.AddDays(2));
            Db.Exec("INSERT INTO InvoiceLine (InvoiceNumber, PartNumber, Quantity, UnitPrice, Warehouse) VALUES ('I1', 'P1', 3, 25, ' JHB'), ('I2', 'P1', 1, 1, 'J'), ('I3', 'P1', 1, 1, 'J')");
            var i = GetItemInvoiceHistory("P1").Single();
            // PayDate is the header's ClosedDate, and the warehouse comes trimmed from the line.
            Assert.Equal(new object[] { "Cust", d, "I1", d.AddDays(2), 3.0, 25.0, "JHB" },
                new object[] { i.Customer, i.InvoiceDate, i.InvoiceNo, i.PayDate, i.Qty, i.UnitPrice, i.Warehouse });
        }

        [Fact]
        public void GrvPoIbtAndSerialHistoriesOfOneItem()
        {
            DateTime d = new DateTime(2026, 2, 10);
            // The padded header warehouse comes back trimmed and IsConsignment 1 reads as true.
            Db.Exec("INSERT INTO GRVHeader (GRVNumber, DeliveryDate, OrderNumber, SupplierName, WarehouseShortName, IsConsignment) VALUES ('G1', {0}, 'PO1', 'Sup', ' JHB ', 1)", d);
            Db.Exec("INSERT INTO GRVLine (GRVNumber, PartNumber, Qty, Price) VALUES ('G1', 'P1', 4, 12.5), ('G1', 'P2', 1, 1)");
            var g = GetItemGRVHistory("P1").Single();
            Assert.Equal(new object[] { d, "G1", "PO1", 12.5, 4.0, "Sup", "JHB", true },
                new object[] { g.GRVDate, g.GRVNo, g.OrderNo, g.Price, g.Qty, g.Supplier, g.Warehouse, g.Consignment });

            Db.Exec("INSERT INTO OrderHeader (OrderNumber, OrderDate, Inclusive, GRV, Closed, SupplierName, [User]) VALUES ('PO1', {0}, 115, 1, 0, 'Sup', 'ann')", d);
            // PO1 has two P1 lines, each returned as its own entry; the PO9 line has no header and
            // is left out.
            Db.Exec("INSERT INTO OrderLine (OrderNumber, PartNumber, Quantity, Price) VALUES ('PO1', 'P1', 4, 10), ('PO1', 'P1', 1, 10), ('PO9', 'P1', 7, 1)");
            var po = GetItemPOHistory("P1");
            Assert.Equal(new[] { 1, 4 }, po.Select(p => p.Qty).OrderBy(q => q));
            Assert.All(po, p => Assert.Equal(("PO1", d, 115.0, 10.0, true, false, "Sup", "ann"), (p.OrderNumber, p.OrderDate, p.Inclusive, p.Price, p.GRV, p.Closed, p.Supplier, p.User)));

            // T2 is dated a month later and cancelled, yet still listed.
            Db.Exec("INSERT INTO TransfersIBTHeader (IBTNumber, IBTDate, CustomerName, Processed, TransactionCancelled) VALUES ('T1', {0}, 'Branch', 1, 0), ('T2', {1}, 'Branch', 0, 1)", d, d.AddMonths(1));
            Db.Exec("INSERT INTO TransfersIBTLines (IBTNumber, PartNumber, AliasItemcode, OHTransQty, ConsTransQty, Total, Warehouse) VALUES ('T1', 'P1', 'A1', 2, 1, 30, ' JHB '), ('T2', 'P1', '', 1, 0, 10, 'CPT')");
            var ibt = GetItemIBTHistory("P1");
            // The test does not sort, so the helper is expected to return the later T2 first.
            Assert.Equal(new[] { "T2", "T1" }, ibt.Select(x => x.IBTNo));
            Assert.Equal(new object[] { d, "Branch", "A1", 2.0, 1.0, 30.0, "JHB", true, false },
                new object[] { ibt[1].IBTDate, ibt[1].IBTTo, ibt[1].AliasItemCode, ibt[1].OwnQty, ibt[1].ConsQty, ibt[1].Total, ibt[1].Warehouse, ibt[1].Processed, ibt[1].Cancelled });

            // S3 has object type INV and is expected to be left out, while GRV, NONE and ETR rows
            // are kept.
            Db.Exec("INSERT INTO InventorySerialNumber (PartNumber, SerialNumber, AlternateSerialNumber, Objecttype, CostPrice, GRVNumber, Warehouse, FARegID) VALUES " +
              "('P1', 'S1', 'A1', 'GRV', 100, 'G1', ' JHB ', 7), ('P1', 'S2', '', 'NONE', 90, '', 'JHB', 0), ('P1', 'S3', '', 'INV', 1, '', 'JHB', 0), ('P1', 'S4', '', 'ETR', 80, '', 'CPT', 0)");
            var s = GetItemSerialNumbers("P1").OrderBy(x => x.SerialNo).ToList();
            Assert.Equal(new[] { "S1", "S2", "S4" }, s.Select(x => x.SerialNo));
            Assert.Equal(("A1", 100.0, "G1", "JHB", 7), (s[0].AltSerNo, s[0].CostPrice, s[0].GRVNo, s[0].Warehouse, s[0].FARegID));
        }

        [Fact]
        public void GetItemBOrdersListsEachBackOrderLine()
        {
            DateTime d = new DateTime(2026, 3, 1);
            Db.Exec("INSERT INTO InventoryBackOrder (BONumber, BODate, CustomerName, CustomerNumber, OrderNumber) VALUES ('BO1', {0}, 'Cust', 'C1', 'PO1'), ('BO2', {0}, 'X', 'X', 'X')", d);
            // The second P1 line has RequiredQty 2.6 and empty GRV and invoice numbers; the BO2
            // line belongs to P2 and must not show.
            Db.Exec("INSERT INTO InventoryBackOrderLine (BONumber, PartNumber, RequiredQty, ReceivedQty, GRVNumber, InvoiceNumber, OrderPlacedDate, ExpectedDate, GRVDate, DeliverDate) VALUES " +
              "('BO1', 'P1', 3, 1, 'G1', 'I1', {0}, {1}, {2}, {3}), ('BO1', 'P1', 2.6, 0, '', '', {0}, {1}, {2}, {3}), ('BO2', 'P2', 1, 1, '', '', {0}, {1}, {2}, {3})",
              d.AddDays(1), d.AddDays(5), d.AddDays(6), d.AddDays(7));
            // Sorting by GRV number descending puts the G1 line first and the blank one second.
            var bo = GetItemBOrders("P1").OrderByDescending(b => b.GRVNo).ToList();
            Assert.Equal(2, bo.Count);
            // RequiredDate is expected to equal ExpectedDate, and the required and received
            // quantities come back as whole numbers.
            Assert.Equal(new object[] { "BO1", d, "C1", "Cust", "PO1", "G1", "I1", 3, 1, d.AddDays(1), d.AddDays(5), d.AddDays(5), d.AddDays(6), d.AddDays(7) },
                new object[] { bo[0].BOnumber, bo[0].BODate, bo[0].CustNo, bo[0].CustName, bo[0].PONo, bo[0].GRVNo, bo[0].InvoiceNo, bo[0].Required, bo[0].Received,
                    bo[0].OrderDate, bo[0].ExpectedDate, bo[0].RequiredDate, bo[0].GRVDate, bo[0].DeliveredDate });
            // The 2.6 required is expected as 3, so the quantity is rounded, not truncated.
            Assert.Equal(3, bo[1].Required);
            // A line not yet ordered or received has no dates to show.
            Db.Exec("INSERT INTO InventoryBackOrderLine (BONumber, PartNumber, RequiredQty) VALUES ('BO2', 'P3', 1)");
            var open = GetItemBOrders("P3").Single();
            // The four NULL dates on the new line come back as DateTime.MinValue.
            Assert.Equal(new[] { DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue }, new[] { open.OrderDate, open.ExpectedDate, open.GRVDate, open.DeliveredDate });
        }

        [Fact]
        public void SerialNumberLookupsAndCostUpdate()
        {
            Item("P1", "B1");
            // P2 is stored with Serialised 0, while Item always writes 1 for P1.
            Db.Exec("INSERT INTO Inventory (PartNumber, Barcode, Serialised) VALUES ('P2', 'B2', 0)");
            Db.Exec("INSERT INTO InventorySerialNumber (PartNumber, SerialNumber, Objecttype, TransStore, FARegID, OrderNumber, GRVNumber, Warehouse, CostPrice) VALUES " +
              "('P1', 'S1', 'GRV', 1, 7, 'PO1', 'G1', 'JHB', 5), ('P1', 'S2', 'INV', 0, 0, 'PO1', 'G1', 'CPT', 5)");
            Assert.Equal("P1", GetItemPartNumberFromInvSerials("S1"));
            Assert.Null(GetItemPartNumberFromInvSerials("NOPE"));
            var f = IsSerialItemForSale("S1").Single();
            // TransStore 1 reads as true, and the FA register ID comes through unchanged.
            Assert.Equal(("S1", "P1", "GRV", true, 7), (f.SerialNumber, f.Partnumber, f.ObjectType, f.TransStore, f.FARegID));
            Assert.Empty(IsSerialItemForSale("NOPE"));
            Assert.Equal("B1", GetItemBarcodeSerial("P1"));
            Assert.Null(GetItemBarcodeSerial("NOPE"));
            Assert.True(IsSerialInvItem("P1"));
            Assert.False(IsSerialInvItem("P2"));
            Assert.False(IsSerialInvItem("NOPE"));

            // Order, GRV, warehouse and part all have to match, so only S2 in CPT is updated.
            UpdateInvSerialNumCostDate("PO1", "G1", "CPT", "P1", 12.5, new DateTime(2026, 4, 2));
            using (var db = new MelvinixDataContext())
                Assert.Equal(new object[] { 5.0, null, 12.5, new DateTime(2026, 4, 2) }, db.InventorySerialNumbers.OrderBy(s => s.SerialNumber)
                    .AsEnumerable().SelectMany(s => new object[] { s.CostPrice, s.ObjectReceived }));
            // The test expects a NullReferenceException when no serial row has the given
            // warehouse.
            Assert.Throws<NullReferenceException>(() => UpdateInvSerialNumCostDate("PO1", "G1", "DBN", "P1", 1, DateTime.Now));
        }

        [Fact]
        public void UpdateTableWarehousesMovesEveryRowToOneWarehouse()
        {
            Db.Exec("INSERT INTO CCVLine (PartNumber, WareHouse) VALUES ('P1', 'JHB'), ('P2', 'CPT')");
            Db.Exec("INSERT INTO GRVHeader (GRVNumber, WarehouseShortName) VALUES ('G1', 'JHB')");
            Db.Exec("INSERT INTO StockTakeT (WareHouse) VALUES (NULL)");
            Db.Exec("INSERT INTO UsersNew (EMail, DefaultWarehouse) VALUES ('a@b', 'CPT')");
            // Every warehouse column touched here is overwritten with "DBN", regardless of its old
            // value, including NULL.
            UpdateTableWarehouses("DBN");
            using (var db = new MelvinixDataContext())
            {
                Assert.Equal(new[] { "DBN", "DBN" }, db.CCVLines.Select(l => l.WareHouse));
                Assert.Equal("DBN", db.GRVHeaders.Single().WarehouseShortName);
                // The StockTakeT NULL and the user's default warehouse are both expected to become
                // DBN.
                Assert.Equal(new[] { "DBN", "DBN" }, db.ExecuteQuery<string>("SELECT WareHouse FROM StockTakeT UNION ALL SELECT DefaultWarehouse FROM UsersNew"));
            }
        }
    }
}
