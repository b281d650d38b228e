/*
 * Maps a numbering sequence with prefix, suffix, start, step and current value, plus audit fields.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("Numerations")]
    public partial class Numerations
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        /// <summary>
        /// CashOperation, Closed and SetDefault are nullable bools, so null is a third state
        /// distinct from false and filters must test it separately.
        /// </summary>
        public bool? CashOperation { get; set; }
        public bool? Closed { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        /// <summary>
        /// CurrValue, Start and Step are ints, so sequences built from them stay within the int
        /// range, while LastTake is a long.
        /// </summary>
        public int CurrValue { get; set; }
        public long LastTake { get; set; }
        public string Name { get; set; }
        public int NumerationType { get; set; }
        public string Prefix { get; set; }
        public bool? SetDefault { get; set; }
        public int Start { get; set; }
        public int Step { get; set; }
        public string Suffix { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }
    }
}
