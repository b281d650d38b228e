namespace Common.Enum
{
    /// <summary>
    /// Barcode kinds as the int values stored in Barcodes.Type: a code with no kind yet, and an
    /// internal (item id) code.
    /// </summary>
    public static class TypeBarcodeEnum
    {
        public const int NoBarcode = (int)BarcodeType.Undefined;

        public const int IdBarcode = (int)BarcodeType.InternalCode;
    }
}
