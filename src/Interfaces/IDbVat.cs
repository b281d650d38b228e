/*
 * Contract for VAT codes: add or update, delete one or a batch, read by id or filter, and count.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbVat : IDbInterface
    {
        VatModel AddOrUpdateVat(VatModel vatModel);
        bool DeleteVat(VatModel vatModel);
        bool DeleteVats(VatModel[] vatModels);
        VatModel GetVat(long id);
        VatModel[] GetVats(VatFilter vatFilter);
        int GetCount(VatFilter filter);
    }
}
