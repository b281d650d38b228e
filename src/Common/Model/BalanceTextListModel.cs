/*
 * Links a scale, by BalanceID, to one numbered text list with its text and description.
 */
namespace Common.Model
{
    public class BalanceTextListModel
    {
        public long ID { get; set; }

        public long BalanceID { get; set; }

        public int TextListID { get; set; }

        public string TextList { get; set; }

        public string TextListDescription { get; set; }
    }
}
