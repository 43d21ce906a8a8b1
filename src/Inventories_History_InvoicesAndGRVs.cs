/*
 * Builds two history lists for one part number by joining line tables to their header tables
 * through a LINQ to SQL data context. Each method opens its own context, builds the join and
 * filters as one query, and copies the rows into flat result objects with ToList before the
 * context is disposed, so callers get lists that need no open connection.
 */
using MelvinixDataLib;
using System.Collections.Generic;
using System.Data.Linq.SqlClient;
using System.Linq;

namespace MiraLin
{
    public partial class Inventories
    {

        /// <summary>
        /// Gets a List of all invoice history lines on posted finished documents.
        /// </summary>
        public static List<ItemInvoiceHistory> GetItemInvoiceHistory(string Partnumber)
        {
            // If no rows match, ToList replaces this with an empty list, so the result is never
            // null.
            List<ItemInvoiceHistory> Retval = new List<ItemInvoiceHistory>();
            using (MelvinixDataContext db = new MelvinixDataContext())
            {
                // The join is inner, so invoice lines without a matching header are left out.
                var historyLines = from T in db.InvoiceLines
                                   join B in db.InvoiceHeaders on T.InvoiceNumber equals B.InvoiceNumber
                                   select new { T, B };
                historyLines = historyLines.Where(T => T.T.PartNumber == Partnumber);
                // These Where calls add to the same query, so the part, closed and not-cancelled
                // filters run in the database.
                historyLines = historyLines.Where(B => B.B.TransactionClosed == true);
                historyLines = historyLines.Where(B => B.B.Cancelled == false);
                // The casts expect dates, quantity and price to have values, so a null in any
                // matched row makes the query fail as it is read.
                Retval = historyLines.Select(B => new ItemInvoiceHistory
                {
                    Customer = B.B.CustomerName,
                    InvoiceDate = (System.DateTime)B.B.InvoiceDate,
                    InvoiceNo = B.T.InvoiceNumber,
                    PayDate = (System.DateTime)B.B.ClosedDate,
                    Qty = (double)B.T.Quantity,
                    UnitPrice = (double)B.T.UnitPrice,
                    Warehouse = B.T.Warehouse.Trim()
                }).ToList();
            }
            return Retval;
        }

        public static List<ItemGRVHistory> GetItemGRVHistory(string PartNumber)
        {
            List<ItemGRVHistory> Retval = new List<ItemGRVHistory>();
            using (MelvinixDataContext db = new MelvinixDataContext())
            {
                var historyLines = from T in db.GRVLines
                                   join B in db.GRVHeaders on T.GRVNumber equals B.GRVNumber
                                   select new { T, B };
                // Unlike invoices, goods-received lines are not filtered by status, so every
                // received line for the part is returned.
                historyLines = historyLines.Where(T => T.T.PartNumber == PartNumber);
                // The warehouse is taken from the header here, not the line.
                Retval = historyLines.Select(B => new ItemGRVHistory
                {
                    GRVDate = (System.DateTime)B.B.DeliveryDate,
                    GRVNo = B.T.GRVNumber,
                    OrderNo = B.B.OrderNumber,
                    Price = (double)B.T.Price,
                    Qty = (double)B.T.Qty,
                    Supplier = B.B.SupplierName,
                    Warehouse = B.B.WarehouseShortName.Trim(),
                    Consignment = (bool)B.B.IsConsignment
                }).ToList();
            }
            return Retval;
        }

    }
}
