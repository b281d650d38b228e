using System;
using System.Diagnostics;
using System.IO;

namespace Common.Helper
{
    public static class SchedulerWindowsHelper
    {
        /// <summary>
        /// Starts the script at scriptPath in the background, in the script's own folder, under the
        /// given task name (used in the log). On Windows the script runs through cmd.exe, elsewhere
        /// through /bin/sh. Returns false when the file is missing or cannot be started; the reason
        /// is logged.
        /// </summary>
        public static bool ScheduleAndStart(string taskName, string scriptPath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(scriptPath) || !File.Exists(scriptPath))
                {
                    Logger.Warning("Task " + taskName + ": script '" + scriptPath + "' not found.");
                    return false;
                }
                bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
                ProcessStartInfo start = new ProcessStartInfo
                {
                    FileName = windows ? "cmd.exe" : "/bin/sh",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(scriptPath))
                };
                if (windows)
                {
                    start.ArgumentList.Add("/c");
                }
                start.ArgumentList.Add(scriptPath);
                Process process = Process.Start(start);
                if (process == null)
                {
                    return false;
                }
                Logger.Info("Task " + taskName + " started (process " + process.Id + ").");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, 0, "ScheduleAndStart " + taskName);
                return false;
            }
        }
    }
}
