/*
 * Group row with a code, an int type and a name; the key comes from the application because
 * DatabaseGeneratedOption.None turns off generation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbCashManager
{
    public class Groups
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }

        public string GroupCode { get; set; }

        public int GroupType { get; set; }

        public string GroupName { get; set; }

        public long UpdateDate { get; set; }
    }
}
