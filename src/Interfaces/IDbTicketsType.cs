/*
 * Contract for ticket types: add or update one, delete one or a batch, and read by id or by
 * filter, with a count.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbTicketsType : IDbInterface
    {
        TicketsTypeModel AddOrUpdateTicketsType(TicketsTypeModel ticketsTypeModel);
        bool DeleteTicketsType(TicketsTypeModel ticketsTypeModel);
        bool DeleteTicketsTypes(TicketsTypeModel[] ticketsTypeModels);
        TicketsTypeModel GetTicketsType(long id);
        TicketsTypeModel[] GetTicketsTypes(TicketsTypeFilter filter);
        int GetCount(TicketsTypeFilter filter);
    }
}
