/*
 * Department row with a name, an int DepartmentId kept apart from the long key ID, and two ticket
 * flags; the database does not generate the key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbCashManager
{
    public class Departments
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }

        public string Department { get; set; }

        public int DepartmentId { get; set; }

        public bool EnabledTicket { get; set; }

        public bool EnabledTicketDiscount { get; set; }

        public long UpdateDate { get; set; }
    }
}
