using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Common.Helper;
using Common.Model;
using StandardHelper.Models.Internal;

namespace Common.ElettronicPrice
{
    /// <summary>
    /// Hands the prices of changed items to the electronic shelf label system by writing an
    /// import file (UTF-8, semicolon separated, with a header row) into the folder of the setting
    /// "ElectronicPrice:Folder". The file is named ItemPrices_{yyyyMMddHHmmss}.csv; it is written under a temporary name and then renamed,
    /// so the label system never reads a half-written file.
    /// </summary>
    public static class ElectronicPriceManager
    {
        private static readonly string[] header =
        {
            "ItemId", "ItemCode", "Description", "Ean", "EanList", "Plu", "UM", "ItemWeight", "Stock",
            "UnitPrice", "DiscountUnitPrice", "TotalPrice", "PromoType", "FromPromoDisc", "ToPromoDisc"
        };

        /// <summary>
        /// Writes the file and returns its path; returns null, writing nothing, when there is no
        /// item or no folder is configured (the latter is logged).
        /// </summary>
        public static string Send(List<ItemForElectronicPriceModel> items, ServerConfigModel serverConfig)
        {
            if (items == null || items.Count == 0)
            {
                return null;
            }
            string folder = ConfigHelper.GetValue("ElectronicPrice", "Folder");
            if (string.IsNullOrWhiteSpace(folder))
            {
                Logger.Warning("Electronic price labels: setting ElectronicPrice:Folder is not set, " + items.Count + " item(s) not sent.");
                return null;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Join(";", header)).Append("\r\n");
            foreach (ItemForElectronicPriceModel i in items.Where(w => w != null))
            {
                string[] fields =
                {
                    i.ItemId.ToString(CultureInfo.InvariantCulture), i.ItemCode, i.Description, i.Ean, i.EanList,
                    i.Plu.HasValue ? i.Plu.Value.ToString(CultureInfo.InvariantCulture) : "", i.UM, number(i.ItemWeight),
                    number(i.Stock), number(i.UnitPrice), number(i.DiscountUnitPrice), number(i.TotalPrice), i.PromoType,
                    date(i.FromPromoDisc), date(i.ToPromoDisc)
                };
                sb.Append(string.Join(";", fields.Select(quote))).Append("\r\n");
            }
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "ItemPrices_" + DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + ".csv");
            string temporary = path + ".tmp";
            File.WriteAllText(temporary, sb.ToString(), new UTF8Encoding(true));
            File.Move(temporary, path, true);
            return path;
        }

        private static string number(double? value)
        {
            return value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : "";
        }

        private static string date(DateTime? value)
        {
            return value.HasValue ? value.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : "";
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
