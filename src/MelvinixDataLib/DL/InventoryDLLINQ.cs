/*
 * LINQ readers of stock item facts and of an item's movement totals since a date.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelvinixDataLib
{
    public static class InventoryDLLINQ
    {
        /// <summary>
        /// True when the item is kept as a master of aliases (LotSize set).
        /// </summary>
        public static bool IsItemAlias(string PartNumber)
        {
            using (var db = new MelvinixDataContext())
                return db.Inventories.Any(x => x.PartNumber == PartNumber && x.LotSize == true);
        }

        public static bool IsNonStockInvItem(string PartNumber)
        {
            using (var db = new MelvinixDataContext())
                return db.Inventories.Any(x => x.PartNumber == PartNumber && x.NonStockItem == true);
        }

        public static string GetItemDescription(string PartNumber)
        {
            using (var db = new MelvinixDataContext())
                return db.Inventories.Where(x => x.PartNumber == PartNumber).Select(x => x.Description).FirstOrDefault();
        }

        public static double? GetLastReceivedCostInventory(string PartNumber)
        {
            using (var db = new MelvinixDataContext())
                return db.Inventories.Where(x => x.PartNumber == PartNumber).Select(x => x.LastReceivedCost).FirstOrDefault();
        }

        /// <summary>
        /// The warehouse of the item's first warehouse row, or null when it has none.
        /// </summary>
        public static string GetItemWarehouse(string PartNumber)
        {
            using (var db = new MelvinixDataContext())
                return db.InventoryWarehouses.Where(x => x.PartNumber == PartNumber).Select(x => x.WareHouse).FirstOrDefault();
        }

        /// <summary>
        /// The item's received cost weighted by quantity over its GRV lines: GRVs of 10 at 5.00
        /// and 30 at 7.00 give 6.50. No receipts give 0.
        /// </summary>
        public static double GetItemWeightedCost(string PartNumber)
        {
            using (var db = new MelvinixDataContext())
            {
                var lines = db.GRVLines.Where(x => x.PartNumber == PartNumber && x.Qty > 0).Select(x => new { Qty = x.Qty ?? 0, Price = x.Price ?? 0 }).ToList();
                double qty = lines.Sum(x => x.Qty);
                return qty == 0 ? 0 : lines.Sum(x => x.Qty * x.Price) / qty;
            }
        }

        class Movement
        {
            public int Slot;
            public string Alias;
            public string Warehouse;
            public double Own;
            public double Cons;
        }

        /// <summary>
        /// Totals of the item's movements from FromDate on, counted as the movement analysis
        /// counts them: [0] closed invoices, [1] closed CCVs, [2] GRVs, [3] credit notes and [4]
        /// processed IBTs. Own stock is given, or consignment stock when IsCons is set. IsAlias
        /// keeps the lines of AliasItemcode only, IsWarehouse those of Warehouse only.
        /// </summary>
        public static double[] GetTransactionQuantities(DateTime FromDate, string PartNumber, bool IsAlias, string AliasItemcode,
            bool IsWarehouse, string Warehouse, bool IsCons)
        {
            var moves = new List<Movement>();
            using (var db = new MelvinixDataContext())
            {
                moves.AddRange(from T in db.InvoiceLines
                               join B in db.InvoiceHeaders on T.InvoiceNumber equals B.InvoiceNumber
                               where T.PartNumber == PartNumber && B.TransactionClosed == true && B.Cancelled == false && B.ClosedDate >= FromDate
                               select new Movement { Slot = 0, Alias = T.AliasItemcode, Warehouse = T.Warehouse,
                                   Own = (T.ConsQty ?? 0) == 0 ? T.Quantity ?? 0 : T.InvQty ?? 0, Cons = T.ConsQty ?? 0 });
                moves.AddRange(from T in db.CCVLines
                               join B in db.CCVHeaders on T.CCVNumber equals B.CCVNumber
                               where T.PartNumber == PartNumber && B.CCVDate >= FromDate && B.TransactionClosed == true && B.DISPNotePrinted == false
                               select new Movement { Slot = 1, Alias = T.AliasItemcode, Warehouse = T.WareHouse,
                                   Own = B.IsConsignment ? 0 : T.Quantity, Cons = B.IsConsignment ? T.Quantity : 0 });
                moves.AddRange(from T in db.GRVLines
                               join B in db.GRVHeaders on T.GRVNumber equals B.GRVNumber
                               where T.PartNumber == PartNumber && B.DeliveryDate >= FromDate
                               select new Movement { Slot = 2, Alias = T.AliasItemcode, Warehouse = T.Warehouse,
                                   Own = B.IsConsignment == true ? 0 : T.Qty ?? 0, Cons = B.IsConsignment == true ? T.Qty ?? 0 : 0 });
                moves.AddRange(from T in db.CreditNoteLines
                               join B in db.CreditNoteHeaders on T.CreditNoteNumber equals B.CreditNoteNumber
                               where T.PartNumber == PartNumber && B.CreditNoteDate >= FromDate
                               select new Movement { Slot = 3, Alias = T.AliasItemcode, Warehouse = T.Warehouse, Own = T.Quantity ?? 0 });
                moves.AddRange(from T in db.TransfersIBTLines
                               join B in db.TransfersIBTHeaders on T.IBTNumber equals B.IBTNumber
                               where T.PartNumber == PartNumber && B.IBTDate >= FromDate && B.TransactionCancelled == false && B.TransactionClosed == true && B.Processed == true
                               select new Movement { Slot = 4, Alias = T.AliasItemcode, Warehouse = T.Warehouse,
                                   Own = T.OHTransQty ?? 0, Cons = T.ConsTransQty ?? 0 });
            }
            var totals = new double[5];
            foreach (var m in moves.Where(m => (!IsAlias || m.Alias == AliasItemcode) &&
                                               (!IsWarehouse || (m.Warehouse ?? "").Trim() == Warehouse.Trim())))
                totals[m.Slot] += IsCons ? m.Cons : m.Own;
            return totals;
        }
    }
}
