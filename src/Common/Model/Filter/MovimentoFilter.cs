using System;
using System.Linq.Expressions;
using Common.Model;
using DbManager.DbOperatons;

namespace Common.Model.Filter
{
    public class MovimentoFilter
    {
        public ItemModel ItemVariant { get; set; }

        public DateTime? DateFrom { get; set; }

        public DateTime? DateTo { get; set; }

        /// <summary>
        /// The condition on the movements view: movements dated from DateFrom to DateTo (each bound only when set).
        /// </summary>
        public Expression<Func<vwMovimento, bool>> ToExpression()
        {
            var from = DateFrom;
            var to = DateTo;
            return m => (!from.HasValue || m.Data >= from.Value) && (!to.HasValue || m.Data <= to.Value);
        }
    }
}
