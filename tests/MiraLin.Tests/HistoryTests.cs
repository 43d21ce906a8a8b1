/*
 * These tests cover the `History` queries over the shared database: customer document histories,
 * legally armed cases and job cards. They also cover customer and legal statements with running
 * balances, payments, and supplier ledgers. Each test seeds rows out of order and for a second
 * customer, so the checks also show sorting and filtering by customer. The history tables are
 * emptied before and after every test. Balance tests also check which rows the `Calc...` methods
 * write back.
 */
using System;
using System.Linq;
using MelvinixDataLib;
using MiraLin.Classes;
using Xunit;

namespace MiraLin.Tests
{
    public class HistoryTests : IDisposable
    {
        static readonly string[] Tables = { "QuoteHeader", "QuoteLine", "InvoiceHeader", "InvoiceLine", "CreditNoteHeader", "CreditNoteLine",
            "InventoryBackOrder", "InventoryBackOrderLine", "TransfersIBTHeader", "CustomerCommunication", "Tasks", "TrainingCourse",
            "LegalyArmed", "LegallyArmedLine", "JobCard", "JobCardFirearm", "JobCardGeneralRepair", "Journal", "JournalLegal", "Payment", "SupplierJournal" };

        public HistoryTests() { Db.Clear(Tables); }
        public void Dispose() { Db.Clear(Tables); }

        /// <summary>
        /// All test dates fall in one month, so only the day needs comparing.
        /// </summary>
        static DateTime D(int day) => new DateTime(2026, 1, day);

        static int[] Days(System.Collections.Generic.IEnumerable<DateTime?> dates) => dates.Select(x => x.Value.Day).ToArray();

        [Fact]
        public void CustomerHistoryListsNewestFirst()
        {
            // Two documents of C1 (day 3 with one line, day 7 with two) and one of C2.
            foreach (var t in new[] { "QuoteHeader (QuoteNumber, CustomerNumber, QuoteDate", "InvoiceHeader (InvoiceNumber, CustomerNumber, ClosedDate",
                "CreditNoteHeader (CreditNoteNumber, CustomerNumber, CreditNoteDate", "InventoryBackOrder (BONumber, CustomerNumber, BODate" })
                Db.Exec("INSERT INTO " + t + ") VALUES ('A', 'C1', {0}), ('B', 'C1', {1}), ('C', 'C2', {1})", D(3), D(7));
            // Document A has one line, B two and C one, so per-line histories repeat a header date
            // once per line.
            foreach (var t in new[] { "QuoteLine (QuoteNumber", "InvoiceLine (InvoiceNumber", "CreditNoteLine (CreditNoteNumber", "InventoryBackOrderLine (BONumber" })
                Db.Exec("INSERT INTO " + t + ") VALUES ('A'), ('B'), ('B'), ('C')");
            foreach (var t in new[] { "TransfersIBTHeader (CustomerNumber, IBTDate", "CustomerCommunication (CustomerNumber, CommDate", "TrainingCourse (CustomerNumber, TCDate" })
                Db.Exec("INSERT INTO " + t + ") VALUES ('C1', {0}), ('C1', {1}), ('C2', {1})", D(3), D(7));
            Db.Exec("INSERT INTO Tasks (CustSupNum, [DateTime]) VALUES ('CUST/C1', {0}), ('CUST/C1', {1}), ('C1', {1})", D(3), D(7));

            // The line-based lists give B's day 7 twice, then A's day 3; the header-only lists
            // give one entry each, newest first.
            var lines = new[] { 7, 7, 3 };
            var heads = new[] { 7, 3 };
            Assert.Equal(lines, Days(History.GetQuoteHistList("C1").Select(x => x.QuoteDate)));
            Assert.Equal(lines, Days(History.GetCustInvoiceHistList("C1").Select(x => x.ClosedDate)));
            Assert.Equal(lines, Days(History.GetCustCreditHistList("C1").Select(x => x.CreditNoteDate)));
            Assert.Equal(lines, Days(History.GetCustBOHistList("C1").Select(x => x.BODate)));
            Assert.Equal(heads, Days(History.GetCustIBTHistList("C1").Select(x => x.IBTDate)));
            Assert.Equal(heads, Days(History.GetCustCommHistList("C1").Select(x => x.CommDate)));
            Assert.Equal(heads, Days(History.GetCustTrainingHistList("C1").Select(x => x.TCDate)));
            // Tasks are keyed "CUST/" + number: the row stored as plain "C1" is not the customer's.
            Assert.Equal(heads, Days(History.GetCustTaskHistList("C1").Select(x => x.DateTime)));
            Assert.Single(History.GetQuoteHistList("C2"));
            Assert.Empty(History.GetCustInvoiceHistList("ZZ"));
            // C2 has no "CUST/C2" task, so its list is empty.
            Assert.Empty(History.GetCustTaskHistList("C2"));
        }

        [Fact]
        public void LegallyArmedCases()
        {
            const string cols = "INSERT INTO LegalyArmed (CaseNumber, CustomerNumber, Status, DateOpened, TargetDate, StatusDate, DateClosed, Closed) VALUES ";
            // Case 9 is closed and has lines, case 10 is open without lines, and case 11 belongs
            // to C2.
            Db.Exec(cols + "('9', 'C1', 'Closed', {0}, {1}, {1}, {1}, 1), ('10', 'C1', 'Open', {0}, {1}, {0}, {1}, 0), ('11', 'C2', 'Open', {0}, {1}, {0}, {1}, 0)", D(2), D(20));
            Db.Exec("INSERT INTO LegallyArmedLine (CaseNumber, AppType, Description, FAType, Total) VALUES ('9', 'Licence', 'Rifle', 'R', 150.5), ('9', 'Renewal', 'Pistol', 'P', 80), ('11', 'Licence', 'Shotgun', 'S', 60)");

            // Only a case with line rows reports lines; an unknown case does not.
            Assert.True(History.IsLALinesAvailable("9"));
            Assert.False(History.IsLALinesAvailable("10"));
            Assert.False(History.IsLALinesAvailable("ZZ"));

            // Case numbers sort as strings, so "9" comes before "10"; case 9 yields one row per line.
            var rows = History.GetCustLAHistList("C1");
            Assert.Equal(new[] { "9", "9", "10" }, rows.Select(x => x.CaseNumber));
            // A case without lines still gives one row, with "NA" text and a total of 0.
            Assert.Equal(new[] { "Rifle", "Pistol", "NA" }, rows.Select(x => x.Description));
            Assert.Equal(new[] { 150.5, 80, 0 }, rows.Select(x => x.Total));
            Assert.Equal(new[] { "Licence", "Renewal", "NA" }, rows.Select(x => x.AppType));
            Assert.True(rows[0].Closed && !rows[2].Closed);
            Assert.Equal(D(20), rows[2].DateClosed);
            Assert.Empty(History.GetCustLAHistList("ZZ"));

            // An open case without a closing date is still listed.
            Db.Exec("UPDATE LegalyArmed SET DateClosed = NULL WHERE CaseNumber = '11'");
            Assert.Equal("Shotgun", History.GetCustLAHistList("C2").Single().Description);
        }

        /// <summary>
        /// When the IntAmount column is left out the `{3}` placeholder goes with it, but the
        /// reference stays `{4}`, so one argument list serves both tables.
        /// </summary>
        static void Journal(string table, string client, int day, double amount, double intAmount = 0) =>
            Db.Exec("INSERT INTO " + table + " (Client, JournalDate, Amount, " + (table == "Journal" ? "IntAmount, " : "") + "Posted, Reference, Balance) VALUES ({0}, {1}, {2}, " + (table == "Journal" ? "{3}, " : "") + "1, {4}, 0)",
                client, D(day), amount, intAmount, "R" + day);

        [Fact]
        public void CustomerStatementRunningBalances()
        {
            // Inserted out of date order; amounts are rounded to cents before they are added.
            Journal("Journal", "C1", 9, 25, -2.5);
            Journal("Journal", "C1", 1, 200, 10);
            Journal("Journal", "C1", 12, -0.004, 1.25);
            Journal("Journal", "C1", 5, -50.126, 0);
            Journal("Journal", "C2", 2, 999, 999);

            // Rows come in date order. Amounts are rounded to cents as they are added: 200, then
            // -50.13 gives 149.87, +25 gives 174.87, and -0.004 adds 0. Credits show the unrounded
            // amount negated.
            var st = History.GetCustStatement("C1", false);
            Assert.Equal(new[] { 1, 5, 9, 12 }, st.Select(x => x.JournalDate.Day));
            Assert.Equal(new double[] { 200, 149.87, 174.87, 174.87 }, st.Select(x => x.Balance));
            Assert.Equal(new double[] { 200, 0, 25, 0 }, st.Select(x => x.Debit));
            Assert.Equal(new[] { 0.0, 50.126, 0, 0.004 }, st.Select(x => x.Credit));
            Assert.Equal("R5", st[1].Reference);
            // The balance is the latest row's 174.87; a customer with no rows gives 0.
            Assert.Equal(174.87, History.GetCustBalances("C1"), 2);
            Assert.Equal(0, History.GetCustBalances("ZZ"));

            // The consolidated statement runs on the interest column.
            var cons = History.GetCustStatement("C1", true);
            // Interest only: 10, then 0, then -2.5 gives 7.5, then +1.25 gives 8.75.
            Assert.Equal(new[] { 10.0, 10, 7.5, 8.75 }, cons.Select(x => x.Balance));
            Assert.Equal(new[] { 10.0, 0, 0, 1.25 }, cons.Select(x => x.IntDebit));
            Assert.Equal(new[] { 0.0, 0, 2.5, 0 }, cons.Select(x => x.IntCredit));
            Assert.Empty(History.GetCustStatement("ZZ", false));

            // Back to the normal balances, then a new row: the last run starts from the latest stored
            // balance (day 12, 174.87) and leaves older rows alone.
            History.CalcCustBalances("C1", false);
            Journal("Journal", "C1", 15, 5.13);
            // Day 5 is set to a wrong balance to show that the next call does not rewrite it.
            Db.Exec("UPDATE Journal SET Balance = 1 WHERE JournalDate = {0}", D(5));
            // The new day-15 row gets 174.87 + 5.13 = 180.
            History.CalcCustBalancesLast("C1", false);
            using (var db = new MelvinixDataContext())
            {
                Assert.Equal(new double[] { 200, 1, 174.87, 174.87, 180 }, db.Journals.Where(x => x.Client == "C1").OrderBy(x => x.JournalDate).Select(x => x.Balance));
                // C2's row was never recalculated, so its balance stays 0.
                Assert.Equal(0, db.Journals.Single(x => x.Client == "C2").Balance);
            }

            // A row added without a balance continues from the latest stored one (day 15, 180); a customer
            // with no stored balance is left for CalcCustBalances, however recent the rows.
            Db.Exec("INSERT INTO Journal (Client, JournalDate, Amount) VALUES ('C1', {0}, 50)", D(20));
            Db.Exec("INSERT INTO Journal (Client, JournalDate, Amount, Balance) VALUES ('C3', {0}, 500, 0), ('C3', {1}, 100, 0), ('C3', {2}, -40, 0)",
                DateTime.Now.AddYears(-2), DateTime.Now.AddDays(-10), DateTime.Now.AddDays(-5));
            History.CalcCustBalancesLast("C1", false);
            History.CalcCustBalancesLast("C3", false);
            using (var db = new MelvinixDataContext())
            {
                // 180 + 50 = 230.
                Assert.Equal(230, db.Journals.Single(x => x.JournalDate == D(20)).Balance);
                Assert.All(db.Journals.Where(x => x.Client == "C3"), x => Assert.Equal(0, x.Balance));
            }
        }

        [Fact]
        public void LegalStatementRunningBalances()
        {
            Journal("JournalLegal", "C1", 8, -600);
            Journal("JournalLegal", "C1", 2, 1000);
            Journal("JournalLegal", "C1", 4, -400.004);
            Journal("JournalLegal", "C2", 4, 70);

            // Sorted by date: 1000, then -400.004 rounds to -400 giving 600, then -600 giving 0.
            var st = History.GetCustLegalStatement("C1");
            Assert.Equal(new double[] { 1000, 600, 0 }, st.Select(x => x.Balance));
            Assert.Equal(new double[] { 1000, 0, 0 }, st.Select(x => x.Debit));
            Assert.Equal(new[] { 0.0, 400.004, 600 }, st.Select(x => x.Credit));
            // Legal rows carry no interest columns or journal ID and always show as posted.
            Assert.True(st.All(x => x.IntDebit == 0 && x.IntCredit == 0 && x.JournalID == 0 && x.Posted));
            // The stored balance of the single row is its amount, 70.
            History.CalcCustLegalBalances("C2");
            using (var db = new MelvinixDataContext())
                Assert.Equal(70, db.JournalLegals.Single(x => x.Client == "C2").Balance);
        }

        [Fact]
        public void PaymentAndJournalLookup()
        {
            Db.Exec("INSERT INTO Payment (Receipt_Number) VALUES ('R1'), ('R2')");
            Journal("Journal", "C1", 3, 12.5);
            Journal("Journal", "C1", 4, 7);
            using (var db = new MelvinixDataContext())
            {
                var p = History.GetPayment("R2");
                // The payment is looked up by receipt number and returned whole; its ID matches
                // the stored row.
                Assert.Equal(db.Payments.Single(x => x.Receipt_Number == "R2").ID, p.ID);
                var key = db.Journals.Single(x => x.Amount == 12.5).JournalKey;
                var j = History.GetCustJournal(key);
                Assert.Equal(new object[] { "C1", D(3), "R3" }, new object[] { j.Client, j.JournalDate, j.Reference });
            }
            Assert.Null(History.GetPayment("ZZ"));
            // A key with no row gives null, like an unknown receipt.
            Assert.Null(History.GetCustJournal(-1));
        }

        [Fact]
        public void JobCardHistory()
        {
            // Cards are dated 10, 6, 4 and 1 for J2, J3, J1 and J4; J2's type has trailing spaces,
            // which come back trimmed.
            Db.Exec("INSERT INTO JobCard (JobNumber, CustomerNumber, [DateTime], JobCardType, BillType, Status) VALUES " +
                "('J1', 'C1', {0}, 'Firearm Repair', 'Cash', 'Open'), ('J2', 'C1', {1}, 'General Repair  ', 'Account', 'Done'), " +
                "('J3', 'C1', {2}, 'Firearm Repair', 'Cash', 'Open'), ('J4', 'C1', {3}, 'Service', 'Cash', 'Open'), ('J5', 'C2', {3}, 'Service', 'Cash', 'Open')",
                D(4), D(10), D(6), D(1));
            Db.Exec("INSERT INTO JobCardFirearm (JobNumber, SerialNumber, Model, ProductType) VALUES ('J1', 'SN1', 'M70', 'Rifle')");
            Db.Exec("INSERT INTO JobCardGeneralRepair (JobNumber, ItemDescription) VALUES ('J2', 'Scope')");

            var rows = History.GetJobCardHistList("C1");
            Assert.Equal(new[] { "J2", "J3", "J1", "J4" }, rows.Select(x => x.JobNumber));
            Assert.Equal(new[] { "General Repair", "Firearm Repair", "Firearm Repair", "Service" }, rows.Select(x => x.JobCardType));
            // Only J1 has a firearm row. J2's general repair item description ends up in
            // `ProductType`, and cards with neither get "NA", "NA" and "".
            Assert.Equal(new[] { "NA", "NA", "SN1", "NA" }, rows.Select(x => x.SerialNumber));
            Assert.Equal(new[] { "NA", "NA", "M70", "NA" }, rows.Select(x => x.Model));
            Assert.Equal(new[] { "Scope", "", "Rifle", "" }, rows.Select(x => x.ProductType));
            Assert.Equal(new[] { "Account", "Done" }, new[] { rows[0].BillType, rows[0].Status });
            Assert.Empty(History.GetJobCardHistList("ZZ"));
        }

        [Fact]
        public void SupplierLedgerAndStatement()
        {
            // S1's rows are inserted out of date order, and I2 is left unposted to check that it
            // is still listed.
            Db.Exec("INSERT INTO SupplierJournal (Supplier, InvDate, Amount, JournalType, Posted, Reference) VALUES " +
                "('S1', {1}, -30, 'PAY', 1, 'P1'), ('S1', {0}, 100, 'INV', 1, 'I1'), ('S1', {2}, 45.555, 'INV', 0, 'I2'), ('S2', {0}, 10, 'INV', 1, 'I3')", D(2), D(5), D(9));

            // Each row moves the balance by minus its amount (45.555 counts as 45.56).
            var ledger = History.GetSuppLedger("S1");
            Assert.Equal(new[] { "I1", "P1", "I2" }, ledger.Select(x => x.Reference));
            // Sorted by date: -100, then +30 gives -70, then -45.56 gives -115.56.
            Assert.Equal(new[] { -100.0, -70, -115.56 }, ledger.Select(x => x.Balance));
            Assert.Equal(new[] { 100.0, 0, 45.555 }, ledger.Select(x => x.Debit));
            Assert.Equal(new double[] { 0, 30, 0 }, ledger.Select(x => x.Credit));
            Assert.Equal(new[] { "INV", "PAY", "INV" }, ledger.Select(x => x.JournalType));
            Assert.False(ledger[2].Posted);

            var st = History.GetSuppStatement("S1");
            // The statement keeps the unrounded amount, so it ends at -115.555.
            Assert.Equal(new[] { -100.0, -70, -115.555 }, st.Select(x => Math.Round(x.Balance, 3)));
            Assert.Equal(new[] { "I1", "P1", "I2" }, st.Select(x => x.RefInv));
            Assert.True(st.All(x => x.JournalKey == 0 && x.Reason == ""));
            Assert.Empty(History.GetSuppStatement("ZZ"));

            // S2's single row stores minus its amount as the account balance.
            History.CalcSuppBalances("S2");
            using (var db = new MelvinixDataContext())
                Assert.Equal(-10, db.SupplierJournals.Single(x => x.Supplier == "S2").AccBalance);
        }
    }
}
