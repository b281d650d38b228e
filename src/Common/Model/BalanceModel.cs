/*
 * Carries a scale's configuration: address, brand, group, PLU limit, operation type, price group
 * and masks. It also holds the warehouse it belongs to, with the PLU records, text lists and
 * server maps attached to it. Warehouse and the nested arrays have no initializer, so they are
 * null until filled, and callers must check before iterating.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class BalanceModel
    {
        public long ID { get; set; }

        /// <summary>
        /// Nullable here, unlike ServerID on several other models such as BarcodeModel.
        /// </summary>
        public long? ServerID { get; set; }

        public string Balance { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public string IpBalance { get; set; }

        public BalanceBrand BalanceBrand { get; set; }

        public int BalanceGroup { get; set; }

        public bool Active { get; set; }

        public bool EnabledAutoImport { get; set; }

        public int PluMax { get; set; }

        public PluModel[] PluModels { get; set; }

        public TypeOperation TypeOperation { get; set; }

        public long PriceGroupId { get; set; }

        public string Mask { get; set; }

        public string PathBag { get; set; }

        public bool SlaveBalance { get; set; }

        public string MaskOnBag { get; set; }

        public State State { get; set; }

        public WarehouseModel Warehouse { get; set; }

        public BalanceTextListModel[] BalanceTextListModels { get; set; }

        public ServerMapModel[] ServerMaps { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}
