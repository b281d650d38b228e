namespace Common.Enum
{
    /// <summary>
    /// Kind of imported record, stored as int in ImportsBuffer.ImportType. Items rows are read back
    /// as Anagrafiche (the same value); 20 to 23 are the mobile rows.
    /// </summary>
    public enum ImportType
    {
        Anagrafiche = 1,
        Items = 1,
        Item = 20,
        Categories = 2,
        Barcode = 3,
        Rifatt = 4,
        RifattAndPrice = 5,
        Supplier = 6,
        Customers = 7,
        Document = 8,
        Documento = 8,
        Promo = 9,
        PriceList = 10,
        App = 11,
        DeleteOldImport = 12,
        Mobile = 21,
        MobileCompleteUpload = 22,
        DeleteMobile = 23
    }

    /// <summary>
    /// State of an imported record, stored as int in ImportsBuffer.ImportState.
    /// </summary>
    public enum TypeImportState
    {
        Create = 0,
        Standby = 1,
        Imported = 2,
        OnError = 3
    }

    /// <summary>
    /// State of an imported record, stored as int in ImportsBuffer.ImportState.
    /// </summary>
    public enum ImportState
    {
        Create = 0,
        Standby = 1,
        Imported = 2,
        OnError = 3
    }

    /// <summary>
    /// How the price of an imported item changed.
    /// </summary>
    public enum ImportItemType
    {
        New = 0,
        PriceOff = 1,
        PriceUp = 2,
        PriceNeutral = 3
    }

    /// <summary>
    /// Kind of data sent by a mobile device.
    /// </summary>
    public enum SendMobileType
    {
        ItemList = 0,
        Inventary = 1,
        Order = 2,
        PackingSlip = 3
    }
}
