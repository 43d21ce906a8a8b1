/*
 * Builds an item's movement rows from a start date out of two sources, stock adjustment records
 * and closed inter-branch transfers, each tagged by TransType as "ADJ" or "IBT" so callers can
 * merge them into one list. Each method opens its own data context and fully reads its query
 * before that context is disposed. The adjustment method first writes zero into every null unit
 * cost and selling price across the whole InventoryTransaction table, not just this item's rows,
 * and then calls CheckMasterToAliasInventoryTransaction before reading. OHQty and ConsOHQty are
 * always zero in both methods.
 */
using MelvinixDataLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Remoting.Lifetime;
using System.Security.Cryptography;
using System.Windows.Forms;


namespace MiraLin
{
    public partial class Inventories
    {
        #region Item Analysis

        #region Sub Functions
        //Adj Alias
        public static List<ItemAnalysis> GetItemAdjAliasAnalysis(string PartNumber, string Alias, DateTime FromDate)
        {
            // Starts as an empty list, so no matching rows gives an empty list rather than null.
            var mTransactions = new List<ItemAnalysis>();
            // ToList inside the using block reads the rows before the context is disposed, which a
            // deferred query could not do once the context is gone.
            using (var mCtx = new MelvinixDataContext())
            {
                //Update NUll Cost Price Where NUll
                mCtx.ExecuteCommand("UPDATE InventoryTransaction SET UnitCostPrice = 0 WHERE UnitCostPrice IS NULL");

                //Update NUll Selling Price Where NUll
                mCtx.ExecuteCommand("UPDATE InventoryTransaction SET UnitSellingPrice = 0 WHERE UnitSellingPrice IS NULL");

                // Runs on the same context with the master part number, after the price updates
                // and before the query, so the query sees whatever this call changes.
                CheckMasterToAliasInventoryTransaction(mCtx, PartNumber);

                // The value "NA" means there is no alias, so rows are matched on the master part
                // number; any other value matches rows on the alias instead. Both projections are
                // identical. The date test compares whole days, so FromDate at 10:30 on the 5th
                // still includes a row stamped 08:00 on the 5th. IsChange is true whenever
                // QtyAfter has a value.
                if (Alias == "NA")
                    mTransactions = mCtx.InventoryTransactions.Where(T => T.PartNumber == PartNumber && Convert.ToDateTime(T.DateTime).Date >= FromDate.Date)
                                                              .Select(T => new ItemAnalysis
                                                              {
                                                                  TransType = "ADJ",
                                                                  TransDate = DateTime.Parse(T.DateTime),
                                                                  TransNo = T.TransactionType,
                                                                  CustSuppNo = T.User,
                                                                  Consignment = false,
                                                                  PartNumber = T.PartNumber,
                                                                  Description = T.Reason,
                                                                  Division = T.Warehouse.Trim(),
                                                                  Qty1 = (double)T.Quantity,
                                                                  IsChange = T.QtyAfter == null ? false : true,

                                                                  Qty2 = 0,
                                                                  Qty3 = 0,
                                                                  OHQty = 0,
                                                                  ConsOHQty = 0
                                                              }).ToList();
                else
                    mTransactions = mCtx.InventoryTransactions.Where(T => T.PartNumber == Alias && Convert.ToDateTime(T.DateTime).Date >= FromDate.Date)
                                                              .Select(T => new ItemAnalysis
                                                              {
                                                                  TransType = "ADJ",
                                                                  TransDate = DateTime.Parse(T.DateTime),
                                                                  TransNo = T.TransactionType,
                                                                  CustSuppNo = T.User,
                                                                  Consignment = false,
                                                                  PartNumber = T.PartNumber,
                                                                  Description = T.Reason,
                                                                  Division = T.Warehouse.Trim(),
                                                                  Qty1 = (double)T.Quantity,
                                                                  IsChange = T.QtyAfter == null ? false : true,

                                                                  Qty2 = 0,
                                                                  Qty3 = 0,
                                                                  OHQty = 0,
                                                                  ConsOHQty = 0
                                                              }).ToList();
            }

            // No ordering is applied, so rows come back in whatever order the database returns
            // them.
            return mTransactions;
        }

        //IBT
        public static List<ItemAnalysis> GetItemIBTAnalysis(string Partnumber, DateTime FromDate)
        {
            var mTransactions = new List<ItemAnalysis>();

            // The context is disposed when this block ends, and ToList has already read the rows
            // by then.
            using (var mCtx = new MelvinixDataContext())
            {
                // The inner join drops lines that have no header. Only headers that are not
                // cancelled, are closed and are processed count. IBTDate is compared with the full
                // FromDate including its time, so FromDate at 10:30 excludes a transfer at 09:00
                // on the same day, and a null IBTDate fails the test.
                mTransactions = (from T in mCtx.TransfersIBTLines
                                 join B in mCtx.TransfersIBTHeaders on T.IBTNumber equals B.IBTNumber
                                 where T.PartNumber == Partnumber &&
                                       B.IBTDate >= FromDate &&
                                       B.TransactionCancelled == false &&
                                       B.TransactionClosed == true &&
                                       B.Processed == true
                                 select new ItemAnalysis
                                 {
                                     // Qty1 is the total moved, Qty2 the on-hand part and Qty3 the
                                     // consignment part. For example, OHTransQty 3 and
                                     // ConsTransQty 2 give Qty1 5, Qty2 3, Qty3 2, and Consignment
                                     // true because the consignment part is above zero.
                                     TransType = "IBT",
                                     TransDate = (DateTime)B.IBTDate,
                                     TransNo = T.IBTNumber,
                                     CustSuppNo = B.CustomerNumber,
                                     Consignment = (double)T.ConsTransQty > 0 ? true : false,
                                     PartNumber = T.PartNumber,
                                     Description = T.Description,
                                     Division = T.Warehouse.Trim(),

                                     //Qty
                                     Qty1 = (double)T.OHTransQty + (double)T.ConsTransQty, //Straight add the QTY Items
                                     Qty2 = (double)T.OHTransQty,
                                     Qty3 = (double)T.ConsTransQty,
                                     OHQty = 0,
                                     ConsOHQty = 0
                                 }).ToList();
            }
            // Returns an empty list when no transfer lines match.
            return mTransactions;
        }
        #endregion
        #endregion
    }
}
