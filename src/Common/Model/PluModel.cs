/*
 * Holds one PLU entry that links an item, by id, code, description and unit, to a balance held
 * both as BalanceID and as a nested BalanceModel. The optional Price sits beside a
 * PriceTableModel, and nothing here keeps either pair consistent.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class PluModel
    {
        public BalanceModel Balance { get; set; }

        public long BalanceID { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public int? Family { get; set; }

        public long ID { get; set; }

        public string ItemCode { get; set; }

        public string ItemDescription { get; set; }

        public long ItemID { get; set; }

        public UMs ItemUm { get; set; }

        public int PLU { get; set; }

        public PluType PluType { get; set; }

        public double? Price { get; set; }

        public PriceTableModel PriceModel { get; set; }

        public long ServerID { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }

        public bool VariablePrice { get; set; }
    }
}
