/*
 * Maps one row of ConsignmentTable: a quantity of a part from a supplier, with a document type, an
 * optional date and an optional unit cost.
 */
using System;
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.ConsignmentTable")]
    public partial class ConsignmentTable
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public string DocType { get; set; }
        [Column] public string PartNumber { get; set; }
        [Column] public string SupplierNumber { get; set; }
        [Column] public DateTime? TransDate { get; set; }
        /// <summary>
        /// Not nullable, unlike TransDate and UnitCostPrice.
        /// </summary>
        [Column] public double TransQty { get; set; }
        [Column] public double? UnitCostPrice { get; set; }
    }
}
