namespace Common.Enum
{
    /// <summary>
    /// Role of this server in a master/slave installation, stored as int in ServerConfig.ServerType.
    /// </summary>
    public enum ServerType
    {
        Master = 0,
        MASTER = 0,
        MasterServer = 0,
        Main = 0,
        Parent = 0,
        Slave = 1,
        ServerLeaf = 1,
        BackOffice = 2,
        BoBackOffice = 2,
        Server = 3,
        Single = 4,
        Restaurant = 5
    }

    /// <summary>
    /// Kind of record that can be assigned to slave servers.
    /// </summary>
    public enum EntityType
    {
        Items = 0,
        CashBarrier = 1,
        Departments = 2,
        ItemsCategories = 3,
        PaymentMethods = 4,
        PaymentTypes = 5,
        PriceGroup = 6,
        Suppliers = 7,
        Users = 8,
        Vat = 9,
        TicketsType = 10,
        Warehouse = 11,
        Groups = 12,
        SellPromo = 13,
        RestaurantIngredients = 14,
        Balances = 15,
        CashCategories = 16,
        Customers = 17,
        DOCUMENT = 18
    }

    /// <summary>
    /// State of a cash register or scale: 0 active, any other value closed or on error.
    /// </summary>
    public enum State
    {
        Active = 0,
        Closed = 1
    }

    /// <summary>
    /// Kind of cash register software: 1 PosRevolution, 2 Posware, 3 Ditron.
    /// </summary>
    public enum CashType
    {
        Nerp_Omega = 0
    }

    /// <summary>
    /// Kind of operation of a cash register or a buffer record.
    /// </summary>
    public enum TypeOperation
    {
        Cashless = 0,
        UpdateBufferState = 1
    }

    /// <summary>
    /// Brand of a scale.
    /// </summary>
    public enum BalanceBrand
    {
        Cbres = 0
    }

    /// <summary>
    /// Brand of a scale as stored in Balances.BalanceBrand.
    /// </summary>
    public enum BalanceBrandsEnum
    {
        OMEGA = 0,
        BIZERBA = 1
    }

    /// <summary>
    /// Kind of scale operation.
    /// </summary>
    public enum BalanceType
    {
        Prepacked = 1
    }

    /// <summary>
    /// Kind of weight-scale barcode sent to the Posware cash registers.
    /// </summary>
    public enum BarcodeRestType
    {
        BarcodeQuantity = 4,
        WeightedAndPrice = 5
    }

    /// <summary>
    /// Transmission state of an electronic price label.
    /// </summary>
    public enum ProductState
    {
        TransmissionStopped = 1
    }

    /// <summary>
    /// Format of the sales files sent to the distribution centre.
    /// </summary>
    public enum CeDiType
    {
        Ergon = 0,
        CustomDitron = 1,
        FattoriaSolution = 2
    }

    /// <summary>
    /// Command timeouts, in seconds, used when a connection is opened.
    /// </summary>
    public enum DbManagerOpenConnection
    {
        FirstTime = 30
    }

    /// <summary>
    /// Kind of poll of the cash registers.
    /// </summary>
    public enum PollEnum
    {
        PollPosAdmin = 0
    }

    /// <summary>
    /// Kind of cash operation.
    /// </summary>
    public enum CashOperationType
    {

    }

    /// <summary>
    /// Privileges of a user on the cash registers.
    /// </summary>
    public enum CashPriviledge
    {

    }

    /// <summary>
    /// Level of a user.
    /// </summary>
    public enum UserLevel
    {

    }

    /// <summary>
    /// Kind of message sent through the pipe.
    /// </summary>
    public enum MsgType
    {
        ObjectUpdated = 0,
        Server = 1
    }

    /// <summary>
    /// Subject of a message sent through the pipe.
    /// </summary>
    public enum MsgSubType
    {
        Balance = 0,
        UpdateCashBarrier = 1,
        DeleteCashBarrier = 2
    }
}
