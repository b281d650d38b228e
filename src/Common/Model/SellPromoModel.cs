/*
 * Describes one sales promotion: its type and code; its active, confirmed and expired flags; a
 * validity window with optional age, gender and points limits; and one array for each kind of
 * rule. Only the constructor assigns a value, the promotion type, and every other property starts
 * at its default.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class SellPromoModel
    {
        /// <summary>
        /// There is no parameterless constructor, so every instance has to be given its PromoType
        /// when it is created.
        /// </summary>
        public SellPromoModel(PromoType sellPromoType)
        {
            SellPromoType = sellPromoType;
        }

        public long ID { get; set; }

        public long? ServerID { get; set; }

        public PromoType SellPromoType { get; set; }

        public string SellPromoCode { get; set; }

        public string Description { get; set; }

        public bool Active { get; set; }

        public bool Confirmed { get; set; }

        public bool Expired { get; set; }

        /// <summary>
        /// FromDatetime, ToDatetime, FromAge, ToAge, Gender and MinPoint are nullable, so each of
        /// them can be left unset as null.
        /// </summary>
        public DateTime? FromDatetime { get; set; }

        public DateTime? ToDatetime { get; set; }

        public int? FromAge { get; set; }

        public int? ToAge { get; set; }

        public Genders? Gender { get; set; }

        public double? MinPoint { get; set; }

        public bool OnlyFidelity { get; set; }

        public string ValidityPeriods { get; set; }

        public long SupplierId { get; set; }

        /// <summary>
        /// Each rule array is typed by its SellPromoChild subclass and is named after it, and any
        /// of these arrays may be null.
        /// </summary>
        public SellPromoDiscountModel[] SellPromoDiscountModel { get; set; }

        public SellPromoTakeBuyModel[] SellPromoTakeBuyModel { get; set; }

        public SellPromoTriggerModel[] SellPromoTriggerModel { get; set; }

        public SellPromoExtraPointModel[] SellPromoExtraPointModel { get; set; }

        public SellPromoLastCallModel[] SellPromoLastCallModel { get; set; }

        public ServerMapModel[] ServerMaps { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}
