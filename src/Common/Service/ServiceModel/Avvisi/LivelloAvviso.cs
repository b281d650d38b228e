namespace Common.Service.ServiceModel.Avvisi
{
    /// <summary>
    /// Severity of an alert, from the lowest to the highest.
    /// </summary>
    public enum LivelloAvviso
    {
        Informativo,
        Attenzione,
        Importante,
        Rischio,
        Critico
    }
}
