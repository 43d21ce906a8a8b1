/*
 * Static helpers on the partial Inventories class that each open their own MelvinixDataContext and
 * query or change inventory tables directly. Two report methods find items with no
 * InventoryWarehouse row and part and warehouse pairs that appear more than once, while
 * DeleteInventoryWHByID and UpdateInventoryQty remove a single warehouse row and subtract
 * quantities from a master item. GetCostSellingItemList builds a cost and price report and calls
 * GetLastGRVCost and GetLastSelling for each item to flag differences. The remaining methods read
 * InventoryParameters switches and keep InventoryVarCosts rows, one per part and actual cost,
 * whose quantities accumulate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using MelvinixDataLib;
using System.Net.Mail;
using System.Data.Linq;
using System.Data.SqlClient;


namespace MiraLin
{
    public partial class Inventories
    {
        public static List<NoWarehouseItems> GetItemsNoWarehouseCList()
        {
            List<NoWarehouseItems> CustList = new List<NoWarehouseItems>();
            MelvinixDataContext T = new MelvinixDataContext();

            // The Any inside Where is translated into a correlated subquery, so the whole filter
            // runs in the database as one query.
            return T.Inventories.Where(item => !T.InventoryWarehouses.Any(x => x.PartNumber == item.PartNumber))
                .Select(item => new NoWarehouseItems
                {
                    ID = item.ID,
                    PartNumber = item.PartNumber,
                    Description = item.Description,
                    OnHandQty = (double)item.OnHandQty,
                    ConsOHQty = item.ConsOHQty,

                })
                .ToList();
            
        }

        /// <summary>
        /// Returns one DuplicateWHMasterItem per part number and warehouse pair that has more than
        /// one InventoryWarehouse row, with every row of that pair listed in WHInfo. If the part
        /// has no Inventory row, its warehouse rows are deleted instead of reported, so running
        /// this report also changes data.
        /// </summary>
        public static List<DuplicateWHMasterItem> GetDuplicateWarehouseCList()
        {
            List<DuplicateWHMasterItem> CustList   = new List<DuplicateWHMasterItem>();
            MelvinixDataContext T = new MelvinixDataContext();
          
            // Grouping on both part and warehouse means one part in two warehouses is not a
            // duplicate: rows (A1, Main), (A1, Main), (A1, Depot) give one group of two, for Main.
            // ToList runs the grouping query before the loop starts.
            var GroupItems = T.InventoryWarehouses.GroupBy(x => new { x.PartNumber, x.WareHouse }).Where(x => x.Count() > 1).ToList();
            // Any exception, whether from a query or a delete, ends the loop, and the method
            // returns the items gathered so far.
            try
            {
                foreach (var DList in GroupItems)
                {
                    DuplicateWHMasterItem DupHead = new DuplicateWHMasterItem();
                    if (T.Inventories.Any(x => x.PartNumber == DList.Key.PartNumber))
                    { 
                    

                        // FirstOrDefault takes a single master row even if several share the part
                        // number. WHInfo starts empty and is filled from the group's rows below.
                        DupHead = T.Inventories
                            .Where(x => x.PartNumber == DList.Key.PartNumber)
                            .Select(x => new DuplicateWHMasterItem
                            {
                                PartNumber = x.PartNumber,
                                Description = x.Description,
                                ID = x.ID,
                                OnHandQty = (double)x.OnHandQty,
                                ConsOHQty = x.ConsOHQty,
                                WHInfo = new List<DuplicateWarehouseItem>(),
                            }).FirstOrDefault();


                        foreach (var item in DList)
                        {
                            var gg = new DuplicateWarehouseItem();
                            gg.ID = item.ID;
                            gg.PartNumber = item.PartNumber;
                            gg.Warehouse = item.WareHouse;
                            // OnHandQty is nullable here and is read through Value, so a warehouse
                            // row with no quantity throws, and the catch then ends the report at
                            // this point.
                            gg.OnHandQty = (double)item.OnHandQty.Value;
                            gg.ConsOHQty = item.ConsOHQty;
                            
                            DupHead.WHInfo.Add(gg);
                        }
                     
                        // A part duplicated in two different warehouses appears twice in the
                        // result, once per warehouse, each entry with its own WHInfo.
                        CustList.Add(DupHead);
                    }
                    else
                    {
                        // Removes the part's rows in every warehouse, not only the duplicated
                        // pair, because there is no master item to report them against.
                        T.ExecuteCommand("DELETE FROM InventoryWarehouse WHERE PartNumber  =  {0}", DList.Key.PartNumber);
                    }
                } 
            }
            catch (Exception)
            {
            }

            return CustList;
        }

        public static void DeleteInventoryWHByID(int ID)
        {
            MelvinixDataContext T = new MelvinixDataContext();
            // The ID is passed as a command parameter and removes at most the single row that has
            // this key.
            T.ExecuteCommand("DELETE FROM InventoryWarehouse WHERE ID = {0}", ID);
        }

        public static void UpdateInventoryQty(double OwnQty, double ConsQty, int ID)
        {
            MelvinixDataContext T = new MelvinixDataContext();
            // Subtracts rather than sets: with OnHandQty 10 and OwnQty 3 the row ends at 7.
            // Calling it twice subtracts twice, and negative arguments add.
            T.ExecuteCommand("UPDATE Inventory set OnHandQty = OnHandQty - {0},ConsOHQty = ConsOHQty - {1}  WHERE ID = {2}", OwnQty, ConsQty, ID);
        }

        /// <summary>
        /// Group, Type and Brand filter on InventoryGroup, InventoryType and InventoryCategory,
        /// ignoring case and surrounding spaces. "*" or an empty string skips that filter, and only
        /// items with WebActive false are ever returned.
        /// </summary>
        public static List<ItemCostAnalysis> GetCostSellingItemList(string Group, string Type, string Brand)
        {
            List<ItemCostAnalysis> CustList = new List<ItemCostAnalysis>();

            using (MelvinixDataContext T = new MelvinixDataContext())
            { 
                // The predicate starts from PredicateBuilder.True, and each filter that applies is
                // ANDed onto it.
                Expression<Func<MelvinixDataLib.Inventory, bool>> GroupExpression = MiraLin.PredicateBuilder.True<MelvinixDataLib.Inventory>();

                if (Group != "*" && Group != "")
                    GroupExpression = MiraLin.PredicateBuilder.And(GroupExpression, I => I.InventoryGroup.ToUpper().Trim() == Group.ToUpper().Trim());

                if (Type != "*" && Type != "")
                    GroupExpression = MiraLin.PredicateBuilder.And(GroupExpression, I => I.InventoryType.ToUpper().Trim() == Type.ToUpper().Trim());

                if (Brand != "*" && Brand != "")
                    GroupExpression = MiraLin.PredicateBuilder.And(GroupExpression, I => I.InventoryCategory.ToUpper().Trim() == Brand.ToUpper().Trim());

                GroupExpression = MiraLin.PredicateBuilder.And(GroupExpression, I => I.WebActive == false);

                // Missing values get fixed defaults: costs and prices become 0, LastSellingDate
                // becomes 1 Jan 2000, and the received and action dates become the current time.
                // LastGRVCost, LastSelling and both variance flags are only placeholders here.
                CustList = T.Inventories.Where(GroupExpression)
                    .Select(x => new ItemCostAnalysis()
                    {
                      PartNumber = x.PartNumber == null ? "NA" : x.PartNumber,
                      Description = x.Description == null ? "NA" : x.Description,
                      Barcode = x.Barcode,
                      StandardCost = x.StandardCost == null ? 0 : (double)x.StandardCost,
                      LastReceivedCost = x.LastReceivedCost == null ? 0 : (double)x.LastReceivedCost,
                      LastGRVCost = 0,
                      Selling = x.UnitPrice == null ? 0 : (double)x.UnitPrice,
                      LastSelling = 0,
                      CostVariance = false,
                      SellingVariance = false,
                      OnHand = (double)x.OnHandQty,
                      LastSellingDate = x.LastSellingDate == null ? new DateTime(2000, 1, 1) : x.LastSellingDate.Value,
                      LastReceivedDate = x.LastReceivedDate == null ? DateTime.Now : x.LastReceivedDate.Value,
                      LastActionDate = x.LastActionDate == null ? DateTime.Now : (DateTime)x.LastActionDate,
                    })
                .OrderBy(x => x.PartNumber)
                .ToList();

                // Each item adds two calls that open their own context and run up to three queries
                // between them, so the cost grows with the size of the report.
                foreach (var item in CustList)
                {
                    item.LastGRVCost = GetLastGRVCost(item.PartNumber);
                    item.LastSelling = GetLastSelling(item.PartNumber);

                    // Exact double equality: a last GRV cost of 9.5 against a LastReceivedCost of
                    // 9.5 gives false. An item with no GRV lines gets 0, so it is flagged whenever
                    // its LastReceivedCost is non-zero.
                    item.CostVariance = item.LastGRVCost == item.LastReceivedCost ? false : true;
                    // Same exact test against the price of the latest invoice line, and 0 is used
                    // when the item was never invoiced.
                    item.SellingVariance = item.LastSelling == item.Selling ? false : true;
                }
            }

            return CustList;
        }

        /// <summary>
        /// Net price of the part's newest GRV line, taken as the one with the highest GLineID.
        /// Returns 0 when there are no lines or a query throws.
        /// </summary>
        public static double GetLastGRVCost(string ItemCode)
        {
            double Cost = 0;

            using (MelvinixDataContext T = new MelvinixDataContext())
            {
                if (T.GRVLines.Any(x => x.PartNumber == ItemCode))
                {
                    try
                    {
                        // Discount and price come from two queries with the same filter and
                        // ordering, so both are read from the same highest-GLineID line.
                        double Discount = T.GRVLines.Where(x => x.PartNumber == ItemCode).OrderByDescending(x => x.GLineID).Select(x => (double)x.Discount).FirstOrDefault();
                        double TempCost = T.GRVLines.Where(x => x.PartNumber == ItemCode).OrderByDescending(x => x.GLineID).Select(x => (double)x.Price).FirstOrDefault();

                        // Discount is a percentage: price 200 with Discount 15 gives 200 - 2 × 15
                        // = 170, rounded to two places. A discount of zero or less returns the
                        // price as it is, unrounded.
                        if (Discount > 0)
                            Cost = Math.Round(TempCost - ((TempCost / 100) * Discount), 2);
                        else
                            Cost = TempCost;
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            return Cost;
        }

        /// <summary>
        /// Returns the UnitPrice of the part's invoice line with the highest ILineID, or 0 when
        /// none exists or the query throws.
        /// </summary>
        public static double GetLastSelling(string ItemCode)
        {
            double Cost = 0;

            using (MelvinixDataContext T = new MelvinixDataContext())
            {
                if (T.InvoiceLines.Any(x => x.PartNumber == ItemCode))
                {
                    try
                    {
                        Cost = T.InvoiceLines.Where(x => x.PartNumber == ItemCode).OrderByDescending(x => x.ILineID).Select(x => (double)x.UnitPrice).FirstOrDefault();
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            return Cost;
        }

        public static bool IsInvVarCostEnabled()
        {
            bool Results = false;

            using (MelvinixDataContext T = new MelvinixDataContext())
                Results = T.InventoryParameters.Select(X => X.InternalCostVariance).FirstOrDefault();

            return Results;
        }

        public static bool IsInvVarCostWarningDisabled()
        {
            bool Results = false;

            using (MelvinixDataContext T = new MelvinixDataContext())
                Results = T.InventoryParameters.Select(X => X.IgnoreICVMessage).FirstOrDefault();

            return Results;
        }

        /// <summary>
        /// Like IsInvVarCostEnabled, but also returns false once ICVFinalDate has passed. A final
        /// date of yesterday turns it off even with InternalCostVariance set, and the compare uses
        /// local time including the time of day.
        /// </summary>
        public static bool IsInvVarCostAndDateEnabled()
        {
            bool Results = false;

            using (MelvinixDataContext T = new MelvinixDataContext())
            {
                InventoryParameter InvPara = new InventoryParameter();
                InvPara = T.InventoryParameters.FirstOrDefault();

                Results = InvPara.InternalCostVariance;

                DateTime ExpiryDate = InvPara.ICVFinalDate;

                if (ExpiryDate < DateTime.Now)
                    Results = false;
            }

            return Results;
        }

        /// <summary>
        /// Matches the part ignoring case and surrounding spaces, and converts the decimal cost to
        /// double for an exact equality test against ActualCost.
        /// </summary>
        public static bool IsInvVarCostTable(string PartNumber, decimal ActualCost)
        {
            using (MelvinixDataContext T = new MelvinixDataContext())
                return T.InventoryVarCosts.Where(C => C.PartNumber.ToUpper().Trim() == PartNumber.ToUpper().Trim() && C.ActualCost == (double)ActualCost).FirstOrDefault() != null;
        }

        /// <summary>
        /// True when the part has any cost row that still holds a positive quantity.
        /// </summary>
        public static bool IsInvVarCostTable(string PartNumber)
        {
            using (MelvinixDataContext T = new MelvinixDataContext())
                return T.InventoryVarCosts.Where(C => C.PartNumber.ToUpper().Trim() == PartNumber.ToUpper().Trim() && C.Quantity > 0).FirstOrDefault() != null;
        }

        /// <summary>
        /// Adds received stock to the part's row for this exact cost, or creates a row dated now,
        /// so each part keeps one row per distinct cost. When externalConn is given, the context is
        /// built on the caller's connection.
        /// </summary>
        public static void InsertInvVarCost(string PartNumber, double ActualCost, decimal Quantity, SqlConnection externalConn = null)
        {
            if (externalConn != null)
            {
                using (MelvinixDataContext Conn = new MelvinixDataContext(externalConn))
                {
                    var Q = Conn.InventoryVarCosts.Where(x => x.PartNumber.ToUpper().Trim() == PartNumber.ToUpper().Trim() && x.ActualCost == ActualCost).FirstOrDefault();

                    if (Q!= null)
                    {
                        // Quantity accumulates: receiving 5 at 12.40 onto a row holding 3 at 12.40
                        // leaves 8.
                        Q.Quantity += Quantity;
                    }
                    else
                    {
                        Conn.InventoryVarCosts.InsertOnSubmit(new InventoryVarCost()
                        {
                            ActualCost = ActualCost,
                            DateReceived = DateTime.Now,
                            PartNumber = PartNumber,
                            Quantity = Quantity,
                        });
                    }

                    Conn.SubmitChanges();
                }
            }
            else
            {
                using (MelvinixDataContext T = new MelvinixDataContext())
                {
                    // The row is looked up through T with the exact cost, so that T tracks the
                    // change it submits.
                    InventoryVarCost I = T.InventoryVarCosts.Where(x => x.PartNumber.ToUpper().Trim() == PartNumber.ToUpper().Trim() && x.ActualCost == ActualCost).FirstOrDefault();
                    if (I != null)
                    {
                        I.Quantity += Quantity;

                    }
                    else
                    {
                        InventoryVarCost IVC = new InventoryVarCost();
                        IVC.ActualCost = ActualCost;
                        IVC.DateReceived = DateTime.Now;
                        IVC.PartNumber = PartNumber;
                        IVC.Quantity = Quantity;
                        T.InventoryVarCosts.InsertOnSubmit(IVC);
                    }

                    // One SubmitChanges writes either the increased quantity or the new row.
                    T.SubmitChanges();
                }
            }
        }

        public static void UpdateInvVarCostQty(string PartNumber, decimal Quantity)
        {

        }
    }
}
