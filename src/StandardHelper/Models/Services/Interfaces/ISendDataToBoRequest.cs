using System.Collections.Generic;
using Common.Enum;

namespace StandardHelper.Models.Services.Interfaces
{
    /// <summary>
    /// Lines read by a mobile device, sent to the back office as an item list, inventory, order or packing slip named Name.
    /// </summary>
    public interface ISendDataToBoRequest
    {
        string Name { get; }
        string Operatore { get; }
        SendMobileType SendMobileType { get; }
        IEnumerable<ISendDataToBoLine> DataToSend { get; }
    }
}
