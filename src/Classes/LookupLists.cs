/*
 * Answers read-only lookups against the MelvinixDataContext tables: filtered customer lists,
 * per-customer invoice figures and recent lines, items that appear on the same invoices as a given
 * part, the current user's branches, and e-mail addresses for customers, users and suppliers. Each
 * public method opens its own data context in a using block, materialises its result with ToList
 * or a scalar before the block ends, and returns plain objects of the nested result classes, so
 * callers never hold a live context. No state is shared between calls apart from the user name
 * read from melvinix.PubClass.PUserName, and no call order is required.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MelvinixDataLib;

namespace MiraLin.Classes
{
   
    public static class LookupLists
    {
        /// <summary>
        /// Returns customers whose IsActive, IsWholesale and IsInternational columns all equal the
        /// given flags, sorted by the composed name; the AlertOnly argument plays no part in the
        /// query here.
        /// </summary>
        public static List<CustList> GetCustListO(bool IsActive, bool IsWholesale, bool IsInternational, bool AlertOnly)
        {
            List<CustList> Lst = new List<CustList>();
            using (MelvinixDataContext FDC = new MelvinixDataContext())
            {
                Lst = (from x in FDC.Customers
                       where x.IsActive == IsActive && x.IsWholesale == IsWholesale && x.IsInternational == IsInternational
                       select new CustList
                       {
                           // CustomerName is composed as upper-cased, trimmed surname, a comma,
                           // then the upper-cased, trimmed initial, so "Smith " with "j" becomes
                           // "SMITH,J", and that string is also the sort key.
                           CustID = x.CustID,
                           CustomerName = x.CustomerName.ToUpper().Trim() + "," + x.Initial.ToUpper().Trim(),
                           CustomerNumber = x.CustomerNumber,
                           CustomerFirstName = x.CustomertFirstName,
                           IdCoNo = x.IdCoNo,
                           Initial = x.Initial,
                           IsActive = (bool)x.IsActive,
                           IsInternational = (bool)x.IsInternational,
                           IsWholesale = (bool)x.IsWholesale,
                           TelCellNumber = x.TelCellNumber
                       }).OrderBy(x => x.CustomerName).ToList();

            }

            return Lst;

        }

        /// <summary>
        /// Same projection and ordering as GetCustListO, except that the query is built in stages
        /// so the Alert condition can be added only when AlertOnly is true.
        /// </summary>
        public static List<CustList> GetCustList(bool IsActive, bool IsWholesale, bool IsInternational, bool AlertOnly)
        {
            using (MelvinixDataContext FDC = new MelvinixDataContext())
            {
                // The query is not executed here; each Where only extends the expression, and the
                // single SQL statement runs at ToList.
                var query = FDC.Customers
                    .Where(x => x.IsActive == IsActive && x.IsWholesale == IsWholesale && x.IsInternational == IsInternational);

                if (AlertOnly)
                {
                    query = query.Where(x => x.Alert == true); // only when requested
                }

                // Returning inside the using block is fine because ToList has already pulled every
                // row before the context is disposed.
                return query
                    .Select(C => new CustList
                    {
                        CustID = C.CustID,
                        CustomerName = C.CustomerName.ToUpper().Trim() + "," + C.Initial.ToUpper().Trim(),
                        CustomerNumber = C.CustomerNumber,
                        CustomerFirstName = C.CustomertFirstName,
                        IdCoNo = C.IdCoNo,
                        Initial = C.Initial,
                        IsActive = (bool)C.IsActive,
                        IsInternational = (bool)C.IsInternational,
                        IsWholesale = (bool)C.IsWholesale,
                        TelCellNumber = C.TelCellNumber
                    })
                    .OrderBy(x => x.CustomerName)
                    .ToList();
            }
        }


        /// <summary>
        /// Like GetCustList but also restricted to customers whose BranchCode is one of
        /// SelectedBranches; an empty array applies no branch filter, and a null array fails on
        /// Length.
        /// </summary>
        public static List<CustList> GetCustListByBranch(bool IsActive, bool IsWholesale, bool IsInternational, string[] SelectedBranches)
        {
            List<CustList> Lst = new List<CustList>();

            // The seed is an always-true predicate so that, with no branches selected, the AND
            // below is skipped and every branch passes.
            System.Linq.Expressions.Expression<Func<Customer, bool>> innerPredicate = PredicateBuilder.True<Customer>();

            if (SelectedBranches.Length > 0)
            {
                // Branch conditions are ORed onto an always-false seed, so {"A","B"} yields
                // BranchCode == "A" || BranchCode == "B" and a non-matching code excludes the
                // customer.
                System.Linq.Expressions.Expression<Func<Customer, bool>> innerPredicate2 = PredicateBuilder.False<Customer>();

                // Each iteration of a C# 5 or later foreach has its own item variable, so every
                // lambda keeps its own branch code rather than all sharing the last one.
                foreach (string item in SelectedBranches)
                    innerPredicate2 = innerPredicate2.Or(I => I.BranchCode == item.ToString());

                innerPredicate = innerPredicate.And(innerPredicate2);
            }

            using (MelvinixDataContext FDC = new MelvinixDataContext())
            {
                // The composed branch predicate and the flag conditions are both translated into
                // one SQL WHERE clause.
                Lst = (from x in FDC.Customers.Where(innerPredicate)
                       where x.IsActive == IsActive && x.IsWholesale == IsWholesale && x.IsInternational == IsInternational
                       select new CustList
                       {
                           CustID = x.CustID,
                           CustomerName = x.CustomerName.ToUpper().Trim() + "," + x.Initial.ToUpper().Trim(),
                           CustomerNumber = x.CustomerNumber,
                           CustomerFirstName = x.CustomertFirstName,
                           IdCoNo = x.IdCoNo,
                           Initial = x.Initial,
                           IsActive = (bool)x.IsActive,
                           IsInternational = (bool)x.IsInternational,
                           IsWholesale = (bool)x.IsWholesale,
                           TelCellNumber = x.TelCellNumber
                       }).OrderBy(x => x.CustomerName).ToList();

            }

            return Lst;

        }

        /// <summary>
        /// Returns the greatest ClosedDate over the customer's invoice headers, or the current time
        /// minus five years when the customer has no invoices or none with a ClosedDate.
        /// </summary>
        public static DateTime GetCustLastInvoiceDate(string CustNumber)
        {
            DateTime LastDate;

            LastDate = new DateTime();

            using (MelvinixDataContext FDC = new MelvinixDataContext())
            {
                // The Any check keeps Max from running over an empty set, which would give no
                // value to cast to DateTime; invoices with no ClosedDate count as none.
                if (FDC.InvoiceHeaders.Any(x => x.CustomerNumber == CustNumber))
                    LastDate = FDC.InvoiceHeaders.Where(x => x.CustomerNumber == CustNumber).Max(x => x.ClosedDate) ?? DateTime.Now.AddYears(-5);
                else
                    LastDate = DateTime.Now.AddYears(-5);
            }

            return LastDate;
        }

        /// <summary>
        /// Sums the Inclusive amount over every invoice header for the customer; invoices of 100
        /// and 250.5 give 350.5.
        /// </summary>
        public static double GetCustInvoiceTotals(string CustNumber)
        {
            double InvoiceTotal = 0;

            using (MelvinixDataContext FDC = new MelvinixDataContext())
            {
                // Any exception in the sum is caught and discarded, leaving the result at 0; a
                // customer with no invoices also gives 0.
                if (FDC.InvoiceHeaders.Any(x => x.CustomerNumber == CustNumber))
                    try { InvoiceTotal = (double)FDC.InvoiceHeaders.Where(x => x.CustomerNumber == CustNumber).Sum(x => x.Inclusive); } catch (Exception) { }
                else
                    InvoiceTotal = 0;
            }

            return InvoiceTotal;
        }

        /// <summary>
        /// Takes the Salesman of the customer's invoice with the highest InvID as the most recent
        /// one.
        /// </summary>
        public static string GetCustLastSalesPerson(string CustNumber)
        {
            string LastSalesPerson = string.Empty;

            using (MelvinixDataContext FDC = new MelvinixDataContext())
            {
                // With no invoices the result is "SYS"; if the lookup throws, the exception is
                // swallowed and the empty string set above is returned.
                if (FDC.InvoiceHeaders.Any(x => x.CustomerNumber == CustNumber))
                    try { LastSalesPerson = FDC.InvoiceHeaders.Where(x => x.CustomerNumber == CustNumber).OrderByDescending(x => x.InvID).Take(1).ToList()[0].Salesman; } catch (Exception) { }
                else
                    LastSalesPerson = "SYS";
            }

            return LastSalesPerson;
        }

        /// <summary>
        /// Flattens the lines of the customer's ten invoice headers with the highest InvID into one
        /// entry per line, carrying the header's ClosedDate.
        /// </summary>
        public static List<CustomerPurchaseHistory> GetCustPurchaseHistory(string CustNumber)
        {
            List<CustomerPurchaseHistory> LstPrev = new List<CustomerPurchaseHistory>();

            using (MelvinixDataContext FDC = new MelvinixDataContext())
            {
                if (FDC.InvoiceHeaders.Any(x => x.CustomerNumber == CustNumber))
                    try
                    {
                        // Ten invoices with three lines each yield thirty entries; fewer invoices
                        // simply yield fewer.
                        var hist = FDC.InvoiceHeaders.Where(x => x.CustomerNumber == CustNumber).OrderByDescending(x => x.InvID).Take(10).ToList();

                        foreach (var item in hist)
                        {
                            // InvoiceLines is read through the header's association while the
                            // context is still open, which is why the loops sit inside the using
                            // block.
                            foreach (InvoiceLine IL in item.InvoiceLines)
                            {
                                CustomerPurchaseHistory Hist = new CustomerPurchaseHistory();
                                Hist.Description = IL.Description;
                                Hist.InvoiceDate = item.ClosedDate ?? DateTime.MinValue;
                                Hist.ItemCode = IL.PartNumber;
                                Hist.SalesPrice = (double)IL.UnitPrice;
                                LstPrev.Add(Hist);
                            }

                        }

                    }
                    catch (Exception) { }
            }


            return LstPrev;
        }

        /// <summary>
        /// Lists distinct other part numbers found on up to five distinct invoices that contain
        /// ItemCode, leaving ItemCode itself out.
        /// </summary>
        public static List<OtherCustomerPurchaseHistory> WhatOtherCustomersBought(string ItemCode)
        {
            List<OtherCustomerPurchaseHistory> LstPrev = new List<OtherCustomerPurchaseHistory>();

            using (MelvinixDataContext FDC = new MelvinixDataContext())
            {
                try
                {
                    // Invoice numbers are grouped and ordered by their newest line for the item
                    // before Take, so an invoice with several lines counts once towards the five.
                    foreach (string Inv in FDC.InvoiceLines.Where(x => x.PartNumber == ItemCode).GroupBy(x => x.InvoiceNumber).OrderByDescending(g => g.Max(x => x.ILineID)).Select(g => g.Key).Take(5).ToList())
                    {
                        // Each selected invoice's lines are fetched in a separate query, so this
                        // runs up to six round trips in all.
                        foreach (InvoiceLine Iitem in FDC.InvoiceLines.Where(x => x.InvoiceNumber == Inv).ToList())
                        {
                            if (Iitem.PartNumber != ItemCode)
                            {
                                // Only the first occurrence of a part number is kept, with that
                                // line's description and price; later invoices never overwrite it.
                                if (!LstPrev.Any(x => x.ItemCode == Iitem.PartNumber))
                                {
                                    OtherCustomerPurchaseHistory Hist = new OtherCustomerPurchaseHistory();

                                    Hist.ItemCode = Iitem.PartNumber;
                                    Hist.Description = Iitem.Description;
                                    Hist.SalesPrice = (double)Iitem.CostPrice;

                                    LstPrev.Add(Hist);
                                }
                            }
                        }

                    }
                   
                }
                    
                catch (Exception) { }
            }

            return LstPrev;
        }

        /// <summary>
        /// Builds the current user's branch codes by mapping each of the user's warehouse short
        /// names to that warehouse's AccountNumber, matching names case-insensitively.
        /// </summary>
        public static List<BranchList> GetBranchList()
        {
            List<BranchList> Lst = new List<BranchList>();

            using (MelvinixDataContext FDC = new MelvinixDataContext())
            {
                foreach (string Warehouse in FDC.UserWarehouses.Where(x => x.User.ToUpper() == melvinix.PubClass.PUserName.ToUpper()).Select(U => U.WarehouseShortName).ToList())
                {
                    BranchList BR = new BranchList();
                    // If no warehouse matches, FirstOrDefault gives a null BranchCode, and that
                    // null is also subject to the duplicate check.
                    BR.BranchCode = FDC.WareHouses.Where(x => x.WarehouseShortName.ToUpper() == Warehouse.ToUpper()).Select(x => x.AccountNumber).FirstOrDefault();
                    // Several warehouses can share one AccountNumber; the FindIndex check keeps
                    // each branch code only once.
                    if (Lst.FindIndex(x => x.BranchCode == BR.BranchCode) == -1)
                        Lst.Add(BR);
                }

            }

            return Lst;
        }


        /// <summary>
        /// Maps the current user's DefaultWarehouse to its AccountNumber; "NA" is returned when no
        /// user row matches.
        /// </summary>
        public static string GetUserDefaultBranchCode()
        {
            var DefaultBranch = "NA";

            using (MelvinixDataContext FDC = new MelvinixDataContext())
            {
                // If several user rows match, each overwrites the result, so the last one wins; a
                // matching user whose warehouse has no row leaves null rather than "NA".
                foreach (string Warehouse in FDC.Users.Where(x => x.Username.ToUpper() == melvinix.PubClass.PUserName.ToUpper()).Select(U => U.DefaultWarehouse).ToList())
                    DefaultBranch = FDC.WareHouses.Where(x => x.WarehouseShortName.ToUpper() == Warehouse.ToUpper()).Select(x => x.AccountNumber).FirstOrDefault();
            }

            return DefaultBranch;

        }

        /// <summary>
        /// Same mapping as the parameterless overload but for the given user name instead of the
        /// current user.
        /// </summary>
        public static string GetUserDefaultBranchCode(string UserName)
        {
            var DefaultBranch = "NA";

            using (MelvinixDataContext FDC = new MelvinixDataContext())
            {
                foreach (string Warehouse in FDC.Users.Where(x => x.Username.ToUpper() == UserName.ToUpper()).Select(U => U.DefaultWarehouse).ToList())
                    DefaultBranch = FDC.WareHouses.Where(x => x.WarehouseShortName.ToUpper() == Warehouse.ToUpper()).Select(x => x.AccountNumber).FirstOrDefault();
            }

            return DefaultBranch;

        }

        /// <summary>
        /// Returns the Alert flag of the first warehouse whose trimmed short name equals the
        /// trimmed argument, or false when none matches.
        /// </summary>
        public static bool UseAddr2ForBranch(string Warehouse)
        {
            using (MelvinixDataContext FDC = new MelvinixDataContext())
            {
                return FDC.WareHouses.Where(C => C.WarehouseShortName.Trim() == Warehouse.Trim()).Select(C => C.Alert).FirstOrDefault();
            }
        }


        /// <summary>
        /// Gathers the customer's listed addresses sorted by Designation, then appends the profile
        /// address from the customer record last with Designation "Profile".
        /// </summary>
        public static List<CustEMails> GetCustEMails(string CustNumber)
        {
            List<CustEMails> LstCustEmail = new List<CustEMails>();

            using (MelvinixDataContext FDC = new MelvinixDataContext())
            {
                LstCustEmail = (from x in FDC.CustomerEmailAddresses
                                where x.CustomerNumber == CustNumber
                                select new CustEMails
                                {
                                    eMail = x.EmailAddres,
                                    Designation = x.Designation
                                }).OrderBy(x => x.Designation).ToList();

                var ProfileEmail = FDC.Customers.Where(x => x.CustomerNumber == CustNumber).Select(C => C.EmailAddress).FirstOrDefault();

                // The profile address is added only when the customer exists and the column is not
                // null; an empty string would still be added.
                if (ProfileEmail != null)
                    LstCustEmail.Add(new CustEMails() { eMail = ProfileEmail.ToString(), Designation = "Profile" });
            }

            return LstCustEmail;
        }


        /// <summary>
        /// Returns the user's default address first, then the user's other addresses in
        /// alphabetical order, skipping any that fail IsMailAddress or repeat one already listed.
        /// </summary>
        public static List<UserEmail> GetUserEMails(int UserID)
        {
            var lst = new List<UserEmail>();

            using (MelvinixDataContext FDC = new MelvinixDataContext())
            {
                // ExecuteQuery turns {0} into a SQL parameter holding UserID rather than pasting
                // it into the text; the first value is the default address, or null when there is
                // no row.
                string defaultEmail = FDC.ExecuteQuery<string>("SELECT EMail FROM dbo.UsersNew WHERE UserID = {0}", UserID).FirstOrDefault();

                if (IsMailAddress(defaultEmail))
                {
                    lst.Add(new UserEmail
                    {
                        UserID = UserID,
                        UserEmail1 = defaultEmail.Trim()
                    });
                }

                foreach (var email in FDC.UserEmails
                    .Where(x => x.UserID == UserID)
                    .Select(U => U)
                    .OrderBy(x => x.UserEmail1)
                    .ToList())
                {
                    if (IsMailAddress(email.UserEmail1) &&
                        !lst.Any(x => string.Equals(x.UserEmail1.Trim(), email.UserEmail1.Trim(), StringComparison.OrdinalIgnoreCase)))
                    {
                        lst.Add(email);
                    }
                }
            }

            return lst;
        }

        private static bool IsMailAddress(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return false;
            s = s.Trim();
            // ultra-light validation: has one "@", no spaces
            int at = s.IndexOf('@');
            return at > 0 && at < s.Length - 1 && s.IndexOf(' ') < 0;
        }

        /// <summary>
        /// Returns at most one entry, the supplier record's EmailAddress tagged "Profile", or an
        /// empty list when the supplier is missing or the column is null.
        /// </summary>
        public static List<CustEMails> GetSuppEMails(string SuppNumber)
        {
            List<CustEMails> LstCustEmail = new List<CustEMails>();

            using (MelvinixDataContext FDC = new MelvinixDataContext())
            {


                var ProfileEmail = FDC.Suppliers.Where(x => x.SupplierNumber == SuppNumber).Select(C => C.EmailAddress).FirstOrDefault();

                if (ProfileEmail != null)
                    LstCustEmail.Add(new CustEMails() { eMail = ProfileEmail.ToString(), Designation = "Profile" });
            }

            return LstCustEmail;
        }

        /// <summary>
        /// Lists every warehouse short name whose AccountNumber matches BranchCode
        /// case-insensitively, the reverse of the mapping used by GetBranchList.
        /// </summary>
        public static List<BranchDivision> GetDivisionsByBranchList(string BranchCode)
        {
            List<BranchDivision> Lst = new List<BranchDivision>();

            using (MelvinixDataContext FDC = new MelvinixDataContext())
            {
                foreach (string Warehouse in FDC.WareHouses.Where(x => x.AccountNumber.ToUpper() == BranchCode.ToUpper()).Select(U => U.WarehouseShortName).ToList())
                {
                    BranchDivision BD = new BranchDivision();
                    BD.Warehouse = Warehouse;
                    Lst.Add(BD);
                }
            }

            return Lst;
        }




        /// <summary>
        /// Row shape shared by the three customer list methods; CustomerName holds the composed
        /// "SURNAME,INITIAL" form, not the stored name.
        /// </summary>
        public class CustList
        {
            public int CustID { get; set; }
            public string CustomerNumber { get; set; }
            public string CustomerName { get; set; }

            public string CustomerFirstName { get; set; }
            public string Initial { get; set; }
            public string TelCellNumber { get; set; }
            public string IdCoNo { get; set; }
            /// <summary>
            /// The three flags are non-nullable here, so the casts in the projections fail if a
            /// selected customer has null in those columns.
            /// </summary>
            public bool IsWholesale { get; set; }
            public bool IsActive { get; set; }
            public bool IsInternational { get; set; }
        }

        /// <summary>
        /// Customer summary holding purchases and a second list of items; the constructor starts
        /// both lists empty so callers can Add at once.
        /// </summary>
        public class CustomerListFull
        {
            public string CustomerNumber { get; set; }
            public string CustomerName { get; set; }
            public string CustomerFirstName { get; set; }
            public string TelCellNumber { get; set; }
            public string EmailAddress { get; set; }
            public double TotalInvoice { get; set; }
            public double Balance { get; set; }
            public DateTime LastActDate { get; set; }
            public DateTime LastContactDate { get; set; }

            public List<CustPurchase> CustPurchases { get; set; }

            public List<CustFAsoldNotDisp> FAsSoldNotDisp { get; set; }

            public CustomerListFull()
            {
                CustPurchases = new List<CustPurchase>();
                FAsSoldNotDisp = new List<CustFAsoldNotDisp>();
            }

        }

        public class CustPurchase
        {
            public DateTime InvDate { get; set; }
            public string InvoiceNumber { get; set; }
            public string ItemCode { get; set; }
            public string Description { get; set; }

            public double Qty { get; set; }
        }

        /// <summary>
        /// One sold item tied to an invoice, with serial, register, make, model, licence status and
        /// an FARegID.
        /// </summary>
        public class CustFAsoldNotDisp
        {
            public DateTime InvDate { get; set; }
            public string InvoiceNumber { get; set; }
            public string ItemCode { get; set; }
            public string Description { get; set; }

            public string SerialNumber { get; set; }
            public string RegisterNumber { get; set; }
            public string Make { get; set; }
            public string Model { get; set; }

            public string LicenseStatus { get; set; }

            public int FARegID { get; set; }
        }




        /// <summary>
        /// One invoice line as produced by GetCustPurchaseHistory, dated by its header's
        /// ClosedDate.
        /// </summary>
        public class CustomerPurchaseHistory
        {
            public string ItemCode { get; set; }
            public string Description { get; set; }
            public double SalesPrice { get; set; }
            public DateTime InvoiceDate { get; set; }
        }

        /// <summary>
        /// One co-purchased part from WhatOtherCustomersBought; SalesPrice is filled from the
        /// line's CostPrice column.
        /// </summary>
        public class OtherCustomerPurchaseHistory
        {
            public string ItemCode { get; set; }
            public string Description { get; set; }
            public double SalesPrice { get; set; }
        }

        /// <summary>
        /// Holds a warehouse AccountNumber, which the methods above treat as the branch code.
        /// </summary>
        public class BranchList
        {
            public string BranchCode { get; set; }
        }

        /// <summary>
        /// eMail is the address and Designation its label, "Profile" for the one taken from the
        /// customer or supplier record.
        /// </summary>
        public class CustEMails
        {
            public string eMail { get; set; }

            public string Designation { get; set; }

        }

        /// <summary>
        /// Holds a warehouse short name returned for a branch code.
        /// </summary>
        public class BranchDivision
        {
            public string Warehouse { get; set; }
        }
    }
}
