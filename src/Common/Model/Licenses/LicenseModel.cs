namespace Common.Model.Licenses
{
    /// <summary>
    /// Limits granted by the licence key. Without a key every limit is zero.
    /// </summary>
    public class LicenseModel
    {
        /// <summary>
        /// Number of cash registers that may be created.
        /// </summary>
        public int MaxCash { get; set; }

        /// <summary>
        /// Number of mobile devices that may connect.
        /// </summary>
        public int MaxMobile { get; set; }
    }
}
