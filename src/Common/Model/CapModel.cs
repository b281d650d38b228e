using System.Collections.Generic;

namespace Common.Model
{
    /// <summary>
    /// A postal code with the suppliers that serve it.
    /// </summary>
    public class CapModel
    {
        public long ID { get; set; }

        public List<SupplierModel> Suppliers { get; set; }
    }
}
