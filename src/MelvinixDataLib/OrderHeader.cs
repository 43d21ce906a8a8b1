/*
 * Maps rows of dbo.OrderHeader to objects through LINQ to SQL attributes. Each property reads and
 * writes the column of the same name.
 */
using System;
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.OrderHeader")]
    public partial class OrderHeader
    {
        /// <summary>
        /// The database fills ID on insert and LINQ to SQL reads it back, so a value set beforehand
        /// is not stored.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public bool Cancelled { get; set; }
        [Column] public bool Closed { get; set; }
        [Column] public bool Completed { get; set; }
        [Column] public DateTime EDDate { get; set; }
        [Column] public double Exclusive { get; set; }
        [Column] public bool GRV { get; set; }
        [Column] public double Inclusive { get; set; }
        [Column] public DateTime OrderDate { get; set; }
        [Column] public string OrderNumber { get; set; }
        [Column] public string StockList { get; set; }
        [Column] public string SupplierName { get; set; }
        [Column] public string SupplierNumber { get; set; }
        [Column] public string User { get; set; }
    }
}
