/*
 * Maps the branch database's per-branch item tables to query roots through LINQ to SQL. The
 * context is built from a connection string the caller passes in, and each table property returns
 * a Table<T> whose queries run only when enumerated. The four branch row types each carry a
 * BranchID and an ItemCode, and three also carry a nullable date. InventoryWG holds only an
 * ItemCode, so branch rows are compared with it by matching ItemCode values.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MelvinixDataLib.DashBoardModel
{
    // Branch database (MelvinixBranch.sql).
    public partial class DashBoardDataContext : DataContext
    {
        /// <summary>
        /// The string goes straight to the DataContext base, which accepts a connection string or a
        /// database file name; nothing here reads configuration.
        /// </summary>
        public DashBoardDataContext(string connection) : base(connection) { }

        public Table<BranchInventoryWG> BranchInventoryWGs { get { return GetTable<BranchInventoryWG>(); } }
        public Table<BranchSaleWG> BranchSaleWGs { get { return GetTable<BranchSaleWG>(); } }
        public Table<BranchCreditWG> BranchCreditWGs { get { return GetTable<BranchCreditWG>(); } }
        public Table<BranchGRVWG> BranchGRVWGs { get { return GetTable<BranchGRVWG>(); } }
        public Table<InventoryWG> InventoryWGs { get { return GetTable<InventoryWG>(); } }
    }

    [Table(Name = "dbo.BranchInventoryWG")]
    public partial class BranchInventoryWG
    {
        /// <summary>
        /// The database sets this on insert and it is read back after SubmitChanges, so a new row's
        /// ID stays zero until then.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public int BranchID { get; set; }
        [Column] public string ItemCode { get; set; }
    }

    [Table(Name = "dbo.BranchSaleWG")]
    public partial class BranchSaleWG
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public int BranchID { get; set; }
        [Column] public string ItemCode { get; set; }
        [Column] public DateTime? InvoiceDate { get; set; }
    }

    [Table(Name = "dbo.BranchCreditWG")]
    public partial class BranchCreditWG
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public int BranchID { get; set; }
        [Column] public string ItemCode { get; set; }
        [Column] public DateTime? CreditNoteDate { get; set; }
    }

    [Table(Name = "dbo.BranchGRVWG")]
    public partial class BranchGRVWG
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public int BranchID { get; set; }
        [Column] public string ItemCode { get; set; }
        [Column] public DateTime? GRVDate { get; set; }
    }

    [Table(Name = "dbo.InventoryWG")]
    public partial class InventoryWG
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public string ItemCode { get; set; }
    }
}
