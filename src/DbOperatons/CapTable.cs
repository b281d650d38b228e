/*
 * Maps one lookup row of CAP with nation, city, region and province; no other table is linked.
 */
using System.ComponentModel.DataAnnotations;

namespace DbManager.DbOperatons
{
    public partial class CapTable
    {
        [Key]
        public long ID { get; set; }
        public string Nation { get; set; }
        public string CAP { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string Province { get; set; }
    }
}
