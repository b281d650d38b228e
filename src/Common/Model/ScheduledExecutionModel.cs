/*
 * Defines one scheduled job: how it runs, how often and at what time, its last run and result, and
 * the report, mail and batch settings it uses.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class ScheduledExecutionModel
    {
        public long ID { get; set; }

        public string Name { get; set; }

        public bool Active { get; set; }

        public ExecutionType ExecutionType { get; set; }

        public RepeatType RepeatType { get; set; }

        /// <summary>
        /// ExecutionTime is a TimeSpan paired with RepeatType. SpecificDay and SpecificWeekDay are
        /// nullable, so a schedule uses only the ones it sets.
        /// </summary>
        public TimeSpan ExecutionTime { get; set; }

        public int Offset { get; set; }

        public int? SpecificDay { get; set; }

        public SpecificWeekDay? SpecificWeekDay { get; set; }

        /// <summary>
        /// LastExecution is null until a run is recorded.
        /// </summary>
        public DateTime? LastExecution { get; set; }

        public string ExecutionResult { get; set; }

        public string BatchFilePath { get; set; }

        public ExportReportType ExportReportType { get; set; }

        public string ExportReportFilter { get; set; }

        public ReportFormat ReportFormat { get; set; }

        public string MailTo { get; set; }

        public string MailCC { get; set; }

        public string MailObject { get; set; }

        /// <summary>
        /// SerializedDetail is kept as a single string; this class does not parse it.
        /// </summary>
        public string SerializedDetail { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}
