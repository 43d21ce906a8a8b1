/*
 * Three static lookups each open their own data context, query rows for one part number and turn
 * the results into a list before the context is disposed. The purchase-order and transfer lookups
 * join detail lines to their headers by order or transfer number. The serial-number lookup reads a
 * single table filtered by object type. The methods share no state and can be called in any order.
 */
using MelvinixDataLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiraLin
{
    public partial class Inventories
    {
        
        #region Purchase Order(s)
        public static List<ItemPOHistory> GetItemPOHistory(string Partnumber)
        {
            List<ItemPOHistory> POHisL = new List<ItemPOHistory>();
            using (MelvinixDataContext fdc = new MelvinixDataContext())
            {
                // Joining with "into Orders" and then reading "from B in Orders" acts as an inner
                // join, so a line with no matching header is left out of the result.
                POHisL = (from T in fdc.OrderLines
                          join B in fdc.OrderHeaders
                          on T.OrderNumber equals B.OrderNumber into Orders
                          where T.PartNumber == Partnumber 
                          from B in Orders
                          select new ItemPOHistory
                          {
                              // Header values such as Closed, GRV and Supplier come from the order
                              // header, so they repeat on every line of the same order.
                              Closed = B.Closed,
                              GRV = B.GRV,
                              Inclusive = (double)B.Inclusive,
                              OrderDate = (DateTime)B.OrderDate,
                              OrderNumber = T.OrderNumber,
                              Price = (double)T.Price,
                              Qty = (int)T.Quantity,
                              Supplier = B.SupplierName,
                              User = B.User
                          })
                          .ToList();

            }
            // ToList runs inside the using block, so the list is complete before the context is
            // disposed; an unknown part number gives an empty list, not null.
            return POHisL;
        }

        #endregion

        #region IBT History
        public static List<ItemIBTHistory> GetItemIBTHistory(string PartNumber)
        {
            List<ItemIBTHistory> IBTHistL = new List<ItemIBTHistory>();
            using (MelvinixDataContext fdc = new MelvinixDataContext())
            {
                // The same inner-join pattern applies here, and the sort by IBTDate, newest first,
                // comes after the projection.
                IBTHistL = (from T in fdc.TransfersIBTLines
                            join B in fdc.TransfersIBTHeaders
                             on T.IBTNumber equals B.IBTNumber into Orders
                            where T.PartNumber == PartNumber
                            from B in Orders
                            select new ItemIBTHistory
                            {
                                IBTDate = (DateTime)B.IBTDate,
                                AliasItemCode = T.AliasItemcode,
                                ConsQty = (double)T.ConsTransQty,
                                IBTNo = B.IBTNumber,
                                IBTTo = B.CustomerName,
                                OwnQty = (double)T.OHTransQty,
                                Processed = B.Processed,
                                Total = (double)T.Total,
                                Warehouse = T.Warehouse.Trim(),
                                Cancelled = B.TransactionCancelled
                            }
                  ).OrderByDescending(x => x.IBTDate).ToList();
            }

            return IBTHistL;
        }
        #endregion

        #region SerialNumbers
        public static List<InvSerialNoList> GetItemSerialNumbers(string Partnumber)
        {
            List<InvSerialNoList> SerNoL = new List<InvSerialNoList>();
            using (MelvinixDataContext fdc = new MelvinixDataContext())
            {
                // Only rows whose Objecttype is GRV, NONE or ETR are returned, and each matching
                // serial row becomes one entry.
                SerNoL = (from T in fdc.InventorySerialNumbers
                          where T.PartNumber == Partnumber && (T.Objecttype == "GRV" || T.Objecttype== "NONE" || T.Objecttype == "ETR")
                          select new InvSerialNoList
                          {
                              AltSerNo = T.AlternateSerialNumber,
                              CostPrice = (double)T.CostPrice,
                              GRVNo = T.GRVNumber,
                              SerialNo = T.SerialNumber,
                              Warehouse = T.Warehouse.Trim(),
                              FARegID = (int)T.FARegID
                          }).ToList();

            }
            return SerNoL;
        }
        #endregion

    }
}
