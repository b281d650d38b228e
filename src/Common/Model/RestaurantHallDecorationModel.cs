/*
 * Describes one decoration drawn on a hall's floor plan: its kind and shape, integer position,
 * size and rotation, and optional text styling. Audit fields record who created it and who last
 * changed it.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class RestaurantHallDecorationModel
    {
        public long ID { get; set; }

        public long? ServerID { get; set; }

        public long HallId { get; set; }

        public RestaurantDecorationType Type { get; set; }

        public TableShape Shape { get; set; }

        /// <summary>
        /// Geometry uses the same int fields as RestaurantTableModel, and no range is enforced
        /// here.
        /// </summary>
        public int PosX { get; set; }

        public int PosY { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int Rotation { get; set; }

        public string Info { get; set; }

        /// <summary>
        /// FontSize is nullable, unlike the colour strings, so an unset size is null rather than 0.
        /// </summary>
        public int? FontSize { get; set; }

        public string FontColor { get; set; }

        public bool FontBold { get; set; }

        public string FillColor { get; set; }

        public string BorderColor { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}
