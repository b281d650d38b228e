namespace Common.Model
{
    /// <summary>
    /// One member of a group: the item, customer, supplier, department or ingredient the line points at.
    /// </summary>
    public class GroupLinesModel
    {
        public long ID { get; set; }

        public long ElementID { get; set; }

        public string ElementCode { get; set; }

        public string ElementDescription { get; set; }
    }
}
