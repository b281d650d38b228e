/*
 * Maps one payment against an order: a required Amount and SplitType, plus a nullable amount for
 * each of cash, POS, ticket, coupon, fidelity, bank check and credits, and a CashChange. Nothing
 * here ties those amounts to Amount, and OrderId is a plain column with no navigation.
 */
using System.ComponentModel.DataAnnotations;

namespace DbManager.DbOperatons
{
    public partial class RestaurantOrderPayments
    {
        [Key]
        public long ID { get; set; }
        public long? ServerID { get; set; }
        public long OrderId { get; set; }
        public double Amount { get; set; }
        public int SplitType { get; set; }
        public double? PaymentCash { get; set; }
        public double? PaymentPos { get; set; }
        public double? PaymentTicket { get; set; }
        public double? PaymentCoupon { get; set; }
        public double? PaymentFidelity { get; set; }
        public double? PaymentBankCheck { get; set; }
        public double? Credits { get; set; }
        public double? CashChange { get; set; }
        public string TicketNo { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }
    }
}
