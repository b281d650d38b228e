/*
 * VAT search criteria holding a single VAT code text.
 */
namespace Common.Model.Filter
{
    public class VatFilter : GenericFilter
    {
        public string VatCode { get; set; }
    }
}
