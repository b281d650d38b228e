/*
 * A department with its name, numeric DepartmentID, ticket flags, item type and sell type, and a
 * cost enhancement with its parameter. Almost every field is nullable, so a department can leave
 * them unset.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class DepartmentModel
    {
        public CostEnhancement? CostEnhancement { get; set; }

        public decimal? CostEnhancementParam { get; set; }

        public string Department { get; set; }

        /// <summary>
        /// Separate from the long ID: the example program sets DepartmentID to 1, but gives items
        /// the ID the save returns.
        /// </summary>
        public int? DepartmentID { get; set; }

        public bool? EnabledTicket { get; set; }

        public bool? EnabledTicketDiscount { get; set; }

        public long ID { get; set; }

        public StandardHelper.Enum.SellType? ItemSellType { get; set; }

        public ItemsType? ItemsType { get; set; }

        public long ServerID { get; set; }

        public ServerMapModel[] ServerMaps { get; set; }

        public DateTime UpdateDate { get; set; }

        public bool ViewPriceHT { get; set; }
    }
}
