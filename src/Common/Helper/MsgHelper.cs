namespace Common.Helper
{
    /// <summary>
    /// Informational messages meant for the operator; they go to the log.
    /// </summary>
    public static class MsgHelper
    {
        public static void AddInfo(string message)
        {
            Logger.Info(message);
        }
    }
}
