/*
 * Searches the inventory table and rebuilds expected stock figures from raw stock transactions,
 * writing reconciliation results to CSV files. QuickItemSearch filters items by text through the
 * LINQ to SQL context. WholeSystemAnalyze sends each item, or each alias of a lot-size item,
 * through GetItemAnalysis, totals the returned rows by transaction type and consignment flag, and
 * writes a sorted CSV. ConsignmentStockAnalyze takes per-part totals from
 * WholeSystemConsignmentAnalize, matches them to inventory records and writes a second CSV.
 * GetMinQuantity runs a similar transaction query and returns the largest single positive movement
 * since a period start.
 */
using MelvinixDataLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Configuration;
using System.Data;
using System.Data.Linq.SqlClient;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace MiraLin
{
    public partial class Inventories
    {
        public enum BoughtSold { Bought, Sold }
        public enum GRVFilterOptions { NonBranches, Branches, All }
        /// <summary>
        /// Of these values, only CreditNote changes what QuickItemSearch returns; every other value
        /// leaves its filter open.
        /// </summary>
        public enum FilterType { PurchaseOrder, Invoice, CreditNote, GRV, CCV, CreditExchange, Quotation }
        public enum CostORSelling { Cost, Selling }
        public enum POFilterOptions { All, Closed, GRV, Completed, Cancelled }

        #region Search Items
        
        /// <summary>
        /// Matches key as a substring of part number, description, barcode or alternate barcode,
        /// and returns at most maxRecords items. A null key throws on key.Length inside the try, so
        /// the caller gets an empty list rather than an exception.
        /// </summary>
        public static List<MelvinixDataLib.Inventory> QuickItemSearch(string key, int maxRecords)
        {
          try
          {
            using(var FDB = new MelvinixDataLib.MelvinixDataContext())
            {
              // An empty key skips filtering and returns the first maxRecords rows in whatever
              // order the database gives, with no sort applied.
              if(key.Length > 0)
                return FDB.Inventories.Where(x => x.PartNumber.Contains(key) || x.Description.Contains(key) || (x.Barcode != null && x.Barcode.Contains(key)) || (x.AltBarcode != null && x.AltBarcode.Contains(key))).Take(maxRecords).ToList();
              else
                return FDB.Inventories.Take(maxRecords).ToList();
            }
                        
          }
          catch (Exception ex)
          {
            // Any failure, whether the database or a null key, is handed to Cloud.CreateLogFile,
            // and the method then returns an empty list instead of rethrowing.
            Cloud.CreateLogFile("QuikItemSearch::Error->" + ex);
            return new List<MelvinixDataLib.Inventory>();
          }
        }

        /// <summary>
        /// Same text match as the overload above, plus one extra rule driven by ft. With
        /// CreditNote, only items whose CreditCheckCustomerAccountCode is non-null pass. With any
        /// other value the OR clause is always true and adds no restriction.
        /// </summary>
        public static List<MelvinixDataLib.Inventory> QuickItemSearch(string key, int maxRecords, FilterType ft)
        {
          try
          {
            using (var FDB = new MelvinixDataLib.MelvinixDataContext())
            {
              // The ft tests compare a captured local, so each one is a constant for the whole
              // query and only the CreditCheckCustomerAccountCode null test depends on the row.
              if (key.Length > 0)
                return FDB.Inventories.Where(x => (x.PartNumber.Contains(key) || x.Description.Contains(key) || (x.Barcode != null && x.Barcode.Contains(key)) || (x.AltBarcode != null && x.AltBarcode.Contains(key))) && (ft == FilterType.CreditNote && x.CreditCheckCustomerAccountCode != null || ft != FilterType.CreditNote)).Take(maxRecords).ToList();
              else
                return FDB.Inventories.Where(x => ft == FilterType.CreditNote && x.CreditCheckCustomerAccountCode != null || ft != FilterType.CreditNote).Take(maxRecords).ToList();
            }

          }
          catch (Exception ex)
          {
            Cloud.CreateLogFile("QuikItemSearch::Error->" + ex);
            return new List<MelvinixDataLib.Inventory>();
          }
        }
        #endregion

        #region Whole System Analyze

        /// <summary>
        /// One reconciliation row, for either a stock item or one of its aliases. It holds the
        /// current on-hand figures, the movement totals split into own and consignment stock, and
        /// the expected figures taken from the transaction history.
        /// </summary>
        public class ItemQtyAnalysis
        {
            public string PartNumber { get; set; }
            public string Description { get; set; }
            public string Barcode { get; set; }
            /// <summary>
            /// Own-stock on-hand as recorded on the item or alias at the time of analysis; it is
            /// compared against ExpectedOHQty.
            /// </summary>
            public double CurrentOHQty { get; set; }
            public double CurrentConsOHQty { get; set; }
            /// <summary>
            /// Each Total* pair sums Qty1 over rows of one TransType (GRV, CCV, IBT, INV, CRED,
            /// ADJ), with the Cons variant taking rows whose Consignment flag is true.
            /// </summary>
            public double TotalGVRQty { get; set; }
            public double TotalGVRConsQty { get; set; }
            public double TotalCCVQty { get; set; }
            public double TotalCCVConsQty { get; set; }
            public double TotalIBTQty { get; set; }
            public double TotalIBTConsQty { get; set; }
            public double TotalInvoiceQty { get; set; }
            public double TotalInvoiceConsQty { get; set; }
            public double TotalCreditQty { get; set; }
            public double TotalCreditConsQty { get; set; }
            public double TotalAdjustQty { get; set; }
            public double TotalAdjustConsQty { get; set; }
            /// <summary>
            /// The OHQty of the last analysis row, floored at zero; an empty history gives 0.
            /// </summary>
            public double ExpectedOHQty { get; set; }
            public double ExpectedConsOHQty { get; set; }
            public double LastReceivedCost { get; set; }
            /// <summary>
            /// The unfloored last OHQty times LastReceivedCost, rounded to 2 decimals, so a
            /// negative balance gives a negative cost.
            /// </summary>
            public double TotalCost { get; set; }
            /// <summary>
            /// True when the row was built from an InventoryAlia entry rather than from the parent
            /// item.
            /// </summary>
            public bool IsAlias { get; set; }
        }

        /// <summary>
        /// Builds one ItemQtyAnalysis per item, or per alias when IncludeAlias is set. It sorts
        /// them by the size of the own-stock mismatch and writes the mismatched rows to a new CSV.
        /// Returns the file path, or an empty string if anything outside the per-item work fails.
        /// </summary>
        public static string WholeSystemAnalyze(bool IncludeAlias)
        {
            try
            {
                // The GUID makes every run write a new file, so earlier reports are never
                // overwritten. The C:\temp folder must already exist or StreamWriter throws.
                string filename = @"C:\temp\system_analyze_" + Guid.NewGuid().ToString() + ".csv";

                // This fixed start date is passed to every GetItemAnalysis call, so transactions
                // before it never count towards the totals.
                DateTime FromDate = new DateTime(2023, 1, 1);


                // Create a ConcurrentBag for ItemQtyAnalysis
                var AnaBag = new ConcurrentBag<ItemQtyAnalysis>();

                using (var FDB = new MelvinixDataLib.MelvinixDataContext())
                {
                    // The items and their aliases are read before the loop.
                    FDB.LoadOptions = LoadAliasesWithItems();
                    // Items are analysed concurrently, so results go into a ConcurrentBag and
                    // their order is lost until the sort below. Each item makes its own
                    // GetItemAnalysis round trip.
                    Parallel.ForEach(FDB.Inventories.ToList(), new ParallelOptions
                    {
                        MaxDegreeOfParallelism = Environment.ProcessorCount * 2 // Maximize parallelism
                    }, item =>
                    {
                        try
                        {

                            // Lot-size items give one row per alias only when IncludeAlias is
                            // true. Otherwise, or for items that are not lot-size, the parent part
                            // number is analysed once.
                            if (item.LotSize == true && IncludeAlias)
                            {
                                foreach (MelvinixDataLib.InventoryAlia alias in item.InventoryAlias)
                                {
                                    // The alias overload takes the item's movements posted
                                    // under the alias code.
                                    List<ItemAnalysis> itemAnalysis = GetItemAnalysis(item.PartNumber, alias.Alias, FromDate);

                                    // Alias rows take the current quantities and cost from the
                                    // alias record, not the parent item. Only the description is
                                    // shared with the parent.
                                    var itemQtyAnalysis = new ItemQtyAnalysis
                                    {
                                        PartNumber = alias.Alias,
                                        Description = item.Description,
                                        Barcode = alias.AliasBarcode,
                                        CurrentOHQty = (double)alias.OnHandQty,
                                        CurrentConsOHQty = alias.ConsOnHandQty,
                                        TotalGVRQty = itemAnalysis.Where(x => x.TransType == "GRV" && x.Consignment == false).Sum(x => x.Qty1),
                                        TotalGVRConsQty = itemAnalysis.Where(x => x.TransType == "GRV" && x.Consignment == true).Sum(x => x.Qty1),
                                        TotalCCVQty = itemAnalysis.Where(x => x.TransType == "CCV" && x.Consignment == false).Sum(x => x.Qty1),
                                        TotalCCVConsQty = itemAnalysis.Where(x => x.TransType == "CCV" && x.Consignment == true).Sum(x => x.Qty1),
                                        TotalIBTQty = itemAnalysis.Where(x => x.TransType == "IBT" && x.Consignment == false).Sum(x => x.Qty1),
                                        TotalIBTConsQty = itemAnalysis.Where(x => x.TransType == "IBT" && x.Consignment == true).Sum(x => x.Qty1),
                                        TotalInvoiceQty = itemAnalysis.Where(x => x.TransType == "INV" && x.Consignment == false).Sum(x => x.Qty1),
                                        TotalInvoiceConsQty = itemAnalysis.Where(x => x.TransType == "INV" && x.Consignment == true).Sum(x => x.Qty1),
                                        TotalCreditQty = itemAnalysis.Where(x => x.TransType == "CRED" && x.Consignment == false).Sum(x => x.Qty1),
                                        TotalCreditConsQty = itemAnalysis.Where(x => x.TransType == "CRED" && x.Consignment == true).Sum(x => x.Qty1),
                                        TotalAdjustQty = itemAnalysis.Where(x => x.TransType == "ADJ" && x.Consignment == false).Sum(x => x.Qty1),
                                        TotalAdjustConsQty = itemAnalysis.Where(x => x.TransType == "ADJ" && x.Consignment == true).Sum(x => x.Qty1),
                                        ExpectedOHQty = Math.Max(0, itemAnalysis.Select(x => x.OHQty).LastOrDefault()),
                                        ExpectedConsOHQty = Math.Max(0, itemAnalysis.Select(x => x.ConsOHQty).LastOrDefault()),
                                        LastReceivedCost = (double)alias.AltCost,
                                        TotalCost = Math.Round(itemAnalysis.Select(x => x.OHQty).LastOrDefault() * (double)alias.AltCost, 2),
                                        IsAlias = true
                                    };

                                    // A failure inside this alias loop jumps to the per-item
                                    // catch, so any later aliases of the same item are skipped.
                                    AnaBag.Add(itemQtyAnalysis);


                                }
                            }
                            else
                            {
                                // The two-argument overload takes all the part's movements.
                                List<ItemAnalysis> itemAnalysis = GetItemAnalysis(item.PartNumber, FromDate);

                                // OnHandQty.Value and LastReceivedCost.Value throw when the column
                                // is null; the catch below then drops this item from the report.
                                var itemQtyAnalysis = new ItemQtyAnalysis
                                {
                                    PartNumber = item.PartNumber,
                                    Description = item.Description,
                                    Barcode = item.Barcode,
                                    CurrentOHQty = (double)item.OnHandQty.Value,
                                    CurrentConsOHQty = item.ConsOHQty,
                                    TotalGVRQty = itemAnalysis.Where(x => x.TransType == "GRV" && x.Consignment == false).Sum(x => x.Qty1),
                                    TotalGVRConsQty = itemAnalysis.Where(x => x.TransType == "GRV" && x.Consignment == true).Sum(x => x.Qty1),
                                    TotalCCVQty = itemAnalysis.Where(x => x.TransType == "CCV" && x.Consignment == false) .Sum(x => x.Qty1),
                                    TotalCCVConsQty = itemAnalysis.Where(x => x.TransType == "CCV" && x.Consignment == true).Sum(x => x.Qty1),
                                    TotalIBTQty = itemAnalysis.Where(x => x.TransType == "IBT" && x.Consignment == false).Sum(x => x.Qty1),
                                    TotalIBTConsQty = itemAnalysis.Where(x => x.TransType == "IBT" && x.Consignment == true).Sum(x => x.Qty1),
                                    TotalInvoiceQty = itemAnalysis.Where(x => x.TransType == "INV" && x.Consignment == false).Sum(x => x.Qty1),
                                    TotalInvoiceConsQty = itemAnalysis.Where(x => x.TransType == "INV" && x.Consignment == true).Sum(x => x.Qty1),
                                    TotalCreditQty = itemAnalysis.Where(x => x.TransType == "CRED" && x.Consignment == false).Sum(x => x.Qty1),
                                    TotalCreditConsQty = itemAnalysis.Where(x => x.TransType == "CRED" && x.Consignment == true).Sum(x => x.Qty1),
                                    TotalAdjustQty = itemAnalysis.Where(x => x.TransType == "ADJ" && x.Consignment == false).Sum(x => x.Qty1),
                                    TotalAdjustConsQty = itemAnalysis.Where(x => x.TransType == "ADJ" && x.Consignment == true).Sum(x => x.Qty1),
                                    ExpectedOHQty = Math.Max(0, itemAnalysis.Select(x => x.OHQty).LastOrDefault()),
                                    ExpectedConsOHQty = Math.Max(0, itemAnalysis.Select(x => x.ConsOHQty).LastOrDefault()),
                                    LastReceivedCost = (double)item.LastReceivedCost.Value,
                                    TotalCost = Math.Round(itemAnalysis.Select(x => x.OHQty).LastOrDefault() * (double)item.LastReceivedCost.Value, 2),
                                    IsAlias = false
                                };
                                AnaBag.Add(itemQtyAnalysis);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Per-item errors go only to the console and are not logged; the rest
                            // of the items carry on.
                            Console.WriteLine("Error analyzing " + item.PartNumber + ": " + ex.Message);
                        }
                    });
                }

                // Convert the ConcurrentBag back to a List<ItemQtyAnalysis>
                var analysedItems = AnaBag.ToList();
                // Largest absolute own-stock difference first. For example, expected 10 and
                // current 4 (difference 6) sorts ahead of expected 3 and current 5 (difference 2).
                analysedItems = analysedItems.OrderByDescending(x => Math.Abs(x.ExpectedOHQty - x.CurrentOHQty)).ToList();
                // Write to CSV
                using (var writer = new StreamWriter(filename))
                {
                    // The column headed TotalXferIn carries TotalCCVQty, and ConsTotalCCVQty
                    // carries the consignment CCV total. Fields are written without quoting, so
                    // the layout depends on values containing no commas.
                    writer.WriteLine("PartNumber,Description,Barcode,CurrentOHQty,TotalGVQty,TotalXferIn,TotalInvoiceQty,TotalCreditQty,TotalAdjustQty,ExpectedOHQty,OHQtyDifference,LastReceivedCost,TotalCost,ConsCurrentOHQty,ConsTotalGVQty,ConsTotalCCVQty,ConsTotalInvoiceQty,ConsTotalCreditQty,ConsTotalAdjustQty,ConsExpectedOHQty,ConsOHQtyDifference");
                    foreach (var item in analysedItems)
                    {
                        string ohqtydiff = string.Empty;
                        string consohqtydiff = string.Empty;
                        // A row is written when the own-stock or the consignment difference,
                        // rounded to 2 decimals, is non-zero. For example, expected 10 against
                        // current 7.004 rounds to 3, and the row is written even if the
                        // consignment figures match exactly.
                        if(Math.Abs(Math.Round(item.ExpectedOHQty - item.CurrentOHQty, 2)) > 0 || Math.Abs(Math.Round(item.ExpectedConsOHQty - item.CurrentConsOHQty, 2)) > 0)
                        {
                            ohqtydiff = Math.Round(item.ExpectedOHQty - item.CurrentOHQty, 2).ToString();
                            consohqtydiff = Math.Round(item.ExpectedConsOHQty - item.CurrentConsOHQty, 2).ToString();

                            // Numbers are formatted with the current culture, the same as the
                            // difference strings built above.
                            writer.WriteLine($"{item.PartNumber},{item.Description},{item.Barcode},{item.CurrentOHQty},{item.TotalGVRQty},{item.TotalCCVQty},{item.TotalInvoiceQty},{item.TotalCreditQty},{item.TotalAdjustQty},{Math.Round(item.ExpectedOHQty,2)},{ohqtydiff},{item.LastReceivedCost},{item.TotalCost},{item.CurrentConsOHQty},{item.TotalGVRConsQty},{item.TotalCCVConsQty},{item.TotalInvoiceConsQty},{item.TotalCreditConsQty},{item.TotalAdjustConsQty},{Math.Round(item.ExpectedConsOHQty,2)},{consohqtydiff}");
                        }
                        
                    }                    
                }
                // The file is closed by the using block before the path is returned, so the caller
                // can open it straight away.
                return filename;
            }
            catch (Exception e)
            {
                // The error goes to Cloud.CreateLogFile, and an empty string tells the caller that
                // no file was produced.
                Cloud.CreateLogFile($"System Analyze Failed! Error:{e}");
                return "";
            }
        }
      
        #endregion

        #region WholeSystem Analyze Consignments
        /// <summary>
        /// Reconciles consignment on-hand against consignment receipts, invoices and credits per
        /// part. It writes the result to a fixed CSV path and opens that file in Explorer. Returns
        /// the path, or an empty string if any step throws.
        /// </summary>
        public static string ConsignmentStockAnalyze()
        {
            try
            {

                // A fixed name, so each run overwrites the previous report.
                var filename = @"C:\temp\consignments_analyze.csv";
                var consignmentData = new ConcurrentBag<Dictionary<string, string>>();

                // The SQL call is fully done before the loop begins, because
                // WholeSystemConsignmentAnalize returns a built list. The parallel copy into the
                // bag only reorders the rows.
                Parallel.ForEach(WholeSystemConsignmentAnalize(Cloud.KeypadConnection()), data =>
                {
                    consignmentData.Add(data);
                });

                // Group by PartNumber
                var groupedData = consignmentData.GroupBy(x => x["PartNumber"])
                                                 .ToDictionary(g => g.Key, g => g.ToDictionary(x => x["DocType"], x => new ConsData
                                                 {
                                                     TransQty = double.Parse(x["TransQty"]),
                                                     TotalTransCost = double.Parse(x["TotalTransCost"]),
                                                     UnitCostPrice = double.Parse(x["UnitCostPrice"])
                                                 }));
                // Convert to ConsSUMAnalize objects                                 
                var ConsStats = new ConcurrentBag<ConsSUMAnalize>();
                // Each part's map is keyed by DocType. This cannot hold duplicate keys, because
                // the SQL groups by PartNumber and DocType. A DBNull value turns into an empty
                // string that double.Parse rejects, and that aborts the whole analysis through the
                // outer catch.
                Parallel.ForEach(groupedData, kvp =>
                {
                    string PartNumber = kvp.Key;
                    var consData = kvp.Value;

                    double GRVQty = 0;
                    // A part with no GRV, INVOICE or CREDIT entry counts 0 for that movement. Only
                    // these three DocTypes feed the totals.
                    if(consData.TryGetValue("GRV", out var grvData) && grvData != null)
                    {
                        GRVQty = grvData.TransQty;
                    }
                    
                    double InvQty = 0;
                    if (consData.TryGetValue("INVOICE", out var invoiceData) && invoiceData != null)
                    {
                        InvQty = invoiceData.TransQty;
                    }

                    double CredQty = 0;
                    if (consData.TryGetValue("CREDIT", out var creditData) && creditData != null)
                    {
                        CredQty = creditData.TransQty;
                    }
                    double Cost = 0;
                    // Cost is the average GRV unit cost from the query. It stays 0 when the part
                    // has no consignment receipt in range.
                    if (consData.TryGetValue("GRV", out var costData))
                    {
                        Cost = costData.UnitCostPrice;
                    }                    
                    // The ConsSUMAnalize objects are gathered into a ConcurrentBag, since this
                    // loop runs in parallel.
                    var c = new ConsSUMAnalize
                    {
                        PartNumber = PartNumber,
                        GRVQty = GRVQty,
                        INVQty = InvQty,
                        CredQty = CredQty,
                        Cost = Cost
                    };
                    ConsStats.Add(c);
                });

                List<ConsSUMAnalize> consStats = ConsStats.ToList();
                List<ConsignmentStockAnalize> consignmentStockAnalize = new List<ConsignmentStockAnalize>();
                // All inventory rows are loaded into memory once, so that each part is looked up
                // in a dictionary instead of a query per part.
                using (var FDB = new MelvinixDataLib.MelvinixDataContext())
                {
                    // ToDictionary throws if two inventory rows share a PartNumber, which sends
                    // the whole method to its catch.
                    var inventoryLookup = FDB.Inventories
                             .ToDictionary(i => i.PartNumber); // Key: PartNumber, Value: Inventory object

                    // Parts that appear in transactions but not in Inventories are dropped.
                    // Expected consignment on-hand is GRV minus invoices minus credits, floored at
                    // zero: GRV 20, invoiced 12 and credited 3 gives 5. VarCost values the
                    // unfloored balance less ConsOHQty. With ConsOHQty 4, balance 5 and cost 10,
                    // VarCost is 10. A balance of -2 at the same cost gives -60, and VarCost is 0
                    // whenever ConsOHQty equals the balance exactly.
                    var filteredAnalysis = consStats
                                            .Where(c => inventoryLookup.ContainsKey(c.PartNumber)) // Only keep matching parts
                                            .Select(c => new ConsignmentStockAnalize
                                            {
                                                ItemCode = c.PartNumber,
                                                Description = inventoryLookup[c.PartNumber].Description, // Fast Dictionary Lookup
                                                ConsGRVQty = c.GRVQty,
                                                ConsInvQty = c.INVQty,
                                                ConsCreditQty = c.CredQty,
                                                OwnOHQty = (double)inventoryLookup[c.PartNumber].OnHandQty.Value, // Fast Lookup
                                                ConsOHQty = inventoryLookup[c.PartNumber].ConsOHQty,
                                                ExpectedConsOHQty = c.GRVQty - c.INVQty - c.CredQty < 0 ? 0 : c.GRVQty - c.INVQty - c.CredQty,
                                                Cost = c.Cost,
                                                VarCost = inventoryLookup[c.PartNumber].ConsOHQty != c.GRVQty - c.INVQty - c.CredQty
                                                          ? c.Cost * (c.GRVQty - c.INVQty - c.CredQty - inventoryLookup[c.PartNumber].ConsOHQty) : 0
                                            }).ToList();

                    // OwnOHQty reads OnHandQty.Value, so a null on-hand quantity throws while this
                    // list is built.
                    consignmentStockAnalize = filteredAnalysis.ToList();
                   

                }
                //write file to csv
                using (var writer = new StreamWriter(filename))
                {
                    // Description is filled in but not written to the file.
                    writer.WriteLine("ItemCode,OwnOHQty,ConsGRVQty,ConsInvQty,ConsCreditQty,ConsOHQty,ExpectedConsOHQty,CostPrice,VarianceCost");
                    foreach (var item in consignmentStockAnalize)
                    {
                        writer.WriteLine($"{item.ItemCode},{item.OwnOHQty},{item.ConsGRVQty},{item.ConsInvQty},{item.ConsCreditQty},{item.ConsOHQty},{item.ExpectedConsOHQty},{item.Cost},{item.VarCost}");
                    }
                    Console.WriteLine($"Results are in csv file '{filename}'");
                    
                }
                // Starts Explorer on the same fixed path, once the file is written and closed.
                System.Diagnostics.Process.Start("explorer", @"C:\temp\consignments_analyze.csv");

                return filename;
            }
            catch (Exception e)
            {
                // Errors go to Cloud.CreateLogFile; the empty string tells the caller that no
                // usable file exists.
                Cloud.CreateLogFile($"Consignment Stock Analyze Error: '{e}'");
                return string.Empty;
            }
        }

        /// <summary>
        /// Runs one aggregate query over consignment stock transactions, using the given connection
        /// string. It returns one string dictionary per PartNumber and DocType with the summed
        /// quantity, the summed total cost and the average unit cost. Exceptions are not caught
        /// here and pass to the caller.
        /// </summary>
        public static List<Dictionary<string, string>> WholeSystemConsignmentAnalize(string constring)
        {
            var result = new List<Dictionary<string, string>>();

            using (var conn = new System.Data.SqlClient.SqlConnection())
            {
                // The connection is opened here and closed by the using block, even when the
                // reader throws.
                conn.ConnectionString = constring;
                conn.Open();

                // GRV rows count only for active suppliers and for orders that are active,
                // completed and not cancelled, matched on order number and supplier account.
                // Invoice rows must join a FinanceSale that is not marked deleted. Credit rows are
                // matched by prefixing KCN to the FinanceCredit document number. CCV rows need no
                // join. The date filter and the aggregation apply across the union of all four.
                const string sql = @"
                WITH AllTrans AS (
                    -- Consignment GRV
                    SELECT st.PartNumber, st.DatePosted AS TransDate, 'GRV' AS DocType, st.Qty1 AS TransQty, st.UnitCost AS TransUnitCost, st.TotalCost AS TotalTransCost
                    FROM StockTransaction st
                    INNER JOIN Supplier sp ON sp.AccountCode = st.TaxInvoiceNumber
                    INNER JOIN PurchaseOrderHead ph ON ph.OrderNumber = st.YourOrderNumber AND ph.AccountCode = st.TaxInvoiceNumber
                    WHERE st.TransactionDocumentType = 'PO' AND st.TransactionDocumentSubType = 'GRV' AND st.IsActive = 1 AND sp.IsActive = 1 AND ph.IsCanceled = 0 AND ph.IsActive = 1 AND ph.IsCompleted = 1 AND st.Consignment = 1

                    UNION ALL
                    -- Consignment Invoices
                    SELECT st.PartNumber, st.DatePosted AS TransDate, 'INVOICE' AS DocType, st.Qty1 AS TransQty, st.UnitCost AS TransUnitCost, st.TotalCost AS TotalTransCost
                    FROM StockTransaction st
                    INNER JOIN FinanceSale f ON st.ReferenceNumber = f.DocNumber
                    WHERE st.TransactionDocumentType = 'POS' AND st.TransactionDocumentSubType IN ('INV', 'ASB') AND st.IsActive = 1 AND f.MarkedAsDeleted = 0 AND st.Consignment = 1

                    UNION ALL
                    -- Consignment Credits/Credit Notes
                    SELECT st.PartNumber, st.DatePosted AS TransDate, 'CREDIT' AS DocType, st.Qty1 AS TransQty, st.UnitCost AS TransUnitCost, st.TotalCost AS TotalTransCost
                    FROM StockTransaction st
                    INNER JOIN FinanceCredit fc ON CONCAT('KCN', fc.DocNumber) = st.ReferenceNumber
                    WHERE st.TransactionDocumentType = 'POS' AND st.TransactionDocumentSubType IN ('KCN') AND st.IsActive = 1 AND fc.MarkedAsDeleted = 0 AND st.Consignment = 1

                    UNION ALL
                    -- Consignment CCV
                    SELECT st.PartNumber, st.DatePosted AS TransDate, 'CCV' AS DocType, st.Qty1 AS TransQty, st.UnitCost AS TransUnitCost, st.TotalCost AS TotalTransCost
                    FROM StockTransaction st
                    WHERE st.TransactionDocumentType = 'POS' AND st.TransactionDocumentSubType = 'CCV' AND st.IsActive = 1 AND st.Consignment = 1
                )

                SELECT PartNumber, DocType, SUM(TransQty) AS TransQty, SUM(TotalTransCost) AS TotalTransCost, AVG(TransUnitCost) AS UnitCostPrice 
                FROM AllTrans
                WHERE TransDate >= '2023-11-01'
                GROUP BY PartNumber, DocType
                ORDER BY PartNumber;";

                // The reader is disposed before the connection, since the usings nest in that
                // order.
                using (var cmd = new System.Data.SqlClient.SqlCommand(sql, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Values are turned to strings with ToString, so numbers keep the
                        // formatting of the current culture. ConsignmentStockAnalyze parses them
                        // back with double.Parse under the same culture.
                        var dict = new Dictionary<string, string>
                        {
                            { "PartNumber", reader[0].ToString() },
                            { "DocType", reader[1].ToString() },
                            { "TransQty", reader[2].ToString() },
                            { "TotalTransCost", reader[3].ToString() },
                            { "UnitCostPrice", reader[4].ToString() }
                        };
                        result.Add(dict);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The numeric form of one PartNumber and DocType row from WholeSystemConsignmentAnalize.
        /// </summary>
        public class ConsData
        {
            public double TransQty { get; set; }
            public double TotalTransCost { get; set; }
            public double UnitCostPrice { get; set; }
        }
        #endregion

        #region Analyze Stock Movements

        /// <summary>
        /// Returns the largest grouped Qty1 among this part's transactions since the start of a
        /// window, or 0 if none is positive. Period is parsed as a number of days. The window
        /// starts on the first day of the month that falls that many days before
        /// Cloud.GetCurrentPeriodDate().
        /// </summary>
        public static double GetMinQuantity(string PartNumber, string Period)
        {
            using SqlConnection conObj = new SqlConnection();
            // Running maximum of the movement quantities, starting at 0, so negative-only
            // movements leave it at 0.
            double RunningQty = 0;
            conObj.ConnectionString = ConfigurationManager.ConnectionStrings["MelvinixData"].ConnectionString;
            

            conObj.Open();
            SqlCommand cmd;
            // The union covers receipts, invoices, KCN credits, adjustments, credit exchanges and
            // CCV rows. Only the first four columns are selected, and only column 3 (Qty1) is read.
            cmd = new SqlCommand(@"
                WITH AllTrans AS (
                    -- GRV
                    SELECT T0.PartNumber, ImportStampDateTime AS [TransDate], 'GRV' AS DocType, NULL AS ReferenceNumber, NULL AS CustomerCode, NULL AS Coach, NULL AS DriverCodeSalesRepCode, Qty1 AS TransQty
                    FROM StockTransaction T0
                    INNER JOIN Supplier T1 ON T1.AccountCode = T0.TaxInvoiceNumber 
                    INNER JOIN PurchaseOrderHead T2 ON T2.OrderNumber = T0.YourOrderNumber AND T2.AccountCode = T0.TaxInvoiceNumber
                    WHERE (TransactionDocumentType = 'PO' AND TransactionDocumentSubType = 'GRV') AND T0.IsActive = 1 AND T1.IsActive = 1 AND T2.IsCanceled = 0 AND T2.IsActive = 1 AND T2.IsCompleted = 1 AND T0.PartNumber = @partnumber

                    UNION ALL
                    -- Invoices
                    SELECT T0.PartNumber, DatePosted AS [TransDate], 'INVOICE' AS DocType, T0.ReferenceNumber AS ReferenceNumber, T1.CustomerCode AS CustomerCode, T3.CoachName AS Coach, T4.DriverCodeSalesRepCode AS DriverCodeSalesRepCode, Qty1 AS TransQty
                    FROM StockTransaction T0
                    INNER JOIN FinanceSale T1 ON T0.ReferenceNumber = T1.DocNumber
                    LEFT JOIN Customer T2 ON T1.CustomerCode = T2.CustomerCode
                    LEFT JOIN Coach T3 ON T2.CoachId = T3.CoachId
                    LEFT JOIN Rep T4 ON T1.RepCode = T4.RepCode
                    WHERE TransactionDocumentType = 'POS' AND TransactionDocumentSubType IN ('INV', 'ASB') AND T0.IsActive = 1 AND T1.MarkedAsDeleted = 0 AND T0.PartNumber = @partnumber

                    UNION ALL
                    -- Credits/Credit Notes
                    SELECT T0.PartNumber, DatePosted AS [TransDate], 'CREDIT' AS DocType, T0.ReferenceNumber AS ReferenceNumber, T1.CustomerCode AS CustomerCode, T3.CoachName AS Coach, T4.DriverCodeSalesRepCode AS DriverCodeSalesRepCode, Qty1 AS TransQty
                    FROM StockTransaction T0
                    INNER JOIN FinanceCredit T1 ON CONCAT('KCN', T1.DocNumber) = T0.ReferenceNumber
                    LEFT JOIN Customer T2 ON T1.CustomerCode = T2.CustomerCode
                    LEFT JOIN Coach T3 ON T2.CoachId = T3.CoachId
                    LEFT JOIN Rep T4 ON T1.RepCode = T4.RepCode
                    WHERE TransactionDocumentType = 'POS' AND TransactionDocumentSubType IN ('KCN') AND T0.IsActive = 1 AND T1.MarkedAsDeleted = 0 AND T0.PartNumber = @partnumber

                    UNION ALL
                    -- Adjustments
                    SELECT PartNumber, DatePosted AS [TransDate], 'ADJ' AS DocType, T0.ReferenceNumber AS ReferenceNumber, NULL AS CustomerCode, NULL AS Coach, NULL AS DriverCodeSalesRepCode, Qty1 AS TransQty
                    FROM StockTransaction T0
                    WHERE TransactionDocumentSubType = 'ADJ' AND IsActive = 1 AND T0.PartNumber = @partnumber

                    UNION ALL
                    -- Credit Exchanges
                    SELECT PartNumber, DatePosted AS [TransDate], 'RU' AS DocType, T0.ReferenceNumber AS ReferenceNumber, T1.CustomerCode AS CustomerCode, T3.CoachName AS Coach, T4.DriverCodeSalesRepCode AS DriverCodeSalesRepCode, Qty1 AS TransQty
                    FROM StockTransaction T0
                    INNER JOIN FinanceCredit T1 ON T0.ReferenceNumber = T1.DocNumber
                    LEFT JOIN Customer T2 ON T1.CustomerCode = T2.CustomerCode
                    LEFT JOIN Coach T3 ON T2.CoachId = T3.CoachId
                    LEFT JOIN Rep T4 ON T1.RepCode = T4.RepCode
                    WHERE TransactionDocumentSubType IN ('RU', 'SDE', 'BDE') AND T0.IsActive = 1 AND T1.MarkedAsDeleted = 0 AND T0.PartNumber = @partnumber

                    UNION ALL
                    -- CCV
                    SELECT T0.PartNumber, T0.ImportStampDateTime AS [TransDate], 'CCV' AS DocType, T0.ReferenceNumber AS ReferenceNumber, NULL AS CustomerCode, NULL AS Coach, NULL AS DriverCodeSalesRepCode, Qty1 AS TransQty
                    FROM StockTransaction T0
                    WHERE TransactionDocumentType = 'POS' AND TransactionDocumentSubType IN ('CCV') AND T0.IsActive = 1 AND T0.PartNumber = @partnumber
                )

                SELECT PartNumber as PartNumber, DocType as TransType, ReferenceNumber as DocRef, Sum(TransQty) as Qty1
                FROM AllTrans
                WHERE TransDate >= @fromdate
                GROUP BY PartNumber, DocType, ReferenceNumber, CustomerCode, Coach, DriverCodeSalesRepCode, TransDate
                ORDER BY PartNumber;", conObj);

            cmd.CommandTimeout = 2500;


            cmd.Parameters.Add(new SqlParameter("@partnumber", PartNumber));
            // The subtraction happens before the month is snapped back. For example, a period of
            // 90 days taken from a mid-month date lands in some earlier month, and the window then
            // starts on the first day of that month.
            cmd.Parameters.Add(new SqlParameter("@fromdate", Cloud.GetFirstDateOfMonth(Cloud.GetCurrentPeriodDate().Subtract(TimeSpan.FromDays(Parse.ParseInt(Period))))));

            
            SqlDataReader sqlReader;
            cmd.Connection = conObj;
            sqlReader = cmd.ExecuteReader();
            
            while (sqlReader.Read())
            {

                // Each row's Qty1 is one grouped movement, not a running balance. Rows of 5, -12
                // and 8 leave RunningQty at 8.
                if (Parse.ParseDouble(sqlReader[3].ToString()) > RunningQty)
                    RunningQty = Parse.ParseDouble(sqlReader[3].ToString());  
            }

            conObj.Close();
            // This only protects the return value, because RunningQty starts at 0 and only ever
            // rises above it.
            if(RunningQty <= 0)
                return 0;

            return RunningQty;
        }

        #endregion

        /// <summary>
        /// Materialises the sequence into a List, so later changes to the source do not affect the
        /// result. A null input returns null rather than an empty list.
        /// </summary>
        public static IList<T> ToIList<T>(IEnumerable<T> enumerable)
        {
            return (enumerable == null) ? null : enumerable.ToList();
        }
    }
}
