/*
 * Builds one ConsignmentStockAdj for a single item and supplier, using one data context that stays
 * open for every query. It first sums the supplier's GRV, INVOICE and CREDIT consignment
 * quantities since FromDate. It then joins those totals to the item's inventory row to get the
 * description, units and the own and consignment on-hand quantities. Next it adds closed,
 * non-cancelled invoice line totals since FromDate, the item's warehouse, and net own and
 * consignment movements after CountDate.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MelvinixDataLib;
using System.Collections.Generic;
using static MiraLin.Inventories.StockCount.ListInventoryforCount;

namespace MiraLin
{
    public partial class Inventories
    {
        public static ConsignmentStockAdj GetSupplierConsAdjItem(string SupplierNumber, DateTime FromDate, DateTime CountDate, string Itemcode)
        {
            ConsignmentStockAdj ConsAdj = new ConsignmentStockAdj();

            using (MelvinixDataContext Ctx = new MelvinixDataContext())
            {
                List<ConsSUM> TransData = new List<ConsSUM>();
                // The database groups the rows by part and doc type, and the query is filtered to
                // one part, so the list holds at most three rows, one per doc type.
                var ConsignData = (from C in Ctx.ConsignmentTables
                                   where (C.DocType == "GRV" || C.DocType == "INVOICE" || C.DocType == "CREDIT") & C.TransDate >= FromDate
                                   & C.SupplierNumber == SupplierNumber & C.PartNumber == Itemcode
                                   group C by new { C.PartNumber, C.DocType } into CG
                                   select new { CG.Key.PartNumber, CG.Key.DocType, TransQty = CG.Sum(x => x.TransQty) }).ToList();
                // This loop runs at most once because PartNumber is fixed. A doc type with no rows
                // keeps its quantity at 0. Single never meets a second row, since grouping gives
                // one row per part and doc type.
                foreach (var item in (from x in ConsignData select x.PartNumber).Distinct().ToList())
                {
                    ConsSUM cs = new ConsSUM();
                    cs.PartNumber = item;
                    double GRVQty = 0;
                    if (ConsignData.FindIndex(x => x.PartNumber == item & x.DocType == "GRV") >= 0)
                    {
                        GRVQty = (from x in ConsignData where x.DocType == "GRV" & x.PartNumber == item select x.TransQty).Single();
                    }
                    cs.GRVQty = GRVQty;
                    double InvQty = 0;
                    if (ConsignData.FindIndex(x => x.PartNumber == item & x.DocType == "INVOICE") >= 0)
                    {
                        InvQty = (from x in ConsignData where x.DocType == "INVOICE" & x.PartNumber == item select x.TransQty).Single();
                    }
                    cs.INVQty = InvQty;
                    double CreditQty = 0;
                    if (ConsignData.FindIndex(x => x.PartNumber == item & x.DocType == "CREDIT") >= 0)
                    {
                        CreditQty = (from x in ConsignData where x.DocType == "CREDIT" & x.PartNumber == item select x.TransQty).Single();
                    }
                    cs.CredQty = CreditQty;
                    TransData.Add(cs);
                }
                // TransData is an in-memory list, so the join with Ctx.Inventories runs in LINQ to
                // Objects over rows read from that table. Every selected column is in the group
                // key, so matching inventory rows that are identical collapse into one result.
                ConsAdj = (from T in TransData
                           join Inv in Ctx.Inventories on T.PartNumber equals Inv.PartNumber
                           group new { T, Inv } by
                           new { T.PartNumber, Inv.Description, T.GRVQty, T.INVQty, T.CredQty, Inv.OnHandQty, Inv.ConsOHQty, Inv.Units } into TG
                           select new ConsignmentStockAdj
                           {
                               // The count quantities start equal to the on-hand quantities, and
                               // the invoice fields start at 0 until they are filled in below.
                               ItemCode = TG.Key.PartNumber,
                               Description = TG.Key.Description,
                               ConsGRVQty = TG.Key.GRVQty,
                               ConsInvQty = TG.Key.INVQty,
                               ConsCreditQty = TG.Key.CredQty,
                               OwnOHQty = (double)TG.Key.OnHandQty,
                               ConsOHQty = TG.Key.ConsOHQty,
                               InvoiceQty = 0,
                               OwnQty = 0,
                               ConsQty = 0,
                               ConsCountQty = TG.Key.ConsOHQty,
                               OwnCountQty = (double)TG.Key.OnHandQty,
                               ConsVarQty = 0,
                               OwnVarQty = 0,
                               Units = TG.Key.Units
                           }
                           ).FirstOrDefault();
                // An item with no such movement since FromDate has no row to fill in.
                if (ConsAdj == null)
                    return null;

                // The two calls differ only in their last argument: false gives the own-stock
                // totals and true gives the consignment totals. Each call returns the array that
                // replaces the one just allocated.
                double[] TotalsAfterCount = new double[5];
                TotalsAfterCount = InventoryDLLINQ.GetTransactionQuantities(CountDate, ConsAdj.ItemCode, false, "NA", false, "", false);
                double[] TotalsAfterCountCons = new double[5];
                TotalsAfterCountCons = InventoryDLLINQ.GetTransactionQuantities(CountDate, ConsAdj.ItemCode, false, "NA", false, "", true);

                // These invoice lines are not filtered by supplier, only by part, header status
                // and closing date.
                var invData = (from InvL in Ctx.InvoiceLines
                               join InvH in Ctx.InvoiceHeaders on InvL.InvoiceNumber equals InvH.InvoiceNumber
                               where InvH.TransactionClosed == true & InvH.Cancelled == false & InvH.ClosedDate >= FromDate
                               & InvL.PartNumber == ConsAdj.ItemCode
                               select InvL).ToList();
                // Sum over nullable values skips nulls and returns 0 for an empty list, so .Value
                // has a number to read even when no invoices match.
                ConsAdj.InvoiceQty = invData.Sum(x => x.Quantity).Value;
                ConsAdj.OwnQty = invData.Sum(x => x.InvQty).Value;
                ConsAdj.ConsQty = invData.Sum(x => x.ConsQty).Value;
                // The count quantities were seeded from on-hand, so both variances are 0 here.
                ConsAdj.ConsVarQty = ConsAdj.ConsCountQty - ConsAdj.ConsOHQty;
                ConsAdj.OwnVarQty = ConsAdj.OwnCountQty - ConsAdj.OwnOHQty;
                ConsAdj.Warehouse = InventoryDLLINQ.GetItemWarehouse(ConsAdj.ItemCode);
                // Positions 2 and 3 are added and positions 0, 1 and 4 are subtracted. For
                // example, totals {2, 1, 5, 0, 1} give -2 - 1 + 5 + 0 - 1 = 1.
                ConsAdj.AfterOwn = (0 - TotalsAfterCount[0]) - TotalsAfterCount[1] + TotalsAfterCount[2] + TotalsAfterCount[3] - TotalsAfterCount[4];
                ConsAdj.AfterCons = (0 - TotalsAfterCountCons[0]) - TotalsAfterCountCons[1] + TotalsAfterCountCons[2] + TotalsAfterCountCons[3] - TotalsAfterCountCons[4];
            }

            return ConsAdj;

        }
    }
}
