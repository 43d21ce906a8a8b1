/*
 * Maps one stock item and links it by PartNumber to its aliases and its per-warehouse rows. The
 * database generates ID on insert, but both associations key on PartNumber, so the alias and
 * warehouse sets are found through the part number's text rather than the ID. Most quantities and
 * prices are nullable doubles. ConsOHQty, Units, MasterAction and the two non-nullable dates need
 * values in the database for the row to load.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.Inventory")]
    public partial class Inventory
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public string AltBarcode { get; set; }
        [Column] public string Barcode { get; set; }
        [Column] public double ConsOHQty { get; set; }
        [Column] public double? ConsOOQty { get; set; }
        [Column] public string CreditCheckCustomerAccountCode { get; set; }
        /// <summary>
        /// A new Inventory leaves this and LastActionDate at DateTime.MinValue. That value is below
        /// SQL Server's datetime range, so inserting without setting them fails if the columns have
        /// that type.
        /// </summary>
        [Column] public DateTime DateFromWeb { get; set; }
        [Column] public string Description { get; set; }
        [Column] public bool? Discontinued { get; set; }
        [Column] public string InventoryCategory { get; set; }
        [Column] public string InventoryGroup { get; set; }
        [Column] public string InventoryType { get; set; }
        [Column] public DateTime LastActionDate { get; set; }
        [Column] public double? LastReceivedCost { get; set; }
        [Column] public DateTime? LastReceivedDate { get; set; }
        [Column] public DateTime? LastSellingDate { get; set; }
        [Column] public bool? LotSize { get; set; }
        [Column] public bool MasterAction { get; set; }
        [Column] public bool? NonStockItem { get; set; }
        [Column] public string Notes { get; set; }
        [Column] public double? OnHandQty { get; set; }
        [Column] public double? OnOrderQty { get; set; }
        [Column] public string PartNumber { get; set; }
        [Column] public double? StandardCost { get; set; }
        [Column] public double? UnitPrice { get; set; }
        [Column] public bool? WebActive { get; set; }
        [Column] public bool? Serialised { get; set; }
        [Column] public double? SpecialPrice { get; set; }
        [Column] public double Units { get; set; }

        private EntitySet<InventoryAlia> _InventoryAlias = new EntitySet<InventoryAlia>();
        /// <summary>
        /// Matches this row's PartNumber against InventoryAlia.Itemcode; for a row that came from a
        /// context, the set loads on first enumeration.
        /// </summary>
        [Association(Storage = "_InventoryAlias", ThisKey = "PartNumber", OtherKey = "Itemcode")]
        public EntitySet<InventoryAlia> InventoryAlias { get { return _InventoryAlias; } set { _InventoryAlias.Assign(value); } }

        private EntitySet<InventoryWarehouse> _InventoryWarehouses = new EntitySet<InventoryWarehouse>();
        /// <summary>
        /// Matches PartNumber on both sides; the setter refills the existing set through Assign
        /// rather than swapping the field.
        /// </summary>
        [Association(Storage = "_InventoryWarehouses", ThisKey = "PartNumber", OtherKey = "PartNumber")]
        public EntitySet<InventoryWarehouse> InventoryWarehouses { get { return _InventoryWarehouses; } set { _InventoryWarehouses.Assign(value); } }
    }
}
