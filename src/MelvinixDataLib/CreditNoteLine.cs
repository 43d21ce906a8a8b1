/*
 * Maps one credit note line, with a foreign-key association to its header on CreditNoteNumber.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.CreditNoteLine")]
    public partial class CreditNoteLine
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public string AliasItemcode { get; set; }
        [Column] public string CreditNoteNumber { get; set; }
        [Column] public string PartNumber { get; set; }
        /// <summary>
        /// Null counts as 0 in the movement totals, where a credit note line always adds to own
        /// stock and never to consignment.
        /// </summary>
        [Column] public double? Quantity { get; set; }
        [Column] public double Unit_Price { get; set; }
        [Column] public string Description { get; set; }
        [Column] public string Warehouse { get; set; }

        /// <summary>
        /// LINQ to SQL loads this deferred, when CreditNoteHeader is first read.
        /// </summary>
        private EntityRef<CreditNoteHeader> _CreditNoteHeader;
        [Association(Storage = "_CreditNoteHeader", ThisKey = "CreditNoteNumber", OtherKey = "CreditNoteNumber", IsForeignKey = true)]
        public CreditNoteHeader CreditNoteHeader { get { return _CreditNoteHeader.Entity; } set { _CreditNoteHeader.Entity = value; } }
    }
}
