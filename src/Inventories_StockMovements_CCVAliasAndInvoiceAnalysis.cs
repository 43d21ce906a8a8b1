/*
 * Gathers one stock item's movement rows from two sources: supplier consignment receipts and
 * customer invoices. Each static method opens its own data context and joins line records to their
 * header by document number. It filters on part number, a from-date and the header's status, then
 * projects each match into an ItemAnalysis row. The methods share no state and can be called in
 * any order; a caller can combine the two lists.
 */
using System;
using System.Data.Linq;
using System.Linq;
using MelvinixDataLib;
using System.Collections.Generic;

namespace MiraLin
{
    public partial class Inventories
    {
        /// <summary>
        /// Returns receipt rows for one part and alias dated on or after FromDate, limited to
        /// closed receipts whose dispatch note has not been printed.
        /// </summary>
        public static List<ItemAnalysis> GetItemCCVAnalysis(string Partnumber, string Alias, DateTime FromDate)
        {
            List<ItemAnalysis> _Analysis = new List<ItemAnalysis>();

            using (MelvinixDataContext DB_Context = new MelvinixDataContext())
            {
                // ToList runs the query while the context is still open; returning the deferred
                // query instead would fail once the using block disposes the context.
                _Analysis = (from T in DB_Context.CCVLines
                             join B in DB_Context.CCVHeaders
                             on T.CCVNumber equals B.CCVNumber
                             where T.PartNumber == Partnumber &&
                             B.CCVDate >= FromDate &&
                             T.AliasItemcode == Alias &&
                             B.TransactionClosed == true &&
                             B.DISPNotePrinted == false


                             select new ItemAnalysis
                             {
                                 // Receipt rows put the whole line quantity in Qty1 and leave
                                 // Qty2, Qty3 and both on-hand fields at zero.
                                 TransType = "CCV",
                                 TransDate = (DateTime)B.CCVDate,
                                 TransNo = T.CCVNumber,
                                 CustSuppNo = B.SupplierNumber,
                                 Consignment = (bool)B.IsConsignment,
                                 PartNumber = T.PartNumber,
                                 Description = T.Description,
                                 Division = T.WareHouse.Trim(),
                                 Qty1 = (double)T.Quantity,
                                 Qty2 = 0,
                                 Qty3 = 0,
                                 OHQty = 0,
                                 ConsOHQty = 0
                             }).ToList();

                return _Analysis;
            }
        }

        /// <summary>
        /// Unlike the receipt query, this has no alias filter and compares the closing date, so an
        /// invoice closed on or after FromDate is included even if it was raised earlier.
        /// </summary>
        public static List<ItemAnalysis> GetItemInvoiceAnalysis(string Partnumber,  DateTime FromDate)
        {
            List<ItemAnalysis> _Analysis = new List<ItemAnalysis>();

            using (MelvinixDataContext DB_Context = new MelvinixDataContext())
            {
                _Analysis = (from T in DB_Context.InvoiceLines
                             join B in DB_Context.InvoiceHeaders
                             on T.InvoiceNumber equals B.InvoiceNumber
                             where T.PartNumber == Partnumber &&
                             B.TransactionClosed == true &&
                             B.Cancelled == false &&
                             B.ClosedDate >= FromDate

                             select new ItemAnalysis
                             {
                                 // Consignment is true whenever ConsQty is non-zero (ConsQty 2
                                 // gives true, 0 or null gives false). Qty1 holds the line
                                 // quantity, Qty2 the invoiced quantity and Qty3 the consignment
                                 // quantity, 0 when none is stored.
                                 TransType = "INV",
                                 TransDate = (DateTime)B.ClosedDate,
                                 TransNo = T.InvoiceNumber,
                                 CustSuppNo = B.CustomerNumber,
                                 Consignment = (T.ConsQty ?? 0) == 0 ? false : true,
                                 PartNumber = T.PartNumber,
                                 Description = T.Description,
                                 Division = T.Warehouse.Trim(),
                                 Qty1 = (double)T.Quantity,
                                 Qty2 = (double)T.InvQty,
                                 Qty3 = T.ConsQty ?? 0,
                                 OHQty = 0,
                                 ConsOHQty = 0
                             }).ToList();

                return _Analysis;
            }
        }
    }
}
