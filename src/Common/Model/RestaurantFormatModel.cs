/*
 * Settable configuration for one item format: grouping, ordering, on/off and default flags, and
 * price, extras, rounding and stock factors stored as doubles.
 */
using System;

namespace Common.Model
{
    public class RestaurantFormatModel
    {
        public long ID { get; set; }

        public long? GroupId { get; set; }

        public string GroupName { get; set; }

        public string Format { get; set; }

        public int SortOrder { get; set; }

        public bool Enabled { get; set; }

        public bool IsDefault { get; set; }

        /// <summary>
        /// The multiplier, add and rounding values are only stored here. The class applies none of
        /// them and sets no default, so each starts at 0 until assigned.
        /// </summary>
        public double PriceMultiplier { get; set; }

        public double PriceAdd { get; set; }

        public double ExtrasMultiplier { get; set; }

        public double RoundingStep { get; set; }

        public double StockMultiplier { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}
