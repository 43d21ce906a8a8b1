/*
 * Maps rows of dbo.Payment through LINQ to SQL: an ID that the database generates, and
 * Receipt_Number.
 */
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.Payment")]
    public partial class Payment
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public string Receipt_Number { get; set; }
    }
}
