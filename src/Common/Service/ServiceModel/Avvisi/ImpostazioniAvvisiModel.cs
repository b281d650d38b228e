namespace Common.Service.ServiceModel.Avvisi
{
    /// <summary>
    /// Alert settings: day windows for lots, payments and promotions, hours between repeats of critical alerts and the AI credit threshold; null turns a check off.
    /// </summary>
    public class ImpostazioniAvvisiModel
    {
        public int? LottiCritici { get; set; }

        public int? LottiImportanti { get; set; }

        public int? Scaduti { get; set; }

        public int? Pagamenti { get; set; }

        public int? Promo { get; set; }

        public int? RipetiCriticiOre { get; set; }

        public double? CreditoIaSotto { get; set; }
    }
}
