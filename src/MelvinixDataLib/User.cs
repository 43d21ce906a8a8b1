/*
 * Maps rows of dbo.Users (plural, unlike the class) through LINQ to SQL: an ID that the database
 * generates, Username and DefaultWarehouse.
 */
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.Users")]
    public partial class User
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public string Username { get; set; }
        [Column] public string DefaultWarehouse { get; set; }
    }
}
