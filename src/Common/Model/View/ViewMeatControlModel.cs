/*
 * Holds one meat control row as plain properties: the source document, ear tag, breeding code,
 * slaughter data, lot, product and quantity, with supplier and warehouse names beside their ids.
 */
using System;
using Common.Enum;

namespace Common.Model.View
{
    public class ViewMeatControlModel
    {
        public string BreedingCode { get; set; }

        /// <summary>
        /// Nullable, unlike DocumentDate, so a row can carry no slaughter date.
        /// </summary>
        public DateTime? DateOfSlaughter { get; set; }

        public string DocumentCode { get; set; }

        public DateTime DocumentDate { get; set; }

        public long DocumentId { get; set; }

        public DocumentType DocumentType { get; set; }

        public string EarTag { get; set; }

        public long ID { get; set; }

        public string Lot { get; set; }

        public MeatType MeatType { get; set; }

        public string ProductDescription { get; set; }

        public decimal Quantity { get; set; }

        public string Slaughterhouse { get; set; }

        public string Supplier { get; set; }

        public long SupplierId { get; set; }

        public string Warehouse { get; set; }

        public long WarehouseId { get; set; }
    }
}
