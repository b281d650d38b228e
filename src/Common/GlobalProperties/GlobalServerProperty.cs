using System;
using Common.Enum;
using Common.Helper;
using Common.Model.Licenses;

namespace Common.GlobalProperties
{
    /// <summary>
    /// Properties of the running server. The first call of Instance() reads them from the
    /// ConfigHelper settings Server:ServerType (the number of a ServerType), Server:ValidateCustInvoice
    /// (1 or true), Server:ItemsImageFolder, Server:ItemsCategoryImageFolder and
    /// Server:CashCategoryImageFolder; the host may also set them directly.
    /// The licence starts empty, so its limits are zero until the host sets one.
    /// </summary>
    public class GlobalServerProperty
    {
        private static readonly Lazy<GlobalServerProperty> instance = new Lazy<GlobalServerProperty>(() => new GlobalServerProperty());

        private GlobalServerProperty()
        {
            ServerType = (ServerType)ConfigHelper.GetValueInt("Server", "ServerType");
            ValidateCustInvoice = ConfigHelper.GetValueInt("Server", "ValidateCustInvoice") == 1 || "true".Equals(ConfigHelper.GetValue("Server", "ValidateCustInvoice"), StringComparison.OrdinalIgnoreCase);
            ItemsImageFolder = ConfigHelper.GetValue("Server", "ItemsImageFolder");
            ItemsCategoryImageFolder = ConfigHelper.GetValue("Server", "ItemsCategoryImageFolder");
            CashCategoryImageFolder = ConfigHelper.GetValue("Server", "CashCategoryImageFolder");
            LicenseModel = new LicenseModel();
        }

        public static GlobalServerProperty Instance()
        {
            return instance.Value;
        }

        public ServerType ServerType { get; set; }

        /// <summary>
        /// When true, customer invoices and delivery notes are checked before they are saved.
        /// </summary>
        public bool ValidateCustInvoice { get; set; }

        public string ItemsImageFolder { get; set; }

        public string ItemsCategoryImageFolder { get; set; }

        public string CashCategoryImageFolder { get; set; }

        public LicenseModel LicenseModel { get; set; }

        /// <summary>
        /// Throws when the licence allows no mobile device.
        /// </summary>
        public void CheckMobile()
        {
            if (LicenseModel == null || LicenseModel.MaxMobile <= 0)
            {
                throw new UnauthorizedAccessException("The licence does not allow mobile devices.");
            }
        }
    }
}
