/*
 * Maps one CCV header row. GetTransactionQuantities joins it to CCVLine by CCVNumber and counts a
 * CCV only when its CCVDate is on or after the start date.
 */
using System;
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.CCVHeader")]
    public partial class CCVHeader
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public DateTime CCVDate { get; set; }
        [Column] public string CCVNumber { get; set; }
        [Column] public string CCVType { get; set; }
        /// <summary>
        /// A CCV with this set is left out of the movement totals, as is one that is not
        /// TransactionClosed.
        /// </summary>
        [Column] public bool DISPNotePrinted { get; set; }
        [Column] public double? Inclusive { get; set; }
        [Column] public bool Processed { get; set; }
        [Column] public string SupplierName { get; set; }
        [Column] public string SupplierNumber { get; set; }
        [Column] public bool TransactionClosed { get; set; }
        [Column] public string User { get; set; }
        [Column] public string GRVNumber { get; set; }
        /// <summary>
        /// When set, each line's Quantity counts toward consignment stock instead of own stock.
        /// </summary>
        [Column] public bool IsConsignment { get; set; }
    }
}
