/*
 * Answers whether a stock item can be removed, removes or flags stock rows, and builds the small
 * lists that selection screens bind to. Each public static method opens its own MelvinixDataContext
 * in a using block, runs one query or command, and disposes the context before returning. No
 * connection or tracked entity is shared between calls, so the methods can be called in any order.
 * The delete and update methods send raw SQL through ExecuteCommand, and like most lookup methods
 * they let database exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MelvinixDataLib;

namespace MiraLin
{
    public partial class Inventories
    {
        public static String SelectAWarehouse;

        /// <summary>
        /// Checks eight document and stock tables in turn for a row with this part number and
        /// returns false at the first table that holds one. FirstOrDefault on the projected
        /// PartNumber asks each table for at most one row. It returns true only when no table holds
        /// the part. If the connection or any query throws, the exception reaches the caller.
        /// </summary>
        public static Boolean CanDeleteInventory(String PartNumber)
        {
            Boolean bAnswer = true;
            String ItemNumber;
            try
            {
                using (MelvinixDataContext fxSql = new MelvinixDataContext())
                {
                    //Check Inventory in use
                    ItemNumber = fxSql.InventoryDetails.Where(x => x.PartNumber == PartNumber).Select(x => x.PartNumber).FirstOrDefault();
                    // A non-null value means at least one row references the part, because
                    // FirstOrDefault yields null for an empty result.
                    if (ItemNumber != null)
                    {
                        bAnswer = false;
                        return bAnswer;
                    }
                    //Check Invoice Pricing
                    ItemNumber = fxSql.InvoiceLines.Where(x => x.PartNumber == PartNumber).Select(x => x.PartNumber).FirstOrDefault();
                    if (ItemNumber != null)
                    {
                        bAnswer = false;
                        return bAnswer;
                    }
                    //Check Order Pricing
                    ItemNumber = fxSql.OrderLines.Where(x => x.PartNumber == PartNumber).Select(x => x.PartNumber).FirstOrDefault();
                    if (ItemNumber != null)
                    {
                        bAnswer = false;
                        return bAnswer;
                    }
                    // Checked as well as OrderLines, so a part held only in OrderLineBOs still
                    // blocks deletion.
                    ItemNumber = fxSql.OrderLineBOs.Where(x => x.PartNumber == PartNumber).Select(x => x.PartNumber).FirstOrDefault();
                    if (ItemNumber != null)
                    {
                        bAnswer = false;
                        return bAnswer;
                    }
                    //Check Quote Pricing
                    ItemNumber = fxSql.QuoteLines.Where(x => x.PartNumber == PartNumber).Select(x => x.PartNumber).FirstOrDefault();
                    if (ItemNumber != null)
                    {
                        bAnswer = false;
                        return bAnswer;
                    }
                    ItemNumber = fxSql.CCVLines.Where(x => x.PartNumber == PartNumber).Select(x => x.PartNumber).FirstOrDefault();
                    if (ItemNumber != null)
                    {
                        bAnswer = false;
                        return bAnswer;
                    }
                    ItemNumber = fxSql.GRVLines.Where(x => x.PartNumber == PartNumber).Select(x => x.PartNumber).FirstOrDefault();
                    if (ItemNumber != null)
                    {
                        bAnswer = false;
                        return bAnswer;
                    }
                    ItemNumber = fxSql.CreditNoteLines.Where(x => x.PartNumber == PartNumber).Select(x => x.PartNumber).FirstOrDefault();
                    if (ItemNumber != null)
                    {
                        bAnswer = false;
                        return bAnswer;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            // Reached when no table matched.
            return bAnswer;
        }


        /// <summary>
        /// Removes every Inventory row whose PartNumber and Barcode both match, so rows with other
        /// barcodes under the same part number stay. It does not call CanDeleteInventory, and a
        /// failure reaches the caller.
        /// </summary>
        public static void DeleteFromInventoryPB(string PartNumber, string Barcode)
        {
            try
            {
                using (MelvinixDataContext fxSql = new MelvinixDataContext())
                {
                    // ExecuteCommand sends the {0} and {1} placeholders as command parameters
                    // rather than as text.
                    fxSql.ExecuteCommand("DELETE FROM Inventory WHERE PartNumber = {0} AND Barcode = {1}", PartNumber, Barcode);
                }
            }
            catch (Exception)
            { throw; }
        }

        /// <summary>
        /// Removes one InventoryWarehouse row by its integer ID, which is written into the command
        /// text as a number. An ID with no row deletes nothing, and any exception reaches the caller.
        /// </summary>
        public static void DeleteFromInventoryWH(int ID)
        {
            try
            {
                using (MelvinixDataContext fxSql = new MelvinixDataContext())
                {
                    fxSql.ExecuteCommand("DELETE FROM InventoryWarehouse WHERE ID = " + ID);
                }
            }
            catch (Exception)
            { throw; }
        }

        /// <summary>
        /// Sets the Deleted column to the given integer on every Inventory row matching both part
        /// number and barcode, leaving the rows in place. Failures reach the caller.
        /// </summary>
        public static void UpdateInventoryDeleted(String ItemCode, String Barcode, int Deleted)
        {
            try
            {
                using (MelvinixDataContext fxSql = new MelvinixDataContext())
                {
                    // The integer is concatenated into the SQL text, while the item code and
                    // barcode go as parameters {0} and {1}.
                    fxSql.ExecuteCommand("UPDATE Inventory SET Deleted  = " + Deleted + "  WHERE  PartNumber = {0} and Barcode = {1}", ItemCode, Barcode);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns one entry per WareHouses row, holding its short name, in the order the database
        /// returns them and without removing duplicates.
        /// </summary>
        public static List<DivisionList> GetDivisions()
        {
            List<DivisionList> nInvDiv = new List<DivisionList>();

            using (MelvinixDataContext fxSql = new MelvinixDataContext())
            {
                nInvDiv = (from T in fxSql.WareHouses
                           select new DivisionList
                           {
                               Divisions = T.WarehouseShortName
                           }).ToList();
            }
            return nInvDiv;
        }

        /// <summary>
        /// Reads InventoryGroup codes from Codes. Distinct collapses repeated Code1 values before
        /// sorting, so each group appears once, alphabetically.
        /// </summary>
        public static List<ItemGroup> GetItemGroup()
        {
            List<ItemGroup> nInvGrp = new List<ItemGroup>();
            using (MelvinixDataContext fxSql = new MelvinixDataContext())
            {
                nInvGrp = fxSql.Codes.Where(T => T.CodeType == "InventoryGroup").
                    Select(T => new ItemGroup
                    {
                        Groups = T.Code1
                    }).Distinct().OrderBy(x => x.Groups).ToList();
            }
            return nInvGrp;
        }

        /// <summary>
        /// Same pattern as GetItemGroup, for InventoryType codes.
        /// </summary>
        public static List<ItemType> GetItemType()
        {
            List<ItemType> nInvType = new List<ItemType>();
            using (MelvinixDataContext fxSql = new MelvinixDataContext())
            {
                nInvType = fxSql.Codes.Where(T => T.CodeType == "InventoryType").
                    Select(T => new ItemType
                    {
                        Types = T.Code1
                    }).Distinct().OrderBy(x => x.Types).ToList();
            }
            return nInvType;
        }

        /// <summary>
        /// Same pattern for InventoryCategory codes, returned in the Brands property.
        /// </summary>
        public static List<ItemCategories> GetItemBrand()
        {
            List<ItemCategories> nInvBrand = new List<ItemCategories>();
            using (MelvinixDataContext fxSql = new MelvinixDataContext())
            {
                nInvBrand = fxSql.Codes.Where(T => T.CodeType == "InventoryCategory").
                    Select(T => new ItemCategories
                    {
                        Brands = T.Code1
                    }).Distinct().OrderBy(x => x.Brands).ToList();
            }
            return nInvBrand;
        }

        /// <summary>
        /// Returns the full FACalibres entities for every firearm type, sorted by Calibre.
        /// </summary>
        public static List<FACalibre> GetItemAltCal()
        {
            List<FACalibre> nCalibres = new List<FACalibre>();
            using (MelvinixDataContext fxSql = new MelvinixDataContext())
            {
                nCalibres = fxSql.FACalibres.Select(T => T)
                    .OrderBy(x => x.Calibre).ToList();
            }
            return nCalibres;
        }

        /// <summary>
        /// Matches FirearmType to FAType after both are upper-cased and trimmed, so " rifle "
        /// matches "RIFLE". A null FAType skips the query, and any exception leaves the list empty,
        /// so both cases return an empty list, never null.
        /// </summary>
        public static List<FACalibre> GetCalByFaType(String FAType)
        {
            List<FACalibre> nCalibres = new List<FACalibre>();

            try
            {
                if (FAType != null)
                {
                    using (MelvinixDataContext fxSql = new MelvinixDataContext())
                    {
                        nCalibres = fxSql.FACalibres.Where(x => x.FirearmType.ToUpper().Trim() == FAType.ToUpper().Trim()).Select(T => T)
                            .OrderBy(x => x.Calibre).ToList();
                    }
                }
            }
            catch (Exception)
            {
            }
            return nCalibres;
        }

        /// <summary>
        /// Returns the full FATypes entities sorted by FAType1.
        /// </summary>
        public static List<FAType> GetItemFATypes()
        {
            List<FAType> ntypes = new List<FAType>();
            using (MelvinixDataContext fxSql = new MelvinixDataContext())
            {
                ntypes = fxSql.FATypes.Select(T => T)
                    .OrderBy(x => x.FAType1).ToList();
            }
            return ntypes;
        }

        /// <summary>
        /// Models are sorted but not de-duplicated.
        /// </summary>
        public static List<ItemAltModel> GetItemAltModels()
        {
            List<ItemAltModel> nModels = new List<ItemAltModel>();
            using (MelvinixDataContext fxSql = new MelvinixDataContext())
            {
                nModels = fxSql.FAModels.Select(T => new ItemAltModel
                {
                    Model = T.Model
                })
                    .OrderBy(x => x.Model).ToList();
            }
            return nModels;
        }

        /// <summary>
        /// Actions come from FAAction1, sorted but not de-duplicated.
        /// </summary>
        public static List<ItemAltAction> GetItemAltActions()
        {
            List<ItemAltAction> nActions = new List<ItemAltAction>();
            using (MelvinixDataContext fxSql = new MelvinixDataContext())
            {
                nActions = fxSql.FAActions.Select(T => new ItemAltAction
                {
                    Action = T.FAAction1
                })
                    .OrderBy(x => x.Action).ToList();
            }
            return nActions;
        }


        /// <summary>
        /// Returns part numbers in the given division whose Deleted flag is false and whose
        /// Discontinued value is exactly 0. No ordering or de-duplication is applied.
        /// </summary>
        public static List<ItemPartnumber> GetItemCodes(String Division)
        {
            List<ItemPartnumber> nInvPartNum = new List<ItemPartnumber>();
            using (MelvinixDataContext fxSql = new MelvinixDataContext())
            {
                nInvPartNum = fxSql.InventoryLookups.Where(T => T.InventoryDivision == Division && T.Deleted == false && T.Discontinued == 0).
                    Select(T => new ItemPartnumber
                    {
                        Partnumber = T.PartNumber
                    }).ToList();
            }
            return nInvPartNum;
        }

        /// <summary>
        /// Same filter as the division overload, but across all divisions.
        /// </summary>
        public static List<ItemPartnumber> GetItemCodes()
        {
            List<ItemPartnumber> nInvPartNum = new List<ItemPartnumber>();
            using (MelvinixDataContext fxSql = new MelvinixDataContext())
            {
                nInvPartNum = fxSql.InventoryLookups.Where(T => T.Deleted == false && T.Discontinued == 0).
                    Select(T => new ItemPartnumber
                    {
                        Partnumber = T.PartNumber
                    }).ToList();
            }
            return nInvPartNum;
        }

        /// <summary>
        /// Applies the same division, Deleted and Discontinued filter as GetItemCodes but returns
        /// descriptions. Repeated descriptions are kept.
        /// </summary>
        public static List<ItemDesc> GetDescription(String Division)
        {
            List<ItemDesc> nInvDesc = new List<ItemDesc>();
            using (MelvinixDataContext fxSql = new MelvinixDataContext())
            {
                nInvDesc = fxSql.InventoryLookups.Where(T => T.InventoryDivision == Division && T.Deleted == false && T.Discontinued == 0).
                    Select(T => new ItemDesc
                    {
                        Description = T.Description
                    }).ToList();
            }
            return nInvDesc;
        }

        /// <summary>
        /// Applies the same filter and returns barcodes, unsorted.
        /// </summary>
        public static List<ItemBarcode> GetItemBarcodes(String Division)
        {
            List<ItemBarcode> nInvBarcode = new List<ItemBarcode>();
            using (MelvinixDataContext fxSql = new MelvinixDataContext())
            {
                nInvBarcode = fxSql.InventoryLookups.Where(T => T.InventoryDivision == Division && T.Deleted == false && T.Discontinued == 0).
                    Select(T => new ItemBarcode
                    {
                        barcode = T.Barcode
                    }).ToList();
            }
            return nInvBarcode;
        }

        /// <summary>
        /// Returns the distinct types linked to the group in CodeLinksGTs. Unlike GetItemType, the
        /// result is not sorted, and a "*" type is not filtered out here.
        /// </summary>
        public static List<ItemType> GetTypesByGroup(String Group)
        {
            List<ItemType> nInvTypes = new List<ItemType>();
            using (MelvinixDataContext fxSql = new MelvinixDataContext())
            {
                nInvTypes = fxSql.CodeLinksGTs.Where(T => T.InventoryGroup == Group).
                    Select(T => new ItemType
                    {
                        Types = T.InventoryType
                    }).Distinct().ToList();
            }
            return nInvTypes;
        }

        public static List<GroupTypeList> GetGroupTypesList()
        {
            List<GroupTypeList> nTypeList = new List<GroupTypeList>();
            using (MelvinixDataContext fxSql = new MelvinixDataContext())
            {
                // GroupBy followed by ToList pulls the link rows into memory grouped by
                // InventoryGroup, so the loops below run in memory.
                var result = fxSql.CodeLinksGTs.GroupBy(x => new {x.InventoryGroup}).ToList();

                foreach (var grouplist in result) //each Group in list
                {
                    // "*" is skipped both as a group and as a type. Example: the link rows
                    // (G1,T2), (G1,T1), (G1,*) and (*,T3) give one entry, G1 with types [T1, T2],
                    // and the (*,T3) group is dropped.
                    if (grouplist.Key.InventoryGroup != "*")
                    {
                        GroupTypeList nGT = new GroupTypeList();
                        nGT.Group = grouplist.Key.InventoryGroup;

                        nGT.TypeList = new List<ItemType>();
                        // Types are sorted before they are added, so each TypeList is
                        // alphabetical, while groups keep the order GroupBy returned.
                        foreach (var itemdata in grouplist.OrderBy(x => x.InventoryType))
                        {
                            if (itemdata.InventoryType != "*")
                            {
                                ItemType nT = new ItemType();
                                nT.Types = itemdata.InventoryType;
                                nGT.TypeList.Add(nT);
                            }
                        }
                        nTypeList.Add(nGT);
                    }
                }
            }
            return nTypeList;
        }

        /// <summary>
        /// Builds the same shape as the parameterless overload but keeps only the group equal to
        /// InvGroup, so the list has one entry or none. The whole table is still grouped in memory
        /// first.
        /// </summary>
        public static List<GroupTypeList> GetGroupTypesList(String InvGroup)
        {
            List<GroupTypeList> nTypeList = new List<GroupTypeList>();
            using (MelvinixDataContext fxSql = new MelvinixDataContext())
            {
                var result = fxSql.CodeLinksGTs.GroupBy(x => new { x.InventoryGroup }).ToList();
                foreach (var grouplist in result) //each Group in list
                {
                    // This is C# ordinal string equality on in-memory data, so the case must match
                    // exactly.
                    if (grouplist.Key.InventoryGroup == InvGroup)
                    {
                        GroupTypeList nGT = new GroupTypeList();
                        nGT.Group = grouplist.Key.InventoryGroup;
                        nGT.TypeList = new List<ItemType>();
                        foreach (var itemdata in grouplist.OrderBy(x => x.InventoryType))
                        {
                            if (itemdata.InventoryType != "*")
                            {
                                ItemType nT = new ItemType();
                                nT.Types = itemdata.InventoryType;
                                nGT.TypeList.Add(nT);
                            }
                        }
                        nTypeList.Add(nGT);
                    }
                }
            }
            return nTypeList;
        }

        /// <summary>
        /// Returns the distinct brands linked to the type in CodeLinksTBs, unsorted.
        /// </summary>
        public static List<ItemCategories> GetBrandsByType(String Type)
        {
            List<ItemCategories> nInvBrands = new List<ItemCategories>();
            using (MelvinixDataContext fxSql = new MelvinixDataContext())
            {
                nInvBrands = fxSql.CodeLinksTBs.Where(T => T.InventoryType == Type).
                    Select(T => new ItemCategories
                    {
                        Brands = T.InventoryBrand
                    }).Distinct().ToList();
            }
            return nInvBrands;
        }

        /// <summary>
        /// Selects InventoryGroup rows in CodeLookups whose CodeText equals the division, ignoring
        /// case, and takes the group name from Code1. There is no Distinct here, so a group listed
        /// twice for a division appears twice.
        /// </summary>
        public static List<ItemGroup> GetGroupsByDivision(String Division)
        {
            List<ItemGroup> nGroups = new List<ItemGroup>();
            using (MelvinixDataContext fxSql = new MelvinixDataContext())
            {
                nGroups = fxSql.CodeLookups.Where(T => T.CodeType == "InventoryGroup" && T.CodeText.ToUpper() == Division.ToUpper()).
                    Select(T => new ItemGroup
                    {
                        Groups = T.Code1
                    }).ToList();
            }
            return nGroups;
        }

    }
}
