/*
 * Holds two static stock helpers; each opens its own FeroxDataContext, and they share no state.
 * UpdateTableWarehouses sends a fixed run of parameterised UPDATE statements that set the
 * warehouse column of every row in each listed table to one value. GetSupplierConsAdj sums a
 * supplier's consignment GRV, invoice and credit quantities per part since a start date. It turns
 * those sums into one row per part and joins that row to the part's inventory record for on-hand
 * figures. It then adds invoice usage since the same date and after-count quantities taken as of
 * the count date.
 */
#pragma warning disable CS0618

using System;
using System.Collections.Generic;
using System.Linq;
using FeroxDataLib;
using MelvinixDataLib;
using Exception = System.Exception;

namespace MiraLin
{
    public partial class Inventories
    {
        /// <summary>
        /// Rewrites every row with no filter, so all records end up on SelectedWH whatever
        /// warehouse they held before.
        /// </summary>
        public static void UpdateTableWarehouses(string SelectedWH)
        {
            // One context carries every statement; disposing it closes the connection after the
            // last update or after a failure.
            using(FeroxDataContext FX = new FeroxDataContext())
            {
               // A failing statement ends the run there; updates already run are not undone here,
               // and the failure reaches the caller.
               try
                {
                   
                   // ExecuteCommand sends {0} as a query parameter, so SelectedWH is bound as a
                   // value rather than placed into the SQL text.
                   FX.ExecuteCommand("UPDATE CCVLine SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE CCVSerials SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE Consignments SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE CreditExchangeCreditLine SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE CreditExchangeHeader SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE CreditExchangeInvoiceLine SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE CreditNoteHeader SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE CreditNoteLine SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE CreditNoteSerials SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE CustConsignments SET WareHouse = {0}", SelectedWH);
                   // GRVHeader and OrderHeader name their column WarehouseShortName rather than
                   // WareHouse.
                   FX.ExecuteCommand("UPDATE GRVHeader SET WarehouseShortName = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE GRVLine SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE IBTHeader SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE InventoryAssemblies SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE InventorySerialNumber SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE InventorySerialTransfer SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE InventoryTransaction SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE InvoiceHeader SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE InvoiceLine SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE InvoiceSerials SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE JobCard SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE OrderHeader SET WarehouseShortName = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE OrderLine SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE QuoteHeader SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE QuoteLine SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE SerialTransaction SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE StockTake SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE StocktakeNotCounted SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE StockTakeQ SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE StockTakeT SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE StockTakeTransfer SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE SupplierInvoiceLines SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE TransferRequestLines SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE TransfersIBTLines SET WareHouse = {0}", SelectedWH);
                   FX.ExecuteCommand("UPDATE TransfersIBTSerialNumbers SET WareHouse = {0}", SelectedWH);
                   // Also sets each user's default warehouse, so later work defaults to the chosen
                   // warehouse.
                   FX.ExecuteCommand("UPDATE dbo.UsersNew SET DefaultWarehouse = {0}", SelectedWH);
                }
                catch (Exception)
                {
                    throw;
                }

            }
        }
        
        /// <summary>
        /// Returns an empty list when the supplier has no GRV, invoice or credit consignment rows
        /// on or after FromDate.
        /// </summary>
        public static List<ConsignmentStockAdj> GetSupplierConsAdj(string SupplierNumber, DateTime FromDate, DateTime CountDate)
        {
            List<ConsignmentStockAdj> CSA = new List<ConsignmentStockAdj>();
           

            using (FeroxDataContext FX = new FeroxDataContext())
            {
                List<ConsSUM> TCON = new List<ConsSUM>();
                // Grouping by part and document type gives at most one summed row per pair, e.g.
                // two GRV rows of 3 and 4 for one part become one GRV row of 7.
                var data = 
                       from C in FX.ConsignmentTables
                       where (C.DocType == "GRV" || C.DocType == "INVOICE" || C.DocType == "CREDIT") &&
                       C.TransDate >= FromDate && C.SupplierNumber == SupplierNumber
                       group C by new { C.PartNumber, C.DocType} into CG
                       select new {CG.Key.PartNumber, CG.Key.DocType,TransQty = CG.Sum(C => C.TransQty)};

                // Materialised once so the per-part lookups below search memory rather than the
                // database.
                var VData = data.ToList();


                // Pivots the grouped rows so each distinct part gets one ConsSUM with GRV, invoice
                // and credit totals side by side.
                foreach (var Item in VData.Select(X => X.PartNumber).Distinct().ToList())
                {
                    ConsSUM CN = new ConsSUM();
                    CN.PartNumber = Item;
                    double VGRV = 0;
                    // The FindIndex check leaves a missing document type at 0; when found, Single
                    // succeeds because the grouping allows only one row per part and type.
                    if (VData.FindIndex(x => (x.PartNumber == Item && x.DocType == "GRV")) >= 0) {VGRV = VData.Where(x => x.DocType == "GRV" && x.PartNumber == Item).Select( S => S.TransQty).Single();}
                    
                    CN.GRVQty = VGRV;

                    double VINV = 0;
                    if (VData.FindIndex(x => (x.PartNumber == Item && x.DocType == "INVOICE")) >= 0) { VINV = VData.Where(x => x.DocType == "INVOICE" && x.PartNumber == Item).Select(S => S.TransQty).Single(); }
                    CN.INVQty = VINV;

                    double VCred = 0;
                    if (VData.FindIndex(x => (x.PartNumber == Item && x.DocType == "CREDIT")) >= 0) { VCred = VData.Where(x => x.DocType == "CREDIT" && x.PartNumber == Item).Select(S => S.TransQty).Single(); }
                    CN.CredQty = VCred;
                    TCON.Add(CN);
                }


                // TCON is an in-memory list, so this join runs in memory over the inventory rows
                // read from the table, and parts with no inventory row are dropped.
                CSA = (from T in TCON
                          join Inv in FX.Inventories on T.PartNumber equals Inv.PartNumber
                          group T by new { T.PartNumber, Inv.Description, T.GRVQty, T.INVQty, T.CredQty, Inv.OnHandQty, Inv.ConsOHQty, Inv.Units } into TG
                          select new ConsignmentStockAdj()
                          {
                              // Count quantities start as copies of the on-hand quantities, and
                              // the other usage and variance fields start at zero until the loop
                              // below fills them.
                              ItemCode = TG.Key.PartNumber,
                              Description = TG.Key.Description,
                              ConsGRVQty = (double)TG.Key.GRVQty,
                              ConsInvQty = (double)TG.Key.INVQty,
                              ConsCreditQty = (double)TG.Key.CredQty,
                              OwnOHQty = (double)TG.Key.OnHandQty,
                              ConsOHQty = (double)TG.Key.ConsOHQty,
                              InvoiceQty = 0,
                              OwnQty = 0,
                              ConsQty = 0,
                              ConsCountQty = (double)TG.Key.ConsOHQty,
                              OwnCountQty = (double)TG.Key.OnHandQty,
                              ConsVarQty = 0,
                              OwnVarQty = 0,
                              ConsIBTQty = 0,
                              Units = (double)TG.Key.Units
                          }).ToList();

                foreach (var item in CSA)
                {
                    // Both calls take quantities as of CountDate for the same item and differ only
                    // in the last argument, false for own stock and true for consignment stock.
                    double[] itemOWN = InventoryDLLINQ.GetTransactionQuantities(CountDate, item.ItemCode, false, "NA", false, "", false);
                    double[] itemCON = new double[5];
                    itemCON = InventoryDLLINQ.GetTransactionQuantities(CountDate, item.ItemCode, false, "NA", false, "", true);

                    // Only closed, non-cancelled invoices with a closed date on or after FromDate
                    // count toward usage.
                    var invoiceRows = (from InvL in FX.InvoiceLines
                                       where InvL.PartNumber == item.ItemCode
                                       join InvH in FX.InvoiceHeaders on InvL.InvoiceNumber equals InvH.InvoiceNumber
                                       where InvH.TransactionClosed == true && InvH.Cancelled == false && InvH.ClosedDate >= FromDate
                                       select InvL).ToList();

                    // Quantity gives total usage, while InvQty and ConsQty split it into own and
                    // consignment parts.
                    item.InvoiceQty = (double)invoiceRows.Sum(x => x.Quantity);
                    item.OwnQty = (double)invoiceRows.Sum(x => x.InvQty);
                    item.ConsQty = (double)invoiceRows.Sum(x => x.ConsQty);
                    // Since the count fields were copied from on-hand values above, both variances
                    // come out as 0 here.
                    item.ConsVarQty = item.ConsCountQty - item.ConsOHQty;
                    item.OwnVarQty = item.OwnCountQty - item.OwnOHQty;
                    item.Warehouse = InventoryDLLINQ.GetItemWarehouse(item.ItemCode);
                    // Slots 0, 1 and 4 subtract and slots 2 and 3 add, e.g. [2, 1, 5, 0, 1] gives
                    // -2 - 1 + 5 + 0 - 1 = 1.
                    item.AfterOwn = -itemOWN[0] - itemOWN[1] + itemOWN[2] + itemOWN[3] - itemOWN[4];
                    item.AfterCons = -itemCON[0] - itemCON[1] + itemCON[2] + itemCON[3] - itemCON[4];
                }

            }
            // Rows are returned in the order the join produced them.
            return CSA;
        }
    }
}
