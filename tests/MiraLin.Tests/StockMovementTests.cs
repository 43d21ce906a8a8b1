/*
 * Tests for the Inventories stock movement queries and maintenance routines, run against a shared
 * database. The helpers seed document header and line pairs with Db.Exec, and inventory
 * transaction rows through MelvinixDataContext. Each test then calls Inventories and compares
 * flattened strings. Rows keeps result order, so it checks chronology and running own and
 * consignment balances, while Nos sorts transaction numbers and checks only which documents were
 * selected.
 */
using System;
using System.Linq;
using MelvinixDataLib;
using Xunit;
using IA = MiraLin.Inventories.ItemAnalysis;

namespace MiraLin.Tests
{
    public class StockMovementTests : IDisposable
    {
        /// <summary>
        /// Every table a helper writes to must be listed here, or its rows survive into the next
        /// test and change its balances.
        /// </summary>
        static readonly string[] Tables = { "GRVHeader", "GRVLine", "CCVHeader", "CCVLine", "InvoiceHeader", "InvoiceLine",
            "CreditNoteHeader", "CreditNoteLine", "InventoryTransaction", "TransfersIBTHeader", "TransfersIBTLines" };
        /// <summary>
        /// xUnit builds a new instance for each test, so clearing here and in Dispose gives every
        /// test empty tables at both ends.
        /// </summary>
        public StockMovementTests() => Db.Clear(Tables);
        public void Dispose() => Db.Clear(Tables);

        /// <summary>
        /// Fractional days add hours: D(5.5) is 5 Jan 2024 at 12:00, and D(5.4) is 5 Jan at 09:36.
        /// </summary>
        static DateTime D(double day) => new DateTime(2024, 1, 1).AddDays(day - 1);

        /// <summary>
        /// The default warehouse "W1 " carries a trailing space. The G2 check expects Division
        /// "W1", so the analysis reads it trimmed.
        /// </summary>
        static void Grv(string no, double day, bool cons, string part, double qty, string alias = "NA", string wh = "W1 ")
        {
            Db.Exec("INSERT INTO GRVHeader (GRVNumber, DeliveryDate, SupplierNumber, IsConsignment) VALUES ({0}, {1}, 'S1', {2})", no, D(day), cons);
            Db.Exec("INSERT INTO GRVLine (GRVNumber, PartNumber, AliasItemcode, Description, Qty, Warehouse) VALUES ({0}, {1}, {2}, 'd', {3}, {4})", no, part, alias, qty, wh);
        }
        /// <summary>
        /// The closed and printed defaults give a selectable record. C3, which is not closed, and
        /// C4, which is printed, are both left out of the CCV analysis.
        /// </summary>
        static void Ccv(string no, double day, bool cons, string part, double qty, bool closed = true, bool printed = false, string alias = "NA", string wh = "W1 ")
        {
            Db.Exec("INSERT INTO CCVHeader (CCVNumber, CCVDate, SupplierNumber, IsConsignment, TransactionClosed, DISPNotePrinted) VALUES ({0}, {1}, 'S1', {2}, {3}, {4})", no, D(day), cons, closed, printed);
            Db.Exec("INSERT INTO CCVLine (CCVNumber, PartNumber, AliasItemcode, Description, Quantity, WareHouse) VALUES ({0}, {1}, {2}, 'd', {3}, {4})", no, part, alias, qty, wh);
        }
        /// <summary>
        /// Quantity is the line total, split into invQty and consQty. An invoice with cancelled
        /// set, like I3, never appears in results.
        /// </summary>
        static void Inv(string no, double day, string part, double qty, double invQty, double consQty, bool cancelled = false, string alias = "NA", string wh = "W1 ")
        {
            Db.Exec("INSERT INTO InvoiceHeader (InvoiceNumber, ClosedDate, CustomerNumber, TransactionClosed, Cancelled) VALUES ({0}, {1}, 'C1', 1, {2})", no, D(day), cancelled);
            Db.Exec("INSERT INTO InvoiceLine (InvoiceNumber, PartNumber, AliasItemcode, Description, Quantity, InvQty, ConsQty, Warehouse) VALUES ({0}, {1}, {2}, 'd', {3}, {4}, {5}, {6})", no, part, alias, qty, invQty, consQty, wh);
        }
        static void Cred(string no, double day, string part, double qty, string alias = "NA", string wh = "W1 ")
        {
            Db.Exec("INSERT INTO CreditNoteHeader (CreditNoteNumber, CreditNoteDate, CustomerNumber) VALUES ({0}, {1}, 'C1')", no, D(day));
            Db.Exec("INSERT INTO CreditNoteLine (CreditNoteNumber, PartNumber, AliasItemcode, Description, Quantity, Warehouse) VALUES ({0}, {1}, {2}, 'd', {3}, {4})", no, part, alias, qty, wh);
        }
        /// <summary>
        /// The oh and cons quantities are the own-stock and consignment shares. A transfer with
        /// processed false, like B3, is not selected.
        /// </summary>
        static void Ibt(string no, double day, string part, double oh, double cons, bool processed = true, string alias = "NA", string wh = "W1 ")
        {
            Db.Exec("INSERT INTO TransfersIBTHeader (IBTNumber, IBTDate, CustomerNumber, Processed, TransactionCancelled, TransactionClosed) VALUES ({0}, {1}, 'C1', {2}, 0, 1)", no, D(day), processed);
            Db.Exec("INSERT INTO TransfersIBTLines (IBTNumber, PartNumber, AliasItemcode, Description, OHTransQty, ConsTransQty, Warehouse) VALUES ({0}, {1}, {2}, 'd', {3}, {4}, {5})", no, part, alias, oh, cons, wh);
        }
        /// <summary>
        /// DateTime is stored as text, which lets tests write empty or unparseable dates.
        /// UnitCostPrice 2.5 and User "U1" reappear in the roll-up expectations.
        /// </summary>
        static void Adj(string part, string date, string type, string reason, double qty, double? after = null, string tx = "T1", string wh = "W1 ")
        {
            using (var db = new MelvinixDataContext())
            {
                db.InventoryTransactions.InsertOnSubmit(new InventoryTransaction { DateTime = date, PartNumber = part, TransactionType = type, Reason = reason,
                    Quantity = qty, QtyAfter = after, TransactionNumber = tx, Warehouse = wh, User = "U1", UnitCostPrice = 2.5 });
                db.SubmitChanges();
            }
        }

        static string Rows(System.Collections.Generic.List<IA> l) => string.Join(",", l.Select(x => $"{x.TransType} {x.OHQty} {x.ConsOHQty}"));
        /// <summary>
        /// Sorting makes the result independent of query order.
        /// </summary>
        static string Nos(System.Collections.Generic.List<IA> l) => string.Join(",", l.Select(x => x.TransNo).OrderBy(x => x));

        [Fact]
        public void MovementHistoryCarriesOwnAndConsignmentBalances()
        {
            Grv("G0", 1, false, "P1", 50);
            Grv("G1", 2, false, "P1", 10);
            Grv("G2", 3, true, "P1", 6);
            Grv("GX", 3, false, "P2", 7);
            Ccv("C1", 4, false, "P1", 2);
            Ccv("C2", 4, true, "P1", 1);
            Inv("I1", 5, "P1", 5, 1, 4);
            Cred("R1", 6, "P1", 3);
            Adj("P1", "2024-01-07 00:00", "STOCK ADJUSTMENT", "Cons Adjustment", 1, 5);
            Adj("P1", "2024-01-07 10:00", "STOCK ADJUSTMENT", "adjust", -1);
            Ibt("B1", 8, "P1", 2, 1);
            Inv("I2", 9, "P1", 2, 2, 0);

            // G0 falls before D(2) and is not counted, so balances start at zero. The trace runs:
            // G1 own 10; G2 consignment 6; C1 own 8; C2 consignment 5; I1 takes 1 own and 4
            // consignment, giving 7 1; R1 own 10. "Cons Adjustment" adds 1 to consignment, giving
            // 2, and "adjust" -1 leaves own 9. B1 gives 7 1, and I2 gives 5 1. P2's GX never
            // appears.
            var expected = "GRV 10 0,GRV 10 6,CCV 8 6,CCV 8 5,INV 7 1,CRED 10 1,ADJ 10 2,ADJ 9 2,IBT 7 1,INV 5 1";
            Assert.Equal(expected, Rows(Inventories.GetItemAnalysis("P1", D(2))));
            Assert.Equal(expected, Rows(Inventories.GetItemAnalysis("P1", "NA", D(2))));
            Assert.Equal(expected, Rows(Inventories.GetItemAnalysisNonAlias("P1", D(2))));
            Assert.Empty(Inventories.GetItemAnalysis("NOPE", D(2)));
        }

        [Fact]
        public void SourcesKeepTheirOwnLinesFromTheDate()
        {
            Grv("G0", 5, false, "P1", 9, "A");
            Grv("G1", 5.5, false, "P1", 4, "A");
            Grv("G2", 6, true, "P1", 2, "B");
            Grv("GX", 6, false, "P2", 1, "A");
            Ccv("C1", 6, true, "P1", 1, alias: "A");
            Ccv("C2", 6, false, "P1", 1, alias: "B");
            Ccv("C3", 6, false, "P1", 1, closed: false);
            Ccv("C4", 6, false, "P1", 1, printed: true);
            Inv("I1", 6, "P1", 3, 1, 2, alias: "A");
            Inv("I2", 6, "P1", 1, 1, 0, alias: "B");
            Inv("I3", 6, "P1", 1, 1, 0, cancelled: true);
            Cred("R0", 5, "P1", 1, "A");
            Cred("R1", 6, "P1", 2, "A");
            Cred("R2", 6, "P1", 1, "B");
            Ibt("B1", 6, "P1", 2, 1, alias: "A");
            Ibt("B2", 6, "P1", 1, 0, alias: "B");
            Ibt("B3", 6, "P1", 1, 0, processed: false);
            Adj("P1", "2024-01-04 23:00", "STOCK ADJUSTMENT", "adjust", 5);
            Adj("P1", "2024-01-05 08:00", "STOCK ADJUSTMENT", "adjust", 2, 7);
            Adj("P1-A", "2024-01-06", "STOCKTAKE", "Stocktake", 3);
            // The cut-off is 5 Jan at 09:36. G0 and R0 at midnight on day 5 fall before it, while
            // G1 at 12:00 is after it.
            var from = D(5.4);

            Assert.Equal("G1,G2", Nos(Inventories.GetItemGRVAnalysis("P1", from)));
            Assert.Equal("G1", Nos(Inventories.GetItemGRVAnalysis("P1", "A", from)));
            Assert.Equal("G1,G2", Nos(Inventories.GetItemGRVAnalysisNonAlias("P1", from)));
            var g = Inventories.GetItemGRVAnalysis("P1", from).Single(x => x.TransNo == "G2");
            // Consignment comes from the header flag, and Qty1 is the line quantity.
            Assert.Equal(("GRV", D(6), "S1", true, "W1", 2.0), (g.TransType, g.TransDate, g.CustSuppNo, g.Consignment, g.Division, g.Qty1));

            Assert.Equal("C1,C2", Nos(Inventories.GetItemCCVAnalysis("P1", from)));
            Assert.Equal("C2", Nos(Inventories.GetItemCCVAnalysis("P1", "B", from)));
            Assert.Equal("C1,C2", Nos(Inventories.GetItemCCVAnalysisNonAlias("P1", from)));

            var inv = Inventories.GetItemInvoiceAnalysis("P1", from);
            Assert.Equal("I1,I2", Nos(inv));
            // Qty1 is the total, Qty2 the invoiced share and Qty3 the consignment share. I1's
            // non-zero consignment share makes it a consignment row.
            Assert.Equal(new[] { "True 3 1 2", "False 1 1 0" }, inv.OrderBy(x => x.TransNo).Select(x => $"{x.Consignment} {x.Qty1} {x.Qty2} {x.Qty3}"));
            Assert.Equal("I1", Nos(Inventories.GetItemInvoiceAnalysis("P1", "A", from)));
            Assert.Equal("I1,I2", Nos(Inventories.GetItemInvoiceAnalysisNonAlias("P1", from)));
            // A line with no consignment quantity stored is an ordinary sale.
            Inv("I4", 6, "P3", 2, 2, 0, alias: "A");
            Db.Exec("UPDATE InvoiceLine SET ConsQty = NULL WHERE InvoiceNumber = 'I4'");
            foreach (var l in new[] { Inventories.GetItemInvoiceAnalysis("P3", from), Inventories.GetItemInvoiceAnalysis("P3", "A", from), Inventories.GetItemInvoiceAnalysisNonAlias("P3", from) })
                Assert.Equal("False 2 2 0", $"{l.Single().Consignment} {l.Single().Qty1} {l.Single().Qty2} {l.Single().Qty3}");

            Assert.Equal("R1,R2", Nos(Inventories.GetItemCreditAnalysis("P1", from)));
            Assert.Equal("R2", Nos(Inventories.GetItemCreditAnalysis("P1", "B", from)));
            Assert.Equal("R1,R2", Nos(Inventories.GetItemCreditAnalysisNonAlias("P1", from)));

            var ibt = Inventories.GetItemIBTAnalysis("P1", from);
            // For B1, Qty1 is 3, the sum of own 2 and consignment 1.
            Assert.Equal(new[] { "B1 True 3 2 1", "B2 False 1 1 0" }, ibt.OrderBy(x => x.TransNo).Select(x => $"{x.TransNo} {x.Consignment} {x.Qty1} {x.Qty2} {x.Qty3}"));
            Assert.Empty(Inventories.GetItemIBTAnalysis("NOPE", from));

            // The 5 Jan 08:00 adjustment is kept even though it is earlier than 09:36, and the 4
            // Jan 23:00 one is dropped, so adjustments are cut off by calendar day. TransNo
            // carries the transaction type, CustSuppNo the user and Description the reason. The
            // row stored with QtyAfter 7 reports IsChange true.
            var adj = Inventories.GetItemAdjAnalysis("P1", from, false).Single();
            Assert.Equal(("ADJ", "STOCK ADJUSTMENT", "U1", "adjust", "W1", 2.0, true), (adj.TransType, adj.TransNo, adj.CustSuppNo, adj.Description, adj.Division, adj.Qty1, adj.IsChange));
            // With a variant part number, only that variant's rows come back, each labelled with
            // its own part number.
            Assert.Equal("P1-A 3", string.Join(",", Inventories.GetItemAdjAliasAnalysis("P1", "P1-A", from).Select(x => $"{x.PartNumber} {x.Qty1}")));
            // The alias call rolled the variant's stocktake up onto the master.
            Assert.Equal("STOCK ADJUSTMENT 2,STOCKTAKE 3", string.Join(",", Inventories.GetItemAdjAliasAnalysis("P1", "NA", from).Select(x => $"{x.TransNo} {x.Qty1}").OrderBy(x => x)));
            // A stored date that reads as no date fails the read, and the failure reaches the caller.
            Adj("P1", "not a date", "STOCK ADJUSTMENT", "adjust", 1);
            // A SqlException means the text-to-date conversion fails inside the database query.
            Assert.Throws<System.Data.SqlClient.SqlException>(() => Inventories.GetItemAdjAnalysis("P1", from, false));
        }

        [Fact]
        public void VariantTransactionsRollUpOntoTheMaster()
        {
            Adj("M-1", "2024-01-03", "STOCKTAKE", "Stocktake", 3, tx: "T5");
            Adj("M-1", "2024-01-03", "STOCKTAKE", "Stocktake", 3, tx: "T5");
            Adj("M-2", "2024-01-03", "STOCKTAKE", "Stocktake", 4, tx: "T5", wh: "W1");
            Adj("M-1", "2024-01-04", "STOCK ADJUSTMENT", "Cons Adjustment", 1, 5, "T6");
            Adj("M-1", "2024-01-04", "STOCK ADJUSTMENT", "Cons Adjustment", 2, 7, "T6");
            Adj("M-2", "2024-01-05", "STOCK ADJUSTMENT", "Cons Adjustment", 1, 3, "T6");
            Adj("MX-1", "2024-01-05", "STOCKTAKE", "Stocktake", 9, tx: "T5");
            using (var db = new MelvinixDataContext())
            {
                Inventories.CheckMasterToAliasInventoryTransaction(db, "M");
                Inventories.CheckMasterToAliasInventoryTransaction(db, "M");
                // Seven variant-side rows were inserted, and one is gone after the roll-up. MX-1
                // stays, because it is not an "M-" variant.
                Assert.Equal(6, db.InventoryTransactions.Count(x => x.PartNumber != "M"));
                // One master row per transaction number, both dated at the latest variant date and
                // typed STOCKTAKE. Stocktake T5 is 7, which is 3 plus 4, with the repeated M-1 row
                // counted once and QtyAfter left empty. Cons Adjustment T6 has quantity 1+2+1=4
                // and QtyAfter 10, the last M-1 value 7 plus M-2's 3. Running the roll-up a second
                // time adds no rows.
                Assert.Equal(new[] { "Jan 05 2024 STOCKTAKE Cons Adjustment T6 W1 4 10 2.5 U1", "Jan 05 2024 STOCKTAKE Stocktake T5 W1 7  2.5 U1" },
                    db.InventoryTransactions.Where(x => x.PartNumber == "M").OrderBy(x => x.ID).ToList()
                      .Select(x => $"{x.DateTime} {x.TransactionType} {x.Reason} {x.TransactionNumber} {x.Warehouse} {x.Quantity} {x.QtyAfter} {x.UnitCostPrice} {x.User}"));
            }
            // A later count of a variant updates the master's change row when the roll-up runs again.
            Adj("M-2", "2024-01-06", "STOCK ADJUSTMENT", "Cons Adjustment", 2, 6, "T6");
            // With roll true, the roll-up runs before reading, so the change row grows from 4 to 6
            // with the later M-2 quantity 2. With false, the stored master rows are returned as
            // they are.
            string Master(bool roll) => string.Join(",", Inventories.GetItemAdjAnalysis("M", D(1), roll).Select(x => $"{x.TransNo} {x.Qty1} {x.IsChange}").OrderBy(x => x));
            Assert.Equal("STOCKTAKE 4 True,STOCKTAKE 7 False", Master(false));
            Assert.Equal("STOCKTAKE 6 True,STOCKTAKE 7 False", Master(true));

            Adj("N-1", "2024-01-03", "STOCKTAKE", "Stocktake", 3, tx: "T5");
            Adj("N-1", "2024-01-03", "STOCKTAKE", "Stocktake", 3, tx: "T5");
            Adj("N-1", "2024-01-03", "STOCKTAKE", "Stocktake", 3, tx: "T5");
            Adj("N-1", "2024-01-03", "STOCKTAKE", "Stocktake", 3, 3, "T5");
            Adj("N-2", "2024-01-03", "STOCKTAKE", "Stocktake", 3, tx: "T5");
            // Three identical N-1 rows collapse to one. The N-1 row with QtyAfter 3 differs and
            // stays, as does N-2.
            Inventories.DeleteDuplicateInventoryTransactionEntries("N");
            using (var db = new MelvinixDataContext())
                Assert.Equal(new[] { "N-1", "N-1", "N-2" }, db.InventoryTransactions.Where(x => x.PartNumber.StartsWith("N")).Select(x => x.PartNumber).OrderBy(x => x).ToArray());
        }

        [Fact]
        public void FormatADJDatesRewritesDatesAsShortDates()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            var tz = Environment.GetEnvironmentVariable("TZ");
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            // East of UTC, where a date at midnight falls on the day before in UTC.
            Environment.SetEnvironmentVariable("TZ", "Africa/Johannesburg");
            // TimeZoneInfo caches the local zone, so the cache must be cleared for the new TZ
            // value to take effect.
            TimeZoneInfo.ClearCachedData();
            try
            {
                Adj("P1", "Mar 05 2024", "STOCKTAKE", "Stocktake", 1);
                Adj("P1", "2024-12-31 14:20", "STOCKTAKE", "Stocktake", 1);
                Adj("P1", "", "STOCKTAKE", "Stocktake", 1);
                Adj("P1", "not a date", "STOCKTAKE", "Stocktake", 1);
                Inventories.FormatADJDates();
                using (var db = new MelvinixDataContext())
                    Assert.Equal(new[] { "3/5/2024", "12/31/2024", "", "not a date" }, db.InventoryTransactions.OrderBy(x => x.ID).Select(x => x.DateTime).ToArray());
            }
            finally
            {
                // The previous culture and TZ are restored in finally, so later tests are
                // unaffected even when an assertion fails.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void ConsignmentShortfallIsTakenFromOwnStock()
        {
            Grv("G1", 1, false, "P1", 10);
            Grv("G2", 2, true, "P1", 2);
            Inv("I1", 3, "P1", 4, 1, 3);
            Ibt("B1", 4, "P1", 1, 2);
            // Consignment shortfalls are drawn from own stock. I1 needs 3 consignment but only 2
            // exist, so own drops 1+1 to 8. B1 needs 2 consignment with none left, so own drops
            // 1+2 to 5.
            var expected = "GRV 10 0,GRV 10 2,INV 8 0,IBT 5 0";
            Assert.Equal(expected, Rows(Inventories.GetItemAnalysis("P1", D(1))));
            Assert.Equal(expected, Rows(Inventories.GetItemAnalysis("P1", "NA", D(1))));
            Assert.Equal(expected, Rows(Inventories.GetItemAnalysisNonAlias("P1", D(1))));
            Assert.Equal(expected, Rows(Inventories.GetItemAnalysisUnGrouped("P1", "NA", D(1))));
        }

        [Fact]
        public void AdjustmentsMoveOrSetTheBalanceByReason()
        {
            Grv("G1", 1, false, "P1", 10);
            Adj("P1", "2024-01-02", "STOCK ADJUSTMENT", "STOCK ADJ", 2);
            Adj("P1", "2024-01-03", "STOCK ADJUSTMENT", "ADJUST", 5);
            Adj("P1", "2024-01-04", "STOCKTAKE", "ST Cons Finalize", 4);
            Adj("P1", "2024-01-05", "STOCK TRANSFER", "Transfer to W2", 2);
            Adj("P1", "2024-01-06", "STOCK TRANSFER", "Transfer from W2", 1);
            Adj("P1", "2024-01-07", "STOCK ADJUSTMENT", "cons adj", 1, 5);
            Adj("P1", "2024-01-08", "STOCK ADJUSTMENT", "FACCons count", -1, 3);
            Adj("P1", "2024-01-09", "STOCKTAKE", "ST Finalize", 6);
            // Trace from own 10: "STOCK ADJ" adds 2, giving 12; "ADJUST" sets own to 5; "ST Cons
            // Finalize" sets consignment to 4; transfers to and from W2 give 3 then 4. "cons adj"
            // brings own to 5, "FACCons count" takes consignment from 4 to 3, and "ST Finalize"
            // sets own to 6.
            Assert.Equal("GRV 10 0,ADJ 12 0,ADJ 5 0,ADJ 5 4,ADJ 3 4,ADJ 4 4,ADJ 5 4,ADJ 5 3,ADJ 6 3", Rows(Inventories.GetItemAnalysis("P1", D(1))));

            Assert.True(Inventories.IsConsignmentAdjustment("ST Cons Finalize"));
            Assert.True(Inventories.IsConsignmentAdjustment("Cons Adjustment"));
            Assert.False(Inventories.IsConsignmentAdjustment("cons adj"));
            Assert.False(Inventories.IsConsignmentAdjustment(null));
            // Null and empty reasons are treated as non-consignment.
            Assert.False(Inventories.IsConsignmentAdjustment(""));
        }

        [Fact]
        public void BalancesRunPerWarehouseOrAcrossAll()
        {
            Grv("G1", 1, false, "P1", 10);
            Grv("G2", 2, false, "P1", 4, wh: "W2");
            Inv("I1", 3, "P1", 3, 3, 0);
            Ibt("B1", 4, "P1", 1, 0, wh: "W2");
            Adj("P1", "2024-01-05", "STOCK TRANSFER", "Transfer to W2", 2);
            Adj("P1", "2024-01-06", "ASS ADJ", "Invoice Ass Item", 1);
            Adj("P1", "2024-01-07", "STOCK ADJUSTMENT", "odd reason", 6);
            // The non-alias analysis keeps a running balance per warehouse. W1 goes 10, 7 after
            // I1, 5 after the transfer out, 4 after the assembly invoice, then 6 from the
            // unrecognised reason. W2 goes 4, then 3.
            Assert.Equal("GRV 10 0,GRV 4 0,INV 7 0,IBT 3 0,ADJ 5 0,ADJ 4 0,ADJ 6 0", Rows(Inventories.GetItemAnalysisNonAlias("P1", D(1))));
            // One balance across warehouses: 10, 14, 11, 10, 8, 7. The unrecognised reason then
            // sets it to 6.
            var all = "GRV 10 0,GRV 14 0,INV 11 0,IBT 10 0,ADJ 8 0,ADJ 7 0,ADJ 6 0";
            Assert.Equal(all, Rows(Inventories.GetItemAnalysis("P1", D(1))));
            Assert.Equal(all, Rows(Inventories.GetItemAnalysis("P1", "NA", D(1))));
        }

        [Fact]
        public void UnGroupedAnalysisAppliesAssemblyAndUnknownAdjustments()
        {
            Grv("G1", 1, false, "P1", 10);
            Adj("P1", "2024-01-02", "ASS ADJ", "Invoice Ass Item", 2);
            Adj("P1", "2024-01-03", "ASS ADJ", "Credit Ass Item", 1);
            Adj("P1", "2024-01-04", "STOCK ADJUSTMENT", "odd reason", 4);
            Grv("G2", 5, true, "P1", 3);
            // Trace: an assembly invoice takes 2 and an assembly credit adds 1, giving 8 then 9.
            // The unrecognised reason sets own to 4, and the consignment GRV adds 3 to consignment
            // only.
            Assert.Equal("GRV 10 0,ADJ 8 0,ADJ 9 0,ADJ 4 0,GRV 4 3", Rows(Inventories.GetItemAnalysisUnGrouped("P1", "NA", D(1))));
        }
    }
}
