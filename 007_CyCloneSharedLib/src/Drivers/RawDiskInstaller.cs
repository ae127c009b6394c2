namespace CyClone.Drivers
{
    using RawDisk;
    using System.IO;
    using System.Diagnostics;

    /// <summary>
    /// Handles RawDisk driver installation
    /// </summary>
    public class RawDiskInstaller : InstallerBase
    {
        #region Constructs

        /// <summary>
        /// Initializes a new instance of RawDiskInstaller
        /// </summary>
        public RawDiskInstaller()
        {
            string relativePath = "";
            if (Is64Bit())
            {
                relativePath = @"Drivers\RawDisk\64bit\elrawdsk.sys";
            }
            else
            {
                relativePath = @"Drivers\RawDisk\32bit\elrawdsk.sys";
            }
            driverFileName = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), relativePath);
            driverProductName = "Raw Disk File Access Driver";
        }

        #endregion

        #region InstallerBase

        /// <summary>
        /// Determines if the RawDisk driver is already installed.
        /// </summary>
        /// <returns>True if the driver is installed; otherwith false.</returns>
        protected override bool IsDriverInstalled()
        {
            int low = 0;
            int high = 0;
            bool driverExists = false;
            DDISK_SERVICE_STATUS status = new DDISK_SERVICE_STATUS();
            RawDisk.CRawDisk.GetDriverStatus(ProductName, ref driverExists, ref high, ref low, status);
            return driverExists;
        }

        /// <summary>
        /// Determines if the RawDisk driver is installed in the version of the driver file.
        /// </summary>
        /// <returns>True if the same version; otherwise false.</returns>
        protected override bool IsLatestVersion()
        {
            if (File.Exists(DriverFileName))
            {
                var fileInfo = FileVersionInfo.GetVersionInfo(DriverFileName);

                int low = 0;
                int high = 0;
                bool driverExists = false;
                DDISK_SERVICE_STATUS status = new DDISK_SERVICE_STATUS();
                RawDisk.CRawDisk.GetDriverStatus(ProductName, ref driverExists, ref high, ref low, status);
                return driverExists && high == ((fileInfo.FileMajorPart << 16) | fileInfo.FileMinorPart) && low == ((fileInfo.FileBuildPart << 16) | fileInfo.FilePrivatePart);
            }
            throw new FileNotFoundException("Driver file does not exists.",DriverFileName);
        }


        /// <summary>
        /// Installs the driver.
        /// </summary>
        public override void Install(ref bool rebootNeeded)
        {
            ValidateDriverFileName();
            RawDisk.CRawDisk.InstallDriver(DriverFileName, ProductName, ref rebootNeeded);
        }

        /// <summary>
        /// Uninstall the driver.
        /// </summary>
        public override void Uninstall(ref bool rebootNeeded)
        {
            RawDisk.CRawDisk.UninstallDriver(ProductName, ref rebootNeeded);
        }

        #endregion
    }

}
