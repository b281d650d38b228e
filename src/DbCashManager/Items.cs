/*
 * An article row in the cash register's Items table, read and written through the register
 * context's Items set; its nullable fields may be left empty.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbCashManager
{
    public class Items
    {
        /// <summary>
        /// The database does not generate this key, so each new row needs its ID set before it is
        /// saved.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }

        public long? CashCategory { get; set; }

        public int? CashCategoryOrder { get; set; }

        public string Description { get; set; }

        public string ItemCode { get; set; }

        public bool Promo { get; set; }

        public int SellType { get; set; }

        public int State { get; set; }

        public int Type { get; set; }

        public int UM { get; set; }

        public long VAT { get; set; }

        public long UpdateDate { get; set; }

        public long? DepartmentID { get; set; }

        public string ImagePath { get; set; }

        public long? Variant1 { get; set; }

        public long? Variant2 { get; set; }
    }
}
