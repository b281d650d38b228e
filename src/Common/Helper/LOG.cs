using System;

namespace Common.Helper
{
    /// <summary>
    /// Short form of the logger for a message with the exception that caused it.
    /// </summary>
    public static class LOG
    {
        public static void Error(string message, Exception exception)
        {
            Logger.Error(message + (exception == null ? "" : " " + exception));
        }
    }
}
