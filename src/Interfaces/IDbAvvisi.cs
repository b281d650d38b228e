/*
 * Declares storage for notice settings, notice calculation, and per-user notice state keyed by
 * string. CalcolaAvvisi receives both the settings and the current time as arguments. The three
 * per-user updates each take a userId and a DateTime and report success as bool.
 */
using Common.Enum;
using System;
using System.Collections.Generic;

namespace DbManager.Interfaces
{
    public interface IDbAvvisi : IDbInterface
    {
        Common.Service.ServiceModel.Avvisi.ImpostazioniAvvisiModel GetImpostazioniAvvisi();
        bool SalvaImpostazioniAvvisi(Common.Service.ServiceModel.Avvisi.ImpostazioniAvvisiModel impostazioni);
        Common.Service.ServiceModel.Avvisi.AvvisoModel[] CalcolaAvvisi(Common.Service.ServiceModel.Avvisi.ImpostazioniAvvisiModel impostazioni, DateTime adesso);
        Dictionary<string, StatoAvvisoUtente> GetStatoAvvisi(long userId);
        bool RimandaAvviso(long userId, Common.Service.ServiceModel.Avvisi.TipoAvviso tipo, DateTime fino);
        bool AvvisiMostrati(long userId, Common.Service.ServiceModel.Avvisi.TipoAvviso[] tipi, DateTime quando);
        bool AvvisiLetti(long userId, IDictionary<Common.Service.ServiceModel.Avvisi.TipoAvviso, long[]> casi, DateTime quando);
    }
}
