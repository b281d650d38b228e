/*
 * Maps an event record made of header and body keys with their parameter strings, a Priority, a
 * Checked flag and a Timestamp, keyed by ID.
 */
using System.ComponentModel.DataAnnotations;

namespace DbManager.DbOperatons
{
    public partial class Events
    {
        [Key]
        public long ID { get; set; }
        public string HeaderKey { get; set; }
        public string HeaderParams { get; set; }
        public string BodyKey { get; set; }
        public string BodyParams { get; set; }
        public int Priority { get; set; }
        public bool Checked { get; set; }
        public long Timestamp { get; set; }
    }
}
