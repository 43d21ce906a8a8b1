/*
 * Reads and writes inventory data through MelvinixDataContext, opening a fresh context in each call
 * so no state is shared between methods. Note and warehouse lookups filter by part number. The
 * period helpers read the Parameters row for financial-year start and end dates, and
 * GetFinancialPeriod combines those with the month helpers to turn a transaction date into a
 * period number. CreateItemDataPoints calls GetItemMonthlyMovement, a raw SQL aggregation, and
 * pads its result into 24 monthly chart points. The adjustment history and audit trail methods
 * project table rows into flat list types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using MelvinixDataLib;
using System.Data.SqlClient;

namespace MiraLin
{
    public partial class Inventories
    {
        //----------------------------------------------
        // Update Inventory Item notes
        //----------------------------------------------
        public static void UpdateInventoryNotes(string Partnumber, string Notes)
        {
            try
            {
                Inventory inv = new Inventory();
                using (MelvinixDataContext context = new MelvinixDataContext())
                {
                    // The new Inventory above is discarded because this query replaces it. If no
                    // item matches, inv becomes null and setting Notes throws. The catch below
                    // passes that on, so the caller is told that nothing was saved.
                    inv = context.Inventories.Where(T => T.PartNumber == Partnumber).FirstOrDefault();
                    inv.Notes = Notes;

                    // SubmitChanges writes the Notes change tracked on the loaded entity. A
                    // database failure here also reaches the caller.
                    context.SubmitChanges();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }


        //----------------------------------------------
        // Get Inventory item notes
        //----------------------------------------------
        public static string GetItemNotes(string Partnumber)
        {
            string notes = "";
            using (MelvinixDataContext context = new MelvinixDataContext())
            {
                // Returns null, not the empty string, when no item has this part number, because
                // FirstOrDefault overwrites the initial value.
                notes = context.Inventories.Where(T => T.PartNumber == Partnumber).Select(T => T.Notes).FirstOrDefault();
            }

            return notes;
        }

        //------------------------------------------------
        // Get The List Of Item Warehouse
        //------------------------------------------------
        public static List<ItemWarehouses> GetListItemWarehouses(string ItemCode)
        {
            List<ItemWarehouses> LItemWarehouses = new List<ItemWarehouses>();

            using (MelvinixDataContext context = new MelvinixDataContext())
            {
                // The projection runs inside the query, so only the part number and warehouse
                // columns are read. An unknown item gives an empty list.
                LItemWarehouses = context.InventoryWarehouses.Where(T => T.PartNumber == ItemCode).Select(T => new ItemWarehouses { ItemCode = T.PartNumber, Warehouse = T.WareHouse }).ToList();
            }

            return LItemWarehouses;
        }

        //------------------------------------------------
        // get boolean for item in warehouse
        //------------------------------------------------
        public static bool IsItemInWarehouse(string ItemCode, string Warehouse)
        {
            using (MelvinixDataContext context = new MelvinixDataContext())
            {
                // Both sides are trimmed so padded warehouse codes still match. The result is true
                // when at least one row links the item to the warehouse.
                return context.InventoryWarehouses.Where(WH => WH.PartNumber == ItemCode && WH.WareHouse.Trim() == Warehouse.Trim()).FirstOrDefault() != null;
            }
        }

        //----------------------------------------------
        // Get Warehouse for item code
        //----------------------------------------------
        public static string GetItemWH(string ItemCode)
        {
            string wh = "";
            using (MelvinixDataContext context = new MelvinixDataContext())
            {
                // There is no ordering, so an item stocked in several warehouses gets whichever
                // row the database returns first. An item with no rows gives null.
                wh = context.InventoryWarehouses.Where(T => T.PartNumber == ItemCode).Select(T => T.WareHouse).FirstOrDefault();
            }

            return wh;
        }

        //----------------------------------------------
        // Get the first day of the last financial period
        //----------------------------------------------

        public static DateTime GetFirstFinancialPeriodLast()
        {
            DateTime dt = DateTime.Now;

            try
            {
                using (MelvinixDataContext context = new MelvinixDataContext())
                {
                    // Single throws unless Parameters holds exactly one row, and the cast throws
                    // on a null PerStartLast01. In either case the catch leaves dt as the current
                    // date and time.
                    dt = context.Parameters.Select(T => (DateTime) T.PerStartLast01).Single();
                }
            }
            catch (Exception)
            {
            }

            return dt;
        }

        //------------------------------------------------
        // The actual Function
        //-----------------------------------------------
        public static int GetFinancialPeriod(DateTime _TransDate)
        {
            // This value is returned unchanged if any step below throws.
            int iPeriod = 1;
            try
            {
                DateTime dtPeriodStart = GetFirstFinancialPeriodThis();
                DateTime dtPeriodEnd = GetTheLastDayOfMonth(dtPeriodStart);

                // Both dates are moved to the first of their month so the span between them counts
                // whole calendar months.
                DateTime dtNow = GetFirstDayOfMonth(DateTime.Now);
                DateTime dtInv = GetFirstDayOfMonth(_TransDate);

                DateTime dtFirstFin = dtPeriodStart;

                DateTimeSpan ts = DateTimeSpan.CompareDates(DateTime.Now, dtFirstFin);
                int nowmonths = ts.Months;

                DateTimeSpan invts = DateTimeSpan.CompareDates(dtNow, dtInv);
                int invyears = invts.Years;
                // Years are folded into months so an older transaction gives a total month count;
                // for example, 1 year and 3 months becomes 15.
                int invmonths = invts.Months + (invyears * 12);
                int invdays = invts.Days;

                // Dates on or after the start of the current financial year get a positive period.
                // Earlier dates within 12 months of the current month get a negative one, and
                // anything older gets -1.
                if (_TransDate >= dtPeriodStart)
                {
                    // Adding a day to the month's last day lands on the first of the next month.
                    // The span from the period start therefore covers the transaction's whole
                    // month.
                    DateTimeSpan dd = DateTimeSpan.CompareDates(GetTheLastDayOfMonth(_TransDate).AddDays(1), dtFirstFin);
                    iPeriod = dd.Months + (dd.Years * 12);
                }
                else if (invmonths <= 12)
                {
                    // Worked arithmetic: with invmonths 5 and nowmonths 2, 12 - (5 - 3) = 10,
                    // which is negated to -10.
                    iPeriod = ((12 - (invmonths - (nowmonths + 1))) * -1);
                }
                else
                {
                    iPeriod = -1;
                }
            }
            catch (Exception)
            {
            }
            return iPeriod;
        }

        //----------------------------------------------
        // Get the first day of the current financial period
        //----------------------------------------------

        public static DateTime GetFirstFinancialPeriodThis()
        {
            DateTime dt = DateTime.Now;

            try
            {

                using (MelvinixDataContext context = new MelvinixDataContext())
                {
                    // This follows the same pattern as GetFirstFinancialPeriodLast but reads
                    // PerStartThis01. Any failure yields the current date and time, which
                    // GetFinancialPeriod then uses as the period start.
                    dt = context.Parameters.Select(param => (DateTime)param.PerStartThis01).Single();
                }
            }
            catch (Exception)
            {
            }

            return dt;
        }

        //----------------------------------------------
        // Get the first day of the given date's month
        //----------------------------------------------
        public static DateTime GetFirstDayOfMonth(DateTime givenDate)
        {
            // The constructor sets midnight, so the time of day is dropped as well.
            DateTime firstDayOfMonth = new DateTime(givenDate.Year, givenDate.Month, 1);
            return firstDayOfMonth;
        }

        //----------------------------------------------
        // Get the last day of the given date's month
        //----------------------------------------------
        public static DateTime GetTheLastDayOfMonth(DateTime givenDate)
        {
            DateTime firstDayOfMonth = GetFirstDayOfMonth(givenDate);
            firstDayOfMonth = firstDayOfMonth.AddMonths(1);
            // Moving to the first of the next month and stepping back one day handles month
            // lengths and leap years; for example, any April date gives April 30 at midnight.
            DateTime lastDayOfMonth = firstDayOfMonth.Subtract(new TimeSpan(1, 0, 0, 0));

            return lastDayOfMonth;
        }

        //----------------------------------------------
        // Get the first day of the last period
        //----------------------------------------------
        public static DateTime GetFirstPeriodLast()
        {
            DateTime dt = DateTime.Now;

            using (MelvinixDataContext context = new MelvinixDataContext())
            {
                // Unlike GetFirstFinancialPeriodLast, there is no catch here. An empty Parameters
                // table gives DateTime.MinValue, and other errors reach the caller.
                dt = context.Parameters.Select(T => (DateTime)T.PerStartLast01).FirstOrDefault();
            }

            return dt;
        }

        //----------------------------------------------
        // Get the last day of the last period
        //----------------------------------------------

        public static DateTime GetLastPeriodThis()
        {
            DateTime dt = DateTime.Now;

            using (MelvinixDataContext context = new MelvinixDataContext())
            {
                // Reads PerEndThis12 from the first Parameters row. An empty table gives
                // DateTime.MinValue, and errors reach the caller.
                dt = context.Parameters.Select(T => (DateTime)T.PerEndThis12).FirstOrDefault();
            }

            return dt;
        }

        /// <summary>
        /// The result column names N, Bought and Sold must match ItemMonthMovement members, because
        /// ExecuteQuery maps them by name.
        /// </summary>
        public static List<ItemMonthMovement> GetItemMonthlyMovement(string PartNumber, DateTime FirstMonth)
        {
            using (var context = new  MelvinixDataContext())
            {
                // ExecuteQuery passes {0} and {1} as SQL parameters, taken from PartNumber and
                // FirstMonth. Each union branch tags a quantity with N, its month offset from
                // FirstMonth. Goods received count as bought by delivery date, closed
                // non-cancelled invoices count as sold by closed date, and positive credit note
                // quantities reduce sold. The outer query keeps offsets 0 to 23 and sums them per
                // month, so months with no movement are absent.
                string sql = @""
                    // in 
                    + "SELECT N, CAST(SUM(B) AS float) AS Bought, CAST(SUM(S) AS float) AS Sold"
                    + " FROM ("
                    + "   SELECT DATEDIFF(month, {1}, h.DeliveryDate) AS N, CAST(l.Qty AS float) AS B, CAST(0 AS float) AS S "
                    + "   FROM dbo.GRVLine l INNER JOIN dbo.GRVHeader h ON h.GRVNumber = l.GRVNumber "
                    + "    WHERE l.PartNumber = {0} AND h.DeliveryDate >= {1}"
                    // out
                    + "   UNION ALL"
                    + "   SELECT DATEDIFF(month, {1}, h.ClosedDate), 0, CAST(l.Quantity AS float) "
                    + "   FROM dbo.InvoiceLine l INNER JOIN dbo.InvoiceHeader h ON h.InvoiceNumber = l.InvoiceNumber "
                    + "    WHERE l.PartNumber = {0} AND h.TransactionClosed = 1 AND ISNULL(h.Cancelled, 0) = 0 AND h.ClosedDate >= {1}"
                    +"   UNION ALL"
                    + "   SELECT DATEDIFF(month, {1}, h.CreditNoteDate), 0, -CAST(l.Quantity AS float) "
                    + "   FROM dbo.CreditNoteLine l INNER JOIN dbo.CreditNoteHeader h ON h.CreditNoteNumber = l.CreditNoteNumber "
                    + "    WHERE l.PartNumber = {0} AND l.Quantity > 0 AND h.CreditNoteDate >= {1}"

                    // end
                    + " ) x"
                    + " WHERE N BETWEEN 0 AND 23"
                    + " GROUP BY N";

                return context.ExecuteQuery<ItemMonthMovement>(sql, PartNumber, FirstMonth).ToList();
            }
        }

        public static List<ChartDataPoint> CreateItemDataPoints(BoughtSold BS, string PartNumber)
        {
            DateTime currentMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // Going back 23 months from the current month gives 24 months including this one. For
            // a current month of March, firstMonth is April two years earlier.
            DateTime firstMonth = currentMonth.AddMonths(-23);

            Dictionary<int, ItemMonthMovement> itemList = new Dictionary<int, ItemMonthMovement>();
            try
            {
                // GROUP BY N in the query keeps the keys unique, so ToDictionary meets no
                // duplicates. If the query fails, the failure reaches the caller.
                itemList = GetItemMonthlyMovement(PartNumber, firstMonth).ToDictionary(m => m.N);
            }
            catch (Exception)
            {
                throw;
            }

            List<ChartDataPoint> oList = new List<ChartDataPoint>();
            
            for (int diff=0; diff<24; diff++)
            {
                DateTime dat = firstMonth.AddMonths(diff);
                ItemMonthMovement rec;
                // Months missing from the query result get 0, so the list always holds 24 points
                // in date order, with the current month last.
                double val = (itemList.TryGetValue(diff, out rec)
                    ? (BS == BoughtSold.Bought ? rec.Bought : rec.Sold)
                    : 0
                    );

                // Arg is the month without a leading zero, a slash, then the year. Math.Round uses
                // banker's rounding by default, so 2.5 becomes 2.
                oList.Add(new ChartDataPoint() {
                    Arg = dat.Month.ToString() + "/" + dat.Year.ToString(),
                    Value = Math.Round(val, 0)
                });
            }

            return oList;
        }

        
        // Return List of item Movements Adjustments
        public static List<ItemAdjustments> GetItemAdjHistory(string Partnumber)
        {
            List<ItemAdjustments> LItemAdj = new List<ItemAdjustments>();

            using (MelvinixDataContext context = new MelvinixDataContext())
            {
                // These updates run over every row of InventoryTransaction, not just this part's,
                // and they persist. They clear nulls so the float casts below do not meet them.
                context.ExecuteCommand("UPDATE InventoryTransaction SET UnitCostPrice = 0 WHERE UnitCostPrice IS NULL");
                context.ExecuteCommand("UPDATE InventoryTransaction SET UnitSellingPrice = 0 WHERE UnitSellingPrice IS NULL");

                // The casts narrow stored values to float, and Warehouse is trimmed to drop
                // padding. No order is applied, so rows come back as the database returns them.
                LItemAdj = context.InventoryTransactions.Where(T => T.PartNumber == Partnumber).Select(T => new ItemAdjustments
                {
                    AdjustDate = T.DateTime,
                    CostPrice = (float)T.UnitCostPrice,
                    Qty = (float)T.Quantity,
                    Reason = T.Reason,
                    SellingPrice = (float)T.UnitSellingPrice,
                    User = T.User,
                    Warehouse = T.Warehouse.Trim()
                }).ToList();

            }

            return LItemAdj;
        }

        // Return List of item Audit Trail
        public static List<ItemAuditTrail> GetItemAuditTrail(string PartNumber)
        {
            List<ItemAuditTrail> LItemTrail = new List<ItemAuditTrail>();

            using (MelvinixDataContext context = new MelvinixDataContext())
            {
                // Audit rows are matched where ObjectID equals the part number, whatever their
                // ObjectType. The cast to DateTime needs DateAndTime to be set.
                LItemTrail = context.AuditTrailTAs.Where(T => T.ObjectID == PartNumber).Select(T => new ItemAuditTrail
                {
                    ActionType = T.ActionType,
                    NewValue = T.NewValue,
                    ObjectType = T.ObjectType,
                    OldValue = T.OldValue,
                    TrailDate = (DateTime)T.DateAndTime,
                    Username = T.UserName,
                    Reason = T.Reason
                }).ToList();
            }

            return LItemTrail;
        }
    }
}
