/*
 * Service response with mobile statistics models. Unlike the warehouses response, its error
 * constructor takes the error code from the caller.
 */
namespace StandardHelper.Models.Services.Response
{
    public class GetMobileStatiticsResponse : ServiceResponse
    {
        public GetMobileStatiticsResponse()
        {
        }

        public GetMobileStatiticsResponse(System.Exception error, int errorCode)
            : base(error, errorCode)
        {
        }

        public MobileStatiticsModels[] MobileStatiticsModels { get; set; }
    }
}
