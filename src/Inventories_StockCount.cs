/*
 * Stock count types. Inventories_SupplierConsignmentItem.cs imports ListInventoryforCount's members
 * with using static; the library uses none of them yet.
 */
namespace MiraLin
{
    public partial class Inventories
    {
        public class StockCount
        {
            public class ListInventoryforCount
            {
            }
        }
    }
}
