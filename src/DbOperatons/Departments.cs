/*
 * Maps a row of the Departments table, keyed by an identity ID, with the department name, an
 * integer DepartmentId and optional ticket and pricing settings; each department owns a collection
 * of DepartmentsServerMap rows.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("Departments")]
    public partial class Departments
    {
        /// <summary>
        /// The collection starts empty so that a new department can take server-map rows without a
        /// null check.
        /// </summary>
        public Departments()
        {
            DepartmentsServerMap = new HashSet<DepartmentsServerMap>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public int? CostEnhancement { get; set; }
        public decimal? CostEnhancementParam { get; set; }
        public string Department { get; set; }
        /// <summary>
        /// DepartmentId is a separate int from the key ID; the sales statistics look department
        /// names up by ID.
        /// </summary>
        public int DepartmentId { get; set; }
        public bool? EnabledTicket { get; set; }
        public bool? EnabledTicketDiscount { get; set; }
        public int? ItemSellType { get; set; }
        public int? ItemType { get; set; }
        public long ServerID { get; set; }
        public long UpdateDate { get; set; }
        public bool? ViewPriceHT { get; set; }

        /// <summary>
        /// Pairs with DepartmentsServerMap.Departments so that both sides describe one relationship
        /// instead of two.
        /// </summary>
        [InverseProperty("Departments")]
        public virtual ICollection<DepartmentsServerMap> DepartmentsServerMap { get; set; }
    }
}
