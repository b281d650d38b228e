/*
 * Selects document lines; DocId is non-nullable, so it is zero until assigned.
 */
using System;

namespace Common.Model.Filter
{
    public class DocumentLinesFilter : GenericFilter
    {
        public DateTime? DateStart { get; set; }

        public long DocId { get; set; }
    }
}
