/*
 * Declares the context's entity sets, one per mapped table or view; the query methods of the
 * context reach their data only through these properties. Each is virtual with a public setter, so
 * Entity Framework 6 can assign the sets when the context is created and derived types can
 * override them. Removing or renaming a set changes the model, and any query or lookup that reads
 * it, such as the item and supplier-reference lists, must change with it.
 */
using System.Data.Entity;

namespace DbManager.DbOperatons
{
    public partial class DatabaseEntities
    {
        /// <summary>
        /// Items is the base of the item filters. Barcodes, PLUTable and SuppliersReference are
        /// searched through Any subqueries keyed by item id, and PriceTable is read by item and
        /// price group.
        /// </summary>
        public virtual DbSet<Items> Items { get; set; }
        public virtual DbSet<ItemsServerMap> ItemsServerMap { get; set; }
        public virtual DbSet<Barcodes> Barcodes { get; set; }
        public virtual DbSet<PriceTable> PriceTable { get; set; }
        public virtual DbSet<PLUTable> PLUTable { get; set; }
        /// <summary>
        /// ItemsCategories holds both categories and menu categories; a row's MainCategory links a
        /// subcategory to its parent for the category filters.
        /// </summary>
        public virtual DbSet<ItemsCategories> ItemsCategories { get; set; }
        public virtual DbSet<ItemsCategoriesServerMap> ItemsCategoriesServerMap { get; set; }
        public virtual DbSet<Departments> Departments { get; set; }
        public virtual DbSet<DepartmentsServerMap> DepartmentsServerMap { get; set; }
        /// <summary>
        /// VAT supplies the code and rate for an item's VAT id; an item whose id has no row reports
        /// a null code and rate 0.
        /// </summary>
        public virtual DbSet<VAT> VAT { get; set; }
        public virtual DbSet<VatServerMap> VatServerMap { get; set; }
        public virtual DbSet<ItemVariant> ItemVariant { get; set; }
        public virtual DbSet<ItemVariantLine> ItemVariantLine { get; set; }
        public virtual DbSet<ItemList> ItemList { get; set; }
        public virtual DbSet<ItemListLine> ItemListLine { get; set; }
        public virtual DbSet<Bags> Bags { get; set; }
        public virtual DbSet<Bag> Bag { get; set; }
        public virtual DbSet<BagItem> BagItem { get; set; }
        public virtual DbSet<Item_Ledger_Entry> Item_Ledger_Entry { get; set; }
        /// <summary>
        /// ItemsCost and ItemStocks are read per item and warehouse; stock rows are summed, and
        /// cost rows are reduced to one per item.
        /// </summary>
        public virtual DbSet<ItemsCost> ItemsCost { get; set; }
        public virtual DbSet<ItemStocks> ItemStocks { get; set; }
        public virtual DbSet<ItemValueStocks> ItemValueStocks { get; set; }
        public virtual DbSet<ItemLotsAndExpirations> ItemLotsAndExpirations { get; set; }
        public virtual DbSet<ItemPriceHistory> ItemPriceHistory { get; set; }
        public virtual DbSet<BillOfMaterials> BillOfMaterials { get; set; }
        public virtual DbSet<Documents> Documents { get; set; }
        public virtual DbSet<DocumentLines> DocumentLines { get; set; }
        public virtual DbSet<DocumentLineIngredients> DocumentLineIngredients { get; set; }
        public virtual DbSet<Numerations> Numerations { get; set; }
        public virtual DbSet<Rates> Rates { get; set; }
        public virtual DbSet<Payments> Payments { get; set; }
        public virtual DbSet<PaymentLines> PaymentLines { get; set; }
        public virtual DbSet<PaymentTypes> PaymentTypes { get; set; }
        public virtual DbSet<PaymentTypesServerMap> PaymentTypesServerMap { get; set; }
        public virtual DbSet<PaymentMethods> PaymentMethods { get; set; }
        public virtual DbSet<PaymentMethodsServerMap> PaymentMethodsServerMap { get; set; }
        public virtual DbSet<ItemLeadgerEntry> ItemLeadgerEntry { get; set; }
        public virtual DbSet<ItemValueLeadgerEntry> ItemValueLeadgerEntry { get; set; }
        public virtual DbSet<PaymentsLeadgerEntry> PaymentsLeadgerEntry { get; set; }
        public virtual DbSet<PointFidelityLeadgerEntry> PointFidelityLeadgerEntry { get; set; }
        public virtual DbSet<AccountingLeadgerEntry> AccountingLeadgerEntry { get; set; }
        public virtual DbSet<AccountingAccounts> AccountingAccounts { get; set; }
        public virtual DbSet<Warehouses> Warehouses { get; set; }
        public virtual DbSet<WarehousesServerMap> WarehousesServerMap { get; set; }
        public virtual DbSet<Orders> Orders { get; set; }
        public virtual DbSet<OrderLinesItem> OrderLinesItem { get; set; }
        public virtual DbSet<TrCode> TrCode { get; set; }
        public virtual DbSet<MeatControl> MeatControl { get; set; }
        public virtual DbSet<ViewMeatControl> ViewMeatControl { get; set; }
        /// <summary>
        /// Suppliers provides the Society name shown beside each supplier reference.
        /// </summary>
        public virtual DbSet<Suppliers> Suppliers { get; set; }
        public virtual DbSet<SuppliersServerMap> SuppliersServerMap { get; set; }
        /// <summary>
        /// SuppliersReference links items to suppliers with a reference code and purchase prices,
        /// and it is also the base query of the reference list.
        /// </summary>
        public virtual DbSet<SuppliersReference> SuppliersReference { get; set; }
        public virtual DbSet<Customers> Customers { get; set; }
        public virtual DbSet<CustomersServerMap> CustomersServerMap { get; set; }
        public virtual DbSet<OtherLocations> OtherLocations { get; set; }
        public virtual DbSet<PriceGroups> PriceGroups { get; set; }
        public virtual DbSet<PriceGroupServerMap> PriceGroupServerMap { get; set; }
    }
}
