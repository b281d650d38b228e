/*
 * Builds purchase order models from an IA order calculation, and builds a display table for an IA
 * promotion proposal. ordiniDaCalcoloIa keeps the lines with positive quantity and groups them
 * through gruppiOrdineIa. It then makes one OrderModel per group, summing costs and item counts
 * line by line and rounding the totals once at the end. propostaPromozioneIa gets its rows from
 * calcoloPromozioneIa and lays out columns, rows, a total row and notes. The layout has two
 * shapes: one for the "scadenza" (expiry) kind and one for every other kind.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Service.ServiceModel.LettureIa;

namespace DbManager
{
    public partial class DbManager
    {
        #region Settimana tipo, promozioni e ordini d'acquisto da fornitore (IA)

        /// <summary>
        /// Groups are keyed by "SupplierId|RepartoId" when split by department, otherwise by
        /// SupplierId alone. They are sorted by total Importo, largest first, so a group with lines
        /// of 120 and 80 (sum 200) comes before a group of 150.
        /// </summary>
        private static List<IGrouping<string, RigaOrdineIa>> gruppiOrdineIa(IEnumerable<RigaOrdineIa> righe, bool perReparto)
        {
            return righe
                .GroupBy(g => perReparto ? string.Format("{0}|{1}", g.SupplierId, g.RepartoId) : g.SupplierId.ToString(_numeriIa))
                .OrderByDescending(o => o.Sum(s => s.Importo))
                .ToList();
        }

        private OrderModel[] ordiniDaCalcoloIa(DbOperatons.DatabaseEntities db, CalcoloOrdineIa c)
        {
            var ordini = new List<OrderModel>();
            // The warehouse is looked up once and the same instance is shared by every order built
            // below.
            var warehouse = getWarehouse(db, c.Magazzino);
            // Lines with zero or negative quantity are dropped before grouping, so a supplier with
            // no positive lines gets no order, and empty input returns an empty array.
            foreach (var ordine in gruppiOrdineIa(c.Righe.Where(w => w.Quantita > 0), c.PerReparto))
            {
                // Supplier and expected delivery days come from the group's first line only, so
                // Consegna on later lines of the same group has no effect on the date.
                var order = new OrderModel
                {
                    DateOrder = DateTime.Today,
                    DateRecivedExp = DateTime.Today.AddDays(ordine.First().Consegna),
                    Supplier = getSupplier(db, ordine.First().SupplierId),
                    Warehouse = warehouse,
                    CreationDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                };
                var righeOrdine = new List<OrderLineItemModel>();
                foreach (var riga in ordine.OrderBy(x => x.Reparto).ThenBy(x => x.Descrizione))
                {
                    // Weighted lines always count as one package. The unit cost falls back to the
                    // last cost when the list cost is not positive.
                    var item = new OrderLineItemModel
                    {
                        ItemID = riga.ItemId,
                        SuppRefID = riga.SuppRefId,
                        SuppRef = riga.CodiceFornitore,
                        Description = riga.Descrizione,
                        Department = riga.Reparto,
                        UM = (UMs)riga.UM,
                        PxC = riga.PxC,
                        CxS = riga.CxS,
                        SxP = riga.SxP,
                        Packages = riga.APeso ? 1 : riga.Cartoni,
                        Quantity = riga.Quantita,
                        Vat = riga.Iva,
                        UnitCost = riga.CostoListino > 0 ? riga.CostoListino : riga.CostoUltimo,
                        InPromo = riga.InPromoAcquisto,
                        UnitCostPromo = riga.PrezzoPromoAcquisto,
                        DefaultStock = riga.Giacenza,
                        DefaultPrice = riga.Prezzo,
                        SellPromo = riga.PromoVendita,
                        SellPromoPrice = riga.PrezzoPromoVendita,
                        CreationDate = DateTime.Now,
                        UpdateDate = DateTime.Now
                    };
                    // The purchase promo cost replaces the unit cost when the line is in promo.
                    // For example, a cost of 2.00, quantity 10 and Vat 0.10 give 20.00 without VAT
                    // and 22.00 with VAT.
                    var costoRiga = item.InPromo ? item.UnitCostPromo : item.UnitCost;
                    item.TotalCostNoVat = costoRiga * item.Quantity;
                    item.TotalCostVat = costoRiga * item.Quantity * (1 + item.Vat);
                    righeOrdine.Add(item);
                    order.TotalNoVat += item.TotalCostNoVat;
                    order.TotalVat += item.TotalCostVat;
                    // For a weighted line, the item count grows by its single package and the
                    // weight total grows by its quantity, for example 2.35. Other lines add their
                    // quantity converted with ToInt.
                    if (riga.APeso)
                    {
                        order.TotalItems += item.Packages;
                        order.TotalItemsWeight += item.Quantity;
                    }
                    else
                    {
                        order.TotalItems += item.Quantity.ToInt();
                    }
                }
                // Rounding happens only after all lines are summed, so per-line fractions are not
                // rounded repeatedly. Weight keeps 3 decimals and money keeps 2.
                order.TotalItemsWeight = Math.Round(order.TotalItemsWeight, 3);
                order.TotalNoVat = Math.Round(order.TotalNoVat, 2);
                order.TotalVat = Math.Round(order.TotalVat, 2);
                order.OrderLinesItem = righeOrdine.ToArray();
                ordini.Add(order);
            }
            return ordini.ToArray();
        }

        /// <summary>
        /// calcoloPromozioneIa receives this same table, so on a null result the table is returned
        /// as that call left it.
        /// </summary>
        private static TabellaIa propostaPromozioneIa(SqlConnection cn, ParametriAnalisiIa p, DateTime oggi)
        {
            var tabella = new TabellaIa();
            var calcolo = calcoloPromozioneIa(cn, p, oggi, tabella);
            if (calcolo == null) return tabella;
            // RigheTotali counts every calculated row, even though only righeIa(p) of them are
            // displayed.
            tabella.RigheTotali = calcolo.Righe.Count;
            if (calcolo.Tipo == "scadenza")
            {
                tabella.Colonne = new[] { "Codice", "Descrizione", "Reparto", "Lotti", "Scadenza", "Giorni alla scadenza", "Pezzi",
                    "Prezzo", "Sconto %", "Prezzo Last Call", "Costo", "Margine % in promo", "Incasso se venduti tutti" };
                // A non-positive cost shows as "-". The last column is pieces times the Last Call
                // price, for example 6 × 1.49 = 8.94.
                foreach (var r in calcolo.Righe.Take(righeIa(p)))
                {
                    tabella.Righe.Add(new[]
                    {
                        r.Codice, r.Descrizione, r.Reparto, r.Lotti,
                        r.Scadenza?.ToString("yyyy-MM-dd", _numeriIa) ?? "", r.GiorniScadenza.ToString(_numeriIa), r.Pezzi.ToString(_numeriIa),
                        euroIa(r.Prezzo), percentualeIa(r.Sconto), euroIa(r.PrezzoPromo),
                        r.Costo > 0 ? euroIa(r.Costo) : "-", percentualeIa(r.Margine(r.PrezzoPromo)), euroIa(r.Pezzi * r.PrezzoPromo)
                    });
                }
                // The total row appears only with more than one row, and it sums every calculated
                // row, not just the displayed ones.
                if (calcolo.Righe.Count > 1)
                    tabella.Totale = new[] { "TOTALE", $"{calcolo.Righe.Count} articoli", "", "", "", "", calcolo.Righe.Sum(s => s.Pezzi).ToString(_numeriIa), "", "", "", "", "", euroIa(calcolo.Righe.Sum(s => s.Pezzi * s.PrezzoPromo)) };
                // Il prezzo Last Call vale solo per i pezzi del lotto con l'etichetta Last Call (codice di barre che comincia per 99): non puo' valere per tutta la giacenza.
                tabella.Note.Add("Last Call: il prezzo vale solo per i pezzi con l'etichetta Last Call (codice che comincia per 99), non per il resto della giacenza. "
                    + "Dopo aver salvato e confermato la promozione, \"Genera lista articoli\" e dalla lista si stampano le etichette con Last Call: una per pezzo.");
                // The note states the requested discount when one was given, otherwise the default
                // discount scale by days to expiry.
                tabella.Note.Add($"Sconto: {(p.Sconto.HasValue ? $"{p.Sconto}% chiesto" : "50% se scade entro un giorno, 30% entro 3 giorni, se no 20%")}; il prezzo finisce per 9 centesimi. Pezzi = quantita' residua dei lotti, intera.");
            }
            else
            {
                tabella.Colonne = new[] { "Codice", "Descrizione", "Reparto", "Scontrini", "Venduto al giorno", "Effetto promo passato", "Prezzo",
                    "Costo", "Margine %", "Prezzo promo", "Sconto %", "Margine % in promo", "Giacenza", "Giorni di giacenza in promo" };
                foreach (var r in calcolo.Righe.Take(righeIa(p)))
                {
                    // nelPeriodo is daily sales scaled by the past promo effect, and stock days
                    // are Giacenza / nelPeriodo. For example, 30 / (4 × 1.5) = 5. When nelPeriodo
                    // is not positive, "-" is shown instead of dividing.
                    var nelPeriodo = r.Venduto * r.Effetto;
                    tabella.Righe.Add(new[]
                    {
                        r.Codice, r.Descrizione, r.Reparto, r.Scontrini.ToString(_numeriIa), quantitaIa(Math.Round(r.Venduto, 2)),
                        r.EffettoStorico ? "x" + r.Effetto.ToString("0.0", _numeriIa) : "-",
                        euroIa(r.Prezzo), euroIa(r.Costo), percentualeIa(r.Margine(r.Prezzo)), euroIa(r.PrezzoPromo), percentualeIa(r.Sconto),
                        percentualeIa(r.Margine(r.PrezzoPromo)), quantitaIa(r.Giacenza), nelPeriodo > 0 ? Math.Round(r.Giacenza / nelPeriodo).ToString(_numeriIa) : "-"
                    });
                }
                tabella.Note.Add("Scontrini = in quanti scontrini e' stato venduto nelle settimane considerate: gli articoli che portano gente in negozio. "
                    + "Esclusi quelli senza costo, senza giacenza, gia' in promozione nel periodo o senza margine per uno sconto vero (almeno il 5% e la meta' di quello chiesto).");
                tabella.Note.Add("Effetto promo passato = quanto vendeva in piu' al giorno nelle promozioni dell'ultimo anno. "
                    + "Giorni di giacenza in promo = giacenza / (venduto al giorno x effetto): se sono meno dei giorni della promozione, va ordinato.");
            }
            // The title is taken from the calculation's description for both table shapes.
            tabella.Titolo = calcolo.Descrizione;
            return tabella;
        }
        #endregion
    }
}
