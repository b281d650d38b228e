/*
 * Adds no fields of its own to ServiceResponse; the second constructor passes an error and its
 * code to the base type.
 */
using StandardHelper.Models.Services.Response;

namespace Common.Service.ServiceModel.Events
{
    public class SendDataToBoResponse : ServiceResponse
    {
        public SendDataToBoResponse()
        {
        }

        public SendDataToBoResponse(System.Exception error, int errorCode)
            : base(error, errorCode)
        {
        }
    }
}
