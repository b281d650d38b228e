namespace StandardHelper.Enum
{
    /// <summary>
    /// How an item is sold, stored as int in Items.SellType.
    /// </summary>
    public enum SellType
    {
        Free = 0,
        Pz = 1,
        MultiPrice = 2,
        ForbidenSales = 3,
        Paused = 4
    }

    /// <summary>
    /// How a printer is connected.
    /// </summary>
    public enum PrinterConnectionType
    {

    }
}
