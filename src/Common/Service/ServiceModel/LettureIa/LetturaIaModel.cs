/*
 * Records who ran a reading and when, what was sent, whether it succeeded with its message, what
 * was recognized in the document, and the model, timing, cost and balance that followed.
 */
using System;

namespace Common.Service.ServiceModel.LettureIa
{
    /// <summary>
    /// One document reading made by the AI service, as stored in AiDocumentReadings.
    /// </summary>
    public class LetturaIaModel
    {
        public long ID { get; set; }

        public DateTime ReadingDate { get; set; }

        public string UserName { get; set; }

        public string Context { get; set; }

        public string Files { get; set; }

        public int? Pages { get; set; }

        public bool Success { get; set; }

        public string Message { get; set; }

        public string DocumentType { get; set; }

        public string SupplierName { get; set; }

        public string SupplierVat { get; set; }

        public string DocumentNumber { get; set; }

        /// <summary>
        /// A string, unlike ReadingDate, so no date parsing or checking happens in this type.
        /// </summary>
        public string DocumentDate { get; set; }

        public int? Lines { get; set; }

        public string Model { get; set; }

        /// <summary>
        /// ServiceSeconds is decimal while TotalSeconds is double, so combining them needs an
        /// explicit cast.
        /// </summary>
        public decimal? ServiceSeconds { get; set; }

        public double? TotalSeconds { get; set; }

        public double? CostEur { get; set; }

        public decimal? BalanceAfter { get; set; }

        public Guid? OperationId { get; set; }
    }
}
