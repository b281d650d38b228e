using System.Linq;
using DbManager.DbOperatons;

namespace Common.Helper
{
    public static class CleanOldCodeNotFoundDaysHelper
    {
        /// <summary>
        /// The record of the latest clean-up of unknown scanned codes, or null when it never ran.
        /// </summary>
        public static CleanOldCodeNotFoundDays getLastTime()
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                return db.CleanOldCodeNotFoundDays.AsNoTracking().OrderByDescending(o => o.LastExecution).ThenByDescending(o => o.ID).FirstOrDefault();
            }
        }
    }
}
