/*
 * Maps rows of dbo.TransfersIBTHeader through LINQ to SQL, with an ID that the database generates;
 * TransfersIBTLine rows refer to it by IBTNumber.
 */
using System;
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.TransfersIBTHeader")]
    public partial class TransfersIBTHeader
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public DateTime IBTDate { get; set; }
        [Column] public string IBTNumber { get; set; }
        [Column] public bool Processed { get; set; }
        [Column] public bool TransactionCancelled { get; set; }
        [Column] public string CustomerName { get; set; }
        /// <summary>
        /// TransactionClosed is the only nullable flag; a NULL in Processed or TransactionCancelled
        /// makes reading the row throw.
        /// </summary>
        [Column] public bool? TransactionClosed { get; set; }
        [Column] public string CustomerNumber { get; set; }
    }
}
