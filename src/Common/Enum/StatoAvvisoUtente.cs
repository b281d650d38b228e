using System;
using System.Collections.Generic;

namespace Common.Enum
{
    /// <summary>
    /// What a user did with one kind of alert: snoozed until when, last shown when, and which
    /// cases were read (null when nothing is recorded).
    /// </summary>
    public class StatoAvvisoUtente
    {
        public DateTime? RimandatoFino { get; set; }

        public DateTime? Mostrato { get; set; }

        public HashSet<long> Letti { get; set; }
    }
}
