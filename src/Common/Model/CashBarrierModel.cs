/*
 * Describes one cash register: its type, name, numeric code, address, serial number, enabled flag
 * and state. It also holds the warehouse it serves, its server maps and audit fields. CashCode is
 * an int, the same type InitStartEndCustomerInvoice takes for the register number it writes into a
 * line's text.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class CashBarrierModel
    {
        public long ID { get; set; }

        public long? ServerID { get; set; }

        public CashType CashType { get; set; }

        public string CashName { get; set; }

        public int CashCode { get; set; }

        public string Address { get; set; }

        public string Description { get; set; }

        public string SerialNo { get; set; }

        public bool Enabled { get; set; }

        public State State { get; set; }

        public WarehouseModel Warehouse { get; set; }

        public ServerMapModel[] ServerMaps { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}
