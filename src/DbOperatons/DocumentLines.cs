/*
 * Maps one line of a document, holding its type, quantities, prices, totals, payment amounts,
 * kitchen timestamps and ticket data, plus optional links to its item, customer, cash barrier and
 * supplier reference. The sales statistics read only item lines of cash-barrier sales. They use
 * DocumentId, CashId, ItemId, Quantity and the TotalLine, TotalLineNoVat, TotalCost and
 * TotalDiscount amounts, and take the payment amounts for their reports from the document header
 * instead.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("DocumentLines")]
    public partial class DocumentLines
    {
        /// <summary>
        /// The ingredient collection starts empty so that new lines can take ingredient entries
        /// without a null check.
        /// </summary>
        public DocumentLines()
        {
            DocumentLineIngredients = new HashSet<DocumentLineIngredients>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public double? BaseUnitPrice { get; set; }
        /// <summary>
        /// StatisticCash groups lines by this value and drops lines where it is null.
        /// </summary>
        public long? CashId { get; set; }
        public double? CashIn { get; set; }
        public double? CashOut { get; set; }
        public bool Closed { get; set; }
        public bool Confirmed { get; set; }
        public string Coupons2 { get; set; }
        public int? CourseNumber { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public double? Credits { get; set; }
        public long? CustomerID { get; set; }
        public long? DateTimeTicket { get; set; }
        public string Description { get; set; }
        public string DiscountApplyed { get; set; }
        public long DocLineTicketId { get; set; }
        /// <summary>
        /// The document's Date, Type and WarehouseId, reached through this key, decide whether the
        /// statistics include the line.
        /// </summary>
        public long DocumentId { get; set; }
        public long? Expiration { get; set; }
        public string FidelityCard { get; set; }
        public long? FormatId { get; set; }
        public long HalfGroupId { get; set; }
        public string Info { get; set; }
        public bool? IsVoid { get; set; }
        public long? ItemId { get; set; }
        public int? KitchenStatus { get; set; }
        public string LineGuid { get; set; }
        /// <summary>
        /// Compared with Common.Enum.DocumentLineType values; the statistics keep only Item lines.
        /// </summary>
        public int LineType { get; set; }
        public string Lot { get; set; }
        public double? PaymentBankCheck { get; set; }
        public double? PaymentCash { get; set; }
        public double? PaymentFidelity { get; set; }
        public double? PaymentPos { get; set; }
        public double? PaymentTicket { get; set; }
        public double PriceUnit { get; set; }
        /// <summary>
        /// Quantity and the line totals are non-nullable doubles, so sums over lines never meet
        /// nulls.
        /// </summary>
        public double Quantity { get; set; }
        public bool Quotations { get; set; }
        public long? ReadyAt { get; set; }
        public long? RefDocId { get; set; }
        public long? ReferenceId { get; set; }
        public long? SentAt { get; set; }
        public long? ServedAt { get; set; }
        public long SplitPaymentId { get; set; }
        public string TicketNo { get; set; }
        public double TicketSingleValue { get; set; }
        public int? TicketsNumber { get; set; }
        public long TicketsTypeID { get; set; }
        public double TotalCost { get; set; }
        public double TotalDiscount { get; set; }
        public double? TotalItemTicket { get; set; }
        public double TotalLine { get; set; }
        public double TotalLineNoVat { get; set; }
        public double? TotalRowTicket { get; set; }
        public double? UnitIngredientsVariation { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }
        public long? Variant1 { get; set; }
        public long? Variant2 { get; set; }
        public double VatValue { get; set; }

        /// <summary>
        /// Each ForeignKey attribute names the scalar property holding the key of the navigation
        /// below it. The nullable ones, ItemId, CustomerID, CashId and ReferenceId, make their
        /// links optional.
        /// </summary>
        [ForeignKey("DocumentId")]
        public virtual Documents Documents { get; set; }
        [ForeignKey("ItemId")]
        public virtual Items Items { get; set; }
        [ForeignKey("CustomerID")]
        public virtual Customers Customers { get; set; }
        [ForeignKey("CashId")]
        public virtual CashBarrier CashBarrier { get; set; }
        [ForeignKey("ReferenceId")]
        public virtual SuppliersReference SuppliersReference { get; set; }
        /// <summary>
        /// Pairs with DocumentLineIngredients.DocumentLines for the same relationship.
        /// </summary>
        [InverseProperty("DocumentLines")]
        public virtual ICollection<DocumentLineIngredients> DocumentLineIngredients { get; set; }
    }
}
