using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    /// <summary>
    /// One supplier serving one postal code (a CapTable row).
    /// </summary>
    [Table("CapSuppliers")]
    public partial class CapSuppliers
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public long CapID { get; set; }
        public long SupplierID { get; set; }
    }
}
