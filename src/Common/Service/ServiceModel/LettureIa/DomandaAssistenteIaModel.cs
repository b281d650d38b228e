/*
 * A plain data carrier for one assistant exchange: the question and answer, whether it succeeded,
 * the model used, timing, cost and the balance left afterwards.
 */
using System;

namespace Common.Service.ServiceModel.LettureIa
{
    /// <summary>
    /// One question put to the AI assistant and its answer, as stored in AiAssistantQuestions.
    /// </summary>
    public class DomandaAssistenteIaModel
    {
        public long ID { get; set; }

        public DateTime QuestionDate { get; set; }

        public string UserName { get; set; }

        public string Question { get; set; }

        public string Answer { get; set; }

        public string Sources { get; set; }

        public bool Success { get; set; }

        public string Message { get; set; }

        public string Model { get; set; }

        /// <summary>
        /// This is decimal, but TotalSeconds and CostEur are double, so arithmetic that mixes them
        /// needs an explicit cast.
        /// </summary>
        public decimal? ServiceSeconds { get; set; }

        public double? TotalSeconds { get; set; }

        public double? CostEur { get; set; }

        public decimal? BalanceAfter { get; set; }

        public Guid? OperationId { get; set; }
    }
}
