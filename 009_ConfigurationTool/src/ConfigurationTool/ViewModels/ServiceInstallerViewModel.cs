/*
 * Drives a view for installing, uninstalling, starting and stopping a Windows service from a name,
 * file path, account, credentials and start mode the user supplies. Each command runs its
 * installer or controller call on a worker task, and the shared IsAsyncExecuting flag blocks the
 * other commands until it finishes. Installed state, status, start mode and display name are not
 * set by the command handlers. They come from OnEvaluateService, which runs once when the MEF
 * imports are satisfied and then every second on a timer. That polling is what later enables or
 * disables the commands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration.Install;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.ComponentModel.Composition;
using System.ComponentModel.DataAnnotations;
using System.ServiceProcess;

using System.Threading;
using System.Threading.Tasks;

using Win32API.Modules;
using Win32API.Headers.Winbase;
using Win32API.Headers.Windows;
using Structures = Win32API.Headers.Windows.Structures;
using System.Windows;

namespace ConfigurationTool.ViewModels
{
    /// <summary>
    /// Exported through MEF; the timer polling only begins once OnImportsSatisfied is called by the
    /// container.
    /// </summary>
    [Export]
    public class ServiceInstallerViewModel :
        SharedLib.ViewModels.ValidateViewModelBase<SharedLib.Views.IView>, IPartImportsSatisfiedNotification
    {
        private String servicePassword;
        private SkinInterfaces.SimpleCommand<object, object> serviceInstallCommand;
        private SkinInterfaces.SimpleCommand<object, object> serviceUninstallCommand;
        private SkinInterfaces.SimpleCommand<object, object> serviceStartCommand;
        private SkinInterfaces.SimpleCommand<object, object> serviceStopCommand;

        private Boolean isAsyncExecuting;

        /// <summary>
        /// Used as the service name for install, uninstall, start, stop and every status poll, so
        /// all of them act on the same service.
        /// </summary>
        private String defaultServiceName = "GizmoService";
        private Boolean isInstalled;
        /// <summary>
        /// Defaults to the executable in the current working directory, not the tool's own folder.
        /// </summary>
        private String serviceFilePath = Path.Combine(Environment.CurrentDirectory, "GizmoService.exe");
        private String serviceUserName = Environment.UserName;
        private String serviceDescription = "Gizmo Server service";
        private String seviceDisplayName = "Gizmo Service";
        private ServiceControllerStatus serviceStatus;
        /// <summary>
        /// Serializes OnEvaluateService so the initial call and overlapping timer ticks do not
        /// query the service at the same time.
        /// </summary>
        private Object evaluateLock = new Object();

        private ServiceStartMode startMode = ServiceStartMode.Automatic;

        /// <summary>
        /// Created in OnImportsSatisfied.
        /// </summary>
        private Timer pollTimer;

        private ObservableCollection<String> messages = new ObservableCollection<String>();

        [ImportingConstructor]
        public ServiceInstallerViewModel(Views.ServiceInstallerView view) : base(view) {
        }

        public ServiceInstallerViewModel(SharedLib.Views.IView view) : base(view) {
        }

        public SkinInterfaces.SimpleCommand<object, object> ServiceInstallCommand {
            get {
                if (this.serviceInstallCommand == null) {
                    serviceInstallCommand = new SkinInterfaces.SimpleCommand<object, object>(this.OnCanServiceInstallCommand, this.OnServiceInstallCommand);
                }

                return serviceInstallCommand;
            }
        }

        public SkinInterfaces.SimpleCommand<object, object> ServiceUninstallCommand {
            get {
                if (serviceUninstallCommand == null) {
                    serviceUninstallCommand = new SkinInterfaces.SimpleCommand<object, object>(this.OnCanServiceUninstallCommand, this.OnServiceUninstallCommand);
                }

                return serviceUninstallCommand;
            }
        }

        public SkinInterfaces.SimpleCommand<object, object> ServiceStartCommand {
            get {
                if (serviceStartCommand == null) {
                    serviceStartCommand = new SkinInterfaces.SimpleCommand<object, object>(this.OnCanServiceStartCommand, this.OnServiceStartCommand);
                }

                return serviceStartCommand;
            }
        }

        public SkinInterfaces.SimpleCommand<object, object> ServiceStopCommand {
            get {
                if(serviceStopCommand == null) {
                    serviceStopCommand = new SkinInterfaces.SimpleCommand<object, object>(this.OnCanServiceStopCommand, this.OnServiceStopCommand);
                }

                return serviceStopCommand;
            }
        }

        [StringLength(255)]
        public String DefaultServiceName {
            get { return this.defaultServiceName; }
            protected set {
                this.SetProperty(ref this.defaultServiceName, value, "DefaultServiceName");
            }
        }

        [StringLength(255)]
        public String ServiceDisplayName {
            get { return this.seviceDisplayName; }
            set {
                this.SetProperty(ref this.seviceDisplayName, value, "ServiceDisplayName");
            }
        }

        [StringLength(255)]
        public String ServiceDescription {
            get { return this.serviceDescription; }
            set {
                this.SetProperty(ref this.serviceDescription, value, "ServiceDescription");
            }
        }

        [StringLength(255)]
        [Required]
        public String ServiceFilePath {
            get { return this.serviceFilePath; }
            set {
                this.SetPropertyAndValidate(ref this.serviceFilePath, value, "ServiceFilePath");
            }
        }

        /// <summary>
        /// Length and Required rules feed IsValid, which gates the install command.
        /// </summary>
        [StringLength(20)]
        [Required]
        public String ServiceUserName {
            get { return this.serviceUserName; }
            set {
                this.SetPropertyAndValidate(ref this.serviceUserName, value, "ServiceUserName");
            }
        }

        [StringLength(20)]
        [Required]
        public String ServicePassword {
            get { return this.servicePassword; }
            set {
                this.SetPropertyAndValidate(ref this.servicePassword, value, "ServicePassword");
            }
        }

        /// <summary>
        /// Maps each ServiceStartMode value to its name for binding; a new dictionary is built on
        /// every read.
        /// </summary>
        public Dictionary<Enum, String> StartModes {
            get {
                return Enum
                    .GetValues(typeof(ServiceStartMode))
                    .OfType<Enum>()
                    .ToDictionary(x => x, y => y.ToString());
            }
        }

        public ServiceStartMode StartMode {
            get { return this.startMode; }
            set {
                this.SetProperty(ref this.startMode, value, "StartMode");
            }
        }

        public ServiceControllerStatus ServiceStatus {
            get { return this.serviceStatus; }
            private set {
                this.SetProperty(ref this.serviceStatus, value, "ServiceStatus");
            }
        }

        public ObservableCollection<String> Messages {
            get { return this.messages; }
        }

        public Boolean IsInstalled {
            get { return this.isInstalled; }
            set {
                this.SetProperty(ref this.isInstalled, value, "IsInstalled");
            }
        }

        /// <summary>
        /// Changing the flag also refreshes command availability, so the UI disables every command
        /// while one is running and re-enables them afterwards.
        /// </summary>
        public Boolean IsAsyncExecuting {
            get { return this.isAsyncExecuting; }
            set {
                this.SetProperty(ref this.isAsyncExecuting, value, "IsAsyncExecuting");

                this.ResetCommands();
            }
        }

        public Boolean IsCommandExecutionBlocked {
            get { return IsAsyncExecuting; }
        }

        /// <summary>
        /// Install is offered only when nothing is running, all validated fields pass and the poll
        /// has not found the service.
        /// </summary>
        private Boolean OnCanServiceInstallCommand(object param) {
            return !this.IsCommandExecutionBlocked
                && this.IsValid
                && !this.IsInstalled;
        }

        private async void OnServiceInstallCommand(object param) {
            try {
                this.IsAsyncExecuting = true;

                TransactedInstaller ti = new TransactedInstaller();
                ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();

                processInstaller.Username = String.Format("{0}\\{1}", ".", this.ServiceUserName);
                processInstaller.Password = this.ServicePassword;
                processInstaller.Account = ServiceAccount.User;

                IntPtr token = IntPtr.Zero;
                // Checks the credentials with an interactive logon before installing, so a wrong
                // password fails here with the Win32 error instead of during installation.
                if (!AdvApi32.LogonUser(this.ServiceUserName, null, this.ServicePassword, Defenitions.LOGON_TYPE.Interactive, Defenitions.LOGON_PROVIDER.Default, out token)) {
                    throw new Win32Exception();
                }
                // The token is only needed to prove the logon succeeded, so it is closed at once.
                Kernel32.CloseHandle(token);

                ServiceInstaller serviceInstaller = new ServiceInstaller();
                serviceInstaller.ServiceName = this.DefaultServiceName;
                serviceInstaller.Description = this.ServiceDescription;
                serviceInstaller.DisplayName = this.ServiceDisplayName;
                serviceInstaller.StartType = this.StartMode;

                // With Automatic start, the service starts after the other auto-start services
                // rather than during the boot start phase.
                serviceInstaller.DelayedAutoStart = true;

                ti.Installers.Add(processInstaller);
                ti.Installers.Add(serviceInstaller);
                // The installer context reads /assemblypath to know which executable to register,
                // so the chosen file path becomes the service binary.
                String[] cmdline = { String.Format("/assemblypath={0}", this.ServiceFilePath) };

                ti.Context = new InstallContext(String.Empty, cmdline);

                // TransactedInstaller rolls back the installers already run if one fails. The work
                // runs off the UI thread, and the empty Hashtable receives the saved state.
                await Task.Run(() => { ti.Install(new Hashtable()); });

                // Set right away so commands update without waiting for the next one-second poll,
                // which will also find the service.
                this.IsInstalled = true;
            } catch (Exception ex) {
                this.ShowError(ex);
            } finally {
                this.IsAsyncExecuting = false;
            }
        }

        /// <summary>
        /// Uninstall requires the poll to report the service as Stopped.
        /// </summary>
        private Boolean OnCanServiceUninstallCommand(object param) {
            return !this.IsCommandExecutionBlocked
                && this.IsInstalled
                && this.ServiceStatus == ServiceControllerStatus.Stopped;
        }

        /// <summary>
        /// Only a ServiceInstaller carrying the name is needed to remove the service. The account
        /// and path settings play no part here.
        /// </summary>
        private async void OnServiceUninstallCommand(object param) {
            TransactedInstaller ti = new TransactedInstaller();

            ServiceInstaller serviceInstaller = new ServiceInstaller();

            serviceInstaller.ServiceName = this.DefaultServiceName;

            ti.Installers.Add(serviceInstaller);

            ti.Context = new InstallContext(String.Empty, new string[] { });

            try {
                this.IsAsyncExecuting = true;

                // On success IsInstalled is cleared at once; the next poll then finds no service
                // and reports Stopped.
                await Task.Run(() => { ti.Uninstall(null); });

                this.IsInstalled = false;
            } catch (Exception ex) {
                this.ShowError(ex);
            } finally {
                this.IsAsyncExecuting = false;
            }
        }

        private Boolean OnCanServiceStartCommand(object param) {
            return !this.IsCommandExecutionBlocked
                && this.IsInstalled
                && this.ServiceStatus == ServiceControllerStatus.Stopped;
        }

        /// <summary>
        /// If the lookup returns null, the command does nothing and the busy flag is never set. The
        /// new status appears only through the next poll.
        /// </summary>
        private async void OnServiceStartCommand(object param) {
            ServiceController service = ServiceInstallerEx.GetService(this.DefaultServiceName);
            if (service != null) {
                try {
                    this.IsAsyncExecuting = true;
                    await Task.Run(() => { service.Start(); });
                } catch (Exception ex) {
                    this.ShowError(ex);
                } finally {
                    this.IsAsyncExecuting = false;
                }
            }
        }

        /// <summary>
        /// Stop is offered only while the poll reports Running, so Start, Stop and Uninstall are
        /// never available together.
        /// </summary>
        private Boolean OnCanServiceStopCommand(object param) {
            return !this.IsCommandExecutionBlocked
                && this.IsInstalled
                && this.ServiceStatus == ServiceControllerStatus.Running;
        }

        private async void OnServiceStopCommand(object param) {
            ServiceController service = ServiceInstallerEx.GetService(this.DefaultServiceName);
            if (service != null) {
                try {
                    this.IsAsyncExecuting = true;
                    await Task.Run(() => { service.Stop(); });
                } catch (Exception ex) {
                    this.ShowError(ex);
                } finally {
                    this.IsAsyncExecuting = false;
                }
            }
        }

        #region IPartImportsSatisfiedNotification 
        /// <summary>
        /// Evaluates the service immediately so the view shows the real state before the first
        /// timer tick.
        /// </summary>
        public void OnImportsSatisfied() {
            this.OnEvaluateService(null);
            // Due time 0 and period 1000 ms, so the timer also fires at once and then every second
            // on a thread-pool thread.
            this.pollTimer = new Timer(OnEvaluateService, null, 0, 1000);
        }
        #endregion

        private void OnEvaluateService(object state) {
            // Waits up to one second for the lock. If an earlier evaluation still holds it, this
            // tick is skipped instead of queuing behind it.
            if (Monitor.TryEnter(this.evaluateLock, 1000)) {
                try {
                    ServiceController service = ServiceInstallerEx.GetService(this.DefaultServiceName);
                    if (service != null) {
                        UInt32 dwBytesNeeded = 0;

                        // A fixed 4096-byte buffer for the configuration; it is freed after the
                        // query whether or not the query succeeds.
                        IntPtr cfgPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(4096);

                        SafeHandle serviceHandle = service.ServiceHandle;
                        // If the query fails, start mode and display name keep their previous
                        // values, while installed state and status below are still refreshed.
                        if (AdvApi32.QueryServiceConfig(serviceHandle.DangerousGetHandle(), cfgPtr, 4096, out dwBytesNeeded)) {
                            Structures.QUERY_SERVICE_CONFIG cfg = new Structures.QUERY_SERVICE_CONFIG();
                            Marshal.PtrToStructure(cfgPtr, cfg);

                            // ServiceStartMode values match the Win32 start-type constants
                            // (Automatic = 2, Manual = 3, Disabled = 4), so a direct cast maps
                            // them.
                            this.StartMode = (ServiceStartMode)cfg.dwStartType;
                            this.ServiceDisplayName = cfg.lpDisplayName;
                        }
                        Marshal.FreeHGlobal(cfgPtr);
                        this.IsInstalled = true;
                        this.ServiceStatus = service.Status;

                        serviceHandle.Dispose();
                    } else {
                        this.IsInstalled = false;
                        this.ServiceStatus = ServiceControllerStatus.Stopped;
                    }

                    this.ResetCommands();
                } catch {
                    throw;
                } finally {
                    Monitor.Exit(this.evaluateLock);
                }
            }
        }

        /// <summary>
        /// Prefers the message of an inner Win32Exception. Exceptions without one, including the
        /// Win32Exception thrown directly by the logon check, show their own message.
        /// </summary>
        private void ShowError(Exception ex) {
            Win32Exception win32Ex = ex.InnerException as Win32Exception;
            if (win32Ex != null) {
                MessageBox.Show(
                    String.Format("Command failed {0}.", win32Ex.Message),
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            } else {
                MessageBox.Show(
                    String.Format("Command failed {0}.", ex.Message),
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Raises CanExecuteChanged on all four commands so bound buttons query their OnCan
        /// handlers again.
        /// </summary>
        protected override void OnResetCommands() {
            base.OnResetCommands();
            this.ServiceInstallCommand.RaiseCanExecuteChanged();
            this.ServiceUninstallCommand.RaiseCanExecuteChanged();
            this.ServiceStartCommand.RaiseCanExecuteChanged();
            this.ServiceStopCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Once the service is installed, any validation error on ServicePassword is removed, so an
        /// empty password no longer counts against IsValid.
        /// </summary>
        protected override void AfterValidatePropery(String propertyName, Object value) {
            if (propertyName == "ServicePassword" && this.IsInstalled) {
                RemoveError(propertyName);
            }
        }
    }
}
