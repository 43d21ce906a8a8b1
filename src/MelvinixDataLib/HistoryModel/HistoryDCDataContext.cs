/*
 * Opens a LINQ to SQL context on the connection string named MelvinixData in the application's
 * configuration and exposes the history, legal case and job card tables as query roots. Queries on
 * these properties run only when enumerated. LegalyArmed rows can reach their lines through the
 * LegallyArmedLines association declared on that type.
 */
using System.Configuration;
using System.Data.Linq;

namespace MelvinixDataLib.HistoryModel
{
    // History rows are views and tables in the main database.
    public partial class HistoryDCDataContext : DataContext
    {
        /// <summary>
        /// If no MelvinixData entry exists, the indexer returns null and reading ConnectionString
        /// throws NullReferenceException before the base constructor runs.
        /// </summary>
        public HistoryDCDataContext() : base(ConfigurationManager.ConnectionStrings["MelvinixData"].ConnectionString) { }

        public Table<CustQuoteHist> CustQuoteHists { get { return GetTable<CustQuoteHist>(); } }
        public Table<CustInvoiceHist> CustInvoiceHists { get { return GetTable<CustInvoiceHist>(); } }
        public Table<CustCreditNoteHist> CustCreditNoteHists { get { return GetTable<CustCreditNoteHist>(); } }
        public Table<CustBackOrderHist> CustBackOrderHists { get { return GetTable<CustBackOrderHist>(); } }
        public Table<TransfersIBTHeaderHist> TransfersIBTHeaderHists { get { return GetTable<TransfersIBTHeaderHist>(); } }
        public Table<CustomerCommunicationHist> CustomerCommunicationHists { get { return GetTable<CustomerCommunicationHist>(); } }
        public Table<TaskHistory> TaskHistories { get { return GetTable<TaskHistory>(); } }
        public Table<TrainingHistory> TrainingHistories { get { return GetTable<TrainingHistory>(); } }
        public Table<LegalyArmed> LegalyArmeds { get { return GetTable<LegalyArmed>(); } }
        public Table<LegallyArmedLine> LegallyArmedLines { get { return GetTable<LegallyArmedLine>(); } }
        /// <summary>
        /// The job card detail tables are separate roots, and their rows are tied to a job by their
        /// JobNumber value.
        /// </summary>
        public Table<JobCardHist> JobCardHists { get { return GetTable<JobCardHist>(); } }
        public Table<JobCardFirearm> JobCardFirearms { get { return GetTable<JobCardFirearm>(); } }
        public Table<JobCardGeneralRepair> JobCardGeneralRepairs { get { return GetTable<JobCardGeneralRepair>(); } }
    }
}
