/*
 * Stores an executable's settings as properties that raise PropertyChanged with their own name on
 * every set. Child collections and option objects are created on first read. Each collection is
 * created on the UIDispatcher thread when a dispatcher exists and the caller is on another thread.
 * HierarchicalView groups four of the collections into one ListCollectionView, built once and
 * never serialized. The constructor sets the Container of the visual and window options to this
 * instance.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Forms;
using CoreLib;
using ServerQueryLib;
using SharedLib.Tasks;

namespace SharedLib.Applications
{
    [Serializable()]
    public class ExecutableBase : ItemBase, IHasVisualOptions
    {
        private ApplicationModes modes;
        private string executablePath;
        private string executableName;
        private string workingDirectory;
        private string arguments;
        private bool multiRun;
        private RunMode runMode;
        private WindowOptions windowOptions;
        private bool monitorChildren;
        private bool killChildren;
        private bool autoLaunch;
        
        private SharedLib.Deployment.DeploymentProfile defaultDeploymentProfile;
        private ItemVisualOptions visualOptions;
        private ObservableCollection<CDImage> virtualImages;
        private ObservableCollection<SharedLib.Tasks.Task> tasks;
        private ObservableCollection<ServerQueryLib.SQServer> gameServers;
        private ObservableCollection<PersonalUserFile> personalUserFiles;
        private ObservableCollection<SharedLib.Deployment.DeploymentProfile> deploymentProfiles;
        private ObservableCollection<LicenseProfile> licenseProfiles;
        private StatisticsOptions statisticsOptions;
        private ServerType gameServerType;

        private LicenseReservationType reservationType;

        /// <summary>
        /// Excluded from serialization, so after deserialization the field is null and the view is
        /// built again on the next read.
        /// </summary>
        [NonSerialized()]
        private object hierarchicalView;


        public SharedLib.Deployment.DeploymentProfile DefaultDeploymentProfile
        {
            get { return this.defaultDeploymentProfile; }
            set
            {
                this.defaultDeploymentProfile = value;
                this.RaisePropertyChanged("DefaultDeploymentProfile");
            }
        }

        public ApplicationModes Modes
        {
            get { return this.modes; }
            set
            {
                this.modes = value;
                this.RaisePropertyChanged("Modes");
            }
        }
        public string ExecutablePath
        {
            get { return this.executablePath; }
            set
            {
                this.executablePath = value;
                this.RaisePropertyChanged("ExecutablePath");
            }
        }
        public string ExecutableName
        {
            get { return this.executableName; }
            set
            {
                this.executableName = value;
                this.RaisePropertyChanged("ExecutableName");
            }
        }
        public string WorkingDirectory
        {
            get { return this.workingDirectory; }
            set
            {
                // Ensures a trailing separator. For example, "C:\Games" is stored as "C:\Games\",
                // while a value that already ends with the separator is stored unchanged. Null and
                // empty values are stored as given.
                if (!String.IsNullOrEmpty(value) && value[value.Length - 1] != Path.DirectorySeparatorChar)
                {
                    value += Path.DirectorySeparatorChar;
                }
                this.workingDirectory = value;
                this.RaisePropertyChanged("WorkingDirectory");
            }
        }
        public string Arguments
        {
            get { return this.arguments; }
            set
            {
                this.arguments = value;
                this.RaisePropertyChanged("Arguments");
            }
        }
        public Boolean MultiRun
        {
            get { return this.multiRun; }
            set
            {
                this.multiRun = value;
                this.RaisePropertyChanged("MultiRun");
            }
        }
        public RunMode RunMode
        {

            get { return runMode; }
            set
            {
                runMode = value;
                this.RaisePropertyChanged("RunMode");
            }
        }
        /// <summary>
        /// Read-only and derived from RunMode on each read, with no change notification of its own.
        /// Any RunMode value not listed below maps to Normal.
        /// </summary>
        public System.Diagnostics.ProcessWindowStyle WindowStyle
        {
            get
            {
                switch (this.RunMode)
                {
                    case SharedLib.RunMode.Maximixed:
                        return System.Diagnostics.ProcessWindowStyle.Maximized;
                    case SharedLib.RunMode.Minimized:
                        return System.Diagnostics.ProcessWindowStyle.Minimized;
                    case SharedLib.RunMode.Normal:
                        return System.Diagnostics.ProcessWindowStyle.Normal;
                    case SharedLib.RunMode.Hidden:
                        return System.Diagnostics.ProcessWindowStyle.Hidden;
                }
                return System.Diagnostics.ProcessWindowStyle.Normal;
            }
        }
        public WindowOptions WindowOptions
        {
            get
            {
                // A null set here is replaced by a new, empty instance on the next read.
                if (this.windowOptions == null)
                {
                    this.windowOptions = new WindowOptions();
                }

                return this.windowOptions;
            }
            set
            {
                this.windowOptions = value;
                this.RaisePropertyChanged("WindowOptions");
            }
        }

        public Boolean MonitorChildren
        {
            get { return this.monitorChildren; }
            set
            {
                this.monitorChildren = value;
                this.RaisePropertyChanged("MonitorChildren");
            }
        }
        public Boolean KillChildren
        {
            get { return this.killChildren; }
            set
            {
                this.killChildren = value;
                this.RaisePropertyChanged("KillChildren");
            }
        }
        public bool AutoLaunch
        {
            get { return this.autoLaunch; }
            set
            {
                this.autoLaunch = value;
                this.RaisePropertyChanged("AutoLaunch");
            }
        }
        public ServerType GameServerType
        {
            get => gameServerType;
            set
            {
                gameServerType = value;
                this.RaisePropertyChanged("GameServerType");
            }
        }
        /// <summary>
        /// Has no setter, and the constructor reads it, so every instance already has one after
        /// construction.
        /// </summary>
        public ItemVisualOptions VisualOptions
        {
            get
            {
                if (this.visualOptions == null)
                {
                    this.visualOptions = new ItemVisualOptions();
                }

                return this.visualOptions;
            }
        }
        public StatisticsOptions StatisticsOptions
        {
            get
            {
                if (this.statisticsOptions == null)
                {
                    this.statisticsOptions = new StatisticsOptions();
                }

                return this.statisticsOptions;
            }
        }
        public ObservableCollection<CDImage> VirtualImages
        {
            get
            {
                if (this.virtualImages == null)
                {
                    // When a dispatcher exists and the caller is not on its thread, Invoke runs
                    // the creation on the dispatcher thread and blocks until it finishes. With no
                    // dispatcher, the collection is created on the calling thread.
                    MethodInvoker action = () => this.virtualImages = new ObservableCollection<CDImage>();

                    if (this.UIDispatcher == null || this.UIDispatcher.CheckAccess() == true)
                    {
                        action();
                    }
                    else
                    {
                        this.UIDispatcher.Invoke(action);
                    }
                }

                return this.virtualImages;
            }
        }
        public ObservableCollection<SharedLib.Tasks.Task> Tasks
        {
            get
            {
                if (this.tasks == null)
                {
                    MethodInvoker action = () => this.tasks = new ObservableCollection<SharedLib.Tasks.Task>();
                    if (this.UIDispatcher == null || this.UIDispatcher.CheckAccess() == true)
                    {
                        action();
                    }
                    else
                    {
                        this.UIDispatcher.Invoke(action);
                    }
                }

                return this.tasks;
            }
        }
        public ObservableCollection<PersonalUserFile> PersonalUserFiles
        {
            get
            {
                if (this.personalUserFiles == null)
                {
                    MethodInvoker action = () => this.personalUserFiles = new ObservableCollection<PersonalUserFile>();
                    if (this.UIDispatcher == null || this.UIDispatcher.CheckAccess() == true)
                    {
                        action();
                    }
                    else
                    {
                        this.UIDispatcher.Invoke(action);
                    }
                }

                return this.personalUserFiles;
            }
            // Setting null brings back lazy creation on the next read. The new collection is not
            // seen by a HierarchicalView that was already built.
            set
            {
                this.personalUserFiles = value;
                this.RaisePropertyChanged("PersonalUserFiles");
            }
        }
        public ObservableCollection<SharedLib.Deployment.DeploymentProfile> DeploymentProfiles
        {
            get
            {
                if (this.deploymentProfiles == null)
                {
                    MethodInvoker action = () => this.deploymentProfiles = new ObservableCollection<SharedLib.Deployment.DeploymentProfile>();
                    if (this.UIDispatcher == null || this.UIDispatcher.CheckAccess() == true)
                    {
                        action();
                    }
                    else
                    {
                        this.UIDispatcher.Invoke(action);
                    }
                }

                return this.deploymentProfiles;
            }
            set
            {
                this.deploymentProfiles = value;
                this.RaisePropertyChanged("DeploymentProfiles");
            }
        }
        public ObservableCollection<LicenseProfile> LicenseProfiles
        {
            get
            {
                if (this.licenseProfiles == null)
                {
                    MethodInvoker action = () => this.licenseProfiles = new ObservableCollection<LicenseProfile>();
                    if (this.UIDispatcher == null || this.UIDispatcher.CheckAccess() == true)
                    {
                        action();
                    }
                    else
                    {
                        this.UIDispatcher.Invoke(action);
                    }
                }

                return this.licenseProfiles;
            }
            set
            {
                this.licenseProfiles = value;
                this.RaisePropertyChanged("LicenseProfiles");
            }
        }
        /// <summary>
        /// Has no setter, so the collection instance is only ever created by this getter.
        /// </summary>
        public ObservableCollection<ServerQueryLib.SQServer> GameServers
        {
            get
            {
                if (this.gameServers == null)
                {
                    MethodInvoker action = () => this.gameServers = new ObservableCollection<ServerQueryLib.SQServer>();
                    if (this.UIDispatcher == null || this.UIDispatcher.CheckAccess() == true)
                    {
                        action();
                    }
                    else
                    {
                        this.UIDispatcher.Invoke(action);
                    }
                }

                return this.gameServers;
            }
        }
        /// <summary>
        /// Gets or sets indication whether the license is currently reserved or not.
        /// </summary>
        public LicenseReservationType ReservationType
        {
            get => this.reservationType;
            set
            {
                this.reservationType = value;
                this.RaisePropertyChanged("ReservationType");
            }
        }
        /// <summary>
        /// Returns the field directly, without the lazy creation of the public property; the
        /// constructor has already filled it.
        /// </summary>
        IItemVisualOptions IHasVisualOptions.VisualOptions => visualOptions;

        public object HierarchicalView
        {
            get
            {
                // Captures the collection instances current on first read, in this order: files,
                // images, deployment profiles, license profiles. Collections set later through the
                // setters do not appear in this cached view.
                if (this.hierarchicalView == null)
                {
                    var collection = new ObservableCollection<object>();

                    collection.Add(this.PersonalUserFiles);
                    collection.Add(this.VirtualImages);
                    collection.Add(this.DeploymentProfiles);
                    collection.Add(this.LicenseProfiles);

                    this.hierarchicalView = new ListCollectionView(collection);
                }
                return this.hierarchicalView;
            }
        }

        public ExecutableBase()
        {
            this.VisualOptions.Container = this;
            this.WindowOptions.Container = this;
        }
    }
}
