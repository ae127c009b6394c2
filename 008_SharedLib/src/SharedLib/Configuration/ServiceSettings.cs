/*
 * Holds the service's persisted configuration. A base class keeps the file path, a first-run flag,
 * keep-alive values, the language and some collections that are created when first read. A derived
 * class adds network binding, multicast, licensing, data paths, database and web API options. Most
 * setters store the value and then raise a change notification named after the property. A caller
 * either builds an instance and runs SetDefaults or loads one with FromFile, edits it directly or
 * by name through Set and Get, and writes it back with SaveSettings. Both classes go through
 * BinaryFormatter, and their OnDeserializing callbacks preload values for fields that older files
 * lack.
 */
using SharedLib.Management;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

using Win32API;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using CyClone.Core;
using SharedLib.Plugins;
using SharedLib.Tasks;
using SharedLib.Configuration;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;


namespace SharedLib.Configuration
{ 
    #region Service

    /// <summary>
    /// Represents the service settings.
    /// </summary>
    [System.Serializable]
    [DataContract]
    public class ServiceSettings : SharedSettings
    {
        /// <summary>
        /// Parsed bind address. It stays null until BindAddress receives a string that passes
        /// IsValidIPAddress, and while it is null BindAddress reads as an empty string.
        /// </summary>
        private IPAddress mipServiceBindIp;
        private string bindInterfaceID;
        private int mintServiceBindPort;
        private bool mbollRegisteredOnly;
        private int mintBackLog;
        private bool mintResolveHostnames;
        private bool restoreHostnames;
        private string multicastIp;
        private int multicastTTL;
        private int multicastPort;
        private string licenseUsername;
        private string licensePassword;
        private ClientSettings clientSettings;
        private string userDataPath;
        private bool autoUpdateClietnt;
        private string defaultsUsersDataPath;
        /// <summary>
        /// Fields marked OptionalField may be missing from files written before they existed. The
        /// binary formatter then leaves them at whatever OnDeserializing assigned, or at the type
        /// default where nothing is assigned, so enableApi and terminatePendingSessions come back
        /// false from such a file.
        /// </summary>
        [OptionalField(VersionAdded = 2)]
        private bool enableApi;
        [OptionalField(VersionAdded = 2)]
        private int apiPort;
        [OptionalField(VersionAdded = 3)]
        private bool terminatePendingSessions;
        [OptionalField(VersionAdded = 3)]
        private int pendingSessionTimeout;
        [OptionalField(VersionAdded = 4)]
        private int managerBindPort;
        /// <summary>
        /// Excluded from binary serialization, so SaveSettings never writes it and an instance
        /// returned by FromFile starts with a null connection string.
        /// </summary>
        [NonSerialized]
        [OptionalField(VersionAdded = 5)]
        private string dbConnectionString;

        /// <summary>
        /// Leaves every field at its type default: ports are 0 and the bind address is unset.
        /// IsNetworkSettingsValid is therefore false until SetDefaults or a load fills in the
        /// network values.
        /// </summary>
        public ServiceSettings()
        {


        }
        #region [Database Settings]

        /// <summary>
        /// A member where the Database host is saved
        /// </summary>
        //
        private string pstrDatabaseHost;
        /// <summary>
        /// A member where the Database port is saved
        /// </summary>
        //
        private int pintDatabasePort;
        /// <summary>
        /// A member where the Database username is saved
        /// </summary>
        //
        private string pstrDatabaseUsername;
        /// <summary>
        /// A member where the Database password is saved
        /// </summary>
        //
        private string pstrDatabasePassword;
        /// <summary>
        /// A member where the Database name is saved
        /// </summary>
        //
        private string pstrDatbaseName;
        /// <summary>
        /// A member where the Database integrated authentication setting is specified
        /// </summary>
        //
        private bool useIntegartedAuthentication;

        /// <summary>
        /// Numeric database kind code. SetDefaults reads it to pick the default port, so assign it
        /// before calling SetDefaults.
        /// </summary>
        private int databaseType;

        /// <summary>
        /// Gets or sets database host
        /// </summary>
        [XmlIgnore]
        [DataMember]
        [Obsolete]
        public string DatabaseHost
        {
            get { return pstrDatabaseHost; }
            set
            {
                pstrDatabaseHost = value;
                RaisePropertyChanged("DatabaseHost");
            }
        }

        /// <summary>
        /// Gets or sets database port
        /// </summary>
        [XmlIgnore]
        [DataMember]
        [Obsolete]
        public int DatabasePort
        {
            get { return pintDatabasePort; }
            set
            {
                pintDatabasePort = value;
                RaisePropertyChanged("DatabasePort");
            }
        }

        /// <summary>
        /// Gets or sets Database username
        /// </summary>
        [XmlIgnore]
        [DataMember]
        [Obsolete]
        public string DatabaseUsername
        {
            get { return pstrDatabaseUsername; }
            set
            {
                pstrDatabaseUsername = value;
                RaisePropertyChanged("DatabaseUsername");
            }
        }

        /// <summary>
        /// Gets or sets database password
        /// </summary>
        [XmlIgnore]
        [DataMember]
        [Obsolete]
        public string DatabasePassword
        {
            get { return pstrDatabasePassword; }
            set
            {
                pstrDatabasePassword = value;
                RaisePropertyChanged("DatabasePassword");
            }
        }

        /// <summary>
        /// Gets or sets databse name
        /// </summary>
        [XmlIgnore]
        [DataMember]
        [Obsolete]
        public string DatabaseName
        {
            get { return pstrDatbaseName; }

            set
            {
                // The name of the database must be set in lower register
                //
                if (value != null)
                    value = value.ToLower();
                pstrDatbaseName = value;
                RaisePropertyChanged("DatabaseName");
            }
        }

        /// <summary>
        /// Gets or sets integrated authentication setting 
        /// Determeins whether the app connects to the db with integrated authentication or with username and password
        /// </summary>
        [XmlIgnore]
        [DataMember]
        [Obsolete]
        public bool UseIntegratedAuthentication
        {
            get { return useIntegartedAuthentication; }
            set
            {
                useIntegartedAuthentication = value;
                RaisePropertyChanged("UseIntegratedAuthentication");
            }
        }

        #endregion [Database Settings]

        /// <summary>
        /// Determines whether the specified network settings are valid
        /// </summary>
        [XmlIgnore]
        public bool IsNetworkSettingsValid
        {
            get { return (IsValidIPAddress(BindAddress) && BindPort > 0 && ManagerPort > 0 && BindPort < 65536 && ManagerPort < 65536); }
        }

        /// <summary>
        /// Client settings to export with client package
        /// </summary>
        [XmlIgnore]
        [DataMember]
        public ClientSettings Client
        {
            // Creates an empty ClientSettings on first read, so the getter never returns null,
            // even after Client has been set to null. This creation raises no notification.
            get { return clientSettings ?? (clientSettings = new ClientSettings()); }
            set
            {
                clientSettings = value;
                RaisePropertyChanged("Client");
            }
        }
        /// <summary>
        /// Gets or sets port number for manager operations
        /// </summary>
        [System.ComponentModel.Category("Network"), System.ComponentModel.DefaultValue(44967)]
        [DataMember]
        public int ManagerPort
        {
            get { return managerBindPort; }
            set
            {
                managerBindPort = value;
                RaisePropertyChanged("ManagerPort");
            }
        }

        /// <summary>
        /// Gets or sets new address on which the service will listen for incoming connections
        /// </summary>
        [System.ComponentModel.Category("Network"), System.ComponentModel.DefaultValue("0.0.0.0")]
        [DataMember]
        public string BindAddress
        {
            get
            {
                // Returns the address in its canonical text form, or an empty string while no
                // address has been accepted.
                if (mipServiceBindIp != null)
                    return mipServiceBindIp.ToString();

                return String.Empty;

            }
            set
            {
                // Strings that fail the IPv4 check are ignored: the previous address stays and no
                // notification is raised, so a caller gets no sign of the rejection here. IPv6
                // text is rejected the same way.
                if (IsValidIPAddress(value))
                {
                    mipServiceBindIp = IPAddress.Parse(value);
                    RaisePropertyChanged("BindAddress");
                }
            }
        }

        /// <summary>
        /// Gets or sets name of the network interface to bind to
        /// </summary>
        [System.ComponentModel.Category("Network"), System.ComponentModel.DefaultValue(null)]
        [DataMember]
        public string BindInterfaceID
        {
            get
            {
                return bindInterfaceID;
            }
            set
            {
                bindInterfaceID = value;
                RaisePropertyChanged("BindInterfaceID");
            }
        }

        /// <summary>
        /// Gets or sets new service port number
        /// </summary>
        [System.ComponentModel.Category("Network"), System.ComponentModel.DefaultValue(44966)]
        [DataMember]
        public int BindPort
        {
            get { return mintServiceBindPort; }
            set
            {
                mintServiceBindPort = value;
                RaisePropertyChanged("BindPort");
            }
        }

        /// <summary>
        /// Gets or sets new back log value
        /// </summary>
        [System.ComponentModel.Category("Network"), System.ComponentModel.DefaultValue(50)]
        [DataMember]
        public int BackLog
        {
            get { return mintBackLog; }
            set
            {
                mintBackLog = value;
                RaisePropertyChanged("BackLog");
            }
        }

        /// <summary>
        /// Gets or sets value indicating whether only registered users allowed to connect
        /// </summary>
        [System.ComponentModel.Category("Network"), System.ComponentModel.DefaultValue(false)]
        [DataMember]
        public bool RegisteredOnly
        {
            get { return mbollRegisteredOnly; }
            set
            {
                mbollRegisteredOnly = value;
                RaisePropertyChanged("RegisteredOnly");
            }
        }

        /// <summary>
        /// Gets or sets hostnames resolution option
        /// </summary>
        [System.ComponentModel.Category("Network"), System.ComponentModel.DefaultValue(false)]
        [DataMember]
        public bool ResolveHostnames
        {
            get { return mintResolveHostnames; }
            set
            {
                mintResolveHostnames = value;
                RaisePropertyChanged("ResolveHostnames");
            }
        }

        /// <summary>
        /// Gets or sets new value for disable computers changed name when server settings restored
        /// </summary>
        [System.ComponentModel.Category("Network"), System.ComponentModel.DefaultValue(false)]
        [DataMember]
        public bool RestoreHostnames
        {
            get { return restoreHostnames; }
            set
            {
                restoreHostnames = value;
                RaisePropertyChanged("RestoreHostnames");
            }
        }

        /// <summary>
        /// Gets or sets new multicast IP address
        /// </summary>
        [System.ComponentModel.Category("Network"), System.ComponentModel.DefaultValue("224.0.0.0")]
        [DataMember]
        public string MulticastIp
        {
            get { return multicastIp; }
            set
            {
                // Stored as given with no address check, unlike BindAddress.
                multicastIp = value;
                RaisePropertyChanged("MulticastIp");
            }
        }

        /// <summary>
        /// Gets or sets new multicast port number
        /// </summary>
        [System.ComponentModel.Category("Network"), System.ComponentModel.DefaultValue(47874)]
        [DataMember]
        public int MulticastPort
        {
            get { return multicastPort; }
            set
            {
                multicastPort = value;
                RaisePropertyChanged("MulticastPort");
            }
        }

        /// <summary>
        /// Gets or sets new multicast TTL
        /// </summary>
        [System.ComponentModel.Category("Network"), System.ComponentModel.DefaultValue(0)]
        [DataMember]
        public int MulticastTtl
        {
            get { return multicastTTL; }
            set
            {
                multicastTTL = value;
                RaisePropertyChanged("MulticastTtl");
            }
        }

        /// <summary>
        /// Gets or sets network licensing service user name
        /// </summary>
        [System.ComponentModel.Category("Subscription"), System.ComponentModel.DefaultValue(false)]
        [DataMember]
        public string LicenseUsername
        {
            get { return licenseUsername; }
            set
            {
                licenseUsername = value;
                RaisePropertyChanged("LicenseUsername");
            }
        }
        [System.ComponentModel.Category("Subscription"), System.ComponentModel.DefaultValue(false)]
        [DataMember]
        public string LicensePassword
        {
            get { return licensePassword; }
            set
            {
                licensePassword = value;
                RaisePropertyChanged("LicensePassword");
            }
        }

        [System.ComponentModel.DefaultValue("UserData")]
        [System.ComponentModel.Category("File System")]
        [DataMember]
        public string UsersDataPath
        {
            get
            {
                // A null, empty or whitespace path is replaced with a UsersData folder under the
                // current directory at the moment of the first read. That value is then stored, so
                // a later change of the current directory does not move it. With current directory
                // C:\Svc the result is C:\Svc\UsersData\. No notification is raised for this
                // fill-in.
                if (String.IsNullOrWhiteSpace(userDataPath))
                    userDataPath = Environment.CurrentDirectory + "\\UsersData\\";

                return userDataPath;
            }
            set
            {
                userDataPath = value;
                RaisePropertyChanged("UsersDataPath");
            }
        }
        [System.ComponentModel.DefaultValue("DefaultUserFiles")]
        [System.ComponentModel.Category("File System")]
        [DataMember]
        public string DefaultsUserDataPath
        {
            get
            {
                // Same lazy fill as UsersDataPath, using a UsersDefaults folder under the current
                // directory.
                if (String.IsNullOrWhiteSpace(defaultsUsersDataPath))
                    defaultsUsersDataPath = Environment.CurrentDirectory + "\\UsersDefaults\\";

                return defaultsUsersDataPath;
            }
            set
            {
                defaultsUsersDataPath = value;
                RaisePropertyChanged("DefaultsUserDataPath");
            }
        }
        [System.ComponentModel.Category("Database")]
        [System.ComponentModel.DefaultValue(0)]
        [DataMember]
        public int DatabaseType
        {
            get
            {
                return databaseType;
            }
            set
            {
                databaseType = value;
                RaisePropertyChanged("DatabaseType");
            }
        }
        [System.ComponentModel.Category("Database")]
        [System.ComponentModel.DefaultValue(null)]
        [DataMember]
        public string DbConnectionString
        {
            get
            {
                return dbConnectionString;
            }
            set
            {
                // Unlike the other setters, this one raises no change notification, so bound views
                // do not refresh when it changes.
                dbConnectionString = value;
            }
        }
        [System.ComponentModel.Category("Web API")]
        [System.ComponentModel.DefaultValue(false)]
        [DataMember]
        public bool EnableAPI
        {
            get { return enableApi; }
            set
            {
                enableApi = value;
                RaisePropertyChanged("EnableAPI");
            }
        }
        [System.ComponentModel.Category("Web API")]
        [System.ComponentModel.DefaultValue(8080)]
        [DataMember]
        public int APIPort
        {
            get { return apiPort; }
            set
            {
                apiPort = value;
                RaisePropertyChanged("APIPort");
            }
        }
        [System.ComponentModel.Category("General"), System.ComponentModel.DefaultValue(true)]
        [DataMember]
        public bool AutoUpdateClient
        {
            get { return autoUpdateClietnt; }
            set
            {
                autoUpdateClietnt = value;
                RaisePropertyChanged("AutoUpdateClient");
            }
        }

        [Category("General"), DefaultValue(true)] 
        [DataMember]
        public bool TerminatePendingSessions
        {
            get
            {
                // The DefaultValue attribute is metadata only. Neither SetDefaults nor
                // OnDeserializing assigns this flag, so it stays false unless it is set explicitly
                // or read from a file.
                return terminatePendingSessions;
            }
            set
            {
                terminatePendingSessions = value;
                RaisePropertyChanged("TerminatePendingSessions");
            }
        }

        [Category("General"), DefaultValue(180)] 
        [DataMember]
        public int PendingSessionTimeout
        {
            get
            {
                return pendingSessionTimeout;
            }
            set
            {
                pendingSessionTimeout = value;
                RaisePropertyChanged("PendingSessionTimeout");
            }
        }

        /// <summary>
        /// Initializes configuration using default values
        /// </summary>
        public void SetDefaults()
        {
            // DatabaseType decides the default port: 0 gives 3306 and any other value gives 1433.
            // The Obsolete mark on DatabasePort only produces a compiler warning here.
            if(DatabaseType == 0)
                DatabasePort = 3306;
            else
                DatabasePort = 1433;

            // The remaining assignments go through the setters, so each one raises its
            // notification, and each value matches the DefaultValue attribute of its property.
            // Keep-alive timeout and period, EnableAPI, AutoUpdateClient and
            // TerminatePendingSessions are not touched and keep their current values.
            BindPort = 44966;
            ManagerPort = 44967;
            BindAddress = IPAddress.Any.ToString();
            BackLog = 50;
            APIPort = 8080;
            MulticastIp = "224.0.0.0";
            MulticastTtl = 0;
            MulticastPort = 47874;
            EnableKeepAlive = true;
            ResolveHostnames = false;
            RegisteredOnly = false;
            // 3 * 60 = 180, the same value the DefaultValue attribute on PendingSessionTimeout
            // gives.
            PendingSessionTimeout = 3 * 60;

        }
        /// <summary>
        /// Runs before the stored field values are applied. A value set here is overwritten when
        /// the file contains that field and survives only when the file lacks it. That is how files
        /// saved before managerBindPort, apiPort or pendingSessionTimeout existed load with 44967,
        /// 8080 and 180. It repeats SetDefaults except for the database port, and the base class
        /// has its own callback for Language.
        /// </summary>
        [OnDeserializing]
        void OnDeserializing(StreamingContext sc)
        {
            BindPort = 44966;
            ManagerPort = 44967;
            BindAddress = IPAddress.Any.ToString();
            BackLog = 50;
            APIPort = 8080;
            MulticastIp = "224.0.0.0";
            MulticastTtl = 0;
            MulticastPort = 47874;
            EnableKeepAlive = true;
            ResolveHostnames = false;
            RegisteredOnly = false;
            PendingSessionTimeout = 3 * 60; 
        }

    }
    #endregion
    /// <summary>
    /// Base for settings that persist themselves with BinaryFormatter. It owns the target file
    /// path, the first-run flag, keep-alive values, the language, and collections whose getters
    /// replace null with an empty instance.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SharedSettings : PropertyChangedNotificator
    {
        #region Fields

        
        /// <summary>
        /// Not written to the file, because the location is known only at load time; FromFile fills
        /// it in after deserializing.
        /// </summary>
        [NonSerialized]
        private string sFilePath;

        private long mlongKeepAliveTimeout;

        private bool mboolEnableKeepAlive;

        private long mlongKeepAlivePeroid;

        /// <summary>
        /// Protected backing stores that subclasses may use directly. The public getters below
        /// never hand out null.
        /// </summary>
        protected ObservableCollection<Variable> variables;

        protected ObservableCollection<PluginConfiguration> plugins;

        protected ObservableCollection<ITask> tasks;

        protected ObservableCollection<IMappingsConfiguration> mappings;

        protected IntegrationSettings integrationSettings;

        /// <summary>
        /// Not serialized, and the initializer runs only when a constructor runs. A new instance
        /// reports true, but an instance from FromFile reports false, because the binary formatter
        /// runs no constructor or field initializers.
        /// </summary>
        [NonSerialized]
        private bool firstRun = true;

        /// <summary>
        /// Gets or sets the file name from which the settings were loaded.
        /// </summary>
        [DataMember, XmlIgnore]
        public virtual string FilePath
        {
            get { return sFilePath; }
            set
            {
                sFilePath = value;
                RaisePropertyChanged("FilePath");
            }
        }

        [DataMember, XmlIgnore]
        public bool FirstRun
        {
            get { return firstRun; }
            set
            {
                firstRun = value;
                RaisePropertyChanged("FirstRun");
            }
        }

        /// <summary>
        /// Gets environment variables
        /// </summary>
        [DataMember, XmlIgnore]
        public virtual ObservableCollection<Variable> Variables
        {
            get
            {
                // Lazily creates an empty collection so callers can add items without a null
                // check. Assigning null is undone on the next read, and that replacement raises no
                // notification.
                if(variables == null)
                    variables = new ObservableCollection<Variable>();

                return variables;
            }
            set
            {
                variables = value;
                RaisePropertyChanged("Variables");
            }
        }

        /// <summary>
        /// Gets installed plugins list
        /// </summary>
        [DataMember, XmlIgnore]
        public virtual ObservableCollection<PluginConfiguration> Plugins
        {
            get
            {
                if (plugins == null)
                    plugins = new ObservableCollection<PluginConfiguration>();

                return plugins;
            }
            set
            {
                plugins = value;
                RaisePropertyChanged("Plugins");
            }
        }

        /// <summary>
        /// Gets or sets tasks, configured in the shell
        /// </summary>
        [DataMember, XmlIgnore]
        public virtual ObservableCollection<ITask> Tasks
        {
            get
            {
                if (tasks == null)
                    tasks = new ObservableCollection<ITask>();

                return tasks;
            }
            set
            {
                tasks = value;
                RaisePropertyChanged("Tasks");
            }
        }

        [DataMember, XmlIgnore]
        public virtual ObservableCollection<IMappingsConfiguration> Mappings
        {
            get
            {
                if (mappings == null)
                    mappings = new ObservableCollection<IMappingsConfiguration>();

                return mappings;
            }
            set
            {
                mappings = value;
                RaisePropertyChanged("Mappings");
            }
        }

        /// <summary>
        /// Gets the integration settings.
        /// </summary>
        [DataMember, XmlIgnore]
        public virtual IntegrationSettings Integration
        {
            get { return integrationSettings ?? (integrationSettings = new IntegrationSettings()); }
            set
            {
                integrationSettings = value;
                RaisePropertyChanged("Integration");
            }
        }
       

        #endregion Fields

        [Obsolete]
        public IEnumerable<IPluginConfiguration> GetPluginConfigurations(string dllFileName)
        {
            // A blank name throws before any lookup.
            if (string.IsNullOrWhiteSpace(dllFileName))
                throw new ArgumentException("File name may not be null or empty", "DllFileName");

            // FileName is compared with the given name ignoring case, so "Foo.DLL" finds an entry
            // stored as "foo.dll". The query is deferred and reads Plugins only when it is
            // enumerated, not when this method is called.
            return Plugins.Where(cfg => string.Compare(cfg.FileName, dllFileName, true) == 0);
        }

        /// <summary>
        /// Gets or sets the session connection persistency period in milliseconds.
        /// </summary>
        [Category("Network"), DefaultValue(1000), DataMember]
        public virtual long KeepAliveTimeout
        {
            // Starts at 0 in a new instance. No SetDefaults or OnDeserializing shown here assigns
            // it, so the 1000 in its attribute is metadata only.
            get { return mlongKeepAliveTimeout; }
            set
            {
                mlongKeepAliveTimeout = value;
                RaisePropertyChanged("KeepAliveTimeout");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether service will use keep alive packets or not.
        /// </summary>
        [Category("Network"), DefaultValue(true), DataMember]
        public virtual bool EnableKeepAlive
        {
            get { return mboolEnableKeepAlive; }
            set
            {
                mboolEnableKeepAlive = value;
                RaisePropertyChanged("EnableKeepAlive");
            }
        }

        /// <summary>
        /// Gets or sets keep alive packet send period.
        /// </summary>
        [Category("Network"), DefaultValue(1000), DataMember]
        public virtual long KeepAlivePeriod
        {
            // Like KeepAliveTimeout, it starts at 0 and nothing here assigns the 1000 from its
            // attribute.
            get { return mlongKeepAlivePeroid; }
            set
            {
                mlongKeepAlivePeroid = value;
                RaisePropertyChanged("KeepAlivePeriod");
            }
        }

        /// <summary>
        /// Gets application's language
        /// </summary>
        [DataMember, Category("Shell"), DefaultValue("English")]
        public string Language
        {
            get
            {
                return language;
            }
            set
            {
                language = value;
                RaisePropertyChanged("Language");
            }
        }

        [OptionalField(VersionAdded = 2)]
        protected string language;

        #region Methods

        /// <summary>
        /// Saves configuration in the predefined file.
        /// </summary>
        public virtual void SaveSettings()
        {
            // A null path throws ArgumentException before anything is written.
            if (FilePath == null)
                throw new ArgumentException("Settings file path not specified", "FilePath");

            // Cleared before writing so that this instance no longer reports a first run. The flag
            // itself is not stored in the file.
            FirstRun = false;
            
            string dir = Path.GetDirectoryName(FilePath);
            // Creates the target folder when the path names one that does not exist. A bare file
            // name has no directory part, so nothing is created and the relative path resolves
            // against the current directory.
            if(!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

           System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter =
           new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

            // FileMode.Create replaces any existing file, and FileShare.None blocks other opens
            // while writing. Every field not marked NonSerialized, including the collections and
            // Client, goes into one binary stream.
            using (FileStream writer = new FileStream(sFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                formatter.Serialize(writer, this);
            }

        }
        public bool IsValidIPAddress(string strIP)
        {
            // A null input returns false before the regex runs.
            if (strIP == null)
                return false;

            string StrRegex = @"^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}" +
                              @"(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$";

            return MatchString(strIP, StrRegex);
        }
        private bool MatchString(string str, string regexstr)
        {
            // The trimmed string is used only for matching; the caller's string is not changed.
            str = str.Trim();
            // Set Match Patten
            Regex re = new Regex(regexstr);
            // Make Match
            return re.IsMatch(str);
        }


       
        /// <summary>
        /// Provides flexible way to change configuration value using
        /// reflection.
        /// </summary>
        /// <remarks>
        /// This method does not check whether property exists and whether
        /// target type can be converted to specified.
        /// </remarks>
        /// <param name="name">Property name</param>
        /// <param name="value">New value</param>
        /// <param name="notify">Specifies whether notify observer or not.</param>
        public void Set(string name, string value, bool notify = false)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Invalid property name sepecified", "Name");

            // GetProperty finds a public property by exact, case-sensitive name. An unknown name
            // is silently ignored rather than throwing.
            PropertyInfo property = this.GetType().GetProperty(name);
            if (property != null)
            {
                if (typeof(Enum).IsAssignableFrom(property.PropertyType))
                {
                    // Enum targets are parsed by member name or number, case-sensitively.
                    property.SetValue(this, Enum.Parse(property.PropertyType, value), null);
                }
                else
                {
                    // Other types go through Convert.ChangeType with the current culture.
                    // Set("BindPort", "44966") stores the int 44966, while a non-numeric string
                    // throws FormatException.
                    property.SetValue(this, Convert.ChangeType(value, property.PropertyType), null);
                }

                // Most setters here already raise their own notification, so notify set to true
                // raises a second one for the same name.
                if(notify)
                    RaisePropertyChanged(name);
            }
        }

        /// <summary>
        /// Provides flexible way to change configuration value using
        /// reflection.
        /// </summary>
        /// <remarks>
        /// This method does not check whether property exists and whether
        /// target type can be converted to specified.
        /// </remarks>
        /// <param name="name">Property name</param>
        /// <param name="value">New value</param>
        public void Set(string name, object value, bool notify = false)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Invalid property name sepecified", "Name");

            PropertyInfo property = this.GetType().GetProperty(name);
            if (property != null)
            {
                if (typeof(Enum).IsAssignableFrom(property.PropertyType))
                {
                    // Enum values are round-tripped through ToString, so a null value throws at
                    // this point.
                    property.SetValue(this, Enum.Parse(property.PropertyType, value.ToString()), null);
                }
                else
                {
                    // Convert.ChangeType needs an IConvertible value unless the value already has
                    // the target type, so a matching collection instance passes through unchanged.
                    // Passing null for a value-type property throws InvalidCastException.
                    property.SetValue(this, Convert.ChangeType(value, property.PropertyType), null);
                }

                if (notify)
                    RaisePropertyChanged(name);
            }
        }

        /// <summary>
        /// Gets property value of specified object.
        /// </summary>
        /// <typeparam name="T">Property's value to retrun</typeparam>
        /// <param name="propertyName">Property name</param>
        /// <returns>Property value</returns>
        public T Get<T>(string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
                throw new ArgumentException("Invalid property name sepecified", "PropertyName");

            PropertyInfo property = this.GetType().GetProperty(propertyName);
            if (property != null)
            {
                // The value comes back boxed and is cast directly, so T must match the property
                // type exactly. Get<int>("BindPort") works, but Get<long>("BindPort") throws
                // InvalidCastException.
                return (T)property.GetValue(this, null);
            }

            // Unlike Set, an unknown name throws instead of being ignored.
            throw new ArgumentException(propertyName, "Specified property not found");
        }

        /// <summary>
        /// Loads configuration from a local file.
        /// </summary>
        /// <returns>Deserialized settings object</returns>
        public static T FromFile<T>(string fileName) where T : SharedSettings
        {
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentException("Settings file path not specified");

            // Existence is checked first so that a missing file raises FileNotFoundException
            // carrying the path.
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Settings file not found.", fileName);
            // The binder from TransformLib resolves the type names stored in the stream into the
            // types to create during deserialization.
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter =
            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter() { Binder = new TransformLib.TransformationBinder() };

            using (FileStream reader = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                 // The cast throws InvalidCastException when the file holds a settings object that
                 // is not a T.
                 T retObj = (T) formatter.Deserialize(reader);
                 // Set after loading because the path is not stored in the file. This lets a later
                 // SaveSettings write back to the same file, and the assignment raises a FilePath
                 // notification.
                 retObj.FilePath = fileName;
                 return retObj;
            }
        }
        #endregion

        [OnDeserializing]
         void OnDeserializing(StreamingContext sc)
        {
          
            // Presets Language so that files written before the language field existed load as
            // English. A language stored in the file replaces this value.
            Language = "English";
        
        }

    }
}
