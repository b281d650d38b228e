namespace Common.Enum
{
    /// <summary>
    /// Kind of item, stored as int in Items.Type.
    /// </summary>
    public enum ItemsType
    {
        Part = 0,
        Service = 1,
        Variant = 2
    }

    /// <summary>
    /// Kind of item as seen by the cash registers and the AI queries.
    /// </summary>
    public enum ItemType
    {
        Normal = 0,
        Standard = 0,
        Generic = 1,
        Variant = 2,
        Combo = 3,
        BilanciaPos = 4,
        Return = 5
    }

    /// <summary>
    /// State of an item row: 0 active, 1 disabled.
    /// </summary>
    public enum ItemState
    {
        Active = 0,
        Deleted = 1
    }

    /// <summary>
    /// State of an item.
    /// </summary>
    public enum ItemsState
    {
        Buy = 0
    }

    /// <summary>
    /// How an item is sold at the scale or the till.
    /// </summary>
    public enum ItemSellType
    {
        NotSellable = 0,
        COLLI_MISTI = 1,
        Quantity = 2,
        QuantityAskPrice = 3
    }

    /// <summary>
    /// How a stock quantity was obtained.
    /// </summary>
    public enum ItemsQuantityType
    {
        LOADED = 0
    }

    /// <summary>
    /// Kind of barcode; 4 and 5 are weight-scale codes.
    /// </summary>
    public enum BarcodeType
    {
        Undefined = 0,
        EAN8 = 1,
        EAN13 = 2,
        InternalCode = 3,
        WeightScale = 4,
        WeightScaleCommon = 5
    }

    /// <summary>
    /// Kind of scale PLU.
    /// </summary>
    public enum PluType
    {
        Pcs = 0,
        Weight = 1
    }

    /// <summary>
    /// How a cost is enhanced.
    /// </summary>
    public enum CostEnhancement
    {

    }

    /// <summary>
    /// Kind of sell promotion.
    /// </summary>
    public enum PromoType
    {
        Discount = 0,
        BuyPromo = 1,
        SupplierPromo = 2,
        GroupBy = 3,
        Safe = 4,
        Secondum = 5
    }

    /// <summary>
    /// Kind of sell promotion as stored in SellPromo.SellPromoType.
    /// </summary>
    public enum SellPromoType
    {
        Discount = 0,
        ValueDiscount = 1,
        ScontiItem = 2,
        SellPromoPriceDiscount = 3,
        Promotions = 4,
        Promotionally = 5
    }

    /// <summary>
    /// Kind of sell promotion as sent to the scales.
    /// </summary>
    public enum SellPromoTypes
    {
        Normal = 0,
        prmSconto = 1,
        Promotional = 2
    }

    /// <summary>
    /// Promotion category of the CeDi import files.
    /// </summary>
    public enum CeDiPromoCategory
    {
        SCONTATO = 1,
        TAKE_BUY = 2,
        PUNTI_EXTRA = 3,
        MEGLIO_ACQUISTATO_INSIEME = 4
    }

    /// <summary>
    /// Promotion category of an imported promotion.
    /// </summary>
    public enum PromoCategory
    {

    }

    /// <summary>
    /// Kind of material of a bill of materials.
    /// </summary>
    public enum MaterialType
    {

    }

    /// <summary>
    /// Default material type of a bill of materials line.
    /// </summary>
    public enum BomDefaultMaterialType
    {
        MaterialesRequired = 0
    }

    /// <summary>
    /// Kind of meat of a meat-control record.
    /// </summary>
    public enum MeatType
    {

    }

    /// <summary>
    /// Kind of category tree.
    /// </summary>
    public enum CategoryType
    {

    }

    /// <summary>
    /// Kind of group.
    /// </summary>
    public enum GroupsType
    {
        Items = 0,
        Suppliers = 1,
        Customes = 2,
        Departments = 3,
        Ingredients = 4
    }

    /// <summary>
    /// Kind of group as stored in Groups.GroupType.
    /// </summary>
    public enum GroupType
    {
        ByInventory = 0
    }

    /// <summary>
    /// Gender of a person.
    /// </summary>
    public enum Genders
    {

    }

    /// <summary>
    /// Juridical kind of a customer.
    /// </summary>
    public enum JuridicalEntity
    {

    }
}
