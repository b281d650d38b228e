namespace Common.Model.Filter
{
    /// <summary>
    /// Base of the paged filters: ID narrows to one row, IsOrLogic joins the other conditions with OR
    /// instead of AND, CurrentPage/ItemsPerPage select a page and All asks for every row.
    /// </summary>
    public class GenericFilter
    {
        public long? ID { get; set; }

        public bool IsOrLogic { get; set; }

        public int CurrentPage { get; set; }

        public int ItemsPerPage { get; set; }

        public bool All { get; set; }
    }
}
