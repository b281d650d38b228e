namespace DbManager.DbOperatons
{
    /// <summary>
    /// Holder of code-generation helpers; DbManager.22.cs imports it with a static using.
    /// </summary>
    public static class GenerateCode
    {
    }
}
