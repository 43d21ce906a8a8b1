/*
 * Builds stock-movement rows for one part number from the CCV tables. Each method opens its own
 * MelvinixDataContext, inner-joins CCVLines to CCVHeaders on CCVNumber, and keeps only closed
 * headers dated on or after FromDate whose DISPNotePrinted flag is false. Matches are projected
 * into ItemAnalysis rows tagged "CCV" and fully materialised before the context is disposed, so
 * callers share no state and need no call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelvinixDataLib;

namespace MiraLin
{
    public partial class Inventories
    {
        /// <summary>
        /// FromDate is inclusive, so a header dated exactly on FromDate is kept. ToList runs inside
        /// the using block because a deferred query would fail once the context is disposed.
        /// </summary>
        public static List<ItemAnalysis> GetItemCCVAnalysis(string Partnumber, DateTime FromDate)
        {
            List<ItemAnalysis> AnalysisResults= new List<ItemAnalysis>();
            using (MelvinixDataContext MelvinixData = new MelvinixDataContext())
            {
                // This is an inner join, so a line with no matching header is dropped, and a line
                // matching two headers with the same CCVNumber would appear twice.
                AnalysisResults =   (from T in MelvinixData.CCVLines
                                     join B in MelvinixData.CCVHeaders
                                     on T.CCVNumber equals B.CCVNumber
                                     where T.PartNumber == Partnumber && B.CCVDate >= FromDate && B.TransactionClosed == true && B.DISPNotePrinted == false
                                     select  new ItemAnalysis()
                                     {
                                         // Only Qty1 carries the line quantity, cast to double;
                                         // Qty2, Qty3, OHQty and ConsOHQty are always zero here.
                                         // The warehouse is trimmed, so "W1  " becomes "W1".
                                         TransType = "CCV",
                                         TransDate = B.CCVDate, 
                                         TransNo = T.CCVNumber, 
                                         CustSuppNo = B.SupplierNumber, 
                                         Consignment = B.IsConsignment, 
                                         PartNumber = T.PartNumber, 
                                         Description = T.Description,
                                         Division = T.WareHouse.Trim(),
                                         Qty1 = (double) T.Quantity,
                                         Qty2 = 0, Qty3 = 0, OHQty = 0, ConsOHQty = 0
                                     }).ToList();
            }
            // An empty list comes back when nothing matches, never null.
            return AnalysisResults;
        }


        /// <summary>
        /// Runs the same join, filter and projection as GetItemCCVAnalysis and returns the same
        /// rows.
        /// </summary>
        public static List<ItemAnalysis> GetItemCCVAnalysisNonAlias(string Partnumber, DateTime FromDate)
        {
            List<ItemAnalysis> AnalysisResults = new List<ItemAnalysis>();
            using (MelvinixDataContext MelvinixData = new MelvinixDataContext())
            {
                AnalysisResults = (from T in MelvinixData.CCVLines
                                   join B in MelvinixData.CCVHeaders
                                   on T.CCVNumber equals B.CCVNumber
                                   where T.PartNumber == Partnumber && B.CCVDate >= FromDate && B.TransactionClosed == true && B.DISPNotePrinted == false
                                   select new ItemAnalysis()
                                   {
                                       TransType = "CCV",
                                       TransDate = B.CCVDate,
                                       TransNo = T.CCVNumber,
                                       CustSuppNo = B.SupplierNumber,
                                       Consignment = B.IsConsignment,
                                       PartNumber = T.PartNumber,
                                       Description = T.Description,
                                       Division = T.WareHouse.Trim(),
                                       Qty1 = (double)T.Quantity,
                                       Qty2 = 0,
                                       Qty3 = 0,
                                       OHQty = 0,
                                       ConsOHQty = 0
                                   }).ToList();
            }
            // The list is fully built before the context closes, so callers can enumerate it
            // freely.
            return AnalysisResults;
        }

    }
}
