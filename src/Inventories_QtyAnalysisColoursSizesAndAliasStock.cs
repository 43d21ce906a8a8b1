/*
 * Compares each product's recorded on-hand quantity with totals rebuilt from its movement history,
 * and maintains colour, size and alias lookups along with alias stock and on-order counters.
 * AnalizeInventoryQty filters products and their warehouse rows, loads the matches, then analyses
 * them in parallel. Products flagged by LotSize are analysed per alias, and other products as one
 * part number. The remaining methods each open their own data context and issue a single query or
 * a short ordered series of SQL statements. The alias updaters can share a caller-supplied
 * SqlConnection.
 */
using MelvinixDataLib;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Linq.SqlClient;
using System.Data.SqlClient;

namespace MiraLin
{
    public partial class Inventories
    {
        /// <summary>
        /// Reads each product's aliases with the product, so that no thread of the parallel
        /// analyses queries the shared context.
        /// </summary>
        static System.Data.Linq.DataLoadOptions LoadAliasesWithItems()
        {
            var LoadAliases = new System.Data.Linq.DataLoadOptions();
            LoadAliases.LoadWith<MelvinixDataLib.Inventory>(I => I.InventoryAlias);
            return LoadAliases;
        }

        /// <summary>
        /// Each filter argument set to "*" or "" means no filter on that field; any other value is
        /// compared trimmed and case-insensitively. IncludeAlias only matters for products whose
        /// LotSize is true. The returned list comes from a ConcurrentBag, so its order follows no
        /// sort.
        /// </summary>
        public static List<ItemQtyAnalysis> AnalizeInventoryQty(DateTime FromDate, string Division, string Group, string Type, string Brand, bool IncludeAlias)
        {
            // A thread-safe bag is needed because the parallel loop adds results from several
            // threads at once.
            var AnaBag = new ConcurrentBag<ItemQtyAnalysis>();

            using (var DC = new MelvinixDataContext())
            {
                DC.LoadOptions = LoadAliasesWithItems();
                // Build inventory query
                var invQuery = PredicateBuilder.True<MelvinixDataLib.Inventory>();
                // Division restricts warehouse rows, while Group, Type and Brand restrict the
                // product rows they are joined to.
                var invWhQuery = PredicateBuilder.True<InventoryWarehouse>();

                // Apply filters
                if (Division != "*" && Division != "")
                {
                    // Example: Division " wh1 " matches a stored WareHouse of "WH1 " because both
                    // sides are upper-cased and trimmed.
                    invWhQuery = invWhQuery.And(InvWH => InvWH.WareHouse.ToUpper().Trim() == Division.ToUpper().Trim());
                }
                if (Group != "*" && Group != "")
                {
                    invQuery = invQuery.And(I => I.InventoryGroup.ToUpper().Trim() == Group.ToUpper().Trim());
                }
                if (Type != "*" && Type != "")
                {
                    invQuery = invQuery.And(I => I.InventoryType.ToUpper().Trim() == Type.ToUpper().Trim());
                }
                if (Brand != "*" && Brand != "")
                {
                    invQuery = invQuery.And(I => I.InventoryCategory.ToUpper().Trim() == Brand.ToUpper().Trim());
                }

                // Apply base filter for WebActive
                invQuery = invQuery.And(I => I.WebActive == false);

                // Get inventory items
                var inventories = DC.Inventories.Where(invQuery);
                // The join yields one row per matching warehouse row; a product with rows in
                // several warehouses is the same tracked object each time, so Distinct below keeps
                // it once.
                var invWarehouses = DC.InventoryWarehouses.Where(invWhQuery);

                // Join with warehouse information
                var MelvinixInventory = from Invent in inventories
                                     join InvWH in invWarehouses
                                     on Invent.PartNumber equals InvWH.PartNumber
                                     select new { Invent, InvWH } into h
                                     where h.Invent.WebActive == false
                                     select h.Invent;

                // Process items in parallel
                Parallel.ForEach(MelvinixInventory.ToList().Distinct(), item =>
                {
                    // A failure on one product is written to the console and that product is left
                    // out of the result; the other products are still analysed.
                    try
                    {
                        // A LotSize product with IncludeAlias set produces one result per alias,
                        // priced at AltCost. A product with no aliases produces no result at all.
                        if (item.LotSize == true && IncludeAlias)
                        {
                            foreach (var UL in item.InventoryAlias)
                            {
                                // The alias overload receives both the master part number and the
                                // alias code.
                                var MelvinixItemAna = GetItemAnalysis(item.PartNumber, UL.Alias, FromDate);
                                // Each total sums Qty1 over one TransType, split by the
                                // Consignment flag. The expected quantities take OHQty or
                                // ConsOHQty from the last returned row and clamp negatives to 0.
                                // For example, a last OHQty of -3 gives ExpectedOHQty 0, while
                                // TotalCost still multiplies -3 by AltCost.
                                var IQA = new ItemQtyAnalysis
                                {
                                    PartNumber = UL.Alias,
                                    Description = item.Description,
                                    Barcode = UL.AliasBarcode,
                                    CurrentOHQty = (double)UL.OnHandQty,
                                    CurrentConsOHQty = UL.ConsOnHandQty,
                                    TotalGVRQty = MelvinixItemAna.Where(x => x.TransType == "GRV" && x.Consignment == false).Sum(x => x.Qty1),
                                    TotalGVRConsQty = MelvinixItemAna.Where(x => x.TransType == "GRV" && x.Consignment == true).Sum(x => x.Qty1),
                                    TotalCCVQty = MelvinixItemAna.Where(x => x.TransType == "CCV" && x.Consignment == false).Sum(x => x.Qty1),
                                    TotalCCVConsQty = MelvinixItemAna.Where(x => x.TransType == "CCV" && x.Consignment == true).Sum(x => x.Qty1),
                                    TotalIBTQty = MelvinixItemAna.Where(x => x.TransType == "IBT" && x.Consignment == false).Sum(x => x.Qty1),
                                    TotalIBTConsQty = MelvinixItemAna.Where(x => x.TransType == "IBT" && x.Consignment == true).Sum(x => x.Qty1),
                                    TotalInvoiceQty = MelvinixItemAna.Where(x => x.TransType == "INV" && x.Consignment == false).Sum(x => x.Qty1),
                                    TotalInvoiceConsQty = MelvinixItemAna.Where(x => x.TransType == "INV" && x.Consignment == true).Sum(x => x.Qty1),
                                    TotalCreditQty = MelvinixItemAna.Where(x => x.TransType == "CRED" && x.Consignment == false).Sum(x => x.Qty1),
                                    TotalCreditConsQty = MelvinixItemAna.Where(x => x.TransType == "CRED" && x.Consignment == true).Sum(x => x.Qty1),
                                    TotalAdjustQty = MelvinixItemAna.Where(x => x.TransType == "ADJ" && x.Consignment == false).Sum(x => x.Qty1),
                                    TotalAdjustConsQty = MelvinixItemAna.Where(x => x.TransType == "ADJ" && x.Consignment == true).Sum(x => x.Qty1),
                                    ExpectedOHQty = Math.Max(0, MelvinixItemAna.Select(x => x.OHQty).LastOrDefault()),
                                    ExpectedConsOHQty = Math.Max(0, MelvinixItemAna.Select(x => x.ConsOHQty).LastOrDefault()),
                                    LastReceivedCost = (double)UL.AltCost,
                                    TotalCost = Math.Round((MelvinixItemAna.Select(x => x.OHQty).LastOrDefault() * (double)UL.AltCost), 2),
                                    IsAlias = true
                                };

                                // Empty history gives zero totals, because Sum over no rows is 0
                                // and LastOrDefault yields 0.
                                AnaBag.Add(IQA);
                            }
                        }
                        else
                        {
                            // For non-alias products, a null OnHandQty or LastReceivedCost counts
                            // as 0.
                            var MelvinixItemAna = GetItemAnalysis(item.PartNumber, FromDate);
                            // These values are computed the same way as in the alias branch, but
                            // they use the product's own barcode, quantities and LastReceivedCost.
                            var IQA = new ItemQtyAnalysis
                            {
                                PartNumber = item.PartNumber,
                                Description = item.Description,
                                Barcode = item.Barcode,
                                CurrentOHQty = item.OnHandQty ?? 0,
                                CurrentConsOHQty = item.ConsOHQty,
                                TotalGVRQty = MelvinixItemAna.Where(x => x.TransType == "GRV" && x.Consignment == false).Sum(x => x.Qty1),
                                TotalGVRConsQty = MelvinixItemAna.Where(x => x.TransType == "GRV" && x.Consignment == true).Sum(x => x.Qty1),
                                TotalCCVQty = MelvinixItemAna.Where(x => x.TransType == "CCV" && x.Consignment == false).Sum(x => x.Qty1),
                                TotalCCVConsQty = MelvinixItemAna.Where(x => x.TransType == "CCV" && x.Consignment == true).Sum(x => x.Qty1),
                                TotalIBTQty = MelvinixItemAna.Where(x => x.TransType == "IBT" && x.Consignment == false).Sum(x => x.Qty1),
                                TotalIBTConsQty = MelvinixItemAna.Where(x => x.TransType == "IBT" && x.Consignment == true).Sum(x => x.Qty1),
                                TotalInvoiceQty = MelvinixItemAna.Where(x => x.TransType == "INV" && x.Consignment == false).Sum(x => x.Qty1),
                                TotalInvoiceConsQty = MelvinixItemAna.Where(x => x.TransType == "INV" && x.Consignment == true).Sum(x => x.Qty1),
                                TotalCreditQty = MelvinixItemAna.Where(x => x.TransType == "CRED" && x.Consignment == false).Sum(x => x.Qty1),
                                TotalCreditConsQty = MelvinixItemAna.Where(x => x.TransType == "CRED" && x.Consignment == true).Sum(x => x.Qty1),
                                TotalAdjustQty = MelvinixItemAna.Where(x => x.TransType == "ADJ" && x.Consignment == false).Sum(x => x.Qty1),
                                TotalAdjustConsQty = MelvinixItemAna.Where(x => x.TransType == "ADJ" && x.Consignment == true).Sum(x => x.Qty1),
                                ExpectedOHQty = Math.Max(0, MelvinixItemAna.Select(x => x.OHQty).LastOrDefault()),
                                ExpectedConsOHQty = Math.Max(0, MelvinixItemAna.Select(x => x.ConsOHQty).LastOrDefault()),
                                LastReceivedCost = item.LastReceivedCost ?? 0,
                                TotalCost = Math.Round((MelvinixItemAna.Select(x => x.OHQty).LastOrDefault() * (item.LastReceivedCost ?? 0)), 2),
                                IsAlias = false
                            };

                            // Only a fully built record is added, so a product appears either
                            // complete or not at all.
                            AnaBag.Add(IQA);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Log error but continue processing other items
                        Console.WriteLine($"Error analyzing {item.PartNumber}: {ex.Message}");
                    }
                });
            }

            // This is copied after Parallel.ForEach returns, which happens only when every item
            // has finished.
            return AnaBag.ToList();
        }

        /// <summary>
        /// Returns true only when one row matches both the colour code and its description, each
        /// compared trimmed and case-insensitively.
        /// </summary>
        public static bool IsColourInTable(string Colour, string ColourDesc)
        {
            using (MelvinixDataContext DC = new MelvinixDataContext())
            {
                // FirstOrDefault stops at the first match, so duplicate rows still give true.
                return (DC.InvColours.Where(C => C.Colour.ToUpper().Trim() == Colour.ToUpper().Trim() && C.ColourDesc.ToUpper().Trim() == ColourDesc.ToUpper().Trim()).FirstOrDefault() != null) ? true : false;
            }
        }

        /// <summary>
        /// Inserts the values exactly as given, untrimmed and with no duplicate check;
        /// IsColourInTable is the separate existence test.
        /// </summary>
        public static void InsertColour(string Colour, string ColourDesc)
        {
            using (MelvinixDataContext DC = new MelvinixDataContext())
            {
                var IC = new MelvinixDataLib.InvColour();
                IC.Colour = Colour;
                IC.ColourDesc = ColourDesc;

                DC.InvColours.InsertOnSubmit(IC);
                // Submitting inside the using block commits the row before the context is
                // disposed. A database constraint violation surfaces here as an exception to the
                // caller.
                DC.SubmitChanges();
            }
        }

        /// <summary>
        /// Stores the code in Size and the description in SizeDescr exactly as passed, with no
        /// existence check.
        /// </summary>
        public static void InsertSize(string Size, string SizeDesc)
        {
            using (MelvinixDataContext DC = new MelvinixDataContext())
            {
                var IC = new MelvinixDataLib.InvSize();
                IC.Size = Size;
                IC.SizeDescr = SizeDesc;

                DC.InvSizes.InsertOnSubmit(IC);
                DC.SubmitChanges();
            }
        }

        /// <summary>
        /// Both the size code and the description must match, each trimmed and case-insensitive.
        /// </summary>
        public static bool IsSizeInTable(string Size, string SizeDesc)
        {
            using (MelvinixDataContext DC = new MelvinixDataContext())
            {
                return (DC.InventorySizes.Where(C => C.Size.ToUpper().Trim() == Size.ToUpper().Trim() && C.SizeDesc.ToUpper().Trim() == SizeDesc.ToUpper().Trim()).FirstOrDefault() != null) ? true : false;
            }
        }

        /// <summary>
        /// Alias codes are compared trimmed and case-insensitively, so " ab1" and "AB1 " count as
        /// the same alias.
        /// </summary>
        public static bool IsAliasInTable(string AliasItemcode)
        {
            using (MelvinixDataContext DC = new MelvinixDataContext())
            {
                return (DC.InventoryAlias.Where(C => C.Alias.ToUpper().Trim() == AliasItemcode.ToUpper().Trim()).FirstOrDefault() != null) ? true : false;
            }
        }

        /// <summary>
        /// Sets the LotSize flag on the product row. AnalizeInventoryQty uses that flag to decide
        /// whether to analyse the product per alias.
        /// </summary>
        public static void UpdateInventoryIsAlias(string Itemcode, int IsAlias)
        {
            using (MelvinixDataContext DC = new MelvinixDataContext())
            {
                // The {0} and {1} placeholders are sent as SQL parameters, not spliced into the
                // text. An unknown part number updates no rows and raises no error.
                DC.ExecuteCommand("UPDATE Inventory SET LotSize =  {0} WHERE PartNumber = {1}", IsAlias, Itemcode);

            }
        }

        /// <summary>
        /// Description and Itemcode come from the arguments and are copied into every row. Qty
        /// starts at 0 for the caller to fill in.
        /// </summary>
        public static List<InventoryAliasList> GetAliasList(string Itemcode, string Description)
        {
            using (MelvinixDataContext DC = new MelvinixDataContext())
            {
                // Itemcode is matched with plain equality, unlike the trimmed, upper-cased matches
                // used elsewhere in this class.
                return (from A in DC.InventoryAlias
                        where A.Itemcode == Itemcode
                        select new InventoryAliasList
                        {
                            Alias = A.Alias,
                            AliasBarcode = A.AliasBarcode,
                            Colour = A.Colour,
                            Size = A.Size,
                            CurrentOnHand = A.OnHandQty,
                            CurrentConsOnHand = A.ConsOnHandQty,
                            Description = Description,
                            MasterItemCode = Itemcode,
                            ACost = A.AltCost,
                            ASelling = A.AltSelling,
                            Qty = 0
                        }).OrderBy(x => x.Colour).OrderBy(x => x.Size).ToList();
            }
        }

        /// <summary>
        /// Adds Qty to the alias total and to its warehouse row, and stamps LastReceivedDate; a
        /// negative Qty lowers both. The three statements must run in this order. The warehouse row
        /// has to exist before the final UPDATE, or a first receipt into a new warehouse would
        /// change no rows.
        /// </summary>
        public static void UpdateAliasOHReceived(string AliasItemcode, double Qty, string Warehouse, SqlConnection externalConn = null)
        {
            // When externalConn is given, the statements run on the caller's connection; otherwise
            // the context opens its own default connection.
            using (var DC = externalConn != null
                ? new MelvinixDataContext(externalConn)
                : new MelvinixDataContext())
            {
                // Update alias OnHandQty
                DC.ExecuteCommand(
                    "UPDATE InventoryAlias SET OnHandQty = OnHandQty + {0}, LastReceivedDate = GETDATE() WHERE Alias = {1}",
                    Qty, AliasItemcode);

                // Update alias warehouse (insert if not exists - guard against Alias > 50 chars)
                DC.ExecuteCommand(
                    "IF LEN({0}) <= 50 AND NOT EXISTS (SELECT 1 FROM InventoryAliasWarehouse WHERE Alias = {0} AND WareHouse = {1}) " +
                    "INSERT INTO InventoryAliasWarehouse (Alias, OnHandQty, ConsOnHandQty, WareHouse) VALUES ({0}, 0, 0, {1})",
                    AliasItemcode, Warehouse.Trim());

                // Update alias warehouse qty
                DC.ExecuteCommand(
                    "UPDATE InventoryAliasWarehouse SET OnHandQty = OnHandQty + {0} WHERE Alias = {1} AND WareHouse = {2}",
                    Qty, AliasItemcode, Warehouse.Trim());
            }
        }

        /// <summary>
        /// Forwards to InventoryAliasDL with the same arguments and returns its result unchanged.
        /// </summary>
        public static bool UpdateAliasOHOut(string aliasItemCode, double qty, string warehouse, SqlConnection externalConn = null)
        {
            return InventoryAliasDL.UpdateAliasOHOut(aliasItemCode, qty, warehouse, externalConn);
        }

        /// <summary>
        /// Adds Qty to the alias's OnOrderQty, and a negative Qty reduces it. Only the alias row
        /// changes, with no warehouse row involved. An unknown alias affects no rows, and
        /// ExecuteCommand's row count is discarded.
        /// </summary>
        public static void UpdateAliasOnOrder(string AliasItemcode, double Qty, SqlConnection externalConn = null)
        {
            using (var DC = externalConn != null
                ? new MelvinixDataContext(externalConn)
                : new MelvinixDataContext())
            {
                // Update alias OnOrderQty (parameterized)
                DC.ExecuteCommand(
                    "UPDATE InventoryAlias SET OnOrderQty = OnOrderQty + {0} WHERE Alias = {1}",
                    Qty, AliasItemcode);
            }
        }
    }
}
