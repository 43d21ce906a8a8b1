-- Main database (MelvinixData): the tables the data layer maps and the tables the library's SQL text names.

CREATE TABLE dbo.AuditTrail (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  ObjectID nvarchar(50) NULL,
  ActionType nvarchar(50) NULL,
  NewValue nvarchar(max) NULL,
  ObjectType nvarchar(50) NULL,
  OldValue nvarchar(max) NULL,
  DateAndTime datetime NULL,
  UserName nvarchar(255) NULL,
  Reason nvarchar(255) NULL,
  FunctionType nvarchar(50) NULL,
  ObjectName nvarchar(255) NULL
);
CREATE TABLE dbo.CCVHeader (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  CCVDate datetime NOT NULL DEFAULT GETDATE(),
  CCVNumber nvarchar(50) NULL,
  CCVType nvarchar(50) NULL,
  DISPNotePrinted bit NOT NULL DEFAULT 0,
  Inclusive float NULL,
  Processed bit NOT NULL DEFAULT 0,
  SupplierName nvarchar(255) NULL,
  SupplierNumber nvarchar(50) NULL,
  TransactionClosed bit NOT NULL DEFAULT 0,
  [User] nvarchar(50) NULL,
  GRVNumber nvarchar(50) NULL,
  IsConsignment bit NOT NULL DEFAULT 0
);
CREATE TABLE dbo.CCVLine (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  AliasItemcode nvarchar(50) NULL,
  CCVNumber nvarchar(50) NULL,
  PartNumber nvarchar(50) NULL,
  Description nvarchar(255) NULL,
  Quantity float NOT NULL DEFAULT 0,
  Total float NOT NULL DEFAULT 0,
  UnitPrice float NULL,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.Code (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  CodeType nvarchar(50) NULL,
  Code1 nvarchar(255) NULL
);
CREATE TABLE dbo.CodeLinksGT (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  InventoryGroup nvarchar(50) NULL,
  InventoryType nvarchar(50) NULL
);
CREATE TABLE dbo.CodeLinksTB (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  InventoryType nvarchar(50) NULL,
  InventoryBrand nvarchar(255) NULL
);
CREATE TABLE dbo.CodeLookup (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  CodeText nvarchar(255) NULL,
  CodeType nvarchar(50) NULL,
  Code1 nvarchar(255) NULL
);
CREATE TABLE dbo.ConsignmentTable (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  DocType nvarchar(50) NULL,
  PartNumber nvarchar(50) NULL,
  SupplierNumber nvarchar(50) NULL,
  TransDate datetime NULL,
  TransQty float NOT NULL DEFAULT 0,
  UnitCostPrice float NULL
);
CREATE TABLE dbo.CreditNoteHeader (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  CreditNoteNumber nvarchar(50) NULL,
  CreditNoteDate datetime NOT NULL DEFAULT GETDATE(),
  CustomerName nvarchar(255) NULL,
  InvoiceNumber nvarchar(50) NULL,
  Warehouse nvarchar(50) NULL,
  CustomerNumber nvarchar(50) NULL
);
CREATE TABLE dbo.CreditNoteLine (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  AliasItemcode nvarchar(50) NULL,
  CreditNoteNumber nvarchar(50) NULL,
  PartNumber nvarchar(50) NULL,
  Quantity float NULL,
  Unit_Price float NOT NULL DEFAULT 0,
  Description nvarchar(255) NULL,
  Warehouse nvarchar(50) NULL
);
CREATE TABLE dbo.Customer (
  BranchCode nvarchar(50) NULL,
  CustomerNumber nvarchar(50) NULL,
  IsActive bit NULL,
  IsInternational bit NULL,
  IsWholesale bit NULL,
  Alert bit NOT NULL DEFAULT 0,
  CustID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  CustomerName nvarchar(255) NULL,
  CustomertFirstName nvarchar(255) NULL,
  EmailAddress nvarchar(255) NULL,
  IdCoNo nvarchar(255) NULL,
  Initial nvarchar(255) NULL,
  TelCellNumber nvarchar(50) NULL,
  CustomerCode nvarchar(50) NULL,
  CoachId int NULL
);
CREATE TABLE dbo.CustomerEmailAddress (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  CustomerNumber nvarchar(50) NULL,
  Designation nvarchar(255) NULL,
  EmailAddres nvarchar(255) NULL
);
CREATE TABLE dbo.FAAction (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  FAAction nvarchar(255) NULL
);
CREATE TABLE dbo.FACalibre (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Calibre nvarchar(255) NULL,
  FirearmType nvarchar(50) NULL
);
CREATE TABLE dbo.FAModel (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Model nvarchar(255) NULL
);
CREATE TABLE dbo.FAType (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  FAType nvarchar(50) NULL
);
CREATE TABLE dbo.GRVHeader (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  DeliveryDate datetime NULL,
  Exclusive float NULL,
  GRVNumber nvarchar(50) NULL,
  Inclusive float NULL,
  IsPOPO bit NOT NULL DEFAULT 0,
  OrderNumber nvarchar(50) NULL,
  SupplierInvDate datetime NULL,
  SupplierName nvarchar(255) NULL,
  SupplierNumber nvarchar(50) NULL,
  [User] nvarchar(50) NULL,
  IsConsignment bit NULL,
  WarehouseShortName nvarchar(50) NULL
);
CREATE TABLE dbo.GRVLine (
  AliasItemcode nvarchar(50) NULL,
  Description nvarchar(255) NULL,
  DiscountedTotal float NULL,
  GRVNumber nvarchar(50) NULL,
  InventoryType nvarchar(50) NULL,
  IsAlias bit NOT NULL DEFAULT 0,
  PartNumber nvarchar(50) NULL,
  Qty float NULL,
  GLineID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Price float NULL,
  Warehouse nvarchar(50) NULL,
  Colour nvarchar(50) NULL,
  Discount float NULL,
  Size nvarchar(50) NULL,
  TAX float NOT NULL DEFAULT 0
);
CREATE TABLE dbo.InvColour (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Colour nvarchar(50) NULL,
  ColourDesc nvarchar(255) NULL
);
CREATE TABLE dbo.Inventory (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  AltBarcode nvarchar(50) NULL,
  Barcode nvarchar(50) NULL,
  ConsOHQty float NOT NULL DEFAULT 0,
  ConsOOQty float NULL,
  CreditCheckCustomerAccountCode nvarchar(50) NULL,
  DateFromWeb datetime NOT NULL DEFAULT GETDATE(),
  Description nvarchar(255) NULL,
  Discontinued bit NULL,
  InventoryCategory nvarchar(50) NULL,
  InventoryGroup nvarchar(50) NULL,
  InventoryType nvarchar(50) NULL,
  LastActionDate datetime NOT NULL DEFAULT GETDATE(),
  LastReceivedCost float NULL,
  LastReceivedDate datetime NULL,
  LastSellingDate datetime NULL,
  LotSize bit NULL,
  MasterAction bit NOT NULL DEFAULT 0,
  NonStockItem bit NULL,
  Notes nvarchar(max) NULL,
  OnHandQty float NULL,
  OnOrderQty float NULL,
  PartNumber nvarchar(50) NULL,
  StandardCost float NULL,
  UnitPrice float NULL,
  WebActive bit NULL,
  Serialised bit NULL,
  SpecialPrice float NULL,
  Units float NOT NULL DEFAULT 0,
  Deleted bit NOT NULL DEFAULT 0,
  InventoryDivision nvarchar(50) NULL
);
CREATE TABLE dbo.InventoryAlias (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Alias nvarchar(50) NULL,
  AliasBarcode nvarchar(50) NULL,
  AltCost float NOT NULL DEFAULT 0,
  AltSelling float NOT NULL DEFAULT 0,
  Colour nvarchar(50) NULL,
  ConsOnHandQty float NOT NULL DEFAULT 0,
  Itemcode nvarchar(50) NULL,
  LastReceivedDate datetime NOT NULL DEFAULT GETDATE(),
  LastSellingDate datetime NOT NULL DEFAULT GETDATE(),
  OnHandQty float NOT NULL DEFAULT 0,
  OnOrderQty float NOT NULL DEFAULT 0,
  Size nvarchar(50) NULL,
  SellingChanged bit NOT NULL DEFAULT 0
);
CREATE TABLE dbo.InventoryAliasWarehouse (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Alias nvarchar(50) NULL,
  ConsOnHandQty float NOT NULL DEFAULT 0,
  OnHandQty float NOT NULL DEFAULT 0,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.InventoryAltNumber (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  AltBarcode nvarchar(50) NULL,
  AltPartNumber nvarchar(50) NULL,
  PartNumber nvarchar(50) NULL
);
CREATE TABLE dbo.InventoryBackOrder (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  BONumber nvarchar(50) NULL,
  BODate datetime NOT NULL DEFAULT GETDATE(),
  CustomerName nvarchar(255) NULL,
  CustomerNumber nvarchar(50) NULL,
  OrderNumber nvarchar(50) NULL
);
CREATE TABLE dbo.InventoryBackOrderLine (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  BONumber nvarchar(50) NULL,
  PartNumber nvarchar(50) NULL,
  DeliverDate datetime NULL,
  ExpectedDate datetime NULL,
  GRVDate datetime NULL,
  GRVNumber nvarchar(50) NULL,
  InvoiceNumber nvarchar(50) NULL,
  OrderPlacedDate datetime NULL,
  ReceivedQty float NULL,
  RequiredQty float NULL
);
CREATE TABLE dbo.InventoryDetail (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PartNumber nvarchar(50) NULL
);
CREATE TABLE dbo.InventoryParameter (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  AllowMasterBranch bit NOT NULL DEFAULT 0,
  ICVFinalDate datetime NOT NULL DEFAULT GETDATE(),
  IgnoreICVMessage bit NOT NULL DEFAULT 0,
  InternalCostVariance bit NOT NULL DEFAULT 0,
  MasterConnectionString nvarchar(max) NULL,
  MasterDNSUrl nvarchar(255) NULL,
  UserFieldB1 bit NOT NULL DEFAULT 0,
  UserFieldC1 nvarchar(255) NULL,
  UserFieldC2 nvarchar(255) NULL,
  UserFieldF5 float NULL
);
CREATE TABLE dbo.InventorySerialNumber (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  CostPrice float NULL,
  GRVNumber nvarchar(50) NULL,
  ObjectReceived datetime NULL,
  Objecttype nvarchar(50) NULL,
  OrderNumber nvarchar(50) NULL,
  PartNumber nvarchar(50) NULL,
  SerialNumber nvarchar(50) NULL,
  Warehouse nvarchar(50) NULL,
  AlternateSerialNumber nvarchar(50) NULL,
  FARegID int NULL,
  TransStore bit NULL
);
CREATE TABLE dbo.InventoryTransaction (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  DateTime nvarchar(50) NULL,
  PartNumber nvarchar(50) NULL,
  Posted bit NOT NULL DEFAULT 0,
  QtyAfter float NULL,
  Quantity float NOT NULL DEFAULT 0,
  Reason nvarchar(255) NULL,
  TransactionNumber nvarchar(50) NULL,
  TransactionType nvarchar(50) NULL,
  UnitCostPrice float NULL,
  UnitSellingPrice float NULL,
  [User] nvarchar(50) NULL,
  Warehouse nvarchar(50) NULL
);
CREATE TABLE dbo.InventoryVarCost (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  ActualCost float NOT NULL DEFAULT 0,
  DateReceived datetime NULL,
  PartNumber nvarchar(50) NULL,
  Quantity decimal(18,4) NOT NULL DEFAULT 0
);
CREATE TABLE dbo.InventoryWarehouse (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  ConsOHQty float NOT NULL DEFAULT 0,
  OnHandQty float NULL,
  OnOrderQty float NULL,
  PartNumber nvarchar(50) NULL,
  WareHouse nvarchar(50) NULL,
  Active bit NULL,
  DateOHUpdated datetime NULL
);
CREATE TABLE dbo.InvoiceHeader (
  ClosedDate datetime NULL,
  CustomerNumber nvarchar(50) NULL,
  InvoiceNumber nvarchar(50) NULL,
  TransactionClosed bit NULL,
  Cancelled bit NULL,
  CustomerName nvarchar(255) NULL,
  Inclusive float NULL,
  InvID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  InvoiceDate datetime NULL,
  Salesman nvarchar(255) NULL,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.InvoiceLine (
  AliasItemcode nvarchar(50) NULL,
  CostPrice float NULL,
  Description nvarchar(255) NULL,
  InvoiceNumber nvarchar(50) NULL,
  PartNumber nvarchar(50) NULL,
  UnitPrice float NULL,
  CreditQty float NULL,
  ILineID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  LastReceivedCost float NULL,
  Quantity float NULL,
  Warehouse nvarchar(50) NULL,
  ConsQty float NULL,
  InvQty float NULL
);
CREATE TABLE dbo.InvSize (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Size nvarchar(50) NULL,
  SizeDescr nvarchar(255) NULL
);
CREATE TABLE dbo.Journal (
  Balance float NOT NULL DEFAULT 0,
  Client nvarchar(255) NULL,
  JournalDate datetime NULL,
  JournalKey int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Amount float NULL,
  IntAmount float NULL,
  JournalDesc nvarchar(255) NULL,
  Posted bit NULL,
  Reason nvarchar(255) NULL,
  RefInv nvarchar(255) NULL,
  Reference nvarchar(255) NULL
);
CREATE TABLE dbo.JournalLegal (
  Amount float NULL,
  Client nvarchar(255) NULL,
  JournalKey int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Balance float NULL,
  JournalDate datetime NULL,
  JournalDesc nvarchar(255) NULL,
  Posted bit NULL,
  Reason nvarchar(255) NULL,
  RefInv nvarchar(255) NULL,
  Reference nvarchar(255) NULL
);
CREATE TABLE dbo.OrderHeader (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Cancelled bit NOT NULL DEFAULT 0,
  Closed bit NOT NULL DEFAULT 0,
  Completed bit NOT NULL DEFAULT 0,
  EDDate datetime NOT NULL DEFAULT GETDATE(),
  Exclusive float NOT NULL DEFAULT 0,
  GRV bit NOT NULL DEFAULT 0,
  Inclusive float NOT NULL DEFAULT 0,
  OrderDate datetime NOT NULL DEFAULT GETDATE(),
  OrderNumber nvarchar(50) NULL,
  StockList nvarchar(255) NULL,
  SupplierName nvarchar(255) NULL,
  SupplierNumber nvarchar(50) NULL,
  [User] nvarchar(50) NULL,
  WarehouseShortName nvarchar(50) NULL
);
CREATE TABLE dbo.OrderLine (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  AliasItemcode nvarchar(50) NULL,
  OrderNumber nvarchar(50) NULL,
  PartNumber nvarchar(50) NULL,
  GRVQty float NULL,
  OnHandQty float NOT NULL DEFAULT 0,
  Price float NULL,
  Quantity float NULL,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.OrderLineBO (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PartNumber nvarchar(50) NULL
);
CREATE TABLE dbo.Parameter (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PerEndThis12 datetime NULL,
  PerStartLast01 datetime NULL,
  PerStartThis01 datetime NULL
);
CREATE TABLE dbo.Payment (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Receipt_Number nvarchar(50) NULL
);
CREATE TABLE dbo.QuoteLine (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PartNumber nvarchar(50) NULL,
  WareHouse nvarchar(50) NULL,
  QuoteNumber nvarchar(50) NULL
);
CREATE TABLE dbo.StockTake (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PartNumber nvarchar(50) NULL,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.StocktakeNotCounted (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PartNumber nvarchar(50) NULL,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.StockTakeQ (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  ScannedItemcode nvarchar(50) NULL,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.Supplier (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  IsBranch bit NULL,
  SupplierNumber nvarchar(50) NULL,
  AllowIncrementalPayments bit NOT NULL DEFAULT 0,
  EmailAddress nvarchar(255) NULL,
  AccountCode nvarchar(50) NULL,
  IsActive bit NOT NULL DEFAULT 0
);
CREATE TABLE dbo.SupplierInvoiceLines (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PartNumber nvarchar(50) NULL,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.SupplierJournal (
  Amount float NULL,
  JournalKey int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Supplier nvarchar(255) NULL,
  AccBalance float NULL,
  InvDate datetime NULL,
  JournalDesc nvarchar(255) NULL,
  JournalType nvarchar(50) NULL,
  Posted bit NULL,
  Reason nvarchar(255) NULL,
  RefInv nvarchar(255) NULL,
  Reference nvarchar(255) NULL
);
CREATE TABLE dbo.TransfersIBTHeader (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  IBTDate datetime NOT NULL DEFAULT GETDATE(),
  IBTNumber nvarchar(50) NULL,
  Processed bit NOT NULL DEFAULT 0,
  TransactionCancelled bit NOT NULL DEFAULT 0,
  CustomerName nvarchar(255) NULL,
  TransactionClosed bit NULL,
  CustomerNumber nvarchar(50) NULL
);
CREATE TABLE dbo.TransfersIBTLines (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  AliasItemcode nvarchar(50) NULL,
  IBTNumber nvarchar(50) NULL,
  PartNumber nvarchar(50) NULL,
  ConsTransQty float NULL,
  OHTransQty float NULL,
  Total float NULL,
  UnitCost float NULL,
  Warehouse nvarchar(50) NULL,
  Description nvarchar(255) NULL
);
CREATE TABLE dbo.UserEmail (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  UserEmail nvarchar(255) NULL,
  UserID int NOT NULL DEFAULT 0
);
CREATE TABLE dbo.Users (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Username nvarchar(50) NULL,
  DefaultWarehouse nvarchar(50) NULL
);
CREATE TABLE dbo.UserWarehouse (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [User] nvarchar(50) NULL,
  WarehouseShortName nvarchar(50) NULL
);
CREATE TABLE dbo.WareHouse (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  AccountNumber nvarchar(50) NULL,
  WarehouseShortName nvarchar(50) NULL,
  Alert bit NOT NULL DEFAULT 0
);
-- Tables only the library's own SQL text names
CREATE TABLE dbo.StockTransaction (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PartNumber nvarchar(50) NULL,
  DatePosted datetime NULL,
  ImportStampDateTime datetime NULL,
  Qty1 float NOT NULL DEFAULT 0,
  UnitCost float NOT NULL DEFAULT 0,
  TotalCost float NOT NULL DEFAULT 0,
  TaxInvoiceNumber nvarchar(50) NULL,
  YourOrderNumber nvarchar(50) NULL,
  ReferenceNumber nvarchar(50) NULL,
  TransactionDocumentType nvarchar(50) NULL,
  TransactionDocumentSubType nvarchar(50) NULL,
  IsActive bit NOT NULL DEFAULT 0,
  Consignment bit NOT NULL DEFAULT 0
);
CREATE TABLE dbo.PurchaseOrderHead (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  OrderNumber nvarchar(50) NULL,
  AccountCode nvarchar(50) NULL,
  IsCanceled bit NOT NULL DEFAULT 0,
  IsActive bit NOT NULL DEFAULT 0,
  IsCompleted bit NOT NULL DEFAULT 0
);
CREATE TABLE dbo.FinanceSale (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  DocNumber nvarchar(50) NULL,
  CustomerCode nvarchar(50) NULL,
  RepCode nvarchar(50) NULL,
  MarkedAsDeleted bit NOT NULL DEFAULT 0
);
CREATE TABLE dbo.FinanceCredit (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  DocNumber nvarchar(50) NULL,
  CustomerCode nvarchar(50) NULL,
  RepCode nvarchar(50) NULL,
  MarkedAsDeleted bit NOT NULL DEFAULT 0
);
CREATE TABLE dbo.Coach (
  CoachId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  CoachName nvarchar(255) NULL
);
CREATE TABLE dbo.Rep (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  RepCode nvarchar(50) NULL,
  DriverCodeSalesRepCode nvarchar(50) NULL
);
CREATE TABLE dbo.UsersNew (
  UserID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  EMail nvarchar(255) NULL,
  DefaultWarehouse nvarchar(50) NULL
);
CREATE TABLE dbo.CCVSerials (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.Consignments (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.CreditExchangeCreditLine (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.CreditExchangeHeader (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.CreditExchangeInvoiceLine (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.CreditNoteSerials (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.CustConsignments (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.IBTHeader (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.InventoryAssemblies (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.InventorySerialTransfer (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.InvoiceSerials (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.JobCard (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  WareHouse nvarchar(50) NULL,
  JobNumber nvarchar(50) NULL,
  CustomerNumber nvarchar(50) NULL,
  [DateTime] datetime NULL,
  JobCardType nvarchar(50) NULL,
  BillType nvarchar(50) NULL,
  JobCardStatus nvarchar(50) NULL,
  Status nvarchar(50) NULL
);
CREATE TABLE dbo.QuoteHeader (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  WareHouse nvarchar(50) NULL,
  QuoteNumber nvarchar(50) NULL,
  CustomerNumber nvarchar(50) NULL,
  QuoteDate datetime NULL
);
CREATE TABLE dbo.SerialTransaction (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.StockTakeT (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.StockTakeTransfer (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.TransferRequestLines (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  WareHouse nvarchar(50) NULL
);
CREATE TABLE dbo.TransfersIBTSerialNumbers (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  WareHouse nvarchar(50) NULL
);

GO

-- Model views
CREATE VIEW dbo.InventoryBarcodeDuplicates AS
SELECT Barcode FROM dbo.Inventory WHERE Barcode <> '' GROUP BY Barcode HAVING COUNT(*) > 1;
GO
CREATE VIEW dbo.InventoryPartNumberDuplicates AS
SELECT PartNumber FROM dbo.Inventory GROUP BY PartNumber HAVING COUNT(*) > 1;
GO
CREATE VIEW dbo.FindduplicatesforInventoryAlias AS
SELECT AliasBarcode FROM dbo.InventoryAlias WHERE AliasBarcode <> '' GROUP BY AliasBarcode HAVING COUNT(*) > 1;
GO
CREATE VIEW dbo.InventoryLookup AS
SELECT PartNumber, Description, Barcode, InventoryDivision, Deleted, CAST(ISNULL(Discontinued, 0) AS int) AS Discontinued FROM dbo.Inventory;
GO
CREATE VIEW dbo.InventorySize AS
SELECT Size, SizeDescr AS SizeDesc FROM dbo.InvSize;
GO
CREATE VIEW dbo.SupplierJournalStatementFinal AS
SELECT Supplier, InvDate AS SuppInvDate, JournalDesc, Reference AS REF,
    CASE WHEN Amount > 0 THEN Amount ELSE 0 END AS DBAmount,
    CASE WHEN Amount < 0 THEN -Amount ELSE 0 END AS CRAmount
FROM dbo.SupplierJournal;
GO

-- History views
CREATE TABLE dbo.CustomerCommunication (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  CustomerNumber nvarchar(50) NULL,
  CommDate datetime NULL
);
CREATE TABLE dbo.Tasks (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  CustSupNum nvarchar(60) NULL,
  [DateTime] datetime NULL
);
CREATE TABLE dbo.TrainingCourse (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  CustomerNumber nvarchar(50) NULL,
  TCDate datetime NULL
);
CREATE TABLE dbo.LegalyArmed (
  CaseNumber nvarchar(50) NOT NULL PRIMARY KEY,
  CustomerNumber nvarchar(50) NULL,
  Status nvarchar(50) NULL,
  Type nvarchar(50) NULL,
  InvoiceNumber nvarchar(50) NULL,
  OpenedBy nvarchar(50) NULL,
  DateOpened datetime NULL,
  TargetDate datetime NULL,
  StatusDate datetime NULL,
  DateClosed datetime NULL,
  Opened bit NOT NULL DEFAULT 0,
  Motivate bit NOT NULL DEFAULT 0,
  WIP bit NOT NULL DEFAULT 0,
  Closed bit NOT NULL DEFAULT 0
);
CREATE TABLE dbo.LegallyArmedLine (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  CaseNumber nvarchar(50) NULL,
  AppType nvarchar(50) NULL,
  Description nvarchar(255) NULL,
  FAType nvarchar(50) NULL,
  Total float NOT NULL DEFAULT 0
);
CREATE TABLE dbo.JobCardFirearm (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  JobNumber nvarchar(50) NULL,
  SerialNumber nvarchar(50) NULL,
  Model nvarchar(50) NULL,
  ProductType nvarchar(50) NULL
);
CREATE TABLE dbo.JobCardGeneralRepair (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  JobNumber nvarchar(50) NULL,
  ItemDescription nvarchar(255) NULL
);
GO
CREATE VIEW dbo.CustQuoteHist AS
SELECT l.ID, h.CustomerNumber, h.QuoteDate FROM dbo.QuoteLine l JOIN dbo.QuoteHeader h ON h.QuoteNumber = l.QuoteNumber;
GO
CREATE VIEW dbo.CustInvoiceHist AS
SELECT l.ILineID AS ID, h.CustomerNumber, h.ClosedDate FROM dbo.InvoiceLine l JOIN dbo.InvoiceHeader h ON h.InvoiceNumber = l.InvoiceNumber;
GO
CREATE VIEW dbo.CustCreditNoteHist AS
SELECT l.ID, h.CustomerNumber, h.CreditNoteDate FROM dbo.CreditNoteLine l JOIN dbo.CreditNoteHeader h ON h.CreditNoteNumber = l.CreditNoteNumber;
GO
CREATE VIEW dbo.CustBackOrderHist AS
SELECT l.ID, h.CustomerNumber, h.BODate FROM dbo.InventoryBackOrderLine l JOIN dbo.InventoryBackOrder h ON h.BONumber = l.BONumber;
GO
CREATE VIEW dbo.TransfersIBTHeaderHist AS
SELECT ID, CustomerNumber, IBTDate FROM dbo.TransfersIBTHeader;
GO
CREATE VIEW dbo.CustomerCommunicationHist AS
SELECT ID, CustomerNumber, CommDate FROM dbo.CustomerCommunication;
GO
CREATE VIEW dbo.TaskHistory AS
SELECT ID, CustSupNum, [DateTime] FROM dbo.Tasks;
GO
CREATE VIEW dbo.TrainingHistory AS
SELECT ID, CustomerNumber, TCDate FROM dbo.TrainingCourse;
GO
CREATE VIEW dbo.JobCardHist AS
SELECT JobNumber, CustomerNumber, [DateTime], JobCardType, BillType, JobCardStatus, Status FROM dbo.JobCard;
GO
