/*
 * Maps a PriceGroups row that holds discount and promotion settings plus audit fields, and owns
 * the PriceGroupServerMap rows that refer to it. The constructor creates an empty collection, so a
 * new group can receive map rows before it is saved.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("PriceGroups")]
    public partial class PriceGroups
    {
        public PriceGroups()
        {
            PriceGroupServerMap = new HashSet<PriceGroupServerMap>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public bool Blocked { get; set; }
        public bool CanDiscount { get; set; }
        public bool CanPromo { get; set; }
        /// <summary>
        /// CardDiscountPercent is a double while MaxDiscountPercent is a decimal, so comparing or
        /// combining the two needs an explicit conversion.
        /// </summary>
        public double? CardDiscountPercent { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public int Currency { get; set; }
        public decimal? MaxDiscountPercent { get; set; }
        public string PriceGroup { get; set; }
        public double? Reference { get; set; }
        public long ServerID { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }

        [InverseProperty("PriceGroups")]
        public virtual ICollection<PriceGroupServerMap> PriceGroupServerMap { get; set; }
    }
}
