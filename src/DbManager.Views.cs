/*
 * Serves the read-only item reference, item and meat-control views through IDbViews. List and
 * count queries run through ReadWithNolock. Single-record lookups call their helpers directly. The
 * GetCount overloads differ only by filter type.
 */
namespace DbManager
{
    using Common.Model.Filter;
    using Common.Model.View;
    using global::DbManager.Interfaces;
    using Common.Helper;
    using DbOperatons;
    using System.Data.Entity;
    using Common.Model;

    public partial class DbManager : IDbViews
    {
        #region Lettura
        /// <summary>
        /// The list and the count for one filter both run through ReadWithNolock, so paging reads
        /// use the same reading mode.
        /// </summary>
        ViewItemReferenceModel[] IDbViews.GetViewItemReferenceModels(ViewItemReferenceFilter filter)
        {
            using (var db = new DatabaseEntities(readOnly: true, commandTimeout: 180))
            {
                return db.ReadWithNolock(trans => getViewItemReferences(db, filter));
            }
        }

        int IDbViews.GetCount(ViewItemReferenceFilter filter)
        {
            using (var db = new DatabaseEntities(readOnly: true, commandTimeout: 180))
            {
                return db.ReadWithNolock(trans => getViewItemReferenceCount(db, filter));
            }
        }

        /// <summary>
        /// Unlike the list queries, this lookup calls its helper without ReadWithNolock, passing
        /// supplier, warehouse, reference, internal code, barcode and description as separate keys.
        /// </summary>
        ViewItemReferenceModel IDbViews.GetViewItemReferenceModel(GetViewItemReferenceRequest request)
        {
            using (var db = new DatabaseEntities(readOnly: true, commandTimeout: 180))
            {
                return getViewItemReference(db, request.SupplierId, request.WarehouseID, request.Reference, request.CodInt, request.Barcode, request.Description);
            }
        }

        ViewItemModel[] IDbViews.GetViewItemModels(ViewItemFilter filter)
        {
            using (var db = new DatabaseEntities(readOnly: true, commandTimeout: 180))
            {
                return db.ReadWithNolock(trans => getViewItems(db, filter));
            }
        }

        int IDbViews.GetCount(ViewItemFilter filter)
        {
            using (var db = new DatabaseEntities(readOnly: true, commandTimeout: 180))
            {
                return db.ReadWithNolock(trans => getViewItemCount(db, filter));
            }
        }

        /// <summary>
        /// Single item lookup by item ID, internal code, barcode or price group, also outside
        /// ReadWithNolock.
        /// </summary>
        ViewItemModel IDbViews.GetViewItemModel(GetViewItemRequest request)
        {
            using (var db = new DatabaseEntities(readOnly: true, commandTimeout: 180))
            {
                return getViewItem(db, request.ItemId, request.CodInt, request.Barcode, request.PriceGroupId);
            }
        }

        /// <summary>
        /// Meat-control rows and their count follow the same ReadWithNolock pattern as the other
        /// list views.
        /// </summary>
        ViewMeatControlModel[] IDbViews.GetViewMeatControls(ViewMeatControlFilter filter)
        {
            using (var db = new DatabaseEntities(readOnly: true, commandTimeout: 180))
            {
                return db.ReadWithNolock(trans => getViewMeatControls(db, filter));
            }
        }

        int IDbViews.GetCount(ViewMeatControlFilter filter)
        {
            using (var db = new DatabaseEntities(readOnly: true, commandTimeout: 180))
            {
                return db.ReadWithNolock(trans => getViewMeatControlCount(db, filter));
            }
        }
        #endregion
    }
}
