/*
 * Exposes nation reads and writes through IDbNation. Each call opens its own DatabaseEntities,
 * read-only for queries and writable for changes, and delegates to the shared helpers. Writes run
 * through executeTransaction at ReadCommitted.
 */
namespace DbManager
{
    using Common.Model;
    using Common.Model.Filter;
    using global::DbManager.DbOperatons;
    using global::DbManager.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    public partial class DbManager : IDbNation
    {
        #region Read
        /// <summary>
        /// Opens a fresh read-only context per call with a 180-second timeout and hands it to the
        /// shared getNation helper.
        /// </summary>
        NationModel IDbNation.GetNation(long id)
        {
            using (var db = new DatabaseEntities(readOnly: true, commandTimeout: 180))
            {
                return getNation(db, id);
            }
        }

        NationModel[] IDbNation.GetNations(NationsFilter nationFilter)
        {
            using (var db = new DatabaseEntities(readOnly: true, commandTimeout: 180))
            {
                return getNations(db, nationFilter);
            }
        }

        int IDbNation.GetCount(NationsFilter filter)
        {
            using (var db = new DatabaseEntities(readOnly: true, commandTimeout: 180))
            {
                return getNationsCount(db, filter);
            }
        }
        #endregion
        #region Write
        /// <summary>
        /// Insert or update runs in a ReadCommitted transaction on a writable context; the helper's
        /// saved model is returned.
        /// </summary>
        NationModel IDbNation.AddOrUpdateNation(NationModel nationModel)
        {
            using (var db = new DatabaseEntities(readOnly: false, commandTimeout: 180))
            {
                return executeTransaction(db, (transaction) => addOrUpdateNation(db, nationModel)
                    , isolationLevel: IsolationLevel.ReadCommitted);
            }
        }

        bool IDbNation.DeleteNation(NationModel nationModel)
        {
            using (var db = new DatabaseEntities(readOnly: false, commandTimeout: 180))
            {
                return executeTransaction(db, (transaction) => deleteNation(db, nationModel)
                    , isolationLevel: IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Copies the IDs into an array so the Contains filter can become a set-based delete;
        /// nations absent from the table are ignored, an empty input deletes nothing, and the
        /// result is true whenever the lambda completes.
        /// </summary>
        bool IDbNation.DeleteNations(NationModel[] nationModels)
        {
            using (var db = new DatabaseEntities(readOnly: false, commandTimeout: 180))
            {
                return executeTransaction(db, (transaction) =>
                {
                    var ids = new List<long>(nationModels.Select(s => s.ID)).ToArray();
                    db.Nations.BulkDelete(db.Nations.Where(t => ids.Contains(t.ID)));
                    return true;
                }
                   , isolationLevel: IsolationLevel.ReadCommitted);
            }
        }
        #endregion
    }
}
