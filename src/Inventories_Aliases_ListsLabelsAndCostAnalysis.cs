/*
 * Keeps item-variant (alias) stock rows consistent and builds read-only report lists over a LINQ
 * to SQL database. Every method opens its own short-lived MelvinixDataContext, so nothing is shared
 * between calls, and each change is submitted or executed at once. Methods that alter alias
 * warehouse rows then call RecalcItemFromAliases, so the parent item's figures are rebuilt from
 * its aliases. The warehouse move and removal also write an audit entry. The label, cost-analysis
 * and alias-list methods only read, and their text filters skip a criterion when it is "*" or
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using MelvinixDataLib;

namespace MiraLin
{
    public partial class Inventories
    {
        /// <summary>
        /// Makes every warehouse row of each alias of ItemCode carry the alias's own OnHandQty and
        /// ConsOnHandQty. An alias with no warehouse row first gets one, and the parent item is
        /// recalculated at the end.
        /// </summary>
        public static void UpdateAllAliasOH(string ItemCode)
        {
            using (MelvinixDataContext MyDB = new MelvinixDataContext())
            {
                var myItems = new List<InventoryAlia>();
                myItems = (from x in MyDB.InventoryAlias where x.Itemcode == ItemCode select x).ToList();
                foreach (var item in myItems)
                {
                    // An alias with no warehouse rows gets one in the item's warehouse from
                    // GetItemWarehouse, seeded with the alias quantities. It is submitted at once,
                    // before the sync loop below.
                    if (item.InventoryAliasWarehouses.Count == 0)
                    {
                        InventoryAliasWarehouse aWarehouse = new InventoryAliasWarehouse();
                        aWarehouse.Alias = item.Alias;
                        aWarehouse.ConsOnHandQty = item.ConsOnHandQty;
                        aWarehouse.OnHandQty = item.OnHandQty;
                        aWarehouse.WareHouse = InventoryDLLINQ.GetItemWarehouse(ItemCode);
                        MyDB.InventoryAliasWarehouses.InsertOnSubmit(aWarehouse);
                        MyDB.SubmitChanges();
                    }
                    // Only rows whose OnHandQty or ConsOnHandQty differs are rewritten. ToList
                    // snapshots the rows so that editing them does not disturb the enumeration.
                    foreach (var itemW in item.InventoryAliasWarehouses.Where(wr => wr.OnHandQty != item.OnHandQty || wr.ConsOnHandQty != item.ConsOnHandQty).ToList())
                    {
                        var myWH = new InventoryAliasWarehouse();
                        // The row is fetched again by ID in the same context, so the edit goes to
                        // the tracked entity. Each row is submitted separately.
                        myWH = (from x in MyDB.InventoryAliasWarehouses where x.ID == itemW.ID select x).FirstOrDefault();
                        myWH.OnHandQty = item.OnHandQty;
                        myWH.ConsOnHandQty = item.ConsOnHandQty;
                        MyDB.SubmitChanges();
                    }
                }
            }
            // Runs after the context is disposed, so the recalculation sees every per-row submit
            // above.
            MelvinixDataLib.InventoryAliasDL.RecalcItemFromAliases(ItemCode, "Inventories");
        }

        /// <summary>
        /// Moves an alias's warehouse rows from Warehouse to NewWarehouse, logs the move, then
        /// recalculates the parent item. Transaction lines are not touched here;
        /// ChangeAliasWHAllTransactions does that.
        /// </summary>
        public static void ChangeAliasWH(string AliasItemcode, string Warehouse, string NewWarehouse)
        {
            MelvinixDataLib.AuditTrail AuditTrail = new MelvinixDataLib.AuditTrail();
            using (MelvinixDataContext MyDB = new MelvinixDataContext())
            {
                // ExecuteCommand sends the {n} placeholders as SQL parameters and runs
                // immediately, outside SubmitChanges. The stored warehouse is trimmed in SQL and
                // the arguments in C#, so a stored "  MAIN " matches "MAIN". The alias is matched
                // exactly, untrimmed.
                MyDB.ExecuteCommand(@"UPDATE InventoryAliasWarehouse SET WareHouse = {0} WHERE Alias = {1} AND LTRIM(RTRIM(WareHouse)) = {2}", NewWarehouse.Trim(), AliasItemcode, Warehouse.Trim());
                // The entry is logged whether or not any row matched, since the update count is
                // not read.
                AuditTrail.Log(DateTime.Now, melvinix.PubClass.PUserName, MelvinixDataLib.AuditTrail.FunctionType.Inventory,
                    MelvinixDataLib.AuditTrail.ActionType.ChangeAliasWarehouse, AliasItemcode, MelvinixDataLib.AuditTrail.ObjectType.Alias, AliasItemcode, Warehouse.Trim(), NewWarehouse.Trim(), "Change Alias Warehouse");
                // The parent item code comes from the alias row. If no alias matches, null is
                // passed on to the recalculation.
                var itemcode = (from x in MyDB.InventoryAlias where x.Alias == AliasItemcode select x.Itemcode).FirstOrDefault();
                MelvinixDataLib.InventoryAliasDL.RecalcItemFromAliases(itemcode, "Change Alias Warehouse");
            }
        }
        /// <summary>
        /// Rewrites the warehouse on every transaction-line table for the alias, matching the
        /// stored warehouse exactly against the trimmed argument. Unlike ChangeAliasWH, stored
        /// padding is not trimmed, so padded values will not match. It writes no audit entry,
        /// leaves InventoryAliasWarehouse alone and does not recalculate the item.
        /// </summary>
        public static void ChangeAliasWHAllTransactions(string AliasItemcode, string Warehouse, string NewWarehouse)
        {
            using (MelvinixDataContext MyDB = new MelvinixDataContext())
            {
                MyDB.ExecuteCommand(@"UPDATE GRVLine SET Warehouse = {0} WHERE AliasItemcode = {1} AND Warehouse = {2}", NewWarehouse.Trim(), AliasItemcode, Warehouse.Trim());
                MyDB.ExecuteCommand(@"UPDATE CCVLine SET WareHouse = {0} WHERE AliasItemcode = {1} AND WareHouse = {2}", NewWarehouse.Trim(), AliasItemcode, Warehouse.Trim());
                MyDB.ExecuteCommand(@"UPDATE InvoiceLine SET Warehouse = {0} WHERE AliasItemcode = {1} AND Warehouse = {2}", NewWarehouse.Trim(), AliasItemcode, Warehouse.Trim());
                MyDB.ExecuteCommand(@"UPDATE CreditNoteLine SET Warehouse = {0} WHERE AliasItemcode = {1} AND Warehouse = {2}", NewWarehouse.Trim(), AliasItemcode, Warehouse.Trim());
                MyDB.ExecuteCommand(@"UPDATE TransfersIBTLines SET Warehouse = {0} WHERE AliasItemcode = {1} AND Warehouse = {2}", NewWarehouse.Trim(), AliasItemcode, Warehouse.Trim());
                // InventoryTransaction has no alias column here, so its PartNumber is matched
                // against the alias code.
                MyDB.ExecuteCommand(@"UPDATE InventoryTransaction SET Warehouse = {0} WHERE PartNumber = {1} AND Warehouse = {2}", NewWarehouse.Trim(), AliasItemcode, Warehouse.Trim());
            }
        }

        /// <summary>
        /// Deletes the alias's row for one warehouse, recalculates the parent item, and only then
        /// writes the audit entry. Stored warehouse values are trimmed in SQL, as in ChangeAliasWH.
        /// </summary>
        public static void RemoveAliasesWarehouse(string AliasItemcode, string WareHouseFrom)
        {
            MelvinixDataLib.AuditTrail AuditTrail = new MelvinixDataLib.AuditTrail();
            using (MelvinixDataContext MyDB = new MelvinixDataContext())
            {
                MyDB.ExecuteCommand(@"DELETE FROM InventoryAliasWarehouse WHERE Alias = {0} AND LTRIM(RTRIM(WareHouse)) = {1}", AliasItemcode, WareHouseFrom.Trim());
                var itemcode = (from x in MyDB.InventoryAlias where x.Alias == AliasItemcode select x.Itemcode).FirstOrDefault();
                MelvinixDataLib.InventoryAliasDL.RecalcItemFromAliases(itemcode, "Remove Alias Warehouse");
                AuditTrail.Log(DateTime.Now, melvinix.PubClass.PUserName, MelvinixDataLib.AuditTrail.FunctionType.Inventory,
                    MelvinixDataLib.AuditTrail.ActionType.RemoveAliasFromWarehouse, AliasItemcode, MelvinixDataLib.AuditTrail.ObjectType.Alias, AliasItemcode, WareHouseFrom.Trim(), "", "Remove Alias Warehouse");
            }
        }

        /// <summary>
        /// Looks up a single alias by its Alias column, despite the parameter name, and returns
        /// null when none matches. MasterItemCode is filled with the argument itself, not the row's
        /// Itemcode. Description and Qty come back empty and zero.
        /// </summary>
        public static InventoryAliasList GetAlias(string Itemcode)
        {
            using (MelvinixDataContext MyDB = new MelvinixDataContext())
            {
                return (from x in MyDB.InventoryAlias
                        where x.Alias == Itemcode
                        select new InventoryAliasList
                        {
                            Alias = x.Alias,
                            AliasBarcode = x.AliasBarcode,
                            Colour = x.Colour,
                            Size = x.Size,
                            CurrentOnHand = x.OnHandQty,
                            CurrentConsOnHand = x.ConsOnHandQty,
                            Description = "",
                            MasterItemCode = Itemcode,
                            Qty = 0
                        }).FirstOrDefault();
            }
        }

        /// <summary>
        /// Builds one label per line of the goods-received note, read in GLineID order, skipping
        /// non-stock items. Alias lines take their code, barcode, on-hand, cost and selling price
        /// from the alias lookups. Other lines take them from the item.
        /// </summary>
        public static List<GRVLabelPrint> GetGRVLabelPrintList(string GRVNumber)
        {
            var qryGRV = new List<GRVLabelPrint>();
            using (MelvinixDataContext MyDB = new MelvinixDataContext())
            {
                foreach (var item in (from x in MyDB.GRVLines where x.GRVNumber == GRVNumber orderby x.GLineID select x).ToList())
                {
                    if (!InventoryDLLINQ.IsNonStockInvItem(item.PartNumber))
                    {
                        GRVLabelPrint aa = new GRVLabelPrint();
                        // Each alias branch is taken only when IsAlias compares equal to true.
                        aa.ItemCode = item.IsAlias == true ? item.AliasItemcode : item.PartNumber;
                        aa.Barcode = item.IsAlias == true ? GetAliasInventoryBarcode(item.AliasItemcode) : InventoryDL.GetItemBarcode(item.PartNumber);
                        aa.Description = item.Description;
                        aa.Qty = (double)item.Qty;
                        aa.OnHand = item.IsAlias == true ? GetAliasInventoryOnHand(item.AliasItemcode) : InventoryDL.GetInventoryOHQty(item.PartNumber);
                        aa.Cost = item.IsAlias == true ? GetAliasCost(item.AliasItemcode) : (double)InventoryDLLINQ.GetLastReceivedCostInventory(item.PartNumber);
                        aa.SellingPrice = item.IsAlias == true ? GetAliasSelling(item.AliasItemcode) : InventoryDL.GetInventoryCurrentUnitPrice(item.PartNumber);
                        // The special price is always read for the master PartNumber, even on
                        // alias lines.
                        aa.SpecialPrice = InventoryDL.GetInventoryCurrentSpecialPrice(item.PartNumber);
                        aa.TAX = item.TAX;
                        // With TAX above zero, the selling price is treated as tax-inclusive and
                        // the tax is stripped before comparing with cost. Example: selling 115,
                        // TAX 15, cost 80 gives 115/1.15 = 100, then (100-80)/80*100 = 25.00.
                        // Without tax, selling 100 and cost 80 also gives 25.00. A zero cost
                        // yields an infinite or NaN markup, not an exception, because the division
                        // is done in double.
                        aa.Markup = aa.TAX > 0 ? Math.Round((((double)aa.SellingPrice / ((aa.TAX / 100) + 1) - Convert.ToDouble(aa.Cost)) / Convert.ToDouble(aa.Cost) * 100), 2) :
                            (Math.Round((((double)aa.SellingPrice - Convert.ToDouble(aa.Cost)) / Convert.ToDouble(aa.Cost) * 100), 2));
                        aa.IsSerialItem = InventoryDL.IsSerialInvItem(item.PartNumber);
                        aa.IsAlias = item.IsAlias;
                        aa.MasterItemCode = item.PartNumber;
                        aa.Colour = item.Colour;
                        aa.Size = item.Size;
                        qryGRV.Add(aa);
                    }
                }
            }
            // OrderBy is stable, so lines with the same master and item code keep their GLineID
            // order.
            return qryGRV.OrderBy(x => x.MasterItemCode).ThenBy(x => x.ItemCode).ToList();
        }

        /// <summary>
        /// For each matching item, reads transaction totals since FromDate twice: once normal and
        /// once consignment (last argument true). From these it derives the expected on-hand. The
        /// join to warehouse rows yields one row per matching warehouse row; an item in two
        /// warehouses is the same tracked object each time, so Distinct keeps it once.
        /// </summary>
        public static List<ItemQtyCostAnalysis> AnalizeInventoryCost(DateTime FromDate, string Division, string Group, string Type, string Brand)
        {
            var itemList = new List<ItemQtyCostAnalysis>();
            using (MelvinixDataContext MyDB = new MelvinixDataContext())
            {
                // Predicates start as always-true and are narrowed with And. Division filters
                // warehouse rows, while Group, Type and Brand filter items. All comparisons are
                // case-insensitive on trimmed text.
                Expression<Func<Inventory, bool>> whereInvPredicate = PredicateBuilder.True<Inventory>();
                Expression<Func<InventoryWarehouse, bool>> whereWHPredicate = PredicateBuilder.True<InventoryWarehouse>();
                if (Division != "*" && Division != "")
                    whereWHPredicate = whereWHPredicate.And(I => I.WareHouse.ToUpper().Trim() == Division.ToUpper().Trim());
                if (Group != "*" && Group != "")
                    whereInvPredicate = whereInvPredicate.And(I => I.InventoryGroup.ToUpper().Trim() == Group.ToUpper().Trim());
                if (Type != "*" && Type != "")
                    whereInvPredicate = whereInvPredicate.And(I => I.InventoryType.ToUpper().Trim() == Type.ToUpper().Trim());
                if (Brand != "*" && Brand != "")
                    whereInvPredicate = whereInvPredicate.And(I => I.InventoryCategory.ToUpper().Trim() == Brand.ToUpper().Trim());
                // Web-active items are always excluded.
                whereInvPredicate = whereInvPredicate.And(I => I.WebActive == false);
                foreach (var item in (from Invent in MyDB.Inventories.Where(whereInvPredicate)
                                      join InvWH in MyDB.InventoryWarehouses.Where(whereWHPredicate)
                                      on Invent.PartNumber equals InvWH.PartNumber
                                      select Invent).ToList().Distinct())
                {
                    var qtyArr = new double[5];
                    var qtyArrCons = new double[5];
                    qtyArr = InventoryDLLINQ.GetTransactionQuantities(FromDate, item.PartNumber, false, "NA", false, "", false);
                    qtyArrCons = InventoryDLLINQ.GetTransactionQuantities(FromDate, item.PartNumber, false, "NA", false, "", true);
                    ItemQtyCostAnalysis aItem = new ItemQtyCostAnalysis();
                    aItem.PartNumber = item.PartNumber;
                    aItem.Description = item.Description;
                    aItem.CurrentOHQty = item.OnHandQty ?? 0;
                    aItem.CurrentConsOHQty = item.ConsOHQty;
                    aItem.CurrentLRC = item.LastReceivedCost ?? 0;
                    aItem.CurrentSelling = item.UnitPrice ?? 0;
                    // The array positions used here are 0 invoices, 1 CCV, 2 GRV, 3 credits and 4
                    // IBT, in both arrays.
                    aItem.TotalGVRQty = qtyArr[2];
                    aItem.TotalGVRConsQty = qtyArrCons[2];
                    aItem.AvgCost = InventoryDLLINQ.GetItemWeightedCost(item.PartNumber);
                    aItem.TotalCCVQty = qtyArr[1];
                    aItem.TotalCCVConsQty = qtyArrCons[1];
                    aItem.TotalIBTQty = qtyArr[4];
                    aItem.TotalIBTConsQty = qtyArrCons[4];
                    aItem.TotalInvoiceQty = qtyArr[0];
                    aItem.TotalInvoiceConsQty = qtyArrCons[0];
                    aItem.TotalCreditQty = qtyArr[3];
                    aItem.TotalCreditConsQty = qtyArrCons[3];
                    // Example: GRV 50 + credits 2 - CCV 5 - IBT 10 - invoices 30 gives 7.
                    aItem.ExpectedOHQty = aItem.TotalGVRQty + aItem.TotalCreditQty - aItem.TotalCCVQty - aItem.TotalIBTQty - aItem.TotalInvoiceQty;
                    aItem.ExpectedConsOHQty = aItem.TotalGVRConsQty + aItem.TotalCreditConsQty - aItem.TotalCCVConsQty - aItem.TotalIBTConsQty - aItem.TotalInvoiceConsQty;
                    // The variance, LRC adjustment and GP fields are returned as zero.
                    aItem.VarOHQty = 0;
                    aItem.VarConsOHQty = 0;
                    aItem.LRCAdjust = 0;
                    aItem.GPPerc = 0;
                    itemList.Add(aItem);
                }
            }
            return itemList;
        }

        /// <summary>
        /// Lists lot-size, non-web items with their own on-hand and the count and summed on-hand of
        /// their aliases. Division keeps the items with a warehouse row there. The whole projection
        /// runs as one SQL query.
        /// </summary>
        public static List<AliasItemList> GetAliasItemList(string Division, string Group, string Type, string Brand)
        {
            var tempList = new List<AliasItemList>();
            using (MelvinixDataContext MyDB = new MelvinixDataContext())
            {
                Expression<Func<Inventory, bool>> whereInvPredicate = PredicateBuilder.True<Inventory>();
                // Only items with LotSize set are listed.
                whereInvPredicate = whereInvPredicate.And(I => I.LotSize == true);
                if (Division != "*" && Division != "")
                    whereInvPredicate = whereInvPredicate.And(I => I.InventoryWarehouses.Any(W => W.WareHouse.ToUpper().Trim() == Division.ToUpper().Trim()));
                if (Group != "*" && Group != "")
                    whereInvPredicate = whereInvPredicate.And(I => I.InventoryGroup.ToUpper().Trim() == Group.ToUpper().Trim());
                if (Type != "*" && Type != "")
                    whereInvPredicate = whereInvPredicate.And(I => I.InventoryType.ToUpper().Trim() == Type.ToUpper().Trim());
                if (Brand != "*" && Brand != "")
                    whereInvPredicate = whereInvPredicate.And(I => I.InventoryCategory.ToUpper().Trim() == Brand.ToUpper().Trim());
                whereInvPredicate = whereInvPredicate.And(I => I.WebActive == false);
                // Any query failure reaches the caller.
                try
                {
                    tempList = ((from x in MyDB.Inventories.Where(whereInvPredicate)
                                 select new AliasItemList
                                 {
                                     PartNumber = (x.PartNumber == null ? "NA" : x.PartNumber),
                                     Description = (x.Description == null ? "NA" : x.Description),
                                     CurrentOHQty = x.OnHandQty ?? 0,
                                     CurrentConsOHQty = x.ConsOHQty,
                                     AliasItemCount = x.InventoryAlias.Count == 0 ? 0 : x.InventoryAlias.Count,
                                     AliasOH = x.InventoryAlias.Count == 0 ? 0 : x.InventoryAlias.Sum(a => a.OnHandQty),
                                     AliasConsOH = x.InventoryAlias.Count == 0 ? 0 : x.InventoryAlias.Sum(a => a.ConsOnHandQty)
                                 }).OrderBy(x => x.PartNumber)).ToList();
                }
                catch (Exception)
                {
                    throw;
                }

            }
            return tempList;
        }

        /// <summary>
        /// Uses the same filters as GetAliasItemList but works in memory. It lists only items that
        /// have at least one alias with no warehouse row. Aliases and their warehouse rows load
        /// lazily, one query per item and per alias.
        /// </summary>
        public static List<AliasItemList> GetAliasItemListNoWareHouse(string Division, string Group, string Type, string Brand)
        {
            var tempList = new List<AliasItemList>();
            using (MelvinixDataContext MyDB = new MelvinixDataContext())
            {
                Expression<Func<Inventory, bool>> whereInvPredicate = PredicateBuilder.True<Inventory>();
                whereInvPredicate = whereInvPredicate.And(I => I.LotSize == true);
                if (Division != "*" && Division != "")
                    whereInvPredicate = whereInvPredicate.And(I => I.InventoryWarehouses.Any(W => W.WareHouse.ToUpper().Trim() == Division.ToUpper().Trim()));
                if (Group != "*" && Group != "")
                    whereInvPredicate = whereInvPredicate.And(I => I.InventoryGroup.ToUpper().Trim() == Group.ToUpper().Trim());
                if (Type != "*" && Type != "")
                    whereInvPredicate = whereInvPredicate.And(I => I.InventoryType.ToUpper().Trim() == Type.ToUpper().Trim());
                if (Brand != "*" && Brand != "")
                    whereInvPredicate = whereInvPredicate.And(I => I.InventoryCategory.ToUpper().Trim() == Brand.ToUpper().Trim());
                whereInvPredicate = whereInvPredicate.And(I => I.WebActive == false);
                // If anything throws mid-loop, the error reaches the caller.
                try
                {
                    var qInv = new List<Inventory>();
                    qInv = (from x in MyDB.Inventories.Where(whereInvPredicate) select x).ToList();
                    foreach (var inv in qInv)
                    {
                        foreach (var item in inv.InventoryAlias)
                        {
                            if (item.InventoryAliasWarehouses.Count == 0)
                            {
                                AliasItemList aItem = new AliasItemList();
                                aItem.PartNumber = inv.PartNumber == null ? "NA" : inv.PartNumber;
                                aItem.Description = inv.Description == null ? "NA" : inv.Description;
                                // A null on-hand quantity counts as 0.
                                var myOH = inv.OnHandQty ?? 0;
                                aItem.CurrentOHQty = myOH;
                                aItem.CurrentConsOHQty = inv.ConsOHQty;
                                aItem.AliasItemCount = inv.InventoryAlias.Count == 0 ? 0 : inv.InventoryAlias.Count;
                                aItem.AliasOH = inv.InventoryAlias.Count == 0 ? 0 : inv.InventoryAlias.Sum(a => a.OnHandQty);
                                aItem.AliasConsOH = inv.InventoryAlias.Count == 0 ? 0 : inv.InventoryAlias.Sum(a => a.ConsOnHandQty);
                                tempList.Add(aItem);
                                // Stops at the first alias without a warehouse row, so each item
                                // is listed at most once.
                                break;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    throw;
                }

            }
            return tempList;
        }
    }
}
