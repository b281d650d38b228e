using System;
using System.ComponentModel.DataAnnotations;

namespace DbManager.DbOperatons
{
    /// <summary>
    /// Remembers when the clean-up of unknown scanned codes last ran.
    /// </summary>
    public partial class CleanOldCodeNotFoundDays
    {
        [Key]
        public long ID { get; set; }
        public int Days { get; set; }
        public DateTime LastExecution { get; set; }
    }
}
