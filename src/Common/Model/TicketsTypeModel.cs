/*
 * Defines one ticket type by code and description with the value of one ticket, mappings to
 * servers, and audit fields recording who created it and who last changed it.
 */
using System;

namespace Common.Model
{
    public class TicketsTypeModel
    {
        public long ID { get; set; }

        public long? ServerID { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public double ValueForTicket { get; set; }

        public ServerMapModel[] ServerMaps { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}
