/*
 * Builds ItemAnalysis rows for one item from two sources: credit-note lines joined to their
 * headers, and InventoryTransaction rows read from a date onward. For a master item, the
 * adjustment query is preceded by a roll-up. First, duplicate variant stock-take rows are deleted
 * in a separate data context, which commits on its own. Then variant transactions are grouped and
 * written as summary rows on the master part number through the caller's context. Because that
 * roll-up runs first, the rows it writes are picked up by the adjustment query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data.SqlClient;
using MelvinixDataLib;
using System.Globalization;

namespace MiraLin
{
    public partial class Inventories
    {
        // Stock Credited --
        public static List<ItemAnalysis> GetItemCreditAnalysis(string Partnumber, string Alias, DateTime FromDate)
        {
            // Returned unchanged, and so empty, when no credit line matches.
            List<ItemAnalysis> Results = new List<ItemAnalysis>();

            using (MelvinixDataContext dbe = new MelvinixDataContext())
            {
                // Only lines whose alias matches exactly are included, and the header date is
                // compared with its time part, so credits earlier on the FromDate day are
                // excluded.
                Results = (
                        from T in dbe.CreditNoteLines
                        join B in dbe.CreditNoteHeaders on T.CreditNoteNumber equals B.CreditNoteNumber
                        where T.PartNumber == Partnumber
                        && B.CreditNoteDate >= FromDate
                        && T.AliasItemcode == Alias
                        select new ItemAnalysis
                        {
                            // Only Qty1 carries the credited quantity; the other quantity columns
                            // are always zero.
                            TransType = "CRED",
                            TransDate = (DateTime)B.CreditNoteDate,
                            TransNo = T.CreditNoteNumber,
                            CustSuppNo = B.CustomerNumber,
                            Consignment = false,
                            PartNumber = T.PartNumber,
                            Description = T.Description,
                            Division = T.Warehouse.Trim(),
                            Qty1 = (double)T.Quantity,
                            Qty2 = 0.00,
                            Qty3 = 0.00,
                            OHQty = 0.00,
                            ConsOHQty = 0.00
                        }
                        ).ToList();
            }

            return Results;
        }

        // Stock Adjustments --
        public static List<ItemAnalysis> GetItemAdjAnalysis(string Partnumber, DateTime FromDate, bool IsMasterAlias)
        {
            List<ItemAnalysis> Results = new List<ItemAnalysis>();

            using (MelvinixDataContext dbe = new MelvinixDataContext())
            {
                // Any failure in the updates, the roll-up or the query reaches the caller; changes
                // already submitted by the roll-up stay in the database.
                try
                {
                    // These updates cover the whole table, not just this part, so the later
                    // (double) cast of UnitCostPrice in the roll-up finds a value.
                    dbe.ExecuteCommand("UPDATE InventoryTransaction SET UnitCostPrice = 0 WHERE UnitCostPrice IS NULL");//just incase
                    dbe.ExecuteCommand("UPDATE InventoryTransaction SET UnitSellingPrice = 0 WHERE UnitSellingPrice IS NULL");

                    // The roll-up must run before the query below so the summary rows it writes on
                    // the master part number are included.
                    if (IsMasterAlias) {
                        CheckMasterToAliasInventoryTransaction(dbe, Partnumber);
                    }

                    // DateTime is stored as text and converted here; comparing the Date parts
                    // counts every transaction on the FromDate day.
                    Results = (
                                from T in dbe.InventoryTransactions
                                where T.PartNumber == Partnumber
                                && Convert.ToDateTime(T.DateTime).Date >= FromDate.Date
                                select new ItemAnalysis
                                {
                                    // TransNo holds the transaction type, CustSuppNo the user and
                                    // Description the reason; IsChange is true when a QtyAfter
                                    // value is stored.
                                    TransType = "ADJ",
                                    TransDate = DateTime.Parse(T.DateTime),
                                    TransNo = T.TransactionType,
                                    CustSuppNo = T.User,
                                    Consignment = false,
                                    PartNumber = T.PartNumber,
                                    Description = T.Reason,
                                    Division = T.Warehouse.Trim(),
                                    Qty1 = (double)T.Quantity,
                                    IsChange = T.QtyAfter != null,
                                    Qty2 = 0.00,
                                    Qty3 = 0.00,
                                    OHQty = 0.00,
                                    ConsOHQty = 0.00
                                }
                               ).ToList();
                }
                catch (Exception)
                {
                    throw;
                }
            }

            return Results;
        }

        /// <summary>
        /// Reads and writes through the caller's context, after the duplicate cleanup has committed
        /// in its own context.
        /// </summary>
        public static void CheckMasterToAliasInventoryTransaction(MelvinixDataContext db, string Partnumber) {
            DeleteDuplicateInventoryTransactionEntries(Partnumber);

            // Variants are part numbers that begin with the master number plus "-"; ordering by ID
            // descending makes the first element the newest row.
            var resultData = (from X in db.InventoryTransactions
                             where X.PartNumber.StartsWith(Partnumber + "-") &&
                             X.PartNumber != Partnumber
                             orderby X.ID descending
                             select X).ToList();

            if (resultData.Count > 0) {
                // The date of the newest variant row becomes the date of every summary row
                // inserted below.
                var dt = Convert.ToDateTime(resultData[0].DateTime).Date;

                // One group per transaction number, reason, trimmed warehouse and QtyAfter
                // presence, so variants counted in the same stock-take at one warehouse are summed
                // together.
                var stockTakesGrouped = resultData
                    .GroupBy(x => new { x.TransactionNumber, x.Reason, Warehouse = x.Warehouse.TrimEnd(), IsChange = x.QtyAfter != null })
                        .Select(g => new
                        {
                            g.Key.TransactionNumber,
                            g.Key.Reason,
                            g.Key.Warehouse,
                            g.Key.IsChange,
                            Transactions = g.ToList()
                        }).ToList();

                foreach (var item in stockTakesGrouped)
                {
                    {
                        double sumPartialQty = Convert.ToDouble(item.Transactions.Sum(x => x.Quantity));
                        // For change groups, each variant contributes only its highest-ID
                        // QtyAfter: variant A rows with 5 then 7, plus variant B with 3, give 10;
                        // other groups get null.
                        double? sumPartialAfterQty = item.IsChange ? item.Transactions.GroupBy(x => x.PartNumber).Sum(a => a.OrderByDescending(x => x.ID).First().QtyAfter) : null;

                        // Looks for a master row with the same key, using the trimmed warehouse
                        // value.
                        var exists = db.InventoryTransactions.Where(x => x.PartNumber == Partnumber
                        && x.TransactionNumber == item.TransactionNumber
                        && x.Reason == item.Reason
                        && x.Warehouse == item.Warehouse
                        && (x.QtyAfter != null) == item.IsChange
                        ).FirstOrDefault();

                        if (exists != null && item.IsChange)
                        {
                            // An existing change row is rewritten only when a total differs; an
                            // existing row without QtyAfter is never updated.
                            if (exists.Quantity == sumPartialQty && exists.QtyAfter == sumPartialAfterQty) continue;

                            exists.Quantity = sumPartialQty;
                            exists.QtyAfter = sumPartialAfterQty;
                            // Each group is committed separately, so a failure later in the loop
                            // keeps earlier groups' changes.
                            db.SubmitChanges();
                        }
                        else if (exists == null)
                        {
                            // Invariant culture keeps the month abbreviation independent of the
                            // machine's culture; the cost price is taken from the group's first
                            // row, and the selling price is always zero.
                            var newEntry = new InventoryTransaction
                            {
                                DateTime = dt.ToString("MMM dd yyyy", CultureInfo.InvariantCulture),
                                PartNumber = Partnumber,
                                Posted = false,
                                Quantity = sumPartialQty,
                                QtyAfter = sumPartialAfterQty,
                                Reason = item.Reason,
                                TransactionNumber = item.TransactionNumber,
                                TransactionType = "STOCKTAKE",
                                UnitCostPrice = (double)item.Transactions[0].UnitCostPrice,
                                UnitSellingPrice = 0.00,
                                User = item.Transactions[0].User,
                                Warehouse = item.Warehouse
                            };

                            db.InventoryTransactions.InsertOnSubmit(newEntry);
                            db.SubmitChanges();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses its own context and commits at once, so the caller's later queries see the cleaned
        /// table.
        /// </summary>
        public static void DeleteDuplicateInventoryTransactionEntries(string PartNumber) {
            using (var dbe = new MelvinixDataContext())
            {
                // Only variant STOCKTAKE rows without a QtyAfter value are candidates.
                var oddCases = (from T in dbe.InventoryTransactions
                                where T.TransactionType == "STOCKTAKE" && T.PartNumber.StartsWith(PartNumber + "-") && T.QtyAfter == null
                                select T).ToList();

                // Keeps the first row of each reason, warehouse, transaction and part group in
                // query order and deletes the rest; three identical rows lose two.
                var entriesToDelete = oddCases
                        .GroupBy(x => new { x.Reason, Warehouse = x.Warehouse.TrimEnd(), x.TransactionNumber, x.PartNumber })
                        .SelectMany(g => g.Skip(1))
                        .ToList();

                if (entriesToDelete.Any())
                {
                    dbe.InventoryTransactions.DeleteAllOnSubmit(entriesToDelete);
                    dbe.SubmitChanges(); 
                }
            }
        }
    }
}
