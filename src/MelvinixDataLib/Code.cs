/*
 * Maps a row of the Code table: a code value in Code1, grouped under a CodeType.
 */
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.Code")]
    public partial class Code
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public string CodeType { get; set; }
        [Column] public string Code1 { get; set; }
    }
}
