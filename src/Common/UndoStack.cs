using System.Collections.Generic;
using Common.Enum;

namespace Common
{
    /// <summary>
    /// Records written by an operation, so that the caller can undo them. Nuovo holds the records
    /// the operation created.
    /// </summary>
    public class UndoStack
    {
        public UndoStack()
        {
            Nuovo = new UndoEntries();
        }

        public UndoEntries Nuovo { get; private set; }
    }

    public class UndoEntries : List<UndoEntry>
    {
        /// <summary>
        /// Records that a row of the given kind was created with id, where previousId is the row it
        /// replaced (null when none).
        /// </summary>
        public void Add(EntityType entityType, long? previousId, long id)
        {
            Add(new UndoEntry { EntityType = entityType, PreviousId = previousId, Id = id });
        }
    }

    public class UndoEntry
    {
        public EntityType EntityType { get; set; }

        public long? PreviousId { get; set; }

        public long Id { get; set; }
    }
}
