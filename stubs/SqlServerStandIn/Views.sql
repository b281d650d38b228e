-- Views the library reads, created by the SQL Server stand-in after the tables, in place of the
-- tables of the same name. Plain SQL that SQLite and SQL Server both accept. Each statement ends
-- with a line holding only GO.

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
