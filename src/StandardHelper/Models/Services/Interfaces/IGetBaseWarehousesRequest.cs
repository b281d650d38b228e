namespace StandardHelper.Models.Services.Interfaces
{
    /// <summary>
    /// Request for today's takings of every warehouse; it carries no parameters.
    /// </summary>
    public interface IGetBaseWarehousesRequest
    {
    }
}
