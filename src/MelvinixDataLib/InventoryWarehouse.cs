/*
 * Maps a part's quantities in one warehouse, reached from Inventory through the PartNumber
 * association. ConsOHQty is non-nullable, while the on-hand and on-order quantities may be null.
 */
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.InventoryWarehouse")]
    public partial class InventoryWarehouse
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public double ConsOHQty { get; set; }
        [Column] public double? OnHandQty { get; set; }
        [Column] public double? OnOrderQty { get; set; }
        [Column] public string PartNumber { get; set; }
        [Column] public string WareHouse { get; set; }
        [Column] public bool? Active { get; set; }
    }
}
