using System.Globalization;
using System.Linq;
using System.Text;
using Common.Model;

namespace Common.Helper
{
    /// <summary>
    /// Writes the item catalogue as a UTF-8 CSV file (semicolon separated, with a header row),
    /// one row per item. Barcodes are joined with "|"; dates are yyyy-MM-dd; numbers use a dot
    /// as decimal separator; empty values stay empty.
    /// </summary>
    public static class ItemCatalogFile
    {
        private static readonly string[] header =
        {
            "ID", "ItemCode", "Description", "Barcodes", "CategoryItem", "Department", "UM", "PxC",
            "VatCode", "VatValue", "PriceGroup", "Price", "PricePromo", "WarehouseName", "Stock",
            "LastBuyDate", "LastBuyQuantity"
        };

        /// <summary>
        /// The file's bytes; rowCount is the number of item rows written.
        /// </summary>
        public static byte[] Build(ItemCatalogModel[] models, out int rowCount)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Join(";", header)).Append("\r\n");
            rowCount = 0;
            foreach (ItemCatalogModel m in models ?? new ItemCatalogModel[0])
            {
                if (m == null)
                {
                    continue;
                }
                string barcodes = m.Barcodes == null ? "" : string.Join("|", m.Barcodes.Where(b => b != null).Select(b => b.Barcode));
                string[] fields =
                {
                    m.ID.ToString(CultureInfo.InvariantCulture), m.ItemCode, m.Description, barcodes, m.CategoryItem,
                    m.Department, m.UM, number(m.PxC), m.VatCode, number(m.VatValue), m.PriceGroup, number(m.Price),
                    number(m.PricePromo), m.WarehouseName, number(m.Stock),
                    m.LastBuyDate.HasValue ? m.LastBuyDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "",
                    number(m.LastBuyQuantity)
                };
                sb.Append(string.Join(";", fields.Select(quote))).Append("\r\n");
                rowCount++;
            }
            return new UTF8Encoding(true).GetPreamble().Concat(Encoding.UTF8.GetBytes(sb.ToString())).ToArray();
        }

        private static string number(decimal? value)
        {
            return value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : "";
        }

        private static string quote(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            if (value.IndexOfAny(new[] { ';', '"', '\r', '\n' }) < 0)
            {
                return value;
            }
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
