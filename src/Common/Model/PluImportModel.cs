/*
 * Extends PluModel with an int BalanceGroup, usable wherever a PluModel is expected.
 */
namespace Common.Model
{
    public class PluImportModel : PluModel
    {
        public int BalanceGroup { get; set; }
    }
}
