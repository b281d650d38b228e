/*
 * Hands out sequential document numbers per numeration type and builds item queries. takeValue
 * loads the numeration row for a type, preferring the default one and creating a row with fixed
 * defaults when none exists. It then passes the row through checkYearFunc and getNumeration, and
 * advances CurrValue by Step only when the current value cannot be reused. getItemsFilter turns an
 * ItemsFilter into one expression over Items, and getItemsCount counts the rows that match it.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;

namespace DbManager
{
    public partial class DbManager
    {
        /// <summary>
        /// Returns the numeration model for the type, advancing and saving the counter when needed;
        /// checkIfBusy decides whether a current value that is not busy may be returned again.
        /// </summary>
        private NumerationsModel takeValue(DatabaseEntities db, NumerationType numerationType, bool checkIfBusy)
        {
            int numType = numerationType.ToInt();
            // The row flagged SetDefault wins; otherwise any row of the same type is used, so a
            // type with several numerations still resolves when no default is set.
            Numerations obj = db.Numerations.AsNoTracking().Where(w => w.SetDefault == true)
                .FirstOrDefault(t => t.NumerationType == numType) ?? db.Numerations.AsNoTracking().FirstOrDefault(t => t.NumerationType == numType);
            if (obj == null)
            {
                // First use of a type seeds a row starting at 100000 with step 1; CurrValue 0
                // marks that no number has been taken yet.
                obj = new Numerations
                {
                    Start = 100000,
                    Step = 1,
                    LastTake = 0,
                    CurrValue = 0,
                    UpdateDate = DateTime.Now.Ticks,
                    UpdateBy = "System",
                    CreationDate = DateTime.Now.Ticks,
                    CreatedBy = "System",
                    Closed = false,
                    CashOperation = false
                };

                // Only the listed types can be seeded; any other type throws before anything is
                // inserted.
                switch (numerationType)
                {
                    case NumerationType.Order:
                        obj.Prefix = "ORD";
                        obj.Name = "ORDINE";
                        obj.NumerationType = NumerationType.Order.ToInt();
                        break;
                    case NumerationType.SellPromo:
                        obj.Prefix = "SP";
                        obj.Name = "PROMO VENDITA";
                        obj.NumerationType = NumerationType.SellPromo.ToInt();
                        break;
                    case NumerationType.Article:
                        obj.Prefix = "ART";
                        obj.Name = "ARTICOLO";
                        obj.NumerationType = NumerationType.Article.ToInt();
                        break;
                    case NumerationType.ShoppingList:
                        obj.Prefix = "L";
                        obj.Name = "LISTA ARTICOLO";
                        obj.NumerationType = NumerationType.ShoppingList.ToInt();
                        break;
                    case NumerationType.Inventory:
                        obj.Prefix = "INV";
                        obj.Name = "INVENTARIO";
                        obj.NumerationType = NumerationType.Inventory.ToInt();
                        break;
                    case NumerationType.CI:
                        obj.Prefix = "CI";
                        obj.Name = "FATT.CLIENTE";
                        obj.NumerationType = NumerationType.CI.ToInt();
                        break;
                    case NumerationType.CPS:
                        obj.Prefix = "CPS";
                        obj.Name = "BOLLA.CLIENTE";
                        obj.NumerationType = NumerationType.CPS.ToInt();
                        break;
                    case NumerationType.Shopping:
                        obj.Prefix = "ADJ";
                        obj.Name = "MOV.MAGAZZINO";
                        obj.NumerationType = NumerationType.Shopping.ToInt();
                        break;
                    case NumerationType.Sell:
                        obj.Prefix = "S";
                        obj.Name = "VENDITA";
                        obj.NumerationType = NumerationType.Sell.ToInt();
                        break;
                    case NumerationType.PagamentoCliente:
                        obj.Prefix = "RC";
                        obj.Name = "PAGAMENTO CLIENTE";
                        obj.NumerationType = NumerationType.PagamentoCliente.ToInt();
                        break;
                    case NumerationType.RS:
                        obj.Prefix = "RS";
                        obj.Name = "FATT.FORNITORE";
                        obj.NumerationType = NumerationType.RS.ToInt();
                        break;
                    case NumerationType.GroupArticolo:
                        obj.Prefix = "G";
                        obj.Name = "GRUPPO ARTICOLI";
                        obj.NumerationType = NumerationType.GroupArticolo.ToInt();
                        break;
                    case NumerationType.VarianteArticolo:
                        obj.Prefix = "VAR";
                        obj.Name = "VARIANTE ARTICOLO";
                        obj.NumerationType = NumerationType.VarianteArticolo.ToInt();
                        break;
                    case NumerationType.ComandaTavolo:
                        obj.Prefix = "COM";
                        obj.Name = "COMANDA TAVOLO";
                        obj.NumerationType = NumerationType.ComandaTavolo.ToInt();
                        break;
                    case NumerationType.Ingrediente:
                        obj.Prefix = "ING";
                        obj.Name = "INGREDIENTE";
                        obj.NumerationType = NumerationType.Ingrediente.ToInt();
                        break;
                    default:
                        throw new Exception("Numeration type unmanaged");
                }

                db.Numerations.SingleInsert(obj);
                // The row is re-read after the insert so later steps work on the stored record;
                // this read ignores SetDefault and takes the first row of the type.
                obj = db.Numerations.FirstOrDefault(t => t.NumerationType == numType);
            }
            obj = checkYearFunc(db, obj);
            NumerationsModel item = getNumeration(db, obj);
            // The counter moves on when busy checks are off, when no value was ever taken, or when
            // the current value is already in use; otherwise the unchanged model from
            // getNumeration is returned.
            if (!checkIfBusy || obj.CurrValue == 0 || currentValIsBusy(db, item))
            {
                // The first take starts from Start, later ones from CurrValue; with Start 100000
                // and Step 1, CurrValue 0 becomes 100001, and CurrValue 100005 becomes 100006.
                int newC = (obj.CurrValue == 0 ? obj.Start : obj.CurrValue) + obj.Step;
                obj.CurrValue = newC;
                obj.LastTake = DateTime.Now.Ticks;
                // The advanced value is saved before the model is rebuilt, so the returned model
                // reflects the stored counter.
                db.Numerations.SingleMerge(obj);
                // Rebuilt from the updated row so the model carries the new CurrValue instead of
                // the one computed before the merge.
                item = getNumeration(db, obj);
            }
            return item;
        }

        /// <summary>
        /// Delegates to the takeValue overload that takes a prefix and suffix, using those of the
        /// type's default row.
        /// </summary>
        private NumerationsModel takeValueDefault(DatabaseEntities db, NumerationType numerationType, bool checkIfBusy)
        {
            int numType = numerationType.ToInt();
            Numerations obj =
                db.Numerations.AsNoTracking()
                    .Where(t => t.NumerationType == numType && t.SetDefault == true)
                    .FirstOrDefault();
            // Unlike takeValue, no row is created here: a type without a SetDefault row yields
            // null, so callers must handle that.
            return obj != null
                ? takeValue(db, numerationType, obj.Prefix, obj.Suffix, checkIfBusy)
                : null;
        }


        /// <summary>
        /// Returns the distinct item brands in sorted order, narrowed to those containing the given
        /// text when it is not empty.
        /// </summary>
        private string[] getBrands(DatabaseEntities db, string contain)
        {
            return contain.IsNullOrEmpties()
                ? db.Items.AsNoTracking().Select(s => s.Brand).Distinct().OrderBy(s => s).ToArray()
                : db.Items.AsNoTracking().Select(s => s.Brand).Distinct().Where(w => w.Contains(contain)).OrderBy(s => s).ToArray();
        }

        private Expression<Func<Items, bool>> getItemsFilter(DatabaseEntities db, ItemsFilter filter)
        {
            // Starts from an always-true predicate so the ID and ItemCode conditions can be
            // chained onto it without a null check.
            Expression<Func<Items, bool>> query = l => (true);

            if (filter.ID.HasValue)
                query = query.AndAlso(l => l.ID == filter.ID.Value);

            // Both sides are lowercased, so the item code match ignores case.
            if (!filter.ItemCode.IsNullOrEmpties())
                query = query.AndAlso(l => l.ItemCode.ToLower() == filter.ItemCode.ToLower());

            // The optional criteria are collected separately, and each one passes filter.IsOrLogic
            // along, so that flag controls how they join each other but not how they join the ID
            // and ItemCode conditions.
            Expression<Func<Items, bool>> crit = null;
            if (!filter.Description.IsNullOrEmpties())
                crit = crit.AndAlso(l => l.Description.ToLower().Contains(filter.Description.ToLower()), filter.IsOrLogic);

            if (!filter.Barcode.IsNullOrEmpties())
                crit = crit.AndAlso(l => l.Barcodes.Any(a => a.Barcode == filter.Barcode), filter.IsOrLogic);

            if (!filter.Brand.IsNullOrEmpties())
                crit = crit.AndAlso(l => l.Brand.ToLower().Contains(filter.Brand.ToLower()), filter.IsOrLogic);

            if (filter.ItemsState.HasValue)
                crit = crit.AndAlso(l => l.State == (int)filter.ItemsState.Value, filter.IsOrLogic);

            if (filter.UM.HasValue)
                crit = crit.AndAlso(l => l.UM == (int)filter.UM.Value, filter.IsOrLogic);

            if (filter.ItemsType.HasValue)
                crit = crit.AndAlso(l => l.Type == (int)filter.ItemsType.Value, filter.IsOrLogic);

            if (filter.Gender.HasValue)
                crit = crit.AndAlso(l => l.Sex == (int)filter.Gender, filter.IsOrLogic);

            if (filter.VatId.HasValue)
                crit = crit.AndAlso(l => l.VAT == filter.VatId, filter.IsOrLogic);

            if (filter.SellType.HasValue)
                crit = crit.AndAlso(l => l.SellType == (int)filter.SellType, filter.IsOrLogic);

            if (filter.Trasmitted.HasValue)
                crit = crit.AndAlso(l => l.Trasmitted == filter.Trasmitted, filter.IsOrLogic);

            if (filter.PromoVariation.HasValue)
                crit = crit.AndAlso(l => l.PromoVariation == filter.PromoVariation, filter.IsOrLogic);

            if (filter.PriceVariation.HasValue)
                crit = crit.AndAlso(l => l.PriceVariation == filter.PriceVariation, filter.IsOrLogic);

            if (filter.Plu.HasValue)
                crit = crit.AndAlso(l => l.PLUTable.Any(a => a.PLU == filter.Plu), filter.IsOrLogic);

            if (filter.Family.HasValue)
                crit = crit.AndAlso(l => l.PLUTable.Any(a => a.Family == filter.Family), filter.IsOrLogic);

            if (filter.Plu.HasValue)
                crit = crit.AndAlso(l => l.PLUTable.Any(a => a.PLU == filter.Plu), filter.IsOrLogic);

            if (filter.Balance.HasValue)
                crit = crit.AndAlso(l => l.PLUTable.Any(a => a.BalanceID == filter.Balance), filter.IsOrLogic);

            if (filter.CashCategoryId.HasValue)
                crit = crit.AndAlso(l => l.CashCategory == filter.CashCategoryId, filter.IsOrLogic);

            if (filter.MenuCategoryId.HasValue)
                crit = crit.AndAlso(l => l.MenuCategory == filter.MenuCategoryId, filter.IsOrLogic);

            // The supplier reference is checked only when both the supplier and the reference are
            // given, and both must match on the same SuppliersReference row.
            if (filter.SuppID.HasValue && !filter.Reference.IsNullOrEmpties())
                crit = crit.AndAlso(l => l.SuppliersReference.Any(a => a.Supplier == filter.SuppID && a.Reference == filter.Reference), filter.IsOrLogic);

            // A specific CategoryId takes precedence, and MainCategoryId is ignored when both are
            // set.
            if (filter.CategoryId.HasValue)
            {
                crit = crit.AndAlso(l => l.Category == filter.CategoryId, filter.IsOrLogic);
            }
            else if (filter.MainCategoryId.HasValue)
            {
                // The subcategory IDs are loaded first so the predicate can test membership in a
                // fixed array; items without a category are excluded.
                long[] subCategories = getSubCategory(db, filter.MainCategoryId.Value);
                crit = crit.AndAlso(l => l.Category.HasValue && subCategories.Contains(l.Category.Value), filter.IsOrLogic);
            }


            // The collected criteria are attached to the base query as one group, so with
            // IsOrLogic the alternatives stay inside that group.
            return query.AndAlso(crit);
        }

        /// <summary>
        /// Builds the same predicate that getItemsFilter produces and counts the matching Items
        /// rows, with change tracking turned off.
        /// </summary>
        private int getItemsCount(DatabaseEntities db, ItemsFilter filter)
        {
            Expression<Func<Items, bool>> query = getItemsFilter(db, filter);

            return db.Items.AsNoTracking().Count(query);
        }
    }
}
