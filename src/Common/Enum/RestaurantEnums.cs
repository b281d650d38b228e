namespace Common.Enum
{
    /// <summary>
    /// Kitchen status of a restaurant order row.
    /// </summary>
    public enum RestaurantOrderRowStatus
    {
        Ordered = 0,
        InPreparation = 1,
        Ready = 2,
        Delivered = 3,
        Cancelled = 4
    }

    /// <summary>
    /// Status of a restaurant table.
    /// </summary>
    public enum RestaurantTableStatus
    {
        Available = 0
    }

    /// <summary>
    /// Shape of a restaurant table or decoration.
    /// </summary>
    public enum TableShape
    {
        Rectangular = 0
    }

    /// <summary>
    /// Kind of restaurant hall decoration.
    /// </summary>
    public enum RestaurantDecorationType
    {

    }

    /// <summary>
    /// What an ingredient does to an item.
    /// </summary>
    public enum RestaurantIngredientAction
    {

    }

    /// <summary>
    /// How a restaurant bill is split.
    /// </summary>
    public enum SplitType
    {

    }

    /// <summary>
    /// Context a restaurant printer serves.
    /// </summary>
    public enum PrinterContext
    {

    }
}
