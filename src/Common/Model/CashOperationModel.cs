using System;
using Common.Enum;

namespace Common.Model
{
    /// <summary>
    /// A cash movement recorded by a cash register, with the change it made to each payment kind.
    /// </summary>
    public class CashOperationModel
    {
        public long ID { get; set; }

        public long? CashOperationID { get; set; }

        public long? DocumentID { get; set; }

        public CashBarrierModel CashBarrierModel { get; set; }

        public CashOperationType OperationType { get; set; }

        public string Operator { get; set; }

        public string AdditionalInfo { get; set; }

        public double TotalVariation { get; set; }

        public double CashVariation { get; set; }

        public double PosVariation { get; set; }

        public double TicketVariation { get; set; }

        public double CouponVariation { get; set; }

        public double CreditVariation { get; set; }

        public double FidelityVariation { get; set; }

        public DateTime CreationDate { get; set; }
    }
}
