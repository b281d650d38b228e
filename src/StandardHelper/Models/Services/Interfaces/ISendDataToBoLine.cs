using System;

namespace StandardHelper.Models.Services.Interfaces
{
    /// <summary>
    /// One line read by a mobile device.
    /// </summary>
    public interface ISendDataToBoLine
    {
        string Barcode { get; }
        double Quantity { get; }
        string Lot { get; }
        DateTime? Expiration { get; }
    }
}
