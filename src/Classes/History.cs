/*
 * Reads customer history lists from the history data context, and customer and supplier journal
 * rows from the main data context. Each call opens and disposes its own context and loads its
 * results before returning. The balance routines walk a client's or supplier's journal rows in
 * date order and keep a running total rounded to two decimals. They write each row's total back
 * through a data-layer call or a direct SQL update. The statement builders always run the matching
 * balance routine first and then query again, so they read the balances just written; supplier
 * statements from the final statement view get their running balance only in memory.
 */
using MelvinixDataLib;
using MelvinixDataLib.HistoryModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq.SqlClient;
using System.Linq;

namespace MiraLin.Classes
{
    /// <summary>
    /// Holds no state between calls: every member takes a customer, case, receipt, journal or
    /// supplier key and works only from what the database returns for it.
    /// </summary>
    public static class History
    { 

        /// <summary>
        /// Returns every quote history row whose CustomerNumber matches exactly, newest QuoteDate
        /// first, and an empty list for an unknown number. ToList runs inside the using block, so
        /// the rows are loaded before the context is disposed.
        /// </summary>
        public static List<CustQuoteHist> GetQuoteHistList(string CustomerNumber)
        {
            var _list = new List<CustQuoteHist>();
            using (var _Hdc = new HistoryDCDataContext())
            {
                _list = _Hdc.CustQuoteHists.Where(x => x.CustomerNumber == CustomerNumber).Select(H => H).OrderByDescending(x => x.QuoteDate).ToList();
            }
            return _list;
        }
        /// <summary>
        /// Same pattern as the quote list, over invoice history ordered by ClosedDate, newest
        /// first.
        /// </summary>
        public static List<CustInvoiceHist> GetCustInvoiceHistList(string CustomerNumber)
        {
            var _list = new List<CustInvoiceHist>();
            using (var _Hdc = new HistoryDCDataContext())
            {
                _list = _Hdc.CustInvoiceHists.Where(x => x.CustomerNumber == CustomerNumber).Select(H => H).OrderByDescending(x => x.ClosedDate).ToList();
            }
            return _list;
        }
        /// <summary>
        /// Same pattern over credit note history, ordered by CreditNoteDate, newest first.
        /// </summary>
        public static List<CustCreditNoteHist> GetCustCreditHistList(string CustomerNumber)
        {
            var _list = new List<CustCreditNoteHist>();
            using (var _Hdc = new HistoryDCDataContext())
            {
                _list = _Hdc.CustCreditNoteHists.Where(x => x.CustomerNumber == CustomerNumber).Select(H => H).OrderByDescending(x => x.CreditNoteDate).ToList();
            }
            return _list;
        }
        /// <summary>
        /// Same pattern over back order history, ordered by BODate, newest first.
        /// </summary>
        public static List<CustBackOrderHist> GetCustBOHistList(string CustomerNumber)
        {
            var _list = new List<CustBackOrderHist>();
            using (var _Hdc = new HistoryDCDataContext())
            {
                _list = _Hdc.CustBackOrderHists.Where(x => x.CustomerNumber == CustomerNumber).Select(H => H).OrderByDescending(x => x.BODate).ToList();
            }
            return _list;
        }
        /// <summary>
        /// Same pattern over IBT transfer headers, ordered by IBTDate, newest first.
        /// </summary>
        public static List<TransfersIBTHeaderHist> GetCustIBTHistList(string CustomerNumber)
        {
            var _list = new List<TransfersIBTHeaderHist>();
            using (var _Hdc = new HistoryDCDataContext())
            {
                _list = _Hdc.TransfersIBTHeaderHists.Where(x => x.CustomerNumber == CustomerNumber).Select(H => H).OrderByDescending(x => x.IBTDate).ToList();
            }
            return _list;
        }

        /// <summary>
        /// Same pattern over customer communication history, ordered by CommDate, newest first.
        /// </summary>
        public static List<CustomerCommunicationHist> GetCustCommHistList(string CustomerNumber)
        {
            var _list = new List<CustomerCommunicationHist>();
            using (var _Hdc = new HistoryDCDataContext())
            {
                _list = _Hdc.CustomerCommunicationHists.Where(x => x.CustomerNumber == CustomerNumber).Select(H => H).OrderByDescending(x => x.CommDate).ToList();
            }
            return _list;
        }

        public static List<TaskHistory> GetCustTaskHistList(string CustomerNumber)
        {
            var _list = new List<TaskHistory>();
            using (var _Hdc = new HistoryDCDataContext())
            {
                // Task history keys rows by CustSupNum, which holds the number with a "CUST/"
                // prefix, so customer A100 matches only rows whose CustSupNum is exactly
                // "CUST/A100".
                _list = _Hdc.TaskHistories.Where(x => x.CustSupNum == "CUST/" + CustomerNumber).Select(H => H).OrderByDescending(x => x.DateTime).ToList();
            }
            return _list;
        }
        /// <summary>
        /// Same pattern over training history, ordered by TCDate, newest first.
        /// </summary>
        public static List<TrainingHistory> GetCustTrainingHistList(string CustomerNumber)
        {
            var _list = new List<TrainingHistory>();
            using (var _Hdc = new HistoryDCDataContext())
            {
                _list = _Hdc.TrainingHistories.Where(x => x.CustomerNumber == CustomerNumber).Select(H => H).OrderByDescending(x => x.TCDate).ToList();
            }
            return _list;
        }
        /// <summary>
        /// Reports whether at least one LegallyArmedLines row carries the case number.
        /// FirstOrDefault fetches at most one row instead of reading all of the case's lines.
        /// </summary>
        public static bool IsLALinesAvailable(string CaseNumber)
        {
            using (var _Hdc = new HistoryDCDataContext())
            {
                var _la = _Hdc.LegallyArmedLines.Where(acc => acc.CaseNumber == CaseNumber).FirstOrDefault();
                if (_la != null)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Flattens each legal case of the customer into history rows. Cases are ordered by
        /// CaseNumber descending, compared as strings, so "9" sorts before "10".
        /// </summary>
        public static List<LegalyArmedHistory> GetCustLAHistList(string CustomerNumber)
        {
            var _list = new List<LegalyArmedHistory>();
            using (var _Hdc = new HistoryDCDataContext())
            {
                var _la = new List<LegalyArmed>();
                foreach (LegalyArmed X in _Hdc.LegalyArmeds.Where(x => x.CustomerNumber == CustomerNumber).Select(L => L).OrderByDescending(x => x.CaseNumber).ToList())
                {
                    // The check runs through a second data context for each case, before the
                    // case's own lines are read through _Hdc.
                    var _lahavelines = IsLALinesAvailable(X.CaseNumber);
                    var _lah_Item = new LegalyArmedHistory();
                    _lah_Item.CaseNumber = X.CaseNumber;
                    _lah_Item.Status = X.Status;
                    _lah_Item.Type = X.Type;
                    _lah_Item.InvoiceNumber = X.InvoiceNumber;
                    _lah_Item.OpenedBy = X.OpenedBy;
                    // A date the case does not have yet, such as DateClosed of an open case, is
                    // listed as DateTime.MinValue.
                    _lah_Item.DateOpened = X.DateOpened ?? DateTime.MinValue;
                    _lah_Item.TargetDate = X.TargetDate ?? DateTime.MinValue;
                    _lah_Item.StatusDate = X.StatusDate ?? DateTime.MinValue;
                    _lah_Item.DateClosed = X.DateClosed ?? DateTime.MinValue;
                    _lah_Item.Opened = X.Opened;
                    _lah_Item.Motivate = X.Motivate;
                    _lah_Item.WIP = X.WIP;
                    _lah_Item.Closed = X.Closed;
                    if (_lahavelines)
                    {
                        var _Lines = new List<LegallyArmedLine>();
                        // The lines are loaded through the case's association while _Hdc is still
                        // open. Each line copies its AppType, Description, FAType and Total onto
                        // _lah_Item, and a copy of that object is added to the list.
                        foreach (LegallyArmedLine B in X.LegallyArmedLines.ToList())
                        {
                            _lah_Item.AppType = B.AppType;
                            _lah_Item.Description = B.Description;
                            _lah_Item.FAType = B.FAType;
                            _lah_Item.Total = B.Total;
                            _list.Add(_lah_Item.Copy());
                        }

                    }
                    else
                    {
                        // A case without lines still yields one row, with "NA" in the text fields
                        // and a zero Total, so every case appears in the list.
                        _lah_Item.AppType = "NA";
                        _lah_Item.Description = "NA";
                        _lah_Item.FAType = "NA";
                        _lah_Item.Total = 0;
                        _list.Add(_lah_Item);
                    }
                }
            }
            return _list;
        }

        /// <summary>
        /// Returns the customer's closing balance from the Amount column of every journal row in
        /// date order and writes nothing back. Each amount is rounded to two decimals before it is
        /// added, so amounts 200, -50.126 and 25 give totals of 200, 149.87 and 174.87. A customer
        /// with no journal rows gets 0.
        /// </summary>
        public static double GetCustBalances(string CustNumber)
        {
            var _relist = new List<CustStatementBalance>();
            using (MelvinixDataContext _FDC = new MelvinixDataContext())
            {
                // The (double) and (DateTime) casts need Amount and JournalDate to be non-null on
                // every matching row, or materialising the query fails.
                var _dbrelist = _FDC.Journals.Where(x => x.Client == CustNumber).Select(JNL => new
                CustStatementBalance
                {
                    Amount = (double)JNL.Amount,
                    JournalDate = (DateTime)JNL.JournalDate,
                    JournalID = JNL.JournalKey
                }).OrderBy(x => x.JournalDate).ToList(); ;
                double _dbamount = 0;
                double _cramount = 0;
                double _amount = 0;
                double _balance = 0;
                int _cnt = 1;
                foreach (var _rl in _dbrelist)
                {
                    _amount = 0;
                    _dbamount = 0;
                    _cramount = 0;
                    // Splits the signed amount into two non-negative parts, so that _cramount -
                    // _dbamount equals the amount rounded to two decimals.
                    _cramount = Math.Round(Convert.ToDouble(_rl.Amount > 0 ? _rl.Amount : 0), 2); //*invoices
                    _dbamount = Math.Round(Convert.ToDouble(_rl.Amount < 0 ? _rl.Amount * -1 : 0), 2); // *credits
                    // _balance starts at zero, so this first-row branch gives the same result as
                    // the general one: the total starts from the first row's own amount.
                    if (_cnt == 1)
                    {
                        _amount = _cramount - _dbamount;
                    }
                    else
                    {
                        _amount = _balance + (_cramount - _dbamount);
                    }
                    // The rounded total is carried into the next row, so floating-point residue
                    // does not build up. The method returns the last _amount as computed, which is
                    // not rounded.
                    _balance = Math.Round(_amount, 2);

                    _cnt += 1;
                }

                return _amount;
            }
        }

        /// <summary>
        /// Builds the customer statement rows in journal date order, after CalcCustBalances has
        /// rewritten every row's Balance. IsConsStatement chooses the IntAmount column for that
        /// run, and Amount otherwise.
        /// </summary>
        public static List<CustStatement> GetCustStatement(string CustomerNumber, bool IsConsStatement)
        {
            var _relist = new List<CustStatement>();
            using (MelvinixDataContext _FDC = new MelvinixDataContext())
            {
                // Must run before the query below. That query executes only at ToList, after the
                // balances are written, so the Balance values it reads come from this
                // recalculation.
                CalcCustBalances(CustomerNumber, IsConsStatement);
                // Debit and Credit are the positive and negative parts of Amount as non-negative
                // magnitudes: a row of -80 gives Credit 80 and Debit 0, and a row of zero gives 0
                // for both.
                var _dbrelist = _FDC.Journals.Where(x => x.Client == CustomerNumber).Select(JNL => new
                CustStatement
                {
                    Balance = (double)JNL.Balance,
                    Client = JNL.Client,
                    Credit = JNL.Amount < 0 ? (double)JNL.Amount * -1 : 0,
                    Debit = JNL.Amount > 0 ? (double)JNL.Amount : 0,
                    IntCredit = JNL.IntAmount < 0 ? (double)JNL.IntAmount * -1 : 0,
                    IntDebit = JNL.IntAmount > 0 ? (double)JNL.IntAmount : 0,
                    JournalDate = (DateTime)JNL.JournalDate,
                    JournalDesc = JNL.JournalDesc,
                    Posted = (bool)JNL.Posted,
                    Reason = JNL.Reason,
                    Reference = JNL.Reference,
                    RefInv = JNL.RefInv,
                    JournalID = JNL.JournalKey
                }).OrderBy(x => x.JournalDate).ToList();
                _relist = _dbrelist;
            }
            return _relist;
        }
        /// <summary>
        /// Recomputes the running balance of every journal row for the customer from the oldest
        /// JournalDate onward and stores it on each row.
        /// </summary>
        public static void CalcCustBalances(string CustNumber, bool IsConsStatement)
        {
            var _relist = new List<CustStatementBalance>();
            using (MelvinixDataContext _FDC = new MelvinixDataContext())
            {
                // The consolidated run adds up the IntAmount column instead of Amount. Both
                // branches build the same projection in the same date order.
                if (IsConsStatement)
                {
                    var _dbrelist = _FDC.Journals.Where(x => x.Client == CustNumber).Select(JNL => new
                    CustStatementBalance
                    {
                        Amount = (double)JNL.IntAmount,
                        JournalDate = (DateTime)JNL.JournalDate,
                        JournalID = JNL.JournalKey
                    }).OrderBy(x => x.JournalDate).ToList();
                    _relist = _dbrelist;
                }
                else
                {
                    var _dbrelist = _FDC.Journals.Where(x => x.Client == CustNumber).Select(JNL => new
                   CustStatementBalance
                    {
                        Amount = (double)JNL.Amount,
                        JournalDate = (DateTime)JNL.JournalDate,
                        JournalID = JNL.JournalKey
                    }).OrderBy(x => x.JournalDate).ToList();
                    _relist = _dbrelist;
                }
                double _dbamount = 0;
                double _cramount = 0;
                double _amount = 0;
                double _balance = 0;
                int _cnt = 1;
                foreach (var _rl in _relist)
                {
                    _amount = 0;
                    _dbamount = 0;
                    _cramount = 0;
                    // For amounts 300, -100.5 and -199.5 the rows receive balances of 300, 199.5
                    // and 0.
                    _cramount = Math.Round(Convert.ToDouble(_rl.Amount > 0 ? _rl.Amount : 0), 2); //*invoices
                    _dbamount = Math.Round(Convert.ToDouble(_rl.Amount < 0 ? _rl.Amount * -1 : 0), 2); // *credits
                    if (_cnt == 1)
                    {
                        _amount = _cramount - _dbamount;
                    }
                    else
                    {
                        _amount = _balance + (_cramount - _dbamount);
                    }
                    _balance = Math.Round(_amount, 2);
                    // Stores the rounded running total on the row named by JournalID, one call per
                    // row in date order. Rows that share a JournalDate follow whatever order the
                    // database returns for them.
                    FinancialDL.UpdateCustomerJournalBalance(_rl.JournalID, Math.Round(_amount, 2));
                    _cnt += 1;
                }

                return;
            }
        }
        /// <summary>
        /// Recalculates balances only from the latest JournalDate that has a non-zero stored
        /// Balance. It reuses that stored value as the starting point instead of replaying the
        /// whole journal.
        /// </summary>
        public static void CalcCustBalancesLast(string CustNumber, bool IsConsStatement)
        {
            var _relist = new List<CustStatementBalance>();
            using (MelvinixDataContext _FDC = new MelvinixDataContext())
            {
                // Fallback used when no row of the customer has a non-zero Balance; such a customer
                // is left for CalcCustBalances.
                DateTime _fallback = DateTime.Now.AddYears(-1);
                DateTime _rowdate = _fallback;
                try
                {
                    // When no rows match, the Max query returns SQL NULL, which cannot be
                    // materialised as DateTime and throws. The catch below then restores the
                    // one-year-ago fallback.
                    _rowdate = _FDC.Journals.Where(JNL => JNL.Client == CustNumber && JNL.Balance != 0).Select(JNL => (DateTime)JNL.JournalDate).Max();
                }
                catch (Exception)
                {
                    _rowdate = _fallback;
                }
                if (_rowdate != _fallback)
                {
                    // Loads every row on or after the anchor date, oldest first, into memory, so
                    // that both projections below work from the same list.
                    var _JNLList = _FDC.Journals.Where(x => x.Client == CustNumber && x.JournalDate >= _rowdate).OrderBy(p => p.JournalDate).ToList();
                    if (IsConsStatement)
                    {
                        var _dbrelist = _JNLList.Select(JNL => new
                        CustStatementBalance
                        {
                            Amount = (double)JNL.IntAmount,
                            JournalDate = (DateTime)JNL.JournalDate,
                            JournalID = JNL.JournalKey,
                            Balance = (double)JNL.Balance
                        }).ToList();
                        _relist = _dbrelist;
                    }
                    else
                    {
                        var _dbrelist = _JNLList.Select(JNL => new
                       CustStatementBalance
                        {
                            Amount = (double)JNL.Amount,
                            JournalDate = (DateTime)JNL.JournalDate,
                            JournalID = JNL.JournalKey,
                            Balance = (double)JNL.Balance
                        }).ToList();
                        _relist = _dbrelist;
                    }
                    if (_JNLList.Count > 0)
                    {
                        double _dbamount = 0;
                        double _cramount = 0;
                        double _amount = 0;
                        double _balance = 0;
                        int _cnt = 1;
                        foreach (var _rl in _relist)
                        {
                            _amount = 0;
                            _dbamount = 0;
                            _cramount = 0;
                            _cramount = Math.Round(Convert.ToDouble(_rl.Amount > 0 ? _rl.Amount : 0), 2); //*invoices
                            _dbamount = Math.Round(Convert.ToDouble(_rl.Amount < 0 ? _rl.Amount * -1 : 0), 2); // *credits
                            if (_cnt == 1)
                            {
                                // The first row seeds the total with its stored Balance when that
                                // is non-zero, and later rows continue from it. A stored 500
                                // followed by amounts -120 and 30 gives rows of 500, 380 and 410.
                                if (_rl.Balance != 0)
                                    _amount = _rl.Balance;
                                else
                                    _amount = _cramount - _dbamount;
                            }
                            else
                            {
                                _amount = _balance + (_cramount - _dbamount);
                            }
                            _balance = Math.Round(_amount, 2);
                            // Every row from the anchor onward is written back, including the
                            // anchor row, which receives its own rounded stored value.
                            FinancialDL.UpdateCustomerJournalBalance(_rl.JournalID, Math.Round(_amount, 2));
                            _cnt += 1;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the payment whose Receipt_Number matches, or null when none does. The empty
        /// Payment created first is always replaced by the query result.
        /// </summary>
        public static Payment GetPayment(string ReceiptNumber)
        {
            var _receipt = new Payment();
            using (MelvinixDataContext _FDC = new MelvinixDataContext())
            {
                _receipt = _FDC.Payments.Where(PM => PM.Receipt_Number == ReceiptNumber).FirstOrDefault();
            }
            return _receipt;
        }

        /// <summary>
        /// Returns the journal with that JournalKey, or null if there is none. The entity is
        /// returned after its context is disposed, so associations that were not loaded cannot be
        /// fetched through it.
        /// </summary>
        public static Journal GetCustJournal(int JournalID)
        {
            var _Journal = new Journal();
            using (MelvinixDataContext _FDC = new MelvinixDataContext())
            {
                _Journal = _FDC.Journals.Where(PM => PM.JournalKey == JournalID).FirstOrDefault();
            }
            return _Journal;
        }

        /// <summary>
        /// Builds the legal ledger statement from JournalLegals after their balances are rewritten.
        /// The interest columns are always zero, and JournalID keeps its default of 0.
        /// </summary>
        public static List<CustStatement> GetCustLegalStatement(string CustomerNumber)
        {
            var _relist = new List<CustStatement>();
            using (MelvinixDataContext _FDC = new MelvinixDataContext())
            {

                // Runs first, so the Balance values read by the query below are the ones just
                // recalculated.
                CalcCustLegalBalances(CustomerNumber);
                var _dbrelist = _FDC.JournalLegals.Where(x => x.Client == CustomerNumber).Select(JNL => new
                CustStatement
                {
                    Balance = (double)JNL.Balance,
                    Client = JNL.Client,
                    Credit = JNL.Amount < 0 ? (double)JNL.Amount * -1 : 0,
                    Debit = JNL.Amount > 0 ? (double)JNL.Amount : 0,
                    IntCredit = 0,
                    IntDebit = 0,
                    JournalDate = (DateTime)JNL.JournalDate,
                    JournalDesc = JNL.JournalDesc,
                    Posted = (bool)JNL.Posted,
                    Reason = JNL.Reason,
                    Reference = JNL.Reference,
                    RefInv = JNL.RefInv
                }).OrderBy(x => x.JournalDate).ToList();
                _relist = _dbrelist;
            }
            return _relist;
        }

        /// <summary>
        /// Applies the same running-total rule as CalcCustBalances to JournalLegals in JournalDate
        /// order. Each row's result is written back through UpdateCustomerLegalJournalBalance,
        /// keyed by JournalKey.
        /// </summary>
        public static void CalcCustLegalBalances(string CustNumber)
        {
            var _relist = new List<JournalLegal>();
            using (MelvinixDataContext _FDC = new MelvinixDataContext())
            {
                var _dbrelist = _FDC.JournalLegals.Where(x => x.Client == CustNumber).Select(JNL => JNL).OrderBy(x => x.JournalDate).ToList();
                _relist = _dbrelist;
                double _dbamount = 0;
                double _cramount = 0;
                double _amount = 0;
                double _balance = 0;
                int _cnt = 1;
                foreach (var _rl in _relist)
                {
                    _amount = 0;
                    _dbamount = 0;
                    _cramount = 0;
                    // For amounts 1000, -400 and -600 the legal rows receive balances of 1000, 600
                    // and 0.
                    _cramount = Math.Round(Convert.ToDouble(_rl.Amount > 0 ? _rl.Amount : 0), 2); //*invoices
                    _dbamount = Math.Round(Convert.ToDouble(_rl.Amount < 0 ? _rl.Amount * -1 : 0), 2); // *credits
                    if (_cnt == 1)
                    {
                        _amount = _cramount - _dbamount;
                    }
                    else
                    {
                        _amount = _balance + (_cramount - _dbamount);
                    }
                    _balance = Math.Round(_amount, 2);
                    FinancialDL.UpdateCustomerLegalJournalBalance(_rl.JournalKey, Math.Round(_amount, 2));
                    _cnt += 1;
                }

                return;
            }
        }

        /// <summary>
        /// A flattened legal case row. The line fields come from the case's lines, or they hold
        /// "NA" with a Total of 0 when the case has none.
        /// </summary>
        public class LegalyArmedHistory
        {
            public string CaseNumber { get; set; }
            public string Status { get; set; }
            public string Type { get; set; }
            public string InvoiceNumber { get; set; }
            public string OpenedBy { get; set; }
            public DateTime DateOpened { get; set; }
            public DateTime TargetDate { get; set; }
            public DateTime StatusDate { get; set; }
            public DateTime DateClosed { get; set; }
            public bool Opened { get; set; }
            public bool Motivate { get; set; }
            public bool WIP { get; set; }
            public bool Closed { get; set; }
            public string AppType { get; set; }
            public string Description { get; set; }
            public string FAType { get; set; }
            public double Total { get; set; }
            internal LegalyArmedHistory Copy() { return (LegalyArmedHistory)MemberwiseClone(); }
        }
        /// <summary>
        /// A small journal projection for balance runs. Balance is filled only by
        /// CalcCustBalancesLast, which needs the stored value to seed its total.
        /// </summary>
        public class CustStatementBalance
        {
            public int JournalID { get; set; }
            public DateTime JournalDate { get; set; }
            public double Amount { get; set; }
            public double Balance { get; set; }
        }
        /// <summary>
        /// A statement row in which Debit and Credit carry the signed journal amount, split into
        /// non-negative magnitudes.
        /// </summary>
        public class CustStatement
        {
            public string Client { get; set; }
            public DateTime JournalDate { get; set; }
            public string JournalDesc { get; set; }
            public string Reference { get; set; }
            public double Credit { get; set; }
            public double Debit { get; set; }
            public string RefInv { get; set; }
            public string Reason { get; set; }
            public double IntCredit { get; set; }
            public double IntDebit { get; set; }
            public double Balance { get; set; }
            public bool Posted { get; set; }
            public int JournalID { get; set; }
        }
        /// <summary>
        /// Job card summary row. SerialNumber, Model and ProductType come from a detail table for
        /// the card's type when a row matches; otherwise they stay "NA", "NA" and empty.
        /// </summary>
        public class CustJobCardHist
        {
            public string JobNumber { get; set; }
            public DateTime JCDate { get; set; }
            public string JobCardType { get; set; }
            public string BillType { get; set; }
            public string JobCardStatus { get; set; }
            public string Status { get; set; }
            public string SerialNumber { get; set; }
            public string Model { get; set; }
            public string ProductType { get; set; }
        }
        /// <summary>
        /// Builds one summary per job card of the customer, with a detail lookup per card inside
        /// the loop. It then sorts the summaries in memory by JCDate, newest first.
        /// </summary>
        public static List<CustJobCardHist> GetJobCardHistList(string CustomerNumber)
        {
            var _List = new List<CustJobCardHist>();
            using (var _HDC = new HistoryDCDataContext())
            {
                var _Job = new List<JobCardHist>();
                foreach (var S in _HDC.JobCardHists.Where(x => x.CustomerNumber == CustomerNumber).ToList())
                {
                    CustJobCardHist _R = new CustJobCardHist();
                    _R.JobNumber = S.JobNumber;
                    // .Value throws InvalidOperationException when DateTime is null, so every job
                    // card needs a date.
                    _R.JCDate = S.DateTime.Value;
                    _R.BillType = S.BillType;
                    _R.JobCardStatus = S.JobCardStatus;
                    _R.Status = S.Status;
                    _R.SerialNumber = "NA";
                    _R.Model = "NA";
                    _R.ProductType = "";
                    // The type is trimmed before the switch, so a type stored with trailing spaces
                    // still matches the case labels. Trim throws if JobCardType is null.
                    _R.JobCardType = S.JobCardType.Trim();
                    switch (_R.JobCardType)
                    {
                        case "Firearm Repair":
                            var _fms = new JobCardFirearm();
                            _fms = _HDC.JobCardFirearms.Where(x => x.JobNumber == S.JobNumber).FirstOrDefault();
                            if (_fms != null)
                            {
                                _R.SerialNumber = _fms.SerialNumber;
                                _R.Model = _fms.Model;
                                _R.ProductType = _fms.ProductType;
                            }
                            break;
                        // General repairs keep the "NA" serial and model and take ItemDescription
                        // as their ProductType. Any type not listed here keeps all three defaults.
                        case "General Repair":
                            var _gr = new JobCardGeneralRepair();
                            _gr = _HDC.JobCardGeneralRepairs.Where(x => x.JobNumber == S.JobNumber).FirstOrDefault();
                            if (_gr != null)
                            {
                                _R.SerialNumber = "NA";
                                _R.Model = "NA";
                                _R.ProductType = _gr.ItemDescription;
                            }
                            break;
                    }
                    _List.Add(_R);
                }
                _List = _List.OrderByDescending(x => x.JCDate).ToList();
            }
            return _List;
        }

        /// <summary>
        /// Supplier ledger or statement row. JournalKey, Reason, JournalType and Posted have real
        /// values only when built from SupplierJournal rows, and take defaults when built from the
        /// statement view.
        /// </summary>
        public class SuppStatement
        {
            public int JournalKey { get; set; }
            public string Supplier { get; set; }
            public DateTime InvDate { get; set; }
            public string JournalDesc { get; set; }
            public string Reference { get; set; }

            public double Debit { get; set; }
            public double Credit { get; set; }
            public string RefInv { get; set; }
            public string Reason { get; set; }
            public string JournalType { get; set; }
            public double Balance { get; set; }
            public bool Posted { get; set; }
        }

        /// <summary>
        /// Returns the supplier's journal rows in InvDate order, after CalcSuppBalances has
        /// rewritten their AccBalance.
        /// </summary>
        public static List<SuppStatement> GetSuppLedger(string SupplierNumber)
        {
            var _relist = new List<SuppStatement>();
            using (MelvinixDataContext _FDC = new MelvinixDataContext())
            {

                // Must run before the query, so the AccBalance values read below are current.
                CalcSuppBalances(SupplierNumber);
                var _dbrelist = _FDC.SupplierJournals.Where(x => x.Supplier == SupplierNumber).Select(JNL => new
                SuppStatement
                {
                    JournalKey = JNL.JournalKey,
                    Supplier = JNL.Supplier,
                    InvDate = (DateTime)JNL.InvDate,
                    JournalDesc = JNL.JournalDesc,
                    Reference = JNL.Reference,
                    Debit = JNL.Amount > 0 ? (double)JNL.Amount : 0,
                    Credit = JNL.Amount < 0 ? (double)JNL.Amount * -1 : 0,
                    RefInv = JNL.RefInv,
                    Reason = JNL.Reason,
                    JournalType = JNL.JournalType,
                    Balance = (double)JNL.AccBalance,
                    Posted = (bool)JNL.Posted
                }).OrderBy(x => x.InvDate).ToList();
                _relist = _dbrelist;
            }
            return _relist;
        }

        /// <summary>
        /// Rewrites AccBalance on every journal row of the supplier in InvDate order, using one SQL
        /// update per row.
        /// </summary>
        public static void CalcSuppBalances(string SuppNumber)
        {
            var _relist = new List<SupplierJournal>();
            using (MelvinixDataContext _FDC = new MelvinixDataContext())
            {
                var _dbrelist = _FDC.SupplierJournals.Where(x => x.Supplier == SuppNumber).Select(JNL => JNL).OrderBy(x => x.InvDate).ToList();
                ;
                _relist = _dbrelist;
                double _dbamount = 0;
                double _cramount = 0;
                double _amount = 0;
                double _balance = 0;
                int _cnt = 1;
                foreach (var _rl in _relist)
                {
                    _amount = 0;
                    _dbamount = 0;
                    _cramount = 0;
                    // Either branch turns the row into the negated amount, so each row moves the
                    // total by -Amount: amounts 100 and -30 give balances of -100 and -70.
                    _cramount = Math.Round(Convert.ToDouble(_rl.Amount > 0 ? _rl.Amount * -1 : 0), 2); //*invoices
                    _dbamount = Math.Round(Convert.ToDouble(_rl.Amount < 0 ? _rl.Amount : 0), 2); //*credits
                    if (_cnt == 1)
                    {
                        _amount = _cramount - _dbamount;
                    }
                    else
                    {
                        _amount = _balance + (_cramount - _dbamount);
                    }
                    _balance = Math.Round(_amount, 2);
                    var _jnlid = _rl.JournalKey;
                    // LINQ to SQL sends {0} and {1} as command parameters. Because the update
                    // bypasses the loaded entities, the rows in _relist still hold their old
                    // AccBalance.
                    _FDC.ExecuteCommand("UPDATE SupplierJournal SET AccBalance = {0}  WHERE JournalKey = {1}", Math.Round(_amount, 2), _jnlid);
                    _cnt += 1;
                }

                return;
            }
        }

        /// <summary>
        /// Builds the supplier statement from SupplierJournalStatementFinals, with a running
        /// balance worked out in memory and never stored.
        /// </summary>
        public static List<SuppStatement> GetSuppStatement(string SupplierNumber)
        {
            var _relist = new List<SuppStatement>();
            using (MelvinixDataContext _FDC = new MelvinixDataContext())
            {
                // Rewrites AccBalance on SupplierJournal. The Balance values returned below come
                // from the loop, not from AccBalance.
                CalcSuppBalances(SupplierNumber);
                var _dbrelist = _FDC.SupplierJournalStatementFinals.Where(x => x.Supplier == SupplierNumber).Select(JNL => new SuppStatement
                {
                    JournalKey = 0,
                    Supplier = JNL.Supplier,
                    InvDate = (DateTime)JNL.SuppInvDate,
                    JournalDesc = JNL.JournalDesc,
                    Reference = JNL.REF,
                    Debit = (double)JNL.DBAmount,
                    Credit = (double)JNL.CRAmount,
                    RefInv = JNL.REF,
                    Reason = "",
                    JournalType = "",
                    Balance = 0,
                    Posted = false
                }).OrderBy(x => x.InvDate).ToList();
                _relist = _dbrelist;
                double _dbamount = 0;
                double _cramount = 0;
                double _amount = 0;
                double _balance = 0;
                int _cnt = 1;
                foreach (var _rl in _relist)
                {
                    _amount = 0;
                    _dbamount = 0;
                    _cramount = 0;
                    // Credits raise the balance and debits lower it: a debit of 100 followed by a
                    // credit of 40 gives -100, then -60.
                    _dbamount = _rl.Debit;
                    _cramount = _rl.Credit;
                    if (_cnt == 1)
                    {
                        _amount = _cramount - _dbamount;
                    }
                    else
                    {
                        _amount = _balance + (_cramount - _dbamount);
                    }
                    _balance = Math.Round(_amount, 2);
                    // Balance gets the total as computed, while the rounded _balance seeds the
                    // next row.
                    _rl.Balance = _amount;
                    _cnt += 1;
                }
                return _relist;
            }
        }
    }
}
