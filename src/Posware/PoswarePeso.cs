namespace DbManager.Posware
{
    /// <summary>
    /// How the till reads a code: a plain code, a code whose variable part is the weight, or one
    /// whose variable part is the price.
    /// </summary>
    public enum PoswarePeso
    {
        Normale = 0,
        Peso = 1,
        Prezzo = 2
    }
}
