namespace Common.Service.ServiceModel.Avvisi
{
    /// <summary>
    /// Kind of alert. The name is the key of the user's alert state, so members must not be renamed.
    /// </summary>
    public enum TipoAvviso
    {
        LottoCritico = 0,
        LottoImportante = 1,
        LottoScaduto = 2,
        LottoNonScaduto = 3,
        PagamentoImminente = 4,
        PagamentoRitardo = 5,
        PagamentoStorico = 6,
        IncassoRitardo = 7,
        IncassoStorico = 8,
        AppPromoSenzaMerce = 9,

        /// <summary>
        /// Promoted item whose stock runs out before the promotion ends, with time left to reorder.
        /// </summary>
        AppPromoMerceScarsa = 10,

        PromoInCorso = 11,
        PromoScadenza = 12
    }
}
