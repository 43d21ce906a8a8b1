/*
 * Maps one CCV line, tied to its header only by the CCVNumber text. The movement analysis filters
 * lines by AliasItemcode and WareHouse.
 */
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.CCVLine")]
    public partial class CCVLine
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public string AliasItemcode { get; set; }
        [Column] public string CCVNumber { get; set; }
        [Column] public string PartNumber { get; set; }
        [Column] public string Description { get; set; }
        /// <summary>
        /// Counted in full as own or consignment stock, depending on the header's IsConsignment.
        /// </summary>
        [Column] public double Quantity { get; set; }
        [Column] public double Total { get; set; }
        [Column] public double? UnitPrice { get; set; }
        [Column] public string WareHouse { get; set; }
    }
}
