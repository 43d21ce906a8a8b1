/*
 * Reads AliasBarcode values from FindduplicatesforInventoryAlias; with no primary key, these rows
 * are query-only.
 */
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.FindduplicatesforInventoryAlias")]
    public partial class FindduplicatesforInventoryAlia
    {
        [Column] public string AliasBarcode { get; set; }
    }
}
