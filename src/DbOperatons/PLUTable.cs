/*
 * Maps the PLU assigned to an item on a balance, with its type, optional family and variable-price
 * flag; both ItemID and BalanceID are required links.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("PLUTable")]
    public partial class PLUTable
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public long BalanceID { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public int? Family { get; set; }
        public long ItemID { get; set; }
        /// <summary>
        /// PLU is an int and Family a nullable int, so a missing family reads as null rather than
        /// 0.
        /// </summary>
        public int PLU { get; set; }
        public long ServerID { get; set; }
        public int TypePLU { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }
        public bool VariablePrice { get; set; }

        [ForeignKey("ItemID")]
        public virtual Items Items { get; set; }
        [ForeignKey("BalanceID")]
        public virtual Balances Balances { get; set; }
    }
}
