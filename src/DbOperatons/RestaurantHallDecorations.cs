/*
 * Maps a RestaurantHallDecorations row: a shape with position, size, rotation, text and colours.
 * HallId is required but has no navigation, so the hall is looked up by value. FontSize is
 * nullable, and the colours are stored as strings with no parsing in this class.
 */
using System.ComponentModel.DataAnnotations;

namespace DbManager.DbOperatons
{
    public partial class RestaurantHallDecorations
    {
        [Key]
        public long ID { get; set; }
        public long? ServerID { get; set; }
        public long HallId { get; set; }
        public int Type { get; set; }
        public int Shape { get; set; }
        public int PosX { get; set; }
        public int PosY { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Rotation { get; set; }
        public string Info { get; set; }
        public int? FontSize { get; set; }
        public string FontColor { get; set; }
        public bool FontBold { get; set; }
        public string FillColor { get; set; }
        public string BorderColor { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }
    }
}
