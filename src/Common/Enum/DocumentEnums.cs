namespace Common.Enum
{
    /// <summary>
    /// Kind of document, stored as int in Documents.Type.
    /// </summary>
    public enum DocumentType
    {
        CashSell = 0,
        DocCustInvoice = 1,
        DocCustPackingSlip = 2,
        DocSuppInvoice = 3,
        DocSuppPackingSlip = 4,
        DocInventory = 5,
        DocWarehouseAdj = 6,
        StockBalance = 7,
        Ticket = 8,
        /// <summary>Order of a restaurant table: stored as type 8, the type the code looks for open table orders by.</summary>
        Table = Ticket,
        RestaurantSell = 10,
        RestaurantOrder = 11,
        SellCashBarrier = 12,
        Delibery = 13,
        CustomerDeliveryNote = DocCustPackingSlip,
        CustomerInvoice = DocCustInvoice,
        SupplierInvoice = DocSuppInvoice,
        SupplierDeliveryNote = DocSuppPackingSlip,
        WarehouseAdjustment = DocWarehouseAdj,
        PackingSlip = 19,
        Invoice = 20,
        Receipt = 21,
        ReceiptInvoice = 22,
        DepositClosure = 23,
        TillClosure = 24,
        CreditNote = 25,
        DebitNote = 26,
        DeliveryNote = 27,
        PurchaseOrder = 28,
        DocumentoDiReso = 29,
        DocumentoVendita = 30,
        DocumentoVenditaNonFiscale = 31,
        DocumentoDiAcquisto = 32,
        OrdineFornitura = 33,
        DdtAccompagnamentoAcquisto = 34,
        DdtAccompagnamento = 35,
        SchedaTecnicaJallavik = 36,
        DocumentoInterno = 37
    }

    /// <summary>
    /// Kind of document line, stored as int in DocumentLines.LineType.
    /// </summary>
    public enum DocumentLineType
    {
        DocumentLine = 0,
        ItemLine = 1,
        Item = 52,
        Items = Item,
        Article = 53,
        Articolo = 54,
        Line = 55,
        Sell = 2,
        InventoryItem = 7,
        Invoice = 14,
        CreditInvoice = 9,
        FlagNoSoldItem = 10,
        CreditSoldItem = 56,
        CreditSoggettoArticoli = 57,
        CreditIncondizionato = 58,
        Incondizionato = 59,
        Ticket = 20,
        TICKET = Ticket,
        ReceiptPayment = 60,
        RESO = 17,
        CALCOLO_ARROTONDAMENTO = 61,
        Rounding = 62,
        DISCOUNT_COUPON = 63,
        OutDdT = 11,
        InDdT = 12,
        SalesBill = 13,
        SalesCreditNote = 15,
        CreditNote = 16,
        TicketCredit = 22,
        Receipt = 24,
        OrderWeb = 28,
        Cost = 29,
        CostStorno = 30,
        CarriedItems = 18,
        DeliveredItems = 19,
        Pallet_loading = 33,
        Pallet_unloading = 34,
        CardDocumentLine = 35,
        AutomaticDiscount = 36,
        ImportoTracciabilita = 37,
        CASHINOUT = 38,
        Discount = 39,
        DiscountPerc = 40,
        CCNumber = 41,
        Promo = 42,
        NoShowInSell = 43,
        PointOfSale = 44,
        TICKET_TOTAL_IVA_DISCOUNT_ROW = 45,
        SUPPLIER_DELIVERY_CHARGE_ROW = 46,
        SUPPLIER_OVERCHARGE_ROW = 47,
        Buy = 3,
        AdjustmentFree = 4,
        MultiAdjustmentFree = 5,
        FreeAndChargedAdjustment = 6
    }

    /// <summary>
    /// Kind of document line as used by the average-quantity query.
    /// </summary>
    public enum DocLineType
    {
        ItemLine = 1
    }

    /// <summary>
    /// Kind of row of a restaurant ticket document.
    /// </summary>
    public enum DocumentRowType
    {
        TicketHeader = 23,
        Sell = 1,
        AdditionalDiscount = 64
    }

    /// <summary>
    /// Operation requested by an imported record.
    /// </summary>
    public enum DocumentStatus
    {
        ToDelete = 1
    }

    /// <summary>
    /// Document kinds used by the mobile statistics.
    /// </summary>
    public enum DocumentTypes
    {
        Ingresso = 0
    }

    /// <summary>
    /// Kind of numeration counter, stored as int in Numerations.NumerationType.
    /// </summary>
    public enum NumerationType
    {
        ItemCode = 0,
        Article = ItemCode,
        OrderCode = 1,
        Order = OrderCode,
        PromoCode = 2,
        SellPromo = PromoCode,
        ItemListCode = 3,
        ItemList = ItemListCode,
        ShoppingList = ItemListCode,
        Inventory = 4,
        INVENTORY_DOCUMENT = Inventory,
        CI = 5,
        CPS = 6,
        Shopping = 7,
        Sell = 8,
        PagamentoCliente = 9,
        RS = 10,
        GroupCode = 11,
        GroupArticolo = GroupCode,
        ItemVariantCode = 12,
        VarianteArticolo = ItemVariantCode,
        ComandaTavolo = 13,
        RestaurantDoc = ComandaTavolo,
        RestaurantIngredientsCode = 14,
        Ingrediente = RestaurantIngredientsCode,
        DocStock = 15,
        DocumentiVenditaNumeration = 16,
        DocumentiVenditaFiscali = 17,
        DocumentiVenditaFiscaliSeriale = 18,
        DocumentiAcquistoNumeration = 19,
        DocumentiOrdineFornituraNumeration = 20,
        DdtAccompagnamentoAcquistoNumeration = 21,
        DdtAccompagnamentoVenditaNumeration = 22,
        DdtAccompagnamentoJallavikSchedaTecnica = 23,
        PaymentCode = 24,
        PaymentInAccount = PaymentCode,
        PaymentToSupplierCode = 25,
        PaymentFromAccount = PaymentToSupplierCode
    }

    /// <summary>
    /// Side of a payment cycle: the customer (active) side or the supplier (passive) side.
    /// </summary>
    public enum CycleType
    {
        Active = 0,
        Customer = 0,
        Out = 0,
        Passive = 1,
        In = 1
    }

    /// <summary>
    /// Message codes returned when a document cannot be saved.
    /// </summary>
    public enum ResponseCodes
    {
        DocumentAlreadyExist = 1,
        DateLessThanSelect = 2,
        CannotChangeWarehouseDN = 3
    }

    /// <summary>
    /// Currency of a price.
    /// </summary>
    public enum Currencies
    {
        EUR = 0,
        Eur = 0
    }

    /// <summary>
    /// Priority of a message.
    /// </summary>
    public enum Priority
    {
        Normal = 0,
        Medium = 1,
        High = 2
    }
}
