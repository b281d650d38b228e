using System;
using System.Data.SqlClient;
using System.Globalization;
using Common.Enum;
using StandardHelper.Enum;

namespace Common.Helper
{
    /// <summary>
    /// Builds and sends the T-SQL that brings a PosRevolution cash database in line with the
    /// catalogue. Each Build* method returns one statement (ending with ";") that inserts or
    /// updates a row and stamps it with the run's update stamp, so the statements of a batch can
    /// be concatenated and sent together with SendQuery. A synchronising run ends with the Delete*
    /// statements, which remove the rows the run did not stamp. Values are written as escaped SQL
    /// literals (texts quoted, numbers with a dot).
    /// Tables: PR_Vat(Code, Rate, UpdateStamp), PR_CashCategory(Code, SortOrder, Name, Enabled,
    /// Color, VatCode, UpdateStamp), PR_Item(Code, SortOrder, Description, VatRate, CashCategory,
    /// Active, Price, SellType, BalanceGroup, Plu, UpdateStamp), PR_Price(ItemCode, Price,
    /// UpdateStamp), PR_Barcode(Barcode, ItemCode, Multiplier, UpdateStamp), PR_Plu(BalanceGroup,
    /// Plu, ItemCode, UpdateStamp), PR_Promo(PromoCode, ItemCode, FromDate, ToDate, Price,
    /// DiscountPercent, Take, Buy, UpdateStamp), PR_UpdateRun(UpdateStamp, Sync, Started, Ended).
    /// </summary>
    public static class PosRevHelper
    {
        /// <summary>
        /// VAT table of the cash registers: code and rate. Cash categories and items refer to the code.
        /// </summary>
        private static readonly string[,] vatRates =
        {
            { "001", "22" }, { "002", "10" }, { "003", "4" }, { "004", "5" }, { "005", "0" }
        };

        /// <summary>
        /// Opens (start true) or closes (start false) an update run with the given stamp.
        /// </summary>
        public static string BuildUpdateString(bool sync, string updateDatetime, bool start)
        {
            if (start)
            {
                return "INSERT INTO PR_UpdateRun (UpdateStamp, Sync, Started, Ended) VALUES (" + text(updateDatetime) + ", " + bit(sync) + ", GETDATE(), NULL);";
            }
            return "UPDATE PR_UpdateRun SET Ended = GETDATE() WHERE UpdateStamp = " + text(updateDatetime) + ";";
        }

        /// <summary>
        /// Writes the VAT table of the cash registers.
        /// </summary>
        public static string BuildVatTable(string updateDatetime)
        {
            string sql = "";
            for (int i = 0; i < vatRates.GetLength(0); i++)
            {
                sql += upsert("PR_Vat", new[] { "Code" }, new[] { text(vatRates[i, 0]) },
                    new[] { "Rate" }, new[] { vatRates[i, 1] }, updateDatetime);
            }
            return sql;
        }

        public static string BuildCashCategoryTable(string id, string order, string name, bool enabled, string color, string vatId, string updateDatetime)
        {
            return upsert("PR_CashCategory", new[] { "Code" }, new[] { text(id) },
                new[] { "SortOrder", "Name", "Enabled", "Color", "VatCode" },
                new[] { integer(order), text(name), bit(enabled), text(color), text(vatId) }, updateDatetime);
        }

        /// <summary>
        /// Writes the item and its price. Only items in state Buy are active on the till.
        /// </summary>
        public static string BuildItems(string itemId, int order, string description, double vatValue, string cashCategory, ItemsState state, double price, SellType sellType, int? balanceGroup, int? plu, string updateDatetime)
        {
            return upsert("PR_Item", new[] { "Code" }, new[] { text(itemId) },
                       new[] { "SortOrder", "Description", "VatRate", "CashCategory", "Active", "Price", "SellType", "BalanceGroup", "Plu" },
                       new[] { integer(order), text(description), number(vatValue), text(cashCategory), bit(state == ItemsState.Buy), number(price), integer((int)sellType), integer(balanceGroup), integer(plu) }, updateDatetime)
                   + upsert("PR_Price", new[] { "ItemCode" }, new[] { text(itemId) }, new[] { "Price" }, new[] { number(price) }, updateDatetime);
        }

        public static string BuildInserOrUpdatePlu(string itemId, int balanceGroup, int plu, string updateDatetime)
        {
            return upsert("PR_Plu", new[] { "BalanceGroup", "Plu" }, new[] { integer(balanceGroup), integer(plu) },
                new[] { "ItemCode" }, new[] { text(itemId) }, updateDatetime);
        }

        public static string BuildInserOrUpdateBarcode(string itemId, string barcode, double multiplier, string updateDatetime)
        {
            return upsert("PR_Barcode", new[] { "Barcode" }, new[] { text(barcode) },
                new[] { "ItemCode", "Multiplier" }, new[] { text(itemId), number(multiplier) }, updateDatetime);
        }

        /// <summary>
        /// Writes a promotion of an item: a discount percentage on the price, or take/buy pieces.
        /// </summary>
        public static string BuildSellPromo(string itemId, DateTime from, DateTime to, string promoId, string price, string discountPercent, int take, int buy, string updateDatetime)
        {
            return upsert("PR_Promo", new[] { "PromoCode", "ItemCode" }, new[] { text(promoId), text(itemId) },
                new[] { "FromDate", "ToDate", "Price", "DiscountPercent", "Take", "Buy" },
                new[] { date(from), date(to), decimalText(price), decimalText(discountPercent), integer(take), integer(buy) }, updateDatetime);
        }

        /// <summary>
        /// Removes the item's promotions, so that the run writes them again from scratch.
        /// </summary>
        public static string DeletePromoByItem(string itemId)
        {
            return "DELETE FROM PR_Promo WHERE ItemCode = " + text(itemId) + ";";
        }

        public static string DeleteBarcode(string updateDatetime)
        {
            return deleteNotStamped("PR_Barcode", updateDatetime);
        }

        public static string DeletePlu(string updateDatetime)
        {
            return deleteNotStamped("PR_Plu", updateDatetime);
        }

        public static string DeletePrice(string updateDatetime)
        {
            return deleteNotStamped("PR_Price", updateDatetime);
        }

        public static string DeleteItems(string updateDatetime)
        {
            return deleteNotStamped("PR_Item", updateDatetime);
        }

        public static string DeleteCashCategoryTable(string updateDatetime)
        {
            return deleteNotStamped("PR_CashCategory", updateDatetime);
        }

        public static string DeleteVatTable(string updateDatetime)
        {
            return deleteNotStamped("PR_Vat", updateDatetime);
        }

        /// <summary>
        /// Runs the statements on the cash database named by the connection string, in one
        /// transaction. Returns false, after logging the reason, when the text is empty or the run
        /// fails; nothing is then changed.
        /// </summary>
        public static bool SendQuery(string query, string connectionString)
        {
            if (string.IsNullOrWhiteSpace(query) || string.IsNullOrWhiteSpace(connectionString))
            {
                return false;
            }
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlTransaction transaction = connection.BeginTransaction())
                    using (SqlCommand command = new SqlCommand(query, connection, transaction))
                    {
                        command.ExecuteNonQuery();
                        transaction.Commit();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, 0, "PosRevHelper.SendQuery");
                return false;
            }
        }

        private static string upsert(string table, string[] keyColumns, string[] keyValues, string[] columns, string[] values, string updateDatetime)
        {
            string where = "";
            for (int i = 0; i < keyColumns.Length; i++)
            {
                where += (i == 0 ? "" : " AND ") + keyColumns[i] + " = " + keyValues[i];
            }
            string set = "";
            for (int i = 0; i < columns.Length; i++)
            {
                set += columns[i] + " = " + values[i] + ", ";
            }
            return "UPDATE " + table + " SET " + set + "UpdateStamp = " + text(updateDatetime) + " WHERE " + where + "; "
                   + "IF @@ROWCOUNT = 0 INSERT INTO " + table + " (" + string.Join(", ", keyColumns) + ", " + string.Join(", ", columns) + ", UpdateStamp) VALUES ("
                   + string.Join(", ", keyValues) + ", " + string.Join(", ", values) + ", " + text(updateDatetime) + ");";
        }

        private static string deleteNotStamped(string table, string updateDatetime)
        {
            return "DELETE FROM " + table + " WHERE UpdateStamp IS NULL OR UpdateStamp <> " + text(updateDatetime) + ";";
        }

        private static string text(string value)
        {
            return value == null ? "NULL" : "N'" + value.Replace("'", "''") + "'";
        }

        private static string bit(bool value)
        {
            return value ? "1" : "0";
        }

        private static string integer(int? value)
        {
            return value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : "NULL";
        }

        private static string integer(string value)
        {
            int result;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? integer(result) : "NULL";
        }

        private static string number(double value)
        {
            return value.ToString("0.############", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A number that callers format with the current culture: either a comma or a dot is the
        /// decimal separator.
        /// </summary>
        private static string decimalText(string value)
        {
            decimal result;
            if (value != null && decimal.TryParse(value.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out result))
            {
                return result.ToString(CultureInfo.InvariantCulture);
            }
            return "NULL";
        }

        private static string date(DateTime value)
        {
            return "'" + value.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }
    }
}
