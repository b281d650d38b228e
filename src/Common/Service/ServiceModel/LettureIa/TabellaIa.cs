using System.Collections.Generic;

namespace Common.Service.ServiceModel.LettureIa
{
    /// <summary>
    /// Result of an analysis for the AI assistant: a titled table with notes, an optional total row, or an error.
    /// </summary>
    public class TabellaIa
    {
        public string Titolo { get; set; }

        public string[] Colonne { get; set; }

        public List<string[]> Righe { get; set; }

        public int RigheTotali { get; set; }

        public string[] Totale { get; set; }

        public List<string> Note { get; set; }

        public string Errore { get; set; }

        public TabellaIa()
        {
            Righe = new List<string[]>();
            Note = new List<string>();
        }
    }
}
