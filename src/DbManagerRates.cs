/*
 * Queries and settles instalment rates. getRatesFilter turns a RatesFilter into one expression,
 * which getSummaryRates, getRates and getRatesCount each apply to db.Rates, so totals, pages and
 * counts cover the same rows. getRates pages the filtered rows by document date and maps each one
 * with getRate, which reads the customer or the supplier side according to the cycle type.
 * paymentRate closes one open rate, then builds a payment with a single line for it and passes it
 * through addOrUpdatePayment and confirmPayment. getPaymentTypesFilter builds the matching
 * expression for payment types.
 */
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using Common.Model.Internal;
using Common.Service.ServiceModel.Rates;
using DbManager.DbOperatons;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Z.EntityFramework.Plus;

namespace DbManager
{
  public partial class DbManager
  {
    /// <summary>
    /// Builds the rate predicate by starting from a base condition and ANDing one clause, through
    /// DBUtility.AndAlso, for each criterion the filter supplies. Criteria left null add nothing,
    /// so an empty filter matches every non-cancelled rate with a positive ID.
    /// </summary>
    private Expression<Func<Rates, bool>> getRatesFilter(
      DatabaseEntities db,
      Common.Model.Filter.RatesFilter filter)
    {
      // The four optional date bounds become tick counts because RateExp and Documents.Date are
      // compared as long values. A missing bound stays null, and its clause below is then skipped.
      DateTime? expFrom = filter.ExpFrom;
      long? nullable1;
      if (!expFrom.HasValue)
      {
        nullable1 = new long?();
      }
      else
      {
        expFrom = filter.ExpFrom;
        nullable1 = new long?(expFrom.Value.Ticks);
      }
      long? fromExp = nullable1;
      expFrom = filter.ExpTo;
      long? nullable2;
      if (!expFrom.HasValue)
      {
        nullable1 = new long?();
        nullable2 = nullable1;
      }
      else
      {
        expFrom = filter.ExpTo;
        nullable2 = new long?(expFrom.Value.Ticks);
      }
      long? toExp = nullable2;
      expFrom = filter.DocFrom;
      long? nullable3;
      if (!expFrom.HasValue)
      {
        nullable1 = new long?();
        nullable3 = nullable1;
      }
      else
      {
        expFrom = filter.DocFrom;
        nullable3 = new long?(expFrom.Value.Ticks);
      }
      long? fromDoc = nullable3;
      expFrom = filter.DocTo;
      long? nullable4;
      if (!expFrom.HasValue)
      {
        nullable1 = new long?();
        nullable4 = nullable1;
      }
      else
      {
        expFrom = filter.DocTo;
        nullable4 = new long?(expFrom.Value.Ticks);
      }
      long? toDoc = nullable4;
      // Cancel != true keeps rows whose Cancel is false or null and drops only those marked true.
      Expression<Func<Rates, bool>> ratesFilter = (Expression<Func<Rates, bool>>) (l => l.ID > 0L && l.Cancel != true);
      long? nullable5 = filter.ID;
      if (nullable5.HasValue)
        ratesFilter = DBUtility.AndAlso<Rates>(ratesFilter, (Expression<Func<Rates, bool>>) (l => l.ID == filter.ID.Value), false);
      if (filter.CycleType.HasValue)
        ratesFilter = DBUtility.AndAlso<Rates>(ratesFilter, (Expression<Func<Rates, bool>>) (l => l.CycleType == (int) filter.CycleType), false);
      nullable5 = filter.PaymentMethodsId;
      if (nullable5.HasValue)
        ratesFilter = DBUtility.AndAlso<Rates>(ratesFilter, (Expression<Func<Rates, bool>>) (l => l.PaymentMethods == filter.PaymentMethodsId), false);
      nullable5 = filter.SupplierId;
      if (nullable5.HasValue)
        ratesFilter = DBUtility.AndAlso<Rates>(ratesFilter, (Expression<Func<Rates, bool>>) (l => l.Documents.SupplierId == filter.SupplierId), false);
      nullable5 = filter.CustomerId;
      if (nullable5.HasValue)
        ratesFilter = DBUtility.AndAlso<Rates>(ratesFilter, (Expression<Func<Rates, bool>>) (l => l.Documents.CustomerId == filter.CustomerId), false);
      // The document code must match exactly, but case is ignored because both sides are lowered.
      // For example, "ab12" matches "AB12" but not "AB123".
      if (!filter.DocumentCode.IsNullOrEmpties())
        ratesFilter = DBUtility.AndAlso<Rates>(ratesFilter, (Expression<Func<Rates, bool>>) (l => l.Documents.Code.ToLower() == filter.DocumentCode.ToLower()), false);
      if (filter.Closed.HasValue)
        ratesFilter = DBUtility.AndAlso<Rates>(ratesFilter, (Expression<Func<Rates, bool>>) (l => l.Closed == filter.Closed), false);
      // The date bounds are inclusive, and each one applies by itself. With only DocFrom set, rows
      // have a lower bound on document date and no upper bound.
      if (fromExp.HasValue)
        ratesFilter = DBUtility.AndAlso<Rates>(ratesFilter, (Expression<Func<Rates, bool>>) (l => l.RateExp >= fromExp), false);
      if (toExp.HasValue)
        ratesFilter = DBUtility.AndAlso<Rates>(ratesFilter, (Expression<Func<Rates, bool>>) (l => l.RateExp <= toExp), false);
      if (fromDoc.HasValue)
        ratesFilter = DBUtility.AndAlso<Rates>(ratesFilter, (Expression<Func<Rates, bool>>) (l => l.Documents.Date >= fromDoc), false);
      if (toDoc.HasValue)
        ratesFilter = DBUtility.AndAlso<Rates>(ratesFilter, (Expression<Func<Rates, bool>>) (l => l.Documents.Date <= toDoc), false);
      nullable5 = filter.OtherDestinationId;
      if (nullable5.HasValue)
        ratesFilter = DBUtility.AndAlso<Rates>(ratesFilter, (Expression<Func<Rates, bool>>) (l => l.Documents.OtherLocationID == filter.OtherDestinationId.Value), false);
      return ratesFilter;
    }

    /// <summary>
    /// Groups the filtered rates by Closed, which gives at most two groups, and folds them into one
    /// response. For example, a closed group of 2 rates (value 200, remains 50) and an open group
    /// of 3 rates (value 300, remains 300) give TotalRates 5, Total 500, TotalPaied 50 and
    /// TotalToPay 300.
    /// </summary>
    private GetSummaryRatesResponse getSummaryRates(
      DatabaseEntities db,
      Common.Model.Filter.RatesFilter filter)
    {
      Expression<Func<Rates, bool>> expression = this.getRatesFilter(db, filter);
      var array = db.Rates.AsNoTracking<Rates>().Where<Rates>(expression).GroupBy(g => g.Closed).Select(s => new
      {
        Closed = s.Key,
        RateRemains = s.Sum<Rates>((ss => ss.RateRemains)),
        TotalRates = s.Count<Rates>(),
        Total = s.Sum<Rates>((ss => ss.RateValue))
      }).ToArray();
      GetSummaryRatesResponse summaryRates = new GetSummaryRatesResponse();
      // With no matching rows the loop never runs, and the response is returned as it was
      // constructed.
      foreach (var data in array)
      {
        summaryRates.TotalRates += data.TotalRates;
        summaryRates.Total += data.Total;
        // RateRemains counts as paid for closed rates and as still to pay for open ones. RateValue
        // goes into Total whatever the state.
        if (data.Closed)
          summaryRates.TotalPaied += data.RateRemains;
        else
          summaryRates.TotalToPay += data.RateRemains;
      }
      return summaryRates;
    }

    /// <summary>
    /// Returns one page of filtered rates, newest document first. The count lambda and the filter
    /// go to getStartAndStopVirtualization, and its start and end become Skip and Take. For
    /// example, start 20 and end 40 skip 20 rows and take 20.
    /// </summary>
    private RatesModel[] getRates(DatabaseEntities db, Common.Model.Filter.RatesFilter filter)
    {
      Expression<Func<Rates, bool>> expression = this.getRatesFilter(db, filter);
      (int start, int end) virtualization = this.getStartAndStopVirtualization((Func<int>) (() => db.Rates.AsNoTracking<Rates>().Where<Rates>(expression).Count<Rates>()), (GenericFilter) filter);
      int start = virtualization.start;
      int takeValue = virtualization.end - start;
      List<RatesModel> ratesModelList = new List<RatesModel>();
      // The includes load the payment method, the document, and both parties with their other
      // locations, because getRate reads all of them from each entity. Skip and Take take lambdas,
      // so EF sends start and takeValue as query parameters.
      foreach (Rates curr in db.Rates.AsNoTracking<Rates>().Include<Rates, PaymentMethods>((Expression<Func<Rates, PaymentMethods>>) (i => i.PaymentMethods1)).Include<Rates, Documents>((Expression<Func<Rates, Documents>>) (i => i.Documents)).Include<Rates, Suppliers>((Expression<Func<Rates, Suppliers>>) (i => i.Documents.Suppliers)).Include<Rates, ICollection<OtherLocations>>((Expression<Func<Rates, ICollection<OtherLocations>>>) (i => i.Documents.Suppliers.OtherLocations)).Include<Rates, Customers>((Expression<Func<Rates, Customers>>) (i => i.Documents.Customers)).Include<Rates, ICollection<OtherLocations>>((Expression<Func<Rates, ICollection<OtherLocations>>>) (i => i.Documents.Customers.OtherLocations)).Where<Rates>(expression).OrderByDescending<Rates, long>((Expression<Func<Rates, long>>) (o => o.Documents.Date)).Skip<Rates>((Expression<Func<int>>) (() => start)).Take<Rates>((Expression<Func<int>>) (() => takeValue)).ToArray<Rates>())
        ratesModelList.Add(this.getRate(db, curr));
      return ratesModelList.ToArray();
    }

    /// <summary>
    /// Counts with the same predicate that getRates pages, so the count agrees with the listing.
    /// </summary>
    private int getRatesCount(DatabaseEntities db, Common.Model.Filter.RatesFilter filter)
    {
      Expression<Func<Rates, bool>> expression = this.getRatesFilter(db, filter);
      return db.Rates.AsNoTracking<Rates>().Count<Rates>(expression);
    }

    /// <summary>
    /// Maps a loaded rate to a RatesModel. When CycleType is 0, the other location's name comes
    /// from the customer's locations; otherwise it comes from the supplier's. The name is searched
    /// in memory in the already loaded collection.
    /// </summary>
    private RatesModel getRate(DatabaseEntities db, Rates curr)
    {
      string otherLocation = (string) null;
      if (curr.CycleType == 0)
        otherLocation = curr.Documents.Customers.OtherLocations.Where<OtherLocations>((Func<OtherLocations, bool>) (w =>
        {
          long id = w.ID;
          long? otherLocationId = curr.Documents.OtherLocationID;
          // The non-short-circuit & together with HasValue means that a null OtherLocationID
          // matches nothing, even a location whose ID is 0, so otherLocation stays null.
          return id == otherLocationId.GetValueOrDefault() & otherLocationId.HasValue;
        })).Select<OtherLocations, string>((Func<OtherLocations, string>) (s => s.Location)).FirstOrDefault<string>();
      else
        otherLocation = curr.Documents.Suppliers.OtherLocations.Where<OtherLocations>((Func<OtherLocations, bool>) (w =>
        {
          long id = w.ID;
          long? otherLocationId = curr.Documents.OtherLocationID;
          return id == otherLocationId.GetValueOrDefault() & otherLocationId.HasValue;
        })).Select<OtherLocations, string>((Func<OtherLocations, string>) (s => s.Location)).FirstOrDefault<string>();
      // UpdateDate falls back to the current time when the stored value cannot be read as a date.
      return new RatesModel()
      {
        ID = curr.ID,
        PaymentMethodsId = curr.PaymentMethods,
        PaymentMethods = curr.PaymentMethods1.PaymentMethod,
        Closed = curr.Closed,
        CycleType = curr.CycleType.ToEnum<CycleType>(),
        DocumentCode = curr.Documents.Code,
        DocumentDate = curr.Documents.Date.ToDateTime(),
        DocumentId = curr.DocumentId,
        NRate = curr.NRate,
        RateExp = curr.RateExp.ToDateTime(),
        RateRemains = curr.RateRemains,
        RateValue = curr.RateValue,
        SupplierId = curr.Documents?.SupplierId,
        Supplier = curr.Documents?.Suppliers?.Society,
        Customer = curr.Documents?.Customers?.Customer,
        CustomerId = curr.Documents?.CustomerId,
        DocumentTotal = curr.Documents.Total,
        DocumentTotalToPay = curr.Documents.TotalToPaid.GetValueOrDefault(),
        TotalRates = curr.TotalRates,
        ServerID = curr.ServerID,
        UpdateDate = curr.UpdateDate.ToDatetimeOrNull() ?? DateTime.Now,
        OtherLocation = otherLocation
      };
    }

    /// <summary>
    /// Looks up a rate by ID without tracking and returns null when no row matches; otherwise it
    /// maps the row with the entity overload.
    /// </summary>
    private RatesModel getRate(DatabaseEntities db, long id)
    {
      Rates rates = db.Rates.AsNoTracking<Rates>().FirstOrDefault<Rates>((Expression<Func<Rates, bool>>) (u => (long) u.ID == id));
      return rates == null ? (RatesModel) null : this.getRate(db, rates);
    }

    /// <summary>
    /// Settles one rate. A null model, or a rate that is missing, already closed or without a
    /// document, returns false. The rate is marked closed and written with SingleUpdate before the
    /// payment is built, and the result is true only when confirmPayment returns non-null.
    /// </summary>
    private BooleanResponse paymentRate(
      DatabaseEntities db,
      RatesModel rateModel,
      string paymentInfo,
      DateTime datePayment)
    {
      if (rateModel == null)
        return new BooleanResponse(false, Common.MessageDictionary._LR_Message.MessageCode._undefined);
      // Loads the rate together with its document and requires Closed == false, so a rate that is
      // already closed is not paid a second time.
      Rates rates = db.Rates.IncludeOptimized<Rates, Documents>((Expression<Func<Rates, Documents>>) (i => i.Documents)).Where<Rates>((Expression<Func<Rates, bool>>) (u => (long) u.ID == rateModel.ID && u.Closed == false)).FirstOrDefault<Rates>();
      if (rates == null || rates.Documents == null)
        return new BooleanResponse(false, Common.MessageDictionary._LR_Message.MessageCode._undefined);
      rates.Closed = true;
      Rates entity = rates;
      DateTime now = DateTime.Now;
      long? nullable1 = new long?(now.Ticks);
      entity.UpdateDate = nullable1;
      db.Rates.SingleUpdate<Rates>(rates);
      NumerationType ntype;
      long? nullable2 = new long?();
      long? nullable3 = new long?();
      // An Active cycle records an incoming payment for the document's customer, and any other
      // cycle records an outgoing payment for its supplier. Only one of the two party IDs is set.
      if (rates.CycleType == CycleType.Active.ToInt())
      {
        ntype = NumerationType.PaymentInAccount;
        nullable2 = rates.Documents.CustomerId;
      }
      else
      {
        ntype = NumerationType.PaymentFromAccount;
        nullable3 = rates.Documents.SupplierId;
      }
      // The payment total uses RateValue as stored in the database, while the line copies its
      // value and document details from the caller's model. Info joins the instalment position
      // with the caller's text, so NRate 2, TotalRates 5 and "bank" give "R: 2/5 => bank".
      bool confirmed = this.confirmPayment(db, this.addOrUpdatePayment(db, new PaymentsModel(rateModel.CycleType)
      {
        CustomerId = nullable2,
        PaymentDate = datePayment,
        PaymentMethodId = rates.PaymentMethods,
        SupplierId = nullable3,
        Total = rates.RateValue,
        PaymentCode = this.takeValue(db, ntype, true).GetNumerationCode(),
        Info = "R: " + rates.NRate.ToString() + "/" + rates.TotalRates.ToString() + " => " + paymentInfo,
        PaymentLines = new List<PaymentLineModel>()
        {
          new PaymentLineModel()
          {
            // RateId links the payment line back to the rate that was just closed.
            DocumentId = rateModel.DocumentId,
            ValueLine = rateModel.RateValue,
            RateId = new long?(rateModel.ID),
            Confirmed = true,
            Closed = false,
            DocumentCode = rateModel.DocumentCode,
            DocumentDate = rateModel.DocumentDate,
            DocumentTotal = rateModel.DocumentTotal,
            DocumentTotalToPaid = rateModel.DocumentTotalToPay
          }
        },
        Confirmed = true,
        Closed = false,
        UpdateDate = rateModel.UpdateDate,
        UpdateBy = rateModel.UpdateBy
      })) != null;
      // The message code is _undefined on this path whether or not the payment was confirmed.
      Common.MessageDictionary._LR_Message.MessageCode code = Common.MessageDictionary._LR_Message.MessageCode._undefined;
      return new BooleanResponse(confirmed, code);
    }

    /// <summary>
    /// Builds the payment type predicate from the base ID &gt; 0, ANDing an exact ID match, a
    /// case-insensitive substring match on PaymentType, and a payment method match, each only when
    /// the filter supplies it.
    /// </summary>
    private Expression<Func<PaymentTypes, bool>> getPaymentTypesFilter(
      DatabaseEntities db,
      Common.Model.Filter.PaymentTypeFilter filter)
    {
      Expression<Func<PaymentTypes, bool>> paymentTypesFilter = (Expression<Func<PaymentTypes, bool>>) (l => (long) l.ID > 0L);
      if (filter.ID.HasValue)
        paymentTypesFilter = DBUtility.AndAlso<PaymentTypes>(paymentTypesFilter, (Expression<Func<PaymentTypes, bool>>) (l => (long) l.ID == (long) filter.ID.Value), false);
      if (!filter.PaymentType.IsNullOrEmpties())
        paymentTypesFilter = DBUtility.AndAlso<PaymentTypes>(paymentTypesFilter, (Expression<Func<PaymentTypes, bool>>) (l => l.PaymentType.ToLower().Contains(filter.PaymentType.ToLower())), false);
      if (filter.PaymentMethodsId.HasValue)
        paymentTypesFilter = DBUtility.AndAlso<PaymentTypes>(paymentTypesFilter, (Expression<Func<PaymentTypes, bool>>) (l => l.PaymentMethods == filter.PaymentMethodsId), false);
      return paymentTypesFilter;
    }
  }
}
