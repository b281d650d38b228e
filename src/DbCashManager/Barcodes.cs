/*
 * Links one barcode to an item by ItemId, with a double Multiplier, a primary flag and int codes
 * for UM and Type; the key is assigned by the application, not the database.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbCashManager
{
    public class Barcodes
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }

        public long ItemId { get; set; }

        public string Barcode { get; set; }

        public double Multiplier { get; set; }

        public bool PrimaryBarcode { get; set; }

        public int UM { get; set; }

        public int Type { get; set; }

        public long UpdateDate { get; set; }
    }
}
