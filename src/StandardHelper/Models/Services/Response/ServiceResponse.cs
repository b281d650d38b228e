namespace StandardHelper.Models.Services.Response
{
    /// <summary>
    /// Base of the service responses: a failed call carries the exception that stopped it and an error code.
    /// </summary>
    public class ServiceResponse
    {
        public ServiceResponse()
        {
        }

        public ServiceResponse(System.Exception error, int errorCode)
        {
            Error = error;
            ErrorCode = errorCode;
        }

        public System.Exception Error { get; private set; }

        public int ErrorCode { get; private set; }
    }
}
