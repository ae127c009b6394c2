// Stand-in for EldoS RawDisk's managed wrapper (RawDisk.CRawDisk), the third-party library that installs the
// elrawdsk.sys raw disk access driver on Windows. The driver cannot run here: installing copies the driver file into
// the drivers folder under the product name, uninstalling removes it, and the status reports whether it is there and
// the version of the installed file. Only the members that CyClone's RawDiskInstaller calls.
namespace RawDisk
{
    using System;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// State of the driver's service (not read by its callers).
    /// </summary>
    public class DDISK_SERVICE_STATUS
    {
    }

    public static class CRawDisk
    {
        /// <summary>
        /// Folder that holds the installed drivers, one file per product name.
        /// </summary>
        public static string DriversFolder { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RawDisk", "drivers");

        public static void InstallDriver(string fileName, string productName, ref bool rebootNeeded)
        {
            Directory.CreateDirectory(DriversFolder);
            File.Copy(fileName, InstalledFile(productName), true);
            rebootNeeded = false;
        }

        public static void UninstallDriver(string productName, ref bool rebootNeeded)
        {
            var installed = InstalledFile(productName);
            if (!File.Exists(installed))
                throw new InvalidOperationException("Driver " + productName + " is not installed.");
            File.Delete(installed);
            rebootNeeded = false;
        }

        /// <summary>
        /// Gets whether the driver is installed and the high and low parts of its file version.
        /// </summary>
        public static void GetDriverStatus(string productName, ref bool installed, ref int versionHigh, ref int versionLow, DDISK_SERVICE_STATUS status)
        {
            var file = InstalledFile(productName);
            installed = File.Exists(file);
            if (!installed)
                return;
            var version = FileVersionInfo.GetVersionInfo(file);
            versionHigh = (version.FileMajorPart << 16) | version.FileMinorPart;
            versionLow = (version.FileBuildPart << 16) | version.FilePrivatePart;
        }

        private static string InstalledFile(string productName)
        {
            return Path.Combine(DriversFolder, productName + ".sys");
        }
    }
}
