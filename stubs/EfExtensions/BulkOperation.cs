// Stands in for Z.BulkOperations (BulkOperation<T>, the options object of the bulk methods):
// only the options the callers set.
using System;
using System.Linq.Expressions;

namespace Z.BulkOperations
{
    public class BulkOperation<T>
    {
        /// <summary>
        /// Columns that identify a row when merging or synchronizing; the entity key when unset.
        /// </summary>
        public Expression<Func<T, object>> ColumnPrimaryKeyExpression { get; set; }

        /// <summary>
        /// Columns whose values, taken from the given entities, bound the rows a synchronize may delete.
        /// </summary>
        public Expression<Func<T, object>> ColumnSynchronizeDeleteKeySubsetExpression { get; set; }

        /// <summary>
        /// Columns an update writes; every non-key column when unset.
        /// </summary>
        public Expression<Func<T, object>> ColumnInputExpression { get; set; }
    }
}
