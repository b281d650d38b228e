/*
 * Entity row for one ticket type, with a code, a description and a numeric value per ticket, keyed
 * by a caller-supplied ID.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbCashManager
{
    public class TicketsType
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }

        public string Code { get; set; }

        public double ValueForTicket { get; set; }

        public string Description { get; set; }
    }
}
