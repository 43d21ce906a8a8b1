/*
 * Maps one GRVLine row and links it to its GRVHeader by matching GRVNumber text rather than the
 * header's ID.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.GRVLine")]
    public partial class GRVLine
    {
        [Column] public string AliasItemcode { get; set; }
        [Column] public string Description { get; set; }
        [Column] public double? DiscountedTotal { get; set; }
        [Column] public string GRVNumber { get; set; }
        [Column] public string InventoryType { get; set; }
        [Column] public bool IsAlias { get; set; }
        [Column] public string PartNumber { get; set; }
        [Column] public double? Qty { get; set; }
        /// <summary>
        /// The key sits among the other columns; LINQ to SQL finds it by its attribute, not its
        /// position, and fills it in on insert.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int GLineID { get; set; }
        [Column] public double? Price { get; set; }
        [Column] public string Warehouse { get; set; }
        [Column] public string Colour { get; set; }
        [Column] public double? Discount { get; set; }
        [Column] public string Size { get; set; }
        [Column] public double TAX { get; set; }

        /// <summary>
        /// Deferred reference: the first read of GRVHeader queries the header whose GRVNumber
        /// equals this line's, and IsForeignKey marks this line as the side that holds the key.
        /// </summary>
        private EntityRef<GRVHeader> _GRVHeader;
        [Association(Storage = "_GRVHeader", ThisKey = "GRVNumber", OtherKey = "GRVNumber", IsForeignKey = true)]
        public GRVHeader GRVHeader { get { return _GRVHeader.Entity; } set { _GRVHeader.Entity = value; } }
    }
}
