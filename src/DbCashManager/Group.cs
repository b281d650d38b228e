namespace DbCashManager
{
    public static class Group
    {
        /// <summary>Group kinds as stored in Groups.GroupType; the values are those of Common.Enum.GroupsType.</summary>
        public enum GroupType
        {
            Items = (int)Common.Enum.GroupsType.Items
        }
    }
}
