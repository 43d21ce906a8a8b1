/*
 * Maps job card history rows together with their firearm and general repair detail rows.
 * JobCardHist is keyed on its JobNumber string, and each detail row stores that same JobNumber, so
 * the details of one job are found by filtering on it.
 */
using System;
using System.Data.Linq.Mapping;

namespace MelvinixDataLib.HistoryModel
{
    [Table(Name = "dbo.JobCardHist")]
    public partial class JobCardHist
    {
        /// <summary>
        /// The key is a string and is not generated by the database, so it must be set before
        /// insert.
        /// </summary>
        [Column(IsPrimaryKey = true)] public string JobNumber { get; set; }
        [Column] public string CustomerNumber { get; set; }
        [Column] public DateTime? DateTime { get; set; }
        [Column] public string JobCardType { get; set; }
        [Column] public string BillType { get; set; }
        [Column] public string JobCardStatus { get; set; }
        [Column] public string Status { get; set; }
    }

    [Table(Name = "dbo.JobCardFirearm")]
    public partial class JobCardFirearm
    {
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column] public string JobNumber { get; set; }
        [Column] public string SerialNumber { get; set; }
        [Column] public string Model { get; set; }
        [Column] public string ProductType { get; set; }
    }

    [Table(Name = "dbo.JobCardGeneralRepair")]
    public partial class JobCardGeneralRepair
    {
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column] public string JobNumber { get; set; }
        [Column] public string ItemDescription { get; set; }
    }
}
