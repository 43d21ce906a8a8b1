/*
 * Maps rows of dbo.OrderLineBO through LINQ to SQL: an ID that the database generates, and
 * PartNumber.
 */
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.OrderLineBO")]
    public partial class OrderLineBO
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public string PartNumber { get; set; }
    }
}
