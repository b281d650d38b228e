using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class ServerSlave
    {
        [Key]
        public long ID { get; set; }
        public string Name { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
        public bool Enabled { get; set; }
        public bool Import { get; set; }
        public int ServerType { get; set; }
        public int State { get; set; }
        public long? LastImport { get; set; }
        public long? LastUpdate { get; set; }
        public long? SpecificPriceGroupID { get; set; }
        public string DbName { get; set; }
        public string DbAddress { get; set; }
        public long ProgressiveId { get; set; }

        /// <summary>
        /// Same value as Ip, under the name the synchronisation code reads; not a column of its own.
        /// </summary>
        [NotMapped]
        public string IP
        {
            get { return this.Ip; }
        }
    }
}
