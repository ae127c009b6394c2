using System;
using System.Diagnostics;

namespace CoreLib.Tools
{
    /// <summary>
    /// Restarts or shuts down this machine through the system's shutdown command (Linux's has no force: it always ends the programs).
    /// </summary>
    public static class PowerTool
    {
        public static bool Reboot(bool force)
        {
            return IsWindows ? Run("shutdown", "/r /t 0" + (force ? " /f" : string.Empty)) : Run("shutdown", "-r now");
        }

        public static bool Shutdown(bool force)
        {
            return IsWindows ? Run("shutdown", "/s /t 0" + (force ? " /f" : string.Empty)) : Run("shutdown", "-h now");
        }

        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        private static bool Run(string fileName, string arguments)
        {
            var info = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, CreateNoWindow = true };
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }
    }
}
