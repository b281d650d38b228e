/*
 * Represents one row of a document in a single flat model. It covers sale, cash, payment, ticket,
 * restaurant and inventory data, and most fields apply only to some line types. _price and
 * UnitCost derive per-unit values from the stored totals. InitStartEndCustomerInvoice rewrites the
 * line in place as a wrapper around copied receipt rows. The line points to its document through
 * DocumentId and the optional DocumentRef.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class DocumentLinesModel
    {
        public double? _lastCost { get; set; }

        public double? _sellPrice { get; set; }

        public double BaseUnitPrice { get; set; }

        public CashBarrierModel CashBarrier { get; set; }

        public long? CashBarrierId { get; set; }

        public double? CashIn { get; set; }

        public double? CashOut { get; set; }

        public bool Closed { get; set; }

        public bool Confirmed { get; set; }

        public string Coupons { get; set; }

        public int? CourseNumber { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public double? Credits { get; set; }

        public string Customer { get; set; }

        public long? CustomerID { get; set; }

        public string Description { get; set; }

        public string Device { get; set; }

        public string DiscountApplyed { get; set; }

        public long DocLineTicketId { get; set; }

        public DocumentLineType DocLineType { get; set; }

        public long DocumentId { get; set; }

        /// <summary>
        /// No initializer, so it may be null even when DocumentId is set.
        /// </summary>
        public DocumentsModel DocumentRef { get; set; }

        public DateTime? Expiration { get; set; }

        public int ExtraPoint { get; set; }

        public string FidelityCard { get; set; }

        public long? FormatId { get; set; }

        public long HalfGroupId { get; set; }

        public long ID { get; set; }

        public string Info { get; set; }

        /// <summary>
        /// Null unless filled; each entry's DocumentLineId names its owning line.
        /// </summary>
        public DocumentLineIngredientModel[] Ingredients { get; set; }

        public double InventaryDifference { get; set; }

        public double InventaryDifferenceValue { get; set; }

        public bool IsVoid { get; set; }

        public string ItemCode { get; set; }

        public string ItemDepartment { get; set; }

        public long? ItemDepartmentId { get; set; }

        public long? ItemId { get; set; }

        public string ItemReference { get; set; }

        public long? ItemReferenceId { get; set; }

        public RestaurantOrderRowStatus? KitchenStatus { get; set; }

        public string LineGuid { get; set; }

        public string Lot { get; set; }

        public double? PaymentCash { get; set; }

        public double? PaymentCoupon { get; set; }

        public double? PaymentFidelity { get; set; }

        public double? PaymentPos { get; set; }

        public double? PaymentTicket { get; set; }

        public double Quantity { get; set; }

        public bool Quotation { get; set; }

        public DateTime? ReadyAt { get; set; }

        public DateTime Registration { get; set; }

        public DateTime? SentAt { get; set; }

        public DateTime? ServedAt { get; set; }

        public long SplitPaymentId { get; set; }

        public DateTime? TicketDateTime { get; set; }

        public string TicketNo { get; set; }

        public double TicketSingleValue { get; set; }

        public int? TicketsNumber { get; set; }

        public long TicketsTypeID { get; set; }

        public double TotalCost { get; set; }

        public double TotalDiscount { get; set; }

        public double TotalItemTicket { get; set; }

        public double TotalLineNoVat { get; set; }

        public double TotalLineVat { get; set; }

        public double TotalRowTicket { get; set; }

        public UMs? UM { get; set; }

        public double? UnitIngredientsVariation { get; set; }

        public double UnitPrice { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }

        public long? Variant1 { get; set; }

        public string Variant1Code { get; set; }

        public long? Variant2 { get; set; }

        public string Variant2Code { get; set; }

        public double VatValue { get; set; }

        /// <summary>
        /// Unit price with VAT: the line total divided by the quantity (0 for a line without quantity).
        /// </summary>
        public double _price
        {
            // Example: TotalLineVat 12.2 and Quantity 2 give 6.1, and a negative quantity flips
            // the sign. The zero check matters because dividing a double by zero yields Infinity
            // or NaN instead of throwing.
            get { return Quantity == 0 ? 0 : TotalLineVat / Quantity; }
        }

        /// <summary>
        /// Turns this line into the opening or closing line that wraps the rows of a receipt copied into a
        /// customer invoice (or credit note): it describes the receipt and carries the receipt's totals.
        /// </summary>
        public void InitStartEndCustomerInvoice(string user, DateTime dateTime, int cashCode, string ticketNo, double totDiscount, double totNoVat, double totVat, bool notaCredito)
        {
            // Only today's date is kept, with the time at midnight. The receipt's own dateTime
            // goes into the texts below, never into CreationDate or UpdateDate.
            var now = DateTime.Now.Date;
            CreatedBy = user;
            UpdateBy = user;
            CreationDate = now;
            UpdateDate = now;
            Closed = true;
            Confirmed = true;
            DocLineType = notaCredito ? DocumentLineType.CreditNote : DocumentLineType.Ticket;
            TicketNo = ticketNo;
            // With zero quantity and prices, _price and UnitCost return 0 for this line, while the
            // totals below still carry the receipt's amounts.
            Quantity = 0;
            UnitPrice = 0;
            BaseUnitPrice = 0;
            TotalDiscount = totDiscount;
            TotalLineNoVat = totNoVat;
            TotalLineVat = totVat;
            // Info is pipe-separated: for cash code 3 and ticket 12 it reads
            // SCONTRINO|dateTime|CASSA 3|12. Here dateTime uses its default ToString, so its form
            // follows the current culture. Description fixes the date as dd/MM/yyyy instead.
            Info = (notaCredito ? "NC SCONTR" : "SCONTRINO") + "|" + dateTime + "|CASSA " + cashCode + "|" + ticketNo;
            Description = (notaCredito ? "NOTA DI CREDITO SU SCONTRINO " : "SCONTRINO ") + ticketNo + " DEL " + dateTime.ToString("dd/MM/yyyy") + " CASSA " + cashCode;
        }

        /// <summary>
        /// Unit cost of the line: the total cost divided by the quantity (0 for a line without cost or quantity).
        /// </summary>
        public double UnitCost
        {
            // Example: TotalCost 9 and Quantity 3 give 3.
            get { return Quantity == 0 ? 0 : TotalCost / Quantity; }
        }
    }
}
