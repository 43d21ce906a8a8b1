/*
 * Maps rows of dbo.Supplier through LINQ to SQL, with an ID that the database generates.
 */
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.Supplier")]
    public partial class Supplier
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        /// <summary>
        /// IsBranch is nullable, but AllowIncrementalPayments is not, so a NULL in that column
        /// makes reading the row throw.
        /// </summary>
        [Column] public bool? IsBranch { get; set; }
        [Column] public string SupplierNumber { get; set; }
        [Column] public bool AllowIncrementalPayments { get; set; }
        [Column] public string EmailAddress { get; set; }
    }
}
