/*
 * Implements the price-group part of the database interface. Deleting one or many price groups
 * runs on a new DatabaseEntities context inside executeTransaction. Reading the list and the count
 * uses a context built with a true argument and goes through ReadWithNolock. Each interface method
 * creates and disposes its own context, and the private helpers deletePriceGroup, getPriceGroups
 * and getPriceGroupsCount work on the context they are given. The file also declares private
 * sealed holder classes whose only logic is a few derived cost and margin properties.
 */
using System;
using System.Collections.Generic;
using DbManager.DbOperatons;

namespace DbManager
{
    public partial class DbManager : Interfaces.IDbRestaurantDevices, Interfaces.IDbInterface ,
        Interfaces.IDbAccountingAccounts,   Interfaces.IDbAccountingLeadgerEntry, Interfaces.IDbCashCategories, Interfaces.IDbCap,
        Interfaces.IDbEvents, Interfaces.IDbCoupons,
        Interfaces.IDbGroups, 
        Interfaces.IDbItemVariant,Interfaces.IDbMobile,
        Interfaces.IDbPointFidelityLeadgerEntry, Interfaces.IDbPaymentLeadgerEntry, Interfaces.IDbItemValueLeadgerEntry, Interfaces.IDbItemLeadgerEntry, 
        Interfaces.IDbBalances, Interfaces.IDbCashBarrier,
        Interfaces.IDbCustomers, Interfaces.IDbDocuments, Interfaces.IDbItemList, Interfaces.IDbNumerations,
        Interfaces.IDbItems, Interfaces.IDbItemsCategories, Interfaces.IDbRestaurantIngredients, Interfaces.IDbRestaurant, Interfaces.IDbLogin,
        Interfaces.IDbOrder, 
        Interfaces.IDbPayment, Interfaces.IDbRates,Interfaces.IDbPaymentTypes, Interfaces.IDbSellPromo,
        Interfaces.IDbServerConfig, Interfaces.IDbAdvancedStatistics, Interfaces.IDbSuppliers, 
        Interfaces.IDbUser, Interfaces.IDbDepartment, Interfaces.IDbPaymentMethods, Interfaces.IDbImportsBuffer, Interfaces.IDbServerSlave, Interfaces.IDbGiftCards, 
        Interfaces.IDbScheduledExecution, Interfaces.IDbTicketsType
        , Interfaces.IDbVat , Interfaces.IDbLettureIa, Interfaces.IDbAvvisi
        , Interfaces.IDbViews, Interfaces.IDbNation, Interfaces.IDbWarehouse, Interfaces.IDbOnStartup, Interfaces.IDbPriceGroups
    {

        /// <summary>
        /// The helper runs on the same context that executeTransaction wraps, so whatever
        /// deletePriceGroup returns becomes this method's result.
        /// </summary>
        bool Interfaces.IDbPriceGroups.DeletePriceGroup(Common.Model.PriceGroupsModel priceGroupsModel)
        {
            using (DbOperatons.DatabaseEntities db = new DatabaseEntities())
            {
                return executeTransaction(db, (transaction) =>
                {
                    return deletePriceGroup(db,priceGroupsModel);
                });
            }
        }

        /// <summary>
        /// All models are deleted in one executeTransaction call on one context. The result of each
        /// deletePriceGroup call is discarded, and true is returned once the loop ends, so an empty
        /// array also yields true.
        /// </summary>
        bool Interfaces.IDbPriceGroups.DeletePriceGroups(Common.Model.PriceGroupsModel[] priceGroupsModels)
        {
            using (DbOperatons.DatabaseEntities db = new DatabaseEntities())
            {
                return executeTransaction(db, (transaction) =>
                {
                    foreach (var priceGroupsModel in priceGroupsModels)
                    {
                        deletePriceGroup(db, priceGroupsModel);
                    }
                    return true;
                });
            }
        }

        /// <summary>
        /// The filter is passed unchanged to getPriceGroups. The lambda ignores its trans argument
        /// and queries through the captured db instead.
        /// </summary>
        Common.Model.PriceGroupsModel[] Interfaces.IDbPriceGroups.GetPriceGroupsModels(Common.Model.Filter.PriceGroupsFilter priceGroupsFilter)
        {
            using (DbOperatons.DatabaseEntities db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock(trans =>
                {
                    return getPriceGroups(db,priceGroupsFilter);
                });
            }
        }

        /// <summary>
        /// Uses the same read pattern and filter type as GetPriceGroupsModels, but returns
        /// getPriceGroupsCount's number instead of the rows.
        /// </summary>
        int Interfaces.IDbPriceGroups.GetCount(Common.Model.Filter.PriceGroupsFilter filter)
        {
            using (DbOperatons.DatabaseEntities db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock(trans =>
                {
                    return getPriceGroupsCount(db, filter);
                });
            }
        }

        /// <summary>
        /// Each node holds a nullable parent id and a nullable value, so null means the value was
        /// never set.
        /// </summary>
        private sealed class MenuHalfNode { public long? Parent; public bool? AllowHalf; }
        private sealed class MenuFormatNode { public long? Parent; public long? FormatGroupId; }

        /// <summary>
        /// A row of aggregated movement figures. Prima holds a reference to another row of the same
        /// type.
        /// </summary>
        private sealed class RigaMovimentoIa
        {
            public DateTime? Periodo;
            public int? Ora;
            public long Chiave;
            public string Voce;
            public double Quantita;
            public double Totale;
            public double Imponibile;
            public double Costo;
            public double Sconti;
            public double ImponibileNonConfermato;
            public int Documenti;
            public int SenzaCosto;
            public int NonConfermati;
            public RigaMovimentoIa Prima;

            /// <summary>
            /// Computed on every read, never stored; for example, Imponibile 120 with Costo 80
            /// gives 40.
            /// </summary>
            public double Margine
            {
                get { return Imponibile - Costo; }
            }
        }

        /// <summary>
        /// A row of order figures with item, supplier, packaging, stock, cost and sales values,
        /// plus a list of text reasons.
        /// </summary>
        private sealed class RigaOrdineIa
        {
            public long ItemId;
            public long SuppRefId;
            public long SupplierId;
            public string Codice;
            public string Descrizione;
            public string Reparto;
            public string Fornitore;
            public string CodiceFornitore;
            public int UM;
            public int PxC;
            public int CxS;
            public int SxP;
            public int Consegna;
            public int Copertura;
            public int Sicurezza;
            public int GiorniFornitore;
            public bool ConsegnaDiBase, CoperturaDiBase, SicurezzaDiBase;
            public double Iva;
            public double Giacenza;
            public double CostoListino;
            public double CostoUltimo;
            public double PrezzoPromoAcquisto;
            public double ScortaMinima;
            public double Prezzo;
            public bool InPromoAcquisto;
            public bool PromoVendita;
            public double? PrezzoPromoVendita;
            public long? RepartoId;
            public long Creazione;
            public double Venduto;
            public double Fabbisogno;
            public double Quantita;
            public double GiorniCoperti;
            public int Cartoni;
            public int GiorniPromo;
            /// <summary>
            /// Effetto, Stagione and EffettoStimato start at the values set here unless they are
            /// assigned later.
            /// </summary>
            public double Effetto = 1;
            public double Stagione = 1;
            public double EffettoStimato = 1.5;
            public List<string> Motivi = new List<string>();

            /// <summary>
            /// Casts the int UM to the UMs enum and reads IsBalanceWeight from its attribute, so UM
            /// must hold a value that GetUMsAttribute can resolve.
            /// </summary>
            public bool APeso
            {
                get { return Common.Enum.EnumHelper.GetUMsAttribute((Common.Enum.UMs)UM).IsBalanceWeight; }
            }

            public double CostoUnitario
            {
                // Uses the purchase-promo price while InPromoAcquisto is set. Otherwise it uses
                // the list cost if positive and falls back to the last cost. For example, not in
                // promo with CostoListino 0 and CostoUltimo 2.5 gives 2.5.
                get { return InPromoAcquisto ? PrezzoPromoAcquisto : (CostoListino > 0 ? CostoListino : CostoUltimo); }
            }

            public double Importo
            {
                // Follows CostoUnitario's choice of cost; for example, 2.5 times a Quantita of 12
                // gives 30.
                get { return CostoUnitario * Quantita; }
            }
        }

        /// <summary>
        /// Righe is initialised empty, so a new instance never has a null row list.
        /// </summary>
        private sealed class CalcoloOrdineIa
        {
            public long Magazzino;
            public bool PerReparto;
            public List<RigaOrdineIa> Righe = new List<RigaOrdineIa>();
        }

        /// <summary>
        /// A row of promotion figures. Costo and Margine derive their values from the cost and VAT
        /// fields.
        /// </summary>
        private sealed class RigaPromozioneIa
        {
            public long ItemId;
            public string Codice;
            public string Descrizione;
            public string Reparto;
            public string Lotti;
            public double Iva;
            public double Prezzo;
            public double CostoUltimo;
            public double CostoMedio;
            public double CostoListino;
            public double Giacenza;
            public double Venduto;
            public double Sconto;
            public double PrezzoPromo;
            public int Pezzi;
            public int Scontrini;
            public int GiorniScadenza;
            public DateTime? Scadenza;
            public double Effetto = 1;
            public bool EffettoStorico;

            /// <summary>
            /// Prefers the last cost when it is positive and otherwise falls back to the average
            /// cost.
            /// </summary>
            public double Costo { get { return CostoUltimo > 0 ? CostoUltimo : CostoMedio; } }

            public double? Margine(double prezzo)
            {
                // Margin is a percentage of the net price prezzo/(1+Iva), so Iva is a fraction.
                // For example, prezzo 12.2, Iva 0.22 and Costo 7 give a net of 10 and a margin of
                // 30. The result is null when the price or the cost is not positive.
                return prezzo > 0 && Costo > 0 ? ((prezzo / (1 + Iva) - Costo) / (prezzo / (1 + Iva))) * 100 : (double?)null;
            }
        }

        /// <summary>
        /// Holds a promotion type, a description, a Dal to Al date range and a row list that starts
        /// empty.
        /// </summary>
        private sealed class CalcoloPromozioneIa
        {
            public string Tipo;
            public string Descrizione;
            public DateTime Dal;
            public DateTime Al;
            public List<RigaPromozioneIa> Righe = new List<RigaPromozioneIa>();
        }

        /// <summary>
        /// Holds week and year sales quantities split by promo and non-promo periods, plus a
        /// receipt count.
        /// </summary>
        private sealed class VenditeArticoloIa
        {
            public double Settimane;
            public double SettimaneSenzaPromo;
            public double AnnoInPromo;
            public double AnnoSenzaPromo;
            public int Scontrini;
        }

        /// <summary>
        /// This class and the two that follow are plain records carrying an ID, a day or day range
        /// as int, and the text shown for that entry.
        /// </summary>
        private sealed class LottoAvvisi
        {
            public long ID; public int Giorno; public string Codice; public string Descrizione; public bool LastCall;
        }

        private sealed class RataAvvisi
        {
            public long ID; public int Giorno; public double Resta; public string Chi;
        }

        private sealed class PromoAvvisi
        {
            public long ID; public int Dal; public int Al; public bool Confermata; public string Descrizione;
        }
    }
}
