/*
 * Checks the customer, invoice, branch and e-mail lookups of LookupLists against rows inserted
 * with Db.Exec. The listed tables are emptied before and after every test, so each test seeds only
 * what it reads. Each test then asserts the lists and single values returned, including the
 * fallback each lookup gives for a code with no rows. One test also sets the current user through
 * a static property, which the lookups that take no user name read.
 */
using System;
using System.Linq;
using MelvinixDataLib;
using MiraLin.Classes;
using Xunit;

namespace MiraLin.Tests
{
    public class LookupTests : IDisposable
    {
        /// <summary>
        /// Every table any test here writes to. Clearing them in both the constructor and Dispose
        /// means no test sees another test's rows, whatever order xUnit runs them in.
        /// </summary>
        static readonly string[] Tables = { "Customer", "InvoiceHeader", "InvoiceLine", "UserWarehouse", "WareHouse", "Users", "UsersNew", "UserEmail",
            "CustomerEmailAddress", "Supplier" };

        public LookupTests() { Db.Clear(Tables); }
        public void Dispose() { Db.Clear(Tables); }

        [Fact]
        public void CustomerListsByFlagsAlertAndBranch()
        {
            // Each flag excludes one customer: C3 is wholesale, C4 is inactive, and of the active
            // non-wholesale customers only C1 has Alert set. The stray spaces and lower case in
            // names and initials test how CustomerName is formatted.
            Db.Exec("INSERT INTO Customer (CustomerNumber, CustomerName, Initial, IsActive, IsWholesale, IsInternational, Alert, BranchCode, EmailAddress) VALUES " +
                "('C1', 'Smith ', 'j', 1, 0, 0, 1, 'B1', 'p@x.com'), ('C2', 'adams', ' k', 1, 0, 0, 0, 'B2', NULL), ('C3', 'Brown', 'a', 1, 1, 0, 1, 'B1', NULL), ('C4', 'Cole', 'b', 0, 0, 0, 1, 'B1', NULL)");

            // AlertOnly plays no part in the older list.
            var all = new[] { "ADAMS,K", "SMITH,J" };
            // Names come back as upper-case SURNAME,INITIAL with spaces trimmed, so 'Smith ' and
            // 'j' give SMITH,J. C1 was inserted first, yet ADAMS,K comes before it, so the list is
            // not in insertion order.
            Assert.Equal(all, LookupLists.GetCustListO(true, false, false, true).Select(x => x.CustomerName));
            Assert.Equal(all, LookupLists.GetCustList(true, false, false, false).Select(x => x.CustomerName));
            // With the alert flag only C1 is left. Its Initial keeps the stored lower-case 'j',
            // unlike the formatted CustomerName.
            var alert = LookupLists.GetCustList(true, false, false, true).Single();
            Assert.Equal(new object[] { "C1", "j", true, false }, new object[] { alert.CustomerNumber, alert.Initial, alert.IsActive, alert.IsWholesale });
            // The wholesale flag selects by equality rather than adding to the list: true returns
            // only Brown and drops the two non-wholesale customers.
            Assert.Equal("BROWN,A", LookupLists.GetCustList(true, true, false, false).Single().CustomerName);
            Assert.Empty(LookupLists.GetCustList(true, false, true, false));

            // ZZ has no customers and simply matches nothing. In the next call, B1's inactive C4
            // and wholesale C3 still stay out.
            Assert.Equal(new[] { "C2" }, LookupLists.GetCustListByBranch(true, false, false, new[] { "B2", "ZZ" }).Select(x => x.CustomerNumber));
            Assert.Equal(all, LookupLists.GetCustListByBranch(true, false, false, new[] { "B1", "B2" }).Select(x => x.CustomerName));
            // An empty branch array applies no branch filter and returns the same two customers as
            // the unfiltered list.
            Assert.Equal(all, LookupLists.GetCustListByBranch(true, false, false, new string[0]).Select(x => x.CustomerName));
            // False for the first flag selects inactive customers, so only Cole of B1 is returned.
            Assert.Equal("COLE,B", LookupLists.GetCustListByBranch(false, false, false, new[] { "B1" }).Single().CustomerName);
        }

        /// <summary>
        /// Two invoices go to C1 and one to C2. P2 appears twice on I2 and once on I3. Db.Exec
        /// fills the {0}-style placeholders with the values that follow the SQL.
        /// </summary>
        static void Invoices()
        {
            Db.Exec("INSERT INTO InvoiceHeader (InvoiceNumber, CustomerNumber, ClosedDate, Inclusive, Salesman) VALUES " +
                "('I1', 'C1', {0}, 100, 'ANN'), ('I2', 'C1', {1}, 250.5, 'BOB'), ('I3', 'C2', {2}, 40, 'ANN')",
                new DateTime(2026, 2, 3), new DateTime(2026, 1, 20), new DateTime(2026, 2, 9));
            Db.Exec("INSERT INTO InvoiceLine (InvoiceNumber, PartNumber, Description, UnitPrice, CostPrice) VALUES " +
                "('I1', 'P1', 'Bolt', 10, 6), ('I2', 'P2', 'Nut', 2.5, 1), ('I2', 'P3', 'Washer', 0.5, 0.2), ('I2', 'P2', 'Nut', 2.5, 1), " +
                "('I3', 'P2', 'Nut', 3, 1.1), ('I3', 'P4', 'Spring', 7, 4), ('I3', 'P3', 'Washer', 0.6, 0.3)");
        }

        [Fact]
        public void CustomerInvoiceFigures()
        {
            Invoices();
            // The last invoice date is the greatest ClosedDate; the last salesperson is on the newest invoice.
            Assert.Equal(new DateTime(2026, 2, 3), LookupLists.GetCustLastInvoiceDate("C1"));
            // The total adds Inclusive over C1's invoices: 100 + 250.5 = 350.5. I3 belongs to C2
            // and is left out.
            Assert.Equal(350.5, LookupLists.GetCustInvoiceTotals("C1"));
            // BOB is on I2, which has the earlier ClosedDate of C1's two invoices, so the
            // salesperson is not picked by ClosedDate.
            Assert.Equal("BOB", LookupLists.GetCustLastSalesPerson("C1"));
            var hist = LookupLists.GetCustPurchaseHistory("C1");
            // History keeps repeated lines (P2 twice) and lists I2's lines in entry order before
            // I1's line. Each line carries its UnitPrice as SalesPrice and its invoice's
            // ClosedDate.
            Assert.Equal(new[] { "P2", "P3", "P2", "P1" }, hist.Select(x => x.ItemCode));
            Assert.Equal(new[] { 2.5, 0.5, 2.5, 10 }, hist.Select(x => x.SalesPrice));
            Assert.Equal(new DateTime(2026, 1, 20), hist[0].InvoiceDate);

            // The bounds are computed after the call, so the one-minute window absorbs the time
            // between the call and the bounds.
            Assert.InRange(LookupLists.GetCustLastInvoiceDate("ZZ"), DateTime.Now.AddYears(-5).AddMinutes(-1), DateTime.Now.AddYears(-5));
            // Only open invoices (no ClosedDate) count as no invoice.
            Db.Exec("INSERT INTO InvoiceHeader (InvoiceNumber, CustomerNumber) VALUES ('I9', 'C3')");
            Assert.InRange(LookupLists.GetCustLastInvoiceDate("C3"), DateTime.Now.AddYears(-5).AddMinutes(-1), DateTime.Now.AddYears(-5));
            Assert.Equal(0, LookupLists.GetCustInvoiceTotals("ZZ"));
            // An unknown customer gets 0 for totals, the salesperson code SYS and an empty
            // history, not null.
            Assert.Equal("SYS", LookupLists.GetCustLastSalesPerson("ZZ"));
            Assert.Empty(LookupLists.GetCustPurchaseHistory("ZZ"));
        }

        [Fact]
        public void WhatOtherCustomersBoughtWithAnItem()
        {
            Invoices();
            // P2 is on I2 and I3; each other part is listed once, priced at its cost.
            var other = LookupLists.WhatOtherCustomersBought("P2").OrderBy(x => x.ItemCode).ToList();
            Assert.Equal(new[] { "P3", "P4" }, other.Select(x => x.ItemCode));
            Assert.Equal(4, other[1].SalesPrice);
            Assert.Equal("Spring", other[1].Description);
            // P1 shares no invoice with another part, so the result is empty, just as for a part
            // on no invoice.
            Assert.Empty(LookupLists.WhatOtherCustomersBought("P1"));
            Assert.Empty(LookupLists.WhatOtherCustomersBought("ZZ"));
            // Only the five invoices with the newest lines for P2 count, each once (I8 holds P2 twice).
            foreach (var n in new[] { 4, 5, 6, 7, 8 })
                Db.Exec("INSERT INTO InvoiceLine (InvoiceNumber, PartNumber, Description, CostPrice) VALUES ({0}, 'P2', 'Nut', 1), ({0}, {1}, 'Part', 1)", "I" + n, "Q" + n);
            Db.Exec("INSERT INTO InvoiceLine (InvoiceNumber, PartNumber, CostPrice) VALUES ('I8', 'P2', 1)");
            // If invoices were not counted once each, the five newest P2 lines would be I8 twice,
            // I7, I6 and I5, which drops Q4. Counted once each, I4 to I8 push out I2 and I3, and
            // with them P3 and P4.
            Assert.Equal(new[] { "Q4", "Q5", "Q6", "Q7", "Q8" }, LookupLists.WhatOtherCustomersBought("P2").Select(x => x.ItemCode).OrderBy(x => x));
        }

        [Fact]
        public void BranchesOfTheUser()
        {
            // MAIN and DEPOT belong to B1, SHOP to B2 with Alert set, and FAR to B3. The mixed
            // case in the UserWarehouse and Users rows checks that matching ignores case.
            Db.Exec("INSERT INTO WareHouse (WarehouseShortName, AccountNumber, Alert) VALUES ('MAIN', 'B1', 0), ('DEPOT', 'B1', 0), ('SHOP', 'B2', 1), ('FAR', 'B3', 0)");
            Db.Exec("INSERT INTO UserWarehouse ([User], WarehouseShortName) VALUES ('ann', 'main'), ('ann', 'Shop'), ('ANN', 'depot'), ('bob', 'FAR')");
            Db.Exec("INSERT INTO Users (Username, DefaultWarehouse) VALUES ('Ann', 'shop'), ('bob', 'nowhere')");
            melvinix.PubClass.PUserName = "ANN";

            // Ann's rows, under both 'ann' and 'ANN', reach MAIN, SHOP and DEPOT. Their branches
            // B1, B2, B1 collapse to B1 and B2; bob's FAR is not included.
            Assert.Equal(new[] { "B1", "B2" }, LookupLists.GetBranchList().Select(x => x.BranchCode));
            Assert.Equal("B2", LookupLists.GetUserDefaultBranchCode());
            Assert.Equal("B2", LookupLists.GetUserDefaultBranchCode("ann"));
            // bob has a Users row, but his default warehouse matches no WareHouse row, which gives
            // null. A user with no Users row gets NA instead.
            Assert.Null(LookupLists.GetUserDefaultBranchCode("bob"));
            Assert.Equal("NA", LookupLists.GetUserDefaultBranchCode("ZZ"));
            // The code is trimmed, and SHOP has Alert set. MAIN has Alert clear and ZZ has no row,
            // so both give false.
            Assert.True(LookupLists.UseAddr2ForBranch(" SHOP "));
            Assert.False(LookupLists.UseAddr2ForBranch("MAIN"));
            Assert.False(LookupLists.UseAddr2ForBranch("ZZ"));
            // The test sorts the warehouses, so the order the lookup returns them in is not
            // checked.
            Assert.Equal(new[] { "DEPOT", "MAIN" }, LookupLists.GetDivisionsByBranchList("b1").Select(x => x.Warehouse).OrderBy(x => x));
            Assert.Empty(LookupLists.GetDivisionsByBranchList("ZZ"));

            melvinix.PubClass.PUserName = "nobody";
            // A user with no UserWarehouse rows gets no branches and the NA default.
            Assert.Empty(LookupLists.GetBranchList());
            Assert.Equal("NA", LookupLists.GetUserDefaultBranchCode());
        }

        [Fact]
        public void EMailAddresses()
        {
            Db.Exec("INSERT INTO Customer (CustomerNumber, EmailAddress) VALUES ('C1', 'p@x.com'), ('C2', NULL)");
            Db.Exec("INSERT INTO CustomerEmailAddress (CustomerNumber, Designation, EmailAddres) VALUES ('C1', 'Work', 'w@x.com'), ('C1', 'Accounts', 'a@x.com'), ('C2', 'Home', 'h@x.com')");
            var cust = LookupLists.GetCustEMails("C1");
            // Extra addresses come first, Accounts before Work although they were inserted the
            // other way round. The Customer EmailAddress comes last under the designation Profile.
            Assert.Equal(new[] { "Accounts", "Work", "Profile" }, cust.Select(x => x.Designation));
            Assert.Equal(new[] { "a@x.com", "w@x.com", "p@x.com" }, cust.Select(x => x.eMail));
            // C2's NULL profile address adds no Profile entry.
            Assert.Equal(new[] { "h@x.com" }, LookupLists.GetCustEMails("C2").Select(x => x.eMail));
            Assert.Empty(LookupLists.GetCustEMails("ZZ"));

            Db.Exec("INSERT INTO UsersNew (EMail) VALUES (' d@x.com '), ('')");
            int id, blank;
            // A data context is opened only to read back the generated UserID values. They are
            // taken in ascending order to tell the padded-address user from the blank one.
            using (var db = new MelvinixDataContext())
            {
                var ids = db.ExecuteQuery<int>("SELECT UserID FROM UsersNew ORDER BY UserID").ToList();
                id = ids[0]; blank = ids[1];
            }
            Db.Exec("INSERT INTO UserEmail (UserID, UserEmail) VALUES ({0}, 'b@x.com'), ({0}, 'D@X.com'), ({0}, 'no address'), ({0}, 'a@x.com'), ({1}, 'c@x.com'), ({1}, '@x.com')", id, blank);
            // The default address comes first, trimmed; bad and repeated addresses are skipped.
            Assert.Equal(new[] { "d@x.com", "a@x.com", "b@x.com" }, LookupLists.GetUserEMails(id).Select(x => x.UserEmail1));
            Assert.Equal(new[] { "c@x.com" }, LookupLists.GetUserEMails(blank).Select(x => x.UserEmail1));
            Assert.Empty(LookupLists.GetUserEMails(-1));

            Db.Exec("INSERT INTO Supplier (SupplierNumber, EmailAddress) VALUES ('S1', 's@x.com'), ('S2', NULL)");
            // A supplier has a single address from EmailAddress. A NULL there, or an unknown
            // supplier, gives an empty list.
            Assert.Equal(new[] { "s@x.com" }, LookupLists.GetSuppEMails("S1").Select(x => x.eMail));
            Assert.Empty(LookupLists.GetSuppEMails("S2"));
            Assert.Empty(LookupLists.GetSuppEMails("ZZ"));
        }
    }
}
