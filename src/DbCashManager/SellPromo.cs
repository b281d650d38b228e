/*
 * Entity Framework entity for one sell promotion header row. It holds a validity window and
 * optional customer conditions, which are stored as nullable columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbCashManager
{
    public class SellPromo
    {
        /// <summary>
        /// The database never generates this key, so callers must assign a unique ID before
        /// inserting.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }

        public string Description { get; set; }

        public long FromDateTime { get; set; }

        public string SellPromoCode { get; set; }

        public long ToDateTime { get; set; }

        public int? FromAge { get; set; }

        public int? Gender { get; set; }

        public double? MinPoint { get; set; }

        public bool? OnlyFidelity { get; set; }

        public int? ToAge { get; set; }

        public string ValidityPeriods { get; set; }

        public long UpdateDate { get; set; }
    }
}
