/*
 * Builds stock and purchasing reports from the database, opening a short-lived MelvinixDataContext
 * for each query set. Variant (alias) lists combine each alias's stock with its warehouse totals
 * and an item analysis. Purchase orders and GRVs are filtered by a predicate that starts as True
 * and gains one And clause per chosen option. GetGRVFilterData then walks each GRV's lines, works
 * out how many received units have since been sold, transferred (IBT) or credited (CCV), and
 * values them at the line's unit cost. It rolls these up per inventory type and per GRV into a
 * percentage moved out, and a supplier lookup reports whether incremental payments are allowed.
 */
using MelvinixDataLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MiraLin
{
    public partial class Inventories
    {
        /// <summary>
        /// Returns one row per alias of the item, each with its item analysis list, the quantity
        /// that analysis ends on, and the total on hand across all warehouses for that alias.
        /// AnalisedQty and WHTotalQty start at 0 in the query and are filled in afterwards, one
        /// alias at a time, while the data context is still open.
        /// </summary>
        public static List<InventoryAliasAnalysisList> GetAliasAnalysisList(string ItemCode)
        {
            List<InventoryAliasAnalysisList> AnalList = new List<InventoryAliasAnalysisList>();
            using (MelvinixDataContext FC = new MelvinixDataContext())
            {
                AnalList = FC.InventoryAlias
                    .Where(x => x.Itemcode == ItemCode)
                    .Select(x => new InventoryAliasAnalysisList
                    {
                        MasterItemCode = x.Itemcode,
                        Alias = x.Alias,
                        AliasBarcode = x.AliasBarcode,
                        Colour = x.Colour,
                        Size = x.Size,
                        OnHand = (double)x.OnHandQty,
                        ConsOnHand = x.ConsOnHandQty,
                        AnalisedQty = 0.0,
                        WHTotalQty = 0.0
                    })
                    .OrderBy(x => x.Alias)
                    .OrderBy(x => x.Colour)
                    .ToList();

                foreach (InventoryAliasAnalysisList InvList in AnalList)
                {
                    List<ItemAnalysis> alNList = new List<ItemAnalysis>();
                    // Passes a start date ten years before the current time to the analysis.
                    alNList = GetItemAnalysis(ItemCode, InvList.Alias, DateTime.Now.AddYears(-10));
                    InvList.IA = alNList;
                    // Takes OHQty plus ConsOHQty of the last analysis entry only; an empty
                    // analysis gives 0.
                    InvList.AnalisedQty = alNList.Select(x => x.OHQty + x.ConsOHQty).LastOrDefault();
                    // Sums normal plus consignment stock over every warehouse row for this alias,
                    // e.g. rows of 2+1 and 4+0 give 7; an alias with no warehouse row gives 0.
                    // These are extra queries per alias inside the loop.
                    InvList.WHTotalQty = FC.InventoryAliasWarehouses.Count(x => x.Alias == InvList.Alias) == 0 ? 0 : FC.InventoryAliasWarehouses
                        .Where(x => x.Alias == InvList.Alias)
                        .Sum(x => x.OnHandQty + x.ConsOnHandQty);
                }
            }

            return AnalList;
        }

        /// <summary>
        /// Lists each warehouse holding the alias with its trimmed name and its combined normal and
        /// consignment quantity, sorted by warehouse name.
        /// </summary>
        public static List<AliasWHList> GetAliasItemWareHouses(string Alias)
        {
            List<AliasWHList> AnalList = new List<AliasWHList>();

            using (MelvinixDataContext FC = new MelvinixDataContext())
            {
                AnalList = FC.InventoryAliasWarehouses
                    .Where(T => T.Alias == Alias)
                    .Select(T => new AliasWHList
                    {
                        AliasWareHouse = T.WareHouse.Trim(),
                        AliasWareHouseOH = T.ConsOnHandQty + T.OnHandQty
                    })
                    .OrderBy(x => x.AliasWareHouse)
                    .ToList();

                // The total is taken after the rows are loaded, so every row carries the same
                // grand total, e.g. warehouses holding 3 and 5 each get AllAliasWareHouseOH 8;
                // with no rows nothing is set.
                double AllQty = AnalList.Sum(x => x.AliasWareHouseOH);
                foreach (AliasWHList item in AnalList)
                {
                    item.AllAliasWareHouseOH = AllQty;
                }
            }

            return AnalList;
        }

        /// <summary>
        /// Returns purchase order headers filtered by an optional OrderDate range and by status
        /// option, sorted by order date; the composed predicate runs as a single query.
        /// </summary>
        public static List<POFilterItem> GetPOFilterData(DateTime FromDate, DateTime ToDate, bool ByDate, POFilterOptions OP)
        {
            List<POFilterItem> POs = new List<POFilterItem>();

            // Starting from an always-true expression lets each optional condition be added with
            // And; with ByDate false and OP All, every order is returned.
            System.Linq.Expressions.Expression<Func<OrderHeader, bool>> OrderDataFilter = PredicateBuilder.True<OrderHeader>();

            if (ByDate)
            {
                // Both bounds are inclusive and compared with the time part, so a ToDate at
                // midnight leaves out orders later that same day.
                OrderDataFilter = OrderDataFilter.And(I => I.OrderDate >= FromDate &&
                                         I.OrderDate <= ToDate);
            }

            switch (OP)
            {
                // The flags form a progression Closed, then GRV, then Completed, and each of these
                // options selects non-cancelled orders at exactly one stage; e.g. a closed order
                // that is already received matches GRV but not Closed.
                case POFilterOptions.Closed:
                    OrderDataFilter = OrderDataFilter.And(I => I.Closed == true);
                    OrderDataFilter = OrderDataFilter.And(I => I.GRV == false);
                    OrderDataFilter = OrderDataFilter.And(I => I.Completed == false);
                    OrderDataFilter = OrderDataFilter.And(I => I.Cancelled == false);
                    break;
                case POFilterOptions.GRV:
                    OrderDataFilter = OrderDataFilter.And(I => I.Closed == true);
                    OrderDataFilter = OrderDataFilter.And(I => I.GRV == true);
                    OrderDataFilter = OrderDataFilter.And(I => I.Completed == false);
                    OrderDataFilter = OrderDataFilter.And(I => I.Cancelled == false);
                    break;
                case POFilterOptions.Completed:
                    OrderDataFilter = OrderDataFilter.And(I => I.Closed == true);
                    OrderDataFilter = OrderDataFilter.And(I => I.GRV == true);
                    OrderDataFilter = OrderDataFilter.And(I => I.Completed == true);
                    OrderDataFilter = OrderDataFilter.And(I => I.Cancelled == false);
                    break;
                // Only the Cancelled flag is checked, so a cancelled order at any stage is
                // returned.
                case POFilterOptions.Cancelled:
                    OrderDataFilter = OrderDataFilter.And(I => I.Cancelled == true);
                    break;
                // No status condition is added, so cancelled orders are included as well.
                case POFilterOptions.All:
                    break;
            }

            using (MelvinixDataContext FC = new MelvinixDataContext())
            {
                POs = FC.OrderHeaders.Where(OrderDataFilter)
                    .Select(x => new POFilterItem
                    {
                        Cancelled = x.Cancelled,
                        Completed = x.Completed,
                        Closed = x.Closed,
                        EDDate = x.EDDate,
                        GRV = x.GRV,
                        Exclusive = x.Exclusive,
                        Inclusive = x.Inclusive,
                        OrderDate = x.OrderDate,
                        OrderNumber = x.OrderNumber,
                        StockList = x.StockList,
                        SupplierName = x.SupplierName,
                        SupplierNumber = x.SupplierNumber,
                        User = x.User
                    })
                    .OrderBy(x => x.OrderDate)
                    .ToList();
            }

            return POs;
        }

        /// <summary>
        /// Returns GRV headers filtered by date, supplier and branch type, then works out for each
        /// line how much of the received quantity has since left through sales, IBT or CCV, and
        /// summarises this per inventory type. ShowDetail only decides whether the per-line
        /// GRVCalcItem rows are attached; the calculations run either way.
        /// </summary>
        public static List<GRVFilterItem> GetGRVFilterData(DateTime FromDate, DateTime ToDate, bool ByDate, bool AllSuppliers, string Suppliernumber, bool ShowDetail, GRVFilterOptions grvFilterOption, bool ByInvoiceDate)
        {
            // This one context serves the supplier, header and line queries and the whole
            // calculation loop below, and is disposed when the method returns.
            using MelvinixDataContext FC = new MelvinixDataContext();
            List<GRVFilterItem> GRVs = new List<GRVFilterItem>();
            List<GRVFilterItem> GRVs1 = new List<GRVFilterItem>();

            System.Linq.Expressions.Expression<Func<GRVHeader, bool>> GRVDataFilter = PredicateBuilder.True<GRVHeader>();

            // ByInvoiceDate chooses which date column the range applies to, and also which date
            // the results are sorted on.
            if (ByDate)
            {
                if (ByInvoiceDate)
                {
                    GRVDataFilter = GRVDataFilter.And(I => I.SupplierInvDate >= FromDate &&
                                        I.SupplierInvDate <= ToDate);
                }
                else
                {
                    GRVDataFilter = GRVDataFilter.And(I => I.DeliveryDate >= FromDate &&
                                        I.DeliveryDate <= ToDate);
                }
            }

            // Combined with Branches or NonBranches, a single supplier returns rows only if its
            // IsBranch flag matches the option.
            if (!AllSuppliers)
            {
                GRVDataFilter = GRVDataFilter.And(I => I.SupplierNumber == Suppliernumber);
            }

            switch (grvFilterOption)
            {
                // Loads the non-branch supplier numbers, then runs one header query per supplier
                // with the shared predicate and appends any hits, so the number of queries grows
                // with the supplier count.
                case GRVFilterOptions.NonBranches:
                    List<SupplierNumber> SuppList = new List<SupplierNumber>();
                    SuppList = FC.Suppliers.Where(x => x.IsBranch == false).Select(x => new SupplierNumber
                    {
                        SupplierNum = x.SupplierNumber
                    }).ToList();

                    GRVs1 = new List<GRVFilterItem>();
                    foreach (SupplierNumber item in SuppList)
                    {

                        GRVs1 = FC.GRVHeaders.Where(x => x.SupplierNumber == item.SupplierNum).Where(GRVDataFilter)
                           .Select(x => new GRVFilterItem
                           {
                               GRVDate = x.DeliveryDate.Value,
                               InvDate = x.SupplierInvDate.Value,
                               GRVNumber = x.GRVNumber,
                               OrderNumber = x.OrderNumber,
                               SupplierNumber = x.SupplierNumber,
                               SupplierName = x.SupplierName,
                               ByUser = x.User,
                               Exclusive = (double)x.Exclusive,
                               Inclusive = (double)x.Inclusive,
                               TotalSalesPerc = 0,
                               POPO = x.IsPOPO
                           })
                             .OrderBy(x => ByInvoiceDate ? x.InvDate : x.GRVDate)
                             .ToList();

                        if (GRVs1.Count > 0)
                        {
                            GRVs.AddRange(GRVs1);
                        }
                    }
                    break;

                // Same per-supplier collection as NonBranches, limited to suppliers flagged as
                // branches.
                case GRVFilterOptions.Branches:
                    List<SupplierNumber> SuppList2 = new List<SupplierNumber>();
                    SuppList2 = FC.Suppliers.Where(x => x.IsBranch == true).Select(x => new SupplierNumber
                    {
                        SupplierNum = x.SupplierNumber
                    }).ToList();

                    GRVs1 = new List<GRVFilterItem>();
                    foreach (SupplierNumber item in SuppList2)
                    {

                        GRVs1 = FC.GRVHeaders.Where(x => x.SupplierNumber == item.SupplierNum).Where(GRVDataFilter)
                        .Select(x => new GRVFilterItem
                        {
                            GRVDate = x.DeliveryDate.Value,
                            InvDate = x.SupplierInvDate.Value,
                            GRVNumber = x.GRVNumber,
                            OrderNumber = x.OrderNumber,
                            SupplierNumber = x.SupplierNumber,
                            SupplierName = x.SupplierName,
                            ByUser = x.User,
                            Exclusive = (double)x.Exclusive,
                            Inclusive = (double)x.Inclusive,
                            TotalSalesPerc = 0,
                            POPO = x.IsPOPO
                        })
                             .OrderBy(x => ByInvoiceDate ? x.InvDate : x.GRVDate)
                             .ToList();

                        if (GRVs1.Count > 0)
                        {
                            GRVs.AddRange(GRVs1);
                        }
                    }

                    break;

                // With no supplier type restriction, one query over all headers is enough.
                case GRVFilterOptions.All:
                    GRVs = FC.GRVHeaders.Where(GRVDataFilter)
                        .Select(x => new GRVFilterItem
                        {
                            GRVDate = x.DeliveryDate.Value,
                            InvDate = x.SupplierInvDate.Value,
                            GRVNumber = x.GRVNumber,
                            OrderNumber = x.OrderNumber,
                            SupplierNumber = x.SupplierNumber,
                            SupplierName = x.SupplierName,
                            ByUser = x.User,
                            Exclusive = (double)x.Exclusive,
                            Inclusive = (double)x.Inclusive,
                            TotalSalesPerc = 0,
                            POPO = x.IsPOPO
                        })
                        .OrderBy(x => ByInvoiceDate ? x.InvDate : x.GRVDate)
                        .ToList();
                    break;
                // Any other option leaves GRVs empty, so the method returns an empty list without
                // reading any lines.
                default:
                    break;
            }

            try
            {
                // The re-sort is needed because the per-supplier branches append lists that are
                // each sorted only within their own supplier.
                GRVs = GRVs.OrderBy(x => ByInvoiceDate ? x.InvDate : x.GRVDate).ToList();
                foreach (GRVFilterItem item in GRVs)
                {
                    // An exception while processing one GRV is caught here, so that GRV keeps
                    // whatever type groups were already added, its TotalSalesPerc stays 0, and the
                    // loop moves on to the next GRV.
                    try
                    {
                        List<GRVLine> GRVLines = new List<GRVLine>();
                        GRVLines = FC.GRVLines.Where(x => x.GRVNumber == item.GRVNumber).ToList();

                        List<GRVCalcItem> GRVCIs = new List<GRVCalcItem>();

                        foreach (GRVLine GRVLine in GRVLines)
                        {
                            GRVCalcItem GRVCI = new GRVCalcItem();
                            GRVCI.AliasItemCode = GRVLine.AliasItemcode;
                            GRVCI.GRVQty = (double)GRVLine.Qty;
                            GRVCI.GRVTotal = (double)GRVLine.DiscountedTotal;
                            GRVCI.InventoryType = GRVLine.InventoryType;
                            GRVCI.IsAlias = GRVLine.IsAlias;
                            GRVCI.ItemCode = GRVLine.PartNumber;

                            // Unit cost is rounded to cents, and every value below is multiplied
                            // from it, so totals can differ slightly from GRVTotal: 100.00 over 3
                            // units gives 33.33, and moving all 3 out values them at 99.99,
                            // leaving GRVOutsAmount at 0.01.
                            double CostPerItem = Math.Round(GRVCI.GRVTotal / GRVCI.GRVQty, 2);
                            GRVCI.Description = GRVLine.Description;
                            // OnHandQty is looked up against the purchase order this GRV came
                            // from, while CurrentOHQty is the present stock of the alias or of the
                            // plain item, depending on IsAlias.
                            GRVCI.OnHandQty = GetGRVPOLineOnHand(item.OrderNumber, GRVLine.PartNumber, GRVLine.AliasItemcode);
                            GRVCI.CurrentOHQty = (GRVLine.IsAlias ? GetAliasInventoryOnHand(GRVLine.AliasItemcode) : InventoryDL.GetInventoryOHQty(GRVLine.PartNumber));
                            GRVCI.Cost = CostPerItem;
                            // Slots 0, 2 and 4 hold the sales, IBT and CCV quantities after the
                            // GRV date, and the odd slots are not read here; the initial zeros are
                            // replaced by the array the call returns.
                            double[] InvCalcs = new double[6];
                            InvCalcs[0] = 0;
                            InvCalcs[1] = 0;
                            InvCalcs[2] = 0;
                            InvCalcs[3] = 0;
                            InvCalcs[4] = 0;
                            InvCalcs[5] = 0;
                            InvCalcs = GetItemCostAndSalesAfter(item.GRVDate, GRVLine.PartNumber, GRVLine.AliasItemcode, AllSuppliers, Suppliernumber);
                            // When the movements after the GRV add up to more than this line
                            // received, they are cut back until sales plus IBT minus CCV no longer
                            // exceeds the received quantity.
                            if (InvCalcs[0] + InvCalcs[2] + InvCalcs[4] > GRVCI.GRVQty)
                            {
                                double SSaleQty = InvCalcs[0];
                                double SIBTQty = InvCalcs[2];
                                double SCCVQty = InvCalcs[4];
                                // Each pass takes one unit from every quantity that is still
                                // positive. Example with GRVQty 10, sales 8, IBT 4, CCV 1:
                                // 8+4−1=11 is over 10, so one pass gives 7, 3 and 0, and 7+3−0=10
                                // ends the loop with sales 7, IBT 3, CCV 0.
                                while (SSaleQty + SIBTQty - SCCVQty > GRVCI.GRVQty)
                                {
                                    if (SSaleQty > 0)
                                    {
                                        SSaleQty = SSaleQty - 1;
                                    }

                                    if (SIBTQty > 0)
                                    {
                                        SIBTQty = SIBTQty - 1;
                                    }

                                    if (SCCVQty > 0)
                                    {
                                        SCCVQty = SCCVQty - 1;
                                    }
                                }
                                GRVCI.SalesQty = SSaleQty;
                                GRVCI.SalesTotal = SSaleQty > 0 ? Math.Round(CostPerItem * SSaleQty, 2) : 0;
                                GRVCI.IBTQty = SIBTQty;
                                GRVCI.IBTTotal = SIBTQty > 0 ? Math.Round(CostPerItem * SIBTQty, 2) : 0;
                                GRVCI.CCVQty = SCCVQty;
                                GRVCI.CCVTotal = SCCVQty > 0 ? Math.Round(CostPerItem * SCCVQty, 2) : 0;

                            }
                            else
                            {
                                // Within the received quantity, the quantities are used as
                                // returned, and each is valued at the rounded unit cost.
                                GRVCI.SalesQty = InvCalcs[0];
                                GRVCI.SalesTotal = Math.Round(CostPerItem * GRVCI.SalesQty, 2);
                                GRVCI.IBTQty = InvCalcs[2];
                                GRVCI.IBTTotal = Math.Round(CostPerItem * GRVCI.IBTQty, 2);
                                GRVCI.CCVQty = InvCalcs[4];
                                GRVCI.CCVTotal = Math.Round(CostPerItem * GRVCI.CCVQty, 2);
                            }
                            // Units still on hand against the order are valued at cost and later
                            // subtracted from the moved-out value; zero or negative on-hand counts
                            // as nothing.
                            double ItemOH = GRVCI.OnHandQty <= 0 ? 0 : Math.Round(GRVCI.OnHandQty * CostPerItem, 2);
                            GRVCI.TotalCostToRemove = ItemOH;
                            // What remains of the line's received value once sales, IBT and CCV
                            // are taken out at unit cost.
                            GRVCI.GRVOutsAmount = Math.Round(GRVCI.GRVTotal - (GRVCI.SalesTotal + GRVCI.IBTTotal + GRVCI.CCVTotal), 2);
                            // Share of the received value that has moved out, net of stock still
                            // on hand, rounded to one decimal and floored at 0. Example: 10 units
                            // at 10.00 (100.00), sales 70.00 plus IBT 30.00, and 2 units on hand
                            // worth 20.00 give (100−20)/100×100 = 80.0. A line of zero value gives 0.
                            double ItemPerc = Math.Round((GRVCI.SalesTotal + GRVCI.IBTTotal + GRVCI.CCVTotal - ItemOH) / GRVCI.GRVTotal * 100.0, 1);
                            GRVCI.SalesPerc = ItemPerc > 0 ? ItemPerc : 0;
                            GRVCIs.Add(GRVCI);
                        }

                        double _TotalGRVAmount = 0;
                        double _TotalOutCost = 0;
                        double _TotalCostToRemove = 0;

                        // One summary row per inventory type on this GRV; the anonymous key holds
                        // only InventoryType.
                        foreach (var TypeGroup in GRVCIs.GroupBy(x => new { x.InventoryType }).ToList())
                        {
                            GRVFilterItemList GRVFIL = new GRVFilterItemList();
                            GRVFIL.GRVAmount = TypeGroup.Sum(x => x.GRVTotal);
                            GRVFIL.GRVQty = TypeGroup.Sum(x => x.GRVQty);
                            GRVFIL.SalesCost = TypeGroup.Sum(x => x.SalesTotal);
                            GRVFIL.SalesQty = TypeGroup.Sum(x => x.SalesQty);
                            GRVFIL.IBTQty = TypeGroup.Sum(x => x.IBTQty);
                            GRVFIL.IBTTotal = TypeGroup.Sum(x => x.IBTTotal);
                            GRVFIL.CCVQty = TypeGroup.Sum(x => x.CCVQty);
                            GRVFIL.CCVTotal = TypeGroup.Sum(x => x.CCVTotal);
                            GRVFIL.Type = TypeGroup.Key.InventoryType;
                            GRVFIL.TotalOutCost = GRVFIL.SalesCost + GRVFIL.IBTTotal + GRVFIL.CCVTotal;
                            GRVFIL.GRVOutsAmount = Math.Round(GRVFIL.GRVAmount - GRVFIL.TotalOutCost, 2);
                            GRVFIL.TotalCostToRemove = TypeGroup.Sum(x => x.TotalCostToRemove);
                            // Same net-of-on-hand percentage as at line level, computed on the
                            // group sums and floored at 0.
                            GRVFIL.SalesPerc = Math.Round((GRVFIL.TotalOutCost - GRVFIL.TotalCostToRemove) / GRVFIL.GRVAmount * 100.0, 1) > 0 ? Math.Round((GRVFIL.TotalOutCost - GRVFIL.TotalCostToRemove) / GRVFIL.GRVAmount * 100.0, 1) : 0;
                            item.FilterItems.Add(GRVFIL);
                            // Detail lines are attached only on request; the group totals above
                            // are set either way.
                            if (ShowDetail)
                            {
                                foreach (GRVCalcItem GRVFi in TypeGroup)
                                {
                                    GRVFIL.ItemsDetail.Add(GRVFi);
                                }
                            }
                            // These running totals for the GRV feed the overall percentage below.
                            _TotalGRVAmount += GRVFIL.GRVAmount;
                            _TotalOutCost += GRVFIL.TotalOutCost;
                            _TotalCostToRemove += GRVFIL.TotalCostToRemove;
                        }
                        // The overall percentage comes from amounts summed across all groups, not
                        // from an average of the group percentages, so a larger group weighs more;
                        // a negative result becomes 0.
                        item.TotalSalesPerc = Math.Round((_TotalOutCost - _TotalCostToRemove) / _TotalGRVAmount * 100.0, 1) > 0 ? Math.Round((_TotalOutCost - _TotalCostToRemove) / _TotalGRVAmount * 100.0, 1) : 0;
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch (Exception)
            {

            }

            return GRVs;
        }

        /// <summary>
        /// Reads the supplier's AllowIncrementalPayments flag, matching the supplier number
        /// regardless of case and surrounding spaces.
        /// </summary>
        public static bool IsSupplierAllowIncrementalPayments(string SupplierNumber)
        {

            using (MelvinixDataContext FN = new MelvinixDataContext())
            {
                // When no supplier matches, FirstOrDefault yields false.
                return FN.Suppliers.Where(C => C.SupplierNumber.ToUpper().Trim() == SupplierNumber.ToUpper().Trim()).Select(C => C.AllowIncrementalPayments).FirstOrDefault();
            }
        }
    }
}
