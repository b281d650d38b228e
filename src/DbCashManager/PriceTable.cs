/*
 * One price for one item in one price group, stored as a double with an int currency; the
 * application sets ID.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbCashManager
{
    public class PriceTable
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }

        public int Currency { get; set; }

        public long ItemID { get; set; }

        public double Price { get; set; }

        public long PriceGroupID { get; set; }

        public long UpdateDate { get; set; }
    }
}
