/*
 * Checks the static report and lookup methods of Inventories against a real database reached
 * through MelvinixDataContext. Each test starts and ends with the listed tables emptied, so no
 * rows pass from one test to the next. Rows are built by small factory helpers that set fixed
 * defaults, so a test sets only the fields it checks. They are inserted together through Add, and
 * the method's output is then compared with figures worked out by hand. SeedGrvs builds one
 * scenario: two GRVs followed by sales, a transfer and a credit. Three of the GRV tests share it.
 */
using System;
using System.Linq;
using MelvinixDataLib;
using MiraLin;
using Xunit;
using static MiraLin.Inventories;

namespace MiraLin.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test and calls Dispose after it, so the clearing in
    /// the constructor and in Dispose wraps every test.
    /// </summary>
    public class InventoryReportTests : IDisposable
    {
        /// <summary>
        /// These tables are emptied before and after each test. A table the tested methods read
        /// that is not listed here could carry rows from one test into another.
        /// </summary>
        static readonly string[] Tables = { "Inventory", "InventoryAlias", "InventoryWarehouse", "GRVHeader", "GRVLine", "InvoiceHeader",
            "InvoiceLine", "TransfersIBTHeader", "TransfersIBTLines", "CCVHeader", "CCVLine", "OrderHeader", "OrderLine", "Supplier",
            "InventoryAltNumber", "AuditTrail" };
        /// <summary>
        /// All seeded dates fall in one year, so month and day alone decide their order.
        /// </summary>
        static DateTime D(int m, int d) => new DateTime(2024, m, d);

        /// <summary>
        /// Clearing first as well as last means rows left by a run that stopped partway cannot skew
        /// the first test.
        /// </summary>
        public InventoryReportTests() { Db.Clear(Tables); }
        public void Dispose() { Db.Clear(Tables); }

        /// <summary>
        /// GetTable(r.GetType()) picks the table from each row's runtime type, so one call can seed
        /// headers, lines and masters together. A single SubmitChanges then commits them all at
        /// once.
        /// </summary>
        static void Add(params object[] rows)
        {
            using (var db = new MelvinixDataContext())
            {
                foreach (var r in rows)
                    db.GetTable(r.GetType()).InsertOnSubmit(r);
                db.SubmitChanges();
            }
        }

        /// <summary>
        /// Quantities, prices and flags default to zero or false, and both dates to D(1, 1). The
        /// description is always part + " desc", which the alias report later returns as "P1 desc".
        /// </summary>
        static Inventory Item(string part, double oh = 0, string barcode = null) => new Inventory
        {
            PartNumber = part, Description = part + " desc", Barcode = barcode, OnHandQty = oh, OnOrderQty = 0, StandardCost = 0,
            UnitPrice = 0, LastReceivedCost = 0, SpecialPrice = 0, Discontinued = false, WebActive = false, NonStockItem = false,
            LotSize = false, Serialised = false, DateFromWeb = D(1, 1), LastActionDate = D(1, 1)
        };

        /// <summary>
        /// Aliases start with both dates at D(1, 1). LastReceivedDateFromNewestGrv expects aliases
        /// without a GRV line of their own to keep that value.
        /// </summary>
        static InventoryAlia Alias(string item, string alias, string barcode = null, double oh = 0) => new InventoryAlia
        {
            Itemcode = item, Alias = alias, AliasBarcode = barcode, OnHandQty = oh, LastReceivedDate = D(1, 1), LastSellingDate = D(1, 1)
        };

        /// <summary>
        /// The order number is "PO" plus the GRV number. SeedGrvs' OrderLine "POG1" ties to G1
        /// through this, and that line gives the 2 on hand that the GRV report shows for P1.
        /// </summary>
        static GRVHeader Grv(string no, string supp, DateTime del, DateTime inv) => new GRVHeader
        {
            GRVNumber = no, SupplierNumber = supp, SupplierName = supp + " Ltd", DeliveryDate = del, SupplierInvDate = inv,
            OrderNumber = "PO" + no, Exclusive = 0, Inclusive = 0
        };

        /// <summary>
        /// AliasItemcode "NA" marks a plain item line. The type, T1 unless given, decides which
        /// FilterItems group of the GRV report the line falls in.
        /// </summary>
        static GRVLine Line(string grv, string part, double qty, double total, string type = "T1") => new GRVLine
        {
            GRVNumber = grv, PartNumber = part, AliasItemcode = "NA", Qty = qty, DiscountedTotal = total, InventoryType = type,
            Description = part + " desc"
        };

        /// <summary>
        /// Invoices are closed by default. SeedGrvs passes false for I3 so that its 50 units of P1
        /// must stay out of every sales figure.
        /// </summary>
        static InvoiceHeader Inv(string no, DateTime closed, bool isClosed = true) =>
            new InvoiceHeader { InvoiceNumber = no, ClosedDate = closed, TransactionClosed = isClosed, Cancelled = false };

        /// <summary>
        /// UnitPrice is the figure the cost and selling report returns as the last selling price.
        /// </summary>
        static InvoiceLine InvLine(string no, string part, double qty, double price = 0) => new InvoiceLine
        {
            InvoiceNumber = no, PartNumber = part, AliasItemcode = "NA", Quantity = qty, CreditQty = 0, LastReceivedCost = 10, UnitPrice = price
        };

        /// <summary>
        /// GetInventoryList leaves out NUT-1, which is discontinued, and WASHER, which is web
        /// active and has a credit-check account code. QuickItemSearch's result depends on its
        /// filter type.
        /// </summary>
        [Fact]
        public void InventoryListAndQuickSearch()
        {
            var a = Item("BOLT-1", 5, "111");
            a.OnOrderQty = 2; a.StandardCost = 10; a.UnitPrice = 20; a.LastReceivedCost = 11; a.SpecialPrice = 18; a.ConsOHQty = 1;
            var b = Item("NUT-1", 1, "222"); b.Discontinued = true; b.Description = "Nut for bolt";
            var c = Item("WASHER", 1, "BOLT99"); c.WebActive = true; c.CreditCheckCustomerAccountCode = "C1";
            var d = Item("PIN", 1, "333"); d.AltBarcode = "xbolt";
            // SCREW has no barcode. It is the fifth item that only the GRV filter returns for
            // empty text.
            Add(a, b, c, d, Item("SCREW"));

            var l = GetInventoryList().OrderBy(x => x.PartNumber).ToList();
            Assert.Equal(new[] { "BOLT-1", "PIN", "SCREW" }, l.Select(x => x.PartNumber));
            var i = l[0];
            // Each numeric field of the list row is compared one for one. Mixing ints with 1.0
            // makes the array a double[].
            Assert.Equal(new[] { 2, 5, 10, 20, 11, 18, 1.0 },
                new[] { i.OnOrderQty, i.OnHandQty, i.StandardCost, i.UnitPrice, i.LastReceivedCost, i.SpecialPrice, i.ConsOHQty });

            // Part number, description, barcode and alternate barcode, ignoring case.
            Assert.Equal(new[] { "BOLT-1", "NUT-1", "PIN", "WASHER" }, QuickItemSearch("bolt", 10).Select(x => x.PartNumber).OrderBy(x => x));
            // The second argument caps the result: four items match "bolt", but only 2 come back.
            Assert.Equal(2, QuickItemSearch("bolt", 2).Count);
            // Empty text matches everything and is cut to the cap of 3. A null search text, as the
            // next lines show, matches nothing.
            Assert.Equal(3, QuickItemSearch("", 3).Count);
            Assert.Empty(QuickItemSearch("none", 10));
            Assert.Empty(QuickItemSearch(null, 10));

            // With the CreditNote filter only WASHER comes back, the one item with a credit-check
            // account code, even for empty text.
            Assert.Equal("WASHER", QuickItemSearch("bolt", 10, FilterType.CreditNote).Single().PartNumber);
            Assert.Equal("WASHER", QuickItemSearch("", 10, FilterType.CreditNote).Single().PartNumber);
            // The Invoice filter returns all four matches, the discontinued NUT-1 among them. The
            // upper-case text shows that case is ignored.
            Assert.Equal(4, QuickItemSearch("BOLT", 10, FilterType.Invoice).Count);
            // The GRV filter with empty text returns all 5 items. A null text still returns none.
            Assert.Equal(5, QuickItemSearch("", 10, FilterType.GRV).Count);
            Assert.Empty(QuickItemSearch(null, 10, FilterType.GRV));
        }

        /// <summary>
        /// Only lines of the given GRV become labels. A non-stock line is skipped, and P1's line on
        /// G8 must not leak into G9's list.
        /// </summary>
        [Fact]
        public void GrvLabelsTakeAliasFiguresAndSkipNonStock()
        {
            var p1 = Item("P1", 4, "111"); p1.LastReceivedCost = 80; p1.UnitPrice = 115; p1.SpecialPrice = 110; p1.Serialised = true;
            var p3 = Item("P3"); p3.SpecialPrice = 55;
            var ns = Item("NS"); ns.NonStockItem = true;
            var al = Alias("P3", "P3-R", "333", 6); al.AltCost = 40; al.AltSelling = 60;
            var l1 = Line("G9", "P3", 1, 40); l1.IsAlias = true; l1.AliasItemcode = "P3-R"; l1.Colour = "Red";
            var l2 = Line("G9", "P1", 2, 160); l2.TAX = 15;
            Add(p1, p3, ns, al, l1, Line("G9", "NS", 1, 5), l2, Line("G8", "P1", 9, 9));

            var l = GetGRVLabelPrintList("G9");
            // Two labels remain from G9's three lines, because NS is non-stock.
            Assert.Equal(2, l.Count);
            // P1: 115 less 15% tax is 100, (100 - 80) / 80 = 25%.
            var a = l[0];
            // Qty 2 comes from the GRV line, while OnHand 4, cost, prices, barcode and the serial
            // flag come from the master item.
            Assert.Equal(("P1", "111", 2.0, 4.0, 80.0, 115.0, 110.0, 25.0, true, false),
                (a.ItemCode, a.Barcode, a.Qty, a.OnHand, a.Cost, a.SellingPrice, a.SpecialPrice, a.Markup, a.IsSerialItem, a.IsAlias));
            // Alias: (60 - 40) / 40 = 50%; the special price is the master's.
            var b = l[1];
            // For an alias line the barcode, on-hand, cost and selling price come from the alias
            // row. MasterItemCode is the line's part number, and the colour is taken from the GRV
            // line.
            Assert.Equal(("P3-R", "333", 6.0, 40.0, 60.0, 55.0, 50.0, true, "P3", "Red"),
                (b.ItemCode, b.Barcode, b.OnHand, b.Cost, b.SellingPrice, b.SpecialPrice, b.Markup, b.IsAlias, b.MasterItemCode, b.Colour));
            // An unknown GRV number gives an empty list, not null.
            Assert.Empty(GetGRVLabelPrintList("NOPE"));
        }

        /// <summary>
        /// Each option picks out the orders of one stage, and All returns every order.
        /// </summary>
        [Theory]
        [InlineData(POFilterOptions.All, "O1 O2 O3 O4 O5")]
        [InlineData(POFilterOptions.Closed, "O2")]
        [InlineData(POFilterOptions.GRV, "O3")]
        [InlineData(POFilterOptions.Completed, "O4")]
        [InlineData(POFilterOptions.Cancelled, "O5")]
        public void PurchaseOrdersByStatus(POFilterOptions op, string expected)
        {
            // Stages: open, closed, received, completed; O5 is a cancelled received order.
            Func<int, bool, bool, bool, bool, OrderHeader> o = (n, cl, g, co, ca) => new OrderHeader
            {
                OrderNumber = "O" + n, OrderDate = n == 5 ? D(1, 4).AddHours(10) : D(1, n), EDDate = D(2, 1), SupplierNumber = "S1",
                Closed = cl, GRV = g, Completed = co, Cancelled = ca, Inclusive = n * 10
            };
            // O5 is inserted first, so the expected O1 to O5 order cannot come from insertion
            // order.
            Add(o(5, true, true, false, true), o(1, false, false, false, false), o(2, true, false, false, false),
                o(3, true, true, false, false), o(4, true, true, true, false));

            // When the by-date flag is false, both dates are ignored.
            var l = GetPOFilterData(D(1, 1), D(1, 1), false, op);
            Assert.Equal(expected, string.Join(" ", l.Select(x => x.OrderNumber)));
            // By date: both bounds count, with the time of day; O5 at 10:00 on the 4th is past a midnight ToDate.
            var byDate = GetPOFilterData(D(1, 2), D(1, 4), true, op).Select(x => x.OrderNumber);
            // Filtering the expected list keeps each option's own result. For example, Closed
            // expects "O2" by date too, while Cancelled expects nothing.
            Assert.Equal(expected.Split(' ').Where(x => x == "O2" || x == "O3" || x == "O4"), byDate);
        }

        // G1 (S1, not a branch) receives P1 10 for 100.00 and P2 3 for 100.00; G2 (S2, a branch) P1 5 for 60.00.
        // After them: invoices of P1 7 (8 less 1 credited) in January and 2 in February, of P2 3 in January;
        // an IBT of P1 2+1 and a CCV of P1 1 from S1 in January; nothing from the open invoice or unprocessed IBT.
        static void SeedGrvs()
        {
            // P1 is serialised. The export shows this as IsLicensed on its rows.
            var p1 = Item("P1", 4); p1.Serialised = true;
            var ibt = new TransfersIBTLine { IBTNumber = "T1", PartNumber = "P1", AliasItemcode = "NA", OHTransQty = 2, ConsTransQty = 1, UnitCost = 10 };
            var credited = InvLine("I1", "P1", 8); credited.CreditQty = 1;
            // G2 is delivered at D(2, 10) but invoiced at D(1, 5). Only this split lets the
            // filters show whether they go by delivery date or by invoice date.
            Add(p1, Item("P2"),
                new Supplier { SupplierNumber = "S1", IsBranch = false, AllowIncrementalPayments = true },
                new Supplier { SupplierNumber = "S2", IsBranch = true },
                Grv("G1", "S1", D(1, 10), D(1, 8)), Grv("G2", "S2", D(2, 10), D(1, 5)),
                Line("G1", "P1", 10, 100), Line("G1", "P2", 3, 100, "T2"), Line("G2", "P1", 5, 60),
                new OrderLine { OrderNumber = "POG1", PartNumber = "P1", AliasItemcode = "NA", OnHandQty = 2 },
                Inv("I1", D(1, 20)), credited, InvLine("I1", "P2", 3), Inv("I2", D(2, 15)), InvLine("I2", "P1", 2),
                Inv("I3", D(3, 1), false), InvLine("I3", "P1", 50),
                new TransfersIBTHeader { IBTNumber = "T1", IBTDate = D(1, 25), Processed = true, TransactionClosed = true }, ibt,
                new TransfersIBTHeader { IBTNumber = "T2", IBTDate = D(3, 1), TransactionClosed = true },
                new TransfersIBTLine { IBTNumber = "T2", PartNumber = "P1", AliasItemcode = "NA", OHTransQty = 50 },
                new CCVHeader { CCVNumber = "C1", CCVDate = D(1, 30), Processed = true, SupplierNumber = "S1" },
                new CCVLine { CCVNumber = "C1", PartNumber = "P1", AliasItemcode = "NA", Quantity = 1, UnitPrice = 10 });
        }

        [Fact]
        public void GrvReportWorksOutWhatHasMovedOut()
        {
            SeedGrvs();
            // The arguments are from, to, by-date, all suppliers, supplier, show detail, option
            // and by-invoice date. Here the dates are ignored.
            var l = GetGRVFilterData(D(1, 1), D(1, 1), false, true, null, true, GRVFilterOptions.All, false);
            Assert.Equal(new[] { "G1", "G2" }, l.Select(x => x.GRVNumber));
            var g1 = l[0];
            // P1 on G1: sales 9, IBT 3, CCV 1 exceed 10, cut back to 8, 2 and 0; 2 on hand against the order at 10.00.
            var t1 = g1.FilterItems.Single(x => x.Type == "T1");
            // G1's T1 line: 8 sold at 10.00 is 80, and 2 transferred is 20, so 100 goes out and
            // nothing remains outstanding. SalesPerc is 80 / 100.
            Assert.Equal(("T1", 100.0, 80.0, 8.0, 2.0, 20.0, 0.0, 100.0, 0.0, 20.0, 80.0),
                (t1.Type, t1.GRVAmount, t1.SalesCost, t1.SalesQty, t1.IBTQty, t1.IBTTotal, t1.CCVQty, t1.TotalOutCost, t1.GRVOutsAmount,
                 t1.TotalCostToRemove, t1.SalesPerc));
            var p1 = t1.ItemsDetail.Single();
            // The unit cost is 100 / 10. OnHandQty 2 comes from G1's order line, and CurrentOHQty
            // 4 from the master item.
            Assert.Equal((10.0, 2.0, 4.0, 80.0), (p1.Cost, p1.OnHandQty, p1.CurrentOHQty, p1.SalesPerc));
            // P2: 33.33 a unit, all 3 sold for 99.99, leaving 0.01.
            var t2 = g1.FilterItems.Single(x => x.Type == "T2").ItemsDetail.Single();
            Assert.Equal(("P2", 33.33, 3.0, 99.99, 0.01, 100.0), (t2.ItemCode, t2.Cost, t2.SalesQty, t2.SalesTotal, t2.GRVOutsAmount, t2.SalesPerc));
            // (100 + 99.99 - 20) / 200 = 90.0%.
            Assert.Equal(90.0, g1.TotalSalesPerc);
            // G2: only February's 2 at 12.00 are after it, 24 / 60 = 40%.
            var g2 = l[1].FilterItems.Single();
            // Only movements after G2's delivery count, so the January IBT adds nothing. The
            // outstanding amount is 60 - 24 = 36.
            Assert.Equal((2.0, 24.0, 0.0, 36.0, 40.0), (g2.SalesQty, g2.SalesCost, g2.IBTQty, g2.GRVOutsAmount, g2.SalesPerc));
            Assert.Equal(40.0, l[1].TotalSalesPerc);

            // Slots: sold 9 at 10.00, IBT 3 at 10.00, CCV 1 at 10.00; S2 has no credits.
            Assert.Equal(new[] { 9, 90, 3, 30, 1, 10.0 }, GetItemCostAndSalesAfter(D(1, 10), "P1", "NA", true, null));
            // When all suppliers is false, only credits to the given supplier count, and S2 has
            // none.
            Assert.Equal(new[] { 9, 90, 3, 30, 0, 0.0 }, GetItemCostAndSalesAfter(D(1, 10), "P1", "NA", false, "S2"));
            // An alias code with no movements gives six zeros.
            Assert.Equal(new double[6], GetItemCostAndSalesAfter(D(1, 10), "P1", "RED", true, null));
        }

        [Fact]
        public void GrvReportFilters()
        {
            SeedGrvs();
            // The lambda filters by date over the first month, with the option, all-suppliers
            // flag, supplier and date basis as given.
            Func<GRVFilterOptions, bool, string, bool, string> f = (op, all, s, byInv) => string.Join(" ",
                GetGRVFilterData(D(1, 1), D(1, 31), true, all, s, false, op, byInv).Select(x => x.GRVNumber));
            // In January G1 was delivered; both were invoiced, G2 on the 5th before G1 on the 8th.
            Assert.Equal("G1", f(GRVFilterOptions.All, true, null, false));
            Assert.Equal("G2 G1", f(GRVFilterOptions.All, true, null, true));
            Assert.Equal("G1", f(GRVFilterOptions.NonBranches, true, null, true));
            Assert.Equal("G2", f(GRVFilterOptions.Branches, true, null, true));
            Assert.Equal("G2", f(GRVFilterOptions.All, false, "S2", true));
            Assert.Equal("", f(GRVFilterOptions.NonBranches, false, "S2", true));
            // An option value outside the enum returns no GRVs.
            Assert.Equal("", f((GRVFilterOptions)9, true, null, true));
            // Without ShowDetail the totals stay, the lines don't.
            var t = GetGRVFilterData(D(1, 1), D(1, 1), false, true, null, false, GRVFilterOptions.NonBranches, false).Single().FilterItems[0];
            // The 80% share of the seeded scenario is still worked out without detail.
            Assert.Equal(80.0, t.SalesPerc);
            Assert.Empty(t.ItemsDetail);

            // The supplier lookup trims the number and ignores its case. An unknown supplier gives
            // false.
            Assert.True(IsSupplierAllowIncrementalPayments(" s1 "));
            Assert.False(IsSupplierAllowIncrementalPayments("S2"));
            Assert.False(IsSupplierAllowIncrementalPayments("S9"));
        }

        [Fact]
        public void GrvExportsAndActivityDates()
        {
            SeedGrvs();
            var data = GetGRVFilterData(D(1, 1), D(1, 1), false, true, null, true, GRVFilterOptions.All, false);

            // One row per GRV line; P1 was received 15 in all.
            var o = GetGRVExportReportO(data, false, true).OrderBy(x => x.GRVNumber + x.ItemCode).ToList();
            Assert.Equal(new[] { "G1 P1", "G1 P2", "G2 P1" }, o.Select(x => x.GRVNumber + " " + x.ItemCode));
            // TotalGRVQty is the item's total across all GRVs, 10 + 5, repeated on both P1 rows.
            Assert.Equal(new[] { 15, 3, 15.0 }, o.Select(x => x.TotalGRVQty));
            // Out: G1 P1 8 + 2 of 10, P2 3 of 3, G2 P1 2 of 5 leaving 3 at 12.00.
            Assert.Equal(new[] { 10, 3, 2.0 }, o.Select(x => x.TotalOut));
            // Only G2 keeps stock to return: 3 left at its unit cost of 12.00 is 36.
            Assert.Equal(new[] { 0, 0, 36.0 }, o.Select(x => x.TotalReturnCost));
            // The last invoice is I2 at D(2, 15), because the open I3 is not counted. The last IBT
            // is the processed T1, not T2.
            Assert.Equal((true, D(2, 15), D(1, 25)), (o[0].IsLicensed, o[0].LastInvoiceDate.Value, o[0].LastIBTDate.Value));
            // Leaving IBTs out leaves 2 of G1's P1 to return at 10.00; without returns nothing is worked out.
            Assert.Equal(new[] { 20, 0, 36.0 }, GetGRVExportReportO(data, true, true).OrderBy(x => x.GRVNumber + x.ItemCode).Select(x => x.IBTQty + x.TotalReturnCost));
            // With the returns flag off, both TotalOut and TotalReturnCost stay 0 on every row.
            Assert.All(GetGRVExportReportO(data, false, false), x => Assert.Equal(0, x.TotalOut + x.TotalReturnCost));

            // Summed per item: P1 received 15, out 10 + 2, 3 left at G1's 10.00; its percentage is the mean of 80 and 40.
            var r = GetGRVExportReport(data, false, true).OrderBy(x => x.ItemCode).ToList();
            var p1 = r[0];
            // GRVTotal 100 + 60, SalesQty 8 + 2, SalesTotal 80 + 24 and TotalOut 10 + 2 leave 3 of
            // 15. At 10.00 that is a return cost of 30. GRVDate is G1's delivery, D(1, 10).
            Assert.Equal(("P1", 15.0, 160.0, 10.0, 104.0, 2.0, 12.0, 3.0, 30.0, 60.0, D(1, 10)),
                (p1.ItemCode, p1.GRVQty, p1.GRVTotal, p1.SalesQty, p1.SalesTotal, p1.IBTQty, p1.TotalOut, p1.TotalRemainder,
                 p1.TotalReturnCost, p1.SalesPerc, p1.GRVDate));
            Assert.Equal((D(2, 15), D(1, 25)), (p1.LastInvoiceDate.Value, p1.LastIBTDate.Value));
            Assert.Equal((3.0, 0.0), (r[1].GRVQty, r[1].TotalReturnCost));
            var noIbt = GetGRVExportReport(data, true, false).First(x => x.ItemCode == "P1");
            // Leaving out IBTs and returns together clears the IBT quantity, the amount out and
            // the return cost.
            Assert.Equal((0.0, 0.0, 0.0), (noIbt.IBTQty, noIbt.TotalOut, noIbt.TotalReturnCost));
            // An empty input list gives an empty summary.
            Assert.Empty(GetGRVExportReport(new System.Collections.Generic.List<GRVFilterItem>(), false, true));
            // A credit of P1 after G2 counts once per GRV row: G2 sends back 1 and sells 2 of its 5, leaving 2 at 12.00.
            Add(new CCVHeader { CCVNumber = "C2", CCVDate = D(2, 20), Processed = true, SupplierNumber = "S1" },
                new CCVLine { CCVNumber = "C2", PartNumber = "P1", AliasItemcode = "NA", Quantity = 1, UnitPrice = 10 });
            var g2 = GetGRVExportReportO(GetGRVFilterData(D(1, 1), D(1, 1), false, true, null, true, GRVFilterOptions.All, false), false, true).Single(x => x.GRVNumber == "G2");
            // G2's 3 out is the credit of 1 plus 2 sold. The 2 left at 12.00 give 24.
            Assert.Equal((3.0, 24.0), (g2.TotalOut, g2.TotalReturnCost));

            // An item never sold or moved: ten years back, or MinValue from the single lookups.
            var none = GetItemActivityDates("P2", "RED");
            // The ten-year fallback is counted back from now, so only the date part is compared.
            Assert.Equal(DateTime.Now.AddYears(-10).Date, none.LastSellingDate.Date);
            Assert.Equal(DateTime.Now.AddYears(-10).Date, none.LastIBTDate.Date);
            Assert.Equal(D(2, 15), GetItemLastSellingDate("P1", "NA"));
            // An alias code with no sales gives DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, GetItemLastSellingDate("P2", "RED"));
            Assert.Equal(D(1, 25), GetItemLastIBTDate("P1", "NA"));
            Assert.Equal(DateTime.MinValue, GetItemLastIBTDate("P2", "NA"));
        }

        [Fact]
        public void CcvReportByDateAndSupplier()
        {
            Func<string, string, DateTime, CCVHeader> c = (n, s, d) => new CCVHeader
            {
                CCVNumber = n, SupplierNumber = s, SupplierName = s + " Ltd", CCVDate = d, CCVType = "RET", Inclusive = 11.5, Processed = true
            };
            var c1 = c("C1", "S1", D(3, 1)); c1.DISPNotePrinted = true;
            // The CCVs are inserted out of number order, yet all three come back as C1, C2, C3.
            Add(c("C3", "S1", D(4, 1)), c("C2", "S2", D(3, 31)), c1);

            var all = GetCCVFilterData(D(1, 1), D(1, 1), false, true, null);
            Assert.Equal(new[] { "C1", "C2", "C3" }, all.Select(x => x.CCVNumber));
            var a = all[0];
            // For C1, the row with DISPNotePrinted set, Cancelled reads true while Closed reads
            // false.
            Assert.Equal((D(3, 1), "RET", "S1 Ltd", 11.5, true, true, false), (a.CCVDate, a.CCVType, a.SupplierName, a.Inclusive, a.Cancelled, a.Processed, a.Closed));
            // Both ends of the date range count: C1 is on the first day and C2 on the last, while
            // C3 falls after it.
            Assert.Equal(new[] { "C1", "C2" }, GetCCVFilterData(D(3, 1), D(3, 31), true, true, null).Select(x => x.CCVNumber));
            Assert.Equal(new[] { "C1" }, GetCCVFilterData(D(3, 1), D(3, 31), true, false, "S1").Select(x => x.CCVNumber));
            // With the date flag off, only the supplier filter applies.
            Assert.Equal(new[] { "C1", "C3" }, GetCCVFilterData(D(1, 1), D(1, 1), false, false, "S1").Select(x => x.CCVNumber));
            Assert.Empty(GetCCVFilterData(D(1, 1), D(1, 1), false, false, "S9"));
        }

        [Fact]
        public void MergedItems()
        {
            var p = Item("P1", 3, "111"); p.LastReceivedCost = 7; p.UnitPrice = 9; p.InventoryGroup = "G"; p.ConsOHQty = 2;
            Add(p, new InventoryAltNumber { PartNumber = "P1", AltPartNumber = "X1", AltBarcode = "B1" },
                new InventoryAltNumber { PartNumber = "P2", AltPartNumber = "X2" },
                new InventoryAltNumber { PartNumber = "P1", AltPartNumber = "X3" },
                new AuditTrailTA { ObjectID = "X1", NewValue = "a" }, new AuditTrailTA { ObjectID = "X1", NewValue = "b" },
                new AuditTrailTA { ObjectID = "X2", NewValue = "c" });

            // Alternate numbers are grouped under their part number. P2 is listed although it has
            // no Inventory row.
            var l = GetMergedItemList().OrderBy(x => x.PartNumber).ToList();
            Assert.Equal(new[] { "P1: X1 X3", "P2: X2" }, l.Select(x => x.PartNumber + ": " + string.Join(" ", x.MItems.Select(m => m.AltPartNumber))));
            Assert.Equal("B1", l[0].MItems[0].AltBarcode);

            // The part number is trimmed before the lookup. The detail maps on-hand, consignment,
            // cost, selling price, group and last action date from the master row.
            var d = GetMergeItemDetail(" P1 ");
            Assert.Equal(("P1", "111", 3.0, 2.0, 7.0, 9.0, "G", D(1, 1)), (d.PartNumber, d.Barcode, d.OH, d.ConsOH, d.Cost, d.Selling, d.InvGroup, d.LastActionDate));
            Assert.Null(GetMergeItemDetail("P9"));

            // Every audit row whose ObjectID is X1 gets P1 instead, while X2's row stays as it
            // was.
            UpdateAuditTraiItemCode("X1", "P1");
            using (var db = new MelvinixDataContext())
                Assert.Equal("P1a P1b X2c", string.Join(" ", db.AuditTrailTAs.OrderBy(x => x.NewValue).Select(x => x.ObjectID + x.NewValue)));
        }

        [Fact]
        public void DuplicateBarcodesItemCodesAndAliases()
        {
            var a = Item("P1", 3, "B1"); a.LastSellingDate = D(5, 1);
            var b = Item("P2", 4, "B1"); b.LastReceivedDate = D(4, 1); b.LastSellingDate = D(4, 2);
            // P4 appears twice with an empty barcode. The empty barcodes must not count as a
            // duplicate, so B1 is the only duplicate barcode.
            var c = Item("P4", 1, ""); c.LastReceivedDate = D(6, 1); c.LastSellingDate = D(6, 2);
            var e = Item("P4", 2, ""); e.LastReceivedDate = D(6, 3); e.LastSellingDate = D(6, 4);
            var ga = Alias("P9", "P9-B", "AB"); ga.Colour = "Blue"; ga.Size = "XL";
            Add(a, b, c, e, Item("P5", 0, "B5"), new InventoryWarehouse { PartNumber = "P1", WareHouse = "W1", OnHandQty = 3, ConsOHQty = 1 },
                Alias("P1", "P1-R", "AB", 2), ga, Alias("P1", "P1-G", "AG"), Alias("P2", "P2-X", ""), Alias("P2", "P2-Y", ""));

            // The barcode list first gives P1, never received, its last selling date.
            Assert.Equal("B1", GetDuplicateBCList().Single().Barcode);
            // The barcode is trimmed before the lookup.
            var l = GetBarcodeInventoryList("B1 ");
            Assert.Equal(new[] { "P1", "P2" }, l.Select(x => x.PartNumber));
            // Keep and IsInMaster start false on every row.
            Assert.Equal((D(5, 1), D(5, 1), 3.0, false, false), (l[0].LastReceived, l[0].LastSelling, l[0].OnHandQty, l[0].Keep, l[0].IsInMaster));
            // Warehouse rows are attached per part, so P2, which has none, gets an empty list.
            Assert.Equal(("W1", 3.0, 1.0), (l[0].WHInfo.Single().WH, l[0].WHInfo[0].OnHandQty, l[0].WHInfo[0].ConsOHQty));
            Assert.Empty(l[1].WHInfo);
            Assert.Empty(GetBarcodeInventoryList("B9"));

            Assert.Equal("P4", GetDuplicateICList().Single().Itemcode);
            // The item code is trimmed, and each duplicate row keeps its own dates.
            Assert.Equal(new[] { D(6, 2), D(6, 4) }, GetItemcodeInventoryList(" P4").Select(x => x.LastSelling).OrderBy(x => x));

            // AB is shared by P1-R and P9-B. The empty alias barcodes of P2-X and P2-Y are not
            // reported.
            Assert.Equal("AB", GetDuplicateAliasBCList().Single().AliasBarcode);
            var al = GetAliasBarcodeInventoryList("AB ");
            Assert.Equal(new[] { "P1-R", "P9-B" }, al.Select(x => x.Alias));
            // The description comes from the master item. ChangeBarcode starts false and
            // NewAliasBarcode starts as "NA".
            Assert.Equal(("P1 desc", 2.0, false, "NA"), (al[0].Description, al[0].OnHandQty, al[0].ChangeBarcode, al[0].NewAliasBarcode));
            // P9 has no Inventory row, so its description is null.
            Assert.Null(al[1].Description);

            var nm = GetAliasesNoMaster().Single();
            // GetAliasesNoMaster returns only aliases whose item code has no Inventory row, with
            // their colour and size.
            Assert.Equal(("P9", "P9-B", "AB", "Blue", "XL"), (nm.Itemcode, nm.Alias, nm.AliasBarcode, nm.Colour, nm.Size));

            // Rows never received nor sold show 1 Jan 2000 for both dates.
            Add(Item("P6", 0, "B6"), Item("P6", 0, "B6"));
            var y2k = new DateTime(2000, 1, 1);
            // P6 now joins P4 as a duplicated item code.
            Assert.Equal(new[] { "P4", "P6" }, GetDuplicateICList().Select(x => x.Itemcode));
            Assert.Equal(new[] { (y2k, y2k), (y2k, y2k) }, GetItemcodeInventoryList("P6").Select(x => (x.LastReceived, x.LastSelling)));
            Assert.Equal(new[] { y2k, y2k }, GetBarcodeInventoryList("B6").Select(x => x.LastReceived));
        }

        [Fact]
        public void CostAndSellingReportFlagsDifferences()
        {
            // Every item is given type "T" and category "B", so only the group decides the first
            // query.
            Func<string, double, double, string, Inventory> i = (p, cost, price, grp) =>
            {
                var x = Item(p, 1); x.LastReceivedCost = cost; x.UnitPrice = price; x.InventoryGroup = grp; x.InventoryType = "T"; x.InventoryCategory = "B";
                return x;
            };
            var web = i("P0", 1, 1, "TOOLS"); web.WebActive = true;
            var g1 = Line("G1", "P1", 1, 0); g1.Price = 100; g1.Discount = 0;
            var g2 = Line("G2", "P1", 1, 0); g2.Price = 200; g2.Discount = 15;
            var g3 = Line("G3", "P2", 1, 0); g3.Price = 9.5; g3.Discount = 0;
            // P2's group " tools " is matched by "Tools", so the group is trimmed and case is
            // ignored. The web-active P0 and the PARTS item P9 are left out.
            Add(web, i("P1", 170, 30, "TOOLS"), i("P2", 9, 25, " tools "), i("P3", 5, 0, "TOOLS"), i("P9", 0, 0, "PARTS"), g1, g2, g3,
                InvLine("I1", "P1", 1, 20), InvLine("I2", "P1", 1, 30), InvLine("I3", "P2", 1, 20));

            // P1: last GRV 200 less 15% = 170, last sold at 30; P2: 9.5 against 9, 20 against 25; P3 never bought or sold.
            var l = GetCostSellingItemList("Tools", "*", "");
            // A variance is flagged when the last GRV cost or last selling price differs from the
            // master. P1: 170 against 170, 30 against 30. P2: 9.5 against 9, 20 against 25. P3: 0
            // against 5, 0 against 0.
            Assert.Equal(new[] { "P1 170 False 30 False", "P2 9.5 True 20 True", "P3 0 True 0 False" },
                l.Select(x => $"{x.PartNumber} {x.LastGRVCost} {x.CostVariance} {x.LastSelling} {x.SellingVariance}"));
            Assert.Equal(new DateTime(2000, 1, 1), l[0].LastSellingDate);
            // With "*" for the group, type "t" and category "b" match all four non-web items,
            // ignoring case.
            Assert.Equal(new[] { "P1", "P2", "P3", "P9" }, GetCostSellingItemList("*", "t", "b").Select(x => x.PartNumber));
            Assert.Empty(GetCostSellingItemList("*", "*", "Z"));

            Assert.Equal(170, GetLastGRVCost("P1"));
            // An item with no GRV line or sale gives 0 for both lookups.
            Assert.Equal(0, GetLastGRVCost("P9"));
            Assert.Equal(30, GetLastSelling("P1"));
            Assert.Equal(0, GetLastSelling("P9"));
        }

        [Fact]
        public void LastReceivedDateFromNewestGrv()
        {
            var lot = Item("P3", 5); lot.LotSize = true;
            var empty = Item("P2", 0);
            var alias = Line("G2", "P3", 1, 0); alias.AliasItemcode = "P3-R";
            Add(Item("P1", 5), empty, lot, Alias("P3", "P3-R", null, 1), Alias("P3", "P3-G", null, 1), Alias("P3", "P3-B", null, 0),
                Grv("G1", "S1", D(3, 1), D(3, 1)), Grv("G2", "S1", D(5, 1), D(5, 1)), Grv("G3", "S1", D(4, 1), D(4, 1)),
                Line("G1", "P1", 1, 0), Line("G3", "P1", 1, 0), Line("G2", "P2", 1, 0), alias, Line("G1", "P3", 1, 0));

            // Each item gets the delivery date of its newest GRV by that date, not by GRV number.
            // P1's G3 at D(4, 1) beats G1 at D(3, 1). P2, with nothing on hand, and the lot-sized
            // P3 keep null.
            UpdateLastReceivedDate();
            using (var db = new MelvinixDataContext())
            {
                Assert.Equal(new DateTime?[] { D(4, 1), null, null },
                    db.Inventories.OrderBy(x => x.PartNumber).Select(x => x.LastReceivedDate).ToArray());
                // Only P3-R has a GRV line of its own; P3-B has no stock.
                Assert.Equal(new[] { D(1, 1), D(1, 1), D(5, 1) }, db.InventoryAlias.OrderBy(x => x.Alias).Select(x => x.LastReceivedDate).ToArray());
            }
        }
    }
}
