/*
 * Maps rows of dbo.OrderLine through LINQ to SQL, with an ID that the database generates.
 */
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.OrderLine")]
    public partial class OrderLine
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public string AliasItemcode { get; set; }
        [Column] public string OrderNumber { get; set; }
        [Column] public string PartNumber { get; set; }
        [Column] public double? GRVQty { get; set; }
        /// <summary>
        /// OnHandQty is a plain double, unlike the nullable quantities and price, so a NULL in that
        /// column makes reading the row throw.
        /// </summary>
        [Column] public double OnHandQty { get; set; }
        [Column] public double? Price { get; set; }
        [Column] public double? Quantity { get; set; }
    }
}
