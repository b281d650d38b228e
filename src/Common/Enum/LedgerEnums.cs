namespace Common.Enum
{
    /// <summary>
    /// Kind of item ledger entry. 6 is a transfer, which the summaries leave out.
    /// </summary>
    public enum EntryType
    {
        Open = 0,
        InitialStock = 0,
        PositiveAdjust = 1,
        AdjustPositive = 1,
        NegativeAdjust = 2,
        AdjustNegative = 2,
        Purcharse = 3,
        Purchase = 3,
        Buy = 3,
        BuyDDT = 3,
        Sales = 4,
        Sale = 4,
        SellDDT = 4,
        PurchaseReturned = 5,
        PurchaseReturn = 5,
        BuyReturnedDDT = 5,
        Transfer = 6,
        SaleReturned = 7,
        SaleReturn = 7,
        SellReturnedDDT = 7,
        SalesReversal = 8,
        SellReversalDDT = 8,
        Injury = 9,
        Loading = 10,
        Unloading = 11
    }

    /// <summary>
    /// Kind of item ledger entry as used by the AI queries.
    /// </summary>
    public enum ItemLeadgerEntryType
    {
        Buy = 3
    }

    /// <summary>
    /// Kind of item value ledger entry.
    /// </summary>
    public enum ValueEntryType
    {
        DirectCost = 0
    }

    /// <summary>
    /// Kind of fidelity point entry.
    /// </summary>
    public enum PointEntryType
    {
        Generic = 0,
        PositiveAdjust = 1,
        NegativeAdjust = 2,
        Expired = 3,
        Collected = 4,
        Consuming = 5
    }
}
