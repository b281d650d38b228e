/*
 * Account search criteria. The three bools are plain, not nullable, so each always has a value,
 * false by default.
 */
namespace Common.Model.Filter
{
    public class AccountingAccountFilter : GenericFilter
    {
        public string AccountingAccount { get; set; }

        public bool MainAccountOnly { get; set; }

        public bool SubAccountOnly { get; set; }

        public bool WithSubAccount { get; set; }
    }
}
