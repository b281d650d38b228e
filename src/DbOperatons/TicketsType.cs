/*
 * Holds a ticket type with its code, description, value per ticket and audit fields. It also holds
 * the set of TicketsTypeServerMap rows that point back to it. The constructor starts that set
 * empty, so adding mappings never meets a null collection.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class TicketsType
    {
        public TicketsType()
        {
            this.TicketsTypeServerMap = new HashSet<TicketsTypeServerMap>();
        }

        [Key]
        public long ID { get; set; }
        public long? ServerID { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public double ValueForTicket { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }

        [InverseProperty("TicketsType")]
        public virtual ICollection<TicketsTypeServerMap> TicketsTypeServerMap { get; set; }
    }
}
