/*
 * Maps one row linking a department to a ServerSlaveID: DepartmentsID is the foreign key to
 * Departments, reached through the Departments navigation.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("DepartmentsServerMap")]
    public partial class DepartmentsServerMap
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public long DepartmentsID { get; set; }
        public long ServerSlaveID { get; set; }

        [ForeignKey("DepartmentsID")]
        public virtual Departments Departments { get; set; }
    }
}
