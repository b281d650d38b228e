-- Views.sql: the views the library reads as entity sets (ViewMeatControl, vwVenduto,
-- vwItemWithCategory, vwMovimento), in plain SQL that SQL Server (2016 SP1 or later) and the
-- SQLite stand-in both accept. Run it on the library's database after the EF tables exist; the
-- stand-in runs it itself. It can be run again: each view is dropped and created. Each statement
-- ends with a line holding only GO.
--
-- Dates are .NET ticks (100 ns since 0001-01-01) in bigint columns; a view's date column is
-- DATETIMEFROMPARTS(1900, 1, 1, 0, 0, 0, 0) plus the days since then (599266080000000000 ticks,
-- 693595 days). Types are the numbers the library stores: DocumentType 12 = SellCashBarrier,
-- 2 = CustomerDeliveryNote, 1 = CustomerInvoice; DocumentLineType 52 = Item.

DROP VIEW IF EXISTS ViewMeatControl
GO

-- Meat traceability rows with their document, supplier and warehouse (IDbViews.GetViewMeatControls).
CREATE VIEW ViewMeatControl AS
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
FROM MeatControl m
INNER JOIN Documents d ON d.ID = m.DocumentId
LEFT JOIN Suppliers s ON s.ID = d.SupplierId
LEFT JOIN Warehouses w ON w.ID = d.WarehouseId
GO

DROP VIEW IF EXISTS vwVenduto
GO

-- Sold quantity per item line of the cash sales: the lines GetStatistics counts. Registration
-- is the ticket time, or the document date when the line has none.
CREATE VIEW vwVenduto AS
SELECT DL.ID AS ID,
       I.ItemCode AS ItemCode,
       I.Description AS Description,
       DL.Quantity AS Quantity,
       DATETIMEFROMPARTS(1900, 1, 1, 0, 0, 0, 0)
           + CAST(COALESCE(DL.DateTimeTicket, D.Date) - 599266080000000000 AS float) / 864000000000 AS Registration
FROM DocumentLines DL
INNER JOIN Documents D ON D.ID = DL.DocumentId
INNER JOIN Items I ON I.ID = DL.ItemId
WHERE D.Type = 12 AND DL.LineType = 52
GO

DROP VIEW IF EXISTS vwItemWithCategory
GO

-- Sold item lines of cash sales, customer delivery notes and customer invoices with their
-- category, department, VAT, variant and payment (the sold item report). Registration is the
-- day and Time the time of the ticket (of the document date when the line has no ticket time);
-- DateMovement is the document date; Device is the cash register's number; PaymentMethod the
-- document's payment type ID; Supplier the item's first supplier reference; a negative quantity
-- is a return. The model keeps no VAT nature and no menu display order: VatNat and
-- RestaurantMenuCategoryDisplayOrder are NULL.
CREATE VIEW vwItemWithCategory AS
SELECT DL.ID AS ID,
       DATETIMEFROMPARTS(1900, 1, 1, 0, 0, 0, 0)
           + CAST(COALESCE(DL.DateTimeTicket, D.Date) / 864000000000 - 693595 AS int) AS Registration,
       CAST(DATETIMEFROMPARTS(1900, 1, 1, 0, 0, 0, 0)
           + CAST(COALESCE(DL.DateTimeTicket, D.Date) % 864000000000 AS float) / 864000000000 AS time(7)) AS Time,
       DATETIMEFROMPARTS(1900, 1, 1, 0, 0, 0, 0)
           + CAST(D.Date - 599266080000000000 AS float) / 864000000000 AS DateMovement,
       CAST(CB.CashCode AS nvarchar(20)) AS Device,
       DL.CashId AS CashBarrier,
       CAST(CASE WHEN DL.Quantity < 0 THEN 1 ELSE 0 END AS bit) AS IsReturn,
       I.ID AS ItemId,
       I.ItemCode AS ItemCode,
       I.Description AS Description,
       I.Department AS ItemDepartment,
       Dep.Department AS Department,
       I.Category AS Categories,
       (SELECT SR.Supplier FROM SuppliersReference SR
        WHERE SR.ID = (SELECT MIN(S2.ID) FROM SuppliersReference S2 WHERE S2.Item = I.ID)) AS Supplier,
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
FROM DocumentLines DL
INNER JOIN Documents D ON D.ID = DL.DocumentId
INNER JOIN Items I ON I.ID = DL.ItemId
LEFT JOIN Departments Dep ON Dep.ID = I.Department
LEFT JOIN VAT V ON V.ID = I.VAT
LEFT JOIN ItemVariant IV ON IV.ID = DL.Variant1
LEFT JOIN CashBarrier CB ON CB.ID = DL.CashId
WHERE D.Type IN (12, 2, 1) AND DL.LineType = 52
GO

DROP VIEW IF EXISTS vwMovimento
GO

-- Item ledger entries with their document, line, warehouse and stock (the item movement
-- report). Data is the entry date and Registration the document date; REASON the entry type
-- (EntryType value); DOCUMENT the document code; RIFERIMENTO the document's supplier or
-- customer; CostCenter the warehouse; ASSET the lot; VALORE the line's unit price times the
-- entry quantity; RIMANENZA the warehouse stock of the item and DISPONIBILITA what is left of the
-- lot; Updated whether the entry is processed. The model keeps no VAT nature and no cash total
-- link: VatNat and OnBarrierTotal are NULL.
CREATE VIEW vwMovimento AS
SELECT L.ID AS MOVID,
       DATETIMEFROMPARTS(1900, 1, 1, 0, 0, 0, 0)
           + CAST(L.EntryDate - 599266080000000000 AS float) / 864000000000 AS Data,
       L.DocumentId AS IDDOC,
       CAST(L.EntryType AS nvarchar(10)) AS REASON,
       D.Code AS DOCUMENT,
       COALESCE(S.Society, C.Customer) AS RIFERIMENTO,
       I.ID AS ItemID,
       I.ItemCode AS ItemCode,
       I.Description AS Description,
       W.Warehouse AS CostCenter,
       L.Lot AS ASSET,
       COALESCE(DL.PriceUnit, 0) * L.Quantity AS VALORE,
       (SELECT CAST(SUM(ST.Quantity) AS decimal(18, 4)) FROM ItemStocks ST
        WHERE ST.ItemId = L.ItemId AND ST.WarehouseId = L.WarehouseId) AS RIMANENZA,
       (SELECT Z.QuantityRemains FROM ItemLotsAndExpirations Z
        WHERE Z.ID = (SELECT MIN(Z2.ID) FROM ItemLotsAndExpirations Z2
                      WHERE Z2.ItemId = L.ItemId AND Z2.WarehouseId = L.WarehouseId AND Z2.Lot = L.Lot)) AS DISPONIBILITA,
       L.Quantity AS QTA,
       DATETIMEFROMPARTS(1900, 1, 1, 0, 0, 0, 0)
           + CAST(D.Date - 599266080000000000 AS float) / 864000000000 AS Registration,
       L.Processed AS Updated,
       V.VatCode AS VatCode,
       CAST(NULL AS nvarchar(10)) AS VatNat,
       CAST(COALESCE(DL.PriceUnit, 0) AS decimal(18, 4)) AS Price,
       CAST(NULL AS decimal(18, 4)) AS OnBarrierTotal
FROM ItemLeadgerEntry L
INNER JOIN Items I ON I.ID = L.ItemId
LEFT JOIN Documents D ON D.ID = L.DocumentId
LEFT JOIN DocumentLines DL ON DL.ID = L.DocumentLineId
LEFT JOIN Suppliers S ON S.ID = D.SupplierId
LEFT JOIN Customers C ON C.ID = D.CustomerId
LEFT JOIN Warehouses W ON W.ID = L.WarehouseId
LEFT JOIN VAT V ON V.ID = I.VAT
GO
