/*
 * Holds a numbering sequence with its start, step, current value, prefix, suffix and type, and
 * GetNumerationCode turns the current value into code text.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class NumerationsModel
    {
        public bool _SetCurrentVaue { get; set; }

        public bool CashOperation { get; set; }

        public bool Closed { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public int CurrValue { get; set; }

        public long ID { get; set; }

        public DateTime LastTake { get; set; }

        public string Name { get; set; }

        public NumerationType NumerationType { get; set; }

        public string Prefix { get; set; }

        public bool SetDefault { get; set; }

        public int Start { get; set; }

        public int Step { get; set; }

        public string Suffix { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }

        /// <summary>
        /// The code of the current value: prefix, current value and suffix joined, e.g. "FT" + 12 + "/26" gives "FT12/26".
        /// </summary>
        public string GetNumerationCode()
        {
            // Only formats CurrValue and never advances it by Step, so repeated calls return the
            // same code. A null prefix or suffix counts as empty, e.g. null, 7, "B" gives "7B",
            // and the number is not padded.
            return (Prefix ?? string.Empty) + CurrValue.ToString() + (Suffix ?? string.Empty);
        }
    }
}
