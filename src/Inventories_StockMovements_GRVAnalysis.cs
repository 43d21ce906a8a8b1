/*
 * Reads goods-received lines for one part number, joining each line to its header by receipt
 * number and keeping receipts delivered on or after a start date. Both queries build the same
 * "GRV" row shape, and the second also requires a matching alias item code. Each call opens and
 * disposes its own data context, so calls share no state.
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
        /// Returns every receipt line for the part whatever its alias, or an empty list when
        /// nothing matches.
        /// </summary>
        public static List<ItemAnalysis> GetItemGRVAnalysisNonAlias(string PartNumber, DateTime FromDate)
        {
            List<ItemAnalysis> Analysis = new List<ItemAnalysis>();
            using (MelvinixDataContext Data = new MelvinixDataContext())
            {
                // ToList runs the query while the context is still open; a deferred query returned
                // after disposal would fail when enumerated.
                Analysis = (from GRVLine in Data.GRVLines
                            join GRVHeader in Data.GRVHeaders on GRVLine.GRVNumber equals GRVHeader.GRVNumber
                            where GRVLine.PartNumber == PartNumber && GRVHeader.DeliveryDate >= FromDate
                            select new ItemAnalysis
                            {
                                // Only Qty1 carries the received quantity; Qty2, Qty3, OHQty and
                                // ConsOHQty are always zero for these rows.
                                TransType = "GRV",
                                TransDate = (DateTime)GRVHeader.DeliveryDate,
                                TransNo = GRVLine.GRVNumber,
                                CustSuppNo = GRVHeader.SupplierNumber,
                                Consignment = (bool)GRVHeader.IsConsignment,
                                PartNumber = GRVLine.PartNumber,
                                Description = GRVLine.Description,
                                Division = GRVLine.Warehouse.Trim(),
                                Qty1 = (double)GRVLine.Qty,
                                Qty2 = 0,
                                Qty3 = 0,
                                OHQty = 0,
                                ConsOHQty = 0,
                            }).ToList();
            }
            return Analysis;
        }

        /// <summary>
        /// Works like the non-alias query but keeps only lines whose alias item code equals Alias
        /// exactly.
        /// </summary>
        public static List<ItemAnalysis> GetItemGRVAnalysis(string PartNumber,string Alias, DateTime FromDate)
        {
            List<ItemAnalysis> Analysis = new List<ItemAnalysis>();
            using (MelvinixDataContext Data = new MelvinixDataContext())
            {
                // The date test is inclusive, so with FromDate 1 March 00:00 a receipt delivered
                // at exactly 1 March 00:00 is kept.
                Analysis = (from GRVLine in Data.GRVLines
                            join GRVHeader in Data.GRVHeaders on GRVLine.GRVNumber equals GRVHeader.GRVNumber
                            where GRVLine.PartNumber == PartNumber && GRVHeader.DeliveryDate >= FromDate && GRVLine.AliasItemcode == Alias
                            select new ItemAnalysis
                            {
                                TransType = "GRV",
                                TransDate = (DateTime)GRVHeader.DeliveryDate,
                                TransNo = GRVLine.GRVNumber,
                                CustSuppNo = GRVHeader.SupplierNumber,
                                Consignment = (bool)GRVHeader.IsConsignment,
                                PartNumber = GRVLine.PartNumber,
                                Description = GRVLine.Description,
                                Division = GRVLine.Warehouse.Trim(),
                                Qty1 = (double)GRVLine.Qty,
                                Qty2 = 0,
                                Qty3 = 0,
                                OHQty = 0,
                                ConsOHQty = 0
                            }).ToList();
            }
            return Analysis;
        }
    }
}
