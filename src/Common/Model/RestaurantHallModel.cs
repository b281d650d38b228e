/*
 * Holds one hall with its settings and the RestaurantTableModel array of its tables. The nullable
 * SelfOrder limits sit beside non-nullable _Effective counterparts, and the underscore-prefixed
 * members are kept apart from the plain settings.
 */
using System;

namespace Common.Model
{
    public class RestaurantHallModel
    {
        public long ID { get; set; }

        public long? ServerID { get; set; }

        public string Hall { get; set; }

        public string Description { get; set; }

        public bool Enabled { get; set; }

        public long? CoverItemId { get; set; }

        public long? CashBarrierId { get; set; }

        public int? SelfOrderMaxDishes { get; set; }

        public int? SelfOrderIntervalMinutes { get; set; }

        public int? SelfOrderMaxPerItemPerCover { get; set; }

        /// <summary>
        /// The _Effective ints cannot be null, so a missing value shows up as 0. ServerConfigModel
        /// has matching nullable global SelfOrder limits.
        /// </summary>
        public int _EffectiveSelfOrderMaxDishes { get; set; }

        public int _EffectiveSelfOrderIntervalMinutes { get; set; }

        public int _EffectiveSelfOrderMaxPerItemPerCover { get; set; }

        public string _CashBarrierName { get; set; }

        /// <summary>
        /// Tables may be null when not filled; each element carries its own HallId.
        /// </summary>
        public RestaurantTableModel[] Tables { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}
