/*
 * Maps a nation with an ID key and a short name.
 */
using System.ComponentModel.DataAnnotations;

namespace DbManager.DbOperatons
{
    public partial class Nations
    {
        [Key]
        public long ID { get; set; }
        public string NationShort { get; set; }
    }
}
