/*
 * Loads, for one part number, every credit note line whose header is dated on or after a given
 * date, and turns each into an ItemAnalysis movement row. Each method opens its own data context,
 * joins lines to headers on credit note number, filters, projects and materialises the rows before
 * the context is disposed. No state is shared between calls. Both methods run the same query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelvinixDataLib;

namespace MiraLin
{
    public partial class Inventories
    {
        //CALC:SINGLE PRODUCT CREDIT ANALYSIS
        public static List<ItemAnalysis> GetItemCreditAnalysis(String Partnumber, DateTime FromDate)
        {
            // The list is replaced by the query result, so the caller gets an empty list, never
            // null, when nothing matches.
            List<ItemAnalysis> lOutput = new List<ItemAnalysis>();
            // The context lives only for this call, so every query row must be read before the
            // using block ends.
            using (MelvinixDataContext conn = new MelvinixDataContext())
            {
                // The inner join drops lines with no matching header. Headers with no date fail
                // the date test in SQL, so the DateTime cast below only sees dated headers.
                lOutput = (from T in conn.CreditNoteLines
                           join B in conn.CreditNoteHeaders on T.CreditNoteNumber equals B.CreditNoteNumber
                           where T.PartNumber == Partnumber && B.CreditNoteDate >= FromDate
                           select new ItemAnalysis
                           {
                               // Credits fill only Qty1, and the other quantity fields stay zero.
                               // Warehouse is trimmed, so a padded "01  " becomes "01".
                               TransType = "CRED",
                               TransDate = (DateTime)B.CreditNoteDate,
                               TransNo = T.CreditNoteNumber,
                               CustSuppNo = B.CustomerNumber,
                               Consignment = false,
                               PartNumber = T.PartNumber,
                               Description = T.Description,
                               Division = T.Warehouse.Trim(),
                               Qty1 = (Double)T.Quantity,
                               Qty2 = 0,
                               Qty3 = 0,
                               OHQty = 0,
                               ConsOHQty = 0
                           }).ToList();
            }
            // ToList has already run, so the rows were read while the context was still open.
            return lOutput;
        }

        //CALC:SINGLE PRODUCT CREDIT ANALYSIS NO ALIAS TABLE
        public static List<ItemAnalysis> GetItemCreditAnalysisNonAlias(String Partnumber, DateTime FromDate)
        {
            List<ItemAnalysis> lOutput = new List<ItemAnalysis>();
            using (MelvinixDataContext conn = new MelvinixDataContext())
            {
                // The join, filter and projection match GetItemCreditAnalysis, so both methods
                // return the same rows.
                lOutput = (from T in conn.CreditNoteLines
                           join B in conn.CreditNoteHeaders on T.CreditNoteNumber equals B.CreditNoteNumber
                           where T.PartNumber == Partnumber && B.CreditNoteDate >= FromDate
                           select new ItemAnalysis
                           {
                               TransType = "CRED",
                               TransDate = (DateTime)B.CreditNoteDate,
                               TransNo = T.CreditNoteNumber,
                               CustSuppNo = B.CustomerNumber,
                               Consignment = false,
                               PartNumber = T.PartNumber,
                               Description = T.Description,
                               Division = T.Warehouse.Trim(),
                               Qty1 = (Double)T.Quantity,
                               Qty2 = 0,
                               Qty3 = 0,
                               OHQty = 0,
                               ConsOHQty = 0
                           }).ToList();
            }
            // The rows are fully loaded, so the list stays valid after the context is disposed.
            return lOutput;
        }
    }
}
