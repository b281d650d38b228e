/*
 * Service response with base warehouse models and a cumulative total. Its error constructor always
 * passes error code 0 to ServiceResponse.
 */
using StandardHelper.Models.Dto;

namespace StandardHelper.Models.Services.Response
{
    public class GetBaseWarehousesResponse : ServiceResponse
    {
        public GetBaseWarehousesResponse()
        {
        }

        public GetBaseWarehousesResponse(System.Exception error)
            : base(error, 0)
        {
        }

        public double CumulativeTotal { get; set; }

        public BaseWarehousesModels[] BaseWarehousesModels { get; set; }
    }
}
