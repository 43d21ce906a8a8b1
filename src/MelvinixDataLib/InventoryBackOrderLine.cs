/*
 * Maps one part on a back order, tied to its header by the BONumber text. Every date and quantity
 * here is nullable, and C# arithmetic on nullable values yields null if either side is null. For
 * example, RequiredQty 5 minus a null ReceivedQty gives null, not 5.
 */
using System;
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.InventoryBackOrderLine")]
    public partial class InventoryBackOrderLine
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public string BONumber { get; set; }
        [Column] public string PartNumber { get; set; }
        [Column] public DateTime? DeliverDate { get; set; }
        [Column] public DateTime? ExpectedDate { get; set; }
        [Column] public DateTime? GRVDate { get; set; }
        [Column] public string GRVNumber { get; set; }
        [Column] public string InvoiceNumber { get; set; }
        [Column] public DateTime? OrderPlacedDate { get; set; }
        [Column] public double? ReceivedQty { get; set; }
        [Column] public double? RequiredQty { get; set; }
    }
}
