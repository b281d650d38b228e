/*
 * Category row with display order, color, name, image path and a VAT id; ID is given by the
 * application because the database generates none.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbCashManager
{
    public class CashCategories
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }

        public int CashOrder { get; set; }

        public string Color { get; set; }

        public string Name { get; set; }

        public long VatID { get; set; }

        public long UpdateDate { get; set; }

        public string ImagePath { get; set; }
    }
}
