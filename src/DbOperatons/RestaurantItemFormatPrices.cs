/*
 * Maps a price for one item in one format. ItemId and FormatId are plain columns, so this class
 * declares no relationship and no uniqueness for the pair.
 */
using System.ComponentModel.DataAnnotations;

namespace DbManager.DbOperatons
{
    public partial class RestaurantItemFormatPrices
    {
        [Key]
        public long ID { get; set; }
        public long ItemId { get; set; }
        public long FormatId { get; set; }
        public double Price { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }
    }
}
