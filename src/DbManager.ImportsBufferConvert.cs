/*
 * Turns rows of the ImportsBuffer table into typed import models and builds the query filter used
 * to select them. getImportBufferFilter folds each set field of an ImportModelFilter into one
 * expression through DBUtility.AndAlso, and getImportModelsDistinctCount runs that expression to
 * count groups of import type and document number. getImportBuffer picks a model subclass from the
 * row's import type, fills the shared fields through getImportModelBase first, then copies the
 * type-specific columns. For item rows it also reads the current price and last cost, using the
 * default price group and warehouse from the server config, which the id-based overload loads
 * before delegating.
 */
using System.Linq.Expressions;
using DbManager.DbOperatons;
using System.Collections.Generic;
using System;
using System.Data.Entity;
using System.Linq;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using Common.Model.Imports;
using DbManager.Interfaces;
using MySqlConnector;
using System.Data.SqlClient;
using Common;
using Common.Enum;
using DbManager.DbOperatons;
using StandardHelper;

namespace DbManager
{
    public partial class DbManager
    {
        #region DataConvert

        /// <summary>
        /// Builds the predicate step by step: each optional filter field that is set adds one more
        /// condition joined by AND, and unset fields add nothing. Captured locals such as
        /// _importStates and the tick values are read when the query runs against the ImportsBuffer
        /// set.
        /// </summary>
        private Expression<Func<ImportsBuffer, bool>> getImportBufferFilter(DatabaseEntities db, ImportModelFilter filter)
        {
            // Filter states are enum values turned into ints to match the int ImportState column;
            // a null or empty array leaves _importStates null, so no state condition is added.
            int[] _importStates = null;
            if (filter.ImportState != null && filter.ImportState.Length != 0)
                _importStates = filter.ImportState.Cast<int>().ToArray();

            // Seed predicate so AndAlso always has a left side to join onto; rows with an ID of 0
            // or below never match.
            Expression<Func<ImportsBuffer, bool>> _where = l => l.ID > 0;

            // Anagrafiche also matches rows whose stored type is 6 or 3, so one query returns
            // those together; any other type matches only its own value.
            if (filter.ImportType != ImportType.Anagrafiche)
                _where = DBUtility.AndAlso(_where, l => l.ImportType == (int)filter.ImportType, false);
            else
                _where = DBUtility.AndAlso(_where, l => l.ImportType == (int)filter.ImportType || l.ImportType == 6 || l.ImportType == 3, false);

            if (_importStates != null)
                _where = DBUtility.AndAlso(_where, l => _importStates.Contains(l.ImportState), false);

            // Barcode is compared exactly as given, without the ToLower applied to the text
            // filters below.
            if (!filter.Barcode.IsNullOrEmpties())
                _where = DBUtility.AndAlso(_where, l => l.Barcode == filter.Barcode, false);

            if (filter.DateDoc.HasValue)
            {
                // Matches rows whose DateDocument ticks equal midnight of the chosen day exactly;
                // the filter's time of day is dropped.
                long _dateDoc = filter.DateDoc.Value.Date.Ticks;
                _where = DBUtility.AndAlso(_where, l => l.DateDocument == _dateDoc, false);
            }

            if (!filter.Description.IsNullOrEmpties())
                _where = DBUtility.AndAlso(_where, l => l.Description.ToLower().Contains(filter.Description.ToLower()), false);

            if (!filter.DocumentCode.IsNullOrEmpties())
                _where = DBUtility.AndAlso(_where, l => l.DocumentNumber.ToLower() == filter.DocumentCode.ToLower(), false);

            if (!filter.ItemCode.IsNullOrEmpties())
                _where = DBUtility.AndAlso(_where, l => l.Reference.ToLower() == filter.ItemCode.ToLower(), false);

            if (filter.FromImport.HasValue)
            {
                // Both import bounds are cut to midnight and are inclusive of their whole day. A
                // ToImport of 10 March at 15:00 keeps rows before 11 March 00:00 in ticks.
                long _fromDate = filter.FromImport.Value.Date.Ticks;
                _where = DBUtility.AndAlso(_where, l => l.DateImport >= _fromDate, false);
            }

            if (filter.ToImport.HasValue)
            {
                long _toDate = filter.ToImport.Value.Date.AddDays(1).Ticks;
                _where = DBUtility.AndAlso(_where, l => l.DateImport < _toDate, false);
            }

            if (!filter.PromoCode.IsNullOrEmpties())
                _where = DBUtility.AndAlso(_where, l => l.PromoCode.ToLower() == filter.PromoCode.ToLower(), false);

            // PromoType is compared through its int value, as the column stores it.
            if (filter.PromoType.HasValue)
                _where = DBUtility.AndAlso(_where, l => l.PromoType == (int)filter.PromoType, false);

            // Once a department list is given, rows without a department are excluded; with no
            // list, department is not checked at all.
            if (filter.Departments != null && filter.Departments.Length != 0)
                _where = DBUtility.AndAlso(_where, l => l.Department.HasValue && filter.Departments.Contains(l.Department), false);

            // The expression is only built here; callers run it with Where on db.ImportsBuffer.
            return _where;
        }

        /// <summary>
        /// Returns null for a null row and for import types that no case maps. Columns read with
        /// .Value must be filled for the row's type, otherwise InvalidOperationException is thrown;
        /// columns read with ?? get defaults instead.
        /// </summary>
        private ImportModel getImportBuffer(DatabaseEntities db, ImportsBuffer importsBuffer, ServerConfig serverConfig)
        {
            if (importsBuffer == null) return null;

            var _importType = importsBuffer.ImportType.ToEnum<ImportType>();
            switch (_importType)
            {
                case ImportType.Anagrafiche:
                    // getImportModelBase returns the same instance it was given, so the cast back
                    // to the subclass holds.
                    ImportItemModel itemModel = getImportModelBase(new ImportItemModel(), importsBuffer) as ImportItemModel;
                    itemModel.SupplierId = importsBuffer.SupplierId;
                    itemModel.Reference = importsBuffer.Reference;
                    itemModel.Description = importsBuffer.Description;
                    itemModel.DescriptionShort = importsBuffer.DescriptionShort;
                    itemModel.UM = importsBuffer.UM.Value.ToEnum<UMs>();
                    itemModel.Price = importsBuffer.Price.Value;
                    itemModel.PxC = importsBuffer.PxC.Value;
                    // Missing CxS and SxP default to 1, and the weight and dimension columns below
                    // default to 0.
                    itemModel.CxS = importsBuffer.CxS ?? 1;
                    itemModel.SxP = importsBuffer.SxP ?? 1;
                    itemModel.VatValue = importsBuffer.VatValue.Value;
                    itemModel.Brand = importsBuffer.Brand;
                    itemModel.Category = importsBuffer.Category;
                    itemModel.MainCategory = importsBuffer.MainCategory;
                    itemModel.Department = importsBuffer.Department;
                    itemModel.Ingredients1 = importsBuffer.Ingredients1;
                    itemModel.Ingredients2 = importsBuffer.Ingredients2;
                    itemModel.Ingredients3 = importsBuffer.Ingredients3;
                    itemModel.CategoryItem = importsBuffer.CategoryItem;
                    itemModel.CaliberItem = importsBuffer.CaliberItem;
                    itemModel.OriginItem = importsBuffer.OriginItem;
                    itemModel.Weight = importsBuffer.Weight ?? 0;
                    itemModel.Volume = importsBuffer.Volume ?? 0;
                    itemModel.Height = importsBuffer.Height ?? 0;
                    itemModel.Thickness = importsBuffer.Thickness ?? 0;
                    itemModel.Length = importsBuffer.Length ?? 0;
                    // A missing or unmapped item state becomes the default value of ItemsState.
                    itemModel.ItemState = importsBuffer.ItemState.ToEnumOrNull<ItemsState>().GetValueOrDefault();
                    // Current price for the same item code in the server's default price group,
                    // read without change tracking; when no price row exists the result is null
                    // and OldPrice keeps its initial value.
                    double? _oldPrice = db.PriceTable.AsNoTracking().Where(w => w.PriceGroupID == serverConfig.DefaultPriceGroup && w.Items.ItemCode == importsBuffer.Reference).Select(s => s.Price).FirstOrDefault();
                    if (_oldPrice.HasValue)
                        itemModel.OldPrice = _oldPrice;
                    // Last cost of the item in the server's default warehouse, read the same way;
                    // no cost row leaves LastCost as it was.
                    double? _lastCost = db.ItemsCost.AsNoTracking().Where(w => w.WarehouseId == serverConfig.DefaultWarehouse && w.Items.ItemCode == importsBuffer.Reference).Select(s => s.LastCost).FirstOrDefault();
                    if (_lastCost.HasValue)
                        itemModel.LastCost = _lastCost;
                    return itemModel;
                case ImportType.Barcode:
                    ImportBarcodeModel barcodeModel = getImportModelBase(new ImportBarcodeModel(), importsBuffer) as ImportBarcodeModel;
                    barcodeModel.SupplierId = importsBuffer.SupplierId;
                    barcodeModel.Reference = importsBuffer.Reference;
                    barcodeModel.Multiplier = importsBuffer.Multiplier.Value;
                    barcodeModel.Barcode = importsBuffer.Barcode;
                    barcodeModel.BarcodeType = importsBuffer.BarcodeType.Value.ToEnum<BarcodeType>();
                    barcodeModel.UM = importsBuffer.UM.Value.ToEnum<UMs>();
                    // Description comes from the item linked to the supplier reference with this
                    // row's supplier and reference; if none is found or it is empty, Description
                    // stays as constructed.
                    var _descrBarcode = db.SuppliersReference.AsNoTracking().Where(w => w.Supplier == importsBuffer.SupplierId && w.Reference == importsBuffer.Reference).Select(s => s.Items.Description).FirstOrDefault();
                    if (!_descrBarcode.IsNullOrEmpties())
                        barcodeModel.Description = _descrBarcode;
                    return barcodeModel;
                default:
                    // C# tries every named case first wherever default is placed, so only unlisted
                    // types reach here. Types 20 through 23 inclusive become document models; a
                    // stored 21 passes, while 24 returns null.
                    if ((int)_importType < 20 || (int)_importType > 23)
                        return null;
                    ImportDocumentModel barcodeDocument = getImportModelBase(new ImportDocumentModel(), importsBuffer) as ImportDocumentModel;
                    barcodeDocument.Barcode = importsBuffer.Barcode;
                    barcodeDocument.Reference = importsBuffer.Reference;
                    barcodeDocument.Description = importsBuffer.Description;
                    barcodeDocument.DocumentNumber = importsBuffer.DocumentNumber;
                    barcodeDocument.Quantity = importsBuffer.Quantity.Value;
                    // DateDocument is stored as ticks and must be present; Expiration may be
                    // absent and then yields null.
                    barcodeDocument.DateDocument = importsBuffer.DateDocument.Value.ToDateTime();
                    barcodeDocument.RowNumber = importsBuffer.RowNumber;
                    barcodeDocument.Lot = importsBuffer.Lot;
                    barcodeDocument.Expiration = importsBuffer?.Expiration.ToDatetimeOrNull();
                    // In this branch the Cedi code goes into CreatedBy, whereas the Documento case
                    // stores it in CediCode, and supplier, unit, price and VAT are not copied.
                    barcodeDocument.CreatedBy = importsBuffer.CediCode;
                    return barcodeDocument;
                case ImportType.Rifatt:
                    ImportRifattModel rifattModel = getImportModelBase(new ImportRifattModel(), importsBuffer) as ImportRifattModel;
                    rifattModel.SupplierId = importsBuffer.SupplierId;
                    rifattModel.Reference = importsBuffer.Reference;
                    rifattModel.Description = importsBuffer.Description;
                    rifattModel.DescriptionShort = importsBuffer.DescriptionShort;
                    rifattModel.UM = importsBuffer.UM.Value.ToEnum<UMs>();
                    rifattModel.Price = importsBuffer.Price.Value;
                    rifattModel.PxC = importsBuffer.PxC.Value;
                    rifattModel.CxS = importsBuffer.CxS ?? 1;
                    rifattModel.SxP = importsBuffer.SxP ?? 1;
                    rifattModel.VatValue = importsBuffer.VatValue.Value;
                    rifattModel.Brand = importsBuffer.Brand;
                    rifattModel.Category = importsBuffer.Category;
                    rifattModel.MainCategory = importsBuffer.MainCategory;
                    // Besides the item-like fields, rifatt rows carry their own reference and the
                    // code and name of the other supplier.
                    rifattModel.RifattReference = importsBuffer.RifattReference;
                    rifattModel.RifattSuppCode = importsBuffer.RifattSuppCode;
                    rifattModel.RifattSuppName = importsBuffer.RifattSuppName;
                    return rifattModel;
                case ImportType.Documento:
                    ImportDocumentModel documentModel = getImportModelBase(new ImportDocumentModel(), importsBuffer) as ImportDocumentModel;
                    documentModel.SupplierId = importsBuffer.SupplierId;
                    documentModel.Reference = importsBuffer.Reference;
                    documentModel.Description = importsBuffer.Description;
                    documentModel.UM = importsBuffer.UM.Value.ToEnum<UMs>();
                    documentModel.Price = importsBuffer.Price.Value;
                    documentModel.PxC = importsBuffer.PxC.Value;
                    documentModel.VatValue = importsBuffer.VatValue.Value;
                    documentModel.DocumentNumber = importsBuffer.DocumentNumber;
                    documentModel.Quantity = importsBuffer.Quantity.Value;
                    // Here the document also carries supplier, unit, price, pieces per case and
                    // VAT, each read with .Value where nullable.
                    documentModel.DateDocument = importsBuffer.DateDocument.Value.ToDateTime();
                    documentModel.RowNumber = importsBuffer.RowNumber;
                    documentModel.Lot = importsBuffer.Lot;
                    documentModel.Expiration = importsBuffer?.Expiration.ToDatetimeOrNull();
                    documentModel.CediCode = importsBuffer.CediCode;
                    return documentModel;
                case ImportType.Promo:
                    ImportPromoModel promoModel = getImportModelBase(new ImportPromoModel(), importsBuffer) as ImportPromoModel;
                    promoModel.SupplierId = importsBuffer.SupplierId;
                    promoModel.Reference = importsBuffer.Reference;
                    promoModel.Description = importsBuffer.Description;
                    // Promo start and end dates, promo type, promo price and price are required;
                    // Take and Buy are copied as stored.
                    promoModel.FromDate = importsBuffer.FromDate.Value.ToDateTime();
                    promoModel.ToDate = importsBuffer.ToDate.Value.ToDateTime();
                    promoModel.PromoCode = importsBuffer.PromoCode;
                    promoModel.PromoType = importsBuffer.PromoType.Value.ToEnum<PromoType>();
                    promoModel.PricePromo = importsBuffer.PricePromo.Value;
                    promoModel.Price = importsBuffer.Price.Value;
                    promoModel.PromoCategory = importsBuffer.PromoCategory.ToEnum<PromoCategory>();
                    promoModel.Take = importsBuffer.Take;
                    promoModel.Buy = importsBuffer.Buy;
                    return promoModel;
            }
        }

        /// <summary>
        /// Fill the common import fields from an ImportsBuffer row
        /// </summary>
        private ImportModel getImportModelBase(ImportModel importModel, ImportsBuffer importsBuffer)
        {
            // Type and state are converted from their int columns, OnErrorCount becomes
            // ErrorCount, and DateImport is converted from ticks.
            importModel.ID = importsBuffer.ID;
            importModel.ImportType = importsBuffer.ImportType.ToEnum<ImportType>();
            importModel.ImportState = importsBuffer.ImportState.ToEnum<ImportState>();
            importModel.ErrorCount = importsBuffer.OnErrorCount;
            importModel.ErrorMessage = importsBuffer.ErrorMessage;
            importModel.DateImport = importsBuffer.DateImport.ToDateTime();
            return importModel;
        }

        /// <summary>
        /// Uses the first ServerConfig row as the source of the default price group and warehouse;
        /// an id with no matching row gives a null row, which the main overload returns as null.
        /// </summary>
        private ImportModel getImportBuffer(DatabaseEntities db, long importsBufferId)
        {
            var _serverConfig = db.ServerConfig.AsNoTracking().FirstOrDefault();
            return getImportBuffer(db, db.ImportsBuffer.FirstOrDefault(i => i.ID == importsBufferId), _serverConfig);
        }

        #endregion

        #region Actions

        /// <summary>
        /// Counts distinct pairs of import type and document number among matching rows, so several
        /// rows of one document count once: three rows of document A1 and one of B2 give 2. Rows of
        /// one type with a null document number form a single group.
        /// </summary>
        private int getImportModelsDistinctCount(DatabaseEntities db, ImportModelFilter filter)
        {
            try
            {
                // The timer scope covers building the filter and running the count query.
                using (Logger.TraceTimer($"DbManager.Common.ImportBuffers.cs->getImportModelsDistinctCount"))
                {
                    Expression<Func<ImportsBuffer, bool>> _where = getImportBufferFilter(db, filter);

                    return db.ImportsBuffer.Where(_where).GroupBy(s => new { s.ImportType, s.DocumentNumber }).Count();
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and reported as 0, so callers see the same value as for an
                // empty result.
                Logger.Error(e);
                return 0;
            }
        }

        #endregion


    }
}
