/*
 * Maps one GRVHeader row, which GRVLine rows reach by matching GRVNumber. The database generates
 * ID, and it is read back after SubmitChanges. Nullable amounts and dates load as null from NULL
 * columns, while IsPOPO is non-nullable, so a NULL there makes loading the row fail.
 */
using System;
using System.Data.Linq.Mapping;

namespace MelvinixDataLib
{
    [Table(Name = "dbo.GRVHeader")]
    public partial class GRVHeader
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        [Column] public DateTime? DeliveryDate { get; set; }
        [Column] public double? Exclusive { get; set; }
        [Column] public string GRVNumber { get; set; }
        [Column] public double? Inclusive { get; set; }
        [Column] public bool IsPOPO { get; set; }
        [Column] public string OrderNumber { get; set; }
        [Column] public DateTime? SupplierInvDate { get; set; }
        [Column] public string SupplierName { get; set; }
        [Column] public string SupplierNumber { get; set; }
        [Column] public string User { get; set; }
        [Column] public bool? IsConsignment { get; set; }
        [Column] public string WarehouseShortName { get; set; }
    }
}
