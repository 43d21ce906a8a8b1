/*
 * Maps rows of dbo.Parameter through LINQ to SQL: an ID that the database generates, and three
 * date columns that are null when the column is NULL.
 */
using System;
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.Parameter")]
    public partial class Parameter
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public DateTime? PerEndThis12 { get; set; }
        [Column] public DateTime? PerStartLast01 { get; set; }
        [Column] public DateTime? PerStartThis01 { get; set; }
    }
}
