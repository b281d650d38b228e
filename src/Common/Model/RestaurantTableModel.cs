/*
 * Describes one table of a hall: seats, status, floor-plan geometry and styling, nullable Default
 * values beside the current ones, and links for merging and for an open order.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class RestaurantTableModel
    {
        public long ID { get; set; }

        public long? ServerID { get; set; }

        public long HallId { get; set; }

        public string _HallName { get; set; }

        public string Table { get; set; }

        public string Description { get; set; }

        public int Seats { get; set; }

        public bool Enabled { get; set; }

        public RestaurantTableStatus Status { get; set; }

        public int PosX { get; set; }

        public int PosY { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public TableShape Shape { get; set; }

        public int Rotation { get; set; }

        /// <summary>
        /// The Default fields are nullable counterparts of PosX, PosY, Width, Height, Rotation,
        /// Seats and Shape, so null means no default is stored.
        /// </summary>
        public int? DefaultPosX { get; set; }

        public int? DefaultPosY { get; set; }

        public int? DefaultWidth { get; set; }

        public int? DefaultHeight { get; set; }

        public int? DefaultRotation { get; set; }

        public int? DefaultSeats { get; set; }

        public TableShape? DefaultShape { get; set; }

        /// <summary>
        /// IsTemporary, MergedIntoTableId and HiddenForService are independent properties; this
        /// class does not tie a merged table to being hidden.
        /// </summary>
        public bool IsTemporary { get; set; }

        public long? MergedIntoTableId { get; set; }

        public bool HiddenForService { get; set; }

        public string Info { get; set; }

        public int? FontSize { get; set; }

        public string FontColor { get; set; }

        public bool FontBold { get; set; }

        public string FillColor { get; set; }

        public string BorderColor { get; set; }

        /// <summary>
        /// OpenOrderId is nullable, so a table without an order id set holds null.
        /// </summary>
        public long? OpenOrderId { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}
