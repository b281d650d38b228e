/*
 * Holds the options of one analysis as plain properties: a Testo string, six string arrays, the
 * Dal and Al bounds, ten optional whole numbers, optional flags and string choices such as Tipo,
 * Per and Ordina. Nothing here checks them; the code running the analysis reads and validates
 * them.
 */
namespace Common.Service.ServiceModel.LettureIa
{
    /// <summary>
    /// Parameters of an analysis asked by the AI assistant; a null value means the analysis default.
    /// </summary>
    public class ParametriAnalisiIa
    {
        public string Testo { get; set; }

        public string[] Articoli { get; set; }

        public string[] Escludi { get; set; }

        public string[] Reparti { get; set; }

        public string[] Categorie { get; set; }

        public string[] Fornitori { get; set; }

        public string[] Magazzini { get; set; }

        /// <summary>
        /// Dal and Al are strings, not DateTime, so no date format is enforced here; whoever reads
        /// them must parse them.
        /// </summary>
        public string Dal { get; set; }

        public string Al { get; set; }

        public int? Giorni { get; set; }

        public int? GiorniMovimento { get; set; }

        public int? GiorniConsegna { get; set; }

        public int? GiorniSicurezza { get; set; }

        public int? SettimaneStorico { get; set; }

        public int? Correzione { get; set; }

        public int? Quanti { get; set; }

        public int? Sconto { get; set; }

        public int? MargineMinimo { get; set; }

        public int? MassimoRighe { get; set; }

        /// <summary>
        /// The only flag that is not nullable: when unset it is false, so it cannot fall back to a
        /// default the way the bool? flags can.
        /// </summary>
        public bool Esportazione { get; set; }

        public bool? SottoScorta { get; set; }

        public bool? Negative { get; set; }

        public bool? IncludiScaduti { get; set; }

        public bool? PerReparto { get; set; }

        public bool? ConfrontaAnnoPrima { get; set; }

        public string Tipo { get; set; }

        public string Per { get; set; }

        public string PerTempo { get; set; }

        public string Ordina { get; set; }

        public string Costo { get; set; }
    }
}
