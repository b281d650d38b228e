using System;
using System.Collections.Generic;
using System.Linq;

namespace DbManager.DbOperatons
{
    /// <summary>
    /// Rows of a free SQL text read by DatabaseEntities.DynamicListFromSql.
    /// </summary>
    public static class DatabaseEntitiesExtension
    {
        public class Field
        {
            public string Name { get; set; }

            /// <summary>
            /// The column value, with database nulls turned into null.
            /// </summary>
            public object Value { get; set; }
        }

        public class Row
        {
            public Row()
            {
                this.Fields = new List<Field>();
            }

            public List<Field> Fields { get; private set; }

            /// <summary>
            /// The field with this column name (case-insensitive, spaces around the name ignored, as
            /// the statistics pass padded names such as " Department "), or null when the row has no
            /// such column.
            /// </summary>
            public Field GetFieldByName(string name)
            {
                return this.Fields.FirstOrDefault(f => string.Equals(f.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));
            }
        }

        public class TableResult
        {
            public TableResult()
            {
                this.Rows = new List<Row>();
            }

            public List<Row> Rows { get; private set; }
        }
    }
}
