/*
 * Stock of item aliases: taking stock out of an alias and its warehouse row, and rebuilding the
 * master item's warehouse rows and on-hand figures from its aliases' warehouse rows.
 */
using System.Data.SqlClient;
using System.Linq;

namespace MelvinixDataLib
{
    public static class InventoryAliasDL
    {
        /// <summary>
        /// Lowers the alias's OnHandQty and its warehouse row by Qty, the reverse of
        /// Inventories.UpdateAliasOHReceived. Returns false, changing nothing, for an unknown alias.
        /// </summary>
        public static bool UpdateAliasOHOut(string AliasItemcode, double Qty, string Warehouse, SqlConnection externalConn = null)
        {
            return TakeOut("OnHandQty", AliasItemcode, Qty, Warehouse, externalConn);
        }

        /// <summary>
        /// The same for consigned stock (ConsOnHandQty).
        /// </summary>
        public static bool UpdateAliasConsOHOUT(string AliasItemcode, double Qty, string Warehouse, SqlConnection externalConn = null)
        {
            return TakeOut("ConsOnHandQty", AliasItemcode, Qty, Warehouse, externalConn);
        }

        static bool TakeOut(string Column, string AliasItemcode, double Qty, string Warehouse, SqlConnection externalConn)
        {
            using (var db = externalConn != null ? new MelvinixDataContext(externalConn) : new MelvinixDataContext())
            {
                if (db.ExecuteCommand("UPDATE InventoryAlias SET " + Column + " = " + Column + " - {0} WHERE Alias = {1}", Qty, AliasItemcode) == 0)
                    return false;
                // As on receipt, a missing warehouse row is created first, so it goes below zero.
                db.ExecuteCommand("IF LEN({0}) <= 50 AND NOT EXISTS (SELECT 1 FROM InventoryAliasWarehouse WHERE Alias = {0} AND WareHouse = {1}) " +
                    "INSERT INTO InventoryAliasWarehouse (Alias, OnHandQty, ConsOnHandQty, WareHouse) VALUES ({0}, 0, 0, {1})",
                    AliasItemcode, Warehouse.Trim());
                db.ExecuteCommand("UPDATE InventoryAliasWarehouse SET " + Column + " = " + Column + " - {0} WHERE Alias = {1} AND WareHouse = {2}",
                    Qty, AliasItemcode, Warehouse.Trim());
                return true;
            }
        }

        /// <summary>
        /// Sets each of the item's warehouse rows to the sum of its aliases' rows in that warehouse
        /// (0 where no alias has one), adds a row for a warehouse only the aliases hold, and then
        /// the item's OnHandQty and ConsOHQty from its warehouse rows, auditing a change with Reason.
        /// </summary>
        public static void RecalcItemFromAliases(string ItemCode, string Reason)
        {
            using (var db = new MelvinixDataContext())
            {
                var aliasRows = (from aw in db.InventoryAliasWarehouses
                                 join a in db.InventoryAlias on aw.Alias equals a.Alias
                                 where a.Itemcode == ItemCode
                                 select aw).ToList().ToLookup(x => (x.WareHouse ?? "").Trim());
                var rows = db.InventoryWarehouses.Where(x => x.PartNumber == ItemCode).ToList();
                foreach (var wh in aliasRows.Select(g => g.Key).Where(k => !rows.Any(r => (r.WareHouse ?? "").Trim() == k)).ToList())
                {
                    var row = new InventoryWarehouse { PartNumber = ItemCode, WareHouse = wh };
                    db.InventoryWarehouses.InsertOnSubmit(row);
                    rows.Add(row);
                }
                foreach (var row in rows)
                {
                    var own = aliasRows[(row.WareHouse ?? "").Trim()];
                    row.OnHandQty = own.Sum(x => x.OnHandQty);
                    row.ConsOHQty = own.Sum(x => x.ConsOnHandQty);
                }
                db.SubmitChanges();
            }
            InventoryDL.UpdateInventoryQtyFromWarehouse(ItemCode, Reason);
            InventoryDL.UpdateInventoryQtyFromWarehouseCons(ItemCode, Reason);
        }
    }
}
