/*
 * Two static queries return one part number's history. Each opens its own data context,
 * inner-joins line rows to their header rows on the document number, keeps only lines whose part
 * number equals the argument exactly, and projects each pair into a result object. The two methods
 * share no state and may be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;


namespace MiraLin
{
    public partial class Inventories
    {

        /// <summary>
        /// Lines whose CCVNumber has no matching header are dropped by the inner join. If nothing
        /// matches, the result is an empty list, never null.
        /// </summary>
        public static List<ItemCCVHistory> GetItemCCVHistory(string Partnumber)
        {
            List<ItemCCVHistory> list = new List<ItemCCVHistory>();

            using (var dc = new MelvinixDataLib.MelvinixDataContext())
            {
                // ToList runs the query while the context is still open, so nothing is enumerated
                // after the using block disposes it.
                list = dc.CCVLines
                    .Join(dc.CCVHeaders, T => T.CCVNumber, B => B.CCVNumber, (T, B) => new { T, B })
                    .Where(e => e.T.PartNumber == Partnumber)
                    .Select(d => new ItemCCVHistory
                    {
                        CCVDate = d.B.CCVDate,
                        CCVNo = d.T.CCVNumber,
                        GRVNo = d.B.GRVNumber,
                        Qty = d.T.Quantity,
                        Supplier = d.B.SupplierName,
                        Total = d.T.Total,
                        Warehouse = d.T.WareHouse.Trim(),
                        Closed = d.B.TransactionClosed,
                        Cancelled = d.B.DISPNotePrinted,
                        Processed = d.B.Processed
                    })
                    .ToList();
            }


            return list;
        }

        /// <summary>
        /// Works the same way as the cost-verification query, but the warehouse comes from the
        /// credit-note header rather than the line.
        /// </summary>
        public static List<ItemCreditHistory> GetItemCreditHistory(string Partnumber)
        {
            List<ItemCreditHistory> list = new List<ItemCreditHistory>();

            using (var dc = new MelvinixDataLib.MelvinixDataContext())
            {
                list = dc.CreditNoteLines
                 .Join(dc.CreditNoteHeaders, T => T.CreditNoteNumber, B => B.CreditNoteNumber, (T, B) => new { T, B })
                    .Where(e => e.T.PartNumber == Partnumber)
                    .Select(d => new ItemCreditHistory
                    {
                        CreditDate = d.B.CreditNoteDate,
                        CreditNoteNo = d.T.CreditNoteNumber,
                        Customer = d.B.CustomerName,
                        InvoiceNo = d.B.InvoiceNumber,
                        Qty = (double)d.T.Quantity,
                        UnitPrice = d.T.Unit_Price,
                        Warehouse = d.B.Warehouse.Trim()
                    })
                    .ToList();
            }



            return list;
        }

    }
}
