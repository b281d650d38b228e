using Common.Model;

namespace Common.Service.ServiceModel.Documents
{
    public class GetSellCashTicketResponse
    {
        public GetSellCashTicketResponse(DocumentLinesModel ticket, DocumentLinesModel[] lines)
        {
            Ticket = ticket;
            Lines = lines;
        }

        /// <summary>The ticket line itself.</summary>
        public DocumentLinesModel Ticket { get; set; }

        /// <summary>The lines whose DocLineTicketId points at the ticket line.</summary>
        public DocumentLinesModel[] Lines { get; set; }
    }
}
