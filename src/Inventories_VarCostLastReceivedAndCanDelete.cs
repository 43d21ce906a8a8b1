/*
 * Works out the first-in, first-out cost of dispatching a quantity from cost batches and writes
 * the reduced batch quantities back. It also stamps stocked items and their aliases with their
 * latest goods-received delivery date, and lists stock items that no transaction line references.
 * Each method opens its own data context, so the methods share no state and can be called in any
 * order. Most part-number comparisons ignore case and outer spaces by upper-casing and trimming
 * both sides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelvinixDataLib;
using System.Linq.Expressions;

namespace MiraLin
{
    public partial class Inventories
    {
        /// <summary>
        /// Returns a two-element array: [0] is the summed cost of the quantity taken and [1] is the
        /// part of Quantity the batches could not cover. When externalConn is given, the context
        /// runs on that connection instead of the default one.
        /// </summary>
        public static double[] GetInvVarCostCost(String PartNumber, Decimal Quantity, System.Data.SqlClient.SqlConnection externalConn = null)
        {
            double[] retVals = new double[2];
            using (MelvinixDataContext db = (externalConn != null) ? new MelvinixDataContext(externalConn) : new MelvinixDataContext())
            {
                List<InventoryVarCost> invList = new List<InventoryVarCost>();

                // Only batches with stock left are loaded, oldest DateReceived first, so the loop
                // below consumes stock first-in, first-out.
                invList = db.InventoryVarCosts.Where(x => x.PartNumber.ToUpper().Trim() == PartNumber.ToUpper().Trim() && x.Quantity > 0)
                    .OrderBy(x => x.DateReceived)
                    .ToList();

                // Calculate Total Stock Qty locally
                decimal availableQty = invList.Sum(x => x.Quantity);

                Decimal QtyToDispatch = Quantity; // The quantity you want to deduct
                double totalCost = 0;

                // Iterate through the in-memory list and apply changes directly to the objects
                foreach (var stockItem in invList)
                {
                    // Example: batches of 10 at 2.0 and 5 at 3.0 with Quantity 12. The first batch
                    // is emptied (cost 20, 2 still to dispatch), and the second drops to 3 (cost
                    // +6), giving [26, 0].
                    if (QtyToDispatch >= stockItem.Quantity)
                    {
                        // If we can totally wipe this batch
                        totalCost += (double)stockItem.Quantity * stockItem.ActualCost;

                        QtyToDispatch -= stockItem.Quantity;
                        // The tracked entity is set to zero rather than deleted; SubmitChanges
                        // writes that back, and the Quantity > 0 filter skips the batch on later
                        // calls.
                        stockItem.Quantity = 0; // Set local object to 0
                    }
                    else
                    {
                        // Partial take: the batch keeps the rest and the loop stops, so newer
                        // batches are left untouched.
                        stockItem.Quantity = stockItem.Quantity - QtyToDispatch;
                        totalCost += (double)QtyToDispatch * stockItem.ActualCost;
                        QtyToDispatch = 0;
                        break;
                    }
                }

                // One SubmitChanges persists every batch change made in the loop; if stock runs
                // short, all loaded batches have been set to zero by this point.
                db.SubmitChanges();

                retVals[0] = totalCost;
                // Non-zero only when Quantity exceeds the total of the loaded batches. For
                // example, 20 against 10 + 5 returns 5, and the cost covers only the 15 found.
                retVals[1] = (double)QtyToDispatch;
            }
            return retVals;
        }
            
        /// <summary>
        /// Sets LastReceivedDate from the newest GRV header DeliveryDate for every item with stock
        /// on hand that is not a non-stock item. For aliased items, it updates each stocked alias
        /// instead of the item.
        /// </summary>
        public static void UpdateLastReceivedDate()
        {
            using (MelvinixDataContext db = new MelvinixDataContext())
            {
                // The item list is materialised first, so the later queries and SubmitChanges
                // calls run against a context with no open reader. A true LotSize sends the item
                // down the alias path; a null counts as false.
                foreach (var item in db.Inventories.Where(x => x.OnHandQty > 0 && x.NonStockItem == false).Select(x => new LRDUpdate { ItemCode = x.PartNumber, IsAlias = x.LotSize ?? false }).ToList())
                {
                    try
                    {
                        if (item.IsAlias)
                        {
                            // Only aliases with stock on hand are visited, and each one looks up
                            // GRV lines that match both the part number and that alias.
                            foreach (var Aitem in db.InventoryAlias.Where(x => x.Itemcode == item.ItemCode && x.OnHandQty > 0).Select(x => x.Alias).ToList())
                            {
                                DateTime? lastDelivery;
                                // Sorting by newest delivery date first makes FirstOrDefault
                                // return the latest date. It is null when no GRV line matches, and
                                // the row is then left unchanged.
                                lastDelivery = db.GRVLines.Where(x => x.PartNumber.ToUpper().Trim() == item.ItemCode && x.AliasItemcode.ToUpper().Trim()==Aitem.ToUpper().Trim()).OrderByDescending(x=>x.GRVHeader.DeliveryDate).Select(x=>x.GRVHeader.DeliveryDate).FirstOrDefault();
                                InventoryAlia itm = db.InventoryAlias.Where(x => x.Itemcode == item.ItemCode && x.Alias.ToUpper().Trim() == Aitem.ToUpper().Trim()).FirstOrDefault();
                                if (itm != null && lastDelivery != null)
                                {
                                    itm.LastReceivedDate = ((DateTime)lastDelivery);
                                    // Changes are saved row by row, so updates made before a later
                                    // failure stay saved.
                                    db.SubmitChanges();
                                }
                            }
                        }
                        else
                        {
                            DateTime? lastDelivery;
                            lastDelivery = db.GRVLines.Where(x => x.PartNumber.ToUpper().Trim() == item.ItemCode).OrderByDescending(x => x.GRVHeader.DeliveryDate).Select(x => x.GRVHeader.DeliveryDate).FirstOrDefault();
                            Inventory itm = db.Inventories.Where(x => x.PartNumber == item.ItemCode).FirstOrDefault();
                            if (itm != null && lastDelivery != null)
                            {
                                itm.LastReceivedDate = ((DateTime)lastDelivery);
                                db.SubmitChanges();
                            }
                        }
                    }
                    catch { throw; }
                }
            }
        }

        /// <summary>
        /// Lists items matching the filters whose part number appears in none of seven line tables:
        /// CCV, credit note, GRV, invoice, order, IBT transfer and supplier invoice. A filter of
        /// "*" or "" applies no restriction.
        /// </summary>
        public static List<CanDelete> GetCanDeleteInventoryOLD(string Group, string Type, string Brand)
        {
            List<CanDelete> retVal = new List<CanDelete>();
            using (MelvinixDataContext db = new MelvinixDataContext())
            {
                CanDelete del = new CanDelete();

                // Starts from an always-true predicate. Each non-wildcard filter ANDs on one
                // comparison that ignores case and outer spaces.
                Expression<Func<Inventory, bool>> InventOptions = PredicateBuilder.True<Inventory>();
                if (Group != "*" && Group != "")
                {
                    InventOptions = InventOptions.And(I => I.InventoryGroup.ToUpper().Trim() == Group.ToUpper().Trim());
                }//getin
                if (Type != "*" && Type != "")
                {
                    InventOptions = InventOptions.And(I => I.InventoryType.ToUpper().Trim() == Type.ToUpper().Trim());
                }//gettn
                if (Brand != "*" && Brand != "")
                {
                    InventOptions = InventOptions.And(I => I.InventoryCategory.ToUpper().Trim() == Brand.ToUpper().Trim());
                }//getcn
                foreach (var Invent in db.Inventories.Where(InventOptions)
                    .Select(Invent => Invent).ToList())
                {
                    // Each check runs only when the previous one found nothing, so an item used
                    // anywhere stops at the first table that holds it; an unused item costs seven
                    // queries.
                    if (!db.CCVLines.Any(x=>x.PartNumber.ToUpper().Trim()==Invent.PartNumber.ToUpper().Trim()))
                    {
                        if (!db.CreditNoteLines.Any(x => x.PartNumber.ToUpper().Trim() == Invent.PartNumber.ToUpper().Trim()))
                        {
                            if (!db.GRVLines.Any(x => x.PartNumber.ToUpper().Trim() == Invent.PartNumber.ToUpper().Trim()))
                            {
                                if (!db.InvoiceLines.Any(x => x.PartNumber.ToUpper().Trim() == Invent.PartNumber.ToUpper().Trim()))
                                {
                                    if (!db.OrderLines.Any(x => x.PartNumber.ToUpper().Trim() == Invent.PartNumber.ToUpper().Trim()))
                                    {
                                        if (!db.TransfersIBTLines.Any(x => x.PartNumber.ToUpper().Trim() == Invent.PartNumber.ToUpper().Trim()))
                                        {
                                            if (!db.SupplierInvoiceLines.Any(x => x.PartNumber.ToUpper().Trim() == Invent.PartNumber.ToUpper().Trim()))
                                            {
                                                del = new CanDelete();
                                                del.PartNumber = Invent.PartNumber;
                                                del.Desc = Invent.Description;
                                                del.Barcode = Invent.Barcode;
                                                // A null on-hand, cost or price counts as 0, and
                                                // a null LotSize as false.
                                                del.OH = (double)(Invent.OnHandQty ?? 0);
                                                del.ConsOH = Invent.ConsOHQty;
                                                del.Cost = (double)(Invent.LastReceivedCost ?? 0);
                                                del.Selling = (double)(Invent.UnitPrice ?? 0);
                                                del.InvGroup = Invent.InventoryGroup;
                                                del.InvType = Invent.InventoryType;
                                                del.CreateDate = Invent.DateFromWeb;
                                                del.LastActionDate = Invent.LastActionDate;
                                                del.IsAlias = Invent.LotSize ?? false;
                                                retVal.Add(del);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Applies the same filters as GetCanDeleteInventoryOLD and builds the same CanDelete rows.
        /// It also counts parts in stock takes, stock-take scans, not-counted lists and inventory
        /// transactions as used, and tests usage with one set lookup per item.
        /// </summary>
        public static List<CanDelete> GetCanDeleteInventory(string Group, string Type, string Brand)
        {
            using (MelvinixDataContext db = new MelvinixDataContext())
            {
                // Filters are normalised once in memory, so a null filter behaves like an empty
                // one and the query compares against values already upper-cased and trimmed.
                string groupNorm = Group?.ToUpper().Trim();
                string typeNorm = Type?.ToUpper().Trim();
                string brandNorm = Brand?.ToUpper().Trim();

                Expression<Func<Inventory, bool>> InventOptions = PredicateBuilder.True<Inventory>();
                if (!string.IsNullOrWhiteSpace(groupNorm) && groupNorm != "*")
                {
                    InventOptions = InventOptions.And(i => i.InventoryGroup.ToUpper().Trim() == groupNorm);
                }
                if (!string.IsNullOrWhiteSpace(typeNorm) && typeNorm != "*")
                {
                    InventOptions = InventOptions.And(i => i.InventoryType.ToUpper().Trim() == typeNorm);
                }
                if (!string.IsNullOrWhiteSpace(brandNorm) && brandNorm != "*")
                {
                    InventOptions = InventOptions.And(i => i.InventoryCategory.ToUpper().Trim() == brandNorm);
                }

                var inventoryItems = db.Inventories.Where(InventOptions).ToList();

                // Holds every part number referenced by any of the eleven sources, normalised the
                // same way as the items; the set drops duplicates so each test below is a hash
                // lookup.
                var usedParts = new HashSet<string>(
                    db.CCVLines.Select(x => x.PartNumber.ToUpper().Trim())
                        .Concat(db.CreditNoteLines.Select(x => x.PartNumber.ToUpper().Trim()))
                        .Concat(db.GRVLines.Select(x => x.PartNumber.ToUpper().Trim()))
                        .Concat(db.InvoiceLines.Select(x => x.PartNumber.ToUpper().Trim()))
                        .Concat(db.OrderLines.Select(x => x.PartNumber.ToUpper().Trim()))
                        .Concat(db.TransfersIBTLines.Select(x => x.PartNumber.ToUpper().Trim()))
                        .Concat(db.StockTakes.Select(x => x.PartNumber.ToUpper().Trim()))
                        .Concat(db.StockTakeQs.Select(x => x.ScannedItemcode.ToUpper().Trim()))
                        .Concat(db.StocktakeNotCounteds.Select(x => x.PartNumber.ToUpper().Trim()))
                        .Concat(db.InventoryTransactions.Select(x => x.PartNumber.ToUpper().Trim()))
                        .Concat(db.SupplierInvoiceLines.Select(x => x.PartNumber.ToUpper().Trim())));

                // The parallel filter only reads usedParts. Without AsOrdered, PLINQ does not keep
                // the result order the same as the item order.
                return inventoryItems
                    .AsParallel()
                    .Where(item => !usedParts.Contains(item.PartNumber.ToUpper().Trim()))
                    .Select(item => new CanDelete
                    {
                        PartNumber = item.PartNumber,
                        Desc = item.Description,
                        Barcode = item.Barcode,
                        OH = (double)(item.OnHandQty ?? 0),
                        ConsOH = item.ConsOHQty,
                        Cost = (double)(item.LastReceivedCost ?? 0),
                        Selling = (double)(item.UnitPrice ?? 0),
                        InvGroup = item.InventoryGroup,
                        InvType = item.InventoryType,
                        CreateDate = item.DateFromWeb,
                        LastActionDate = item.LastActionDate,
                        IsAlias = item.LotSize ?? false
                    })
                    .ToList();
            }
        }
    }
}
