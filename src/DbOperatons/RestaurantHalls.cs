/*
 * Maps a RestaurantHalls row and owns its RestaurantTables; the constructor creates that set
 * empty, so tables can be added to a new hall. The collection pairs with
 * RestaurantTables.RestaurantHalls, whose foreign key HallId is non-nullable, so every table
 * belongs to exactly one hall.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class RestaurantHalls
    {
        public RestaurantHalls()
        {
            this.RestaurantTables = new HashSet<RestaurantTables>();
        }

        [Key]
        public long ID { get; set; }
        public long? ServerID { get; set; }
        public string Hall { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public long? CoverItemId { get; set; }
        public long? CashBarrierId { get; set; }
        /// <summary>
        /// The three SelfOrder limits are nullable, so a hall can leave any of them unset.
        /// ServerConfig holds Global counterparts of the same three limits.
        /// </summary>
        public int? SelfOrderMaxDishes { get; set; }
        public int? SelfOrderIntervalMinutes { get; set; }
        public int? SelfOrderMaxPerItemPerCover { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }

        [InverseProperty("RestaurantHalls")]
        public virtual ICollection<RestaurantTables> RestaurantTables { get; set; }
    }
}
