/*
 * Maps a ScheduledExecution row: a named job with its type, repeat settings, timing, last run and
 * result, plus fields for a batch file, a report export and mail recipients. Most of these fields
 * are nullable or free strings, and nothing here checks that they match ExecutionType or
 * RepeatType.
 */
using System.ComponentModel.DataAnnotations;

namespace DbManager.DbOperatons
{
    public partial class ScheduledExecution
    {
        [Key]
        public long ID { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
        public int ExecutionType { get; set; }
        public int RepeatType { get; set; }
        public long ExecutionTime { get; set; }
        public int? Offset { get; set; }
        public int? SpecificDay { get; set; }
        public int? SpecificWeekDay { get; set; }
        public long? LastExecution { get; set; }
        public string ExecutionResult { get; set; }
        public string BatchFilePath { get; set; }
        public int? ExportReportType { get; set; }
        public string ExportReportFilter { get; set; }
        public int? ReportFormat { get; set; }
        public string MailTo { get; set; }
        public string MailCC { get; set; }
        public string MailObject { get; set; }
        /// <summary>
        /// SerializedDetail is stored as an opaque string; this class does not parse it.
        /// </summary>
        public string SerializedDetail { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }
    }
}
