using System;

namespace Common.Service.ServiceModel.Avvisi
{
    /// <summary>
    /// One alert: how many cases of a kind were found, the first date and an example, and the keys of the cases so the user can mark them read.
    /// </summary>
    public class AvvisoModel
    {
        public TipoAvviso Tipo { get; set; }

        public LivelloAvviso Livello { get; set; }

        public int Numero { get; set; }

        public int Giorni { get; set; }

        public double Importo { get; set; }

        public DateTime? Data { get; set; }

        public string Esempio { get; set; }

        public DateTime? ElencoDal { get; set; }

        public DateTime? ElencoAl { get; set; }

        public long[] Casi { get; set; }

        public string[] Articoli { get; set; }

        public long[] Promozioni { get; set; }
    }
}
