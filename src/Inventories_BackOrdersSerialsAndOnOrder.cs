/*
 * Reads and updates stock records through LINQ to SQL, opening a new MelvinixDataContext in a using
 * block in every method, so no state or tracked entity lives past a call. Readers filter by part
 * number, serial number or warehouse and return the first match or a list. Writers load one row
 * with FirstOrDefault, change fields and call SubmitChanges on that context.
 * UpdateInventoryOOQtyFromWarehouse totals the on-order quantity over an item's warehouse rows and
 * hands the total to UpdateInventoryOOQty, which stores it on the item's Inventory row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelvinixDataLib;

namespace MiraLin
{
    public partial class Inventories
    {
       // ********************************************************
       // returns a list of backorders based on Partnumber
        public static List<ItemBackOrders> GetItemBOrders(string Partnumber)
        {
            List<ItemBackOrders> Orders = new List<ItemBackOrders>();

            using (MelvinixDataContext db = new MelvinixDataContext())
            {
                // The join yields one result per backorder line for the part, each paired with its
                // header by BONumber, so a backorder holding two lines for the same part gives two
                // entries.
                var query = from T in db.InventoryBackOrders
                            join B in db.InventoryBackOrderLines 
                            on T.BONumber equals B.BONumber

                            where B.PartNumber == Partnumber

                            select new { T, B };

                // The query runs against the database here, while the context is still open; each
                // row is copied into a new ItemBackOrders.
                foreach (var item in query)
                {
                    ItemBackOrders BOorders = new ItemBackOrders();

                    BOorders.BODate = item.T.BODate;
                    BOorders.BOnumber = item.T.BONumber;
                    BOorders.CustName = item.T.CustomerName;
                    BOorders.CustNo = item.T.CustomerNumber;
                    // A step with no date yet reads as DateTime.MinValue.
                    BOorders.DeliveredDate = item.B.DeliverDate ?? DateTime.MinValue;
                    BOorders.GRVDate = item.B.GRVDate ?? DateTime.MinValue;
                    BOorders.GRVNo = item.B.GRVNumber;
                    BOorders.InvoiceNo = item.B.InvoiceNumber;
                    BOorders.OrderDate = item.B.OrderPlacedDate ?? DateTime.MinValue;
                    BOorders.PONo = item.T.OrderNumber;
                    // Convert.ToInt32 turns the stored quantities into whole numbers for the
                    // report object.
                    BOorders.Received = Convert.ToInt32(item.B.ReceivedQty);
                    BOorders.Required = Convert.ToInt32(item.B.RequiredQty);
                    BOorders.ExpectedDate = item.B.ExpectedDate ?? DateTime.MinValue;
                    BOorders.RequiredDate = item.B.ExpectedDate ?? DateTime.MinValue;

                    Orders.Add(BOorders);

                }
            }

            return Orders;
        }

        // ********************************************************

        public static string GetItemPartNumberFromInvSerials(string SerialNumber)
        {
            string Partnumber = "000000000000";

            using (MelvinixDataContext db = new MelvinixDataContext())
            {
                var query = from T in db.InventorySerialNumbers
                            where T.SerialNumber == SerialNumber
                            select T.PartNumber;

                // FirstOrDefault replaces the starting value on every call, so the result is null
                // when no serial row matches, and the first row's part number when several match.
                Partnumber = query.FirstOrDefault();

            }

            return Partnumber;
        }

        // ********************************************************

        public static List<SerialItemForSaleList> IsSerialItemForSale(string SerialNumber)
        {
            List<SerialItemForSaleList> SerialSalelist = new List<SerialItemForSaleList>();

            using (MelvinixDataContext db = new MelvinixDataContext())
            {
                // The projection builds a SerialItemForSaleList for each serial row with this
                // exact serial number; an unknown serial gives an empty list, not null.
                var query = from T in db.InventorySerialNumbers
                            where T.SerialNumber == SerialNumber
                            select new SerialItemForSaleList {
                                ObjectType = T.Objecttype,
                                Partnumber = T.PartNumber,
                                SerialNumber = T.SerialNumber,
                                TransStore = (bool) T.TransStore,
                                FARegID = Convert.ToInt32(T.FARegID)
                            };

                SerialSalelist = query.ToList();
              

            }

            return SerialSalelist;
        }

        // ********************************************************
        /// <summary>
        /// returns the barcode of an inventory item
        /// </summary>
        public static string GetItemBarcodeSerial(string PartNumber)
        {
            string Serial = "NOT FOUND";

            using (MelvinixDataContext db = new MelvinixDataContext())
            {                
                var query = from T in db.Inventories
                          where T.PartNumber == PartNumber
                          select T.Barcode;

                // As with the serial lookup, the starting "NOT FOUND" is always overwritten, and
                // the result is null when no item has this part number.
                Serial = query.FirstOrDefault();
            }

            return Serial;
        }

        // ********************************************************

        public static void UpdateInvSerialNumCostDate(string OrderNumber, string GRVNumber, string WH, string ItemCode, double Cost, DateTime ThisDate)
        {
            InventorySerialNumber ThisInvSerial = new InventorySerialNumber();

            using (MelvinixDataContext db = new MelvinixDataContext())
            {
                // All four keys must match; only the first matching serial row gets the new cost
                // and received date, and the caller must pass values that match a row, since
                // FirstOrDefault gives null otherwise.
                ThisInvSerial = (from T in db.InventorySerialNumbers
                                 where T.OrderNumber == OrderNumber &&
                                 T.GRVNumber == GRVNumber &&
                                 T.Warehouse == WH &&
                                 T.PartNumber == ItemCode
                                 select T).FirstOrDefault();

                ThisInvSerial.CostPrice = Cost;
                ThisInvSerial.ObjectReceived = Convert.ToDateTime(ThisDate);

                // SubmitChanges writes only the fields changed on the entity this context loaded.
                db.SubmitChanges();

            }
        }

        // ********************************************************

        public static void UpdateInventorySCLastRC(string ItemCode, double Cost, DateTime ThisDate)
        {
            Inventory ThisInventory = new Inventory();

            using (MelvinixDataContext db = new MelvinixDataContext())
            {
                // The item code must match an Inventory row, because the fields below are set on
                // the row FirstOrDefault returns.
                ThisInventory = (from T in db.Inventories
                                 where T.PartNumber == ItemCode
                                 select T).FirstOrDefault();

                // StandardCost and LastReceivedCost both take the same Cost, so after a receipt
                // the standard cost follows the latest received cost.
                ThisInventory.StandardCost = Cost;
                ThisInventory.LastReceivedCost = Cost;
                ThisInventory.LastReceivedDate = ThisDate;

                db.SubmitChanges();

            }
        }

        // ********************************************************

        public static void UpdateInventoryWarehouseOOQty(string Itemcode, double OOQty, string WH, string AddOrMinus)
        {

            InventoryWarehouse ThisInventory = new InventoryWarehouse();

            using (MelvinixDataContext db = new MelvinixDataContext())
            {
                // The item and warehouse pair must match a row; the first match is the one
                // adjusted.
                ThisInventory = (from T in db.InventoryWarehouses
                                 where T.PartNumber == Itemcode && T.WareHouse == WH
                                select T).FirstOrDefault();

                double CurrentQty = Convert.ToDouble(ThisInventory.OnOrderQty);
                // Only a sign that trims to "-" subtracts; null, "+" or any other text adds. For
                // example, with 10 on order and OOQty 3, " - " gives 7 and "+" gives 13.
                double ThisQty = (AddOrMinus ?? "").Trim() == "-" ? CurrentQty - OOQty : CurrentQty + OOQty;

                ThisInventory.OnOrderQty = ThisQty;

                db.SubmitChanges();

            }
        }

        // ********************************************************

        public static void UpdateInventoryOOQtyFromWarehouse(string Partnumber)
        {
            List<InventoryWarehouse> ThisIWList = new List<InventoryWarehouse>();

            using (MelvinixDataContext db = new MelvinixDataContext())
            {
                // ToList loads every warehouse row for the part before the loop, so the sum works
                // on an in-memory copy.
                ThisIWList = (from T in db.InventoryWarehouses
                              where T.PartNumber == Partnumber
                              select T).ToList();

                double ThisOOQtyAmount = 0;
                foreach (var item in ThisIWList)
                {
                    if (item.OnOrderQty != null)
                    {
                        // Null quantities add nothing. For example, warehouse rows holding 5, null
                        // and 2.5 give a total of 7.5.
                        ThisOOQtyAmount += Convert.ToDouble(item.OnOrderQty.ToString());
                    }
                    else 
                    {
                        ThisOOQtyAmount += 0;
                    }

                    
                }

                // The total goes to UpdateInventoryOOQty, which opens its own context, so the
                // item's on-order quantity is replaced by the warehouse sum rather than added to.
                UpdateInventoryOOQty(Partnumber, ThisOOQtyAmount);

            }
            

        }

        // ********************************************************

        public static void UpdateInventoryOOQty(string Itemcode, double ThisQty)
        {
            Inventory ThisInventory = new Inventory();

            using (MelvinixDataContext db = new MelvinixDataContext())
            {
                // This sets the stored value outright; the item code must match an Inventory row
                // for the assignment below to have a row to write to.
                ThisInventory = (from T in db.Inventories
                                 where T.PartNumber == Itemcode
                                 select T).FirstOrDefault();

                ThisInventory.OnOrderQty = ThisQty;

                db.SubmitChanges();

            }
        }

        // ********************************************************

        public static bool IsSerialInvItem(string Itemcode)
        {
            bool Serialised = false;

            using (MelvinixDataContext db = new MelvinixDataContext())
            {
                var query = from T in db.Inventories
                            where T.PartNumber == Itemcode
                                select Convert.ToBoolean(T.Serialised);

                // When no item matches, FirstOrDefault gives false, so an unknown part reads as
                // not serialised.
                Serialised = query.FirstOrDefault();

            }

            return Serialised;
        }

        // ********************************************************

        public static string GetInventoryItemGroup(string Partnumber)
        {
            string InventoryGroup = "";

            using (MelvinixDataContext db = new MelvinixDataContext())
            {
                var query = from T in db.Inventories
                            where T.PartNumber == Partnumber
                            select T.InventoryGroup;

                // The empty starting value is replaced by the query result, which is null when no
                // item matches the part number.
                InventoryGroup = query.FirstOrDefault();

            }

            return InventoryGroup;
        }

        // ********************************************************

        public static List<ItemInvWarehouse> GetItemWareHouses(string Partnumber)
        {
            List<ItemInvWarehouse> Warehouses = new List<ItemInvWarehouse>();

            using (MelvinixDataContext db = new MelvinixDataContext())
            {
                // Warehouse codes are trimmed and upper-cased before sorting, so " jhb" and "JHB"
                // display and sort the same; Remove and Select always start false on every row.
                var query = (from T in db.InventoryWarehouses
                            where T.PartNumber == Partnumber
                             select new ItemInvWarehouse
                             {
                                 ID = T.ID,
                                 Active = Convert.ToBoolean(T.Active),
                                 ConsOHqty = T.ConsOHQty,
                                 OnHandQty = (double)T.OnHandQty,
                                 OnOrderQty = T.OnOrderQty ?? 0,
                                 Remove = false,
                                 Select = false,
                                 Warehouse = T.WareHouse.Trim().ToUpper()
                             }).OrderBy(x => x.Warehouse);

                // ToList runs the ordered query while the context is open, giving an empty list
                // when the part has no warehouse rows.
                Warehouses = query.ToList();

            }

            return Warehouses;
        }
    }
}
