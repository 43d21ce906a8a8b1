/*
 * Compares consignment stock movements for one supplier with the inventory record. It also lists
 * active non-web stock items and lists one item's goods-received lines from a given date. Each
 * public method opens its own data context and runs its queries to lists before the context is
 * disposed, so no state is shared between calls. The consignment analysis groups transactions in
 * the database and reshapes them in memory into per-part totals. It then fetches the matching
 * inventory rows in one query and joins the two in memory.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelvinixDataLib;

namespace MiraLin
{
    public partial class Inventories
    {
        /// <summary>
        /// Returns one row per part that has GRV, INVOICE or CREDIT consignment transactions for
        /// the supplier and also has an inventory record; parts with no inventory row are left out.
        /// The order of the rows is not fixed, because the per-part totals are gathered in
        /// parallel.
        /// </summary>
        public static List<ConsignmentStockAnalize> AnalizeConsigment(string SupplierNumber)
        {
            // Starts empty, so the method returns an empty list when no transaction matches the
            // supplier.
            List<ConsignmentStockAnalize> Stk = new List<ConsignmentStockAnalize>();
            using (var Ctx = new MelvinixDataContext())
            {
                try
                {
                    // Single query: group by PartNumber and DocType, sum quantities and take the GRV cost
                    var TransSums = Ctx.ConsignmentTables
                        .Where(c => (c.DocType == "GRV" || c.DocType == "INVOICE" || c.DocType == "CREDIT") && c.SupplierNumber == SupplierNumber)
                        .GroupBy(c => new { c.PartNumber, c.DocType })
                        .Select(g => new
                        {
                            g.Key.PartNumber,
                            g.Key.DocType,
                            TransQty = g.Sum(x => x.TransQty),
                            Cost = g.Where(x => x.DocType == "GRV").Select(x => x.UnitCostPrice).FirstOrDefault() ?? 0.0
                        })
                        .ToList();

                    // Convert to dictionary for O(1) lookup per part and docType
                    var transDict = TransSums
                        .GroupBy(x => x.PartNumber)
                        .ToDictionary(g => g.Key, g => g.ToDictionary(x => x.DocType, x => new ConsData
                        {
                            TransQty = x.TransQty,
                            UnitCostPrice = x.Cost
                        }));

                    // Use thread-safe collection for parallel results
                    var ConsStats = new ConcurrentBag<ConsSUMAnalize>();

                    // Each dictionary entry holds one part's totals keyed by document type. An
                    // iteration reads only its own entry and writes only to the concurrent bag, so
                    // it needs no other locking.
                    Parallel.ForEach(transDict, kvp =>
                    {
                        var partNumber = kvp.Key;
                        var docs = kvp.Value;

                        // When the part never had a document of this type, the out value is null
                        // and the quantity counts as zero; the same holds for INVOICE and CREDIT
                        // below.
                        docs.TryGetValue("GRV", out var grv);
                        double GRVQty = grv?.TransQty ?? 0;
                        docs.TryGetValue("INVOICE", out var inv);
                        double INVQty = inv?.TransQty ?? 0;
                        docs.TryGetValue("CREDIT", out var credit);
                        double CredQty = credit?.TransQty ?? 0;

                        // The unit cost comes only from the GRV group, where the grouping query
                        // took the first GRV unit cost it found. A part that was only invoiced or
                        // credited gets a cost of zero.
                        double Cost = docs.TryGetValue("GRV", out var grvDoc) ? grvDoc.UnitCostPrice : 0;

                        var consStat = new ConsSUMAnalize
                        {
                            PartNumber = partNumber,
                            GRVQty = GRVQty,
                            INVQty = INVQty,
                            CredQty = CredQty,
                            Cost = Cost
                        };
                        ConsStats.Add(consStat);
                    });

                    // Batch fetch inventory data for all parts
                    var allPartNumbers = ConsStats.Select(c => c.PartNumber).ToList();
                    // Builds a dictionary keyed by part number, which needs each part number to
                    // appear only once in Inventories.
                    var inventoryLookup = Ctx.Inventories
                        .Where(inv => allPartNumbers.Contains(inv.PartNumber))
                        .ToDictionary(inv => inv.PartNumber);

                    // Convert to final results in one pass
                    Stk = ConsStats
                        .Where(c => inventoryLookup.ContainsKey(c.PartNumber))
                        .Select(c =>
                        {
                            // The Where clause above has already checked that the key is present.
                            var inv = inventoryLookup[c.PartNumber];
                            // Expected consignment on hand is received minus invoiced minus
                            // credited, floored at zero. For example, GRV 10, INVOICE 7 and CREDIT
                            // 5 give -2, which is reported as 0; GRV 10, INVOICE 4 and CREDIT 1
                            // give 5.
                            return new ConsignmentStockAnalize
                            {
                                ItemCode = c.PartNumber,
                                Description = inv.Description,
                                ConsGRVQty = c.GRVQty,
                                ConsInvQty = c.INVQty,
                                ConsCreditQty = c.CredQty,
                                OwnOHQty = (double)inv.OnHandQty.Value,
                                ConsOHQty = inv.ConsOHQty,
                                ExpectedConsOHQty = c.GRVQty - c.INVQty - c.CredQty < 0 ? 0.0 : c.GRVQty - c.INVQty - c.CredQty,
                                Cost = c.Cost,
                                VarCost = inv.ConsOHQty != c.GRVQty - c.INVQty - c.CredQty ? c.Cost * (c.GRVQty - c.INVQty - c.CredQty - inv.ConsOHQty) : 0.0
                            };
                        })
                        .ToList();
                }
                catch (Exception)
                {
                    throw;
                }
                // Returned inside the using block, after every query on the context has already
                // been run to a list.
                return Stk;
            }
        }

        /// <summary>
        /// Returns only items that are neither discontinued nor web-active. The projection runs in
        /// the database and converts each numeric column to double.
        /// </summary>
        public static List<InventoryQuickFindList> GetInventoryList()
        {
            List<InventoryQuickFindList> InventoryDataList = new List<InventoryQuickFindList>();

            using (var Ctx = new MelvinixDataContext())
            {
                InventoryDataList = Ctx.Inventories.Where(I => I.Discontinued == false && I.WebActive == false).Select(
                    I => new InventoryQuickFindList
                    {
                        PartNumber = I.PartNumber,
                        Description = I.Description,
                        Barcode = I.Barcode,
                        OnOrderQty = (double)I.OnOrderQty,
                        OnHandQty = (double)I.OnHandQty,
                        StandardCost = (double)I.StandardCost,
                        UnitPrice = (double)I.UnitPrice,
                        LastReceivedCost = (double)I.LastReceivedCost,
                        SpecialPrice = (double)I.SpecialPrice,
                        ConsOHQty = (double)I.ConsOHQty
                    }).ToList();
            }
            return InventoryDataList;
        }

        /// <summary>
        /// Joins each goods-received line to its header by GRV number. It keeps the lines for the
        /// part whose header delivery date is on or after FromDate, including that date.
        /// </summary>
        public static List<ItemAnalysis> GetItemGRVAnalysis(string PartNumber, DateTime FromDate)
        {
            List<ItemAnalysis> Lst = new List<ItemAnalysis>();
            using (var Ctx = new MelvinixDataContext())
            {
                var Query = from T in Ctx.GRVLines
                            join B in Ctx.GRVHeaders on T.GRVNumber equals B.GRVNumber
                            where T.PartNumber == PartNumber && B.DeliveryDate >= FromDate
                            select new ItemAnalysis
                            {
                                // Every row is labelled GRV, and only Qty1 carries the received
                                // quantity. The other quantities and both on-hand figures are
                                // zero, and Division is the line's warehouse with spaces trimmed.
                                TransType = "GRV",
                                TransDate = (DateTime)B.DeliveryDate,
                                TransNo = T.GRVNumber,
                                CustSuppNo = B.SupplierNumber,
                                Consignment = (bool)B.IsConsignment,
                                PartNumber = T.PartNumber,
                                Description = T.Description,
                                Division = T.Warehouse.Trim(),
                                Qty1 = (double)T.Qty,
                                Qty2 = 0,
                                Qty3 = 0,
                                OHQty = 0,
                                ConsOHQty = 0
                            };
                // The query runs here, while the context is still open.
                Lst = Query.ToList();
            }
            return Lst;
        }

    }
}
