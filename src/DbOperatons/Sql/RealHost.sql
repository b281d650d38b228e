-- RealHost.sql: the objects the library needs on a real Microsoft SQL Server besides the tables
-- of its EF model (DatabaseEntities), which this script does not create. They are what the
-- hand-written T-SQL of the library reads and writes: the tick/date functions, the tables of the
-- alerts and of the AI readings and questions, and the views read as entity sets. Run it on the
-- library's database after the EF tables exist (SQL Server 2016 SP1 or later, for CREATE OR
-- ALTER and DATEDIFF_BIG). It can be run again: existing tables are kept, missing columns are
-- added, functions and views are replaced.
--
-- Dates are stored as .NET ticks (100 ns since 0001-01-01) in bigint columns. Line and document
-- types are the numbers of Common.Enum.DocumentLineType and DocumentType, as the library stores
-- them: DocumentType 12 = SellCashBarrier, 2 = CustomerDeliveryNote, 1 = CustomerInvoice;
-- DocumentLineType 2 = Item.

SET ANSI_NULLS ON;
SET QUOTED_IDENTIFIER ON;
GO

-- Ticks of a date, for D.Date >= dbo.ToTicks('20260310') in the statistics queries: a
-- 'yyyyMMdd' text converts to datetime2 on the call.
CREATE OR ALTER FUNCTION dbo.ToTicks (@value datetime2(7))
RETURNS bigint
WITH SCHEMABINDING
AS
BEGIN
    RETURN DATEDIFF_BIG(DAY, CAST('00010101' AS datetime2(7)), @value) * CAST(864000000000 AS bigint)
        + DATEDIFF_BIG(NANOSECOND, CAST(CAST(@value AS date) AS datetime2(7)), @value) / 100;
END;
GO

-- The date and time of a tick count (NULL for NULL), for YEAR(), DATEPART() and the views.
CREATE OR ALTER FUNCTION dbo.ToDateTime (@ticks bigint)
RETURNS datetime2(7)
WITH SCHEMABINDING
AS
BEGIN
    RETURN DATEADD(NANOSECOND, CAST(@ticks % 10000000 AS int) * 100,
        DATEADD(SECOND, CAST((@ticks % CAST(864000000000 AS bigint)) / 10000000 AS int),
        DATEADD(DAY, CAST(@ticks / CAST(864000000000 AS bigint) AS int), CAST('00010101' AS datetime2(7)))));
END;
GO

-- Per-user state of each kind of alert (IDbAvvisi): AlertKey is the TipoAvviso name; the times
-- are ticks. ReadKeys holds the read cases as "3_5,9" (ranges and single IDs).
IF OBJECT_ID(N'dbo.UserAlerts', N'U') IS NULL
    CREATE TABLE dbo.UserAlerts
    (
        UserId bigint NOT NULL,
        AlertKey varchar(60) NOT NULL,
        SnoozedUntil bigint NULL,
        LastShown bigint NULL,
        ReadKeys varchar(max) NULL,
        ReadAt bigint NULL,
        UpdateDate bigint NOT NULL,
        CONSTRAINT PK_UserAlerts PRIMARY KEY (UserId, AlertKey)
    );
GO
IF COL_LENGTH('dbo.UserAlerts', 'ReadKeys') IS NULL
    ALTER TABLE dbo.UserAlerts ADD ReadKeys varchar(max) NULL;
IF COL_LENGTH('dbo.UserAlerts', 'ReadAt') IS NULL
    ALTER TABLE dbo.UserAlerts ADD ReadAt bigint NULL;
GO

-- Document readings of the AI service (IDbLettureIa.AddLetturaIa / GetLettureIa), read back with
-- SqlQuery<LetturaIaModel>: each column has the type of its model property (double = float,
-- decimal = decimal, Guid = uniqueidentifier) and the length of its insert parameter.
IF OBJECT_ID(N'dbo.AiDocumentReadings', N'U') IS NULL
    CREATE TABLE dbo.AiDocumentReadings
    (
        ID bigint IDENTITY(1, 1) NOT NULL CONSTRAINT PK_AiDocumentReadings PRIMARY KEY,
        ReadingDate datetime NOT NULL,
        UserName nvarchar(100) NULL,
        Context nvarchar(20) NULL,
        Files nvarchar(1000) NULL,
        Pages int NULL,
        Success bit NOT NULL,
        Message nvarchar(400) NULL,
        DocumentType nvarchar(40) NULL,
        SupplierName nvarchar(200) NULL,
        SupplierVat nvarchar(30) NULL,
        DocumentNumber nvarchar(60) NULL,
        DocumentDate nvarchar(20) NULL,
        Lines int NULL,
        Model nvarchar(60) NULL,
        ServiceSeconds decimal(9, 1) NULL,
        TotalSeconds float NULL,
        CostEur float NULL,
        BalanceAfter decimal(12, 4) NULL,
        OperationId uniqueidentifier NULL
    );
GO
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_AiDocumentReadings_ReadingDate' AND object_id = OBJECT_ID(N'dbo.AiDocumentReadings'))
    CREATE INDEX IX_AiDocumentReadings_ReadingDate ON dbo.AiDocumentReadings (ReadingDate);
GO

-- Questions to the AI assistant (IDbLettureIa.AddDomandaAssistenteIa / GetDomandeAssistenteIa),
-- read back with SqlQuery<DomandaAssistenteIaModel>. A missing question is stored as ''.
IF OBJECT_ID(N'dbo.AiAssistantQuestions', N'U') IS NULL
    CREATE TABLE dbo.AiAssistantQuestions
    (
        ID bigint IDENTITY(1, 1) NOT NULL CONSTRAINT PK_AiAssistantQuestions PRIMARY KEY,
        QuestionDate datetime NOT NULL,
        UserName nvarchar(100) NULL,
        Question nvarchar(2000) NOT NULL,
        Answer nvarchar(max) NULL,
        Sources nvarchar(1000) NULL,
        Success bit NOT NULL,
        Message nvarchar(400) NULL,
        Model nvarchar(60) NULL,
        ServiceSeconds decimal(9, 1) NULL,
        TotalSeconds float NULL,
        CostEur float NULL,
        BalanceAfter decimal(12, 4) NULL,
        OperationId uniqueidentifier NULL
    );
GO
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_AiAssistantQuestions_QuestionDate' AND object_id = OBJECT_ID(N'dbo.AiAssistantQuestions'))
    CREATE INDEX IX_AiAssistantQuestions_QuestionDate ON dbo.AiAssistantQuestions (QuestionDate);
GO

-- Meat traceability rows with their document, supplier and warehouse (entity ViewMeatControl,
-- IDbViews.GetViewMeatControls); the same view as the stand-in's Views.sql.
CREATE OR ALTER VIEW dbo.ViewMeatControl AS
SELECT m.ID AS ID,
       m.BreedingCode AS BreedingCode,
       d.Code AS Code,
       d.Date AS Date,
       m.DateOfSlaughter AS DateOfSlaughter,
       m.DocumentId AS DocumentId,
       m.EarTag AS EarTag,
       m.Lot AS Lot,
       m.MeatType AS MeatType,
       m.ProductDescription AS ProductDescription,
       m.Quantity AS Quantity,
       m.Slaughterhouse AS Slaughterhouse,
       s.Society AS Society,
       COALESCE(d.SupplierId, 0) AS SupplierId,
       d.Type AS Type,
       w.Warehouse AS Warehouse,
       COALESCE(d.WarehouseId, 0) AS WarehouseId
FROM dbo.MeatControl m
INNER JOIN dbo.Documents d ON d.ID = m.DocumentId
LEFT JOIN dbo.Suppliers s ON s.ID = d.SupplierId
LEFT JOIN dbo.Warehouses w ON w.ID = d.WarehouseId;
GO

-- Sold quantity per item line of the cash sales (entity vwVenduto): the lines GetStatistics
-- counts. Registration is the ticket time, or the document date when the line has none.
CREATE OR ALTER VIEW dbo.vwVenduto AS
SELECT DL.ID AS ID,
       I.ItemCode AS ItemCode,
       I.Description AS Description,
       DL.Quantity AS Quantity,
       dbo.ToDateTime(ISNULL(DL.DateTimeTicket, D.Date)) AS Registration
FROM dbo.DocumentLines DL
INNER JOIN dbo.Documents D ON D.ID = DL.DocumentId
INNER JOIN dbo.Items I ON I.ID = DL.ItemId
WHERE D.Type = 12 AND DL.LineType = 2;
GO

-- Sold item lines of cash sales, customer delivery notes and customer invoices with their
-- category, department, VAT, variant and payment (entity vwItemWithCategory, the sold item
-- report). Registration is the day and Time the time of the ticket (the document date at 00:00
-- when the line has no ticket time); DateMovement is the document date; Device is the cash
-- register's number; PaymentMethod the document's payment type ID; Supplier the item's first
-- supplier reference; a negative quantity is a return. The model keeps no VAT nature and no menu
-- display order: VatNat and RestaurantMenuCategoryDisplayOrder are NULL.
CREATE OR ALTER VIEW dbo.vwItemWithCategory AS
SELECT DL.ID AS ID,
       CAST(CAST(X.Quando AS date) AS datetime2(7)) AS Registration,
       CAST(X.Quando AS time(7)) AS Time,
       dbo.ToDateTime(D.Date) AS DateMovement,
       CAST(CB.CashCode AS nvarchar(20)) AS Device,
       DL.CashId AS CashBarrier,
       CAST(CASE WHEN DL.Quantity < 0 THEN 1 ELSE 0 END AS bit) AS IsReturn,
       I.ID AS ItemId,
       I.ItemCode AS ItemCode,
       I.Description AS Description,
       I.Department AS ItemDepartment,
       Dep.Department AS Department,
       I.Category AS Categories,
       (SELECT TOP 1 SR.Supplier FROM dbo.SuppliersReference SR WHERE SR.Item = I.ID ORDER BY SR.ID) AS Supplier,
       CAST(D.PaymentType AS nvarchar(20)) AS PaymentMethod,
       V.VatCode AS VatCode,
       CAST(NULL AS nvarchar(10)) AS VatNat,
       CAST(DL.PriceUnit AS decimal(18, 4)) AS Price,
       DL.Variant1 AS ItemVid,
       IV.Description AS ItemVName,
       IV.Code AS ItemVCode,
       CAST(DL.TotalCost AS decimal(18, 4)) AS CostAmount,
       DL.TotalLine AS TotalAmount,
       CAST(DL.TotalLine - DL.TotalLineNoVat AS decimal(18, 4)) AS VatAmount,
       DL.Quantity AS Quantity,
       CAST(NULL AS int) AS RestaurantMenuCategoryDisplayOrder
FROM dbo.DocumentLines DL
INNER JOIN dbo.Documents D ON D.ID = DL.DocumentId
INNER JOIN dbo.Items I ON I.ID = DL.ItemId
LEFT JOIN dbo.Departments Dep ON Dep.ID = I.Department
LEFT JOIN dbo.VAT V ON V.ID = I.VAT
LEFT JOIN dbo.ItemVariant IV ON IV.ID = DL.Variant1
LEFT JOIN dbo.CashBarrier CB ON CB.ID = DL.CashId
CROSS APPLY (SELECT dbo.ToDateTime(ISNULL(DL.DateTimeTicket, D.Date)) AS Quando) X
WHERE D.Type IN (12, 2, 1) AND DL.LineType = 2;
GO

-- Item ledger entries with their document, line, warehouse and stock (entity vwMovimento, the
-- item movement report). Data is the entry date and Registration the document date; REASON the
-- entry type (EntryType value); DOCUMENT the document code; RIFERIMENTO the document's supplier or
-- customer; CostCenter the warehouse; ASSET the lot; VALORE the line's unit price times the entry
-- quantity; RIMANENZA the warehouse stock of the item and DISPONIBILITA what is left of the lot;
-- Updated whether the entry is processed. The model keeps no VAT nature and no cash total link:
-- VatNat and OnBarrierTotal are NULL.
CREATE OR ALTER VIEW dbo.vwMovimento AS
SELECT L.ID AS MOVID,
       dbo.ToDateTime(L.EntryDate) AS Data,
       L.DocumentId AS IDDOC,
       CAST(L.EntryType AS nvarchar(10)) AS REASON,
       D.Code AS DOCUMENT,
       ISNULL(S.Society, C.Customer) AS RIFERIMENTO,
       I.ID AS ItemID,
       I.ItemCode AS ItemCode,
       I.Description AS Description,
       W.Warehouse AS CostCenter,
       L.Lot AS ASSET,
       ISNULL(DL.PriceUnit, 0) * L.Quantity AS VALORE,
       CAST(ST.Quantity AS decimal(18, 4)) AS RIMANENZA,
       LT.QuantityRemains AS DISPONIBILITA,
       L.Quantity AS QTA,
       dbo.ToDateTime(D.Date) AS Registration,
       L.Processed AS Updated,
       V.VatCode AS VatCode,
       CAST(NULL AS nvarchar(10)) AS VatNat,
       CAST(ISNULL(DL.PriceUnit, 0) AS decimal(18, 4)) AS Price,
       CAST(NULL AS decimal(18, 4)) AS OnBarrierTotal
FROM dbo.ItemLeadgerEntry L
INNER JOIN dbo.Items I ON I.ID = L.ItemId
LEFT JOIN dbo.Documents D ON D.ID = L.DocumentId
LEFT JOIN dbo.DocumentLines DL ON DL.ID = L.DocumentLineId
LEFT JOIN dbo.Suppliers S ON S.ID = D.SupplierId
LEFT JOIN dbo.Customers C ON C.ID = D.CustomerId
LEFT JOIN dbo.Warehouses W ON W.ID = L.WarehouseId
LEFT JOIN dbo.VAT V ON V.ID = I.VAT
LEFT JOIN dbo.ItemStocks ST ON ST.ItemId = L.ItemId AND ST.WarehouseId = L.WarehouseId
OUTER APPLY (SELECT TOP 1 Z.QuantityRemains FROM dbo.ItemLotsAndExpirations Z
             WHERE Z.ItemId = L.ItemId AND Z.WarehouseId = L.WarehouseId AND Z.Lot = L.Lot ORDER BY Z.ID) LT;
GO
