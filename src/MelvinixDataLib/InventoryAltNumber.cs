/*
 * Maps an alternative part number and barcode onto a PartNumber, with a database-generated ID.
 */
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.InventoryAltNumber")]
    public partial class InventoryAltNumber
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public string AltBarcode { get; set; }
        [Column] public string AltPartNumber { get; set; }
        [Column] public string PartNumber { get; set; }
    }
}
