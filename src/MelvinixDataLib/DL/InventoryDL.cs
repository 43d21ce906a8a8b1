/*
 * Reads single figures of a stock item, keeps the item's on-hand in step with its warehouse rows,
 * and writes stock adjustment rows (InventoryTransaction) that the adjustment history and the
 * movement analysis read.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using melvinix;

namespace MelvinixDataLib
{
    public static class InventoryDL
    {
        // One column of the item's row; an unknown item gives the type's default.
        static T Field<T>(string PartNumber, Expression<Func<Inventory, T>> Column)
        {
            using (var db = new MelvinixDataContext())
                return db.Inventories.Where(x => x.PartNumber == PartNumber).Select(Column).FirstOrDefault();
        }

        public static double GetInventoryOHQty(string PartNumber) => Field(PartNumber, x => x.OnHandQty) ?? 0;

        public static string GetItemBarcode(string PartNumber) => Field(PartNumber, x => x.Barcode);

        public static double GetInventoryCurrentUnitPrice(string PartNumber) => Field(PartNumber, x => x.UnitPrice) ?? 0;

        public static double GetInventoryCurrentSpecialPrice(string PartNumber) => Field(PartNumber, x => x.SpecialPrice) ?? 0;

        public static bool IsSerialInvItem(string PartNumber) => Field(PartNumber, x => x.Serialised) == true;

        /// <summary>
        /// Records a change of stock in a warehouse from QtyBefore to QtyAfter: Quantity holds the
        /// difference and QtyAfter the new figure, so the analysis applies it as a delta, to
        /// consignment stock when Reason starts with "Cons". The row is filed under the alias when
        /// AliasItemcode is not "NA", and carries the item's cost and selling price.
        /// </summary>
        public static void InsertStockAdjustment(string Warehouse, string ItemCode, double QtyBefore, double QtyAfter,
            string TransactionType, string AliasItemcode, string Reason)
        {
            using (var db = new MelvinixDataContext())
            {
                var item = db.Inventories.FirstOrDefault(x => x.PartNumber == ItemCode);
                db.InventoryTransactions.InsertOnSubmit(new InventoryTransaction
                {
                    DateTime = DateTime.Now.ToString("MMM dd yyyy", CultureInfo.InvariantCulture),
                    PartNumber = AliasItemcode == "NA" ? ItemCode : AliasItemcode,
                    Posted = false,
                    Quantity = QtyAfter - QtyBefore,
                    QtyAfter = QtyAfter,
                    Reason = Reason,
                    TransactionType = TransactionType,
                    UnitCostPrice = item?.LastReceivedCost ?? 0,
                    UnitSellingPrice = item?.UnitPrice ?? 0,
                    User = PubClass.PUserName,
                    Warehouse = Warehouse
                });
                db.SubmitChanges();
            }
        }

        /// <summary>
        /// Sets the item's OnHandQty to the sum of its warehouse rows; a change is written to the
        /// audit trail with Reason.
        /// </summary>
        public static void UpdateInventoryQtyFromWarehouse(string ItemCode, string Reason, SqlConnection externalConn = null)
        {
            SetFromWarehouses(ItemCode, Reason, externalConn, false);
        }

        /// <summary>
        /// The same for consignment stock: ConsOHQty from the rows' ConsOHQty.
        /// </summary>
        public static void UpdateInventoryQtyFromWarehouseCons(string ItemCode, string Reason, SqlConnection externalConn = null)
        {
            SetFromWarehouses(ItemCode, Reason, externalConn, true);
        }

        static void SetFromWarehouses(string ItemCode, string Reason, SqlConnection externalConn, bool Cons)
        {
            using (var db = externalConn != null ? new MelvinixDataContext(externalConn) : new MelvinixDataContext())
            {
                var item = db.Inventories.FirstOrDefault(x => x.PartNumber == ItemCode);
                if (item == null)
                    return;
                var rows = db.InventoryWarehouses.Where(x => x.PartNumber == ItemCode);
                double qty = (Cons ? rows.Sum(x => (double?)x.ConsOHQty) : rows.Sum(x => x.OnHandQty)) ?? 0;
                double old = Cons ? item.ConsOHQty : item.OnHandQty ?? 0;
                if (qty == old)
                    return;
                if (Cons)
                    item.ConsOHQty = qty;
                else
                    item.OnHandQty = qty;
                db.SubmitChanges();
                new AuditTrail().Log(DateTime.Now, PubClass.PUserName, AuditTrail.FunctionType.INVENTORY, AuditTrail.ActionType.Change_Stock,
                    ItemCode, AuditTrail.ObjectType.Stock, Cons ? "ConsOHQty" : "OnHandQty", old.ToString(), qty.ToString(), Reason, externalConn);
            }
        }
    }
}
