/*
 * Opens the main LINQ to SQL context and exposes the main database's tables as query roots. The
 * parameterless constructor reads the MelvinixData connection string from configuration, and the
 * other constructor takes an existing connection. Queries on these properties run when enumerated,
 * and the context tracks the entities they return. SubmitChanges writes all pending inserts,
 * updates and deletes across tables together, inside a transaction when none is already active. A
 * DataContext is not thread-safe, so each unit of work should use its own instance.
 */
using System.Configuration;
using System.Data;
using System.Data.Linq;

namespace MelvinixDataLib
{
    public partial class MelvinixDataContext : DataContext
    {
        /// <summary>
        /// Throws NullReferenceException if the MelvinixData entry is missing, because the indexer
        /// then returns null.
        /// </summary>
        public MelvinixDataContext() : base(ConfigurationManager.ConnectionStrings["MelvinixData"].ConnectionString) { }
        /// <summary>
        /// Uses the caller's connection instead of configuration, so the same mappings can run
        /// against another database with the same schema.
        /// </summary>
        public MelvinixDataContext(IDbConnection connection) : base(connection) { }

        public Table<AuditTrailTA> AuditTrailTAs { get { return GetTable<AuditTrailTA>(); } }
        public Table<CCVHeader> CCVHeaders { get { return GetTable<CCVHeader>(); } }
        public Table<CCVLine> CCVLines { get { return GetTable<CCVLine>(); } }
        public Table<CodeLinksGT> CodeLinksGTs { get { return GetTable<CodeLinksGT>(); } }
        public Table<CodeLinksTB> CodeLinksTBs { get { return GetTable<CodeLinksTB>(); } }
        public Table<CodeLookup> CodeLookups { get { return GetTable<CodeLookup>(); } }
        public Table<Code> Codes { get { return GetTable<Code>(); } }
        public Table<ConsignmentTable> ConsignmentTables { get { return GetTable<ConsignmentTable>(); } }
        public Table<CreditNoteHeader> CreditNoteHeaders { get { return GetTable<CreditNoteHeader>(); } }
        public Table<CreditNoteLine> CreditNoteLines { get { return GetTable<CreditNoteLine>(); } }
        public Table<CustomerEmailAddress> CustomerEmailAddresses { get { return GetTable<CustomerEmailAddress>(); } }
        public Table<Customer> Customers { get { return GetTable<Customer>(); } }
        /// <summary>
        /// The FA tables are small lookups keyed by generated IDs; FAAction and FAType expose their
        /// text through FAAction1 and FAType1.
        /// </summary>
        public Table<FAAction> FAActions { get { return GetTable<FAAction>(); } }
        public Table<FACalibre> FACalibres { get { return GetTable<FACalibre>(); } }
        public Table<FAModel> FAModels { get { return GetTable<FAModel>(); } }
        public Table<FAType> FATypes { get { return GetTable<FAType>(); } }
        /// <summary>
        /// This table and the other keyless ones (InventoryBarcodeDuplicates, InventoryLookups,
        /// InventoryPartNumberDuplicates, InventorySizes) can only be queried; an insert, update or
        /// delete through them throws because there is no primary key.
        /// </summary>
        public Table<FindduplicatesforInventoryAlia> FindduplicatesforInventoryAlias { get { return GetTable<FindduplicatesforInventoryAlia>(); } }
        public Table<GRVHeader> GRVHeaders { get { return GetTable<GRVHeader>(); } }
        /// <summary>
        /// GRV lines match headers only by the value of the GRVNumber column.
        /// </summary>
        public Table<GRVLine> GRVLines { get { return GetTable<GRVLine>(); } }
        public Table<InvColour> InvColours { get { return GetTable<InvColour>(); } }
        public Table<InvSize> InvSizes { get { return GetTable<InvSize>(); } }
        /// <summary>
        /// None of the inventory columns declares a version or an update check. An update's WHERE
        /// clause therefore compares every original column value, and a row changed elsewhere since
        /// loading raises ChangeConflictException on SubmitChanges.
        /// </summary>
        public Table<Inventory> Inventories { get { return GetTable<Inventory>(); } }
        /// <summary>
        /// The property named InventoryAlias returns the InventoryAlia class, which is mapped to
        /// dbo.InventoryAlias.
        /// </summary>
        public Table<InventoryAlia> InventoryAlias { get { return GetTable<InventoryAlia>(); } }
        public Table<InventoryAliasWarehouse> InventoryAliasWarehouses { get { return GetTable<InventoryAliasWarehouse>(); } }
        public Table<InventoryAltNumber> InventoryAltNumbers { get { return GetTable<InventoryAltNumber>(); } }
        public Table<InventoryBackOrderLine> InventoryBackOrderLines { get { return GetTable<InventoryBackOrderLine>(); } }
        public Table<InventoryBackOrder> InventoryBackOrders { get { return GetTable<InventoryBackOrder>(); } }
        public Table<InventoryBarcodeDuplicate> InventoryBarcodeDuplicates { get { return GetTable<InventoryBarcodeDuplicate>(); } }
        public Table<InventoryDetail> InventoryDetails { get { return GetTable<InventoryDetail>(); } }
        public Table<InventoryLookup> InventoryLookups { get { return GetTable<InventoryLookup>(); } }
        public Table<InventoryParameter> InventoryParameters { get { return GetTable<InventoryParameter>(); } }
        public Table<InventoryPartNumberDuplicate> InventoryPartNumberDuplicates { get { return GetTable<InventoryPartNumberDuplicate>(); } }
        /// <summary>
        /// Serial rows link to parts and GRVs only through their stored PartNumber and GRVNumber
        /// strings.
        /// </summary>
        public Table<InventorySerialNumber> InventorySerialNumbers { get { return GetTable<InventorySerialNumber>(); } }
        public Table<InventorySize> InventorySizes { get { return GetTable<InventorySize>(); } }
        public Table<InventoryTransaction> InventoryTransactions { get { return GetTable<InventoryTransaction>(); } }
        public Table<InventoryVarCost> InventoryVarCosts { get { return GetTable<InventoryVarCost>(); } }
        public Table<InventoryWarehouse> InventoryWarehouses { get { return GetTable<InventoryWarehouse>(); } }
        /// <summary>
        /// Headers and lines can also reach each other through the InvoiceNumber associations, so
        /// code can walk from a loaded header to its lines without querying this table directly.
        /// </summary>
        public Table<InvoiceHeader> InvoiceHeaders { get { return GetTable<InvoiceHeader>(); } }
        public Table<InvoiceLine> InvoiceLines { get { return GetTable<InvoiceLine>(); } }
        /// <summary>
        /// JournalLegals and Journals map separate tables with the same entry shape, differing in
        /// whether Balance is nullable and in IntAmount.
        /// </summary>
        public Table<JournalLegal> JournalLegals { get { return GetTable<JournalLegal>(); } }
        public Table<Journal> Journals { get { return GetTable<Journal>(); } }
        public Table<OrderHeader> OrderHeaders { get { return GetTable<OrderHeader>(); } }
        public Table<OrderLineBO> OrderLineBOs { get { return GetTable<OrderLineBO>(); } }
        public Table<OrderLine> OrderLines { get { return GetTable<OrderLine>(); } }
        public Table<Parameter> Parameters { get { return GetTable<Parameter>(); } }
        public Table<Payment> Payments { get { return GetTable<Payment>(); } }
        public Table<QuoteLine> QuoteLines { get { return GetTable<QuoteLine>(); } }
        public Table<StockTakeQ> StockTakeQs { get { return GetTable<StockTakeQ>(); } }
        public Table<StockTake> StockTakes { get { return GetTable<StockTake>(); } }
        public Table<StocktakeNotCounted> StocktakeNotCounteds { get { return GetTable<StocktakeNotCounted>(); } }
        public Table<SupplierInvoiceLine> SupplierInvoiceLines { get { return GetTable<SupplierInvoiceLine>(); } }
        public Table<SupplierJournalStatementFinal> SupplierJournalStatementFinals { get { return GetTable<SupplierJournalStatementFinal>(); } }
        public Table<SupplierJournal> SupplierJournals { get { return GetTable<SupplierJournal>(); } }
        public Table<Supplier> Suppliers { get { return GetTable<Supplier>(); } }
        public Table<TransfersIBTHeader> TransfersIBTHeaders { get { return GetTable<TransfersIBTHeader>(); } }
        public Table<TransfersIBTLine> TransfersIBTLines { get { return GetTable<TransfersIBTLine>(); } }
        public Table<UserEmail> UserEmails { get { return GetTable<UserEmail>(); } }
        public Table<UserWarehouse> UserWarehouses { get { return GetTable<UserWarehouse>(); } }
        public Table<User> Users { get { return GetTable<User>(); } }
        public Table<WareHouse> WareHouses { get { return GetTable<WareHouse>(); } }
    }
}
