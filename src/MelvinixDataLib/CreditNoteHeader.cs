/*
 * Maps one credit note header. CreditNoteLine rows link to it through the CreditNoteNumber text
 * rather than ID, and the movement analysis filters on CreditNoteDate.
 */
using System;
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.CreditNoteHeader")]
    public partial class CreditNoteHeader
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public string CreditNoteNumber { get; set; }
        [Column] public DateTime CreditNoteDate { get; set; }
        [Column] public string CustomerName { get; set; }
        [Column] public string InvoiceNumber { get; set; }
        [Column] public string Warehouse { get; set; }
        [Column] public string CustomerNumber { get; set; }
    }
}
