/*
 * Exercises the stock and consignment analyses of Inventories against rows written through a
 * MelvinixDataContext and through raw SQL. The helpers queue inventory, warehouse, goods-received,
 * invoice, credit-note and consignment rows with InsertOnSubmit, so each test calls SubmitChanges
 * before analysing; StockTrans instead writes at once. The tests compare the computed quantities,
 * costs and reorder figures, and the CSV files two analyses write, against totals worked out from
 * the seeded movements. All listed tables are emptied before and after each test.
 */
using System;
using System.IO;
using System.Linq;
using MelvinixDataLib;
using Xunit;
using Inv = MiraLin.Inventories;

namespace MiraLin.Tests
{
    public class StockAnalysisTests : IDisposable
    {
        static readonly string[] Tables = { "Inventory", "InventoryWarehouse", "InventoryAlias", "ConsignmentTable", "GRVHeader", "GRVLine",
            "InvoiceHeader", "InvoiceLine", "CreditNoteHeader", "CreditNoteLine", "OrderHeader", "OrderLine", "StockTransaction", "Supplier",
            "PurchaseOrderHead", "FinanceSale", "FinanceCredit" };
        /// <summary>
        /// Base date for the movements, and the start date handed to the analyses.
        /// </summary>
        static readonly DateTime D = new DateTime(2024, 1, 1);
        /// <summary>
        /// One context per test instance, disposed in Dispose before the tables are cleared. Queued
        /// inserts reach the database only when SubmitChanges runs.
        /// </summary>
        readonly MelvinixDataContext db = new MelvinixDataContext();

        public StockAnalysisTests() { Db.Clear(Tables); }
        public void Dispose() { db.Dispose(); Db.Clear(Tables); }

        /// <summary>
        /// Adds an item with cost 2 and price 5, plus a WH1 warehouse row whose on-hand equals the
        /// item's, so warehouse and item totals agree.
        /// </summary>
        void Item(string part, double oh, double cons, string group = "G", bool lot = false)
        {
            db.Inventories.InsertOnSubmit(new Inventory { PartNumber = part, Description = part + " desc", Barcode = "B" + part, OnHandQty = oh,
                ConsOHQty = cons, OnOrderQty = 0, ConsOOQty = 0, LastReceivedCost = 2, UnitPrice = 5, Units = 1, InventoryGroup = group,
                WebActive = false, LotSize = lot, DateFromWeb = D, LastActionDate = D });
            db.InventoryWarehouses.InsertOnSubmit(new InventoryWarehouse { PartNumber = part, WareHouse = "WH1", OnHandQty = oh });
        }

        /// <summary>
        /// The consignment flag sits on the GRV header. Alias 'NA' marks a line that belongs to the
        /// item itself rather than to an alias.
        /// </summary>
        void Grv(string no, string part, double qty, bool cons, DateTime date, double price = 2, string alias = "NA")
        {
            db.GRVHeaders.InsertOnSubmit(new GRVHeader { GRVNumber = no, DeliveryDate = date, IsConsignment = cons, SupplierNumber = "S1" });
            db.GRVLines.InsertOnSubmit(new GRVLine { GRVNumber = no, PartNumber = part, Qty = qty, Price = price, Warehouse = "WH1", AliasItemcode = alias });
        }

        /// <summary>
        /// Quantity holds own plus consignment, with InvQty and ConsQty splitting it. The invoice
        /// is closed, not cancelled, and carries the date as both ClosedDate and InvoiceDate.
        /// </summary>
        void Invoice(string no, string part, double own, double cons, DateTime date, string alias = "NA")
        {
            db.InvoiceHeaders.InsertOnSubmit(new InvoiceHeader { InvoiceNumber = no, ClosedDate = date, InvoiceDate = date, TransactionClosed = true, Cancelled = false });
            db.InvoiceLines.InsertOnSubmit(new InvoiceLine { InvoiceNumber = no, PartNumber = part, Quantity = own + cons, InvQty = own, ConsQty = cons,
                Warehouse = "WH1", AliasItemcode = alias });
        }

        void Credit(string no, string part, double qty, DateTime date, string alias = "NA")
        {
            db.CreditNoteHeaders.InsertOnSubmit(new CreditNoteHeader { CreditNoteNumber = no, CreditNoteDate = date });
            db.CreditNoteLines.InsertOnSubmit(new CreditNoteLine { CreditNoteNumber = no, PartNumber = part, Quantity = qty, Warehouse = "WH1", AliasItemcode = alias });
        }

        /// <summary>
        /// Every consignment movement is costed at 2.5, which is the Cost the consignment analysis
        /// reports.
        /// </summary>
        void Cons(string supplier, string doc, string part, double qty, DateTime date) =>
            db.ConsignmentTables.InsertOnSubmit(new ConsignmentTable { SupplierNumber = supplier, DocType = doc, PartNumber = part, TransQty = qty, TransDate = date, UnitCostPrice = 2.5 });

        /// <summary>
        /// Inserts and commits immediately. The date fills both DatePosted and ImportStampDateTime,
        /// and TotalCost is qty at unit cost 2. The row is marked consignment unless cons is false.
        /// </summary>
        void StockTrans(string part, string type, string sub, double qty, DateTime date, string reference = "", bool cons = true) =>
            db.ExecuteCommand("INSERT INTO StockTransaction (PartNumber, DatePosted, ImportStampDateTime, Qty1, UnitCost, TotalCost, TaxInvoiceNumber, YourOrderNumber, " +
                "ReferenceNumber, TransactionDocumentType, TransactionDocumentSubType, IsActive, Consignment) VALUES ({0}, {1}, {1}, {2}, 2, {3}, 'S1', 'PO1', {4}, {5}, {6}, 1, {7})",
                part, date, qty, qty * 2, reference, type, sub, cons);

        // Eight lot-size items of group LOT, each with two aliases holding 3 own and 1 consignment and no movements.
        void LotItems()
        {
            // The items themselves hold no stock; all of it sits on the 16 aliases. The
            // SubmitChanges below also flushes anything else already queued on db.
            for (int i = 1; i <= 8; i++)
            {
                Item("LOT" + i, 0, 0, "LOT", true);
                foreach (var s in new[] { "-A", "-B" })
                    db.InventoryAlias.InsertOnSubmit(new InventoryAlia { Itemcode = "LOT" + i, Alias = "LOT" + i + s, OnHandQty = 3, ConsOnHandQty = 1, AltCost = 4,
                        LastReceivedDate = D, LastSellingDate = D });
            }
            db.SubmitChanges();
        }

        // With MONO_IOMAP=all Mono opens C:\temp\x as C:/temp/x below the working folder (File.Delete does not map), without it
        // as a file named C:\temp\x there; the tests make that folder as a Windows caller has C:\temp.
        static string[] ReadAndDelete(string path)
        {
            var lines = File.ReadAllLines(path);
            File.Delete(path);
            // The second delete covers a file created under the path with its separators
            // converted.
            File.Delete(path.Replace('\\', Path.DirectorySeparatorChar));
            return lines;
        }

        [Fact]
        public void SupplierConsignmentAdjustmentSumsMovementsSinceTheStartDate()
        {
            // P1 holds 4 own and 6 consignment. Only S1 movements dated between the start and end
            // dates should count in the range analysis.
            Item("P1", 4, 6);
            Cons("S1", "GRV", "P1", 3, D.AddDays(5));
            Cons("S1", "GRV", "P1", 7, D.AddDays(6));
            Cons("S1", "INVOICE", "P1", 2, D.AddDays(7));
            Cons("S1", "CREDIT", "P1", 1, D.AddDays(8));
            // These movements must stay out of the range totals: S1's receipt before the start
            // date, S2's receipt, and the receipt for NOINV, which has no Inventory row and so
            // yields no result row.
            Cons("S1", "GRV", "P1", 5, D.AddDays(-10));
            Cons("S2", "GRV", "P1", 9, D.AddDays(5));
            Cons("S1", "GRV", "NOINV", 4, D.AddDays(5));
            Invoice("I1", "P1", 3, 2, D.AddDays(40));
            // G1 and G2 fall after the end date and show up only as AfterOwn 2 and AfterCons 4.
            Grv("G1", "P1", 2, false, D.AddDays(65));
            Grv("G2", "P1", 4, true, D.AddDays(66));
            db.SubmitChanges();

            var row = Inv.GetSupplierConsAdj("S1", D, D.AddDays(60)).Single();
            // ConsGRVQty 10 is 3 + 7, and InvoiceQty 5 splits into OwnQty 3 and ConsQty 2 from
            // invoice I1.
            Assert.Equal(new object[] { "P1", "P1 desc", 10d, 2d, 1d, 4d, 6d, 5d, 3d, 2d, "WH1", 2d, 4d, 0d, 0d },
                new object[] { row.ItemCode, row.Description, row.ConsGRVQty, row.ConsInvQty, row.ConsCreditQty, row.OwnOHQty, row.ConsOHQty,
                    row.InvoiceQty, row.OwnQty, row.ConsQty, row.Warehouse, row.AfterOwn, row.AfterCons, row.OwnVarQty, row.ConsVarQty });

            var one = Inv.GetSupplierConsAdjItem("S1", D, D.AddDays(60), "P1");
            Assert.Equal(new object[] { 10d, 2d, 1d, 5d, 2d, 4d }, new object[] { one.ConsGRVQty, one.ConsInvQty, one.ConsCreditQty, one.InvoiceQty, one.AfterOwn, one.AfterCons });
            // An unknown supplier gives null for a single item, and empty lists for the range and
            // full analyses below.
            Assert.Null(Inv.GetSupplierConsAdjItem("NOBODY", D, D, "P1"));

            // No date limit: GRV 3 + 7 + 5 = 15, less 2 invoiced and 1 credited, expects 12 against 6 on hand: 6 short at 2.5.
            var ana = Inv.AnalizeConsigment("S1").Single();
            Assert.Equal(new[] { 15d, 2d, 1d, 12d, 2.5, 15d }, new[] { ana.ConsGRVQty, ana.ConsInvQty, ana.ConsCreditQty, ana.ExpectedConsOHQty, ana.Cost, ana.VarCost });

            Assert.Empty(Inv.GetSupplierConsAdj("NOBODY", D, D));
            Assert.Empty(Inv.AnalizeConsigment("NOBODY"));
            // A second row for P1 makes its lookup fail, and the failure reaches the caller.
            Item("P1", 4, 6);
            db.SubmitChanges();
            Assert.Throws<ArgumentException>(() => Inv.AnalizeConsigment("S1"));
        }

        [Fact]
        public void QuantityAndCostAnalysisRebuildOnHandFromMovements()
        {
            Item("Q1", 5, 1);
            Item("Q2", 0, 0, "OTHER");
            Grv("G1", "Q1", 10, false, D.AddDays(1), 2);
            Grv("G2", "Q1", 30, false, D.AddDays(2), 4);
            Grv("G3", "Q1", 4, true, D.AddDays(3));
            Invoice("I1", "Q1", 3, 0, D.AddDays(4));
            Invoice("I2", "Q1", 1, 2, D.AddDays(5));
            Credit("C1", "Q1", 2, D.AddDays(6));
            // G0 is dated before the start date, so its 50 counts toward the average cost below
            // but not toward the quantities.
            Grv("G0", "Q1", 50, false, D.AddDays(-1));
            Item("L1", 0, 0, "G", true);
            // L1 is a lot-size item whose stock is held on alias L1-R. G4 is received against that
            // alias and G5 against L1 itself.
            db.InventoryAlias.InsertOnSubmit(new InventoryAlia { Itemcode = "L1", Alias = "L1-R", OnHandQty = 3, AltCost = 4, LastReceivedDate = D, LastSellingDate = D });
            Grv("G4", "L1", 5, false, D.AddDays(1), 4, "L1-R");
            Grv("G5", "L1", 2, false, D.AddDays(1), 4);
            db.SubmitChanges();

            // Own: 10 + 30 - 3 - 1 + 2 = 38; consignment: 4 - 2 = 2. The lot-size item is listed by its alias.
            var rows = Inv.AnalizeInventoryQty(D, "wh1 ", "g", "*", "", true).ToDictionary(x => x.PartNumber);
            // The warehouse and group filters ignore case and surrounding spaces ('wh1 ', 'g'). Q2
            // of group OTHER is left out, and with aliases on, L1 appears only as L1-R.
            Assert.Equal(new[] { "L1-R", "Q1" }, rows.Keys.OrderBy(x => x));
            var q = rows["Q1"];
            // TotalGVRQty 40 leaves out G0. TotalCost 76 is the expected 38 at cost 2.
            Assert.Equal(new object[] { 5d, 1d, 40d, 4d, 3d, 3d, 2d, 38d, 2d, 76d, false },
                new object[] { q.CurrentOHQty, q.CurrentConsOHQty, q.TotalGVRQty, q.TotalGVRConsQty, q.TotalInvoiceQty,
                    q.TotalInvoiceConsQty, q.TotalCreditQty, q.ExpectedOHQty, q.ExpectedConsOHQty, q.TotalCost, q.IsAlias });
            var a = rows["L1-R"];
            // The alias counts only G4's 5 received, costed at its AltCost: 5 * 4 = 20.
            Assert.Equal(new object[] { 3d, 5d, 5d, 20d, true }, new object[] { a.CurrentOHQty, a.TotalGVRQty, a.ExpectedOHQty, a.TotalCost, a.IsAlias });
            // Without aliases, L1 is listed itself with both receipts: 5 + 2 = 7.
            Assert.Equal(7, Inv.AnalizeInventoryQty(D, "*", "G", "*", "*", false).Single(x => x.PartNumber == "L1").ExpectedOHQty);
            // No item has stock in WH2, so filtering on it gives nothing.
            Assert.Empty(Inv.AnalizeInventoryQty(D, "WH2", "*", "*", "*", false));
            // Analysed in parallel, every alias of every lot-size item is still listed.
            LotItems();
            Assert.Equal(16, Inv.AnalizeInventoryQty(D, "*", "LOT", "*", "*", true).Count(x => x.IsAlias));

            var c = Inv.AnalizeInventoryCost(D, "*", "G", "", "*").Single(x => x.PartNumber == "Q1");
            // Weighted cost counts every receipt: (10*2 + 30*4 + 4*2 + 50*2) / 94.
            Assert.Equal(new[] { 40d, 4d, 4d, 2d, 2d, 38d, 2d, 248d / 94 },
                new[] { c.TotalGVRQty, c.TotalGVRConsQty, c.TotalInvoiceQty, c.TotalInvoiceConsQty, c.TotalCreditQty, c.ExpectedOHQty, c.ExpectedConsOHQty, c.AvgCost });

            // Q1 and LOT1 are stocked in a second warehouse, and L1 has no on-hand, cost or price: each is still listed once.
            db.InventoryWarehouses.InsertOnSubmit(new InventoryWarehouse { PartNumber = "Q1", WareHouse = "WH2", OnHandQty = 0 });
            db.InventoryWarehouses.InsertOnSubmit(new InventoryWarehouse { PartNumber = "LOT1", WareHouse = "WH2", OnHandQty = 0 });
            db.SubmitChanges();
            // The nulled on-hand, cost and price must read as 0, not drop L1 from the list.
            db.ExecuteCommand("UPDATE Inventory SET OnHandQty = NULL, LastReceivedCost = NULL, UnitPrice = NULL WHERE PartNumber = 'L1'");
            Assert.Equal(new[] { "L1:0:0", "Q1:5:76" }, Inv.AnalizeInventoryQty(D, "*", "G", "*", "*", false).OrderBy(x => x.PartNumber)
                .Select(x => x.PartNumber + ":" + x.CurrentOHQty + ":" + x.TotalCost));
            Assert.Equal(16, Inv.AnalizeInventoryQty(D, "*", "LOT", "*", "*", true).Count(x => x.IsAlias));
            Assert.Equal(new[] { "L1:0", "Q1:5" }, Inv.AnalizeInventoryCost(D, "*", "G", "*", "*").OrderBy(x => x.PartNumber).Select(x => x.PartNumber + ":" + x.CurrentOHQty));
        }

        [Fact]
        public void ReorderStatisticsFromTheLastTwelveMonths()
        {
            // The 15th of the month after the current one, a year back. This falls in the first of
            // the twelve months analysed, which end with the current month.
            var first = clsGeneral.GetFirstDayOfMonth(DateTime.Now.AddMonths(1).AddYears(-1)).AddDays(14);
            Item("R1", 9, 3, "G", true);
            db.InventoryAlias.InsertOnSubmit(new InventoryAlia { Itemcode = "R1", Alias = "ALIAS", OnHandQty = 4, LastReceivedDate = D, LastSellingDate = D });
            // R1 holds 9 own plus 3 consignment, the 12 on hand in the expected result. I3 is sold
            // under ALIAS, and the NA analysis leaves it out of its monthly totals.
            Invoice("I1", "R1", 10, 0, first);
            Invoice("I2", "R1", 15, 0, first.AddMonths(1));
            Credit("C1", "R1", 5, first.AddMonths(1));
            Invoice("I3", "R1", 7, 0, first.AddMonths(1), "ALIAS");
            // I0 falls a month before the window, so its 99 never counts.
            Invoice("I0", "R1", 99, 0, first.AddMonths(-1));
            db.SubmitChanges();

            // Months 10, 10 and ten zeros: sample deviation 3.89, safety 3.89 * 0.816 (the library's 90% figure) * sqrt(1/30)
            // = 0.58, reorder level 20.58 -> 21, order 20.58 - 12 on hand -> 9, average month 20 / 12 -> 2, spare (12 - 2) * 0.7,
            // ratio (3.89 + 3.89 + 3 * sqrt(20)) / 3 = 7.1.
            var r = Inv.ProcessInventoryStats("R1", "NA", false);
            Assert.Equal(new[] { 7.1, 2, 7, 21, 9, 12 }, r);
            // The alias sold 7 in the second month; the empty first month becomes 0.7 * 1.01 -> 1, lead demand 8.
            Assert.Equal(new[] { 4.2, 1, 2, 8, 4, 4 }, Inv.ProcessInventoryStats("R1", "ALIAS", true));
            // This month counts too: 96 sold today make the average month (20 + 96) / 12 -> 10.
            Invoice("I4", "R1", 96, 0, DateTime.Now);
            db.SubmitChanges();
            Assert.Equal(10, Inv.ProcessInventoryStats("R1", "NA", false)[1]);
        }

        [Fact]
        public void ReorderRulesClampStockAndFillEmptyMonths()
        {
            var stats = new double[12];
            // With all monthly figures zero, only the stock fields and the total of 24 drive the
            // result; the average month is 24 / 12 = 2.
            var stock = new Inv.Stock { StockOnHand = -4, StockOnOrder = 10, SellingQtyTotal = 24 };
            // Stock on order cancels the order; negative stock counts as 0.
            var r = Inv.GetStats(D, D.AddMonths(6), 1, 24, stats, stats, stock);
            Assert.Equal(new[] { 4.9, 2, 0, 24, 0, 0 }, r);
            stock.StockOnHand = 30;
            stock.StockOnOrder = 0;
            // With 30 on hand and nothing on order, stock is above the reorder level of 24, so the
            // order quantity stays 0.
            Assert.Equal(0, Inv.GetStats(D, D.AddMonths(6), 1, 24, stats, stats, stock)[4]);

            // Zero months take a tenth of the next month (the last month of the one before), grown by 1%.
            var lead = Inv.CalcLeadTimeDemand(new double[] { 0, 50, 0, 100, 0, 0, 0, 0, 0, 0, 200, 0 }, 1);
            // Index 0 takes 50 / 10 = 5, and index 11 takes 200 / 10 = 20 from the month before
            // it. Indexes 4 to 8 stay 0 because the month after each is also 0.
            Assert.Equal(new double[] { 5, 50, 10, 101, 0, 0, 0, 0, 0, 20, 202, 20 }, lead);

            var span = Inv.DateTimeSpan.CompareDates(new DateTime(2025, 3, 4, 10, 30, 0), new DateTime(2024, 1, 31, 8, 0, 0));
            Assert.Equal(new[] { 1, 1, 4, 2, 30 }, new[] { span.Years, span.Months, span.Days, span.Hours, span.Minutes });
        }

        [Fact]
        public void ReconciliationFilesListMismatchedItems()
        {
            // The analyses below write their CSV files into this folder, so it must exist before
            // they run.
            Directory.CreateDirectory(@"C:\temp".Replace('\\', Path.DirectorySeparatorChar));
            Item("W1", 4, 2);
            Item("W2", 7, 5);
            Item("W3", 5, 1);
            Item("W4", 5, 1);
            Item("W5", 2, 0);
            foreach (var p in new[] { "W1", "W2" })
            {
                Grv(p + "a", p, 10, false, D);
                Grv(p + "b", p, 5, true, D);
                Invoice(p + "i", p, 3, 0, D.AddDays(1));
            }
            db.SubmitChanges();
            db.ExecuteCommand("UPDATE Inventory SET LastReceivedCost = NULL WHERE PartNumber = 'W4'");

            // W1 expects 7 own and 5 consignment against 4 and 2; W2 matches; W3 expects nothing against 5 and 1;
            // W4 has no cost and is left out; W5 expects nothing against 2 own and no consignment.
            var lines = ReadAndDelete(Inv.WholeSystemAnalyze(false));
            // A header line plus one row per mismatched item. W2 matches and W4 has no cost, which
            // leaves W3, W1 and W5, in that order.
            Assert.Equal(4, lines.Length);
            Assert.Equal("W3,W3 desc,BW3,5,0,0,0,0,0,0,-5,2,0,1,0,0,0,0,0,0,-1", lines[1]);
            // Own side of W1: 4 on hand, 10 received, 3 invoiced, 7 expected, variance 7 - 4 = 3,
            // cost 2, and 7 * 2 = 14. Consignment side: 2 on hand, 5 received, 5 expected,
            // variance 3.
            Assert.Equal("W1,W1 desc,BW1,4,10,0,3,0,0,7,3,2,14,2,5,0,0,0,0,5,3", lines[2]);
            // W5's consignment side matches, yet the row is written because its own stock differs
            // by 2.
            Assert.Equal("W5,W5 desc,BW5,2,0,0,0,0,0,0,-2,2,0,0,0,0,0,0,0,0,0", lines[3]);
            // With aliases, each alias of the lot-size items is a row of its own (3 and 1 held, none expected).
            LotItems();
            // Each alias holds 1 consignment with none expected, so its row ends in -1. Eight
            // items with two aliases each give 16.
            Assert.Equal(16, ReadAndDelete(Inv.WholeSystemAnalyze(true)).Count(x => x.StartsWith("LOT") && x.EndsWith(",-1")));
        }

        [Fact]
        public void ConsignmentFileTotalsKeypadTransactions()
        {
            Directory.CreateDirectory(@"C:\temp".Replace('\\', Path.DirectorySeparatorChar));
            Item("C1", 2, 4);
            db.SubmitChanges();
            var d = new DateTime(2024, 1, 10);
            db.ExecuteCommand("INSERT INTO Supplier (AccountCode, IsActive) VALUES ('S1', 1)");
            db.ExecuteCommand("INSERT INTO PurchaseOrderHead (OrderNumber, AccountCode, IsCanceled, IsActive, IsCompleted) VALUES ('PO1', 'S1', 0, 1, 1)");
            db.ExecuteCommand("INSERT INTO FinanceSale (DocNumber, MarkedAsDeleted) VALUES ('INV1', 0)");
            db.ExecuteCommand("INSERT INTO FinanceCredit (DocNumber, MarkedAsDeleted) VALUES ('7', 0)");
            // The two consignment receipts of 6 and 4 should come back summed as one GRV row of
            // 10.
            StockTrans("C1", "PO", "GRV", 6, d);
            StockTrans("C1", "PO", "GRV", 4, d);
            StockTrans("C1", "POS", "INV", 3, d, "INV1");
            // The KCN line, referenced KCN7 with finance credit 7 on file, is reported as a CREDIT
            // of 1.
            StockTrans("C1", "POS", "KCN", 1, d, "KCN7");
            // None of the three 8-unit sales counts. One names a sale with no FinanceSale row, one
            // is dated months earlier, and one is not marked consignment.
            StockTrans("C1", "POS", "INV", 8, d, "NOSALE");
            StockTrans("C1", "POS", "INV", 8, new DateTime(2023, 10, 1), "INV1");
            StockTrans("C1", "POS", "INV", 8, d, "INV1", false);
            // A CCV movement needs no reference. It is kept under DocType CCV even though ZZ has
            // no Inventory row.
            StockTrans("ZZ", "POS", "CCV", 2, d);

            var rows = Inv.WholeSystemConsignmentAnalize(Cloud.KeypadConnection());
            Assert.Equal(new[] { "C1 CREDIT 1", "C1 GRV 10", "C1 INVOICE 3", "ZZ CCV 2" },
                rows.Select(x => x["PartNumber"] + " " + x["DocType"] + " " + x["TransQty"]).OrderBy(x => x));

            // Expected 10 - 3 - 1 = 6 against 4 on hand: 2 short at the average GRV cost of 2.
            var lines = ReadAndDelete(Inv.ConsignmentStockAnalyze());
            Assert.Equal(new[] { "ItemCode,OwnOHQty,ConsGRVQty,ConsInvQty,ConsCreditQty,ConsOHQty,ExpectedConsOHQty,CostPrice,VarianceCost", "C1,2,10,3,1,4,6,2,4" }, lines);
        }

        [Fact]
        public void MinimumQuantityIsTheLargestMovementInThePeriod()
        {
            var now = DateTime.Now;
            db.ExecuteCommand("INSERT INTO FinanceSale (DocNumber, MarkedAsDeleted) VALUES ('INV1', 0)");
            // Within the 90-day period the sale of 12 is the largest movement. The -20 adjustment
            // does not count as larger, and the 50 from 200 days ago is outside the period.
            StockTrans("M1", "POS", "INV", 12, now, "INV1", false);
            StockTrans("M1", "POS", "ADJ", -20, now, "A1", false);
            StockTrans("M1", "POS", "CCV", 9, now, "V1", false);
            StockTrans("M1", "POS", "CCV", 50, now.AddDays(-200), "V2", false);
            Assert.Equal(12, Inv.GetMinQuantity("M1", "90"));
            Assert.Equal(0, Inv.GetMinQuantity("NONE", "90"));
            // ToIList returns null for null, and otherwise a list of the same values.
            Assert.Null(Inv.ToIList<int>(null));
            Assert.Equal(new[] { 1, 2 }, Inv.ToIList(new[] { 1, 2 }));
        }
    }
}
