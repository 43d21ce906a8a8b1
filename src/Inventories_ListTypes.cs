/*
 * Plain data classes nested inside the partial Inventories class carry stock-control rows between
 * the code that reads them and the screens that show them. None has behaviour beyond
 * auto-properties and, in a few cases, a constructor that creates an empty child list. Parent and
 * child shapes nest: GRVFilterItem holds GRVFilterItemList entries, which hold GRVCalcItem rows,
 * while DuplicateItems, DuplicateWHMasterItem, MergedItemMasterList and InventoryAliasAnalysisList
 * each hold a list of child rows. No state is shared between instances and no call order is
 * required. Non-nullable DateTime fields read as DateTime.MinValue, numbers as zero and strings as
 * null until a caller assigns them.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Data.SqlClient;

namespace MiraLin
{
    public partial class Inventories
    {
        public partial class ItemAdjustments
        {
            /// <summary>
            /// Qty, CostPrice and SellingPrice are float, unlike the double amounts elsewhere, so
            /// they hold only about seven significant digits. Widening one to double shows the gap:
            /// 0.1f becomes 0.100000001490116. ItemAdjustments is partial, so members declared in
            /// any other part of the same partial class belong to this same type.
            /// </summary>
            public float Qty { get; set; }
            public float CostPrice { get; set; }
            public float SellingPrice { get; set; }
        }

        /// <summary>
        /// One row of cost history. CurrentCost, NewCost and Perc are double, but Cost and ExchRate
        /// are int, so a fractional value assigned to those two needs an explicit cast, which
        /// truncates toward zero: 12.75 becomes 12 and -0.5 becomes 0.
        /// </summary>
        public class ItemCostingHistory
        {
            /// <summary>
            /// Date is a non-nullable DateTime, so a row built without it reads as
            /// DateTime.MinValue rather than null.
            /// </summary>
            public DateTime Date { get; set; }
            public double CurrentCost { get; set; }
            public double NewCost { get; set; }
            public int Cost { get; set; }
            public int ExchRate { get; set; }
            /// <summary>
            /// Perc is stored as given. Nothing in this class derives it from CurrentCost and
            /// NewCost, so a caller that changes either cost must set Perc again to keep them
            /// consistent.
            /// </summary>
            public double Perc { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// One serial number held in a warehouse. The row has no item code, so the item it belongs
        /// to must be known from the context in which the list was built. CostPrice is held per
        /// serial, so two serials of one item can carry different costs.
        /// </summary>
        public class InvSerialNoList
        {
            public string Warehouse { get; set; }
            public string SerialNo { get; set; }
            public string AltSerNo { get; set; }
            public double CostPrice { get; set; }
            public string GRVNo { get; set; }
            /// <summary>
            /// FARegID is an int that defaults to zero when none was assigned. The same property
            /// name appears on SerialItemForSaleList, so the two row types can be matched on it.
            /// </summary>
            public int FARegID { get; set; }
        }


        //Back Orders
        public class ItemBackOrders
        {
            /// <summary>
            /// One back order line. It links a customer to the purchase order, goods-received and
            /// invoice numbers as strings, so a line can carry all three references at once. Any of
            /// them is null until it is set.
            /// </summary>
            public string BOnumber { get; set; }
            public DateTime BODate { get; set; }
            public string CustNo { get; set; }
            public string CustName { get; set; }
            /// <summary>
            /// Required and Received are int, while most quantities here are double, so a
            /// fractional quantity cannot be carried. Nothing in the class derives one from the
            /// other.
            /// </summary>
            public int Required { get; set; }
            public int Received { get; set; }
            public string PONo { get; set; }
            public string GRVNo { get; set; }
            public string InvoiceNo { get; set; }
            /// <summary>
            /// All five dates are non-nullable. A step that has no date yet therefore shows as
            /// DateTime.MinValue, and code that displays, sorts or compares these dates must treat
            /// that value as empty.
            /// </summary>
            public DateTime RequiredDate { get; set; }
            public DateTime OrderDate { get; set; }
            public DateTime ExpectedDate { get; set; }
            public DateTime GRVDate { get; set; }
            public DateTime DeliveredDate { get; set; }
        }

        //End Back Orders

        //For Sale Serial Numbers
        public class SerialItemForSaleList
        {
            /// <summary>
            /// Pairs one serial number with its part number. ObjectType is an unchecked string, so
            /// a value outside the codes noted beside it still passes through unchanged.
            /// </summary>
            public string SerialNumber { get; set; }
            public string Partnumber { get; set; }
            public string ObjectType { get; set; } //CRV,JCIsOH,JCIsTR,JCInv,JCIsTRIn,GRV
            /// <summary>
            /// TransStore defaults to false on rows that never set it, and FARegID defaults to
            /// zero.
            /// </summary>
            public bool TransStore { get; set; }
            public int FARegID { get; set; }
        }
        //End FOr Sale Serial Numbers
        //Inv By Warehouse
        public class ItemInvWarehouse
        {
            /// <summary>
            /// One warehouse's quantities for an item. OnHandQty, ConsOHQty and OnOrderQty are
            /// separate doubles with no derived total, so any combined figure must be added up by
            /// the reader.
            /// </summary>
            public int ID { get; set; }
            public string Warehouse { get; set; }
            public double OnHandQty { get; set; } //Real OH
            public double ConsOHqty { get; set; }
            public double OnOrderQty { get; set; }
            /// <summary>
            /// Active, Select and Remove are plain bools that default to false. Setting Select or
            /// Remove changes nothing by itself; any effect depends on the code that reads the
            /// flags afterwards.
            /// </summary>
            public bool Active { get; set; }
            public bool Select { get; set; }
            public bool Remove { get; set; }
        }
        //End Inv By Warehouse

        public class ConsignmentStockAdj
        {
            /// <summary>
            /// One item-and-warehouse row of a consignment stock check. It holds totals per
            /// transaction kind, own and consignment on-hand, counted, variance and
            /// after-adjustment figures. Every value is an independent double: no property computes
            /// OwnVarQty or ConsVarQty from the count and on-hand figures, so whoever fills the row
            /// must set each one.
            /// </summary>
            public string ItemCode { get; set; }
            public string Description { get; set; }
            public double ConsGRVQty { get; set; }
            public double ConsInvQty { get; set; }
            public double ConsCreditQty { get; set; }
            public double ConsIBTQty { get; set; }
            public double ConsCCVQty { get; set; }
            public double InvoiceQty { get; set; }
            public double OwnQty { get; set; }
            public double ConsQty { get; set; }
            public double OwnOHQty { get; set; }
            public double ConsOHQty { get; set; }
            public double OwnCountQty { get; set; }
            public double ConsCountQty { get; set; }
            public double OwnVarQty { get; set; }
            public double ConsVarQty { get; set; }
            /// <summary>
            /// AfterOwn and AfterCons are held apart from OwnOHQty and ConsOHQty, so one row
            /// carries both the before and after figures without recomputing either.
            /// </summary>
            public double AfterOwn { get; set; }
            public double AfterCons { get; set; }
            public string Warehouse { get; set; }
            public double Units { get; set; }
        }

        /// <summary>
        /// Per-part totals keyed only on PartNumber. Totals for the same part in different
        /// warehouses therefore cannot be told apart within one row.
        /// </summary>
        public class ConsSUM
        {
            public string PartNumber { get; set; }
            public double GRVQty { get; set; }
            public double INVQty { get; set; }
            public double CredQty { get; set; }
        }

        /// <summary>
        /// Matches ConsSUM field for field and adds Cost. Because the two are distinct types, a
        /// ConsSUM cannot be used where a ConsSUMAnalize is expected without copying each field.
        /// </summary>
        public class ConsSUMAnalize
        {
            public string PartNumber { get; set; }
            public double GRVQty { get; set; }
            public double INVQty { get; set; }
            public double CredQty { get; set; }
            public double Cost { get; set; }
        }

        /// <summary>
        /// Expected and actual consignment on-hand figures sit side by side with Cost and VarCost.
        /// No property derives ExpectedConsOHQty or VarCost, so both keep whatever value was
        /// assigned.
        /// </summary>
        public class ConsignmentStockAnalize
        {
            public string ItemCode { get; set; }
            public string Description { get; set; }
            public double ConsGRVQty { get; set; }
            public double ConsInvQty { get; set; }
            public double ConsCreditQty { get; set; }
            public double OwnOHQty { get; set; }
            public double ConsOHQty { get; set; }
            public double ExpectedConsOHQty { get; set; }
            public double Cost { get; set; }
            public double VarCost { get; set; }
        }

        //inventory Quick Find
        public class InventoryQuickFindList
        {
            /// <summary>
            /// One search result row. Quantities and prices are doubles that default to zero, and
            /// the string fields stay null until set, so a row without a Barcode or Brand holds
            /// null.
            /// </summary>
            public string PartNumber { get; set; }
            public string Description { get; set; }
            public string Barcode { get; set; }
            public double OnOrderQty { get; set; }
            public double OnHandQty { get; set; }
            public double StandardCost { get; set; }
            public double UnitPrice { get; set; }
            public double LastReceivedCost { get; set; }
            public double SpecialPrice { get; set; }
            public double ConsOHQty { get; set; }
            /// <summary>
            /// Group, Type and Brand are plain strings rather than references to other objects. A
            /// row built earlier keeps the old text if a group is renamed later.
            /// </summary>
            public string Group { get; set; }
            public string Type { get; set; }
            public string Brand { get; set; }
        }
        //End Inventory Quck Find

        //inventory Analysis
        public class ItemAnalysis
        {
            /// <summary>
            /// One transaction line in an item's movement listing. Qty1, Qty2 and Qty3 are generic
            /// quantity columns; their meaning is fixed by the code that fills them, not by this
            /// class.
            /// </summary>
            public string TransType { get; set; }
            public DateTime TransDate { get; set; }
            public string CustSuppNo { get; set; }
            public string TransNo { get; set; }
            /// <summary>
            /// Consignment marks the line as a consignment movement and defaults to false. OHQty
            /// and ConsOHQty are held separately, so the own and consignment running figures stay
            /// apart.
            /// </summary>
            public bool Consignment { get; set; }
            public string PartNumber { get; set; }
            public string Description { get; set; }
            public string Division { get; set; }
            public double Qty1 { get; set; }
            public double Qty2 { get; set; }
            public double Qty3 { get; set; }
            public double OHQty { get; set; }
            public double ConsOHQty { get; set; }
            /// <summary>
            /// IsChange defaults to false. It changes nothing by itself; only code that reads it
            /// acts on it.
            /// </summary>
            public bool IsChange { get; set; }
        }
        //inventory Analysis
        //Import data
        public class ImpData
        {
            /// <summary>
            /// A code and its description gathered during an import; both stay null until set.
            /// </summary>
            public string Code { get; set; }
            public string CodeDescription { get; set; }
        }
        //End Import


        //Warehouse Operations

        //Warehouse View Qty
        public class WHouseQty
        {
            /// <summary>
            /// OHQty and ConsOHQty are int here, while ItemInvWarehouse keeps the same kind of
            /// quantities as double. Moving a double quantity into this row needs an explicit cast
            /// that drops the fraction: 2.5 becomes 2.
            /// </summary>
            public string WareH { get; set; }
            public int OHQty { get; set; }
            public int ConsOHQty { get; set; }
        }
        //End Warehouse View Qty
        //End Warehouse Operations

        //Inventory Alias List
        public class InventoryAliasList
        {
            /// <summary>
            /// One alias variant of a master item, identified by Alias and AliasBarcode and
            /// described by Colour and Size. Qty is separate from CurrentOnHand and
            /// CurrentConsOnHand, so a row can carry a second quantity next to the stock figures.
            /// </summary>
            public string MasterItemCode { get; set; }
            public string Description { get; set; }
            public string Alias { get; set; }
            public string AliasBarcode { get; set; }
            public string Colour { get; set; }
            public string Size { get; set; }
            public double Qty { get; set; }
            public double CurrentOnHand { get; set; }
            public double CurrentConsOnHand { get; set; }
            /// <summary>
            /// ASelling and ACost are held on the alias row itself, so they can differ from the
            /// master item's prices.
            /// </summary>
            public double ASelling { get; set; }
            public double ACost { get; set; }
        }
        //End Inventory Alias List
        //Inventory GRV Printing Barcode
        public class GRVLabelPrint
        {
            /// <summary>
            /// One label line. Cost, Markup, SellingPrice, SpecialPrice and TAX are independent
            /// doubles, so SellingPrice is not recomputed when Cost or Markup changes.
            /// </summary>
            public string ItemCode { get; set; }
            public string Barcode { get; set; }
            public string Description { get; set; }
            public double Qty { get; set; }
            public double OnHand { get; set; }
            public double Cost { get; set; }
            public double Markup { get; set; }
            public double SellingPrice { get; set; }
            public double SpecialPrice { get; set; }
            public double TAX { get; set; }
            public bool IsSerialItem { get; set; }

            /// <summary>
            /// IsAlias defaults to false. MasterItemCode, Colour and Size stay null unless they are
            /// set.
            /// </summary>
            public bool IsAlias { get; set; }
            public string MasterItemCode { get; set; }
            public string Colour { get; set; }
            public string Size { get; set; }
        }
        //inventory GRV POP Printing Barcode

        //Inventory GRV POP
        public class IBTToPO
        {
            /// <summary>
            /// Pairs the supplier-side item code and barcode with the local item code and barcode,
            /// so one line can carry both while it is being matched. Warehouse and the group, type
            /// and brand strings are plain text and stay null until set.
            /// </summary>
            public string SuppItemCode { get; set; }
            public string LocalItemCode { get; set; }
            public string SuppBarcode { get; set; }
            public string LocalBarcode { get; set; }
            public string Description { get; set; }
            public double Qty { get; set; }
            public double Cost { get; set; }
            public double TAX { get; set; }
            public string Warehouse { get; set; }
            public string InvGroup { get; set; }
            public string InvType { get; set; }
            public string InvBrand { get; set; }
            public bool IsSerialItem { get; set; }

            /// <summary>
            /// IsAlias and LocalIsAlias are separate flags, so the supplier-side item and the local
            /// item can differ in whether they are aliases.
            /// </summary>
            public bool IsAlias { get; set; }
            public bool LocalIsAlias { get; set; }
            public string Colour { get; set; }
            public string Size { get; set; }
            public string AliasItemcode { get; set; }
            public string AliasBarcode { get; set; }

            /// <summary>
            /// AliasCost is held apart from Cost, so an alias line keeps both amounts.
            /// </summary>
            public double AliasCost { get; set; }

            /// <summary>
            /// ItemMatched, AliasItemLocal and ItemFound all default to false, so a line starts
            /// unmatched and not found until some code sets them.
            /// </summary>
            public bool ItemMatched { get; set; }
            public bool AliasItemLocal { get; set; }
            public bool ItemFound { get; set; }
        }
        //End Inventory IBT POP

        //Inventory Qty And Cost Analysis
        public class ItemQtyCostAnalysis
        {
            /// <summary>
            /// Quantity totals per transaction kind, alongside cost and selling figures. VarOHQty
            /// and VarConsOHQty are stored next to the expected and current figures but are not
            /// computed from them. GPPerc and LRCAdjust are likewise whatever the filler assigns.
            /// </summary>
            public string PartNumber { get; set; }
            public string Description { get; set; }
            public double CurrentOHQty { get; set; }
            public double CurrentConsOHQty { get; set; }
            public double CurrentLRC { get; set; }
            public double CurrentSelling { get; set; }
            public double TotalGVRQty { get; set; }
            public double TotalGVRConsQty { get; set; }
            /// <summary>
            /// AvgCost is a single stored double. Nothing here averages the received quantities to
            /// produce it.
            /// </summary>
            public double AvgCost { get; set; }
            public double TotalCCVQty { get; set; }
            public double TotalCCVConsQty { get; set; }
            public double TotalIBTQty { get; set; }
            public double TotalIBTConsQty { get; set; }
            public double TotalInvoiceQty { get; set; }
            public double TotalInvoiceConsQty { get; set; }
            public double TotalCreditQty { get; set; }
            public double TotalCreditConsQty { get; set; }
            public double ExpectedOHQty { get; set; }
            public double ExpectedConsOHQty { get; set; }
            public double VarOHQty { get; set; }
            public double VarConsOHQty { get; set; }
            public double LRCAdjust { get; set; }
            public double GPPerc { get; set; }
        }
        //End Inventory Qty And Cost Analysis

        //Inventory Alias Analysis

        public class AliasItemList
        {
            /// <summary>
            /// AliasItemCount is a double. Whole numbers up to 2^53 are exact in a double, so
            /// holding a count this way loses no precision.
            /// </summary>
            public string PartNumber { get; set; }
            public string Description { get; set; }
            public double CurrentOHQty { get; set; }
            public double CurrentConsOHQty { get; set; }
            public double AliasItemCount { get; set; }
            public double AliasOH { get; set; }
            public double AliasConsOH { get; set; }
        }

        /// <summary>
        /// One alias of a master item, with its on-hand figures and the ItemAnalysis rows for that
        /// alias. AnalisedQty and WHTotalQty are stored separately from OnHand and ConsOnHand.
        /// </summary>
        public class InventoryAliasAnalysisList
        {
            /// <summary>
            /// The constructor gives IA an empty list, so callers can Add rows at once. The setter
            /// is public, however, so code that assigns null to it brings the null case back.
            /// </summary>
            public InventoryAliasAnalysisList()
            {
                IA = new List<ItemAnalysis>();
            }
            public string MasterItemCode { get; set; }
            public string Alias { get; set; }
            public string AliasBarcode { get; set; }
            public string Colour { get; set; }
            public string Size { get; set; }
            public double OnHand { get; set; }
            public double ConsOnHand { get; set; }
            public double AnalisedQty { get; set; }
            public List<ItemAnalysis> IA { get; set; }
            /// <summary>
            /// WHTotalQty is a plain double. It is not summed from IA or from the on-hand fields by
            /// any code here.
            /// </summary>
            public double WHTotalQty { get; set; }
        }

        //End Inventory Alias Analysis

        public class AliasWHList
        {
            /// <summary>
            /// AliasWareHouseOH and AllAliasWareHouseOH are two independent doubles, so a row can
            /// show one warehouse's figure and a wider figure together.
            /// </summary>
            public string AliasWareHouse { get; set; }
            public double AliasWareHouseOH { get; set; }
            public double AllAliasWareHouseOH { get; set; }
        }

        //PO Analysis

        public class POFilterItem
        {
            /// <summary>
            /// One purchase order row. Closed, Completed, GRV and Cancelled are independent bools,
            /// so nothing here stops a row from being both Completed and Cancelled; any rule
            /// between them lives in the code that reads them.
            /// </summary>
            public string OrderNumber { get; set; }
            public string SupplierNumber { get; set; }
            public string SupplierName { get; set; }
            public DateTime OrderDate { get; set; }
            /// <summary>
            /// OrderDate and EDDate are non-nullable, so an unset date reads as DateTime.MinValue.
            /// </summary>
            public DateTime EDDate { get; set; }
            /// <summary>
            /// Exclusive and Inclusive are stored separately, and neither is derived from the
            /// other.
            /// </summary>
            public double Exclusive { get; set; }
            public double Inclusive { get; set; }
            public string User { get; set; }
            public bool Closed { get; set; }
            public bool Completed { get; set; }
            public bool GRV { get; set; }
            public bool Cancelled { get; set; }
            public string StockList { get; set; } //Use to changed status for Export To Excell
        }

        /// <summary>
        /// Wraps one supplier number in an object. Its property is named SupplierNum because C#
        /// does not allow a member to share the name of its enclosing type.
        /// </summary>
        public class SupplierNumber
        {
            public string SupplierNum { get; set; }
        }
        //End PO Analysis

        //Inventory GRV POP Reconcile

        public class GRVFilterItem
        {
            /// <summary>
            /// The constructor starts FilterItems as an empty list, so a header can gather entries
            /// without a null check.
            /// </summary>
            public GRVFilterItem()
            {
                FilterItems = new List<GRVFilterItemList>();
            }

            /// <summary>
            /// GRVDate and InvDate are separate non-nullable dates; either reads as
            /// DateTime.MinValue if unset.
            /// </summary>
            public DateTime GRVDate { get; set; }
            public DateTime InvDate { get; set; }
            public string GRVNumber { get; set; }
            public string OrderNumber { get; set; }
            public string SupplierNumber { get; set; }
            public string SupplierName { get; set; }
            public string ByUser { get; set; }
            public double Exclusive { get; set; }
            public double Inclusive { get; set; }
            /// <summary>
            /// TotalSalesPerc on the header is stored apart from each entry's SalesPerc. Nothing
            /// here aggregates the entries into it.
            /// </summary>
            public double TotalSalesPerc { get; set; }
            /// <summary>
            /// POPO is a plain bool that defaults to false.
            /// </summary>
            public bool POPO { get; set; }
            public List<GRVFilterItemList> FilterItems { get; set; }

        }
        /// <summary>
        /// One group within a goods-received note, tagged by Type. It holds quantity and amount
        /// totals for sales, IBT and CCV movements, plus the GRVCalcItem rows behind them.
        /// </summary>
        public class GRVFilterItemList
        {
            /// <summary>
            /// ItemsDetail starts as an empty list, so rows can be added straight away; the public
            /// setter can still replace it with null.
            /// </summary>
            public GRVFilterItemList()
            {
                ItemsDetail = new List<GRVCalcItem>();
            }
            public string Type { get; set; }
            public double GRVAmount { get; set; }
            public double GRVQty { get; set; }
            public double SalesQty { get; set; }
            public double SalesCost { get; set; }
            public double IBTQty { get; set; }
            public double IBTTotal { get; set; }
            public double CCVQty { get; set; }
            public double CCVTotal { get; set; }
            /// <summary>
            /// TotalOutCost, GRVOutsAmount and TotalCostToRemove are stored values. No code here
            /// sums SalesCost, IBTTotal and CCVTotal into them, so if these figures must agree, the
            /// filler has to keep them in step.
            /// </summary>
            public double TotalOutCost { get; set; }
            public double GRVOutsAmount { get; set; }
            public double TotalCostToRemove { get; set; }
            public double SalesPerc { get; set; }
            public List<GRVCalcItem> ItemsDetail { get; set; }
        }

        /// <summary>
        /// One item line of the reconciliation. The totals on GRVFilterItemList use the same field
        /// names, but no code here sums ItemsDetail into them.
        /// </summary>
        public class GRVCalcItem
        {
            public string ItemCode { get; set; }
            public string AliasItemCode { get; set; }
            public string InventoryType { get; set; }
            public double GRVTotal { get; set; }
            public double GRVQty { get; set; }
            public double SalesQty { get; set; }
            public double SalesTotal { get; set; }
            public double IBTQty { get; set; }
            public double IBTTotal { get; set; }
            public double CCVQty { get; set; }
            public double CCVTotal { get; set; }
            public bool IsAlias { get; set; }
            public double GRVOutsAmount { get; set; }
            public double SalesPerc { get; set; }
            /// <summary>
            /// OnHandQty and CurrentOHQty are two distinct properties, so a row can hold a past
            /// figure and a current figure side by side.
            /// </summary>
            public double OnHandQty { get; set; }
            public double Cost { get; set; }
            public string Description { get; set; }
            public double CurrentOHQty { get; set; }
            /// <summary>
            /// TotalCostToRemove is a plain double that defaults to zero.
            /// </summary>
            public double TotalCostToRemove { get; set; }
        }

        /// <summary>
        /// A flat export row. It carries the goods-received header fields together with the same
        /// item fields as GRVCalcItem, so each item line can be written out as one row without
        /// nesting.
        /// </summary>
        public class GRVExportItem
        {
            public DateTime GRVDate { get; set; }
            public DateTime InvDate { get; set; }
            public string GRVNumber { get; set; }
            public string SupplierName { get; set; }
            public string ItemCode { get; set; }
            public string AliasItemCode { get; set; }
            public string InventoryType { get; set; }
            public double GRVTotal { get; set; }
            public double GRVQty { get; set; }
            public double SalesQty { get; set; }
            public double SalesTotal { get; set; }
            public double IBTQty { get; set; }
            public double IBTTotal { get; set; }
            public double CCVQty { get; set; }
            public double CCVTotal { get; set; }
            public bool IsAlias { get; set; }
            public double GRVOutsAmount { get; set; }
            public double SalesPerc { get; set; }
            public double OnHandQty { get; set; }
            public double Cost { get; set; }
            public string Description { get; set; }
            public double CurrentOHQty { get; set; }

            /// <summary>
            /// IsLicensed, OrderCount and QtyToInvoice default to false and zero. OrderCount and
            /// QtyToInvoice are int, so fractional values cannot be stored in them.
            /// </summary>
            public bool IsLicensed { get; set; }
            public int OrderCount { get; set; }
            public int QtyToInvoice { get; set; }
            /// <summary>
            /// LastInvoiceDate and LastIBTDate are nullable, unlike the other DateTime fields here,
            /// so an item with no such activity holds null rather than DateTime.MinValue.
            /// ItemActivityDates keeps similar dates as non-nullable.
            /// </summary>
            public DateTime? LastInvoiceDate { get; set; }
            public DateTime? LastIBTDate { get; set; }
            public double TotalGRVQty { get; set; }
            public double TotalCCVQty { get; set; }
            /// <summary>
            /// TotalOut, TotalRemainder and TotalReturnCost are stored values. No property derives
            /// the remainder from TotalGRVQty and TotalOut.
            /// </summary>
            public double TotalOut { get; set; }
            public double TotalRemainder { get; set; }
            public double TotalReturnCost { get; set; }
        }

        /// <summary>
        /// Both dates are non-nullable, so missing activity reads as DateTime.MinValue here rather
        /// than null.
        /// </summary>
        public class ItemActivityDates
        {
            public DateTime LastSellingDate { get; set; }
            public DateTime LastIBTDate { get; set; }
        }

        //End Inventory GRV POP Reconcile

        //Inventory CCV Analysis

        public class CCVFilterItem
        {
            /// <summary>
            /// One CCV row. It carries only an Inclusive amount, and Closed, Processed and
            /// Cancelled are independent flags with no rule tying them together in this class.
            /// </summary>
            public DateTime CCVDate { get; set; }
            public string CCVNumber { get; set; }
            public string CCVType { get; set; }
            public string SupplierNumber { get; set; }
            public string SupplierName { get; set; }
            public double Inclusive { get; set; }
            public string User { get; set; }
            public bool Closed { get; set; }
            public bool Processed { get; set; }
            public bool Cancelled { get; set; }
        }
        //End Inventory CCV Analysis

        //Merge Items

        public class MergedItemMasterList
        {
            /// <summary>
            /// The constructor starts MItems as an empty list, so alternate codes can be added
            /// under PartNumber at once.
            /// </summary>
            public MergedItemMasterList()
            {
                MItems = new List<MergedItem>();
            }
            public string PartNumber { get; set; }
            public List<MergedItem> MItems { get; set; }
        }

        public class MergedItem
        {
            /// <summary>
            /// ID is an int that defaults to zero for an item that was never given one.
            /// </summary>
            public string AltPartNumber { get; set; }
            public string AltBarcode { get; set; }
            public int ID { get; set; }
        }

        /// <summary>
        /// One candidate item's details shown during a merge. LastActionDate reads as
        /// DateTime.MinValue when unset.
        /// </summary>
        public class MergeItemDetail
        {
            public string PartNumber { get; set; }
            public string Desc { get; set; }
            public string Barcode { get; set; }
            public double OH { get; set; }
            public double ConsOH { get; set; }
            public double Cost { get; set; }
            public double Selling { get; set; }
            public string InvGroup { get; set; }
            public string InvType { get; set; }
            public string InvBrand { get; set; }
            public DateTime LastActionDate { get; set; }
        }
        //End Merge Items

        //Merge Duplicated Sotck Items

        public class DuplicateItems
        {
            /// <summary>
            /// The constructor starts WHInfo as an empty list, so per-warehouse rows can be added
            /// without a null check.
            /// </summary>
            public DuplicateItems()
            {
                WHInfo = new List<DuplicateItemsWH>();
            }
            public int ID { get; set; }
            public string PartNumber { get; set; }
            public string Description { get; set; }
            public string Barcode { get; set; }
            public double OnOrderQty { get; set; }
            public double OnHandQty { get; set; }

            public double StandardCost { get; set; }
            public double LastReceivedCost { get; set; }
            public double UnitPrice { get; set; }
            public double ConsOHQty { get; set; }
            public string Group { get; set; }
            public string Type { get; set; }
            public string Brand { get; set; }
            public DateTime LastSelling { get; set; }
            public DateTime LastReceived { get; set; }
            public DateTime LastAction { get; set; }
            /// <summary>
            /// IsInMaster, Remove, Keep and MasterAction are independent bools that default to
            /// false. Nothing here stops a row from being marked both Remove and Keep, so any rule
            /// between them must be kept by the code that reads them.
            /// </summary>
            public bool IsInMaster { get; set; }
            public bool Remove { get; set; }
            public bool Keep { get; set; }
            public bool MasterAction { get; set; }
            public List<DuplicateItemsWH> WHInfo { get; set; }
        }
        /// <summary>
        /// Carries its own ID and PartNumber, so a warehouse row can still be identified once it is
        /// taken out of its parent's WHInfo list.
        /// </summary>
        public class DuplicateItemsWH
        {
            public int ID { get; set; }
            public string PartNumber { get; set; }
            public string WH { get; set; }
            public double OnHandQty { get; set; }
            public double ConsOHQty { get; set; }
        }
        /// <summary>
        /// Wraps one barcode string in an object; the value is null until set.
        /// </summary>
        public class DuplicateBarcode
        {
            public string Barcode { get; set; }
        }

        /// <summary>
        /// Wraps one item code string; its property is spelled Itemcode, which is the name to use
        /// when referencing it.
        /// </summary>
        public class DuplicateItemCode
        {
            public string Itemcode { get; set; }
        }

        //End Merge Duplocated Stock Items

        //Merge Duplicate Bardode Alias Item

        public class DuplicateAliasBarcode
        {
            public string AliasBarcode { get; set; }
        }
        /// <summary>
        /// One alias row sharing a barcode with others. AltCost and AltSelling are held per row, so
        /// duplicates can carry different prices.
        /// </summary>
        public class DuplicateAliasItems
        {
            public int ID { get; set; }
            public string Itemcode { get; set; }
            public string Description { get; set; }
            public string Alias { get; set; }
            public string AliasBarcode { get; set; }
            public string Colour { get; set; }
            public string Size { get; set; }
            public double OnHandQty { get; set; }
            public double ConsOHQty { get; set; }
            public double OnOrderQty { get; set; }
            public DateTime LastSelling { get; set; }
            public DateTime LastReceived { get; set; }
            public double AltCost { get; set; }
            public double AltSelling { get; set; }
            /// <summary>
            /// ChangeBarcode defaults to false and NewAliasBarcode to null. Setting the flag does
            /// not fill in the new barcode, so the two are independent values.
            /// </summary>
            public bool ChangeBarcode { get; set; }
            public string NewAliasBarcode { get; set; }
        }
        //End Merge Duplicate Bardode Alias Item

        //Merge Duplicate Alias item

        public class AliasItemNoMaster
        {
            /// <summary>
            /// One alias row with its own quantities; ID defaults to zero if unset.
            /// </summary>
            public int ID { get; set; }
            public string Itemcode { get; set; }
            public string Alias { get; set; }
            public string AliasBarcode { get; set; }
            public string Colour { get; set; }
            public string Size { get; set; }
            public double OnHandQty { get; set; }
            public double ConsOHQty { get; set; }
        }
        //End Merge Duplicate Alias item

        //Merge Duplicate Warehouse item

        public class DuplicateWHMasterItem
        {
            /// <summary>
            /// The constructor starts WHInfo as an empty list of warehouse rows for this item.
            /// </summary>
            public DuplicateWHMasterItem()
            {
                WHInfo = new List<DuplicateWarehouseItem>();
            }
            public int ID { get; set; }
            public string PartNumber { get; set; }
            public string Description { get; set; }
            public double OnHandQty { get; set; }
            public double ConsOHQty { get; set; }

            public List<DuplicateWarehouseItem> WHInfo { get; set; }
        }

        /// <summary>
        /// Has the same shape as DuplicateItemsWH but names its location Warehouse instead of WH,
        /// so code moving data between the two must map that property by hand.
        /// </summary>
        public class DuplicateWarehouseItem
        {
            public int ID { get; set; }
            public string PartNumber { get; set; }
            public string Warehouse { get; set; }
            public double OnHandQty { get; set; }
            public double ConsOHQty { get; set; }
        }

        /// <summary>
        /// One item row with an ID, a description and its own and consignment quantities, and no
        /// warehouse field.
        /// </summary>
        public class NoWarehouseItems
        {
            public int ID { get; set; }
            public string PartNumber { get; set; }
            public string Description { get; set; }
            public double OnHandQty { get; set; }
            public double ConsOHQty { get; set; }
        }

        //End Merge Duplicate Warehouse item

        //Item Cost Analysis talking to SKU
        public class ItemCostAnalysis
        {
            /// <summary>
            /// Cost and selling figures side by side. CostVariance and SellingVariance are stored
            /// flags rather than being computed from those pairs, so they hold whatever the filler
            /// assigned.
            /// </summary>
            public int ID { get; set; }
            public string PartNumber { get; set; }
            public string Description { get; set; }
            public string Barcode { get; set; }
            public double StandardCost { get; set; }
            public double LastReceivedCost { get; set; }
            public double LastGRVCost { get; set; }
            public double Selling { get; set; }
            public double LastSelling { get; set; }
            public bool CostVariance { get; set; }
            public bool SellingVariance { get; set; }
            public double OnHand { get; set; }
            public DateTime LastReceivedDate { get; set; }
            public DateTime LastSellingDate { get; set; }
            public DateTime LastActionDate { get; set; }
        }
        //End Item Cost Analysis talking to SKU
        public class LRDUpdate
        {
            /// <summary>
            /// Pairs an item code with an alias flag and nothing else.
            /// </summary>
            public string ItemCode { get; set; }
            public bool IsAlias { get; set; }
        }
        /// <summary>
        /// Has the same fields as MergeItemDetail plus IsAlias and CreateDate. Both dates read as
        /// DateTime.MinValue when unset.
        /// </summary>
        public class CanDelete
        {
            public string PartNumber { get; set; }
            public string Desc { get; set; }
            public string Barcode { get; set; }
            public double OH { get; set; }
            public double ConsOH { get; set; }
            public double Cost { get; set; }
            public double Selling { get; set; }
            public string InvGroup { get; set; }
            public string InvType { get; set; }
            public string InvBrand { get; set; }
            public bool IsAlias { get; set; }
            public DateTime CreateDate { get; set; }
            public DateTime LastActionDate { get; set; }
        }

        /// <summary>
        /// Per-item reorder figures. There are twelve selling-quantity columns, a total, stock on
        /// hand and on order, ROL, ROQ1 to ROQ6 and ROQ12, an overstock figure and two ratios, all
        /// stored as doubles.
        /// </summary>
        public class Stock
        {
            public string ItemCode { get; set; }
            public bool IsAlias { get; set; }
            public string AliasItemCode { get; set; }
            public double SellingQtyYM1 { get; set; }
            public double SellingQtyYM2 { get; set; }
            public double SellingQtyYM3 { get; set; }
            public double SellingQtyYM4 { get; set; }
            public double SellingQtyYM5 { get; set; }
            public double SellingQtyYM6 { get; set; }
            public double SellingQtyYM7 { get; set; }
            public double SellingQtyYM8 { get; set; }
            public double SellingQtyYM9 { get; set; }
            public double SellingQtyYM10 { get; set; }
            public double SellingQtyYM11 { get; set; }
            public double SellingQtyYM12 { get; set; }
            /// <summary>
            /// SellingQtyTotal is its own property, not a sum of the twelve columns. Columns of 3,
            /// 0 and 5 with nine zeros add up to 8, but the property holds whatever was last
            /// assigned, so changing a column leaves the total stale.
            /// </summary>
            public double SellingQtyTotal { get; set; }
            public double StockOnHand { get; set; }
            public double StockOnOrder { get; set; }
            public double ROL { get; set; }
            public double ROQ1 { get; set; }
            public double ROQ2 { get; set; }
            public double ROQ3 { get; set; }
            public double ROQ4 { get; set; }
            public double ROQ5 { get; set; }
            public double ROQ6 { get; set; }
            public double ROQ12 { get; set; }
            public double OverStock { get; set; }
            /// <summary>
            /// Being doubles, these ratios can hold infinity or NaN, which is what double division
            /// by zero produces instead of throwing an exception.
            /// </summary>
            public double StockTurnRatio { get; set; }
            public double InventoryDaysRatio { get; set; }


        }
        /// <summary>
        /// One line of a stock transfer. Qty is a double, while IsAlias, IsSerialItem and IsCons
        /// default to false.
        /// </summary>
        public class StockTransferLine
        {
            public string ItemCode { get; set; }
            public string Barcode { get; set; }
            public string Description { get; set; }
            public double Qty { get; set; }
            public bool IsAlias { get; set; }
            public string Colour { get; set; }
            public string Size { get; set; }
            public string AliasItemcode { get; set; }
            /// <summary>
            /// SerialNumber is a single string, so a serial item line carries one serial number; it
            /// stays null on lines that never set it.
            /// </summary>
            public bool IsSerialItem { get; set; }
            public string SerialNumber { get; set; }

            //Consignment Stuff
            public bool IsCons { get; set; }
            /// <summary>
            /// Warehouse is a plain string and stays null until set.
            /// </summary>
            public string Warehouse { get; set; }
        }
    }
}
