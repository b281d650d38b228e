/*
 * Maps one row of the Bags table: bag number, line, PLU, price and multiplier for a balance given
 * by BalanceID and BalanceGroup.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("Bags")]
    public partial class Bags
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public int BagNo { get; set; }
        public int BalanceGroup { get; set; }
        /// <summary>
        /// BalanceID has no navigation, so this class does not tie it to a Balances row.
        /// </summary>
        public long BalanceID { get; set; }
        public int Line { get; set; }
        public decimal Multiplier { get; set; }
        public int Plu { get; set; }
        public double Price { get; set; }
    }
}
