using System;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using IntegrationLib;

namespace Client
{
    /// <summary>
    /// The running client: its login state and current activity (raised as events to the skin), the skin settings,
    /// the main window and the notification windows of notification tasks.
    /// </summary>
    public class ClientInstance
    {
        private static readonly ClientInstance instance = new ClientInstance();
        private static readonly ResourceManager resources = new ResourceManager("Client.ClientResources", typeof(ClientInstance).Assembly);

        private readonly object stateLock = new object();
        private LoginState loginState = LoginState.NotLogedIn;
        private StartupModuleActivity activity = StartupModuleActivity.Initializing;

        private ClientInstance()
        {
            SkinHandler = new SkinHandler();
        }

        public static ClientInstance Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Raised after the login state changed, with the new and the old state.
        /// </summary>
        public event EventHandler<UserEventArgs> LoginStateChange;

        /// <summary>
        /// Raised each time the current activity is set.
        /// </summary>
        public event EventHandler<ClientActivityEventArgs> ActivityChange;

        public SkinHandler SkinHandler { get; private set; }

        /// <summary>
        /// Gets the handle of the client's main window, the owner of notification windows.
        /// </summary>
        public IntPtr MainWindowHandle
        {
            get
            {
                using (Process process = Process.GetCurrentProcess())
                    return process.MainWindowHandle;
            }
        }

        public LoginState LoginState
        {
            get { lock (stateLock) return loginState; }
        }

        public StartupModuleActivity Activity
        {
            get { lock (stateLock) return activity; }
        }

        /// <summary>
        /// Moves the client to a new login state and raises LoginStateChange; failReason tells why a Failed login failed.
        /// </summary>
        public void SetLoginState(LoginState state, LoginResult failReason = LoginResult.Success)
        {
            LoginState oldState;
            lock (stateLock)
            {
                oldState = loginState;
                if (oldState == state)
                    return;
                loginState = state;
            }
            LoginStateChange?.Invoke(this, new UserEventArgs(state, oldState, failReason));
        }

        /// <summary>
        /// Sets what the client is doing now and raises ActivityChange, also for the same activity again (a second
        /// login runs through the same activities, and the login box clears its text on each login).
        /// </summary>
        public void SetActivity(StartupModuleActivity current)
        {
            lock (stateLock)
                activity = current;
            ActivityChange?.Invoke(this, new ClientActivityEventArgs(current));
        }

        /// <summary>
        /// Gets the object stored under the key's name in the client's resources for the current UI culture.
        /// </summary>
        public T GetLocalizedObject<T>(object key)
        {
            if (key == null)
                return default(T);
            object value = resources.GetObject(key.ToString(), CultureInfo.CurrentUICulture);
            return value is T ? (T)value : default(T);
        }

        /// <summary>
        /// Creates the model of a notification window showing the message.
        /// </summary>
        public INotifyWindowViewModel CreateNotificationModel(string message, WindowShowParams parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters");
            return new NotifyWindowViewModel(message, parameters);
        }
    }
}
