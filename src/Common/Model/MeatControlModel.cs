/*
 * Holds one meat product record with its MeatType, lot, decimal quantity and origin strings, and
 * DateOfSlaughter is its only optional value-type field.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class MeatControlModel
    {
        public string BreedingCode { get; set; }

        public DateTime? DateOfSlaughter { get; set; }

        public string EarTag { get; set; }

        public long ID { get; set; }

        public string Lot { get; set; }

        public MeatType MeatType { get; set; }

        public string ProductDescription { get; set; }

        public decimal Quantity { get; set; }

        public string Slaughterhouse { get; set; }
    }
}
