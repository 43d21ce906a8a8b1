/*
 * Builds the stock history of one part by merging the GRV, CCV, INV, CRED, ADJ and IBT rows
 * returned by the fetch methods, ordering them by TransDate, and then writing a running on-hand
 * quantity (OHQty) and consignment quantity (ConsOHQty) into every row in place. GetItemAnalysis
 * keeps one running pair for all rows. GetItemAnalysisNonAlias uses its own fetch variants and
 * keeps a separate running pair for each Division. In both, each row's result depends on the row
 * before it, so the sort has to happen before the calculation. A row either moves the previous
 * balance by a delta or sets it to an absolute value, depending on its type and text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelvinixDataLib;
using System.Data.SqlClient;
using System.Data;

namespace MiraLin
{
    public partial class Inventories
    {
        #region GetItemAnalysis       
        /// <summary>
        /// Returns every movement row for PartNumber from FromDate on, in date order, with OHQty
        /// and ConsOHQty filled in. The fetch methods produce the rows and this method only adds
        /// the balances, so a row the fetch step did not return never affects the totals.
        /// </summary>
        public static List<ItemAnalysis> GetItemAnalysis(string PartNumber, DateTime FromDate)
        {
            // Only the adjustment fetch uses this flag; the other fetches take just the part
            // number and date.
            bool IsAliasExist = InventoryDLLINQ.IsItemAlias(PartNumber);
            List<ItemAnalysis> lstItemAnalysis = new List<ItemAnalysis>();

            #region Query

            #region GRN
            // Rows are concatenated in a fixed order: GRV, CCV, INV, CRED, ADJ, IBT. Rows with the
            // same TransDate keep this order after the sort, so it decides which same-dated
            // movement is applied first.
            List<ItemAnalysis> lstGRVItems = GetItemGRVAnalysis(PartNumber, FromDate);
            lstItemAnalysis.AddRange(lstGRVItems);
            #endregion

            #region CCV
            List<ItemAnalysis> lstCCVItems = GetItemCCVAnalysis(PartNumber, FromDate);
            lstItemAnalysis.AddRange(lstCCVItems);
            #endregion

            #region Invoice
            List<ItemAnalysis> lstInvoice = GetItemInvoiceAnalysis(PartNumber, FromDate);
            lstItemAnalysis.AddRange(lstInvoice);
            #endregion

            #region Credit
            List<ItemAnalysis> lstCredit = GetItemCreditAnalysis(PartNumber, FromDate);
            lstItemAnalysis.AddRange(lstCredit);
            #endregion

            #region ADJ
            // IsAliasExist decides which adjustment rows come back. The non-alias overload below
            // always passes false here.
            List<ItemAnalysis> lstADJItems = GetItemAdjAnalysis(PartNumber, FromDate, IsAliasExist);
            lstItemAnalysis.AddRange(lstADJItems);
            #endregion

            #region IBT
            List<ItemAnalysis> lstIBTs = GetItemIBTAnalysis(PartNumber, FromDate);
            lstItemAnalysis.AddRange(lstIBTs);
            #endregion

            #endregion

            #region Sort
            // OrderBy is a stable sort, so equal TransDate values keep the concatenation order
            // above. The running balance below relies on this order because many adjustment rows
            // overwrite the balance rather than add to it.
            lstItemAnalysis = lstItemAnalysis.OrderBy(x => x.TransDate).ToList();
            #endregion

            #region Calculate oh qty
            // Running balances carried from row to row. Both start at zero because FromDate is the
            // only lower bound and no opening balance is loaded, so the values are relative to the
            // first returned row unless an absolute-set row appears.
            double qty = 0, qtyCons = 0;
            foreach (ItemAnalysis x in lstItemAnalysis)
            {
                // TransType is matched exactly and is case-sensitive. Any other value goes to the
                // default branch, which leaves the row's own OHQty and ConsOHQty as they are, and
                // those then become the running balances.
                switch (x.TransType)
                {
                    // Goods received add Qty1 to the consignment balance when the row is a
                    // consignment receipt and to the on-hand balance otherwise; the other balance
                    // carries forward unchanged.
                    case "GRV":
                        x.OHQty = x.Consignment ? qty : qty + x.Qty1;
                        x.ConsOHQty = x.Consignment ? qtyCons + x.Qty1 : qtyCons;
                        break;
                    // Consignment returns mirror GRV: Qty1 is taken from the consignment balance
                    // or from on-hand, depending on the Consignment flag.
                    case "CCV":
                        x.OHQty = x.Consignment ? qty : qty - x.Qty1;
                        x.ConsOHQty = x.Consignment ? qtyCons - x.Qty1 : qtyCons;
                        break;
                    // Invoices split the quantity between consignment and on-hand stock. For a
                    // consignment invoice, Qty3 is met from the current consignment balance first
                    // and any shortfall comes from on-hand; Qty2 is also charged to on-hand when
                    // positive.
                    case "INV":
                        double consQty = qtyCons;
                        double physicalqty = 0;
                        double totqty = 0;
                        // Example with qtyCons 5, Qty3 8, Qty2 2: the consignment balance covers
                        // 5, so physicalqty is 5 and totqty is 3; adding Qty2 gives 5. On-hand
                        // drops by 5 and consignment drops to 0. With qtyCons 10 instead,
                        // physicalqty is 8 and totqty is only Qty2.
                        if (x.Consignment)
                        {
                            physicalqty = 0;
                            if (consQty >= x.Qty3)
                            {
                                physicalqty = x.Qty3;
                            }
                            else
                            {
                                if (consQty < x.Qty3)
                                {
                                    physicalqty = consQty;
                                    totqty = x.Qty3 - consQty;
                                }
                            }

                            if (x.Qty2 > 0)
                                totqty = totqty + x.Qty2;
                        }
                        else
                        {
                            // A non-consignment invoice leaves the consignment balance alone and
                            // takes the whole of Qty1 from on-hand.
                            physicalqty = 0;
                            totqty = x.Qty1;
                        }
                        // totqty is what leaves on-hand stock and physicalqty is what leaves
                        // consignment stock. Both are subtracted from the balances as they stood
                        // before this row.
                        x.OHQty = qty - totqty;
                        x.ConsOHQty = qtyCons - physicalqty;
                        break;
                    // Branch transfers use the same consignment-first split as invoices, but the
                    // outgoing on-hand quantity is built from Qty2. For a non-consignment transfer
                    // Qty2 is the whole amount removed.
                    case "IBT":
                        double consQtyIBT = qtyCons;
                        double physicalqtyIBT = 0;
                        double totqtyIBT = 0;
                        // Example with qtyCons 10, Qty3 4, Qty2 3: physicalqty is 4 and totqtyIBT
                        // is 0 + 3, so consignment drops to 6 and on-hand drops by 3. When qtyCons
                        // is below Qty3, totqtyIBT starts as Qty3 minus qtyCons before Qty2 is
                        // added.
                        if (x.Consignment)
                        {
                            physicalqtyIBT = 0;
                            if (consQtyIBT >= x.Qty3)
                            {
                                physicalqtyIBT = x.Qty3;
                            }
                            else
                            {
                                if (consQtyIBT < x.Qty3)
                                {
                                    physicalqtyIBT = consQtyIBT;
                                    totqtyIBT = x.Qty3 - consQtyIBT;
                                }
                            }

                            if (x.Qty2 > 0)
                                totqtyIBT = totqtyIBT + x.Qty2;
                        }
                        else
                        {
                            physicalqtyIBT = 0;
                            totqtyIBT = x.Qty2;
                        }
                        x.OHQty = qty - totqtyIBT;
                        x.ConsOHQty = qtyCons - physicalqtyIBT;
                        break;
                    // Credits return Qty1 to on-hand only; the consignment balance is never
                    // changed by a credit.
                    case "CRED":
                        x.OHQty = qty + x.Qty1;
                        x.ConsOHQty = qtyCons;
                        break;
                    case "ADJ":
                        // For rows flagged IsChange, the Description text alone decides, through
                        // IsConsignmentAdjustment, whether Qty1 is added to consignment or to
                        // on-hand. TransNo is not consulted on this path.
                        if (x.IsChange)
                        {
                            bool IsConsignMent = IsConsignmentAdjustment(x.Description);
                            x.OHQty = IsConsignMent ? qty : qty + x.Qty1;
                            x.ConsOHQty = IsConsignMent ? qtyCons + x.Qty1 : qtyCons;
                        }
                        else
                        {
                            // Rows that are not flagged IsChange are routed first by TransNo and
                            // then by the exact Description text. Some cases add Qty1 to the
                            // balance and others set on-hand to Qty1 outright, so the same
                            // quantity can mean a delta or a new total.
                            switch (x.TransNo)
                            {
                                case "STOCK ADJUSTMENT":
                                    #region Switch Desc
                                    // String cases are exact and case-sensitive: "adjust" adds
                                    // Qty1 but "ADJUST" sets on-hand to Qty1, and "STOCK ADJ" adds
                                    // while "STOCK ADJUSTMENT" sets. Any text not listed falls to
                                    // the default, which sets on-hand to Qty1.
                                    switch (x.Description)
                                    {
                                        case "ADJ":
                                            x.OHQty = x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                            break;
                                        case "adjust":
                                            x.OHQty = qty + x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                            break;
                                        case "ADJUST":
                                            x.OHQty = x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                            break;
                                        case "ADJ STOCK":
                                            x.OHQty = x.Qty1 + qty;
                                            x.ConsOHQty = qtyCons;
                                            break;
                                        case "STOCK ADJ":
                                            x.OHQty = qty + x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                            break;
                                        case "stock adj":
                                            // When on-hand is zero or negative, this adjustment
                                            // puts on-hand at 0 and sends Qty1 to consignment
                                            // instead. For example, qty -2 and Qty1 5 give OHQty 0
                                            // and ConsOHQty up by 5; with qty 3 the result is
                                            // OHQty 8 and consignment unchanged.
                                            x.OHQty = qty <= 0 ? 0 : qty + x.Qty1;
                                            x.ConsOHQty = qty <= 0 ? qtyCons + x.Qty1 : qtyCons;
                                            break;
                                        case "Stocktake":
                                            x.OHQty = x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                            break;
                                        case "ADJUSTMENT":
                                            x.OHQty = x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                            break;
                                        case "STOCK TAKE":
                                            x.OHQty = x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                            break;
                                        // The only STOCK ADJUSTMENT description that changes the
                                        // consignment balance; on-hand carries forward unchanged.
                                        case "Cons Adjustment":
                                            x.OHQty = qty;
                                            x.ConsOHQty = qtyCons + x.Qty1;
                                            break;
                                        case "recount":
                                            x.OHQty = qty + x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                            break;
                                        case "RECOUNT":
                                            x.OHQty = qty + x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                            break;
                                        case "STOCK RECOUND":
                                            x.OHQty = qty + x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                            break;
                                        case "STOCK RECOUNT":
                                            x.OHQty = qty + x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                            break;
                                        case "STOCK ADJUSTMENT":
                                            x.OHQty = x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                            break;
                                        case "Manual Stocktake":
                                            x.OHQty = x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                            break;
                                        // Unlisted descriptions are treated as an absolute count:
                                        // on-hand becomes Qty1 and consignment carries forward.
                                        default:
                                            x.OHQty = x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                            break;
                                    }
                                    #endregion
                                    break;
                                // Stocktake rows mostly set balances to the counted Qty1; the
                                // consignment variants set ConsOHQty and leave on-hand as it was.
                                case "STOCKTAKE":
                                    #region Switch STOCKTAKE
                                    switch (x.Description)
                                    {
                                        case "ST Finalize":
                                            x.OHQty = x.Qty1;
                                            // Consignment absorbs the count only when on-hand was
                                            // at or below zero, the count is positive and
                                            // consignment was negative. For example, qty 0, Qty1 4
                                            // and qtyCons -3 give ConsOHQty 1; if any condition
                                            // fails, consignment is unchanged. In both cases
                                            // on-hand becomes 4.
                                            x.ConsOHQty = (qty <= 0 && x.Qty1 > 0 && qtyCons < 0) ? qtyCons + x.Qty1 : qtyCons;
                                            break;

                                        case "ST Cons Finalize":
                                            x.OHQty = qty;
                                            x.ConsOHQty = x.Qty1;
                                            break;

                                        case "ST Cons UnFinalize":
                                            x.OHQty = qty;
                                            x.ConsOHQty = x.Qty1;
                                            break;

                                        // Unlike "ST Finalize", this description treats Qty1 as a
                                        // delta added to on-hand.
                                        case "ST Finalized":
                                            x.OHQty = qty + x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                            break;

                                        // "Set to 0" adds Qty1 to the previous balance, so the
                                        // result is zero only if Qty1 is the negated balance;
                                        // "Reset" below sets on-hand to Qty1 directly.
                                        case "NOT COUNTED - Set to 0":
                                            x.OHQty = qty + x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                            break;

                                        case "NOT COUNTED - Reset":
                                            x.OHQty = x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                            break;

                                        case "Stocktake":
                                            x.OHQty = x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                            break;

                                        default:
                                            x.OHQty = x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                            break;
                                    }
                                    #endregion
                                    break;
                                // Transfers are told apart by the start of Description: "Transfer
                                // from" adds Qty1 to on-hand and "Transfer to" subtracts it.
                                // StartsWith without a comparison argument is case-sensitive and
                                // culture-sensitive, and a null Description would throw here.
                                case "STOCK TRANSFER":
                                    #region Switch STOCK TRANSFER
                                    if (x.Description.StartsWith("Transfer from"))
                                    {
                                        x.OHQty = qty + x.Qty1;
                                        x.ConsOHQty = qtyCons;
                                    }
                                    else
                                    {
                                        // A description matching neither prefix assigns nothing,
                                        // so the row keeps whatever OHQty and ConsOHQty the fetch
                                        // gave it, and those values carry forward.
                                        if (x.Description.StartsWith("Transfer to"))
                                        {
                                            x.OHQty = qty - x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                        }
                                    }
                                    #endregion
                                    break;
                                // Invoicing this kind of item takes Qty1 from on-hand, crediting
                                // it puts Qty1 back, and any other description sets on-hand to
                                // Qty1.
                                case "ASS ADJ":
                                    #region Switch ASS ADJ
                                    switch (x.Description)
                                    {
                                        case "Invoice Ass Item":
                                            x.OHQty = qty - x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                            break;
                                        case "Credit Ass Item":
                                            x.OHQty = qty + x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                            break;
                                        default:
                                            x.OHQty = x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                            break;
                                    }
                                    #endregion
                                    break;
                                // For other TransNo values nothing is assigned, and the row's
                                // existing OHQty and ConsOHQty become the running balances below.
                                default:
                                    break;
                            }
                        }
                        break;
                    default:
                        break;
                }

                // Carrying the row's result forward is what makes the balances cumulative. Every
                // branch above must therefore leave both fields meaningful, since even an
                // untouched row overwrites qty and qtyCons here.
                qty = x.OHQty;
                qtyCons = x.ConsOHQty;
            }
            #endregion
            // The returned list holds the same ItemAnalysis objects the fetch methods produced,
            // now sorted and with their balance fields overwritten.
            return lstItemAnalysis;
        }
        #endregion

        #region GetItemAnalysis Non Division Alias
        /// <summary>
        /// Same merge, sort and balance rules as GetItemAnalysis, but the rows come from the
        /// NonAlias fetch variants and balances are kept separately for each Division. The returned
        /// list stays in overall date order across all divisions.
        /// </summary>
        public static List<ItemAnalysis> GetItemAnalysisNonAlias(string PartNumber, DateTime FromDate)
        {
            List<ItemAnalysis> lstItemAnalysis = new List<ItemAnalysis>();

            #region Query

            #region GRN
            List<ItemAnalysis> lstGRVItems = GetItemGRVAnalysisNonAlias(PartNumber, FromDate);
            lstItemAnalysis.AddRange(lstGRVItems);
            #endregion

            #region CCV
            List<ItemAnalysis> lstCCVItems = GetItemCCVAnalysisNonAlias(PartNumber, FromDate);
            lstItemAnalysis.AddRange(lstCCVItems);
            #endregion

            #region Invoice
            List<ItemAnalysis> lstInvoice = GetItemInvoiceAnalysisNonAlias(PartNumber, FromDate);
            lstItemAnalysis.AddRange(lstInvoice);
            #endregion

            #region Credit
            List<ItemAnalysis> lstCredit = GetItemCreditAnalysisNonAlias(PartNumber, FromDate);
            lstItemAnalysis.AddRange(lstCredit);
            #endregion

            #region ADJ
            // The shared adjustment fetch is used here with the alias flag forced to false, unlike
            // the overload above, which passes the looked-up value.
            List<ItemAnalysis> lstADJItems = GetItemAdjAnalysis(PartNumber, FromDate, false);
            lstItemAnalysis.AddRange(lstADJItems);
            #endregion

            #region IBT
            List<ItemAnalysis> lstIBTs = GetItemIBTAnalysisNonAlias(PartNumber, FromDate);
            lstItemAnalysis.AddRange(lstIBTs);
            #endregion

            #endregion

            #region Sort
            // The stable sort again keeps same-date rows in concatenation order, and the grouping
            // below relies on this date order.
            lstItemAnalysis = lstItemAnalysis.OrderBy(x => x.TransDate).ToList();
            #endregion

            #region Calculate oh qty
            // GroupBy keeps the source order inside each group, so every division's rows are
            // walked in date order. The rows are changed in place, so lstItemAnalysis itself is
            // returned still sorted by date rather than by division.
            foreach (IGrouping<string, ItemAnalysis> data in lstItemAnalysis.GroupBy(x => x.Division).ToList())
            {
                // Balances restart at zero for each division, so one division's movements never
                // affect another's totals.
                double qty = 0, qtyCons = 0;
                foreach (ItemAnalysis x in data)
                {
                    // Each TransType is handled with the same formulas as in GetItemAnalysis,
                    // including the consignment-first split for INV and IBT, applied to this
                    // division's running pair.
                    switch (x.TransType)
                    {
                        case "GRV":
                            x.OHQty = x.Consignment ? qty : qty + x.Qty1;
                            x.ConsOHQty = x.Consignment ? qtyCons + x.Qty1 : qtyCons;
                            break;
                        case "CCV":
                            x.OHQty = x.Consignment ? qty : qty - x.Qty1;
                            x.ConsOHQty = x.Consignment ? qtyCons - x.Qty1 : qtyCons;
                            break;
                        // Example for one division with qtyCons 5, Qty3 8, Qty2 2: physicalqty 5
                        // and totqty 3 + 2 = 5, so on-hand falls by 5 and consignment falls to 0.
                        case "INV":
                            double consQty = qtyCons;
                            double physicalqty = 0;
                            double totqty = 0;
                            if (x.Consignment)
                            {
                                physicalqty = 0;
                                if (consQty >= x.Qty3)
                                {
                                    physicalqty = x.Qty3;
                                }
                                else
                                {
                                    if (consQty < x.Qty3)
                                    {
                                        physicalqty = consQty;
                                        totqty = x.Qty3 - consQty;
                                    }
                                }

                                if (x.Qty2 > 0)
                                    totqty = totqty + x.Qty2;
                            }
                            else
                            {
                                physicalqty = 0;
                                totqty = x.Qty1;
                            }
                            x.OHQty = qty - totqty;
                            x.ConsOHQty = qtyCons - physicalqty;
                            break;
                        // The transfer split matches the single-total version: Qty3 is met from
                        // consignment first, and Qty2 drives what leaves on-hand.
                        case "IBT":
                            double consQtyIBT = qtyCons;
                            double physicalqtyIBT = 0;
                            double totqtyIBT = 0;
                            if (x.Consignment)
                            {
                                physicalqtyIBT = 0;
                                if (consQtyIBT >= x.Qty3)
                                {
                                    physicalqtyIBT = x.Qty3;
                                }
                                else
                                {
                                    if (consQtyIBT < x.Qty3)
                                    {
                                        physicalqtyIBT = consQtyIBT;
                                        totqtyIBT = x.Qty3 - consQtyIBT;
                                    }
                                }

                                if (x.Qty2 > 0)
                                    totqtyIBT = totqtyIBT + x.Qty2;
                            }
                            else
                            {
                                physicalqtyIBT = 0;
                                totqtyIBT = x.Qty2;
                            }
                            x.OHQty = qty - totqtyIBT;
                            x.ConsOHQty = qtyCons - physicalqtyIBT;
                            break;
                        case "CRED":
                            x.OHQty = qty + x.Qty1;
                            x.ConsOHQty = qtyCons;
                            break;
                        // The adjustment rules match the single-total version, with IsChange rows
                        // decided by IsConsignmentAdjustment and the others by TransNo and exact
                        // Description.
                        case "ADJ":
                            if (x.IsChange)
                            {
                                bool IsConsignMent = IsConsignmentAdjustment(x.Description);
                                x.OHQty = IsConsignMent ? qty : qty + x.Qty1;
                                x.ConsOHQty = IsConsignMent ? qtyCons + x.Qty1 : qtyCons;
                            }
                            else
                            {
                                // The STOCK ADJUSTMENT, STOCKTAKE, STOCK TRANSFER and ASS ADJ
                                // TransNo values are routed here; any other value falls to the
                                // default and keeps the row's existing balances.
                                switch (x.TransNo)
                                {
                                    case "STOCK ADJUSTMENT":
                                        #region Switch Desc
                                        switch (x.Description)
                                        {
                                            case "ADJ":
                                                x.OHQty = x.Qty1;
                                                x.ConsOHQty = qtyCons;
                                                break;
                                            case "adjust":
                                                x.OHQty = qty + x.Qty1;
                                                x.ConsOHQty = qtyCons;
                                                break;
                                            case "ADJUST":
                                                x.OHQty = x.Qty1;
                                                x.ConsOHQty = qtyCons;
                                                break;
                                            case "ADJ STOCK":
                                                x.OHQty = x.Qty1 + qty;
                                                x.ConsOHQty = qtyCons;
                                                break;
                                            case "STOCK ADJ":
                                                x.OHQty = qty + x.Qty1;
                                                x.ConsOHQty = qtyCons;
                                                break;
                                            case "stock adj":
                                                x.OHQty = qty <= 0 ? 0 : qty + x.Qty1;
                                                x.ConsOHQty = qty <= 0 ? qtyCons + x.Qty1 : qtyCons;
                                                break;
                                            case "Stocktake":
                                                x.OHQty = x.Qty1;
                                                x.ConsOHQty = qtyCons;
                                                break;
                                            case "ADJUSTMENT":
                                                x.OHQty = x.Qty1;
                                                x.ConsOHQty = qtyCons;
                                                break;
                                            case "STOCK TAKE":
                                                x.OHQty = x.Qty1;
                                                x.ConsOHQty = qtyCons;
                                                break;
                                            case "Cons Adjustment":
                                                x.OHQty = qty;
                                                x.ConsOHQty = qtyCons + x.Qty1;
                                                break;
                                            case "recount":
                                                x.OHQty = qty + x.Qty1;
                                                x.ConsOHQty = qtyCons;
                                                break;
                                            case "RECOUNT":
                                                x.OHQty = qty + x.Qty1;
                                                x.ConsOHQty = qtyCons;
                                                break;
                                            case "STOCK RECOUND":
                                                x.OHQty = qty + x.Qty1;
                                                x.ConsOHQty = qtyCons;
                                                break;
                                            case "STOCK RECOUNT":
                                                x.OHQty = qty + x.Qty1;
                                                x.ConsOHQty = qtyCons;
                                                break;
                                            case "STOCK ADJUSTMENT":
                                                x.OHQty = x.Qty1;
                                                x.ConsOHQty = qtyCons;
                                                break;
                                            case "Manual Stocktake":
                                                x.OHQty = x.Qty1;
                                                x.ConsOHQty = qtyCons;
                                                break;
                                            default:
                                                x.OHQty = x.Qty1;
                                                x.ConsOHQty = qtyCons;
                                                break;
                                        }
                                        #endregion
                                        break;
                                    case "STOCKTAKE":
                                        #region Switch STOCKTAKE
                                        switch (x.Description)
                                        {
                                            case "ST Finalize":
                                                x.OHQty = x.Qty1;
                                                // Same conditional consignment absorption as in
                                                // GetItemAnalysis, evaluated against this division's
                                                // own running balances.
                                                x.ConsOHQty = (qty <= 0 && x.Qty1 > 0 && qtyCons < 0) ? qtyCons + x.Qty1 : qtyCons;
                                                break;

                                            case "ST Cons Finalize":
                                                x.OHQty = qty;
                                                x.ConsOHQty = x.Qty1;
                                                break;

                                            case "ST Cons UnFinalize":
                                                x.OHQty = qty;
                                                x.ConsOHQty = x.Qty1;
                                                break;

                                            case "ST Finalized":
                                                x.OHQty = qty + x.Qty1;
                                                x.ConsOHQty = qtyCons;
                                                break;

                                            case "NOT COUNTED - Set to 0":
                                                x.OHQty = qty + x.Qty1;
                                                x.ConsOHQty = qtyCons;
                                                break;

                                            case "NOT COUNTED - Reset":
                                                x.OHQty = x.Qty1;
                                                x.ConsOHQty = qtyCons;
                                                break;

                                            case "Stocktake":
                                                x.OHQty = x.Qty1;
                                                x.ConsOHQty = qtyCons;
                                                break;

                                            default:
                                                x.OHQty = x.Qty1;
                                                x.ConsOHQty = qtyCons;
                                                break;
                                        }
                                        #endregion
                                        break;
                                    case "STOCK TRANSFER":
                                        #region Switch STOCK TRANSFER
                                        if (x.Description.StartsWith("Transfer from"))
                                        {
                                            x.OHQty = qty + x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                        }
                                        else if (x.Description.StartsWith("Transfer to"))
                                        {
                                            x.OHQty = qty - x.Qty1;
                                            x.ConsOHQty = qtyCons;
                                        }
                                        #endregion
                                        break;
                                    case "ASS ADJ":
                                        #region Switch ASS ADJ
                                        switch (x.Description)
                                        {
                                            case "Invoice Ass Item":
                                                x.OHQty = qty - x.Qty1;
                                                x.ConsOHQty = qtyCons;
                                                break;
                                            case "Credit Ass Item":
                                                x.OHQty = qty + x.Qty1;
                                                x.ConsOHQty = qtyCons;
                                                break;
                                            default:
                                                x.OHQty = x.Qty1;
                                                x.ConsOHQty = qtyCons;
                                                break;
                                        }
                                        #endregion
                                        break;

                                    // Other TransNo values assign nothing here, so a row's fetched
                                    // OHQty and ConsOHQty carry forward into the division's
                                    // running totals.
                                    default:
                                        break;
                                }
                            }
                            break;

                        default:
                            break;
                    }

                    // Carried forward within the current division only; the next group starts
                    // again from zero.
                    qty = x.OHQty;
                    qtyCons = x.ConsOHQty;
                }
            }

            #endregion
            // Each row's balances are specific to its Division, so balances of neighbouring rows
            // in the returned list can belong to different divisions.
            return lstItemAnalysis;
        }
        #endregion

    }
}
