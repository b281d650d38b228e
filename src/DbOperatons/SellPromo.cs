/*
 * Maps a SellPromo row, the header of a promotion, which owns six kinds of child rows: discounts,
 * take-buy lines, triggers, extra points, last-call lines and server map rows. Each child class
 * carries a SellPromo navigation that names the matching collection here as its inverse. The
 * header holds the validity window, customer filters and status flags.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class SellPromo
    {
        public SellPromo()
        {
            // Without these assignments a new instance would have null collections, and calling
            // Add on any of them would throw.
            this.SellPromoDiscount = new HashSet<SellPromoDiscount>();
            this.SellPromoTakeBuy = new HashSet<SellPromoTakeBuy>();
            this.SellPromoTrigger = new HashSet<SellPromoTrigger>();
            this.SellPromoExtraPoint = new HashSet<SellPromoExtraPoint>();
            this.SellPromoLastCall = new HashSet<SellPromoLastCall>();
            this.SellPromoServerMap = new HashSet<SellPromoServerMap>();
        }

        [Key]
        public long ID { get; set; }
        public long? ServerID { get; set; }
        public int SellPromoType { get; set; }
        public string SellPromoCode { get; set; }
        public string Description { get; set; }
        public bool Active { get; set; }
        public bool Confirmed { get; set; }
        public bool Expired { get; set; }
        /// <summary>
        /// FromDateTime and ToDateTime are non-nullable, so every promo has both bounds. Active,
        /// Confirmed and Expired are separate flags, and nothing here keeps them consistent with
        /// those bounds.
        /// </summary>
        public long FromDateTime { get; set; }
        public long ToDateTime { get; set; }
        /// <summary>
        /// FromAge, ToAge, Gender, MinPoint and OnlyFidelity are nullable, so each of these filters
        /// can be left unset.
        /// </summary>
        public int? FromAge { get; set; }
        public int? ToAge { get; set; }
        public int? Gender { get; set; }
        public double? MinPoint { get; set; }
        public bool? OnlyFidelity { get; set; }
        public string ValidityPeriods { get; set; }
        public long? SupplierId { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }

        [InverseProperty("SellPromo")]
        public virtual ICollection<SellPromoDiscount> SellPromoDiscount { get; set; }

        [InverseProperty("SellPromo")]
        public virtual ICollection<SellPromoTakeBuy> SellPromoTakeBuy { get; set; }

        [InverseProperty("SellPromo")]
        public virtual ICollection<SellPromoTrigger> SellPromoTrigger { get; set; }

        [InverseProperty("SellPromo")]
        public virtual ICollection<SellPromoExtraPoint> SellPromoExtraPoint { get; set; }

        [InverseProperty("SellPromo")]
        public virtual ICollection<SellPromoLastCall> SellPromoLastCall { get; set; }

        [InverseProperty("SellPromo")]
        public virtual ICollection<SellPromoServerMap> SellPromoServerMap { get; set; }
    }
}
