/*
 * Maps one invoice line and links back to its InvoiceHeader by InvoiceNumber, the same key that
 * the header's InvoiceLines set uses. ILineID is generated on insert, and every quantity and price
 * is nullable.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.InvoiceLine")]
    public partial class InvoiceLine
    {
        [Column] public string AliasItemcode { get; set; }
        [Column] public double? CostPrice { get; set; }
        [Column] public string Description { get; set; }
        [Column] public string InvoiceNumber { get; set; }
        [Column] public string PartNumber { get; set; }
        [Column] public double? UnitPrice { get; set; }
        /// <summary>
        /// CreditQty, ConsQty and InvQty sit beside Quantity as separate nullable columns, and
        /// nothing in this mapping keeps them summed.
        /// </summary>
        [Column] public double? CreditQty { get; set; }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ILineID { get; set; }
        [Column] public double? LastReceivedCost { get; set; }
        [Column] public double? Quantity { get; set; }
        [Column] public string Warehouse { get; set; }
        [Column] public double? ConsQty { get; set; }
        [Column] public double? InvQty { get; set; }

        /// <summary>
        /// This is empty until read; on a line loaded by a context, the first read queries the
        /// header with the same InvoiceNumber.
        /// </summary>
        private EntityRef<InvoiceHeader> _InvoiceHeader;
        [Association(Storage = "_InvoiceHeader", ThisKey = "InvoiceNumber", OtherKey = "InvoiceNumber", IsForeignKey = true)]
        public InvoiceHeader InvoiceHeader { get { return _InvoiceHeader.Entity; } set { _InvoiceHeader.Entity = value; } }
    }
}
