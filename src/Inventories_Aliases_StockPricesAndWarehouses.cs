/*
 * Reads and writes stock, cost and selling price for items and their aliases across warehouses,
 * keeping per-warehouse alias rows, alias totals and item-level totals in step. Most methods open
 * their own MelvinixDataContext. Methods that take externalConn run their commands on the caller's
 * connection instead, so a caller can chain several of them. Alias quantities are kept per
 * warehouse in InventoryAliasWarehouse, and UpdateAliasOH, UpdateAliasConsOH and
 * UpdateItemWarehouseFromAliases roll these up into alias and item totals. GetItemWarehouseStock
 * snapshots the per-warehouse item stock before a change, and RecordWarehouseStockChanges compares
 * that snapshot with the current stock afterwards to write adjustment entries.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MelvinixDataLib;
using melvinix;

namespace MiraLin
{
    /// <summary>
    /// Provides inventory management and alias stock operations.
    /// Methods with an optional externalConn parameter can participate
    /// in a caller's transaction by using that connection.
    /// </summary>
    public partial class Inventories
    {
        #region Alias Stock Updates (support transaction propagation)

        /// <summary>
        /// Increments ConsOnHandQty, sets LastReceivedDate for an alias and ensures the
        /// warehouse row exists. Pass externalConn to share a transaction.
        /// </summary>
        public static void UpdateAliasConsOHReceived(string AliasItemcode, double Qty, string Warehouse, SqlConnection externalConn = null)
        {
            // Uses the caller's connection when one is given; otherwise a fresh default context is
            // opened and disposed here.
            using (MelvinixDataContext invcon = externalConn != null
                ? new MelvinixDataContext(externalConn)
                : new MelvinixDataContext())
            {
                // Adds the quantity to the alias-level consigned total without checking that the
                // alias row exists, so an unknown alias changes nothing here. ExecuteCommand sends
                // the {n} placeholders as SQL parameters.
                invcon.ExecuteCommand("UPDATE InventoryAlias SET ConsOnHandQty = ConsOnHandQty + {0}, LastReceivedDate = GETDATE() WHERE Alias = {1}",
                    Qty, AliasItemcode);

                // Creates a zeroed warehouse row only when the alias is at most 50 characters long
                // and no row exists yet for that alias and trimmed warehouse. For a longer alias
                // no row is created, and the next update then matches nothing.
                invcon.ExecuteCommand("IF LEN({0}) <= 50 AND NOT EXISTS (SELECT 1 FROM InventoryAliasWarehouse WHERE Alias = {0} AND WareHouse = {1}) INSERT INTO InventoryAliasWarehouse (Alias, OnHandQty, ConsOnHandQty, WareHouse) VALUES ({0}, 0, 0, {1})",
                    AliasItemcode, Warehouse.Trim());

                // Runs after the insert so that the warehouse row normally exists. With Qty 3 on a
                // newly created row, ConsOnHandQty goes from 0 to 3.
                invcon.ExecuteCommand("UPDATE InventoryAliasWarehouse SET ConsOnHandQty = ConsOnHandQty + {0} WHERE Alias = {1} AND WareHouse = {2}",
                    Qty, AliasItemcode, Warehouse.Trim());
            }
        }

        /// <summary>
        /// Decrements consigned stock for an alias.
        /// Delegates to InventoryAliasDL and supports transaction propagation via externalConn.
        /// </summary>
        public static bool UpdateAliasConsOHOUT(string aliasItemCode, double qty, string warehouse, SqlConnection externalConn = null)
        {
            // Returns whatever InventoryAliasDL reports and passes the connection through
            // unchanged.
            return InventoryAliasDL.UpdateAliasConsOHOUT(aliasItemCode, qty, warehouse, externalConn);
        }

        #endregion

        /// <summary>
        /// Returns null when no alias row matches. If several rows share the alias, the first one
        /// the database returns is used.
        /// </summary>
        public static string GetAliasInventoryItemCode(string AliasItemcode)
        {
            string StrReturn;
            using (MelvinixDataContext invcon = new MelvinixDataContext())
            {
                StrReturn = (from c in invcon.InventoryAlias
                             where c.Alias == AliasItemcode
                             select c.Itemcode).FirstOrDefault();
            }
            return StrReturn;
        }

        public static string GetAliasInventoryBarcode(string AliasItemcode)
        {
            string StrReturn;
            using (MelvinixDataContext invcon = new MelvinixDataContext())
            {
                StrReturn = (from c in invcon.InventoryAlias
                             where c.Alias == AliasItemcode
                             select c.AliasBarcode).FirstOrDefault();
            }
            return StrReturn;
        }

        /// <summary>
        /// Because the value is a double, FirstOrDefault yields 0 for a missing alias, so a missing
        /// alias cannot be told apart from zero stock.
        /// </summary>
        public static double GetAliasInventoryOnHand(string AliasItemcode)
        {
            double DouReturn;
            using (MelvinixDataContext invcon = new MelvinixDataContext())
            {
                DouReturn = (from c in invcon.InventoryAlias
                             where c.Alias == AliasItemcode
                             select c.OnHandQty).FirstOrDefault();
            }
            return DouReturn;
        }
        /// <summary>
        /// Trims the stored warehouse and the argument before comparing them, so "WH1 " matches
        /// "WH1". Returns 0 when there is no row.
        /// </summary>
        public static double GetAliasInventoryWHOnHand(string AliasItemcode, string Warehouse, SqlConnection externalConn = null)
        {
            double DouReturn;
            using (MelvinixDataContext invcon = externalConn != null ? new MelvinixDataContext(externalConn) : new MelvinixDataContext())
            {
                DouReturn = (from c in invcon.InventoryAliasWarehouses
                             where c.Alias == AliasItemcode && c.WareHouse.Trim() == Warehouse.Trim()
                             select c.OnHandQty).FirstOrDefault();
            }
            return DouReturn;
        }

        public static double GetAliasInventoryConsOnHand(string AliasItemcode)
        {
            double DouReturn;
            using (MelvinixDataContext invcon = new MelvinixDataContext())
            {
                DouReturn = (from c in invcon.InventoryAlias
                             where c.Alias == AliasItemcode
                             select c.ConsOnHandQty).FirstOrDefault();
            }
            return DouReturn;
        }

        /// <summary>
        /// Returns own plus consigned stock for the item. For example, ConsOHQty 4 and OnHandQty 6
        /// give 10, and a missing item gives 0.
        /// </summary>
        public static double GetItemInventoryAllOnHand(string Itemcode)
        {
            double DouReturn;
            using (MelvinixDataContext invcon = new MelvinixDataContext())
            {
                DouReturn = (from c in invcon.Inventories
                             where c.PartNumber == Itemcode
                             select ((double)c.ConsOHQty + (double)c.OnHandQty)).FirstOrDefault();
            }
            return DouReturn;
        }

        public static double GetAliasInventoryWHConsOnHand(string AliasItemcode, string Warehouse, SqlConnection externalConn = null)
        {
            double DouReturn;
            using (MelvinixDataContext invcon = externalConn != null ? new MelvinixDataContext(externalConn) : new MelvinixDataContext())
            {
                DouReturn = (from c in invcon.InventoryAliasWarehouses
                             where c.Alias == AliasItemcode && c.WareHouse.Trim() == Warehouse.Trim()
                             select c.ConsOnHandQty).FirstOrDefault();
            }
            return DouReturn;
        }

        /// <summary>
        /// Returns the OnHandQty of the order line only when the order number, part number and
        /// alias all match, and 0 otherwise.
        /// </summary>
        public static double GetGRVPOLineOnHand(string PONumber, string ItemCode, string AliasItemcode)
        {
            double DouReturn;
            using (MelvinixDataContext invcon = new MelvinixDataContext())
            {
                DouReturn = (from c in invcon.OrderLines
                             where c.AliasItemcode == AliasItemcode && c.PartNumber == ItemCode && c.OrderNumber == PONumber
                             select c.OnHandQty).FirstOrDefault();
            }
            return DouReturn;
        }

        /// <summary>
        /// Returns 0 when the alias has no row.
        /// </summary>
        public static double GetAliasSelling(string AliasItemcode)
        {
            double DouReturn;
            using (MelvinixDataContext invcon = new MelvinixDataContext())
            {
                DouReturn = (from c in invcon.InventoryAlias
                             where c.Alias == AliasItemcode
                             select c.AltSelling).FirstOrDefault();
            }
            return DouReturn;
        }
        /// <summary>
        /// Returns 0 when the alias has no row.
        /// </summary>
        public static double GetAliasCost(string AliasItemcode)
        {
            double DouReturn;
            using (MelvinixDataContext invcon = new MelvinixDataContext())
            {
                DouReturn = (from c in invcon.InventoryAlias
                             where c.Alias == AliasItemcode
                             select c.AltCost).FirstOrDefault();
            }
            return DouReturn;
        }

        /// <summary>
        /// Besides storing the price, this sets SellingChanged to 1 and writes an audit entry with
        /// the new price as the new value. It always opens its own context and cannot join a
        /// caller's connection.
        /// </summary>
        public static void SetAliasSelling(string AliasItemcode, double NewSelling)
        {
            using (MelvinixDataContext invcon = new MelvinixDataContext())
            {
                invcon.ExecuteCommand("UPDATE InventoryAlias SET AltSelling = {0}, SellingChanged = 1 WHERE Alias = {1}", NewSelling, AliasItemcode);
                /*Loging log Writing*/
                Loging.Log(DateTime.Now, PubClass.PUserName, AuditTrail.FunctionType.INVENTORY, AuditTrail.ActionType.Update, AliasItemcode, AuditTrail.ObjectType.ALIAS, "FromGRV", "", NewSelling.ToString(), "GRV", null);
            }
        }
        /// <summary>
        /// Overwrites AltCost only. Unlike SetAliasSelling it sets no flag and writes no audit
        /// entry, and an unknown alias updates nothing.
        /// </summary>
        public static void SetAliasCost(string AliasItemcode, double NewCost, SqlConnection externalConn = null)
        {
            using (MelvinixDataContext invcon = externalConn != null
                ? new MelvinixDataContext(externalConn)
                : new MelvinixDataContext())
            {
                invcon.ExecuteCommand("UPDATE InventoryAlias SET AltCost = {0} WHERE Alias = {1}",
                    NewCost, AliasItemcode);
            }
        }

        /// <summary>
        /// The {0} placeholder is used twice, so LastReceivedCost and StandardCost both receive the
        /// same value.
        /// </summary>
        public static void SetInventoryCost(string Itemcode, double NewCost)
        {
            using (MelvinixDataContext invcon = new MelvinixDataContext())
            {
                invcon.ExecuteCommand("UPDATE Inventory SET LastReceivedCost = {0}, StandardCost = {0} WHERE PartNumber = {1}", NewCost, Itemcode);
            }
        }

        /// <summary>
        /// Makes sure every alias of the item has a row in the given warehouse. Missing rows are
        /// created with zero own and consigned stock, and existing rows are left as they are.
        /// </summary>
        public static void AddAliasesToWarehouse(string ItemCode, string WareHouse)
        {
            AuditTrail Loging = new AuditTrail();
            using (MelvinixDataContext invcon = new MelvinixDataContext())
            {
                List<InventoryAlia> Inv = new List<InventoryAlia>();
                Inv = (from inv in invcon.InventoryAlias where inv.Itemcode == ItemCode select inv).ToList();
                foreach (InventoryAlia InvAlias in Inv)
                {
                    // Compares trimmed warehouse names, so a stored "WH1 " counts as already
                    // present for "WH1".
                    if (!(from i in invcon.InventoryAliasWarehouses where i.Alias == InvAlias.Alias && i.WareHouse.Trim() == WareHouse.Trim() select i).Any())
                    {
                        InventoryAliasWarehouse Alias = new InventoryAliasWarehouse();
                        Alias.Alias = InvAlias.Alias;
                        Alias.ConsOnHandQty = 0;
                        Alias.OnHandQty = 0;
                        Alias.WareHouse = WareHouse.Trim();
                        invcon.InventoryAliasWarehouses.InsertOnSubmit(Alias);
                        // Submits each new row on its own, before its audit entry. If a later
                        // alias fails, the rows inserted earlier stay in place.
                        invcon.SubmitChanges();
                        Loging.Log(DateTime.Now, PubClass.PUserName, AuditTrail.FunctionType.INVENTORY, AuditTrail.ActionType.Change_Stock, InvAlias.Alias, AuditTrail.ObjectType.Stock, InvAlias.Alias, "", WareHouse, "Inv Alias WH");
                    }
                }
            }
        }

        /// <summary>
        /// For each alias of the item that has a row in WareHouseFrom, moves its own and consigned
        /// stock into WareHouseTo and then deletes the source row. Aliases with no source row are
        /// skipped, and so is every alias when both warehouses are the same once trimmed. Alias
        /// totals are not recalculated, because the quantities only change warehouse.
        /// </summary>
        public static void RemoveAliasesFromWarehouse(string ItemCode, string WareHouseFrom, string WareHouseTo)
        {
            AuditTrail Loging = new AuditTrail();
            using (MelvinixDataContext invcon = new MelvinixDataContext())
            {
                List<InventoryAlia> Inv = new List<InventoryAlia>();
                Inv = (from inv in invcon.InventoryAlias where inv.Itemcode == ItemCode select inv).ToList();

                foreach (InventoryAlia InvAlias in Inv)
                {
                    InventoryAliasWarehouse AliasWH = new InventoryAliasWarehouse();
                    AliasWH = (from i in invcon.InventoryAliasWarehouses where i.Alias == InvAlias.Alias && i.WareHouse.Trim() == WareHouseFrom.Trim() select i).FirstOrDefault();
                    if (AliasWH != null && WareHouseFrom.Trim().ToUpper() != WareHouseTo.Trim().ToUpper())
                    {
                        // If the target has no row, the source quantities are copied into a new
                        // row. Otherwise they are added to the existing target row.
                        if (!(from i in invcon.InventoryAliasWarehouses where i.Alias == InvAlias.Alias && i.WareHouse.Trim() == WareHouseTo.Trim() select i).Any())
                        {
                            InventoryAliasWarehouse Al = new InventoryAliasWarehouse();
                            Al.Alias = InvAlias.Alias;
                            Al.ConsOnHandQty = AliasWH.ConsOnHandQty;
                            Al.OnHandQty = AliasWH.OnHandQty;
                            Al.WareHouse = WareHouseTo.Trim();
                            invcon.InventoryAliasWarehouses.InsertOnSubmit(Al);
                            invcon.SubmitChanges();
                            Loging.Log(DateTime.Now, PubClass.PUserName, AuditTrail.FunctionType.INVENTORY, AuditTrail.ActionType.Change_Stock, InvAlias.Alias, AuditTrail.ObjectType.Stock, InvAlias.Alias, "", WareHouseTo, "Change Alias Warehouse");
                        }
                        else
                        {
                            InventoryAliasWarehouse Al = new InventoryAliasWarehouse();
                            Al = (from i in invcon.InventoryAliasWarehouses where i.Alias == InvAlias.Alias && i.WareHouse.Trim() == WareHouseTo.Trim() select i).FirstOrDefault();
                            // For example, a source row with 5 own and 2 consigned and a target
                            // row with 3 and 1 leave the target at 8 own and 3 consigned.
                            Al.ConsOnHandQty = Al.ConsOnHandQty + AliasWH.ConsOnHandQty;
                            Al.OnHandQty = Al.OnHandQty + AliasWH.OnHandQty;
                            invcon.SubmitChanges();
                        }
                        // Runs only after the target row has been saved, and uses the source row's
                        // stored warehouse value, untrimmed. A newly created target row gets two
                        // audit entries: one for the new stock row and one for the move.
                        invcon.ExecuteCommand("DELETE FROM InventoryAliasWarehouse WHERE Alias = {0} AND WareHouse = {1}", AliasWH.Alias, AliasWH.WareHouse);
                        Loging.Log(DateTime.Now, PubClass.PUserName, AuditTrail.FunctionType.INVENTORY, AuditTrail.ActionType.Change_Warehouse, InvAlias.Alias, AuditTrail.ObjectType.Stock, InvAlias.Alias, WareHouseFrom, WareHouseTo, "Inv Alias Warehouse");
                    }
                }
            }
        }
        /// <summary>
        /// Returns a dictionary of warehouse code -> (OnHand, ConsOH) for the specified item.
        /// </summary>
        public static Dictionary<string, Tuple<double, double>> GetItemWarehouseStock(string itemCode)
        {
            // Loads all warehouse rows for the item and groups them by trimmed warehouse code,
            // with a null code treated as an empty string. Rows such as "A" and "A " are therefore
            // summed into one entry, and null quantities count as 0.
            using (MelvinixDataContext invcon = new MelvinixDataContext())
            {
                return (from r in invcon.InventoryWarehouses
                        where r.PartNumber == itemCode
                        select r).ToList()
                    .GroupBy(x => (x.WareHouse ?? "").Trim())
                    .ToDictionary(g => g.Key,
                        g => Tuple.Create(
                            g.Sum(x => x.OnHandQty ?? 0),
                            g.Sum(x => (double?)x.ConsOHQty ?? 0)));
            }
        }

        /// <summary>
        /// Convenience wrapper: record stock adjustments for all warehouses affected.
        /// </summary>
        public static void RecordWarehouseStockChanges(string itemCode,
            Dictionary<string, Tuple<double, double>> before, string transactionType, string reason)
        {
            // The caller passes a snapshot taken earlier with GetItemWarehouseStock. This reads
            // the current stock again and writes one adjustment per quantity that changed.
            var after = GetItemWarehouseStock(itemCode);
            var zero = Tuple.Create(0.0, 0.0);
            // Takes the union of warehouses so that a warehouse that appeared or disappeared
            // counts as moving from or to zero. For example, before A(10,0) and after A(7,0),
            // B(3,0) give adjustments A 10→7 and B 0→3.
            foreach (string wh in before.Keys.Union(after.Keys))
            {
                Tuple<double, double> comparedBefore;
                if (!before.TryGetValue(wh, out comparedBefore))
                    comparedBefore = zero;

                Tuple<double, double> comparedAfter;
                if (!after.TryGetValue(wh, out comparedAfter))
                    comparedAfter = zero;

                double onHandDelta = comparedAfter.Item1 - comparedBefore.Item1;
                if (onHandDelta != 0)
                    InventoryDL.InsertStockAdjustment(wh, itemCode,
                        comparedBefore.Item1, comparedAfter.Item1, transactionType, "NA", reason);

                // Consigned stock gets its own adjustment, with the reason prefixed by "Cons ". A
                // warehouse where both quantities changed therefore gets two entries.
                double consDelta = comparedAfter.Item2 - comparedBefore.Item2;
                if (consDelta != 0)
                    InventoryDL.InsertStockAdjustment(wh, itemCode,
                        comparedBefore.Item2, comparedAfter.Item2, transactionType, "NA", "Cons " + reason);
            }
        }

        #region Alias Warehouse Stock (externalConn-aware)

        /// <summary>
        /// Returns 0 for both quantities when there is no matching row. Only the argument is
        /// trimmed, so the stored warehouse value must match the trimmed argument exactly.
        /// </summary>
        public static void GetAliasWarehouseStock(string AliasItemcode, string Warehouse, out double OwnQty, out double ConsQty, SqlConnection externalConn = null)
        {
            using (MelvinixDataContext invcon = externalConn != null
                ? new MelvinixDataContext(externalConn)
                : new MelvinixDataContext())
            {
                string WH = Warehouse.Trim();
                var whItem = invcon.InventoryAliasWarehouses
                    .Where(x => x.Alias == AliasItemcode && x.WareHouse == WH)
                    .FirstOrDefault();
                OwnQty = whItem != null ? whItem.OnHandQty : 0;
                ConsQty = whItem != null ? whItem.ConsOnHandQty : 0;
            }
        }

        /// <summary>
        /// Sets the warehouse on-hand quantity to Qty rather than adding to it. It then
        /// recalculates the alias total from all of its warehouse rows, so the total follows even
        /// if no warehouse row matched.
        /// </summary>
        public static void UpdateAliasOH(string AliasItemcode, double Qty, string Warehouse, SqlConnection externalConn = null)
        {
            using (MelvinixDataContext invcon = externalConn != null
                ? new MelvinixDataContext(externalConn)
                : new MelvinixDataContext())
            {
                invcon.ExecuteCommand(
                    "UPDATE InventoryAliasWarehouse SET OnHandQty = {0} WHERE Alias = {1} AND WareHouse = {2}",
                    Qty, AliasItemcode, Warehouse.Trim());
                // For example, warehouses A=4 and B=6, after A is set to 10, give an alias
                // OnHandQty of 16. An alias with no warehouse rows gets 0 because of ISNULL.
                invcon.ExecuteCommand(
                    "UPDATE InventoryAlias SET OnHandQty = (SELECT ISNULL(SUM(OnHandQty), 0) FROM InventoryAliasWarehouse WHERE Alias = {0}) WHERE Alias = {0}",
                    AliasItemcode);
            }
        }

        /// <summary>
        /// Works the same way as UpdateAliasOH, but for consigned stock: it sets the warehouse
        /// value to Qty and then sums all warehouses into the alias ConsOnHandQty.
        /// </summary>
        public static void UpdateAliasConsOH(string AliasItemcode, double Qty, string Warehouse, SqlConnection externalConn = null)
        {
            using (MelvinixDataContext invcon = externalConn != null
                ? new MelvinixDataContext(externalConn)
                : new MelvinixDataContext())
            {
                invcon.ExecuteCommand(
                    "UPDATE InventoryAliasWarehouse SET ConsOnHandQty = {0} WHERE Alias = {1} AND WareHouse = {2}",
                    Qty, AliasItemcode, Warehouse.Trim());
                invcon.ExecuteCommand(
                    "UPDATE InventoryAlias SET ConsOnHandQty = (SELECT ISNULL(SUM(ConsOnHandQty), 0) FROM InventoryAliasWarehouse WHERE Alias = {0}) WHERE Alias = {0}",
                    AliasItemcode);
            }
        }

        #endregion

        /// <summary>
        /// Aggregates alias warehouse stock to inventory warehouse level and updates InventoryWarehouse and Inventory totals.
        /// </summary>
        public static void UpdateItemWarehouseFromAliases(string ItemCode, string Warehouse, string Reason, SqlConnection externalConn)
        {
            // externalConn has no default here and is passed straight to the context, so this
            // method always runs on a connection supplied by the caller.
            using (MelvinixDataContext invcon = new MelvinixDataContext(externalConn))
            {
                // Rebuilds the item's row for this warehouse from the sum over all of its aliases
                // in that warehouse, and stamps DateOHUpdated. Only an existing InventoryWarehouse
                // row is updated, and with no alias rows both quantities become 0.
                invcon.ExecuteCommand(
                    @"UPDATE InventoryWarehouse SET
                        OnHandQty = (SELECT ISNULL(SUM(aw.OnHandQty), 0) FROM InventoryAliasWarehouse aw JOIN InventoryAlias a ON a.Alias = aw.Alias WHERE a.Itemcode = {0} AND aw.WareHouse = {1}),
                        ConsOHQty = (SELECT ISNULL(SUM(aw.ConsOnHandQty), 0) FROM InventoryAliasWarehouse aw JOIN InventoryAlias a ON a.Alias = aw.Alias WHERE a.Itemcode = {0} AND aw.WareHouse = {1}),
                        DateOHUpdated = GETDATE()
                    WHERE PartNumber = {0} AND WareHouse = {1}",
                    ItemCode, Warehouse.Trim());
            }
            // Runs only after the warehouse row has been rewritten, on the same connection and
            // with the same reason, first for own stock and then for consigned stock.
            InventoryDL.UpdateInventoryQtyFromWarehouse(ItemCode, Reason, externalConn);
            InventoryDL.UpdateInventoryQtyFromWarehouseCons(ItemCode, Reason, externalConn);
        }

    }
}
