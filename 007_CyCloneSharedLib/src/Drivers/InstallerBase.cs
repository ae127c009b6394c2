namespace CyClone.Drivers
{
    using System;
    using System.IO;

    /// <summary>
    /// Represents the base class for all driver installation procedures.
    /// </summary>
    public abstract class InstallerBase
    {
        #region Protected Attributes

        /// <summary>
        /// The driver product name to identify it.
        /// </summary>
        protected string driverProductName;
        /// <summary>
        /// The driver file name.
        /// </summary>
        protected string driverFileName;
        /// <summary>
        /// The current version installed.
        /// </summary>
        protected string currentVersion;

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the driver product name.
        /// </summary>
        public string ProductName
        {
            get { return driverProductName; }
        }

        /// <summary>
        /// Gets the driver file name.
        /// </summary> 
        public string DriverFileName
        {
            get { return driverFileName; }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Gets a value indicating if the operating system is 64Bit.
        /// </summary>
        /// <returns>True if the operating system is 64 bit; otherwise false.</returns>
        public bool Is64Bit()
        {
            // Reports the operating system's bitness, so a 32-bit process on a 64-bit system still
            // gets true.
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Gets a boolean value to indicate if the same version of the driver is installed.
        /// </summary>
        public bool IsSameVersion
        {
            get
            {
                // Evaluated on every read with nothing cached, so each access repeats the derived
                // class's version check.
                return IsLatestVersion();
            }
        }

        /// <summary>
        /// Gets a boolean value to indicate if the driver is installed.
        /// </summary>
        public bool IsInstalled
        {
            get
            {
                // Likewise re-queried on each read.
                return IsDriverInstalled();
            }
        }

        /// <summary>
        /// Ensure the driver file name is valid and exists.
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown if the driver file name is null or empty.</exception>
        /// <exception cref="FileNotFoundException">Tnrown if the driver does not exists.</exception>
        public void ValidateDriverFileName()
        {
            // Whitespace-only names are rejected too, with the same exception as null.
            if (string.IsNullOrWhiteSpace(DriverFileName))
            {
                throw new ArgumentNullException("DriverFileName");
            }
            // A relative name resolves against the current working directory. File.Exists also
            // returns false when the caller cannot access the path, so a permission problem is
            // reported as not found.
            if (!File.Exists(DriverFileName))
            {
                throw new FileNotFoundException("Driver file does not exists.",DriverFileName);
            }
        }

        #endregion
        #region Virtual

        /// <summary>
        /// Gets or sets the current driver version.
        /// </summary>
        protected virtual string CurrentVersion
        {
            // Virtual so derived installers can supply the version another way; the base only
            // stores the field.
            get
            {
                return currentVersion;
            }
            set
            {
                currentVersion = value;
            }
        }

        #endregion
        #region Abstract Methods

        /// <summary>
        /// Determines if the driver is already installed.
        /// </summary>
        /// <returns>True if the driver is installed; otherwith false.</returns> 
        protected abstract bool IsDriverInstalled();

        /// <summary>
        /// Determines if the current driver has the same version.
        /// </summary>
        /// <returns>True if the same version; otherwise false.</returns>
        protected abstract bool IsLatestVersion();


        /// <summary>
        /// Installs the driver.
        /// </summary>
        public abstract void Install(ref bool rebootNeeded);

        /// <summary>
        /// Uninstall the driver.
        /// </summary>
        public abstract void Uninstall(ref bool rebootNeeded);

        #endregion
    }
}
