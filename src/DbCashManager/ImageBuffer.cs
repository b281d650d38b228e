using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbCashManager
{
    /// <summary>An image sent to the cash register, stored by file name.</summary>
    public class ImageBuffer
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }

        public string ImageName { get; set; }

        public byte[] ImageSource { get; set; }
    }
}
