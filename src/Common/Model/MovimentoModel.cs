/*
 * Holds one flat row that combines item fields (ItemID, ItemCode, ItemVaritantCode), document
 * fields (IDDOC, DOCUMENT, RIFERIMENTO, Data, Registration) and VAT fields, with names kept as
 * they stand. Shares and quantities such as QTA, VALORE, Ixki and PercentageOfSale are double,
 * while Price is decimal and DISPONIBILITA and RIMANENZA are nullable decimal, so arithmetic
 * across them needs explicit casts.
 */
using System;

namespace Common.Model
{
    public class MovimentoModel
    {
        public string ASSET { get; set; }

        public string CorrispettivoRef { get; set; }

        public string CostCenter { get; set; }

        public DateTime? Data { get; set; }

        public string Description { get; set; }

        public decimal? DISPONIBILITA { get; set; }

        public string DOCUMENT { get; set; }

        public long? IDDOC { get; set; }

        public string ItemCode { get; set; }

        public long ItemID { get; set; }

        public double ItemRemaning { get; set; }

        public string ItemVaritantCode { get; set; }

        public double Ixki { get; set; }

        public double IxkiGrp { get; set; }

        public double IxkiTotalGroup { get; set; }

        public long MOVID { get; set; }

        /// <summary>
        /// OnBarrierTotal is nullable decimal but OnBarrierTotalRemaining is double, so deriving
        /// one from the other needs a cast and a null check.
        /// </summary>
        public decimal? OnBarrierTotal { get; set; }

        public double OnBarrierTotalRemaining { get; set; }

        public string OnBarrierTotalTranscodeItemCode { get; set; }

        public double PercentageOfSale { get; set; }

        public double PerGrpOfTotalSold { get; set; }

        public decimal Price { get; set; }

        public double QTA { get; set; }

        public string REASON { get; set; }

        public DateTime? Registration { get; set; }

        public string RIFERIMENTO { get; set; }

        public decimal? RIMANENZA { get; set; }

        public string TranscodeItemCode { get; set; }

        /// <summary>
        /// Nullable, so besides true and false it has an unset state.
        /// </summary>
        public bool? Updated { get; set; }

        public double VALORE { get; set; }

        public string VatCode { get; set; }

        public string VatNat { get; set; }

        public double VatValue { get; set; }

        public double VatValueForOntTotalRemaining { get; set; }
    }
}
