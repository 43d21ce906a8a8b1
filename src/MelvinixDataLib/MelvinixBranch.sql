-- Branch database (MelvinixBranch): the tables DashBoardDataContext maps.

CREATE TABLE dbo.BranchInventoryWG (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  BranchID int NOT NULL DEFAULT 0,
  ItemCode nvarchar(50) NULL
);
CREATE TABLE dbo.BranchSaleWG (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  BranchID int NOT NULL DEFAULT 0,
  ItemCode nvarchar(50) NULL,
  InvoiceDate datetime NULL
);
CREATE TABLE dbo.BranchCreditWG (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  BranchID int NOT NULL DEFAULT 0,
  ItemCode nvarchar(50) NULL,
  CreditNoteDate datetime NULL
);
CREATE TABLE dbo.BranchGRVWG (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  BranchID int NOT NULL DEFAULT 0,
  ItemCode nvarchar(50) NULL,
  GRVDate datetime NULL
);
CREATE TABLE dbo.InventoryWG (
  ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  ItemCode nvarchar(50) NULL
);
