/*
 * Gift card record with amount and spent totals, state flags, an optional customer link, a
 * validity window, transaction lines and audit fields.
 */
using System;

namespace Common.Model
{
    public class GiftCardsModel
    {
        public long ID { get; set; }

        public long? ServerID { get; set; }

        public string CardCode { get; set; }

        public double Amount { get; set; }

        /// <summary>
        /// Spent is kept alongside Amount and no remaining balance is stored, so it has to be
        /// derived: for example, an Amount of 50 and Spent of 20 leave 30.
        /// </summary>
        public double Spent { get; set; }

        public bool Expired { get; set; }

        public bool Closed { get; set; }

        public long? CustomerID { get; set; }

        public string _customer { get; set; }

        public string Info { get; set; }

        public DateTime? ValidityFrom { get; set; }

        public DateTime? ValidityTo { get; set; }

        public DocumentLinesModel[] Transactions { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}
