using Common.Enum;

namespace Common.Model
{
    public class ServerConfigModel
    {
        public ServerType ServerType { get; set; }

        public bool AutoGenerationImportDocument { get; set; }

        public CeDiType CeDiType { get; set; }

        public long? CeDiSupplierId { get; set; }

        public long? CeDiPriceGroupId { get; set; }

        public bool CeDiImportPlu { get; set; }

        public bool CeDiImportExternalBarcode { get; set; }

        public long? DefaultPriceGroup { get; set; }
    }
}
