/*
 * Reads invoice lines for one part, joins them to their headers, and keeps only lines on closed,
 * non-cancelled invoices closed on or after a start date, turning each into an ItemAnalysis row
 * tagged "INV". The two methods run the same query, and the second also filters on the line's
 * alias item code. Each opens its own data context and returns a new list, which is empty when
 * nothing matches.
 */
using MelvinixDataLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiraLin
{
    public partial class Inventories
    {
        /// <summary>
        /// No alias condition is applied, so lines under every alias of the part are returned;
        /// FromDate is inclusive, so a header closed exactly at FromDate is kept.
        /// </summary>
        public static List<ItemAnalysis> GetItemInvoiceAnalysisNonAlias(string Partnumber, DateTime FromDate)
        {
            List<ItemAnalysis> ReturnObj = new List<ItemAnalysis>();
            // ToList runs the query inside the using block; deferring it past the block would run
            // it on a disposed context.
            using (MelvinixDataContext Db = new MelvinixDataContext())
            {
                 // The inner join on InvoiceNumber supplies each line's closed date and customer,
                 // and drops any line with no matching header.
                 ReturnObj = (from T in Db.InvoiceLines
                             join B in Db.InvoiceHeaders on T.InvoiceNumber equals B.InvoiceNumber
                             where T.PartNumber == Partnumber && B.TransactionClosed == true && B.Cancelled == false && B.ClosedDate >= FromDate
                              select new ItemAnalysis
                             {
                                 // Consignment is true only when ConsQty is set and non-zero, so 5
                                 // gives true while null or 0 gives false; both on-hand quantities
                                 // are left at 0.
                                 TransType = "INV",
                                 TransDate = (DateTime)B.ClosedDate,
                                 TransNo = T.InvoiceNumber,
                                 CustSuppNo = B.CustomerNumber,
                                 Consignment = T.ConsQty == null || T.ConsQty == 0 ? false : true,
                                 PartNumber = T.PartNumber,
                                 Description = T.Description,
                                 Division = T.Warehouse.Trim(),
                                 Qty1 = (double)T.Quantity,
                                 Qty2 = (double)T.InvQty,
                                 Qty3 = T.ConsQty ?? 0,
                                 OHQty = 0,
                                 ConsOHQty = 0,

                             }).ToList();                            
            }

            return ReturnObj;
        }

        public static List<ItemAnalysis> GetItemInvoiceAnalysis(string Partnumber,string Alias, DateTime FromDate)
        {
            List<ItemAnalysis> ReturnObj = new List<ItemAnalysis>();
            using (MelvinixDataContext Db = new MelvinixDataContext())
            {
                // Same query as the non-alias method plus an equality test on AliasItemcode, so
                // only lines recorded under that alias code come back.
                ReturnObj = (from T in Db.InvoiceLines
                             join B in Db.InvoiceHeaders on T.InvoiceNumber equals B.InvoiceNumber
                             where T.PartNumber == Partnumber && B.TransactionClosed == true && B.Cancelled == false && B.ClosedDate >= FromDate && T.AliasItemcode == Alias
                             select new ItemAnalysis
                             {
                                 TransType = "INV",
                                 TransDate = (DateTime)B.ClosedDate,
                                 TransNo = T.InvoiceNumber,
                                 CustSuppNo = B.CustomerNumber,
                                 Consignment = T.ConsQty == null || T.ConsQty == 0 ? false : true,
                                 PartNumber = T.PartNumber,
                                 Description = T.Description,
                                 Division = T.Warehouse.Trim(),
                                 Qty1 = (double)T.Quantity,
                                 Qty2 = (double)T.InvQty,
                                 Qty3 = T.ConsQty ?? 0,
                                 OHQty = 0,
                                 ConsOHQty = 0,

                             }).ToList();
            }

            return ReturnObj;
        }
    }
}
