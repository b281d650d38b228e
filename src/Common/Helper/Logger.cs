using System;
using System.Diagnostics;

namespace Common.Helper
{
    /// <summary>
    /// Writes log lines to System.Diagnostics.Trace, where the host attaches its listeners.
    /// Every line carries a UTC timestamp and a level; errors may carry a numeric code and the
    /// place that raised them.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Code given to errors that were caught only by a generic handler.
        /// </summary>
        public const int UnhandledException = 999;

        /// <summary>
        /// When false, VerboseInfo writes nothing. The host sets it.
        /// </summary>
        public static bool VerboseEnabled { get; set; }

        public static void Error(Exception exception)
        {
            Error(exception, 0, null, null, 0);
        }

        public static void Error(Exception exception, int code)
        {
            Error(exception, code, null, null, 0);
        }

        public static void Error(Exception exception, int code, string method)
        {
            Error(exception, code, method, null, 0);
        }

        public static void Error(Exception exception, int code, string method, string file, int line)
        {
            string where = method == null ? "" : " in " + method + (file == null ? "" : " (" + file + ":" + line + ")");
            write("ERROR", "[" + code + "]" + where + " " + (exception == null ? "" : exception.ToString()));
        }

        /// <summary>
        /// Logs the exception raised in the named method.
        /// </summary>
        public static void Error(this Exception exception, string method)
        {
            Error(exception, 0, method, null, 0);
        }

        public static void Error(string message)
        {
            Error(message, 0);
        }

        public static void Error(string message, int code)
        {
            write("ERROR", "[" + code + "] " + message);
        }

        public static void Warning(string message)
        {
            write("WARNING", message);
        }

        public static void Warning(string message, int code)
        {
            write("WARNING", "[" + code + "] " + message);
        }

        public static void Info(string message)
        {
            write("INFO", message);
        }

        public static void VerboseInfo(string message)
        {
            if (VerboseEnabled)
            {
                write("VERBOSE", message);
            }
        }

        /// <summary>
        /// Starts timing an operation; disposing the result logs its name and the elapsed time.
        /// </summary>
        public static IDisposable TraceTimer(string name)
        {
            return new Timer(name);
        }

        private static void write(string level, string message)
        {
            Trace.WriteLine(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message);
        }

        private sealed class Timer : IDisposable
        {
            private readonly string name;
            private readonly Stopwatch stopwatch;
            private bool disposed;

            public Timer(string name)
            {
                this.name = name;
                stopwatch = Stopwatch.StartNew();
            }

            public void Dispose()
            {
                if (disposed)
                {
                    return;
                }
                disposed = true;
                stopwatch.Stop();
                write("TIMER", name + " " + stopwatch.ElapsedMilliseconds + " ms");
            }
        }
    }
}
