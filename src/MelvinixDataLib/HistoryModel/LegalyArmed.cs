/*
 * Maps legal case rows and their lines. LegalyArmed is keyed on CaseNumber and owns a one-to-many
 * set of LegallyArmedLine rows whose CaseNumber matches. Neither key is database-generated, so
 * both must be set before insert.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MelvinixDataLib.HistoryModel
{
    [Table(Name = "dbo.LegalyArmed")]
    public partial class LegalyArmed
    {
        /// <summary>
        /// It is created here, so the property never returns null; on a row loaded by a context,
        /// the first enumeration queries the lines for this CaseNumber.
        /// </summary>
        private EntitySet<LegallyArmedLine> _LegallyArmedLines = new EntitySet<LegallyArmedLine>();

        [Column(IsPrimaryKey = true)] public string CaseNumber { get; set; }
        [Column] public string CustomerNumber { get; set; }
        [Column] public string Status { get; set; }
        [Column] public string Type { get; set; }
        [Column] public string InvoiceNumber { get; set; }
        [Column] public string OpenedBy { get; set; }
        [Column] public DateTime? DateOpened { get; set; }
        [Column] public DateTime? TargetDate { get; set; }
        [Column] public DateTime? StatusDate { get; set; }
        [Column] public DateTime? DateClosed { get; set; }
        /// <summary>
        /// These are four separate bit columns, and nothing in this mapping ties them to Status or
        /// to each other.
        /// </summary>
        [Column] public bool Opened { get; set; }
        [Column] public bool Motivate { get; set; }
        [Column] public bool WIP { get; set; }
        [Column] public bool Closed { get; set; }

        /// <summary>
        /// The setter copies the given lines into the existing set through Assign instead of
        /// replacing the field, so the same EntitySet instance is kept.
        /// </summary>
        [Association(Storage = "_LegallyArmedLines", ThisKey = "CaseNumber", OtherKey = "CaseNumber")]
        public EntitySet<LegallyArmedLine> LegallyArmedLines { get { return _LegallyArmedLines; } set { _LegallyArmedLines.Assign(value); } }
    }

    [Table(Name = "dbo.LegallyArmedLine")]
    public partial class LegallyArmedLine
    {
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column] public string CaseNumber { get; set; }
        [Column] public string AppType { get; set; }
        [Column] public string Description { get; set; }
        [Column] public string FAType { get; set; }
        [Column] public double Total { get; set; }
    }
}
