/*
 * Computes reorder figures for one stock item and keeps its on-order quantity current.
 * ProcessInventoryStats loads the item or its alias row and calls UpdateOnOrderQty, which also
 * writes the open purchase-order balance back to the Inventory table. It then totals each month's
 * invoiced quantity plus transfers less credits, passes those months through CalcLeadTimeDemand,
 * and hands them on to GetStats. GetStats returns a six-slot array that the caller reads by index,
 * so both methods must agree on the slot order. Errors in ProcessInventoryStats pass to the caller,
 * except a timeout, which leaves zeros in the returned array; errors inside GetStats leave zeros in
 * its array. DateTimeSpan splits the gap between two moments into calendar years, months, days and
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MelvinixDataLib;
using System.Data;
using System.Data.SqlClient;
using System.Data.Linq;
using System.Data.Linq.SqlClient;
using System.Drawing.Drawing2D;
using System.Data.Common;

namespace MiraLin
{
    public partial class Inventories
    {
        public static MelvinixDataLib.AuditTrail Loging = new MelvinixDataLib.AuditTrail();

        /// <summary>
        /// Returns GetStats' six values for Itemcode: [0] deviation ratio, [1] average monthly
        /// sales, [2] scaled spare stock, [3] reorder level, [4] order quantity, [5] stock on hand.
        /// The item row must exist, and so must the alias row for a lot-sized alias request. Both
        /// rows are dereferenced without a null check outside the inner try, and the outer handler
        /// catches only TimeoutException.
        /// </summary>
        public static double[] ProcessInventoryStats(string Itemcode, string Alias, bool IsAlias)
        {
            
            // Stays all zeros if a timeout ends the calculation before GetStats replaces it with
            // its own array.
            double[] Results= new double[6];
            int Months = 12;
            var EndDate = DateTime.Now;
            var StartDate = DateTime.Now;

            var ForeStarDate = DateTime.Now;
            var ForeEndDate = DateTime.Now;
            var NowDate = DateTime.Now;

            using (MelvinixDataContext con = new MelvinixDataContext())
            {
                try
                {
                    MelvinixDataLib.Inventory InventoryItem = new Inventory();
                    MelvinixDataLib.InventoryAlia InventoryAliaItem = new InventoryAlia();
                    // The lookup below compares each stored part number, trimmed and upper-cased,
                    // with Itemcode exactly as passed, so callers must supply it already trimmed
                    // and in upper case.
                    Stock stock = new Stock();

                    //==================== Get Item Data ==================//
                    InventoryItem = con.Inventories.Where(x => x.PartNumber.ToUpper().Trim() == Itemcode).FirstOrDefault();

                    // The alias branch runs only for lot-sized items asked for with an alias other
                    // than the "NA" marker. Every other call, including a lot-sized item asked for
                    // with "NA", uses the main inventory row.
                    if (InventoryItem.LotSize == true && Alias != "NA")
                    {
                        // Unlike the item lookup, this query trims and upper-cases both the stored
                        // codes and the arguments.
                        InventoryAliaItem = con.InventoryAlias.Where(x => x.Itemcode.ToUpper().Trim() == Itemcode.ToUpper().Trim() && x.Alias.ToUpper().Trim() == Alias.ToUpper().Trim()).FirstOrDefault();
                        stock.ItemCode = InventoryAliaItem.Itemcode;
                        stock.IsAlias = true;
                        stock.AliasItemCode = InventoryAliaItem.Alias;
                        stock.SellingQtyYM1 = 0;
                        stock.SellingQtyYM2 = 0;
                        stock.SellingQtyYM3 = 0;
                        stock.SellingQtyYM4 = 0;
                        stock.SellingQtyYM5 = 0;
                        stock.SellingQtyYM6 = 0;
                        stock.SellingQtyYM7 = 0;
                        stock.SellingQtyYM8 = 0;
                        stock.SellingQtyYM9 = 0;
                        stock.SellingQtyYM10 = 0;
                        stock.SellingQtyYM11 = 0;
                        stock.SellingQtyYM12 = 0;
                        stock.SellingQtyTotal = 0;
                        // Alias rows supply on-hand and on-order directly, with no consignment
                        // quantities added.
                        stock.StockOnHand = InventoryAliaItem.OnHandQty;
                        stock.StockOnOrder = InventoryAliaItem.OnOrderQty;
                        stock.ROL = 0;
                        stock.ROQ1 = 0;
                        stock.ROQ2 = 0;
                        stock.ROQ3 = 0;
                        stock.ROQ4 = 0;
                        stock.ROQ5 = 0;
                        stock.ROQ6 = 0;
                        stock.ROQ12 = 0;
                        stock.OverStock = 0;
                        
                    }
                    else
                    {
                        stock.ItemCode = InventoryItem.PartNumber;
                        stock.IsAlias = false;
                        // The "NA" code matters later: invoice, credit and transfer lines are
                        // matched on AliasItemcode as well, so only lines stored with "NA" count
                        // for a plain item.
                        stock.AliasItemCode = "NA";
                        stock.SellingQtyYM1 = 0;
                        stock.SellingQtyYM2 = 0;
                        stock.SellingQtyYM3 = 0;
                        stock.SellingQtyYM4 = 0;
                        stock.SellingQtyYM5 = 0;
                        stock.SellingQtyYM6 = 0;
                        stock.SellingQtyYM7 = 0;
                        stock.SellingQtyYM8 = 0;
                        stock.SellingQtyYM9 = 0;
                        stock.SellingQtyYM10 = 0;
                        stock.SellingQtyYM11 = 0;
                        stock.SellingQtyYM12 = 0;
                        stock.SellingQtyTotal = 0;
                        // Own and consignment quantities are added together; .Value throws if the
                        // nullable quantity is empty.
                        stock.StockOnHand = (double)InventoryItem.OnHandQty.Value + (double)InventoryItem.ConsOHQty;
                        stock.StockOnOrder = (double)InventoryItem.OnOrderQty.Value + (double)InventoryItem.ConsOOQty;
                        stock.ROL = 0;
                        stock.ROQ1 = 0;
                        stock.ROQ2 = 0;
                        stock.ROQ3 = 0;
                        stock.ROQ4 = 0;
                        stock.ROQ5 = 0;
                        stock.ROQ6 = 0;
                        stock.ROQ12 = 0;
                        stock.OverStock = 0;
                    }

                    // Any failure from here on, including one rethrown by UpdateOnOrderQty, is
                    // passed on to the caller. The first step replaces the on-order value set
                    // above with the open purchase-order balance, which UpdateOnOrderQty also
                    // writes to the Inventory row through its own data context.
                    try
                    {
                        //==================== Update Order Qty ==================//
                        stock.StockOnOrder = UpdateOnOrderQty(stock.ItemCode);

                        //==================== Get Stock Values ==================//
                        //====================== Selling Months ==================//
                        NowDate = DateTime.Now;
                        NowDate = NowDate.AddMonths(1);
                        // Stepping forward a month and back a year lands on the month eleven
                        // months before the current one, and the window starts on its first day.
                        // Example: if the current month is month 12 of a year, the first month
                        // counted is month 1 of that year.
                        StartDate = clsGeneral.GetFirstDayOfMonth(NowDate.AddYears(-1));
                        
                        double QtySold = 0;

                        // S runs from 0 to Months - 1, which is twelve passes, each covering one
                        // calendar month and moving forward. The last pass covers the current
                        // month.
                        for (int S = 0; S < Months; S++)
                        {
                            
                            NowDate = clsGeneral.GetTheLastDayOfMonth(StartDate);
                            NowDate = NowDate.AddHours(23);
                            // 23 hours 59 minutes are added to the value GetTheLastDayOfMonth
                            // returns, so documents later on the final day fall inside the
                            // inclusive upper bound.
                            EndDate = NowDate.AddMinutes(59);
                            double Inv = 0;
                            // Invoice lines count only when the header is closed and not cancelled
                            // and both part number and alias code match. Any runs first so the
                            // summing query executes only when lines exist. ToList then brings the
                            // lines into memory, where Quantity.Value is unwrapped and summed.
                            if (con.InvoiceLines.Any(x => x.InvoiceHeader.ClosedDate >= StartDate && x.InvoiceHeader.ClosedDate <= EndDate && x.InvoiceHeader.TransactionClosed == true && x.InvoiceHeader.Cancelled == false && x.PartNumber == stock.ItemCode && x.AliasItemcode == stock.AliasItemCode))
                            {
                                Inv = con.InvoiceLines.Where(x => x.InvoiceHeader.ClosedDate >= StartDate && x.InvoiceHeader.ClosedDate <= EndDate && x.InvoiceHeader.TransactionClosed == true && x.InvoiceHeader.Cancelled == false && x.PartNumber == stock.ItemCode && x.AliasItemcode == stock.AliasItemCode).ToList().Sum(x => (double)x.Quantity.Value);
                            }

                            double Credit = 0;
                            // Credit note lines are filtered only by date and codes, with no
                            // status check on the header.
                            if (con.CreditNoteLines.Any(x => x.CreditNoteHeader.CreditNoteDate >= StartDate && x.CreditNoteHeader.CreditNoteDate <= EndDate && x.PartNumber == stock.ItemCode && x.AliasItemcode == stock.AliasItemCode))
                            {
                                Credit = con.CreditNoteLines.Where(x => x.CreditNoteHeader.CreditNoteDate >= StartDate && x.CreditNoteHeader.CreditNoteDate <= EndDate && x.PartNumber == stock.ItemCode && x.AliasItemcode == stock.AliasItemCode).ToList().Sum(x => (double)x.Quantity.Value);
                            }
                   
                            double IBT = 0;
                            // Transfers must be closed, processed and not cancelled; each line
                            // adds own plus consignment transferred quantity.
                            if (con.TransfersIBTLines.Any(x => x.TransfersIBTHeader.IBTDate >= StartDate && x.TransfersIBTHeader.IBTDate <= EndDate && x.TransfersIBTHeader.TransactionClosed == true && x.TransfersIBTHeader.Processed == true && x.TransfersIBTHeader.TransactionCancelled == false && x.PartNumber == stock.ItemCode && x.AliasItemcode == stock.AliasItemCode))
                            {
                                IBT = con.TransfersIBTLines.Where(x => x.TransfersIBTHeader.IBTDate >= StartDate && x.TransfersIBTHeader.IBTDate <= EndDate && x.TransfersIBTHeader.TransactionClosed == true && x.TransfersIBTHeader.Processed == true && x.TransfersIBTHeader.TransactionCancelled == false && x.PartNumber == stock.ItemCode && x.AliasItemcode == stock.AliasItemCode).ToList().Sum(x => (double)x.OHTransQty + (double)x.ConsTransQty);
                            }

                            // Net movement for the month is invoiced plus transferred minus
                            // credited. Example: 40 invoiced, 3 transferred and 5 credited gives
                            // 38. A month goes negative when credits outweigh the rest.
                            Inv = Inv + (IBT - Credit);

                            // Pass S fills SellingQtyYM(S+1), so YM1 is the oldest month in the
                            // window.
                            switch (S)
                            {
                                case 0:

                                    stock.SellingQtyYM1 = Inv;

                                    break;
                                case 1:
                                    stock.SellingQtyYM2 = Inv;

                                    break;
                                case 2:
                                    stock.SellingQtyYM3 = Inv;
                                    break;
                                case 3:
                                    stock.SellingQtyYM4 = Inv;
                                    break;
                                case 4:
                                    stock.SellingQtyYM5 = Inv;
                                    break;
                                case 5:
                                    stock.SellingQtyYM6 = Inv;
                                    break;
                                case 6:
                                    stock.SellingQtyYM7 = Inv;
                                    break;
                                case 7:
                                    stock.SellingQtyYM8 = Inv;
                                    break;
                                case 8:
                                    stock.SellingQtyYM9 = Inv;
                                    break;
                                case 9:
                                    stock.SellingQtyYM10 = Inv;
                                    break;
                                case 10:
                                    stock.SellingQtyYM11 = Inv;
                                    break;
                                case 11:
                                    stock.SellingQtyYM12 = Inv;
                                    break;

                            }
                            StartDate = StartDate.AddMonths(1);
                            // QtySold adds the same net figures, so SellingQtyTotal equals the sum
                            // of the monthly fields filled above.
                            QtySold = QtySold + Inv;
                        }
                        stock.SellingQtyTotal = QtySold;

                        // Stats keeps the months oldest first, and both CalcLeadTimeDemand and
                        // GetStats read it by position.
                        double[] Stats = new double[Months];
                        Stats[0] = stock.SellingQtyYM1;
                        Stats[1] = stock.SellingQtyYM2;
                        Stats[2] = stock.SellingQtyYM3;
                        Stats[3] = stock.SellingQtyYM4;
                        Stats[4] = stock.SellingQtyYM5;
                        Stats[5] = stock.SellingQtyYM6;
                        Stats[6] = stock.SellingQtyYM7;
                        Stats[7] = stock.SellingQtyYM8;
                        Stats[8] = stock.SellingQtyYM9;
                        Stats[9] = stock.SellingQtyYM10;
                        Stats[10] = stock.SellingQtyYM11;
                        Stats[11] = stock.SellingQtyYM12;

                        // A growth of 1 means 1%: each month is scaled by 1.01 and rounded, and
                        // zero months are filled from their neighbours.
                        double[] FinalStats = CalcLeadTimeDemand(Stats, 1);
                        double LeadDemand = 0;
                        double[] StdDev = new double[Months];
                        int XStdDev = Months - 1;
                        // i and XStdDev start at the same value and drop together, so StdDev ends
                        // up as an element-by-element copy of FinalStats in the same order. The i
                        // <= Months - 1 test always holds.
                        for (int i = Months - 1; i >= 0 && i <= Months - 1; i--)
                        {
                            StdDev[XStdDev] = FinalStats[i];
                            XStdDev--;
                        }
                        // Lead-time demand is the adjusted figure for the first two slots, which
                        // are the two earliest months of the window. Example: adjusted months of
                        // 30 and 25 give 55.
                        LeadDemand = FinalStats[0] + FinalStats[1];
                        NowDate = DateTime.Now;
                        NowDate = NowDate.AddYears(-1);
                        // The forecast window starts on the first day of the same month the sales
                        // window began and runs six months. GetStats uses it only to count
                        // business days.
                        ForeStarDate = clsGeneral.GetFirstDayOfMonth(NowDate.AddMonths(1));
                        ForeEndDate = ForeStarDate.AddMonths(6);

                        // An FP of 1 leaves the monthly average in GetStats unscaled. StdDev
                        // carries the adjusted months and Stats the raw ones.
                        Results = GetStats(ForeStarDate, ForeEndDate, 1, LeadDemand, StdDev, Stats, stock);

                        // Slots are read by index, so the order GetStats writes them in must stay
                        // in step with these lines.
                        stock.ROQ1 = Results[4];
                        stock.ROL = Results[3];
                        stock.InventoryDaysRatio = Results[1];
                        stock.StockTurnRatio = Results[0];

                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                catch (TimeoutException)
                {

                }
                return Results;
            }
        }
        /// <summary>
        /// Safety stock is the standard deviation of the adjusted months times the 90%
        /// inverse-normal value times sqrt(1/30), and the reorder level is lead-time demand plus
        /// safety. The order quantity starts from demand per business day in the forecast window
        /// less stock on order, then adds the gap between the reorder level and stock on hand. A
        /// failure leaves zeros in the slots not yet written.
        /// </summary>
        public static double[] GetStats(DateTime ForecastStartDate, DateTime ForcastEndDate, int FP, double LTDemand, double[] StdDev, double[] Stats, Stock stock)
        {
            double[] Results = new double[6];
            try
            {
                // Negative on-hand is treated as 0 for every figure below, and this clamped value
                // is what goes into slot 5.
                double SOH = stock.StockOnHand < 0 ? 0 : (double)stock.StockOnHand;
                // Fixed at 1, so the order quantity uses one day at the business-day demand rate
                // and the safety factor becomes sqrt(1/30).
                double FutureNoPeriod = 1;
                // Rounded to five places; a NaN result becomes 0 so it cannot spread into the
                // safety stock.
                double oSD = double.IsNaN(Math.Round(clsGeneral.StandardDeviation(StdDev),5)) ? 0 : Math.Round(clsGeneral.StandardDeviation(StdDev),5);

                double Confidence90 = clsGeneral.NormalDistributionConfidenceCalculator.InverseNormalDistribution(0.90, 0, 1);
                // sqrt(1/30) is about 0.1826. Example: a standard deviation of 20 gives a safety
                // stock of 20 × 0.1826 × the 90% value, about 3.65 times that value.
                double SQRTFP = Math.Sqrt((Convert.ToDouble(FutureNoPeriod) / 30));
                double Safety = oSD * Confidence90 * SQRTFP;

                double ROL = LTDemand + Safety;
                // This is the gap between the reorder level and the clamped stock on hand. It is
                // negative when stock already exceeds the level.
                double ReOrderQty = Math.Round(ROL - SOH,0);

                double BusDays = clsGeneral.CBusinessDay.CalculateBDay(ForecastStartDate, ForcastEndDate, 5, 0);
                // Double division means zero business days yields infinity or NaN rather than an
                // exception, and the slot 4 guard then stores 0.
                double TotalDLT = LTDemand / BusDays;
                double SOO = stock.StockOnOrder;
                double OrdQty = Math.Round((TotalDLT * Convert.ToDouble(FutureNoPeriod)) - SOO,0);
                // Example: demand of 60 over 130 business days is about 0.46 a day. With nothing
                // on order this rounds to 0, so the reorder gap is added: a level of 64 with 20 on
                // hand gives 44. With 10 on order the first figure rounds to -10, and the quantity
                // becomes 0 without the gap being added.
                OrdQty = OrdQty < 0 ? 0 : OrdQty + ReOrderQty;
                // Stock on hand above the reorder level always means no order, whatever the sums
                // above produced.
                OrdQty = SOH > ROL ? 0 : OrdQty;

                // This is the spread of the raw months, kept alongside oSD, which holds the spread
                // of the adjusted ones.
                double oSD1 = Math.Round(clsGeneral.StandardDeviation(Stats),5);
                double CalcAbc = Math.Sqrt(LTDemand);
                // Averages the two deviations and three times the square root of lead-time demand,
                // to one decimal. Example: deviations of 12 and 11 with demand of 64 give (12 + 11
                // + 24) / 3 = 15.7. A negative lead-time demand makes the square root NaN, which
                // slot 0 turns into 0.
                double IndSDRatio = Math.Round(((oSD + oSD1 + (CalcAbc * 3)) / 3),1);
                if (IndSDRatio.ToString() == "Nan")
                {
                    IndSDRatio = 0;
                }
                // The yearly total divided by 12, times FP, then rounded. Example: 126 sold with
                // FP 1 gives 10.5, which Math.Round's default banker's rounding takes to 10.
                double CalcRatio = Math.Round((((double)stock.SellingQtyTotal / 12) * FP));
                // Stock left after one such average month, floored at 0.
                double CalcStock = SOH - CalcRatio < 0 ? 0 : SOH - CalcRatio;

                double SellQty = Math.Round(ROL,0);
                double ReOrderQtyIncSafety = Math.Round(OrdQty,0);

                // Slots 0 to 4 each fall back to 0 when their value is NaN or infinite.
                Results[0] = (double.IsNaN(IndSDRatio) || double.IsInfinity(IndSDRatio) ? 0 : IndSDRatio); 
                Results[1] = (double.IsNaN(CalcRatio) || double.IsInfinity(CalcRatio) ? 0 : CalcRatio );
                // Slot 2 is the leftover stock scaled by 0.7 and rounded to a whole number.
                Results[2] = (double.IsNaN(Math.Round(CalcStock * 0.7, 0)) || double.IsInfinity(Math.Round(CalcStock * 0.7, 0)) ? 0 : Math.Round(CalcStock * 0.7, 0) );
                Results[3] = (double.IsNaN(SellQty) || double.IsInfinity(SellQty) ? 0 : SellQty );
                Results[4] = (double.IsNaN(ReOrderQtyIncSafety) || double.IsInfinity(ReOrderQtyIncSafety) ? 0 : ReOrderQtyIncSafety );            
                // Slot 5 returns the clamped on-hand figure, not the raw one.
                Results[5] = SOH;

                
            }
            catch (Exception)
            {

            }
            // Slots not reached before an exception stay 0.
            return Results;
        }       
        public class DivisionList
        {
            public string Divisions { get; set; }
        }
        public class ItemGroup
        {
            public string Groups { get; set; }
        }
        public class ItemType
        {
            public string Types { get; set; }
        }
        public class ItemCategories
        {
            public string Brands { get; set; }
        }
        public class ItemAltCal
        {
            public string Calibre { get; set; }
        }
        public class ItemAltModel
        {
            public string Model { get; set; }
        }
        public class ItemAltAction
        {
            public string Action { get; set; }
        }
        public class ItemPartnumber
        {
            public string Partnumber { get; set; }
        }
        public class ItemDesc
        {
            public string Description { get; set; }
        }
        public class ItemBarcode
        {
            public string barcode { get; set; }
        }
        /// <summary>
        /// Pairs a group name with its types. The constructor creates an empty list, so TypeList is
        /// not null on a new instance.
        /// </summary>
        public class GroupTypeList
        {
            public string Group { get; set; }
            public List<ItemType> TypeList { get; set; }

            public GroupTypeList()
            {
                TypeList = new List<ItemType>();
            }
        }
        public class ItemWarehouses
        {
            public string ItemCode { get; set; }
            public string Warehouse { get; set; }
        }
        public class InvoiceLineList
        {
            public DateTime ClosedDate { get; set; }
            public string ItemCode { get; set; }
            public double Qty { get; set; }
            public double Total { get; set; }
            public double Cost { get; set; }
            public string Warehouse { get; set; }
            public bool IsWholesale { get; set; }
        }
        public class CreditNoteLineList
        {
            public DateTime TransDate { get; set; }
            public string ItemCode { get; set; }
            public double Qty { get; set; }
            public double Total { get; set; }
            public double Cost { get; set; }
            public string Warehouse { get; set; }
            public bool IsWholesale { get; set; }
        }
        public class GRVLineList
        {
            public DateTime TransDate { get; set; }
            public string ItemCode { get; set; }
            public double Qty { get; set; }
            public double Total { get; set; }
            public string Warehouse { get; set; }
        }
        public class ItemPOHistory
        {
            public string OrderNumber { get; set; }
            public DateTime OrderDate { get; set; }
            public int Qty { get; set; }
            public double Price { get; set; }
            public double Inclusive { get; set; }
            public bool GRV { get; set; }
            public bool Closed { get; set; }
            public string Supplier { get; set; }
            public string User { get; set; }
        }
        /// <summary>
        /// An immutable span in calendar units, built only through the constructor or CompareDates.
        /// </summary>
        public struct DateTimeSpan
        {
            /// <summary>
            /// The phases run strictly in the order Years, Months, Days, Done, with one counting
            /// step per loop pass.
            /// </summary>
            private enum Phase { Years, Months, Days, Done }

            /// <summary>
            /// Counts whole years, then whole months from where the years ended, then whole days,
            /// and keeps the rest as hours, minutes, seconds and milliseconds. Argument order does
            /// not matter, every part is non-negative, and equal dates give all zeros. Example:
            /// from 08:00 on one day to 10:30 one year, two months and three days later gives 1, 2,
            /// 3, 2, 30, 0, 0.
            /// </summary>
            public static DateTimeSpan CompareDates(DateTime date1, DateTime date2)
            {
                // Swapping first keeps every counting loop moving forward from the earlier date.
                if (date2 < date1)
                {
                    var sub = date1;
                    date1 = date2;
                    date2 = sub;
                }

                DateTime current = date1;
                int years = 0;
                int months = 0;
                int days = 0;

                Phase phase = Phase.Years;
                DateTimeSpan span = new DateTimeSpan();

                while (phase != Phase.Done)
                {
                    switch (phase)
                    {
                        case Phase.Years:
                            // Each test adds the running count plus one to the phase's fixed
                            // starting point rather than to a moving date. This way a start near a
                            // month end is clamped against that same start on every step.
                            if (current.AddYears(years + 1) > date2)
                            {
                                phase = Phase.Months;
                                // Once one more year would pass date2, current moves forward by
                                // the years counted, and month counting starts from there.
                                current = current.AddYears(years);
                            }
                            else
                            {
                                years++;
                            }
                            break;
                        case Phase.Months:
                            if (current.AddMonths(months + 1) > date2)
                            {
                                phase = Phase.Days;
                                current = current.AddMonths(months);
                            }
                            else
                            {
                                months++;
                            }
                            break;
                        case Phase.Days:
                            if (current.AddDays(days + 1) > date2)
                            {
                                current = current.AddDays(days);
                                // The leftover is under one day, so only its hour and smaller
                                // parts are kept.
                                var timespan = date2 - current;
                                span = new DateTimeSpan(years, months, days, timespan.Hours, timespan.Minutes, timespan.Seconds, timespan.Milliseconds);
                                phase = Phase.Done;
                            }
                            else
                            {
                                days++;
                            }
                            break;
                    }
                }

                return span;
            }

            private readonly int years;
            private readonly int months;
            private readonly int days;
            private readonly int hours;
            private readonly int minutes;
            private readonly int seconds;
            private readonly int milliseconds;

            public DateTimeSpan(int years, int months, int days, int hours, int minutes, int seconds, int milliseconds)
            {
                this.years = years;
                this.months = months;
                this.days = days;
                this.hours = hours;
                this.minutes = minutes;
                this.seconds = seconds;
                this.milliseconds = milliseconds;
            }

            public int Years { get { return years; } }
            public int Months { get { return months; } }
            public int Days { get { return days; } }
            public int Hours { get { return hours; } }
            public int Minutes { get { return minutes; } }
            public int Seconds { get { return seconds; } }
            public int Milliseconds { get { return milliseconds; } }
        }
        public class ItemMonthMovement
        {
            public int N { get; set; }
            public double Bought { get; set; }
            public double Sold { get; set; }
        }
        public class ChartDataPoint
        {
            public string Arg { get; set; }
            public double Value { get; set; }
        }
        public class ItemGRVHistory
        {
            public DateTime GRVDate { get; set; }
            public string GRVNo { get; set; }
            public string OrderNo { get; set; }
            public string Warehouse { get; set; }
            public double Qty { get; set; }
            public double Price { get; set; }
            public string Supplier { get; set; }
            public bool Consignment { get; set; }
        }
        public class ItemInvoiceHistory
        {
            public DateTime InvoiceDate { get; set; }
            public string InvoiceNo { get; set; }
            public string Warehouse { get; set; }
            public double Qty { get; set; }
            public double UnitPrice { get; set; }
            public string Customer { get; set; }
            public DateTime PayDate { get; set; }
            public string Receipt { get; set; }
        }
        public class ItemCreditHistory
        {
            public DateTime CreditDate { get; set; }
            public string CreditNoteNo { get; set; }
            public string Warehouse { get; set; }
            public double Qty { get; set; }
            public double UnitPrice { get; set; }
            public string InvoiceNo { get; set; }
            public string Customer { get; set; }
        }
        public class ItemCCVHistory
        {
            public DateTime CCVDate { get; set; }
            public string CCVNo { get; set; }
            public string GRVNo { get; set; }
            public string Supplier { get; set; }
            public string Warehouse { get; set; }
            public double Qty { get; set; }
            public double Total { get; set; }
            public bool Closed { get; set; }
            public bool Cancelled { get; set; }
            public bool Processed { get; set; }
        }
        public class ItemIBTHistory
        {
            public DateTime IBTDate { get; set; }
            public string IBTNo { get; set; }
            public string IBTTo { get; set; }
            public string AliasItemCode { get; set; }
            public string Warehouse { get; set; }
            public double OwnQty { get; set; }
            public double ConsQty { get; set; }
            public double Total { get; set; }
            public bool Processed { get; set; }
            public bool Cancelled { get; set; }
        }
        public class ItemAuditTrail
        {
            public DateTime TrailDate { get; set; }
            public string Username { get; set; }
            public string ActionType { get; set; }
            public string ObjectType { get; set; }
            public string OldValue { get; set; }
            public string NewValue { get; set; }
            public string Reason { get; set; }
        }
        public partial class ItemAdjustments
        {
            public string AdjustDate { get; set; }
            public string User { get; set; }
            public string Warehouse { get; set; }
            public string Reason { get; set; }
        }
        /// <summary>
        /// Totals what is still outstanding on open purchase orders for ItemCode, stores it in the
        /// Inventory row's OnOrderQty and returns it. Only orders neither cancelled nor closed
        /// count, and only lines with more ordered than received, each adding Quantity minus
        /// GRVQty. Example: a line of 10 with 4 received and a line of 5 with 5 received give 6.
        /// ItemCode is matched exactly, with no trimming or case change.
        /// </summary>
        public static double UpdateOnOrderQty(string ItemCode)
        {
            double? SOO = 0;
            try
            {
                //==================== Update Stock ==================//
                using (MelvinixDataContext con = new MelvinixDataContext())
                {
                    // The filter fixes the part number, so grouping by it leaves at most one
                    // group. With no open lines SingleOrDefault yields 0, so the update writes
                    // zero rather than keeping an old value.
                    SOO = (from OL in con.OrderLines
                           join OH in con.OrderHeaders
                           on OL.OrderNumber equals OH.OrderNumber
                           where OH.Cancelled == false && OH.Closed == false && OL.PartNumber == ItemCode && OL.Quantity > OL.GRVQty
                           group OL by OL.PartNumber into OG
                           select Convert.ToDouble(OG.Sum(x => (x.Quantity - x.GRVQty)))).SingleOrDefault();

                    // ExecuteCommand turns the {0} and {1} placeholders into SQL parameters and
                    // runs the update at once on this method's own context.
                    con.ExecuteCommand("UPDATE Inventory SET OnOrderQty = {0} WHERE PartNumber = {1}", Convert.ToDouble(SOO), ItemCode);
                }
            }
            catch (Exception)
            {
                // throw; passes the exception up with its stack intact, leaving the caller to
                // decide whether to swallow it.
                throw;
            }
            return Convert.ToDouble(SOO);
        }
        /// <summary>
        /// Scales each of the first twelve months by 1 + GrowthPerc/100 and rounds to whole units,
        /// so Stats must hold at least twelve values. A month that comes out zero is replaced, with
        /// the growth factor applied, by a tenth of a neighbour. That neighbour is the next month
        /// for the first slot and the previous month for the last. For the others it is the sum of
        /// the month itself and the next, which amounts to a tenth of the next.
        /// </summary>
        public static double[] CalcLeadTimeDemand(double[] Stats, double GrowthPerc)
        {
            double[] Results = new double[12];
            GrowthPerc = GrowthPerc / 100;
            for (int X = 0; X < 12; X++)
            {
                Results[X] = Stats[X] * (1 + GrowthPerc);

                // Only months that were exactly zero are replaced; negative months pass through
                // scaled and rounded.
                if (Results[X] == 0)
                {
                    if ((X > 0) & (X < 11))
                    {
                        // Example with growth 1: a zero month followed by 50 becomes 5.05, rounded
                        // to 5. A zero followed by 4 becomes 0.404, which rounds back to 0.
                        Results[X] = ((Stats[X] + Stats[X + 1]) / 10) * (1 + GrowthPerc);
                    }
                    if (X == 0)
                    {
                        Results[X] = (Stats[X + 1] / 10) * (1 + GrowthPerc);
                    }
                    if (X == 11)
                    {
                        Results[X] = (Stats[X - 1] / 10) * (1 + GrowthPerc);
                    }
                }
                // Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes
                // 4.
                Results[X] = Math.Round(Results[X] ,0);

            }

            return Results;
        }
    }
}
