/*
 * Maps a RestaurantFormatGroups row, a named FormatGroup with audit fields. There is no Table
 * attribute, so the table name comes from the context's mapping conventions.
 */
using System.ComponentModel.DataAnnotations;

namespace DbManager.DbOperatons
{
    public partial class RestaurantFormatGroups
    {
        [Key]
        public long ID { get; set; }
        public string FormatGroup { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }
    }
}
