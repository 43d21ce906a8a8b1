/*
 * Builds a stock-movement history for one part number and alias from a start date, with running
 * on-hand balances. Rows come from the GRV, CCV, invoice, credit, adjustment and IBT fetchers and
 * are put in one list sorted by TransDate. The list is walked once, and each row is stamped with a
 * normal balance (OHQty) and a consignment balance (ConsOHQty). Each row's stamped values become
 * the opening balance for the next row, so the sort order decides every figure. The ungrouped
 * variant keeps the same balance rules. FormatADJDates separately rewrites every stored
 * InventoryTransaction date as a short date.
 */
using MiraLin;
using MelvinixDataLib;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Data.Linq;

namespace MiraLin
{
    public partial class Inventories
    {
        /// <summary>
        /// Returns the combined, date-sorted rows with OHQty and ConsOHQty filled in. Both balances
        /// start at zero, so a row's figures depend only on the rows before it in this list. Rows
        /// that set OHQty to Qty1 outright (stocktake-style adjustments) re-anchor the normal
        /// balance, and all later rows build on that value.
        /// </summary>
        public static List<ItemAnalysis> GetItemAnalysis(string PartNumber, string Alias, DateTime FromDate)
        {
            // Create result list HERE 
            List<ItemAnalysis> lstItemAnalysis = new List<ItemAnalysis>();
            // Get the GRV's 
            List<ItemAnalysis> lstGRVAnalysis = GetItemGRVAnalysis(PartNumber, Alias, FromDate);
            // The fetch order matters only for rows that share a TransDate, because the sort below
            // keeps their relative order.
            lstItemAnalysis.AddRange(lstGRVAnalysis);

            // Get the CCV's 
            List<ItemAnalysis> lstCCVAnalysis = GetItemCCVAnalysis(PartNumber, Alias, FromDate);
            lstItemAnalysis.AddRange(lstCCVAnalysis);

            // Get the Invoices
            List<ItemAnalysis> lstInvoiceAnalysis = GetItemInvoiceAnalysis(PartNumber, Alias, FromDate);
            lstItemAnalysis.AddRange(lstInvoiceAnalysis);

            // Get the Credits
            List<ItemAnalysis> lstCreditAnalysis = GetItemCreditAnalysis(PartNumber, Alias, FromDate);
            lstItemAnalysis.AddRange(lstCreditAnalysis);

            // Get the Adjustments 
            List<ItemAnalysis> lstAdjustmentAnalysis = GetItemAdjAliasAnalysis(PartNumber, Alias, FromDate);
            lstItemAnalysis.AddRange(lstAdjustmentAnalysis);

            // Get IBT's '
            List<ItemAnalysis> lstIbTAnalysis = GetItemIBTAnalysis(PartNumber, Alias, FromDate);
            lstItemAnalysis.AddRange(lstIbTAnalysis);


            // LINQ OrderBy is a stable sort. For example, a GRV and an invoice with the same
            // TransDate keep the GRV first, so the receipt is counted before the sale.
            lstItemAnalysis = lstItemAnalysis.OrderBy(x => x.TransDate).ToList();

            // These two values carry the balances left by the previous row: Normalqty for ordinary
            // stock and ConsQty for consignment stock. Both start at zero and are reassigned from
            // every row at the bottom of the loop.
            double Normalqty = 0;
            double ConsQty = 0;
            // Work out the new OH Values 
            foreach (ItemAnalysis ia in lstItemAnalysis)
            {
                // A TransType not listed here leaves OHQty and ConsOHQty as the fetcher supplied
                // them. Those values still become the carried balance below.
                switch (ia.TransType)
                {
                    case "GRV":
                        // A GRV adds Qty1 to one bucket only. With Normalqty 10, ConsQty 4 and
                        // Qty1 3, a normal receipt gives OH 13 and Cons 4, while a consignment
                        // receipt gives OH 10 and Cons 7.
                        ia.OHQty = ia.Consignment ? Normalqty : Normalqty + ia.Qty1;
                        ia.ConsOHQty = ia.Consignment ? ConsQty + ia.Qty1 : ConsQty;
                        break;
                    case "CCV":
                        // A CCV is the mirror of a GRV and subtracts Qty1 from the bucket chosen
                        // by the Consignment flag.
                        ia.OHQty = ia.Consignment ? Normalqty : Normalqty - ia.Qty1;
                        ia.ConsOHQty = ia.Consignment ? ConsQty - ia.Qty1 : ConsQty;
                        break;

                    // conq is the part of the sale taken from consignment stock, and var is the
                    // part taken from normal stock.
                    case "INV":
                        double conq = 0;
                        double var = 0;

                        if (ia.Consignment)
                        {
                            conq = 0;
                            // A consignment invoice draws Qty3 from the consignment balance as far
                            // as that balance covers it. Any shortfall is moved onto normal stock.
                            if (ConsQty >= ia.Qty3)
                                conq = ia.Qty3;
                            else
                            {
                                if (ConsQty < ia.Qty3)
                                {
                                    conq = ConsQty;
                                    // Example: ConsQty 2 and Qty3 5 give conq 2 and var 3, so
                                    // consignment drops to 0 and normal stock absorbs the other 3.
                                    var = ia.Qty3 - ConsQty;
                                }
                            }
                            // A positive Qty2 is always taken from normal stock on top of any
                            // shortfall. Continuing the example with Qty2 1: var becomes 4, so
                            // Normalqty 10 becomes OH 6.
                            if (ia.Qty2 > 0)
                                var = var + ia.Qty2;
                        }
                        else
                        {
                            conq = 0;
                            // A non-consignment invoice takes all of Qty1 from normal stock and
                            // leaves the consignment balance as it was.
                            var = ia.Qty1;
                        }

                        // Both balances only go down here. A negative quantity on the row would
                        // raise them instead.
                        ia.OHQty = Normalqty - var;
                        ia.ConsOHQty = ConsQty - conq;
                        break;

                    // An IBT reduces stock using the same split as an invoice. For a consignment
                    // row, the consignment part is capped at the current ConsQty and checked
                    // against Qty3, and the normal part is built from Qty2. A non-consignment row
                    // takes Qty2 from normal stock.
                    case "IBT":
                        double quanvar = 0;
                        double conqt = 0;
                        if (ia.Consignment)
                        {
                            conqt = 0;
                            if (ConsQty >= ia.Qty3)
                                conqt = ia.Qty3;
                            else
                            {
                                if (ConsQty < ia.Qty3)
                                {
                                    conqt = ConsQty;
                                    quanvar = ia.Qty3 - ConsQty;
                                }
                            }
                            if (ia.Qty2 > 0)
                                quanvar = quanvar + ia.Qty2;
                        }
                        else
                        {
                            conqt = 0;
                            quanvar = ia.Qty2;
                        }

                        ia.OHQty = Normalqty - quanvar;
                        ia.ConsOHQty = ConsQty - conqt;

                        break;
                    case "CRED":
                        // A credit always returns Qty1 to normal stock, even when the row is
                        // flagged as consignment, and the consignment balance is carried
                        // unchanged.
                        ia.OHQty = Normalqty + ia.Qty1;
                        ia.ConsOHQty = ConsQty;
                        break;
                    case "ADJ":
                        // Change-type adjustments are deltas. IsConsignmentAdjustment reads the
                        // description prefix and decides which bucket receives Qty1.
                        if (ia.IsChange)
                        {
                            bool isConsAdjustment = IsConsignmentAdjustment(ia.Description);
                            ia.OHQty = isConsAdjustment ? Normalqty : Normalqty + ia.Qty1;
                            ia.ConsOHQty = isConsAdjustment ? ConsQty + ia.Qty1 : ConsQty;
                        }
                        // Other adjustments are routed first by TransNo and then by Description.
                        // Some cases set the normal balance outright to Qty1, and others add Qty1
                        // as a delta.
                        if (!ia.IsChange)
                        {
                            // A TransNo not listed below leaves the row's fetched OHQty and
                            // ConsOHQty in place, and those become the carried balance.
                            switch (ia.TransNo)
                            {

                                case "STOCK ADJUSTMENT":
                                    // String matching is exact and case-sensitive, so "adjust" and
                                    // "ADJUST" take different paths. A description not listed
                                    // sets the normal balance to Qty1.
                                    switch (ia.Description)
                                    {
                                        case "ADJ":
                                            // "ADJ" is absolute. With Normalqty 7 and Qty1 5, OH
                                            // becomes 5. The delta case "adjust" below would give
                                            // 12 for the same numbers.
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "adjust":
                                            ia.OHQty = Normalqty + ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "ADJUST":
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "ADJ STOCK":
                                            ia.OHQty = Normalqty + ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "STOCK ADJ":
                                            ia.OHQty = Normalqty + ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "stock adj":
                                            // When the normal balance is zero or negative, the
                                            // normal balance is reset to 0 and Qty1 goes to
                                            // consignment instead. Example: Normalqty -2, ConsQty
                                            // 1, Qty1 3 gives OH 0 and Cons 4. With Normalqty 7,
                                            // the result is OH 10 and Cons 1.
                                            ia.OHQty = Normalqty <= 0 ? 0 : Normalqty + ia.Qty1;
                                            ia.ConsOHQty = Normalqty <= 0 ? ConsQty + ia.Qty1 : ConsQty;
                                            break;
                                        case "Stocktake":
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "ADJUSTMENT":
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "Cons Adjustment":
                                            // "Cons Adjustment" moves only the consignment bucket,
                                            // by Qty1.
                                            ia.OHQty = Normalqty;
                                            ia.ConsOHQty = ConsQty + ia.Qty1;
                                            break;
                                        case "STOCK TAKE":
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "recount":
                                            ia.OHQty = Normalqty + ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        // "STOCK RECOUND" is matched exactly as spelled and
                                        // treated as a delta like the other recount descriptions.
                                        case "STOCK RECOUND":
                                            ia.OHQty = Normalqty + ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "STOCK RECOUNT":
                                            ia.OHQty = Normalqty + ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "RECOUNT":
                                            ia.OHQty = Normalqty + ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "STOCK ADJUSTMENT":
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "Manual Stocktake":
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        default:
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                    }
                                    break;
                                // Stocktake rows mix absolute counts with deltas, depending on
                                // Description.
                                case "STOCKTAKE":
                                    switch (ia.Description)
                                    {
                                        case "ST Finalize":
                                            ia.OHQty = ia.Qty1;
                                            // The normal balance is set to the counted Qty1.
                                            // Consignment gains Qty1 only when the old normal
                                            // balance was zero or below, the count is positive and
                                            // consignment is negative. Example: Normalqty 0,
                                            // ConsQty -3, Qty1 4 gives OH 4 and Cons 1.
                                            ia.ConsOHQty = Normalqty <= 0 && ia.Qty1 > 0 && ConsQty < 0 ? ConsQty + ia.Qty1 : ConsQty;
                                            break;
                                        case "ST Cons Finalize":
                                            ia.OHQty = Normalqty;
                                            // Consignment finalize and unfinalize both set the
                                            // consignment balance absolutely to Qty1 and leave
                                            // normal stock as it was.
                                            ia.ConsOHQty = ia.Qty1;
                                            break;
                                        case "ST Cons UnFinalize":
                                            ia.OHQty = Normalqty;
                                            ia.ConsOHQty = ia.Qty1;
                                            break;
                                        case "ST Finalized":
                                            // "ST Finalized" adds Qty1, unlike "ST Finalize",
                                            // which sets the balance to Qty1.
                                            ia.OHQty = Normalqty + ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "Stocktake":
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "NOT COUNTED - Set to 0":
                                            // "NOT COUNTED - Set to 0" is applied as a delta of
                                            // Qty1, while "NOT COUNTED - Reset" sets the balance
                                            // to Qty1.
                                            ia.OHQty = Normalqty + ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "NOT COUNTED - Reset":
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        default:
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                    }
                                    break;
                                case "STOCK TRANSFER":
                                    // The transfer direction comes from the Description prefix. A
                                    // null Description throws here, and a description with neither
                                    // prefix keeps the fetched values.
                                    if (ia.Description.StartsWith("Transfer from"))
                                    {
                                        ia.OHQty = Normalqty + ia.Qty1;
                                        ia.ConsOHQty = ConsQty;
                                    }
                                    else
                                        if (ia.Description.StartsWith("Transfer to"))
                                    {
                                        // An outgoing transfer subtracts Qty1 from normal stock
                                        // only.
                                        ia.OHQty = Normalqty - ia.Qty1;
                                        ia.ConsOHQty = ConsQty;
                                    }
                                    break;
                                case "ASS ADJ":
                                    switch (ia.Description)
                                    {
                                        case "Invoice Ass Item":
                                            ia.OHQty = Normalqty - ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "Credit Ass Item":
                                            ia.OHQty = Normalqty + ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        default:
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                    }
                                    break;
                            }
                        }
                        break;
                }
                // Every row, matched or not, becomes the opening balance for the next row, so one
                // wrong row shifts all later figures.
                Normalqty = ia.OHQty;
                ConsQty = ia.ConsOHQty;
            }
            // The returned list holds the same ItemAnalysis objects the fetchers produced, now
            // sorted and with their balance fields overwritten.
            return lstItemAnalysis;
        }
        /// <summary>
        /// Get ungrouped item analysis. This is an extension for the current process which works out the correct stock movements based on the 
        /// grouped stock movements. We need the un grouped list as this includes all the extra information like BillTo, SlpName, SlpCode etc 
        /// which we need for commission and reporting certain information  
        /// </summary>
        /// <param name="PartNumber"></param>
        /// <param name="Alias"></param>
        /// <param name="FromDate"></param>
        /// <returns></returns>
        public static List<ItemAnalysis> GetItemAnalysisUnGrouped(string PartNumber, string Alias, DateTime FromDate)
        {
            // Create result list HERE 
            List<ItemAnalysis> lstItemAnalysis = new List<ItemAnalysis>();

            // Get the GRV's 
            List<ItemAnalysis> lstGRVAnalysis = GetItemGRVAnalysis(PartNumber, Alias, FromDate);
            // The same six fetchers are combined as in GetItemAnalysis, and a row's data feeds the
            // balances in the same way unless a case below differs.
            lstItemAnalysis.AddRange(lstGRVAnalysis);

            // Get the CCV's 
            List<ItemAnalysis> lstCCVAnalysis = GetItemCCVAnalysis(PartNumber, Alias, FromDate);
            lstItemAnalysis.AddRange(lstCCVAnalysis);

            // Get the Invoices
            List<ItemAnalysis> lstInvoiceAnalysis = GetItemInvoiceAnalysis(PartNumber, Alias, FromDate);
            lstItemAnalysis.AddRange(lstInvoiceAnalysis);

            // Get the Credits
            List<ItemAnalysis> lstCreditAnalysis = GetItemCreditAnalysis(PartNumber, Alias, FromDate);
            lstItemAnalysis.AddRange(lstCreditAnalysis);

            // Get the Adjustments 
            List<ItemAnalysis> lstAdjustmentAnalysis = GetItemAdjAliasAnalysis(PartNumber, Alias, FromDate);
            lstItemAnalysis.AddRange(lstAdjustmentAnalysis);

            // Get IBT's '
            List<ItemAnalysis> lstIbTAnalysis = GetItemIBTAnalysis(PartNumber, Alias, FromDate);
            lstItemAnalysis.AddRange(lstIbTAnalysis);

            // The sort is stable, so rows with equal TransDate keep the fetch order above.
            lstItemAnalysis = lstItemAnalysis.OrderBy(x => x.TransDate).ToList();

            // Running balances start at zero and carry from row to row, exactly as in the grouped
            // calculation.
            double Normalqty = 0;
            double ConsQty = 0;
            // Work out the new OH Values 
            foreach (ItemAnalysis ia in lstItemAnalysis)
            {
                // A TransType not listed leaves the row's fetched balances in place, and they are
                // still carried forward.
                switch (ia.TransType)
                {
                    case "GRV":
                        ia.OHQty = ia.Consignment ? Normalqty : Normalqty + ia.Qty1;
                        ia.ConsOHQty = ia.Consignment ? ConsQty + ia.Qty1 : ConsQty;
                        break;
                    case "CCV":
                        ia.OHQty = ia.Consignment ? Normalqty : Normalqty - ia.Qty1;
                        ia.ConsOHQty = ia.Consignment ? ConsQty - ia.Qty1 : ConsQty;
                        break;

                    // The invoice split is identical to the grouped version: Qty3 is drawn from
                    // consignment up to ConsQty, the shortfall plus a positive Qty2 comes from
                    // normal stock, and a non-consignment row takes Qty1.
                    case "INV":
                        double conq = 0;
                        double var = 0;

                        if (ia.Consignment)
                        {
                            conq = 0;
                            if (ConsQty >= ia.Qty3)
                                conq = ia.Qty3;
                            else
                            {
                                if (ConsQty < ia.Qty3)
                                {
                                    conq = ConsQty;
                                    var = ia.Qty3 - ConsQty;
                                }
                            }
                            if (ia.Qty2 > 0)
                                var = var + ia.Qty2;
                        }
                        else
                        {
                            conq = 0;
                            var = ia.Qty1;
                        }

                        ia.OHQty = Normalqty - var;
                        ia.ConsOHQty = ConsQty - conq;
                        break;

                    // The IBT split is the same as in the grouped version: Qty3 is drawn from
                    // consignment up to ConsQty, and the shortfall plus a positive Qty2 comes
                    // from normal stock. Example: ConsQty 2, Qty3 5, Qty2 1 gives conqt 2 and
                    // freevar 3 + 1 = 4, so consignment ends at 0.
                    case "IBT":
                        double conqt = 0;
                        double freevar = 0;
                        if (ia.Consignment)
                        {
                            conqt = 0;
                            if (ConsQty >= ia.Qty3)
                                conqt = ia.Qty3;
                            else
                            {
                                if (ConsQty < ia.Qty3)
                                {
                                    conqt = ConsQty;
                                    freevar = ia.Qty3 - ConsQty;
                                }
                            }
                            if (ia.Qty2 > 0)
                                freevar = freevar + ia.Qty2;
                        }
                        else
                        {
                            conqt = 0;
                            // A non-consignment IBT takes Qty1 from normal stock.
                            freevar = ia.Qty1;
                        }

                        ia.OHQty = Normalqty - freevar;
                        ia.ConsOHQty = ConsQty - conqt;

                        break;
                    case "CRED":
                        // Credits add Qty1 to normal stock only, as in the grouped version.
                        ia.OHQty = Normalqty + ia.Qty1;
                        ia.ConsOHQty = ConsQty;
                        break;
                    case "ADJ":
                        if (ia.IsChange)
                        {
                            // Change-type adjustments go to the consignment bucket only for
                            // "Cons", "ST Cons" or "FACCons" prefixes. All other descriptions,
                            // including null, adjust normal stock.
                            bool isConsAdjustment = IsConsignmentAdjustment(ia.Description);
                            ia.OHQty = isConsAdjustment ? Normalqty : Normalqty + ia.Qty1;
                            ia.ConsOHQty = isConsAdjustment ? ConsQty + ia.Qty1 : ConsQty;
                        }
                        if (!ia.IsChange)
                        {
                            // A TransNo with no case here keeps the fetched values.
                            switch (ia.TransNo)
                            {

                                // The description cases match the grouped version.
                                case "STOCK ADJUSTMENT":
                                    switch (ia.Description)
                                    {
                                        case "ADJ":
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "adjust":
                                            ia.OHQty = Normalqty + ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "ADJUST":
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "ADJ STOCK":
                                            ia.OHQty = Normalqty + ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "STOCK ADJ":
                                            ia.OHQty = Normalqty + ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "stock adj":
                                            ia.OHQty = Normalqty <= 0 ? 0 : Normalqty + ia.Qty1;
                                            ia.ConsOHQty = Normalqty <= 0 ? ConsQty + ia.Qty1 : ConsQty;
                                            break;
                                        case "Stocktake":
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "ADJUSTMENT":
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "Cons Adjustment":
                                            ia.OHQty = Normalqty;
                                            ia.ConsOHQty = ConsQty + ia.Qty1;
                                            break;
                                        case "STOCK TAKE":
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "recount":
                                            ia.OHQty = Normalqty + ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "STOCK RECOUND":
                                            ia.OHQty = Normalqty + ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "STOCK RECOUNT":
                                            ia.OHQty = Normalqty + ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "RECOUNT":
                                            ia.OHQty = Normalqty + ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "STOCK ADJUSTMENT":
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "Manual Stocktake":
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        default:
                                            // Any unlisted description is treated as an absolute
                                            // count. For example, an unknown description with Qty1
                                            // 5 sets OH to 5 whatever the previous balance was.
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                    }
                                    break;
                                case "STOCKTAKE":
                                    switch (ia.Description)
                                    {
                                        case "ST Finalize":
                                            ia.OHQty = ia.Qty1;
                                            // The consignment correction applies only when normal
                                            // stock was at or below zero, the count is positive
                                            // and consignment is negative. For example, 0, 4 and
                                            // -2 give Cons 2.
                                            ia.ConsOHQty = Normalqty <= 0 && ia.Qty1 > 0 && ConsQty < 0 ? ConsQty + ia.Qty1 : ConsQty;
                                            break;
                                        case "ST Cons Finalize":
                                            ia.OHQty = Normalqty;
                                            ia.ConsOHQty = ia.Qty1;
                                            break;
                                        case "ST Cons UnFinalize":
                                            ia.OHQty = Normalqty;
                                            ia.ConsOHQty = ia.Qty1;
                                            break;
                                        case "ST Finalized":
                                            ia.OHQty = Normalqty + ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "Stocktake":
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "NOT COUNTED - Set to 0":
                                            ia.OHQty = Normalqty + ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "NOT COUNTED - Reset":
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        default:
                                            // Unlisted stocktake descriptions also set the normal
                                            // balance absolutely to Qty1.
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                    }
                                    break;
                                case "ASS ADJ":
                                    switch (ia.Description)
                                    {
                                        case "Invoice Ass Item":
                                            // "Invoice Ass Item" takes Qty1 out of normal stock,
                                            // and "Credit Ass Item" below puts Qty1 back.
                                            ia.OHQty = Normalqty - ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        case "Credit Ass Item":
                                            ia.OHQty = Normalqty + ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;
                                        default:
                                            // Any other ASS ADJ description sets the normal
                                            // balance to Qty1.
                                            ia.OHQty = ia.Qty1;
                                            ia.ConsOHQty = ConsQty;
                                            break;

                                    }
                                    break;
                            }
                        }
                        break;

                }
                // The carried balances always come from the row just processed, including rows
                // that no case matched.
                Normalqty = ia.OHQty;
                ConsQty = ia.ConsOHQty;
            }
            // The returned rows are the fetched objects, sorted by date and carrying the computed
            // balances.
            return lstItemAnalysis;
        }
        /// <summary>
        /// Variations for consignment Item Adjustments 
        /// </summary>
        /// <param name="reason"></param>
        /// <returns></returns>
        public static bool IsConsignmentAdjustment(string reason)
        {
            // A null or empty reason counts as a normal-stock adjustment.
            if (string.IsNullOrEmpty(reason))
                return false;

            // The prefixes are compared case-sensitively. "ST Cons Finalize" returns true, while
            // "cons adj" returns false and goes to normal stock.
            return (reason.StartsWith("Cons") || reason.StartsWith("ST Cons") || reason.StartsWith("FACCons"));
        }

        /// <summary>
        /// Rewrites the DateTime column of every InventoryTransaction row as a short date. It
        /// issues one UPDATE per row through the data context's command channel.
        /// </summary>
        public static void FormatADJDates()
        {
            // The data context, and the connection it opens, are released when this block ends.
            using (MelvinixDataContext db = new MelvinixDataContext())
            {
                // ToList reads every row into memory first, so the UPDATE commands run after the
                // read has finished rather than during it.
                foreach (InventoryTransaction ch in db.InventoryTransactions.Select(IT => IT).ToList())
                {
                    string sdate = ch.DateTime.ToString();
                    // A row whose date text is empty is skipped without an update.
                    if (sdate != "")
                    {
                        // A failed parse or update is caught and ignored, and the loop goes on to
                        // the next row.
                        try
                        {
                            // Convert.ToDateTime parses the text with the current culture, and
                            // the date is kept as stored, whatever the server's time zone.
                            DateTime dt = Convert.ToDateTime(sdate);
                            // ToShortDateString drops the time and formats the date in the current
                            // culture before the text is written back.
                            string sD = dt.ToShortDateString();
                            // The {0} and {1} placeholders are passed as command parameters, not
                            // spliced into the SQL text.
                            db.ExecuteCommand("UPDATE InventoryTransaction set DateTime = {0} where ID = {1}", sD, ch.ID);
                        }
                        catch (Exception)
                        { }
                    }
                }
            }
        }

    }
}
