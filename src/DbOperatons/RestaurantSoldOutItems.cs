/*
 * Maps a sold-out record for one item. Quantity is nullable, and ItemId is a plain column with no
 * navigation or declared relationship.
 */
using System.ComponentModel.DataAnnotations;

namespace DbManager.DbOperatons
{
    public partial class RestaurantSoldOutItems
    {
        [Key]
        public long ID { get; set; }
        public long ItemId { get; set; }
        public double? Quantity { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }
    }
}
