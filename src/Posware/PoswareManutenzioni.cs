using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace DbManager.Posware
{
    /// <summary>
    /// Builds the maintenance rows that the Posware tills read from mantemp. A row names the till
    /// table, the message type ("I" writes or replaces the record, "C" deletes it) and a buffer
    /// whose fields are separated by ';'. Codes and texts therefore never carry ';' or '|'.
    /// Numbers use a dot as decimal separator, dates are yyyyMMdd and flags are 0 or 1.
    /// </summary>
    public static class PoswareManutenzioni
    {
        private const string Inserisci = "I";
        private const string Cancella = "C";

        private const string TabellaArticoli = "articoli";
        private const string TabellaArticoliAggiuntivi = "articoliagg";
        private const string TabellaPromozioni = "promozioni";
        private const string TabellaSchede = "schede";
        private const string TabellaTasti = "tasti";
        private const string TabellaOperatori = "operatori";

        private const char Separatore = ';';

        /// <summary>Longest code (EAN, internal code, operator name) the till accepts.</summary>
        private const int LunghezzaMassimaCodice = 20;

        /// <summary>Length of a label mask and of the codes built from it (an EAN-13).</summary>
        private const int LunghezzaMaschera = 13;

        private const string PromozioneTaglioPrezzo = "T";
        private const string PromozionePrendiPaghi = "P";

        /// <summary>
        /// The label mask of a scale. A prepacked scale prints the item label (mask); a counter
        /// scale prints the label that goes on the bag (maskOnBag), or the item label when it
        /// has none. Never null.
        /// </summary>
        public static string MascheraEtichette(bool preconfezionato, string maschera, string mascheraSacchetto)
        {
            string etichetta = (maschera ?? "").Trim();
            string sacchetto = (mascheraSacchetto ?? "").Trim();
            if (!preconfezionato && sacchetto.Length > 0)
            {
                return sacchetto.ToUpperInvariant();
            }
            return etichetta.ToUpperInvariant();
        }

        /// <summary>
        /// Tells whether a label mask can encode a PLU. A mask is the 13 characters of the
        /// label's EAN-13: digits are fixed, G is a digit of the scale group, P a digit of the
        /// PLU, and any other letter belongs to the variable part (weight or price and check
        /// digit). It needs one run of 4 P (the label carries the weight) or 5 P (the label
        /// carries the price), with only digits and G before it and no digit, G or P after it,
        /// for example 21GPPPPWWWWWC or 22PPPPPEEEEEC.
        /// </summary>
        public static bool MascheraPlu(string mascheraEtichette, out string errore)
        {
            string maschera = (mascheraEtichette ?? "").Trim().ToUpperInvariant();
            if (maschera.Length == 0)
            {
                errore = "maschera vuota";
                return false;
            }
            if (maschera.Length != LunghezzaMaschera)
            {
                errore = string.Format("la maschera deve avere {0} caratteri", LunghezzaMaschera);
                return false;
            }
            if (maschera.Any(c => !char.IsLetterOrDigit(c) || c > 'Z'))
            {
                errore = "solo cifre e lettere";
                return false;
            }
            int inizio = maschera.IndexOf('P');
            if (inizio < 0)
            {
                errore = "manca il PLU (P)";
                return false;
            }
            int fine = inizio;
            while (fine < maschera.Length && maschera[fine] == 'P')
            {
                fine++;
            }
            int cifrePlu = fine - inizio;
            if (cifrePlu != 4 && cifrePlu != 5)
            {
                errore = "il PLU deve avere 4 o 5 P consecutive";
                return false;
            }
            if (maschera.Take(inizio).Any(c => !char.IsDigit(c) && c != 'G'))
            {
                errore = "prima del PLU solo cifre o G";
                return false;
            }
            if (maschera.Skip(fine).Any(c => char.IsDigit(c) || c == 'G' || c == 'P'))
            {
                errore = "dopo il PLU solo la parte variabile (lettere diverse da G e P)";
                return false;
            }
            if (inizio == 0)
            {
                errore = "il PLU non puo' essere all'inizio";
                return false;
            }
            errore = null;
            return true;
        }

        /// <summary>
        /// The till code of a PLU printed with the given mask: the fixed digits, the last digits
        /// of the scale group in place of G, the PLU zero-padded in place of P and zeros for the
        /// variable part. plu5 is true when the mask has 5 PLU digits, so the label carries the
        /// price. Null when the mask is unusable, the PLU does not fit or either is negative.
        /// </summary>
        public static string CodicePlu(string mascheraEtichette, long gruppoBilancia, long plu, out bool plu5)
        {
            plu5 = false;
            if (!MascheraPlu(mascheraEtichette, out _))
            {
                return null;
            }
            string maschera = mascheraEtichette.Trim().ToUpperInvariant();
            int cifrePlu = maschera.Count(c => c == 'P');
            int cifreGruppo = maschera.Count(c => c == 'G');
            string testoPlu = plu.ToString(CultureInfo.InvariantCulture);
            string testoGruppo = gruppoBilancia.ToString(CultureInfo.InvariantCulture);
            if (plu < 0 || testoPlu.Length > cifrePlu || gruppoBilancia < 0)
            {
                return null;
            }
            testoPlu = testoPlu.PadLeft(cifrePlu, '0');
            testoGruppo = testoGruppo.PadLeft(cifreGruppo, '0');
            testoGruppo = testoGruppo.Substring(testoGruppo.Length - cifreGruppo);
            var codice = new StringBuilder(maschera.Length);
            int p = 0;
            int g = 0;
            foreach (char c in maschera)
            {
                if (char.IsDigit(c))
                {
                    codice.Append(c);
                }
                else if (c == 'P')
                {
                    codice.Append(testoPlu[p++]);
                }
                else if (c == 'G')
                {
                    codice.Append(testoGruppo[g++]);
                }
                else
                {
                    codice.Append('0');
                }
            }
            plu5 = cifrePlu == 5;
            return codice.ToString();
        }

        /// <summary>
        /// The till code of a barcode, trimmed. A barcode with a variable part (weight, price or
        /// quantity) is stored by its fixed prefix; the till gets the first 7 characters of it
        /// padded with zeros to 13, the same form <see cref="CodicePlu"/> gives. Never null.
        /// </summary>
        public static string Ean(string barcode, bool peso)
        {
            string codice = (barcode ?? "").Trim();
            if (!peso || codice.Length == 0)
            {
                return codice;
            }
            if (codice.Length > 7)
            {
                codice = codice.Substring(0, 7);
            }
            return codice.PadRight(LunghezzaMaschera, '0');
        }

        /// <summary>
        /// True when the barcode is a complete EAN-13, EAN-8 or UPC-A with a right check digit,
        /// the code printed on the package: a key sending it behaves like a scan of the item.
        /// </summary>
        public static bool EanDaTasto(string barcode)
        {
            string codice = (barcode ?? "").Trim();
            if ((codice.Length != 8 && codice.Length != 12 && codice.Length != 13) || codice.Any(c => c < '0' || c > '9'))
            {
                return false;
            }
            int somma = 0;
            for (int i = 0; i < codice.Length - 1; i++)
            {
                int cifra = codice[codice.Length - 2 - i] - '0';
                somma += i % 2 == 0 ? cifra * 3 : cifra;
            }
            int controllo = (10 - somma % 10) % 10;
            return controllo == codice[codice.Length - 1] - '0';
        }

        /// <summary>The till code of an item without barcode: its item code, trimmed. Never null.</summary>
        public static string CodiceInterno(string itemCode)
        {
            return (itemCode ?? "").Trim();
        }

        /// <summary>
        /// A code the till can take: not empty, at most 20 characters, without ';' or '|'.
        /// </summary>
        public static bool CodiceUsabile(string codice)
        {
            return !string.IsNullOrEmpty(codice) && codice.Length <= LunghezzaMassimaCodice &&
                codice.IndexOf(Separatore) < 0 && codice.IndexOf('|') < 0;
        }

        /// <summary>
        /// A text for a buffer field: ';', '|' and line breaks become spaces, the ends are
        /// trimmed and the rest is cut to lunghezza characters. Null gives an empty string.
        /// </summary>
        public static string Testo(string testo, int lunghezza)
        {
            if (string.IsNullOrEmpty(testo) || lunghezza <= 0)
            {
                return "";
            }
            var pulito = new StringBuilder(testo.Length);
            foreach (char c in testo)
            {
                pulito.Append(c == Separatore || c == '|' || char.IsControl(c) ? ' ' : c);
            }
            string risultato = pulito.ToString().Trim();
            return risultato.Length > lunghezza ? risultato.Substring(0, lunghezza).TrimEnd() : risultato;
        }

        /// <summary>
        /// Writes an article under its till code: code;item code;description;VAT percent;
        /// department;price;sold by kg;weight mode;price asked.
        /// </summary>
        public static PoswareManutenzione Articolo(PoswareArticolo articolo)
        {
            return new PoswareManutenzione(TabellaArticoli, Inserisci, Campi(
                articolo.Ean,
                Chiave(articolo.Codice),
                Testo(articolo.Descrizione, 40),
                Numero(articolo.Iva * 100),
                articolo.Reparto.ToString(CultureInfo.InvariantCulture),
                Numero(articolo.Prezzo),
                Flag(articolo.AlKg),
                ((int)articolo.Peso).ToString(CultureInfo.InvariantCulture),
                Flag(articolo.PrezzoRichiesto)));
        }

        /// <summary>Deletes the article with this till code.</summary>
        public static PoswareManutenzione CancellaArticolo(string codice)
        {
            return new PoswareManutenzione(TabellaArticoli, Cancella, codice);
        }

        /// <summary>
        /// Writes the additional data of an item, keyed by item code: item code;description;
        /// short description;department.
        /// </summary>
        public static PoswareManutenzione ArticoloAggiuntivo(PoswareArticolo articolo)
        {
            return new PoswareManutenzione(TabellaArticoliAggiuntivi, Inserisci, Campi(
                Chiave(articolo.Codice),
                Testo(articolo.Descrizione, 40),
                Testo(articolo.DescrizioneBreve, 20),
                articolo.Reparto.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>Deletes the additional data of an item code.</summary>
        public static PoswareManutenzione CancellaArticoloAggiuntivo(string codice)
        {
            return new PoswareManutenzione(TabellaArticoliAggiuntivi, Cancella, Chiave(codice));
        }

        /// <summary>Deletes every promotion of a till code.</summary>
        public static PoswareManutenzione CancellaPromozioni(string codice)
        {
            return new PoswareManutenzione(TabellaPromozioni, Cancella, codice);
        }

        /// <summary>
        /// A price cut on a till code: code;promotion;T;from;to;fidelity only;discounted price;
        /// full price;sold by kg;maximum quantity (0 for no limit). Null when the discounted price
        /// is negative or not below the full price, or the period ends before it starts.
        /// </summary>
        public static PoswareManutenzione TaglioPrezzo(string codice, long idPromozione, DateTime dal, DateTime al,
            bool soloFidelity, double prezzoScontato, double prezzoPieno, bool alKg, int quantitaMassima)
        {
            if (prezzoScontato < 0 || prezzoScontato >= prezzoPieno || al.Date < dal.Date)
            {
                return null;
            }
            return new PoswareManutenzione(TabellaPromozioni, Inserisci, Campi(
                codice,
                idPromozione.ToString(CultureInfo.InvariantCulture),
                PromozioneTaglioPrezzo,
                Data(dal),
                Data(al),
                Flag(soloFidelity),
                Numero(prezzoScontato),
                Numero(prezzoPieno),
                Flag(alKg),
                Math.Max(quantitaMassima, 0).ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// A take-and-pay offer on a till code: code;promotion;P;from;to;fidelity only;take;pay;
        /// once per receipt. Null unless pay is at least 1 and take is above pay, or when the
        /// period ends before it starts.
        /// </summary>
        public static PoswareManutenzione PrendiPaghi(string codice, long idPromozione, DateTime dal, DateTime al,
            bool soloFidelity, int prendi, int paghi, bool unaVolta)
        {
            if (paghi < 1 || prendi <= paghi || al.Date < dal.Date)
            {
                return null;
            }
            return new PoswareManutenzione(TabellaPromozioni, Inserisci, Campi(
                codice,
                idPromozione.ToString(CultureInfo.InvariantCulture),
                PromozionePrendiPaghi,
                Data(dal),
                Data(al),
                Flag(soloFidelity),
                prendi.ToString(CultureInfo.InvariantCulture),
                paghi.ToString(CultureInfo.InvariantCulture),
                Flag(unaVolta)));
        }

        /// <summary>Deletes the keys and then the pages of a container.</summary>
        public static IEnumerable<PoswareManutenzione> CancellaContenitore(int contenitore)
        {
            string numero = contenitore.ToString(CultureInfo.InvariantCulture);
            return new[]
            {
                new PoswareManutenzione(TabellaTasti, Cancella, numero),
                new PoswareManutenzione(TabellaSchede, Cancella, numero)
            };
        }

        /// <summary>A page of a container: container;page;title.</summary>
        public static PoswareManutenzione Scheda(int scheda, int contenitore, string titolo)
        {
            return new PoswareManutenzione(TabellaSchede, Inserisci, Campi(
                contenitore.ToString(CultureInfo.InvariantCulture),
                scheda.ToString(CultureInfo.InvariantCulture),
                Testo(titolo, 20)));
        }

        /// <summary>A key on a container page: container;page;position;till code;text.</summary>
        public static PoswareManutenzione Tasto(int scheda, int contenitore, int posizione, string codice, string testo)
        {
            return new PoswareManutenzione(TabellaTasti, Inserisci, Campi(
                contenitore.ToString(CultureInfo.InvariantCulture),
                scheda.ToString(CultureInfo.InvariantCulture),
                posizione.ToString(CultureInfo.InvariantCulture),
                codice,
                Testo(testo, 20)));
        }

        /// <summary>
        /// One operator row per back-office user: id;name;password;administrator;profile;badge.
        /// A user whose name matches a till operator (ignoring case) keeps that operator's id,
        /// profile and badge; the others get new ids after the highest one on the till. Users
        /// with an unusable name or password, or a name already sent, are skipped and reported
        /// through avviso. Till operators are never deleted.
        /// </summary>
        public static List<PoswareManutenzione> Operatori(IEnumerable<(long Id, string Nome, string Password, bool Amministratore)> utenti,
            List<PoswareOperatore> operatoriCasse, Action<string> avviso)
        {
            var righe = new List<PoswareManutenzione>();
            var esistenti = new Dictionary<string, PoswareOperatore>(StringComparer.OrdinalIgnoreCase);
            int prossimoId = 1;
            foreach (var operatore in operatoriCasse ?? new List<PoswareOperatore>())
            {
                string nomeCassa = (operatore.Operatore ?? "").Trim();
                if (nomeCassa.Length > 0 && !esistenti.ContainsKey(nomeCassa))
                {
                    esistenti.Add(nomeCassa, operatore);
                }
                prossimoId = Math.Max(prossimoId, operatore.Id + 1);
            }

            var inviati = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var utente in utenti.OrderBy(o => o.Id))
            {
                string nome = (utente.Nome ?? "").Trim();
                if (!CodiceUsabile(nome))
                {
                    avviso?.Invoke(string.Format("utente {0} '{1}' non inviato: nome vuoto, oltre {2} caratteri o con ; o |.",
                        utente.Id, nome, LunghezzaMassimaCodice));
                    continue;
                }
                string password = utente.Password ?? "";
                if (password.Length > LunghezzaMassimaCodice || password.IndexOf(Separatore) >= 0 || password.IndexOf('|') >= 0)
                {
                    avviso?.Invoke(string.Format("utente {0} '{1}' non inviato: password oltre {2} caratteri o con ; o |.",
                        utente.Id, nome, LunghezzaMassimaCodice));
                    continue;
                }
                if (!inviati.Add(nome))
                {
                    avviso?.Invoke(string.Format("utente {0} '{1}' non inviato: un altro utente ha lo stesso nome.", utente.Id, nome));
                    continue;
                }

                int id;
                int? profilo = null;
                string badge = "";
                if (esistenti.TryGetValue(nome, out PoswareOperatore esistente))
                {
                    id = esistente.Id;
                    profilo = esistente.Profilo;
                    badge = Chiave(esistente.Barcode);
                }
                else
                {
                    id = prossimoId++;
                }
                righe.Add(new PoswareManutenzione(TabellaOperatori, Inserisci, Campi(
                    id.ToString(CultureInfo.InvariantCulture),
                    nome,
                    password,
                    Flag(utente.Amministratore),
                    profilo.HasValue ? profilo.Value.ToString(CultureInfo.InvariantCulture) : "",
                    badge)));
            }
            return righe;
        }

        private static string Campi(params string[] campi)
        {
            return string.Join(Separatore.ToString(), campi.Select(s => s ?? ""));
        }

        /// <summary>An item code as a buffer field: separators replaced, ends trimmed, never cut.</summary>
        private static string Chiave(string codice)
        {
            return Testo(codice, int.MaxValue);
        }

        private static string Numero(double valore)
        {
            return Math.Round(valore, 2, MidpointRounding.AwayFromZero).ToString("0.00", CultureInfo.InvariantCulture);
        }

        private static string Data(DateTime data)
        {
            return data.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        private static string Flag(bool valore)
        {
            return valore ? "1" : "0";
        }
    }
}
