/*
 * Maps an invoice header together with its lines. The key is the generated InvID, but lines attach
 * through InvoiceNumber, so that text must be set before lines are linked, and changing it breaks
 * the match with lines already stored.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.InvoiceHeader")]
    public partial class InvoiceHeader
    {
        [Column] public DateTime? ClosedDate { get; set; }
        [Column] public string CustomerNumber { get; set; }
        [Column] public string InvoiceNumber { get; set; }
        /// <summary>
        /// TransactionClosed and Cancelled are nullable, so a filter such as == true leaves out
        /// both false rows and null rows.
        /// </summary>
        [Column] public bool? TransactionClosed { get; set; }
        [Column] public bool? Cancelled { get; set; }
        [Column] public string CustomerName { get; set; }
        [Column] public double? Inclusive { get; set; }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int InvID { get; set; }
        [Column] public DateTime? InvoiceDate { get; set; }
        [Column] public string Salesman { get; set; }

        private EntitySet<InvoiceLine> _InvoiceLines = new EntitySet<InvoiceLine>();
        [Association(Storage = "_InvoiceLines", ThisKey = "InvoiceNumber", OtherKey = "InvoiceNumber")]
        public EntitySet<InvoiceLine> InvoiceLines { get { return _InvoiceLines; } set { _InvoiceLines.Assign(value); } }
    }
}
