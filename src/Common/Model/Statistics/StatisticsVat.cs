/*
 * Adds a VAT code and a nullable VatValue to StatisticsModel.
 */
namespace Common.Model.Statistics
{
    public class StatisticsVat : StatisticsModel
    {
        public string VatCode { get; set; }

        public double? VatValue { get; set; }
    }
}
