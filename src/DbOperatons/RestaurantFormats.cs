/*
 * Maps a RestaurantFormats row with ordering, enable and default flags, several price and stock
 * multipliers and a RoundingStep. GroupId is a plain nullable column rather than a navigation, so
 * a format may belong to no RestaurantFormatGroups row, and nothing here checks that the group
 * exists.
 */
using System.ComponentModel.DataAnnotations;

namespace DbManager.DbOperatons
{
    public partial class RestaurantFormats
    {
        [Key]
        public long ID { get; set; }
        public long? GroupId { get; set; }
        public string Format { get; set; }
        public int SortOrder { get; set; }
        public bool Enabled { get; set; }
        public bool IsDefault { get; set; }
        public double PriceMultiplier { get; set; }
        public double PriceAdd { get; set; }
        public double ExtrasMultiplier { get; set; }
        public double RoundingStep { get; set; }
        public double StockMultiplier { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }
    }
}
