/*
 * Holds one barcode of an item, tied to it by both ItemID and ItemCode. It carries its type, unit,
 * a double multiplier, whether it is the primary one, and audit fields.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class BarcodeModel
    {
        public string Barcode { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public long ID { get; set; }

        public string ItemCode { get; set; }

        public long ItemID { get; set; }

        public double Multiplier { get; set; }

        public bool PrimaryBarcode { get; set; }

        public long ServerID { get; set; }

        public BarcodeType Type { get; set; }

        public UMs UM { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}
