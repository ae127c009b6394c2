using System;
using IntegrationLib;

namespace Client
{
    public enum LoginState
    {
        NotLogedIn,
        LoggingIn,
        LoggedIn,
        LoggingOut,
        Failed,
    }

    /// <summary>
    /// What the client is doing while it starts, logs a user in or out. Each value has its text in ClientResources.
    /// </summary>
    public enum StartupModuleActivity
    {
        Initializing,
        Connecting,
        Authenticating,
        LoadingProfile,
        RestoringPersonalFiles,
        RunningTasks,
        StoringPersonalFiles,
    }

    public delegate void CurrentActivityDelegate(StartupModuleActivity activity);

    public class UserEventArgs : EventArgs
    {
        public UserEventArgs(LoginState state, LoginState oldState, LoginResult failReason)
        {
            State = state;
            OldState = oldState;
            FailReason = failReason;
        }

        public LoginState State { get; private set; }
        public LoginState OldState { get; private set; }
        public LoginResult FailReason { get; private set; }
    }

    public class ClientActivityEventArgs : EventArgs
    {
        public ClientActivityEventArgs(StartupModuleActivity activity)
        {
            Activity = activity;
        }

        public StartupModuleActivity Activity { get; private set; }
    }

    /// <summary>
    /// The skin settings of the client.
    /// </summary>
    public class SkinHandler
    {
        /// <summary>
        /// Absolute path or URI of the video played behind the login screen; empty for none.
        /// </summary>
        public string VideoPath { get; set; }
    }
}
