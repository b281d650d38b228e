/*
 * Contract for the AI readings and assistant questions. Date ranges are nullable on both ends.
 * OrdiniIa and PromozioneIa return their result and report a problem text through an out string.
 * AnalisiIa selects its analysis by the strumento name.
 */
using Common.Model;
using Common.Service.ServiceModel.LettureIa;
using System;

namespace DbManager.Interfaces
{
    public interface IDbLettureIa : IDbInterface
    {
        long AddLetturaIa(LetturaIaModel l);
        LetturaIaModel[] GetLettureIa( DateTime? dal, DateTime? al, string contesto);
        long AddDomandaAssistenteIa(DomandaAssistenteIaModel dominio);
        DomandaAssistenteIaModel[] GetDomandeAssistenteIa( DateTime? dal, DateTime? al);
        OrderModel[] OrdiniIa(ParametriAnalisiIa parametri, out string problema);
        SellPromoModel PromozioneIa(ParametriAnalisiIa parametri, out string problema);
        TabellaIa AnalisiIa(string strumento, ParametriAnalisiIa parametri);
    }
}
