/*
 * Holds the client-side configuration on top of SharedSettings, and nearly every property setter
 * stores its field and then raises a change notification under the property's name. DataPath
 * drives a set of derived folders: assigning it calls InitializePaths, which rebuilds the Skins,
 * Plugins, Cache, Modules, Languages and Drivers paths beneath it, and ExpandPaths later resolves
 * environment variables in all of them. SetDefaults fills in baseline values, while Initialize
 * copies another instance's values, rebuilds and optionally expands the paths, and then marks the
 * instance initialized. The data path is also kept as a DataPath value under a current-user
 * registry key. SaveSettings writes that value before the base save, and static helpers read it
 * back to locate the cached settings file.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Win32;
using TransformLib.Encryption;
using Win32API.Headers.Shlobj.Defenitions;

#endregion

namespace SharedLib.Configuration
{
    /// <summary>
    /// Marked for both binary and data-contract serialization, so fields marked NonSerialized or
    /// OptionalField and members without DataMember behave differently depending on the serializer
    /// used.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ClientSettings : SharedSettings
    {
        /* ################################################################
         * # Private Properties
         * ########################################################
         */
        #region -- Client-specific settings

        [NonSerialized]
        private ConnectionSettings connectionSettings;

        /// <summary>
        /// Neither this field nor connectionSettings is carried through binary serialization, so
        /// each may be null after deserialization. The FileServer and Connection getters create a
        /// fresh default instance when that happens.
        /// </summary>
        [NonSerialized]
        private FileServerSettings fileServerSettings;

        #endregion // Client-Setting

        /// <summary>
        /// Backs ShellEnabled; copied in Initialize but given no value by SetDefaults.
        /// </summary>
        private bool shellEnabled;
        private string skinName;

        #region -- Setting elements from ProfileCreator (settings.gcs)

        /* ########################################################
         * # Mount Script settings
         * ########################################################
         */
        private string mstrMounterPath;


        /* ########################################################
         * # Mounter options
         * ########################################################
         */
        private string mstrMounterOptions;
        /// <summary>
        /// This field and the next three belong to obsolete properties that Initialize still copies
        /// from the source instance.
        /// </summary>
        private bool mboolCheckLoaderExitCode;
        private bool mboolRebootOnChange;
        private TimeSpan mspanNetworkLockTimeout;
        private bool mboolNetworkLock;
        /// <summary>
        /// Holds the Base64 result of hashing a password, not the plain text, when it was set
        /// through the public ManagerPassword setter.
        /// </summary>
        private string managerPassword;

        #endregion

        /// <summary>
        /// The source for every derived path below; the DataPath setter never leaves it blank once
        /// assigned.
        /// </summary>
        private string dataPath;
        private string cachePath;
        private string pluginsPath;
        private string languagePath;
        private string skinsPath;
        private string modulesPath;

        /// <summary>
        /// The personal storage fields are exposed as data members and copied in Initialize;
        /// nothing in this class interprets them.
        /// </summary>
        private bool isPersonalStorageEnabled;
        /// <summary>
        /// Defaults to every known folder type being redirected until a value is assigned.
        /// </summary>
        private KnownFolderTypes redirectedFolders = KnownFolderTypes.All;

        /// <summary>
        /// Kept as a drive letter with a colon, matching the form of the default shown here.
        /// </summary>
        private string personalStorageLetter = "U:";
        private uint personalStorageSize = 1000;

        private bool isDesktopEnabled = true;
        /// <summary>
        /// Left null until first read; the VirtualDesktopItems getter then fills it with a default
        /// table.
        /// </summary>
        private Dictionary<CSIDL, bool> virtualDesktopItems;

        private int number;

        /// <summary>
        /// Not serialized, so a deserialized instance reports IsInitialized as false until
        /// Initialize runs on it again.
        /// </summary>
        [NonSerialized]
        private bool isInitialized;

        private bool displayLogoutButton;
        private int turnOffTimeOut;
        /// <summary>
        /// Starts as an empty string rather than null, so readers of TimeNotificationMessage get a
        /// non-null value by default.
        /// </summary>
        private string timeNotificationMessage = string.Empty;
        private bool confirmLogout;

        /// <summary>
        /// Disk allocation is allowed by default; DiskAllocation supplies the rules that go with
        /// it.
        /// </summary>
        private bool allocateDiskSpace = true;
        private FreeSpaceAllocations diskAllocation;
        private bool isAgeRatingsEnabled;
        private string driversPath;

        /// <summary>
        /// This field and timeLeftWarningType may be absent from older binary streams. In that case
        /// they keep their zero or default enum value instead of making deserialization fail.
        /// </summary>
        [OptionalField(VersionAdded = 3)]
        private int timeLeftWarning;

        [OptionalField(VersionAdded = 4)]
        private TimeLeftWarningType timeLeftWarningType;

        /* ########################################################
         * # Public Properties
         * ########################################################
         */

        #region -- Client-Setting

        [System.Xml.Serialization.XmlIgnore]
        [Obsolete]
        public FileServerSettings FileServer
        {
            // Lazily creates a default instance, so callers, including Initialize reading another
            // instance, never receive null from this getter.
            get
            {
                if (fileServerSettings == null) { fileServerSettings = new FileServerSettings(); }

                return fileServerSettings;
            }
            set
            {
                // A null assignment is allowed here, but the getter replaces it with a new default
                // instance on the next read.
                fileServerSettings = value;
                RaisePropertyChanged("FileServer");
            }
        }

        [DataMember]
        [Obsolete]
        [System.Xml.Serialization.XmlIgnore]
        public TimeSpan NetworkLockTimeout
        {
            // Obsolete but still a data member, so it keeps taking part in data-contract
            // serialization.
            get { return mspanNetworkLockTimeout; }
            set
            {
                mspanNetworkLockTimeout = value;
                RaisePropertyChanged("NetworkLockTimeout");
            }
        }

        [DataMember]
        [Obsolete]
        [System.Xml.Serialization.XmlIgnore]
        public bool NetworkLock
        {
            get { return mboolNetworkLock; }
            set
            {
                mboolNetworkLock = value;
                RaisePropertyChanged("NetworkLock");
            }
        }

        #endregion

        #region -- Setting elements from ProfileCreator (settings.gcs)

        /* ########################################################
         * # Mounter options
         * ########################################################
         */
        [Obsolete]
        private string ManagerPasswordInternal
        {
            // Reads and writes the stored value directly, so Initialize can copy an already-hashed
            // password without the public setter hashing it a second time.
            get { return managerPassword; }
            set
            {
                managerPassword = value;
                // Raises the public property's name so that listeners see the same notification as
                // when ManagerPassword itself is set.
                RaisePropertyChanged("ManagerPassword");
            }
        }

        [Obsolete]
        [System.Xml.Serialization.XmlIgnore]
        [DataMember]
        public bool RebootOnChange
        {
            // Obsolete but still a data member and still copied by Initialize, so the value
            // survives both serialization and copying.
            get { return mboolRebootOnChange; }
            set
            {
                mboolRebootOnChange = value;
                RaisePropertyChanged("RebootOnChange");
            }
        }


        [DataMember]
        [Obsolete]
        [System.Xml.Serialization.XmlIgnore]
        public bool CheckLoaderExitCode
        {
            // Obsolete like RebootOnChange; Initialize keeps copying it from the source instance.
            get { return mboolCheckLoaderExitCode; }
            set
            {
                mboolCheckLoaderExitCode = value;
                RaisePropertyChanged("CheckLoaderExitCode");
            }
        }

        #endregion

        #region -- Paths

        /// <summary>
        /// This and the other path properties below have protected setters and are set only through
        /// InitializePaths and ExpandPaths, so they always follow the current DataPath.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string ModulesPath
        {
            get { return modulesPath; }
            protected set
            {
                modulesPath = value;
                RaisePropertyChanged("ModulesPath");
            }
        }

        /// <summary>
        /// Derived as DataPath combined with "Plugins".
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string PluginsPath
        {
            get { return pluginsPath; }
            protected set
            {
                pluginsPath = value;
                RaisePropertyChanged("PluginsPath");
            }
        }

        /// <summary>
        /// Derived as DataPath combined with "Cache". TryGetCacheSettingsFileName builds its file
        /// name from the same Cache folder under the registry data path.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string CachePath
        {
            get { return cachePath; }
            protected set
            {
                cachePath = value;
                RaisePropertyChanged("CachePath");
            }
        }

        /// <summary>
        /// Derived as DataPath combined with "Skins".
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string SkinsPath
        {
            get { return skinsPath; }
            protected set
            {
                skinsPath = value;
                RaisePropertyChanged("SkinsPath");
            }
        }

        /// <summary>
        /// Derived as DataPath combined with "Languages".
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string LanguagePath
        {
            get { return languagePath; }
            protected set
            {
                languagePath = value;
                RaisePropertyChanged("LanguagePath");
            }
        }

        /// <summary>
        /// Unlike the other path properties, its setter raises no change notification, so bound
        /// listeners are not told when the drivers folder changes.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string DriversPath
        {
            get { return driversPath; }
            protected set { driversPath = value; }
        }

        #endregion

        #region -- Initialized

        /// <summary>
        /// Set to true only at the end of Initialize, after all values are copied and the paths are
        /// rebuilt.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsInitialized
        {
            get { return isInitialized; }
            protected set
            {
                isInitialized = value;
                RaisePropertyChanged("IsInitialized");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool HasValidDataPath
        {
            // Because the DataPath setter replaces blank input with a default, this can be false
            // only while the field was never assigned, for example on a new instance before
            // SetDefaults or after deserialization.
            get { return !string.IsNullOrWhiteSpace(DataPath); }
        }

        #endregion

        #region -- Connection

        /// <summary>
        /// Not copied by Initialize and not serialized; the getter creates a default instance on
        /// first use.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ConnectionSettings Connection
        {
            get
            {
                if (connectionSettings == null) { connectionSettings = new ConnectionSettings(); }

                return connectionSettings;
            }
            set
            {
                connectionSettings = value;
                RaisePropertyChanged("Connection");
            }
        }

        #endregion

        /// <summary>
        /// Has no DataMember attribute, so data-contract serialization does not carry it.
        /// </summary>
        public string ManagerPassword
        {
            get { return managerPassword; }

            set
            {
                // Blank input is stored unchanged, so a password can be cleared by assigning null
                // or whitespace. Any other value is replaced by its SHA1 hash encoded in Base64.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    value = SHA1.EncodeStringToBase64(value);
                }

                // Only the hashed form is kept, so the getter never returns the text that was
                // originally assigned.
                managerPassword = value;
                RaisePropertyChanged("ManagerPassword");
            }
        }

        /// <summary>
        /// SetDefaults fills this with a fixed executable path under Program Files, and Initialize
        /// overwrites it with the source's value.
        /// </summary>
        [DataMember]
        public string MounterPath
        {
            get { return mstrMounterPath; }
            set
            {
                mstrMounterPath = value;
                RaisePropertyChanged("MounterPath");
            }
        }

        /// <summary>
        /// SetDefaults sets this to "-mount"; no other code here reads or parses the options.
        /// </summary>
        [DataMember]
        public string MounterOptions
        {
            get { return mstrMounterOptions; }
            set
            {
                mstrMounterOptions = value;
                RaisePropertyChanged("MounterOptions");
            }
        }

        /// <summary>
        /// Initialize copies this; SetDefaults leaves it at false.
        /// </summary>
        [DataMember]
        public bool ShellEnabled
        {
            get { return shellEnabled; }
            set
            {
                shellEnabled = value;
                RaisePropertyChanged("ShellEnabled");
            }
        }

        /// <summary>
        /// SetDefaults sets this to "default".
        /// </summary>
        [DataMember]
        public string SkinName
        {
            get { return skinName; }
            set
            {
                skinName = value;
                RaisePropertyChanged("SkinName");
            }
        }

        /* ########################################################
         * # Paths
         * ########################################################
         */
        public string DataPath
        {
            // May still hold environment-variable tokens such as %ALLUSERSPROFILE% until
            // ExpandPaths replaces them.
            get { return dataPath; }
            set
            {
                // Blank input falls back to the same default folder that SetDefaults uses, which
                // keeps the InitializePaths precondition satisfied.
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = @"%ALLUSERSPROFILE%\Application Data\CyreLia\Gizmo Client\";
                }

                dataPath = value;
                // Runs before the notification, so handlers of the DataPath change already see the
                // rebuilt subfolder paths.
                InitializePaths();
                RaisePropertyChanged("DataPath");
            }
        }

        [DataMember]
        public string PersonalStorageDriveLetter
        {
            // Defaults to "U:" when nothing has been assigned.
            get { return personalStorageLetter; }
            set
            {
                personalStorageLetter = value;
                RaisePropertyChanged("PersonalStorageDriveLetter");
            }
        }

        [DataMember]
        public bool IsPersonalStorageEnabled
        {
            // Only stored and announced here; Initialize copies it together with the drive letter
            // and size.
            get { return isPersonalStorageEnabled; }
            set
            {
                isPersonalStorageEnabled = value;
                RaisePropertyChanged("IsPersonalStorageEnabled");
            }
        }

        [DataMember]
        public uint PersonalStorageSize
        {
            // Stored without any range check; defaults to 1000.
            get { return personalStorageSize; }
            set
            {
                personalStorageSize = value;
                RaisePropertyChanged("PersonalStorageSize");
            }
        }

        [DataMember]
        public KnownFolderTypes RedirectedFolders
        {
            // Holds a KnownFolderTypes value that defaults to All.
            get { return redirectedFolders; }
            set
            {
                redirectedFolders = value;
                RaisePropertyChanged("RedirectedFolders");
            }
        }

        [DataMember]
        public bool IsDesktopEnabled
        {
            // Defaults to true.
            get { return isDesktopEnabled; }
            set
            {
                isDesktopEnabled = value;
                RaisePropertyChanged("IsDesktopEnabled");
            }
        }

        [DataMember]
        [System.Xml.Serialization.XmlIgnore]
        public Dictionary<CSIDL, bool> VirtualDesktopItems
        {
            // Hidden from XML serialization, but still exposed as a data member.
            get
            {
                // A null field, whether never set, deserialized as null, or assigned null, is
                // rebuilt here with nine entries, all set to false.
                if (virtualDesktopItems == null)
                {
                    virtualDesktopItems = new Dictionary<CSIDL, bool>();
                    virtualDesktopItems.Add(CSIDL.ProgramFilesX86, false);
                    virtualDesktopItems.Add(CSIDL.ProgramFilesCommonX86, false);
                    virtualDesktopItems.Add(CSIDL.WindowsSystem32, false);
                    virtualDesktopItems.Add(CSIDL.ProgramFilesCommon, false);
                    virtualDesktopItems.Add(CSIDL.CommonPrograms, false);
                    virtualDesktopItems.Add(CSIDL.CommonApplcationData, false);
                    virtualDesktopItems.Add(CSIDL.System, false);
                    virtualDesktopItems.Add(CSIDL.SystemX86, false);
                    virtualDesktopItems.Add(CSIDL.CommonAdministrativeTools, false);
                }

                // Returns the live dictionary rather than a copy, so changes made by callers
                // affect this instance directly.
                return virtualDesktopItems;
            }
            set
            {
                // After Initialize, this may be the very dictionary object owned by the source
                // settings, so changes made through one instance show up in the other.
                virtualDesktopItems = value;
                RaisePropertyChanged("VirtualDesktopItems");
            }
        }

        [DataMember]
        public int Number
        {
            // A client number; Initialize copies it and SetDefaults leaves it unchanged.
            get { return number; }
            set
            {
                number = value;
                RaisePropertyChanged("Number");
            }
        }

        /// <summary>
        /// An auto-property, so unlike its neighbours it raises no change notification when
        /// assigned.
        /// </summary>
        [DataMember]
        public LogoutAction LogoutAction { get; set; }

        [DataMember]
        public int TurnOffTimeOut
        {
            // SetDefaults sets this to 0; no unit or range is enforced here.
            get { return turnOffTimeOut; }
            set
            {
                turnOffTimeOut = value;
                RaisePropertyChanged("TurnOffTimeOut");
            }
        }

        [DataMember]
        public bool DisplayLogoutButton
        {
            // SetDefaults sets this to true.
            get { return displayLogoutButton; }
            set
            {
                displayLogoutButton = value;
                RaisePropertyChanged("DisplayLogoutButton");
            }
        }

        /// <summary>
        /// Notification message in time selection window.
        /// Used to inform the user of messaged by the admin.
        /// </summary>
        [DataMember]
        public string TimeNotificationMessage
        {
            // Initialize may copy null into this from the source, even though the field starts as
            // an empty string.
            get { return timeNotificationMessage; }
            set
            {
                timeNotificationMessage = value;
                RaisePropertyChanged("TimeNotificationMessage");
            }
        }

        [DataMember]
        public bool ConfirmLogout
        {
            // Stored and announced only; no confirmation logic lives in this class.
            get { return confirmLogout; }
            set
            {
                confirmLogout = value;
                RaisePropertyChanged("ConfirmLogout");
            }
        }

        /// <summary>
        /// Gets or sets whether the client application is allowed to allocate disk space.
        /// Uses 'DiskAllocation' to determine rules for allocation.
        /// </summary>
        [DataMember]
        public bool AllocateDiskSpace
        {
            // Defaults to true through its field initializer.
            get { return allocateDiskSpace; }
            set
            {
                allocateDiskSpace = value;
                RaisePropertyChanged("AllocateDiskSpace");
            }
        }

        /// <summary>
        /// Gets or sets the rules for disk allocation.
        /// </summary>
        [DataMember]
        public FreeSpaceAllocations DiskAllocation
        {
            // Has no initializer, so it stays at its default until assigned or copied.
            get { return diskAllocation; }
            set
            {
                diskAllocation = value;
                RaisePropertyChanged("DiskAllocation");
            }
        }

        /// <summary>
        /// Gets or sets whether to check age ratings of games before permitting execution.
        /// </summary>
        [DataMember]
        public bool IsAgeRatingsEnabled
        {
            // Stored and announced only; the age-rating check itself is performed elsewhere.
            get { return isAgeRatingsEnabled; }
            set
            {
                isAgeRatingsEnabled = value;
                RaisePropertyChanged("IsAgeRatingsEnabled");
            }
        }

        /// <summary>
        /// Contains the time left warning in minutes.
        /// </summary>
        [DataMember]
        public int TimeLeftWarning
        {
            // Backed by an optional field, so settings deserialized from older data read 0 here.
            get { return timeLeftWarning; }
            set
            {
                timeLeftWarning = value;
                RaisePropertyChanged("TimeLeftWarning");
            }
        }

        /// <summary>
        /// Determines the type of time left warning and where it's displayed.
        /// </summary>
        [DataMember]
        public TimeLeftWarningType TimeLeftWarningType
        {
            // Backed by an optional field as well, so older data yields the enum's default value.
            get { return timeLeftWarningType; }
            set { timeLeftWarningType = value; RaisePropertyChanged("TimeLeftWarningType"); }
        }

        /* ########################################################
         * # Private Methods
         * ########################################################
         */
        private void InitializePaths()
        {
            // The DataPath setter substitutes a default for blank input, so this throw is reached
            // only if the field was never assigned.
            if (string.IsNullOrEmpty(DataPath)) { 
                throw new ArgumentException("Data path is not set.");
            }
            // Paths are only combined, not expanded. For "%ALLUSERSPROFILE%\...\Client\",
            // SkinsPath becomes the same string followed by "Skins", with the variable still
            // unresolved.
            SkinsPath = Path.Combine(DataPath, "Skins");
            PluginsPath = Path.Combine(DataPath, "Plugins");
            CachePath = Path.Combine(DataPath, "Cache");
            ModulesPath = Path.Combine(DataPath, "Modules");
            LanguagePath = Path.Combine(DataPath, "Languages");
            DriversPath = Path.Combine(DataPath, "Drivers");
        }


        /* ########################################################
         * # Public Methods
         * ########################################################
         */
        #region -- General

        public void SetDefaults(bool expandPaths = false)
        {
            // mounter path
            MounterPath = @"C:\Program Files\DAEMON Tools Lite\daemon.exe";
            // Passed alongside the mounter path; this class only stores the value.
            MounterOptions = "-mount";
            // Assigning DataPath already calls InitializePaths through its setter.
            DataPath = @"%ALLUSERSPROFILE%\Application Data\CyreLia\Gizmo Client\";

            // default settings
            SkinName = "default";

            // Sets the logout behaviour to doing nothing; TurnOffTimeOut is set to zero next.
            LogoutAction = LogoutAction.None;
            TurnOffTimeOut = 0;
            DisplayLogoutButton = true;

            // Repeats the path derivation already done by the DataPath setter; the resulting
            // values are the same.
            InitializePaths();

            // Expansion is optional here (off by default), unlike Initialize, where it is on by
            // default.
            if (expandPaths) { ExpandPaths(); }
        }

        /// <summary>
        /// Makes this instance mirror another one. Reference-type values such as collections and
        /// the file-server settings are shared with the source rather than duplicated.
        /// </summary>
        public void Initialize(ClientSettings settings, bool expandPaths = true)
        {
            // The exception carries "Settings" as its parameter name, not the actual argument
            // name.
            if (settings == null) { throw new ArgumentNullException("Settings", "Settings instance may not be null."); }

            // copy from new settings to this instance

            #region -- Copy from Settings

            Plugins = settings.Plugins;
            // Tasks, Variables and Mappings are assigned by reference, like Plugins above.
            Tasks = settings.Tasks;

            // Variables and Mappings are copied next, before the desktop table.
            Variables = settings.Variables;
            // After this runs, both instances share the same mapping value.
            Mappings = settings.Mappings;
            // Reading from the source triggers its lazy default table if that table was null, so
            // this never copies null.
            VirtualDesktopItems = settings.VirtualDesktopItems;

            // Reading the source's FileServer creates a default instance there if it had none, so
            // the target always receives a non-null object.
            FileServer = settings.FileServer;
            // CLIENT_NETWORK_LOCK 
            NetworkLock = settings.NetworkLock;
            // CLIENT_NETWORK_LOCK_TIMEOUT 
            NetworkLockTimeout = settings.NetworkLockTimeout;
            // CLIENT_MANAGER_PASS 
            ManagerPasswordInternal = settings.ManagerPassword;

            /* ########################################################
             * Settings grabbed from ProfileCreator                      #      
             * ########################################################
             */
            /* ########################################################
             * # Integration                                                                #
             * ########################################################
             */
            // CLIENT_INTEGRATION
            Integration = settings.Integration;


            /* ########################################################
             * # Mounter options                                                        #
             * ########################################################
             */
            // CLIENT_CHECK_LOADER_EXIT_CODE
            CheckLoaderExitCode = settings.CheckLoaderExitCode;
            // CLIENT_REBOOT_ON_CHANGE
            RebootOnChange = settings.RebootOnChange;
            // CLIENT_KEEPALIVE_ENABLED
            EnableKeepAlive = settings.EnableKeepAlive;
            // CLIENT_KEEPALIVE_PERIOD
            KeepAlivePeriod = settings.KeepAlivePeriod;
            // CLIENT_KEEPALIVE_TIMEOUT
            KeepAliveTimeout = settings.KeepAliveTimeout;


            /* ########################################################
             * # Mount First Script                                                    #
             * ########################################################
             */
            MounterOptions = settings.MounterOptions;
            // Plain assignment, so both instances end up with the same path string.
            MounterPath = settings.MounterPath;


            /* ########################################################
             * # other                                                                        #
             * ########################################################
             */
            // CLIENT_SHELL
            ShellEnabled = settings.ShellEnabled;
            // CLIENT_SKIN
            SkinName = settings.SkinName;
            // CLIENT_REDIRECTED_FOLDERS
            RedirectedFolders = settings.RedirectedFolders;
            // CLIENT_DESKTOP
            IsDesktopEnabled = settings.IsDesktopEnabled;
            // CLIENT_PERSONAL_STORAGE
            IsPersonalStorageEnabled = settings.IsPersonalStorageEnabled;
            // CLIENT_DRIVE_LETTER
            PersonalStorageDriveLetter = settings.PersonalStorageDriveLetter;
            // CLIENT_PERSONAL_STORAGE_SIZE
            PersonalStorageSize = settings.PersonalStorageSize;

            // Goes through the setter, so a blank source path becomes the default folder and the
            // subfolder paths are rebuilt immediately.
            DataPath = settings.DataPath;

            // Client Number
            Number = settings.Number;

            // Copied as-is, including a null value.
            TimeNotificationMessage = settings.TimeNotificationMessage;

            // TimeLeftWarning is copied first, then its display type.
            TimeLeftWarning = settings.TimeLeftWarning;
            // Both time-left values are copied from the source without any validation.
            TimeLeftWarningType = settings.TimeLeftWarningType;

            // CLIENT_ALLOCATE_DISK_SPACE
            AllocateDiskSpace = settings.AllocateDiskSpace;
            // CLIENT_DISK_ALLOCATION
            DiskAllocation = settings.DiskAllocation;

            // CLIENT_AGE_RATINGS
            IsAgeRatingsEnabled = settings.IsAgeRatingsEnabled;


            // CLIENT_LANGUAGE
            Language = settings.Language;

            // CLIENT_LOGOUT_ACTION
            LogoutAction = settings.LogoutAction;

            // Copies whether the logout button is displayed.
            DisplayLogoutButton = settings.DisplayLogoutButton;

            // CLIENT_TURN_OFF_TIMEOUT
            TurnOffTimeOut = settings.TurnOffTimeOut;

            // Re-derives the subfolder paths once every value is in place. This is needed before
            // ExpandPaths, which checks DataPath and recomputes from it.
            InitializePaths();
            // Expansion runs after the paths are rebuilt, so the derived paths are produced from
            // the final DataPath.
            if (expandPaths) { ExpandPaths(); }

            // Set last, so IsInitialized turns true only after copying and path setup have
            // finished without throwing.
            IsInitialized = true;

            #endregion
        }

        /// <summary>
        /// Resolves environment variables in DataPath and all derived paths. The result is
        /// permanent: the unexpanded form with tokens is lost.
        /// </summary>
        public void ExpandPaths()
        {
            // Unlike InitializePaths, this throw names the parameter as "DataPath".
            if (string.IsNullOrEmpty(DataPath)) { throw new ArgumentException("Data path is not set.", "DataPath"); }

            // Assigning DataPath runs its setter, which rebuilds the subfolders from the expanded
            // path before the lines below set them again to the same values. Each path therefore
            // raises its change notification twice.
            DataPath = Environment.ExpandEnvironmentVariables(DataPath);
            // Because DataPath is already expanded, the outer expansion only affects variables
            // that were inside an expanded value itself.
            SkinsPath = Environment.ExpandEnvironmentVariables(Path.Combine(DataPath, "Skins"));
            PluginsPath = Environment.ExpandEnvironmentVariables(Path.Combine(DataPath, "Plugins"));
            CachePath = Environment.ExpandEnvironmentVariables(Path.Combine(DataPath, "Cache"));
            LanguagePath = Environment.ExpandEnvironmentVariables(Path.Combine(DataPath, "Languages"));
            ModulesPath = Environment.ExpandEnvironmentVariables(Path.Combine(DataPath, "Modules"));
            DriversPath = Environment.ExpandEnvironmentVariables(Path.Combine(DataPath, "Drivers"));
        }

        /// <summary>
        /// Try to get the cached /User/Gizmo/Cache/Settings.gcf
        /// </summary>
        /// <param name="cacheSettingsFileName">The found (or not) /User/Gizmo/Cache/Settings.gcf</param>
        /// <returns>True if found, false if not. Path found in cacheSettingsFileName.</returns>
        public static bool TryGetCacheSettingsFileName(out string cacheSettingsFileName)
        {
            // Set up front so that the out value is null on every failure path.
            cacheSettingsFileName = null;
            try
            {
                // Get the DataPath registry value (/User/Gizmo/)
                var dataPath = GetRegistryDataPath();

                // Fix the path to be the proper final path (/User/Gizmo/Cache/Settings.gcf)
                if (!string.IsNullOrWhiteSpace(dataPath))
                {
                    // Fix the path to be the proper final path
                    dataPath = Path.Combine(dataPath, "Cache");
                    // Builds the path without checking that the file exists. A registry value of
                    // "D:\Data" yields "D:\Data\Cache\Settings.gcf", and the method returns true.
                    dataPath = Path.Combine(dataPath, "Settings.gcf");
                    cacheSettingsFileName = dataPath;
                    return true;
                }
                // A missing key, a missing value, or a blank value all end here with false.
                return false;
            }
            catch
            {
                // We cannot get the value (not found?)
                return false;
            }
        }

        #endregion


        /* ########################################################
         * # Static Methods
         * ########################################################
         */
        #region -- Registry functions (static)

        public override void SaveSettings()
        {
            // Save the registry
            if (!string.IsNullOrWhiteSpace(DataPath))
            {
                // Writes the registry value only when DataPath is set, so a blank path leaves any
                // earlier registry value untouched. The base save then runs in either case.
                SetRegistryDataPath(DataPath);
            }
            // Save the settings file
            base.SaveSettings();
        }

        /// <summary>
        /// Gets the cache path from the registry.
        /// (HKCU\Software\CyreLia\Gizmo\DataPath).
        /// </summary>
        /// <returns>Data path if registry value is read, otherwise empty string (or null).</returns>
        public static string GetRegistryDataPath()
        {
            // Stays null when the key or value is missing, so callers must handle null as well as
            // empty strings.
            string dataPath = null;

            // Opens the key read-only and disposes of it afterwards. Errors such as denied access
            // are not caught here, but TryGetCacheSettingsFileName catches them.
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\CyreLia\Gizmo\"))
            {
                if (key != null)
                {
                    var value = key.GetValue("DataPath");
                    // Converts whatever value type is stored to a string with ToString.
                    if (value != null) { dataPath = value.ToString(); }
                }
            }

            return dataPath;
        }

        /// <summary>
        /// Sets the cache path from the registry (for Client use only).
        /// (HKCU\Software\CyreLia\Gizmo\DataPath).
        /// </summary>
        /// <param name="dataPath">The direct path to the data directory that will be placed into the registry.</param>
        /// <exception cref="System.ArgumentNullException">dataPath</exception>
        public static void SetRegistryDataPath(string dataPath)
        {
            // Rejects whitespace as well as null and empty strings, so a blank path can never be
            // written to the registry.
            if (string.IsNullOrWhiteSpace(dataPath))
            {
                throw new ArgumentNullException("DataPath", "Data path may not be null or empty.");
            }

            // CreateSubKey opens the key when it exists and creates it otherwise, under the
            // current user hive.
            using (var subKey = Registry.CurrentUser.CreateSubKey(@"Software\CyreLia\Gizmo\"))
            {
                // The null-conditional call skips the write without an error if the key could not
                // be obtained.
                subKey?.SetValue("DataPath", dataPath);
            }
        }

        /// <summary>
        /// Invoked by the serializer before the fields are populated; the body is empty, so it
        /// changes no state.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext sc)
        {
        }

        #endregion
    }
}
