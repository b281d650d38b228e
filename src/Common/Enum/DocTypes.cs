namespace Common.Enum
{
    /// <summary>
    /// Document kinds opened by a cash register: OPENSELL on a fiscal (RT) register, MGCOPENSELL
    /// on any other.
    /// </summary>
    public static class DocTypes
    {
        public const DocumentType OPENSELL = DocumentType.SellCashBarrier;

        public const DocumentType MGCOPENSELL = DocumentType.CashSell;
    }
}
