using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbEvents : IDbInterface
    {
        bool DeleteEvents( long[] eventIDs);
        EventModel[] GetEvents(EventsFilter filter);
        EventModel GetEvent(long id);
        int GetCount(EventsFilter filter);
    }
}
