/*
 * Reads PartNumber values from InventoryPartNumberDuplicates; with no primary key, these rows are
 * query-only.
 */
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.InventoryPartNumberDuplicates")]
    public partial class InventoryPartNumberDuplicate
    {
        [Column] public string PartNumber { get; set; }
    }
}
