/*
 * Builds goods-received export rows by flattening every detail line of every filter entry and
 * grouping them by item code and alias code into one summed row per pair. For each pair it queries
 * the invoice and transfer tables for the latest closed sale and transfer dates. When none is
 * found, or the query fails, those dates fall back to ten years before now. When returns are
 * requested, a second pass caps the quantity gone out at the quantity received and prices the rest
 * at the row cost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelvinixDataLib;

namespace MiraLin
{
    public partial class Inventories
    {
        /// <summary>
        /// Each distinct item and alias pair costs one date lookup and one IsSerialInvItem call. An
        /// empty filter list yields an empty result.
        /// </summary>
        public static List<GRVExportItem> GetGRVExportReport(List<GRVFilterItem> GRVFilterData, bool ExcludeIBTUsage, bool ExportReturns)
        {
            var result = new List<GRVExportItem>();

            // Aggregate by unique ItemCode and AliasItemCode
            var allItems = GRVFilterData
                .SelectMany(item => item.FilterItems.SelectMany(f => f.ItemsDetail.Select(d => new { item, f, d })))
                .GroupBy(x => new { x.d.ItemCode, x.d.AliasItemCode });
            foreach (var group in allItems)
            {
                var activityDates = GetItemActivityDates(group.Key.ItemCode, group.Key.AliasItemCode);
                // Supplier, type, description, cost and alias flag come from the group's first row
                // only. Dates take the group's earliest value. SalesPerc is a plain average of row
                // percentages, not weighted by quantity.
                var aggregatedItem = new GRVExportItem
                {
                    ItemCode = group.Key.ItemCode,
                    AliasItemCode = group.Key.AliasItemCode,
                    SupplierName = group.First().item.SupplierName,
                    InventoryType = group.First().d.InventoryType,
                    Description = group.First().d.Description,
                    Cost = group.First().d.Cost,
                    IsAlias = group.First().d.IsAlias,
                    IsLicensed = IsSerialInvItem(group.Key.ItemCode),
                    GRVDate = group.Min(x => x.item.GRVDate),
                    InvDate = group.Min(x => x.item.InvDate),
                    LastInvoiceDate = activityDates.LastSellingDate,
                    LastIBTDate = activityDates.LastIBTDate,
                    GRVQty = group.Sum(x => x.d.GRVQty),
                    GRVTotal = group.Sum(x => x.d.GRVTotal),
                    SalesQty = group.Sum(x => x.d.SalesQty),
                    SalesTotal = group.Sum(x => x.d.SalesTotal),
                    IBTQty = ExcludeIBTUsage ? 0 : group.Sum(x => x.d.IBTQty),
                    IBTTotal = ExcludeIBTUsage ? 0 : group.Sum(x => x.d.IBTTotal),
                    CCVQty = group.Sum(x => x.d.CCVQty),
                    CCVTotal = group.Sum(x => x.d.CCVTotal),
                    OnHandQty = group.Sum(x => x.d.OnHandQty),
                    CurrentOHQty = group.Sum(x => x.d.CurrentOHQty),
                    GRVOutsAmount = group.Sum(x => x.d.GRVOutsAmount),
                    SalesPerc = group.Average(x => x.d.SalesPerc),
                    TotalGRVQty = group.Sum(x => x.d.GRVQty),
                    TotalCCVQty = group.Sum(x => x.d.CCVQty),
                    TotalOut = 0,
                    TotalRemainder = 0,
                    TotalReturnCost =0
                };
                result.Add(aggregatedItem);
            }

            // Without this flag, TotalOut, TotalRemainder and TotalReturnCost stay at zero.
            if (ExportReturns)
            {
                // Calculate TotalOut, TotalRemainder, TotalReturnCost
                foreach (var item in result)
                {
                    // IBTQty is already zero when ExcludeIBTUsage is set, so transfers then never
                    // count as gone out.
                    double outwardsTotal = item.TotalCCVQty + item.IBTQty + item.SalesQty;
                    // With GRVQty 10, a sum of 12 gives TotalOut 10 and remainder 0, and a sum of
                    // 4 gives remainder 6 and cost 6 times Cost. A negative sum is clamped to 0,
                    // so the remainder then equals GRVQty.
                    double cappedValue = Math.Max(0, Math.Min(outwardsTotal, item.GRVQty));
                    item.TotalOut = cappedValue;
                    item.TotalRemainder = item.GRVQty - item.TotalOut;
                    item.TotalReturnCost = item.TotalRemainder * item.Cost;
                }
            }

            return result;
        }

        public static ItemActivityDates GetItemActivityDates(string Itemcode, string AliasItemCode)
        {
            try
            {
                using var db = new MelvinixDataContext();
               
                // The query keeps only closed, uncancelled invoices. Taking the first by
                // ClosedDate descending gives the latest sale date, or null when none match.
                var lastSalesDate =
                (from line in db.InvoiceLines
                    join header in db.InvoiceHeaders
                        on line.InvoiceNumber equals header.InvoiceNumber
                    where line.PartNumber == Itemcode
                          && line.AliasItemcode == AliasItemCode
                          && header.TransactionClosed == true
                          && header.Cancelled == false
                    orderby header.ClosedDate descending
                    select header.ClosedDate)
                    .FirstOrDefault();

                // Last IBT Date
                var lastIBTDate =
                    (from line in db.TransfersIBTLines
                        join header in db.TransfersIBTHeaders
                            on line.IBTNumber equals header.IBTNumber
                        where line.PartNumber == Itemcode
                              && line.AliasItemcode == AliasItemCode
                              && header.TransactionClosed == true
                              && header.Processed == true
                        orderby header.IBTDate descending
                        select header.IBTDate)
                    .FirstOrDefault();

                var result = new ItemActivityDates();
                result.LastSellingDate = (lastSalesDate == null ? DateTime.Now.AddYears(-10) : lastSalesDate.Value);
                // IBTDate is tested against DateTime.MinValue rather than null. For a non-nullable
                // date, FirstOrDefault returns MinValue when no transfer matches.
                result.LastIBTDate = (lastIBTDate == DateTime.MinValue ? DateTime.Now.AddYears(-10) : lastIBTDate);
                return result;
                
            }
            catch (Exception ex)
            {
                // Both dates fall back to ten years ago, so the report row is still built after a
                // query error.
                Console.WriteLine("Error in GetItemActivityDates: " + ex.Message);
                return new ItemActivityDates { LastSellingDate = DateTime.Now.AddYears(-10), LastIBTDate = DateTime.Now.AddYears(-10) };
            }
        }

        /// <summary>
        /// Runs the same sale-date query as GetItemActivityDates. It returns DateTime.MinValue, not
        /// the ten-year fallback, when no closed sale exists.
        /// </summary>
        public static DateTime GetItemLastSellingDate(string Itemcode, string AliasItemCode)
        {
            DateTime? lastSellingDate;

            using (var db = new MelvinixDataContext())
            {
                // Last Invoice Date
                lastSellingDate =
                    (from line in db.InvoiceLines
                        join header in db.InvoiceHeaders
                            on line.InvoiceNumber equals header.InvoiceNumber
                        where line.PartNumber == Itemcode
                              && line.AliasItemcode == AliasItemCode
                              && header.TransactionClosed == true
                              && header.Cancelled == false
                        orderby header.ClosedDate descending
                        select header.ClosedDate)
                    .FirstOrDefault();
            }

            return lastSellingDate ?? DateTime.MinValue;
        }
    }
}
