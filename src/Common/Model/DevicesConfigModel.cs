namespace Common.Model
{
    /// <summary>
    /// Configuration of a device: its code and the folder of its export files.
    /// </summary>
    public class DevicesConfigModel
    {
        public string DeviceCode { get; set; }

        public string ErgoPath { get; set; }
    }
}
