/*
 * Back-office stock queries over the Melvinix data context, each public static method opening its
 * own context and returning plain view objects for screens to bind. The queries cover the latest
 * completed transfer date for an item, supplier claim headers filtered by date and supplier,
 * merged item codes with their alternates, and alias items whose item code has no inventory row.
 * Duplicate handling takes two steps: a list method returns distinct duplicated barcodes or item
 * codes, then a detail method loads every inventory or alias row for one chosen value with its
 * stock and warehouse figures. Only UpdateAuditTraiItemCode and the two duplicate list methods
 * write to the database, through direct SQL.
 */
using System;
using MelvinixDataLib;
using System.Linq;
using System.Data.Linq;
using System.Collections.Generic;

namespace MiraLin
{
    public partial class Inventories
    {
        /// <summary>
        /// Returns the newest IBTDate among transfer headers that are both closed and processed and
        /// have a line for this item and alias, so open or unprocessed transfers never count.
        /// </summary>
        public static DateTime GetItemLastIBTDate(string Itemcode, string AliasItemCode)
        {
            DateTime date;
            using (MelvinixDataContext fDB = new MelvinixDataContext())
            {
                // Runs as one SQL query: the join, filter and descending sort happen on the server
                // and only the first date comes back.
                date = (from line in fDB.TransfersIBTLines
                        join header in fDB.TransfersIBTHeaders
                            on line.IBTNumber equals header.IBTNumber
                        where (line.PartNumber == Itemcode) && (line.AliasItemcode == AliasItemCode) && (header.TransactionClosed == true) && (header.Processed == true) 
                        orderby header.IBTDate descending 
                        select header.IBTDate).FirstOrDefault();

                // With no matching transfer, FirstOrDefault yields default(DateTime), so callers
                // get DateTime.MinValue and can test for it.
                date = (date == default(DateTime)) ? DateTime.MinValue : date;
                return date;
            }
        }

        /// <summary>
        /// Builds the filter step by step from an always-true predicate, so with ByDate false and
        /// AllSuppliers true every claim header is returned, sorted by CCVDate.
        /// </summary>
        public static List<CCVFilterItem> GetCCVFilterData(DateTime FromDate, DateTime ToDate, bool ByDate, bool AllSuppliers, string Suppliernumber)
        {
            List<CCVFilterItem> filteredCCVList = new List<CCVFilterItem>();
            System.Linq.Expressions.Expression<Func<MelvinixDataLib.CCVHeader, bool>> predicate = PredicateBuilder.True<MelvinixDataLib.CCVHeader>();

            if (ByDate)
            {
               // Both bounds are inclusive and compared as full date-time values; for example,
               // FromDate 1 Mar and ToDate 31 Mar keep headers dated 1 Mar and 31 Mar at midnight.
               predicate = predicate.And(I => I.CCVDate >= FromDate && I.CCVDate <= ToDate); 
            }
            if (AllSuppliers == false )
            {
               // Added with And, so when ByDate is also true a header must meet both the date
               // range and the supplier match.
               predicate = predicate.And(I => I.SupplierNumber == Suppliernumber); 
            }

            var Context = new MelvinixDataLib.MelvinixDataContext();
            // The composed predicate goes into the SQL WHERE clause; the projection and the
            // OrderBy also run in the query.
            filteredCCVList = Context.CCVHeaders.Where(predicate).Select(x => new CCVFilterItem
            {
                Cancelled = (bool)x.DISPNotePrinted,
                Processed = (bool)x.Processed,
                Closed = (bool)x.TransactionClosed,
                Inclusive = (double)x.Inclusive,
                CCVDate = (System.DateTime)x.CCVDate,
                CCVNumber = x.CCVNumber,
                CCVType = x.CCVType,
                SupplierName = x.SupplierName,
                SupplierNumber = x.SupplierNumber,
                User = x.User
            }).OrderBy(x => x.CCVDate).ToList();

            return filteredCCVList;
        }

        /// <summary>
        /// Groups the alternate-number table by PartNumber: one entry per distinct part number,
        /// each holding its alternate barcodes and part numbers.
        /// </summary>
        public static List<MergedItemMasterList> GetMergedItemList()
        {
            List<MergedItemMasterList> MasterList = new List<MergedItemMasterList>();
            MelvinixDataContext FDB = new MelvinixDataContext();

            // The first query fetches only the distinct part numbers; each one then gets its own
            // query inside the loop, so the database is hit once plus once per part number.
            List<string> ActionItemCodes = FDB.InventoryAltNumbers.Select(x => x.PartNumber).Distinct().ToList(); 

            foreach (string Partnumber in ActionItemCodes)
            {
                MergedItemMasterList mil = new MergedItemMasterList();
                mil.PartNumber = Partnumber.ToString();
                mil.MItems = new List<MergedItem>();

                // Ordering by ID keeps the alternates in insertion order; for example, rows for A
                // with ID 3 (alt X) and ID 1 (alt Y) give A with Y first, then X.
                List<InventoryAltNumber> MergedItems = FDB.InventoryAltNumbers.Where(x => x.PartNumber == mil.PartNumber).OrderBy(x => x.ID).ToList();
                List<MergedItem> ItemList = new List<MergedItem>();

                foreach (InventoryAltNumber REP in MergedItems)
                {
                   MergedItem mi = new MergedItem();
                   mi.AltBarcode = REP.AltBarcode;
                   mi.AltPartNumber = REP.AltPartNumber;
                   mi.ID = REP.ID;
                   ItemList.Add(mi);
                }

                mil.MItems = ItemList;
                MasterList.Add(mil);
            }


            return MasterList;
        }

        /// <summary>
        /// Repoints every audit trail row for FromItem to ToItem, so that history follows an item
        /// that is merged or renamed.
        /// </summary>
        public static void UpdateAuditTraiItemCode(string FromItem, string ToItem)
        {
            MelvinixDataContext FDB = new MelvinixDataContext();

            // ExecuteCommand passes the {0} and {1} values as SQL parameters and runs the update
            // at once, outside any SubmitChanges.
            FDB.ExecuteCommand("UPDATE AuditTrail set ObjectID = {0} WHERE ObjectID  = {1}", ToItem, FromItem);
        }

        /// <summary>
        /// Looks up one inventory row by part number, trimming both sides so stored trailing spaces
        /// still match; returns null when no row matches.
        /// </summary>
        public static MergeItemDetail GetMergeItemDetail(string PartNumber)
        {
            MergeItemDetail mid = new MergeItemDetail();
            MelvinixDataContext fDB = new MelvinixDataContext();

            return fDB.Inventories.Where(x => x.PartNumber.Trim() == PartNumber.Trim()).Select(x => new MergeItemDetail
            {
                PartNumber = x.PartNumber,
                Barcode = x.Barcode,
                ConsOH = x.ConsOHQty,
                Desc = x.Description,
                OH = (double)x.OnHandQty,
                Cost = (double)x.LastReceivedCost,
                Selling = (double)x.UnitPrice,
                InvBrand = x.InventoryCategory,
                InvGroup = x.InventoryGroup,
                InvType = x.InventoryType,
                LastActionDate = x.LastActionDate
            }).FirstOrDefault();
        }

        /// <summary>
        /// Returns each barcode listed in the InventoryBarcodeDuplicates source once, in barcode
        /// order.
        /// </summary>
        public static List<DuplicateBarcode> GetDuplicateBCList()
        {
            List<DuplicateBarcode> list = new List<DuplicateBarcode>();
            MelvinixDataContext fDB = new MelvinixDataContext();

            // Before listing, fills an empty LastReceivedDate from LastSellingDate on every
            // inventory row; the detail lists show 1 Jan 2000 where both are empty.
            fDB.ExecuteCommand("UPDATE Inventory set LastReceivedDate = LastSellingDate WHERE LastReceivedDate IS NULL");

            // Distinct over a one-property projection becomes SELECT DISTINCT on Barcode in SQL.
            return fDB.InventoryBarcodeDuplicates.Select(x => new DuplicateBarcode
            {
                Barcode = x.Barcode
            }).Distinct().OrderBy(x => x.Barcode).ToList();
        }

        /// <summary>
        /// Loads every inventory row sharing the trimmed barcode, ordered by part number, with
        /// stock, pricing and per-warehouse quantities, so a user can choose which row to keep or
        /// remove.
        /// </summary>
        public static List<DuplicateItems> GetBarcodeInventoryList(string Barcode)
        {
            List<DuplicateItems> list = new List<DuplicateItems>();
            MelvinixDataContext fDB = new MelvinixDataContext();

            List<Inventory> iList = fDB.Inventories.Where(x => x.Barcode.Trim() == Barcode.Trim()).OrderBy(x => x.PartNumber).ToList();

            foreach (Inventory inv in iList)
            {
                // Remove starts false for every row; the user's choices are held on these objects.
                DuplicateItems dl = new DuplicateItems
                {
                    Barcode = inv.Barcode,
                    Brand = inv.InventoryCategory,
                    ConsOHQty = inv.ConsOHQty,
                    Description = inv.Description,
                    Group = inv.InventoryGroup,
                    ID = inv.ID,
                    IsInMaster = (clsDashBoard.IsMasterInventoryEnabled()) ? clsDashBoard.IsItemInMaster(inv.PartNumber) : false,
                    LastAction = inv.LastActionDate,
                    LastReceived = (inv.LastReceivedDate != null) ? inv.LastReceivedDate.Value : new DateTime(2000, 1, 1),
                    LastReceivedCost = (double)inv.LastReceivedCost.Value,
                    LastSelling = (inv.LastSellingDate != null) ? inv.LastSellingDate.Value : new DateTime(2000, 1, 1),
                    OnHandQty = (double)inv.OnHandQty.Value,
                    OnOrderQty = (double)inv.OnOrderQty.Value,
                    PartNumber = inv.PartNumber,
                    Remove = false,
                    Keep = false,
                    MasterAction = inv.MasterAction,
                    StandardCost = (double)inv.StandardCost.Value,
                    Type = inv.InventoryType,
                    UnitPrice = (double)inv.UnitPrice.Value,
                    WHInfo = new List<DuplicateItemsWH>()
                };
                // A row already present in the master inventory is marked Keep by default; with
                // the master feature off, IsInMaster is false, so nothing starts as kept.
                dl.Keep = dl.IsInMaster;

                // Reading InventoryWarehouses through the association loads that item's warehouse
                // rows, one query per inventory row.
                foreach (InventoryWarehouse ivw in inv.InventoryWarehouses)
                {
                    DuplicateItemsWH ww = new DuplicateItemsWH
                    {
                        ConsOHQty = ivw.ConsOHQty,
                        ID = ivw.ID,
                        OnHandQty = ((double)ivw.OnHandQty.Value),
                        PartNumber = ivw.PartNumber,
                        WH = ivw.WareHouse
                    };

                    dl.WHInfo.Add(ww);
                }

                list.Add(dl);
            }

            return list;
        }

        /// <summary>
        /// Same as the barcode list, but reads InventoryPartNumberDuplicates and returns each
        /// duplicated item code once, in order.
        /// </summary>
        public static List<DuplicateItemCode> GetDuplicateICList()
        {
            List<DuplicateItemCode> list = new List<DuplicateItemCode>();
            MelvinixDataContext fDB = new MelvinixDataContext();

            // The same LastReceivedDate backfill as the barcode list runs here before the
            // duplicate item codes are read.
            fDB.ExecuteCommand("UPDATE Inventory set LastReceivedDate = LastSellingDate WHERE LastReceivedDate IS NULL");

            return fDB.InventoryPartNumberDuplicates.Select(x => new DuplicateItemCode
            {
                Itemcode = x.PartNumber
            }).Distinct().OrderBy(x => x.Itemcode).ToList();
        }

        /// <summary>
        /// Builds the same keep/remove view as GetBarcodeInventoryList, but matches rows by trimmed
        /// item code instead of barcode.
        /// </summary>
        public static List<DuplicateItems> GetItemcodeInventoryList(string Itemcode)
        {
            List<DuplicateItems> list = new List<DuplicateItems>();
            MelvinixDataContext fDB = new MelvinixDataContext();

            List<Inventory> iList = fDB.Inventories.Where(x => x.PartNumber.Trim() == Itemcode.Trim()).OrderBy(x => x.PartNumber).ToList();
            foreach (Inventory inv in iList)
            {
                DuplicateItems dl = new DuplicateItems
                {
                    Barcode = inv.Barcode,
                    Brand = inv.InventoryCategory,
                    ConsOHQty = inv.ConsOHQty,
                    Description = inv.Description,
                    Group = inv.InventoryGroup,
                    ID = inv.ID,
                    IsInMaster = (clsDashBoard.IsMasterInventoryEnabled()) ? clsDashBoard.IsItemInMaster(inv.PartNumber) : false,
                    LastAction = inv.LastActionDate,
                    LastReceived = (inv.LastReceivedDate != null) ? inv.LastReceivedDate.Value : new DateTime(2000, 1, 1),
                    LastReceivedCost = (double)inv.LastReceivedCost.Value,
                    LastSelling = (inv.LastSellingDate != null) ? inv.LastSellingDate.Value : new DateTime(2000, 1, 1),
                    OnHandQty = (double)inv.OnHandQty.Value,
                    OnOrderQty = (double)inv.OnOrderQty.Value,
                    PartNumber = inv.PartNumber,
                    Remove = false,
                    Keep = false,
                    MasterAction = inv.MasterAction,
                    StandardCost = (double)inv.StandardCost.Value,
                    Type = inv.InventoryType,
                    UnitPrice = (double)inv.UnitPrice.Value,
                    WHInfo = new List<DuplicateItemsWH>()
                };
                // Keep follows IsInMaster here too, so master items start as the rows to keep.
                dl.Keep = dl.IsInMaster;

                foreach (InventoryWarehouse ivw in inv.InventoryWarehouses)
                {
                    DuplicateItemsWH ww = new DuplicateItemsWH
                    {
                        ConsOHQty = ivw.ConsOHQty,
                        ID = ivw.ID,
                        OnHandQty = ((double)ivw.OnHandQty.Value),
                        PartNumber = ivw.PartNumber,
                        WH = ivw.WareHouse
                    };

                    dl.WHInfo.Add(ww);
                }

                list.Add(dl);
            }

            return list;
        }

        /// <summary>
        /// Returns each alias barcode listed in the FindduplicatesforInventoryAlias source once, in
        /// order; unlike the inventory lists, it runs no update first.
        /// </summary>
        public static List<DuplicateAliasBarcode> GetDuplicateAliasBCList()
        {
            List<DuplicateAliasBarcode> list = new List<DuplicateAliasBarcode>();
            MelvinixDataContext fDB = new MelvinixDataContext();

            return fDB.FindduplicatesforInventoryAlias.Select(x => new DuplicateAliasBarcode
            {
                AliasBarcode = x.AliasBarcode
            }).Distinct().OrderBy(x => x.AliasBarcode).ToList();
        }

        /// <summary>
        /// Loads every alias row sharing the trimmed alias barcode, ordered by alias, for the user
        /// to pick new barcodes.
        /// </summary>
        public static List<DuplicateAliasItems> GetAliasBarcodeInventoryList(string Barcode)
        {
            List<DuplicateAliasItems> list = new List<DuplicateAliasItems>();
            MelvinixDataContext fDB = new MelvinixDataContext();

            List<InventoryAlia> iList = fDB.InventoryAlias.Where(x => x.AliasBarcode.Trim() == Barcode.Trim()).OrderBy(x => x.Alias).ToList();

            foreach (InventoryAlia inv in iList)
            {
                // GetItemDescription runs once per alias row. ChangeBarcode starts false and
                // NewAliasBarcode starts as "NA" until the user gives a new barcode.
                DuplicateAliasItems dl = new DuplicateAliasItems
                {
                    ID = inv.ID,
                    Itemcode = inv.Itemcode,
                    Description = InventoryDLLINQ.GetItemDescription(inv.Itemcode),
                    Alias = inv.Alias,
                    AliasBarcode = inv.AliasBarcode,
                    Colour = inv.Colour,
                    Size = inv.Size,
                    OnHandQty = (double)inv.OnHandQty,
                    ConsOHQty = inv.ConsOnHandQty,
                    OnOrderQty = (double)inv.OnOrderQty,
                    LastSelling = (inv.LastSellingDate),
                    LastReceived = (inv.LastReceivedDate),
                    AltCost = (double)inv.AltCost,
                    AltSelling = (double)inv.AltSelling,
                    ChangeBarcode = false,
                    NewAliasBarcode = "NA"
                };

                list.Add(dl);
            }

            return list;
        }

        /// <summary>
        /// Finds alias rows whose Itemcode matches no inventory PartNumber, compared exactly and
        /// without trimming.
        /// </summary>
        public static List<AliasItemNoMaster> GetAliasesNoMaster()
        {
            using (MelvinixDataContext fDB = new MelvinixDataContext())
            {
                // The Any subquery is translated into SQL; ToList loads the matching aliases
                // before the projection runs in memory, so all rows are read before the using
                // block disposes the context.
                return fDB.InventoryAlias
                    .Where(alias => !fDB.Inventories.Any(inv => inv.PartNumber == alias.Itemcode))
                    .ToList()
                    .Select(item => new AliasItemNoMaster
                    {
                        ID = item.ID,
                        Itemcode = item.Itemcode,
                        Alias = item.Alias,
                        AliasBarcode = item.AliasBarcode,
                        Colour = item.Colour,
                        Size = item.Size,
                        ConsOHQty = item.ConsOnHandQty,
                        OnHandQty = item.OnHandQty
                    })
                    .ToList();
            }
        }
    }
}
