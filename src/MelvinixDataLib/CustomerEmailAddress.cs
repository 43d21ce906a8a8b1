/*
 * Maps one email address, with its Designation, for a customer matched by the CustomerNumber text
 * rather than by CustID.
 */
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.CustomerEmailAddress")]
    public partial class CustomerEmailAddress
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public string CustomerNumber { get; set; }
        [Column] public string Designation { get; set; }
        [Column] public string EmailAddres { get; set; }
    }
}
