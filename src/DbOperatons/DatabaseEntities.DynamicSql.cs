/*
 * Runs arbitrary SQL text on the context's own connection and copies every row of the first result
 * set into a TableResult, each row a list of name/value fields in column order. The command joins
 * the context's current transaction and command timeout, so it sees uncommitted work done through
 * the same context. The connection's state is restored on exit: it is closed only when this method
 * was the one that opened it.
 */
using System.Data;
using System.Data.Common;

namespace DbManager.DbOperatons
{
    public partial class DatabaseEntities
    {
        /// <summary>
        /// Executes the SQL text and reads every row of its first result set. The connection is opened
        /// for the call when it is closed and closed again afterwards.
        /// </summary>
        public DatabaseEntitiesExtension.TableResult DynamicListFromSql(string sql)
        {
            var result = new DatabaseEntitiesExtension.TableResult();
            DbConnection connection = this.Database.Connection;
            // Records whether this method opened the connection; one the caller or an open
            // transaction already holds is left open in finally, since closing it would end that
            // work.
            bool opened = false;
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
                opened = true;
            }
            try
            {
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    // A command on a connection that has an open local transaction has to be
                    // enlisted in it, or it runs outside that transaction or is refused by the
                    // provider.
                    if (this.Database.CurrentTransaction != null)
                    {
                        command.Transaction = this.Database.CurrentTransaction.UnderlyingTransaction;
                    }
                    if (this.Database.CommandTimeout.HasValue)
                    {
                        command.CommandTimeout = this.Database.CommandTimeout.Value;
                    }
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new DatabaseEntitiesExtension.Row();
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                // DBNull becomes a plain null so callers can test fields with a
                                // null check; the field name comes from the result set column, so
                                // aliases in the SQL text set it.
                                row.Fields.Add(new DatabaseEntitiesExtension.Field
                                {
                                    Name = reader.GetName(i),
                                    Value = reader.IsDBNull(i) ? null : reader.GetValue(i)
                                });
                            }
                            result.Rows.Add(row);
                        }
                    }
                }
            }
            finally
            {
                if (opened)
                {
                    connection.Close();
                }
            }
            return result;
        }
    }
}
