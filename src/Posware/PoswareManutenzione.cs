/*
 * Plain data holders for Posware exchange. An immutable maintenance message is set only through
 * its constructor and prints as one line. The article and operator records are mutable, with
 * public setters.
 */
using System;

namespace DbManager.Posware
{
    public sealed class PoswareManutenzione
    {
        /// <summary>
        /// codAssortimento defaults to 0 when it is omitted; no argument is checked, so null
        /// strings are stored as given.
        /// </summary>
        public PoswareManutenzione(string tabella, string tipoMessaggio, string buffer, int codAssortimento = 0)
        {
            Tabella = tabella;
            TipoMessaggio = tipoMessaggio;
            Buffer = buffer;
            CodAssortimento = codAssortimento;
        }

        public string Tabella { get; }
        public string TipoMessaggio { get; }
        public string Buffer { get; }
        public int CodAssortimento { get; }

        /// <summary>
        /// Joins message type, table and buffer with single spaces and leaves out CodAssortimento;
        /// for example "U", "ART", "123" gives "U ART 123", and a null part becomes empty text.
        /// </summary>
        public override string ToString()
        {
            return TipoMessaggio + " " + Tabella + " " + Buffer;
        }
    }

    public sealed class PoswareArticolo
    {
        public string Codice { get; set; }

        public string Ean { get; set; }

        public string Descrizione { get; set; }

        public string DescrizioneBreve { get; set; }

        public double Iva { get; set; }

        public int Reparto { get; set; }

        public double Prezzo { get; set; }

        public bool AlKg { get; set; }

        public PoswarePeso Peso { get; set; }

        public bool PrezzoRichiesto { get; set; }
    }

    public sealed class PoswareOperatore
    {
        public int Id { get; set; }

        public string Operatore { get; set; }

        public string Psw { get; set; }

        public bool Amministratore { get; set; }

        /// <summary>
        /// Nullable, so an operator may have no profile.
        /// </summary>
        public int? Profilo { get; set; }

        public string Barcode { get; set; }
    }
}
