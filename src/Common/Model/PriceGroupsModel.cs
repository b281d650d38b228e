using System;
using Common.Enum;

namespace Common.Model
{
    /// <summary>
    /// Holds a price group with its currency, blocking and discount flags. CardDiscountPercent is
    /// nullable double while MaxDiscountPercent is nullable decimal, so comparing them needs an
    /// explicit cast.
    /// </summary>
    public class PriceGroupsModel
    {
        public bool Blocked { get; set; }

        public bool CanDiscount { get; set; }

        public bool CanPromo { get; set; }

        public double? CardDiscountPercent { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public Currencies Currency { get; set; }

        public long ID { get; set; }

        public decimal? MaxDiscountPercent { get; set; }

        public string PriceGroup { get; set; }

        public long ServerID { get; set; }

        public ServerMapModel[] ServerMaps { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}
