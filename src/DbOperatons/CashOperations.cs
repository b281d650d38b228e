/*
 * Maps one cash operation recorded against a document: type, operator, extra info and double
 * variations for each payment kind plus the total.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class CashOperations
    {
        [Key]
        public long ID { get; set; }
        /// <summary>
        /// Required, and paired with a CashOperations collection on Documents, so one document can
        /// carry many operations.
        /// </summary>
        public long DocumentID { get; set; }
        /// <summary>
        /// Nullable, so an operation may have no barrier and CashBarrier then stays null.
        /// </summary>
        public long? CashBarrierID { get; set; }
        /// <summary>
        /// A long value separate from the ID key, with no link to another table declared here.
        /// </summary>
        public long CashOperationID { get; set; }
        public int OperationType { get; set; }
        public string Operator { get; set; }
        public string AdditionalInfo { get; set; }
        public double CashVariation { get; set; }
        public double CouponVariation { get; set; }
        public double CreditVariation { get; set; }
        public double FidelityVariation { get; set; }
        public double PosVariation { get; set; }
        public double TicketVariation { get; set; }
        public double TotalVariation { get; set; }
        public long CreationDate { get; set; }

        [ForeignKey("DocumentID")]
        [InverseProperty("CashOperations")]
        public virtual Documents Documents { get; set; }

        [ForeignKey("CashBarrierID")]
        public virtual CashBarrier CashBarrier { get; set; }
    }
}
