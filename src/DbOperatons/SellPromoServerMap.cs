/*
 * Maps one row that links a SellPromo to a ServerSlaveID. Unlike the other promo children, its key
 * column is named SellPromoID rather than ID_SellPromo.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class SellPromoServerMap
    {
        [Key]
        public long ID { get; set; }
        public long SellPromoID { get; set; }
        public long ServerSlaveID { get; set; }

        [ForeignKey("SellPromoID")]
        [InverseProperty("SellPromoServerMap")]
        public virtual SellPromo SellPromo { get; set; }
    }
}
