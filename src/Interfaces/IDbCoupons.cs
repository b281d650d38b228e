/*
 * Declares coupon storage and a GetCouponForCash lookup by code. AddOrUpdateCouponDb takes a
 * DatabaseEntities from the caller, so the write can share the caller's context, while
 * AddOrUpdateCoupon takes none. Both carry an updateAll flag.
 */
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;

namespace DbManager.Interfaces
{
    public interface IDbCoupons : IDbInterface
    {
        CouponModel AddOrUpdateCoupon( CouponModel CouponModel, bool updateAll);
        CouponModel AddOrUpdateCouponDb(DatabaseEntities db, CouponModel CouponModel, bool updateAll);
        bool DeleteCoupon(CouponModel CouponModel);
        bool DeleteCoupons( CouponModel[] CouponModels);
        CouponModel GetCoupon(long id);
        CouponModel[] GetCoupons(CouponsFilter filter);
        int GetCount(CouponsFilter filter);
        CouponModel GetCouponForCash(string code);
    }
}
