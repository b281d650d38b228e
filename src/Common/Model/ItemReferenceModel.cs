namespace Common.Model
{
    public class ItemReferenceModel : ItemModel
    {
        /// <summary>Code of the first supplier reference loaded with the item (null without one).</summary>
        public string _reference
        {
            get
            {
                var first = firstReference();
                return first == null ? null : first.Reference;
            }
        }

        /// <summary>ID of the first supplier reference loaded with the item (0 without one).</summary>
        public long _referenceId
        {
            get
            {
                var first = firstReference();
                return first == null ? 0 : first.ID;
            }
        }

        /// <summary>Price of the first price loaded with the item (the default price group's when only that one is loaded).</summary>
        public double? DefaultPrice
        {
            get
            {
                if (PriceTable == null || PriceTable.Length == 0 || PriceTable[0] == null)
                    return null;
                return PriceTable[0].Price;
            }
        }

        private SupplierReferenceModel firstReference()
        {
            if (SupplierReferences == null || SupplierReferences.Length == 0)
                return null;
            return SupplierReferences[0];
        }
    }
}
