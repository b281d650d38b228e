/*
 * Adds a cash name, per-method payment totals, credits and a ticket-and-invoice total to
 * StatisticsModel. Each total is a non-nullable double, so an absent value is 0.
 */
namespace Common.Model.Statistics
{
    public class StatisticsCash : StatisticsModel
    {
        public string Cash { get; set; }

        public double PaymentCash { get; set; }

        public double PaymentPos { get; set; }

        public double PaymentTicket { get; set; }

        public double PaymentFidelity { get; set; }

        public double PaymentBankCheck { get; set; }

        public double Credits { get; set; }

        public double TotalTicketInvoice { get; set; }
    }
}
