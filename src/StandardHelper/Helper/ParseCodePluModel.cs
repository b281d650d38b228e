using Common.Model;

namespace StandardHelper.Helper
{
    /// <summary>
    /// What a scanned scale code stands for: either a PLU of a scale (IsPlu, with the scale, the
    /// PLU number and the printed price in hundredths) or a bag of a scale group (IsBag, with the
    /// group and the bag number).
    /// </summary>
    public class ParseCodePluModel
    {
        public bool IsPlu { get; set; }

        public BalanceModel Balance { get; set; }

        public int Plu { get; set; }

        /// <summary>
        /// Price printed in the code, in hundredths.
        /// </summary>
        public int? Price { get; set; }

        public bool IsBag { get; set; }

        public int? BalanceGroup { get; set; }

        public int? Bag { get; set; }
    }
}
