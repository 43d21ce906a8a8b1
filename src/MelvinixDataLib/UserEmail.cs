/*
 * Maps rows of dbo.UserEmail through LINQ to SQL. C# forbids a member named like its class, so the
 * property UserEmail1 carries the UserEmail column.
 */
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.UserEmail")]
    public partial class UserEmail
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column(Name = "UserEmail")] public string UserEmail1 { get; set; }
        [Column] public int UserID { get; set; }
    }
}
