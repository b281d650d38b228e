/*
 * Maps one configured balance with its IpBalance, brand, group, PluMax, masks, bag path, state and
 * optional warehouse, together with three child collections. Each collection is paired by
 * InverseProperty with a Balances navigation on the child, whose BalancesID holds the foreign key.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class Balances
    {
        /// <summary>
        /// Each collection starts as an empty HashSet, so PLU rows, server mappings and text lists
        /// can be added to a new balance without a null check.
        /// </summary>
        public Balances()
        {
            this.PLUTable = new HashSet<PLUTable>();
            this.BalancesServerMap = new HashSet<BalancesServerMap>();
            this.BalancesTextList = new HashSet<BalancesTextList>();
        }

        /// <summary>
        /// No DatabaseGenerated option is set, so the key follows the Entity Framework key
        /// convention.
        /// </summary>
        [Key]
        public long ID { get; set; }
        public long? ServerID { get; set; }
        public string Balance { get; set; }
        public string IpBalance { get; set; }
        public int BalanceBrand { get; set; }
        public int BalanceGroup { get; set; }
        public bool Active { get; set; }
        public bool? EnabledAutoImport { get; set; }
        public int PluMax { get; set; }
        public int TypeOperation { get; set; }
        public long PriceGroupId { get; set; }
        public string Mask { get; set; }
        public string PathBag { get; set; }
        public bool? SlaveBalance { get; set; }
        public string MaskOnBag { get; set; }
        public int? State { get; set; }
        public long? WarehouseID { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }

        /// <summary>
        /// WarehouseID is nullable, so a balance may have no warehouse and Warehouses then stays
        /// null.
        /// </summary>
        [ForeignKey("WarehouseID")]
        public virtual Warehouses Warehouses { get; set; }

        [InverseProperty("Balances")]
        public virtual ICollection<PLUTable> PLUTable { get; set; }

        [InverseProperty("Balances")]
        public virtual ICollection<BalancesServerMap> BalancesServerMap { get; set; }

        [InverseProperty("Balances")]
        public virtual ICollection<BalancesTextList> BalancesTextList { get; set; }
    }
}
