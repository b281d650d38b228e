/*
 * Holds one server's settings as a flat set of properties: server type, import switches, default
 * price groups and warehouse, accounting accounts, default payment methods, society details,
 * self-order limits, fidelity connection settings and coupon rules. It has no logic, and most
 * members are nullable, so an unset setting is null instead of a default.
 */
using Common.Enum;

namespace Common.Model
{
    public class ServerConfigModel
    {
        public ServerType ServerType { get; set; }

        public bool AutoGenerationImportDocument { get; set; }

        /// <summary>
        /// The CeDi settings group a type, a supplier id, a price group id, import flags and a
        /// code, and the ids are nullable.
        /// </summary>
        public CeDiType CeDiType { get; set; }

        public long? CeDiSupplierId { get; set; }

        public long? CeDiPriceGroupId { get; set; }

        public bool CeDiImportPlu { get; set; }

        public bool CeDiImportExternalBarcode { get; set; }

        public long? DefaultPriceGroup { get; set; }

        public string AddressHO { get; set; }

        public long? DefaultWarehouse { get; set; }

        public long? PriceGroupBO { get; set; }

        public long? SellPriceGroup { get; set; }

        public string CeDiCode { get; set; }

        public long? CustomersAccount { get; set; }

        public long? SuppliersAccount { get; set; }

        public long? VatsAccount { get; set; }

        public long? WarehousesAccount { get; set; }

        public string SellFileDirectory { get; set; }

        public bool? SellToFile { get; set; }

        public string SendVariationRemoteCash { get; set; }

        /// <summary>
        /// These global self-order limits are nullable ints. They match the per-hall limits in
        /// RestaurantHallModel, which also keeps non-nullable _Effective values.
        /// </summary>
        public int? SelfOrderMaxDishesGlobal { get; set; }

        public int? SelfOrderIntervalMinutesGlobal { get; set; }

        public int? SelfOrderMaxPerItemPerCoverGlobal { get; set; }

        /// <summary>
        /// Each default payment is a nullable long id, one per method, so a method with no default
        /// holds null.
        /// </summary>
        public long? DefaultPaymentCash { get; set; }

        public long? DefaultPaymentElectronic { get; set; }

        public long? DefaultPaymentFidelity { get; set; }

        public long? DefaultPaymentCredits { get; set; }

        public long? DefaultPaymentTicket { get; set; }

        public long? DefaultPaymentCoupon { get; set; }

        public bool? AutoConfirmCustInvoiceFromCashBarrier { get; set; }

        public string AutoGenerationXmlCustomerInvoiceDirectoryOut { get; set; }

        public string SocietyName { get; set; }

        public string SocietyAddress { get; set; }

        public string SocietyAddressNo { get; set; }

        public string SocietyCity { get; set; }

        public string SocietyVatCode { get; set; }

        public string SocietyPostalCode { get; set; }

        public string SocietyProvince { get; set; }

        public string SocietyTel { get; set; }

        /// <summary>
        /// The fidelity switch, engine, endpoint and login strings are stored as given.
        /// FidelityEngine is an int, not an enum.
        /// </summary>
        public double? ValueForPoints { get; set; }

        public bool? FidelityEnabled { get; set; }

        public int? FidelityEngine { get; set; }

        public string FidelityEndPoint { get; set; }

        public string FidelitySocietyCode { get; set; }

        public string FidelityUsername { get; set; }

        public string FidelityPassword { get; set; }

        public bool? EnabledCoupon { get; set; }

        public bool? OnlyOneCouponForTicket { get; set; }

        /// <summary>
        /// Coupon amounts are nullable doubles, while the validity and enabled bounds are nullable
        /// longs rather than dates.
        /// </summary>
        public double? CouponLevel { get; set; }

        public double? CouponValue { get; set; }

        public double? CouponLevelToUse { get; set; }

        public long? CouponValidityFrom { get; set; }

        public long? CouponValidityTo { get; set; }

        public long? CouponEnabledFrom { get; set; }

        public long? CouponEnabledTo { get; set; }

        public bool? CouponAsDiscount { get; set; }

        public string CouponAdditionalText { get; set; }

        /// <summary>
        /// The In and Out groups each pair a promo flag with brand and department strings; this
        /// class does not parse those strings.
        /// </summary>
        public bool? CouponPromoIn { get; set; }

        public string CouponBrandIn { get; set; }

        public string CouponDepartmentIn { get; set; }

        public bool? CouponPromoOut { get; set; }

        public string CouponBrandOut { get; set; }

        public string CouponDepartmentOut { get; set; }
    }
}
