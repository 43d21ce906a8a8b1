/*
 * Reads Size and SizeDesc pairs from InventorySize; with no primary key, these rows are
 * query-only.
 */
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.InventorySize")]
    public partial class InventorySize
    {
        [Column] public string Size { get; set; }
        [Column] public string SizeDesc { get; set; }
    }
}
