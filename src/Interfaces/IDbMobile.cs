/*
 * Mobile contract. Each method takes a request as a StandardHelper interface and returns a
 * StandardHelper response type, not a Common model.
 */
using Common.Service.ServiceModel.Events;
using StandardHelper.Models.Services.Interfaces;
using StandardHelper.Models.Services.Response;

namespace DbManager.Interfaces
{
    public interface IDbMobile : IDbInterface
    {
        GetBaseWarehousesResponse GetBaseWarehouses(IGetBaseWarehousesRequest iRequest);
        GetMobileStatiticsResponse GetMobileStatitics(IGetMobileStatiticsRequest iRequest);
        SendDataToBoResponse SendDataToBo(ISendDataToBoRequest iRequest);
    }
}
