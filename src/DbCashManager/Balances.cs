/*
 * Entity row keyed by an application-assigned long ID, holding settings as strings and ints:
 * IpBalance, Mask, MaskOnBag, PathBag, PluMax, TypeOperation and a price group id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbCashManager
{
    public class Balances
    {
        /// <summary>
        /// DatabaseGeneratedOption.None means the database makes no key, so each new row needs a
        /// distinct ID set before insert.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }

        public bool Active { get; set; }

        public string Balance { get; set; }

        public int BalanceBrand { get; set; }

        public int BalanceGroup { get; set; }

        public string IpBalance { get; set; }

        public int PluMax { get; set; }

        public long PriceGroupId { get; set; }

        public int TypeOperation { get; set; }

        public string Mask { get; set; }

        public long UpdateDate { get; set; }

        public string MaskOnBag { get; set; }

        public string PathBag { get; set; }

        /// <summary>
        /// Nullable, unlike Active, so a row can leave it unset.
        /// </summary>
        public bool? SlaveBalance { get; set; }
    }
}
