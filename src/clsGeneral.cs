/*
 * Provides standalone date and statistics helpers that share no state; apart from the DateTimeSpan
 * value, every member is static. GetTheLastDayOfMonth builds on GetFirstDayOfMonth. The
 * normal-distribution calculator pairs a cumulative function with an inverse, and both the scaled
 * inverse and the bisection search call the standard NormInv. CBusinessDay's business-day count
 * and DateDiff's week codes both depend on GetWeeks. DateTimeSpan.CompareDates walks forward from
 * the earlier date by years, then months, then days.
 */
using System;
using System.Data.SqlClient;
using MelvinixDataLib;

namespace MiraLin
{
    public static class clsGeneral
    {
        /// <summary>
        /// Keeps the year and month and drops the day and time of day, so the result is midnight on
        /// the 1st.
        /// </summary>
        public static DateTime GetFirstDayOfMonth(DateTime givenDate)
        {
            return new DateTime(givenDate.Year, givenDate.Month, 1);
        }

        /// <summary>
        /// Steps to the 1st of the next month and backs off one day, so month length and leap years
        /// come from DateTime: a February date in a leap year yields the 29th. The time of day is
        /// midnight, not the end of that day.
        /// </summary>
        public static DateTime GetTheLastDayOfMonth(DateTime givenDate)
        {

            DateTime strtdt, finDt;
            strtdt = GetFirstDayOfMonth(givenDate);
            strtdt = strtdt.AddMonths(1);
            finDt = strtdt.Subtract(new TimeSpan(1, 0, 0, 0, 0));
            return finDt;
        }

        /// <summary>
        /// Returns the sample standard deviation, dividing by n − 1. avg accumulates the plain sum,
        /// so the expression is (Σx² − (Σx)²/n)/(n − 1): for {2, 4, 6} that is (56 − 144/3)/2 = 4,
        /// giving 2. A single value gives 0 times infinity, which is NaN, and an empty array also
        /// gives NaN.
        /// </summary>
        public static double StandardDeviation(double[] data)
        {
            double avg = 0;
            double Sxt = 0;
            for (int i = 0; i < data.Length; i++)
            {
                double temp = data[i];
                avg += temp;
                Sxt += temp * temp;
            }
            return Math.Sqrt((Sxt - avg * avg / data.Length) * (1.0 / (data.Length - 1)));
        }

        /// <summary>
        /// Static normal-distribution helpers that keep no state; their coefficient tables are
        /// rebuilt on every call.
        /// </summary>
        public static class NormalDistributionConfidenceCalculator
        {

            /// <summary>
            /// Functions calculates bounds of (0;1) at which cumulative distribution function
            /// takes the given probability within the given error
            /// </summary>
            /// <param name="probability"> probability of normal distribution </param>
            /// <returns>Probability bounds</returns>
            public static double InverseNormalDistribution(double probability, double min, double max)
            {
                // Bisects s over (0, 1), keeping whichever half NormInv(s) crosses the given
                // probability in, which relies on NormInv rising with s. The width halves from 1
                // until it is no more than 0.001, which takes ten passes, and the last midpoint is
                // returned. For probability 0 the search closes in on 0.5, where NormInv is 0.
                double s = 0;
                double minTemp = 0;
                double maxTemp = 1;
                // 10^(-3) accuracy
                double accuracy = Math.Pow(10, -3);
                while ((maxTemp - minTemp) > accuracy)
                {
                    s = (minTemp + maxTemp) / 2;

                    var temp = NormInv(s);

                    if (temp > probability)
                    {
                        maxTemp = s;
                    }
                    else
                    {
                        minTemp = s;
                    }
                }
                // Rescaling happens only when both bounds are positive: s = 0.5 with min 10 and
                // max 20 gives 0.5 × 10 + 10 = 15. A zero or negative bound leaves s in (0, 1).
                if (max > 0 && min > 0)
                {
                    s = (s * (max - min)) + min;
                }
                return s;

            }

            /// <summary>
            /// This function yields the value of the normal distribution at the given point x, mean and sigma
            /// 
            /// </summary>
            /// <param name="x">Probabilty</param>
            /// <param name="mean">The arithmetic mean of the distribution.</param>
            /// <param name="sigma">The standard deviation of the distribution.</param>
            /// <returns>The normal distribution evaluated at x with respect to mean and sigma</returns>
            public static double NormalDistribution(double x, double mean, double sigma)
            {

                // Returns the cumulative value for z = (x − mean)/sigma. It picks one of three
                // rational approximations by |z|: a polynomial ratio in z² near the centre, one in
                // |z| for the middle band, and one in 1/z² for the far tails. For z = 0 the first
                // branch keeps fy at 0, so the correction vanishes and the result is exactly 0.5.
                int i;
                double fy, fxden, fxnum, fdnormz, fz;
                // supporting variables
                // fy - i/o - temp value
                // fxden - i/o - temp value
                // fxnum - i/o - temp value
                // fdnormz - return value
                // fz - i/o - temp value   



                double dVal() { return (x - mean) / sigma; }

                // get the value of z based upon the values of x, mean and sigma
                fz = dVal();

                // z is always >=0
                double fabsz = Math.Abs(fz);

                // Coefficient tables for the three branches: iSn1 and iSn2 serve the centre, iRn1
                // and iRn2 the middle band, iSn3 and iSn4 the tails. Each loop below evaluates
                // them in nested multiply-add form, starting the numerator from one entry and
                // adding another entry after the loop.
                double[] iSn1 =  
                    {   2.2352520354606837e0,
                        161.02823106855587e0,
                        1067.6894854603709e0,
                        18154.98125334356e0,
                        0.06568233791820745e0 };

                double[] iSn2 = 
                    {   47.202581904688245e0,
                        976.0985517377767e0,
                        10260.932208618979e0,
                        45507.78933502673e0
                    };


                double[] iRn1 =
                     {   0.39894151208813466e0,
                        8.883149794388377e0,
                        93.50665613217785e0,
                        597.2702763948002e0,
                        2494.5375852903726e0,
                        6848.190450536283e0,
                        11602.65143764735e0,
                        9842.714838383978e0,
                        1.0765576773720192e-8
                    };
                double[] iRn2 = {

                        22.266688044328117e0,
                        235.387901782625e0,
                        1519.3775994075547e0,
                        6485.558298266761e0,
                        18615.571640885097e0,
                        34900.95272114598e0,
                        38912.00328609327e0,
                        19685.429676859992e0
                    };
                double[] iSn3 =
                    {   0.215898534057957e0,
                        0.12740116116024736e0,
                        0.022235277870649807e0,
                        0.0014216191932278934e0,
                        2.9112874951168793e-5,
                        0.023073441764940174e0
                    };
                double[] iSn4 =
                    {   1.284260096144911e0,
                        0.4682382124808651e0,
                        0.06598813786892856e0,
                        0.0037823963320275824e0,
                        7.297515550839662e-5
                    };

                // declare / define / initialise temp variables  
                double probabilityTemp;

                // In the central branch the result is 0.5 plus an odd function of z, so negative z
                // falls below 0.5 and positive z rises above it.
                if (fabsz <= 0.66291E+00)
                {
                    fy = 0.0e0;
                    // When |z| is at most Double.Epsilon, fy stays 0, the correction term is zero
                    // and the result is 0.5.
                    if (fabsz > Double.Epsilon)
                    {
                        fy = fz * fz;
                    }

                    fxnum = iSn1[4] * fy;
                    fxden = fy;

                    for (i = 0; i <= 2; i++)
                    {
                        fxnum = (fxnum + iSn1[i]) * fy;
                        fxden = (fxden + iSn2[i]) * fy;
                    }
                    double tempRNormal = fz * (fxnum + iSn1[3]) / (fxden + iSn2[3]);

                    fdnormz = 0.5E+00 + tempRNormal;

                }
                else if (fabsz <= 5.656854248E+00)
                {
                    // In the middle band the ratio in |z| is scaled by exp(−z²/2) to give the
                    // lower-tail value for −|z|, which becomes one minus itself when z is
                    // positive.
                    fxnum = iRn1[8] * fabsz;
                    fxden = fabsz;
                    for (i = 0; i <= 6; i++)
                    {
                        fxnum = (fxnum + iRn1[i]) * fabsz;
                        fxden = (fxden + iRn2[i]) * fabsz;
                    }
                    // exp(−z²/2) is built from two factors. t is |z| rounded down to a multiple of
                    // 0.625, and t² + (|z| − t)(|z| + t) equals z². For |z| = 1, t = 0.625, giving
                    // 0.390625 + 0.609375 = 1.
                    double tempNormNumSub = Math.Floor(fabsz * 1.6e0) / 1.6e0;
                    double tempNormProd1 = (fabsz - tempNormNumSub) * (fabsz + tempNormNumSub);
                    fdnormz = Math.Exp(-((tempNormNumSub * tempNormNumSub) * 0.5e0)) *
                        Math.Exp(-(tempNormProd1 * 0.5e0)) * (fxnum + iRn1[7]) / (fxden + iRn2[7]);

                    probabilityTemp = 1.0e0 - fdnormz;

                    if (fz > 0.0e0)
                    {
                        fdnormz = probabilityTemp;
                    }
                }
                else
                {
                    // In the far tails fy is 1/z², and the ratio in fy gives a tail value divided
                    // by |z| before the same two-factor exponential is applied. Here t is cut from
                    // the signed z, which still works because t² + (z − t)(z + t) equals z² for
                    // any t.
                    fy = 1.0e0 / (fz * fz);
                    fxnum = iSn3[5] * fy;
                    fxden = fy;

                    for (i = 0; i <= 3; i++)
                    {
                        fxnum = (fxnum + iSn3[i]) * fy;
                        fxden = (fxden + iSn4[i]) * fy;
                    }
                    double tempMin = 0.39894228040143270286E+00 - (fy * (fxnum + iSn3[4]) / (fxden + iSn4[4]));

                    fdnormz = tempMin / fabsz;
                    double tempNormNumSub = Math.Floor(fz * 1.6e0) / 1.6e0;
                    double tempNormProd1 = (fz - tempNormNumSub) * (fz + tempNormNumSub);
                    fdnormz = Math.Exp(-((tempNormNumSub * tempNormNumSub) * 0.5e0))
                        * Math.Exp(-(tempNormProd1 * 0.5e0)) * fdnormz;
                    probabilityTemp = 1.0e0 - fdnormz;
                    if (fz > 0.0e0)
                    {
                        fdnormz = probabilityTemp;
                    }
                }
                // check explicitly for out of bounds condition
                if (fdnormz < Double.Epsilon)
                {
                    fdnormz = 0.0E+00;
                }
                return fdnormz;
            }

            /// <summary>
            /// Calculates z, if dP * Phi (z, 0, 1) = P. 
            /// Phi is the standard normal distribution function.
            /// 
            /// </summary>
            /// <param name="probability">The probability corresponding to the normal distribution</param>
            /// <returns>z, if dP * Phi (z, 0, 1) = P</returns>
            public static double NormInv(double probability)
            {
                // Inverts the standard normal cumulative function, split at 0.02425 and 0.97575
                // into a lower tail, a central band and an upper tail. The upper tail reuses the
                // lower-tail ratio on 1 − p with its sign flipped, and the central ratio is odd in
                // p − 0.5, so NormInv(1 − p) = −NormInv(p). A NaN probability fails every test and
                // returns 0.
                double q;
                double probabilityTemp = 0.0e0;

                // Inputs at or below 0 and at or above 1 are clamped to the band edges, so 0 is
                // treated as 0.02425 and handled by the central branch; no logarithm of zero is
                // ever taken.
                if (probability <= 0.0e0)
                {
                    probability = 0.02425e0;
                }
                if (probability >= 1.0e0)
                {
                    probability = 0.97575e0;
                }
                if (probability < 0.02425e0)
                {
                    q = Math.Sqrt(-2.0e0 * Math.Log(probability));
                    probabilityTemp = (((((-0.00778489400243029e0 * q +
                        -0.322396458041136e0) *
                        q + -2.40075827716184e0) *
                        q + -2.54973253934373e0) *
                        q + 4.37466414146497e0) *
                        q + 2.93816398269878e0) /
                        ((((0.00778469570904146e0 * q + 0.32246712907004e0) *
                        q + 2.445134137143e0) *
                        q + 3.75440866190742e0) * q + 1.0e0);

                }
                else if (probability <= 0.97575e0)
                {
                    // In the central band, with q = p − 0.5 and r = q², the result is a ratio of
                    // polynomials in r multiplied by q, so p = 0.5 gives exactly 0.
                    q = probability - 0.5e0;
                    double r = q * q;
                    probabilityTemp = ((((((-39.6968302866538e0 * r +
                        220.946098424521e0) *
                        r + -275.928510446969e0) *
                        r + 138.357751867269e0) *
                        r + -30.6647980661472e0) *
                        r + 2.50662827745924e0) * q /
                        (((((-54.4760987982241e0 * r + 161.585836858041e0)
                        * r +
                        -155.698979859887e0) * r + 66.8013118877197e0) *
                        r + -13.2806815528857e0) * r + 1.0e0));
                }
                else if (probability < 1.0e0)
                {
                    // After the clamp, this branch only sees values strictly between 0.97575 and
                    // 1.
                    q = Math.Sqrt(-2.0e0 * Math.Log(1.0e0 - probability));

                    probabilityTemp = -((((((-0.00778489400243029e0 * q +
                        -0.322396458041136e0) *
                        q + -2.40075827716184e0) *
                        q + -2.54973253934373e0) *
                        q + 4.37466414146497e0) *
                        q + 2.93816398269878e0) /
                        ((((0.00778469570904146e0 * q +
                        0.32246712907004e0) *
                        q + 2.445134137143e0) *
                        q + 3.75440866190742e0) * q + 1.0e0));
                }

                return probabilityTemp;
            }

            /// <summary>
            /// Calculates the z value at the given probabilty, mean and sigma
            /// </summary>
            /// <param name="probability">The probabilty of the value lying in the distribution</param>
            /// <param name="mean">The arithmetic mean of the distribution.</param>
            /// <param name="sigma">The standard deviation of the distribution.</param>
            /// <returns>The x value at the given probability, mean and sigma</returns>
            public static double NormInv(double probability, double mean, double sigma)
            {
                // Scales the standard result as sigma × z + mean, so p = 0.5 returns the mean, and
                // with sigma 2 and mean 10, z = 1 becomes 12.
                double normInvTemp = NormInv(probability);
                // back transform NormInvT
                return (sigma * normInvTemp) + mean;
            }
        }


        /// <summary>
        /// Groups static calendar helpers and holds no state.
        /// </summary>
        public sealed class CBusinessDay
        {
            /// <summary>
            /// Counts business days as the whole weeks between the dates times NoOfDayWeek, plus
            /// the days in the first and last partial weeks, reading DayOfWeek with Sunday as 0 and
            /// Saturday as 6. The weeks term takes one off GetWeeks, and fda and lda make that up:
            /// Monday to Friday of the same week gives GetWeeks 0, so −5 + 5 + 4 = 4 with
            /// NoOfDayWeek 5. DayType 0 returns that count; any other DayType returns the whole-day
            /// gap minus it, which is 0 here.
            /// </summary>
            public static double CalculateBDay(DateTime startDate, DateTime EndDate, int NoOfDayWeek, int DayType)
            {
                double ts, fda, lda;
                TimeSpan BTs = new TimeSpan();
                BTs = EndDate - startDate;
                ts = BTs.Days;
                ts = (GetWeeks(startDate, EndDate) - 1) * (double)NoOfDayWeek;
                // fda counts the days left in the start week. With a five-day week a Saturday
                // start counts 1 and any other day counts 6 − DayOfWeek, so Monday gives 5;
                // otherwise fda is 7 − DayOfWeek.
                if (NoOfDayWeek == 5)
                {
                    if (startDate.DayOfWeek == DayOfWeek.Saturday)
                    { fda = 7 - (int)startDate.DayOfWeek; }
                    else
                    { fda = 7 - (int)startDate.DayOfWeek - 1; }
                }
                else
                { fda = 7 - (int)startDate.DayOfWeek; }
                // lda counts the days in the final week as DayOfWeek − 1, or 4 for a Saturday end
                // in a five-day week, so a Friday end gives 4 and a Sunday end gives −1.
                if (NoOfDayWeek == 5)
                {
                    if (EndDate.DayOfWeek == DayOfWeek.Saturday)
                    { lda = (int)EndDate.DayOfWeek - 2; }
                    else
                    { lda = (int)EndDate.DayOfWeek - 1; }
                }
                else
                { lda = (int)EndDate.DayOfWeek - 1; }
                ts = ts + fda + lda;
                if (DayType == 0)
                {
                    return ts;
                }
                else
                {
                    return BTs.Days - ts;
                }
            }

            /// <summary>
            /// Returns the text "years/months/days" of whole years, months and days from DOB to
            /// OnDate: the 10th of month 3 to the 20th of month 5, thirty years later, gives "30/2/10".
            /// </summary>
            public static string Age(DateTime DOB, DateTime OnDate)
            {
                int m1 = DOB.Month;
                int m2 = OnDate.Month;
                int y1 = DOB.Year;
                int y2 = OnDate.Year;

                double Age, Months, Days;

                // Whole months are those that DOB can be moved on by without passing OnDate;
                // AddMonths clamps a 31st to a shorter month's last day, as CompareDates does.
                int wholeMonths = (y2 - y1) * 12 + m2 - m1;
                if (DOB.Date.AddMonths(wholeMonths) > OnDate.Date)
                    wholeMonths--;
                Age = wholeMonths / 12;
                Months = wholeMonths % 12;
                // The days are those from DOB moved on by the whole years and months to OnDate.
                Days = (OnDate.Date - DOB.Date.AddMonths(wholeMonths)).Days;

                return Age.ToString() + "/" + Months.ToString() + "/" + Days.ToString();
            }

            /// <summary>
            /// Counts week boundaries crossed. A gap under 7 days gives 1 only when the start
            /// weekday number exceeds the end's, meaning the span wraps past Saturday into Sunday.
            /// A longer gap starts at 1, adds one for every 7 days in count = days − 7 + start
            /// weekday, then drops one unless the end is a Sunday. Monday to the Friday eleven days
            /// later gives count 5, weeks 2, then 1.
            /// </summary>
            public static int GetWeeks(DateTime stdate, DateTime eddate)
            {
                TimeSpan BTs = new TimeSpan();
                BTs = eddate - stdate;
                if (BTs.Days < 7)
                {
                    if ((int)stdate.DayOfWeek > (int)eddate.DayOfWeek)
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    int count = BTs.Days - 7 + (int)stdate.DayOfWeek;
                    int weeks = 0;
                    int i = 0;
                    weeks = 1;
                    while (i < count)
                    {
                        i = i + 7;
                        weeks = weeks + 1;
                    }
                    if (weeks > 1)
                    {
                        if (eddate.DayOfWeek != DayOfWeek.Sunday)
                        { weeks = weeks -1; }
                    }
                    return weeks;
                }
            }

            /// <summary>
            /// Returns the gap in the unit named by datePart, matched without regard to case;
            /// unknown codes fall back to whole days, and a start after the end gives negative
            /// values for the span-based codes.
            /// </summary>
            public static double DateDiff(string datePart, DateTime startDate, DateTime endDate)
            {
                TimeSpan tSpan = endDate - startDate;

                int beginMonth = startDate.Month;
                int endMonth = endDate.Month;
                int beginYear = startDate.Year;
                int endYear = endDate.Year;
                double monthSpan;
                double yearSpan = 0;
                // Month and year codes ignore the day: the last day of December to the 1st of
                // January counts as −11 + 12 = 1 month and 1 year.
                monthSpan = endMonth - beginMonth;

                yearSpan = endYear - beginYear;

                monthSpan += (yearSpan * 12);

                switch (datePart.ToUpper())
                {
                    case "WW":
                    case "DW":
                        {
                            return GetWeeks(startDate, endDate);
                        }
                    case "MM":            //this is simply the momth difference
                        {
                            return monthSpan;
                        }
                    case "YY":            //and this is simply the year difference, in years
                    case "YYYY":
                        {
                            return yearSpan;
                        }
                    case "QQ":            //and this is the quarterly difference
                    case "QQQQ":
                        {
                            double quartSpan;
                            // Quarters are 90-day blocks rounded up, so 100 days gives 1.11 and
                            // then 2, while 0 days gives 0.
                            quartSpan = (tSpan.Days / 90d);
                            return Math.Ceiling(quartSpan);
                        }
                    case "MI":
                    case "N":
                        {
                            return tSpan.TotalMinutes;
                        }
                    case "HH":
                        {
                            return tSpan.TotalHours;
                        }
                    case "SS":
                        {
                            return tSpan.TotalSeconds;
                        }
                    case "MS":
                        {
                            return tSpan.TotalMilliseconds;
                        }
                    case "DD":
                        {
                            // TimeSpan.Days drops the partial day, so 36 hours gives 1.
                            return tSpan.Days;
                        }
                    default:
                        {
                            return tSpan.Days;          //this is our default value, total # of days.
                        }
                }
            }
        }

        /// <summary>
        /// Plain holder splitting a month count into years and months, with no logic.
        /// </summary>
        public class YearsMonths
        {
            public int TotalMonths { get; set; }
            public int Years { get; set; }
            public int Months { get; set; }
        }

        /// <summary>
        /// Immutable calendar difference broken into years, months, days and clock parts; its
        /// default value has every part set to 0.
        /// </summary>
        public struct DateTimeSpan
        {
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

            /// <summary>
            /// States of the CompareDates loop, taken in this order.
            /// </summary>
            enum Phase { Years, Months, Days, Done }

            /// <summary>
            /// Orders the two dates, then counts whole years from the earlier one, whole months
            /// from the date those years reach, and whole days from there. The remainder of under
            /// one day fills hours, minutes, seconds and milliseconds. Each count is tested as
            /// current plus count + 1, so the first step that would pass date2 ends that phase, and
            /// argument order does not change the result.
            /// </summary>
            public static DateTimeSpan CompareDates(DateTime date1, DateTime date2)
            {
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
                            // current stays at the start date during this phase, so AddYears
                            // applies the whole count at once; a leap-day start moved into a
                            // non-leap year lands on the 28th.
                            if (current.AddYears(years + 1) > date2)
                            {
                                phase = Phase.Months;
                                current = current.AddYears(years);
                            }
                            else
                            {
                                years++;
                            }
                            break;
                        case Phase.Months:
                            // Months are added to the date the years reached; AddMonths clamps to
                            // the month's last day, so from the 31st one month on may land on the
                            // 30th or earlier.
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
                                // Less than a day remains here, so only its clock parts are kept.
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
        }
    }
}
