/*
 * Declares event storage: add-or-update, bulk delete by id, a filtered list, lookup by id and a
 * count.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbEvents : IDbInterface
    {
        EventModel AddOrUpdateEvent(EventModel eventModel);
        bool DeleteEvents( long[] eventIDs);
        EventModel[] GetEvents(EventsFilter filter);
        EventModel GetEvent(long id);
        int GetCount(EventsFilter filter);
    }
}
