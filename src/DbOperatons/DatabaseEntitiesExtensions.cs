namespace DbManager.DbOperatons
{
    /// <summary>
    /// Column values used by the basket (bill of materials) import code.
    /// </summary>
    public static class DatabaseEntitiesExtensions
    {
        public static class InventoryHead
        {
            /// <summary>
            /// Values of Items.Type for items produced from a bill of materials; the value follows the
            /// members of Common.Enum.ItemsType.
            /// </summary>
            public static class ItemsTypeEnum
            {
                public const int ProductionItems = 3;
            }
        }
    }
}
