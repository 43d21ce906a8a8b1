/*
 * Maps eight history row types to their tables, each with an ID key, a customer identifier and one
 * nullable date. They are read through HistoryDCDataContext, and one customer's history is
 * gathered by filtering each table on the same CustomerNumber value, or on CustSupNum for
 * TaskHistory. No key is marked database-generated, so any row inserted through these mappings
 * must carry its own ID.
 */
using System;
using System.Data.Linq.Mapping;

namespace MelvinixDataLib.HistoryModel
{
    [Table(Name = "dbo.CustQuoteHist")]
    public partial class CustQuoteHist
    {
        /// <summary>
        /// Within one context, rows with the same ID come back as the same tracked object, so a
        /// second query returns that instance rather than fresh values.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column] public string CustomerNumber { get; set; }
        [Column] public DateTime? QuoteDate { get; set; }
    }

    [Table(Name = "dbo.CustInvoiceHist")]
    public partial class CustInvoiceHist
    {
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column] public string CustomerNumber { get; set; }
        [Column] public DateTime? ClosedDate { get; set; }
    }

    [Table(Name = "dbo.CustCreditNoteHist")]
    public partial class CustCreditNoteHist
    {
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column] public string CustomerNumber { get; set; }
        [Column] public DateTime? CreditNoteDate { get; set; }
    }

    [Table(Name = "dbo.CustBackOrderHist")]
    public partial class CustBackOrderHist
    {
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column] public string CustomerNumber { get; set; }
        [Column] public DateTime? BODate { get; set; }
    }

    [Table(Name = "dbo.TransfersIBTHeaderHist")]
    public partial class TransfersIBTHeaderHist
    {
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column] public string CustomerNumber { get; set; }
        [Column] public DateTime? IBTDate { get; set; }
    }

    [Table(Name = "dbo.CustomerCommunicationHist")]
    public partial class CustomerCommunicationHist
    {
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column] public string CustomerNumber { get; set; }
        [Column] public DateTime? CommDate { get; set; }
    }

    [Table(Name = "dbo.TaskHistory")]
    public partial class TaskHistory
    {
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        /// <summary>
        /// Filtered on CustSupNum, unlike the other seven types, which use CustomerNumber.
        /// </summary>
        [Column] public string CustSupNum { get; set; }
        [Column] public DateTime? DateTime { get; set; }
    }

    [Table(Name = "dbo.TrainingHistory")]
    public partial class TrainingHistory
    {
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column] public string CustomerNumber { get; set; }
        [Column] public DateTime? TCDate { get; set; }
    }
}
