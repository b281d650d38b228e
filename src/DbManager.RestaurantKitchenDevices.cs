/*
 * Writes and deletes kitchen device rows. addOrUpdateRestaurantKitchenDevice treats ID 0 as a new
 * row and any other ID as an existing one. It copies the model's fields onto the entity, saves it
 * with a single insert or merge, and returns the device read back by its ID.
 * deleteRestaurantKitchenDevice removes rows by ID with one delete query.
 */
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Linq.Expressions;

namespace DbManager
{
    public partial class DbManager
    {
        #region CRUD

        /// <summary>
        ///  Aggiunge data restaurant device
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        private RestaurantKitchenDeviceModel addOrUpdateRestaurantKitchenDevice(DatabaseEntities db, RestaurantKitchenDeviceModel model)
        {
            RestaurantKitchenDevices curr;

            // ID 0 marks a new device; its creation stamp is copied from the update stamp, so both
            // dates hold the same ticks on insert.
            if (model.ID == 0)
            {
                curr = new RestaurantKitchenDevices()
                {
                    CreatedBy = model.UpdateBy,
                    CreationDate = model.UpdateDate.Ticks
                };
            }
            else
            {
                curr = db.RestaurantKitchenDevices.FirstOrDefault(t => t.ID == model.ID);

                // An unknown non-zero ID returns null and writes nothing.
                if (curr == null)
                    return null;
            }


            curr.DeviceCode = model.DeviceCode;
            curr.HardwareId = model.HardwareId;
            curr.Description = model.Description;
            curr.Enabled = model.Enabled;
            curr.PrinterId = model.PrinterId;
            curr.UpdateBy = model.UpdateBy;
            // Dates are stored as long tick values, not as DateTime.
            curr.UpdateDate = model.UpdateDate.Ticks;

            #region SAVE/UPDATE/INSERT

            if (model.ID == 0)
            {
                db.RestaurantKitchenDevices.SingleInsert(curr);
            }
            else
            {
                db.RestaurantKitchenDevices.SingleMerge(curr);
            }

            #endregion SAVE/UPDATE/INSERT


            // The caller receives the stored state as read back, not the model it passed in.
            return getRestaurantKitchenDevice(db, curr.ID);
        }

        /// <summary>
        ///  Elimina restaurant device
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        private bool deleteRestaurantKitchenDevice(DatabaseEntities db, RestaurantKitchenDeviceModel model)
        {
            db.RestaurantKitchenDevices
                .Where(w => w.ID == model.ID).DeleteFromQuery();

            // True is returned even when no row had that ID.
            return true;
        }

        #endregion CRUD
    }
}
