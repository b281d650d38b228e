/*
 * Entity row for one VAT rate, with a code, a numeric value, a caller-assigned key and an update
 * stamp.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbCashManager
{
    public class VAT
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }

        public string VatCode { get; set; }

        public double VatValue { get; set; }

        public long UpdateDate { get; set; }
    }
}
