/*
 * These checks compare the date helpers, `CBusinessDay`, `DateTimeSpan` and the statistics
 * functions of `clsGeneral` with values worked by hand. No database is involved, so this class
 * needs no setup or cleanup.
 */
using System;
using Xunit;
using static MiraLin.clsGeneral;
using N = MiraLin.clsGeneral.NormalDistributionConfidenceCalculator;

namespace MiraLin.Tests
{
    public class GeneralTests
    {
        /// <summary>
        /// Builds a date with optional hour and minute, so the tests can check that helpers drop
        /// the time.
        /// </summary>
        static DateTime D(int y, int m, int d, int h = 0, int mi = 0) => new DateTime(y, m, d, h, mi, 0);

        [Fact]
        public void DateHelpers()
        {
            // Both the first and the last day of the month come back at midnight, and the last day
            // follows leap years.
            Assert.Equal(D(2024, 2, 1), GetFirstDayOfMonth(D(2024, 2, 17, 15, 30)));
            Assert.Equal(D(2024, 2, 29), GetTheLastDayOfMonth(D(2024, 2, 17, 15, 30)));
            Assert.Equal(D(2023, 2, 28), GetTheLastDayOfMonth(D(2023, 2, 1)));
            Assert.Equal(D(2025, 12, 31), GetTheLastDayOfMonth(D(2025, 12, 31)));

            // Whole years and months, then the days from the date they reach: 31 Jan moved on a month is 29 Feb.
            Assert.Equal("30/2/10", CBusinessDay.Age(D(1990, 3, 10), D(2020, 5, 20)));
            // 30 years and 1 month reach the 10th of April, then 25 days reach the 5th of May.
            Assert.Equal("30/1/25", CBusinessDay.Age(D(1990, 3, 10), D(2020, 5, 5)));
            Assert.Equal("29/10/26", CBusinessDay.Age(D(1990, 3, 10), D(2020, 2, 5)));
            Assert.Equal("30/0/0", CBusinessDay.Age(D(1990, 3, 10), D(2020, 3, 10)));
            Assert.Equal("0/1/1", CBusinessDay.Age(D(2000, 1, 31), D(2000, 3, 1)));
            // One month from the 31st lands on the 30th of a 30-day month, then 1 day reaches the
            // 1st.
            Assert.Equal("0/1/1", CBusinessDay.Age(D(2000, 3, 31), D(2000, 5, 1)));

            // 2024-01-01 is a Monday.
            Assert.Equal(0, CBusinessDay.GetWeeks(D(2024, 1, 1), D(2024, 1, 5)));
            Assert.Equal(1, CBusinessDay.GetWeeks(D(2024, 1, 6), D(2024, 1, 8)));
            Assert.Equal(1, CBusinessDay.GetWeeks(D(2024, 1, 1), D(2024, 1, 12)));
            Assert.Equal(2, CBusinessDay.GetWeeks(D(2024, 1, 1), D(2024, 1, 14)));

            // Monday to Friday gives 4, and Monday to the next week's Friday gives 11 days minus 2
            // weekend days, so 9.
            Assert.Equal(4, CBusinessDay.CalculateBDay(D(2024, 1, 1), D(2024, 1, 5), 5, 0));
            Assert.Equal(9, CBusinessDay.CalculateBDay(D(2024, 1, 1), D(2024, 1, 12), 5, 0));
            Assert.Equal(2, CBusinessDay.CalculateBDay(D(2024, 1, 1), D(2024, 1, 12), 5, 1));

            // The later date comes first here. From the last day of January, 4 years and 1 month
            // reach the last day of February, then 15 days and 2 hours 30 minutes remain.
            var span = DateTimeSpan.CompareDates(D(2024, 3, 15, 10, 30), D(2020, 1, 31, 8, 0));
            Assert.Equal(new[] { 4, 1, 15, 2, 30 }, new[] { span.Years, span.Months, span.Days, span.Hours, span.Minutes });
        }

        [Fact]
        public void DateDiffUnits()
        {
            // Units count boundaries crossed: one day across a year end is 1 month and 1 year.
            // Codes are matched without regard to case, and an empty code acts like days here.
            DateTime a = D(2023, 12, 31), b = D(2024, 1, 1);
            Assert.Equal(1, CBusinessDay.DateDiff("mm", a, b));
            Assert.Equal(1, CBusinessDay.DateDiff("YYYY", a, b));
            Assert.Equal(-1, CBusinessDay.DateDiff("dd", b, a));
            // 100 days after the last day of a year falls in the second quarter, two quarter
            // boundaries on.
            Assert.Equal(2, CBusinessDay.DateDiff("qq", a, a.AddDays(100)));
            Assert.Equal(0, CBusinessDay.DateDiff("QQ", a, a));
            Assert.Equal(1, CBusinessDay.DateDiff("ww", D(2024, 1, 1), D(2024, 1, 12)));
            Assert.Equal(36, CBusinessDay.DateDiff("HH", a, a.AddHours(36)));
            Assert.Equal(90, CBusinessDay.DateDiff("n", a, a.AddMinutes(90)));
            Assert.Equal(1, CBusinessDay.DateDiff("dd", a, a.AddHours(36)));
            Assert.Equal(1, CBusinessDay.DateDiff("", a, a.AddHours(36)));
        }

        [Fact]
        public void Statistics()
        {
            // This is the sample deviation: for 2, 4 and 6 the squares sum to 8, divided by n - 1
            // = 2 gives 4, whose root is 2; a single value divides 0 by 0 and gives NaN.
            Assert.Equal(2, StandardDeviation(new double[] { 2, 4, 6 }), 12);
            Assert.Equal(Math.Sqrt(32 / 7.0), StandardDeviation(new double[] { 2, 4, 4, 4, 5, 5, 7, 9 }), 12);
            Assert.True(double.IsNaN(StandardDeviation(new double[] { 5 })));

            // Standard normal: Phi(0) = 0.5, Phi(1.96) = 0.9750021, Phi(-1) = 0.1586553, 1 - Phi(7) = 1.28e-12.
            Assert.Equal(0.5, N.NormalDistribution(10, 10, 2));
            Assert.Equal(0.9750021, N.NormalDistribution(1.96, 0, 1), 7);
            // Arguments are value, mean and deviation: (8 - 10) / 2 = -1.
            Assert.Equal(0.1586553, N.NormalDistribution(8, 10, 2), 7);
            Assert.Equal(1.28e-12, 1 - N.NormalDistribution(7, 0, 1), 13);

            Assert.Equal(1.959964, N.NormInv(0.975), 6);
            Assert.Equal(-2.326348, N.NormInv(0.01), 6);
            Assert.Equal(2.326348, N.NormInv(0.99), 6);
            Assert.Equal(-0.524401, N.NormInv(0.3), 6);
            Assert.Equal(0, N.NormInv(0.5));
            // 0 and 1 are clamped to the band edges, z = -/+1.972961.
            Assert.Equal(-1.972961, N.NormInv(0), 6);
            Assert.Equal(1.972961, N.NormInv(1), 6);
            // The result is mean + deviation times z: 10 + 2 * 1 = 12.
            Assert.Equal(12, N.NormInv(0.8413447, 10, 2), 5);
            Assert.Equal(10, N.NormInv(0.5, 10, 2));

            // Bisection to 1/1024: Phi(1.96) = 0.975 and Phi(1) = 0.8413 within 0.001; 0 closes in on 0.5.
            Assert.Equal(0.975, N.InverseNormalDistribution(1.96, 0, 0), 1 / 1024.0);
            Assert.Equal(0.5 + 1 / 1024.0, N.InverseNormalDistribution(0, 0, 0));
            Assert.Equal(10 + 10 * 0.8408203125, N.InverseNormalDistribution(1, 10, 20), 9);
            Assert.Equal(0.8408203125, N.InverseNormalDistribution(1, -10, 20), 9);
        }
    }
}
