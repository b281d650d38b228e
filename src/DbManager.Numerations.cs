/*
 * Manages numbering sequences stored in the Numerations table: it filters, pages and counts them,
 * maps rows to NumerationsModel, saves and deletes them, and hands out the next value of a
 * sequence. getNumerationsFilter builds the predicate that both getNumerations and
 * getNumerationsCount use, so a page and its total always match the same rows. The entity overload
 * of getNumeration is the single row-to-model mapping used by the read, save and take paths.
 * takeValue runs a fixed chain: lookup, checkYearFunc validation, currentValIsBusy collision
 * check, advance, then write back. Saving a row flagged SetDefault clears that flag on the other
 * rows of the same type.
 */
using System.Linq.Expressions;
using DbManager.DbOperatons;
using System.Linq;
using System;
using Common.Helper.Extention;
using System.Data.Entity;
using Common.Enum;
using Common.Model.Filter;
using Common.Model;
using Common.Helper;
using System.Collections.Generic;

namespace DbManager
{
    public partial class DbManager
    {
        /// <summary>
        /// Builds the Numerations predicate by ANDing one condition onto a base expression for each
        /// filter field that has a value; unset fields add nothing.
        /// </summary>
        Expression<Func<Numerations, bool>> getNumerationsFilter(DatabaseEntities db, NumerationsFilter filter)
        {
            // Seed predicate that matches every row with a positive ID, so each optional condition
            // below has a non-null expression to be ANDed onto.
            Expression<Func<Numerations, bool>> exprBase = w => w.ID > 0;
            if (filter.ID.HasValue)
                exprBase = DBUtility.AndAlso(exprBase, (w) => w.ID == filter.ID.Value);
            if (filter.Prefix.IsNullOrEmpties() == false)
                exprBase = DBUtility.AndAlso(exprBase, (w) => w.Prefix == filter.Prefix);
            // Name is a substring match, while Prefix and Suffix above and below need exact
            // equality.
            if (filter.Name.IsNullOrEmpties() == false)
                exprBase = DBUtility.AndAlso(exprBase, (w) => w.Name.Contains(filter.Name));
            if (filter.Suffix.IsNullOrEmpties() == false)
                exprBase = DBUtility.AndAlso(exprBase, (w) => w.Suffix == filter.Suffix);
            if (filter.SetDefault.HasValue)
                exprBase = DBUtility.AndAlso(exprBase, (w) => w.SetDefault == filter.SetDefault);
            // A null Closed column counts as false, so filtering on Closed = false also returns
            // rows where Closed was never set; CashOperation below works the same way.
            if (filter.Closed.HasValue)
                exprBase = DBUtility.AndAlso(exprBase, (w) => (w.Closed ?? false) == filter.Closed);
            if (filter.CashOperation.HasValue)
                exprBase = DBUtility.AndAlso(exprBase, (w) => (w.CashOperation ?? false) == filter.CashOperation);
            if (filter.NumerationType.HasValue)
            {
                // The enum is converted to its stored integer before the lambda is built, so the
                // expression compares the int column with a plain captured int.
                var numType = filter.NumerationType.ToInt();
                exprBase = DBUtility.AndAlso(exprBase, (w) => w.NumerationType == numType);
            }
            return exprBase;
        }
        /// <summary>
        /// getStartAndStopVirtualization receives a callback that counts the filtered rows and
        /// returns a start and stop index; the page size is their difference, e.g. start 20 and
        /// stop 40 skip 20 rows and take 20.
        /// </summary>
        NumerationsModel[] getNumerations(DatabaseEntities db, NumerationsFilter filter)
        {
            Expression<Func<Numerations, bool>> expr = getNumerationsFilter(db, filter);

            (var start, var stop) = getStartAndStopVirtualization(() => db.Numerations.AsNoTracking().Count(expr), filter);
            int takeValue = stop - start;
            var ret = new List<NumerationsModel>();

            // Rows are ordered by Prefix so Skip/Take has an ordering to page over, and ToArray
            // loads the page before each row is mapped in memory.
            foreach (var curr in db.Numerations
                .AsNoTracking()
                .Where(expr)
                .OrderBy(o => o.Prefix)
                .Skip(() => start)
                .Take(() => takeValue).ToArray())
            { ret.Add(getNumeration(db,curr)); }
                    
            return ret.ToArray();

        }

        /// <summary>
        /// Counts the same filtered rows without paging, giving the total that pairs with a
        /// getNumerations page.
        /// </summary>
        int getNumerationsCount(DatabaseEntities db, NumerationsFilter filter)
        {
            Expression<Func<Numerations, bool>> expr = getNumerationsFilter(db, filter);
            return db.Numerations.AsNoTracking().Count(expr);
        }

        /// <summary>
        /// Loads one untracked row by ID and hands it to the entity overload for mapping.
        /// </summary>
        NumerationsModel getNumeration(DatabaseEntities db, long id)
        {
            var tmp = db.Numerations.AsNoTracking().FirstOrDefault(u => u.ID == id);
            return getNumeration(db, tmp);
        }

        /// <summary>
        /// Stored tick values become DateTime, the integer type becomes the NumerationType enum,
        /// and nullable flags read as false when null.
        /// </summary>
        NumerationsModel getNumeration(DatabaseEntities db, Numerations curr)
        {

            return new NumerationsModel()
            {
                ID = curr.ID,
                NumerationType = curr.NumerationType.ToEnum<NumerationType>(),
                Prefix = curr.Prefix,
                Suffix = curr.Suffix,
                CurrValue = curr.CurrValue,
                Start = curr.Start,
                Step = curr.Step,
                LastTake = curr.LastTake.ToDateTime(),                
                CreatedBy = curr.CreatedBy,
                CreationDate = curr.CreationDate.ToDateTime(),
                UpdateDate = curr.UpdateDate.ToDateTime(),
                UpdateBy = curr.UpdateBy,
                SetDefault = curr.SetDefault.GetValueOrDefault(),
                CashOperation = curr.CashOperation.GetValueOrDefault(),
                Closed = curr.Closed.GetValueOrDefault(),
                Name = curr.Name
            };

        }

        /// <summary>
        /// An ID of 0 means insert, any other ID updates that row; either way the method ends by
        /// reading the row back from the database, so the caller gets stored values rather than its
        /// own input.
        /// </summary>
        NumerationsModel addOrUpdateNumeration(DatabaseEntities db, NumerationsModel numerationsModel)
        {
            if (numerationsModel.ID == 0)
            {

                //Codice per nuovo inserimento
                var numerationToInsert = new Numerations()
                {
                    NumerationType = numerationsModel.NumerationType.ToInt(),
                    CreationDate = numerationsModel.UpdateDate.Ticks,
                    CreatedBy = numerationsModel.UpdateBy,
                    CurrValue = numerationsModel.Start,
                    Prefix = numerationsModel.Prefix,
                    Suffix = numerationsModel.Suffix,
                    Start = numerationsModel.Start,
                    Step = numerationsModel.Step,
                    UpdateDate = numerationsModel.UpdateDate.Ticks,
                    UpdateBy = numerationsModel.UpdateBy,
                    SetDefault = numerationsModel.SetDefault,
                    Closed = numerationsModel.Closed,
                    CashOperation = numerationsModel.CashOperation,
                    Name = numerationsModel.Name,
                    LastTake = DateTime.Now.Ticks
                };
                // A new row starts with CurrValue equal to Start, takes its creation fields from
                // the model's update fields, and records the current time as LastTake.
                db.Numerations.SingleInsert(numerationToInsert);
                // The generated ID is copied back to the model so the default-clearing step and
                // the final read target the new row.
                numerationsModel.ID = numerationToInsert.ID;
                
            }
            else
            {
                // A set-based update runs in the database without loading the row; NumerationType,
                // the creation fields and LastTake are not listed, so they keep their stored
                // values.
                db.Numerations
                    .AsNoTracking()
                    .Where(w => w.ID == numerationsModel.ID)
                        .UpdateFromQuery(u => new Numerations()
                        {
                            Prefix = numerationsModel.Prefix,
                            Suffix = numerationsModel.Suffix,
                            Start = numerationsModel.Start,
                            Step = numerationsModel.Step,
                            UpdateDate = numerationsModel.UpdateDate.Ticks,
                            UpdateBy = numerationsModel.UpdateBy,
                            SetDefault = numerationsModel.SetDefault,
                            CurrValue = numerationsModel._SetCurrentVaue ? numerationsModel.CurrValue : u.CurrValue,
                            Closed = numerationsModel.Closed,
                            CashOperation = numerationsModel.CashOperation,
                            Name = numerationsModel.Name
                        });
            }

            // Keeps at most one default per numeration type: once this row is saved as default,
            // every other row of the same type loses the flag, and the ID condition spares the row
            // just saved.
            if (numerationsModel.SetDefault)
            {
                db.Numerations
                 .AsNoTracking()
                 .Where(w => w.NumerationType == (int)numerationsModel.NumerationType && w.SetDefault == true && w.ID != numerationsModel.ID)
                     .UpdateFromQuery(u => new Numerations()
                     {
                         SetDefault = false
                     });
            }


            return getNumeration(db, numerationsModel.ID);
        }

        /// <summary>
        /// Deletes by ID directly in the database and returns true even when no row matched.
        /// </summary>
        bool deleteNumeration(DatabaseEntities db, NumerationsModel numerationsModel)
        {

            db.Numerations
                .Where(w => w.ID == numerationsModel.ID)
                    .DeleteFromQuery();
            return true;
        }

        /// <summary>
        /// Validates a numeration before a value is taken and returns the same instance unchanged
        /// when it passes.
        /// </summary>
        Numerations checkYearFunc(DatabaseEntities db, Numerations numeration)
        {
            Numerations ret = numeration;
            var isFiscal = false;
            var numType = numeration.NumerationType.ToEnum<NumerationType>();
            // Only the two fiscal sales types are bound to the calendar year; every other type
            // skips the year check.
            switch (numType)
            {
                case NumerationType.DocumentiVenditaFiscaliSeriale:
                case NumerationType.DocumentiVenditaFiscali:
                    isFiscal = true;
                    break;
            }

            if (isFiscal)
            {
                var currentYear = DateTime.Now.Year;
                var takeYear = numeration.LastTake.ToDateTime().Year;
                var currTicks = DateTime.Now.Ticks;
                // A fiscal numeration whose last take fell in any earlier calendar year than the
                // current one is rejected, so it cannot carry on across a year change.
                if (currentYear > takeYear)
                {
                    // The message dictionary supplies the display name of the numeration type that
                    // goes into the event's header and body parameters.
                    var mm = Common.MessageDictionary.MessageDictonaryManager.Instance();
                    addOrUpdateEvent(db, new Common.Model.EventModel()
                    {
                        HeaderKey = "NumerationNotValidForYear",
                        HeaderParams = new[] { mm.GetNameFromEnumValue("NumerationType", numType.ToString()) },
                        BodyKey = "NumerationNotValidForYear",
                        BodyParams = new[] { mm.GetNameFromEnumValue("NumerationType", numType.ToString()) },
                        Priority = Priority.High,
                        Checked = false,
                        Timestamp = DateTime.Now
                    });
                    // Throwing here stops takeValue before any value is advanced or saved.
                    throw new Exception("Numeration not valid.");
                }
            }

            // The closed check applies to every type and comes after the year check, so a fiscal
            // numeration that is both outdated and closed reports the year error.
            if (ret.Closed.GetValueOrDefault() == true)
            {
                throw new Exception("Numeration has closed.");
            }

            return ret;

        }


        /// <summary>
        /// Returns the next code value for a numeration type, optionally narrowed by prefix and
        /// suffix, and saves the advanced state.
        /// </summary>
        NumerationsModel takeValue(DatabaseEntities db, NumerationType numerationType, string prefix, string suffix, bool checkifIsBusy)
        {
            var numType = numerationType.ToInt();
            var prefixIsNullOrEmpty = prefix.IsNullOrEmpties();
            var suffixIsNullOrEmpty = suffix.IsNullOrEmpties();

            // Prefix and suffix are compared case-insensitively; an empty argument makes its
            // condition pass for every row, and the first matching row is used.
            var numeration = db.Numerations.AsNoTracking().Where(t => t.NumerationType == numType && (prefixIsNullOrEmpty || t.Prefix.ToUpper() == prefix.ToUpper()) && (suffixIsNullOrEmpty || t.Suffix.ToUpper() == suffix.ToUpper()))
                .FirstOrDefault();
            numeration = checkYearFunc(db, numeration);

            var temp = getNumeration(db, numeration);

            temp.GetNumerationCode();

            var isBusy = currentValIsBusy(db, temp);

            // With checkifIsBusy false the value is treated as busy, which forces an advance on
            // every call.
            if (checkifIsBusy == false)
                isBusy = true;

            // The value advances by Step when the current code is already used or when the
            // sequence has never been taken. Example: CurrValue 5 and Step 1 give 6 if busy and
            // stay 5 if free; CurrValue 0 with Start 1 and Step 1 gives 2.
            if (isBusy || numeration.CurrValue == 0)
            {
                var firstVal = numeration.CurrValue == 0 ? numeration.Start : numeration.CurrValue;
                firstVal += numeration.Step;
                numeration.CurrValue = firstVal;
            }
            // LastTake is refreshed on every take, advanced or not, and it is the timestamp
            // checkYearFunc compares on the next call.
            numeration.LastTake = DateTime.Now.Ticks;
            // Writes the modified detached row back by its key before returning the mapped result.
            db.Numerations.SingleMerge(numeration);
            return getNumeration(db, numeration);

        }


       

        /// <summary>
        /// Builds the numeration's current code and reports whether a record of the matching kind
        /// already uses it.
        /// </summary>
        bool currentValIsBusy(DatabaseEntities db, NumerationsModel temp)
        {
            var currCode = temp.GetNumerationCode();
            var ret = false;

            switch (temp.NumerationType)
            {

                case NumerationType.ItemCode:
                    // Item codes count as used only on items linked to this numeration.
                    ret = db.Items.AsNoTracking().Where(
                            w => w.ItemCode == currCode
                            && w.NumerationID == temp.ID
                        ).Any();
                    break;
                // Order codes are matched across all orders, whichever numeration produced them;
                // the promo and item-list checks below work the same way.
                case NumerationType.OrderCode:
                    ret = db.Orders.AsNoTracking().Where(
                            w => w.CodeOrder == currCode
                        ).Any();
                    break;
                case NumerationType.PromoCode:
                    ret = db.SellPromo.AsNoTracking().Where(
                            w => w.SellPromoCode == currCode
                        ).Any();
                    break;
                case NumerationType.ItemListCode:
                    ret = db.ItemList.AsNoTracking().Where(
                            w => w.ItemListCode == currCode
                        ).Any();
                    break;
                // Each document numeration type is paired with one DocumentType value and is
                // limited to documents linked to this numeration, so the same code may exist under
                // another type or numeration.
                case NumerationType.DocumentiVenditaNumeration:
                    ret = db.Documents.AsNoTracking().Where(
                             w => w.Type == (int)DocumentType.DocumentoDiReso
                            && w.Code == currCode
                            && w.NumerationID == temp.ID
                        ).Any();
                    break;
                case NumerationType.DocumentiVenditaFiscaliSeriale:
                    ret = db.Documents.AsNoTracking().Where(
                                 w => w.Type == (int)DocumentType.DocumentoVendita
                            && w.Code == currCode
                            && w.NumerationID == temp.ID
                        ).Any();
                    break;
                case NumerationType.DocumentiVenditaFiscali:
                    ret = db.Documents.AsNoTracking().Where(
                                 w => w.Type == (int)DocumentType.DocumentoVenditaNonFiscale
                            && w.Code == currCode
                            && w.NumerationID == temp.ID
                        ).Any();
                    break;
                case NumerationType.DocumentiAcquistoNumeration:
                    ret = db.Documents.AsNoTracking().Where(
                                w => w.Type == (int)DocumentType.DocumentoDiAcquisto
                            && w.Code == currCode
                            && w.NumerationID == temp.ID
                        ).Any();
                    break;
                case NumerationType.DocumentiOrdineFornituraNumeration:
                    ret = db.Documents.AsNoTracking().Where(
                                 w => w.Type == (int)DocumentType.OrdineFornitura
                            && w.Code == currCode
                            && w.NumerationID == temp.ID
                        ).Any();
                    break;

                // Only inventory groups are checked; groups of other kinds can share the code.
                case NumerationType.GroupCode:
                    ret = db.Groups.AsNoTracking().Where(
                            w => w.GroupType == (int)GroupType.ByInventory
                            && w.GroupCode == currCode
                        ).Any();
                    break;
                case NumerationType.ItemVariantCode:
                    ret = db.ItemVariant.AsNoTracking().Where(
                            w =>  w.Code == currCode                             
                        ).Any();
                    break;
                // Customer payments and supplier payments share PaymentCode and are told apart by
                // which of the two IDs is set.
                case NumerationType.PaymentCode:
                    ret = db.Payments.AsNoTracking().Where(
                           w => w.CustomerId.HasValue && w.PaymentCode == currCode
                        ).Any();
                    break;
                case NumerationType.PaymentToSupplierCode:
                    ret = db.Payments.AsNoTracking().Where(
                           w => w.SupplierId.HasValue && w.PaymentCode == currCode
                        ).Any();
                    break;
                case NumerationType.DdtAccompagnamentoAcquistoNumeration:
                    ret = db.Documents.AsNoTracking().Where(
                           w => w.Type == (int)DocumentType.DdtAccompagnamentoAcquisto
                            && w.Code == currCode
                            && w.NumerationID == temp.ID
                        ).Any();
                    break;
                case NumerationType.DdtAccompagnamentoVenditaNumeration:
                    ret = db.Documents.AsNoTracking().Where(
                             w => w.Type == (int)DocumentType.DdtAccompagnamento
                            && w.Code == currCode
                            && w.NumerationID == temp.ID
                        ).Any();
                    break;
                case NumerationType.RestaurantIngredientsCode:

                    ret = db.RestaurantIngredients.AsNoTracking().Where(
                           w => w.Code == currCode
                           && w.NumerationID == temp.ID
                        ).Any();
                    break;
                // Unlike the other document cases, this check is not limited to documents of this
                // numeration.
                case NumerationType.DdtAccompagnamentoJallavikSchedaTecnica:
                    ret = db.Documents.AsNoTracking().Where(
                             w => w.Type == (int)DocumentType.SchedaTecnicaJallavik
                            && w.Code == currCode
                        ).Any();
                    break;
                        
            }

            // Types with no case here are never reported busy, so takeValue advances them only
            // when CurrValue is 0 or when advancing is forced.
            return ret;
        }

    }
}
