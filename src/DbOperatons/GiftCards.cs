/*
 * Maps a gift card row with its code, loaded amount, spent amount, status flags and validity
 * window, optionally linked to a customer through the nullable CustomerID.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class GiftCards
    {
        [Key]
        public long ID { get; set; }
        public long? ServerID { get; set; }
        public string CardCode { get; set; }
        public double Amount { get; set; }
        public double Spent { get; set; }
        /// <summary>
        /// Expired and Closed are stored flags, independent of ValidityFrom and ValidityTo; nothing
        /// in this class sets them from those dates.
        /// </summary>
        public bool Expired { get; set; }
        public bool Closed { get; set; }
        public long? CustomerID { get; set; }
        public string Info { get; set; }
        public long? ValidityFrom { get; set; }
        public long? ValidityTo { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }

        [ForeignKey("CustomerID")]
        public virtual Customers Customers { get; set; }
    }
}
