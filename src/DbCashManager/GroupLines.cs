/*
 * One line of a group, pointing to it by GroupsID and optionally to an item, since ItemID can be
 * null; the application assigns ID.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbCashManager
{
    public class GroupLines
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }

        public long GroupsID { get; set; }

        public long? ItemID { get; set; }

        public long UpdateDate { get; set; }
    }
}
