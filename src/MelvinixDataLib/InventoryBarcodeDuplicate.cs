/*
 * Reads Barcode values from InventoryBarcodeDuplicates; with no primary key, these rows are
 * query-only.
 */
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.InventoryBarcodeDuplicates")]
    public partial class InventoryBarcodeDuplicate
    {
        [Column] public string Barcode { get; set; }
    }
}
