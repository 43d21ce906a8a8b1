/*
 * Builds inventory figures for one item code and alias pair: running totals of sales, branch
 * transfers and supplier credits after a date, and goods-received export rows.
 * GetItemCostAndSalesAfter opens its own data context and runs three header-to-line joins, adding
 * quantities and values into a fixed six-slot array. GetGRVExportReportO flattens the nested GRV
 * filter data into one row per item detail. It then stamps every row with its item's totals across
 * all GRVs, and can optionally work out the quantity still left to return and its cost.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MelvinixDataLib;

namespace MiraLin
{
    public partial class Inventories
    {
        /// <summary>
        /// Returns six slots: [0] net sold quantity, [1] its value at each line's last received
        /// cost, [2] transferred quantity, [3] its value at unit cost, [4] credited quantity and
        /// [5] credit value at unit price. Lines must match both ItemCode and AliasItemcode
        /// exactly.
        /// </summary>
        public static Double[] GetItemCostAndSalesAfter(DateTime DateFrom, string ItemCode, string AliasItemcode, bool AllSuppliers, string Suppliernumber)
        {
            double[] Totals = new double[6];
            Totals[0] = 0;
            Totals[1] = 0;
            Totals[2] = 0;
            Totals[3] = 0;
            Totals[4] = 0;
            Totals[5] = 0;

            using (MelvinixDataContext DC = new MelvinixDataContext())
            {
                // Counts only invoices that are closed and whose ClosedDate is on or after
                // DateFrom. The join runs when the foreach enumerates it, while DC is still open.
                var SellingPlusCost = DC.InvoiceHeaders.Where(x => x.ClosedDate >= DateFrom && x.TransactionClosed == true)
                .Join
                    (DC.InvoiceLines.Where(x => x.AliasItemcode == AliasItemcode && x.PartNumber == ItemCode),
                        IVH => IVH.InvoiceNumber, InvL => InvL.InvoiceNumber, (IVH , InvL) => new { IVH, InvL });

                foreach (var TotalItem in SellingPlusCost)
                {
                    // Credited quantity is netted off per line, so Quantity 10 with CreditQty 3
                    // adds 7, and slot 1 gains 7 × LastReceivedCost (7 × 12.5 = 87.5).
                    Totals[0] = Totals[0] + ((double)TotalItem.InvL.Quantity - (double)TotalItem.InvL.CreditQty);
                    Totals[1] = Totals[1] + (((double)TotalItem.InvL.Quantity - (double)TotalItem.InvL.CreditQty) * (double)TotalItem.InvL.LastReceivedCost);
                }

                // Only processed, uncancelled transfers dated on or after DateFrom are counted.
                var IBTsPlusCost = DC.TransfersIBTHeaders.Where(x => x.IBTDate >= DateFrom && x.Processed == true && x.TransactionCancelled == false)
                .Join
                    (DC.TransfersIBTLines.Where(x => x.AliasItemcode == AliasItemcode && x.PartNumber == ItemCode),
                        IBTH => IBTH.IBTNumber, IBTL => IBTL.IBTNumber, (IBTH , IBTL) => new { IBTH, IBTL });

                foreach (var TotalItem in IBTsPlusCost)
                {
                    // On-hand and consignment transfer quantities are added together, and both are
                    // valued at the line's UnitCost.
                    Totals[2] = Totals[2] + ((double)TotalItem.IBTL.OHTransQty + (double)TotalItem.IBTL.ConsTransQty);
                    Totals[3] = Totals[3] + (((double)TotalItem.IBTL.OHTransQty + (double)TotalItem.IBTL.ConsTransQty) * (double)TotalItem.IBTL.UnitCost);
                }

                // When AllSuppliers is false, credits are limited to Suppliernumber; otherwise
                // credits from any supplier count. Both branches fill the same slots 4 and 5.
                if (AllSuppliers == false)
                {
                    var CCVPlusCost = DC.CCVHeaders.Where(x => x.CCVDate >= DateFrom && x.Processed == true && x.SupplierNumber == Suppliernumber)
                        .Join
                        (DC.CCVLines.Where(x => x.AliasItemcode == AliasItemcode && x.PartNumber == ItemCode),
                            CCVH => CCVH.CCVNumber, CCVL => CCVL.CCVNumber, (CCVH , CCVL) => new { CCVH, CCVL });

                    foreach (var TotalItem in CCVPlusCost)
                    {
                        Totals[4] = Totals[4] + (double)TotalItem.CCVL.Quantity;
                        // Credits are valued at UnitPrice rather than at a cost field.
                        Totals[5] = Totals[5] + ((double)TotalItem.CCVL.Quantity * (double)TotalItem.CCVL.UnitPrice);
                    }
                }
                else
                {
                    var CCVPlusCost = DC.CCVHeaders.Where(x => x.CCVDate >= DateFrom && x.Processed == true)
                        .Join
                        (DC.CCVLines.Where(x => x.AliasItemcode == AliasItemcode && x.PartNumber == ItemCode),
                            CCVH => CCVH.CCVNumber, CCVL => CCVL.CCVNumber, (CCVH , CCVL) => new { CCVH, CCVL });

                    foreach (var TotalItem in CCVPlusCost)
                    {
                        Totals[4] = Totals[4] + (double)TotalItem.CCVL.Quantity;
                        Totals[5] = Totals[5] + ((double)TotalItem.CCVL.Quantity * (double)TotalItem.CCVL.UnitPrice);
                    }
                }
            }

            return Totals;
        }

        /// <summary>
        /// Produces one export row per item detail of every GRV, in input order, then fills in
        /// per-item totals across the whole list.
        /// </summary>
        public static List<GRVExportItem> GetGRVExportReportO(List<GRVFilterItem> GRVFilterData, bool ExcludeIBTUsage, bool ExportReturns)
        {
            var records = new List<GRVExportItem>();

            foreach (var GRVItem in GRVFilterData)
            {
                foreach (var TypeGroup in GRVItem.FilterItems)
                {
                    foreach (var Filteritem in TypeGroup.ItemsDetail)
                    {
                        // Looks up activity dates once per detail row to fill LastInvoiceDate and
                        // LastIBTDate.
                        var activityDates = GetItemActivityDates(Filteritem.ItemCode, Filteritem.AliasItemCode);

                        var itm = new GRVExportItem
                        {
                            GRVNumber = GRVItem.GRVNumber,
                            GRVDate = GRVItem.GRVDate,
                            InvDate = GRVItem.InvDate,
                            SupplierName = GRVItem.SupplierName,
                            ItemCode = Filteritem.ItemCode,
                            AliasItemCode = Filteritem.AliasItemCode,
                            InventoryType = Filteritem.InventoryType,
                            GRVTotal = Filteritem.GRVTotal,
                            GRVQty = Filteritem.GRVQty,
                            SalesQty = Filteritem.SalesQty,
                            SalesTotal = Filteritem.SalesTotal,
                            IBTQty = ExcludeIBTUsage ? 0 : Filteritem.IBTQty,
                            IBTTotal = ExcludeIBTUsage ? 0 : Filteritem.IBTTotal,
                            CCVQty = Filteritem.CCVQty,
                            CCVTotal = Filteritem.CCVTotal,
                            IsAlias = Filteritem.IsAlias,
                            GRVOutsAmount = Filteritem.GRVOutsAmount,
                            SalesPerc = Filteritem.SalesPerc,
                            OnHandQty = Filteritem.OnHandQty,
                            Description = Filteritem.Description,
                            Cost = Filteritem.Cost,
                            CurrentOHQty = Filteritem.CurrentOHQty,
                            IsLicensed = Inventories.IsSerialInvItem(Filteritem.ItemCode),
                            LastInvoiceDate = activityDates.LastSellingDate,
                            LastIBTDate = activityDates.LastIBTDate,
                            TotalGRVQty = 0,
                            TotalOut = 0,
                            TotalRemainder = 0,
                            TotalReturnCost = 0
                        };

                        records.Add(itm);
                    }
                }
            }

            // Sums GRVQty per (ItemCode, AliasItemCode) across all GRVs. Tuple keys compare by
            // value, so rows with the same pair share one total; two GRVs receiving 5 and 3 both
            // get TotalGRVQty 8.
            Dictionary<Tuple<string, string>, double> totals = records
            .GroupBy(x => new Tuple<string, string>(x.ItemCode, x.AliasItemCode))
            .ToDictionary(g => g.Key, g => g.Sum(x => x.GRVQty));

            foreach (var item in records)
            {
                var key = new Tuple<string, string>(item.ItemCode, item.AliasItemCode);
                // The lookup always finds its key, because the dictionary was built from these
                // same records.
                item.TotalGRVQty = totals[key];
            }

            Dictionary<Tuple<string, string>, double> totals2 = records
            .GroupBy(x => new Tuple<string, string>(x.ItemCode, x.AliasItemCode))
            .ToDictionary(g => g.Key, g => g.Sum(x => x.CCVQty));

            foreach (var item in records)
            {
                var key = new Tuple<string, string>(item.ItemCode, item.AliasItemCode);
                item.TotalCCVQty = totals2[key];
            }

            // Without ExportReturns, TotalOut, TotalRemainder and TotalReturnCost keep the zero
            // they were given when the row was built.
            if (ExportReturns)
            {
                foreach (var item in records)
                {
                    // Adds this row's own credit, transfer and sales quantities.
                    var outwardsTotal = item.CCVQty + item.IBTQty + item.SalesQty;
                    // Keeps the outward quantity between 0 and this row's GRVQty. With GRVQty 10,
                    // outwards of 14 gives 10 and a remainder of 0. Outwards of 4 gives a
                    // remainder of 6, costing 6 × Cost. A negative sum gives 0, leaving the whole
                    // GRVQty as the remainder.
                    var outwardsClamped = Math.Max(0.0, Math.Min(outwardsTotal, item.GRVQty));

                    item.TotalOut = outwardsClamped;
                    item.TotalRemainder = item.GRVQty - item.TotalOut;
                    item.TotalReturnCost = item.TotalRemainder * item.Cost;
                }
            }

            return records;
        }
    }
}
